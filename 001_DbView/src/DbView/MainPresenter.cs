using System;
using System.Data;

using DbViewDriver;

namespace DbView
{
    class MainPresenter
    {
        private Model model = new Model();
        private IMainView view;
        private Command currentCommand = new Command(Commands.Cmnd.Nothing);

        public Model Model { get { return model; } }
        public Command CurrentCommand { get { return currentCommand; } }

        public void attachView(IMainView view)
        {
            this.view = view;
        }

        public MainPresenter Clone() { throw new NotImplementedException(); }

        public bool MakeInitialConnection(string connectionTag)
        {
            if (connectionTag.Length > 0)
            {
                model.SetConnection(model.ConnectionList.GetConnectionInfo(connectionTag));
            }
            if (model.GetCurrentConnection() == null)
            {
                return false;
            }
            throw new NotImplementedException();
        }

        public bool IsOkToClose() { return true; }
        public void EndSession() { model.SaveConfig(true); }
        public void UserRequestedExit() { view.Shutdown(); }

        public bool UserRequestedConnect() { throw new NotImplementedException(); }
        public void UserRequestedCommand(Commands.Cmnd command, string filter) { throw new NotImplementedException(); }
        public void UserRequestedCommand(Command command, string filter) { throw new NotImplementedException(); }
        public void UserRequestedSearch(string filter) { throw new NotImplementedException(); }
        public void UserRequestedRefresh(string filter) { throw new NotImplementedException(); }
        public void UserRequestedAutoRefresh(int refreshRateMs) { throw new NotImplementedException(); }
        public void UserRequestedBack() { throw new NotImplementedException(); }
        public void UserRequestedBack(string memo) { throw new NotImplementedException(); }
        public string[] GetHistoryMemoStrings(out int current) { throw new NotImplementedException(); }
        public void UserRequestedHistory(string filter) { throw new NotImplementedException(); }
        public void RowSelected(DataRow row, int index) { }
        public string GetTableName() { throw new NotImplementedException(); }
        public bool IsDataEditable() { throw new NotImplementedException(); }
        public bool UserRequestedEdit(bool wantEdit) { throw new NotImplementedException(); }
        public void UserRequestedFilter(GridCellInfo cell) { throw new NotImplementedException(); }
        public void UserRequestedClearFilter() { throw new NotImplementedException(); }
        public void UserRequestedAggregate(GridCellInfo cell, Command command) { throw new NotImplementedException(); }
        public void UserSortedView(string sortField) { throw new NotImplementedException(); }
        public void UserSelectedAView(string viewName) { throw new NotImplementedException(); }
        public void UserRequestedViewEdit(string viewName) { throw new NotImplementedException(); }
        public void UserRequestedFixViews() { throw new NotImplementedException(); }
        public void UserRequestedCustomViewFromAdHoc(bool adhocShown) { throw new NotImplementedException(); }
        public void UserRequestedSearchSource(string objectName) { throw new NotImplementedException(); }
        public void UserRequestedTemplates(string filter) { throw new NotImplementedException(); }
        public void UserRequestManageLookups() { throw new NotImplementedException(); }
        public void UserRequestedAdhocQueryWindow() { throw new NotImplementedException(); }
        public void AdHocCommandTextChanged(string text) { }
        public void RunThreadedAdhocQuery(Command command, ViewContext context) { throw new NotImplementedException(); }
        public void UserRequestedExportToExcel(DataTable table, string sheetName, ConnectionInfo ci, string sql, bool allowCsv) { throw new NotImplementedException(); }
        public void UserRequestedCancelFetch() { throw new NotImplementedException(); }
        public bool UserRequestedNewTab() { return true; }
        public void UserRequestedNewInstance() { throw new NotImplementedException(); }
        public void UserRequestedSelectDriver() { throw new NotImplementedException(); }
        public void UserRequestedLocationOfConfigFile() { throw new NotImplementedException(); }
        public void UserRequestedOpenHelp() { throw new NotImplementedException(); }
        public void UserRequestedTest() { throw new NotImplementedException(); }
        public void UserReactivatedView(bool isNew) { throw new NotImplementedException(); }
    }
}
