/*
 * Loads the server's trace catalogue into static arrays: every trace column, every event with its
 * category, and the event-to-column bindings. Initialise must run before the lookups. It must also
 * run before ProfilerEventsConfiguration.GetConnectedColumnIds, which reads Bindings directly. The
 * instance DataTables only stage that load. The static helpers work on arrays the caller supplies:
 * choosing an event's bound columns, describing active filters, and saving or restoring a named
 * set of events and columns as XML. The element text in that XML is produced and parsed by the two
 * configuration classes.
 */
using System;
using System.Collections.Generic;

namespace SqlServer.Profiler
{
    class ProfilerConfiguration
    {
        #region Vars

        /// <summary>
        /// Shared by every instance. They stay null until the first Initialise call, and each later
        /// call replaces them.
        /// </summary>
        public static ProfilerColumnConfiguration[] ColumnConfig;
        public static ProfilerEventsConfiguration[] EventConfig;
        /// <summary>
        /// One row per binding: [n,0] is the event id and [n,1] the column id. For example, the row
        /// {12,1} means event 12 carries column 1.
        /// </summary>
        public static int[,] Bindings;

        System.Data.DataTable profileColumns;
        System.Data.DataTable profileEvents;

        #endregion

        #region Access to config items
        public ProfilerColumnConfiguration GetColumnConfigByIndex(int index)
        {
            // The index is a position in ColumnConfig, which Initialise fills in trace_column_id
            // order; an index out of range throws IndexOutOfRangeException.
            return ColumnConfig[index];
        }
        public ProfilerColumnConfiguration GetColumnConfigById(int id)
        {
            // Linear scan that returns the first column with the id, or null when none has it, so
            // callers must check for null.
            ProfilerColumnConfiguration found = null;
            foreach (ProfilerColumnConfiguration config in ColumnConfig)
            {
                if (config.Id == id)
                {
                    found = config;
                    break;
                }
            }
            return found;
        }
        public ProfilerEventsConfiguration GetEventConfigByIndex(int index)
        {
            return EventConfig[index];
        }
        public ProfilerEventsConfiguration GetEventConfigById(int id)
        {
            // Returns null when no event has the id.
            ProfilerEventsConfiguration found = null;
            foreach (ProfilerEventsConfiguration config in EventConfig)
            {
                if (config.Id == id)
                {
                    found = config;
                    break;
                }
            }
            return found;
        }
        #endregion

        #region Initialise
        /// <summary>
        /// Reads the profile events / columns from the database
        /// </summary>
        public void Initialise(string connectionString)
        {
            // One connection and one command serve all three queries in turn. Each DataTable.Load
            // reads its result set before CommandText is changed for the next query.
            using (System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(connectionString))
            {
                using (System.Data.SqlClient.SqlCommand cmd = conn.CreateCommand())
                {
                    // Get the columns
                    cmd.CommandText = @"
select * from sys.trace_columns order by trace_column_id
";
                    profileColumns = new System.Data.DataTable();
                    conn.Open();
                    System.Data.SqlClient.SqlDataReader rdr = cmd.ExecuteReader();
                    profileColumns.Load(rdr);

                    // Get the event categories
                    cmd.CommandText = @"
select sc.category_id, sc.name as category_name, 
       trace_event_id, ev.name as event_name
  from sys.trace_categories sc 
  join sys.trace_events ev on sc.category_id = ev.category_id
 order by case when sc.name='TSQL' then ' ' else sc.name end, ev.name
";
                    // The CASE maps the TSQL category to a single space, which sorts before any
                    // other category name. TSQL events therefore come first, the other categories
                    // follow alphabetically, and events within each category are sorted by name.
                    profileEvents = new System.Data.DataTable();
                    rdr = cmd.ExecuteReader();
                    profileEvents.Load(rdr);

                    cmd.CommandText = @"
select trace_event_id, trace_column_id from sys.trace_event_bindings
";
                    System.Data.DataTable eventBindings = new System.Data.DataTable();
                    rdr = cmd.ExecuteReader();
                    eventBindings.Load(rdr);
                    Bindings = new int[eventBindings.Rows.Count, 2];
                    int count = 0;
                    foreach (System.Data.DataRow dr in eventBindings.Rows)
                    {
                        // The unboxing casts to short require the id columns to arrive as Int16;
                        // any other type throws InvalidCastException.
                        Bindings[count, 0] = (short)dr[0];
                        Bindings[count++, 1] = (short)dr[1];
                    }
                    conn.Close();
                }
            }

            // Columns are read by position: 0 is the id, 1 the name and 2 the type name of
            // sys.trace_columns. The select * therefore depends on that column order.
            ColumnConfig = new ProfilerColumnConfiguration[profileColumns.Rows.Count];
            {
                int count = 0;
                foreach (System.Data.DataRow dr in profileColumns.Rows)
                {
                    ColumnConfig[count++] = new ProfilerColumnConfiguration((short)dr[0], dr[1].ToString(), dr[2].ToString());
                }
                EventConfig = new ProfilerEventsConfiguration[profileEvents.Rows.Count];
                count = 0;
                foreach (System.Data.DataRow dr in profileEvents.Rows)
                {
                    // Positions follow the event query: 2 is the event id, 3 the event name, 0 the
                    // category id and 1 the category name. This matches the constructor's order of
                    // id, title, categoryId, categoryName.
                    EventConfig[count++] = new ProfilerEventsConfiguration((short)dr[2], dr[3].ToString(), (short)dr[0], dr[1].ToString());
                }
            }
        }

