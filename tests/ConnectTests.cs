/*
 * Checks the configurator form end to end through the Harness helpers. Each test opens the form,
 * works its controls by name or calls its private handlers directly, and asserts on labels and
 * controls or on values read back after Apply. Changes to the registry key, the gateway folder or
 * the service come before Open or before the handler meant to notice them. Each Answer comes just
 * before the click or call it goes with.
 */
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;
using static WGConfigurator.Tests.Harness;

namespace WGConfigurator.Tests
{
    /// <summary>Start, the General and Logging pages, Apply, OK and Cancel, the status, About and help.</summary>
    public class ConnectTests : Harness
    {
        [Fact]
        public void StartConnectsToThisMachine()
        {
            using (Form form = Open()) {
                // The default open targets this machine, shown as localhost, with the service
                // running.
                Assert.Equal("connected", Get<Label>(form, "lblStatus").Text);
                Assert.Contains("localhost", Get<GroupBox>(form, "gbStatus").Text);
                Assert.Equal("RUNNING", Get<Label>(form, "lbServiceStatus").Text);
            }
        }

        [Fact]
        public void KeyWithoutPathLeavesTheFormUnconnected()
        {
            // Once the Path value is removed, connecting fails and the private connected field
            // stays false.
            using (RegistryKey k = Registry.LocalMachine.OpenSubKey(Key, true)) {
                k.DeleteValue("Path");
            }
            using (Form form = Open()) {
                Assert.Contains("Neither \"Path\" nor \"ImagePath\" found", Get<Label>(form, "lblStatus").Text);
                Assert.False(Get<bool>(form, "connected"));
            }
        }

        [Fact]
        public void GeneralAndLoggingValuesAreAppliedAndShownAgain()
        {
            using (Form form = Open()) {
                Get<CheckBox>(form, "cbGeneralEnableCompression").Checked = true;
                Get<ComboBox>(form, "cobGeneralCompressionLevel").SelectedIndex = 8;
                Edit(Get<TextBox>(form, "tbGeneralCookiePath"), "/gw");
                Edit(Get<TextBox>(form, "tbinetConnectTimeout"), "30000");
                // A non-number is reported in the status line at once and is later stored as 0.
                Edit(Get<TextBox>(form, "tbinetSendTimeout"), "soon");
                Assert.Equal("\"soon\" is not a number.", Get<Label>(form, "lblStatus").Text);
                Get<ComboBox>(form, "cbLogLevel").SelectedIndex = 4;
                Assert.True(Get<GroupBox>(form, "gbLogDetailFlags").Enabled);
                Get<CheckBox>(form, "cbLogUrgencyConfigDump").Checked = true;
                Edit(Get<TextBox>(form, "tbLogFilename"), "gw.log");
                Answer("No");
                Click(form, "btApply");
            }
            // Worked values: combo index 8 is stored as level 9 and log level index 4 as 5, each
            // one above the index. The config dump box alone gives logMask 0x4000, and
            // maxLogFileSize, never edited, is written as well.
            Assert.Equal(1, Value("", "EnableCompression"));
            Assert.Equal(9, Value("", "CompressionLevel"));
            Assert.Equal("/gw", Value("", "cookiePath"));
            Assert.Equal(30000, Value("", "inetConnectTimeout"));
            Assert.Equal(0, Value("", "inetSendTimeout"));
            Assert.Equal(5, Value("Log", "logLevel"));
            Assert.Equal(0x4000, Value("Log", "logMask"));
            Assert.Equal(26214400, Value("Log", "maxLogFileSize"));
            // A fresh form reads the written values back into its controls, level 9 with its
            // label.
            using (Form form = Open()) {
                Assert.Equal("9 Slowest / Best", Get<ComboBox>(form, "cobGeneralCompressionLevel").Text);
                Assert.Equal("gw.log", Get<TextBox>(form, "tbLogFilename").Text);
                Assert.True(Get<CheckBox>(form, "cbLogUrgencyConfigDump").Checked);
            }
        }

        [Fact]
        public void ApplyOffersWhatTheServiceNeeds()
        {
            using (Form form = Open()) {
                // Traced on Service: from 1 3 a Yes gives 4 3, a repeated Apply keeps 4 3, and
                // from 4 4 a Yes gives 1 4; only the first number ever changes.
                SetService(1, 3);
                Answer("Yes");
                Call(form, "buttonApply_Click", null, null);
                Assert.Equal("W3SVC 4 3", Service);
                Answer("Yes");
                Call(form, "buttonApply_Click", null, null);
                Assert.Equal("W3SVC 4 3", Service);
                SetService(4, 4);
                Answer("Yes");
                Call(form, "buttonApply_Click", null, null);
                Assert.Equal("W3SVC 1 4", Service);
            }
        }

        [Fact]
        public void CancelWithChangesAsksFirst()
        {
            using (Form form = Open()) {
                // One unsaved change, then No to the question: the form stays open and Apply stays
                // enabled.
                Get<CheckBox>(form, "cbGeneralUseSessionCookie").Checked = true;
                Answer("No");
                Click(form, "btCancel");
                Assert.True(Get<Button>(form, "btApply").Enabled);
            }
        }

        [Fact]
        public void ServiceStatusFollowsOnTheTimer()
        {
            using (Form form = Open()) {
                SetService(1, 2);
                // The tick handler is called directly, so nothing waits for the timer.
                Call(form, "tStatusUpdate_Tick", null, null);
                Assert.Equal("STOPPED", Get<Label>(form, "lbServiceStatus").Text);
            }
        }

        [Fact]
        public void AboutListsTheGatewayFiles()
        {
            string exe = Assembly.GetAssembly(typeof(Solbetec.LDRConfigurator.WGConfigurator)).Location;
            // Only the configurator's own assembly is present, so the first row reads ok and the
            // second, still absent, Not Found in the fifth cell.
            File.Copy(exe, Path.Combine(Gateway, Path.GetFileName(exe)));
            using (Form form = Open()) {
                DataGridView files = Get<DataGridView>(form, "dgvFiles");
                Assert.Equal("ok", files.Rows[0].Cells[4].Value);
                Assert.Equal("Not Found", files.Rows[1].Cells[4].Value);
            }
            Directory.CreateDirectory(Path.Combine(Gateway, "isapi"));
            // A different assembly copied under the isapi name is found but reported as a version
            // mismatch.
            File.Copy(typeof(Xunit.Assert).Assembly.Location, Path.Combine(Gateway, "isapi", "DranolinWebGateway.dll"));
            using (Form form = Open()) {
                Assert.Equal("Version mismatch", Get<DataGridView>(form, "dgvFiles").Rows[1].Cells[4].Value);
            }
        }

        [Fact]
        public void FocusOrHoverShowsTheHelpText()
        {
            using (Form form = Open()) {
                // Focus on one control and a mouse hover on another both set the help box text.
                Raise(Get<TextBox>(form, "tbProxyPort"), "OnEnter");
                Assert.Equal("Port of the Proxy Server. Default is 2003.", Get<TextBox>(form, "tbHelp").Text);
                Raise(Get<CheckBox>(form, "cbLogUrgencyConfigDump"), "OnMouseHover");
                Assert.Equal("Dump all config values on startup to the logfile.", Get<TextBox>(form, "tbHelp").Text);
            }
        }
    }
}
