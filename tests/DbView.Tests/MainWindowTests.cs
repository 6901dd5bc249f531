/*
 * Drives the main window end to end on a SQLite connection whose database holds Customer and
 * Orders tables. Each test builds a MainWindow wrapper, works its menus, popups, toolbar and
 * private handlers (by name through Call and Field, or by reflection), then reads back the grid,
 * the current command or the stored configuration. A DialogDriver handler is registered with
 * WhenShown before the action that shows the form it answers, since that form is modal. Some tests
 * lean on state earlier steps leave behind, such as the saved view that viewing a table's data
 * records.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

using DbView.Resources;
using Xunit;
using static DbView.Tests.DialogDriver;

namespace DbView.Tests
{
    /// <summary>
    /// The main window's jobs through MainForm and MainPresenter, on a SQLite database.
    /// </summary>
    public class MainWindowTests
    {
        [Fact]
        public void AtStartTheLastConnectionUsedListsItsTables()
        {
            // No menu is run here: the table list asserted below comes from the connection the
            // window opens as it starts.
            using (MainWindow w = new MainWindow(""))
            {
                Assert.Equal(Commands.Cmnd.Tables, w.Command);
                Assert.Equal(new[] { "Customer", "Orders" }, w.Column("Table Name"));
                // The window title carries the name of the open connection.
                Assert.Contains(MainWindow.CONNECTION, w.Form.Text);
            }
        }

        [Fact]
        public void FileConnectOpensTheChosenConnectionInANewTab()
        {
            using (MainWindow w = new MainWindow())
            {
                // The SQLite connection dialog is matched by its type name and accepted with its
                // default button, so the chosen connection opens in a second tab beside the one
                // from startup.
                WhenShown<Form>(f => f.GetType().Name == "SqliteConnectionForm", f => ((Button)f.AcceptButton).PerformClick());
                w.Menu("menuConnect");
                Assert.Equal(2, w.Field<ToolStrip>("TabHost").Items.Count);
                Assert.Equal(new[] { "Customer", "Orders" }, w.Column("Table Name"));
            }
        }

        [Fact]
        public void CancellingTheConnectionDialogChangesNoConnection()
        {
            using (MainWindow w = new MainWindow())
            {
                // Inside the dialog the name is changed, changes are disallowed and the connection
                // is tested before Cancel; the asserts expect none of this to reach the stored
                // connection or to open a tab.
                WhenShown<SqliteDriver.SqliteConnectionForm>(f => true, f =>
                {
                    f.txtName.Text = "renamed";
                    f.chkAllowChanges.Checked = false;
                    f.btnTest.PerformClick();
                    ((Button)f.CancelButton).PerformClick();
                });
                w.Menu("menuConnect");
                Assert.Single(w.Field<ToolStrip>("TabHost").Items);
                Assert.True(ConnectionListMgr.Instance.GetConnectionInfo(MainWindow.CONNECTION).AllowChanges);
            }
        }

        [Fact]
        public void RecentConnectionsOpenAndTabsCloseButNotTheLast()
        {
            using (MainWindow w = new MainWindow())
            {
                ToolStrip tabs = w.Field<ToolStrip>("TabHost");
                // Opening the first recent-connection entry adds a tab; Pump and WaitForFetch let
                // its table list arrive before the command is checked.
                w.Call("OnMenuFileMru", 0, MainWindow.CONNECTION);
                MainWindow.Pump();
                w.WaitForFetch();
                Assert.Equal(2, tabs.Items.Count);
                Assert.Equal(Commands.Cmnd.Tables, w.Command);

                TabCollection collection = w.Field<TabCollection>("tabs");
                // Picks whichever of the two tabs is not active.
                ToolStripItem other = tabs.Items.Cast<ToolStripItem>().First(t => t != collection.ActiveTab);
                // A click a third of the way into the tab activates it, while a click 5 pixels
                // from its right edge closes it, leaving one tab.
                ClickTab(collection, other, other.Width / 3);
                Assert.Same(other, collection.ActiveTab);
                ClickTab(collection, other, other.Width - 5);
                Assert.Single(tabs.Items);
                // One message box is answered ahead of removing the only remaining tab, and the
                // tab count stays at one afterwards.
                AnswerMessageBoxes(1);
                collection.RemoveTab(collection.ActiveTab);
                MainWindow.Pump();
                Assert.Single(tabs.Items);
            }
        }

        // a left click at x within the tab, with the pointer there and the event's X within the
        // strip, as Mono gives it
        static void ClickTab(TabCollection collection, ToolStripItem tab, int x)
        {
            // p is in the strip's coordinates. The mouse-down handler runs before the click
            // handler, the order a real click gives them.
            System.Drawing.Point p = new System.Drawing.Point(tab.Bounds.Left + x, tab.Bounds.Top + tab.Height / 2);
            Cursor.Position = tab.Owner.PointToScreen(p);
            MainWindow.Pump();
            typeof(TabCollection).GetMethod("Button_MouseDown", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(collection, new object[] { tab, new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0) });
            typeof(TabCollection).GetMethod("Button_Click", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(collection, new object[] { tab, EventArgs.Empty });
            MainWindow.Pump();
        }

        [Fact]
        public void TabsOpenedOnTheSameConnectionHaveUniqueNames()
        {
            using (MainWindow w = new MainWindow())
            {
                // Two more tabs on the same connection make three with the startup tab, and the
                // three names must all differ.
                for (int i = 0; i < 2; i++)
                {
                    w.Call("OnMenuFileMru", 0, MainWindow.CONNECTION);
                    w.WaitForFetch();
                }
                ToolStrip tabs = w.Field<ToolStrip>("TabHost");
                Assert.Equal(3, tabs.Items.Cast<ToolStripItem>().Select(t => t.Name).Distinct().Count());
            }
        }

        [Fact]
        public void ReturnOnAListRunsTheCurrentRowsDefaultAction()
        {
            using (MainWindow w = new MainWindow())
            {
                w.SelectRow(0);
                // OnKeyDown and OnKeyPress are protected on Control, so both are invoked through
                // reflection, as a real Return key raises both. On row 0, Customer, the default
                // action shows the table's data.
                typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(w.Grid, new object[] { new KeyEventArgs(Keys.Return) });
                typeof(Control).GetMethod("OnKeyPress", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(w.Grid, new object[] { new KeyPressEventArgs('\r') });
                w.WaitForFetch();
                Assert.Equal(Commands.Cmnd.TableData, w.Command);
                Assert.Equal(new[] { "Alice", "Bob", "Anna" }, w.Column("Name"));
            }
        }

        [Fact]
        public void BackingOutOfAnotherDriversConnectionKeepsTheCurrentOne()
        {
            using (MainWindow w = new MainWindow())
            {
                // Registering the SQL Server Compact source as a plugin makes it selectable in the
                // driver chooser beside SQLite.
                DbViewDriver.IDataSource compact = new SqlCe35Driver.SqlCe35DataSource();
                PluginManager.Instance.AddPlugin("DbViewDriver.IDataSource", compact);
                WhenShown<SelectDriverForm>(f => true, f =>
                {
                    ListBox drivers = Get<ListBox>(f, "listDrivers");
                    drivers.SelectedItem = compact.DriverName;
                    ((Button)f.AcceptButton).PerformClick();
                });
                // Cancelling that driver's connection form must leave the SQLite driver and its
                // connection current.
                WhenShown<Form>(f => f.GetType().Name == "SqlCeConnectionForm", f => ((Button)f.CancelButton).PerformClick());
                w.Menu("menuFileSelectDatabaseSystem");
                Assert.Equal("SQLite", w.Presenter.Model.DataSource.DriverName);
                Assert.Equal(MainWindow.CONNECTION, w.Presenter.Model.CurrentConnection);
            }
        }

        [Fact]
        public void AConnectionWhoseDriverIsMissingLeavesNoCurrentConnection()
        {
            using (MainWindow w = new MainWindow())
            {
                // This connection names a driver that no plugin supplies, so SetConnection throws
                // and leaves no connection current.
                ConnectionInfo gone = new ConnectionInfo();
                gone.Name = "gone";
                gone.Driver = "Missing";
                Assert.Throws<DbViewApplicationException>(() => w.Presenter.Model.SetConnection(gone));
                Assert.Null(w.Presenter.Model.GetCurrentConnection());
            }
        }

        [Fact]
        public void ExitSavesTheConfiguration()
        {
            // The exit menu closes the window itself. The configuration file is then read back to
            // find the entry for the connection named shop.
            MainWindow w = new MainWindow();
            w.Menu("File_Exit");
            Assert.False(w.Form.Visible);
            string saved = File.ReadAllText(ConfigDoc.Instance.FileName);
            Assert.Contains("name=\"shop\"", saved);
        }

        [Fact]
        public void TheShowMenuListsWhatTheDriverSupports()
        {
            using (MainWindow w = new MainWindow())
            {
                // Each object menu replaces the grid with its own list. Procedures and permissions
                // have their menu items disabled on this driver.
                w.Menu("menuObjectsViews");
                Assert.Equal(new[] { "BigOrders" }, w.Column("View Name"));
                w.Menu("menuObjectsTriggers");
                Assert.Equal(new[] { "trg_orders" }, w.Column("Trigger Name"));
                w.Menu("menuObjectsIndexes");
                Assert.Contains("ix_orders_customer", w.Column("Index Name"));
                w.Menu("menuObjectsForeignKeys");
                Assert.Equal(new[] { "Customer" }, w.Column("Target Table"));
                Assert.False(w.Field<MenuItem>("menuObjectsProcedures").Enabled);
                Assert.False(w.Field<MenuItem>("menuObjectsPermissions").Enabled);
            }
        }

        [Fact]
        public void ATablesPopupShowsItsFieldsItsDataAndItsSource()
        {
            using (MainWindow w = new MainWindow())
            {
                // Row 0 of the table list is Customer, so each popup acts on that table; its
                // fields are listed in table order.
                w.SelectRow(0);
                w.Popup("Fields");
                Assert.Equal(Commands.Cmnd.Fields, w.Command);
                Assert.Equal(new[] { "Id", "Name", "City", "Score" }, w.Column("Field Name"));

                w.Menu("menuObjectsTables");
                w.SelectRow(0);
                // Viewing data also records a saved view named after the table for this
                // connection, which the next test edits.
                w.Popup("View data");
                Assert.Equal(Commands.Cmnd.TableData, w.Command);
                Assert.Equal(new[] { "Alice", "Bob", "Anna" }, w.Column("Name"));
                Assert.Contains("Customer", ViewDefinitionManager.FindViewListForConnection(MainWindow.CONNECTION));

                w.Menu("menuObjectsTables");
                w.SelectRow(0);
                // Create script opens a separate source window, found by type, whose text must
                // name the table.
                w.Popup("Create script");
                SourceForm2 source = w.OpenForm<SourceForm2>();
                Assert.Contains("Customer", source.Controls.OfType<RichTextBox>().First().Text);
                source.Close();
            }
        }

        [Fact]
        public void ASavedViewShowsItsFieldsFilterAndSort()
        {
            using (MainWindow w = new MainWindow())
            {
                w.SelectRow(0);
                w.Popup("View data");
                // The filter keeps two of the three customers, and sorting the second schema
                // field, Name, with true orders it descending, so Anna comes before Alice.
                ViewDefinition view = ViewDefinitionManager.FindView("Customer", MainWindow.CONNECTION);
                view.FilterClause = "[Score] > 3";
                view.ReplaceSort(view.SchemaFields[1], true);
                w.Menu("menuObjectsTables");
                // Setting SelectedItem in code does not raise SelectionChangeCommitted, so the
                // handler is called directly to load the saved view.
                w.Field<ComboBox>("comboView").SelectedItem = "Customer";
                w.Call("ComboView_SelectionChangeCommitted", null, EventArgs.Empty);
                w.WaitForFetch();
                Assert.Equal(new[] { "Anna", "Alice" }, w.Column("Name"));
            }
        }

        [Fact]
        public void SearchBoxFiltersTheListAndClearSearchRestoresIt()
        {
            using (MainWindow w = new MainWindow())
            {
                // The leading caret anchors the search at the start of the name, so Orders matches
                // and Customer does not.
                w.SearchText = "^Ord";
                w.Field<Button>("btnGo").PerformClick();
                w.WaitForFetch();
                Assert.Equal(new[] { "Orders" }, w.Column("Table Name"));
                // After this toolbar press the search box is empty and both tables are listed
                // again.
                w.Toolbar(3);
                Assert.Equal("", w.SearchText);
                Assert.Equal(2, w.Data.Rows.Count);
            }
        }

        [Fact]
        public void FastFindMarksCellsMatchingTheWildcardsAndTakesOtherCharactersLiterally()
        {
            using (MainWindow w = new MainWindow())
            {
                w.SelectRow(0);
                w.Popup("View data");
                // With fast find on, % matches any run of characters: "%l%e" marks only Alice,
                // which has an l followed later by an e. In "a+" the plus is taken literally, so
                // no cell matches.
                w.Menu("optionsFastFind");
                w.SearchText = "%l%e";
                Assert.Equal(1, w.Grid.CountMarked());
                w.SearchText = "a+";
                Assert.Equal(0, w.Grid.CountMarked());
            }
        }

        [Fact]
        public void SortingByAColumnHeaderOrdersTheNextQuery()
        {
            using (MainWindow w = new MainWindow())
            {
                w.SelectRow(0);
                w.Popup("View data");
                DataGridViewColumn city = w.Grid.Columns["City"];
                // The grid is sorted in memory, then the mouse is released on the City header,
                // which carries the descending order into the next query: York, Leeds, Bath.
                w.Grid.Sort(city, System.ComponentModel.ListSortDirection.Descending);
                System.Drawing.Rectangle header = w.Grid.GetCellDisplayRectangle(city.Index, -1, false);
                w.Call("Results_MouseUp", w.Grid, new MouseEventArgs(MouseButtons.Left, 1, header.X + 2, header.Y + 2, 0));
                w.Toolbar(3);
                Assert.Equal(new[] { "York", "Leeds", "Bath" }, w.Column("City"));
            }
        }

        [Fact]
        public void AggregatesWorkOnTheSelectedColumn()
        {
            using (MainWindow w = new MainWindow())
            {
                w.SelectRow(0);
                w.Popup("View data");
                // Column 2 is City; grouping it gives three rows, one per city. Column 3, selected
                // below, is Score.
                w.SelectCell(0, 2);
                w.Menu("dataAggregate");
                Assert.Equal(Commands.Cmnd.Aggregate, w.Command);
                Assert.Equal(3, w.Data.Rows.Count);
                w.Toolbar(0);
                w.SelectCell(0, 3);
                w.Menu("dataSum");
                Assert.Equal(Commands.Cmnd.Average, w.Command);
                // 5 + 2 + 9, and one for each order through the trigger
                Assert.Equal(19.0, Convert.ToDouble(w.Data.Rows[0][0]));

                // going back to an aggregate runs it on its view again
                w.Menu("menuObjectsTables");
                w.Toolbar(0);
                Assert.Equal(Commands.Cmnd.Average, w.Command);
                Assert.Equal(19.0, Convert.ToDouble(w.Data.Rows[0][0]));
            }
        }

        [Fact]
        public void RefreshShowsNewRowsAndAutoRefreshRunsTheTimer()
        {
            using (MainWindow w = new MainWindow())
            {
                w.SelectRow(0);
                w.Popup("View data");
                // The new row is inserted behind the grid; calling the timer's tick handler
                // directly refetches without waiting for the timer.
                w.Sql("insert into Customer (Name, City) values ('Cid', 'Ely')");
                w.Call("timerRefresh_Tick", null, EventArgs.Empty);
                w.WaitForFetch();
                Assert.Contains("Cid", w.Column("Name"));
                // This menu entry turns the refresh timer on with a 5000 ms interval.
                w.Menu("actionRefreshGrid5");
                Assert.True(w.Field<Timer>("timerRefresh").Enabled);
                Assert.Equal(5000, w.Field<Timer>("timerRefresh").Interval);
            }
        }

        [Fact]
        public void BackTheBackListAndHistoryReturnToEarlierGrids()
        {
            using (MainWindow w = new MainWindow())
            {
                w.SelectRow(0);
                w.Popup("View data");
                w.Menu("menuObjectsViews");
                // The toolbar press returns from Views to the Customer data that was shown before
                // it.
                w.Toolbar(0);
                Assert.Equal(Commands.Cmnd.TableData, w.Command);

                ContextMenu backList = w.Field<ContextMenu>("menuHistory");
                // The back list is filled by its Popup handler, here with three entries; the third
                // leads back to the table list.
                w.Call("MenuHistory_Popup", null, EventArgs.Empty);
                Assert.Equal(3, backList.MenuItems.Count);
                backList.MenuItems[2].PerformClick();
                w.WaitForFetch();
                Assert.Equal(Commands.Cmnd.Tables, w.Command);

                // The history grid lists earlier grids by type; going to its Views row runs that
                // list again.
                w.Toolbar(1);
                Assert.Equal(Commands.Cmnd.History, w.Command);
                int views = w.Column("Type").IndexOf("Views");
                w.SelectRow(views);
                w.Popup("Go to");
                Assert.Equal(Commands.Cmnd.Views, w.Command);
            }
        }

        [Fact]
        public void TheAdhocPaneRunsClearsAndExportsQueries()
        {
            using (MainWindow w = new MainWindow())
            {
                w.Menu("toolsAdhocQueryWindow");
                RichTextBox query = w.Field<RichTextBox>("textCommands");
                query.Text = "select Name from Customer where City = 'York'";
                // The query result arrives after ExecuteCommand returns, so the loop pumps
                // messages up to 100 times until the results grid has a table. York's only
                // customer is Bob.
                w.Call("ExecuteCommand");
                DbViewDataGridView results = w.Field<DbViewDataGridView>("dgResults");
                for (int i = 0; i < 100 && results.GridDataTable == null; i++)
                {
                    MainWindow.Pump();
                }
                Assert.Equal("Bob", results.GridDataTable.Rows[0][0]);

                string folder = TestConfig.NewFolder();
                // The file choice is set before the toolbar press that exports, so the export
                // lands as york.csv in a fresh folder.
                MainWindow.ChooseFile(folder, "york.csv");
                w.Call("OnAdHocToolbarButtonPress", 24);
                Assert.Contains("Bob", File.ReadAllText(Path.Combine(folder, "york.csv")));

                // Another adhoc toolbar press must empty both the query text and the results grid.
                w.Call("OnAdHocToolbarButtonPress", 21);
                Assert.Equal("", query.Text);
                Assert.Null(results.GridDataTable);
            }
        }

        [Fact]
        public void EditsAreSavedWhenTheRowChanges()
        {
            using (MainWindow w = new MainWindow())
            {
                w.SelectRow(0);
                w.Popup("View data");
                w.Menu("menuEditEdit");
                Assert.True(w.Field<MenuItem>("menuEditEdit").Checked);
                // Rows[1] is Bob; his edit is written to the database only when the current row
                // moves to row 2.
                w.Grid.Rows[1].Cells["City"].Value = "Hull";
                w.SelectRow(2);
                Assert.Equal("Hull", w.Sql("select City from Customer where Name = 'Bob'").Rows[0][0]);
            }
        }

        [Fact]
        public void TheNewRowLineCanBeSearchedAndFiltered()
        {
            using (MainWindow w = new MainWindow())
            {
                w.SelectRow(0);
                w.Popup("View data");
                w.Menu("menuEditEdit");
                // Filtering on Alice hides Bob and Anna but leaves Alice's row and the new-row
                // line at the end visible.
                w.Grid.ApplyFilter("Alice");
                Assert.Equal(new[] { true, false, false, true }, w.Grid.Rows.Cast<DataGridViewRow>().Select(r => r.Visible));
                w.Grid.ApplyRegexFilter("Alice", 0);
                // Mono's grid fails on entering the line, so its cell is taken as the filter would take it
                Assert.Equal("", new GridCellInfo(w.Grid.Rows[w.Grid.NewRowIndex].Cells["City"]).Data);
            }
        }

        [Fact]
        public void AFailedSaveAsksBeforeTheEditsAreDropped()
        {
            using (MainWindow w = new MainWindow())
            {
                // Row 1 of the table list is Orders.
                w.SelectRow(1);
                w.Popup("View data");
                w.Menu("menuEditEdit");
                // there is no customer 99, and the database checks its foreign keys
                w.Data.Rows[0]["CustomerId"] = 99;
                // asked counts the message boxes shown. Answering No keeps edit mode on with the
                // failed edit; answering Yes drops the edit, ends edit mode and restores the
                // customer id 1.
                int asked = 0;
                WhenShown<Form>(f => f.GetType().Name == "MessageBoxForm", f => { asked++; f.DialogResult = DialogResult.No; });
                w.Menu("menuEditEdit");
                Assert.Equal(1, asked);
                Assert.True(w.Field<MenuItem>("menuEditEdit").Checked);

                WhenShown<Form>(f => f.GetType().Name == "MessageBoxForm", f => { asked++; f.DialogResult = DialogResult.Yes; });
                w.Menu("menuEditEdit");
                Assert.Equal(2, asked);
                Assert.False(w.Field<MenuItem>("menuEditEdit").Checked);
                Assert.Equal(1L, Convert.ToInt64(w.Data.Rows[0]["CustomerId"]));

                // a close refused for the same reason leaves the window running
                w.Data.Rows[0]["CustomerId"] = 99;
                WhenShown<Form>(f => f.GetType().Name == "MessageBoxForm", f => { asked++; f.DialogResult = DialogResult.No; });
                // Closing with the same unsaved failing edit asks a third time, and No leaves the
                // application state running.
                w.Form.Close();
                MainWindow.Pump();
                Assert.Equal(3, asked);
                Assert.Equal("running", w.Field<object>("applicationState").ToString());
            }
        }

        [Fact]
        public void EachActionGoesWhereItBelongs()
        {
            using (MainWindow w = new MainWindow())
            {
                // sysaction: the program shows the grid's SQL
                w.Popup("Show SQL");
                SourceForm2 source = w.OpenForm<SourceForm2>();
                Assert.Contains("sqlite_master", source.Controls.OfType<RichTextBox>().First().Text);
                source.Close();
                Assert.Equal(Commands.Cmnd.Tables, w.Command);

                // driveraction: the driver drops the table, then the list is run again
                w.SelectRow(1);
                SqliteDriverTests.AnswerPrompt();
                w.Popup("Drop table");
                w.WaitForFetch();
                Assert.Equal(new[] { "Customer" }, w.Column("Table Name"));
            }
        }

        [Fact]
        public void CancelStopsAFetchAndKeepsTheGrid()
        {
            using (MainWindow w = new MainWindow())
            {
                // The view counts 30 million recursively generated rows, so its fetch is still
                // running when it is cancelled.
                w.Sql("create view Slow as with recursive n(i) as (select 1 union all select i + 1 from n where i < 30000000) select count(*) as c from n");
                w.Menu("menuObjectsViews");
                DataTable views = w.Data;
                w.SelectRow(w.Column("View Name").IndexOf("Slow"));
                w.Grid.ContextMenu.MenuItems[0].PerformClick();
                MainWindow.Pump();
                // The connecting timer is on while the fetch runs. Clicking Go during the fetch
                // stops it: the button reads &Go again, the same views table stays in the grid and
                // the command is still Views.
                Assert.True(w.Field<Timer>("timerConnecting").Enabled);
                w.Field<Button>("btnGo").PerformClick();
                w.WaitForFetch();
                Assert.Equal("&Go", w.Field<Button>("btnGo").Text);
                Assert.Same(views, w.Data);
                Assert.Equal(Commands.Cmnd.Views, w.Command);
            }
        }

        [Fact]
        public void ACancelAsTheFetchStartsStopsIt()
        {
            // ThreadProcessState is named in two assemblies, so it is reached through the worker
            ConstructorInfo make = typeof(DataFetchWorker).GetConstructors()[0];
            // The third constructor parameter's type is the state type. Cancel is called on a
            // worker built with null first arguments right after start, and the state must end as
            // cancelled.
            object state = Activator.CreateInstance(make.GetParameters()[2].ParameterType);
            state.GetType().GetMethod("start").Invoke(state, null);
            ((DataFetchWorker)make.Invoke(new object[] { null, null, state })).Cancel();
            Assert.Equal("cancelled", state.GetType().GetProperty("State").GetValue(state).ToString());
        }

        [Fact]
        public void TheFieldSelectorNarrowsAsYouTypeAndCopiesWithThePrefix()
        {
            using (MainWindow w = new MainWindow())
            {
                w.SelectRow(0);
                w.Menu("toolsFieldSelector");
                ListBox fields = w.Field<ListBox>("listFields");
                // Customer has four fields. With the prefix "c" turned on, typing n and a narrows
                // the list to Name, shown as c.Name, which Copy all puts on the clipboard.
                Assert.Equal(4, fields.Items.Count);
                w.Field<TextBox>("textPrefix").Text = "c";
                w.Field<CheckBox>("checkprefix").Checked = true;
                w.Call("listFields_KeyPress", null, new KeyPressEventArgs('n'));
                w.Call("listFields_KeyPress", null, new KeyPressEventArgs('a'));
                Assert.Equal(new object[] { "c.Name" }, fields.Items.Cast<object>().ToArray());
                w.Field<Button>("btnCopyAllList").PerformClick();
                Assert.Equal("c.Name", Clipboard.GetText());
            }
        }

        [Fact]
        public void TheGridGoesToExcelAndAPortableCopyIsMade()
        {
            using (MainWindow w = new MainWindow())
            {
                string folder = TestConfig.NewFolder();
                MainWindow.ChooseFile(folder, "tables.xls");
                w.Popup("Save grid to Excel");
                // The grid is saved to the preset file before the portable copy is made.
                Assert.True(new FileInfo(Path.Combine(folder, "tables.xls")).Length > 0);

                WhenShown<MakePortableAppForm>(f => true, f =>
                {
                    // In the portable app form the first text box takes the target folder, one
                    // message box is answered ahead, and Generate must copy the program and
                    // SQLite's native Linux library beneath a DbView folder there.
                    MainWindow.AllControls(f).OfType<TextBox>().First().Text = folder;
                    AnswerMessageBoxes(1);
                    MainWindow.AllControls(f).OfType<Button>().First(b => b.Text == "&Generate").PerformClick();
                    f.Close();
                });
                w.Menu("toolsCreatePortableDbViewSharp");
                Assert.True(File.Exists(Path.Combine(folder, "DbView", "DbView.exe")));
                Assert.True(File.Exists(Path.Combine(folder, "DbView", "runtimes", "linux-x64", "native", "libe_sqlite3.so")));
            }
        }
    }
}
