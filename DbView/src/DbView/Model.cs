using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

using DbView;
using DbView.Resources;
using DbViewDriver;

namespace DbView
{
    /// <summary>
    /// Holds the current driver (m_Source) and the current connection name. The connection list
    /// itself is the shared ConnectionListMgr singleton.
    /// </summary>
    public class Model : IConnectionConfig
    {
        public Model()
        {
        }



        #region "public members"


        // ConnectionList manages a map of connection string names, to data sources, and converts the connection names to/from IConnectionConfig instances
        public ConnectionListMgr ConnectionList
        {
            get
            {
                return ConnectionListMgr.Instance;
            }
        }

        // current connection name (for the current data source)
        public string CurrentConnection
        {
            get
            {
                return m_CurrentConnectionTag;
            }
        }

        // the current driver name (e.g. name of data source.. not the current connection!)
        public string CurrentDriver
        {
            get
            {
                return ConnectionList.CurrentDriverName;
            }
        }

        // Data source as IDataSource, implements the BuildTable function
        public IDataSource DataSource
        {
            get
            {
                return m_Source;
            }
        }

        // template file used for autocompletion
        public string TemplateFile
        {
            get
            {
                // Templates are kept in the same directory as the config file.
                return Path.Combine(this.FigureOutConfigPath(), TEMPLATE_FILE);
            }
        }

        // the current connection, looked up in the connection list by the CurrentConnection name.
        // it does not disagree with CurrentConnection, it's just a useful interface for settting in when needed outside of the model.
        public ConnectionInfo GetCurrentConnection()
        {
            // An empty name means no connection is chosen; SetDriver clears the name whenever the
            // driver changes. When the name is non-empty, DataSource must be non-null.
            if (CurrentConnection.Length == 0)
                return null;

            // Keeps the list's current driver in step with the data source before the lookup by
            // name.
            if (DataSource.DriverName != ConnectionList.CurrentDriverName)
                ConnectionList.CurrentDriverName = DataSource.DriverName;

            return ConnectionList[this.CurrentConnection];
        }

        // returns the connections for the current driver
        public List<ConnectionInfo> GetConnections()
        {
            // Builds a new list. The ConnectionInfo objects in it are the same instances held by
            // ConnectionList.
            List<ConnectionInfo> ret = new List<ConnectionInfo>();
            // returning a list of connections for this driver, only 
            foreach (ConnectionInfo c in this.ConnectionList)
            {
                ret.Add(c);
            }
            return ret;
        }

        public ConnectionInfo GetLastUsedConnection()
        {
            return ConnectionListMgr.Instance.GetLastUsedConnection();
        }

        // accepts a connection, as a ConnectionInfo string map, and loads that data source as the current data source
        public void SetCurrentConnection(ConnectionInfo ci)
        {
            this.SetConnection(ci);
        }

        // saves the specified list of connections (and also the default driver name) to the config file
        public void Save(List<ConnectionInfo> connectionList)
        {
            // The list is updated first so that SaveConfig writes the new connections.
            this.ConnectionList.UpdateConnectionList(connectionList.ToArray());

            this.SaveConfig(false);
        }

        public void SetDriver(IDataSource driver)
        {
            // Assigning the same driver again keeps the current connection name and the command
            // help. Only a real change clears them.
            if (m_Source != driver)
            {
                m_Source = driver;
                m_CurrentConnectionTag = "";

                Commands.ResetHelp(CommandHelpRepository.Instance);		// reset, since the command set is probably now different.
            }
            // GetConnections and Save work on the list's current driver, so it follows the model's.
            if (driver != null)
                ConnectionList.CurrentDriverName = driver.DriverName;
        }

        // saves the configuration; on close of the application, removes the temporary views first
        public void SaveConfig(bool OnEnd)
        {
            this.SaveConfig(OnEnd, 0);  // pass in tryNumber;
        }
        #endregion	// for public members


        #region "Private methods"

        // sets the current driver and connection, by accepting a connection, as a ConnectionInfo string map, and choosing the right driver, and connection.
        public void SetConnection(ConnectionInfo ci)
        {
            // Cleared first so the null check below can detect that no plugin matched ci.Driver.
            // The name goes with it, so a failed change leaves no connection without a driver.
            this.m_Source = null;
            m_CurrentConnectionTag = "";

            // we have to find the data source driver named ci.Driver among the plugins
            List<object> plugins = PluginManager.Instance.GetPlugins("DbViewDriver.IDataSource");

            // There is no break. If several plugins report the same DriverName, the last one wins.
            for (int i = 0; i < plugins.Count; i++)
            {
                IDataSource src = (IDataSource)plugins[i];
                if (src.DriverName == ci.Driver)
                {
                    SetDriver(src);
                    if (ConnectionList.CurrentDriverName != src.DriverName)
                        ConnectionList.CurrentDriverName = src.DriverName;
                }
            }

            if (m_Source == null)
            {
                string msg = string.Format("The connection {0} is missing driver details", ci.Name);
                // An empty driver name means the connection never had one, so it gets a different
                // message.
                if (ci.Driver.Length > 0)
                    msg = string.Format("Cannot find the driver {0} of connection {1}", ci.Driver, ci.Name);

                throw new DbViewApplicationException(msg);
            }

            // set the connection we want in this data source to be the current connection
            m_Source.SetCurrentConnection(ci);

            // store this, till we can set the connection
            m_CurrentConnectionTag = ci.Name;

            // Recorded as last used only once the driver was found and the data source accepted
            // the connection.
            ConnectionListMgr.Instance.SetLastUsedConnection(ci);
        }

        // we want to figure out where the config file, and so, other man generated files, like templates live.	// 13Mar2008
        private string FigureOutConfigPath()
        {
            string name = DbView.Resources.ConfigDoc.Instance.FileName;
            return Path.GetDirectoryName(name);
        }

        #endregion	// for private methods


        /// <summary>
        /// On IOException it retries up to 3 more times (4 attempts in all), waiting a random 0 to
        /// 199 ms before each retry. After that it throws a general Exception. When OnEnd is true,
        /// RemoveTempViews runs again on every attempt.
        /// </summary>
        private void SaveConfig(bool OnEnd, int tryNumber)
        {
            try
            {
                if (OnEnd)
                    DbView.Resources.ConfigDoc.Instance.RemoveTempViews();

                DbView.Resources.ConfigDoc.Instance.SaveConfig();
            }
            catch (IOException ex)
            {
                if (tryNumber < 3)
                {
                    Random rnd = new Random();
                    int spin = rnd.Next(200);
                    System.Threading.Thread.Sleep(spin);
                    SaveConfig(OnEnd, tryNumber + 1);
                }
                else
                    throw new System.Exception(string.Format("Could not save configuration file. Messag:\n{0}", ex.Message));
            }


        }

        #region "Data"
        private string m_CurrentConnectionTag = "";
        private const string TEMPLATE_FILE = "DbViewTemplates4.txt";

        private IDataSource m_Source;
        #endregion	// for data
    }
}
