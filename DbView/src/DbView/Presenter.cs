/*
 * Runs one main-window tab between an IMainView and a Model. Each user request goes through
 * RunCommand, which saves pending grid edits first and then branches on the command's action. Grid
 * commands either build a local table (History, Templates) or start a DataFetchWorker, whose
 * result comes back in OnFetchComplete and is shown by ShowTable; ShowTable replaces the current
 * command, view, search text, data, selection and edit state as one set. Recent searches live in a
 * singleton shared by every presenter. attachView must be called before any request that uses the
 * view.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Data.Odbc;
using System.Windows.Forms;

using DbView.Resources;
using DbViewDriver;
using ExcelUtils;
using WinFormThreading;

namespace DbView
{
    class PresenterSharedState
    {
        // The rules for this class (and the state it carries) are
        // (a) It is created once, and created when the first Presenter is created.
        // (b) It carries state that must be shared across Presenter instances that may, 
        //     at some moment, exist all at the same time.
        // (c) At any moment, if no instance of any Presenter was instantiated (and locally bound)
        //     this singleton must appear as empty as when it was created, first time around.
        // (d) Since the application is single threaded we don't worry about scripture concerning
        //     "synchronization issues".

        internal static PresenterSharedState instance
        {
            get { return _g; }
        }

        private List<string> m_SearchList;
        public List<string> SearchList { get { return m_SearchList; } }

        private PresenterSharedState()
        {
            // The list starts empty. RememberSearch keeps it free of duplicates, with the most
            // recent search first.
            m_SearchList = new List<string>();
        }

        /// <summary>
        /// A static initializer creates the single instance when the class is first used. The
        /// constructor is private, so no other instance can exist.
        /// </summary>
        private static PresenterSharedState _g = new PresenterSharedState();

    }
    class EditState
    {
        /// <summary>
        /// ShowTable makes a new EditState for every table it shows, so dirtiness always refers to
        /// the grid's current DataTable.
        /// </summary>
        public EditState(DataTable dt) { m_DataTable = dt; }
        private DataTable m_DataTable;
        public DataTable Data { get { return m_DataTable; } }
        /// <summary>
        /// Worked out on every read by scanning all rows, so it costs time in proportion to the row
        /// count. An added, modified or deleted row counts as a change, and a null table is never
        /// dirty.
        /// </summary>
        public bool Dirty
        {
            get
            {
                if (m_DataTable == null)
                {
                    return false;
                }
                foreach (DataRow dr in m_DataTable.Rows)
                {
                    if (dr.RowState != DataRowState.Unchanged) { return true; }
                }
                return false;
            }
        }
    }

    /// <summary>
    /// The business logic of one main-window tab. Every grid comes from the driver's BuildTable,
    /// run off the UI thread, or from the program's own History and Templates tables.
    /// </summary>
    class MainPresenter
    {
        private const string CAPTION = "DbView";

        private Model model = new Model();
        private IMainView view;

        /// <summary>
        /// Starts as Nothing. Search, refresh and several other requests do nothing until a first
        /// grid has been shown.
        /// </summary>
        private Command currentCommand = new Command(Commands.Cmnd.Nothing);
        private ViewDefinition currentView;
        private string currentFilter = "";
        private DataTable currentData;
        /// <summary>
        /// The table is null until a grid is shown, so Dirty stays false and SaveEdits has nothing
        /// to do.
        /// </summary>
        private EditState editState = new EditState(null);
        /// <summary>
        /// Set only by UserRequestedEdit; ShowTable clears it whenever a new grid appears.
        /// </summary>
        private bool editMode;
        /// <summary>
        /// May still point at a row of an earlier table, so AddRowParameters checks that it belongs
        /// to currentData.
        /// </summary>
        private DataRow selectedRow;

        private DbViewStateHistory history = new DbViewStateHistory();

        // the fetch in progress and what to do with its result
        private DataFetchWorker fetchWorker;
        /// <summary>
        /// The state object of the latest fetch. OnFetchComplete compares it by identity to drop
        /// results from a fetch that was replaced.
        /// </summary>
        private ThreadProcessState fetchState;
        /// <summary>
        /// These two are kept from Fetch because the completion arrives later, after other requests
        /// may have run.
        /// </summary>
        private bool fetchIsRecorded;
        private int fetchRowIndex;

        private string adhocText = "";
        /// <summary>
        /// Set only after an ad hoc query succeeds, and read by UserRequestedCustomViewFromAdHoc.
        /// </summary>
        private string lastAdhocSql = "";
        private DataTable lastAdhocResult;

        public Model Model { get { return model; } }

        public Command CurrentCommand { get { return currentCommand; } }

        public void attachView(IMainView mainView)
        {
            // Every request that reports to the user or shows a grid goes through this view, so
            // this call has to come before them.
            view = mainView;
        }

        /// <summary>
        /// A presenter on the same driver and connection showing the same grid state, for a new tab.
        /// </summary>
        public MainPresenter Clone()
        {
            // The copy gets its own Model, history, edit state and fetch state, and it starts
            // outside edit mode. The command, view definition, DataTable and selected row are the
            // same objects as here, not copies, so changes made to them through one tab are seen
            // by both.
            MainPresenter copy = new MainPresenter();
            copy.model.SetDriver(model.DataSource);
            ConnectionInfo ci = model.GetCurrentConnection();
            if (ci != null)
            {
                copy.model.SetConnection(ci);
            }
            copy.view = view;
            copy.currentCommand = currentCommand;
            copy.currentView = currentView;
            copy.currentFilter = currentFilter;
            copy.currentData = currentData;
            copy.selectedRow = selectedRow;
            return copy;
        }

        #region connections and drivers
        /// <summary>
        /// Connects to the named connection, or to the one the model already holds, and lists its
        /// tables. False when there is nothing to connect to or the connection is unknown.
        /// </summary>
        public bool MakeInitialConnection(string connectionTag)
        {
            try
            {
                // An empty tag skips the lookup and keeps whatever driver and connection the model
                // already holds.
                if (connectionTag.Length > 0)
                {
                    model.SetConnection(model.ConnectionList.GetConnectionInfo(connectionTag));
                }
                if (model.DataSource == null || model.GetCurrentConnection() == null)
                {
                    return false;
                }
            }
            catch (DbViewApplicationException e)
            {
                view.InformUser(e.Message, "Connection", true);
                return false;
            }
            // Lists the tables and records that grid as the first history entry.
            OnConnected();
            return true;
        }

        public bool UserRequestedConnect()
        {
            // Pending grid changes are written or discarded before the connection can change. A
            // false result means the user chose to stay.
            if (!SaveEdits())
            {
                return false;
            }
            // With no driver yet, one is chosen by default and the user confirms or changes it
            // before picking a connection.
            if (model.DataSource == null)
            {
                if (!SetDefaultDriver() || !view.ShowDriverDialog(model))
                {
                    return false;
                }
            }
            if (!view.ShowConnectionDialog(model) || model.GetCurrentConnection() == null)
            {
                return false;
            }
            OnConnected();
            return true;
        }

        /// <summary>
        /// A new driver is followed by a connection to one of its databases; backing out of that
        /// keeps the previous driver and connection.
        /// </summary>
        public void UserRequestedSelectDriver()
        {
            if (!SaveEdits())
            {
                return;
            }
            if (!SetDefaultDriver())
            {
                return;
            }
            // Both are kept so that backing out of the connection dialog can put them back.
            IDataSource previousDriver = model.DataSource;
            ConnectionInfo previousConnection = model.GetCurrentConnection();
            if (!view.ShowDriverDialog(model))
            {
                return;
            }
            // The same driver with a connection already in place needs no new connection. A new
            // driver, or no earlier connection, goes on to the connection dialog.
            if (model.DataSource == previousDriver && previousConnection != null)
            {
                return;
            }
            if (view.ShowConnectionDialog(model) && model.GetCurrentConnection() != null)
            {
                OnConnected();
                return;
            }
            // The earlier driver goes back first, then its connection if there was one.
            model.SetDriver(previousDriver);
            if (previousConnection != null)
            {
                model.SetConnection(previousConnection);
            }
        }

        /// <summary>
        /// The driver of the connection list's current driver name, or else the first one loaded.
        /// </summary>
        private bool SetDefaultDriver()
        {
            if (model.DataSource != null)
            {
                return true;
            }
            string wanted = model.ConnectionList.CurrentDriverName;
            IDataSource chosen = null;
            // The first plugin is the fallback, and any plugin whose name matches replaces it.
            // With plugins A, B, C and wanted "B", chosen goes A, then B, and stays B; with no
            // match it stays A. If several plugins match, the last one wins.
            foreach (object o in PluginManager.Instance.GetPlugins("DbViewDriver.IDataSource"))
            {
                IDataSource ds = (IDataSource)o;
                if (chosen == null || ds.DriverName == wanted)
                {
                    chosen = ds;
                }
            }
            if (chosen == null)
            {
                view.InformUser("No database driver is installed beside the program.", CAPTION, true);
                return false;
            }
            model.SetDriver(chosen);
            return true;
        }

        /// <summary>
        /// Tells the view about the connection, loads the connection's view names, then shows its
        /// table list, recorded in history at row 0.
        /// </summary>
        private void OnConnected()
        {
            ConnectionInfo ci = model.GetCurrentConnection();
            view.OnNewConnection(ci);
            RefreshViewList();
            RunCommand(new Command(Commands.Cmnd.Tables), "", null, true, 0);
        }

        private void RefreshViewList()
        {
            view.DetachViewListControl();
            // The list control is rebuilt with the view names stored for the current connection.
            view.AttachViewListControl(ViewDefinitionManager.FindViewListForConnection(model.CurrentConnection));
        }
        #endregion connections and drivers

        #region commands
        public void UserRequestedCommand(Commands.Cmnd command, string filterText)
        {
            Command cmd = new Command(command);
            // These commands need the table name: the current view's table, or the first column of
            // the selected row in a table list. It can be empty.
            if (command == Commands.Cmnd.TableData || command == Commands.Cmnd.Fields)
            {
                cmd.AddParam("TABLE", GetTableName());
            }
            RunCommand(cmd, filterText, null, true, 0);
        }

        /// <summary>
        /// Runs a driver menu or grid popup command with the selected row as its parameters:
        /// COLUMNn for every column and a named parameter for each column the driver marked. A
        /// command of another kind than the grid's starts with no search text; on a view's rows it
        /// keeps the view.
        /// </summary>
        public void UserRequestedCommand(Command command, string filterText)
        {
            // On the History or Templates grid, the popup's own command, issued with a row
            // selected, acts on that row instead of building the list again.
            if ((command.Cmd == Commands.Cmnd.History || command.Cmd == Commands.Cmnd.Templates)
                && command.Cmd == currentCommand.Cmd && selectedRow != null)
            {
                UseLocalTableRow(command.Cmd);
                return;
            }
            AddRowParameters(command);
            // A poptable command of a different kind opens a different list, so the old search
            // text would not fit it.
            if (command.Cmd != currentCommand.Cmd && command.Action == Command.CommandAction.poptable)
            {
                filterText = "";
                view.ResetSearchFilter("");
            }
            // TableData gets no view here, so PopulateTable picks or builds the table's own view.
            // Other commands keep the current view.
            ViewDefinition viewDef = (command.Cmd == Commands.Cmnd.TableData) ? null : currentView;
            RunCommand(command, filterText, viewDef, true, 0);
        }

        private void AddRowParameters(Command command)
        {
            // A row from an earlier grid would pass values that do not belong to the grid on
            // screen.
            if (selectedRow == null || currentData == null || selectedRow.Table != currentData)
            {
                return;
            }
            DataTableExtraInfoManager info = new DataTableExtraInfoManager(currentData);
            for (int i = 0; i < currentData.Columns.Count; i++)
            {
                DataColumn col = currentData.Columns[i];
                // A deleted row's values cannot be read through the DataRow indexer, which throws,
                // so each of its parameters is empty.
                string value = selectedRow.RowState == DataRowState.Deleted ? "" : selectedRow[i].ToString();
                command.AddParam(Command.TableParameterName(i), value);
                // Param gives an empty string for a column the driver did not mark. A marked
                // column is therefore passed twice with the same value, once positionally and once
                // by its name.
                string name = info.Param(col);
                if (name.Length > 0)
                {
                    command.AddParam(name, value);
                }
            }
        }

        public void UserRequestedSearch(string filterText)
        {
            if (currentCommand.Cmd == Commands.Cmnd.Nothing)
            {
                return;
            }
            // The search text is remembered before the command runs again, and the new grid is
            // recorded in history.
            RememberSearch(filterText);
            RunCommand(currentCommand, filterText, currentView, true, 0);
        }

        public void UserRequestedRefresh(string filterText)
        {
            // Skipped while a fetch is running, because Fetch would cancel it. The rerun is not
            // recorded and keeps the selected row's position.
            if (currentCommand.Cmd == Commands.Cmnd.Nothing || IsFetching)
            {
                return;
            }
            RunCommand(currentCommand, filterText, currentView, false, SelectedRowIndex());
        }

        public void UserRequestedAutoRefresh(int refreshRateMs)
        {
            view.SetRefreshRate(refreshRateMs);
        }

        public void UserRequestedCancelFetch()
        {
            // fetchWorker and fetchState are always set together in Fetch, so the state is not
            // null here.
            if (fetchWorker != null && fetchState.IsWorking)
            {
                fetchWorker.Cancel();
            }
        }

        private bool IsFetching
        {
            get { return fetchState != null && fetchState.IsWorking; }
        }

        private void RememberSearch(string filterText)
        {
            if (filterText.Length == 0)
            {
                return;
            }
            // The list is shared by all presenters, so every tab sees the same recent searches.
            List<string> searches = PresenterSharedState.instance.SearchList;
            // Move to front. With ["a", "b"], searching "b" gives ["b", "a"], and searching "c"
            // gives ["c", "a", "b"].
            searches.Remove(filterText);
            searches.Insert(0, filterText);
            view.DetachSearchListControl();
            view.AttachSearchListControl(searches, filterText);
        }

        /// <summary>
        /// Dispatches by the command's action. record says whether the grid it makes goes into the
        /// history; navigating the history itself does not.
        /// </summary>
        private void RunCommand(Command command, string filterText, ViewDefinition viewDef, bool record, int rowIndex)
        {
            // When the user chooses to keep unsaved edits, the command is dropped and the grid
            // stays as it is.
            if (!SaveEdits())
            {
                return;
            }
            // Exceptions from the driver or dialogs raised on this thread become a message box.
            // Errors in a background fetch reach OnFetchComplete instead.
            try
            {
                switch (command.Action)
                {
                    case Command.CommandAction.text:
                        ShowSourceCode(command, filterText);
                        break;
                    case Command.CommandAction.driveraction:
                        RunDriverAction(command, filterText);
                        break;
                    case Command.CommandAction.sysaction:
                        RunSystemAction(command, filterText);
                        break;
                    // poptable and any other action build a grid.
                    default:
                        PopulateTable(command, filterText, viewDef, record, rowIndex);
                        break;
                }
            }
            catch (Exception e)
            {
                view.InformUser(e.Message, CAPTION, true);
            }
        }

        private void PopulateTable(Command command, string filterText, ViewDefinition viewDef, bool record, int rowIndex)
        {
            // History and Templates are built at once from the program's own data, without calling
            // the driver.
            if (command.Cmd == Commands.Cmnd.History)
            {
                ShowLocalTable(command, history.GetHistory(), filterText);
                return;
            }
            if (command.Cmd == Commands.Cmnd.Templates)
            {
                TemplateCollection templates = new TemplateCollection();
                templates.LoadFile(model.TemplateFile);
                ShowLocalTable(command, templates.MakeTable(), filterText);
                return;
            }
            ViewContext context = new ViewContext(command);
            context.FilterString = filterText;
            // The previous command goes with the context so the fetch can tell what the user came
            // from.
            context.PreviousCommand = currentCommand;
            context.ViewDef = viewDef;
            // Plain table data gets the view named after the table, which is created from the
            // schema on first use.
            if (command.Cmd == Commands.Cmnd.TableData && viewDef == null)
            {
                context.ViewDef = ViewForTable(context.ObjectName);
            }
            Fetch(command, context, record, rowIndex);
        }

        private void ShowSourceCode(Command command, string filterText)
        {
            string source = model.DataSource.GetSourceCode(command);
            view.ShowSource(new ViewContext(command).ObjectName, source, filterText);
            // Recorded with no view and row 0. The current command and grid stay as they were, so
            // refresh and search still act on the grid.
            RecordState(command, filterText, "", 0, false);
        }

        private void RunDriverAction(Command command, string filterText)
        {
            bool refreshGrid;
            // The driver may ask for a follow-up command, which runs and is recorded. Otherwise,
            // refreshGrid asks for the current grid to run again without recording, keeping the
            // selected row.
            Command next = model.DataSource.ExecuteDriverAction(command, view.WindowFrame, model, filterText, out refreshGrid);
            if (next != null && next.Cmd != Commands.Cmnd.Nothing)
            {
                // Going back through RunCommand calls SaveEdits again before the follow-up runs.
                RunCommand(next, filterText, null, true, 0);
            }
            else if (refreshGrid && currentCommand.Cmd != Commands.Cmnd.Nothing)
            {
                RunCommand(currentCommand, currentFilter, currentView, false, SelectedRowIndex());
            }
        }

        private void RunSystemAction(Command command, string filterText)
        {
            string objectName = new ViewContext(command).ObjectName;
            switch (command.Cmd)
            {
                case Commands.Cmnd.ShowCommand:
                    // Shows the command text stored with the current table, or an empty text when
                    // no grid has been shown.
                    string sql = currentData == null ? "" : new DataTableExtraInfoManager(currentData).Command;
                    view.ShowSource(currentCommand.ToString(), sql, "");
                    break;
                case Commands.Cmnd.EditView:
                    // The current view wins over the command's object name.
                    UserRequestedViewEdit(currentView != null ? currentView.Name : objectName);
                    break;
                case Commands.Cmnd.SearchSource:
                    UserRequestedSearchSource(objectName);
                    break;
                case Commands.Cmnd.Import:
                    ImportTable(objectName);
                    break;
                case Commands.Cmnd.Export:
                    ExportTable(objectName);
                    break;
                case Commands.Cmnd.Excel:
                    if (currentData != null)
                    {
                        // Called with an empty query text and CSV allowed, so the save dialog also
                        // offers a CSV file.
                        UserRequestedExportToExcel(currentData, ExcelSheetName(), model.GetCurrentConnection(), "", true);
                    }
                    break;
            }
        }

        private string ExcelSheetName()
        {
            return currentView != null ? currentView.Name : currentCommand.ToString();
        }
        #endregion commands

        #region fetching
        private void Fetch(Command command, ViewContext context, bool record, int rowIndex)
        {
            // A running fetch is cancelled. Its completion is then ignored, because fetchState is
            // replaced on the next line.
            if (IsFetching)
            {
                fetchWorker.Cancel();
            }
            fetchState = new ThreadProcessState();
            fetchIsRecorded = record;
            fetchRowIndex = rowIndex;
            // The worker hands its state back to OnFetchComplete through the window, which the
            // summary below places on the UI thread.
            fetchWorker = new DataFetchWorker((ContainerControl)view.WindowFrame, new Action<ThreadProcessState>(OnFetchComplete), fetchState);
            // The worker's inputs are all set before KickOffThread starts the thread.
            fetchWorker.Model = model;
            fetchWorker.Context = context;
            fetchWorker.Command = command;
            view.DataFetchStarted();
            fetchWorker.KickOffThread();
        }

        /// <summary>
        /// Runs on the UI thread when the worker ends; results of a replaced fetch are dropped.
        /// </summary>
        private void OnFetchComplete(ThreadProcessState state)
        {
            if (state != fetchState)
            {
                return;
            }
            // A cancelled fetch changes nothing, so the previous grid and its state stay.
            if (state.IsCancelled)
            {
                view.DataFetchFinished(false);
                return;
            }
            if (state.IsErrored)
            {
                view.DataFetchFinished(false);
                view.InformUser(state.Exception.Message, "Error fetching data", true);
                return;
            }
            view.DataFetchFinished(true);
            ViewContext context = fetchWorker.Context;
            // Recorded before the grid is shown, with the row index the fetch asked for.
            if (fetchIsRecorded)
            {
                RecordState(fetchWorker.Command, context.FilterString, context.ViewDef == null ? "" : context.ViewDef.Name, fetchRowIndex, true);
            }
            ShowTable(fetchWorker.Command, fetchWorker.Results, context.ViewDef, context.FilterString, fetchRowIndex);
        }

        private void ShowTable(Command command, DataTable table, ViewDefinition viewDef, string filterText, int rowIndex)
        {
            // These fields change together. Clearing the selection stops parameters and table
            // names from being taken from a row of the previous table.
            currentCommand = command;
            currentView = viewDef;
            currentFilter = filterText;
            currentData = table;
            selectedRow = null;
            editMode = false;
            editState = new EditState(table);
            if (viewDef != null)
            {
                // Lookups are marked only for view data, where the table name is known.
                MarkLookupColumns(table, viewDef.TableName);
            }
            ConnectionInfo ci = model.GetCurrentConnection();
            // The grid is read-only unless the data is editable. rowIndex puts the cursor back
            // where a refresh or history entry left it.
            view.ResetGrid(table, !IsDataEditable(), rowIndex);
            // Without a view, a name-only definition made from the command text labels the grid.
            view.UpdateGui(ci, command.Cmd, GetTableName(), viewDef ?? CommandView(command));
            view.UpdatePopup(MakePopup(command));
            if (viewDef != null)
            {
                view.ShowViewName(viewDef.Name);
            }
        }

        private void ShowLocalTable(Command command, DataTable table, string filterText)
        {
            RecordState(command, filterText, "", 0, false);
            ShowTable(command, table, null, filterText, 0);
            // Local tables are built unfiltered, so the search text is applied inside the grid.
            view.ApplySearchFilter(filterText);
        }

        private static ViewDefinition CommandView(Command command)
        {
            ViewDefinition commandView = new ViewDefinition();
            commandView.Name = command.ToString();
            return commandView;
        }

        /// <summary>
        /// The driver's popup for the command, with each item's help; History and Templates get
        /// the program's own.
        /// </summary>
        private CustomMenuItem MakePopup(Command command)
        {
            CustomMenuItem popup;
            if (command.Cmd == Commands.Cmnd.History || command.Cmd == Commands.Cmnd.Templates)
            {
                popup = new CustomMenuItem(CustomMenuItem.ItemType.menu, "");
                string name = command.Cmd == Commands.Cmnd.History ? "Go to [ ]" : "Show template [ ]";
                // The only item carries the grid's own command, so issuing it matches the current
                // command in UserRequestedCommand and acts on the selected row.
                popup.AddItem(new CustomMenuItem(CustomMenuItem.ItemType.item, name, command.Cmd.ToString()));
                return popup;
            }
            popup = model.DataSource.BuildPopupMenu(command);
            if (popup == null)
            {
                // A driver with no popup for this command gets an empty menu, so the view always
                // receives a menu.
                return new CustomMenuItem(CustomMenuItem.ItemType.menu, "");
            }
            AddHelp(popup);
            return popup;
        }

        private static void AddHelp(CustomMenuItem menu)
        {
            // Walks submenus recursively and fills in help only where the driver left it empty,
            // keeping any help the driver supplied.
            foreach (CustomMenuItem item in menu.Items)
            {
                if (item.Type == CustomMenuItem.ItemType.menu)
                {
                    AddHelp(item);
                }
                else if (item.Type == CustomMenuItem.ItemType.item && item.Help.Length == 0)
                {
                    item.Help = CommandHelpRepository.Instance.GetHelp(Command.Translate(item.CommandTag));
                }
            }
        }

        private void MarkLookupColumns(DataTable table, string tableName)
        {
            DataTableExtraInfoManager info = new DataTableExtraInfoManager(table);
            // The empty field makes this a partial key, which matches the lookup keys for every
            // field of the table.
            LookupInfo.Key partialKey = new LookupInfo.Key(model.DataSource.DriverName, model.CurrentConnection, tableName, "");
            foreach (LookupInfo.Key key in LookupInfo.Instance.FindKeysForTable(partialKey))
            {
                // The DataColumnCollection string indexer returns null for a name the table lacks.
                // A lookup is marked only for a column that exists in this result and whose lookup
                // has data.
                DataColumn column = table.Columns[key.Field];
                if (column != null && LookupInfo.Instance.FindData(key) != null)
                {
                    info.SetLookupKey(column, key.Table, key.Field);
                }
            }
        }
        #endregion fetching

        #region history
        private void RecordState(Command command, string filterText, string viewName, int rowIndex, bool isWanted)
        {
            ConnectionInfo ci = model.GetCurrentConnection();
            // Without a connection, nothing goes into history, because each entry is tied to a
            // connection name.
            if (ci == null)
            {
                return;
            }
            // The command is stored as XML, with the connection name, search text, view name and
            // row, so it can be rebuilt later.
            history.Add(new DbViewState(command.ToXml(), ci.Name, filterText, viewName, rowIndex), isWanted);
        }

        public void UserRequestedBack()
        {
            // An empty history is ignored, and unsaved edits are settled before moving.
            if (history.IsEmpty || !SaveEdits())
            {
                return;
            }
            RestoreState(history.NavigateBack(false));
        }

        public void UserRequestedBack(string memo)
        {
            if (!SaveEdits())
            {
                return;
            }
            RestoreState(history.NavigateBackTo(memo, false));
        }

        public string[] GetHistoryMemoStrings(out int current)
        {
            return history.GetHistoryMemoStrings(out current);
        }

        public void UserRequestedHistory(string filterText)
        {
            // Not recorded, so looking at the history does not add to it.
            RunCommand(new Command(Commands.Cmnd.History), filterText, null, false, 0);
        }

        /// <summary>
        /// Shows a state again without recording it, on its own connection.
        /// </summary>
        private void RestoreState(DbViewState state)
        {
            ConnectionInfo ci = model.GetCurrentConnection();
            // A state from another connection switches the model to that connection first, and the
            // view and view list follow it.
            if (ci == null || ci.Name != state.ConnectionTag)
            {
                model.SetConnection(model.ConnectionList.GetConnectionInfo(state.ConnectionTag));
                view.OnNewConnection(model.GetCurrentConnection());
                RefreshViewList();
            }
            Command command = state.Command;
            ViewDefinition viewDef = null;
            // A view that can no longer be found leaves viewDef null. For table data,
            // PopulateTable then falls back to the table's own view.
            if (state.ViewDefName.Length > 0)
            {
                viewDef = ViewDefinitionManager.FindView(state.ViewDefName, state.ConnectionTag);
            }
            // The search box shows the stored text before the command reruns with it.
            view.ResetSearchFilter(state.Filter);
            RunCommand(command, state.Filter, viewDef, false, state.RowIndex);
        }

        /// <summary>
        /// A row of the History grid goes back to its state; a row of Templates shows its code.
        /// </summary>
        private void UseLocalTableRow(Commands.Cmnd command)
        {
            if (command == Commands.Cmnd.History)
            {
                RestoreState(history.StateFromHistoryRow(selectedRow));
                return;
            }
            // Shows the template row's first column as the title and its third column as the text.
            view.ShowSource(selectedRow[0].ToString(), selectedRow[2].ToString(), "");
        }

        public void RowSelected(DataRow row, int index)
        {
            selectedRow = row;
            // The row position is stored in history, so going back returns to the same row.
            history.UpdateRowIndex(currentCommand, index);
            // In edit mode, moving to another row writes the changes made so far.
            if (editMode && editState.Dirty)
            {
                SaveEdits();
            }
        }

        private int SelectedRowIndex()
        {
            // A row no longer in the table gives -1 from IndexOf. With no selection or no data,
            // the index is 0.
            return (selectedRow == null || currentData == null) ? 0 : currentData.Rows.IndexOf(selectedRow);
        }
        #endregion history

        #region grid data
        /// <summary>
        /// The table of the grid: the view's table for data rows, the selected table of a table
        /// list, else "".
        /// </summary>
        public string GetTableName()
        {
            if (currentView != null)
            {
                return currentView.TableName;
            }
            // In a table list, the first column holds the table name. A deleted row is skipped
            // because reading it would throw.
            if (currentCommand.Cmd == Commands.Cmnd.Tables && selectedRow != null && selectedRow.RowState != DataRowState.Deleted)
            {
                return selectedRow[0].ToString();
            }
            return "";
        }

        public bool IsDataEditable()
        {
            // All four must hold: a driver, a connection flagged as a development database, a
            // grid, and table information marking the data as modifiable.
            return model.DataSource != null && model.DataSource.IsDevelopmentDatabase
                && currentData != null && new DataTableExtraInfoManager(currentData).IsModifiable();
        }

        /// <summary>
        /// Returns whether the grid is now in edit mode. Leaving it saves the edits first.
        /// </summary>
        public bool UserRequestedEdit(bool wantEdit)
        {
            if (wantEdit)
            {
                if (!IsDataEditable())
                {
                    view.InformUser("This data cannot be changed here: the connection is not marked as a development database.", "Edit mode", false);
                    return false;
                }
                editMode = true;
                return true;
            }
            // When the save fails and the user keeps the edits, edit mode stays on and true is
            // returned.
            if (!SaveEdits())
            {
                return true;
            }
            editMode = false;
            return false;
        }

        /// <summary>
        /// Writes the grid's changes through the driver. When that fails the user chooses between
        /// discarding them and staying put, so no edit is lost unasked. False means stay.
        /// </summary>
        private bool SaveEdits()
        {
            // Outside edit mode and with no changes there is nothing to do. In edit mode the grid
            // is still finalised, because a cell being edited may not have reached the table yet.
            if (!editMode && !editState.Dirty)
            {
                return true;
            }
            // The grid commits the cell being edited. False from the view means stay, without
            // saving.
            if (!view.FinaliseEdits())
            {
                return false;
            }
            if (!editState.Dirty)
            {
                return true;
            }
            string message;
            // AcceptChanges marks every row unchanged, so Dirty is false after a save.
            if (model.DataSource.Update(editState.Data, out message))
            {
                editState.Data.AcceptChanges();
                return true;
            }
            string question = string.Format("Your changes could not be saved:\n{0}\n\nDiscard them?", message);
            // Only a reply of 1 discards: RejectChanges puts the rows back to their last accepted
            // values. Any other reply keeps the edits and returns false, so the caller does not go
            // on. Edit mode itself is left as it was.
            if (view.AskUser(question, "Saving changes", false) == 1)
            {
                editState.Data.RejectChanges();
                return true;
            }
            return false;
        }

        public bool UserRequestedNewTab()
        {
            return SaveEdits();
        }

        public bool IsOkToClose()
        {
            return SaveEdits();
        }

        public void EndSession()
        {
            // A running fetch is cancelled before the configuration is saved.
            UserRequestedCancelFetch();
            model.SaveConfig(true);
        }

        public void UserRequestedExit()
        {
            view.Shutdown();
        }

        /// <summary>
        /// Shows the grid state again when its tab becomes active.
        /// </summary>
        public void UserReactivatedView(bool isNew)
        {
            view.DetachSearchListControl();
            // Another tab may have added searches since this one was last active, so the shared
            // list is bound again with this tab's search text.
            view.AttachSearchListControl(PresenterSharedState.instance.SearchList, currentFilter);
            ConnectionInfo ci = model.GetCurrentConnection();
            if (ci == null)
            {
                return;
            }
            RefreshViewList();
            // With no grid yet, only the search list and the view list are refreshed.
            if (currentData != null)
            {
                view.UpdateGui(ci, currentCommand.Cmd, GetTableName(), currentView ?? CommandView(currentCommand));
                view.UpdatePopup(MakePopup(currentCommand));
            }
        }
        #endregion grid data

        #region views
        /// <summary>
        /// The view named after the table, made from the driver's schema on first use and kept
        /// for the session.
        /// </summary>
        private ViewDefinition ViewForTable(string tableName)
        {
            ViewDefinition viewDef = ViewDefinitionManager.FindView(tableName, model.CurrentConnection);
            if (viewDef != null)
            {
                return viewDef;
            }
            DataTable schema;
            // The view is built from the table schema the driver reports. It is stored under the
            // table's name for this connection, so later requests find it instead of building a
            // new one.
            model.DataSource.GetTableSchema(tableName, out schema, false);
            viewDef = ViewDefinitionManager.makeNewViewDefinition(schema);
            viewDef.Name = tableName;
            viewDef.TableName = tableName;
            ViewDefinitionManager.AddOrReplace(viewDef, model.CurrentConnection);
            // Refreshed so the new view appears in the view list at once.
            RefreshViewList();
            return viewDef;
        }

        private void ShowView(ViewDefinition viewDef)
        {
            Command command = new Command(Commands.Cmnd.TableData);
            command.AddParam("TABLE", viewDef.TableName);
            // Recorded in history with a cleared search and row 0.
            RunCommand(command, "", viewDef, true, 0);
        }

        public void UserSelectedAView(string viewName)
        {
            ViewDefinition viewDef = ViewDefinitionManager.FindView(viewName, model.CurrentConnection);
            if (viewDef != null)
            {
                view.ResetSearchFilter("");
                ShowView(viewDef);
            }
        }

        public void UserRequestedViewEdit(string viewName)
        {
            if (model.GetCurrentConnection() == null)
            {
                return;
            }
            // The view to edit is, in order, the named view, then the current view, then the
            // selected table's own view. Which of these applies depends on what is on screen.
            ViewDefinition viewDef = ViewDefinitionManager.FindView(viewName, model.CurrentConnection);
            if (viewDef == null)
            {
                viewDef = currentView;
            }
            if (viewDef == null && GetTableName().Length > 0)
            {
                viewDef = ViewForTable(GetTableName());
            }
            // A cancelled dialog leaves the stored view and the grid as they were.
            if (viewDef == null || !view.ShowViewEditDialog(model, viewDef))
            {
                return;
            }
            ViewDefinitionManager.AddOrReplace(viewDef, model.CurrentConnection);
            RefreshViewList();
            ShowView(viewDef);
        }

        public void UserSortedView(string sortField)
        {
            // The first character is the direction and the rest is the field name: "-Name" sorts
            // Name descending, and any other first character ascending. Only the view's sort is
            // updated; the grid is not fetched again here.
            if (currentView == null || sortField.Length < 2)
            {
                return;
            }
            string name = sortField.Substring(1);
            foreach (SchemaField field in currentView.SchemaFields)
            {
                if (field.Name == name)
                {
                    currentView.ReplaceSort(field, sortField[0] == '-');
                }
            }
        }

        public void UserRequestedFilter(GridCellInfo cell)
        {
            if (currentView == null || currentCommand.Cmd != Commands.Cmnd.TableData)
            {
                return;
            }
            // Without a clicked cell, the filter form opens with no column or value filled in.
            string column = cell == null ? "" : cell.ColumnName;
            string value = cell == null ? "" : cell.Data;
            if (view.ShowViewFilterForm(currentView, column, value))
            {
                // After the filter form is accepted, the data is fetched again from row 0 and
                // recorded.
                RunCommand(currentCommand, currentFilter, currentView, true, 0);
            }
        }

        public void UserRequestedClearFilter()
        {
            if (currentView == null)
            {
                return;
            }
            // Changes the current view definition itself, then fetches again with the same search
            // text.
            currentView.FilterClause = "";
            RunCommand(currentCommand, currentFilter, currentView, true, 0);
        }

        /// <summary>
        /// Aggregates over the clicked column of the view's rows, under its filters and search.
        /// </summary>
        public void UserRequestedAggregate(GridCellInfo cell, Command command)
        {
            if (currentView == null || currentCommand.Cmd != Commands.Cmnd.TableData)
            {
                return;
            }
            // The aggregate command gets the view's table and the clicked column as TABLE and
            // FIELD.
            command.AddParam("TABLE", currentView.TableName);
            command.AddParam("FIELD", cell.ColumnName);
            RunCommand(command, currentFilter, currentView, true, 0);
        }

        /// <summary>
        /// Drops fields that are no longer in their tables from every view of the connection.
        /// </summary>
        public void UserRequestedFixViews()
        {
            // A driver without the optional schema interface makes this a no-op.
            ISchemaInfo schemaInfo = model.DataSource == null ? null : model.DataSource.TryToGetOptionalInterface(OptionalInterface.Schema) as ISchemaInfo;
            if (schemaInfo == null)
            {
                return;
            }
            List<string> repaired = new List<string>();
            foreach (string viewName in ViewDefinitionManager.FindViewListForConnection(model.CurrentConnection))
            {
                ViewDefinition viewDef = ViewDefinitionManager.FindView(viewName, model.CurrentConnection);
                // Custom views are repaired without a schema, and the others against the schema of
                // their table.
                FieldInfo[] schema = viewDef.IsCustom ? null : schemaInfo.GetSchema(viewDef.TableName);
                bool fixedView = (schema == null) ? viewDef.AttemptFix() : viewDef.AttemptFix(schema);
                if (fixedView)
                {
                    repaired.Add(viewName);
                }
            }
            string message = repaired.Count == 0 ? "No view needed repair."
                : "Repaired:\n" + string.Join("\n", repaired.ToArray());
            view.InformUser(message, "Fix Bad DataViews", false);
        }

        /// <summary>
        /// The last ad hoc query run becomes the table of a new view.
        /// </summary>
        public void UserRequestedCustomViewFromAdHoc(bool adhocShown)
        {
            if (!adhocShown || lastAdhocResult == null || lastAdhocSql.Trim().Length == 0)
            {
                view.InformUser("Run a query in the ad hoc query window first; its result becomes the view.", "Create Custom View", false);
                return;
            }
            ViewDefinition viewDef = ViewDefinitionManager.makeNewViewDefinition(lastAdhocResult);
            // Numbered after the connection's view count: with 3 views the new one is offered as
            // "Custom 4".
            viewDef.Name = string.Format("Custom {0}", ViewDefinitionManager.FindViewListForConnection(model.CurrentConnection).Count + 1);
            // The query becomes a parenthesised table expression, with trailing semicolons
            // removed: "select * from t;" gives "(select * from t)".
            viewDef.TableName = "(" + lastAdhocSql.Trim().TrimEnd(';') + ")";
            if (!view.ShowViewEditDialog(model, viewDef))
            {
                return;
            }
            ViewDefinitionManager.AddOrReplace(viewDef, model.CurrentConnection);
            RefreshViewList();
            ShowView(viewDef);
        }
        #endregion views

        #region tools
        /// <summary>
        /// Asks where to search and for what, then runs the driver's source search.
        /// </summary>
        public void UserRequestedSearchSource(string objectName)
        {
            if (model.GetCurrentConnection() == null)
            {
                return;
            }
            // The two arrays are parallel: commands[i] runs the search for targets[i]. Only
            // targets whose command the driver supports are offered.
            Commands.Cmnd[] commands = { Commands.Cmnd.ViewSourceSearch, Commands.Cmnd.ProcedureSourceSearch, Commands.Cmnd.FunctionSourceSearch,
                                         Commands.Cmnd.TableFieldSearch, Commands.Cmnd.ComputedSourceSearch, Commands.Cmnd.AllSourceSearch };
            SearchSourceParams.SearchTarget[] targets = { SearchSourceParams.SearchTarget.Views, SearchSourceParams.SearchTarget.Procs,
                                                          SearchSourceParams.SearchTarget.Funcs, SearchSourceParams.SearchTarget.Tables,
                                                          SearchSourceParams.SearchTarget.Calcs, SearchSourceParams.SearchTarget.All };
            List<SearchSourceParams.SearchTarget> supported = new List<SearchSourceParams.SearchTarget>();
            for (int i = 0; i < commands.Length; i++)
            {
                if (model.DataSource.SupportsCommand(commands[i]))
                {
                    supported.Add(targets[i]);
                }
            }
            SearchSourceParams searchParams = new SearchSourceParams(SearchSourceParams.SearchTarget.Undetermined, objectName, supported.ToArray());
            if (!view.ShowSourceSearchDialog(searchParams))
            {
                return;
            }
            // A target not in the array, such as Undetermined, gives -1 and nothing runs.
            int chosen = Array.IndexOf(targets, searchParams.Target);
            if (chosen >= 0)
            {
                view.ResetSearchFilter(searchParams.SearchText);
                RunCommand(new Command(commands[chosen]), searchParams.SearchText, null, true, 0);
            }
        }

        public void UserRequestedTemplates(string filterText)
        {
            // Not recorded, like the History grid.
            RunCommand(new Command(Commands.Cmnd.Templates), filterText, null, false, 0);
        }

        /// <summary>
        /// The lookups of this connection; a changed set is marked on the grid by running it again.
        /// </summary>
        public void UserRequestManageLookups()
        {
            if (model.GetCurrentConnection() == null)
            {
                return;
            }
            using (ManageLookupsForm form = new ManageLookupsForm(model.DataSource, model.CurrentConnection, LookupInfo.Instance))
            {
                form.ShowDialog((Form)view.WindowFrame);
            }
            // Table data runs again, unrecorded and on the same row, so MarkLookupColumns applies
            // the changed lookups.
            if (currentCommand.Cmd == Commands.Cmnd.TableData)
            {
                RunCommand(currentCommand, currentFilter, currentView, false, SelectedRowIndex());
            }
        }

        public void UserRequestedAdhocQueryWindow()
        {
            ConnectionInfo ci = model.GetCurrentConnection();
            if (ci != null)
            {
                view.ShowAdhocQueryWindow(ci, model.DataSource);
            }
        }

        public void AdHocCommandTextChanged(string text)
        {
            adhocText = text;
        }

        /// <summary>
        /// Runs the query off the UI thread; the result, or a table carrying the error as its
        /// MESSAGE, goes to the view.
        /// </summary>
        public void RunThreadedAdhocQuery(Command command, ViewContext context)
        {
            // The delegate reads worker through the closure. worker is assigned before
            // KickOffThread, so it is set by the time the delegate runs.
            DataFetchWorker worker = null;
            Action<ThreadProcessState> done = delegate(ThreadProcessState s)
            {
                DataTable result = worker.Results;
                if (s.IsErrored)
                {
                    result = new DataTable("Error");
                    new DataTableExtraInfoManager(result).SetExtraInfo("MESSAGE", s.Exception.Message);
                }
                else
                {
                    // The query text travels in the context's FilterString. Only a successful run
                    // replaces the last query and result.
                    lastAdhocSql = context.FilterString;
                    lastAdhocResult = result;
                }
                view.AdhocQueryComplete(result);
            };
            // This fetch has its own state, outside fetchState, so it does not replace a grid
            // fetch and UserRequestedCancelFetch does not reach it.
            worker = new DataFetchWorker((ContainerControl)view.WindowFrame, done, new ThreadProcessState());
            worker.Model = model;
            worker.Context = context;
            worker.Command = command;
            worker.KickOffThread();
        }

        public void UserRequestedExportToExcel(DataTable table, string sheetName, ConnectionInfo ci, string sql, bool allowCsv)
        {
            string fileName;
            using (SaveFileDialog dialog = new SaveFileDialog())
            {
                dialog.Filter = allowCsv ? "Excel files (*.xls)|*.xls|CSV files (*.csv)|*.csv" : "Excel files (*.xls)|*.xls";
                dialog.FileName = sheetName;
                if (dialog.ShowDialog() != DialogResult.OK)
                {
                    return;
                }
                fileName = dialog.FileName;
            }
            // CSV is chosen by the file's extension, in any case: "out.CSV" is written as CSV.
            if (allowCsv && fileName.EndsWith(".csv", StringComparison.OrdinalIgnoreCase))
            {
                WriteCsv(table, fileName);
                return;
            }
            // The sheet is named on a copy, so the grid's own table keeps its name.
            DataTable sheet = table.Copy();
            sheet.TableName = sheetName;
            ExcelExporter exporter = new ExcelExporter(fileName, sheet, "Arial", 10);
            if (ci != null)
            {
                exporter.AddSummaryItem("Connection", ci.Name);
            }
            if (sql.Length > 0)
            {
                exporter.AddSummaryItem("Query", sql);
            }
            if (!exporter.Export())
            {
                view.InformUser(exporter.LastError, "Export to Excel", true);
            }
        }

        private static void WriteCsv(DataTable table, string fileName)
        {
            // Overwrites any existing file, as UTF-8 with a byte order mark. A header line of
            // column names comes first, then one line per row.
            using (System.IO.StreamWriter writer = new System.IO.StreamWriter(fileName, false, System.Text.Encoding.UTF8))
            {
                List<object> names = new List<object>();
                foreach (DataColumn col in table.Columns)
                {
                    names.Add(col.ColumnName);
                }
                writer.WriteLine(ExportCsvForm.CsvLine(names.ToArray()));
                foreach (DataRow row in table.Rows)
                {
                    writer.WriteLine(ExportCsvForm.CsvLine(row.ItemArray));
                }
            }
        }

        private IDatabaseExportSource ExportSource()
        {
            IDatabaseExportSource source = model.DataSource.DatabaseExportSource;
            // The export source is given the driver's current connection string each time it is
            // used.
            source.ConnectionString = model.DataSource.ConnectionString;
            return source;
        }

        private void ImportTable(string tableName)
        {
            string fileName;
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Filter = "CSV files (*.csv)|*.csv|All files (*.*)|*.*";
                if (dialog.ShowDialog() != DialogResult.OK)
                {
                    return;
                }
                fileName = dialog.FileName;
            }
            // After a successful import, the current grid is fetched again, unrecorded and on the
            // same row.
            if (view.ShowImportDialog(ExportSource(), tableName, fileName) && currentCommand.Cmd != Commands.Cmnd.Nothing)
            {
                RunCommand(currentCommand, currentFilter, currentView, false, SelectedRowIndex());
            }
        }

        private void ExportTable(string tableName)
        {
            string fileName;
            using (SaveFileDialog dialog = new SaveFileDialog())
            {
                dialog.Filter = "CSV files (*.csv)|*.csv|All files (*.*)|*.*";
                dialog.FileName = tableName + ".csv";
                if (dialog.ShowDialog() != DialogResult.OK)
                {
                    return;
                }
                fileName = dialog.FileName;
            }
            // The current view is used when it shows this table. Otherwise the table's own view is
            // used, which may be created here.
            ViewDefinition viewDef = (currentView != null && currentView.TableName == tableName) ? currentView : ViewForTable(tableName);
            view.ShowExportDialog(ExportSource(), tableName, fileName, viewDef);
        }

        /// <summary>
        /// Starts another copy of the program on this tab's connection.
        /// </summary>
        public void UserRequestedNewInstance()
        {
            string program = System.IO.Path.Combine(ApplicationEnvironment.ProgramFolder, ApplicationEnvironment.ProgramName);
            ProcessRunner runner = new ProcessRunner(program);
            // The new process gets the connection name as its one quoted argument.
            runner.ShellExec(string.Format("\"{0}\"", model.CurrentConnection));
            ReportProcessError(runner, program);
        }

        public void UserRequestedLocationOfConfigFile()
        {
            string fileName = ConfigDoc.Instance.FileName;
            view.InformUser(string.Format("The configuration file is\n{0}", fileName), "Where is the Config File?", false);
            ProcessRunner runner = new ProcessRunner("explorer.exe");
            // Opens Explorer in the folder that holds the configuration file.
            runner.ShellExec(System.IO.Path.GetDirectoryName(fileName));
        }

        public void UserRequestedOpenHelp()
        {
            string folder = ApplicationEnvironment.DocumentFolder;
            if (!System.IO.Directory.Exists(folder))
            {
                view.InformUser(string.Format("The user guide is not installed in\n{0}", folder), "Open User Guide", true);
                return;
            }
            ProcessRunner runner = new ProcessRunner("explorer.exe");
            runner.ShellExec(folder);
            ReportProcessError(runner, folder);
        }

        private void ReportProcessError(ProcessRunner runner, string what)
        {
            // Only a failed start is reported, with the runner's output.
            if (runner.LastProcessErrored)
            {
                view.InformUser(string.Format("Could not open {0}:\n{1}", what, runner.Output), CAPTION, true);
            }
        }

        /// <summary>
        /// Developer aid: shows the state the next command starts from.
        /// </summary>
        public void UserRequestedTest()
        {
            string message = string.Format("Driver: {0}\nConnection: {1}\nCommand: {2}\nView: {3}\nSearch: {4}",
                model.CurrentDriver, model.CurrentConnection, currentCommand.ToXml(),
                currentView == null ? "" : currentView.ToString(), currentFilter);
            view.InformUser(message, "Test", false);
        }
        #endregion tools
    }
}
