/*
 * Lets the user edit the saved SQLite connections in one modal dialog. The constructor copies each
 * configured connection and maps each copy to its original. The list box items and the copies
 * share indexes. The detail boxes hold one copy at a time: ShowDetails loads them and StoreDetails
 * writes them back. Every action that leaves or uses the shown connection stores the boxes first.
 * OK copies each entry onto its original, or onto a new object for added entries, saves the list
 * and makes the selection current. Cancel saves nothing to the configuration.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Drawing;
using System.Windows.Forms;
using DbView;
using DbViewDriver;

namespace SqliteDriver
{
    /// <summary>
    /// The driver's connection dialog: the list of SQLite connections, each a database file with
    /// an optional password. Edits are made on copies; OK writes them back, saves the list and
    /// makes the selected one current.
    /// </summary>
    class SqliteConnectionForm : Form
    {
        const string DB_FILTER = "SQLite databases (*.db;*.db3;*.sqlite;*.sqlite3)|*.db;*.db3;*.sqlite;*.sqlite3|All files (*.*)|*.*";

        IConnectionConfig config;
        string driverName;
        List<ConnectionInfo> connections;
        /// <summary>
        /// Maps each working copy to the configured object it was copied from. Connections added in
        /// this dialog have no entry, which is how OK tells new entries from existing ones.
        /// </summary>
        Dictionary<ConnectionInfo, ConnectionInfo> originals = new Dictionary<ConnectionInfo, ConnectionInfo>();
        ConnectionInfo shown;   // the connection whose details the boxes hold
        /// <summary>
        /// Set while StoreDetails renames a list item, in case the rename raises
        /// SelectedIndexChanged. The handler then returns at once instead of storing and reloading
        /// the boxes in the middle of a store.
        /// </summary>
        bool storing;

        internal ListBox lbConnections = new ListBox();
        internal TextBox txtName = new TextBox();
        internal TextBox txtFile = new TextBox();
        internal TextBox txtPassword = new TextBox();
        internal CheckBox chkAllowChanges = new CheckBox();
        internal Label lblStatus = new Label();
        internal Button btnAdd, btnDelete, btnBrowse, btnNewFile, btnTest, btnResetPassword, btnOk;

        public SqliteConnectionForm(IConnectionConfig config, string driverName)
        {
            this.config = config;
            this.driverName = driverName;
            Text = "SQLite connections";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            MaximizeBox = false;
            ClientSize = new Size(620, 300);

            lbConnections.SetBounds(12, 12, 180, 238);
            lbConnections.SelectedIndexChanged += new EventHandler(lbConnections_SelectedIndexChanged);
            Controls.Add(lbConnections);
            btnAdd = AddButton("Add", 12, 262, 85, btnAdd_Click);
            btnDelete = AddButton("Delete", 107, 262, 85, btnDelete_Click);

            AddLabel("Name", 15);
            AddLabel("Database file", 45);
            AddLabel("Password", 75);
            txtName.SetBounds(310, 12, 298, 20);
            txtFile.SetBounds(310, 42, 265, 20);
            txtPassword.SetBounds(310, 72, 298, 20);
            txtPassword.PasswordChar = '*';
            chkAllowChanges.Text = "Allow changes (development database)";
            chkAllowChanges.SetBounds(310, 100, 298, 22);
            Controls.Add(txtName);
            Controls.Add(txtFile);
            Controls.Add(txtPassword);
            Controls.Add(chkAllowChanges);
            btnBrowse = AddButton("...", 580, 41, 28, btnBrowse_Click);
            btnNewFile = AddButton("New file...", 310, 132, 90, btnNewFile_Click);
            btnTest = AddButton("Test", 406, 132, 70, btnTest_Click);
            btnResetPassword = AddButton("Reset password...", 482, 132, 126, btnResetPassword_Click);
            lblStatus.SetBounds(210, 170, 398, 80);
            Controls.Add(lblStatus);

            btnOk = AddButton("OK", 452, 262, 75, btnOk_Click);
            Button btnCancel = AddButton("Cancel", 533, 262, 75, null);
            btnCancel.DialogResult = DialogResult.Cancel;
            AcceptButton = btnOk;
            CancelButton = btnCancel;

            connections = new List<ConnectionInfo>();
            foreach (ConnectionInfo original in config.GetConnections())
            {
                // The dialog edits copies, so nothing typed before Cancel reaches the configured
                // connections.
                ConnectionInfo ci = original.CopyTo(new ConnectionInfo());
                originals.Add(ci, original);
                connections.Add(ci);
                lbConnections.Items.Add(ci.Name);
            }
            // Finds the current connection by comparing originals by reference. When none matches,
            // the first entry is chosen. An empty list leaves the index at -1.
            int current = connections.FindIndex(ci => originals[ci] == config.GetCurrentConnection());
            if (current == -1 && connections.Count > 0)
                current = 0;
            lbConnections.SelectedIndex = current;
            // Called directly because setting the index may raise no change event, for example on
            // an empty list where it stays -1. In that case the boxes are blanked.
            ShowDetails();
        }

        Button AddButton(string text, int x, int y, int width, EventHandler click)
        {
            Button button = new Button();
            button.Text = text;
            button.SetBounds(x, y, width, 24);
            if (click != null)
                button.Click += click;
            Controls.Add(button);
            return button;
        }

        void AddLabel(string text, int y)
        {
            Label label = new Label();
            label.Text = text;
            label.SetBounds(210, y, 95, 20);
            Controls.Add(label);
        }

        void ShowDetails()
        {
            int index = lbConnections.SelectedIndex;
            // A selection of -1 clears shown, and later store steps then do nothing.
            shown = (index == -1) ? null : connections[index];
            txtName.Text = (shown == null) ? "" : shown.Name;
            txtFile.Text = (shown == null) ? "" : shown.Database;
            txtPassword.Text = (shown == null) ? "" : shown.PWD;
            chkAllowChanges.Checked = (shown != null) && shown.AllowChanges;
        }

        void StoreDetails()
        {
            if (shown == null)
                return;
            // Name and file are trimmed, but the password is stored exactly as typed.
            shown.Name = txtName.Text.Trim();
            shown.Database = txtFile.Text.Trim();
            shown.PWD = txtPassword.Text;
            shown.AllowChanges = chkAllowChanges.Checked;
            // Because items and connections share indexes, the matching list entry is renamed in
            // place only when the name actually changed.
            int index = connections.IndexOf(shown);
            if ((string)lbConnections.Items[index] != shown.Name)
            {
                storing = true;
                lbConnections.Items[index] = shown.Name;
                storing = false;
            }
        }

        void lbConnections_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The boxes are stored before showing the new selection. Shown still points at the
            // previously selected connection here, so its edits are kept.
            if (storing)
                return;
            StoreDetails();
            ShowDetails();
        }

        void btnAdd_Click(object sender, EventArgs e)
        {
            StoreDetails();
            ConnectionInfo ci = new ConnectionInfo();
            // The default name counts the entries: with two connections, the new one is called
            // SQLite 3. The name can repeat an existing one, for example after a delete.
            ci.Name = string.Format("SQLite {0}", connections.Count + 1);
            ci.Driver = driverName;
            connections.Add(ci);
            lbConnections.Items.Add(ci.Name);
            // Selecting the new entry raises the change event. That stores the old entry and shows
            // the new one's empty file and password.
            lbConnections.SelectedIndex = connections.Count - 1;
            txtFile.Focus();
        }

        void btnDelete_Click(object sender, EventArgs e)
        {
            int index = lbConnections.SelectedIndex;
            if (index == -1)
                return;
            // Shown is cleared first so that the selection change below does not store the boxes
            // into the removed connection.
            shown = null;
            connections.RemoveAt(index);
            lbConnections.Items.RemoveAt(index);
            // Selects the entry that moved into the deleted slot, or the new last entry. Deleting
            // the only entry gives -1 and blank boxes.
            lbConnections.SelectedIndex = Math.Min(index, connections.Count - 1);
            ShowDetails();
        }

        void btnBrowse_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dlg = new OpenFileDialog())
            {
                dlg.Filter = DB_FILTER;
                dlg.FileName = txtFile.Text;
                if (dlg.ShowDialog(this) == DialogResult.OK)
                    txtFile.Text = dlg.FileName;
            }
        }

        void btnNewFile_Click(object sender, EventArgs e)
        {
            using (SaveFileDialog dlg = new SaveFileDialog())
            {
                dlg.Filter = DB_FILTER;
                dlg.FileName = txtFile.Text;
                if (dlg.ShowDialog(this) != DialogResult.OK)
                    return;
                try
                {
                    // Creates an empty database file. The path only goes into the box here; it
                    // reaches the connection when the next store step runs. Errors such as a bad
                    // path appear in the status label and leave the dialog open.
                    SQLiteConnection.CreateFile(dlg.FileName);
                    txtFile.Text = dlg.FileName;
                    lblStatus.Text = string.Format("Created {0}", dlg.FileName);
                }
                catch (Exception ex)
                {
                    lblStatus.Text = ex.Message;
                }
            }
        }

        void btnTest_Click(object sender, EventArgs e)
        {
            StoreDetails();
            if (shown == null)
                return;
            string message;
            // Tests the details just stored from the boxes, not the saved configuration. The
            // message is shown whether or not the test passes.
            Helper.TestConnection(SqliteDataSource.MakeConnectionString(shown), out message);
            lblStatus.Text = message;
        }

        void btnResetPassword_Click(object sender, EventArgs e)
        {
            StoreDetails();
            if (shown == null)
                return;
            // With one label, Ask returns a one-element array on OK.
            string[] answer = PromptForm.Ask(this, "New password for the database file (empty for none)", "Password");
            if (answer == null)
                return;
            try
            {
                // The connection string carries the password stored for this entry, and answer[0]
                // is the new one. The password box changes only if this call succeeds. The
                // configuration gets the new password only when OK is pressed.
                Helper.ResetPassword(SqliteDataSource.MakeConnectionString(shown), answer[0]);
                txtPassword.Text = answer[0];
                lblStatus.Text = "The password has been changed";
            }
            catch (Exception ex)
            {
                lblStatus.Text = ex.Message;
            }
        }

        void btnOk_Click(object sender, EventArgs e)
        {
            StoreDetails();
            // Only the selected entry must have a name and a file. Other entries are saved as they
            // stand.
            if (shown == null || shown.Name.Length == 0 || shown.Database.Length == 0)
            {
                lblStatus.Text = "Choose a connection with a name and a database file";
                return;
            }
            List<ConnectionInfo> saved = new List<ConnectionInfo>();
            foreach (ConnectionInfo ci in connections)
            {
                ConnectionInfo original;
                // Existing entries are copied back onto the object they came from; added entries
                // are copied onto fresh objects. Deleted entries are simply left out of the list
                // that is saved.
                saved.Add(ci.CopyTo(originals.TryGetValue(ci, out original) ? original : new ConnectionInfo()));
            }
            config.Save(saved);
            // Saved is built in the same order as connections, so the shown entry's index picks
            // out its saved counterpart.
            config.SetCurrentConnection(saved[connections.IndexOf(shown)]);
            DialogResult = DialogResult.OK;
        }
    }
}
