using System;
using System.Windows.Forms;

using DbViewDriver;

namespace DbView
{
    class LookupEditForm : Form
    {
        public LookupEditForm(LookupEditController controller)
        {
            throw new NotImplementedException();
        }
    }
}
