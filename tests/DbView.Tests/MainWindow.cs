using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

using DbView.Resources;
using DbViewDriver;
using SqliteDriver;

namespace DbView.Tests
{
    /// <summary>
    /// The main window on a SQLite database made for the test, opened as Program opens it, and
    /// used through its own menus, toolbar, search box and grid.
    /// </summary>
    class MainWindow : IDisposable
    {
        public const string CONNECTION = "shop";
        public readonly MainForm Form;
        public readonly string DatabaseFile;

        public MainWindow() : this(CONNECTION)
        {
        }

        /// <summary>
        /// With no connection named at start, the last one used is opened.
        /// </summary>
        public MainWindow(string initialConnection)
        {
            typeof(Program).GetMethod("InitialiseEnvironment", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            TestConfig.LoadEmpty();
            if (!PluginManager.Instance.GetPlugins("DbViewDriver.IDataSource").OfType<SqliteDataSource>().Any())
            {
                PluginManager.Instance.AddPlugin("DbViewDriver.IDataSource", new SqliteDataSource());
            }
            DatabaseFile = SqliteDriverTests.NewDatabase();
            ConnectionInfo ci = new ConnectionInfo();
            ci.Name = CONNECTION;
            ci.Driver = "SQLite";
            ci.Database = DatabaseFile;
            ci.AllowChanges = true;
            ConnectionListMgr.Instance.CurrentDriverName = "SQLite";
            ConnectionListMgr.Instance.UpdateConnectionList(new[] { ci });
            ConnectionListMgr.Instance.SetLastUsedConnection(ci);
            Application.Idle += CloseForgottenMessageBoxes;
            Form = new MainForm(initialConnection);
            Form.Show();
            WaitForFetch();
        }

        public MainPresenter Presenter { get { return Field<MainPresenter>("currentPresenter"); } }
        public DbViewDataGridView Grid { get { return Field<DbViewDataGridView>("currentGrid"); } }
        public DataTable Data { get { return Grid.GridDataTable; } }
        public Commands.Cmnd Command { get { return Presenter.CurrentCommand.Cmd; } }

        public T Field<T>(string name)
        {
            return (T)typeof(MainForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form);
        }

        public object Call(string method, params object[] args)
        {
            MethodInfo m = typeof(MainForm).GetMethods(BindingFlags.NonPublic | BindingFlags.Instance)
                .First(mi => mi.Name == method && mi.GetParameters().Length == args.Length);
            return m.Invoke(Form, args);
        }

        /// <summary>
        /// Clicks a menu item of the main window by its field name and waits for any fetch.
        /// </summary>
        public void Menu(string menuItem)
        {
            Field<MenuItem>(menuItem).PerformClick();
            WaitForFetch();
        }

        public void Toolbar(int imageIndex)
        {
            Call("OnToolbarButtonPress", imageIndex);
            WaitForFetch();
        }

        /// <summary>
        /// Clicks the grid popup item whose name starts with the text, on the selected row.
        /// </summary>
        public void Popup(string name)
        {
            MenuItem item = Grid.ContextMenu.MenuItems.Cast<MenuItem>()
                .First(mi => mi.Tag is CustomMenuItem && ((CustomMenuItem)mi.Tag).Name.StartsWith(name));
            item.PerformClick();
            WaitForFetch();
        }

        public void SelectRow(int row)
        {
            SelectCell(row, 0);
        }

        public void SelectCell(int row, int column)
        {
            Grid.CurrentCell = Grid.Rows[row].Cells[column];
            Pump();
        }

        /// <summary>
        /// Runs SQL on the test database outside the program.
        /// </summary>
        public DataTable Sql(string sql)
        {
            return SqliteDriver.Helper.GenericQuery(string.Format("Data Source={0}", DatabaseFile), sql);
        }

        public T OpenForm<T>() where T : Form
        {
            return Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
        }

        public string SearchText
        {
            get { return Field<ComboBox>("comboSearchPart").Text; }
            set { Field<ComboBox>("comboSearchPart").Text = value; }
        }

        public List<string> Column(string name)
        {
            return Data.Rows.Cast<DataRow>().Select(dr => dr[name].ToString()).ToList();
        }

        /// <summary>
        /// Lets the message loop run until no fetch is in progress.
        /// </summary>
        public void WaitForFetch()
        {
            Pump();
            DateTime limit = DateTime.Now.AddSeconds(20);
            while (Field<System.Windows.Forms.Timer>("timerConnecting").Enabled && DateTime.Now < limit)
            {
                Thread.Sleep(20);
                Application.DoEvents();
            }
            Pump();
        }

        // answers the next file dialog with this file
        public static void ChooseFile(string folder, string fileName)
        {
            DialogDriver.WhenShown<Form>(f => f.GetType().Name == "DialogForm", f =>
            {
                // the second box is the file name; the first is the file type
                AllControls(f).OfType<ComboBox>().ElementAt(1).Text = Path.Combine(folder, fileName);
                ((Button)f.AcceptButton).PerformClick();
            });
        }

        public static IEnumerable<Control> AllControls(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                yield return c;
                foreach (Control child in AllControls(c))
                {
                    yield return child;
                }
            }
        }

        public static void Pump()
        {
            for (int i = 0; i < 5; i++)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// A message box that no test answers within 10 seconds is closed and reported when the
        /// window is disposed, so an unexpected error fails its test instead of hanging it.
        /// </summary>
        private void CloseForgottenMessageBoxes(object sender, EventArgs e)
        {
            foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.Visible && f.GetType().Name == "MessageBoxForm").ToList())
            {
                if (!boxesSeen.ContainsKey(box))
                {
                    boxesSeen[box] = DateTime.Now;
                }
                else if (DateTime.Now - boxesSeen[box] > TimeSpan.FromSeconds(10))
                {
                    forgottenBoxes.Add(string.Join(" ", box.Controls.Cast<Control>().Select(c => c.Text)));
                    box.DialogResult = DialogResult.Cancel;
                }
            }
        }

        private readonly Dictionary<Form, DateTime> boxesSeen = new Dictionary<Form, DateTime>();
        private readonly List<string> forgottenBoxes = new List<string>();

        public void Dispose()
        {
            Application.Idle -= CloseForgottenMessageBoxes;
            Form.Close();
            Form.Dispose();
            Pump();
            Xunit.Assert.Empty(forgottenBoxes);
        }
    }
}
