/*
 * Holds one saved database connection as public fields and keeps it in step with an XML record in
 * the shared configuration document. The XML constructor reads the record's attributes into the
 * fields, and RefreshNode writes the fields back, creating a record under the Connections group if
 * there is none. Delete and MoveToEnd act on that same record, and static helpers turn password
 * text to and from its encrypted form.
 */
using System.Xml;
using DbView.Resources;
using Encryption;


namespace DbView
{
    public class ConnectionInfo
    {
        /********************* public variable ********************************
        ************************************************************************/
        public string Name = "";
        public string Driver = "";
        public string Server = "";
        public string Database = "";
        public string UID = "";
        /// <summary>
        /// Stored as given; the Encrypted flag records whether this holds encrypted text, and
        /// nothing here converts it automatically.
        /// </summary>
        public string PWD = "";
        public bool Encrypted;
        public bool AllowChanges;
        /// <summary>
        /// Set only by Delete, and counted in equality.
        /// </summary>
        private bool isDeleted;
        /// <summary>
        /// The XML record the fields are read from and written to; null after the parameterless
        /// constructor until RefreshNode creates one.
        /// </summary>
        private XmlNode node;

        /********************* constructors ***********************************
        ************************************************************************/
        public ConnectionInfo()
        {
        }

        public static bool operator ==(ConnectionInfo a, ConnectionInfo b)
        {
            // ReferenceEquals and the object casts below avoid calling this operator again, which
            // would recurse.
            if (object.ReferenceEquals(a, b))
                return true;
            else if ((object)a == null || (object)b == null)
                return false;
            // Driver, PWD, AllowChanges and Encrypted are not compared, so two entries differing
            // only in password are equal.
            if (a.Name == b.Name &&
                a.Server == b.Server &&
                a.Database == b.Database &&
                a.UID == b.UID &&
                a.isDeleted == b.isDeleted)
                return true;
            else
                return false;
        }

        public static bool operator !=(ConnectionInfo a, ConnectionInfo b)
        {
            return !(a == b);
        }


        public ConnectionInfo(XmlNode node)
        {
            this.node = node;
            // A missing name, drv, srvr, db, uid or pwd attribute makes the indexer return null,
            // and reading Value then throws.
            Name = node.Attributes["name"].Value;
            Driver = node.Attributes["drv"].Value;
            Server = node.Attributes["srvr"].Value;
            Database = node.Attributes["db"].Value;
            UID = node.Attributes["uid"].Value;
            PWD = node.Attributes["pwd"].Value;
            AllowChanges = ConfigDoc.Instance.AttributeValue(node, "dev", false);
            Encrypted = ConfigDoc.Instance.AttributeValue(node, "encoded", false);
        }

        public void RefreshNode()
        {
            if (isDeleted)
            {
                if (node != null)
                    node.ParentNode.RemoveChild(node);
                return;
            }
            if (node == null)
                node = ConfigDoc.Instance.CreateNewRecordInGroup("Connections");
            // Clears every attribute and child so the record holds only what is written below.
            node.RemoveAll();
            ConfigDoc.Instance.AddAttribute(node, "name", Name);
            ConfigDoc.Instance.AddAttribute(node, "drv", Driver);
            ConfigDoc.Instance.AddAttribute(node, "srvr", Server);
            ConfigDoc.Instance.AddAttribute(node, "db", Database);
            ConfigDoc.Instance.AddAttribute(node, "uid", UID);
            ConfigDoc.Instance.AddAttribute(node, "pwd", PWD);
            ConfigDoc.Instance.AddAttribute(node, "dev", AllowChanges);
            ConfigDoc.Instance.AddAttribute(node, "encoded", Encrypted);
            
        }

        public void Delete()
        {
            isDeleted = true;
            RefreshNode();
        }

        public void MoveToEnd()
        {
            if (node == null)
                return;
            XmlNode parent = node.ParentNode;
            // InsertAfter on a node already in the tree moves it rather than copying it.
            if (node != parent.LastChild)
                parent.InsertAfter(node, parent.LastChild);
        }

        /// <summary>
        /// Copies the settings that the drivers' connection dialogs edit into to, and returns to.
        /// </summary>
        public ConnectionInfo CopyTo(ConnectionInfo to)
        {
            to.Name = Name;
            to.Driver = Driver;
            to.Server = Server;
            to.Database = Database;
            to.UID = UID;
            to.PWD = PWD;
            // Encrypted, the XML record and the deleted flag are left unchanged on the target.
            to.AllowChanges = AllowChanges;
            return to;
        }

        public static string EncryptPWD(string pwdIn)
        {
            return GetEncrypter().Encrypt(pwdIn);
        }

        public static string DecryptPWD(string encryptedString)
        {
            return GetEncrypter().Decrypt(encryptedString);
        }

        private static SoppyCrypt GetEncrypter()
        {
            // A new encrypter is built on each call from a fixed key and the value 10.
            return new SoppyCrypt("ENCRYPTION_KEY_PLACEHOLDER", 10);
        }
    }
}
