/*
 * Keeps the application's settings in one in-memory XML document whose root element is
 * DBVIEW_CONFIG, with group elements for connections, favourites, links and views directly under
 * that root. Instance creates the single shared document, and LoadConfig must run before the group
 * accessors, because they find or create their group under the root. Callers add records through
 * CreateNewRecordInGroup or CreateNewChild, set and read values through the AddAttribute and
 * AttributeValue helpers, and write the whole document back with SaveConfig.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace DbView.Resources
{
    public class ConfigDoc : XmlDocument
    {
        /// <summary>
        /// Group names are plural; CreateNewRecordInGroup maps each of the four groups it accepts
        /// to the singular record element it creates inside that group.
        /// </summary>
        public const string CFGELM_DOC = "DBVIEW_CONFIG";
        public const string CFGELM_CONNECTIONS = "Connections";
        public const string CFGELM_CONNECTION = "Connection";
        public const string CFGELM_FAVOURITES = "Favourites";
        public const string CFGELM_FAVOURITE = "Favourite";
        public const string CFGELM_VIEWLINKS = "Links";
        public const string CFGELM_VIEWLINK = "Link";
        public const string CFGELM_VIEWDEFS = "Views";
        public const string CFGELM_VIEWDEF = "View";
        public const string CFGELM_SETTINGS = "Settings";

        public const string CFGELM_NS_UI = "ui";

        public const string CFGVIEWDEF_VIEWCOL = "ViewCol";
        public const string CFGVIEWDEF_SORTCOL = "SortCol";
        public const string CFGVIEWDEF_FILTERCOL = "FilterCol";
        public const string CFGVIEWDEF_NUMFILTERCOL = "NumFilterCol";
        public const string CFGVIEWDEF_EXTRAINFO = "Extra";
        public const string CFGVIEWDEF_FILTER = "Filter";
        public const string CFGVIEWDEF_JOINCLAUSE = "Join";

        public const string CFGATT_UNTESTED = "Unverified";

        public const string CFGSETTING_TABMODE = "Tabmode";
        public const string CFGSETTING_FASTFIND = "FastFind";

        public const string CFGATT_CONN = "conn";
        public const string CFGATT_LASTUSED = "lastused";
        public const string CFGATT_LASTUSEDDRIVER = "lastdriver";
        public const string CFGATT_ENCRYPTION = "encryption";

        /// <summary>
        /// CFGATT_NAME and CFGATT_DBOBJNAME share the value "name", so both read and write the same
        /// attribute.
        /// </summary>
        public const string CFGATT_NAME = "name";
        public const string CFGATT_DBOBJNAME = "name";
        public const string CFGATT_DBOBJTTYPE = "objtype";
        public const string CFGATT_TABLE = "table";

        public const string CFGATT_DRIVER = "drv";
        public const string CFGATT_SERVER = "srvr";
        public const string CFGATT_DATABASE = "db";
        public const string CFGATT_USER = "uid";
        public const string CFGATT_PASSWORD = "pwd";
        public const string CFGATT_ENCRYTED = "encoded";

        public const string CFGATT_DEV = "dev";
        
        /// <summary>
        /// Created on the first read of Instance and then reused, so every caller shares one
        /// document and its loaded content.
        /// </summary>
        private static ConfigDoc theConfig;
        public static ConfigDoc Instance 
        {
            get
            {
                if (theConfig == null)
                {
                    theConfig = new ConfigDoc();
                }

                return theConfig;
            }
        }

        /// <summary>
        /// The constructor is private, so Instance is the only way to get a ConfigDoc.
        /// </summary>
        private ConfigDoc()
        {
            PortableMode = false;
        }

        /// <summary>
        /// Set by LoadConfig even when the file does not exist, so the parameterless SaveConfig
        /// later creates the file at that path.
        /// </summary>
        public string FileName { get; set; }
        public bool PortableMode { get; set; }
        /// <summary>
        /// Loads the file and upgrades its VERSION attribute; CheckVersion runs only after a
        /// successful load, and exceptions other than a missing file propagate to the caller.
        /// </summary>
        public void LoadConfig(string fileName)
        {
            try
            {
                FileName = fileName;
                this.Load(fileName);
                CheckVersion();
            }
            catch (FileNotFoundException)
            {
                // A missing file gives an empty document with only the root element, so
                // GetGroupNode still has a DocumentElement to add groups to.
                XmlNode newDoc = this.CreateElement(CFGELM_DOC);
                this.AppendChild(newDoc);
            }
        }

        public void SaveConfig(string fileName)
        {
            Save(fileName);
        }

        public void SaveConfig()
        {
            Save(FileName);
        }

        /// <summary>
        /// Example: "Views" creates an empty "View" element and appends it to /DBVIEW_CONFIG/Views;
        /// the caller then fills it in through the returned node.
        /// </summary>
        public XmlNode CreateNewRecordInGroup(string groupElementName)
        {
            string newElementType = groupElementName == CFGELM_FAVOURITES ? CFGELM_FAVOURITE:
                                  groupElementName == CFGELM_VIEWLINKS ?    CFGELM_VIEWLINK:
                                  groupElementName == CFGELM_VIEWDEFS ?     CFGELM_VIEWDEF  :
                                  groupElementName == CFGELM_CONNECTIONS ?  CFGELM_CONNECTION  :
                                  
                                  ""; 

            // Any other group name, including Settings, has no record type and is rejected here
            // before anything is added to the document.
            if (newElementType.Length == 0)
            {
                throw new Exception(String.Format("{0} not a config group element name", groupElementName));
            }

            XmlNode newRecord = CreateElement(newElementType);

            // The record is created first and then appended to a group node that GetGroupNode
            // creates if needed.
            XmlNode groupNode = GetGroupNode(groupElementName);
            groupNode.AppendChild(newRecord);
            return newRecord;
        }

        public XmlNode CreateNewChild(XmlNode parent, string childElementName)
        {
            XmlNode newChild = CreateElement(childElementName);
            parent.AppendChild(newChild);
            return newChild;
        }

        /// <summary>
        /// A node with no parent, such as one never appended, is left as it is.
        /// </summary>
        public void RemoveRecord(XmlNode node)
        {
            XmlNode parent = node.ParentNode;
            if (parent != null)
            {
                parent.RemoveChild(node);
            }
        }

        /// <summary>
        /// Reading any of these accessors adds an empty group element to the document when that
        /// group is absent.
        /// </summary>
        public XmlNode Connections { get { return GetGroupNode(CFGELM_CONNECTIONS); } }

        public XmlNode Views { get { return GetGroupNode(CFGELM_VIEWDEFS); } }
      
        public XmlNode Viewlinks { get { return GetGroupNode(CFGELM_VIEWLINKS); } }

        public XmlNode Favourites { get { return GetGroupNode(CFGELM_FAVOURITES); } }

        /// <summary>
        /// Looks the group up by absolute path below the root and appends a new one to
        /// DocumentElement when none is found, which needs a loaded or created root.
        /// </summary>
        private XmlNode GetGroupNode(string groupElementName)
        {
            string xpath = string.Format("/{0}/{1}", CFGELM_DOC, groupElementName);
            XmlNode groupNode = this.SelectSingleNode(xpath);

            if (groupNode == null)
            {
                groupNode = CreateElement(groupElementName);
                DocumentElement.AppendChild(groupNode);
            }

            return groupNode;
        }

        /// <summary>
        /// Creates the attribute only when it is missing; an existing attribute has its value
        /// overwritten.
        /// </summary>
        public void AddAttribute(XmlNode node, string attName, string attVal)
        {
            XmlAttribute att = node.Attributes[attName];
            if (att == null)
            {
                att = this.CreateAttribute(attName);
                node.Attributes.Append(att);
            }

            att.Value = attVal;
        }

        public void AddAttribute(XmlNode node, string attName, Boolean value)
        {
            // Writes "Y" or "N", which the Boolean AttributeValue reads back as true and false.
            AddAttribute(node, attName, value ? "Y" : "N");
        }

        /// <summary>
        /// The default is returned only when the attribute is absent; an attribute that is present
        /// but empty returns "".
        /// </summary>
        public string AttributeValue(XmlNode node, string attName, string defaultVal)
        {
            XmlAttribute att = node.Attributes[attName];

            if (att == null)
            {
                return defaultVal;
            }

            return att.Value;
        }

        public string AttributeValue(XmlNode node, string attName)
        {
            return AttributeValue(node, attName, "");
        }

        /// <summary>
        /// Only the first character counts: "Yes", "true" and "7" give true, while "No", "0" and
        /// "false" give false; a missing or empty attribute gives defaultVal.
        /// </summary>
        public bool AttributeValue(XmlNode node, string attName, Boolean defaultVal)
        {
            XmlAttribute att = node.Attributes[attName];

            if ((att == null) || (att.Value.Length == 0))
            {
                return defaultVal;
            }

            char a = att.Value[0];
            const string yes = "123456789YyTt";
            if (yes.IndexOf(a) < 0)
            {
                return false;
            }

            return  true;
        }

        /// <summary>
        /// elementName is an XPath relative to node; the first match's text is returned, or "" when
        /// nothing matches.
        /// </summary>
        public String ElementText(XmlNode node, string elementName)
        {
            XmlNode element = node.SelectSingleNode(elementName);
            if (element == null)
            {
                return "";
            }

            return element.InnerText;
        }

        /// <summary>
        /// Returns the inner text of every match in document order, or an empty list when there are
        /// none.
        /// </summary>
        public List<String> Elements(XmlNode node, string elementName)
        {
            List<String> rv = new List<string>();
            XmlNodeList nodelist = node.SelectNodes(elementName);
            foreach (XmlNode elm in nodelist)
            {
                rv.Add(elm.InnerText);
            }

            return rv;
        }

        public void RemoveTempViews()
        {
            // Selects View records under any Views element that carry a Temp attribute, whatever
            // its value.
            string xpath = string.Format("//{0}/{1}[@Temp]", CFGELM_VIEWDEFS, CFGELM_VIEWDEF);
            // SelectNodes' list is read lazily and would stop after the first node removed, so the
            // matches are copied to a list before any is removed.
            List<XmlNode> nodes = this.SelectNodes(xpath).Cast<XmlNode>().ToList();
            foreach (XmlNode node in nodes)
            {
                RemoveRecord(node);
            }            
        }

        /// <summary>
        /// Walks a slash-separated path below parent, reusing the first existing child for each
        /// segment and creating it when missing, and returns the node for the last segment.
        /// Example: "Grid/Font" under Settings finds or makes Grid, then Font inside it.
        /// </summary>
        public static XmlNode CreateSettingNode(XmlNode parent, string path)
        {
            XmlDocument doc = parent.OwnerDocument;

            string[] segs = path.Split('/');

            XmlNode curNode = parent;
            XmlNode newNode = null;
            foreach (string s in segs)
            {
                // Each segment is used both as an XPath step for the lookup and as the element
                // name for creation.
                newNode = curNode.SelectSingleNode(s);
                if(newNode == null)
                {
                    newNode = doc.CreateElement(s);
                    curNode.AppendChild(newNode);
                }
                
                curNode = newNode;
            }

            return newNode;
        }

        /// <summary>
        /// A missing VERSION attribute or "1.2" is set to "1.3", and any other value is written
        /// back unchanged; the change reaches disk only when SaveConfig runs.
        /// </summary>
        private void CheckVersion()
        {
            string version = AttributeValue(DocumentElement, "VERSION", "");
            if (version.Length == 0)
            {
                version = "1.2";
            }

            if (version == "1.2")
            {
                version = "1.3";
            }

            AddAttribute(DocumentElement, "VERSION", version);   
        }
    }
}
