/*
 * Exercises the SQLite driver end to end against a fresh database file built from a fixed schema
 * script. Most tests call the driver the way the presenter does. A helper turns a popup tag plus
 * the selected row's values into a command, and another runs it through BuildTable with a view
 * context whose search text narrows the result. Tests that trigger the driver's own dialogs first
 * hook Application.Idle; once the modal dialog is visible, the handler fills it in and clicks its
 * buttons. Static helpers for quoting, search clauses and row scripting are checked directly at
 * the end.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using DbViewDriver;
using SqliteDriver;
using SqliteHelper = SqliteDriver.Helper;
using Xunit;

namespace DbView.Tests
{
    /// <summary>
    /// The SQLite driver's jobs, called as the presenter calls them, on a database made here.
    /// </summary>
    public class SqliteDriverTests
    {
        /// <summary>
        /// Runs as one multi-statement script. The trigger is created before the orders are
        /// inserted, so each order adds 1 to its customer's Score. Customer 1 goes from 5 to 7 (two
        /// orders), customer 3 from 9 to 10, and customer 2 stays at 2. Ids 1 to 3 come from the
        /// integer primary key. The view holds the 150 and 300 orders. The later filter, sort and
        /// export expectations depend on these final scores.
        /// </summary>
        const string SCHEMA = @"
create table Customer (Id integer primary key, Name text not null, City varchar(30), Score real default 0);
create table Orders (OrderId integer primary key, CustomerId int references Customer, Amount decimal(10,2));
create index ix_orders_customer on Orders (CustomerId);
create view BigOrders as select * from Orders where Amount > 100;
create trigger trg_orders after insert on Orders begin update Customer set Score = Score + 1 where Id = new.CustomerId; end;
insert into Customer (Name, City, Score) values ('Alice', 'Leeds', 5), ('Bob', 'York', 2), ('Anna', 'Bath', 9);
insert into Orders (CustomerId, Amount) values (1, 50), (1, 150), (3, 300);";

        /// <summary>
        /// Each call gets its own new folder, so every test starts from the schema script alone and
        /// never sees another test's edits.
        /// </summary>
        internal static string NewDatabase()
        {
            string file = Path.Combine(TestConfig.NewFolder(), "test.db");
            SqliteHelper.ParamExecute(string.Format("Data Source={0}", file), SCHEMA);
            return file;
        }

        /// <summary>
        /// AllowChanges is set because later tests edit grid rows, alter tables and import data
        /// through this connection.
        /// </summary>
        static SqliteDataSource Connect()
        {
            ConnectionInfo ci = new ConnectionInfo();
            ci.Name = "test";
            ci.Database = NewDatabase();
            ci.AllowChanges = true;
            SqliteDataSource ds = new SqliteDataSource();
            ds.SetCurrentConnection(ci);
            return ds;
        }

        // a popup command as the presenter makes it: the tag, then the selected row's values
        static Command PopupCommand(string tag, params string[] row)
        {
            // Row values are added under positional table parameter names, with index 0 as the
            // first selected cell. For object lists that cell is the object's name, so
            // PopupCommand("Fields", "Customer") names the table.
            Command command = Command.Translate(tag);
            for (int i = 0; i < row.Length; i++)
            {
                command.AddParam(Command.TableParameterName(i), row[i]);
            }
            return command;
        }

        /// <summary>
        /// The search text goes in the context's FilterString, not the command; an empty string
        /// means no search. For Adhoc and Lookup commands the tests pass the SQL to run in this
        /// same slot.
        /// </summary>
        static DataTable Run(IDataSource ds, Command command, string filter)
        {
            ViewContext context = new ViewContext(command);
            context.FilterString = filter;
            return ds.BuildTable(command, context);
        }

        static ViewDefinition NewView(IDataSource ds, string table)
        {
            // Loading empty settings and lookups first means the new view definition is built
            // against known, blank singletons rather than whatever an earlier test loaded.
            TestConfig.LoadEmpty();
            DataTable schema;
            ds.GetTableSchema(table, out schema, false);
            return ViewDefinitionManager.makeNewViewDefinition(schema);
        }

        static List<string> Column(DataTable dt, int col)
        {
            // Every cell is turned into its ToString text, so numeric results are compared as
            // strings such as "150".
            return dt.Rows.Cast<DataRow>().Select(dr => dr[col].ToString()).ToList();
        }

        // answers the next dialog of the driver's own (PromptForm) with these texts and OK
        internal static void AnswerPrompt(params string[] texts)
        {
            // This must be called before the action that opens the dialog, because ShowDialog
            // blocks until the dialog closes. The handler is declared as null first so the lambda
            // can unsubscribe itself. It runs on every idle tick until a visible PromptForm
            // exists, then detaches before acting so it answers only once. Texts fill Boxes in
            // order; with no texts it just confirms.
            EventHandler answer = null;
            answer = (s, e) =>
            {
                PromptForm prompt = Application.OpenForms.OfType<PromptForm>().FirstOrDefault(f => f.Visible);
                if (prompt != null)
                {
                    Application.Idle -= answer;
                    for (int i = 0; i < texts.Length; i++)
                    {
                        prompt.Boxes[i].Text = texts[i];
                    }
                    prompt.OkButton.PerformClick();
                }
            };
            Application.Idle += answer;
        }

        [Fact]
        public void TheDriverPassesItsCheck()
        {
            string message;
            SqliteDataSource ds = new SqliteDataSource();
            // The check is run on a data source with no connection set, so it must not depend on
            // one.
            Assert.True(ds.PerformDriverCheck(out message), message);
            Assert.Equal("SQLite", ds.DriverName);
            Assert.False(ds.SupportsCommand(Commands.Cmnd.Procedures));
            Assert.True(ds.SupportsCommand(Commands.Cmnd.Triggers));
        }

        [Fact]
        public void ObjectListsAreFilteredByTheSearchText()
        {
            SqliteDataSource ds = Connect();
            // Searches go through SQLite LIKE, which ignores ASCII case. "^cust" anchors at the
            // start and matches Customer only; "ord" matches anywhere, as in BigOrders; "orders$"
            // anchors at the end and matches trg_orders.
            Assert.Equal(new[] { "Customer", "Orders" }, Column(Run(ds, new Command(Commands.Cmnd.Tables), ""), 0));
            Assert.Equal(new[] { "Customer" }, Column(Run(ds, new Command(Commands.Cmnd.Tables), "^cust"), 0));
            Assert.Equal(new[] { "BigOrders" }, Column(Run(ds, new Command(Commands.Cmnd.Views), "ord"), 0));
            Assert.Equal(new[] { "trg_orders" }, Column(Run(ds, new Command(Commands.Cmnd.Triggers), "orders$"), 0));

            DataTable indexes = Run(ds, new Command(Commands.Cmnd.Indexes), "ix_");
            // The index row's Fields column names the indexed column. A search matching no index
            // gives an empty table rather than an error.
            Assert.Equal("CustomerId", indexes.Rows[0]["Fields"]);
            Assert.Empty(Run(ds, new Command(Commands.Cmnd.Indexes), "nothing").Rows);

            DataTable keys = Run(ds, new Command(Commands.Cmnd.ForeignKeys), "");
            // The first four cells are the referencing table and column, then the referenced table
            // and column. The recorded query text shows the keys are read via sqlite_master.
            Assert.Equal(new object[] { "Orders", "CustomerId", "Customer", "Id" }, keys.Rows[0].ItemArray.Take(4));
            Assert.Contains("sqlite_master", new DataTableExtraInfoManager(keys).Command);
        }

        [Fact]
        public void FieldsShowTypesKeysIndexesAndDefaults()
        {
            SqliteDataSource ds = Connect();
            DataTable customer = Run(ds, PopupCommand("Fields", "Customer"), "");
            Assert.Equal(new[] { "Id", "Name", "City", "Score" }, Column(customer, 0));
            // A bare declared type such as INTEGER is kept as written, with zero length and scale.
            // varchar(30) is split into "varchar" and 30, and decimal(10,2) further down gives 10
            // and 2. "not null" shows as N in nulls?, and Score's default 0 shows as Def? Y with
            // the text "0".
            Assert.Equal(new object[] { "Id", "INTEGER", 0, 0, "Y", "Y" }, customer.Rows[0].ItemArray.Take(6));
            Assert.Equal(new object[] { "varchar", 30, "Y" }, new[] { customer.Rows[2]["Type"], customer.Rows[2]["Length"], customer.Rows[2]["nulls?"] });
            Assert.Equal(new object[] { "N", "Y", "0" }, new[] { customer.Rows[1]["nulls?"], customer.Rows[3]["Def?"], customer.Rows[3]["Default/Computed"] });

            DataTable orders = Run(ds, PopupCommand("Fields", "Orders"), "");
            // CustomerId is both a foreign key, via "references Customer", and covered by
            // ix_orders_customer, so both flags are Y.
            Assert.Equal(new object[] { "Y", "Y" }, new[] { orders.Rows[1]["FKey?"], orders.Rows[1]["Index?"] });
            Assert.Equal(new object[] { "decimal", 10, 2 }, new[] { orders.Rows[2]["Type"], orders.Rows[2]["Length"], orders.Rows[2]["Dp"] });
        }

        [Fact]
        public void TableDataHonoursTheViewFilterSearchAndSort()
        {
            SqliteDataSource ds = Connect();
            // Trace: the view filter Score > 1 keeps all three customers (7, 2, 10). The search ^a
            // keeps the two names starting with A. The descending sort on Score then gives 10
            // before 7, so the order is Anna, Alice.
            ViewDefinition view = NewView(ds, "Customer");
            view.FilterClause = "Score > 1";
            view.ReplaceSort(new SchemaField("Score", "N"), true);
            Command command = PopupCommand("TableData", "Customer");
            ViewContext context = new ViewContext(command);
            context.ViewDef = view;
            context.FilterString = "^a";

            DataTable dt = ds.BuildTable(command, context);
            Assert.Equal(new[] { "Anna", "Alice" }, Column(dt, 1));
            Assert.Equal("Customer", dt.TableName);
            DataTableExtraInfoManager info = new DataTableExtraInfoManager(dt);
            Assert.True(info.IsPkey(dt.Columns["Id"]));
            Assert.True(info.IsModifiable());
            Assert.Contains("order by [Score] desc", info.Command);

            // a view's rows show but cannot be saved
            context.ViewDef = NewView(ds, "BigOrders");
            context.FilterString = "";
            DataTable big = ds.BuildTable(command, context);
            Assert.Equal(2, big.Rows.Count);
            Assert.False(new DataTableExtraInfoManager(big).IsModifiable());
        }

        [Fact]
        public void AggregatesWorkOnTheFieldOverTheCurrentView()
        {
            // The filter Amount >= 100 leaves 150 and 300. Numeric affinity stores these whole
            // amounts as integers, so they come back as long: the count is 2, min/max is 150/300,
            // and the sum is 450 with an average of 225.0. Both values are 3 characters long as
            // text, which gives the 3/3 pair. The plain aggregate lists the values.
            SqliteDataSource ds = Connect();
            ViewDefinition view = NewView(ds, "Orders");
            view.FilterClause = "Amount >= 100";
            Func<Commands.Cmnd, DataTable> aggregate = cmnd =>
            {
                Command command = new Command(cmnd);
                command.AddParam("TABLE", "Orders");
                command.AddParam("FIELD", "Amount");
                ViewContext context = new ViewContext(command);
                context.ViewDef = view;
                return ds.BuildTable(command, context);
            };
            Assert.Equal(2L, aggregate(Commands.Cmnd.RowCount).Rows[0][0]);
            Assert.Equal(new object[] { 150L, 300L }, aggregate(Commands.Cmnd.MinMax).Rows[0].ItemArray);
            Assert.Equal(new object[] { 450L, 225.0 }, aggregate(Commands.Cmnd.Average).Rows[0].ItemArray);
            Assert.Equal(new object[] { 3L, 3L }, aggregate(Commands.Cmnd.LongShort).Rows[0].ItemArray);
            Assert.Equal(new[] { "150", "300" }, Column(aggregate(Commands.Cmnd.Aggregate), 0));
        }

        [Fact]
        public void ProfileShowsTheSelectedRowOneLinePerColumn()
        {
            SqliteDataSource ds = Connect();
            // The selected row's cells are passed by position, and TABLE supplies the column
            // names. The result turns the row on its side: one line per column, holding the name
            // and then the value.
            Command command = PopupCommand("Profile", "2", "Bob", "York", "2");
            command.AddParam("TABLE", "Customer");
            DataTable dt = Run(ds, command, "");
            Assert.Equal(new[] { "Id", "Name", "City", "Score" }, Column(dt, 0));
            Assert.Equal(new[] { "2", "Bob", "York", "2" }, Column(dt, 1));
        }

        [Fact]
        public void AdhocSqlReturnsTheLastResultAndAMessage()
        {
            SqliteDataSource ds = Connect();
            // The update hits Ids 1 and 2, which are the rows the select then finds with Score 0.
            // The returned table holds only the last statement's result, and the affected count
            // goes into the MESSAGE extra info.
            DataTable dt = Run(ds, new Command(Commands.Cmnd.Adhoc), "update Customer set Score = 0 where Id < 3; select Name from Customer where Score = 0");
            Assert.Equal(new[] { "Alice", "Bob" }, Column(dt, 0));
            Assert.Equal("2 rows affected", new DataTableExtraInfoManager(dt).GetExtraInfo("MESSAGE", ""));

            // Failing SQL does not throw. It yields a table with no columns and puts SQLite's
            // error text in MESSAGE.
            DataTable bad = Run(ds, new Command(Commands.Cmnd.Adhoc), "select * from Nowhere");
            Assert.Empty(bad.Columns);
            Assert.Contains("no such table", new DataTableExtraInfoManager(bad).GetExtraInfo("MESSAGE", ""));
        }

        [Fact]
        public void LookupRunsTheCommandTheLookupInterfaceBuilds()
        {
            SqliteDataSource ds = Connect();
            ILookup lookup = (ILookup)ds.TryToGetOptionalInterface(OptionalInterface.Lookup);
            // The driver's lookup interface builds the SQL, and a Lookup command then runs that
            // SQL, passed in the filter slot.
            string sql = lookup.BuildLookupCommand("Customer", new[] { "Name" }, "Id", "3,1");
            Assert.Equal(new[] { "Anna", "Alice" }, Column(Run(ds, new Command(Commands.Cmnd.Lookup), sql), 0));
        }

        [Fact]
        public void SchemaInterfaceGivesTablesColumnsAndForeignKeys()
        {
            SqliteDataSource ds = Connect();
            ISchemaInfo schema = (ISchemaInfo)ds.TryToGetOptionalInterface(OptionalInterface.Schema);
            // Only the two base tables are listed; the view is excluded. The integer primary key
            // column reports both key and auto, and Score's real type maps to "N".
            Assert.Equal(new[] { "Customer", "Orders" }, schema.GetTables());
            FieldInfo[] fields = schema.GetSchema("Customer");
            Assert.True(fields[0].IsPKey && fields[0].IsAuto);
            Assert.Equal("N", fields[3].Type);
            // Orders has three columns, so its basic schema has three entries.
            Assert.Equal(3, schema.GetBasicSchemas(new[] { "Orders" })["Orders"].Length);

            DataTable fk = schema.GetFkInfo();
            Assert.Equal(new[] { "TABLE", "FIELD", "TARGET" }, fk.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(new object[] { "Orders", "CustomerId", "Customer" }, fk.Rows[0].ItemArray);
        }

        [Fact]
        public void SourceCodeShowsTheObjectSqlAndTheTableDdl()
        {
            SqliteDataSource ds = Connect();
            // View source is the stored CREATE statement. Table source starts with the table's
            // CREATE statement and also carries the CREATE statements of its index and trigger.
            Assert.StartsWith("CREATE VIEW BigOrders", ds.GetSourceCode(PopupCommand("ViewSource", "BigOrders")));
            string ddl = ds.GetSourceCode(PopupCommand("TableSource", "Orders"));
            Assert.StartsWith("CREATE TABLE Orders", ddl);
            Assert.Contains("CREATE INDEX ix_orders_customer", ddl);
            Assert.Contains("CREATE TRIGGER trg_orders", ddl);
        }

        [Fact]
        public void TableActionsChangeTheTableAfterTheUserAgrees()
        {
            // Each AnswerPrompt is queued immediately before the action whose dialog it answers.
            // AddColumn asks for a name and a type, and the new field appears fifth, at index 4.
            // RemoveColumn asks for the column name. Cleartable and Droptable only need OK to
            // confirm.
            SqliteDataSource ds = Connect();
            bool refresh;
            AnswerPrompt("Notes", "varchar(200)");
            ds.ExecuteDriverAction(PopupCommand("AddColumn", "Customer"), null, null, "", out refresh);
            Assert.True(refresh);
            Assert.Equal(new object[] { "Notes", "varchar", 200 }, Run(ds, PopupCommand("Fields", "Customer"), "").Rows[4].ItemArray.Take(3));

            AnswerPrompt("City");
            ds.ExecuteDriverAction(PopupCommand("RemoveColumn", "Customer"), null, null, "", out refresh);
            AnswerPrompt();
            ds.ExecuteDriverAction(PopupCommand("Cleartable", "Orders"), null, null, "", out refresh);
            Assert.Equal(new[] { "Id", "Name", "Score", "Notes" }, Column(Run(ds, PopupCommand("Fields", "Customer"), ""), 0));
            // Clearing Orders removes its rows but keeps the table, as the count of 0 shows; only
            // Droptable removes it from the table list.
            Assert.Equal("0", SqliteHelper.GenericScalarQuery(ds.ConnectionString, "select count(*) from Orders", ""));

            AnswerPrompt();
            ds.ExecuteDriverAction(PopupCommand("Droptable", "Orders"), null, null, "", out refresh);
            Assert.Equal(new[] { "Customer" }, Column(Run(ds, new Command(Commands.Cmnd.Tables), ""), 0));
        }

        [Fact]
        public void GridEditsAreSavedWithUpdate()
        {
            SqliteDataSource ds = Connect();
            // The added date column is filled in before loading, so the grid carries a column that
            // the edits below never touch, and Update has to cope with it.
            SqliteHelper.ParamExecute(ds.ConnectionString, "alter table Customer add Joined date; update Customer set Joined = '2020-11-30'");
            Command command = PopupCommand("TableData", "Customer");
            ViewContext context = new ViewContext(command);
            context.ViewDef = NewView(ds, "Customer");
            DataTable dt = ds.BuildTable(command, context);
            // One changed, one deleted and one added row go through a single Update. The added row
            // gives four values and leaves the date column null.
            dt.Rows[0]["City"] = "Hull";
            dt.Rows[1].Delete();
            dt.Rows.Add(4, "Carl", "Ely", 1.5);

            string message;
            Assert.True(ds.Update(dt, out message), message);
            DataTable saved = ds.BuildTable(command, context);
            // Expected after saving: the first row now has the new city, the deleted second
            // customer is gone, and the new Id 4 row is appended.
            Assert.Equal(new[] { "Alice", "Anna", "Carl" }, Column(saved, 1));
            Assert.Equal(new[] { "Hull", "Bath", "Ely" }, Column(saved, 2));
        }

        [Fact]
        public void PopupItemsAreCommandsTheProgramAccepts()
        {
            SqliteDataSource ds = Connect();
            foreach (Commands.Cmnd list in new[] { Commands.Cmnd.Tables, Commands.Cmnd.Views, Commands.Cmnd.Triggers,
                Commands.Cmnd.Indexes, Commands.Cmnd.ForeignKeys, Commands.Cmnd.TableData, Commands.Cmnd.Fields })
            {
                // Only entries of the item type carry commands; other menu entry types are
                // skipped. Every item tag must translate to a real command that this driver
                // reports it supports.
                foreach (CustomMenuItem item in ds.BuildPopupMenu(new Command(list)).Items.Where(i => i.Type == CustomMenuItem.ItemType.item))
                {
                    Command command = Command.Translate(item.CommandTag);
                    Assert.NotEqual(Commands.Cmnd.Nothing, command.Cmd);
                    Assert.True(ds.SupportsCommand(command.Cmd), item.CommandTag);
                }
            }
            Assert.Equal("TableData", ds.BuildPopupMenu(new Command(Commands.Cmnd.Tables)).Items[0].CommandTag);
            Assert.Null(ds.BuildCustomMenu());
        }

        class TestConnectionConfig : IConnectionConfig
        {
            public List<ConnectionInfo> Saved;
            public ConnectionInfo Current;
            public List<ConnectionInfo> GetConnections() { return new List<ConnectionInfo>(); }
            public ConnectionInfo GetCurrentConnection() { return null; }
            public void SetCurrentConnection(ConnectionInfo connInfo) { Current = connInfo; }
            public void Save(List<ConnectionInfo> connectionList) { Saved = connectionList; }
        }

        [Fact]
        public void TheConnectionDialogAddsTestsAndChoosesADatabaseFile()
        {
            // The missing path sits beside the real file, so both are tested from the same folder.
            string file = NewDatabase();
            string missing = Path.Combine(Path.GetDirectoryName(file), "missing.db");
            List<string> reports = new List<string>();
            EventHandler drive = null;
            // The handler runs once the connection form is visible. It adds an entry, tests the
            // missing file and then the real one, recording the status text after each test, and
            // finally accepts.
            drive = (s, e) =>
            {
                SqliteConnectionForm form = Application.OpenForms.OfType<SqliteConnectionForm>().FirstOrDefault(f => f.Visible);
                if (form == null)
                    return;
                Application.Idle -= drive;
                form.btnAdd.PerformClick();
                form.txtName.Text = "Shop";
                form.txtFile.Text = missing;
                form.btnTest.PerformClick();
                reports.Add(form.lblStatus.Text);
                form.txtFile.Text = file;
                form.btnTest.PerformClick();
                reports.Add(form.lblStatus.Text);
                form.btnOk.PerformClick();
            };
            Application.Idle += drive;
            TestConnectionConfig config = new TestConnectionConfig();

            Assert.True(new SqliteDataSource().ConfigureConnection(config));
            Assert.DoesNotContain("tested OK", reports[0]);
            // Testing a missing file must fail and must not create it on disk.
            Assert.False(File.Exists(missing));
            Assert.StartsWith("Connect tested OK", reports[1]);
            // Exactly one connection is saved, and the saved object is the same one made current.
            Assert.Same(config.Current, config.Saved.Single());
            Assert.Equal(new[] { "Shop", "SQLite", file }, new[] { config.Current.Name, config.Current.Driver, config.Current.Database });
        }

        [Fact]
        public void CsvImportGoesThroughTheStagingTable()
        {
            SqliteDataSource ds = Connect();
            IDatabaseExportSource import = ds.DatabaseExportSource;
            // Each call makes the staging table, fills a transfer table, and merges by mode. It
            // then calls CreateStagingTable with false; the final table list shows this leaves no
            // staging table behind.
            Func<CsvImportMode, string[][], List<string>> importRows = (mode, rows) =>
            {
                // the calls ImportCsvForm.DoImport makes
                import.CreateStagingTable("Orders", true, true);
                DataTable transfer = import.CreateTransferTable("Orders");
                foreach (string[] row in rows)
                {
                    // Transfer rows follow Orders' columns: OrderId, a null CustomerId, then
                    // Amount.
                    transfer.Rows.Add(row[0], DBNull.Value, row[1]);
                }
                import.PopulateTable("Orders", transfer, true);
                import.UpdateFromStaging("Orders", new[] { "OrderId", "Amount" }, mode);
                import.CreateStagingTable("Orders", true, false);
                return Column(SqliteHelper.GenericQuery(ds.ConnectionString, "select OrderId || ':' || Amount from Orders order by OrderId"), 0);
            };

            // Trace: Replace swaps all three original orders for 1 and 7. UpdateOnly changes order
            // 7 to 77 and ignores the new 8. AppendOnly adds only 8 and keeps 7 at 77. Merge
            // updates order 1 to 11 and adds 9.
            Assert.Equal(new[] { "1:10", "7:70" }, importRows(CsvImportMode.Replace, new[] { new[] { "1", "10" }, new[] { "7", "70" } }));
            Assert.Equal(new[] { "1:10", "7:77" }, importRows(CsvImportMode.UpdateOnly, new[] { new[] { "7", "77" }, new[] { "8", "80" } }));
            Assert.Equal(new[] { "1:10", "7:77", "8:80" }, importRows(CsvImportMode.AppendOnly, new[] { new[] { "7", "70" }, new[] { "8", "80" } }));
            Assert.Equal(new[] { "1:11", "7:77", "8:80", "9:90" }, importRows(CsvImportMode.Merge, new[] { new[] { "1", "11" }, new[] { "9", "90" } }));
            Assert.Equal(new[] { "Customer", "Orders" }, Column(Run(ds, new Command(Commands.Cmnd.Tables), ""), 0));
        }

        [Fact]
        public void RowScriptsQuoteTheirLiteralsAndKeyChecksReportWhatIsMissing()
        {
            FieldInfo name = new FieldInfo("Name", "varchar", 20);
            // The input already has its outer quotes. Inner single quotes are doubled, but quotes
            // that are already doubled are kept, so 'O''Brien' comes back unchanged. A bit value
            // is written unquoted.
            Assert.Equal("'a''b'", name.MakeLiteral("'a'b'"));
            Assert.Equal("'O''Brien'", name.MakeLiteral("'O''Brien'"));
            Assert.Equal("1", new FieldInfo("Done", "bit", 1).MakeLiteral("1"));

            FieldInfo id = new FieldInfo("Id", "int", 4);
            id.IsPKey = true;
            FieldInfo amount = new FieldInfo("Amount", "float", 8);
            FieldInfo code = new FieldInfo("Code", "int", 4);
            code.IsPKey = true;
            DataTable table = new DataTable("Src");
            table.Columns.Add("Id", typeof(int));
            table.Columns.Add("Amount", typeof(double));
            table.Rows.Add(1, 2.5);
            System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // Switching the thread to German culture, where the decimal separator is a comma,
            // shows the script still writes 2.5 with a point. The old culture is restored in
            // finally even if the assertion fails.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                Assert.Equal("insert into T ([Id], [Amount]) values (1, 2.5);", SqlScripter.ScriptInsert(table.Rows[0], "T", new[] { id, amount }));
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }

            // An empty string means the key check found nothing missing. A key-only field list is
            // reported as having no non-key columns to match. A key field absent from the row's
            // table, Code here, gives an error text naming it.
            Assert.Equal("", SqlScripter.KeyCheck("T", new[] { id, amount }, table.Rows[0], null, null));
            Assert.Contains("has no non-PK matches", SqlScripter.KeyCheck("T", new[] { id }, table.Rows[0], null, null));
            Assert.StartsWith("ERROR[-1]: Key Code from T not found", SqlScripter.KeyCheck("T", new[] { code, amount }, table.Rows[0], null, null));
        }

        [Fact]
        public void CsvExportReadsTheRowsOneByOne()
        {
            SqliteDataSource ds = Connect();
            IDatabaseExportSource export = ds.DatabaseExportSource;
            // The condition Score > 3 keeps scores 7 and 10 but not 2, so ReadInit reports 2 rows.
            // ReadNext then yields them one at a time in Name order until it returns false, and
            // ReadClose comes after the loop.
            Assert.Equal(2, export.ReadInit("Customer", new[] { "Name", "City" }, "Score > 3", "Name"));
            object[] row;
            List<string> read = new List<string>();
            while (export.ReadNext(out row))
            {
                read.Add(string.Join(",", row));
            }
            export.ReadClose();
            Assert.Equal(new[] { "Alice,Leeds", "Anna,Bath" }, read);
        }

        [Fact]
        public void SearchTextAnchorsMakeLikeOrEqualClauses()
        {
            // The anchors choose the pattern: ^ drops the leading %, $ drops the trailing %, and
            // both together give an equality test. Single quotes in the text are doubled.
            Assert.Equal("like '%ab%'", SqliteHelper.MakeSearchClause("ab"));
            Assert.Equal("like 'ab%'", SqliteHelper.MakeSearchClause("^ab"));
            Assert.Equal("like '%ab'", SqliteHelper.MakeSearchClause("ab$"));
            Assert.Equal("= 'ab'", SqliteHelper.MakeSearchClause("^ab$"));
            Assert.Equal("like '%o''k%'", SqliteHelper.MakeSearchClause("o'k"));
        }

        [Fact]
        public void FilterSectionsAreKeptOnlyWithSearchText()
        {
            // Each [[ ]] section is removed when the search text is empty, leaving the spaces
            // around it. When there is search text, each like '%%' inside a section becomes the
            // search clause; here "^q$" gives = 'q'.
            string template = "select 1 where a = 1 [[ and (x like '%%' or y like '%%') ]] and b = 2 [[ and z like '%%' ]]";
            Assert.Equal("select 1 where a = 1  and b = 2 ", SqliteTemplates.Templates.ProcessFilterClause(template, ""));
            Assert.Equal("select 1 where a = 1  and (x = 'q' or y = 'q')  and b = 2  and z = 'q' ",
                SqliteTemplates.Templates.ProcessFilterClause(template, "^q$"));
        }

        [Fact]
        public void NamesAreQuotedUnlessAlreadyQuotedOrASubQuery()
        {
            // Names are bracketed, including each part of a dotted name, while names already in
            // brackets and subqueries in parentheses are left as they are. Field names are trimmed
            // before bracketing.
            Assert.Equal("[Order Lines]", SqliteHelper.SafeTableName("Order Lines"));
            Assert.Equal("[main].[Orders]", SqliteHelper.SafeTableName("main.Orders"));
            Assert.Equal("[Orders]", SqliteHelper.SafeTableName("[Orders]"));
            Assert.Equal("(select 1)", SqliteHelper.SafeTableName("(select 1)"));
            Assert.True(SqliteHelper.TableIsSubQuery("( SELECT * from t)"));
            Assert.Equal("[Unit Price]", SqliteHelper.SafeSqlField(" Unit Price "));
        }
    }
}
