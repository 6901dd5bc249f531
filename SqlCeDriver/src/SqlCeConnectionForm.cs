/*
 * Builds a connection dialog in code and fills it with copies of the configured connections,
 * showing one copy at a time in the text boxes. Before the selection moves, the shown copy gets
 * the boxes' edits back, so switching connections keeps edits. The Test, Create, Reset and Upgrade
 * buttons build a connection string from the boxes and call a fresh accessor from the data source.
 * OK checks every name and file, writes the copies back onto the originals, then saves them and
 * sets the current connection.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using DbView;
using DbViewDriver;

namespace SqlCeDriver
{
  /// <summary>
  /// The driver's connection dialog: a list of connections, each a .sdf file and its password,
  /// with buttons to test one, create its database, reset its password or upgrade its file.
  /// Edits are made on copies and reach the program's list only on OK.
  /// </summary>
  internal class SqlCeConnectionForm : Form
  {
    SqlCeDataSource source;
    IConnectionConfig config;
    List<ConnectionInfo> originals = new List<ConnectionInfo>();   // null for a new connection
    List<ConnectionInfo> copies = new List<ConnectionInfo>();
    /// <summary>
    /// Index of the copy whose values are in the boxes, or -1 for none; StoreShown writes back to
    /// this index.
    /// </summary>
    int shown = -1;
    /// <summary>
    /// While set, ShowSelected returns at once, so renaming a list item in StoreShown cannot start
    /// another store-and-show.
    /// </summary>
    bool loading;

    ListBox listConnections = new ListBox();
    TextBox textName = new TextBox();
    TextBox textFile = new TextBox();
    TextBox textPassword = new TextBox();
    TextBox textNewPassword = new TextBox();

    public SqlCeConnectionForm(SqlCeDataSource source, IConnectionConfig config)
    {
      this.source = source;
      this.config = config;
      Text = source.DriverTitle + " connections";
      FormBorderStyle = FormBorderStyle.FixedDialog;
      StartPosition = FormStartPosition.CenterParent;
      MaximizeBox = false;
      MinimizeBox = false;
      ClientSize = new Size(560, 250);

      listConnections.Name = "listConnections";
      textName.Name = "textName";
      textFile.Name = "textFile";
      textPassword.Name = "textPassword";
      textNewPassword.Name = "textNewPassword";
      listConnections.SetBounds(10, 10, 170, 195);
      // Every selection change stores the shown copy and shows the new one.
      listConnections.SelectedIndexChanged += delegate { ShowSelected(); };
      Controls.Add(listConnections);
      AddButton("btnNew", "New", 10, 215, 80, delegate { NewConnection(); });
      AddButton("btnDelete", "Delete", 100, 215, 80, delegate { DeleteConnection(); });

      AddField("Name", textName, 10);
      AddField("Database file (.sdf)", textFile, 50);
      textFile.Width = 300;
      AddButton("btnBrowse", "...", 500, 65, 30, delegate { BrowseFile(); });
      AddField("Password", textPassword, 90);
      AddField("New password (for Reset password)", textNewPassword, 130);
      textPassword.PasswordChar = '*';
      textNewPassword.PasswordChar = '*';

      AddButton("btnTest", "Test", 200, 180, 80, delegate { TestConnection(); });
      AddButton("btnCreate", "Create database", 290, 180, 110, delegate { RunEngine("Create database", CreateDatabase); });
      AddButton("btnReset", "Reset password", 410, 180, 110, delegate { RunEngine("Reset password", ResetPassword); });
      AddButton("btnUpgrade", "Upgrade", 200, 215, 80, delegate { RunEngine("Upgrade", UpgradeDatabase); });
      AcceptButton = AddButton("btnOK", "OK", 380, 215, 80, delegate { Accept(); });
      // Cancel has no handler; its DialogResult closes the dialog and nothing is saved.
      Button cancel = AddButton("btnCancel", "Cancel", 470, 215, 80, null);
      cancel.DialogResult = DialogResult.Cancel;
      CancelButton = cancel;

      LoadConnections();
    }

    Button AddButton(string name, string text, int x, int y, int width, EventHandler click)
    {
      Button button = new Button();
      button.Name = name;
      button.Text = text;
      button.SetBounds(x, y, width, 25);
      if (click != null)
        button.Click += click;
      Controls.Add(button);
      return button;
    }

    void AddField(string label, TextBox box, int y)
    {
      Label caption = new Label();
      caption.Text = label;
      caption.SetBounds(200, y, 330, 15);
      Controls.Add(caption);
      box.SetBounds(200, y + 15, 330, 20);
      Controls.Add(box);
    }

    void LoadConnections()
    {
      ConnectionInfo current = config.GetCurrentConnection();
      foreach (ConnectionInfo ci in config.GetConnections())
      {
        originals.Add(ci);
        // Edits go to this copy; the original is left alone until OK.
        copies.Add(ci.CopyTo(new ConnectionInfo()));
        listConnections.Items.Add(ci.Name);
        // The current connection is found by name.
        if (current != null && current.Name == ci.Name)
          listConnections.SelectedIndex = copies.Count - 1;
      }
      if (listConnections.SelectedIndex == -1 && copies.Count > 0)
        listConnections.SelectedIndex = 0;
      // With an empty list no selection event fires, so this call puts blank values in the boxes.
      ShowSelected();
    }

    /// <summary>
    /// Keeps the edits of the connection shown, then shows the one selected
    /// </summary>
    void ShowSelected()
    {
      if (loading)
        return;
      // Store before moving shown, or the last edits would be lost or written to the wrong copy.
      StoreShown();
      shown = listConnections.SelectedIndex;
      ConnectionInfo ci = (shown == -1) ? new ConnectionInfo() : copies[shown];
      textName.Text = ci.Name;
      textFile.Text = ci.Database;
      textPassword.Text = ci.PWD;
      // The new password is cleared on each switch so it is never carried to another connection.
      textNewPassword.Text = "";
    }

    void StoreShown()
    {
      if (shown == -1 || shown >= copies.Count)
        return;
      ConnectionInfo ci = copies[shown];
      ci.Name = textName.Text.Trim();
      ci.Database = textFile.Text.Trim();
      ci.PWD = textPassword.Text;
      loading = true;
      listConnections.Items[shown] = ci.Name;
      loading = false;
    }

    void NewConnection()
    {
      StoreShown();
      ConnectionInfo ci = new ConnectionInfo();
      // The name counts the list: with 2 connections it is "New connection 3". After deletes it
      // can repeat a name, and OK then refuses to save.
      ci.Name = "New connection " + (copies.Count + 1);
      ci.Driver = source.DriverTitle;
      // A null original marks a new connection, and OK gives it a fresh ConnectionInfo.
      originals.Add(null);
      copies.Add(ci);
      listConnections.Items.Add(ci.Name);
      listConnections.SelectedIndex = copies.Count - 1;
    }

    void DeleteConnection()
    {
      int index = listConnections.SelectedIndex;
      if (index == -1)
        return;
      // Cleared before removal so the next StoreShown cannot write the deleted connection's boxes
      // onto the copy that moves into its index.
      shown = -1;
      originals.RemoveAt(index);
      copies.RemoveAt(index);
      listConnections.Items.RemoveAt(index);
      // Picks the next item, or the previous one when the last is deleted: deleting index 2 of 3
      // selects 1. With nothing left this is -1.
      listConnections.SelectedIndex = Math.Min(index, copies.Count - 1);
      // Called directly so the boxes match the new selection; with shown at -1 nothing is stored
      // first.
      ShowSelected();
    }

    void BrowseFile()
    {
      using (OpenFileDialog dialog = new OpenFileDialog())
      {
        dialog.FileName = textFile.Text;
        dialog.Filter = "SQL Server Compact databases (*.sdf)|*.sdf|All files (*.*)|*.*";
        // Lets a file that does not exist yet be picked, for Create database.
        dialog.CheckFileExists = false;
        if (dialog.ShowDialog(this) == DialogResult.OK)
          textFile.Text = dialog.FileName;
      }
    }

    /// <summary>
    /// Built from the boxes, not the stored copy, so the buttons use unsaved edits.
    /// </summary>
    string ShownConnectionString(string password)
    {
      return Helper.MakeConnectionString(textFile.Text.Trim(), password);
    }

    void TestConnection()
    {
      string message;
      bool ok = Helper.TestConnection(source.GetAccessor(), ShownConnectionString(textPassword.Text), out message);
      MessageBox.Show(this, message, ok ? "Connection tested" : "Connection failed", MessageBoxButtons.OK,
                      ok ? MessageBoxIcon.Information : MessageBoxIcon.Error);
    }

    /// <summary>
    /// Runs an engine job on the file shown and reports how it went
    /// </summary>
    void RunEngine(string job, MethodInvoker action)
    {
      // The engine jobs need a file name; without one the job is not run.
      if (textFile.Text.Trim().Length == 0)
      {
        MessageBox.Show(this, "Please enter the database file", job, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        return;
      }
      try
      {
        // "done" is shown only when the action returns; any exception becomes the failure message.
        action();
        MessageBox.Show(this, job + " done", job, MessageBoxButtons.OK, MessageBoxIcon.Information);
      }
      catch (Exception e)
      {
        MessageBox.Show(this, e.Message, job + " failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
    }

    void CreateDatabase()
    {
      // An existing file is never overwritten; this exception reaches the catch in RunEngine.
      if (File.Exists(textFile.Text.Trim()))
        throw new ApplicationException("The file is there already: " + textFile.Text.Trim());
      source.GetAccessor().CreateDatabaseFile(ShownConnectionString(textPassword.Text));
    }

    void ResetPassword()
    {
      // The old password opens the file and the new one is set on it.
      source.GetAccessor().ResetPassword(ShownConnectionString(textPassword.Text), ShownConnectionString(textNewPassword.Text));
      textPassword.Text = textNewPassword.Text;
      textNewPassword.Text = "";
      // Puts the new password into the copy, so OK saves it along with the list.
      StoreShown();
    }

    void UpgradeDatabase()
    {
      source.GetAccessor().UpgradeDatabase(ShownConnectionString(textPassword.Text));
    }

    /// <summary>
    /// Saves the list and makes the selected connection the current one
    /// </summary>
    void Accept()
    {
      StoreShown();
      string problem = "";
      List<string> names = new List<string>();
      foreach (ConnectionInfo ci in copies)
      {
        // The last problem found is the one reported. Contains compares names case by case, so "A"
        // and "a" are both allowed.
        if (ci.Name.Length == 0 || names.Contains(ci.Name))
          problem = "Each connection needs a name of its own";
        else if (ci.Database.Length == 0)
          problem = string.Format("Connection {0} needs a database file", ci.Name);
        names.Add(ci.Name);
      }
      // shown is -1 only when no connection is selected, so an empty list cannot be saved.
      if (problem.Length == 0 && shown == -1)
        problem = "Please add a connection";
      if (problem.Length > 0)
      {
        MessageBox.Show(this, problem, "Cannot save the connections", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        return;
      }

      List<ConnectionInfo> saved = new List<ConnectionInfo>();
      for (int i = 0; i < copies.Count; i++)
        saved.Add(copies[i].CopyTo((originals[i] == null) ? new ConnectionInfo() : originals[i]));
      config.Save(saved);
      // saved is in list order, so shown picks the selected connection.
      config.SetCurrentConnection(saved[shown]);
      // Setting DialogResult closes the modal dialog with OK.
      DialogResult = DialogResult.OK;
    }
  }
}
