/*
 * Describes one trace column: its numeric id, title, SQL data type and an optional filter text.
 * Instances come either from values read off the server or from a single column XML element
 * written by ToXml, so feeding ToXml output back to the XML constructor restores the same
 * settings. The static GetEventData turns a captured event's value for the column into display
 * text. The static SetFilter turns the Filter text into one or more filter calls on a trace
 * reader, using MapOperator for the comparison code. Duration (id 13) arrives from the reader in
 * microseconds but is shown and filtered in milliseconds, so these two methods scale it by 1000 in
 * opposite directions.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace SqlServer.Profiler
{
    public class ProfilerColumnConfiguration
    {
        /// <summary>
        /// Used when building columns from the server catalogue; Filter stays null until set.
        /// </summary>
        public ProfilerColumnConfiguration(int id, string title, string dataType)
        {
            Id = id;
            Title = title;
            DataType = dataType;
        }

        /// <summary>
        /// Expects one element with Id, Title and DataType attributes. If one is missing, the
        /// indexer returns null and reading .Value throws NullReferenceException. A non-numeric Id
        /// makes Convert.ToInt32 throw FormatException.
        /// </summary>
        public ProfilerColumnConfiguration(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            string idVal = doc.DocumentElement.Attributes["Id"].Value;
            Id = Convert.ToInt32(idVal);
            Title = doc.DocumentElement.Attributes["Title"].Value;
            DataType = doc.DocumentElement.Attributes["DataType"].Value;

            // If it's there, read the filter info (backwards compatibility
            if (doc.DocumentElement.Attributes["Filter"] != null)
            {
                // Filter stays null when the attribute is absent. ToXml writes the attribute on
                // every column, so a saved column with no filter reads back as an empty string
                // instead. The IsNullOrEmpty checks in SetFilter and FilterToString treat null and
                // empty the same.
                Filter = doc.DocumentElement.Attributes["Filter"].Value;
            }
        }

        #region Interface
        public int Id { get; set; }
        public string Title { get; set; }
        public string DataType { get; set; }

        // If there's a description, the relevant help text for this column.
        public string Description
        {
            get
            {
                // Ids missing from the help table, which holds 1 to 64, give an empty string
                // rather than throwing.
                if (helpText.ContainsKey(Id))
                {
                    return helpText[Id];
                }
                return "";
            }
        }

        // Map the column data type to a field type for the grid control
        public string Type
        {
            get
            {
                // Only the exact lowercase names match. For example, "bigint" gives "I" and
                // "datetime" gives "D", while "nvarchar", "image" or any unknown type falls
                // through to "S".
                switch (DataType)
                {
                    case "bigint":
                    case "int":
                        return "I";
                    case "datetime":
                        return "D";
                    default:
                        return "S";
                }
            }
        }

        /// <summary>
        /// The filter is a string in the form &lt;op&gt; &lt;rhs&gt;
        /// <op> : >, >=, =, <>, !=, like, notlike
        /// <rhs> : string or number (long). There's no magic for "wildcards" - so <rhs> of abc%
        /// will return rows with column values beginning abc, but rhs of %abc will return no rows
        /// </summary>
        public string Filter { get; set; }
        #endregion

        /// <summary>
        /// Returns only Title, so two columns with the same title look identical wherever the
        /// object is shown as text.
        /// </summary>
        public override string ToString()
        {
            return Title;
        }

        public string ToXml()
        {
            // Only Filter is escaped, as its operators and values hold '&', '<' and '"'.
            // Title and DataType are written raw, so a quote or '<' in them produces XML that
            // LoadXml cannot read back.
            string template = @"<column Id=""{0}"" Title=""{1}"" DataType=""{2}"" Filter=""{3}""/>";

            // A null or empty Filter becomes an empty attribute value; any other filter goes
            // through EncodeXml first.
            return string.Format(template, Id, Title, DataType, string.IsNullOrEmpty(Filter) ? "" : EncodeXml(Filter));
        }

        private string EncodeXml(string text)
        {
            // SecurityElement.Escape replaces the five XML special characters with entity
            // references; for example "<> 5" becomes "&lt;&gt; 5", which LoadXml decodes back to
            // the original.
            return System.Security.SecurityElement.Escape(text);
        }

        /// <summary>
        /// Reads the event value for the column's id with the getter that matches its data type and
        /// returns it as text. Only "bigint" gets extra handling. "nvarchar", "text" and any
        /// unlisted type are all read as a string.
        /// </summary>
        public static string GetEventData(ExpressProfiler.ProfilerEvent evt, ProfilerColumnConfiguration column)
        {
            switch (column.DataType)
            {
                case "bigint":
                    long val = evt.GetLong(column.Id);
                    // Integer division truncates, so a raw Duration of 2,500,900 shows as 2500,
                    // and anything under 1000 shows as 0.
                    if (column.Id == 13)
                        val = val / 1000;       // Convert Duration from microseconds to milliseconds
                    return val.ToString();
                case "int":
                    return evt.GetInt(column.Id).ToString();
                case "datetime":
                    // DateTime.ToString uses the current culture's format, so the same event can
                    // display differently on different machines.
                    return evt.GetDateTime(column.Id).ToString();
                case "image":
                    return (evt.GetByte(column.Id)).ToString();
                case "uniqueidentifier":
                    return (evt.GetGuid(column.Id)).ToString();
                case "nvarchar":
                case "text":
                    return evt.GetString(column.Id);
                default:
                    return evt.GetString(column.Id);
            }
        }

        /// <summary>
        /// Sets a particular column up (if it contains the filter) as a column to filter on
        /// in the Express Profiler reader.
        /// </summary>
        /// <param name="rdr"></param>
        /// <param name="column"></param>
        public static void SetFilter(ExpressProfiler.RawTraceReader rdr, ProfilerColumnConfiguration column)
        {
            // No filter text, or text that ProfileFilter cannot parse, leaves the reader unchanged
            // and reports nothing.
            if (string.IsNullOrEmpty(column.Filter))
                return;

            ProfileFilter filter;
            if (!ProfileFilter.TryParse(column.Filter, out filter))
                return;
            string filterValue = filter.Rhs;
            // The operator code is computed once and reused for every value added below.
            int filterOp = MapOperator(filter.Operator);

            // Numeric columns take a single long value, joined with AND. A right-hand side that
            // does not parse as long is dropped without error.
            if (column.DataType == "bigint" || column.DataType == "int")
            {
                long value;
                if (long.TryParse(filterValue, out value))
                {
                    // One correction in case they want to filter duration - GUI input will be in milliseconds, while
                    // profiler will be providing us with it in microseconds
                    if (column.Id == 13)
                        value = value * 1000;

                    // Example: a Duration filter with Op.gt and right-hand side 5 reaches the
                    // reader as operator code 2 and value 5000.
                    rdr.SetFilter(column.Id, ExpressProfiler.LogicalOperators.AND, filterOp, value);
                }
            }
            else
            {
                bool connectWithOr;
                // ParseStringFilter splits the right-hand side into one or more values and reports
                // through connectWithOr how they should be joined.
                string[] valList = ProfileFilter.ParseStringFilter(filter.Rhs, filter.Operator, out connectWithOr);

                int logicalOperator = ExpressProfiler.LogicalOperators.AND;
                foreach (string val in valList)
                {
                    if (filter.Operator == ProfileFilter.Op.like || filter.Operator == ProfileFilter.Op.notlike)
                    {
                        // like and notlike match anywhere in the text: the value abc is sent as
                        // %abc%, so a column holding xabcy matches.
                        filterValue = "%" + val + "%";
                    }
                    else
                    {
                        filterValue = val;
                    }
                    // Each value becomes its own SetFilter call on the same column id, in the
                    // order ParseStringFilter returned them.
                    rdr.SetFilter(column.Id, logicalOperator, filterOp, filterValue);
                    // When ParseStringFilter says the values connect with OR, the first value is
                    // joined with AND and every later value with OR. Otherwise all are ANDed.
                    if (connectWithOr)
                    {
                        logicalOperator = ExpressProfiler.LogicalOperators.OR;
                    }
                }
            }
        }
        /// <summary>
        /// Maps the filter operator to the comparison code used by the trace reader
        /// </summary>
        private static int MapOperator(ProfileFilter.Op op)
        {
            // These numbers are the comparison codes the trace reader expects, and they must stay
            // in step with it. Any operator not listed falls back to 0 (equals).
            switch (op)
            {
                case ProfileFilter.Op.eq:
                    return 0;
                case ProfileFilter.Op.noteq:
                    return 1;
                case ProfileFilter.Op.gt:
                    return 2;
                // gteq maps to 4 and lt maps to 3, so the codes do not follow the order of the
                // cases.
                case ProfileFilter.Op.gteq:
                    return 4;
                case ProfileFilter.Op.lt:
                    return 3;
                case ProfileFilter.Op.lteq:
                    return 5;
                case ProfileFilter.Op.like:
                    return 6;
                case ProfileFilter.Op.notlike:
                    return 7;
            }
            // Reached only for an Op value that has no case above.
            return 0;
        }
        /// <summary>
        /// Colum help text
        /// </summary>
        static Dictionary<int, string> helpText = new Dictionary<int, string>
            {
                {1,"TextData: Text value dependent on the event class that is captured in the trace."},
	            {2,"BinaryData: Binary value dependent on the event class captured in the trace. "},
	            {3,"DatabaseID: ID of the database specified by the USE database statement, or the default database if no USE database statement is issued for a given connection. The value for a database can be determined by using the DB_ID function. "},
	            {4,"TransactionID: System-assigned ID of the transaction. "},
	            {5,"LineNumber: Contains the number of the line that contains the error. For events that involve Transact-SQL statements, like SP:StmtStarting, the LineNumber contains the line number of the statement in the stored procedure or batch. "},
	            {6,"NTUserName: Microsoft® Windows® user name. "},
	            {7,"NTDomainName: Windows domain to which the user belongs. "},
	            {8,"HostName: Name of the client computer that originated the request. "},
	            {9,"ClientProcessID: ID assigned by the client computer to the process in which the client application is running. "},
	            {10,"ApplicationName: Name of the client application that created the connection to an instance of SQL Server. This column is populated with the values passed by the application rather than the displayed name of the program. "},
	            {11,"LoginName: SQL Server login name of the client. "},
	            {12,"SPID: Server Process ID assigned by SQL Server to the process associated with the client. "},
	            {13,"Duration: Amount of elapsed time (in milliseconds) taken by the event. This data column is not populated by the Hash Warning event. "},
	            {14,"StartTime Time at which the event started, when available. "},
	            {15,"EndTime Time at which the event ended. This column is not populated for starting event classes, such as SQL:BatchStarting or SP:Starting. It is also not populated by the Hash Warning event. "},
	            {16,"Reads Number of logical disk reads performed by the server on behalf of the event. This column is not populated by the Lock:Released event. "},
	            {17,"Writes Number of physical disk writes performed by the server on behalf of the event. "},
	            {18,"CPU Amount of CPU time (in milliseconds) used by the event. "},
	            {19,"Permissions Represents the bitmap of permissions used by Security Auditing. "},
	            {20,"Severity Severity level of an exception. "},
	            {21,"EventSubClass Type of event subclass. This data column is not populated for all event classes. "},
	            {22,"ObjectID System-assigned ID of the object. "},
	            {23, "Success Success of the permissions usage attempt used for auditing. 1 = success 0 = failure "},
	            {24, "IndexID ID for the index on the object affected by the event. To determine the index ID for an object, use the indid column of the sysindexes system table. "},
	            {25, "IntegerData Integer value dependent on the event class captured in the trace. "},
	            {26, "ServerName Name of the instance of SQL Server (either servername or servername\\instancename) being traced. "},
	            {27, "EventClass Type of event class being recorded. "},
	            {28, "ObjectType Type of object (such as table, function, or stored procedure). "},
	            {29, "NestLevel The nesting level at which this stored procedure is executing. See @@NESTLEVEL (Transact-SQL). "},
	            {30, "State Server state, in case of an error. "},
	            {31, "Error Error number. "},
	            {32, "Mode Lock mode of the lock acquired. This column is not populated by the Lock:Released event. "},
	            {33, "Handle Handle of the object referenced in the event. "},
	            {34, "ObjectName Name of object accessed. "},
	            {35, "DatabaseName Name of the database specified in the USE database statement. "},
	            {36, "FileName Logical name of the file name modified. "},
	            {37, "OwnerName Owner name of the referenced object. "},
	            {38, "RoleName Name of the database or server-wide role targeted by a statement. "},
	            {39, "TargetUserName User name of the target of some action. "},
	            {40, "DBUserName SQL Server database username of the client. "},
	            {41, "LoginSid Security identifier (SID) of the logged-in user. "},
	            {42, "TargetLoginName Login name of the target of some action. "},
	            {43, "TargetLoginSid SID of the login that is the target of some action. "},
	            {44, "ColumnPermissions Column-level permissions status; used by Security Auditing. "},
	            {45, "LinkedServerName Name of the linked server. "},
	            {46, "ProviderName Name of the OLE DB provider. "},
	            {47, "MethodName Name of the OLE DB method. "},
	            {48, "RowCounts Number of rows in the batch. "},
	            {49, "RequestID ID of the request containing the statement. "},
	            {50, "XactSequence A token to describe the current transaction. "},
	            {51, "EventSequence Sequence number for this event. "},
	            {52, "BigintData1 bigint value, which is dependent on the event class captured in the trace. "},
	            {53, "BigintData2 bigint value, which is dependent on the event class captured in the trace. "},
	            {54, "GUID GUID value, which is dependent on the event class captured in the trace. "},
	            {55, "IntegerData2 Integer value, which is dependent on the event class captured in the trace. "},
	            {56, "ObjectID2 ID of the related object or entity, if available. "},
	            {57, "Type Integer value, which is dependent on the event class captured in the trace. "},
	            {58, "OwnerID Type of the object that owns the lock. For lock events only. "},
	            {59, "ParentName Name of the schema the object is within. "},
	            {60, "IsSystem Indicates whether the event occurred on a system process or a user process. 1 = system 0 = user. "},
	            {61, "Offset Starting offset of the statement within the stored procedure or batch. "},
	            {62, "SourceDatabaseID ID of the database in which the source of the object exists. "},
	            {63, "SqlHandle 64-bit hash based on the text of an ad hoc query or the database and object ID of an SQL object. This value can be passed to sys.dm_exec_sql_text() to retrieve the associated SQL text. "},
	            {64, "SessionLoginName The login name of the user who originated the session. For example, if you connect to SQL Server using Login1 and execute a statement as Login2, SessionLoginName displays Login1, while LoginName displays Login2. This data column displays both SQL Server and Windows logins. "},
            };

    }
}
