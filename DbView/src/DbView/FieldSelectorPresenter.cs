using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;

namespace DbView
{
    /// <summary>
    /// The field selector panel: the columns of the table selected in a table list, narrowed as
    /// the user types (Wildmatch word-prefix matching), copied to the clipboard with an optional
    /// alias prefix.
    /// </summary>
    class FieldSelectorPresenter
    {
        public enum CopyMode { block, list }

        private IFieldSelecterView view;
        private Model model;
        private string tableName = "";
        private List<string> allFields = new List<string>();
        private List<string> shownFields = new List<string>();
        private string typed = "";
        private bool usePrefix;
        private string prefixString = "";

        public void AttachView(IFieldSelecterView fieldView)
        {
            view = fieldView;
        }

        public void AttachModel(Model newModel)
        {
            model = newModel;
        }

        /// <summary>
        /// The alias put before each field, "" while the prefix is off.
        /// </summary>
        public string Prefix
        {
            get { return usePrefix ? prefixString : ""; }
        }

        public void UserOpenedFieldSelecter(string table)
        {
            tableName = null;
            TableSelected(table);
        }

        public void TableSelected(string table)
        {
            if (table == tableName)
            {
                return;
            }
            tableName = table;
            allFields.Clear();
            if (table.Length > 0 && model.DataSource != null)
            {
                DataTable schema;
                model.DataSource.GetTableSchema(table, out schema, false);
                foreach (DataColumn col in schema.Columns)
                {
                    allFields.Add(col.ColumnName);
                }
            }
            view.DisplaySelectedTableName(table);
            ShowAll();
        }

        /// <summary>
        /// Printable keys narrow the list, backspace widens it again and Esc shows all.
        /// </summary>
        public void KeyPress(char key)
        {
            if (key == (char)Keys.Escape)
            {
                ShowAll();
                return;
            }
            if (key == '\b')
            {
                if (typed.Length > 0)
                {
                    typed = typed.Substring(0, typed.Length - 1);
                }
            }
            else if (!char.IsControl(key))
            {
                typed += key;
            }
            shownFields = allFields.FindAll(f => Wildmatch.WildMatch.Match(f, typed));
            view.DisplaySelectedFields(shownFields, typed.Length > 0);
        }

        public void ShowAll()
        {
            typed = "";
            shownFields = new List<string>(allFields);
            view.DisplaySelectedFields(shownFields, false);
        }

        public void CopyFields(CopyMode mode)
        {
            List<string> fields = new List<string>();
            foreach (string f in shownFields)
            {
                fields.Add(Prefix.Length == 0 ? f : string.Format("{0}.{1}", Prefix, f));
            }
            CopySelection(fields, mode);
        }

        /// <summary>
        /// The fields are copied as shown: one a line as a block, or as one comma list.
        /// </summary>
        public void CopySelection(List<string> fields, CopyMode mode)
        {
            if (fields.Count == 0)
            {
                return;
            }
            string separator = (mode == CopyMode.block) ? Environment.NewLine : ",";
            Clipboard.SetText(string.Join(separator, fields.ToArray()));
        }

        public void SetPrefix(bool on)
        {
            usePrefix = on;
            view.DisplaySelectedFields(shownFields, typed.Length > 0);
        }

        public void SetPrefixString(string prefix)
        {
            prefixString = prefix;
            if (usePrefix)
            {
                view.DisplaySelectedFields(shownFields, typed.Length > 0);
            }
        }
    }
}
