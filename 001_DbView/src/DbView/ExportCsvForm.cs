using System;
using System.Windows.Forms;

using DbViewDriver;

namespace DbView
{
    class ExportCsvForm : Form
    {
        public ExportCsvForm(IDatabaseExportSource source, string tableName, string fileName, ViewDefinition viewDef)
        {
            throw new NotImplementedException();
        }
    }
}
