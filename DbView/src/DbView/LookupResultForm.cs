/*
 * Runs a lookup query against a data source and shows the returned rows in a read-only grid. On
 * Load, the form asks the data source for its optional lookup interface and builds a lookup
 * command from the model and the search data. It then fetches a table, tags each column that has a
 * stored lookup key in LookupInfo, and binds the table to the grid. Right-clicking a cell either
 * copies the selection or, for a single tagged column, shows a menu whose Lookup item opens
 * another instance of this form for the selected values. Modify edits the model in a dialog, saves
 * it to LookupInfo, and reruns the query.
 */
using DbView.Resources;
using DbViewDriver;
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace DbView {
	public class LookupResultForm : Form {
		/// <summary>
		/// Only stores the inputs and styles the grid, which overrides the designer's settings; no
		/// query runs until the Load event.
		/// </summary>
		public LookupResultForm(IDataSource dataSourceIn, String connectionNameIn, LookupModel modelIn, String searchDataIn) {
			InitializeComponent();
			this.searchData = searchDataIn;
			this.dataSource = dataSourceIn;
			this.connectionName = connectionNameIn;
			this.model = modelIn;
			this.lookupResults.AllowUserToAddRows = false;
			this.lookupResults.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;
			this.lookupResults.BackgroundColor = System.Drawing.SystemColors.Desktop;
			this.lookupResults.BorderStyle = BorderStyle.None;
			this.lookupResults.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((Byte)(0)));
			this.lookupResults.GridColor = System.Drawing.SystemColors.ControlLight;
			this.lookupResults.Name = "results";
			this.lookupResults.RowHeadersWidth = 32;
			this.lookupResults.RowTemplate.Height = 18;
			this.lookupResults.RowTemplate.Resizable = DataGridViewTriState.True;
		}
		private void LookupResultForm_Load(object sender, EventArgs e) {
			this.ExecuteCommand();
		}
		private void btnClose_Click(object sender, EventArgs e) {
			this.Close();
		}
		private void ExecuteCommand() {
			// An empty search string leaves the grid empty and skips the query. The string must
			// not be null, because this check is outside the try block.
			if (this.searchData.Length == 0) {
				return;
			}
			try {
				// If the data source does not provide the lookup interface, the method does
				// nothing and shows no message.
				Object optionalLookup = this.dataSource.TryToGetOptionalInterface(OptionalInterface.Lookup);
				if (optionalLookup != null) {
					ILookup lookupDef = optionalLookup as ILookup;
					// The text built by the driver is passed as the FilterString of a Lookup
					// command context, and BuildTable runs it.
					String lookupCommandString = lookupDef.BuildLookupCommand(model.LookupTable, model.SelectedFields.ToArray(), model.LookupField, this.searchData);
					Command filterCommand = new Command(Commands.Cmnd.Lookup);
					ViewContext fetchContext = new ViewContext(filterCommand);
					fetchContext.Command = filterCommand;
					fetchContext.FilterString = lookupCommandString;
					DataTable resultTable = this.dataSource.BuildTable(filterCommand, fetchContext);
					DataTableExtraInfoManager extraInfoManager = new DataTableExtraInfoManager(resultTable);
					// The lookup tags must be attached before binding, because IsLookupColumn and
					// MakeLookupModel read them back from the bound table later.
					AttachLookupInfo(resultTable, model.LookupTable, extraInfoManager);
					this.lookupResults.Visible = false;
					this.lookupResults.DataSource = null;
					this.lookupResults.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.None;
					this.lookupResults.DefaultCellStyle.WrapMode = DataGridViewTriState.False;
					var bs = new BindingSource();
					bs.DataSource = resultTable;
					this.lookupResults.DataSource = bs;
					this.lookupResults.ReadOnly = true;
					this.lookupResults.Visible = true;
					this.lookupResults.DecorateTable(true, true);
				}
			} catch (Exception x) {
				// Any failure in building or fetching is only shown as a message box, and the grid
				// keeps whatever it showed before.
				MessageBox.Show(x.Message);
			}
		}
		private void AttachLookupInfo(DataTable dataTable, String tableName, DataTableExtraInfoManager infoManager) {
			// Attach infomation about lookup keys to dataTable
			Object optionalLookup = this.dataSource.TryToGetOptionalInterface(OptionalInterface.Lookup);
			if (optionalLookup != null) {
				// The key is built with an empty field name, so only the driver, connection and
				// table are given to FindKeysForTable.
				LookupInfo.Key key = new LookupInfo.Key(dataSource.DriverName, connectionName, tableName, "");
				LookupInfo.Key[] keys = LookupInfo.Instance.FindKeysForTable(key);
				// A key is tagged only when it has stored data and its Field names a column in the
				// result; all other keys are skipped.
				foreach (LookupInfo.Key k in keys) {
					LookupInfo.Data data = LookupInfo.Instance.FindData(k);
					if (data != null) {
						DataColumn column = dataTable.Columns[k.Field];
						if (column != null) {
							infoManager.SetLookupKey(column, k.Table, k.Field);
						}
					}
				}
			}
		}
		private void Results_MouseDown(object sender, MouseEventArgs e) {
			DbViewDataGridView grid = (DbViewDataGridView)sender;
			OnMouseDownInGrid(grid, e.X, e.Y, e.Button == MouseButtons.Right);
		}
		private void OnMouseDownInGrid(DbViewDataGridView grid, int gridX, int gridY, bool isRightClick) {
			// Only hits on data cells do anything; header and other hits fall through unchanged.
			DataGridView.HitTestInfo hit = grid.HitTest(gridX, gridY);
			switch (hit.Type) {
				case DataGridViewHitTestType.Cell:
					bool sameCell = false;
					foreach (DataGridViewCell cell in grid.SelectedCells) {
						if (cell.ColumnIndex == hit.ColumnIndex && cell.RowIndex == hit.RowIndex) {
							sameCell = true;
							break;
						}
					}
					// A click inside the current selection keeps it, so a right-click can act on a
					// multi-cell selection. A click elsewhere makes the hit cell current and
					// selects only that cell.
					if (!sameCell) {
						grid.CurrentCell = grid.Rows[hit.RowIndex].Cells[hit.ColumnIndex]; // This also deselects all selected cells 
					}
					if (isRightClick) {
						bool singleColumnSelected = IsSingleColumnSelected(grid);
						// The lookup menu appears only when the selection is a single column that
						// carries a lookup tag. Otherwise a right-click copies at once.
						bool isLookupCell = singleColumnSelected && IsLookupColumn(grid, hit.ColumnIndex);
						if (isLookupCell) {
							ShowLookupContextMenu(grid, gridX, gridY, hit.ColumnIndex);
						} else {
							CopyGridCellData(grid, hit.ColumnIndex);
						}
					}
					break;
				case DataGridViewHitTestType.ColumnHeader:
					break;
				case DataGridViewHitTestType.RowHeader:
					break;
				default:
					break;
			}
		}
		private void Results_MouseDoubleClick(object sender, MouseEventArgs e) {
			DbViewDataGridView grid = (DbViewDataGridView)sender;
			DataGridView.HitTestInfo hit = grid.HitTest(e.X, e.Y);
			switch (hit.Type) {
				case DataGridViewHitTestType.Cell:
					InvokeDefaultPopup();
					break;
				case DataGridViewHitTestType.ColumnHeader:
					break;
				case DataGridViewHitTestType.RowHeader:
					InvokeDefaultPopup();
					break;
				default:
					break;
			}
		}

		private void CopyGridCellData(DbViewDataGridView grid, int columnIndex) {
			DataRow dataRow;
			Helper.GetSelectedRow(grid, out dataRow);
			Clipboard.SetDataObject(grid.GetClipboardContent());
			// Cell selection feedback at RightButtonClick
			Color selectedCellColor = grid.DefaultCellStyle.SelectionBackColor;
			grid.DefaultCellStyle.SelectionBackColor = Color.Red;
			grid.Refresh();
			// Blocks the UI thread for 100 ms so that the red selection is painted before the
			// original colour is restored.
			System.Threading.Thread.Sleep(100);
			grid.DefaultCellStyle.SelectionBackColor = selectedCellColor;
			grid.Refresh();
		}

		private void InvokeDefaultPopup() {
		}
		private void ShowLookupContextMenu(DbViewDataGridView grid, int gridX, int gridY, int columnIndex) {
			ContextMenu menu = new ContextMenu();
			// The Tag carries the clicked column index to the menu handlers.
			menu.MenuItems.Add(new MenuItem("Lookup", new EventHandler(RightClickLookup_Click)) {Tag = columnIndex}); 
			menu.MenuItems.Add(new MenuItem("Copy", new EventHandler(RightClickCopy_Click)) {Tag = columnIndex}); 
			menu.Show(grid, new System.Drawing.Point(gridX, gridY));
			return;
		}
		private void RightClickCopy_Click(object sender, EventArgs e) {
			MenuItem menuItem = sender as MenuItem;
			int columnIndex = Convert.ToInt32(menuItem.Tag);
			CopyGridCellData(this.lookupResults, columnIndex);
		}
		private void RightClickLookup_Click(object sender, EventArgs e) {
			// Get data
			MenuItem menuItem = sender as MenuItem;
			int columnIndex = Convert.ToInt32(menuItem.Tag);
			// The selection goes through the system clipboard, replacing its contents, and its
			// text becomes a quoted SQL-style list.
			Clipboard.SetDataObject(this.lookupResults.GetClipboardContent());
			String lookupKey = Clipboard.GetText();
			// For example, cells A and O'B on two rows give "A\r\nO'B", then "A\nO''B", then
			// "A','O''B", and finally 'A','O''B'.
			lookupKey = "'" + lookupKey.Replace("'", "''").Replace("\r\n", "\n").Replace("\n", "','") + "'";
			// Prepare lookup model
			LookupModel newModel = MakeLookupModel(this.lookupResults, columnIndex);
			// Run lookup
			LookupResultForm dlg = new LookupResultForm(this.dataSource, this.connectionName, newModel, lookupKey);
			// The new form is modeless, so lookups can be chained into several open windows.
			dlg.Show();
		}
		private bool IsLookupColumn(DbViewDataGridView grid, int columnIndex) {
			DataTable table = grid.GridDataTable;
			DataTableExtraInfoManager manager = new DataTableExtraInfoManager(table);
			String lookupField = manager.GetLookupKeyField(table.Columns[columnIndex]);
			if (!String.IsNullOrEmpty(lookupField)) {
				return true;
			}
			return false;
		}
		/// <summary>
		/// Relies on the grid's tab-separated clipboard text: any tab means cells from more than
		/// one column are selected.
		/// </summary>
		private bool IsSingleColumnSelected(DbViewDataGridView grid) {
			DataObject clipboardContent = grid.GetClipboardContent();
			if (!clipboardContent.ContainsText()) {
				return false;
			}
			String data = clipboardContent.GetText();
			return !data.Contains("\t");
		}
		/// <summary>
		/// Reads the table and field that AttachLookupInfo tagged on the column, then loads their
		/// stored LookupInfo data into a new model.
		/// </summary>
		private LookupModel MakeLookupModel(DbViewDataGridView grid, int columnIndex) {
			DataTable table = grid.GridDataTable;
			DataTableExtraInfoManager manager = new DataTableExtraInfoManager(table);
			LookupModel newModel = new LookupModel();
			newModel.Table = manager.GetLookupKeyTable(table.Columns[columnIndex]);
			newModel.Field = manager.GetLookupKeyField(table.Columns[columnIndex]);
			LookupInfo.Key newKey = new LookupInfo.Key(this.dataSource.DriverName, this.connectionName, newModel.Table, newModel.Field);
			LookupInfo.Data newData = LookupInfo.Instance.FindData(newKey);
			return LookupModel.DataTransfer(newKey, newData);
		}
		private void btnModify_Click(object sender, EventArgs e) {
			Object optionalLookup = this.dataSource.TryToGetOptionalInterface(OptionalInterface.Lookup);
			ILookup lookupDef = optionalLookup as ILookup;
			// Requires the data source to provide the lookup interface, because lookupDef is used
			// without a null check.
			LookupEditController controller = new LookupEditController(lookupDef.GetSchemaInfo(), this.model);
			LookupEditForm dlg = new LookupEditForm(controller);
			// On OK, the edited model is stored under its table and field, the config is saved,
			// and the query is run again with the same search data.
			if (dlg.ShowDialog(this) == DialogResult.OK) {
				// Store key & lookup data
				LookupInfo.Key key = new LookupInfo.Key(this.dataSource.DriverName, this.connectionName, this.model.Table, this.model.Field);
				LookupInfo.Data data = LookupModel.DataTransfer(this.model, key);
				LookupInfo.Instance.AddLookup(key, data);
				LookupInfo.Instance.SaveConfig();
				// Rerun the lookups
				this.ExecuteCommand();
			}
		}
		private void btnEnlarge_Click(object sender, EventArgs e) {
			Rectangle bounds = this.Bounds;
			// The width grows by half and is capped at 1000. For example, 600 becomes 900, and 900
			// becomes 1350, which is capped to 1000.
			int newWidth = bounds.Width * 3 / 2;
			if (newWidth > 1000) {
				newWidth = 1000;
			}
			SetBounds(bounds.X, bounds.Y, newWidth, bounds.Height);
		}
		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		private void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LookupResultForm));
			this.panel1 = new System.Windows.Forms.Panel();
			this.btnModify = new System.Windows.Forms.Button();
			this.btnClose = new System.Windows.Forms.Button();
			this.statusStrip1 = new System.Windows.Forms.StatusStrip();
			this.lookupResults = new DbViewDataGridView();
			this.btnEnlarge = new System.Windows.Forms.Button();
			this.panel1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.lookupResults)).BeginInit();
			this.SuspendLayout();
			// 
			// panel1
			// 
			this.panel1.BackColor = System.Drawing.SystemColors.Info;
			this.panel1.Controls.Add(this.btnEnlarge);
			this.panel1.Controls.Add(this.btnModify);
			this.panel1.Controls.Add(this.btnClose);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(469, 29);
			this.panel1.TabIndex = 0;
			// 
			// btnModify
			// 
			this.btnModify.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnModify.Location = new System.Drawing.Point(165, 3);
			this.btnModify.Name = "btnModify";
			this.btnModify.Size = new System.Drawing.Size(75, 23);
			this.btnModify.TabIndex = 2;
			this.btnModify.Text = "&Modify";
			this.btnModify.UseVisualStyleBackColor = true;
			this.btnModify.Click += new System.EventHandler(this.btnModify_Click);
			// 
			// btnClose
			// 
			this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnClose.Location = new System.Drawing.Point(3, 3);
			this.btnClose.Name = "btnClose";
			this.btnClose.Size = new System.Drawing.Size(75, 23);
			this.btnClose.TabIndex = 0;
			this.btnClose.Text = "&Close";
			this.btnClose.UseVisualStyleBackColor = true;
			this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
			// 
			// statusStrip1
			// 
			this.statusStrip1.Location = new System.Drawing.Point(0, 200);
			this.statusStrip1.Name = "statusStrip1";
			this.statusStrip1.Size = new System.Drawing.Size(469, 22);
			this.statusStrip1.TabIndex = 2;
			this.statusStrip1.Text = "statusStrip1";
			// 
			// lookupResults
			// 
			this.lookupResults.AutoSizeMaximumWidth = 700;
			this.lookupResults.BigTableCellCount = 30000;
			this.lookupResults.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.lookupResults.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lookupResults.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
			this.lookupResults.Location = new System.Drawing.Point(0, 29);
			this.lookupResults.Name = "lookupResults";
			this.lookupResults.Size = new System.Drawing.Size(469, 171);
			this.lookupResults.TabIndex = 1;
			this.lookupResults.MouseDown += new System.Windows.Forms.MouseEventHandler(this.Results_MouseDown);
			// 
			// btnEnlarge
			// 
			this.btnEnlarge.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnEnlarge.Location = new System.Drawing.Point(84, 3);
			this.btnEnlarge.Name = "btnEnlarge";
			this.btnEnlarge.Size = new System.Drawing.Size(75, 23);
			this.btnEnlarge.TabIndex = 1;
			this.btnEnlarge.Text = "&Enlarge";
			this.btnEnlarge.UseVisualStyleBackColor = true;
			this.btnEnlarge.Click += new System.EventHandler(this.btnEnlarge_Click);
			// 
			// LookupResultForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btnClose;
			this.ClientSize = new System.Drawing.Size(469, 222);
			this.Controls.Add(this.lookupResults);
			this.Controls.Add(this.statusStrip1);
			this.Controls.Add(this.panel1);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "LookupResultForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Lookup Data";
			this.Load += new System.EventHandler(this.LookupResultForm_Load);
			this.panel1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.lookupResults)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		/// <summary>
		/// The driver name of this source, together with connectionName, scopes every LookupInfo
		/// key that this form reads or writes.
		/// </summary>
		private IDataSource dataSource;
		private String connectionName;
		private LookupModel model;
		/// <summary>
		/// These are the values that are searched for. They are kept so that Modify can rerun the
		/// same lookup.
		/// </summary>
		private String searchData;
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Button btnClose;
		private System.Windows.Forms.StatusStrip statusStrip1;
		private DbViewDataGridView lookupResults;
		private System.Windows.Forms.Button btnModify;
		private System.Windows.Forms.Button btnEnlarge;
	}
}
