/*
 * Exercises the entry pages of the configurator form: proxies, sites with their module settings,
 * login variables, data modifiers and the log file button. Most tests add entries, edit one,
 * rename it through its name box and delete another, then Apply with No as the answer and read the
 * registry back, expecting no values under the deleted or renamed-away key. Later steps refer to
 * entries by the names the Add buttons gave them, such as New Proxy and New Proxy 2.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Solbetec.ComtMC;
using Xunit;
using static WGConfigurator.Tests.Harness;

namespace WGConfigurator.Tests
{
    /// <summary>Proxies, sites, login variables, data modifiers and the log file button.</summary>
    public class EntriesTests : Harness
    {
        [Fact]
        public void ProxiesAreAddedEditedRenamedAndDeleted()
        {
            using (Form form = Open()) {
                Click(form, "btProxyAdd");
                Click(form, "btProxyAdd");
                ListBox proxies = Get<ListBox>(form, "lbProxies");
                // Two adds give unique names, each add selects its new entry, and a new proxy
                // starts with port 2003.
                Assert.Equal(new[] { "New Proxy", "New Proxy 2" }, proxies.Items.Cast<string>());
                Assert.Equal("New Proxy 2", proxies.SelectedItem);
                Assert.Equal("2003", Get<TextBox>(form, "tbProxyPort").Text);
                Edit(Get<TextBox>(form, "tbProxyHost"), "sso.example");
                Edit(Get<TextBox>(form, "tbProxyTSLCaFile"), "certs\\ca.pem");
                ComboBox trust = Get<ComboBox>(form, "cbTrustOptions");
                // Trust preset 2 checks the 0x2 and 0x100 boxes; unchecking 0x2 matches no preset,
                // so the combo drops to -1, and the stored trustOptionsClient is 256, the 0x100
                // bit that is left.
                trust.SelectedIndex = 2;
                Assert.True(Get<CheckBox>(form, "cbProxyTrustOptions0x2").Checked && Get<CheckBox>(form, "cbProxyTrustoptions0x100").Checked);
                Get<CheckBox>(form, "cbProxyTrustOptions0x2").Checked = false;
                Assert.Equal(-1, trust.SelectedIndex);
                Edit(Get<TextBox>(form, "tbProxyName"), "Main");
                Assert.Equal("Main", proxies.SelectedItem);
                proxies.SelectedItem = "New Proxy";
                Click(form, "btProxyDelete");
                Assert.Equal(new[] { "Main" }, proxies.Items.Cast<string>());
                Answer("No");
                Click(form, "btApply");
            }
            Assert.Equal("sso.example", Value(@"Proxies\Main", "syncProxy"));
            Assert.Equal("certs\\ca.pem", Value(@"Proxies\Main", "tlsCaFile"));
            Assert.Equal(256, Value(@"Proxies\Main", "trustOptionsClient"));
            // Neither New Proxy key has a proxyPort: one was deleted, the other was written only
            // under its new name, Main.
            Assert.Null(Value(@"Proxies\New Proxy 2", "proxyPort"));
            Assert.Null(Value(@"Proxies\New Proxy", "proxyPort"));
        }

        [Fact]
        public void SitesAreEditedWithTheirModuleSettings()
        {
            using (Form form = Open()) {
                // The proxy is added first so that New Proxy exists when the site's proxy list is
                // checked against it.
                Click(form, "btProxyAdd");
                Click(form, "btSiteAdd");
                Click(form, "btSiteAdd");
                Edit(Get<TextBox>(form, "tbSiteHost"), "portal.example");
                Get<ComboBox>(form, "cobSiteModuleName").SelectedIndex = 1;
                TextBox siteProxies = Get<TextBox>(form, "tbSiteProxies");
                Edit(siteProxies, "New Proxy, Other");
                Assert.Equal("Proxy  Other not found", Get<Label>(form, "lblStatus").Text);
                Edit(siteProxies, "New Proxy");
                TextBox url = Get<TextBox>(form, "tbSiteLoginDetectTextURL");
                Assert.False(url.Enabled);
                Get<ComboBox>(form, "cobSiteLoginDetectTextURLEnabled").SelectedIndex = 1;
                Assert.True(url.Enabled);
                Edit(url, "login.php");
                // Enable SSL sets 0x800000 in dstFlags and enables the SSL options, whose
                // IgnoreUnknownCA box gives 0x100 in dstSecurityFlags.
                Get<CheckBox>(form, "cbSiteConfigdstFlags0x800000_EnableSSL").Checked = true;
                Assert.True(Get<GroupBox>(form, "gbSiteConfigdstFlagsSSLOptions").Enabled);
                Get<CheckBox>(form, "cbSiteConfigdstSecurityFlags0x00100_IgnoreUnknownCA").Checked = true;
                // Method index 1 is GET, which disables the post data box; module index 1 was
                // CookieSession.
                Get<ComboBox>(form, "cbLoginRequestMethod").SelectedIndex = 1;
                Assert.False(Get<TextBox>(form, "tbSiteConfigPostData").Enabled);
                // Disabling the site disables its module tab, yet its values are still saved, with
                // disabled as 1.
                Get<CheckBox>(form, "cbSiteDisabled").Checked = true;
                Assert.False(Get<TabControl>(form, "tcSiteModule").Enabled);
                Get<ListBox>(form, "lbSites").SelectedItem = "New Site";
                Click(form, "btSiteDelete");
                Answer("No");
                Click(form, "btApply");
            }
            string configuration = @"Sites\New Site 2\Configuration";
            Assert.Equal("portal.example", Value(@"Sites\New Site 2", "host"));
            Assert.Equal("CookieSession", Value(@"Sites\New Site 2", "moduleName"));
            Assert.Equal(1, Value(@"Sites\New Site 2", "disabled"));
            Assert.Equal("New Proxy", Value(configuration, "proxies"));
            Assert.Equal("login.php", Value(configuration, "loginDetectTextURL"));
            Assert.Equal(1, Value(configuration, "loginDetectTextURLEnabled"));
            Assert.Equal(0x800000, Value(configuration, "dstFlags"));
            Assert.Equal(0x100, Value(configuration, "dstSecurityFlags"));
            Assert.Equal("GET", Value(configuration, "loginRequestMethod"));
            Assert.Null(Value(@"Sites\New Site", "host"));
        }

        [Fact]
        public void RenamedSiteMovesWithItsSubkeysOnApply()
        {
            // The site is created before Open, so it is the only entry and is already selected
            // when the rename is typed.
            using (RegistryKey k = Registry.LocalMachine.CreateSubKey(Key + @"\Sites\Old\Configuration")) {
                k.SetValue("dstHost", "intranet.example");
            }
            using (Form form = Open()) {
                Edit(Get<TextBox>(form, "tbSiteName"), "Portal");
                Assert.Equal("Portal", Get<ListBox>(form, "lbSites").SelectedItem);
                Answer("No");
                Click(form, "btApply");
            }
            // Apply moves the values to the new name, the old key loses them, and dstPort, never
            // set, is written as 80.
            Assert.Equal("intranet.example", Value(@"Sites\Portal\Configuration", "dstHost"));
            Assert.Equal(80, Value(@"Sites\Portal\Configuration", "dstPort"));
            Assert.Null(Value(@"Sites\Old\Configuration", "dstHost"));
        }

        [Fact]
        public void LoginVariablesTakeHexadecimalIndexAndFlags()
        {
            using (Form form = Open()) {
                Click(form, "btSiteAdd");
                Click(form, "btLoginVariableAdd");
                Click(form, "btLoginVariableAdd");
                // 0xFFFFFFFF fills a 32-bit registry DWORD, which reads back as the signed int -1;
                // the flags keep their hex text and are stored as 0x11, that is 17.
                Edit(Get<TextBox>(form, "tbLoginVariableIndex"), "0xFFFFFFFF");
                Edit(Get<TextBox>(form, "tbLoginVariableFlags"), "0x11");
                Assert.Equal("0x11", Get<TextBox>(form, "tbLoginVariableFlags").Text);
                Edit(Get<TextBox>(form, "tbLoginVariableName"), "token");
                Assert.Equal("token", Get<ListBox>(form, "lbLoginVariables").SelectedItem);
                Get<ListBox>(form, "lbLoginVariables").SelectedItem = "NewVariable";
                Click(form, "btLoginVariableDelete");
                Click(form, "btLoginVariablesFlagsHelp");
                // The flags help opens a separate regexpFlagsHelp form holding one list, closed
                // before Apply.
                Form help = Application.OpenForms.OfType<regexpFlagsHelp>().Single();
                Assert.Contains("0x0001  IgnoreCase", Find<ListBox>(help).Single().Items.Cast<string>());
                help.Close();
                Answer("No");
                Click(form, "btApply");
            }
            string variables = @"Sites\New Site\Configuration\Variables";
            Assert.Equal(-1, Value(variables + @"\token", "index"));
            Assert.Equal(0x11, Value(variables + @"\token", "flags"));
            Assert.Null(Value(variables + @"\NewVariable", "index"));
        }

        [Fact]
        public void DataModifiersAreAddedThroughTheList()
        {
            using (Form form = Open()) {
                Click(form, "btSiteAdd");
                Control list = Get<Control>(form, "dnelDataModifiers");
                Button add = Find<Button>(list).Single(b => b.Name == "btAdd");
                // The buttons carry ctlDNEntriesList's names. There Add works only on a connected
                // form, names the entry uniquely and selects it through fill, so the second entry
                // is the one edited.
                Raise(add, "OnClick");
                Raise(add, "OnClick");
                Get<CheckBox>(form, "cbDataModifierHold").Checked = true;
                Assert.False(Get<GroupBox>(form, "gbSiteConfigDataModifierTrigger").Enabled);
                Assert.False(Get<ComboBox>(form, "cobSiteConfigDataModifiersSource").Enabled);
                // The list follows the rename because ctlDNEntriesList refills when its name box
                // is validated or gets Return, keeping the selection.
                Edit(Get<TextBox>(form, "tbSiteConfigDataModifiersName"), "footer");
                ListBox entries = Find<ListBox>(list).Single();
                Assert.Equal("footer", entries.SelectedItem);
                entries.SelectedItem = "New Entry";
                // Delete marks the selected node _DELETE and visibleEntries hides it, leaving only
                // footer.
                Raise(Find<Button>(list).Single(b => b.Name == "btDelete"), "OnClick");
                Assert.Equal(new[] { "footer" }, entries.Items.Cast<string>());
                Answer("No");
                Click(form, "btApply");
            }
            string modifiers = @"Sites\New Site\Configuration\DataModifiers";
            Assert.Equal(1, Value(modifiers + @"\footer", "hold"));
            Assert.Null(Value(modifiers + @"\New Entry", "hold"));
        }

        [Fact]
        public void OpenLogFileHandsTheFileToNotepad()
        {
            // A shell script named notepad.exe, made executable and put first on PATH with a colon
            // separator, runs in place of the editor and writes its first argument to the got
            // file.
            string bin = Path.Combine(Dir, "bin"), got = Path.Combine(Dir, "got");
            Directory.CreateDirectory(bin);
            File.WriteAllText(Path.Combine(bin, "notepad.exe"), "#!/bin/sh\nprintf %s \"$1\" > " + got + "\n");
            System.Diagnostics.Process.Start("chmod", "+x " + Path.Combine(bin, "notepad.exe")).WaitForExit();
            string path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
            using (Form form = Open()) {
                Edit(Get<TextBox>(form, "tbLogFilename"), Gateway + "/gw.log");
                Click(form, "btLogOpenLogFile");
            }
            Environment.SetEnvironmentVariable("PATH", path);
            // The script runs in its own process, so the file is waited for up to 50 times 100 ms,
            // five seconds, before the path it got is read.
            for (int i = 0; i < 50 && !File.Exists(got); i++) {
                System.Threading.Thread.Sleep(100);
            }
            Assert.Equal(Gateway + "/gw.log", File.ReadAllText(got));
        }
    }
}
