/*
 * Runs the dialogs end to end through a MainWindow on a fresh SQLite database, reaching each one
 * from the grid popup or a main menu item. ShowDialog blocks, so each test arms WhenShown, and
 * ChooseFile or AnswerMessageBoxes where a job shows file dialogs or message boxes, before the
 * click that opens the dialog. The handler then runs from the dialog's own message loop, fills its
 * controls and presses its button. Results are checked in the grid, in the database through Sql,
 * and in the lookup store. One test calls the CSV reader directly, with the calls the import makes
 * for each line.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using DbView.Resources;
using Xunit;
using static DbView.Tests.DialogDriver;

namespace DbView.Tests
{
    /// <summary>
    /// The dialogs' jobs as a user reaches them from the main window, on a SQLite database.
    /// </summary>
    public class DialogJobTests
    {
        [Fact]
        public void ModifyingTheViewAndFilteringByAValueChangeTheGrid()
        {
            using (MainWindow w = new MainWindow())
            {
                // Row 0 of the starting grid is the Customer table, whose export below has the
                // header Id,Name,City,Score.
                w.SelectRow(0);
                w.Popup("View data");
                WhenShown<ViewEditForm>(f => true, f =>
                {
                    // Item 3 of the display list is Score, the fourth column, so unchecking it
                    // drops that column from the grid.
                    Get<CheckedListBox>(f, "listDisplay").SetItemChecked(3, false);
                    Get<Button>(f, "btnOk").PerformClick();
                });
                w.Menu("dataChangeView");
                Assert.Null(w.Data.Columns["Score"]);

                // With Score hidden, column 2 is City; accepting the filter dialog as it opens
                // keeps only rows with row 1's City, and Bob's is the only one.
                w.SelectCell(1, 2);
                WhenShown<ViewFilterForm>(f => true, f => Get<Button>(f, "btnOk").PerformClick());
                w.Menu("dataFilter");
                Assert.Equal(new[] { "Bob" }, w.Column("Name"));
            }
        }

        [Fact]
        public void ATableIsExportedToCsvAndRowsAreAppendedAndUpdatedFromCsv()
        {
            using (MainWindow w = new MainWindow())
            {
                string folder = TestConfig.NewFolder();
                w.SelectRow(0);
                // The file answer is armed before the popup, because the save dialog appears only
                // once Export is pressed inside the export form.
                MainWindow.ChooseFile(folder, "customers.csv");
                WhenShown<ExportCsvForm>(f => true, f => Get<Button>(f, "btnExport").PerformClick());
                w.Popup("Export to CSV");
                string[] lines = File.ReadAllLines(Path.Combine(folder, "customers.csv"));
                Assert.Equal("Id,Name,City,Score", lines[0]);
                // Four lines are the header plus the three customers the test database starts
                // with.
                Assert.Equal(4, lines.Length);

                File.WriteAllText(Path.Combine(folder, "new.csv"), "Id,Name,City,Score\r\n4,Dan,Hull,1\r\n");
                // Mode 2 is Append, which adds Dan as id 4; mode 3 is Update, which changes the
                // city of the existing id 1.
                Import(w, folder, "new.csv", 2);
                File.WriteAllText(Path.Combine(folder, "moved.csv"), "Id,Name,City,Score\r\n1,Alice,Ripon,5\r\n");
                Import(w, folder, "moved.csv", 3);
                Assert.Equal("Dan", w.Sql("select Name from Customer where Id = 4").Rows[0][0]);
                Assert.Equal("Ripon", w.Sql("select City from Customer where Id = 1").Rows[0][0]);
            }
        }

        [Fact]
        public void ACsvWhoseFirstLineRepeatsANameIsNotTakenAsAHeader()
        {
            using (MainWindow w = new MainWindow())
            {
                string folder = TestConfig.NewFolder();
                // Name and name differ only in case, yet the header checkbox must be disabled, so
                // the duplicate check ignores case.
                File.WriteAllText(Path.Combine(folder, "twice.csv"), "Id,Name,name,Score\r\n4,Dan,Hull,1\r\n");
                // Nullable so the assertion fails if the handler never ran, instead of passing on
                // a default false.
                bool? headerPossible = null;
                w.SelectRow(0);
                MainWindow.ChooseFile(folder, "twice.csv");
                // The form is closed without importing; only its header checkbox state is read.
                WhenShown<ImportCsvForm>(f => true, f => { headerPossible = Get<CheckBox>(f, "chkHeader").Enabled; f.Close(); });
                w.Popup("Import from CSV");
                Assert.False(headerPossible);
            }
        }

        [Fact]
        public void ImportedLinesKeepBlankLinesInQuotedFieldsAndLongNumbers()
        {
            // the calls ImportCsvForm.DoImport makes for each line
            Csv.CsvReader csv = new Csv.CsvReader();
            // An unclosed quote makes ParseCsvLine return false, so the record goes on to the next
            // line. The empty line stays inside the field, and the closing quote ends the record,
            // giving first, an empty line and third joined by newlines.
            Assert.False(csv.ParseCsvLine("7,\"first"));
            Assert.False(csv.ParseCsvLine(""));
            Assert.True(csv.ParseCsvLine("third\""));
            // The type letters make Id hold the parsed 7 as a long (7L) and Note a string.
            System.Data.DataTable transfer = DataTableHelpers.MakeDataTable("T", "Id|Note", "JS");
            DataTableHelpers.AddRow(transfer, csv.Data, new[] { 0, 1 });
            Assert.Equal(new object[] { 7L, "first\n\nthird" }, transfer.Rows[0].ItemArray);
        }

        // the import mode combo lists Replace, Merge, Append, Update
        static void Import(MainWindow w, string folder, string file, int mode)
        {
            w.SelectRow(0);
            MainWindow.ChooseFile(folder, file);
            WhenShown<ImportCsvForm>(f => true, f =>
            {
                Get<ComboBox>(f, "comboMode").SelectedIndex = mode;
                // confirm the import, then acknowledge that it is complete
                AnswerMessageBoxes(2);
                // Each message box is modal and PerformClick does not return until the import
                // finishes, so the two answers must be armed before the click.
                Get<Button>(f, "btnImport").PerformClick();
            });
            w.Popup("Import from CSV");
        }

        [Fact]
        public void ALookupDefinedInManageLookupsOpensItsResultsAndCanBeChangedAndDeleted()
        {
            using (MainWindow w = new MainWindow())
            {
                // The editor handler is armed inside the manage handler, because the editor opens
                // only from Add within the manage dialog's loop.
                WhenShown<ManageLookupsForm>(f => true, f =>
                {
                    WhenShown<LookupEditForm>(e => true, e =>
                    {
                        Get<ComboBox>(e, "comboTable").SelectedItem = "Orders";
                        Get<ComboBox>(e, "comboField").SelectedItem = "CustomerId";
                        Get<ComboBox>(e, "comboLookupTable").SelectedItem = "Customer";
                        // Checking report item 1 adds Customer's Name to the lookup results, as
                        // the Anna assertion shows.
                        Get<CheckedListBox>(e, "listReport").SetItemChecked(1, true);
                        Get<Button>(e, "btnOk").PerformClick();
                    });
                    Get<Button>(f, "btnAdd").PerformClick();
                    Get<Button>(f, "btnClose").PerformClick();
                });
                // menuItem8 opens the lookup manager, the dialog both ManageLookupsForm handlers
                // expect.
                w.Menu("menuItem8");

                // Row 1 of the starting grid is Orders, which holds the CustomerId column the
                // lookup was defined on.
                w.SelectRow(1);
                w.Popup("View data");
                int column = w.Data.Columns["CustomerId"].Ordinal;
                w.SelectCell(2, column);
                // The menu item's Tag carries the column index that RightClickLookup_Click looks
                // up.
                w.Call("RightClickLookup_Click", new MenuItem { Tag = column }, EventArgs.Empty);
                // The results form is not modal, so the test goes on and finds it among the open
                // forms.
                LookupResultForm results = w.OpenForm<LookupResultForm>();
                DataGridView grid = Get<DataGridView>(results, "results");
                Assert.Equal("Anna", grid.Rows[0].Cells["Name"].Value);

                WhenShown<LookupEditForm>(e => true, e =>
                {
                    Get<CheckedListBox>(e, "listReport").SetItemChecked(2, true);
                    Get<Button>(e, "btnOk").PerformClick();
                });
                // Modify reopens the editor; report item 2 adds City, and the same grid object
                // shows Bath afterwards.
                Get<Button>(results, "btnModify").PerformClick();
                Assert.Equal("Bath", grid.Rows[0].Cells["City"].Value);
                results.Close();

                WhenShown<ManageLookupsForm>(f => true, f =>
                {
                    Get<ListBox>(f, "listLookups").SelectedIndex = 0;
                    Get<Button>(f, "btnDelete").PerformClick();
                    Get<Button>(f, "btnClose").PerformClick();
                });
                w.Menu("menuItem8");
                // Deleting the only lookup leaves no keys stored for this SQLite connection.
                Assert.Empty(LookupInfo.Instance.FindKeysForConnection(new LookupInfo.Key("SQLite", MainWindow.CONNECTION, "", "")));
            }
        }

        [Fact]
        public void CopiedCellsFollowTheClipboardTemplateAndLongValuesOpenInTheSourceWindow()
        {
            using (MainWindow w = new MainWindow())
            {
                // Customer 3 gets a 200-character name, the long value that must open in the
                // source window when its cell is right-clicked.
                w.Sql("update Customer set Name = '" + new string('x', 200) + "' where Id = 3");
                w.SelectRow(0);
                w.Popup("View data");
                WhenShown<ClipboardTemplateForm>(f => true, f =>
                {
                    // {0} and {1} take the first and second selected cells of each row, and the
                    // rows are joined by a newline.
                    Get<TextBox>(f, "textTemplate").Text = "id{0}:{1};";
                    Get<Button>(f, "btnOk").PerformClick();
                });
                w.Menu("toolsSetClipTemplate");

                foreach (int row in new[] { 0, 1 })
                {
                    // Id and Name are selected in rows 0 and 1, giving the template two values per
                    // row.
                    w.Grid.Rows[row].Cells[0].Selected = w.Grid.Rows[row].Cells[1].Selected = true;
                }
                RightClickCell(w, 0, 1);
                Assert.Equal("id1:Alice;\nid2:Bob;", Clipboard.GetText());
                Assert.Null(w.OpenForm<SourceForm2>());
                AnswerMessageBoxes(1); // one column is fewer than the template asks for
                RightClickCell(w, 2, 1);
                SourceForm2 source = w.OpenForm<SourceForm2>();
                Assert.Contains(new string('x', 200), source.Controls.OfType<RichTextBox>().First().Text);
                source.Close();
            }
        }

        static void RightClickCell(MainWindow w, int row, int column)
        {
            System.Drawing.Rectangle cell = w.Grid.GetCellDisplayRectangle(column, row, false);
            // The point lies 2 pixels inside the cell's top-left corner so the grid's hit test
            // lands on that cell; Pump then lets the resulting work run.
            w.Call("OnMouseDownInGrid", w.Grid, cell.X + 2, cell.Y + 2, true);
            MainWindow.Pump();
        }
    }
}
