/*
 * Holds one saved database connection's settings, read from and written back to an XML record in
 * the "Connections" group of the shared config document. The constructor copies the record's
 * attributes into the public fields. RefreshNode writes the fields back, creating the record on
 * the first save, or removes the record once Delete has marked the entry. connectionString builds
 * one of three formats: an attached .mdf file, a trusted login when UID is empty, or a user id and
 * password.
 */
using System;
using System.Data.Common;
using System.Xml;
using DbView.Resources;

namespace DbView
{
	public class connInfo
	{
		public string Name = "";
		public string Driver = "";
		public string Server = "";
		public string Database = "";
		public string UID = "";
		public string PWD = "";

		private bool Deleted = false;
		private XmlNode m_Node;

		public connInfo()
		{
		}

		public connInfo(XmlNode node)
		{
			m_Node = node;
			// All six attributes must exist; if one is missing, the indexer returns null and
			// reading Value throws.
			Name = node.Attributes["name"].Value;
			Driver = node.Attributes["drv"].Value;
			Server = node.Attributes["srvr"].Value;
			Database = node.Attributes["db"].Value;
			UID = node.Attributes["uid"].Value;
			PWD = node.Attributes["pwd"].Value;
		}

		public string connectionString
		{
			get
			{
                if (IsExpress)
                {
                    // For .mdf entries Name holds the file path, and Server, Database and
                    // credentials are not used.
                    return String.Format("Data Source=.\\SQLEXPRESS;AttachDbFilename={0};Integrated Security=True;Connect Timeout=30;User Instance=True", Name);
                } else if (UID.Length == 0)
				{
					// the builder quotes a value holding ; or quotes, so it cannot end the value early
					return new DbConnectionStringBuilder { { "data source", Server }, { "initial catalog", Database }, { "Trusted_Connection", "yes" } }.ConnectionString + ";";
				} else
				{
					return new DbConnectionStringBuilder { { "data source", Server }, { "initial catalog", Database }, { "user id", UID }, { "password", PWD } }.ConnectionString;
				}
			}
		}

        public bool IsExpress
        {
            get
            {
                // The match is case-insensitive and can be anywhere in Name, so "C:\data\Shop.Mdf"
                // counts as Express.
                if (Name.ToUpper().IndexOf(".MDF") == -1)
                {
                    return false;
                } else
                {
                    return true;
                }
            }
        }

		public bool IsValid
		{
			get
			{
				if (Name.Length == 0)
				{
					return false;
				}

                if (IsExpress)
                {	//Don't need any more info, it's all here
                    return true;
                }

				// Other entries need both a server and a database to connect.
				if (Server.Length == 0 || Database.Length == 0)
				{
					return false;
				}
				return true;
			}
		}

		public void RefreshNode()
		{
			if (!Deleted)
			{
				if (m_Node == null)
				{
					m_Node = ConfigDoc.Instance.CreateNewRecordInGroup("Connections");
				}

				// Clearing the node first means each save rewrites the whole attribute set instead
				// of adding to it.
				m_Node.RemoveAll();
				ConfigDoc.Instance.AddAttribute(m_Node, "name", Name);
				ConfigDoc.Instance.AddAttribute(m_Node, "drv", Driver);
				ConfigDoc.Instance.AddAttribute(m_Node, "srvr", Server);
				ConfigDoc.Instance.AddAttribute(m_Node, "db", Database);
				ConfigDoc.Instance.AddAttribute(m_Node, "uid", UID);
				ConfigDoc.Instance.AddAttribute(m_Node, "pwd", PWD);
			}
			else
			{
				if (m_Node != null)
				{
					m_Node.ParentNode.RemoveChild(m_Node);
				}
			}
		}

		public void Delete()
		{
			Deleted = true;
			this.RefreshNode();
		}

		public void MoveToEnd()
		{
			if (m_Node != null)
			{
				XmlNode parent = m_Node.ParentNode;
				if (m_Node != parent.LastChild)
				{
					// InsertAfter with a node already in the tree moves it, so the record becomes
					// the parent's last child.
					parent.InsertAfter(m_Node, parent.LastChild);
				}
			}
		}
    }
}
