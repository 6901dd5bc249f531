/*
 * Tests for the SQL Server tools: profiler filters and configuration, the Entity Framework, LINQ
 * to SQL and PetaPoco code generators, template tag resolution, Service Broker scripts, grids and
 * the add form, extended property scripts, the description editor and the driver's menus.
 * OrderItems and OrderBroker are the shared fixtures: one table schema and one set of broker
 * objects linked to each other. Dialogs are driven by DialogDriver handlers registered before the
 * action that opens them. ClosedServer gives an address where nothing listens, so every path that
 * needs the database fails and the tests check how the tools handle that failure.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

using DbViewDriver;
using SqlServer.Profiler;
using SqlServerDriver;
using Xunit;

namespace DbView.Tests
{
    public class SqlServerToolsTests
    {
        /// <summary>
        /// Same field-grid headers the driver tests use; Populate receives them as its column
        /// names.
        /// </summary>
        const string FIELD_COLUMNS = "Field Name|Type|Length|Dp|PKey?|Auto?|FKey?|Index?|Calc?|Def?|Default/Computed|Nulls?";

        /// <summary>
        /// sales.order_items: a key with identity, a required text and a nullable decimal.
        /// </summary>
        static SqlTableSchema OrderItems()
        {
            // The space in "unit price" tests name conversion, and its empty Nulls? cell makes it
            // nullable while the other two are "No".
            DataTable dt = new DataTable();
            foreach (string name in FIELD_COLUMNS.Split('|'))
            {
                dt.Columns.Add(name);
            }
            dt.Rows.Add("item_id", "int", "4", "", "Yes", "(1,1)", "", "Yes", "", "", "", "No");
            dt.Rows.Add("order_no", "nvarchar", "20", "", "", "", "", "", "", "", "", "No");
            dt.Rows.Add("unit price", "decimal", "10", "2", "", "", "", "", "", "", "", "");
            SqlTableSchema schema = new SqlTableSchema();
            schema.Populate(dt, FIELD_COLUMNS.Split('|'));
            return schema;
        }

        /// <summary>
        /// A contract of two messages used by a service on an activated queue.
        /// </summary>
        static BrokerObjectCollection OrderBroker()
        {
            // Message ids 1 and 2, contract 5, queue 7 and service 9 are distinct. Each object is
            // also added to the collection lists, which the drop scripts and grids search by name.
            BrokerObjectCollection broker = new BrokerObjectCollection();
            BrokerObjectCollection.MessageType order = new BrokerObjectCollection.MessageType(1, "OrderMsg");
            BrokerObjectCollection.MessageType reply = new BrokerObjectCollection.MessageType(2, "ReplyMsg");
            BrokerObjectCollection.Contract contract = new BrokerObjectCollection.Contract(5, "OrderContract");
            BrokerObjectCollection.Queue queue = new BrokerObjectCollection.Queue(7, "OrderQueue");
            BrokerObjectCollection.Service service = new BrokerObjectCollection.Service(9, "OrderService");
            contract.AddMessage(order);
            contract.AddMessage(reply);
            // The usages record which side sends each message; the contract grid and the recreated
            // contract scripts are built from them.
            contract.AddUsage(order, "INITIATOR");
            contract.AddUsage(reply, "TARGET");
            // The activation procedure, reader count and activation flag are what the queue grid
            // and the add form's queue picker read back.
            queue.ActivationProc = "ProcessOrders";
            queue.MaxReaders = 2;
            queue.IsActivated = true;
            service.AddContract(contract);
            service.AddQueue(queue);
            broker.MessageTypes.AddRange(new[] { order, reply });
            broker.Contracts.Add(contract);
            broker.Queues.Add(queue);
            broker.Services.Add(service);
            return broker;
        }

        static string ClosedServer()
        {
            // Binding to port 0 gets a free port and stopping frees it again, leaving a
            // "host,port" address with nothing listening, so connections fail at once.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return "localhost," + port;
        }

        static ConnectionInfo Connection(string name, string server)
        {
            ConnectionInfo ci = new ConnectionInfo();
            ci.Name = name;
            // The driver name marks the connection for the Sql Server driver; the copy test lists
            // it in its connection choices.
            ci.Driver = "Sql Server";
            ci.Server = server;
            ci.Database = "Sales";
            ci.UID = "sa";
            return ci;
        }

        /// <summary>
        /// GetCurrentConnection returns the first listed connection; setting and saving do nothing,
        /// so these tests check no persistence through this class.
        /// </summary>
        class Connections : IConnectionConfig
        {
            public List<ConnectionInfo> List = new List<ConnectionInfo>();
            public List<ConnectionInfo> GetConnections() { return List; }
            public ConnectionInfo GetCurrentConnection() { return List[0]; }
            public void SetCurrentConnection(ConnectionInfo connInfo) { }
            public void Save(List<ConnectionInfo> connectionList) { }
        }

        /// <summary>
        /// The command of a popup item with the grid row's parameters, as the program makes it.
        /// </summary>
        static Command RowCommand(string tag, DataTable grid, int row)
        {
            // Each cell is added under its position name from TableParameterName and, where the
            // grid's extra info gives the column a parameter name, also under that name. This is
            // how the QUEUE, STAT and other values reach the broker commands.
            Command command = Command.Translate(tag);
            DataTableExtraInfoManager info = new DataTableExtraInfoManager(grid);
            for (int i = 0; i < grid.Columns.Count; i++)
            {
                command.AddParam(Command.TableParameterName(i), grid.Rows[row][i].ToString());
                if (info.Param(grid.Columns[i]).Length > 0)
                {
                    command.AddParam(info.Param(grid.Columns[i]), grid.Rows[row][i].ToString());
                }
            }
            return command;
        }

        /// <summary>
        /// First throws when no item has the name, which fails the test rather than returning null.
        /// </summary>
        static CustomMenuItem Item(CustomMenuItem menu, string name)
        {
            return menu.Items.First(i => i.Name == name);
        }

        [Fact]
        public void ProfileFilterRulesHold()
        {
            ProfileFilterTests.DoTests();
        }

        [Fact]
        public void ProfilerFiltersAndNamesReadBackAndReachTheTrace()
        {
            ProfileFilter filter;
            // A right-hand side containing "==" still survives ToString and TryParse with its
            // column id and operator unchanged.
            Assert.True(ProfileFilter.TryParse(new ProfileFilter(2, ProfileFilter.Op.noteq, "a==b").ToString(), out filter));
            Assert.Equal(new object[] { 2, ProfileFilter.Op.noteq, "a==b" }, new object[] { filter.ColumnId, filter.Operator, filter.Rhs });

            // Filter strings start with the column id and then an operator and a value; the text
            // filter carries quotes, '&' and '<' so the XML round trip below must escape them.
            ProfilerColumnConfiguration duration = new ProfilerColumnConfiguration(13, "Duration", "bigint") { Filter = "13<<250" };
            ProfilerColumnConfiguration text = new ProfilerColumnConfiguration(1, "TextData", "ntext") { Filter = "1%%say \"hi\" & <b>" };
            ExpressProfiler.RawTraceReader reader = new ExpressProfiler.RawTraceReader();
            ProfilerColumnConfiguration.SetFilter(reader, duration);
            // The non-public filters list is read by reflection; the test expects the value 250 to
            // reach it as the long 250000, a thousandfold.
            object filters = reader.GetType().GetField("filters", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(reader);
            Assert.Equal(new object[] { 13, 0, 3, 250000L }, ((List<object[]>)filters)[0]);

            string name;
            ProfilerEventsConfiguration[] events;
            ProfilerColumnConfiguration[] columns;
            // ToXml then LoadXml must return the name and both filter strings unchanged, although
            // they hold characters that XML must escape.
            ProfilerConfiguration.LoadXml(ProfilerConfiguration.ToXml("Last", "R&D <\"x\">", new ProfilerEventsConfiguration[0], new[] { duration, text }),
                out name, out events, out columns);
            Assert.Equal("R&D <\"x\">", name);
            Assert.Equal(new[] { duration.Filter, text.Filter }, columns.Select(c => c.Filter));
        }

        [Fact]
        public void EntityFrameworkModuleMapsTheTableAndItsKey()
        {
            // The dotted name is split into table and schema, the class name is singular and
            // PascalCase, the key gets Order=0 and Required because its Nulls? cell is "No", and
            // "unit price" becomes a nullable UnitPrice.
            string code = new EFClassGenerator("", "sales.order_items", OrderItems()).GenerateCode("Server=a\\b", 2, EFClassGenerator.ConfigStyle.Annotations);

            Assert.Contains("[Table(\"order_items\", Schema=\"sales\")]\r\n\tpublic class OrderItem\n", code);
            Assert.Contains("[Key, Column(\"item_id\", Order=0), Required]\r\n\t\tpublic Int32 ItemId {get; set;}", code);
            Assert.Contains("[Column(\"unit price\")]\r\n\t\tpublic Decimal? UnitPrice {get; set;}", code);
            Assert.Contains("public DbSet<OrderItem> OrderItems {get; set; }", code);
            // The backslash in the connection string is doubled so the generated C# literal holds
            // it as given.
            Assert.Contains("TestClass(\"Server=a\\\\b\");", code);
            // No %% remains, so every template tag was replaced.
            Assert.DoesNotContain("%%", code);

            // The fluent style adds one configuration class per entity and maps table, schema and
            // key in code instead of attributes.
            string fluent = new EFClassGenerator("", "sales.order_items", OrderItems()).GenerateCode("", 2, EFClassGenerator.ConfigStyle.FluentIndividual);
            Assert.Contains("modelBuilder.Configurations.Add(new OrderItemConfiguration());", fluent);
            Assert.Contains("this.ToTable(\"order_items\",\"sales\");", fluent);
            Assert.Contains("this.HasKey( k => new {k.ItemId} );", fluent);
        }

        [Fact]
        public void LinqToSqlModuleMapsEachColumn()
        {
            string code = new LinqTableGenerator("sales.order_items", OrderItems()).GenerateCode("Server=x", 2);

            // Unlike the Entity Framework output, the Table attribute keeps the whole dotted name
            // and the class name stays plural.
            Assert.Contains("[Table( Name = \"sales.order_items\" )]", code);
            Assert.Contains("public partial class OrderItems", code);
            // An identity key is marked both as primary key and as generated by the database.
            Assert.Contains("[Column( Name=\"item_id\", IsPrimaryKey = true, IsDbGenerated = true )] public Int32 ItemId {get; set;}", code);
            Assert.Contains("[Column( Name=\"unit price\" )] public Decimal? UnitPrice {get; set;}", code);
            Assert.Contains("db.GetTable<OrderItems>().Take(5)", code);
            Assert.Contains("String connectionString = \"Server=x\";", code);
        }

        [Fact]
        public void PetaPocoModuleNamesTheTableKeyAndColumns()
        {
            string code = new PetaPocoTableGenerator("sales.order_items", OrderItems()).GenerateCode("Server=x", 2);

            Assert.Contains("[PetaPoco.TableName(\"sales.order_items\")]", code);
            Assert.Contains("[PetaPoco.PrimaryKey(\"item_id\")]", code);
            Assert.Contains("[PetaPoco.Column(\"order_no\")] public String OrderNo {get; set;}", code);
            // The sample query names only the table part, without the schema.
            Assert.Contains("select top 5 * from order_items", code);
        }

        [Fact]
        public void TemplateMapResolvesNestedTagsAndStopsACircle()
        {
            TemplateMap map = new TemplateMap();
            // Tags are written %%NAME%% and replaced by that entry's text, which is resolved again
            // in turn.
            map.Add("A", "x %%B%% y %%C%%");
            map.Add("B", "b%%C%%");
            map.Add("C", "c");
            map.Add("D", "%%MISSING%%!");
            map.Add("E", "%%E%%");

            // A becomes "x " + B ("b" + "c") + " y " + C, which is "x bc y c".
            Assert.Equal("x bc y c", TemplateMap.Resolve("A", map, false));
            // With the true flag an unknown tag turns into empty text; with false it throws.
            Assert.Equal("!", TemplateMap.Resolve("D", map, true));
            Assert.Throws<KeyNotFoundException>(() => TemplateMap.Resolve("D", map, false));
            // E refers to itself; a genuine stack overflow would end the process, so Resolve must
            // detect the loop and throw the exception itself.
            Assert.Throws<StackOverflowException>(() => TemplateMap.Resolve("E", map, false));
        }

        [Fact]
        public void BrokerDropScriptsDetachAndRedefineWhatUsesTheObject()
        {
            BrokerObjectCollection broker = OrderBroker();

            // A contract cannot be dropped while a service uses it, so the script first removes it
            // from OrderService and then drops it.
            string contract = broker.ScriptDropContract("OrderContract");
            Assert.Contains("alter service OrderService (drop contract OrderContract)", contract);
            Assert.True(contract.IndexOf("alter service") < contract.IndexOf("DROP CONTRACT OrderContract"));

            // Dropping OrderMsg recreates the contract with only ReplyMsg and adds it back to the
            // service.
            string message = broker.ScriptDropMessage("OrderMsg");
            Assert.Contains("drop message type OrderMsg", message);
            Assert.Contains("CREATE CONTRACT OrderContract (ReplyMsg SENT BY TARGET)", message);
            Assert.Contains("alter service OrderService (add contract OrderContract)", message);

            string queue = broker.ScriptDropQueue("OrderQueue");
            // Services on the queue are dropped before the queue itself.
            Assert.True(queue.IndexOf("DROP SERVICE [OrderService]") < queue.IndexOf("DROP QUEUE [OrderQueue]"));
            // The service is dropped only when its queue is empty.
            Assert.Contains("if not exists (select 1 from OrderQueue)\n    drop service OrderService", broker.ScriptDropService("OrderService"));
        }

        [Fact]
        public void BrokerGridsGiveTheirScriptsTheParametersTheyRead()
        {
            SqlServerDataSource driver = new SqlServerDataSource();
            // The dictionary gives each queue's status by name; the contract grid below passes
            // null because it shows no status.
            DataTable queues = SqlServerTools.MakeBrokerTable(OrderBroker(), SqlServerTools.BROKER_QUEUES,
                new Dictionary<string, string> { { "OrderQueue", "ON" } });
            // The menu item is found by name in the queue grid's popup, and its tag is turned into
            // a command with the first row's values.
            Command toggle = RowCommand(Item(driver.BuildPopupMenu(Command.Translate(SqlServerTools.CommandTag(SqlServerTools.BROKER_QUEUES,
                Command.CommandAction.poptable))), "Script toggle status").CommandTag, queues, 0);

            Assert.Equal("SB_TOGSTAT", toggle.Name);
            Assert.Equal(Command.CommandAction.text, toggle.Action);
            Assert.Equal("OrderQueue", toggle["QUEUE"]);
            Assert.Equal("ON", toggle["STAT"]);
            // ACT and PROCNAME come from the queue's activation flag and procedure in the fixture;
            // STAT comes from the dictionary.
            Assert.Equal("YES", toggle["ACT"]);
            Assert.Equal("ProcessOrders", toggle["PROCNAME"]);

            DataTable contracts = SqlServerTools.MakeBrokerTable(OrderBroker(), SqlServerTools.BROKER_CONTRACTS, null);
            Command drop = RowCommand(driver.BuildPopupMenu(Command.Translate(SqlServerTools.CommandTag(SqlServerTools.BROKER_CONTRACTS,
                Command.CommandAction.poptable))).Items[0].CommandTag, contracts, 0);
            Assert.Equal("SB_DROPCONTRACT", drop.Name);
            Assert.Equal("OrderContract", drop["CONTRACT"]);
            // The grid lists each message of a contract with its sender, joined by ", ".
            Assert.Equal("OrderMsg SENT BY INITIATOR, ReplyMsg SENT BY TARGET", contracts.Rows[0]["Message Types"]);
        }

        [Fact]
        public void BrokerAddFormScriptsNewObjectsAndPicksExistingQueues()
        {
            BrokerObjectAddForm form = new BrokerObjectAddForm(OrderBroker());
            DialogResult result = DialogDriver.Run(form, () =>
            {
                // The picker handler is registered before the click that opens the picker; the
                // picker lists only the one fixture queue.
                DialogDriver.WhenShown<PickObjectForm>(f => true, pick =>
                {
                    ListBox list = DialogDriver.Get<ListBox>(pick, "listObjects");
                    Assert.Equal(new object[] { "OrderQueue" }, list.Items.Cast<object>());
                    list.SelectedIndex = 0;
                    DialogDriver.Get<Button>(pick, "btnOk").PerformClick();
                });
                DialogDriver.Get<Button>(form, "btnPickQueue").PerformClick();
                // Picking a queue fills in its activation procedure and reader count as well.
                Assert.Equal("OrderQueue", DialogDriver.Get<TextBox>(form, "textQueue").Text);
                Assert.Equal("ProcessOrders", DialogDriver.Get<TextBox>(form, "textProc").Text);
                Assert.Equal("2", DialogDriver.Get<TextBox>(form, "textReaders").Text);
                DialogDriver.Get<TextBox>(form, "textMessage").Text = "NewMsg";
                DialogDriver.Get<TextBox>(form, "textContract").Text = "NewContract";
                DialogDriver.Get<TextBox>(form, "textService").Text = "NewService";
                DialogDriver.Get<Button>(form, "btnOk").PerformClick();
            });

            Assert.Equal(DialogResult.OK, result);
            Assert.Contains("CREATE MESSAGE TYPE [NewMsg]", form.Script);
            // A new message sent through a new contract is scripted with SENT BY ANY.
            Assert.Contains("CREATE CONTRACT [NewContract] ([NewMsg] SENT BY ANY)", form.Script);
            Assert.Contains("CREATE SERVICE [NewService] ON QUEUE [OrderQueue]", form.Script);
            Assert.Contains("ALTER SERVICE [NewService] (ADD CONTRACT [NewContract])", form.Script);
        }

        [Fact]
        public void BrokerAddFormReCreatesAKnownContractOnceAndWarnsOfAServiceWithoutQueue()
        {
            BrokerObjectAddForm form = new BrokerObjectAddForm(OrderBroker());
            string script = null;
            DialogDriver.Run(form, () =>
            {
                DialogDriver.Get<TextBox>(form, "textService").Text = "NewService";
                // Copying with a service but no queue raises one message box, answered here so the
                // test does not block.
                DialogDriver.AnswerMessageBoxes(1);
                DialogDriver.Get<Button>(form, "btnCopy").PerformClick();
                DialogDriver.Get<TextBox>(form, "textMessage").Text = "NewMsg";
                // Naming an existing contract and service makes the script recreate the contract
                // with its known usages plus the new message.
                DialogDriver.Get<TextBox>(form, "textContract").Text = "OrderContract";
                DialogDriver.Get<TextBox>(form, "textService").Text = "OrderService";
                DialogDriver.Get<Button>(form, "btnTest").PerformClick();
                script = DialogDriver.Get<TextBox>(form, "textScript").Text;
                form.Close();
            });
            form.Dispose();

            Assert.Contains("CREATE CONTRACT [OrderContract] ([OrderMsg] SENT BY INITIATOR,[ReplyMsg] SENT BY TARGET,[NewMsg] SENT BY ANY)", script);
            // OrderService already uses OrderContract, yet the script adds the contract to a
            // service only once.
            Assert.Single(Regex.Matches(script, "add contract", RegexOptions.IgnoreCase));

            // The script's run ends quietly though its window has gone.
            ContentRefreshThreadClass run = new ContentRefreshThreadClass(form, "", script);
            // RunProcess is called directly on the test thread, after the form has been closed and
            // disposed.
            run.RunProcess();
            Assert.True(run.ProcessState.IsDone);
        }

        [Fact]
        public void ColumnPropertyScriptAddsOrChangesItWithQuotedValues()
        {
            StringBuilder sb = new StringBuilder();
            // Scripts a column property: the schema, table, column, property name and value are
            // passed in that order.
            ExtendedPropertyScripting.ScriptAddTableColumnProperty(sb, "dbo", "Orders", "Note", "MS_Description", "The customer's note");
            string script = ExtendedPropertyScripting.MakeScript(sb, ExtendedPropertyScripting.ScriptOption.addColumn);

            Assert.Contains("fn_listextendedproperty(N'MS_Description', N'SCHEMA', N'dbo', N'TABLE', N'Orders', N'COLUMN', N'Note')", script);
            // The script checks fn_listextendedproperty, updates the property when it exists and
            // adds it otherwise, in that order.
            Assert.True(script.IndexOf("sp_updateextendedproperty") < script.IndexOf("else"));
            Assert.True(script.IndexOf("else") < script.IndexOf("sp_addextendedproperty"));
            // The single quote in the value is doubled inside the N'' literal.
            Assert.Contains("@value = N'The customer''s note'", script);

            Command list = new Command(Commands.Cmnd.Extension, SqlServerTools.EXTENDED_PROPERTY, Command.CommandAction.poptable);
            // COLUMN1 picks the object kind to list and PROP names the property; the apostrophe in
            // PROP must come out doubled in the template.
            list.AddParam("COLUMN1", "COLUMN");
            list.AddParam("PROP", "Owner's");
            Assert.Contains("SEP.name = 'Owner''s'", ExtendedPropertiesTemplates.GetExtendedPropertiesTemplate(list));
            Assert.Contains("SEP.class_desc = N'DATASPACE'", ExtendedPropertiesTemplates.GetExtendedPropertiesTemplate("DATASPACE", "x"));
            // The Tables query of the sync objects must not contain this text.
            Assert.DoesNotContain("(cols.object_id)", new SyncObjectFactory()["Tables"].Query);
            Assert.Equal("Edit property", new SqlServerDataSource().BuildPopupMenu(list).Items[0].Name);
        }

        [Fact]
        public void DescriptionEditorShowsTheColumnAndStaysOpenWhenTheSaveFails()
        {
            // Nothing listens at the server and the connect timeout is one second, so the save
            // fails quickly.
            MetaDataEditorForm form = new MetaDataEditorForm("Server=" + ClosedServer() + ";User ID=sa;Connect Timeout=1", "Orders", "Note", "", "old");
            string label = null;
            DialogResult result = DialogDriver.Run(form, () =>
            {
                // With an empty schema argument the label shows the name with dbo in front.
                label = DialogDriver.Get<Label>(form, "labelField").Text;
                DialogDriver.Get<TextBox>(form, "textInfo").Text = "new";
                DialogDriver.AnswerMessageBoxes(1);
                // Close tries to save, the failure raises one message box, and the form stays
                // open, so Cancel can still be clicked afterwards.
                DialogDriver.Get<Button>(form, "btnClose").PerformClick();
                DialogDriver.Get<Button>(form, "btnCancel").PerformClick();
            });

            Assert.Equal("dbo.Orders.Note", label);
            Assert.Equal(DialogResult.Cancel, result);
            // After the failed save and Cancel the field info stays the old text.
            Assert.Equal("old", form.FieldInfo);
        }

        [Fact]
        public void ProfilerConfigurationIsKeptAndShownAgain()
        {
            // The profiler configuration is written to DbViewData4.xml in the folder LoadEmpty
            // returns, which the file checks below read.
            string folder = TestConfig.LoadEmpty();
            ProfilerConfiguration.ColumnConfig = new[] { new ProfilerColumnConfiguration(1, "TextData", "ntext"), new ProfilerColumnConfiguration(13, "Duration", "bigint") };
            ProfilerConfiguration.EventConfig = new[] { new ProfilerEventsConfiguration(12, "SQL:BatchCompleted", 13, "TSQL") };
            // Each pair binds event id 12 to one column id, 1 (TextData) and 13 (Duration).
            ProfilerConfiguration.Bindings = new int[,] { { 12, 1 }, { 12, 13 } };
            DialogDriver.WhenShown<ProfileConfigurationForm>(f => true, form =>
            {
                DialogDriver.Get<ListBox>(form, "listEvents").SelectedIndex = 0;
                DialogDriver.Get<Button>(form, "btnAddEvent").PerformClick();
                DialogDriver.Get<TabControl>(form, "tabControl1").SelectedIndex = (int)ProfileConfigurationForm.Tab.columns;
                DialogDriver.Get<ListBox>(form, "listColumns").SelectedIndex = 1;
                DialogDriver.Get<Button>(form, "btnAddColumn").PerformClick();
                DialogDriver.Get<TabControl>(form, "tabControl1").SelectedIndex = (int)ProfileConfigurationForm.Tab.filters;
                // With the second column, Duration (id 13), chosen, the filter "<= 250" is added.
                DialogDriver.Get<ComboBox>(form, "comboCondition").SelectedItem = "<=";
                DialogDriver.Get<TextBox>(form, "textRHS").Text = "250";
                DialogDriver.Get<Button>(form, "btnAddFilter").PerformClick();
                DialogDriver.Get<Button>(form, "btnOk2").PerformClick();
            });
            // EditProfilerConfiguration opens the form modally, where the registered handler
            // drives it.
            SqlServerTools.EditProfilerConfiguration(null);

            // OK saves the filter with its '<' escaped as &lt; in the XML file.
            Assert.Contains("Filter=\"13&lt;=250\"", File.ReadAllText(Path.Combine(folder, "DbViewData4.xml")));
            string[] shown = null;
            DialogDriver.WhenShown<ProfileConfigurationForm>(f => true, form =>
            {
                DialogDriver.Get<TabControl>(form, "tabControl1").SelectedIndex = (int)ProfileConfigurationForm.Tab.filters;
                // Read before the clear and Cancel below, so they show what the first edit saved.
                shown = new[] { DialogDriver.Get<ListBox>(form, "listSelectedEvents").Items[0].ToString(),
                    DialogDriver.Get<ListBox>(form, "listSelectedColumns").Items[0].ToString(),
                    DialogDriver.Get<TextBox>(form, "textFilter").Text };
                DialogDriver.Get<TabControl>(form, "tabControl1").SelectedIndex = (int)ProfileConfigurationForm.Tab.columns;
                DialogDriver.Get<Button>(form, "btnColumnsClear").PerformClick();
                DialogDriver.Get<TabControl>(form, "tabControl1").SelectedIndex = (int)ProfileConfigurationForm.Tab.filters;
                DialogDriver.Get<Button>(form, "btnAddFilter").PerformClick();
                DialogDriver.Get<Button>(form, "btnCancel2").PerformClick();
            });
            SqlServerTools.EditProfilerConfiguration(null);

            // The event is shown as category and name, and the filter as column, operator and
            // value.
            Assert.Equal(new[] { "TSQL:SQL:BatchCompleted", "Duration", "Duration <= 250" }, shown);
            DialogDriver.WhenShown<ProfileConfigurationForm>(f => true, form =>
            {
                DialogDriver.Get<TabControl>(form, "tabControl1").SelectedIndex = (int)ProfileConfigurationForm.Tab.filters;
                // Clearing every filter and pressing OK stores an empty filter attribute.
                DialogDriver.Get<Button>(form, "btnClearAllFilters").PerformClick();
                DialogDriver.Get<Button>(form, "btnOk2").PerformClick();
            });
            SqlServerTools.EditProfilerConfiguration(null);

            Assert.Contains("Filter=\"\"", File.ReadAllText(Path.Combine(folder, "DbViewData4.xml")));
        }

        [Fact]
        public void ToolsOpenFromTheDriversMenuAndPopupsAsFarAsTheConnect()
        {
            SqlServerDataSource driver = new SqlServerDataSource();
            Connections connections = new Connections();
            // The only connection points at the closed address, so each tool below fails when it
            // connects.
            connections.List.Add(Connection("here", ClosedServer()));
            driver.SetCurrentConnection(connections.List[0]);

            // Each item of the custom menu must be a custom command; the test expects each one to
            // throw, whether it builds a table or runs a driver action.
            foreach (CustomMenuItem item in driver.BuildCustomMenu().Items.Where(i => i.Type == CustomMenuItem.ItemType.item))
            {
                Command command = Command.Translate(item.CommandTag);
                Assert.True(command.IsCustomCommand, item.Name);
                bool refresh;
                Exception failed = (command.Action == Command.CommandAction.poptable)
                    ? Record.Exception(() => driver.BuildTable(command, new ViewContext(command)))
                    : Record.Exception(() => driver.ExecuteDriverAction(command, null, connections, "", out refresh));
                Assert.NotNull(failed);
            }

            CustomMenuItem tables = driver.BuildPopupMenu(new Command(Commands.Cmnd.Tables));
            // The generator sits in a "Generate class" submenu of the Tables popup, and COLUMN1
            // carries the table name.
            Command efClass = Command.Translate(Item(Item(tables, "Generate class"), "Entity Framework, fluent").CommandTag);
            efClass.AddParam("COLUMN1", "Orders");
            Assert.Equal(Command.CommandAction.text, efClass.Action);
            // The code generator needs the table's schema from the unreachable server and throws.
            Assert.ThrowsAny<Exception>(() => driver.GetSourceCode(efClass));

            Command copy = Command.Translate(Item(tables, "Copy to another connection").CommandTag);
            copy.AddParam("COLUMN1", "Orders");
            string status = null;
            // Forms are matched by type name; the first listed connection is chosen as the copy
            // target.
            DialogDriver.WhenShown<Form>(f => f.GetType().Name == "CopyTableForm", form =>
            {
                DialogDriver.Get<ComboBox>(form, "comboConnection").SelectedIndex = 0;
                DialogDriver.WhenShown<Form>(f => f.GetType().Name == "MessageBoxForm", box =>
                {
                    box.DialogResult = DialogResult.OK;
                    // BeginInvoke runs the status read and the close after the message box's
                    // handling returns, once the failure status is on the label.
                    form.BeginInvoke(new Action(() =>
                    {
                        status = DialogDriver.Get<Label>(form, "labelStatus").Text;
                        form.Close();
                    }));
                });
                DialogDriver.Get<Button>(form, "btnCopy").PerformClick();
            });
            bool refreshGrid;
            driver.ExecuteDriverAction(copy, null, connections, "", out refreshGrid);

            // With both ends unreachable, the copy form reports the failure in its status label.
            Assert.Equal("The copy failed", status);
        }
    }
}
