using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace DbView.Resources
{
    /// <summary>
    /// The connections of every driver, kept in ConfigDoc under Connections. Enumerating it gives
    /// the connections of CurrentDriverName only. Passwords are held in plain text and written
    /// encrypted.
    /// </summary>
    public class ConnectionListMgr : IEnumerable<ConnectionInfo>
    {
        private static ConnectionListMgr theInstance;
        public static ConnectionListMgr Instance
        {
            get
            {
                if (theInstance == null)
                {
                    theInstance = new ConnectionListMgr();
                }
                return theInstance;
            }
        }

        private List<ConnectionInfo> connections = new List<ConnectionInfo>();

        private ConnectionListMgr()
        {
            CurrentDriverName = "";
        }

        public string CurrentDriverName { get; set; }

        /// <summary>
        /// Reads the connections from the loaded ConfigDoc; the driver last used becomes current.
        /// </summary>
        public void Load()
        {
            ConfigDoc config = ConfigDoc.Instance;
            XmlNode group = config.Connections;
            connections.Clear();
            foreach (XmlNode node in group.SelectNodes(ConfigDoc.CFGELM_CONNECTION))
            {
                ConnectionInfo ci = new ConnectionInfo(node);
                if (ci.Encrypted)
                {
                    ci.PWD = ConnectionInfo.DecryptPWD(ci.PWD);
                }
                connections.Add(ci);
            }
            CurrentDriverName = config.AttributeValue(group, ConfigDoc.CFGATT_LASTUSEDDRIVER);
        }

        /// <summary>
        /// The connection of the current driver with this name, or null.
        /// </summary>
        public ConnectionInfo this[string name]
        {
            get
            {
                foreach (ConnectionInfo ci in this)
                {
                    if (ci.Name == name)
                    {
                        return ci;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Looks across all drivers, so it works before a driver is chosen.
        /// </summary>
        public ConnectionInfo GetConnectionInfo(string name)
        {
            foreach (ConnectionInfo ci in connections)
            {
                if (ci.Name == name)
                {
                    return ci;
                }
            }
            throw new DbViewApplicationException(string.Format("There is no connection called {0}", name));
        }

        /// <summary>
        /// The list becomes the current driver's connections, in its order: connections of the
        /// driver missing from it are deleted.
        /// </summary>
        public void UpdateConnectionList(ConnectionInfo[] newList)
        {
            List<ConnectionInfo> kept = new List<ConnectionInfo>(newList);
            foreach (ConnectionInfo ci in connections.ToArray())
            {
                if (ci.Driver == CurrentDriverName && !kept.Exists(k => object.ReferenceEquals(k, ci)))
                {
                    ci.Delete();
                    connections.Remove(ci);
                }
            }
            foreach (ConnectionInfo ci in newList)
            {
                if (ci.Driver.Length == 0)
                {
                    ci.Driver = CurrentDriverName;
                }
                if (!connections.Exists(c => object.ReferenceEquals(c, ci)))
                {
                    connections.Add(ci);
                }
                WriteNode(ci);
                ci.MoveToEnd();
            }
        }

        /// <summary>
        /// null when none was recorded or it is gone.
        /// </summary>
        public ConnectionInfo GetLastUsedConnection()
        {
            ConfigDoc config = ConfigDoc.Instance;
            string name = config.AttributeValue(config.Connections, ConfigDoc.CFGATT_LASTUSED);
            string driver = config.AttributeValue(config.Connections, ConfigDoc.CFGATT_LASTUSEDDRIVER);
            foreach (ConnectionInfo ci in connections)
            {
                if (ci.Name == name && ci.Driver == driver)
                {
                    return ci;
                }
            }
            return null;
        }

        public void SetLastUsedConnection(ConnectionInfo ci)
        {
            ConfigDoc config = ConfigDoc.Instance;
            config.AddAttribute(config.Connections, ConfigDoc.CFGATT_LASTUSED, ci.Name);
            config.AddAttribute(config.Connections, ConfigDoc.CFGATT_LASTUSEDDRIVER, ci.Driver);
        }

        public IEnumerator<ConnectionInfo> GetEnumerator()
        {
            foreach (ConnectionInfo ci in connections)
            {
                if (ci.Driver == CurrentDriverName)
                {
                    yield return ci;
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private static void WriteNode(ConnectionInfo ci)
        {
            string pwd = ci.PWD;
            ci.Encrypted = true;
            ci.PWD = ConnectionInfo.EncryptPWD(pwd);
            ci.RefreshNode();
            ci.PWD = pwd;
        }
    }
}
