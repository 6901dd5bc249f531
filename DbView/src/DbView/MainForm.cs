/*
 * A database browser's main window: a grid bound to DataTables, a search combo, menus and
 * toolbars, a strip of tabs, a field selector panel and an ad hoc query pane. User actions become
 * calls on currentPresenter, the MainPresenter of the active tab, which calls back through the
 * IMainView methods such as ResetGrid, UpdateGui and AdhocQueryComplete to repaint the form. A
 * TabCollection drives tab changes through the ITabObserver callbacks. When the user leaves a tab,
 * its grid table, row, ad hoc text and results are saved in gridStateMap under its presenter and
 * restored when the tab is activated again. The constructor builds controls and reads settings,
 * but the first presenter is created only when the form is first shown, so every handler that uses
 * currentPresenter depends on that order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.IO;
using System.Windows.Forms;
using System.Threading;

using Microsoft.Win32;

using DbViewDriver;
using DbView.Resources;



namespace DbView
{
	/*
	 * This is the main application window. It contains a grid view (a DataGridView) with
	 * overriden key handlers to respond to alpha-numeric input. This alpha-numeric input is
	 * passed to the search box.
	 * 
	 * This class has a Presenter associated with it, MainPresenter. The presenter holds the
	 * business logic used by this window and defers all data retrieval to the Model. The presenter
	 * updates this view.
	 */
	internal class MainForm : System.Windows.Forms.Form, IMainView, IFieldSelecterView, ITabObserver
	{
		/// <summary>
		/// Number of history entries MenuHistory_Popup adds at most, and the start value of its
		/// countdown.
		/// </summary>
		private const int MENU_HISTORY_LIMIT = 30;

		/// <summary>
		/// Connection label given to the constructor; NewTabOnStart uses it for the first tab's
		/// connection attempt.
		/// </summary>
		private string initialConnectionTag = "";

		private System.Windows.Forms.MenuItem File;
		private System.Windows.Forms.MenuItem File_Exit;
		private System.Windows.Forms.MainMenu mainMenu;
		private System.Windows.Forms.Button btnGo;
		private System.Windows.Forms.Panel panel1;
		/// <summary>
		/// Panels are addressed by index elsewhere: 0 server.database, 1 view name, 2 row position,
		/// 3 filter, 4 fast-find count, 5 spacer, 6 portable mode.
		/// </summary>
		private System.Windows.Forms.StatusBar statusBar1;
		private StatusBarPanel fieldDesc;
		private StatusBarPanel fieldType;
		private StatusBarPanel fieldId;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.ComboBox comboView;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.MenuItem actionSearch;
		private System.Windows.Forms.ToolBar toolBar1;
		private System.Windows.Forms.ImageList tbarIcons;
		private ToolBarButton tbBack;
		private ToolBarButton tbSep1;
		private ToolBarButton tbTable;
		private ToolBarButton tbView;
		private ToolBarButton tbProc;
		private ToolBarButton toolBarbtnGo;
		private ToolBarButton tbEditView;
		private ToolBarButton toolBarButton2;
		private MenuItem fileMru;
		private MenuItem menuItem7;
		private ToolBarButton tbOpen;
		private MenuItem actionClearSearch;
		private ToolBarButton tbClear;
		private ComboBox comboSearchPart;
		private MenuItem menuConnect;
		private ContextMenu menuHistory;
		private MenuItem menuItem4;
		private MenuItem actionTest;
		private MenuItem menuItem5;
		private MenuItem helpWhere;
		private ToolBarButton tbHistory;
		private ToolBarButton tbSep2;
		private ToolBarButton tbSearchSource;
		private MenuItem actionSearchSource;
		private MenuItem dataChangeView;
		private MenuItem editCopyGrid;
		private MenuItem dataFilter;
		private MenuItem menuItem9;
		private MenuItem navigateShowHistory;
		private MenuItem menuItem16;
		private MenuItem action;
		private MenuItem data;
		private System.ComponentModel.IContainer components;
		private MenuItem menuEditEdit;
		private MenuItem Tools;
		private MenuItem toolsFieldSelector;
		private ToolBarButton tbAggregate;
		private ToolBarButton tbFilter;
		private ToolBarButton tbSep4;
		private StatusBarPanel filterText;
		private MenuItem menuOptions;
		private MenuItem optionsToggleFont;
		private ContextMenu menuAggregateOps;
		private MenuItem menuAggGroup;
		private MenuItem menuAggCount;
		private MenuItem menuAggRange;
		private MenuItem menuAggSum;
		private ToolBarButton tbSum;
		private ToolBarButton tbsep5;
		private ImageList tbarImages;
		private MenuItem menuLaunchNew;
		private ToolBarButton tbLaunch;
		private Panel FieldPanel;
		private Button btnCopyAllList;
		private ListBox listFields;
		private TextBox textTable;
		private Button btnCopyAll;
		private Button btnCopy;
		private Button btnAll;
		private Button btnClose;
		private Label labelFieldPanelHeader;
		private MenuItem toolsAdhocQueryWindow;
		private MenuItem toolsSqlTemplate;
		private MenuItem optionsFontDefault;
		private MenuItem optionsFontFixed;
		private MenuItem optionsFontUnicode;
		private CheckBox checkprefix;
		private TextBox textPrefix;
		private ToolBarButton tbFieldSelecter;
		/// <summary>
		/// Enabled only between DataFetchStarted and DataFetchFinished, so Go_Click, ProcessCmdKey
		/// and IsTabOkToLeave read its Enabled flag to tell whether a fetch is running.
		/// </summary>
		private System.Windows.Forms.Timer timerConnecting;
		private MenuItem menuFileSelectDatabaseSystem;
		private MenuItem menuObjects;
		private MenuItem menuObjectsTables;
		private MenuItem menuObjectsViews;
		private MenuItem menuObjectsProcedures;
		private MenuItem menuObjectsFunctions;
		private MenuItem menuObjectsTriggers;
		private MenuItem menuObjectsComputed;
		private MenuItem menuItem17;
		private MenuItem menuItem23;
		private MenuItem menuObjectsDependencies;
		private MenuItem menuObjectsPermissions;
		private StatusBarPanel operatingMode;
		private MenuItem menuCustom;
		private MenuItem menuObjectsForeignKeys;
		private MenuItem menuObjectsIndexes;
		private MenuItem toolsCliptoCommaList;
		private MenuItem helpAbout;
		private MenuItem toolsSetClipTemplate;
		private Panel grids;
		/// <summary>
		/// ToolStrip whose items are the tabs managed by tabs; IsTabOkToRemove and TabRemoved count
		/// its items.
		/// </summary>
		private ToolStrip TabHost;
		private ImageList imageList1;
		private Label label2;
		private MenuItem optionsTabbed;
		private MenuItem editExpandRows;
		private MenuItem menuItem1;
		private MenuItem menuItem3;
		private MenuItem dataFixBadDataViews;
		/// <summary>
		/// Panel1 holds the main grid and Panel2 the ad hoc query pane; the pane counts as shown
		/// whenever Panel2 is not collapsed.
		/// </summary>
		private SplitContainer GridSplitter;
		private Panel gridHost;
		private StatusStrip statusQuery;
		private SplitContainer adhocSplitter;
		private RichTextBox textCommands;
		private TabControl AdhocResultPanel;
		private TabPage tabPageMessages;
		private RichTextBox textMessages;
		private TabPage tabPageResults;
		/// <summary>
		/// Grid for ad hoc query results, separate from the main grid that the tabs share.
		/// </summary>
		private DbViewDataGridView dgResults;
		private MenuItem helpContext;
		private MenuItem menuItem6;
		private MenuItem dataAggregate;
		private MenuItem dataSum;
		private MenuItem dataMinMax;
		private MenuItem helpOpenUserGuide;
		/// <summary>
		/// Auto-refresh timer. Its Interval also records the current rate, which SetRefreshRate
		/// compares with a newly requested rate.
		/// </summary>
		private System.Windows.Forms.Timer timerRefresh;
		private MenuItem actionRefreshGrid;
		private MenuItem actionRefreshGrid2;
		private MenuItem actionRefreshGrid5;
		private MenuItem actionRefreshGrid10;
		private MenuItem actionRefreshGrid1Min;
		private MenuItem actionRefreshGrid5Min;
		private StatusBarPanel spacer;
		private MenuItem menuItem10;
		private MenuItem menuItem11;
		private MenuItem toolsCreatePortableDbViewSharp;
		private MenuItem dataCreateCustomView;
		private MenuItem menuItem12;
		private ToolBarButton tbrAdhoc;
		private ToolBarButton tbAdhocClose;
		private ToolBarButton tbAdhocSep1;
		private ToolBarButton tbAdhocExecute;
		private ToolBarButton tbAdhocSep2;
		private ToolBarButton tbAdhocClear;
		private ToolBarButton tbAdhocSep3;
		private ToolBarButton tbAdhocBigResults;
		private ToolBarButton tbAdhocBigQuery;
		private ToolBarButton tbAdhocSep4;
		private ToolBarButton tbAdhocExportExcel;
		private MenuItem menuItem8;
		private ToolBar toolStrip1;
		private ToolStripStatusLabel toolStripStatusMessage;
		private ToolStripStatusLabel toolStripStatusWarning;
		private StatusBarPanel fastFindCount;
		private MenuItem optionsFastFind;
		private MenuItem menuAggLongest;

		/// <summary>
		/// Wraps TabHost. Each tab's user data is the MainPresenter that owns it, which is how
		/// FindUserData maps a presenter to its tab item.
		/// </summary>
		TabCollection tabs;
		
		/// <summary>
		/// Recent connection labels under File, Recent Files; saved to the registry in OnClose.
		/// </summary>
		MruMenu mruMenu;
		/// <summary>
		/// A single field selector presenter for all tabs; ConfigureNewTab, NewTab and TabActivated
		/// point it at the current tab's model.
		/// </summary>
		FieldSelectorPresenter fieldSelectorPresenter;
		
		/// <summary>
		/// Whether the user wants the field panel open. It stays set while
		/// SetFieldSelectorWindowState hides the panel for non-table lists, so the panel can reopen
		/// when a table list returns.
		/// </summary>
		private bool fieldPanelActive = false;
		/// <summary>
		/// Copy of fieldPanelActive taken by PreNewTabCheck just before it closes the panel;
		/// SaveGridState stores this copy for the tab being left.
		/// </summary>
		private bool holdFieldPanelActive = false;
		
		/// <summary>
		/// Driver of the last connection shown. UpdateGui rebuilds the driver-specific menus only
		/// when a connection's driver differs from it.
		/// </summary>
		private string currentDriverName = "";
		
		/// <summary>
		/// Presenter of the active tab; it is null until MainFrame_Shown and is replaced whenever a
		/// tab is created or activated.
		/// </summary>
		private MainPresenter currentPresenter;
		/// <summary>
		/// The one grid created in the constructor. Tabs do not own grids; switching tabs rebinds
		/// this grid to the saved table.
		/// </summary>
		private DbViewDataGridView currentGrid;

		/// <summary>
		/// Composite format string applied to each copied row, with the row's tab-separated cells
		/// as arguments; empty means copies are placed on the clipboard unchanged.
		/// </summary>
		private string clipTemplateString = "";
		
		/// <summary>
		/// Lifecycle stage. IsTabOkToRemove applies the last-tab rule only in running, so tabs can
		/// be removed freely during start-up and closing.
		/// </summary>
		enum Appstate
		{
			booting,
			closing,
			running
		}
		/// <summary>
		/// legacy hides tabs and makes Launch open a new instance; standard shows one tab; super
		/// shows many and lets poptable commands open tabs; tableindex uses oneAtLevel and opens
		/// tabs from the table list only.
		/// </summary>
		enum TabMode
		{
			legacy,
			standard,
			tableindex,
			super,
		}
		
		private Appstate applicationState = Appstate.booting;
		private TabMode currentTabMode = TabMode.standard;
		/// <summary>
		/// Set by Results_DataError when a committed value fails to parse;
		/// CheckUpdateCurrentCellEdit reads and clears it to veto one tab change or edit
		/// finalisation.
		/// </summary>
		private bool gridEditErrorState = false;

		#region Windows Form Designer generated code
		/// <summary>
		/// Designer-built layout. The toolbar buttons have no click handlers of their own:
		/// ToolBar1_ButtonClick and toolBar_ButtonClick dispatch on ImageIndex, so changing an
		/// image index here changes what a button does. The refresh menu items carry their interval
		/// in milliseconds as a string in Tag. FormClosing gets MainForm_FormClosing first, then
		/// OnClose.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
			this.mainMenu = new System.Windows.Forms.MainMenu(this.components);
			this.File = new System.Windows.Forms.MenuItem();
			this.menuConnect = new System.Windows.Forms.MenuItem();
			this.menuFileSelectDatabaseSystem = new System.Windows.Forms.MenuItem();
			this.menuLaunchNew = new System.Windows.Forms.MenuItem();
			this.menuItem9 = new System.Windows.Forms.MenuItem();
			this.fileMru = new System.Windows.Forms.MenuItem();
			this.menuItem7 = new System.Windows.Forms.MenuItem();
			this.File_Exit = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.menuEditEdit = new System.Windows.Forms.MenuItem();
			this.editCopyGrid = new System.Windows.Forms.MenuItem();
			this.editExpandRows = new System.Windows.Forms.MenuItem();
			this.menuObjects = new System.Windows.Forms.MenuItem();
			this.menuObjectsTables = new System.Windows.Forms.MenuItem();
			this.menuObjectsViews = new System.Windows.Forms.MenuItem();
			this.menuObjectsProcedures = new System.Windows.Forms.MenuItem();
			this.menuItem23 = new System.Windows.Forms.MenuItem();
			this.menuObjectsFunctions = new System.Windows.Forms.MenuItem();
			this.menuObjectsTriggers = new System.Windows.Forms.MenuItem();
			this.menuObjectsIndexes = new System.Windows.Forms.MenuItem();
			this.menuObjectsForeignKeys = new System.Windows.Forms.MenuItem();
			this.menuObjectsComputed = new System.Windows.Forms.MenuItem();
			this.menuItem17 = new System.Windows.Forms.MenuItem();
			this.menuObjectsDependencies = new System.Windows.Forms.MenuItem();
			this.menuObjectsPermissions = new System.Windows.Forms.MenuItem();
			this.menuCustom = new System.Windows.Forms.MenuItem();
			this.action = new System.Windows.Forms.MenuItem();
			this.actionSearch = new System.Windows.Forms.MenuItem();
			this.actionClearSearch = new System.Windows.Forms.MenuItem();
			this.actionSearchSource = new System.Windows.Forms.MenuItem();
			this.navigateShowHistory = new System.Windows.Forms.MenuItem();
			this.actionRefreshGrid = new System.Windows.Forms.MenuItem();
			this.actionRefreshGrid2 = new System.Windows.Forms.MenuItem();
			this.actionRefreshGrid5 = new System.Windows.Forms.MenuItem();
			this.actionRefreshGrid10 = new System.Windows.Forms.MenuItem();
			this.actionRefreshGrid1Min = new System.Windows.Forms.MenuItem();
			this.actionRefreshGrid5Min = new System.Windows.Forms.MenuItem();
			this.menuItem16 = new System.Windows.Forms.MenuItem();
			this.actionTest = new System.Windows.Forms.MenuItem();
			this.data = new System.Windows.Forms.MenuItem();
			this.dataChangeView = new System.Windows.Forms.MenuItem();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.dataFilter = new System.Windows.Forms.MenuItem();
			this.dataAggregate = new System.Windows.Forms.MenuItem();
			this.dataSum = new System.Windows.Forms.MenuItem();
			this.dataMinMax = new System.Windows.Forms.MenuItem();
			this.menuItem3 = new System.Windows.Forms.MenuItem();
			this.menuItem8 = new System.Windows.Forms.MenuItem();
			this.dataCreateCustomView = new System.Windows.Forms.MenuItem();
			this.menuItem12 = new System.Windows.Forms.MenuItem();
			this.dataFixBadDataViews = new System.Windows.Forms.MenuItem();
			this.Tools = new System.Windows.Forms.MenuItem();
			this.toolsAdhocQueryWindow = new System.Windows.Forms.MenuItem();
			this.toolsFieldSelector = new System.Windows.Forms.MenuItem();
			this.menuItem10 = new System.Windows.Forms.MenuItem();
			this.toolsCliptoCommaList = new System.Windows.Forms.MenuItem();
			this.toolsSetClipTemplate = new System.Windows.Forms.MenuItem();
			this.menuItem11 = new System.Windows.Forms.MenuItem();
			this.toolsSqlTemplate = new System.Windows.Forms.MenuItem();
			this.toolsCreatePortableDbViewSharp = new System.Windows.Forms.MenuItem();
			this.menuOptions = new System.Windows.Forms.MenuItem();
			this.optionsToggleFont = new System.Windows.Forms.MenuItem();
			this.optionsFontDefault = new System.Windows.Forms.MenuItem();
			this.optionsFontFixed = new System.Windows.Forms.MenuItem();
			this.optionsFontUnicode = new System.Windows.Forms.MenuItem();
			this.optionsTabbed = new System.Windows.Forms.MenuItem();
			this.optionsFastFind = new System.Windows.Forms.MenuItem();
			this.menuItem5 = new System.Windows.Forms.MenuItem();
			this.helpAbout = new System.Windows.Forms.MenuItem();
			this.helpOpenUserGuide = new System.Windows.Forms.MenuItem();
			this.helpContext = new System.Windows.Forms.MenuItem();
			this.menuItem6 = new System.Windows.Forms.MenuItem();
			this.helpWhere = new System.Windows.Forms.MenuItem();
			this.btnGo = new System.Windows.Forms.Button();
			this.comboView = new System.Windows.Forms.ComboBox();
			this.panel1 = new System.Windows.Forms.Panel();
			this.comboSearchPart = new System.Windows.Forms.ComboBox();
			this.toolBar1 = new System.Windows.Forms.ToolBar();
			this.tbBack = new System.Windows.Forms.ToolBarButton();
			this.menuHistory = new System.Windows.Forms.ContextMenu();
			this.menuItem4 = new System.Windows.Forms.MenuItem();
			this.tbHistory = new System.Windows.Forms.ToolBarButton();
			this.tbSep1 = new System.Windows.Forms.ToolBarButton();
			this.tbOpen = new System.Windows.Forms.ToolBarButton();
			this.tbLaunch = new System.Windows.Forms.ToolBarButton();
			this.tbSep2 = new System.Windows.Forms.ToolBarButton();
			this.tbClear = new System.Windows.Forms.ToolBarButton();
			this.toolBarbtnGo = new System.Windows.Forms.ToolBarButton();
			this.tbTable = new System.Windows.Forms.ToolBarButton();
			this.tbView = new System.Windows.Forms.ToolBarButton();
			this.tbProc = new System.Windows.Forms.ToolBarButton();
			this.toolBarButton2 = new System.Windows.Forms.ToolBarButton();
			this.tbEditView = new System.Windows.Forms.ToolBarButton();
			this.tbFilter = new System.Windows.Forms.ToolBarButton();
			this.tbsep5 = new System.Windows.Forms.ToolBarButton();
			this.tbAggregate = new System.Windows.Forms.ToolBarButton();
			this.tbSum = new System.Windows.Forms.ToolBarButton();
			this.menuAggregateOps = new System.Windows.Forms.ContextMenu();
			this.menuAggCount = new System.Windows.Forms.MenuItem();
			this.menuAggRange = new System.Windows.Forms.MenuItem();
			this.menuAggLongest = new System.Windows.Forms.MenuItem();
			this.menuAggSum = new System.Windows.Forms.MenuItem();
			this.tbSep4 = new System.Windows.Forms.ToolBarButton();
			this.tbSearchSource = new System.Windows.Forms.ToolBarButton();
			this.tbrAdhoc = new System.Windows.Forms.ToolBarButton();
			this.tbFieldSelecter = new System.Windows.Forms.ToolBarButton();
			this.tbarImages = new System.Windows.Forms.ImageList(this.components);
			this.label1 = new System.Windows.Forms.Label();
			this.menuAggGroup = new System.Windows.Forms.MenuItem();
			this.tbarIcons = new System.Windows.Forms.ImageList(this.components);
			this.statusBar1 = new System.Windows.Forms.StatusBar();
			this.fieldId = new System.Windows.Forms.StatusBarPanel();
			this.fieldDesc = new System.Windows.Forms.StatusBarPanel();
			this.fieldType = new System.Windows.Forms.StatusBarPanel();
			this.filterText = new System.Windows.Forms.StatusBarPanel();
			this.fastFindCount = new System.Windows.Forms.StatusBarPanel();
			this.spacer = new System.Windows.Forms.StatusBarPanel();
			this.operatingMode = new System.Windows.Forms.StatusBarPanel();
			this.FieldPanel = new System.Windows.Forms.Panel();
			this.label2 = new System.Windows.Forms.Label();
			this.textPrefix = new System.Windows.Forms.TextBox();
			this.checkprefix = new System.Windows.Forms.CheckBox();
			this.labelFieldPanelHeader = new System.Windows.Forms.Label();
			this.btnCopyAllList = new System.Windows.Forms.Button();
			this.listFields = new System.Windows.Forms.ListBox();
			this.textTable = new System.Windows.Forms.TextBox();
			this.btnCopyAll = new System.Windows.Forms.Button();
			this.btnCopy = new System.Windows.Forms.Button();
			this.btnAll = new System.Windows.Forms.Button();
			this.btnClose = new System.Windows.Forms.Button();
			this.timerConnecting = new System.Windows.Forms.Timer(this.components);
			this.grids = new System.Windows.Forms.Panel();
			this.GridSplitter = new System.Windows.Forms.SplitContainer();
			this.gridHost = new System.Windows.Forms.Panel();
			this.adhocSplitter = new System.Windows.Forms.SplitContainer();
			this.textCommands = new System.Windows.Forms.RichTextBox();
			this.toolStrip1 = new System.Windows.Forms.ToolBar();
			this.tbAdhocClose = new System.Windows.Forms.ToolBarButton();
			this.tbAdhocSep1 = new System.Windows.Forms.ToolBarButton();
			this.tbAdhocExecute = new System.Windows.Forms.ToolBarButton();
			this.tbAdhocSep2 = new System.Windows.Forms.ToolBarButton();
			this.tbAdhocClear = new System.Windows.Forms.ToolBarButton();
			this.tbAdhocSep3 = new System.Windows.Forms.ToolBarButton();
			this.tbAdhocBigResults = new System.Windows.Forms.ToolBarButton();
			this.tbAdhocBigQuery = new System.Windows.Forms.ToolBarButton();
			this.tbAdhocSep4 = new System.Windows.Forms.ToolBarButton();
			this.tbAdhocExportExcel = new System.Windows.Forms.ToolBarButton();
			this.AdhocResultPanel = new System.Windows.Forms.TabControl();
			this.tabPageMessages = new System.Windows.Forms.TabPage();
			this.textMessages = new System.Windows.Forms.RichTextBox();
			this.tabPageResults = new System.Windows.Forms.TabPage();
			this.statusQuery = new System.Windows.Forms.StatusStrip();
			this.toolStripStatusMessage = new System.Windows.Forms.ToolStripStatusLabel();
			this.toolStripStatusWarning = new System.Windows.Forms.ToolStripStatusLabel();
			this.TabHost = new System.Windows.Forms.ToolStrip();
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.timerRefresh = new System.Windows.Forms.Timer(this.components);
			this.dgResults = new DbViewDataGridView();
			this.panel1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.fieldId)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.fieldDesc)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.fieldType)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.filterText)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.fastFindCount)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.spacer)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.operatingMode)).BeginInit();
			this.FieldPanel.SuspendLayout();
			this.grids.SuspendLayout();
			this.GridSplitter.Panel1.SuspendLayout();
			this.GridSplitter.Panel2.SuspendLayout();
			this.GridSplitter.SuspendLayout();
			this.adhocSplitter.Panel1.SuspendLayout();
			this.adhocSplitter.Panel2.SuspendLayout();
			this.adhocSplitter.SuspendLayout();
			this.AdhocResultPanel.SuspendLayout();
			this.tabPageMessages.SuspendLayout();
			this.tabPageResults.SuspendLayout();
			this.statusQuery.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.dgResults)).BeginInit();
			this.SuspendLayout();
			// 
			// mainMenu
			// 
			this.mainMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
				this.File,
				this.menuItem2,
				this.menuObjects,
				this.menuCustom,
				this.action,
				this.data,
				this.Tools,
				this.menuOptions,
				this.menuItem5});
			// 
			// File
			// 
			this.File.Index = 0;
			this.File.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
				this.menuConnect,
				this.menuFileSelectDatabaseSystem,
				this.menuLaunchNew,
				this.menuItem9,
				this.fileMru,
				this.menuItem7,
				this.File_Exit});
			this.File.Text = "&File";
			// 
			// menuConnect
			// 
			this.menuConnect.Index = 0;
			this.menuConnect.Shortcut = System.Windows.Forms.Shortcut.CtrlO;
			this.menuConnect.Text = "&Connect...";
			this.menuConnect.Click += new System.EventHandler(this.FileConnect_Click);
			// 
			// menuFileSelectDatabaseSystem
			// 
			this.menuFileSelectDatabaseSystem.Index = 1;
			this.menuFileSelectDatabaseSystem.Text = "&Change Database Manager...";
			this.menuFileSelectDatabaseSystem.Click += new System.EventHandler(this.MenuFileSelectDatabaseSystem_Click);
			// 
			// menuLaunchNew
			// 
			this.menuLaunchNew.Index = 2;
			this.menuLaunchNew.Text = "Launch &New Instance";
			this.menuLaunchNew.Click += new System.EventHandler(this.MenuLaunchNew_Click);
			// 
			// menuItem9
			// 
			this.menuItem9.Index = 3;
			this.menuItem9.Text = "-";
			// 
			// fileMru
			// 
			this.fileMru.Index = 4;
			this.fileMru.Text = "Recent Files";
			// 
			// menuItem7
			// 
			this.menuItem7.Index = 5;
			this.menuItem7.Text = "-";
			// 
			// File_Exit
			// 
			this.File_Exit.Index = 6;
			this.File_Exit.Text = "E&xit";
			this.File_Exit.Click += new System.EventHandler(this.File_Exit_Click);
			// 
			// menuItem2
			// 
			this.menuItem2.Index = 1;
			this.menuItem2.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
				this.menuEditEdit,
				this.editCopyGrid,
				this.editExpandRows});
			this.menuItem2.Text = "&Edit";
			// 
			// menuEditEdit
			// 
			this.menuEditEdit.Index = 0;
			this.menuEditEdit.Shortcut = System.Windows.Forms.Shortcut.CtrlF2;
			this.menuEditEdit.Text = "&Edit Mode";
			this.menuEditEdit.Click += new System.EventHandler(this.MenuEditEdit_Click);
			// 
			// editCopyGrid
			// 
			this.editCopyGrid.Index = 1;
			this.editCopyGrid.Shortcut = System.Windows.Forms.Shortcut.CtrlA;
			this.editCopyGrid.Text = "Select &All Rows";
			this.editCopyGrid.Click += new System.EventHandler(this.EditCopyGrid_Click);
			// 
			// editExpandRows
			// 
			this.editExpandRows.Index = 2;
			this.editExpandRows.Text = "E&xpand Rows";
			this.editExpandRows.Click += new System.EventHandler(this.EditExpandRows_Click);
			// 
			// menuObjects
			// 
			this.menuObjects.Index = 2;
			this.menuObjects.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
				this.menuObjectsTables,
				this.menuObjectsViews,
				this.menuObjectsProcedures,
				this.menuItem23,
				this.menuObjectsFunctions,
				this.menuObjectsTriggers,
				this.menuObjectsIndexes,
				this.menuObjectsForeignKeys,
				this.menuObjectsComputed,
				this.menuItem17,
				this.menuObjectsDependencies,
				this.menuObjectsPermissions});
			this.menuObjects.Text = "&Show";
			// 
			// menuObjectsTables
			// 
			this.menuObjectsTables.Index = 0;
			this.menuObjectsTables.Shortcut = System.Windows.Forms.Shortcut.CtrlT;
			this.menuObjectsTables.Text = "&Tables";
			this.menuObjectsTables.Click += new System.EventHandler(this.SchemaTables_Click);
			// 
			// menuObjectsViews
			// 
			this.menuObjectsViews.Index = 1;
			this.menuObjectsViews.Shortcut = System.Windows.Forms.Shortcut.CtrlW;
			this.menuObjectsViews.Text = "&Views";
			this.menuObjectsViews.Click += new System.EventHandler(this.SchemaViews_Click);
			// 
			// menuObjectsProcedures
			// 
			this.menuObjectsProcedures.Index = 2;
			this.menuObjectsProcedures.Shortcut = System.Windows.Forms.Shortcut.CtrlP;
			this.menuObjectsProcedures.Text = "&Procedures";
			this.menuObjectsProcedures.Click += new System.EventHandler(this.SchemaProcs_Click);
			// 
			// menuItem23
			// 
			this.menuItem23.Index = 3;
			this.menuItem23.Text = "-";
			// 
			// menuObjectsFunctions
			// 
			this.menuObjectsFunctions.Index = 4;
			this.menuObjectsFunctions.Text = "F&unctions";
			this.menuObjectsFunctions.Click += new System.EventHandler(this.SchemaFuncs_Click);
			// 
			// menuObjectsTriggers
			// 
			this.menuObjectsTriggers.Index = 5;
			this.menuObjectsTriggers.Text = "T&riggers";
			this.menuObjectsTriggers.Click += new System.EventHandler(this.SchemaTriggers_Click);
			// 
			// menuObjectsIndexes
			// 
			this.menuObjectsIndexes.Index = 6;
			this.menuObjectsIndexes.Text = "Inde&xes";
			this.menuObjectsIndexes.Click += new System.EventHandler(this.MenuObjectsIndexes_Click);
			// 
			// menuObjectsForeignKeys
			// 
			this.menuObjectsForeignKeys.Index = 7;
			this.menuObjectsForeignKeys.Text = "&Foreign Keys";
			this.menuObjectsForeignKeys.Click += new System.EventHandler(this.MenuObjectsForeignKeys_Click);
			// 
			// menuObjectsComputed
			// 
			this.menuObjectsComputed.Index = 8;
			this.menuObjectsComputed.Text = "&Computed Columns";
			this.menuObjectsComputed.Click += new System.EventHandler(this.SchemaCalculations_Click);
			// 
			// menuItem17
			// 
			this.menuItem17.Index = 9;
			this.menuItem17.Text = "-";
			// 
			// menuObjectsDependencies
			// 
			this.menuObjectsDependencies.Index = 10;
			this.menuObjectsDependencies.Text = "D&ependencies";
			this.menuObjectsDependencies.Click += new System.EventHandler(this.SchemaDependencies_Click);
			// 
			// menuObjectsPermissions
			// 
			this.menuObjectsPermissions.Index = 11;
			this.menuObjectsPermissions.Text = "Per&missions";
			this.menuObjectsPermissions.Click += new System.EventHandler(this.ShowPermissions_Click);
			// 
			// menuCustom
			// 
			this.menuCustom.Index = 3;
			this.menuCustom.Text = "&Custom";
			this.menuCustom.Visible = false;
			// 
			// action
			// 
			this.action.Index = 4;
			this.action.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
				this.actionSearch,
				this.actionClearSearch,
				this.actionSearchSource,
				this.navigateShowHistory,
				this.actionRefreshGrid,
				this.menuItem16,
				this.actionTest});
			this.action.Text = "&Action";
			// 
			// actionSearch
			// 
			this.actionSearch.Index = 0;
			this.actionSearch.Shortcut = System.Windows.Forms.Shortcut.CtrlS;
			this.actionSearch.Text = "&Search Grid";
			this.actionSearch.Click += new System.EventHandler(this.ActionSearch_Click);
			// 
			// actionClearSearch
			// 
			this.actionClearSearch.Index = 1;
			this.actionClearSearch.Text = "&Clear Search";
			this.actionClearSearch.Click += new System.EventHandler(this.ActionClearSearch_Click);
			// 
			// actionSearchSource
			// 
			this.actionSearchSource.Index = 2;
			this.actionSearchSource.Shortcut = System.Windows.Forms.Shortcut.CtrlShiftS;
			this.actionSearchSource.Text = "Search So&urce";
			this.actionSearchSource.Click += new System.EventHandler(this.ActionSearchSource_Click);
			// 
			// navigateShowHistory
			// 
			this.navigateShowHistory.Index = 3;
			this.navigateShowHistory.Shortcut = System.Windows.Forms.Shortcut.CtrlH;
			this.navigateShowHistory.Text = "&View History...";
			this.navigateShowHistory.Click += new System.EventHandler(this.ShowHistory_Click);
			// 
			// actionRefreshGrid
			// 
			this.actionRefreshGrid.Index = 4;
			this.actionRefreshGrid.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
				this.actionRefreshGrid2,
				this.actionRefreshGrid5,
				this.actionRefreshGrid10,
				this.actionRefreshGrid1Min,
				this.actionRefreshGrid5Min});
			this.actionRefreshGrid.Text = "&Refresh Grid";
			// 
			// actionRefreshGrid2
			// 
			this.actionRefreshGrid2.Index = 0;
			this.actionRefreshGrid2.Tag = "2000";
			this.actionRefreshGrid2.Text = "Every &2 Seconds";
			this.actionRefreshGrid2.Click += new System.EventHandler(this.ActionRefreshGrid_Click);
			// 
			// actionRefreshGrid5
			// 
			this.actionRefreshGrid5.Index = 1;
			this.actionRefreshGrid5.Tag = "5000";
			this.actionRefreshGrid5.Text = "Every &5 Seconds";
			this.actionRefreshGrid5.Click += new System.EventHandler(this.ActionRefreshGrid_Click);
			// 
			// actionRefreshGrid10
			// 
			this.actionRefreshGrid10.Index = 2;
			this.actionRefreshGrid10.Tag = "10000";
			this.actionRefreshGrid10.Text = "Every &10 Seconds";
			this.actionRefreshGrid10.Click += new System.EventHandler(this.ActionRefreshGrid_Click);
			// 
			// actionRefreshGrid1Min
			// 
			this.actionRefreshGrid1Min.Index = 3;
			this.actionRefreshGrid1Min.Tag = "60000";
			this.actionRefreshGrid1Min.Text = "Every &Minute";
			this.actionRefreshGrid1Min.Click += new System.EventHandler(this.ActionRefreshGrid_Click);
			// 
			// actionRefreshGrid5Min
			// 
			this.actionRefreshGrid5Min.Index = 4;
			this.actionRefreshGrid5Min.Tag = "300000";
			this.actionRefreshGrid5Min.Text = "Every 5 M&inutes";
			this.actionRefreshGrid5Min.Click += new System.EventHandler(this.ActionRefreshGrid_Click);
			// 
			// menuItem16
			// 
			this.menuItem16.Index = 5;
			this.menuItem16.Text = "-";
			// 
			// actionTest
			// 
			this.actionTest.Index = 6;
			this.actionTest.Text = "&Test";
			this.actionTest.Click += new System.EventHandler(this.ActionTest_Click);
			// 
			// data
			// 
			this.data.Index = 5;
			this.data.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
				this.dataChangeView,
				this.menuItem1,
				this.dataFilter,
				this.dataAggregate,
				this.dataSum,
				this.dataMinMax,
				this.menuItem3,
				this.menuItem8,
				this.dataCreateCustomView,
				this.menuItem12,
				this.dataFixBadDataViews});
			this.data.Text = "&Data";
			// 
			// dataChangeView
			// 
			this.dataChangeView.Index = 0;
			this.dataChangeView.Shortcut = System.Windows.Forms.Shortcut.CtrlM;
			this.dataChangeView.Text = "&Modify DataView...";
			this.dataChangeView.Click += new System.EventHandler(this.DataChangeView_Click);
			// 
			// menuItem1
			// 
			this.menuItem1.Index = 1;
			this.menuItem1.Text = "-";
			// 
			// dataFilter
			// 
			this.dataFilter.Index = 2;
			this.dataFilter.Text = "&Filter...";
			this.dataFilter.Click += new System.EventHandler(this.ActionFilter_Click);
			// 
			// dataAggregate
			// 
			this.dataAggregate.Index = 3;
			this.dataAggregate.Text = "&Aggregate";
			this.dataAggregate.Click += new System.EventHandler(this.DataAggregate_Click);
			// 
			// dataSum
			// 
			this.dataSum.Index = 4;
			this.dataSum.Text = "&Sum";
			this.dataSum.Click += new System.EventHandler(this.DataSum_Click);
			// 
			// dataMinMax
			// 
			this.dataMinMax.Index = 5;
			this.dataMinMax.Text = "Min and Ma&x";
			this.dataMinMax.Click += new System.EventHandler(this.DataMinMax_Click);
			// 
			// menuItem3
			// 
			this.menuItem3.Index = 6;
			this.menuItem3.Text = "-";
			// 
			// menuItem8
			// 
			this.menuItem8.Index = 7;
			this.menuItem8.Text = "Manage &Lookups...";
			this.menuItem8.Click += new System.EventHandler(this.menuItem8_Click);
			// 
			// dataCreateCustomView
			// 
			this.dataCreateCustomView.Index = 8;
			this.dataCreateCustomView.Text = "&Create Custom View";
			this.dataCreateCustomView.Click += new System.EventHandler(this.DataCreateCustomView_Click);
			// 
			// menuItem12
			// 
			this.menuItem12.Index = 9;
			this.menuItem12.Text = "-";
			// 
			// dataFixBadDataViews
			// 
			this.dataFixBadDataViews.Index = 10;
			this.dataFixBadDataViews.Text = "Fix &Bad DataViews";
			this.dataFixBadDataViews.Click += new System.EventHandler(this.DataFixBadDataViews_Click);
			// 
			// Tools
			// 
			this.Tools.Index = 6;
			this.Tools.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
				this.toolsAdhocQueryWindow,
				this.toolsFieldSelector,
				this.menuItem10,
				this.toolsCliptoCommaList,
				this.toolsSetClipTemplate,
				this.menuItem11,
				this.toolsSqlTemplate,
				this.toolsCreatePortableDbViewSharp});
			this.Tools.Text = "&Tools";
			// 
			// toolsAdhocQueryWindow
			// 
			this.toolsAdhocQueryWindow.Index = 0;
			this.toolsAdhocQueryWindow.Shortcut = System.Windows.Forms.Shortcut.CtrlQ;
			this.toolsAdhocQueryWindow.Text = "Adhoc &Query Window";
			this.toolsAdhocQueryWindow.Click += new System.EventHandler(this.ToolsAdhocQueryWindow_Click);
			// 
			// toolsFieldSelector
			// 
			this.toolsFieldSelector.Index = 1;
			this.toolsFieldSelector.Text = "&Field Selector...";
			this.toolsFieldSelector.Click += new System.EventHandler(this.ToolsFieldSelector_Click);
			// 
			// menuItem10
			// 
			this.menuItem10.Index = 2;
			this.menuItem10.Text = "-";
			// 
			// toolsCliptoCommaList
			// 
			this.toolsCliptoCommaList.Index = 3;
			this.toolsCliptoCommaList.Text = "&Clipboard to Comma-List";
			this.toolsCliptoCommaList.Click += new System.EventHandler(this.ToolsCliptoCommaList_Click);
			// 
			// toolsSetClipTemplate
			// 
			this.toolsSetClipTemplate.Index = 4;
			this.toolsSetClipTemplate.Text = "Set Clip&board Template...";
			this.toolsSetClipTemplate.Click += new System.EventHandler(this.ToolsSetClipTemplate_Click);
			// 
			// menuItem11
			// 
			this.menuItem11.Index = 5;
			this.menuItem11.Text = "-";
			// 
			// toolsSqlTemplate
			// 
			this.toolsSqlTemplate.Index = 6;
			this.toolsSqlTemplate.Text = "SQL &Template Collection...";
			this.toolsSqlTemplate.Click += new System.EventHandler(this.ToolsSqlTemplate_Click);
			// 
			// toolsCreatePortableDbViewSharp
			// 
			this.toolsCreatePortableDbViewSharp.Index = 7;
			this.toolsCreatePortableDbViewSharp.Text = "Create &Portable DbViewSharp...";
			this.toolsCreatePortableDbViewSharp.Click += new System.EventHandler(this.ToolsCreatePortableDbViewSharp_Click);
			// 
			// menuOptions
			// 
			this.menuOptions.Index = 7;
			this.menuOptions.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
				this.optionsToggleFont,
				this.optionsTabbed,
				this.optionsFastFind});
			this.menuOptions.Text = "&Options";
			// 
			// optionsToggleFont
			// 
			this.optionsToggleFont.Index = 0;
			this.optionsToggleFont.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
				this.optionsFontDefault,
				this.optionsFontFixed,
				this.optionsFontUnicode});
			this.optionsToggleFont.Text = "F&ont";
			this.optionsToggleFont.Click += new System.EventHandler(this.OptionsToggleFont_Click);
			// 
			// optionsFontDefault
			// 
			this.optionsFontDefault.Checked = true;
			this.optionsFontDefault.Index = 0;
			this.optionsFontDefault.Text = "&Default";
			this.optionsFontDefault.Click += new System.EventHandler(this.optionsFont_Click);
			// 
			// optionsFontFixed
			// 
			this.optionsFontFixed.Index = 1;
			this.optionsFontFixed.Text = "&Fixed";
			this.optionsFontFixed.Click += new System.EventHandler(this.optionsFont_Click);
			// 
			// optionsFontUnicode
			// 
			this.optionsFontUnicode.Index = 2;
			this.optionsFontUnicode.Text = "&Unicode";
			this.optionsFontUnicode.Click += new System.EventHandler(this.optionsFont_Click);
			// 
			// optionsTabbed
			// 
			this.optionsTabbed.Index = 1;
			this.optionsTabbed.Text = "&Tabbed Windows";
			this.optionsTabbed.Click += new System.EventHandler(this.OptionsTabbed_Click);
			// 
			// optionsFastFind
			// 
			this.optionsFastFind.Index = 2;
			this.optionsFastFind.Text = "&Fast Find";
			this.optionsFastFind.Visible = false;
			this.optionsFastFind.Click += new System.EventHandler(this.OptionsFastFind_Click);
			// 
			// menuItem5
			// 
			this.menuItem5.Index = 8;
			this.menuItem5.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
				this.helpAbout,
				this.helpOpenUserGuide,
				this.helpContext,
				this.menuItem6,
				this.helpWhere});
			this.menuItem5.Text = "&Help";
			// 
			// helpAbout
			// 
			this.helpAbout.Index = 0;
			this.helpAbout.Text = "&About...";
			this.helpAbout.Click += new System.EventHandler(this.HelpAbout_Click);
			// 
			// helpOpenUserGuide
			// 
			this.helpOpenUserGuide.Index = 1;
			this.helpOpenUserGuide.Text = "Open &User Guide";
			this.helpOpenUserGuide.Click += new System.EventHandler(this.HelpOpenUserGuide_Click);
			// 
			// helpContext
			// 
			this.helpContext.Index = 2;
			this.helpContext.Text = "Show Conte&xt Menu Help";
			this.helpContext.Click += new System.EventHandler(this.HelpContext_Click);
			// 
			// menuItem6
			// 
			this.menuItem6.Index = 3;
			this.menuItem6.Text = "-";
			// 
			// helpWhere
			// 
			this.helpWhere.Index = 4;
			this.helpWhere.Text = "&Where is the Config File?";
			this.helpWhere.Click += new System.EventHandler(this.HelpWhere_Click);
			// 
			// btnGo
			// 
			this.btnGo.Location = new System.Drawing.Point(142, 28);
			this.btnGo.Name = "btnGo";
			this.btnGo.Size = new System.Drawing.Size(56, 20);
			this.btnGo.TabIndex = 3;
			this.btnGo.Text = "&Go";
			this.btnGo.Click += new System.EventHandler(this.Go_Click);
			// 
			// comboView
			// 
			this.comboView.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboView.Location = new System.Drawing.Point(200, 28);
			this.comboView.MaxDropDownItems = 15;
			this.comboView.Name = "comboView";
			this.comboView.Size = new System.Drawing.Size(236, 21);
			this.comboView.TabIndex = 4;
			this.comboView.SelectedIndexChanged += new System.EventHandler(this.ComboView_SelectedIndexChanged);
			this.comboView.SelectionChangeCommitted += new System.EventHandler(this.ComboView_SelectionChangeCommitted);
			// 
			// panel1
			// 
			this.panel1.BackColor = System.Drawing.SystemColors.ControlLight;
			this.panel1.Controls.Add(this.comboSearchPart);
			this.panel1.Controls.Add(this.toolBar1);
			this.panel1.Controls.Add(this.label1);
			this.panel1.Controls.Add(this.comboView);
			this.panel1.Controls.Add(this.btnGo);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(1168, 50);
			this.panel1.TabIndex = 5;
			// 
			// comboSearchPart
			// 
			this.comboSearchPart.BackColor = System.Drawing.SystemColors.Window;
			this.comboSearchPart.Location = new System.Drawing.Point(0, 28);
			this.comboSearchPart.MaxDropDownItems = 15;
			this.comboSearchPart.Name = "comboSearchPart";
			this.comboSearchPart.Size = new System.Drawing.Size(140, 21);
			this.comboSearchPart.TabIndex = 2;
			this.comboSearchPart.TextChanged += new System.EventHandler(this.comboSearchPart_TextChanged);
			this.comboSearchPart.KeyDown += new System.Windows.Forms.KeyEventHandler(this.comboSearchPart_KeyDown);
			// 
			// toolBar1
			// 
			this.toolBar1.Appearance = System.Windows.Forms.ToolBarAppearance.Flat;
			this.toolBar1.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
				this.tbBack,
				this.tbHistory,
				this.tbSep1,
				this.tbOpen,
				this.tbLaunch,
				this.tbSep2,
				this.tbClear,
				this.toolBarbtnGo,
				this.tbTable,
				this.tbView,
				this.tbProc,
				this.toolBarButton2,
				this.tbEditView,
				this.tbFilter,
				this.tbsep5,
				this.tbAggregate,
				this.tbSum,
				this.tbSep4,
				this.tbSearchSource,
				this.tbrAdhoc,
				this.tbFieldSelecter});
			this.toolBar1.ButtonSize = new System.Drawing.Size(16, 16);
			this.toolBar1.DropDownArrows = true;
			this.toolBar1.ImageList = this.tbarImages;
			this.toolBar1.Location = new System.Drawing.Point(0, 0);
			this.toolBar1.Name = "toolBar1";
			this.toolBar1.ShowToolTips = true;
			this.toolBar1.Size = new System.Drawing.Size(1168, 28);
			this.toolBar1.TabIndex = 0;
			this.toolBar1.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.ToolBar1_ButtonClick);
			// 
			// tbBack
			// 
			this.tbBack.DropDownMenu = this.menuHistory;
			this.tbBack.ImageIndex = 0;
			this.tbBack.Name = "tbBack";
			this.tbBack.Style = System.Windows.Forms.ToolBarButtonStyle.DropDownButton;
			this.tbBack.ToolTipText = "Navigate back";
			// 
			// menuHistory
			// 
			this.menuHistory.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
				this.menuItem4});
			this.menuHistory.Popup += new System.EventHandler(this.MenuHistory_Popup);
			// 
			// menuItem4
			// 
			this.menuItem4.Index = 0;
			this.menuItem4.Text = "";
			// 
			// tbHistory
			// 
			this.tbHistory.ImageIndex = 1;
			this.tbHistory.Name = "tbHistory";
			this.tbHistory.ToolTipText = "Show History";
			// 
			// tbSep1
			// 
			this.tbSep1.Name = "tbSep1";
			this.tbSep1.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// tbOpen
			// 
			this.tbOpen.ImageIndex = 2;
			this.tbOpen.Name = "tbOpen";
			this.tbOpen.ToolTipText = "Connect to a database";
			// 
			// tbLaunch
			// 
			this.tbLaunch.ImageIndex = 12;
			this.tbLaunch.Name = "tbLaunch";
			this.tbLaunch.ToolTipText = "Open a new tab";
			// 
			// tbSep2
			// 
			this.tbSep2.Name = "tbSep2";
			this.tbSep2.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// tbClear
			// 
			this.tbClear.ImageIndex = 3;
			this.tbClear.Name = "tbClear";
			this.tbClear.ToolTipText = "Clear search and reset results";
			// 
			// toolBarbtnGo
			// 
			this.toolBarbtnGo.Name = "toolBarbtnGo";
			this.toolBarbtnGo.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// tbTable
			// 
			this.tbTable.ImageIndex = 4;
			this.tbTable.Name = "tbTable";
			this.tbTable.ToolTipText = "Show Tables";
			// 
			// tbView
			// 
			this.tbView.ImageIndex = 5;
			this.tbView.Name = "tbView";
			this.tbView.ToolTipText = "Show Views";
			// 
			// tbProc
			// 
			this.tbProc.ImageIndex = 6;
			this.tbProc.Name = "tbProc";
			this.tbProc.ToolTipText = "Show Stored Procedures";
			// 
			// toolBarButton2
			// 
			this.toolBarButton2.Name = "toolBarButton2";
			this.toolBarButton2.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// tbEditView
			// 
			this.tbEditView.ImageIndex = 7;
			this.tbEditView.Name = "tbEditView";
			this.tbEditView.ToolTipText = "Change the current view";
			// 
			// tbFilter
			// 
			this.tbFilter.ImageIndex = 8;
			this.tbFilter.Name = "tbFilter";
			this.tbFilter.ToolTipText = "filter the data rows";
			// 
			// tbsep5
			// 
			this.tbsep5.Name = "tbsep5";
			this.tbsep5.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// tbAggregate
			// 
			this.tbAggregate.ImageIndex = 9;
			this.tbAggregate.Name = "tbAggregate";
			this.tbAggregate.ToolTipText = "Count data values";
			// 
			// tbSum
			// 
			this.tbSum.DropDownMenu = this.menuAggregateOps;
			this.tbSum.ImageIndex = 10;
			this.tbSum.Name = "tbSum";
			this.tbSum.Style = System.Windows.Forms.ToolBarButtonStyle.DropDownButton;
			this.tbSum.ToolTipText = "Count rows";
			// 
			// menuAggregateOps
			// 
			this.menuAggregateOps.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
				this.menuAggCount,
				this.menuAggRange,
				this.menuAggLongest,
				this.menuAggSum});
			// 
			// menuAggCount
			// 
			this.menuAggCount.Index = 0;
			this.menuAggCount.Text = "&Count";
			this.menuAggCount.Click += new System.EventHandler(this.MenuAggCount_Click);
			// 
			// menuAggRange
			// 
			this.menuAggRange.Index = 1;
			this.menuAggRange.Text = "&Min and Max";
			this.menuAggRange.Click += new System.EventHandler(this.MenuAggRange_Click);
			// 
			// menuAggLongest
			// 
			this.menuAggLongest.Index = 2;
			this.menuAggLongest.Text = "&Longest and Shortest";
			this.menuAggLongest.Click += new System.EventHandler(this.MenuAggLongest_Click);
			// 
			// menuAggSum
			// 
			this.menuAggSum.Index = 3;
			this.menuAggSum.Text = "&Sum and Average";
			this.menuAggSum.Click += new System.EventHandler(this.MenuAggSum_Click);
			// 
			// tbSep4
			// 
			this.tbSep4.Name = "tbSep4";
			this.tbSep4.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// tbSearchSource
			// 
			this.tbSearchSource.ImageIndex = 11;
			this.tbSearchSource.Name = "tbSearchSource";
			this.tbSearchSource.ToolTipText = "Search View or Stored procedure source";
			// 
			// tbrAdhoc
			// 
			this.tbrAdhoc.ImageIndex = 22;
			this.tbrAdhoc.Name = "tbrAdhoc";
			this.tbrAdhoc.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
			this.tbrAdhoc.ToolTipText = "Open Adhoc Query Window";
			// 
			// tbFieldSelecter
			// 
			this.tbFieldSelecter.ImageIndex = 13;
			this.tbFieldSelecter.Name = "tbFieldSelecter";
			this.tbFieldSelecter.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
			this.tbFieldSelecter.ToolTipText = "Show or hide the field selector panel.";
			// 
			// tbarImages
			// 
			this.tbarImages.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("tbarImages.ImageStream")));
			this.tbarImages.TransparentColor = System.Drawing.Color.Magenta;
			this.tbarImages.Images.SetKeyName(0, "back2.bmp");
			this.tbarImages.Images.SetKeyName(1, "history.bmp");
			this.tbarImages.Images.SetKeyName(2, "connect.bmp");
			this.tbarImages.Images.SetKeyName(3, "new.bmp");
			this.tbarImages.Images.SetKeyName(4, "Tabls.bmp");
			this.tbarImages.Images.SetKeyName(5, "Views.bmp");
			this.tbarImages.Images.SetKeyName(6, "sp.bmp");
			this.tbarImages.Images.SetKeyName(7, "changeview.bmp");
			this.tbarImages.Images.SetKeyName(8, "filter.bmp");
			this.tbarImages.Images.SetKeyName(9, "group2.bmp");
			this.tbarImages.Images.SetKeyName(10, "agg2.bmp");
			this.tbarImages.Images.SetKeyName(11, "searchSource2.bmp");
			this.tbarImages.Images.SetKeyName(12, "Launch.bmp");
			this.tbarImages.Images.SetKeyName(13, "FieldSelect.bmp");
			this.tbarImages.Images.SetKeyName(14, "close.bmp");
			this.tbarImages.Images.SetKeyName(15, "closeGrey.bmp");
			this.tbarImages.Images.SetKeyName(16, "run.bmp");
			this.tbarImages.Images.SetKeyName(17, "bigResults.bmp");
			this.tbarImages.Images.SetKeyName(18, "bigSource.bmp");
			this.tbarImages.Images.SetKeyName(19, "circleclose.bmp");
			this.tbarImages.Images.SetKeyName(20, "new.bmp");
			this.tbarImages.Images.SetKeyName(21, "new2.bmp");
			this.tbarImages.Images.SetKeyName(22, "Adhocquery.bmp");
			this.tbarImages.Images.SetKeyName(23, "stop.bmp");
			this.tbarImages.Images.SetKeyName(24, "excel.bmp");
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(368, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(1, 1);
			this.label1.TabIndex = 1;
			// 
			// menuAggGroup
			// 
			this.menuAggGroup.Index = -1;
			this.menuAggGroup.Text = "";
			// 
			// tbarIcons
			// 
			this.tbarIcons.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("tbarIcons.ImageStream")));
			this.tbarIcons.TransparentColor = System.Drawing.Color.Transparent;
			this.tbarIcons.Images.SetKeyName(0, "");
			this.tbarIcons.Images.SetKeyName(1, "");
			this.tbarIcons.Images.SetKeyName(2, "openconnect3.ico");
			this.tbarIcons.Images.SetKeyName(3, "");
			this.tbarIcons.Images.SetKeyName(4, "");
			this.tbarIcons.Images.SetKeyName(5, "");
			this.tbarIcons.Images.SetKeyName(6, "");
			this.tbarIcons.Images.SetKeyName(7, "");
			this.tbarIcons.Images.SetKeyName(8, "Filter.ico");
			this.tbarIcons.Images.SetKeyName(9, "");
			this.tbarIcons.Images.SetKeyName(10, "aggregate.ico");
			this.tbarIcons.Images.SetKeyName(11, "seekproc2.ico");
			this.tbarIcons.Images.SetKeyName(12, "Launch.bmp");
			// 
			// statusBar1
			// 
			this.statusBar1.Location = new System.Drawing.Point(0, 280);
			this.statusBar1.Name = "statusBar1";
			this.statusBar1.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
				this.fieldId,
				this.fieldDesc,
				this.fieldType,
				this.filterText,
				this.fastFindCount,
				this.spacer,
				this.operatingMode});
			this.statusBar1.ShowPanels = true;
			this.statusBar1.Size = new System.Drawing.Size(1168, 22);
			this.statusBar1.TabIndex = 7;
			this.statusBar1.PanelClick += new System.Windows.Forms.StatusBarPanelClickEventHandler(this.StatusBar1_PanelClick);
			// 
			// fieldId
			// 
			this.fieldId.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Contents;
			this.fieldId.Name = "fieldId";
			this.fieldId.Width = 10;
			// 
			// fieldDesc
			// 
			this.fieldDesc.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Contents;
			this.fieldDesc.Name = "fieldDesc";
			this.fieldDesc.Width = 10;
			// 
			// fieldType
			// 
			this.fieldType.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Contents;
			this.fieldType.Name = "fieldType";
			this.fieldType.Width = 10;
			// 
			// filterText
			// 
			this.filterText.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Contents;
			this.filterText.Name = "filterText";
			this.filterText.Width = 10;
			// 
			// fastFindCount
			// 
			this.fastFindCount.MinWidth = 60;
			this.fastFindCount.Name = "fastFindCount";
			this.fastFindCount.Width = 150;
			// 
			// spacer
			// 
			this.spacer.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
			this.spacer.Name = "spacer";
			this.spacer.Width = 861;
			// 
			// operatingMode
			// 
			this.operatingMode.Alignment = System.Windows.Forms.HorizontalAlignment.Right;
			this.operatingMode.Name = "operatingMode";
			// 
			// FieldPanel
			// 
			this.FieldPanel.BackColor = System.Drawing.SystemColors.Control;
			this.FieldPanel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.FieldPanel.Controls.Add(this.label2);
			this.FieldPanel.Controls.Add(this.textPrefix);
			this.FieldPanel.Controls.Add(this.checkprefix);
			this.FieldPanel.Controls.Add(this.labelFieldPanelHeader);
			this.FieldPanel.Controls.Add(this.btnCopyAllList);
			this.FieldPanel.Controls.Add(this.listFields);
			this.FieldPanel.Controls.Add(this.textTable);
			this.FieldPanel.Controls.Add(this.btnCopyAll);
			this.FieldPanel.Controls.Add(this.btnCopy);
			this.FieldPanel.Controls.Add(this.btnAll);
			this.FieldPanel.Controls.Add(this.btnClose);
			this.FieldPanel.Dock = System.Windows.Forms.DockStyle.Right;
			this.FieldPanel.Location = new System.Drawing.Point(833, 50);
			this.FieldPanel.Name = "FieldPanel";
			this.FieldPanel.Size = new System.Drawing.Size(335, 230);
			this.FieldPanel.TabIndex = 0;
			this.FieldPanel.Visible = false;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(251, 153);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(50, 13);
			this.label2.TabIndex = 10;
			this.label2.Text = "Use alias";
			// 
			// textPrefix
			// 
			this.textPrefix.Location = new System.Drawing.Point(251, 169);
			this.textPrefix.Name = "textPrefix";
			this.textPrefix.Size = new System.Drawing.Size(73, 20);
			this.textPrefix.TabIndex = 9;
			this.textPrefix.TextChanged += new System.EventHandler(this.textPrefix_TextChanged);
			// 
			// checkprefix
			// 
			this.checkprefix.AutoSize = true;
			this.checkprefix.Location = new System.Drawing.Point(251, 134);
			this.checkprefix.Name = "checkprefix";
			this.checkprefix.Size = new System.Drawing.Size(74, 17);
			this.checkprefix.TabIndex = 8;
			this.checkprefix.Text = "with &Prefix";
			this.checkprefix.UseVisualStyleBackColor = true;
			this.checkprefix.CheckedChanged += new System.EventHandler(this.checkprefix_CheckedChanged);
			// 
			// labelFieldPanelHeader
			// 
			this.labelFieldPanelHeader.AutoSize = true;
			this.labelFieldPanelHeader.Location = new System.Drawing.Point(9, 4);
			this.labelFieldPanelHeader.Name = "labelFieldPanelHeader";
			this.labelFieldPanelHeader.Size = new System.Drawing.Size(66, 13);
			this.labelFieldPanelHeader.TabIndex = 0;
			this.labelFieldPanelHeader.Text = "Field &List for:";
			// 
			// btnCopyAllList
			// 
			this.btnCopyAllList.Location = new System.Drawing.Point(251, 108);
			this.btnCopyAllList.Name = "btnCopyAllList";
			this.btnCopyAllList.Size = new System.Drawing.Size(75, 23);
			this.btnCopyAllList.TabIndex = 7;
			this.btnCopyAllList.Text = "Copy List";
			this.btnCopyAllList.UseVisualStyleBackColor = true;
			this.btnCopyAllList.Click += new System.EventHandler(this.btnCopyAllList_Click);
			// 
			// listFields
			// 
			this.listFields.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left)));
			this.listFields.FormattingEnabled = true;
			this.listFields.Location = new System.Drawing.Point(9, 47);
			this.listFields.Name = "listFields";
			this.listFields.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
			this.listFields.Size = new System.Drawing.Size(236, 134);
			this.listFields.TabIndex = 2;
			this.listFields.SelectedIndexChanged += new System.EventHandler(this.listFields_SelectedIndexChanged);
			this.listFields.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.listFields_KeyPress);
			this.listFields.MouseDown += new System.Windows.Forms.MouseEventHandler(this.listFields_MouseDown);
			// 
			// textTable
			// 
			this.textTable.BackColor = System.Drawing.SystemColors.Info;
			this.textTable.Enabled = false;
			this.textTable.Location = new System.Drawing.Point(9, 21);
			this.textTable.Name = "textTable";
			this.textTable.Size = new System.Drawing.Size(236, 20);
			this.textTable.TabIndex = 0;
			this.textTable.TabStop = false;
			this.textTable.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.textTable_MouseDoubleClick);
			// 
			// btnCopyAll
			// 
			this.btnCopyAll.Location = new System.Drawing.Point(251, 79);
			this.btnCopyAll.Name = "btnCopyAll";
			this.btnCopyAll.Size = new System.Drawing.Size(75, 23);
			this.btnCopyAll.TabIndex = 6;
			this.btnCopyAll.Text = "Copy &Block";
			this.btnCopyAll.UseVisualStyleBackColor = true;
			this.btnCopyAll.Click += new System.EventHandler(this.btnCopyAll_Click);
			// 
			// btnCopy
			// 
			this.btnCopy.Location = new System.Drawing.Point(251, 50);
			this.btnCopy.Name = "btnCopy";
			this.btnCopy.Size = new System.Drawing.Size(75, 23);
			this.btnCopy.TabIndex = 5;
			this.btnCopy.Text = "&Copy";
			this.btnCopy.UseVisualStyleBackColor = true;
			this.btnCopy.Click += new System.EventHandler(this.btnCopy_Click);
			// 
			// btnAll
			// 
			this.btnAll.Location = new System.Drawing.Point(251, 196);
			this.btnAll.Name = "btnAll";
			this.btnAll.Size = new System.Drawing.Size(75, 23);
			this.btnAll.TabIndex = 9;
			this.btnAll.Text = "&Restore";
			this.btnAll.UseVisualStyleBackColor = true;
			this.btnAll.Click += new System.EventHandler(this.btnAll_Click);
			// 
			// btnClose
			// 
			this.btnClose.Location = new System.Drawing.Point(251, 21);
			this.btnClose.Name = "btnClose";
			this.btnClose.Size = new System.Drawing.Size(75, 23);
			this.btnClose.TabIndex = 4;
			this.btnClose.Text = "Cl&ose";
			this.btnClose.UseVisualStyleBackColor = true;
			this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
			// 
			// timerConnecting
			// 
			this.timerConnecting.Interval = 1000;
			this.timerConnecting.Tick += new System.EventHandler(this.TimerConnecting_Tick);
			// 
			// grids
			// 
			this.grids.Controls.Add(this.GridSplitter);
			this.grids.Controls.Add(this.TabHost);
			this.grids.Dock = System.Windows.Forms.DockStyle.Fill;
			this.grids.Location = new System.Drawing.Point(0, 50);
			this.grids.Margin = new System.Windows.Forms.Padding(0);
			this.grids.Name = "grids";
			this.grids.Size = new System.Drawing.Size(833, 230);
			this.grids.TabIndex = 8;
			// 
			// GridSplitter
			// 
			this.GridSplitter.Dock = System.Windows.Forms.DockStyle.Fill;
			this.GridSplitter.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
			this.GridSplitter.Location = new System.Drawing.Point(0, 25);
			this.GridSplitter.Name = "GridSplitter";
			// 
			// GridSplitter.Panel1
			// 
			this.GridSplitter.Panel1.Controls.Add(this.gridHost);
			// 
			// GridSplitter.Panel2
			// 
			this.GridSplitter.Panel2.Controls.Add(this.adhocSplitter);
			this.GridSplitter.Panel2.Controls.Add(this.statusQuery);
			this.GridSplitter.Size = new System.Drawing.Size(833, 205);
			this.GridSplitter.SplitterDistance = 257;
			this.GridSplitter.TabIndex = 1;
			// 
			// gridHost
			// 
			this.gridHost.BackColor = System.Drawing.SystemColors.Desktop;
			this.gridHost.Dock = System.Windows.Forms.DockStyle.Fill;
			this.gridHost.Location = new System.Drawing.Point(0, 0);
			this.gridHost.Name = "gridHost";
			this.gridHost.Size = new System.Drawing.Size(257, 205);
			this.gridHost.TabIndex = 0;
			// 
			// adhocSplitter
			// 
			this.adhocSplitter.BackColor = System.Drawing.SystemColors.ControlLight;
			this.adhocSplitter.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.adhocSplitter.Dock = System.Windows.Forms.DockStyle.Fill;
			this.adhocSplitter.Location = new System.Drawing.Point(0, 0);
			this.adhocSplitter.Name = "adhocSplitter";
			this.adhocSplitter.Orientation = System.Windows.Forms.Orientation.Horizontal;
			// 
			// adhocSplitter.Panel1
			// 
			this.adhocSplitter.Panel1.Controls.Add(this.textCommands);
			this.adhocSplitter.Panel1.Controls.Add(this.toolStrip1);
			// 
			// adhocSplitter.Panel2
			// 
			this.adhocSplitter.Panel2.Controls.Add(this.AdhocResultPanel);
			this.adhocSplitter.Size = new System.Drawing.Size(572, 183);
			this.adhocSplitter.SplitterDistance = 69;
			this.adhocSplitter.TabIndex = 4;
			// 
			// textCommands
			// 
			this.textCommands.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.textCommands.Dock = System.Windows.Forms.DockStyle.Fill;
			this.textCommands.Font = new System.Drawing.Font("Lucida Console", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.textCommands.Location = new System.Drawing.Point(0, 29);
			this.textCommands.Name = "textCommands";
			this.textCommands.Size = new System.Drawing.Size(570, 38);
			this.textCommands.TabIndex = 1;
			this.textCommands.Text = "";
			this.textCommands.Enter += new System.EventHandler(this.textCommands_Enter);
			this.textCommands.KeyDown += new System.Windows.Forms.KeyEventHandler(this.textCommands_KeyDown);
			this.textCommands.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textCommands_KeyPress);
			this.textCommands.KeyUp += new System.Windows.Forms.KeyEventHandler(this.textCommands_KeyUp);
			this.textCommands.Leave += new System.EventHandler(this.textCommands_Leave);
			// 
			// toolStrip1
			// 
			this.toolStrip1.Appearance = System.Windows.Forms.ToolBarAppearance.Flat;
			this.toolStrip1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.toolStrip1.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
				this.tbAdhocClose,
				this.tbAdhocSep1,
				this.tbAdhocExecute,
				this.tbAdhocSep2,
				this.tbAdhocClear,
				this.tbAdhocSep3,
				this.tbAdhocBigResults,
				this.tbAdhocBigQuery,
				this.tbAdhocSep4,
				this.tbAdhocExportExcel});
			this.toolStrip1.ButtonSize = new System.Drawing.Size(16, 16);
			this.toolStrip1.DropDownArrows = true;
			this.toolStrip1.ImageList = this.tbarImages;
			this.toolStrip1.Location = new System.Drawing.Point(0, 0);
			this.toolStrip1.Name = "toolStrip1";
			this.toolStrip1.ShowToolTips = true;
			this.toolStrip1.Size = new System.Drawing.Size(570, 29);
			this.toolStrip1.TabIndex = 2;
			this.toolStrip1.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBar_ButtonClick);
			// 
			// tbAdhocClose
			// 
			this.tbAdhocClose.ImageIndex = 19;
			this.tbAdhocClose.Name = "tbAdhocClose";
			this.tbAdhocClose.ToolTipText = "Close the ad-hoc window";
			// 
			// tbAdhocSep1
			// 
			this.tbAdhocSep1.Name = "tbAdhocSep1";
			this.tbAdhocSep1.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// tbAdhocExecute
			// 
			this.tbAdhocExecute.ImageIndex = 16;
			this.tbAdhocExecute.Name = "tbAdhocExecute";
			this.tbAdhocExecute.ToolTipText = "Execute the query";
			// 
			// tbAdhocSep2
			// 
			this.tbAdhocSep2.Name = "tbAdhocSep2";
			this.tbAdhocSep2.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// tbAdhocClear
			// 
			this.tbAdhocClear.ImageIndex = 21;
			this.tbAdhocClear.Name = "tbAdhocClear";
			this.tbAdhocClear.ToolTipText = "Clear query window";
			// 
			// tbAdhocSep3
			// 
			this.tbAdhocSep3.Name = "tbAdhocSep3";
			this.tbAdhocSep3.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// tbAdhocBigResults
			// 
			this.tbAdhocBigResults.ImageIndex = 17;
			this.tbAdhocBigResults.Name = "tbAdhocBigResults";
			this.tbAdhocBigResults.ToolTipText = "Enlarge results pane";
			// 
			// tbAdhocBigQuery
			// 
			this.tbAdhocBigQuery.ImageIndex = 18;
			this.tbAdhocBigQuery.Name = "tbAdhocBigQuery";
			this.tbAdhocBigQuery.ToolTipText = "Enlarge the query source pane";
			// 
			// tbAdhocSep4
			// 
			this.tbAdhocSep4.Name = "tbAdhocSep4";
			this.tbAdhocSep4.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// tbAdhocExportExcel
			// 
			this.tbAdhocExportExcel.ImageIndex = 24;
			this.tbAdhocExportExcel.Name = "tbAdhocExportExcel";
			this.tbAdhocExportExcel.ToolTipText = "Export Grid to Excel";
			// 
			// AdhocResultPanel
			// 
			this.AdhocResultPanel.Controls.Add(this.tabPageMessages);
			this.AdhocResultPanel.Controls.Add(this.tabPageResults);
			this.AdhocResultPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.AdhocResultPanel.Location = new System.Drawing.Point(0, 0);
			this.AdhocResultPanel.Margin = new System.Windows.Forms.Padding(1);
			this.AdhocResultPanel.Name = "AdhocResultPanel";
			this.AdhocResultPanel.SelectedIndex = 0;
			this.AdhocResultPanel.Size = new System.Drawing.Size(570, 108);
			this.AdhocResultPanel.TabIndex = 1;
			// 
			// tabPageMessages
			// 
			this.tabPageMessages.Controls.Add(this.textMessages);
			this.tabPageMessages.Location = new System.Drawing.Point(4, 22);
			this.tabPageMessages.Name = "tabPageMessages";
			this.tabPageMessages.Padding = new System.Windows.Forms.Padding(3);
			this.tabPageMessages.Size = new System.Drawing.Size(562, 82);
			this.tabPageMessages.TabIndex = 0;
			this.tabPageMessages.Text = "Messages";
			this.tabPageMessages.UseVisualStyleBackColor = true;
			// 
			// textMessages
			// 
			this.textMessages.Dock = System.Windows.Forms.DockStyle.Fill;
			this.textMessages.Location = new System.Drawing.Point(3, 3);
			this.textMessages.Margin = new System.Windows.Forms.Padding(1);
			this.textMessages.Name = "textMessages";
			this.textMessages.Size = new System.Drawing.Size(556, 76);
			this.textMessages.TabIndex = 0;
			this.textMessages.Text = "";
			// 
			// tabPageResults
			// 
			this.tabPageResults.Controls.Add(this.dgResults);
			this.tabPageResults.Location = new System.Drawing.Point(4, 22);
			this.tabPageResults.Name = "tabPageResults";
			this.tabPageResults.Padding = new System.Windows.Forms.Padding(3);
			this.tabPageResults.Size = new System.Drawing.Size(562, 95);
			this.tabPageResults.TabIndex = 1;
			this.tabPageResults.Text = "Results";
			this.tabPageResults.UseVisualStyleBackColor = true;
			// 
			// statusQuery
			// 
			this.statusQuery.GripStyle = System.Windows.Forms.ToolStripGripStyle.Visible;
			this.statusQuery.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.toolStripStatusMessage,
				this.toolStripStatusWarning});
			this.statusQuery.Location = new System.Drawing.Point(0, 183);
			this.statusQuery.Name = "statusQuery";
			this.statusQuery.Size = new System.Drawing.Size(572, 22);
			this.statusQuery.SizingGrip = false;
			this.statusQuery.TabIndex = 3;
			// 
			// toolStripStatusMessage
			// 
			this.toolStripStatusMessage.Name = "toolStripStatusMessage";
			this.toolStripStatusMessage.Size = new System.Drawing.Size(0, 17);
			// 
			// toolStripStatusWarning
			// 
			this.toolStripStatusWarning.ForeColor = System.Drawing.Color.Red;
			this.toolStripStatusWarning.Name = "toolStripStatusWarning";
			this.toolStripStatusWarning.Size = new System.Drawing.Size(512, 17);
			this.toolStripStatusWarning.Text = "Warning: this window is not designed to handle large data sets and queries cannot be cancelled.";
			// 
			// TabHost
			// 
			this.TabHost.BackColor = System.Drawing.SystemColors.Desktop;
			this.TabHost.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
			this.TabHost.Location = new System.Drawing.Point(0, 0);
			this.TabHost.Name = "TabHost";
			this.TabHost.Padding = new System.Windows.Forms.Padding(0);
			this.TabHost.Size = new System.Drawing.Size(833, 25);
			this.TabHost.TabIndex = 0;
			// 
			// imageList1
			// 
			this.imageList1.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
			this.imageList1.ImageSize = new System.Drawing.Size(16, 16);
			this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// timerRefresh
			// 
			this.timerRefresh.Tick += new System.EventHandler(this.timerRefresh_Tick);
			// 
			// dgResults
			// 
			this.dgResults.AllowUserToAddRows = false;
			this.dgResults.AllowUserToDeleteRows = false;
			this.dgResults.AllowUserToResizeRows = false;
			this.dgResults.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.AllCells;
			this.dgResults.AutoSizeMaximumWidth = 700;
			this.dgResults.BackgroundColor = System.Drawing.SystemColors.Desktop;
			this.dgResults.BigTableCellCount = 30000;
			this.dgResults.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.dgResults.Dock = System.Windows.Forms.DockStyle.Fill;
			this.dgResults.GridColor = System.Drawing.SystemColors.ControlLight;
			this.dgResults.Location = new System.Drawing.Point(3, 3);
			this.dgResults.Name = "dgResults";
			this.dgResults.ReadOnly = true;
			this.dgResults.RowHeadersWidth = 32;
			this.dgResults.RowTemplate.Height = 18;
			this.dgResults.Size = new System.Drawing.Size(556, 89);
			this.dgResults.TabIndex = 0;
			this.dgResults.DataError += new System.Windows.Forms.DataGridViewDataErrorEventHandler(this.Results_DataError);
			this.dgResults.MouseDown += new System.Windows.Forms.MouseEventHandler(this.dgResults_MouseDown);
			// 
			// MainForm
			// 
			this.AcceptButton = this.btnGo;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.SystemColors.Window;
			this.ClientSize = new System.Drawing.Size(1168, 302);
			this.Controls.Add(this.grids);
			this.Controls.Add(this.FieldPanel);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.statusBar1);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Menu = this.mainMenu;
			this.Name = "MainForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "DbViewSharp";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnClose);
			this.Load += new System.EventHandler(this.MainForm_Load);
			this.Shown += new System.EventHandler(this.MainFrame_Shown);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.MainForm_KeyDown);
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.fieldId)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.fieldDesc)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.fieldType)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.filterText)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.fastFindCount)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.spacer)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.operatingMode)).EndInit();
			this.FieldPanel.ResumeLayout(false);
			this.FieldPanel.PerformLayout();
			this.grids.ResumeLayout(false);
			this.grids.PerformLayout();
			this.GridSplitter.Panel1.ResumeLayout(false);
			this.GridSplitter.Panel2.ResumeLayout(false);
			this.GridSplitter.Panel2.PerformLayout();
			this.GridSplitter.ResumeLayout(false);
			this.adhocSplitter.Panel1.ResumeLayout(false);
			this.adhocSplitter.Panel1.PerformLayout();
			this.adhocSplitter.Panel2.ResumeLayout(false);
			this.adhocSplitter.ResumeLayout(false);
			this.AdhocResultPanel.ResumeLayout(false);
			this.tabPageMessages.ResumeLayout(false);
			this.tabPageResults.ResumeLayout(false);
			this.statusQuery.ResumeLayout(false);
			this.statusQuery.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.dgResults)).EndInit();
			this.ResumeLayout(false);
		}
		#endregion Windows Form Designer generated code
		
		/// <summary>
		/// Builds the controls, the field selector presenter, the tab collection and the shared
		/// grid, then applies the saved tab and fast-find modes and prunes the recent list. No
		/// MainPresenter exists yet, so nothing called from here may use currentPresenter.
		/// </summary>
		public MainForm(string initialConnectionTag)
		{
			InitializeComponent();
			
			fieldSelectorPresenter = new FieldSelectorPresenter();
			// The field selector presenter reports back through the IFieldSelecterView methods of
			// this form.
			fieldSelectorPresenter.AttachView(this);
			
			//is a ToolStrip with the real tabs in it
			TabHost.BackColor = Color.Black;
			tabs = new TabCollection(TabHost);
			// Images 14 and 15 of the toolbar image list serve as the tab close buttons.
			tabs.SetTabCloseImages(tbarImages.Images[14], tbarImages.Images[15]);
			// A provisional mode; SetInitialTabMode below replaces it with the saved one.
			tabs.SetVisibilityMode(TabCollection.Visibility.one);
			tabs.SetObserver(this);
			
			// One grid for all tabs; its event handlers are attached in MakeNewGridView.
			currentGrid = MakeNewGridView();
			gridHost.Controls.Add(currentGrid);
			
			SetInitialTabMode();
			SetInitialFastFindMode();
			this.initialConnectionTag = initialConnectionTag;
			InitialiseMostRecentUsed();
		}
		
		void SetInitialTabMode()
		{
			#region Init ui tab control mode
			// The setting must equal an enum name exactly, for example "super"; a missing or
			// unmatched value leaves currentTabMode at standard.
			string tabMode = SettingsMgr.Instance.GetValue(ConfigDoc.CFGELM_NS_UI, "Tabmode");
			foreach (TabMode m in Enum.GetValues(typeof(TabMode)))
			{
				if (m.ToString() == tabMode)
				{
					currentTabMode = m;
				}
			}
			// Applied even when the mode is unchanged, so the Launch button, the tab visibility
			// and the Tabbed Windows check mark all agree with the mode.
			OnUpdateTabMode();
			#endregion Init ui tab control mode
		}
		
		void SetInitialFastFindMode()
		{
			#region Init ui fastfind mode
			string fastfind = SettingsMgr.Instance.GetValue(ConfigDoc.CFGELM_NS_UI, "FastFind");
			if (!string.IsNullOrEmpty(fastfind))
			{
				// Only the first character counts, without regard to case: "yes" or "Y" turns fast
				// find on, any other non-empty value turns it off, and an empty setting leaves it
				// off.
				FastFindActivated = fastfind.ToUpper()[0] == 'Y';
			}
			OnUpdateFastFind();
			#endregion Init ui fastfind mode
		}
		
		void InitialiseMostRecentUsed()
		{
			#region Most Recently Used
			// Recent list with room for 8 entries, stored under a registry key and bound to the
			// File, Recent Files item; choosing an entry calls OnMenuFileMru.
			mruMenu = new MruMenuInline(fileMru, OnMenuFileMru,
			                            string.Format(@"{0}\MRU", @"SOFTWARE\DbView"),
			                            8);
			
			MruMenu ml = mruMenu;
			ConnectionListMgr clManager = ConnectionListMgr.Instance;
			// Walks from the last entry down to the first, so removing an entry does not shift the
			// positions still to be visited.
			for(int i = ml.NumEntries-1 ; i >= 0 ; --i)
			{
				string label = ml.GetFileAt(i);
				try
				{
					ConnectionInfo mostRecentConnection = clManager.GetConnectionInfo(label);
					// Labels the connection list no longer knows, whether it returns null or
					// throws, are dropped from the menu.
					if (mostRecentConnection == null)
					{
						mruMenu.RemoveFile(label);
					}
				}
				catch (DbViewApplicationException)
				{
					mruMenu.RemoveFile(label);
				}
			}
			#endregion
		}
		
		void InitialiseConnectionfromMRU(MruMenu mruMenu)
		{
			// The connection list's last used connection wins; the top recent entry is used only
			// when there is none.
			ConnectionInfo lastUsed = currentPresenter.Model.ConnectionList.GetLastUsedConnection();
			if (lastUsed != null)
			{
				currentPresenter.Model.SetConnection( lastUsed );
			}
			else if (mruMenu.NumEntries > 0)
			{
				string label = mruMenu.GetFileAt(0);
				try
				{
					// A failed lookup leaves the model without a connection, and
					// MakeInitialConnection then works from that.
					lastUsed = currentPresenter.Model.ConnectionList.GetConnectionInfo(label);
					currentPresenter.Model.SetConnection( lastUsed );
				}
				catch (DbViewApplicationException)
				{
					// fail silently as its your MRU anyway
				}
			}
		}
		
		#region Support called by Presenter for responding to model updates
		
		public void Shutdown()
		{
			// Goes through Close, so both FormClosing handlers run and the presenter can still
			// veto.
			Close();
		}
		
		public void DataFetchStarted()
		{
			// The first tick comes after one second, and TimerConnecting_Tick then shortens the
			// interval to 200 ms for the flashing.
			timerConnecting.Interval = 1000;
			timerConnecting.Start();
			// While a fetch runs the Go button reads Cancel; Go_Click tells the two roles apart by
			// the timer.
			btnGo.Text = "&Cancel";
		}
		
		public void DataFetchFinished(bool completedOk)
		{
			timerConnecting.Stop();
			// Any option other than 1 restores the search box colour left by the flashing.
			ColourChange(0);
			btnGo.Text = "&Go";
			
			if (!completedOk)
			{
				// After a failed fetch the placeholder tab of a connection that never succeeded is
				// removed.
				CheckCloseInvalidTab();
			}
		}
		
		/// <summary>
		/// Always checks that the current tab isn't a blank 'new' tab when closing a connection error
		/// </summary>
		void CheckCloseInvalidTab()
		{
			// the current tab
			if (tabs.ActiveTab == null)
			{
				return;
			}
			string tabName = tabs.ActiveTab.Text;
			// Case-insensitive match on "NEW", the caption ConfigureNewTab gives a tab until
			// UpdateGui renames it.
			if (tabName.ToUpper() == "NEW")
			{
				tabs.RemoveTab(tabs.ActiveTab);
			}
		}
		
		/// <summary>
		/// Shows a fetched table in the shared grid and restores the row position. TabActivated
		/// also calls it with a saved table when a tab is reactivated.
		/// </summary>
		public void ResetGrid(DataTable table, bool isReadOnly, int rowIndex)
		{
			CheckCreateTab(currentPresenter);
			// While auto-refresh is on and the new table has the same columns as the old one, both
			// go to DataTableHelpers.CompareData before rebinding.
			if (IsRefreshActivated())
			{
				DataTable oldTable = currentGrid.GridDataTable;
				if (oldTable != null && DataTableHelpers.HasMatchingColumns(table, oldTable))
				{
					DataTableHelpers.CompareData(table, oldTable);
				}
			}
			
			// The grid gets the table editable exactly when isReadOnly is false.
			currentGrid.BindDataTable(table, !isReadOnly);
			currentGrid.DecorateTable(true, true);
			bool isTableEditable = currentPresenter.Model.DataSource.IsDevelopmentDatabase;
			// Edit mode is switched off after every rebind, which also clears the Edit Mode check
			// mark.
			SetEditMode(false);
			// A row index of 0 or less leaves the position the grid chose. A larger one is capped
			// at the last row: index 50 with 20 rows moves to row 19.
			if (rowIndex > 0 && currentGrid.Rows.Count > 0)
			{
				rowIndex = rowIndex >= currentGrid.Rows.Count ? currentGrid.Rows.Count - 1 : rowIndex;
				currentGrid.CurrentCell = currentGrid.Rows[rowIndex].Cells[0];
				// Scrolls only when the restored row is off screen.
				if (!currentGrid.Rows[rowIndex].Displayed)
				{
					currentGrid.FirstDisplayedScrollingRowIndex = rowIndex;
				}
			}
		} 
		
		private void CheckCreateTab(MainPresenter m_CurrentPresenter)
		{
			// A presenter that reaches ResetGrid without a tab gets one here, with its connection
			// as the data; tabs made by ConfigureNewTab already exist.
			if (tabs.FindUserData(currentPresenter) == null)
			{
				string connectionTag = "HI";
				string data = currentPresenter.Model.CurrentConnection;
				tabs.AddTab(connectionTag, data, currentPresenter, true);
			}
		}
		
		public void ApplySearchFilter(string searchText)
		{
			currentGrid.ApplyFilter(searchText);
		}
		
		public void DetachSearchListControl()
		{
			// Unbinding first lets the presenter replace the list it bound.
			comboSearchPart.DataSource = null;
		}
		
		public void AttachSearchListControl(List<string> theList, string text)
		{
			ComboBox c = comboSearchPart;
			c.DataSource = theList;
			// The text is set after the list is bound, because binding a list selects its first
			// item and changes the combo's text.
			c.Text = text;
		}
		
		public void DetachViewListControl()
		{
			comboView.DataSource = null;
		}
		
		public void AttachViewListControl(List<string> theList)
		{
			ComboBox c = comboView;
			c.DataSource = theList;
			// No view appears selected until ShowViewName picks one.
			c.SelectedIndex = -1;
		}
		
		public void ShowViewName(string viewName)
		{
			ComboBox c = comboView;
			// A name not in the list clears the selection instead of showing a stale view.
			if (c.Items.Contains(viewName))
			{
				c.SelectedItem = viewName;
				return;
			}
			
			c.SelectedIndex = -1;
		}
		
		public void ResetSearchFilter(string searchText)
		{
			comboSearchPart.Text = searchText;
		}
		
		/// <summary>
		/// Wraps non-empty ad hoc text in a block comment when the connection changes, so a query
		/// written for one database is not run against another by accident.
		/// </summary>
		public void OnNewConnection(ConnectionInfo ci)
		{
			string textCommandsText = textCommands.Text.Trim();
			if (textCommandsText.Length > 0)
			{
				// don't zap comments that we have deliberately stashed
				if (textCommandsText.StartsWith("/*") &&
				    textCommandsText.EndsWith("*/")
				   )
				{
					return;
				}
				
				const string deComment = "/*\r\n\tCommented out for safety on chnage of connection\r\n\r\n{0}\r\n*/";
				textCommands.Text = string.Format(deComment, this.textCommands.Text);
				currentPresenter.AdHocCommandTextChanged(textCommands.Text);
			}
		}
		
		/// <summary>
		/// Refreshes the whole window after the presenter has run a command: driver menus, status
		/// panels, window and tab titles, recent list, menu and toolbar states, and the field
		/// selector.
		/// </summary>
		public void UpdateGui(ConnectionInfo ci, Commands.Cmnd command, string tableName, ViewDefinition currentView)
		{
			// Custom menus and driver-dependent items are rebuilt only when the driver changes.
			if (ci.Driver != currentDriverName)
			{
				OnChangeDriver(ci);
				currentDriverName = ci.Driver;
			}
			
			// For server "srv" and database "sales" the panel reads "srv.sales".
			this.statusBar1.Panels[0].Text = String.Format("{0}.{1}", ci.Server, ci.Database);
			this.statusBar1.Panels[1].Text = currentView.Name;
			
			// Only table data has a filter. The text "Filter: [ x ]" is the form whose length
			// OnPanelClick measures.
			string filterString = (command == Commands.Cmnd.TableData)
				? string.Format("Filter: [ {0} ]", currentView.FilterClause)
				: "";
			this.statusBar1.Panels[3].Text = filterString;
			UpdateStatusBarFastFindCount();
			
			operatingMode.Text = DbView.Resources.ConfigDoc.Instance.PortableMode ? "Portable Mode" : "";
			
			DataRow currentRow;
			// -1 (no selected row) makes UpdateRowPos show the row count alone.
			int rowPos = currentGrid.GetSelectedRow(out currentRow);
			UpdateRowPos(rowPos);
			
			SetWindowTitle(ci.Name);
			SetTabTitle(string.Format("[ {0} ] < {1} >", ci.Name, currentView.Name));
			
			// The connection moves to the top of the recent list on every update.
			mruMenu.AddFile(ci.Name, ci.Name);
			
			SetMenuStates(command);
			SetToolBarStates(command);
			SetFieldSelectorWindowState(command);
			
			currentGrid.Focus();
		}
		
		private void UpdateStatusBarFastFindCount()
		{
			string report = "";
			// A count is shown only while fast find is on and the search box has text; zero
			// matches leaves the panel blank.
			bool isSearchAllowed = FastFindActivated && this.FilterText.Length > 0;
			if (isSearchAllowed)
			{
				int count = currentGrid.CountMarked();
				if (count > 0)
				{
					// For example "Found: 3 matches for abc".
					report = string.Format("Found: {0} matches for {1}", count, FilterText);
				}
			}
			this.statusBar1.Panels[4].Text = report;
		}
		
		public void UpdatePopup(CustomMenuItem customMenu)
		{
			// The grid's popup is rebuilt from scratch from the driver's menu tree.
			this.currentGrid.ContextMenu = new ContextMenu();
			AddPopupMenuItems(this.currentGrid.ContextMenu, customMenu);
		}
		
		/// <summary>
		/// Items of type menu get a submenu through the MenuItem overload below. Every item carries
		/// its CustomMenuItem in Tag, which DoCustomItem, PreDisplayContextMenu and
		/// ShowRowIndependentContextMenu read back.
		/// </summary>
		private void AddPopupMenuItems(ContextMenu menu, DbViewDriver.CustomMenuItem customMenu)
		{
			foreach (DbViewDriver.CustomMenuItem cmi in customMenu.Items)
			{
				switch (cmi.Type)
				{
					case DbViewDriver.CustomMenuItem.ItemType.separator:
						menu.MenuItems.Add(new MenuItem("-"));
						break;
					case DbViewDriver.CustomMenuItem.ItemType.item:
						MenuItem m1 = new MenuItem(cmi.Name, CustomMenuItem_Click);
						m1.Tag = cmi;
						menu.MenuItems.Add(m1);
						break;
					case DbViewDriver.CustomMenuItem.ItemType.menu:
						MenuItem m2 = new MenuItem(cmi.Name, CustomMenuItem_Click);
						m2.Tag = cmi;
						menu.MenuItems.Add(m2);
						AddPopupMenuItems(m2, cmi);
						break;
				}
			}
		}
		
		/// <summary>
		/// Same walk for submenus, recursing for as many levels as the tree has.
		/// </summary>
		private void AddPopupMenuItems(MenuItem menu, DbViewDriver.CustomMenuItem customMenu)
		{
			foreach (DbViewDriver.CustomMenuItem cmi in customMenu.Items)
			{
				switch (cmi.Type)
				{
					case DbViewDriver.CustomMenuItem.ItemType.separator:
						menu.MenuItems.Add(new MenuItem("-"));
						break;
					case DbViewDriver.CustomMenuItem.ItemType.item:
						MenuItem m1 = new MenuItem(cmi.Name, CustomMenuItem_Click);
						m1.Tag = cmi;
						menu.MenuItems.Add(m1);
						break;
					case DbViewDriver.CustomMenuItem.ItemType.menu:
						MenuItem m2 = new MenuItem(cmi.Name, CustomMenuItem_Click);
						m2.Tag = cmi;
						menu.MenuItems.Add(m2);
						AddPopupMenuItems(m2, cmi);
						break;
				}
			}
		}
		
		public void ShowSource(string objectName, string theSource, string searchTerm)
		{
			// When the ad hoc pane is open and empty, the source goes into the editor and the
			// presenter is told of the new text.
			if (IsAdhocShown && textCommands.Text.Length == 0)
			{
				textCommands.Text = theSource;
				currentPresenter.AdHocCommandTextChanged(theSource);
				return;
			}
			// In every other case the source opens in a separate, non-modal window.
			new SourceForm2(objectName, theSource, searchTerm).Show();
		}
		
		public bool ShowViewEditDialog(Model model, ViewDefinition viewDef)
		{
			// Each dialog method shows a modal form, disposes it afterwards and returns true only
			// for OK.
			using (ViewEditForm ve = new ViewEditForm(viewDef, model)) {
				return ve.ShowDialog() == DialogResult.OK;
			}
		}
		
		public bool ShowConnectionDialog(Model model)
		{
			// The driver owns the connection dialog.
			return model.DataSource.ConfigureConnection(model);
		}
		
		public bool ShowDriverDialog(Model model)
		{
			using (SelectDriverForm sd = new SelectDriverForm(model)) {
				return sd.ShowDialog() == DialogResult.OK;
			}
		}
		
		public bool ShowViewFilterForm(ViewDefinition currentView, string fieldName, string fieldValue)
		{
			using (var viewFilter = new ViewFilterForm(currentView, fieldName, fieldValue)) {
				return viewFilter.ShowDialog() == DialogResult.OK;
			}
		}
		
		public bool ShowSourceSearchDialog(SearchSourceParams dialogParams)
		{
			using (var sourceSearch = new SearchSourceForm(dialogParams)) {
				return sourceSearch.ShowDialog() == DialogResult.OK;
			}
		}
		
		public bool ShowImportDialog(IDatabaseExportSource DbDriver, string tableName, string fileName)
		{
			using (var csvImport = new ImportCsvForm(DbDriver, tableName, fileName)) {
				return csvImport.ShowDialog() == DialogResult.OK;
			}
		}
		
		public bool ShowExportDialog(IDatabaseExportSource DbDriver, string tableName, string fileName, ViewDefinition viewDef)
		{
			using (var csvExport = new ExportCsvForm(DbDriver, tableName, fileName, viewDef)) {
				return csvExport.ShowDialog() == DialogResult.OK;
			}
		}
		#endregion Support called by Presenter for responding to model updates
		
		#region Supporting Methods subsequently calling the presenter
		
		#region Helper methods
		private void toolsAdhocQueryWindow_Toggle()
		{
			// The pane is hidden directly; opening it goes through the presenter, which calls
			// ShowAdhocQueryWindow.
			if (IsAdhocShown) {
				HideAdhoc();
			}
			else {
				currentPresenter.UserRequestedAdhocQueryWindow();
			}
		}
		
		public void ShowAdhocQueryWindow(ConnectionInfo ci, DbViewDriver.IDataSource dataSource)
		{
			bool useNewForm = false;
			if (useNewForm) {
				var frm = new AdhocQueryWindow(ci, dataSource);
				frm.Show();
			}
			else {
				ShowAdhoc(true);
				// When the grid's data is narrower than half the form, the splitter moves to the
				// grid's width and the pane gets the rest: a 300 px grid on a 1000 px form puts
				// the splitter at 300.
				int dgWidth = currentGrid.DataGridWidth;
				if (dgWidth < this.Width/2)
				{
					GridSplitter.SplitterDistance = dgWidth;
				}
			}
		}
		
		/// <summary>
		/// Presents a message to the user and returns their preference.
		/// </summary>
		/// <param name="question">The message to put to the user.</param>
		/// <param name="cancelOptionIsAvailable">Indicates whether to include a cancel option.</param>
		/// <returns>-1 indicates Cancel, 0 indicates No, +1 indicates Yes</returns>
		public int AskUser(string question, string caption, bool cancelOptionIsAvailable)
		{
			// Maps Yes to 1 and No to 0; any other result, such as Cancel, maps to -1.
			MessageBoxButtons btns = cancelOptionIsAvailable
				? MessageBoxButtons.YesNoCancel
				: MessageBoxButtons.YesNo;
			
			DialogResult response;
			// The box is shown inside a CenterWinDialog scope, which is disposed as soon as the
			// box closes.
			using (new CenterWinDialog(this)) {
				response = MessageBox.Show(this, question, caption, btns, MessageBoxIcon.Question);
			}
			
			switch (response)
			{
				case DialogResult.No: return 0;
				case DialogResult.Yes: return 1;
				default: return -1;
			}
		}
		
		public void InformUser(string message, string caption, bool isError)
		{
			MessageBoxIcon icon = isError ? MessageBoxIcon.Exclamation : MessageBoxIcon.Information;
			using (new CenterWinDialog(this)) {
				MessageBox.Show(this, message, caption, MessageBoxButtons.OK,  icon);
			}
		}
		
		public void SetEditMode(bool editable)
		{
			// The grid may refuse the change; the check mark follows the state the grid reports.
			editable = currentGrid.SetModifiable(editable);
			menuEditEdit.Checked = editable;
		}

		void SetRefreshRate(MenuItem mi)
		{
			int refreshRateMs;
			// Tag holds the interval in milliseconds, such as "5000". The presenter receives the
			// rate; the timer itself changes only in SetRefreshRate(int).
			if (mi.Tag != null && int.TryParse(mi.Tag.ToString(), out refreshRateMs))
			{
				currentPresenter.UserRequestedAutoRefresh(refreshRateMs);
			}
		}
		
		#region timerRefresh
		public void SetRefreshRate(int refreshRateMs)
		{
			// All check marks are cleared first, and only the item matching the new rate is
			// checked again.
			UncheckAllRefreshMenuItems();
			
			// turn off already?
			if (refreshRateMs == 0 || refreshRateMs == timerRefresh.Interval)
			{
				// Zero, or the rate already running, turns auto-refresh off, so choosing the
				// checked rate a second time toggles it off.
				timerRefresh.Enabled = false;
				// Parked at one hour while disabled. No menu rate equals that value, so the next
				// choice always starts the timer.
				timerRefresh.Interval = 3600000;
				return;
			}
			
			timerRefresh.Enabled = true;
			timerRefresh.Interval = refreshRateMs;
			// A rate with no menu item still runs the timer, but leaves every item unchecked.
			var mi = miFromMs(refreshRateMs);
			if (mi != null)
			{
				mi.Checked = true;
			}
		}
		
		MenuItem miFromMs(int refreshRateMs)
		{
			int tag;
			foreach(MenuItem mi in actionRefreshGrid.MenuItems)
			{
				// Items without a numeric Tag are skipped.
				if ( (mi.Tag != null) && 
				    (int.TryParse(mi.Tag.ToString(), out tag)) &&
				    (tag == refreshRateMs ))
				{
					return mi;
				}
			}
			return null;
		}
		
		void UncheckAllRefreshMenuItems()
		{
			foreach(MenuItem mi in actionRefreshGrid.MenuItems)
			{
				mi.Checked = false;
			}
		}
		
		/// <summary>
		/// Whether auto-refresh is on is read from the check marks, not from the timer.
		/// </summary>
		bool IsRefreshActivated()
		{
			foreach(MenuItem mi in actionRefreshGrid.MenuItems)
			{
				if(mi.Checked)
				{
					return true;
				}
			}		
			return false;
		}
		
		#endregion timerRefresh
		#endregion Helper methods
		
		
		
		#region IMainView implemantation
		public object WindowFrame {
			// Exposes the form itself to callers of the view as an untyped object.
			get { return this; }
		}
		
		public bool FinaliseEdits()
		{
			// Commits any pending cell edit; returns false when the commit was rejected.
			return CheckUpdateCurrentCellEdit();
		}
		#endregion IMainView implemantation
		
		#region generic Event handlers

		void MainFrame_Shown(object sender, EventArgs e)
		{
			// The first presenter and tab are created only now, once the form is visible.
			NewTabOnStart();
			// Set after the first tab exists, so a failed start-up tab can be removed without the
			// last-tab rule stopping it.
			applicationState = Appstate.running;
		}
		
		// MAINFRAME
		private void MainForm_Load(object sender, System.EventArgs e)
		{
			// The ad hoc pane starts collapsed.
			HideAdhoc();
		}
		
		/// <summary>
		/// The presenter can veto closing. OnClose, which saves the MRU list and ends the session,
		/// runs after it, and only when the close goes ahead.
		/// </summary>
		private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			if (!currentPresenter.IsOkToClose())
				e.Cancel = true;
		}
		
		private void OnClose(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Does nothing when MainForm_FormClosing has vetoed the close.
			if (e.Cancel)
				return;
			// Moving out of running first lets the tab removals during shutdown skip the last-tab
			// rule.
			applicationState = Appstate.closing;
			// A pending cell edit is dropped, not committed.
			currentGrid.CancelEdit();
			mruMenu.SaveToRegistry();
			currentPresenter.EndSession();
		}

		void FileConnect_Click(object sender, EventArgs e)
		{
			FileConnect();
		}
		
		private void MenuLaunchNew_Click(object sender, System.EventArgs e)
		{
			currentPresenter.UserRequestedNewInstance();
		}
		
		private void MenuFileSelectDatabaseSystem_Click(object sender, System.EventArgs e)
		{
			currentPresenter.UserRequestedSelectDriver();
		}
		
		private void File_Exit_Click(object sender, System.EventArgs e)
		{
			currentPresenter.UserRequestedExit();
		}
		
		private void DataChangeView_Click(object sender, System.EventArgs e)
		{
			OnEditViewDefinition();
		}
		
		private void DataFixBadDataViews_Click(object sender, System.EventArgs e)
		{
			currentPresenter.UserRequestedFixViews();
		}
		
		private void DataAggregate_Click(object sender, System.EventArgs e)
		{
			// The Data menu shares its aggregate commands with the toolbar drop-down: Sum runs
			// Average, and Min and Max runs MinMax.
			ActionAggregate( Commands.Cmnd.Aggregate );
		}

		private void DataSum_Click(object sender, System.EventArgs e)
		{
			ActionAggregate( Commands.Cmnd.Average );
		}

		private void DataMinMax_Click(object sender, System.EventArgs e)
		{
			ActionAggregate( Commands.Cmnd.MinMax );
		}
		
		private void DataCreateCustomView_Click(object sender, System.EventArgs e)
		{
			// The presenter is told whether the pane is open, so it can base the view on the ad
			// hoc text.
			currentPresenter.UserRequestedCustomViewFromAdHoc( IsAdhocShown );
		}
		
		void menuItem8_Click(object sender, EventArgs e)
		{
			currentPresenter.UserRequestManageLookups();
		}
		
		private void EditCopyGrid_Click(object sender, System.EventArgs e)
		{
			OnSelectAll();
		}
		
		private void EditExpandRows_Click(object sender, System.EventArgs e)
		{
			currentGrid.ResizeRowsToSelectedRowHeight();
		}
		
		private void SchemaTables_Click(object sender, System.EventArgs e)
		{
			// The schema list commands all pass the trimmed search text as their filter.
			currentPresenter.UserRequestedCommand( Commands.Cmnd.Tables, FilterText );
		}

		private void SchemaViews_Click(object sender, System.EventArgs e)
		{
			currentPresenter.UserRequestedCommand( Commands.Cmnd.Views, FilterText );
		}

		private void SchemaProcs_Click(object sender, System.EventArgs e)
		{
			currentPresenter.UserRequestedCommand( Commands.Cmnd.Procedures, FilterText );
		}
		
		private void SchemaFuncs_Click(object sender, System.EventArgs e)
		{
			currentPresenter.UserRequestedCommand( Commands.Cmnd.Functions, FilterText );
		}
		
		void MenuObjectsForeignKeys_Click(object sender, EventArgs e)
		{
			currentPresenter.UserRequestedCommand(Commands.Cmnd.ForeignKeys, this.FilterText);
		}
		
		void MenuObjectsIndexes_Click(object sender, EventArgs e)
		{
			currentPresenter.UserRequestedCommand(Commands.Cmnd.Indexes, this.FilterText);
		}
		
		private void SchemaTriggers_Click(object sender, System.EventArgs e)
		{
			currentPresenter.UserRequestedCommand( Commands.Cmnd.Triggers, FilterText );
		}
		
		private void SchemaCalculations_Click(object sender, System.EventArgs e)
		{
			currentPresenter.UserRequestedCommand( Commands.Cmnd.Computed, FilterText );
		}

		private void SchemaDependencies_Click(object sender, System.EventArgs e)
		{
			currentPresenter.UserRequestedCommand( Commands.Cmnd.Dependencies, FilterText );
		}

		private void SchemaProcesses_Click(object sender, System.EventArgs e)
		{
			DoCustomItem( sender as MenuItem );
		}

		private void ShowPermissions_Click(object sender, System.EventArgs e)
		{
			currentPresenter.UserRequestedCommand( Commands.Cmnd.Permissions, FilterText );
		}
				
		private void CustomMenuItem_Click(object sender, System.EventArgs e)
		{
			DoCustomItem( sender as MenuItem );
		}

		private void ActionSearch_Click(object sender, System.EventArgs e)
		{
			OnSearch(FilterText);
		}
		
		private void ActionStructure_Click(object sender, System.EventArgs e)
		{
			currentPresenter.UserRequestedCommand(Commands.Cmnd.Fields, FilterText);
		}
		
		private void ActionData_Click(object sender, System.EventArgs e)
		{
			currentPresenter.UserRequestedCommand(Commands.Cmnd.TableData, FilterText);
		}
		
		private void ActionClearSearch_Click(object sender, System.EventArgs e)
		{
			ClearRestoreSearch();
		}
		
		private void ActionClearSearchEx_Click(object sender, System.EventArgs e)
		{
			ClearRestoreSearch();
		}
		
		private void ActionFilter_Click(object sender, System.EventArgs e)
		{
			SetFilter();
		}
		
		private void ActionRefreshGrid_Click(object sender, EventArgs e)
		{
			SetRefreshRate(sender as MenuItem);
		}

		private void ActionTest_Click(object sender, System.EventArgs e)
		{
			currentPresenter.UserRequestedTest();
		}
		
		private void HelpWhere_Click(object sender, System.EventArgs e)
		{
			currentPresenter.UserRequestedLocationOfConfigFile();
		}
		
		private void HelpAbout_Click(object sender, System.EventArgs e)
		{
			// Modal, and disposed once it closes.
			AboutBox about = new AboutBox();
			about.ShowDialog(this);
			about.Dispose();
		}
		
		private void HelpContext_Click(object sender, System.EventArgs e)
		{
			OnHelpContext();
		}
		
		private void HelpOpenUserGuide_Click(object sender, System.EventArgs e)
		{
			currentPresenter.UserRequestedOpenHelp();
		}
		
		private void ShowHistory_Click(object sender, System.EventArgs e)
		{
			// The current search text goes along as the history filter.
			currentPresenter.UserRequestedHistory(FilterText);
		}
		
		private void ActionSearchSource_Click(object sender, System.EventArgs e)
		{
			currentPresenter.UserRequestedSearchSource("");
		}
		
		private void ToolsFieldSelector_Click(object sender, System.EventArgs e)
		{
			ShowFieldSelector();
		}
		
		void ShowFieldSelector()
		{
			// Shows the panel, marks it wanted, syncs the toggle button and gives the presenter
			// the current table name.
			this.FieldPanel.Visible = true;
			this.fieldPanelActive = true;
			tbFieldSelecter.Pushed = this.FieldPanel.Visible;
			fieldSelectorPresenter.UserOpenedFieldSelecter(currentPresenter.GetTableName());
		}

		private void ToolsAdhocQueryWindow_Click(object sender, System.EventArgs e)
		{
			currentPresenter.UserRequestedAdhocQueryWindow();
		}
		
		private void ToolsSqlTemplate_Click(object sender, System.EventArgs e)
		{
			currentPresenter.UserRequestedTemplates(FilterText);
		}
		
		private void ToolsCliptoCommaList_Click(object sender, System.EventArgs e)
		{
			if (Clipboard.ContainsText() )
			{
				// Each newline becomes a comma and carriage returns are dropped: "a\r\nb\r\n"
				// gives "a,b,", and the loop below trims it to "a,b".
				string formatted = Clipboard.GetData(DataFormats.Text).ToString().Replace("\n", ",").Replace("\r","");
				// remove any trailing commas
				while (formatted.Length > 0 && formatted[formatted.Length-1] == ',' )
				{
					formatted = formatted.Substring(0, formatted.Length-1);
				}
				Clipboard.SetDataObject(formatted);
			}
		}
		
		private void ToolsSetClipTemplate_Click(object sender, System.EventArgs e)
		{
			ClipboardTemplateForm cbt = new ClipboardTemplateForm(clipTemplateString);
			// The template is kept only when the dialog ends with OK, and only in
			// clipTemplateString.
			if (cbt.ShowDialog()==DialogResult.OK)
			{
				clipTemplateString = cbt.Template;
			}
			cbt.Dispose();
		}
		
		private void ToolsCreatePortableDbViewSharp_Click(object sender, System.EventArgs e)
		{
			using(MakePortableAppForm pdb = new MakePortableAppForm()) {
				pdb.ShowDialog(this);
			}
		}
		
		
		#region Options
		private void OptionsToggleFont_Click(object sender, System.EventArgs e)
		{
			 string def = "Microsoft Sans Serif";
			 string fix = "Courier New";
			 fix = "Arial Unicode MS";
			// If the grid already uses the family held in fix, it returns to the default font at
			// 8.25 pt; any other family switches to fix at 9.75 pt.
			if (currentGrid.Font.FontFamily.GetName(0).CompareTo(fix)==0)
			{
				currentGrid.Font = new System.Drawing.Font(def, 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			}
			else
				currentGrid.Font = new System.Drawing.Font(fix, 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
		}

		private void OptionsTabbed_Click(object sender, System.EventArgs e)
		{
			// Only toggles between legacy and standard, so super or tableindex also switch to
			// legacy.
			if (currentTabMode == TabMode.legacy) {
				currentTabMode = TabMode.standard;
			}
			else {
				currentTabMode = TabMode.legacy;
			}
			// Saved under Tabmode by enum name, which SetInitialTabMode matches on the next start.
			SettingsMgr.Instance.SetValue(ConfigDoc.CFGELM_NS_UI, "Tabmode", currentTabMode.ToString());
			OnUpdateTabMode();
		}

		void OptionsFastFind_Click(object sender, EventArgs e)
		{
			FastFindActivated = !FastFindActivated;
			// Saved as "Y" or "N", the form SetInitialFastFindMode reads back.
			SettingsMgr.Instance.SetValue(ConfigDoc.CFGELM_NS_UI, "FastFind", (FastFindActivated) ? "Y" : "N");
			OnUpdateFastFind();
		}
		#endregion Options
		
		#region Custom menu items
		private void DoCustomItem(MenuItem m)
		{
			CustomMenuItem cmi = m.Tag as CustomMenuItem;
			// The command comes from the CustomMenuItem stored in the clicked item's Tag.
			Command c = Command.Translate(cmi.CommandTag.ToString());
			
			// In super mode, or in tableindex while the table list is shown, a poptable command
			// first opens a tab with a cloned presenter. The command then runs on whichever
			// presenter is current.
			if (currentTabMode == TabMode.super ||
			    (currentTabMode == TabMode.tableindex &&  currentPresenter.CurrentCommand.Cmd == Commands.Cmnd.Tables)
			   )
			{
				if (c.Action == Command.CommandAction.poptable)
				{
					NewTabEx(c);
				}
			}
			currentPresenter.UserRequestedCommand(c, FilterText);
		}
		#endregion Custom menu items
		#region Optiosn-Font
		/// <summary>
		/// Applies a manual check option browser style
		/// </summary>
		private void ChangeFont(MenuItem m)
		{
            // All three font items are unchecked, and only the chosen one is checked at the end.
            optionsFontDefault.Checked = false;
            optionsFontFixed.Checked = false;
            optionsFontUnicode.Checked = false;
			
			if (m == optionsFontDefault )
			{
                currentGrid.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, 
				                                           System.Drawing.FontStyle.Regular, 
				                                           System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			}

			if (m == optionsFontFixed )
			{
			   currentGrid.Font = new System.Drawing.Font("Courier New", 9.75F, 
			                                              System.Drawing.FontStyle.Regular, 
			                                              System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			}

			if (m == optionsFontUnicode )
			{
				currentGrid.Font = new System.Drawing.Font("Arial Unicode MS", 8.25F, 
				                                           System.Drawing.FontStyle.Regular, 
				                                           System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			}
			
			// Mono's cells and headers keep the font they had when the grid was made, and it draws
			// no text in a cell lower than a line of the font plus the cell's 5 pixels of border.
			currentGrid.DefaultCellStyle.Font = currentGrid.Font;
			currentGrid.ColumnHeadersDefaultCellStyle.Font = currentGrid.Font;
			// The row height is at least 18 px, or a line of the font plus 5: a font 20 px high
			// gives 25 px rows.
			currentGrid.RowTemplate.Height = Math.Max(18, currentGrid.Font.Height + 5);
			foreach (DataGridViewRow row in currentGrid.Rows)
			{
				row.Height = currentGrid.RowTemplate.Height;
			}
			// The clicked item becomes the only checked font item.
			m.Checked = true;
		}
		
		private void optionsFont_Click(object sender, System.EventArgs e)
		{
			ChangeFont( (MenuItem)sender );
		}
		#endregion Optiosn-Font
		
		#region Aggregates

		
		private void MenuAggCount_Click(object sender, System.EventArgs e)
		{
			// The Count, Min and Max, Sum and Average, and Longest and Shortest entries of the
			// drop-down map to RowCount, MinMax, Average and LongShort.
			ActionAggregate( Commands.Cmnd.RowCount );
		}
		
		private void MenuAggRange_Click(object sender, System.EventArgs e)
		{
			ActionAggregate( Commands.Cmnd.MinMax );
		}
		
		private void MenuAggSum_Click(object sender, System.EventArgs e)
		{
			ActionAggregate( Commands.Cmnd.Average );
		}
		
		private void MenuAggLongest_Click(object sender, System.EventArgs e)
		{
			ActionAggregate( Commands.Cmnd.LongShort );
		}
		
		#endregion Aggregates

		private void MenuEditEdit_Click(object sender, System.EventArgs e)
		{
			ChangeEditMode();
		}

		private void Go_Click(object sender, System.EventArgs e)
		{
			// the button is now cancel
			if (timerConnecting.Enabled==true)
			{
				currentPresenter.UserRequestedCancelFetch();
				return;
			}
			
			
			// normal operation
			OnSearch(FilterText);
		}
		
		private void ComboView_SelectionChangeCommitted(object sender, System.EventArgs e)
		{
			// SelectionChangeCommitted fires only for user choices, not when ShowViewName sets
			// SelectedItem in code, so the presenter is not called back for its own updates.
			if (comboView.SelectedIndex>=0)
				currentPresenter.UserSelectedAView(comboView.Text);
		}
		
		private void ComboView_SelectedIndexChanged(object sender, System.EventArgs e)
		{
		}
		
		private void ToolBar1_ButtonClick(object sender, ToolBarButtonClickEventArgs e)
		{
			// Actions are chosen by the button's image index, not by the button object.
			OnToolbarButtonPress(e.Button.ImageIndex);
		}
		
		private void MenuHistory_Popup(object sender, System.EventArgs e)
		{
			// Rebuilt each time it opens, from the presenter's current history.
			menuHistory.MenuItems.Clear();
			int numMenuItemsAdded;
			string[] historyStrings= currentPresenter.GetHistoryMemoStrings(out numMenuItemsAdded);

			// Counts down from the limit; the entry whose position equals numMenuItemsAdded is
			// checked. With numMenuItemsAdded 2 the third entry gets the check, and the list stops
			// after 30 entries.
			int string_ID = MENU_HISTORY_LIMIT;
			foreach (string theCommand in historyStrings)
			{
				MenuItem mNewItem = new MenuItem(theCommand,
				                                 new EventHandler(MenuHistory_Item_Click));
				menuHistory.MenuItems.Add(mNewItem);
				if ( (MENU_HISTORY_LIMIT - string_ID) == numMenuItemsAdded )
				{
					mNewItem.Checked = true;
				}
				
				if (--string_ID <= 0)
				{
					break;
				}
			}
		}

		private void MenuHistory_Item_Click(object sender, System.EventArgs e)
		{
			MenuItem mi = (MenuItem)sender;
			string label = mi.Text;
			// The entry's own text goes back to the presenter, which finds the matching history
			// point from it.
			currentPresenter.UserRequestedBack(label);
		}

		private void TimerConnecting_Tick(object sender, System.EventArgs e)
		{
			ColourChange(1);
			// From the second tick on, the search box flashes every 200 ms until DataFetchFinished
			// stops the timer.
			timerConnecting.Interval = 200;
		}
		
		/// <summary>
		/// option 1 flashes the search box while data is being fetched, anything else restores it.
		/// </summary>
		private void ColourChange(int option)
		{
			if (option == 1)
			{
				// Each flashing tick swaps the box between the window colour and orange-red.
				if (comboSearchPart.BackColor == SystemColors.Window)
				{
					comboSearchPart.BackColor = Color.OrangeRed;
				}
				else
				{
					comboSearchPart.BackColor = SystemColors.Window;
				}
				return;
			}
			comboSearchPart.BackColor = SystemColors.Window;
		}
		
		private void StatusBar1_PanelClick(object sender, StatusBarPanelClickEventArgs e)
		{
			OnPanelClick(e.StatusBarPanel);
		}
		
		private void Results_CurrentCellChanged(object sender, System.EventArgs e)
		{
			DataRow currentRow;
			int rowIndex = currentGrid.GetSelectedRow(out currentRow);
			// The presenter learns each new current row, and the field panel follows the selected
			// table while it is open.
			currentPresenter.RowSelected(currentRow, rowIndex);
			if (fieldPanelActive && FieldPanel.Visible)
			{
				fieldSelectorPresenter.TableSelected(currentPresenter.GetTableName());
			}
		}
		
		private void Results_DataError(object sender, DataGridViewDataErrorEventArgs e)
		{
			// handling the event suppresses the grid's default error dialog
			if (e.Exception != null &&
			    (e.Context & DataGridViewDataErrorContexts.Parsing) == DataGridViewDataErrorContexts.Parsing)
			{
				bool isCommit = (e.Context & DataGridViewDataErrorContexts.Commit) == DataGridViewDataErrorContexts.Commit;
				if (isCommit)
				{
					// Makes the next CheckUpdateCurrentCellEdit return false.
					gridEditErrorState = true;
					InformUser(e.Exception.Message, "Invalid value", true);
				}
			}
		}

		private void OnSearch(string filterText)
		{
			currentPresenter.UserRequestedSearch(filterText);
		}
		
		private void OnMenuFileMru(int number, String filename)
		{
			// The chosen entry moves to the top of the list, and then its connection opens in a
			// new tab.
			this.mruMenu.SetFirstFile(number);
			NewTab(filename);
		}

		private void OnHelpContext()
		{
			// While checked, PreDisplayContextMenu appends each item's help text on the next
			// row-header right click.
			helpContext.Checked = !helpContext.Checked;
			if (!helpContext.Checked)
			{
				currentGrid.ContextMenu = new ContextMenu();
				OnSearch( FilterText ); // in the case of custom menus, create the default menu now.
			}
			
		}
		
		private void OnSelectAll()
		{
			// Ctrl+A selects the editor's text when it has focus, otherwise every grid row.
			if (textCommands.Focused)
			{
				textCommands.SelectAll();
				return;
			}
			currentGrid.SelectAllRows();
		}
		
		private void OnToolbarButtonPress(int ImageIndex)
		{
			string todo = "";
			// Image indexes 0 to 13 and 22 belong to the main toolbar; the others belong to the ad
			// hoc toolbar and are handled in OnAdHocToolbarButtonPress.
			switch (ImageIndex)
			{
				case 0: currentPresenter.UserRequestedBack();break;
				case 1: currentPresenter.UserRequestedHistory(FilterText);break;
				case 2: FileConnect(); break;
				case 3: ClearRestoreSearch(); break;
				case 4: currentPresenter.UserRequestedCommand(Commands.Cmnd.Tables, FilterText); break;
				case 5:	currentPresenter.UserRequestedCommand(Commands.Cmnd.Views, FilterText);   break;
				case 6: currentPresenter.UserRequestedCommand(Commands.Cmnd.Procedures, FilterText);break;
				case 7: OnEditViewDefinition();break;
				case 8: SetFilter();break;			// filter
				case 9: ActionAggregate(Commands.Cmnd.Aggregate); break;
				case 10: ActionAggregate(Commands.Cmnd.RowCount); break;
				case 11: currentPresenter.UserRequestedSearchSource(""); break;
				// Image 12 is Launch, whose effect depends on the tab mode.
				case 12: LaunchButtonPressed(); break;
				case 13: toolsFieldSelector_Toggle(); break;
				case 22: toolsAdhocQueryWindow_Toggle(); break;
			}
			if (todo.Length>0)
				MessageBox.Show( todo,"Toolbar Todo" );
		}

		private void OnPanelClick(StatusBarPanel clickedOnPanel)
		{
			if (clickedOnPanel == statusBar1.Panels[3] )
			{
				// filter
				if (currentPresenter.CurrentCommand.Cmd == Commands.Cmnd.TableData )
				{
					// The empty filter text "Filter: [  ]" is 12 characters, within the limit, so
					// clicking opens the filter dialog; "Filter: [ a=1 ]" is longer, so clicking
					// clears the filter.
					if (statusBar1.Panels[3].Text.Length <= "Filter: [   ]".Length )
					{
						SetFilter();
					}
					else
					{
						currentPresenter.UserRequestedClearFilter();
					}
				}
				return;
			}
			// Clicking the server.database panel reconnects the current tab; clicking the view
			// name copies it, and other panels do nothing.
			if (clickedOnPanel == statusBar1.Panels[0] )
			{
				// connect
				currentPresenter.UserRequestedConnect();
				return;
			}
			if (clickedOnPanel == statusBar1.Panels[1] )
			{
				// view
				Clipboard.SetText(statusBar1.Panels[1].Text);
				return;
			}
		}

		private void ActionAggregate( Commands.Cmnd command )
		{
			// Aggregates need a current cell to name a column; with no current cell, nothing
			// happens.
			GridCellInfo cell = currentGrid.GetCurrentCell();
			if (cell != null)
			{
				Command c = new Command(command);
				currentPresenter.UserRequestedAggregate( cell, c );
			}
		}

		private void SetFilter()
		{
			GridCellInfo cell = currentGrid.GetCurrentCell();
			// The cell, which may be null, goes to the presenter, which decides what filter to
			// offer.
			currentPresenter.UserRequestedFilter(cell);
		}
		
		private string FilterText {
			// Trimmed search text, used as the filter argument throughout.
			get { return comboSearchPart.Text.Trim(); } //backwards compatability
		}
		#region grid related

		private DataTable Data
		{
			get
			{
				// The grid's BindingSource wraps the bound table; null means nothing is bound.
				BindingSource bSource = (BindingSource)currentGrid.DataSource;
				if (bSource == null)
				{
					return null;
				}
				
				return (DataTable)bSource.DataSource;
			}
		}
		#endregion
		/// <remarks>
		/// Model is the authority on this, as data can be returned by some perverse means leaving
		/// the table empty by we have a view def OR we might be running freeform SQL code that doesn't
		/// map into the table
		/// </remarks>
		private void OnEditViewDefinition()
		{
			ComboBox c = comboView;
			// With no view selected in the combo, the grid's own table name is used.
			string view = (c.SelectedIndex == -1) ? currentGrid.DataTableName : c.SelectedItem.ToString();
			currentPresenter.UserRequestedViewEdit(view);
		}
		
		private void ChangeEditMode()
		{
			// Starts from the grid's current editability. When the grid is modifiable the
			// presenter is asked for the opposite state and its answer is used; otherwise the
			// current state is applied again.
			bool editable = !(currentGrid.ReadOnly);
			
			if (currentGrid.Modifiable)
			{
				editable = currentPresenter.UserRequestedEdit(!editable);
			}

			SetEditMode(editable);
			
			if (editable)
			{
				currentGrid.Focus();
			}
		}
		
		private void SetMenuStates(Commands.Cmnd CurrentCommand)
		{
			#region data menu
			// The Data menu items work on the rows of one table, so they are enabled only for
			// table data.
			bool mi_value = (CurrentCommand == Commands.Cmnd.TableData) ? true : false;
			dataFilter.Enabled = mi_value;
			dataChangeView.Enabled = mi_value;
			dataAggregate.Enabled = mi_value;
			dataSum.Enabled = mi_value;
			dataMinMax.Enabled = mi_value;
			#endregion data menu
			
			#region tools menu
			// The field selector only makes sense for a table list, so it is enabled only for
			// Tables.
			mi_value = (CurrentCommand == Commands.Cmnd.Tables) ? true : false;
			toolsFieldSelector.Enabled = mi_value;

			
			#endregion tools menu
			
			
		}

		private void SetToolBarStates(Commands.Cmnd CurrentCommand)
		{
			// The toolbar follows the same rules as SetMenuStates: data tools for table data, the
			// field selector for table lists.
			bool mi_value = (CurrentCommand == Commands.Cmnd.TableData) ? true : false;
			tbAggregate.Enabled = mi_value;
			tbEditView.Enabled = mi_value;
			tbFilter.Enabled = mi_value;
			tbSum.Enabled = mi_value;

			mi_value = (CurrentCommand == Commands.Cmnd.Tables) ? true : false;
			tbFieldSelecter.Enabled = mi_value;
		}
		
		void SetFieldSelectorWindowState(Commands.Cmnd CurrentCommand)
		{
			bool isTableList = (CurrentCommand == Commands.Cmnd.Tables);
			// Reopens the panel on a table list if the user left it wanted; elsewhere the panel is
			// hidden but fieldPanelActive is kept.
			if (isTableList && fieldPanelActive)
			{
				ShowFieldSelector();
			}
			else
			{
				if (FieldPanel.Visible)
				{
					FieldPanel.Visible=false;
					tbFieldSelecter.Pushed = FieldPanel.Visible;
				}
			}

		}
		
		private void OnChangeDriver(ConnectionInfo ci)
		{
			// VIEW
			IDataSource myDriver = currentPresenter.Model.DataSource;
			
			// Custom Menu
			CustomMenuItem customMenu = myDriver.BuildCustomMenu();
			// A driver without a custom menu hides the Custom menu.
			if (customMenu == null)
			{
				DisableCustomMenu();
			}
			else
			{
				ConfigureCustomMenu(customMenu);
			}
			
			
			// Standard Menu
			#region HorribleFuffyMenuesStuff
			
			// Menu Items
			SetMenuitemState(Commands.Cmnd.Views, 			menuObjectsViews, 		 		myDriver);
			// Each object menu item and the view and procedure buttons are enabled by whether the
			// driver supports that command; the Tables item and button are not touched here.
			SetMenuitemState(Commands.Cmnd.Procedures, 	menuObjectsProcedures, 	 		myDriver);
			SetMenuitemState(Commands.Cmnd.Triggers, 		menuObjectsTriggers, 	 		myDriver);
			SetMenuitemState(Commands.Cmnd.Functions,  	menuObjectsFunctions, 	 		myDriver);
		
			SetMenuitemState(Commands.Cmnd.ForeignKeys,  	menuObjectsForeignKeys, 	 	myDriver);
			SetMenuitemState(Commands.Cmnd.Indexes,  		menuObjectsIndexes, 	 		myDriver);
		
			SetMenuitemState(Commands.Cmnd.Computed, menuObjectsComputed, 			 myDriver);
			SetMenuitemState(Commands.Cmnd.Dependencies, 	menuObjectsDependencies, 	 myDriver);
			SetMenuitemState(Commands.Cmnd.Permissions,  menuObjectsPermissions, 		 myDriver);


			// Toolbars
			SetToolbarState(Commands.Cmnd.Views,  tbView, 		   myDriver);
			SetToolbarState(Commands.Cmnd.Procedures,  tbProc, 	   myDriver);


			#endregion
		}

		#region MenuitemState
		void SetMenuitemState(Commands.Cmnd command, MenuItem item, IDataSource datasource)
		{
			// Enabled exactly when the driver reports support for the command.
			item.Enabled = datasource.SupportsCommand(command);
		}

		void SetToolbarState(Commands.Cmnd command, ToolBarButton tb, IDataSource datasource)
		{
			tb.Enabled = datasource.SupportsCommand(command);
		}
		#endregion MenuitemState

		#region Popup Menu related
		
		private void DisableCustomMenu()
		{
			// Old driver items are removed before the menu is hidden.
			menuCustom.MenuItems.Clear();
			menuCustom.Visible = false;
		}
		
		private void ConfigureCustomMenu(CustomMenuItem customMenu)
		{
			menuCustom.Visible = true;
			menuCustom.Text = customMenu.Name;
			// Cleared first so items from a previous driver do not stay.
			menuCustom.MenuItems.Clear();
			AddCustomMenuItems(menuCustom, customMenu );
		}
		
		private void AddCustomMenuItems( Menu menu, CustomMenuItem customMenu )
		{
			foreach (CustomMenuItem cmi in customMenu.Items)
			{
				switch(cmi.Type)
				{
					case DbViewDriver.CustomMenuItem.ItemType.separator:
						menu.MenuItems.Add( new System.Windows.Forms.MenuItem("-"));
						break;
					
					case DbViewDriver.CustomMenuItem.ItemType.item:
						MenuItem m1 = new System.Windows.Forms.MenuItem(cmi.Name,
						                                                CustomMenuItem_Click);
						m1.Tag = cmi;
						menu.MenuItems.Add( m1 );
						break;
					
					case DbViewDriver.CustomMenuItem.ItemType.menu:
						// Entries of type menu are left out of the menu bar, so nested submenus
						// appear only in the grid popup built by AddPopupMenuItems.
						break;
				}
			}
		}
		
		#endregion Popup Menu related
		#endregion generic Event handlers
		
		#region Tab helper methods
		
		private void NewTabOnStart()
		{
			// Runs once, from MainFrame_Shown: a presenter and tab are made, the model gets a
			// connection from the recent list, then MakeInitialConnection tries the label from the
			// command line.
			currentPresenter = new MainPresenter();
			
			ToolStripItem insertedTab = ConfigureNewTab(false);
			InitialiseConnectionfromMRU( mruMenu );
			
			if (currentPresenter.MakeInitialConnection(initialConnectionTag))
			{
				tabs.SetActive(insertedTab);
			}
			else
			{
				// A failed first connection removes the tab again.
				tabs.RemoveTab(insertedTab);
			}
		}
		
		private void NewTab(string connectionTag)
		{
			// Opens a recent-list connection in a fresh presenter and tab.
			currentPresenter = new MainPresenter();
			
			ToolStripItem insertedTab = ConfigureNewTab(false);
			
			SetTabTitle( string.Format("New", connectionTag));
			
			if (currentPresenter.MakeInitialConnection(connectionTag))
			{
				tabs.SetActive(insertedTab);
			}
			else
			{
			    tabs.RemoveTab(insertedTab);
			}
		}
		
		private ToolStripItem ConfigureNewTab(bool insert)
		{
			// Each new presenter is attached to this view, and the field selector follows its
			// model.
			currentPresenter.attachView(this);
			fieldSelectorPresenter.AttachModel(currentPresenter.Model);
			if (insert)
			{
				// insert puts the tab after the selected one; otherwise it is appended. Either way
				// the caption is "New" until UpdateGui renames it.
				tabs.InsertTabAfterSelected("NewTab", "New", currentPresenter, false);
			}
			else
			{
				tabs.AddTab("NewTab", "New", currentPresenter, false);
			}
			ToolStripItem newTab = tabs.FindUserData(currentPresenter);
			// The tab is found by its presenter, passed to tabs.MoveToStart and returned to the
			// caller.
			tabs.MoveToStart(newTab);
			
			return newTab;
		}
		
		
		/// <summary>
		/// Snapshot of one tab's window state. Table and RowIndex are passed to ResetGrid; the rest
		/// restore the field panel, the ad hoc pane, its text and its results.
		/// </summary>
		class PresenterGridState
		{
			internal DataTable Table;
			internal int RowIndex;
			
			internal PresenterGridState(DataTable table, int row)
			{
				Table = table;
				RowIndex = row;
			}
			
			internal bool IsFieldSelectorVisible = false;
			internal bool IsAdhocDisplayed = false;
			internal string AdhocText = "";
			internal DataTable Results;
		}
		
		PresenterGridState SaveGridState()
		{
			// CurrentCellAddress.Y is -1 when there is no current cell, which ResetGrid leaves
			// unrestored.
			int rowIndex = currentGrid.CurrentCellAddress.Y;
			DataTable dataTable = currentGrid.GridDataTable;
			
			PresenterGridState state = new PresenterGridState(dataTable, rowIndex);

			// Read from the held copy because PreNewTabCheck has already closed the panel and
			// cleared fieldPanelActive.
			state.IsFieldSelectorVisible = holdFieldPanelActive;
			state.IsAdhocDisplayed = this.IsAdhocShown;
			// Ad hoc text is kept only when the pane was open.
			state.AdhocText = state.IsAdhocDisplayed ? textCommands.Text : "";
			state.Results = GetResults();
			
			return state;
		}
		
		readonly
		Dictionary<MainPresenter, PresenterGridState> gridStateMap = new Dictionary<MainPresenter, PresenterGridState>();
		
		private void NewTabEx(Command command)
		{
			// NOTICE the odd sequence of instructions:
			// Assignment occurs last to provide the correct initialisation order
			if (!PreNewTabCheck())
			{
				return;
			}

			MainPresenter tmpPresenter = currentPresenter;
			
			// The clone becomes currentPresenter before ConfigureNewTab, which attaches it to this
			// view and to the field selector.
			currentPresenter = tmpPresenter.Clone();
			
			ToolStripItem insertedTab = ConfigureNewTab(true);
			
			tabs.SetActive(insertedTab);
		}
		
		private void LaunchButtonPressed()
		{
			// Legacy opens another instance, standard opens a tab on the current connection, and
			// in the other two modes the toggle switches between super and tableindex.
			if (currentTabMode == TabMode.legacy)
			{
				currentPresenter.UserRequestedNewInstance();
				return;
			}
			else if (currentTabMode == TabMode.standard)
			{
				NewTab(false);
			}
			else if (tbLaunch.Pushed)
			{
				currentTabMode = TabMode.super;
			}
			else
			{
				currentTabMode = TabMode.tableindex;
			}
			OnUpdateTabMode();
		}
		
		void OnUpdateTabMode()
		{
			#region Legacy single Windows UI
			// Launch is a plain button in legacy mode and a toggle otherwise, pushed only in super
			// mode.
			tbLaunch.Style = (currentTabMode == TabMode.legacy) ? ToolBarButtonStyle.PushButton : ToolBarButtonStyle.ToggleButton;
			if (tbLaunch.Style == ToolBarButtonStyle.ToggleButton)
			{
				tbLaunch.Pushed = currentTabMode == TabMode.super;
			}
			
			// legacy maps to never, standard to one, super to many, and tableindex to oneAtLevel.
			TabCollection.Visibility tabVisibility = 
				(currentTabMode == TabMode.legacy) ? TabCollection.Visibility.never : 
				(currentTabMode == TabMode.standard) ? TabCollection.Visibility.one :
				(currentTabMode == TabMode.super) ? TabCollection.Visibility.many :
				TabCollection.Visibility.oneAtLevel;

			tabs.SetVisibilityMode(tabVisibility);
			
			optionsTabbed.Checked = (currentTabMode == TabMode.legacy) ? false : true;
			#endregion Legacy single Windows UI
		}
		
		void OnUpdateFastFind()
		{
			#region Fast Find UI
			optionsFastFind.Checked = FastFindActivated;
			#endregion Fast Find UI
		}
		
		
		
		private void FileConnect()
		{
			// Legacy reconnects the current window; the other modes open a tab and ask for its
			// connection.
			if (currentTabMode == TabMode.legacy)
			{
				currentPresenter.UserRequestedConnect();
			}
			else
			{
				NewTab(true);
			}
		}
		
		/// <summary>
		/// newConnection true seeds a fresh presenter with the previous driver and connection and
		/// shows the connection dialog; false opens the previous connection string at once.
		/// </summary>
		private void NewTab(bool newConnection)
		{
			// NOTICE the odd sequence of instructions:
			// Assignment occurs last to provide the correct initialisation order
			if (!PreNewTabCheck())
			{
				return;
			}
			
			MainPresenter tmpPresenter = currentPresenter;
			currentPresenter = new MainPresenter();

			ToolStripItem insertedTab = ConfigureNewTab(false);
			if (newConnection)
			{
				currentPresenter.Model.SetDriver( tmpPresenter.Model.DataSource );
				// Before the first connection there is none to seed the new tab with.
				if (tmpPresenter.Model.GetCurrentConnection() != null)
				{
					currentPresenter.Model.SetConnection( tmpPresenter.Model.GetCurrentConnection() );
				}
				
				// On cancel or failure the new tab is removed in favour of the previous
				// presenter's tab, and that presenter becomes current again.
				bool gotConnection = currentPresenter.UserRequestedConnect();
				if (!gotConnection)
				{
					if (tmpPresenter != null)
					{
						// make sure it disconnects and reverts to the last good state
						ToolStripItem lastGoodTab = tabs.FindUserData(tmpPresenter);
						if (insertedTab != null)
						{
							tabs.RemoveTab(insertedTab, lastGoodTab);
						}
						currentPresenter = tmpPresenter;
						fieldSelectorPresenter.AttachModel(currentPresenter.Model);
					}
				}
				else
				{
					tabs.SetActive(insertedTab);
				}
			}
			else
			{
				// The connection string of the tab left behind is reused, and the tab is activated
				// whatever the result.
				currentPresenter.MakeInitialConnection(tmpPresenter.Model.CurrentConnection);
				tabs.SetActive(insertedTab);
			}
		}
		
		private bool PreNewTabCheck()
		{
			// The current presenter may veto leaving its tab.
			if (!currentPresenter.UserRequestedNewTab())
			{
				return false;
			}
			
			// The panel state is remembered for SaveGridState before the panel closes.
			holdFieldPanelActive = fieldPanelActive;
			this.CloseFieldSelectorWindow();
			
			return true;
		}

		#region ITabObserver
		DbViewDataGridView MakeNewGridView()
		{
			// Font and the 18 px row height match the defaults ChangeFont restores.
			DbViewDataGridView dg = new DbViewDataGridView();
			// 
			// results
			// 
			dg.AllowUserToAddRows = false;
			dg.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.AllCells;
			dg.BackgroundColor = System.Drawing.SystemColors.Desktop;
			dg.BorderStyle = System.Windows.Forms.BorderStyle.None;
			// An empty popup from the start, so code that reads currentGrid.ContextMenu.MenuItems
			// always finds a menu.
			dg.ContextMenu = new System.Windows.Forms.ContextMenu();
			dg.Dock = System.Windows.Forms.DockStyle.Fill;
			dg.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			dg.GridColor = System.Drawing.SystemColors.ControlLight;
			dg.Location = new System.Drawing.Point(0, 50);
			dg.Name = "results";
			dg.RowHeadersWidth = 32;
			dg.RowTemplate.Height = 18;
			dg.RowTemplate.Resizable = System.Windows.Forms.DataGridViewTriState.True;
			dg.Size = new System.Drawing.Size(657, 419);
			dg.TabIndex = 0;
			
			// DetachGridEventHandlers removes exactly this set of handlers.
			AttachGridEventHandlers(dg);
			
			return dg;
		}
		
		private void AttachGridEventHandlers(DbViewDataGridView dgv)
		{
			dgv.CurrentCellChanged += Results_CurrentCellChanged;
			dgv.DataError += Results_DataError;
			dgv.KeyDown += Results_KeyDown;
			dgv.KeyPress += Results_KeyPress;
			dgv.MouseDoubleClick += Results_MouseDoubleClick;
			dgv.MouseDown += Results_MouseDown;
			dgv.MouseUp += Results_MouseUp;
		}

		
		private void DetachGridEventHandlers(DbViewDataGridView dgv)
		{
			dgv.CurrentCellChanged -= Results_CurrentCellChanged;
			dgv.DataError -= Results_DataError;
			dgv.KeyDown -= Results_KeyDown;
			dgv.KeyPress -= Results_KeyPress;
			dgv.MouseDoubleClick -= Results_MouseDoubleClick;
			dgv.MouseDown -= Results_MouseDown;
			dgv.MouseUp -= Results_MouseUp;
		}
		
		// callbacks
		
		public void TabAdded(string tag, object userData)
		{
		}
		
		public void TabActivated(string tag, object userData, object prevUserData)
		{
			// Runs after a tab is chosen: save the tab being left, clear the ad hoc pane, switch
			// presenter, reapply its connection, then restore its saved state.
			MainPresenter prevPresenter = prevUserData as MainPresenter;
			
			//move away
			this.PreNewTabCheck();
			
			// store the state of the tab being left
			if (prevPresenter != null)
			{
				SaveGridState(prevPresenter);
			}
			
			// Cleared first, so a tab without saved state shows an empty, hidden pane.
			textCommands.Text = "";
			HideAdhoc();
			
			SetResults(null);
			
			// set and go
			currentPresenter = userData as MainPresenter;
			try
			{
				// A tab opened before any connection was made has none to restore.
				if (currentPresenter.Model.GetCurrentConnection() != null)
				{
					// Reapplying a saved connection can throw; the error is shown and the tab is
					// closed.
					currentPresenter.Model.SetConnection( currentPresenter.Model.GetCurrentConnection() );
				}
			}
			catch (DbViewApplicationException dbAppEx)
			{
				string message = string.Format("An error ocurred activating the tab\nIt will be closed. The error was\n{0}", dbAppEx.Message);
				InformUser(message, "Error activating " + tabs.ActiveTab.Text, true);
				tabs.RemoveTab( tabs.ActiveTab );
				return;
			}
			currentPresenter.attachView(this);
			
			// restore the object state
			if (gridStateMap.ContainsKey(currentPresenter))
			{
				// A tab seen before gets its table, row, field panel and ad hoc pane back.
				PresenterGridState state = gridStateMap[currentPresenter];
				if (state != null)
				{
					ResetGrid(state.Table, !currentPresenter.IsDataEditable(), state.RowIndex);
					fieldPanelActive = state.IsFieldSelectorVisible;

					if (state.IsAdhocDisplayed)
					{
						ShowAdhoc(false);
						this.textCommands.Text = state.AdhocText;
						currentPresenter.AdHocCommandTextChanged(state.AdhocText);
						SetResults(state.Results);
					}
					else
					{
						HideAdhoc();
					}
				}
			}
			fieldSelectorPresenter.AttachModel(currentPresenter.Model);
			// The presenter is told it is active again.
			currentPresenter.UserReactivatedView(false);
		}
		
		private void SaveGridState(MainPresenter prevPresenter)
		{
			// Adds or replaces the snapshot for the presenter.
			if (! gridStateMap.ContainsKey(prevPresenter))
			{
				gridStateMap.Add(prevPresenter, SaveGridState());
			}
			else
			{
				gridStateMap[prevPresenter] = SaveGridState();
			}
		}
		
		public bool IsTabOkToLeave(string tag, object userData)
		{
			// if you are editing the last field then Main Form won't have had a CurrentCellChanged event
			//  which is the normal trigger for writing back changed data
			CheckUpdateCurrentCellEdit();
			
			MainPresenter presenter = userData as MainPresenter;
			// The presenter can veto the change.
			if ( !presenter.UserRequestedNewTab() )
			{
				return false;
			}
			
			if (this.timerConnecting.Enabled==true)
			{
				// Only Yes or No is offered; No keeps the tab, Yes cancels the fetch and lets the
				// change go ahead.
				int check = AskUser ("The system is busy fetching data. Do you wish to cancel this operation and continue to change tab?",
				                     "Cancel current data fetch",
				                      false);
				if (check == 0)
				{
					return false;
				}
				currentPresenter.UserRequestedCancelFetch();
			}
			return true;
		}
		
		private bool CheckUpdateCurrentCellEdit()
		{
			// some validation error or value display update doesn't reach CurrentCellChanged,
			// so finish any edit explicitly.
			if (menuEditEdit.Checked)
			{
				// Only in edit mode; EndEdit can raise DataError, which sets the flag again.
				gridEditErrorState = false;
				currentGrid.EndEdit();
			}
			
			// Essentially if there has been an error and we've thrown up a message, then we want to cause a fuss with our
			// caller so that they dont switch tabs
			if (gridEditErrorState)
			{
				// Read once and cleared, so a rejected value vetoes only the current attempt.
				gridEditErrorState = false;
				return false;
			}
			
			return true;
		}

		public bool IsTabOkToRemove(string tag, object userData)
		{
			// Removing a tab first passes the same checks as leaving it.
			if (!IsTabOkToLeave(tag, userData))
			{
				return false;
			}
			
			if (applicationState != Appstate.running)
			{
				return true;
			}
			
			// With one tab left, closing it is refused while the application is running.
			if (this.TabHost.Items.Count == 1)
			{
				const string message = "\r\nYou are not permitted to close the final tab until you create another." +
									"\r\nIf you wish to close the application then please use one of the " +
									"\r\nstandard methods. If you wish to disconnect from the present database then" +
									"\r\nplease select File, Connect from the menu or press the Connection icon " +
									"\r\non the toolbar.\r\n";
				InformUser(message, "Close tab not permitted", true);
				return false;
			}
			return true;
		}

		public void TabRemoved(string tag, object userData, bool IsActive)
		{
			if (TabHost.Items.Count == 0)
			{
				return;
			}
			// The grid is unbound when the active tab goes, so no stale rows remain.
			if (IsActive)
			{
				currentGrid.UnBindDataTable();
			}
		}

		public void TabMoved(string tag, object userData, int oldIndex, int newIndex )
		{
		}
		#endregion ITabObserver
		
		#region grid interaction
		
		#region Mouse related
		
		/* The DataGridView does not select the clicked cell or row for a right click,
		 * so the mouse handlers work out what was clicked and act on it themselves.
		 */

		private void Results_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			DbViewDataGridView myGrid = (DbViewDataGridView)sender;
			// The right button is passed as a flag, so OnMouseDownInGrid does the selection and
			// the popup itself.
			OnMouseDownInGrid(myGrid, e.X, e.Y, e.Button==MouseButtons.Right);
		}

		private void Results_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			DbViewDataGridView myGrid = (DbViewDataGridView)sender;
			
			DataGridView.HitTestInfo hit = myGrid.HitTest(e.X, e.Y);
			// A left click on a column header lets the grid mark the sort column, and the
			// presenter re-sorts by that field name.
			if (hit.Type == DataGridViewHitTestType.ColumnHeader &&
			    e.Button == MouseButtons.Left)
			{
				string fieldName = myGrid.MarkSortColumn();
				currentPresenter.UserSortedView(fieldName);
			}
		}

		private void Results_MouseDoubleClick(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			DbViewDataGridView myGrid = (DbViewDataGridView)sender;
			DataGridView.HitTestInfo hit = myGrid.HitTest(e.X, e.Y);
			
			switch(hit.Type)
			{
				// Double-clicking a cell runs the default popup action only when the grid is not
				// modifiable; on a row header it always does.
				case DataGridViewHitTestType.Cell:
					if ( !currentGrid.Modifiable)
						InvokeDefaultPopup();
					break;
				
				case DataGridViewHitTestType.RowHeader:
					InvokeDefaultPopup();
					break;
				
				case DataGridViewHitTestType.ColumnHeader:
					break;
				
				default:
					break;
			}
		}
		
		void MainForm_KeyDown(object sender, KeyEventArgs e)
		{
			
		}
		
		/// <summary>
		/// A key that started a fetch here has done its work. Under Mono the Return that chooses a
		/// menu item would otherwise go on to the AcceptButton, which by then is Cancel.
		/// </summary>
		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			bool wasFetching = timerConnecting.Enabled;
			// The key counts as handled when the base handled it, or when the timer was off before
			// and is on afterwards, meaning the key started a fetch.
			return base.ProcessCmdKey(ref msg, keyData) || (!wasFetching && timerConnecting.Enabled);
		}

		private void Results_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// Ctrl+comma and Ctrl+period move to the previous and next tab.
			if (e.KeyCode == Keys.Oemcomma && e.Control)
			{
				tabs.NavigateTabs(TabCollection.Direction.back);
				e.Handled = true;
			}
			if (e.KeyCode == Keys.OemPeriod && e.Control)
			{
				tabs.NavigateTabs(TabCollection.Direction.forward);
				e.Handled = true;
			}
			
			// Return is swallowed here; Results_KeyPress turns it into the default popup action.
			if (e.KeyCode == Keys.Return)
			{
				// dissable the standard cell behaviour on pressing CR
				e.Handled = true;
				return;
			}
			
			// close the current tab
			if (e.Control && e.KeyCode == Keys.F4)
			{
				if (tabs.ActiveTab != null)
				{
					tabs.RemoveTab(tabs.ActiveTab);
				}
				e.Handled = true;
				return;
			}
			
			// show popup with simulated right click
			if (e.KeyCode == Keys.F10)
			{
				Point curWinDisplay = new Point(0,0);
				if (currentGrid.CurrentCell != null)
				{
					Rectangle cellRect = currentGrid.GetCellDisplayRectangle(currentGrid.CurrentCell.ColumnIndex,
					                                                         currentGrid.CurrentCell.RowIndex,
					                                                         true);
					// Half the cell width, capped at 10 px: a 60 px cell gives 30, capped to 10,
					// and a 14 px cell gives 7.
					int cellWidth = (cellRect.Right - cellRect.Left)/2;
					//when cells are large, popup should stick to left side of column.
					if (cellWidth > 10)
					{
						cellWidth = 10;
					}
					
					curWinDisplay.X = cellRect.Left + cellWidth;
					curWinDisplay.Y = cellRect.Top + (cellRect.Bottom - cellRect.Top)/2;
					currentGrid.ContextMenu.Show(currentGrid, curWinDisplay);
				}
				else
				{
					//grid is empty, still want to show some menus.
					ShowRowIndependentContextMenu(0, 0);
				}
				e.Handled = true;
				return;
			}
			
			// Ctrl-F moves to the search box
			if (e.Control && e.KeyCode == Keys.F)
			{
				comboSearchPart.Focus();
				e.Handled = true;
			}
		}
		#endregion Mouse related
		
		#region KeyBoard
		private void Results_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			// KeyPresses that move into the FilterBox, placing the key therein as the start of filter
			// sequence.
			if ( (e.KeyChar >= ' ') && (e.KeyChar <= 'z'))
			{
				string keyValue = e.KeyChar.ToString();
				comboSearchPart.Text = keyValue;
				comboSearchPart.Focus();
				comboSearchPart.Select(keyValue.Length,0);
				e.Handled = true;
				return;
			}

			// CR = popup behaviour
			if (e.KeyChar == '\r')
			{
				InvokeDefaultPopup();
				e.Handled = true;
				return;
			}

			// ESC
			if (e.KeyChar == 27)
			{
				currentPresenter.UserRequestedBack();
				e.Handled = true;
				return;
			}
		
			// backspace, do same as ESC
			if (e.KeyChar == 8)
			{
				currentPresenter.UserRequestedBack();
				e.Handled = true;
			}
		}
		#endregion KeyBoard
		#endregion grid interaction
		
		#region Grid Navigation and Context Menu
		/// <summary>
		/// Grid mouse down messes up the right selected cell - we need to explicitly determine
		/// which cell was clicked on. This function does that and fakes the selection for the grid.
		/// </summary>
		private void OnMouseDownInGrid(DbViewDataGridView myGrid, int gridX, int gridY, bool isRightClick )
		{
			DataGridView.HitTestInfo ht = myGrid.HitTest(gridX, gridY);
			// Panel 2 shows the clicked row; a header or empty area gives a row index of -1, which
			// shows only the row count.
			UpdateRowPos( ht.RowIndex );
			if ( ht.Type == DataGridViewHitTestType.RowHeader)
			{
				DataRow currentRow;
				myGrid.GetSelectedRow(out currentRow);
				currentPresenter.RowSelected(currentRow, ht.RowIndex);
				if (isRightClick)
				{
					string rhString = "";
					if (myGrid.CurrentRow != null)
					{
						if (myGrid.CurrentRow.Index != ht.RowIndex)
						{
							myGrid.CurrentCell = myGrid.Rows[ht.RowIndex].Cells[0];
						}
						// The row's first cell value fills the "[ ]" placeholder in the popup item
						// names.
						rhString = myGrid.Rows[ht.RowIndex].Cells[0].Value.ToString();
					}
					
					PreDisplayContextMenu(rhString, helpContext.Checked);
					currentGrid.ContextMenu.Show(currentGrid, new System.Drawing.Point(gridX, gridY));
				}
			}
			else
			{
				// it doesn't do this automatically, and we need to show it when pushing RH click
				if (ht.Type == DataGridViewHitTestType.TopLeftHeader)
				{
					if (isRightClick)
					{
						// A right click on the top-left corner offers only the items that need no
						// row.
						ShowRowIndependentContextMenu(gridX, gridY);
					}
				}
			}
			
			if (ht.Type == DataGridViewHitTestType.Cell)
			{
				bool needsSelecting = true;
				// A cell already in the selection keeps the selection, so a right click copies
				// every selected cell.
				foreach (DataGridViewCell cell in myGrid.SelectedCells)
				{
					if (cell.ColumnIndex == ht.ColumnIndex && cell.RowIndex == ht.RowIndex)
					{
						needsSelecting = false;
						break;
					}
				}
				
				// otherwise need to select it.
				if (needsSelecting)
				{
					try
					{
						myGrid.CurrentCell = myGrid.Rows[ht.RowIndex].Cells[ht.ColumnIndex];
					}
					catch (InvalidOperationException)
					{
						// The move fails while the current edit holds an invalid value. A right
						// click just warns; a left click offers to discard the edit, and any other
						// failure is rethrown.
						if (myGrid.IsCurrentCellInEditMode)
						{
							if (isRightClick)
							{
								InformUser("Your current edit is invalid. Please fix or discard it.", "Entry error detected",false);
								return;
							}
							
							int answer = AskUser("Your current edit is invalid. Do you want to discard it and continue?", "Entry error detected",false);
							if (answer == 1)
							{
								myGrid.CancelEdit();
							}
							else
							{
								//don't select the new cell at all
								return;
							}
						}
						else
						{
							throw;
						}
					}
				}

				if (isRightClick)
				{
					// A lookup column in a single-column selection gets the Lookup and Copy menu;
					// anything else is copied at once.
					if (IsSingleColumnSelected(myGrid) && IsLookupColumn(myGrid, ht.ColumnIndex))
					{
						ShowLookupContextMenu(gridX, gridY, ht.ColumnIndex);
					}
					else
					{
						CopyGridCellData(myGrid, ht.ColumnIndex);
					}
				}
				else
				{
					if (!currentGrid.Modifiable)
					{
						// A left click on a cell of a grid that is not modifiable calls
						// BeginEdit(true) on it.
						myGrid.BeginEdit(true);
					}
				}
			}

			// a mouse press on the column header, spit the column name to the clipboard and flash
			// up some highlighting to allow the user to right click and paste.
			if (ht.Type == DataGridViewHitTestType.ColumnHeader)
			{
				if (isRightClick)
				{
					DataGridViewColumn dgvc = myGrid.Columns[ht.ColumnIndex];
					// A right click on a header copies the column name and flashes the header red
					// for 100 ms.
					Clipboard.SetDataObject(dgvc.Name);
					Color cellBackground = dgvc.HeaderCell.Style.BackColor;
					dgvc.HeaderCell.Style.BackColor = Color.Red;
					myGrid.Refresh();
					Thread.Sleep(100);
					dgvc.HeaderCell.Style.BackColor = cellBackground;
					myGrid.Refresh();
				}
			}
		}
		
		void ShowLookupContextMenu(int gridX, int gridY, int columnIndex)
		{
			ContextMenu cm = new ContextMenu();
			MenuItem mi = new MenuItem("Lookup", RightClickLookup_Click);
			// Both items carry the column index in Tag for their click handlers.
			mi.Tag = columnIndex;
			cm.MenuItems.Add(mi);
			mi = new MenuItem("Copy", RightClickCopy_Click);
			mi.Tag=columnIndex;
			cm.MenuItems.Add(mi);
			cm.Show(currentGrid, new Point(gridX, gridY));
		}
		
		void RightClickCopy_Click(object sender, EventArgs e)
		{
			MenuItem mi = sender as MenuItem;
			int columnIndex = System.Convert.ToInt32(mi.Tag);
			CopyGridCellData(currentGrid, columnIndex);
		}

		void RightClickLookup_Click(object sender, EventArgs e)
		{
			MenuItem mi = sender as MenuItem;
			int columnIndex = System.Convert.ToInt32(mi.Tag);
			
			DataObject selection = currentGrid.GetClipboardContent();
			// The selection is copied without the template, then read back and quoted as a list:
			// "a" and "O'Neil" on two lines become 'a','O''Neil'.
			CopyCellDataToClipBoard(selection, false);
			string cbContent = Clipboard.GetText();
			cbContent = "'"  + cbContent.Replace("'", "''").Replace("\r\n", "\n").Replace("\n", "','") + "'";

			LookupModel lm = MakeLookupModel(currentGrid, columnIndex);
			
			LookupResultForm lrf = new LookupResultForm(currentPresenter.Model.DataSource,
			                                            currentPresenter.Model.CurrentConnection,
			                                            lm,
			                                            cbContent);
			lrf.Show();
		}
		
		LookupModel MakeLookupModel(DbViewDataGridView grid, int columnIndex)
		{
			DataTable thedataTable = grid.GridDataTable;
			DataTableExtraInfoManager dtm = new DataTableExtraInfoManager(thedataTable);

			// Lookups are keyed by driver, connection, table name and column name.
			LookupInfo.Key lkey = new LookupInfo.Key( currentPresenter.Model.CurrentDriver,
			                                         currentPresenter.Model.CurrentConnection,
			                                         currentPresenter.GetTableName(),
			                                         thedataTable.Columns[columnIndex].ColumnName );

			LookupInfo.Data ldata = LookupInfo.Instance.FindData(lkey);

			return LookupModel.DataTransfer(lkey, ldata);
		}
		
		bool IsLookupColumn(DbViewDataGridView grid, int columnIndex)
		{
			DataTable thedataTable = grid.GridDataTable;
			DataTableExtraInfoManager dtm = new DataTableExtraInfoManager(thedataTable);
			// A column is a lookup column when the table's extra info gives it a non-empty lookup
			// key field.
			string lookupID = dtm.GetLookupKeyField( thedataTable.Columns[columnIndex] );
			if (!string.IsNullOrEmpty(lookupID))
			{
				return true;
			}
			return false;
		}

		bool IsSingleColumnSelected(DbViewDataGridView grid)
		{
			DataObject selection = grid.GetClipboardContent();
			// A selection without text counts as not single-column.
			if (!selection.ContainsText())
				return false;
			
			string selectedClipText = selection.GetText();
			
			// columns in the clipboard text are tab separated
			return !selectedClipText.Contains("\t");
		}
		

		
		/// <summary>
		/// Copy the value of the cell and also, when configured, place the value into
		/// the current clipboard template transformation.
		/// </summary>
		void CopyGridCellData(DbViewDataGridView myGrid, int columnIndex)
		{
			DataRow currentRow;
			// The value of the clicked column in the selected row, or empty with no row, decides
			// below whether a long-text window opens.
			Helper.GetSelectedRow(myGrid, out currentRow);
			
			string cellDataString = currentRow == null ? "" : currentRow[columnIndex].ToString().Trim();
			
			// The copy goes through the clipboard template when one is set.
			CopyCellDataToClipBoard(myGrid.GetClipboardContent(), true);
			
			// this is subtle but helpful as colour often implies different clipboard formatting methods
			Color colSelectBackup = myGrid.DefaultCellStyle.SelectionBackColor;
			// Plum flashes when a template shaped the copy, red for a plain copy, each for 100 ms.
			myGrid.DefaultCellStyle.SelectionBackColor = (clipTemplateString.Length > 0) ? Color.Plum : Color.Red;
			myGrid.Refresh();
			Thread.Sleep(100);
			myGrid.DefaultCellStyle.SelectionBackColor = colSelectBackup;
			myGrid.Refresh();
			
			// 192 is roughly 3x64 which is the column width. If the cell was long, then it is worth
			// displaying in a window that can be expanded.
			if (cellDataString.Length > 192
			    || cellDataString.Contains("\n"))
			{
				// Long or multi-line values open in a window where they can be read in full.
				ShowSource("", Helper.FormatLongCellDataForDisplay(cellDataString), "");
			}
		}


		void ShowRowIndependentContextMenu(int gridX, int gridY)
		{
			ContextMenu rowIndependentCM = new ContextMenu();
			// Only top-level items marked row-independent are offered. They are cloned because a
			// menu item belongs to one menu at a time.
			foreach (MenuItem mi in currentGrid.ContextMenu.MenuItems)
			{
				CustomMenuItem cmi = mi.Tag as CustomMenuItem;
				if (cmi != null && cmi.IsRowIndependent)
				{
					MenuItem newmi = mi.CloneMenu();
					// the cloned item loses the reference
					newmi.Tag = mi.Tag;
					rowIndependentCM.MenuItems.Add( newmi );
				}
			}

			// Nothing is shown when no item qualifies.
			if (rowIndependentCM.MenuItems.Count > 0)
			{
				rowIndependentCM.Show(currentGrid, new Point(gridX, gridY));
			}
		}

		void PreDisplayContextMenu(string objectName, bool wantMenuHelp)
		{
			foreach (MenuItem m in this.currentGrid.ContextMenu.MenuItems)
			{
				CustomMenuItem cmit = m.Tag as CustomMenuItem;
				if (cmit != null)
				{
					// Rebuilt from the stored name on every display, so text does not accumulate:
					// "Show [ ]" with "Orders" becomes "Show Orders".
					m.Text = cmit.Name.Replace("[ ]", objectName);
					if (wantMenuHelp && cmit.Help.Length > 0)
					{
						// Help text is added to top-level items only, and only when wanted and
						// non-empty.
						m.Text = m.Text + " : " + cmit.Help;
					}
				}
				
				foreach (MenuItem mc in m.MenuItems)
				{
					cmit = mc.Tag as CustomMenuItem;
					if (cmit != null)
					{
						mc.Text = cmit.Name.Replace("[ ]", objectName);
					}
				}
			}
		}
		
		bool CopyCellDataToClipBoard(DataObject dataObject, bool respectFormatting)
		{
			// Returns true once the template path is taken, even if formatting fails; false means
			// nothing was copied or the copy was plain.
			if (dataObject == null)
			{
				return false;
			}

			// Without a template, with formatting not wanted, or with no text, the data object is
			// placed on the clipboard as it is.
			if (clipTemplateString.Length == 0 || !respectFormatting || !dataObject.ContainsText())
			{
				Clipboard.SetDataObject(dataObject);
				return false;
			}

			// we have data and need to parse it to apply our cute formatting rules
			string formattedClipboard = dataObject.GetText();
			
			// Clear it cos we are transforming in place, so cant be safe!
			Clipboard.Clear();
			
			try
			{
				// With no '\n', the text is a single row. Otherwise each line is formatted on its
				// own and the lines are joined with '\n'. (.NET ends rows with "\r\n", Mono with '\n'.)
				if (formattedClipboard.IndexOf('\n') == -1)
				{
					// only a single row
					string formattedCell = FormatCellDataRow(formattedClipboard) ;
					// With template "'{0}'," the row "1\t2" becomes "'1',".
					Clipboard.SetText(formattedCell);;
				}
				else
				{
					string formattedSrc = formattedClipboard.Replace("\r", "");
					string[] crlfarray = formattedSrc.Split('\n');
					List<string> formattedStrings = new List<string>();
					foreach (string s in crlfarray )
					{
						// Each line is formatted on its own, so two rows "1\t2" and "3\t4" with
						// template "{1}={0}" give "2=1\n4=3".
						formattedStrings.Add( FormatCellDataRow(s) );
					}
					formattedClipboard = string.Join("\n", formattedStrings.ToArray());
                    Clipboard.SetText(formattedClipboard);
				}
			}
			catch (DbViewApplicationException dbAppEx)
			{
				// A failed format leaves the clipboard empty after the error is shown.
				InformUser(dbAppEx.Message, "Error Copying to Clipboard", true);
			}
			return true;
		}

		string FormatCellDataRow(string CellDataRow)
		{
			string[] rowArray = CellDataRow.Split('\t');
			string formattedRow;
			try
			{
				// Cells split on tabs become the format arguments. A template asking for {2} from
				// a two-column selection raises FormatException, which becomes the message below.
				formattedRow = string.Format(clipTemplateString, rowArray);
			}
			catch (FormatException)
			{
				const string message = "\r\nThe clipboard template format requires more columns than" +
				                       "\r\nyou have selected from the grid. Either:" +
				                       "\r\na. Select more columns or" +
				                       "\r\nb. Change or clear the clipboard template\r\n";
				throw new DbViewApplicationException(message);
			}
			return formattedRow;
		}
		#endregion Grid Navigation and Context Menu
		
		#region forms
		private void UpdateRowPos(int row)
		{
			DataTable thedata = this.Data;
			if (thedata == null)
			{
				return;
			}

			int tableLength = thedata.Rows.Count;
			int rowStatusIndex = 2;
			
			// Row 4 of 10 shows "5/10"; a row outside the table, such as -1, shows just "10".
			string tableLengthStr = String.Format("{0}/{1}", row+1, tableLength);
			if (row < 0 || row >= tableLength )
			{
				tableLengthStr = String.Format("{0}", tableLength);
			}
			 
			statusBar1.Panels[rowStatusIndex].Text = tableLengthStr;
		}
		
		private void InvokeDefaultPopup()
		{
			// if one is set to default, click on it, otherwise click the first one
			int defaultMenu = -1;
			for (int i = 0 ; i < currentGrid.ContextMenu.MenuItems.Count ; i++ )
			{
				// When several items are marked default, the last one wins; without any, the first
				// item is used; an empty menu does nothing.
				if ( currentGrid.ContextMenu.MenuItems[i].DefaultItem )
				{
					defaultMenu = i;
				}
			}
			if (defaultMenu == -1)
			{
				if (currentGrid.ContextMenu.MenuItems.Count > 0)
				{
					defaultMenu = 0;
				}
			}
			
			if (defaultMenu >= 0)
			{
				currentGrid.ContextMenu.MenuItems[defaultMenu].PerformClick();
			}
		}
		
		private void ClearRestoreSearch()
		{
			// An empty box with history refills it from the first history item; any text is
			// cleared. The search runs again either way.
			if (comboSearchPart.Text.Length == 0 && comboSearchPart.Items.Count > 0)
			{
				comboSearchPart.Text = comboSearchPart.Items[0].ToString();
			}
			else
			{
				comboSearchPart.Text = "";
			}
			
			// invoke the model prompt to run the refresh
			OnSearch(FilterText);
		}
		
		private void SetWindowTitle(string connection)
		{
			int colon = this.Text.IndexOf(':');
			// Keeps the text before the first colon: "Title: [ old ]" becomes "Title: [ new ]".
			string newTitle = (colon == -1) ? this.Text : this.Text.Substring(0, colon);
			this.Text = string.Format("{0}: [ {1} ]",  newTitle, connection);
		}
		
		private void SetTabTitle(string caption)
		{
			ToolStripItem tb = tabs.FindUserData(currentPresenter);
			if (tb != null) {
				// The Extension prefix is removed from tab captions.
				string stripVCnumber = caption.Replace(Commands.Cmnd.Extension.ToString() + ":", "");
				tb.Text = stripVCnumber;
			}
		}
		#endregion
		#endregion Tab helper methods
		#endregion Supporting Methods subsequently calling the presenter
		
		void toolsFieldSelector_Toggle()
		{
			if (FieldPanel.Visible)
			{
				CloseFieldSelectorWindow();
			}
			else
			{
				ToolsFieldSelector_Click(null, null);
			}
		}
		
		#region IFieldSelecterView implemantation
		public void DisplaySelectedFields (List<string> fieldNames, bool isPartialList)
		{
			// Red marks a list that holds only some of the table's fields.
			if (isPartialList)
				listFields.ForeColor = Color.Red;
			else
				listFields.ForeColor = SystemColors.WindowText;
			
			listFields.Items.Clear();
			
			foreach (string f in fieldNames)
			{
				listFields.Items.Add(DecorateWithPrefix(f));
			}
		}
		
		object DecorateWithPrefix(string fieldName)
		{
			string prefix = fieldSelectorPresenter.Prefix;
			if (prefix.Length == 0)
				return fieldName;
			
			// Prefix "t" and field "Name" give "t.Name".
			return string.Format("{0}.{1}", prefix, fieldName);
		}

		public void DisplaySelectedTableName (string tableName)
		{
			textTable.Text = tableName;
		}
		
		private void btnClose_Click(object sender, System.EventArgs e)
		{
			CloseFieldSelectorWindow();
		}

		private void CloseFieldSelectorWindow()
		{
			this.FieldPanel.Visible=false;
			// Unlike the hiding in SetFieldSelectorWindowState, closing here also clears
			// fieldPanelActive, so the panel stays closed on later table lists.
			fieldPanelActive = false;
			tbFieldSelecter.Pushed = this.FieldPanel.Visible;
		}
		
		private void listFields_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			char keyPressed = e.KeyChar;
			// Keys go to the presenter, which decides what the list shows.
			fieldSelectorPresenter.KeyPress(keyPressed);
		}

		private void btnAll_Click(object sender, System.EventArgs e)
		{
			fieldSelectorPresenter.ShowAll();
		}
		
		private void listFields_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Every selection change copies the selected fields in block mode.
			copySelected(FieldSelectorPresenter.CopyMode.block);
		}

		private void listFields_MouseDown(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Right)
			{
				// A right click selects the item under the pointer and copies its text; a click
				// below the last item does nothing.
				int clickPos = listFields.IndexFromPoint(new Point(e.X, e.Y));
				if (clickPos==-1)
				{
					return;
				}
				listFields.SelectedIndex = clickPos;
				Clipboard.SetText(listFields.Items[clickPos].ToString());
			}
		}

		private void btnCopy_Click(object sender, System.EventArgs e)
		{
			copySelected(FieldSelectorPresenter.CopyMode.block);
		}

		private void btnCopyAll_Click(object sender, System.EventArgs e)
		{
			copyFields(this.listFields, FieldSelectorPresenter.CopyMode.block);
		}
		
		private void btnCopyAllList_Click(object sender, EventArgs e)
		{
			copyFields(this.listFields, FieldSelectorPresenter.CopyMode.list);
		}

		private void textTable_MouseDoubleClick(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			Clipboard.SetText(textTable.Text);
		}
		
		private void checkprefix_CheckedChanged(object sender, System.EventArgs e)
		{
			fieldSelectorPresenter.SetPrefix(this.checkprefix.Checked);
		}
		
		private void textPrefix_TextChanged(object sender, System.EventArgs e)
		{
			fieldSelectorPresenter.SetPrefixString(this.textPrefix.Text);
		}
		
		void copyFields(ListBox lb, FieldSelectorPresenter.CopyMode copyMode)
		{
			// With none or one field selected, the presenter copies all fields; with two or more,
			// only the selected ones.
			if (lb.SelectedIndices.Count <= 1)
			{
				this.fieldSelectorPresenter.CopyFields(copyMode);
				return;
			}
			
			copySelected(copyMode);
		}

		void copySelected (FieldSelectorPresenter.CopyMode copyMode)
		{
			List<string> selectedFields = new List<string>();
			foreach(int i in listFields.SelectedIndices)
			{
				// The list text is copied as shown, prefix included.
				selectedFields.Add(listFields.Items[i].ToString());
			}
			fieldSelectorPresenter.CopySelection(selectedFields, copyMode);
		}
		#endregion IFieldSelecterView implemantation

		
		#region Ad Hoc SQL query window related
		private bool IsAdhocShown
		{
			get { return !GridSplitter.Panel2Collapsed; }
		}
		
		private void HideAdhoc()
		{
			GridSplitter.Panel2Collapsed = true;
			tbrAdhoc.Pushed = false;
		}
		
		private void ShowAdhoc(bool setFocus)
		{
			GridSplitter.Panel2Collapsed = false;
			if (setFocus)
				textCommands.Focus();

			tbrAdhoc.Pushed = true;
		}
		
		void btnCloseAdhoc_Click(object sender, EventArgs e)
		{
			HideAdhoc();
		}

		private void toolBar_ButtonClick(object sender, ToolBarButtonClickEventArgs e)
		{
			OnAdHocToolbarButtonPress(e.Button.ImageIndex);
		}
		
		void dgResults_MouseDown(object sender, MouseEventArgs e)
		{
			DataGridView myGrid = sender as DataGridView;
			OnMouseDownInAdHocQueryGrid(myGrid, e.X, e.Y, e.Button == MouseButtons.Right);
		}

		void textCommands_Enter(object sender, EventArgs e)
		{
			// While the editor has focus, Enter inserts a line instead of pressing Go; leaving the
			// editor restores Go as the accept button.
			this.AcceptButton = null;
		}
		
		void textCommands_Leave(object sender, EventArgs e)
		{
			this.AcceptButton = this.btnGo;
		}

		#region AdHoc Handlers

		void btnClear_Click(object sender, EventArgs e)
		{
			ClearAdhoc();
		}

		void textCommands_KeyPress(object sender, KeyPressEventArgs e)
		{
		}
		
		/// <summary>
		/// Ctrl-E executes the query. It is handled in the KeyUp phase, when 'E' is no longer held
		/// down, so as to avoid getting weird artifacts in the query box. 
		/// </summary>
		void textCommands_KeyUp(object sender, KeyEventArgs e)
		{
			CheckAndHandleCtrlE(e, true);
		}
		
		void textCommands_KeyDown(object sender, KeyEventArgs e)
		{
			// Handles pasting on KeyDown; Ctrl+E is handled on KeyUp.
			CheckAndHandleCtrlV(sender as RichTextBox, e);
		}
		
		private void OnMouseDownInAdHocQueryGrid(DataGridView resultGrid, int gridX, int gridY, bool isRightClick)
		{
			DataGridView.HitTestInfo ht = resultGrid.HitTest(gridX, gridY);
			// Like the main grid's handler but for cells only: keep an existing multi-cell
			// selection, otherwise select the clicked cell.
			if (ht.Type == DataGridViewHitTestType.Cell)
			{
				bool needsSelecting = true;
				foreach (DataGridViewCell cell in resultGrid.SelectedCells)
				{
					if (cell.ColumnIndex == ht.ColumnIndex && cell.RowIndex == ht.RowIndex)
					{
						needsSelecting = false;
						break;
					}
				}
				
				if (needsSelecting)
				{
					resultGrid.CurrentCell = resultGrid.Rows[ht.RowIndex].Cells[ht.ColumnIndex];
				}
				
				if (isRightClick)
				{
					DataRow currentRow;
					Helper.GetSelectedRow(resultGrid, out currentRow);
					string cellDataString = currentRow == null ? "" : currentRow[ht.ColumnIndex].ToString().Trim();
					
					// More than 60000 selected cells require confirmation before copying.
					if (CheckCountAndConfirmIfLarge(resultGrid, 60000))
					{
						CopyCellDataToClipBoard(resultGrid.GetClipboardContent(), true);
						
						Color colSelectBackup = resultGrid.DefaultCellStyle.SelectionBackColor;
						resultGrid.DefaultCellStyle.SelectionBackColor = (clipTemplateString.Length > 0) ? Color.Plum : Color.Red;
						resultGrid.Refresh();
						Thread.Sleep(100);
						resultGrid.DefaultCellStyle.SelectionBackColor = colSelectBackup;
						resultGrid.Refresh();
					}
					
					if (cellDataString.Length > 192
					    || cellDataString.Contains("\n"))
					{
						ShowSource("", Helper.FormatLongCellDataForDisplay(cellDataString), "");
					}
				}
			}
		}
		
		/// <summary>
		/// Returns true without asking at or below the level; above it, only a Yes answer returns
		/// true. 70000 cells against 60000 asks first.
		/// </summary>
		private bool CheckCountAndConfirmIfLarge(DataGridView resultGrid, int selectCellCountWarningLevel)
		{
			int selectedCount = resultGrid.SelectedCells.Count;
			if (selectedCount <= selectCellCountWarningLevel)
			{
				return true;
			}
			
			string question = string.Format("There are {0} cells selected for copy to the clipboard. It may take some time.\n\nDo you still wish to proceed?\n\n(Hint: watch for the cell colour change to indicate when the copy is complete.)", selectedCount);
			return AskUser(question, "Proceed with clipboard operation?", false) == 1;
		}
		
		private void OnAdHocToolbarButtonPress(int ImageIndex)
		{
			string todo = "";
			switch (ImageIndex)
			{
				// Image indexes 19, 16, 21, 17, 18 and 24 map to close, execute, clear, enlarge
				// results, enlarge query and export.
				case 19: HideAdhoc(); break;
				case 16: ExecuteCommand(); break;
				case 21: ClearAdhoc(); break;
				case 17: ResplitAdHoc(adhocSplitter, true); break;
				case 18: ResplitAdHoc(adhocSplitter, false); break;
				case 24: ExportGridToExcel(true); break;
			}
			if (todo.Length>0)
				MessageBox.Show( todo,"Toolbar Todo" );
		}
		
		/// <summary>
		/// Pastes plain text only, and stops Ctrl-E reaching the text box.
		/// </summary>
		void CheckAndHandleCtrlV(RichTextBox tb, KeyEventArgs e)
		{
			if (  (Control.ModifierKeys & Keys.Control) == Keys.Control
			    && e.KeyCode == Keys.E)
			{
				// Ctrl+E is swallowed on KeyDown, so no character is typed; execution happens in
				// textCommands_KeyUp.
				e.Handled = true;
			}
			
			if ((e.Control && e.KeyCode == Keys.V) || (e.Shift && e.KeyCode == Keys.Insert))
			{
				// Pastes plain text only, dropping rich formatting from the source.
				tb.Paste(DataFormats.GetFormat("Text"));
				e.Handled = true;
			}
		}
		
		void CheckAndHandleCtrlE(KeyEventArgs e, bool execute)
		{
			if (  (Control.ModifierKeys & Keys.Control) == Keys.Control
			    && e.KeyCode == Keys.E)
			{
				e.Handled = true;
				if (execute)
				{
					ExecuteCommand();
				}
			}
			
			// Handled explicitly in order to over-ride the default shifting of focus for this particular
			// keycode.
			if (  (Control.ModifierKeys & Keys.Control) == Keys.Control
			    && e.KeyCode == Keys.F4)
			{
				// Ctrl+F4 closes the pane instead of moving focus.
				e.Handled = true;
				HideAdhoc();
			}
			
			// The editor text is reported to the presenter after every key release.
			currentPresenter.AdHocCommandTextChanged(textCommands.Text);
		}

		void ExecuteCommand()
		{
			// The selected text runs if there is any, otherwise the whole editor; an empty editor
			// does nothing.
			string commandtext = textCommands.SelectedText;
			if (commandtext.Length == 0)
			{
				commandtext = textCommands.Text;
			}
			if (commandtext.Length == 0)
			{
				return;
			}
			
			try
			{
				// Execute and Clear stay disabled until AdhocQueryComplete re-enables them.
				SetAdhocToolbarStatus(false);
				textMessages.Text = "Working...\nClose the ad-hoc query window to prevent a very large result from displaying.";
				ShowAdHocMessages();
				this.Refresh();
				
				Command command = new Command(Commands.Cmnd.Adhoc);
				ViewContext context = new ViewContext(command);
				context.Command = command;
				context.FilterString = commandtext;
				// The presenter runs the query on another thread and reports back through
				// AdhocQueryComplete.
				currentPresenter.RunThreadedAdhocQuery(command, context);
			}
			catch (System.Exception ex)
			{
				this.textMessages.Text = ex.Message;
			    ShowAdHocMessages();
				toolStripStatusMessage.Text = "!Error";
				// An error thrown before the query starts goes through the normal completion path,
				// so the toolbar is enabled again.
				AdhocQueryComplete(null);
			}
		}
		
		void SetAdhocToolbarStatus(bool state)
		{
			tbAdhocExecute.Enabled = state;
			tbAdhocClear.Enabled = state;
		}
		
		public void AdhocQueryComplete(DataTable table)
		{
			// special case, query window is not shown, notify the user to help,
			// BUT still dump unusual results out
			if (!IsAdhocShown)
			{
				// With the pane closed the result is not shown; only a note is written.
				textMessages.Text = "Command completed.";
				if (table != null)
				{
					textMessages.Text += "\nResult not loaded into grid";
				}
				SetResults(null);
				ShowAdHocMessages();
			}
			else
			{
				if (table != null)
				{
					DataTableExtraInfoManager dtMgr = new DataTableExtraInfoManager(table);
					// The MESSAGE entry of the table's extra info is appended to the completion
					// note, empty when absent.
					string message = dtMgr.GetExtraInfo("MESSAGE", "");
					int rowcount = table.Rows.Count;
					
					textMessages.Text = "Command completed";
					textMessages.Text += string.Format("\n{0}", message);
					
					// dgResults.Visible = false fixes a weird bug wherein the grid
					// doesn't really like self closing of a resultset.
					
					dgResults.Visible = false;
					// The old result is unbound before the new one is bound.
					SetResults(null);
					SetResults(table);
					dgResults.ReadOnly = true;
					dgResults.Visible = true;
				}
				
				// With no table or no columns the Messages tab is shown, otherwise Results.
				if (table == null || table.Columns.Count == 0)
				{
					ShowAdHocMessages();
				}
				else
				{
					ShowAdHocResults();
				}

				//and back to the text editor so user can see the output
				textCommands.Focus();
			}
			SetAdhocToolbarStatus(true);
		}
		
		void ShowAdHocMessages()
		{
			AdhocResultPanel.SelectedIndex = 0;
		}
		
		void ShowAdHocResults()
		{
			AdhocResultPanel.SelectedIndex = 1;
		}
		
		void ClearAdhoc()
		{
			textCommands.Text = "";
			currentPresenter.AdHocCommandTextChanged("");
			textMessages.Text = "";
			ShowAdHocMessages();
			SetResults(null);
		}

		private void SetResults(DataTable dt)
		{
			dgResults.BindDataTable(dt, false);
			string statusText = "";
			if (dt != null)
			{
				// For example "Done: 25 rows"; null clears the status.
				statusText = string.Format("Done: {0} rows", dt.Rows.Count);
			}
			toolStripStatusMessage.Text = statusText;
		}
		
		private DataTable GetResults()
		{
			// The results grid's BindingSource wraps the bound table; null means no result.
			BindingSource bSource = (BindingSource)dgResults.DataSource;
			if (bSource == null)
			{
				return null;
			}
			
			return (DataTable)bSource.DataSource;
		}
		
		bool ReturnsData(string script)
		{
			if (script.ToUpper().IndexOf("SELECT ") == -1)
			{
				return false;
			}
			return true;
		}

		private void ResplitAdHoc(SplitContainer splitter, bool enlargeResults)
		{
			int divisions = 5;
			int s;
			if (!enlargeResults)
			{
				Size size = splitter.Size;
				// Splits in fifths: in a 500 px pane, enlarging the query puts the splitter at
				// 400, and enlarging the results puts it at 100.
				s = (size.Height * (divisions-1))/divisions;
			}
			else
			{
				s= splitter.Size.Height / divisions;
			}
			splitter.SplitterDistance = s;
		}
		#endregion AdHoc Handlers
		
		#region import/export
		private void ExportGridToExcel(bool allowCSV)
		{
			// Exports only an existing result, with the query text, selected or whole, and the
			// connection passed along.
			DataTable dt = GetResults();
			if (dt == null)
			{
				return;
			}
			
			string commandtext = textCommands.SelectedText;
			if (commandtext.Length == 0)
			{
				commandtext = textCommands.Text;
			}
			ConnectionInfo ci = currentPresenter.Model.GetCurrentConnection();
			currentPresenter.UserRequestedExportToExcel(dt, "DbViewSharpQuery", ci, commandtext, allowCSV);
		}
		#endregion import/export
		#endregion Ad Hoc SQL query window related
		
		#region Auto-Refresh
		void timerRefresh_Tick(object sender, EventArgs e)
		{
			// Each tick repeats the current command through the presenter with the current search
			// text.
			currentPresenter.UserRequestedRefresh(FilterText);
		}
		#endregion
		
		#region FastFind Mode
		/// <summary>
		/// When on, each change of the search text filters the grid at once instead of waiting for
		/// Go.
		/// </summary>
		bool FastFindActivated = false;
		void comboSearchPart_TextChanged(object sender, EventArgs e)
		{
			ComboBox cb = sender as ComboBox;
			if (FastFindActivated)
			{
				int minPatternLength = 0;
				// The text goes through Helper.SqlToRegex before filtering; a minimum length of 0
				// applies even an empty pattern.
				currentGrid.ApplyRegexFilter( Helper.SqlToRegex(cb.Text, true), minPatternLength);
				UpdateStatusBarFastFindCount();
			}
		}
		
		void comboSearchPart_KeyDown(object sender, KeyEventArgs e)
		{
			ComboBox cb = sender as ComboBox;
			if (e.KeyCode == Keys.Escape)
			{
				// The first Escape clears the search box; a second, on an empty box, goes back.
				if (comboSearchPart.Text.Length > 0)
				{
					comboSearchPart.Text = "";
				}
				else
				{
					currentPresenter.UserRequestedBack();
				}
				e.Handled = true;
			}
		}
		#endregion FastFind Mode
	}
}
