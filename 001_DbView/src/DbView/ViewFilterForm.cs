using System;
using System.Windows.Forms;

using DbViewDriver;

namespace DbView
{
    class ViewFilterForm : Form
    {
        public ViewFilterForm(ViewDefinition currentView, string fieldName, string value)
        {
            throw new NotImplementedException();
        }
    }
}
