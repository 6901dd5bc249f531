/*
 * Declares the view contracts that the presenters call: IMainView for the main window and
 * IFieldSelecterView for the field selector panel. The presenters talk to the windows only through
 * these methods, so the windows can be replaced behind them.
 */
using System.Collections.Generic;
using System.Data;

using DbViewDriver;

namespace DbView
{
    /// <summary>
    /// What MainPresenter asks of the main window.
    /// </summary>
    interface IMainView
    {
        void Shutdown();
        void DataFetchStarted();
        void DataFetchFinished(bool completedOk);
        void ResetGrid(DataTable table, bool isReadOnly, int rowIndex);
        void ApplySearchFilter(string searchText);
        void DetachSearchListControl();
        void AttachSearchListControl(List<string> theList, string text);
        void DetachViewListControl();
        void AttachViewListControl(List<string> theList);
        void ShowViewName(string viewName);
        void ResetSearchFilter(string searchText);
        void OnNewConnection(ConnectionInfo ci);
        void UpdateGui(ConnectionInfo ci, Commands.Cmnd command, string tableName, ViewDefinition currentView);
        void UpdatePopup(CustomMenuItem customMenu);
        void ShowSource(string objectName, string theSource, string searchTerm);
        bool ShowViewEditDialog(Model model, ViewDefinition viewDef);
        bool ShowConnectionDialog(Model model);
        bool ShowDriverDialog(Model model);
        bool ShowViewFilterForm(ViewDefinition currentView, string fieldName, string fieldValue);
        bool ShowSourceSearchDialog(SearchSourceParams dialogParams);
        bool ShowImportDialog(IDatabaseExportSource DbDriver, string tableName, string fileName);
        /// <summary>
        /// The parameters line up with ExportCsvForm's constructor: source, table name, file name
        /// and the current view.
        /// </summary>
        bool ShowExportDialog(IDatabaseExportSource DbDriver, string tableName, string fileName, ViewDefinition viewDef);
        void ShowAdhocQueryWindow(ConnectionInfo ci, IDataSource dataSource);
        /// <returns>-1 for Cancel, 0 for No, 1 for Yes</returns>
        int AskUser(string question, string caption, bool cancelOptionIsAvailable);
        void InformUser(string message, string caption, bool isError);
        void SetEditMode(bool editable);
        void SetRefreshRate(int refreshRateMs);
        /// <summary>
        /// Typed as object, so this interface names no window class.
        /// </summary>
        object WindowFrame { get; }
        bool FinaliseEdits();
        void AdhocQueryComplete(DataTable table);
    }

    /// <summary>
    /// What FieldSelectorPresenter asks of the window that shows the field list.
    /// </summary>
    interface IFieldSelecterView
    {
        /// <summary>
        /// FieldSelectorPresenter passes true while typed text is narrowing the list, and false
        /// after ShowAll.
        /// </summary>
        void DisplaySelectedFields(List<string> fieldNames, bool isPartialList);
        /// <summary>
        /// The name can be "", because TableSelected passes it through even when no table is
        /// chosen.
        /// </summary>
        void DisplaySelectedTableName(string tableName);
    }
}
