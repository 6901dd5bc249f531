using System;
using System.Windows.Forms;

using DbViewDriver;

namespace DbView
{
    class AboutBox : Form
    {
        public AboutBox()
        {
            throw new NotImplementedException();
        }
    }
}
