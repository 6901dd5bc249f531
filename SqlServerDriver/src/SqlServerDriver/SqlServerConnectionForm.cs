using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Windows.Forms;

using DbView;

namespace SqlServerDriver
{
	/// <summary>
	/// Lists the Sql Server connections to add, edit, delete, test and choose one. Edits are
	/// made on copies and reach the connections only on OK.
	/// </summary>
	public partial class SqlServerConnectionForm : Form
	{
		/// <summary>
		/// Seconds the test waits for a server, which on Mono is the whole wait for one that is
		/// not there.
		/// </summary>
		const int TEST_TIMEOUT = 5;

		string driverName;
		List<ConnectionInfo> originals = new List<ConnectionInfo>();	// null for a new one
		List<ConnectionInfo> edits = new List<ConnectionInfo>();
		bool showing;
		int shownIndex = -1;

		public SqlServerConnectionForm(string driverName, List<ConnectionInfo> connections, ConnectionInfo current)
		{
			InitializeComponent();
			this.driverName = driverName;
			int selected = (connections.Count > 0) ? 0 : -1;
			foreach (ConnectionInfo ci in connections)
			{
				if (current != null && ci.Name == current.Name)
					selected = originals.Count;
				originals.Add(ci);
				edits.Add(ci.CopyTo(new ConnectionInfo()));
				listConnections.Items.Add(ci.Name);
			}
			listConnections.SelectedIndex = selected;
			ShowConnection();
		}

		/// <summary>
		/// The edited list, set on OK.
		/// </summary>
		public List<ConnectionInfo> Connections { get; private set; }

		/// <summary>
		/// The chosen connection, set on OK; null when the list is empty.
		/// </summary>
		public ConnectionInfo SelectedConnection { get; private set; }

		private void ShowConnection()
		{
			showing = true;
			int index = listConnections.SelectedIndex;
			shownIndex = index;
			ConnectionInfo ci = (index >= 0) ? edits[index] : new ConnectionInfo();
			textName.Text = ci.Name;
			textServer.Text = ci.Server;
			textDatabase.Text = ci.Database;
			checkIntegrated.Checked = (ci.UID.Length == 0);
			textUser.Text = ci.UID;
			textPassword.Text = ci.PWD;
			checkDevelopment.Checked = ci.AllowChanges;
			labelTestResult.Text = "";
			EnableFields(index >= 0);
			showing = false;
		}

		private void EnableFields(bool hasConnection)
		{
			foreach (Control c in new Control[] { textName, textServer, textDatabase, checkIntegrated, checkDevelopment, buttonTest, buttonDelete })
				c.Enabled = hasConnection;
			textUser.Enabled = textPassword.Enabled = hasConnection && !checkIntegrated.Checked;
		}

		/// <summary>
		/// With integrated security the login is empty, which is how a connection says so.
		/// </summary>
		private void Field_Changed(object sender, EventArgs e)
		{
			int index = listConnections.SelectedIndex;
			if (showing || index < 0)
				return;
			ConnectionInfo ci = edits[index];
			ci.Name = textName.Text;
			ci.Server = textServer.Text;
			ci.Database = textDatabase.Text;
			ci.UID = checkIntegrated.Checked ? "" : textUser.Text;
			ci.PWD = checkIntegrated.Checked ? "" : textPassword.Text;
			ci.AllowChanges = checkDevelopment.Checked;
			EnableFields(true);
			if (listConnections.Items[index].ToString() != ci.Name)
				listConnections.Items[index] = ci.Name;
		}

		private void ListConnections_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (!showing && listConnections.SelectedIndex != shownIndex)
				ShowConnection();
		}

		private void ButtonNew_Click(object sender, EventArgs e)
		{
			ConnectionInfo ci = new ConnectionInfo();
			ci.Name = "New connection";
			ci.Driver = driverName;
			originals.Add(null);
			edits.Add(ci);
			listConnections.Items.Add(ci.Name);
			listConnections.SelectedIndex = edits.Count - 1;
		}

		private void ButtonDelete_Click(object sender, EventArgs e)
		{
			int index = listConnections.SelectedIndex;
			originals.RemoveAt(index);
			edits.RemoveAt(index);
			listConnections.Items.RemoveAt(index);
			listConnections.SelectedIndex = Math.Min(index, edits.Count - 1);
			ShowConnection();
		}

		private void ButtonTest_Click(object sender, EventArgs e)
		{
			SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(
				SqlServerDataSource.MakeConnectionString(edits[listConnections.SelectedIndex]));
			builder.ConnectTimeout = TEST_TIMEOUT;
			labelTestResult.Text = "Testing...";
			labelTestResult.Refresh();
			Cursor = Cursors.WaitCursor;
			string message;
			Helper.TestConnection(builder.ConnectionString, out message);
			Cursor = Cursors.Default;
			labelTestResult.Text = message;
		}

		private void ButtonOK_Click(object sender, EventArgs e)
		{
			Connections = new List<ConnectionInfo>();
			for (int i = 0; i < edits.Count; i++)
				Connections.Add(edits[i].CopyTo(originals[i] ?? new ConnectionInfo()));
			int index = listConnections.SelectedIndex;
			SelectedConnection = (index >= 0) ? Connections[index] : null;
			DialogResult = DialogResult.OK;
		}
	}
}
