/*
 * A Windows Forms window where the user types commands, runs either the selected text or the whole
 * text against the data source given at construction, and sees the returned table in a grid and
 * any message text in a text box. The constructor records the data source's connection string, and
 * every execution compares it with the data source's current one, refusing to run when they
 * differ. Execution starts from the Go button or Ctrl+E. Other buttons move the splitter, enlarge
 * or restore the window, and clear the command text.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace DbView
{
    public class AdhocQueryWindow : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.SplitContainer splitContainer1;
		private System.Windows.Forms.RichTextBox textCommands;
		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.TabPage tabPageMessages;
		private System.Windows.Forms.TabPage tabPageResults;
		private System.Windows.Forms.DataGridView dgResults;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Button btnClose;
		private System.Windows.Forms.Button btnExecute;
		private System.Windows.Forms.RichTextBox textMessages;
		private System.Windows.Forms.Button btnResize;
		private System.Windows.Forms.Button btnClear;
		private System.Windows.Forms.StatusStrip statusQuery;
		private System.Windows.Forms.ToolStripStatusLabel toolStripStatusMessage;
		private System.Windows.Forms.ToolStripStatusLabel toolStripStatusWarning;
		private System.Windows.Forms.Button btnToggle;
		/// <summary>
		/// Window bounds saved just before enlarging, and reapplied when the zoom button is clicked
		/// while it reads Restore.
		/// </summary>
		private Rectangle holdBounds;
        private DbViewDriver.IDataSource dataSource;
        /// <summary>
        /// Snapshot of the data source's connection string taken in the constructor, used by
        /// ExecuteCommand to detect that the shared data source now points elsewhere.
        /// </summary>
        private string connectionString;
		
		/// <summary>
		/// Lines ending in an underscore are joined into one paragraph line by ReformatMessage
		/// before display.
		/// </summary>
		private const string WRONG_CONNECTION_MESSAGE = @"
I'm sorry, but this query or command cannot be executed. This is due to a limitation_
of the program. Since opening the Adhoc query window you have connected to a different_
database or switched tabs. You can still execute this command, but you need_
to reconnect or switch back to a tab that is connected to the same database that this_
window is connected to. You can see which one from the window caption.

If you genuinely intended to execute the SQL on the database that the current tab is connected_
to then open another adhoc query window, paste in the SQL and execute it from there.
";

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AdhocQueryWindow));
			splitContainer1 = new System.Windows.Forms.SplitContainer();
			textCommands = new System.Windows.Forms.RichTextBox();
			tabControl1 = new System.Windows.Forms.TabControl();
			tabPageMessages = new System.Windows.Forms.TabPage();
			textMessages = new System.Windows.Forms.RichTextBox();
			tabPageResults = new System.Windows.Forms.TabPage();
			dgResults = new System.Windows.Forms.DataGridView();
			panel1 = new System.Windows.Forms.Panel();
			btnToggle = new System.Windows.Forms.Button();
			btnResize = new System.Windows.Forms.Button();
			btnClear = new System.Windows.Forms.Button();
			btnClose = new System.Windows.Forms.Button();
			btnExecute = new System.Windows.Forms.Button();
			statusQuery = new System.Windows.Forms.StatusStrip();
			toolStripStatusMessage = new System.Windows.Forms.ToolStripStatusLabel();
			toolStripStatusWarning = new System.Windows.Forms.ToolStripStatusLabel();
			splitContainer1.Panel1.SuspendLayout();
			splitContainer1.Panel2.SuspendLayout();
			splitContainer1.SuspendLayout();
			tabControl1.SuspendLayout();
			tabPageMessages.SuspendLayout();
			tabPageResults.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(dgResults)).BeginInit();
			panel1.SuspendLayout();
			statusQuery.SuspendLayout();
			SuspendLayout();
			// 
			// splitContainer1
			// 
			splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
			splitContainer1.Location = new System.Drawing.Point(0, 30);
			splitContainer1.Name = "splitContainer1";
			splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
			splitContainer1.Panel1.Controls.Add(textCommands);
			splitContainer1.Panel2.Controls.Add(tabControl1);
			splitContainer1.Size = new System.Drawing.Size(656, 310);
			splitContainer1.SplitterDistance = 184;
			splitContainer1.TabIndex = 0;
			// 
			// textCommands
			// 
			textCommands.Dock = System.Windows.Forms.DockStyle.Fill;
			textCommands.Font = new System.Drawing.Font("Lucida Console", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			textCommands.Location = new System.Drawing.Point(0, 0);
			textCommands.Name = "textCommands";
			textCommands.Size = new System.Drawing.Size(656, 184);
			textCommands.TabIndex = 0;
			textCommands.Text = "";
			textCommands.KeyDown += new System.Windows.Forms.KeyEventHandler(TextCommands_KeyDown);
			textCommands.KeyUp += new System.Windows.Forms.KeyEventHandler(TextCommands_KeyUp);
			// 
			// tabControl1
			// 
			tabControl1.Controls.Add(tabPageMessages);
			tabControl1.Controls.Add(tabPageResults);
			tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
			tabControl1.Location = new System.Drawing.Point(0, 0);
			tabControl1.Margin = new System.Windows.Forms.Padding(1);
			tabControl1.Name = "tabControl1";
			tabControl1.SelectedIndex = 0;
			tabControl1.Size = new System.Drawing.Size(656, 122);
			tabControl1.TabIndex = 0;
			// 
			// tabPageMessages
			// 
			tabPageMessages.Controls.Add(textMessages);
			tabPageMessages.Location = new System.Drawing.Point(4, 22);
			tabPageMessages.Name = "tabPageMessages";
			tabPageMessages.Padding = new System.Windows.Forms.Padding(3);
			tabPageMessages.Size = new System.Drawing.Size(648, 96);
			tabPageMessages.TabIndex = 0;
			tabPageMessages.Text = "Messages";
			tabPageMessages.UseVisualStyleBackColor = true;
			// 
			// textMessages
			// 
			textMessages.Dock = System.Windows.Forms.DockStyle.Fill;
			textMessages.Location = new System.Drawing.Point(3, 3);
			textMessages.Margin = new System.Windows.Forms.Padding(1);
			textMessages.Name = "textMessages";
			textMessages.Size = new System.Drawing.Size(642, 90);
			textMessages.TabIndex = 0;
			textMessages.Text = "";
			// 
			// tabPageResults
			// 
			tabPageResults.Controls.Add(dgResults);
			tabPageResults.Location = new System.Drawing.Point(4, 22);
			tabPageResults.Name = "tabPageResults";
			tabPageResults.Padding = new System.Windows.Forms.Padding(3);
			tabPageResults.Size = new System.Drawing.Size(648, 96);
			tabPageResults.TabIndex = 1;
			tabPageResults.Text = "Results";
			tabPageResults.UseVisualStyleBackColor = true;
			// 
			// dgResults
			// 
			dgResults.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.AllCells;
			dgResults.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			dgResults.Dock = System.Windows.Forms.DockStyle.Fill;
			dgResults.Location = new System.Drawing.Point(3, 3);
			dgResults.Name = "dgResults";
			dgResults.Size = new System.Drawing.Size(642, 90);
			dgResults.TabIndex = 0;
			// 
			// panel1
			// 
			panel1.BackColor = System.Drawing.SystemColors.Info;
			panel1.Controls.Add(btnToggle);
			panel1.Controls.Add(btnResize);
			panel1.Controls.Add(btnClear);
			panel1.Controls.Add(btnClose);
			panel1.Controls.Add(btnExecute);
			panel1.Dock = System.Windows.Forms.DockStyle.Top;
			panel1.Location = new System.Drawing.Point(0, 0);
			panel1.Name = "panel1";
			panel1.Size = new System.Drawing.Size(656, 30);
			panel1.TabIndex = 0;
			// 
			// btnToggle
			// 
			btnToggle.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			btnToggle.BackColor = System.Drawing.SystemColors.Control;
			btnToggle.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
			btnToggle.Location = new System.Drawing.Point(415, 4);
			btnToggle.Name = "btnToggle";
			btnToggle.Size = new System.Drawing.Size(75, 23);
			btnToggle.TabIndex = 2;
			btnToggle.Text = "&Toggle";
			btnToggle.UseVisualStyleBackColor = false;
			btnToggle.Click += new System.EventHandler(BtnToggle_Click);
			// 
			// btnResize
			// 
			btnResize.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			btnResize.BackColor = System.Drawing.SystemColors.Control;
			btnResize.Location = new System.Drawing.Point(495, 4);
			btnResize.Name = "btnResize";
			btnResize.Size = new System.Drawing.Size(75, 23);
			btnResize.TabIndex = 3;
			btnResize.Text = "&Enlarge";
			btnResize.UseVisualStyleBackColor = false;
			btnResize.Click += new System.EventHandler(BtnZoom_Click);
			// 
			// btnClear
			// 
			btnClear.BackColor = System.Drawing.SystemColors.Control;
			btnClear.Location = new System.Drawing.Point(85, 4);
			btnClear.Name = "btnClear";
			btnClear.Size = new System.Drawing.Size(75, 23);
			btnClear.TabIndex = 1;
			btnClear.Text = "&Clear";
			btnClear.UseVisualStyleBackColor = false;
			btnClear.Click += new System.EventHandler(BtnClear_Click);
			// 
			// btnClose
			// 
			btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			btnClose.BackColor = System.Drawing.SystemColors.Control;
			btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			btnClose.Location = new System.Drawing.Point(574, 4);
			btnClose.Name = "btnClose";
			btnClose.Size = new System.Drawing.Size(75, 23);
			btnClose.TabIndex = 4;
			btnClose.Text = "&Close";
			btnClose.UseVisualStyleBackColor = false;
			btnClose.Click += new System.EventHandler(BtnClose_Click);
			// 
			// btnExecute
			// 
			btnExecute.BackColor = System.Drawing.SystemColors.Control;
			btnExecute.Location = new System.Drawing.Point(6, 4);
			btnExecute.Name = "btnExecute";
			btnExecute.Size = new System.Drawing.Size(75, 23);
			btnExecute.TabIndex = 0;
			btnExecute.Text = "&Go";
			btnExecute.UseVisualStyleBackColor = false;
			btnExecute.Click += new System.EventHandler(BtnExecute_Click);
			// 
			// statusQuery
			// 
			statusQuery.GripStyle = System.Windows.Forms.ToolStripGripStyle.Visible;
			statusQuery.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            toolStripStatusMessage,
            toolStripStatusWarning});
			statusQuery.Location = new System.Drawing.Point(0, 340);
			statusQuery.Name = "statusQuery";
			statusQuery.Size = new System.Drawing.Size(656, 22);
			statusQuery.TabIndex = 2;
			// 
			// toolStripStatusMessage
			// 
			toolStripStatusMessage.Name = "toolStripStatusMessage";
			toolStripStatusMessage.Size = new System.Drawing.Size(0, 17);
			// 
			// toolStripStatusWarning
			// 
			toolStripStatusWarning.ForeColor = System.Drawing.Color.Red;
			toolStripStatusWarning.Name = "toolStripStatusWarning";
			toolStripStatusWarning.Size = new System.Drawing.Size(336, 17);
			toolStripStatusWarning.Text = "Warning: this window is not designed to handle large data sets";
			// 
			// AdhocQueryWindow
			// 
			AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			CancelButton = btnClose;
			ClientSize = new System.Drawing.Size(656, 362);
			Controls.Add(splitContainer1);
			Controls.Add(panel1);
			Controls.Add(statusQuery);
			Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			Name = "AdhocQueryWindow";
			StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			Text = "DbViewSharp: Adhoc Query Window";
			splitContainer1.Panel1.ResumeLayout(false);
			splitContainer1.Panel2.ResumeLayout(false);
			splitContainer1.ResumeLayout(false);
			tabControl1.ResumeLayout(false);
			tabPageMessages.ResumeLayout(false);
			tabPageResults.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(dgResults)).EndInit();
			panel1.ResumeLayout(false);
			statusQuery.ResumeLayout(false);
			statusQuery.PerformLayout();
			ResumeLayout(false);
			PerformLayout();

		}
        #endregion


		public AdhocQueryWindow(ConnectionInfo connInfo, DbViewDriver.IDataSource dataSource)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			this.Text += ": " + connInfo.Name;

            connectionString = dataSource.ConnectionString;
            this.dataSource = dataSource;
            // Inserts whatever text is on the clipboard, so the window opens preloaded with copied
            // text.
            textCommands.Paste(DataFormats.GetFormat(DataFormats.Text));
        }

        private void BtnClose_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		private void BtnExecute_Click(object sender, System.EventArgs e)
		{
			ExecuteCommand();
		}

		private void BtnToggle_Click(object sender, System.EventArgs e)
		{
			OnToggle();
		}

		private void OnToggle()
		{
			int numberOfParts = 5;
			int addOnBit = 20;
			int currentLocation;

			// With a height of 310 the part is 62; if the splitter sits above 155 it moves to
			// 62*4-20 = 228, otherwise back to 62, so repeated clicks alternate between a small
			// and a large command area.
			currentLocation = splitContainer1.Size.Height / numberOfParts;
			if (splitContainer1.SplitterDistance < (splitContainer1.Size.Height / 2))
			{
				currentLocation = (currentLocation * (numberOfParts - 1)) - addOnBit;
			}
			splitContainer1.SplitterDistance = currentLocation;
		}

		private void ExecuteCommand()
		{
			string script;

			// Runs nothing when the data source has been reconnected since this window opened,
			// showing the explanation on the Messages tab instead.
			if (connectionString != dataSource.ConnectionString)
			{
				textMessages.Text = ReformatMessage(WRONG_CONNECTION_MESSAGE);
				tabControl1.SelectedIndex = 0;
                toolStripStatusMessage.Text = "Execution Blocked";
                return;
            }

            // A selection takes priority, letting the user run one statement out of a larger
            // script.
            script = textCommands.SelectedText;
			if (script.Length == 0)
			{
				script = textCommands.Text;
			}
			// Both selection and text empty: returns without touching the status bar.
			if (script.Length == 0)
			{
				return;
			}

			try
			{
				toolStripStatusMessage.Text = "Working...";

                // The script reaches the data source as the view context's FilterString under the
                // Adhoc command, and the data source builds the result table.
                Command cmd = new Command(Commands.Cmnd.Adhoc);
                ViewContext vc = new ViewContext(cmd);
                vc.Command = cmd;
                vc.FilterString = script;
                DataTable resultsTable = dataSource.BuildTable(cmd, vc);
                var dtem = new DataTableExtraInfoManager(resultsTable);

                // Any message the data source attached to the table under the MESSAGE key, or an
                // empty string when none exists.
                string message = dtem.GetExtraInfo("MESSAGE", "");
				int rowCount = resultsTable.Rows.Count;

				textMessages.Text = "Command completed";
                textMessages.Text += string.Format("\n{0}", message);

                // The grid is hidden and unbound before the new table is attached, then made
                // read-only and shown again.
                dgResults.Visible = false;
                dgResults.DataSource = null;
				dgResults.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.None;
				dgResults.DefaultCellStyle.WrapMode = DataGridViewTriState.False;

                BindingSource bindingSource = new BindingSource();
                bindingSource.DataSource = resultsTable;
                dgResults.DataSource = bindingSource;
                
                dgResults.ReadOnly = true;
				dgResults.Visible = true;

				// A table with no columns means no result set came back, so the Messages tab is
				// shown instead of an empty grid.
				if (resultsTable.Columns.Count == 0)
				{
					tabControl1.SelectedIndex = 0;
				}
				else
				{
					tabControl1.SelectedIndex = 1;
				}
                toolStripStatusMessage.Text = string.Format(@"Done: {0} rows", rowCount);
            }
			catch (Exception ex)
			{
				// Any failure from the data source is reported on the Messages tab, and the grid
				// keeps its previous results.
				textMessages.Text = ex.Message;
				tabControl1.SelectedIndex = 0;
                toolStripStatusMessage.Text = "!Error";
            }
		}

		/// <summary>
		/// Returns a summary of the script that is being executed, from the first n characters
		/// </summary>
		/// <param name="script">Script to be located</param>
		/// <returns>Smaller script</returns>
		private string MakeScriptPart(string script)
		{
			// Cuts at the first newline, capped at 50 characters, and always appends "...":
			// "SELECT a FROM t\nWHERE x=1" gives "SELECT a FROM t...".
			int pos = script.IndexOf('\n');
			if (pos == -1)
			{
				pos = script.Length;
			}
			if (pos > 50)
			{
				pos = 50;
			}
			return script.Substring(0, pos) + "...";
		}

        /// <summary>
        /// Evaluates whether the script is likely to be a query, i.e. does it contain the word SELECT.
        /// </summary>
        /// <param name="script">Script to execute on database</param>
        /// <returns>True if it contains the word SELECT</returns>
        private bool ReturnsData(string script)
		{
			// Upper-casing makes the match case-insensitive, but a space must follow the word, so
			// "SELECT\n*" yields false.
			if (script.ToUpper().IndexOf("SELECT ") == -1)
			{
				return false;
			}
			return true;
		}

		private void TextCommands_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
		}

		private void TextCommands_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// Ctrl+E runs the command when the key is released; the matching KeyDown handler has
			// already marked the keystroke handled.
			if ((ModifierKeys & Keys.Control) == Keys.Control)
			{
				if (e.KeyCode == Keys.E)
				{
					ExecuteCommand();
					e.Handled = true;
				}
			}
		}

		private void TextCommands_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// Marks Ctrl+E as handled on key down so the text box does not process the keystroke
			// itself.
			if ((ModifierKeys & Keys.Control) == Keys.Control)
			{
				if (e.KeyCode == Keys.E)
				{
					e.Handled = true;
				}
			}
		}

		private void BtnZoom_Click(object sender, System.EventArgs e)
		{
			const string ZOOM = "&Enlarge";
			const string RESTORE = "Restor&e";
			Button btn;
			string cap;
			int border = 20;

			btn = (Button) sender;
			cap = btn.Text;

			// The button caption doubles as the state: Restore means the window is currently
			// enlarged.
			if (cap == RESTORE)
			{
				SetBounds(
					holdBounds.Left,
					holdBounds.Top,
					holdBounds.Width,
					holdBounds.Height);

				btn.Text = ZOOM;
			}
			else
			{
				holdBounds = Bounds;
				Rectangle screen = Screen.PrimaryScreen.Bounds;
				// On a 1920x1080 primary screen the window becomes 1900x1060 at (1,1).
				SetBounds(
					1,
					1,
					screen.Width - border,
					screen.Height - border);

				btn.Text = RESTORE;
			}

		}

		private void BtnClear_Click(object sender, System.EventArgs e)
		{
			textCommands.Text = "";
		}

		private string ReformatMessage(string message)
		{
			// Carriage returns are removed first so "_\n" also matches CRLF line endings:
			// "limitation_\r\nof" becomes "limitation of".
			return message.Replace("\r", "").Replace("_\n", " ");
		}
	}
}
