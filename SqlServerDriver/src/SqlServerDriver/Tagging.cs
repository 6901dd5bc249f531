namespace SqlServerDriver
{
	/// <summary>
	/// The marker around each tag of a generator template: %%NAME%%.
	/// </summary>
	class Tagging
	{
		public const string TAGCHAR = "%%";
	}
}
