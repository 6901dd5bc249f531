/*
 * Holds a lookup configuration as an XML tree of Lookups / Driver[@name] / Conn[@name] /
 * Lookup[@table, @field], where each Lookup carries pktable, pkfield, type and report attributes.
 * The class is itself the XmlDocument and is shared through Instance. LoadConfig reads a file, or
 * starts a new root if the file is not found, and remembers the path for SaveConfig(). AddLookup
 * finds or creates each level of the tree and then writes a Data record's attributes onto the
 * lookup. FindData, RemoveLookup and the FindKeys methods locate nodes through XPath strings whose
 * values are quoted by XPathLiteral. A Key names a lookup by four strings, and a Data holds the
 * referenced table and field, a type code and report fields, stored as one '|'-joined attribute.
 */
using System;
using System.Xml;
using System.Collections.Generic;

namespace DbView.Resources {
    // a singleton to give us access to all of the data in the config xml file
    public class LookupInfo : XmlDocument {
        #region element and attribute constants
        /// <summary>
        /// These strings are the element and attribute names in the saved file. Changing one stops
        /// existing files from matching the queries below.
        /// </summary>
        public const string LUELM_DOC = "Lookups";
        public const string LUELM_DRIVER = "Driver";
        public const string LUELM_CONNECTION = "Conn";
        public const string LUELM_TABLE = "Table";
        public const string LUELM_LOOKUP = "Lookup";
        public const string LUATT_FIELD = "field";
        public const string LUATT_TABLE = "table";
        public const string LUATT_NAME = "name";
        public const string LUATT_TYPE = "type";
        public const string LUATT_REPORTFIELDS = "report";
        public const string LUATT_LOOKUPTABLE = "pktable";
        public const string LUATT_LOOKUPFIELD = "pkfield";
        #endregion
        // static members for the singleton
        private static LookupInfo theConfig;
        /// <summary>
        /// Created on first access; every later call returns the same document.
        /// </summary>
        public static LookupInfo Instance {
            get {
                if (theConfig == null) {
                    theConfig = new LookupInfo();
                }
                return theConfig;
            }
        }

        /// <summary>
        /// With no resolver, external resources referenced by a loaded file are not fetched.
        /// </summary>
        private LookupInfo() {
            XmlResolver = null;
        }
        /// <summary>
        /// LoadConfig sets this even when the file is missing, so SaveConfig() later creates the
        /// file at that path.
        /// </summary>
        public string FileName { get; set; }

        #region public instance implementation
        /// <summary>
        /// Only FileNotFoundException is handled here, so other load failures, such as malformed
        /// XML, reach the caller.
        /// </summary>
        public void LoadConfig(string fileName) {
            try {
                FileName = fileName;
                Load(fileName);
            }
            catch (System.IO.FileNotFoundException) {
                // create a new file
                XmlNode root = CreateElement(LUELM_DOC);
                AppendChild(root);
            }
        }
        public void SaveConfig(String fileName) {
            Save(fileName);
        }
        public void SaveConfig() {
            Save(FileName);
        }
        /// <summary>
        /// Each level is found or created, so adding the same driver, connection, table and field
        /// again overwrites that lookup's attributes instead of adding a second Lookup element.
        /// GetRootNode also creates the root when nothing has been loaded.
        /// </summary>
        public void AddLookup(LookupInfo.Key key, LookupInfo.Data data) {
            XmlNode root = GetRootNode();
            XmlNode dnode = FindDriver(root, key, true);
            XmlNode cnode = FindConnection(dnode, key, true);
            XmlNode fnode = FindLookup(cnode, key, true);
            AddDataToNode(fnode, data);
        }

        /// <summary>
        /// Returns null when the document has no root or nothing matches. Each call builds a new
        /// Data from the attributes, so changes to it reach the document only through AddLookup.
        /// </summary>
        public LookupInfo.Data FindData( Key key) {
            if (DocumentElement == null) {
                return null;
            }
            XmlNode match = Find(DocumentElement, key);
            if (match == null) {
                return null;
            }
            return DataFromLookupNode(match);
        }

