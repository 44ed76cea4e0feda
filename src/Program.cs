using System;
using System.IO;
using System.Windows.Forms;

namespace Solbetec.LDRConfigurator
{
    static class Program
    {
        /// <summary>
        /// /uninstall removes the gateway's applications from IIS and shows no window; /allownet
        /// offers the remote host menu.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            bool allownet = false;
            foreach (string arg in args) {
                if (arg.ToLower() == "/uninstall") {
                    new WGConfigurator(true, false);
                    return;
                }
                allownet |= (arg.ToLower() == "/allownet");
            }
            Application.EnableVisualStyles();
            Application.Run(new WGConfigurator(false, allownet));
        }
    }

    /// <summary>A form that controls such as ctlDNEntriesList can ask for its connection and tell of a change.</summary>
    public abstract class ConnectableForm : Form
    {
        public abstract void EnableApply();

        public abstract bool GetConnected();
    }

    public static class LicKey
    {
        /// <summary>
        /// The licence key file's content as text. Nothing is verified: the key's format is not
        /// known here. Throws when the file can't be read.
        /// </summary>
        public static string getLicKeyInfoText(string file)
        {
            return "Licence key file " + file + ":" + Environment.NewLine + File.ReadAllText(file);
        }
    }
}
