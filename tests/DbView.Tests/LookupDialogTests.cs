using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using DbView.Resources;
using DbViewDriver;
using Xunit;
using static DbView.Tests.DialogDriver;

namespace DbView.Tests
{
    public class LookupDialogTests
    {
        /// <summary>
        /// A driver for a shop database of orders(id, customer_id) and customers(id, name, town)
        /// that answers lookups with one customer and records the queries it was given. It is a
        /// struct because the program loads every class that implements IDataSource beside it,
        /// this test assembly included, when StartupTests runs it.
        /// </summary>
        struct ShopData : IDataSource, ILookup, ISchemaInfo
        {
            public List<string> Queries;

            public string DriverName { get { return "Shop"; } }
            public object TryToGetOptionalInterface(OptionalInterface requestedInterface)
            {
                return requestedInterface == OptionalInterface.Lookup ? (object)this : null;
            }
            public ISchemaInfo GetSchemaInfo() { return this; }
            public string[] GetTables() { return new[] { "customers", "orders" }; }
            public FieldInfo[] GetSchema(string tableName)
            {
                string[] names = tableName == "orders" ? new[] { "id", "customer_id" } : new[] { "id", "name", "town" };
                return names.Select(n => new FieldInfo(n, n == "name" || n == "town" ? "text" : "int", 0) { IsPKey = n == "id" }).ToArray();
            }
            public string BuildLookupCommand(string pkTable, string[] pkFields, string keyField, string lookupData)
            {
                return string.Format("select {0} from {1} where {2} in ({3})", string.Join(",", pkFields), pkTable, keyField, lookupData);
            }
            public DataTable BuildTable(Command command, ViewContext context)
            {
                Queries.Add(context.FilterString);
                DataTable dt = new DataTable("customers");
                dt.Columns.Add("name");
                dt.Rows.Add("Ann");
                return dt;
            }

            public string ConnectionString { get { return ""; } }
            public bool IsDevelopmentDatabase { get { return false; } }
            public IDatabaseExportSource DatabaseExportSource { get; set; }
            public bool PerformDriverCheck(out string configErrorMessage) { throw new NotSupportedException(); }
            public void SetCurrentConnection(ConnectionInfo connectionInfo) { throw new NotSupportedException(); }
            public bool ConfigureConnection(IConnectionConfig connectionConfig) { throw new NotSupportedException(); }
            public bool SupportsCommand(Commands.Cmnd command) { throw new NotSupportedException(); }
            public string GetSourceCode(Command command) { throw new NotSupportedException(); }
            public string GetSourceCode(ViewContext context, string objectName) { throw new NotSupportedException(); }
            public Command ExecuteDriverAction(Command command, object window, IConnectionConfig connections, string searchText, out bool refreshGrid) { throw new NotSupportedException(); }
            public bool Update(DataTable table, out string statusMessage) { throw new NotSupportedException(); }
            public void GetTableSchema(string tableName, out DataTable table, bool full) { throw new NotSupportedException(); }
            public CustomMenuItem BuildCustomMenu() { throw new NotSupportedException(); }
            public CustomMenuItem BuildPopupMenu(Command command) { throw new NotSupportedException(); }
            public Dictionary<string, FieldInfo[]> GetBasicSchemas(string[] tableNames) { throw new NotSupportedException(); }
            public DataTable GetFkInfo() { throw new NotSupportedException(); }
            public void Dispose() { }
        }

        static string LoadLookups(string xml)
        {
            string file = Path.Combine(TestConfig.NewFolder(), "DbViewLookups.xml");
            File.WriteAllText(file, xml);
            LookupInfo.Instance.LoadConfig(file);
            return file;
        }

        static readonly LookupInfo.Key OrderCustomer = new LookupInfo.Key("Shop", "Local", "orders", "customer_id");

