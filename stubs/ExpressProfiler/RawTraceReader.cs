// Stand-in for the ExpressProfiler library's trace reader, which cannot be had here: only the
// filter setters the Sql Server driver's profiler columns call (ProfilerColumnConfiguration.SetFilter).
using System.Collections.Generic;

namespace ExpressProfiler
{
	/// <summary>
	/// Keeps the filters a trace would be started with: the column, how it joins the column's
	/// other filters (LogicalOperators), the comparison code and the value.
	/// </summary>
	public class RawTraceReader
	{
		readonly List<object[]> filters = new List<object[]>();

		public void SetFilter(int columnId, int logicalOperator, int comparisonOperator, long value)
		{
			filters.Add(new object[] { columnId, logicalOperator, comparisonOperator, value });
		}

		public void SetFilter(int columnId, int logicalOperator, int comparisonOperator, string value)
		{
			filters.Add(new object[] { columnId, logicalOperator, comparisonOperator, value });
		}
	}
}
