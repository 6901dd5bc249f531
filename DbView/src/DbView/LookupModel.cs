using System.Collections.Generic;

using DbView.Resources;

namespace DbView
{
    /// <summary>
    /// One lookup as the lookup screens edit it: the column Field of Table holds keys of
    /// LookupField in LookupTable, and SelectedFields are the LookupTable columns to report.
    /// </summary>
    public class LookupModel
    {
        public LookupModel()
        {
            Table = "";
            Field = "";
            LookupTable = "";
            LookupField = "";
            FieldType = "I";
            SelectedFields = new List<string>();
        }

        public string Table { get; set; }
        public string Field { get; set; }
        public string LookupTable { get; set; }
        public string LookupField { get; set; }
        public string FieldType { get; set; }
        public List<string> SelectedFields { get; set; }

        /// <summary>
        /// data is null when no lookup is stored for the key; the model then holds the key only.
        /// </summary>
        public static LookupModel DataTransfer(LookupInfo.Key key, LookupInfo.Data data)
        {
            LookupModel model = new LookupModel();
            model.Table = key.Table;
            model.Field = key.Field;
            if (data != null)
            {
                model.LookupTable = data.PkTable;
                model.LookupField = data.PkField;
                model.FieldType = data.FieldType;
                model.SelectedFields.AddRange(data.ReportFields);
            }
            return model;
        }

        public static LookupInfo.Data DataTransfer(LookupModel model, LookupInfo.Key key)
        {
            LookupInfo.Data data = new LookupInfo.Data();
            data.PkTable = model.LookupTable;
            data.PkField = model.LookupField;
            data.FieldType = model.FieldType;
            foreach (string field in model.SelectedFields)
            {
                data.AddReportField(field);
            }
            return data;
        }
    }
}