        [Fact]
        public void ALookupAddedInManageLookupsIsSavedAndItsResultsOpen()
        {
            string file = LoadLookups("<Lookups/>");
            ShopData shop = new ShopData { Queries = new List<string>() };
            int listed = 0;
            using (ManageLookupsForm form = new ManageLookupsForm(shop, "Local", LookupInfo.Instance))
            {
                Run(form, () =>
                {
                    WhenShown<LookupEditForm>(f => true, edit =>
                    {
                        Get<ComboBox>(edit, "comboTable").SelectedItem = "orders";
                        Get<ComboBox>(edit, "comboField").SelectedItem = "customer_id";
                        Get<ComboBox>(edit, "comboLookupTable").SelectedItem = "customers";
                        Get<CheckedListBox>(edit, "listReport").SetItemChecked(1, true);
                        Get<Button>(edit, "btnOk").PerformClick();
                    });
                    Get<Button>(form, "btnAdd").PerformClick();
                    listed = Get<ListBox>(form, "listLookups").Items.Count;
                    Get<Button>(form, "btnClose").PerformClick();
                });
            }
            Assert.Equal(1, listed);
            LookupInfo.Instance.LoadConfig(file);
            LookupInfo.Data data = LookupInfo.Instance.FindData(OrderCustomer);
            Assert.Equal("customers.id[I] (1 reported)", data.ToString());

            using (LookupResultForm results = new LookupResultForm(shop, "Local", LookupModel.DataTransfer(OrderCustomer, data), "'7'"))
            {
                results.Show();
                Assert.Equal("select name from customers where id in ('7')", shop.Queries.Last());
                Assert.Equal(1, Get<DataGridView>(results, "results").Rows.Count);
            }
        }

        [Fact]
        public void ModifyingALookupFromItsResultsSavesItAndRunsItAgain()
        {
            LoadLookups("<Lookups><Driver name='Shop'><Conn name='Local'><Lookup table='orders' field='customer_id' pktable='customers' pkfield='id' type='I' report='name'/></Conn></Driver></Lookups>");
            ShopData shop = new ShopData { Queries = new List<string>() };
            LookupModel model = LookupModel.DataTransfer(OrderCustomer, LookupInfo.Instance.FindData(OrderCustomer));
            bool columnFixed = false;
            using (LookupResultForm results = new LookupResultForm(shop, "Local", model, "'7'"))
            {
                results.Show();
                WhenShown<LookupEditForm>(f => true, edit =>
                {
                    columnFixed = !Get<ComboBox>(edit, "comboTable").Enabled;
                    Get<CheckedListBox>(edit, "listReport").SetItemChecked(2, true);
                    Get<Button>(edit, "btnOk").PerformClick();
                });
                Get<Button>(results, "btnModify").PerformClick();
            }
            Assert.True(columnFixed);
            Assert.Equal(new[] { "name", "town" }, LookupInfo.Instance.FindData(OrderCustomer).ReportFields);
            Assert.Equal("select name,town from customers where id in ('7')", shop.Queries.Last());
        }

        [Fact]
        public void ManageLookupsDeletesAStoredLookup()
        {
            LoadLookups("<Lookups><Driver name='Shop'><Conn name='Local'><Lookup table='orders' field='customer_id' pktable='customers' pkfield='id' type='I' report='name'/></Conn></Driver></Lookups>");
            string listed = "";
            using (ManageLookupsForm form = new ManageLookupsForm(new ShopData(), "Local", LookupInfo.Instance))
            {
                Run(form, () =>
                {
                    ListBox list = Get<ListBox>(form, "listLookups");
                    listed = list.Items[0].ToString();
                    list.SelectedIndex = 0;
                    Get<Button>(form, "btnDelete").PerformClick();
                    Get<Button>(form, "btnClose").PerformClick();
                });
            }
            Assert.Equal("orders.customer_id -> customers.id (name)", listed);
            Assert.Null(LookupInfo.Instance.FindData(OrderCustomer));
        }
    }
}
