using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using DbViewDriver;
using Xunit;
using static DbView.Tests.DialogDriver;

namespace DbView.Tests
{
    public class CsvDialogTests
    {
        /// <summary>
        /// A table people(id primary key, name) that serves rows to read and records what an
        /// import sends it.
        /// </summary>
        class PeopleTable : IDatabaseExportSource
        {
            public object[][] Rows = new object[0][];
            public string ReadRequest;
            public bool ReaderClosed;
            public List<string> Staged = new List<string>();
            public CsvImportMode? ImportMode;
            int next;

            public string ConnectionString { get; set; }

            public FieldInfo[] GetSchema(string tableName)
            {
                return new[] { new FieldInfo("id", "int", 4) { IsPKey = true }, new FieldInfo("name", "varchar", 20) { AllowsNulls = true } };
            }

            public DataTable CreateTransferTable(string tableName)
            {
                return DataTableHelpers.MakeDataTable(tableName, "id|name", "SS");
            }

            public void CreateStagingTable(string tableName, bool isStaging, bool create) { }

            public void PopulateTable(string tableName, DataTable data, bool isStaging)
            {
                Staged.AddRange(data.Rows.Cast<DataRow>().Select(r => string.Join("|", r.ItemArray)));
            }

            public void UpdateFromStaging(string tableName, string[] importedFields, CsvImportMode mode)
            {
                ImportMode = mode;
            }

            public DataTable ReadData(string tableName, string[] fields, string filterClause, string orderClause)
            {
                throw new NotSupportedException();
            }

            public int ReadInit(string tableName, string[] fields, string filterClause, string orderClause)
            {
                ReadRequest = string.Join(",", fields) + " where " + filterClause + " order by " + orderClause;
                return Rows.Length;
            }

            public bool ReadNext(out object[] data)
            {
                data = (next < Rows.Length) ? Rows[next++] : null;
                return data != null;
            }

            public void ReadClose()
            {
                ReaderClosed = true;
            }

            public int CountRows(string tableName, string filterClause)
            {
                return 0;
            }
        }

        [Fact]
        public void ExportWritesTheViewsRowsAsCsv()
        {
            PeopleTable table = new PeopleTable();
            table.Rows = new[] { new object[] { 1, "Smith, Ann" }, new object[] { 2, DBNull.Value }, new object[] { 3, "say \"hi\"" } };
            ViewDefinition view = new ViewDefinition();
            view.TableName = "people";
            view.AddToDisplay(new SchemaField("id", "I"));
            view.AddToDisplay(new SchemaField("name", "S"));
            view.AddSort(new SchemaField("name", "S"), true);
            view.FilterClause = "[id] > 0";
            string file = Path.Combine(TestConfig.NewFolder(), "people.csv");

            using (ExportCsvForm form = new ExportCsvForm(table, "people", file, view))
            {
                Assert.Equal(DialogResult.OK, Run(form, () => Get<Button>(form, "btnExport").PerformClick()));
            }
            Assert.Equal("id,name where ([id] > 0) order by [name] desc", table.ReadRequest);
            Assert.True(table.ReaderClosed);
            Assert.Equal(new[] { "id,name", "1,\"Smith, Ann\"", "2,", "3,\"say \"\"hi\"\"\"" }, File.ReadAllLines(file));
        }

        [Fact]
        public void ImportAppendsAndUpdatesFromACsvFileWithAHeader()
        {
            string file = Path.Combine(TestConfig.NewFolder(), "people.csv");
            File.WriteAllText(file, "id,name\r\n1,Ann\r\n2,\"Smith, Bob\"\r\n");
            // the combo lists Replace, Merge, Append, Update
            foreach (int mode in new[] { 2, 3 })
            {
                PeopleTable table = new PeopleTable();
                using (ImportCsvForm form = new ImportCsvForm(table, "people", file))
                {
                    Run(form, () =>
                    {
                        Get<ComboBox>(form, "comboMode").SelectedIndex = mode;
                        // confirm the import, then acknowledge that it is complete
                        AnswerMessageBoxes(2);
                        Get<Button>(form, "btnImport").PerformClick();
                    });
                }
                Assert.Equal(mode == 2 ? CsvImportMode.AppendOnly : CsvImportMode.UpdateOnly, table.ImportMode);
                Assert.Equal(new[] { "1|Ann", "2|Smith, Bob" }, table.Staged);
            }
        }
    }
}
