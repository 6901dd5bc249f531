/*
 * Runs the driver's custom tools, each chosen by the command's Name. BuildTable turns list
 * commands into grids: conversations and extended properties come from filtered queries, and every
 * other name becomes a Service Broker list built from a freshly populated BrokerObjectCollection.
 * Grid columns are marked as command parameters through DataTableExtraInfoManager, so a selected
 * row passes its values to the follow-up command. GetSourceCode returns broker scripts or
 * generated C# classes, and ExecuteAction opens dialogs. CommandTag packs a name and its
 * parameters into the XML that menu items carry back to these methods.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;

using DbView;
using DbViewDriver;
using SqlServer.Profiler;

namespace SqlServerDriver
{
	/// <summary>
	/// The Sql Server tools behind the driver's custom menu and popups: Service Broker objects,
	/// extended properties, class generators, table copy and the profiler configuration. Each is
	/// a custom command named here.
	/// </summary>
	class SqlServerTools
	{
		/// <summary>
		/// These names are matched exactly by the switches in BuildTable, GetSourceCode and
		/// ExecuteAction. The tags made by CommandTag must use the same strings.
		/// </summary>
		public const string BROKER_MESSAGES = "SB_MESSAGES";
		public const string BROKER_CONTRACTS = "SB_CONTRACTS";
		public const string BROKER_SERVICES = "SB_SERVICES";
		public const string BROKER_QUEUES = "SB_QUEUES";
		public const string BROKER_CONVERSATIONS = "SB_CONVERSATIONS";
		public const string BROKER_ADD = "SB_ADD";
		/// <summary>
		/// EXTPROPS lists property counts by object type and name. EXTPROP lists the properties
		/// themselves from ExtendedPropertiesTemplates.
		/// </summary>
		public const string EXTENDED_PROPERTIES = "EXTPROPS";
		public const string EXTENDED_PROPERTY = "EXTPROP";
		public const string EDIT_FIELD_INFO = "EDIT_FIELDINFO";
		/// <summary>
		/// The three class generators in GetSourceCode. Each reads the SCOPE parameter, and
		/// EF_CLASS also reads STYLE.
		/// </summary>
		public const string EF_CLASS = "EFCLASS";
		public const string LINQ_CLASS = "LINQCLASS";
		public const string PETAPOCO_CLASS = "PETAPOCOCLASS";
		public const string COPY_TABLE = "COPYTABLE";
		public const string PROFILER_CONFIGURATION = "PROFILER_CONFIG";

		/// <summary>
		/// The Service Broker scripts (BrokerScripting's command names), shown as text.
		/// </summary>
		static readonly string[] BROKER_SCRIPTS = { "SB_DROPMSG", "SB_DROPCONTRACT", "SB_DROPSERVICE", "SB_DROPQUEUE", "SB_ENDCONV", "SB_TOGACT", "SB_TOGSTAT" };

		/// <summary>
		/// The conversations of the database, newest last.
		/// </summary>
		const string CONVERSATIONS = @"
select ce.conversation_handle as [Conversation Handle], s.name as [Service], c.name as [Contract],
       ce.far_service as [Far Service], ce.state_desc as [State],
       case ce.is_initiator when 1 then 'Yes' else '' end as [Initiator], ce.lifetime as [Lifetime]
  from sys.conversation_endpoints ce
  join sys.services s on s.service_id = ce.service_id
  join sys.service_contracts c on c.service_contract_id = ce.service_contract_id
[[ where UPPER(s.name) like '%%' or UPPER(c.name) like '%%' or UPPER(ce.far_service) like '%%' ]]
 order by s.name, ce.lifetime";

		/// <summary>
		/// Returns one ON or OFF per queue name. BuildTable reads it only for BROKER_QUEUES, to
		/// fill the Status column.
		/// </summary>
		const string QUEUE_STATUS = "select name, case is_receive_enabled when 1 then 'ON' else 'OFF' end from sys.service_queues";

		/// <summary>
		/// Class 1 with minor_id &gt; 0 is a column property, and class 1 with minor_id 0 takes the
		/// object's type. Other classes show their class_desc, because the left join gives them no
		/// o row. The same expression is used in select and group by, so the two must stay
		/// identical.
		/// </summary>
		const string OBJECT_TYPE = @"case when ep.class = 1 and ep.minor_id > 0 then 'COLUMN'
            when ep.class = 1 then o.type_desc
            else ep.class_desc end";

		/// <summary>
		/// The extended properties by the object type ExtendedPropertiesTemplates names, and
		/// property name.
		/// </summary>
		const string EXTENDED_PROPERTY_TYPES = @"
select " + OBJECT_TYPE + @" as [Object Type],
       ep.name as [Property Name], count(*) as [Properties]
  from sys.extended_properties ep
  left join sys.objects o on ep.class = 1 and o.object_id = ep.major_id
[[ where UPPER(ep.name) like '%%' ]]
 group by " + OBJECT_TYPE + @", ep.name
 order by 1, 2";

		/// <summary>
		/// The property value is a sql_variant, converted to text. minor_id is matched through the
		/// column's ColumnId. When there is no row, the scalar query's default is returned.
		/// </summary>
		const string COLUMN_PROPERTY = @"
select convert(nvarchar(max), value) from sys.extended_properties
 where class = 1 and major_id = object_id(@table) and name = @property
   and minor_id = columnproperty(object_id(@table), @field, 'ColumnId')";

		/// <summary>
		/// Property edited when the command's PROP parameter is empty.
		/// </summary>
		const string DEFAULT_PROPERTY = "MS_Description";

		public static bool IsBrokerScript(Command command)
		{
			// A command is a broker script only when its exact name is in BROKER_SCRIPTS.
			return Array.IndexOf(BROKER_SCRIPTS, command.Name) != -1;
		}

		/// <summary>
		/// The tag of a menu item that runs the custom command name with the given action and
		/// parameters (name, value pairs).
		/// </summary>
		public static string CommandTag(string name, Command.CommandAction action, params string[] namesAndValues)
		{
			// The values come in pairs: ("TABLE", "Orders", "FIELD", "Id") adds two parameters. An
			// odd count makes namesAndValues[i + 1] run past the end of the array.
			Command command = new Command(Commands.Cmnd.Extension, name, action);
			for (int i = 0; i < namesAndValues.Length; i += 2)
				command.AddParam(namesAndValues[i], namesAndValues[i + 1]);
			return command.ToXml();
		}

		/// <summary>
		/// The grid of a custom list command.
		/// </summary>
		public static DataTable BuildTable(Command command, ViewContext context, string connectionString, bool caseSensitive, out string sql)
		{
			DataTable dt;
			// Stays empty for broker lists, which run no filtered template.
			sql = "";
			switch (command.Name)
			{
				case BROKER_CONVERSATIONS:
					dt = Query(connectionString, CONVERSATIONS, context.FilterString, caseSensitive, out sql);
					// The first column is the conversation handle, passed on to the conversation
					// scripts.
					new DataTableExtraInfoManager(dt).SetParam(dt.Columns[0], CmdParam.ConversationHandle);
					break;
				case EXTENDED_PROPERTIES:
					dt = Query(connectionString, EXTENDED_PROPERTY_TYPES, context.FilterString, caseSensitive, out sql);
					new DataTableExtraInfoManager(dt).SetParam(dt.Columns["Property Name"], "PROP");
					break;
				case EXTENDED_PROPERTY:
					dt = Query(connectionString, ExtendedPropertiesTemplates.GetExtendedPropertiesTemplate(command), context.FilterString, caseSensitive, out sql);
					// Only column-level results carry TABLE, FIELD and PROP. EDIT_FIELD_INFO in
					// ExecuteAction reads exactly these parameters.
					if (dt.Columns.Contains(ExtendedPropertiesTemplates.COLUMN_TABLE_COLUMN))
					{
						DataTableExtraInfoManager info = new DataTableExtraInfoManager(dt);
						info.SetParam(dt.Columns[ExtendedPropertiesTemplates.COLUMN_INDEX_SCHEMA_TABLE], "TABLE");
						info.SetParam(dt.Columns[ExtendedPropertiesTemplates.COLUMN_TABLE_COLUMN], "FIELD");
						info.SetParam(dt.Columns[ExtendedPropertiesTemplates.COLUMN_PROPERTY_NAME], "PROP");
					}
					break;
				// Any other name, including an unknown one, becomes a broker list. The whole
				// collection is populated on every call.
				default:
					BrokerObjectCollection brokerObjects = new BrokerObjectCollection();
					brokerObjects.Populate(connectionString);
					Dictionary<string, string> queueStatus = new Dictionary<string, string>();
					// Queue status is queried only for the queue list. For any other kind the
					// dictionary stays empty.
					if (command.Name == BROKER_QUEUES)
						foreach (DataRow dr in Helper.GenericQuery(connectionString, QUEUE_STATUS).Rows)
							queueStatus[dr[0].ToString()] = dr[1].ToString();
					dt = MakeBrokerTable(brokerObjects, command.Name, queueStatus);
					break;
			}
			// The grid is named after the command whatever the inner code set.
			dt.TableName = command.Name;
			return dt;
		}

		/// <summary>
		/// A list of one kind of broker object. Its columns carry the parameters the scripts of
		/// BrokerScripting read: the name (first column, and CONTRACT, SERVICE or QUEUE) and a
		/// queue's ACT, STAT and PROCNAME.
		/// </summary>
		internal static DataTable MakeBrokerTable(BrokerObjectCollection brokerObjects, string kind, Dictionary<string, string> queueStatus)
		{
			DataTable dt = new DataTable(kind);
			DataTableExtraInfoManager info = new DataTableExtraInfoManager(dt);
			// The default branch builds the queue list for BROKER_QUEUES and for any unmatched
			// kind.
			switch (kind)
			{
				case BROKER_MESSAGES:
					dt.Columns.Add("Message Type");
					dt.Columns.Add("Contracts");
					foreach (BrokerObjectCollection.MessageType m in brokerObjects.MessageTypes)
					{
						List<string> contracts = new List<string>();
						foreach (BrokerObjectCollection.Contract c in m.Contracts)
							contracts.Add(c.Name);
						dt.Rows.Add(m.Name, string.Join(", ", contracts.ToArray()));
					}
					break;
				case BROKER_CONTRACTS:
					info.SetParam(dt.Columns.Add("Contract"), CmdParam.ContractName);
					dt.Columns.Add("Message Types");
					dt.Columns.Add("Services");
					foreach (BrokerObjectCollection.Contract c in brokerObjects.Contracts)
					{
						List<string> messages = new List<string>();
						foreach (BrokerObjectCollection.MessageType m in c.Messages)
							messages.Add(string.Format("{0} SENT BY {1}", m.Name, c.GetUsage(m)));
						dt.Rows.Add(c.Name, string.Join(", ", messages.ToArray()), Names(c.Services));
					}
					break;
				case BROKER_SERVICES:
					info.SetParam(dt.Columns.Add("Service"), CmdParam.ServiceName);
					dt.Columns.Add("Queues");
					dt.Columns.Add("Contracts");
					foreach (BrokerObjectCollection.Service s in brokerObjects.Services)
						dt.Rows.Add(s.Name, Names(s.Queues), Names(s.Contracts));
					break;
				default:
					info.SetParam(dt.Columns.Add("Queue"), CmdParam.QueueName);
					info.SetParam(dt.Columns.Add("Status"), CmdParam.StatusFlag);
					info.SetParam(dt.Columns.Add("Activated"), CmdParam.ActivationFlag);
					info.SetParam(dt.Columns.Add("Activation Procedure"), CmdParam.ProcedureName);
					dt.Columns.Add("Max Readers", typeof(int));
					dt.Columns.Add("Services");
					foreach (BrokerObjectCollection.Queue q in brokerObjects.Queues)
					{
						string status;
						// status is left null when the queue's name is not in queueStatus, which
						// is always the case when kind is not BROKER_QUEUES.
						queueStatus.TryGetValue(q.Name, out status);
						dt.Rows.Add(q.Name, status, q.IsActivated ? "YES" : "NO", q.ActivationProc, q.MaxReaders, Names(q.Services));
					}
					break;
			}
			return dt;
		}

		/// <summary>
		/// A Service Broker script, or the C# class of the command's table.
		/// </summary>
		public static string GetSourceCode(Command command, string connectionString)
		{
			// Broker scripts are tested first, so they never need SCOPE or a table.
			if (IsBrokerScript(command))
				return BrokerScripting.MakeBrokerScript(command, connectionString);

			string table = new ViewContext(command).ObjectName;
			// The schema is read before the switch, so a name with no case below still costs this
			// query.
			SqlTableSchema schema = Helper.MakeSchemaFor(table, connectionString);
			// SCOPE must parse as an integer, or Convert.ToInt32 throws.
			int scope = Convert.ToInt32(command["SCOPE"]);
			switch (command.Name)
			{
				case EF_CLASS:
					// STYLE must be a ConfigStyle member name, or Enum.Parse throws
					// ArgumentException.
					EFClassGenerator.ConfigStyle style = (EFClassGenerator.ConfigStyle)Enum.Parse(typeof(EFClassGenerator.ConfigStyle), command["STYLE"]);
					return new EFClassGenerator("", table, schema).GenerateCode(connectionString, scope, style);
				case LINQ_CLASS:
					return new LinqTableGenerator(table, schema).GenerateCode(connectionString, scope);
				case PETAPOCO_CLASS:
					return new PetaPocoTableGenerator(table, schema).GenerateCode(connectionString, scope);
			}
			// Returned as SQL comment text instead of throwing.
			return string.Format("-- {0} has no source", command.Name);
		}

		/// <summary>
		/// The tools that open a dialog; refreshGrid is set when the grid may show a change.
		/// </summary>
		public static void ExecuteAction(Command command, Form owner, IConnectionConfig connections, string connectionString, string driverName, out bool refreshGrid)
		{
			// Only EDIT_FIELD_INFO can set this to true.
			refreshGrid = false;
			switch (command.Name)
			{
				case BROKER_ADD:
					BrokerObjectCollection brokerObjects = new BrokerObjectCollection();
					brokerObjects.Populate(connectionString);
					using (BrokerObjectAddForm form = new BrokerObjectAddForm(brokerObjects))
					{
						// the script runs on a worker thread; Refresh shows the new objects
						if (form.ShowDialog(owner) == DialogResult.OK && form.Script.Length > 0)
							new ContentRefreshThreadClass(owner, connectionString, form.Script).KickOffThread();
					}
					break;
				case EDIT_FIELD_INFO:
					// These parameters come from the columns that BuildTable marks in the
					// EXTENDED_PROPERTY grid.
					string table = command["TABLE"];
					string field = command["FIELD"];
					string property = (command["PROP"].Length > 0) ? command["PROP"] : DEFAULT_PROPERTY;
					// The current value, or "" when the column has no such property yet.
					string value = Helper.GenericScalarQuery(connectionString, COLUMN_PROPERTY, "",
						new SqlParameter("@table", table), new SqlParameter("@field", field), new SqlParameter("@property", property));
					using (MetaDataEditorForm form = new MetaDataEditorForm(connectionString, table, field, property, value))
					{
						// Cancel leaves the grid as it is.
						refreshGrid = (form.ShowDialog(owner) == DialogResult.OK);
					}
					break;
				case COPY_TABLE:
					// Only connections with the same driver name are offered as copy targets.
					List<ConnectionInfo> targets = new List<ConnectionInfo>();
					foreach (ConnectionInfo ci in connections.GetConnections())
						if (ci.Driver == driverName)
							targets.Add(ci);
					using (CopyTableForm form = new CopyTableForm(connectionString, new ViewContext(command).ObjectName, targets))
					{
						// The dialog's result is not read, so the grid is not refreshed after a
						// copy.
						form.ShowDialog(owner);
					}
					break;
				case PROFILER_CONFIGURATION:
					// Initialise runs against this connection before the editor opens.
					new ProfilerConfiguration().Initialise(connectionString);
					EditProfilerConfiguration(owner);
					break;
			}
		}

		/// <summary>
		/// Shows the last used trace configuration (events, columns and their filters) over the
		/// server's trace events and columns, and keeps it on OK.
		/// </summary>
		internal static void EditProfilerConfiguration(Form owner)
		{
			const string KEY = SqlServerSettingsMgr.SQLSERVER_SETTING_PROFILER_LASTUSED;
			string name = "";
			ProfilerEventsConfiguration[] events = null;
			ProfilerColumnConfiguration[] columns = null;
			// Runs before Get, so the stored configuration is read in its current format.
			ProfilerSettings.CheckAndUpgrade();
			string xml = ProfilerSettings.Get(KEY);
			// With nothing stored, the form gets an empty name and null event and column arrays.
			if (xml.Length > 0)
				ProfilerConfiguration.LoadXml(xml, out name, out events, out columns);
			using (ProfileConfigurationForm form = new ProfileConfigurationForm(name, events, columns, ProfileConfigurationForm.Tab.events))
			{
				// Cancel returns without touching the settings.
				if (form.ShowDialog(owner) != DialogResult.OK)
					return;
				// Update changes the stored value and Save persists it, in that order.
				ProfilerSettings.Update(KEY, ProfilerConfiguration.ToXml(KEY, form.ConfigName, form.SelectedEvents, form.SelectedColumns));
				SqlServerSettingsMgr.Instance.Save();
			}
		}

		private static DataTable Query(string connectionString, string template, string filter, bool caseSensitive, out string sql)
		{
			// The @filter parameter is passed even when an empty filter has removed every section
			// that used it.
			sql = SqlServerTemplates.Templates.ProcessFilterClause(template, filter, caseSensitive);
			return Helper.GenericQuery(connectionString, sql, SqlServerTemplates.Templates.FilterParameter(filter));
		}

		/// <summary>
		/// Elements must be Service, Queue or Contract. Any other element fails the Contract cast.
		/// </summary>
		private static string Names(System.Collections.ArrayList brokerObjects)
		{
			List<string> names = new List<string>();
			foreach (object o in brokerObjects)
			{
				if (o is BrokerObjectCollection.Service)
					names.Add(((BrokerObjectCollection.Service)o).Name);
				else if (o is BrokerObjectCollection.Queue)
					names.Add(((BrokerObjectCollection.Queue)o).Name);
				else
					names.Add(((BrokerObjectCollection.Contract)o).Name);
			}
			return string.Join(", ", names.ToArray());
		}
	}
}