        public LookupInfo.Key[] FindKeysForConnection(LookupInfo.Key partialKey) {
            if (String.IsNullOrEmpty(partialKey.Driver) || String.IsNullOrEmpty(partialKey.Connection)) {
                throw new Exception(String.Format("LookupInfo2.FindKeysForConnection called with missing key info: {0}", partialKey.ToString()));
            }
            // Driver and connection go into the XPath text as quoted literals, so a name containing
            // a single quote still parses.
            string xpath = String.Format("/{0}/{1}[@{2}={3}]/{4}[@{5}={6}]/{7}", LUELM_DOC, LUELM_DRIVER, LUATT_NAME,
                XPathLiteral(partialKey.Driver), LUELM_CONNECTION, LUATT_NAME, XPathLiteral(partialKey.Connection), LUELM_LOOKUP);
            // Driver and connection in each returned key come from partialKey, while table and
            // field come from each matching Lookup.
            return FindKeyList(partialKey, xpath);
        }
        /// <summary>
        /// Only the Lookup element is removed. Its Driver and Conn parents stay even when they end
        /// up empty.
        /// </summary>
        public bool RemoveLookup(LookupInfo.Key key) {
            XmlNode match = Find(DocumentElement, key);
            if (match == null) {
                return false;
            }
            RemoveRecord(match);
            return true;
        }
        #endregion

        #region helper methods
        /// <summary>
        /// Missing attributes fall back to defaults: "" for the table and field, "I" for the type,
        /// and no report fields.
        /// </summary>
        private LookupInfo.Data DataFromLookupNode(XmlNode rec) {
            LookupInfo.Data data = new LookupInfo.Data();
            data.PkTable = AttributeValue(rec, LUATT_LOOKUPTABLE, "");
            data.PkField = AttributeValue(rec, LUATT_LOOKUPFIELD, "");
            data.FieldType = AttributeValue(rec, LUATT_TYPE, "I");
            string reportFields = AttributeValue(rec, LUATT_REPORTFIELDS, "");
            UnpackReportFieldMemoString(data, reportFields);
            return data;
        }
        private XmlNode GetRootNode() {
            XmlNode childToAddTo = DocumentElement;
            if (childToAddTo == null) {
                childToAddTo = CreateElement(LUELM_DOC);
                AppendChild(childToAddTo);
            }
            return childToAddTo;
        }
        /// <summary>
        /// Writes all four attributes every time, overwriting any values already there.
        /// </summary>
        private void AddDataToNode(XmlNode rec, LookupInfo.Data data) {
            AddAttribute(rec, LUATT_LOOKUPTABLE, data.PkTable);
            AddAttribute(rec, LUATT_LOOKUPFIELD, data.PkField);
            AddAttribute(rec, LUATT_TYPE, data.FieldType);
            string reportFieldMemo = CreateReportFieldMemoString(data);
            AddAttribute(rec, LUATT_REPORTFIELDS, reportFieldMemo);
        }

        /// <summary>
        /// Searches only the direct children of parent. Returns null when no match exists and
        /// createIfMissing is false.
        /// </summary>
        private XmlNode FindDriver(XmlNode parent, LookupInfo.Key key, bool createIfMissing) {
            string xpath = String.Format("{0}[@{1}={2}]", LUELM_DRIVER , LUATT_NAME, XPathLiteral(key.Driver));
            XmlNode child = parent.SelectSingleNode(xpath);
            if (child == null) {
                if (createIfMissing) {
                    child = CreateNewChildWithAtt(parent, LUELM_DRIVER, LUATT_NAME, key.Driver);
                }
            }
            return child;
        }

        private XmlNode FindConnection(XmlNode parent, LookupInfo.Key key, bool createIfMissing) {
            string xpath = String.Format("{0}[@{1}={2}]", LUELM_CONNECTION, LUATT_NAME, XPathLiteral(key.Connection));
            XmlNode child = parent.SelectSingleNode(xpath);
            if (child == null) {
                if (createIfMissing) {
                    child = CreateNewChildWithAtt(parent, LUELM_CONNECTION, LUATT_NAME, key.Connection);
                }
            }
            return child;
        }

