// Stand-in for the ExpressProfiler library's trace event, which cannot be had here: only the
// getters the Sql Server driver's profiler columns call (ProfilerColumnConfiguration.GetEventData).
using System;

namespace ExpressProfiler
{
	/// <summary>
	/// One traced event: its column values by trace column id. A column the trace did not send
	/// reads as the type's empty value.
	/// </summary>
	public class ProfilerEvent
	{
		readonly object[] columns = new object[65];

		public long GetLong(int column)
		{
			return (columns[column] == null) ? 0 : Convert.ToInt64(columns[column]);
		}

		public int GetInt(int column)
		{
			return (columns[column] == null) ? 0 : Convert.ToInt32(columns[column]);
		}

		public DateTime GetDateTime(int column)
		{
			return (columns[column] == null) ? DateTime.MinValue : Convert.ToDateTime(columns[column]);
		}

		public byte[] GetByte(int column)
		{
			return (columns[column] as byte[]) ?? new byte[0];
		}

		public Guid GetGuid(int column)
		{
			return (columns[column] == null) ? Guid.Empty : (Guid)columns[column];
		}

		public string GetString(int column)
		{
			return (columns[column] == null) ? "" : columns[column].ToString();
		}
	}
}
