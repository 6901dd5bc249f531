/*
 * Named integer codes for combining conditions, with AND as 0 and OR as 1.
 */
namespace ExpressProfiler
{
	public static class LogicalOperators
	{
		public const int AND = 0;
		public const int OR = 1;
	}
}