        /// <summary>
        /// A lookup matches only when both table and field match. A new one is placed after the
        /// last Lookup for the same table. For example, with A.x, A.y and B.z present, adding A.w
        /// puts it between A.y and B.z, and a table with no lookups yet goes at the end.
        /// </summary>
        private XmlNode FindLookup(XmlNode parent, LookupInfo.Key key, bool createIfMissing) {
            string xpath = String.Format("{0}[@{1}={2} and @{3}={4}]", LUELM_LOOKUP, LUATT_TABLE, XPathLiteral(key.Table),
                LUATT_FIELD, XPathLiteral(key.Field));
            XmlNode child = parent.SelectSingleNode(xpath);
            if (child == null) {
                if (createIfMissing) {
                    child = parent.OwnerDocument.CreateElement(LUELM_LOOKUP);
                    AddAttribute(child, LUATT_TABLE, key.Table);
                    AddAttribute(child, LUATT_FIELD, key.Field);
                    // insert it after the last lookup for the same table to keep them together
                    xpath = String.Format("({0}[@{1}={2}])[last()]", LUELM_LOOKUP, LUATT_TABLE, XPathLiteral(key.Table));
                    XmlNode matchingFirstSibling = parent.SelectSingleNode(xpath);
                    if (matchingFirstSibling == null) {
                        // no lookups for this table yet
                        parent.AppendChild(child);
                    }
                    else {
                        parent.InsertAfter(child, matchingFirstSibling);
                    }

                }
            }
            return child;
        }

        /// <summary>
        /// Report field names must not contain '|', or they split into separate fields when read
        /// back.
        /// </summary>
        private string CreateReportFieldMemoString(LookupInfo.Data data) {
            return String.Join("|", data.ReportFields);
        }

        private void UnpackReportFieldMemoString(LookupInfo.Data data, string reportFieldMemo) {
            // Empty entries are dropped, so a lookup saved with no report fields reads back with none.
            string[] split = reportFieldMemo.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            // Each field is appended to data, so a Data that already holds fields keeps them.
            foreach (string s in split) {
                data.AddReportField(s);
            }
        }

        private XmlNode CreateNewChildWithAtt(XmlNode parent, string childElementName, string attName, string attValue) {
            XmlNode child = parent.OwnerDocument.CreateElement(childElementName);
            AddAttribute(child, attName, attValue);
            parent.AppendChild(child);
            return child;
        }

        private XmlNode Find(XmlNode rootNode, LookupInfo.Key key) {
            string driverCriteria = String.Format("{0}[@{1}={2}]", LUELM_DRIVER, LUATT_NAME, XPathLiteral(key.Driver));
            string connCriteria = String.Format("{0}[@{1}={2}]", LUELM_CONNECTION, LUATT_NAME, XPathLiteral(key.Connection));
            string tblCriteria = String.Format("{0}[@{1}={2} and @{3}={4}]", LUELM_LOOKUP, LUATT_TABLE, XPathLiteral(key.Table), LUATT_FIELD, XPathLiteral(key.Field));

            string xpath = String.Format("{0}/{1}/{2}", driverCriteria, connCriteria, tblCriteria);
            return rootNode.SelectSingleNode(xpath);
        }

