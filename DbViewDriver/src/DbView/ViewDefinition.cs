using System;
using System.Collections.Generic;
using System.Data;
using System.Xml;

/* XML STRUCTURE NOTE

   <DOC ...> VIEW DEFINITION ROOT
       <FILTER> .. </FILTER> 
       <EXTRA> .. </EXTRA> 
       <OWNERS/>
       <SCHEMA/>
       <SHOW> <FIELD *attribs *objects /> </SHOW>
       <SORT> <FIELD *attribs *objects /> </SORT>
       <SEARCH> <FIELD *attribs *objects /> </SEARCH>
   </DOC>

   each field has the same attributes and subobjects (as usual) if I've declared this
   correctly
*/

namespace DbView
{
    /// <summary>
    /// Defines visibility and source schema for a particular view of a table or
    /// custom query managed by the driver for the system, if the driver chooses
    /// to operate with view definitions
    /// </summary>
    public class ViewDefinition
    {
        private System.Xml.XmlDocument document;    //!< combuilder owned document containing our definition and data
        private System.Xml.XmlNode viewDef;         //!< driver owned view definition

        /// <summary>
        /// create a manager for a new view definition from an existing XML block in a document we own
        /// </summary>
        public ViewDefinition(System.Xml.XmlDocument doc, System.Xml.XmlNode node)
        {
            this.document = doc;
            viewDef = node;

            // the view is not permanent until there is a name
            if (viewDef.Attributes["Name"] == null)
            {
                // Name, TableName and Temp are added only when Name is missing, since the Name and
                // TableName properties assume the attributes exist and would throw otherwise.
                AddAttribute(viewDef, "Name", "");
                AddAttribute(viewDef, "TableName", "");
                AddAttribute(viewDef, "Temp", "Y");
            }
        }

        /// <summary>
        /// create a manager for a new empty view definition
        /// </summary>
        public ViewDefinition()
        {
            document = new System.Xml.XmlDocument();
            viewDef = document.CreateElement("DOC");
            document.AppendChild(viewDef);

            // these items are always there - even if the DB table does not
            // name is what we want to call the view, if any TableName is the current object
            // temporary view if there is no name attribute - we dont' ued this canon here because
            // the name is also used to know the desined name of the view
            AddAttribute(viewDef, "Name", "");
            // A new definition always starts temporary with empty names; SetPermanent(true)
            // removes Temp.
            AddAttribute(viewDef, "TableName", "");
            AddAttribute(viewDef, "Temp", "Y");
        }

        /// <summary>
        /// our document outer XML as created
        /// </summary>
        public override string ToString()
        {
            return viewDef.OuterXml;
        }

        /// <summary>
        /// sets up an initial view definition after the passed table has been query for it name
        /// </summary>
        public void ConfigureFromTable(DataTable dt)
        {
            this.Name = dt.TableName;
            this.TableName = dt.TableName;
            int i = 0;
            foreach (DataColumn col in dt.Columns)			// adding columns is column order by default, but does need to be checked
            {
                // translation not actually required now, since we implicitly used the same set of names
                string type = SchemaField.TranslateSystemType(col.DataType.ToString());

                SchemaField schemaField = new SchemaField(col.ColumnName, type);

                AddField(schemaField);
                AddToDisplay(schemaField);

                // Only columns among the first three positions that are integer, number or string
                // types are searched; a date in position two uses up a slot without being added.
                if (i < 3 && (SchemaField.IsIntegerType(schemaField.Type) || schemaField.Type == SchemaField.SCHEMA_TYPE_STRING))
                {
                    AddSearch(schemaField);
                }
                i++;
            }
        }

        /// <summary>
        /// the teal document node for this view definition
        /// </summary>
        public System.Xml.XmlNode Node { get { return viewDef; } }

        /// <summary>
        /// the DB defined name of this view if any ("" for no name)
        /// </summary>
        public string Name
        {
            // Throws if the Name attribute has been removed from the node, since the attribute is
            // dereferenced directly.
            get { return viewDef.Attributes["Name"].Value; }
            set { viewDef.Attributes["Name"].Value = value; }
        }

        /// <summary>
        /// the DB defined name of the table we are based against
        /// </summary>
        public string TableName
        {
            get { return viewDef.Attributes["TableName"].Value; }
            set { viewDef.Attributes["TableName"].Value = value; }
        }

        /// <summary>
        /// the defined schema for this view (list of fields and types returned by the data package)
        /// </summary>
        public SchemaField[] SchemaFields
        { get { return FieldsOf(Schema); } }

