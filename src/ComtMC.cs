using System;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Solbetec.ComtMC
{
    /// <summary>Shows a licence key file read-only before it is installed; OK installs, Cancel does not.</summary>
    public class LicenseKeyPreviewForm : Form
    {
        private TextBox tbLicence = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill };

        public LicenseKeyPreviewForm()
        {
            Text = "Licence key";
            ClientSize = new Size(480, 320);
            Controls.Add(tbLicence);
            Controls.Add(Dialogs.buttons(this, true));
        }

        public string LicenceText
        {
            get { return tbLicence.Text; }
            set { tbLicence.Text = value; }
        }
    }

    /// <summary>How to order a licence key, with this machine's name, which the order needs.</summary>
    public class frmOrderingInformation : Form
    {
        public frmOrderingInformation()
        {
            Text = "Ordering information";
            ClientSize = new Size(420, 160);
            Controls.Add(new Label {
                Dock = DockStyle.Fill, Padding = new Padding(8),
                Text = "To order a licence key, send your order to your Solbetec sales partner and give the name of the machine that runs the gateway:"
                    + Environment.NewLine + Environment.NewLine + Environment.MachineName + Environment.NewLine + Environment.NewLine
                    + "Install the key0802 file you receive with \"Load licence\"."
            });
            Controls.Add(Dialogs.buttons(this, false));
        }
    }

    /// <summary>The names and values of the regular expression flags that a login variable's flags take.</summary>
    public class regexpFlagsHelp : Form
    {
        public regexpFlagsHelp()
        {
            Text = "Regular expression flags";
            ClientSize = new Size(320, 300);
            ListBox lb = new ListBox { Dock = DockStyle.Fill };
            foreach (RegexOptions o in Enum.GetValues(typeof(RegexOptions))) {
                lb.Items.Add(String.Format("0x{0:X4}  {1}", (int)o, o));
            }
            Controls.Add(lb);
        }
    }

    static class Dialogs
    {
        /// <summary>The button row of a dialog: OK, and Cancel when asked for.</summary>
        public static Control buttons(Form form, bool cancel)
        {
            FlowLayoutPanel p = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 34, FlowDirection = FlowDirection.RightToLeft };
            if (cancel) {
                p.Controls.Add(new Button { Text = "Cancel", DialogResult = DialogResult.Cancel });
            }
            p.Controls.Add(new Button { Text = "OK", DialogResult = DialogResult.OK });
            form.AcceptButton = (IButtonControl)p.Controls.OfType<Button>().Last();
            return p;
        }
    }
}
