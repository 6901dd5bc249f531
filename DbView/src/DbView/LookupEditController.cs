using System;
using System.Collections.Generic;

using DbViewDriver;

namespace DbView
{
    /// <summary>
    /// Serves LookupEditForm: the tables and fields it offers come from the driver's schema, and
    /// Apply writes the user's choice into the lookup model it was given. A model with no source
    /// table is a new lookup, whose source column is chosen as well.
    /// </summary>
    class LookupEditController
    {
        private ISchemaInfo schemaInfo;

        public LookupEditController(ISchemaInfo schemaInfo, LookupModel model)
        {
            this.schemaInfo = schemaInfo;
            Model = model;
            IsNewLookup = model.Table.Length == 0;
        }

        public LookupModel Model { get; private set; }

        public bool IsNewLookup { get; private set; }

        public string[] GetTables()
        {
            return schemaInfo.GetTables();
        }

        /// <summary>
        /// Empty for a table the driver has no schema for.
        /// </summary>
        public string[] GetFields(string table)
        {
            List<string> names = new List<string>();
            FieldInfo[] schema = schemaInfo.GetSchema(table);
            if (schema != null)
            {
                foreach (FieldInfo field in schema)
                {
                    names.Add(field.Name);
                }
            }
            return names.ToArray();
        }

        /// <summary>
        /// The table's first primary key field, the usual target of a lookup; "" when it has none.
        /// </summary>
        public string GetKeyField(string table)
        {
            FieldInfo[] schema = schemaInfo.GetSchema(table);
            FieldInfo key = (schema == null) ? null : Array.Find(schema, f => f.IsPKey);
            return (key == null) ? "" : key.Name;
        }

        /// <summary>
        /// "" when the choice makes a lookup, otherwise what is missing.
        /// </summary>
        public string Check(string table, string field, string lookupTable, string lookupField, List<string> reportFields)
        {
            if (table.Length == 0 || field.Length == 0)
            {
                return "Please choose the table and the field that hold the lookup keys";
            }
            if (lookupTable.Length == 0 || lookupField.Length == 0)
            {
                return "Please choose the lookup table and its key field";
            }
            if (reportFields.Count == 0)
            {
                return "Please check at least one field of the lookup table to show";
            }
            return "";
        }

        public void Apply(string table, string field, string lookupTable, string lookupField, List<string> reportFields)
        {
            Model.Table = table;
            Model.Field = field;
            Model.LookupTable = lookupTable;
            Model.LookupField = lookupField;
            Model.SelectedFields = new List<string>(reportFields);
        }
    }
}
