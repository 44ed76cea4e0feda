/*
 * Tests the form's IIS page, its uninstall mode, license key loading and the remote host choice
 * against the per-test registry key, gateway folder and applicationHost.config that Harness
 * prepares. Each test opens the form, drives it by setting controls, raising events or calling
 * private handlers by reflection, and then checks private fields, labels, the XML file and
 * registry values. Dialogs are handled by Answer, which is called before the click that opens them
 * because the click blocks until the modal dialog closes.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;
using static WGConfigurator.Tests.Harness;

namespace WGConfigurator.Tests
{
    /// <summary>The IIS page and /uninstall, licensing, and the remote host.</summary>
    public class PagesTests : Harness
    {
        /// <summary>
        /// Lists a site's applications as "path=physicalPath" joined by commas, in document order,
        /// so site Two at first gives "/=/srv/two"; Single throws if the site name is missing or
        /// repeated.
        /// </summary>
        private string Gateways(string site)
        {
            return String.Join(",", System.Xml.Linq.XDocument.Load(AppHost).Descendants("site").Single(s => (string)s.Attribute("name") == site)
                .Elements("application").Select(a => (string)a.Attribute("path") + "=" + (string)a.Element("virtualDirectory").Attribute("physicalPath")));
        }

        [Fact]
        public void IISPageAddsGatewayDirectories()
        {
            using (Form form = Open()) {
                ComboBox sites = Get<ComboBox>(form, "cobIISSites");
                Assert.Equal(new[] { "One", "Two" }, sites.Items.Cast<string>());
                TextBox name = Get<TextBox>(form, "tbIISWebGatewayVirtualDir");
                Click(form, "btIISVirtualDirAdd");
                // Add with an empty name only sets this status and adds nothing.
                Assert.Equal("Please enter the name of the virtual directory.", Get<Label>(form, "lblStatus").Text);
                sites.SelectedIndex = 1;
                name.Text = "gw";
                // Calls the KeyDown handler with Return instead of clicking Add, so the Enter path
                // is covered.
                Call(form, "tbIISWebGatewayVirtualDir_KeyDown", name, new KeyEventArgs(Keys.Return));
                Assert.Equal(new[] { "/gw" }, Get<ListBox>(form, "lbIISVirtualDirs").Items.Cast<string>());
            }
            // Read after the form is disposed; the new /gw application of site Two points at the
            // isapi folder under the gateway's Path value.
            Assert.Equal("/=/srv/two,/gw=" + Gateway + "\\isapi", Gateways("Two"));
        }

        [Fact]
        public void UninstallRemovesOnlyGatewayDirectories()
        {
            // Replace hits every closing application tag, so both sites get a /gw application
            // under the gateway folder.
            File.WriteAllText(AppHost, File.ReadAllText(AppHost).Replace("</application>", "</application><application path=\"/gw\"><virtualDirectory path=\"/\" physicalPath=\""
                + Gateway + "\\isapi\" /></application>"));
            // With true as first argument the constructor removes the /gw applications and keeps
            // each site's root.
            new Solbetec.LDRConfigurator.WGConfigurator(true, false);
            Assert.Equal("/=/srv/one", Gateways("One"));
            Assert.Equal("/=/srv/two", Gateways("Two"));
            using (RegistryKey k = Registry.LocalMachine.OpenSubKey(Key, true)) {
                k.DeleteValue("Path");
            }
            // Without the Path value the same construction throws, and the message names the
            // value.
            Exception e = Assert.Throws<Exception>(() => new Solbetec.LDRConfigurator.WGConfigurator(true, false));
            Assert.StartsWith("Error \"Path\" not found", e.Message);
        }

        [Fact]
        public void LicenceKeyIsShownAndLoaded()
        {
            using (Form form = Open()) {
                Assert.Contains("key0802", Get<TextBox>(form, "tbLicInfo").Text);
            }
            string keys = Path.Combine(Dir, "keys"), installed = Path.Combine(Gateway, "key0802");
            Directory.CreateDirectory(keys);
            File.WriteAllText(Path.Combine(keys, "key0802"), "NEW KEY");
            File.WriteAllText(installed, "OLD KEY");
            string cwd = Environment.CurrentDirectory;
            Environment.CurrentDirectory = keys;
            using (Form form = Open()) {
                Assert.Contains("OLD KEY", Get<TextBox>(form, "tbLicInfo").Text);
                // Each load answers the file dialog and then a confirmation; Cancel leaves the old
                // key, OK copies the new one over it.
                Answer("Open", "Cancel");
                Click(form, "btnLoadLicense");
                Assert.Equal("OLD KEY", File.ReadAllText(installed));
                Answer("Open", "OK");
                Click(form, "btnLoadLicense");
                Assert.Equal("NEW KEY", File.ReadAllText(installed));
                Assert.Contains("NEW KEY", Get<TextBox>(form, "tbLicInfo").Text);
                // A loaded key enables Apply and marks that a service restart should be suggested.
                Assert.True(Get<Button>(form, "btApply").Enabled && Get<bool>(form, "suggestServiceRestart"));
                // Typing the installed file's own path stops the load with the status below.
                Answer("=" + Gateway + "\\key0802", "Open", "OK");
                Click(form, "btnLoadLicense");
                Assert.Equal("License key already installed.", Get<Label>(form, "lblStatus").Text);
                Answer("OK");
                Click(form, "btnOrderLicense");
            }
            Environment.CurrentDirectory = cwd;
        }

        [Fact]
        public void RemoteHostIsAskedForAndKept()
        {
            using (Form form = Open()) {
                Assert.False(Get<ToolStripMenuItem>(form, "remoteHostToolStripMenuItem").Available);
            }
            using (Form form = Open(true)) {
                ToolStripMenuItem item = Get<ToolStripMenuItem>(form, "remoteHostToolStripMenuItem");
                Assert.True(item.Available);
                // Host gw2 cannot be reached, so the status shows the error and connected stays
                // false.
                Answer("=gw2", "OK");
                item.PerformClick();
                Assert.Equal("Unknown Access Error", Get<Label>(form, "lblStatus").Text);
                Assert.False(Get<bool>(form, "connected"));
                // Only OK keeps the host already entered, which the status group title now names.
                Answer("OK");
                item.PerformClick();
                Assert.Contains("on gw2", Get<GroupBox>(form, "gbStatus").Text);
                Answer("=.", "OK");
                item.PerformClick();
                Assert.Equal("connected", Get<Label>(form, "lblStatus").Text);
                Click(form, "btCancel");
            }
            // The last host entered stays saved under the user's key even though the form was
            // cancelled.
            using (RegistryKey k = Registry.CurrentUser.OpenSubKey(@"Software\Solbetec\WGConfigurator")) {
                Assert.Equal(".", k.GetValue("RemoteHost"));
            }
        }
    }
}
