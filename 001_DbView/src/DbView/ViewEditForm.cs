using System;
using System.Windows.Forms;

using DbViewDriver;

namespace DbView
{
    class ViewEditForm : Form
    {
        public ViewEditForm(ViewDefinition viewDef, Model model)
        {
            throw new NotImplementedException();
        }
    }
}