        /// <summary>
        /// the defined list of fields as they should be displayed on the view
        /// </summary>
        public SchemaField[] DisplayFields
        { get { return FieldsOf(Display); } }

        /// <summary>
        /// the defined list of fields that will search user entered values
        /// </summary>
        public SchemaField[] SearchFields
        { get { return FieldsOf(Search); } }

        /// <summary>
        /// the defined list of fields that should be used to order the output of the view
        /// </summary>
        public SchemaField[] SortFields
        { get { return FieldsOf(Sort); } }

        /// <summary>
        /// true if this is a permanent view of a table, false for a session view
        /// </summary>
        public bool IsPermanent { get { return null == viewDef.Attributes["Temp"];} }

        /// <summary>
        /// true if this view has been manually checked and approved by the user 
        /// </summary>
        public bool IsVerified { get { return null == viewDef.Attributes["Unverified"];} }

        /// <summary>
        /// true if this is a non-table view of the data
        /// </summary>
        public bool IsCustom { get { return TableName.Contains("(") && TableName.Contains(")") && TableName.ToUpper().Contains("SELECT"); } }

        /// <summary>
        /// our current filter (WHERE) as a maintained clause
        /// </summary>
        public string FilterClause { get { return ExtractFilterClause(); } set { SetFilterClause(value); } }

        /// <summary>
        /// our current extra (nonsearch) WHERE clause if any
        /// </summary>
        public string ExtraClause { get { return ExtractExtraClause(); } set { SetExtraClause(value); } }


        /// <summary>
        /// make the view permanent (true) or temporary (false) as listed
        /// </summary>
        public void SetPermanent(bool permanent)
        {
            // Temp is appended each time this runs with false; the attribute collection replaces
            // an existing attribute of the same name, so repeated calls still leave one Temp.
            if (!permanent)
                AddAttribute(viewDef, "Temp", "Y");
            else
            {
                XmlAttribute att = viewDef.Attributes["Temp"];
                if (att != null)
                    viewDef.Attributes.Remove(att);
            }
        }

        /// <summary>
        /// approve or not the current state of this table for view administration
        /// </summary>
        public void SetTested(bool isTested)
        {
            if (!isTested)
                AddAttribute(viewDef, "Unverified", "Y");
            else
            {
                XmlAttribute att = viewDef.Attributes["Unverified"];
                if (att != null)
                    viewDef.Attributes.Remove(att);
            }
        }


        /// <summary>
        /// set or remove a named owner for this object
        /// </summary>
        public void SetOwner(string tag, bool attach)
        {
            // The tag goes into XPath as a quoted literal, so a tag holding an apostrophe still
            // parses.
            string ownerTag = string.Format("OWNER[@Name={0}]", Resources.LookupInfo.XPathLiteral(tag));
            System.Xml.XmlNode ownerNode = Owners.SelectSingleNode(ownerTag);

            // Attaching an existing owner or detaching a missing one does nothing, so owners are
            // never duplicated.
            if (attach && ownerNode == null)
                CreateOwnerNode(tag);

            else if (!attach && ownerNode != null)
                Owners.RemoveChild(ownerNode);
        }

        // Edit functions

        /// <summary>
        /// add a declared field to the schema definition
        /// </summary>
        public void AddField(SchemaField field)
        {
            System.Xml.XmlNode newFieldNode = CreateFieldNode(field);     // xml node for new thinks
            Schema.AppendChild(newFieldNode);
        }

        /// <summary>
        /// add a field to the declared display list as a node of this object
        /// </summary>
        public void AddToDisplay(SchemaField field)
        {
            System.Xml.XmlNode newFieldNode = CreateFieldNode(field);     // xml node for new thinks
            Display.AppendChild(newFieldNode);
        }

        /// <summary>
        /// add a field to the declared sort as a node of this object
        /// </summary>
        public void AddSort(SchemaField field, bool descending)
        {
            System.Xml.XmlNode newFieldNode = CreateFieldNode(field);     // xml node for new thinks
            Sort.AppendChild(newFieldNode);

            if (descending)
                AddAttribute(newFieldNode, "Ord", "D");
        }

        /// <summary>
        /// remove any current sort and replace it with the given field
        /// and desedning/ascending natrue
        /// </summary>
        public void ReplaceSort(SchemaField field, bool descending)
        {
            // Clears every sort field before adding, so at most one sort field remains; a null
            // field just clears the sort.
            while (Sort.HasChildNodes)
                Sort.RemoveChild(Sort.FirstChild);

            if (field != null)
                AddSort(field, descending);
        }