        /// <summary>
        /// Needs driver, connection and table; the field is not used, and each returned key carries
        /// that key's own table and field. Throws when any of the three is null or empty.
        /// </summary>
        public LookupInfo.Key[] FindKeysForTable(LookupInfo.Key partialKey) {
            if (String.IsNullOrEmpty(partialKey.Driver) || String.IsNullOrEmpty(partialKey.Connection) 
                || String.IsNullOrEmpty(partialKey.Table)) {
                throw new Exception(String.Format("LookupInfo2.FindKeysForTable called with missing key info: {0}", partialKey.ToString()));
            }
            string xpath = String.Format("/{0}/{1}[@{2}={3}]/{4}[@{5}={6}]/{7}[@{8}={9}]", LUELM_DOC, LUELM_DRIVER, LUATT_NAME,
                XPathLiteral(partialKey.Driver), LUELM_CONNECTION, LUATT_NAME, XPathLiteral(partialKey.Connection), LUELM_LOOKUP, LUATT_TABLE, XPathLiteral(partialKey.Table));
            return FindKeyList(partialKey, xpath);
        }
        /// <summary>
        /// The XPath is absolute, so it runs from the document root. It returns an empty array when
        /// nothing matches, and a Lookup with a missing table or field attribute yields "" in that
        /// position.
        /// </summary>
        private LookupInfo.Key[] FindKeyList(LookupInfo.Key partialKey, string xpath) {
            XmlNodeList matches = SelectNodes(xpath);
            List<LookupInfo.Key> found = new List<LookupInfo.Key>();
            foreach (XmlNode match in matches) {
                LookupInfo.Key item = new LookupInfo.Key(partialKey.Driver, partialKey.Connection, AttributeValue(match, LUATT_TABLE, ""), AttributeValue(match, LUATT_FIELD, ""));

                found.Add(item);
            }
            return found.ToArray();
        }
        private void RemoveRecord(XmlNode node) {
            XmlNode parent = node.ParentNode;
            if (parent != null) {
                parent.RemoveChild(node);
            }
        }
        /// <summary>
        /// Creates attributes through this document, so it only suits nodes that belong to this
        /// document.
        /// </summary>
        private void AddAttribute(XmlNode node, string attName, string attVal) {
            XmlAttribute att = node.Attributes[attName];
            if (att == null) {
                att = CreateAttribute(attName);
                node.Attributes.Append(att);
            }
            att.Value = attVal;
        }
        private string AttributeValue(XmlNode node, string attName, string defaultVal) {
            XmlAttribute att = node.Attributes[attName];
            if (att == null) {
                return defaultVal;
            }
            return att.Value;
        }
        // an XPath 1.0 string literal for the value: XPath has no escape, so a value holding both
        // quote kinds is built with concat()
        public static string XPathLiteral(string value) {
            // Without a single quote, the value is wrapped in single quotes, for example abc gives
            // 'abc'.
            if (value.IndexOf('\'') == -1) {
                return "'" + value + "'";
            }
            if (value.IndexOf('"') == -1) {
                return "\"" + value + "\"";
            }
            // For O'Re"x, each ' is replaced by ',"'",' to give concat('O',"'",'Re"x'), which
            // evaluates back to the original text.
            return "concat('" + value.Replace("'", "',\"'\",'") + "')";
        }

        #endregion

        #region data classes
        /// <summary>
        /// The default constructor sets all four parts to "". ToString gives "driver.connection
        /// table.field", which the FindKeys exceptions include.
        /// </summary>
        public class Key {
            public Key(string driver, string connection, string table, string field) {
                this.Driver = driver;
                this.Connection = connection;
                this.Table = table;
                this.Field = field;
            }
            public Key()
                : this("", "", "", "") {
            }
            public string Driver { get; set; }
            public string Connection { get; set; }
            public string Table { get; set; }
            public string Field { get; set; }

            public override string ToString() {
                return String.Format("{0}.{1} {2}.{3}", Driver, Connection, Table, Field);
            }
        }

        public class Data {
            List<string> reportFields = new List<string>();

            public string PkTable { get; set; }
            public string PkField { get; set; }
            public string FieldType { get; set; }

            /// <summary>
            /// Returns a new array on each call, so editing it does not change this Data.
            /// AddReportField is the only way to add a field.
            /// </summary>
            public string[] ReportFields {
                get {
                    return reportFields.ToArray();
                }
            }
            public void AddReportField(string reportField) {
                reportFields.Add(reportField);
            }

            public override string ToString() {
                return String.Format("{0}.{1}[{2}] ({3} reported)", PkTable, PkField, FieldType, reportFields.Count);
            }
        }
        #endregion
    }
}