        /// <summary>
        /// Returns the columns that are connected to the event
        /// </summary>
        /// <param name="eventConfig"></param>
        /// <param name="columns"></param>
        /// <returns></returns>
        public static int[] GetConnectedColumns(ProfilerEventsConfiguration eventConfig, ProfilerColumnConfiguration[] columns)
        {
            List<int> matches = new List<int>();
            // Result order follows the columns array, not the bindings, and a column appears once
            // for each entry in that array. For example, columns [13, 1] checked against bindings
            // for 1, 12 and 13 give [13, 1].
            int[] allConnected = eventConfig.GetConnectedColumnIds();
            foreach (ProfilerColumnConfiguration col in columns)
            {
                foreach (int conn in allConnected)
                {
                    if (col.Id == conn)
                    {
                        matches.Add(conn);
                        break;
                    }
                }
            }
            return matches.ToArray();
        }

        /// <summary>
        /// Displays the configured filters.
        /// </summary>
        /// <param name="columns"></param>
        /// <returns></returns>
        public static string FilterToString(ProfilerColumnConfiguration[] columns)
        {
            string res = "";
            ProfileFilter filter;

            foreach (ProfilerColumnConfiguration col in columns)
            {
                // Columns that are null, have no filter, or have a filter that fails to parse are
                // skipped without notice.
                if (col != null && !string.IsNullOrEmpty(col.Filter) && ProfileFilter.TryParse(col.Filter, out filter))
                {
                    if (res.Length > 0)
                        res += " AND ";
                    // Parts are joined with " AND " whatever logic SetFilter uses within a column.
                    // When no column has a usable filter, the result is an empty string.
                    res += col.Title + " " + filter.OperatorName + " " + filter.Rhs;
                }
            }
            return res;
        }
        #endregion

        #region Xml Support

        /// <summary>
        /// Output a given configuration as xml
        /// </summary>
        /// <param name="name">name (required) for the configuration</param>
        /// <param name="events"></param>
        /// <param name="columns"></param>
        /// <returns></returns>
        public static string ToXml(string key, string name, ProfilerEventsConfiguration[] events, ProfilerColumnConfiguration[] columns)
        {
            // The key becomes the root element name and must be a valid XML name. name is
            // escaped, so any text reads back.
            string res = string.Format("<{0} name=\"{1}\">\n", key, System.Security.SecurityElement.Escape(name));
            // The layout is the root element, then an events section with one element per event,
            // then a columns section; LoadXml finds the elements by these section names.
            res += "<events>\n";
            foreach (ProfilerEventsConfiguration ev in events)
            {
                res += ev.ToXml() + "\n";
            }
            res += "</events>\n";
            res += "<columns>\n";
            foreach (ProfilerColumnConfiguration col in columns)
            {
                res += col.ToXml() + "\n";
            }

            res += "</columns>\n";
            res += string.Format("</{0}>", key);
            return res;
        }

        /// <summary>
        /// Loads a given XML configuration
        /// </summary>
        /// <param name="xml"></param>
        /// <param name="events"></param>
        /// <param name="columns"></param>
        /// <returns></returns>
        public static string LoadXml(string xml, out string name, out ProfilerEventsConfiguration[] events, out ProfilerColumnConfiguration[] columns)
        {
            string key = "";
            List<ProfilerEventsConfiguration> evts = new List<ProfilerEventsConfiguration>();
            List<ProfilerColumnConfiguration> cols = new List<ProfilerColumnConfiguration>();

            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            // Malformed XML throws XmlException here, and nothing in this method catches it.
            doc.LoadXml(xml);

            key = doc.DocumentElement.Name;
            System.Xml.XmlAttribute nameNode = doc.DocumentElement.Attributes["name"];
            // A root element without a name attribute gives an empty name rather than an error.
            name = (nameNode == null ? "" : nameNode.Value);

            // The // path finds event elements under an events element at any depth, not only
            // directly under the root. Each match is re-parsed on its own through OuterXml.
            System.Xml.XmlNodeList tnList = doc.SelectNodes("//events/event");
            foreach (System.Xml.XmlNode x in tnList)
            {
                evts.Add(new ProfilerEventsConfiguration(x.OuterXml));
            }
            tnList = doc.SelectNodes("//columns/column");
            foreach (System.Xml.XmlNode x in tnList)
            {
                cols.Add(new ProfilerColumnConfiguration(x.OuterXml));
            }
            events = evts.ToArray();
            columns = cols.ToArray();
            // Returns the root element name, which is the key given to ToXml.
            return key;
        }
        #endregion
    }
}