        /// <summary>
        /// add a field to the search fields - can use non-string fields if you are prepared
        /// to do a lot more work - it should already be in the SCHEMA 
        /// </summary>
        public void AddSearch(SchemaField field)
        {
            System.Xml.XmlNode newFieldNode = CreateFieldNode(field);     // xml node for new thinks
            Search.AppendChild(newFieldNode);
        }

        // clause management

        // the filter node contains clause filter (WHERE) information

        private string ExtractFilterClause()
        {
            System.Xml.XmlNode filterNode = GetFilterClauseNode(createWhenMissing: false);
            if (filterNode != null)
                return filterNode.InnerText;
            else
                return "";
        }

        private void SetFilterClause(string clause)
        {
            System.Xml.XmlNode filterNode = GetFilterClauseNode(createWhenMissing: true);
            filterNode.InnerText = clause;
        }

        System.Xml.XmlNode GetFilterClauseNode(bool createWhenMissing)
        {
            string tag = "FILTER";

            string pattern = string.Format("{0}", tag);

            // Reading never creates the node, so getting FilterClause leaves the document
            // unchanged, while setting it, even to "", adds a FILTER element.
            System.Xml.XmlNode foundNode = viewDef.SelectSingleNode(pattern);
            if (foundNode == null && createWhenMissing)
            {
                foundNode = document.CreateElement(tag);
                viewDef.AppendChild(foundNode);
            }

            return foundNode;
        }

        // the extra node contains extra clause filter (WHERE) information

        private string ExtractExtraClause()
        {
            System.Xml.XmlNode extraNode = GetExtraClauseNode(createWhenMissing: false);
            if (extraNode != null)
                return extraNode.InnerText;
            else
                return "";
        }

        private void SetExtraClause(string clause)
        {
            System.Xml.XmlNode extraNode = GetExtraClauseNode(createWhenMissing: true);
            extraNode.InnerText = clause;
        }

        System.Xml.XmlNode GetExtraClauseNode(bool createWhenMissing)
        {
            string tag = "EXTRA";
            string pattern = string.Format("{0}", tag);
            System.Xml.XmlNode foundNode = viewDef.SelectSingleNode(pattern);
            if (foundNode == null && createWhenMissing)
            {
                foundNode = document.CreateElement(tag);
                viewDef.AppendChild(foundNode);
            }

            return foundNode;
        }

        /// <summary>
        /// copy a view we ourselves can use
        /// </summary>
        public void Copy(ViewDefinition source)
        {
            // The whole inner content is replaced, then Temp and Name are applied, because the
            // view's own attributes are not part of InnerXml.
            viewDef.InnerXml = source.Node.InnerXml;
            SetPermanent(source.IsPermanent);
            this.Name = source.Name;
        }

        /// <summary>
        /// try to make any of the obsolete or broken data fixed automatically - its generally
        /// to scrap the most risky most important bit. false if we failed to do what we have tried to do
        /// Lops off sort and extra clauses - they're either troublesome or silly to have anyway
        /// </summary>
        public bool AttemptFix()
        {
            bool repaired = false;

            // broken sort throws an exception in Table.Select() but can't be repaired by the user
            // broken extra clause terminates the search with an exception but a user cannot tell why (no error reported)
            if (ExtraClause.Length > 0)
            {
                SetExtraClause("");
                repaired = true;
            }

            // Sort is cleared whenever it has any fields, since a broken sort cannot be repaired
            // by the user.
            if (Sort.ChildNodes.Count > 0)
            {
                Sort.RemoveAll();
                repaired = true;
            }

            return repaired;
        }

        /// <summary>
        /// we've been asked to re-check this object against the underlying
        /// table schema that we know about
        /// </summary>
        /// <param name="schema"></param>
        public bool AttemptFix(FieldInfo[] schema)
        {
            // Runs all four checks without short-circuiting, so every section is pruned even after
            // an early repair.
            bool repaired = false;

            // check we match the underlying (new, redesign) schema
            if (CheckFixFieldNode(this.Schema, schema))
                repaired = true;

            if (CheckFixFieldNode(this.Display, schema))
                repaired = true;

            if (CheckFixFieldNode(this.Search, schema))
                repaired = true;

            if (CheckFixFieldNode(this.Sort, schema))
                repaired = true;

            return repaired;
        }


