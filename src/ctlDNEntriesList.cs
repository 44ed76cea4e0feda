using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Solbetec.Data;
using Solbetec.LDRConfigurator;

namespace Solbetec.DranolinMC
{
    /// <summary>
    /// A titled list of the children of one child node of a data node, with Add and Delete.
    /// Entries marked for deletion are hidden. After an Add or Delete the ConnectableForm it sits
    /// on is told to enable Apply; while that form is not connected the buttons do nothing.
    /// </summary>
    public class ctlDNEntriesList : UserControl
    {
        public class SelectedDataNodeEventArgs : EventArgs
        {
            public DataNode DataNode;

            public SelectedDataNodeEventArgs(DataNode dataNode)
            {
                DataNode = dataNode;
            }
        }

        public event EventHandler<SelectedDataNodeEventArgs> EntrySelected;
        public event EventHandler EntryDeselected;

        private GroupBox gbTitle = new GroupBox { Dock = DockStyle.Fill };
        private ListBox lbEntries = new ListBox { Name = "lbEntries", Location = new Point(8, 18), IntegralHeight = false };
        private Button btAdd = new Button { Name = "btAdd", Text = "Add" };
        private Button btDelete = new Button { Name = "btDelete", Text = "Delete" };
        private string childName;
        private bool selectFirst;
        private DataNode dnEntries;
        private DataNode selectedNode;

        public ctlDNEntriesList()
        {
            gbTitle.Controls.AddRange(new Control[] { lbEntries, btAdd, btDelete });
            Controls.Add(gbTitle);
            lbEntries.SelectedIndexChanged += lbEntries_SelectedIndexChanged;
            btAdd.Click += btAdd_Click;
            btDelete.Click += btDelete_Click;
        }

        protected override void OnLayout(LayoutEventArgs e)
        {
            base.OnLayout(e);
            lbEntries.Size = new Size(Width - 16, Height - 56);
            btAdd.Location = new Point(8, Height - 33);
            btDelete.Location = new Point(Width - 83, Height - 33);
        }

        /// <summary>
        /// The list shows the children of the node's child childName. The name box is the one the
        /// selected entry's name is edited in: when its text is submitted the list follows. With
        /// selectFirst the first entry is selected whenever the list is filled.
        /// </summary>
        public void init(string title, string childName, TextBox nameTextBox, bool selectFirst)
        {
            gbTitle.Text = title;
            this.childName = childName;
            this.selectFirst = selectFirst;
            nameTextBox.Validated += (s, e) => updateList();
            nameTextBox.KeyUp += (s, e) => { if (e.KeyCode == Keys.Return) updateList(); };
        }

        /// <summary>Shows the entries of node (null empties the list).</summary>
        public void setDataNode(DataNode node)
        {
            dnEntries = (node == null) ? null : node.childs[childName];
            fill(null);
        }

        private ConnectableForm form
        {
            get { return FindForm() as ConnectableForm; }
        }

        /// <summary>Refills the list when an entry was renamed, keeping the selection.</summary>
        private void updateList()
        {
            if ((dnEntries != null) && !lbEntries.Items.Cast<string>().SequenceEqual(visibleEntries())) {
                fill(selectedNode);
            }
        }

        private string[] visibleEntries()
        {
            return dnEntries.childs.Values.Where(n => n.state != DataNode.State._DELETE).Select(n => n.getRdn()).ToArray();
        }

        private void fill(DataNode select)
        {
            lbEntries.SelectedIndex = -1;
            lbEntries.Items.Clear();
            if (dnEntries == null) {
                return;
            }
            lbEntries.Items.AddRange(visibleEntries());
            if (select != null) {
                lbEntries.SelectedItem = select.getRdn();
            } else if (selectFirst && (lbEntries.Items.Count > 0)) {
                lbEntries.SelectedIndex = 0;
            }
        }

        private void lbEntries_SelectedIndexChanged(object sender, EventArgs e)
        {
            selectedNode = (lbEntries.SelectedItem == null) ? null : dnEntries.childs[(string)lbEntries.SelectedItem];
            if (selectedNode == null) {
                if (EntryDeselected != null) {
                    EntryDeselected(this, EventArgs.Empty);
                }
            } else if (EntrySelected != null) {
                EntrySelected(this, new SelectedDataNodeEventArgs(selectedNode));
            }
        }

        private void btAdd_Click(object sender, EventArgs e)
        {
            if ((dnEntries == null) || !form.GetConnected()) {
                return;
            }
            DataNode added = dnEntries.addChild(new DataNode(dnEntries.getUniqueChildName("New Entry")));
            fill(added);
            form.EnableApply();
        }

        private void btDelete_Click(object sender, EventArgs e)
        {
            if ((selectedNode == null) || !form.GetConnected()) {
                return;
            }
            selectedNode.state = DataNode.State._DELETE;
            fill(null);
            form.EnableApply();
        }
    }
}
