using System;
using System.Windows.Forms;

using DbViewDriver;

namespace DbView
{
    class ClipboardTemplateForm : Form
    {
        public ClipboardTemplateForm(string currentTemplate)
        {
            throw new NotImplementedException();
        }
        public string Template { get { return ""; } }
    }
}