        /// <summary>
        /// check the given named fields node against the schema and delete any missing fields
        /// </summary>
        private bool CheckFixFieldNode(System.Xml.XmlNode fieldNode, FieldInfo[] schema)
        {
            // track what we intend to fix
            List<string> removeList = new List<string>();

            // check everything we have here
            SchemaField[] fieldSet = FieldsOf(fieldNode);

            foreach (SchemaField vf in fieldSet)
            {
                // false until we find it
                bool found = false;

                foreach (FieldInfo info in schema)
                    if (vf.Name == info.Name)
                    { found = true; break; }

                // Names are collected first and removed afterwards so the node list is not
                // modified while it is being iterated.
                if (found == false)
                    removeList.Add(vf.Name); // don't modify the nodeset while iterating through it
            }

            // check if anything needs updating
            if (removeList.Count == 0)
                return false;

            foreach (string name in removeList)
            {
                // smelly string pattern build
                string pattern = string.Format("FIELD[@Name={0}]", Resources.LookupInfo.XPathLiteral(name));
                // Only the first node with that name is removed; duplicate entries of a missing
                // field remain.
                XmlNode doomed = fieldNode.SelectSingleNode(pattern);
                if (doomed != null)
                    doomed.ParentNode.RemoveChild(doomed);

                // mustn't let a user try to rebuild a left over extra clause
                if ((ExtraClause.IndexOf(name)) != -1)
                    ExtraClause = "";
            }

            return true;
        }

        //---------------------------------------------- PRIVATE STUFF

        private System.Xml.XmlNode Schema { get { return GetSection("SCHEMA"); } }
        /// <summary>
        /// Each section is created on first access, so even reading a list of fields can add an
        /// empty element to the document.
        /// </summary>
        private System.Xml.XmlNode Sort { get { return GetSection("SORT"); } }
        private System.Xml.XmlNode Search { get { return GetSection("SEARCH"); } }
        private System.Xml.XmlNode Display { get { return GetSection("SHOW"); } }
        private System.Xml.XmlNode Owners { get { return GetSection("OWNERS"); } }


        /// <summary>
        /// get the schema description of a particular field, if it exists
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public SchemaField this[string s]
        {
            get
            {
                // A name that is not in the schema gives a null node, and the SchemaField
                // constructor then throws.
                string pattern = string.Format("FIELD[@Name={0}]", Resources.LookupInfo.XPathLiteral(s));
                System.Xml.XmlNode node = Schema.SelectSingleNode(pattern);
                return new SchemaField(node);
            }
        }

        private System.Xml.XmlNode GetSection(string tag)
        {
            string pattern = string.Format("{0}", tag);
            System.Xml.XmlNode node = viewDef.SelectSingleNode(pattern);
            if (node != null)
                return node;

            // manufacture it
            node = document.CreateElement(tag);
            viewDef.AppendChild(node);
            return node;
        }

        // build an array of fields by search on the given XML section
        SchemaField[] FieldsOf(System.Xml.XmlNode node)
        {
            // Only direct FIELD children are read, in document order, which is the display or sort
            // order.
            System.Xml.XmlNodeList foundFields = node.SelectNodes("FIELD");

            int count = foundFields.Count;
            SchemaField[] fields = new SchemaField[count];

            int i = 0;
            foreach (System.Xml.XmlNode search in foundFields)
                fields[i++] = new SchemaField(search);

            return fields;
        }

        // build a field node with name and type attributes
        System.Xml.XmlNode CreateFieldNode(SchemaField field)
        {
            System.Xml.XmlNode newFieldNode = document.CreateElement("FIELD");

            XmlAttribute attrib = document.CreateAttribute("Name");
            attrib.Value = field.Name;
            newFieldNode.Attributes.Append(attrib);

            attrib = document.CreateAttribute("Type");
            attrib.Value = field.Type;
            newFieldNode.Attributes.Append(attrib);

            return newFieldNode;
        }

        // build an owner node with the given name and attach it to the owners section
        private void CreateOwnerNode(string tag)
        {
            System.Xml.XmlNode newOwnerNode = document.CreateElement("OWNER");

            XmlAttribute attrib = document.CreateAttribute("Name");
            attrib.Value = tag;
            newOwnerNode.Attributes.Append(attrib);

            Owners.AppendChild(newOwnerNode);
        }

        // build an attribute in our document and attach it to a node
        private void AddAttribute(System.Xml.XmlNode node, string attName, string attValue)
        {
            // view is already attached
            XmlAttribute attrib = document.CreateAttribute(attName);
            attrib.Value = attValue;
            node.Attributes.Append(attrib);
        }
    }
}
