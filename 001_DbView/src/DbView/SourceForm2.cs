using System;
using System.Windows.Forms;

using DbViewDriver;

namespace DbView
{
    class SourceForm2 : Form
    {
        public SourceForm2(string objectName, string source, string searchTerm)
        {
            throw new NotImplementedException();
        }
    }
}
