using System.Text.RegularExpressions;

namespace SqlServerDriver
{
	/// <summary>
	/// A regular expression that keeps its last match, whose groups the indexer reads.
	/// </summary>
	class SimpleRegex
	{
		Regex regex;
		Match current;

		public SimpleRegex(string pattern)
		{
			regex = new Regex(pattern);
		}

		/// <summary>
		/// True when the text matches; its groups are then read with this[group].
		/// </summary>
		public bool MatchText(string text)
		{
			current = regex.Match(text);
			return current.Success;
		}

		/// <summary>
		/// Group 0 is the whole match; a group that took no part is "".
		/// </summary>
		public string this[int group]
		{
			get { return current.Groups[group].Value; }
		}
	}
}
