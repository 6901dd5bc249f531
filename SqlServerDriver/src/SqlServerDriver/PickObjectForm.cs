/*
 * Dialog that lists the names of one kind of broker object from a BrokerObjectCollection and
 * returns the chosen one. The constructor fills the list through NamesOfKind, then preselects
 * current; OK is enabled only while an item is selected, and both OK and a double-click close the
 * dialog with DialogResult.OK.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace SqlServerDriver
{
    /// <summary>
    /// Lists the existing broker objects of one kind to choose from: 'M' message types,
    /// 'C' contracts, 'S' services, 'Q' queues. The current name starts selected.
    /// </summary>
    public class PickObjectForm : Form
    {
        private ListBox listObjects;
        private Button btnOk;
        private Button btnCancel;

        public PickObjectForm(BrokerObjectCollection brokerObjects, char kind, string current)
        {
            InitializeComponent();
            foreach (string name in NamesOfKind(brokerObjects, kind))
            {
                listObjects.Items.Add(name);
            }
            // A current name that is missing from the list, or null, leaves nothing selected, so
            // OK starts disabled.
            listObjects.SelectedItem = current;
            btnOk.Enabled = (listObjects.SelectedIndex != -1);
            // Any kind other than 'M', 'C' or 'S' is titled as a queue, while NamesOfKind returns
            // no names for a kind outside the four.
            Text = (kind == 'M') ? "Pick a message type"
                 : (kind == 'C') ? "Pick a contract"
                 : (kind == 'S') ? "Pick a service"
                 : "Pick a queue";
        }

        public string SelectedObjectName
        {
            get
            {
                // Empty text when nothing is selected.
                return (listObjects.SelectedItem == null) ? "" : listObjects.SelectedItem.ToString();
            }
        }

        private static List<string> NamesOfKind(BrokerObjectCollection brokerObjects, char kind)
        {
            List<string> names = new List<string>();
            switch (kind)
            {
                case 'M':
                    foreach (BrokerObjectCollection.MessageType m in brokerObjects.MessageTypes)
                        names.Add(m.Name);
                    break;
                case 'C':
                    foreach (BrokerObjectCollection.Contract c in brokerObjects.Contracts)
                        names.Add(c.Name);
                    break;
                case 'S':
                    foreach (BrokerObjectCollection.Service s in brokerObjects.Services)
                        names.Add(s.Name);
                    break;
                case 'Q':
                    foreach (BrokerObjectCollection.Queue q in brokerObjects.Queues)
                        names.Add(q.Name);
                    break;
            }
            return names;
        }

        /// <summary>
        /// Runs before the constructor adds names; the list is sorted, so names appear
        /// alphabetically whatever order NamesOfKind gives.
        /// </summary>
        private void InitializeComponent()
        {
            listObjects = new ListBox();
            btnOk = new Button();
            btnCancel = new Button();
            SuspendLayout();

            listObjects.Name = "listObjects";
            listObjects.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            listObjects.SetBounds(12, 12, 260, 199);
            listObjects.Sorted = true;
            listObjects.SelectedIndexChanged += new EventHandler(ListObjects_SelectedIndexChanged);
            listObjects.DoubleClick += new EventHandler(ListObjects_DoubleClick);

            btnOk.Name = "btnOk";
            btnOk.Text = "OK";
            btnOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnOk.SetBounds(116, 222, 75, 23);
            btnOk.DialogResult = DialogResult.OK;

            btnCancel.Name = "btnCancel";
            btnCancel.Text = "Cancel";
            btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnCancel.SetBounds(197, 222, 75, 23);
            btnCancel.DialogResult = DialogResult.Cancel;

            AcceptButton = btnOk;
            CancelButton = btnCancel;
            ClientSize = new System.Drawing.Size(284, 257);
            Controls.AddRange(new Control[] { listObjects, btnOk, btnCancel });
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ResumeLayout(false);
        }

        private void ListObjects_SelectedIndexChanged(object sender, EventArgs e)
        {
            btnOk.Enabled = (listObjects.SelectedIndex != -1);
        }

        private void ListObjects_DoubleClick(object sender, EventArgs e)
        {
            // With no selection the double-click is ignored, keeping the rule that a name must be
            // chosen before the dialog closes with OK.
            if (listObjects.SelectedIndex != -1)
            {
                DialogResult = DialogResult.OK;
            }
        }
    }
}
