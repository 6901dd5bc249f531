/*
 * Checks the SQL Server Compact driver where it works without a database engine: the SQL text and
 * parameter lists it builds for object lists, table data, aggregates, table scripts and staging
 * imports, the splitting of ad hoc batches at GO lines, and the connection string. The last tests
 * run its connection dialog and connection test where the engine is absent; both report the
 * failure, but a new connection can still be saved through a recording IConnectionConfig.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Windows.Forms;

using DbViewDriver;
using SqlCe35Driver;
using SqlCeDriver;
using Xunit;

namespace DbView.Tests
{
    public class SqlCeDriverTests
    {
        [Fact]
        public void ObjectListsPassTheTableAndSearchTextAsParameters()
        {
            List<object> values = new List<object>();
            string sql = SqlCeTemplates.ObjectListSql(Commands.Cmnd.Tables, "", "^Ord", values);
            Assert.Contains("where t.TABLE_TYPE = 'TABLE' and t.TABLE_NAME like @p0", sql);
            Assert.Equal(new object[] { "Ord%" }, values);

            values.Clear();
            sql = SqlCeTemplates.ObjectListSql(Commands.Cmnd.Indexes, "Orders", "^PK_Orders$", values);
            Assert.Contains("where TABLE_NAME = @p0 and (TABLE_NAME = @p1 or INDEX_NAME = @p2)", sql);
            Assert.Equal(new object[] { "Orders", "PK_Orders", "PK_Orders" }, values);

            values.Clear();
            sql = SqlCeTemplates.ObjectListSql(Commands.Cmnd.ForeignKeys, "", "date$", values);
            Assert.Contains("rc.CONSTRAINT_NAME like @p2", sql);
            Assert.Equal(new object[] { "%date", "%date", "%date" }, values);
        }

        /// <summary>
        /// Builds an Orders view whose two fields are all displayed and searched, sorted on Name
        /// with true, which yields DESC, and filtered by Id &gt; 3.
        /// </summary>
        static ViewDefinition OrdersView()
        {
            ViewDefinition view = new ViewDefinition();
            view.TableName = "Orders";
            SchemaField id = new SchemaField("Id", SchemaField.SCHEMA_TYPE_INTEGER);
            SchemaField name = new SchemaField("Name", SchemaField.SCHEMA_TYPE_STRING);
            foreach (SchemaField field in new[] { id, name })
            {
                view.AddField(field);
                view.AddToDisplay(field);
                view.AddSearch(field);
            }
            view.AddSort(name, true);
            view.FilterClause = "Id > 3";
            return view;
        }

        /// <summary>
        /// Each searched field gets its own "%ab%" parameter, and the integer Id is cast to
        /// nvarchar(100) so that like can apply to it. The filter is wrapped in brackets before the
        /// search clause.
        /// </summary>
        [Fact]
        public void TableDataSelectsTheViewWithItsFilterSearchAndSort()
        {
            List<object> values = new List<object>();
            string sql = SqlCeTemplates.TableDataSql(OrdersView(), "ab", values);
            Assert.Equal("select [Id], [Name] from [Orders] where (Id > 3) and "
                + "(CAST([Id] AS nvarchar(100)) like @p0 or [Name] like @p1) order by [Name] DESC", sql);
            Assert.Equal(new object[] { "%ab%", "%ab%" }, values);
        }

        /// <summary>
        /// The grouped column is counted over the given source aliased as V, and the view's filter
        /// reaches the where clause; the empty search adds nothing to it.
        /// </summary>
        [Fact]
        public void AggregatesRunOverTheViewAndNameASubQuery()
        {
            List<object> values = new List<object>();
            string sql = SqlCeTemplates.AggregateSql(Commands.Cmnd.Aggregate, "(select * from Orders)", "Name",
                OrdersView(), "", values);
            Assert.Equal("select [Name], count(*) as [Count] from (select * from Orders) as V where (Id > 3) "
                + "group by [Name] order by [Name]", sql);
        }

        /// <summary>
        /// A GO line matches with surrounding spaces and in either case. CRLF comes back as LF, and
        /// trailing blank lines yield no statement.
        /// </summary>
        [Fact]
        public void AdhocTextIsRunStatementByStatementSplitAtGoLines()
        {
            string[] statements = SqlCeDataSource.SplitBatch("delete from A\r\n go \r\nselect * from A\nGO\n\n");
            Assert.Equal(new[] { "delete from A\n", "select * from A\n" }, statements);
        }

        /// <summary>
        /// The field table uses Y flags: a PKey and Auto field gets IDENTITY NOT NULL plus the
        /// PRIMARY KEY clause, nulls? Y gives NULL, and a default is appended from
        /// Default/Computed. numeric takes (18,2) from Length and Dp, while int takes no length.
        /// Only the key whose Table is Lines is scripted; the Invoices key that references Lines is
        /// left out.
        /// </summary>
        [Fact]
        public void TableScriptHasColumnsPrimaryKeyAndForeignKeys()
        {
            DataTable fields = DataTableHelpers.MakeDataTable("Lines",
                "Field Name|Type|Length|Dp|PKey?|Auto?|FKey?|Index?|Calc?|Def?|Default/Computed|nulls?", "SSIISSSSSSSS");
            fields.Rows.Add("Id", "int", 10, 0, "Y", "Y", "", "Y", "", "", "", "");
            fields.Rows.Add("Order", "int", 10, 0, "", "", "Y", "", "", "", "", "");
            fields.Rows.Add("Price", "numeric", 18, 2, "", "", "", "", "", "Y", "(0)", "Y");
            DataTable keys = DataTableHelpers.MakeDataTable("FK", "Table|Key|Field|References|Referenced", "SSSSS");
            keys.Rows.Add("Lines", "FK_Lines_Orders", "Order", "Orders", "Id");
            keys.Rows.Add("Invoices", "FK_Invoices_Lines", "Line", "Lines", "Id");

            Assert.Equal("CREATE TABLE [Lines] (\n"
                + "    [Id] int IDENTITY NOT NULL,\n"
                + "    [Order] int NOT NULL,\n"
                + "    [Price] numeric(18,2) NULL DEFAULT (0),\n"
                + "    PRIMARY KEY ([Id])\n)\nGO\n"
                + "ALTER TABLE [Lines] ADD CONSTRAINT [FK_Lines_Orders] FOREIGN KEY ([Order]) REFERENCES [Orders] ([Id])\nGO\n",
                SqlCeTemplates.ScriptTable("Lines", fields, keys));
        }

        [Fact]
        public void ImportAppendsOnlyStagedRowsWithNewKeysCastToTheTableTypes()
        {
            // Only the staged columns Name and Id are inserted, in table order. Note is not staged
            // and is skipped. Each value is cast to its table type, nvarchar with its length 40,
            // and a row is added only if its key Id is not in the table yet.
            FieldInfo id = new FieldInfo("Id", "int", 10);
            id.IsPKey = true;
            FieldInfo name = new FieldInfo("Name", "nvarchar", 40);
            FieldInfo note = new FieldInfo("Note", "ntext", 0);
            string sql = SqlCEImportExportInterfaceImplementation.InsertFromStagingSql("Shops",
                new[] { id, name, note }, new[] { "Name", "Id" }, true);
            Assert.Equal("insert into [Shops] ([Id], [Name]) select CAST(s.[Id] AS int), CAST(s.[Name] AS nvarchar(40)) "
                + "from [DbViewStaging_Shops] s where not exists (select 1 from [Shops] t where t.[Id] = CAST(s.[Id] AS int))", sql);
        }

        [Fact]
        public void TheConnectionStringHoldsTheFileAndAnyPassword()
        {
            // A path and a password containing ; and ' must read back unchanged through
            // DbConnectionStringBuilder, so the string quotes them. An empty password leaves out
            // the Password key.
            ConnectionInfo ci = new ConnectionInfo();
            ci.Database = @"C:\data\shop;2.sdf";
            ci.PWD = "p;w'd";
            DbConnectionStringBuilder parsed = new DbConnectionStringBuilder();
            parsed.ConnectionString = SqlCeDataSource.MakeConnectionString(ci);
            Assert.Equal(@"C:\data\shop;2.sdf", parsed["Data Source"]);
            Assert.Equal("p;w'd", parsed["Password"]);

            ci.PWD = "";
            parsed.ConnectionString = SqlCeDataSource.MakeConnectionString(ci);
            Assert.False(parsed.ContainsKey("Password"));
        }

        [Fact]
        public void TheConnectionDialogReportsTheMissingEngineAndSavesTheNewConnection()
        {
            TestConnections config = new TestConnections();
            List<string> messages = new List<string>();
            int step = 0;
            // The dialog is modal, so this Idle handler drives it. Any other visible form, such as
            // the failure message box, has its title recorded and is closed first. Step 1 fills in
            // a new connection and tests it, step 2 presses OK, and any later idle closes the
            // dialog.
            EventHandler driver = (s, e) =>
            {
                Form dialog = null;
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                {
                    if (!f.Visible)
                        continue;
                    if (f.GetType() != typeof(SqlCeConnectionForm))
                    {
                        messages.Add(f.Text);
                        f.Close();
                        return;
                    }
                    dialog = f;
                }
                if (dialog == null)
                    return;
                step++;
                if (step == 1)
                {
                    Click(dialog, "btnNew");
                    dialog.Controls["textName"].Text = "Shop";
                    dialog.Controls["textFile"].Text = "/tmp/shop.sdf";
                    Click(dialog, "btnTest");
                }
                else if (step == 2)
                    Click(dialog, "btnOK");
                else
                    dialog.Close();
            };
            Application.Idle += driver;
            bool accepted;
            try
            {
                accepted = new SqlCe35DataSource().ConfigureConnection(config);
            }
            finally
            {
                // Removing the handler in finally keeps it from driving forms in later tests, even
                // if ConfigureConnection throws.
                Application.Idle -= driver;
            }

            Assert.Equal(new[] { "Connection failed" }, messages);
            Assert.True(accepted);
            ConnectionInfo saved = Assert.Single(config.Saved);
            Assert.Equal("Shop", saved.Name);
            Assert.Equal("/tmp/shop.sdf", saved.Database);
            Assert.Equal("Sql Server Compact 3.5", saved.Driver);
            Assert.Same(saved, config.Current);
        }

        [Fact]
        public void AConnectionTestSaysTheEngineIsMissing()
        {
            string message;
            // With no engine present, the test returns false and the message names the missing
            // engine.
            Assert.False(SqlCeDriver.Helper.TestConnection(new SqlCe35DataSource().GetAccessor(), "Data Source=/tmp/shop.sdf", out message));
            Assert.Contains("SQL Server Compact engine is not installed", message);
        }

        static void Click(Form form, string button)
        {
            ((Button)form.Controls[button]).PerformClick();
        }

        /// <summary>
        /// Records the list passed to Save and the connection set as current, so the dialog test
        /// can check what was stored.
        /// </summary>
        class TestConnections : IConnectionConfig
        {
            public List<ConnectionInfo> Saved = new List<ConnectionInfo>();
            public ConnectionInfo Current;

            public List<ConnectionInfo> GetConnections() { return new List<ConnectionInfo>(); }
            public ConnectionInfo GetCurrentConnection() { return Current; }
            public void SetCurrentConnection(ConnectionInfo connInfo) { Current = connInfo; }
            public void Save(List<ConnectionInfo> connectionList) { Saved = connectionList; }
        }
    }
}
