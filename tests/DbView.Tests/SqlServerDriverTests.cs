/*
 * Tests for the SQL Server driver check connection strings, query templates and their search
 * sections, table scripts with keys, name quoting, row save commands, plugin loading and the
 * connection dialog. Field and key grids are plain string DataTables built by Grid, and Schema
 * passes them to SqlTableSchema.Populate. OrdersSchema is the shared fixture the scripting and
 * save tests read. The dialog test drives a modal form from an Application.Idle handler that
 * removes itself once the form is open.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;

using DbViewDriver;
using SqlServerDriver;
using Xunit;
using SqlHelper = SqlServerDriver.Helper;

namespace DbView.Tests
{
    public class SqlServerDriverTests
    {
        /// <summary>
        /// Headers of a field grid, in the order the row arrays below give their values; Populate
        /// also receives them as its list of column names.
        /// </summary>
        const string FIELD_COLUMNS = "Field Name|Type|Length|Dp|PKey?|Auto?|FKey?|Index?|Calc?|Def?|Default/Computed|Nulls?";
        /// <summary>
        /// Headers of a foreign-key grid: each row is one column pair of a key, and rows with the
        /// same FK_NAME form one multi-column key.
        /// </summary>
        const string FK_COLUMNS = "TABLE|FIELD|TARGET|TARGET_FIELD|FK_NAME|DISABLED|NOT_FOR_REPLICATION|DELETE_RULE|UPDATE_RULE";

        /// <summary>
        /// Splits the header string at '|' into string columns, then adds each array as a row; a
        /// row with more values than columns makes Rows.Add throw.
        /// </summary>
        static DataTable Grid(string columns, params string[][] rows)
        {
            DataTable dt = new DataTable();
            foreach (string name in columns.Split('|'))
            {
                dt.Columns.Add(name);
            }
            foreach (string[] row in rows)
            {
                dt.Rows.Add(row);
            }
            return dt;
        }

        /// <summary>
        /// With no rows this gives an empty schema, which the disabled-key test uses so that only
        /// key lines are scripted.
        /// </summary>
        static SqlTableSchema Schema(params string[][] fieldRows)
        {
            SqlTableSchema schema = new SqlTableSchema();
            schema.Populate(Grid(FIELD_COLUMNS, fieldRows), FIELD_COLUMNS.Split('|'));
            return schema;
        }

        /// <summary>
        /// Id is the identity key (seed 100, step 5, not null), Note has a default, Total is
        /// decimal(10,2) and Twice is computed from Total.
        /// </summary>
        static SqlTableSchema OrdersSchema()
        {
            return Schema(
                new[] { "Id", "int", "4", "", "Yes", "(100,5)", "", "Yes", "", "", "", "No" },
                new[] { "Note", "nvarchar", "MAX", "", "", "", "", "", "", "Yes", "('none')", "" },
                new[] { "Total", "decimal", "10", "2", "", "", "", "", "", "", "", "" },
                new[] { "Twice", "decimal", "13", "2", "", "", "", "", "Yes", "", "([Total]*(2))", "" });
        }

        [Fact]
        public void ConnectionStringUsesTheLoginOrElseIntegratedSecurity()
        {
            ConnectionInfo ci = new ConnectionInfo();
            ci.Server = "db1";
            ci.Database = "Sales";
            ci.UID = "reader";
            ci.PWD = "p;w=1";
            // The password holds ';' and '=' yet parses back whole, so MakeConnectionString must
            // quote it rather than pasting it in raw.
            SqlConnectionStringBuilder login = new SqlConnectionStringBuilder(SqlServerDataSource.MakeConnectionString(ci));
            Assert.Equal("db1", login.DataSource);
            Assert.Equal("Sales", login.InitialCatalog);
            Assert.False(login.IntegratedSecurity);
            Assert.Equal("p;w=1", login.Password);

            // Only the login is cleared: an empty UID alone switches to integrated security and
            // leaves the password out.
            ci.UID = "";
            SqlConnectionStringBuilder integrated = new SqlConnectionStringBuilder(SqlServerDataSource.MakeConnectionString(ci));
            Assert.True(integrated.IntegratedSecurity);
            Assert.Equal("", integrated.Password);
        }

        [Fact]
        public void EveryListCommandHasATemplateWithASearchSection()
        {
            SqlServerDataSource driver = new SqlServerDataSource();
            foreach (Commands.Cmnd cmd in Enum.GetValues(typeof(Commands.Cmnd)))
            {
                Command command = new Command(cmd);
                // A list command shows a table, is supported by the driver and is not one of the
                // named data, statistics or ad hoc commands, which are left out of the
                // search-section check.
                bool isList = command.Action == Command.CommandAction.poptable && driver.SupportsCommand(cmd)
                    && !new[] { "TableData", "Aggregate", "RowCount", "MinMax", "Average", "LongShort", "Profile", "History",
                               "Templates", "Adhoc", "Lookup" }.Contains(cmd.ToString());
                if (!isList)
                {
                    continue;
                }
                string sql = SqlServerTemplates.Templates.FetchTemplate(10, cmd);
                // Every list template is a select whose search section holds the like '%%'
                // placeholder that ProcessFilterClause later rewrites.
                Assert.StartsWith("select", sql.Trim());
                Assert.Contains("like '%%'", sql);
            }
            // The first argument picks the template variant: 10 gives the
            // sql_expression_dependencies query and 9 the sys.sql_dependencies one.
            Assert.Contains("sql_expression_dependencies", SqlServerTemplates.Templates.FetchTemplate(10, Commands.Cmnd.Dependencies));
            Assert.Contains("sys.sql_dependencies", SqlServerTemplates.Templates.FetchTemplate(9, Commands.Cmnd.Dependencies));
            // Adhoc has no template, so fetching one throws instead of returning empty text.
            Assert.Throws<ApplicationException>(() => SqlServerTemplates.Templates.FetchTemplate(10, Commands.Cmnd.Adhoc));
        }

        [Fact]
        public void SearchSectionsGoWithoutTextAndTakeItAsTheFilterParameter()
        {
            // The [[ ]] brackets mark the optional search section.
            string sql = "select a from t where x = 1 [[ and (UPPER(a) like '%%' or UPPER(b) like '%%') ]] order by a";

            // With no filter text the whole bracketed section goes, leaving its two surrounding
            // spaces; with text the brackets go and each '%%' pattern becomes the @filter
            // parameter.
            Assert.Equal("select a from t where x = 1  order by a", SqlServerTemplates.Templates.ProcessFilterClause(sql, "", false));
            Assert.Equal("select a from t where x = 1  and (UPPER(a) like @filter or UPPER(b) like @filter)  order by a",
                SqlServerTemplates.Templates.ProcessFilterClause(sql, "ab", false));
            // The true flag wraps the parameter in UPPER as well.
            Assert.Contains("UPPER(a) like UPPER(@filter)", SqlServerTemplates.Templates.ProcessFilterClause(sql, "ab", true));

            // Wildcards are added at both ends unless '^' anchors the start or '$' anchors the
            // end; "^ab$" gives an exact match.
            Assert.Equal("%ab%", SqlServerTemplates.Templates.FilterParameter("ab").Value);
            Assert.Equal("ab%", SqlServerTemplates.Templates.FilterParameter("^ab").Value);
            Assert.Equal("%ab", SqlServerTemplates.Templates.FilterParameter("ab$").Value);
            Assert.Equal("ab", SqlServerTemplates.Templates.FilterParameter("^ab$").Value);
        }

        [Fact]
        public void TableScriptHasItsColumnsPrimaryKeyAndForeignKeys()
        {
            DataTable primaryKey = Grid("name|column", new[] { "PK_Orders", "Id" });
            // FK_Lines belongs to the Lines table and is left out of the Orders script; the two
            // FK_Cust rows merge into one two-column key.
            DataTable keys = Grid(FK_COLUMNS,
                new[] { "Lines", "OrderId", "Orders", "Id", "FK_Lines", "", "", "CASCADE", "NO ACTION" },
                new[] { "Orders", "CustA", "Customer", "A", "FK_Cust", "", "", "CASCADE", "NO ACTION" },
                new[] { "Orders", "CustB", "Customer", "B", "FK_Cust", "", "", "CASCADE", "NO ACTION" });

            string script = SqlServerScripter.ScriptTable("Orders", OrdersSchema(), primaryKey, keys);

            // IDENTITY takes its seed and step from the Auto? cell, and "No" under Nulls? adds NOT
            // NULL.
            Assert.StartsWith("CREATE TABLE [Orders]\n(\n\t[Id] int IDENTITY(100,5) NOT NULL ,\n", script);
            // The default constraint is named DF_ followed by the table and field names.
            Assert.Contains("\t[Note] nvarchar(MAX) CONSTRAINT DF_Orders_Note DEFAULT ('none'),\n", script);
            Assert.Contains("\t[Total] decimal(10,2),\n", script);
            // A computed column is scripted as AS plus its expression, with no data type.
            Assert.Contains("\t[Twice] AS ([Total]*(2)),\n", script);
            Assert.Contains("\tCONSTRAINT [PK_Orders] PRIMARY KEY ([Id])\n)\n", script);
            Assert.Contains("foreign key([CustA],[CustB])\n\treferences [Customer]([A],[B])\n\ton delete cascade", script);
            Assert.DoesNotContain("FK_Lines", script);
        }

        [Fact]
        public void DisabledForeignKeyIsAddedWithNocheckAndDisabledAgain()
        {
            // Both DISABLED and NOT_FOR_REPLICATION are set, and the update rule is SET NULL.
            DataTable keys = Grid(FK_COLUMNS, new[] { "Orders", "CustA", "Customer", "A", "FK_Cust", "Y", "Y", "NO ACTION", "SET NULL" });

            string script = SqlServerScripter.ScriptTable("Orders", Schema(), Grid("name|column"), keys);

            // A disabled key is added with nocheck and then switched off again by a later nocheck
            // constraint statement.
            Assert.Contains("Alter table [Orders] with nocheck", script);
            Assert.Contains("on update set null not for replication", script);
            Assert.Contains("\nAlter table [Orders] nocheck constraint [FK_Cust]", script);
        }

        [Fact]
        public void NamesAreQuotedPerPartAndSplitIntoTableAndSchema()
        {
            // Each dotted part is bracketed separately; a name already in brackets and a
            // parenthesised subquery are left as they are.
            Assert.Equal("[sales].[Order Lines]", SqlHelper.SafeTableName("sales.Order Lines"));
            Assert.Equal("[Orders]", SqlHelper.SafeTableName("[Orders]"));
            Assert.Equal("(select * from t)", SqlHelper.SafeTableName("(select * from t)"));
            Assert.Equal("[Unit Price]", SqlHelper.SafeSqlField("Unit Price"));
            // ParseTableName returns the table first and the schema second, or the table alone
            // when there is no dot.
            Assert.Equal(new[] { "Orders", "sales" }, SqlHelper.ParseTableName("sales.Orders"));
            Assert.Equal(new[] { "Orders" }, SqlHelper.ParseTableName("Orders"));
        }

        [Fact]
        public void SavedRowsAreFoundByTheirOriginalKeyAndComputedColumnsAreNotWritten()
        {
            DataTable grid = Grid("Id|Note|Total|Twice", new[] { "1", "a", "5", "10" }, new[] { "2", "b", "6", "12" });
            // AcceptChanges marks both rows unchanged, so the edit keeps Id 1 as the original
            // value, the delete keeps row 2 readable, and the third row counts as added.
            grid.AcceptChanges();
            grid.Rows[0]["Id"] = "7";
            grid.Rows[1].Delete();
            grid.Rows.Add("3", "c", "8", "16");

            // Each row's state picks the statement: a modified row gives an update, a deleted one
            // a delete, a new one an insert.
            SqlCommand update = SqlServerDataSource.MakeSaveCommand(grid.Rows[0], "Orders", OrdersSchema());
            SqlCommand delete = SqlServerDataSource.MakeSaveCommand(grid.Rows[1], "Orders", OrdersSchema());
            SqlCommand insert = SqlServerDataSource.MakeSaveCommand(grid.Rows[2], "Orders", OrdersSchema());

            // The where clause binds the original key 1, not the new 7; Id (identity key) and
            // Twice (computed) are never written, and value parameters are numbered from @v1.
            Assert.Equal("update [Orders] set [Note] = @v1, [Total] = @v2 where [Id] = @k0", update.CommandText);
            Assert.Equal("1", update.Parameters["@k0"].Value);
            Assert.Equal("delete from [Orders] where [Id] = @k0", delete.CommandText);
            Assert.Equal("2", delete.Parameters["@k0"].Value);
            Assert.Equal("insert into [Orders] ([Note], [Total]) values (@v1, @v2)", insert.CommandText);
        }

        [Fact]
        public void ProgramLoadsTheDriver()
        {
            // Running the program once against an empty configuration folder must register the SQL
            // Server driver among the IDataSource plugins.
            StartupTests.RunProgramOnce(TestConfig.NewFolder());

            Assert.Contains(PluginManager.Instance.GetPlugins("DbViewDriver.IDataSource"), p => p is SqlServerDataSource);
        }

        /// <summary>
        /// A config kept in memory: Current records the last SetCurrentConnection call and Saved
        /// records the list passed to Save.
        /// </summary>
        class Connections : IConnectionConfig
        {
            public List<ConnectionInfo> List = new List<ConnectionInfo>();
            public List<ConnectionInfo> Saved;
            public ConnectionInfo Current;
            public List<ConnectionInfo> GetConnections() { return List; }
            public ConnectionInfo GetCurrentConnection() { return Current; }
            public void SetCurrentConnection(ConnectionInfo connInfo) { Current = connInfo; }
            public void Save(List<ConnectionInfo> connectionList) { Saved = connectionList; }
        }

        [Fact]
        public void ConnectionDialogReportsAnAbsentServerAndSavesTheChosenConnection()
        {
            // Binding to port 0 takes a free port and stopping frees it, so nothing listens there
            // and the connection test fails.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int closedPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Connections config = new Connections();
            ConnectionInfo ci = new ConnectionInfo();
            ci.Name = "absent";
            // "host,port" is SQL Server's syntax for a server address with an explicit port.
            ci.Server = "localhost," + closedPort;
            ci.UID = "sa";
            config.List.Add(ci);
            string report = null;
            // Declared first and assigned after, so the handler can unsubscribe itself.
            EventHandler driveDialog = null;
            driveDialog = (s, e) =>
            {
                // Idle fires in the modal dialog's message loop too; until the form exists, the
                // handler returns and waits for a later Idle.
                Form form = Application.OpenForms.OfType<SqlServerConnectionForm>().FirstOrDefault();
                if (form == null)
                {
                    return;
                }
                // Removed before the clicks, so that the handler runs only once.
                Application.Idle -= driveDialog;
                ((CheckBox)form.Controls["checkDevelopment"]).Checked = true;
                ((Button)form.Controls["buttonTest"]).PerformClick();
                report = form.Controls["labelTestResult"].Text;
                ((Button)form.Controls["buttonOK"]).PerformClick();
            };
            Application.Idle += driveDialog;

            // ConfigureConnection shows the dialog modally and returns true once OK is clicked.
            Assert.True(new SqlServerDataSource().ConfigureConnection(config));

            Assert.NotEqual("", report);
            Assert.DoesNotContain("OK", report);
            Assert.Same(ci, config.Current);
            Assert.Equal(new[] { ci }, config.Saved);
            // Ticking the development box leads to AllowChanges being true on the chosen
            // connection.
            Assert.True(ci.AllowChanges);
        }
    }
}
