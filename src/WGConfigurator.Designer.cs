using System;
using System.Drawing;
using System.Windows.Forms;
using Solbetec.Data;
using Solbetec.DranolinMC;

namespace Solbetec.LDRConfigurator
{
    partial class WGConfigurator
    {
        private MenuStrip menuStrip1;
        private ToolStripMenuItem remoteHostToolStripMenuItem;
        private TabControl tabControl1, tcSiteModule;
        private TabPage tabPageGeneral, tabPageLogging, tabPageProxies, tabPageSites, tabPageIIS, tabPageServiceControl, tabPageLicensing, tabPageAbout,
            tpSiteTarget, tpSiteDetection, tpSiteTargetLoginVariables, tpSiteDataModifiers;
        private GroupBox gbStatus, gbLogDetailFlags, gbSiteConfigdstFlagsSSLOptions, gbSiteLoginDetect, gbSiteLogoutDetect, groupBox3,
            gbSiteConfigDataModifierTrigger, gbSiteConfigDataModifierExpression;
        private Label lbServiceStatus, lblStatus;
        private Button btOK, btCancel, btApply, btLogOpenLogFile, btProxyAdd, btProxyDelete, btnOpenCAfile, btnOpenCADir, btnOpenCerFile, btnOpenCerKey,
            btSiteAdd, btSiteDelete, btLoginVariableAdd, btLoginVariableDelete, btLoginVariablesFlagsHelp, btIISVirtualDirAdd,
            btStartService, btStopService, btnOrderLicense, btnLoadLicense;
        private Timer tStatusUpdate;
        private OpenFileDialog openFileDialog1, openFileDialog2;
        private FolderBrowserDialog folderBrowserDialog1;
        private TextBox tbHelp, tbGeneralCookieExpire, tbGeneralCookiePath, tbGeneralCookieDomain, tbinetMaxConnectionsPerServer, tbinetMaxConnectionsPer_1_0_Server,
            tbinetConnectTimeout, tbinetSendTimeout, tbinetReceiveTimeout, tbSmartcardUserAttribute, tbLogoutURL,
            tbLogProcessInformationIntervall, tbLogFilename, tbLogMaxLogfileSize, tbLogMaxLogfileHistory,
            tbProxyName, tbProxyHost, tbProxyPort, tbProxySyncPacketTTL, tbProxyFilterUsername, tbProxyTSLCaFile, tbProxyTSLCaDir, tbProxyTSLCertFile, tbProxyTSLKeyFile,
            tbSiteName, tbSiteHost, tbSiteUrl, tbSiteModuleAlias, tbSiteProxies, tbSiteDstHost, tbSiteDstPort, tbSiteConfigLoginURL, tbSiteConfigPostData, tbSiteContentTypesFilter,
            tbSiteLoginDetectTextURL, tbSiteLoginDetectTextHeader, tbSiteLoginDetectTextContent,
            tbSiteLogoutDetectTextURL, tbSiteLogoutDetectTextHeader, tbSiteLogoutDetectTextContent,
            tbLoginDataModifierURL, tbLoginDataModifierHeader, tbLoginDataModifierContent,
            tbLoginVariableName, tbLoginVariableIndex, tbLoginVariableFlags, tbLoginVariableExpression, tbLoginVariableFormatter,
            tbSiteConfigDataModifiersName, tbSiteConfigDataModifiersTriggerURL, tbSiteConfigDataModifiersTriggerHeader, tbSiteConfigDataModifiersTriggerContent,
            tbSiteConfigDataModifiersExpression, tbSiteConfigDataModifiersFormatter, tbIISWebGatewayVirtualDir, tbLicInfo;
        private CheckBox cbGeneralEnableCompression, cbGeneralDisableHTTPKeepAlive, cbGeneralUseSessionCookie, cbLogProcessInformation, cbLogUrgencyConfigDump,
            cbLogEnableLogTransactions, cbProxyTrustOptions0x2, cbProxyTrustoptions0x100, cbSiteDisabled, cbSiteUseAccessControl,
            cbSiteConfigdstFlags0x800000_EnableSSL, cbSiteConfigdstFlags0x02000_IgnoreCertDate, cbSiteConfigdstFlags0x01000_IgnoreCertDN,
            cbSiteConfigdstSecurityFlags0x00080_IgnoreRevocation, cbSiteConfigdstSecurityFlags0x00100_IgnoreUnknownCA,
            cbSiteConfigdstSecurityFlags0x00200_IgnoreWrongUsage, cbSiteEnsureTopFrame, cbDataModifierHold;
        private ComboBox cobGeneralCompressionLevel, cbLogLevel, cbTrustOptions, cobSiteModuleName, cbLoginRequestMethod, cobSiteContentTypesFilterType,
            cobSiteLoginDetectTextURLEnabled, cobSiteLoginDetectTextHeaderEnabled, cobSiteLoginDetectTextContentEnabled,
            cobSiteLogoutDetectTextURLEnabled, cobSiteLogoutDetectTextHeaderEnabled, cobSiteLogoutDetectTextContentEnabled,
            cobLoginDataModifierURLEnabled, cobLoginDataModifierHeaderEnabled, cobLoginDataModifierContentEnabled,
            cobLoginVariableSource, cobSiteConfigDataModifiersTriggerURLEnabled, cobSiteConfigDataModifiersTriggerHeaderEnabled,
            cobSiteConfigDataModifiersTriggerContentEnabled, cobSiteConfigDataModifiersSource, cobIISSites, cbServiceStartMode;
        private ListBox lbProxies, lbSites, lbSiteProxies, lbLoginVariables, lbIISVirtualDirs, lbEvents;
        private ctlDNEntriesList dnelDataModifiers;
        private DataGridView dgvFiles;

        /// <summary>Places control on parent under name, at x, y with the width and, when given, the text.</summary>
        private static T put<T>(Control parent, T control, string name, int x, int y, int width, string text) where T : Control
        {
            control.Name = name;
            control.Location = new Point(x, y);
            control.Width = width;
            if (text != null) {
                control.Text = text;
            }
            parent.Controls.Add(control);
            return control;
        }

        /// <summary>A label at x and the control 120 pixels right of it.</summary>
        private static T field<T>(Control parent, T control, string name, string label, int x, int y, int width) where T : Control
        {
            parent.Controls.Add(new Label { Text = label, Location = new Point(x, y + 3), AutoSize = true });
            return put(parent, control, name, x + 120, y, width, null);
        }

        private static ComboBox list(params CKeyValuePair[] items)
        {
            ComboBox cob = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
            cob.Items.AddRange(items);
            return cob;
        }

        /// <summary>A selector holding "Disabled" (0) and "Enabled" (1).</summary>
        private static ComboBox selector()
        {
            return list(new CKeyValuePair("Disabled", 0), new CKeyValuePair("Enabled", 1));
        }

        /// <summary>A group with one row a part (URL, Header, Content): a selector and its text box.</summary>
        private static GroupBox triggerGroup(Control parent, string name, string text, int x, int y, string[] names, out ComboBox[] selectors, out TextBox[] textBoxes)
        {
            GroupBox gb = put(parent, new GroupBox { Height = 96 }, name, x, y, 640, text);
            selectors = new ComboBox[3];
            textBoxes = new TextBox[3];
            for (int i = 0; i < 3; i++) {
                selectors[i] = field(gb, selector(), names[2 * i], TriggerParts[i] + ":", 10, 18 + 25 * i, 90);
                textBoxes[i] = put(gb, new TextBox(), names[2 * i + 1], 230, 18 + 25 * i, 400, null);
            }
            return gb;
        }

        private void InitializeComponent()
        {
            ComboBox[] s;
            TextBox[] t;
            SuspendLayout();
            Text = "WGConfigurator";
            ClientSize = new Size(860, 660);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;

            menuStrip1 = new MenuStrip { Name = "menuStrip1" };
            remoteHostToolStripMenuItem = new ToolStripMenuItem("Remote host...") { Name = "remoteHostToolStripMenuItem", Visible = false };
            remoteHostToolStripMenuItem.Click += remoteHostToolStripMenuItem_Click;
            menuStrip1.Items.Add(remoteHostToolStripMenuItem);
            tabControl1 = put(this, new TabControl { Height = 470 }, "tabControl1", 8, 28, 844, null);
            tbHelp = put(this, new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Height = 112 }, "tbHelp", 8, 504, 560, null);
            gbStatus = put(this, new GroupBox { Height = 112 }, "gbStatus", 576, 500, 276, null);
            lbServiceStatus = put(gbStatus, new Label { Font = new Font(Font, FontStyle.Bold) }, "lbServiceStatus", 10, 22, 256, null);
            lblStatus = put(gbStatus, new Label { Height = 60 }, "lblStatus", 10, 46, 256, null);
            btOK = put(this, new Button(), "btOK", 616, 626, 75, "OK");
            btOK.Click += buttonOK_Click;
            btCancel = put(this, new Button(), "btCancel", 696, 626, 75, "Cancel");
            btCancel.Click += buttonCancel_Click;
            btApply = put(this, new Button { Enabled = false }, "btApply", 776, 626, 75, "Apply");
            btApply.Click += buttonApply_Click;
            tStatusUpdate = new Timer { Interval = 3000, Enabled = true };
            tStatusUpdate.Tick += tStatusUpdate_Tick;
            openFileDialog1 = new OpenFileDialog();
            openFileDialog2 = new OpenFileDialog();
            folderBrowserDialog1 = new FolderBrowserDialog();
            Controls.Add(menuStrip1);
            MainMenuStrip = menuStrip1;

            // General
            tabPageGeneral = put(tabControl1, new TabPage(), "tabPageGeneral", 0, 0, 0, "General");
            cbGeneralEnableCompression = put(tabPageGeneral, new CheckBox { AutoSize = true }, "cbGeneralEnableCompression", 10, 10, 0, "Enable compression");
            cobGeneralCompressionLevel = field(tabPageGeneral, list(), "cobGeneralCompressionLevel", "Compression level:", 10, 36, 180);
            cbGeneralDisableHTTPKeepAlive = put(tabPageGeneral, new CheckBox { AutoSize = true }, "cbGeneralDisableHTTPKeepAlive", 10, 62, 0, "Disable HTTP keep-alive");
            cbGeneralUseSessionCookie = put(tabPageGeneral, new CheckBox { AutoSize = true }, "cbGeneralUseSessionCookie", 10, 88, 0, "Use session cookie");
            tbGeneralCookieExpire = field(tabPageGeneral, new TextBox(), "tbGeneralCookieExpire", "Cookie expire:", 10, 114, 100);
            tbGeneralCookiePath = field(tabPageGeneral, new TextBox(), "tbGeneralCookiePath", "Cookie path:", 10, 140, 300);
            tbGeneralCookieDomain = field(tabPageGeneral, new TextBox(), "tbGeneralCookieDomain", "Cookie domain:", 10, 166, 300);
            tbinetMaxConnectionsPerServer = field(tabPageGeneral, new TextBox(), "tbinetMaxConnectionsPerServer", "Max. conn. HTTP 1.1:", 10, 192, 100);
            tbinetMaxConnectionsPer_1_0_Server = field(tabPageGeneral, new TextBox(), "tbinetMaxConnectionsPer_1_0_Server", "Max. conn. HTTP 1.0:", 10, 218, 100);
            tbinetConnectTimeout = field(tabPageGeneral, new TextBox(), "tbinetConnectTimeout", "Connect timeout:", 10, 244, 100);
            tbinetSendTimeout = field(tabPageGeneral, new TextBox(), "tbinetSendTimeout", "Send timeout:", 10, 270, 100);
            tbinetReceiveTimeout = field(tabPageGeneral, new TextBox(), "tbinetReceiveTimeout", "Receive timeout:", 10, 296, 100);
            tbSmartcardUserAttribute = field(tabPageGeneral, new TextBox(), "tbSmartcardUserAttribute", "Smartcard user attr.:", 10, 322, 300);
            tbLogoutURL = field(tabPageGeneral, new TextBox(), "tbLogoutURL", "Logout URL:", 10, 348, 500);

            // Logging
            tabPageLogging = put(tabControl1, new TabPage(), "tabPageLogging", 0, 0, 0, "Logging");
            cbLogLevel = field(tabPageLogging, list(), "cbLogLevel", "Log level:", 10, 10, 200);
            cbLogProcessInformation = put(tabPageLogging, new CheckBox { AutoSize = true }, "cbLogProcessInformation", 10, 36, 0, "Log process information");
            cbLogProcessInformation.CheckedChanged += cbLogProcessInformation_CheckedChanged;
            tbLogProcessInformationIntervall = field(tabPageLogging, new TextBox(), "tbLogProcessInformationIntervall", "Interval (requests):", 200, 36, 80);
            gbLogDetailFlags = put(tabPageLogging, new GroupBox { Height = 50 }, "gbLogDetailFlags", 10, 64, 500, "Debug details");
            cbLogUrgencyConfigDump = put(gbLogDetailFlags, new CheckBox { AutoSize = true }, "cbLogUrgencyConfigDump", 10, 20, 0, "Dump configuration on startup");
            tbLogFilename = field(tabPageLogging, new TextBox(), "tbLogFilename", "Log file:", 10, 124, 400);
            btLogOpenLogFile = put(tabPageLogging, new Button(), "btLogOpenLogFile", 540, 123, 80, "Open");
            btLogOpenLogFile.Click += btLogOpenLogFile_Click;
            tbLogMaxLogfileSize = field(tabPageLogging, new TextBox(), "tbLogMaxLogfileSize", "Max. file size:", 10, 150, 100);
            tbLogMaxLogfileHistory = field(tabPageLogging, new TextBox(), "tbLogMaxLogfileHistory", "Files kept:", 10, 176, 100);
            cbLogEnableLogTransactions = put(tabPageLogging, new CheckBox { AutoSize = true }, "cbLogEnableLogTransactions", 10, 202, 0, "Log transactions");

            // Proxies
            tabPageProxies = put(tabControl1, new TabPage(), "tabPageProxies", 0, 0, 0, "Proxies");
            lbProxies = put(tabPageProxies, new ListBox { Height = 370, IntegralHeight = false }, "lbProxies", 6, 6, 170, null);
            lbProxies.SelectedIndexChanged += lbProxies_SelectedIndexChanged;
            btProxyAdd = put(tabPageProxies, new Button(), "btProxyAdd", 6, 382, 80, "Add");
            btProxyAdd.Click += btProxyAdd_Click;
            btProxyDelete = put(tabPageProxies, new Button(), "btProxyDelete", 96, 382, 80, "Delete");
            btProxyDelete.Click += btProxyDelete_Click;
            tbProxyName = field(tabPageProxies, new TextBox(), "tbProxyName", "Name:", 190, 8, 250);
            tbProxyHost = field(tabPageProxies, new TextBox(), "tbProxyHost", "Host:", 190, 34, 250);
            tbProxyPort = field(tabPageProxies, new TextBox(), "tbProxyPort", "Port:", 190, 60, 80);
            tbProxySyncPacketTTL = field(tabPageProxies, new TextBox(), "tbProxySyncPacketTTL", "Sync packet TTL:", 190, 86, 80);
            tbProxyFilterUsername = field(tabPageProxies, new TextBox(), "tbProxyFilterUsername", "Filter username:", 190, 112, 250);
            cbTrustOptions = field(tabPageProxies, list(), "cbTrustOptions", "Trust options:", 190, 138, 150);
            cbProxyTrustOptions0x2 = put(tabPageProxies, new CheckBox { AutoSize = true }, "cbProxyTrustOptions0x2", 310, 164, 0, "Certificate OIDs");
            cbProxyTrustoptions0x100 = put(tabPageProxies, new CheckBox { AutoSize = true }, "cbProxyTrustoptions0x100", 460, 164, 0, "Certificate FQDN");
            tbProxyTSLCaFile = field(tabPageProxies, new TextBox(), "tbProxyTSLCaFile", "TLS CA file:", 190, 196, 300);
            btnOpenCAfile = put(tabPageProxies, new Button(), "btnOpenCAfile", 620, 195, 30, "...");
            btnOpenCAfile.Click += btnOpenCAfile_Click;
            tbProxyTSLCaDir = field(tabPageProxies, new TextBox(), "tbProxyTSLCaDir", "TLS CA folder:", 190, 222, 300);
            btnOpenCADir = put(tabPageProxies, new Button(), "btnOpenCADir", 620, 221, 30, "...");
            btnOpenCADir.Click += btnOpenCADir_Click;
            tbProxyTSLCertFile = field(tabPageProxies, new TextBox(), "tbProxyTSLCertFile", "TLS certificate:", 190, 248, 300);
            btnOpenCerFile = put(tabPageProxies, new Button(), "btnOpenCerFile", 620, 247, 30, "...");
            btnOpenCerFile.Click += btnOpenCerFile_Click;
            tbProxyTSLKeyFile = field(tabPageProxies, new TextBox(), "tbProxyTSLKeyFile", "TLS key:", 190, 274, 300);
            btnOpenCerKey = put(tabPageProxies, new Button(), "btnOpenCerKey", 620, 273, 30, "...");
            btnOpenCerKey.Click += btnOpenCerKey_Click;

            // Sites
            tabPageSites = put(tabControl1, new TabPage(), "tabPageSites", 0, 0, 0, "Sites");
            lbSites = put(tabPageSites, new ListBox { Height = 370, IntegralHeight = false }, "lbSites", 6, 6, 150, null);
            lbSites.SelectedIndexChanged += lbSites_SelectedIndexChanged;
            btSiteAdd = put(tabPageSites, new Button(), "btSiteAdd", 6, 382, 70, "Add");
            btSiteAdd.Click += btSiteAdd_Click;
            btSiteDelete = put(tabPageSites, new Button(), "btSiteDelete", 86, 382, 70, "Delete");
            btSiteDelete.Click += btSiteDelete_Click;
            tbSiteName = field(tabPageSites, new TextBox(), "tbSiteName", "Name:", 165, 6, 200);
            tbSiteHost = field(tabPageSites, new TextBox(), "tbSiteHost", "Matching host:", 495, 6, 200);
            tbSiteUrl = field(tabPageSites, new TextBox(), "tbSiteUrl", "Matching URL:", 165, 32, 200);
            tbSiteModuleAlias = field(tabPageSites, new TextBox(), "tbSiteModuleAlias", "Module alias:", 495, 32, 200);
            cobSiteModuleName = field(tabPageSites, list(), "cobSiteModuleName", "Module:", 165, 58, 200);
            cbSiteDisabled = put(tabPageSites, new CheckBox { AutoSize = true }, "cbSiteDisabled", 495, 58, 0, "Disabled");
            cbSiteUseAccessControl = put(tabPageSites, new CheckBox { AutoSize = true }, "cbSiteUseAccessControl", 615, 58, 0, "Use access control");
            tcSiteModule = put(tabPageSites, new TabControl { Height = 350 }, "tcSiteModule", 165, 86, 665, null);

            tpSiteTarget = put(tcSiteModule, new TabPage(), "tpSiteTarget", 0, 0, 0, "Target");
            tbSiteProxies = field(tpSiteTarget, new TextBox(), "tbSiteProxies", "Proxies:", 8, 8, 240);
            lbSiteProxies = put(tpSiteTarget, new ListBox { Height = 46, IntegralHeight = false }, "lbSiteProxies", 500, 8, 140, null);
            tbSiteDstHost = field(tpSiteTarget, new TextBox(), "tbSiteDstHost", "Destination host:", 8, 34, 110);
            tbSiteDstPort = field(tpSiteTarget, new TextBox(), "tbSiteDstPort", "Port:", 250, 34, 60);
            cbSiteConfigdstFlags0x800000_EnableSSL = put(tpSiteTarget, new CheckBox { AutoSize = true }, "cbSiteConfigdstFlags0x800000_EnableSSL", 8, 62, 0, "Enable SSL");
            cbSiteEnsureTopFrame = put(tpSiteTarget, new CheckBox { AutoSize = true }, "cbSiteEnsureTopFrame", 250, 62, 0, "Ensure top frame");
            gbSiteConfigdstFlagsSSLOptions = put(tpSiteTarget, new GroupBox { Height = 70 }, "gbSiteConfigdstFlagsSSLOptions", 8, 86, 640, "SSL options");
            cbSiteConfigdstFlags0x02000_IgnoreCertDate = put(gbSiteConfigdstFlagsSSLOptions, new CheckBox { AutoSize = true }, "cbSiteConfigdstFlags0x02000_IgnoreCertDate", 10, 18, 0, "Ignore certificate date");
            cbSiteConfigdstFlags0x01000_IgnoreCertDN = put(gbSiteConfigdstFlagsSSLOptions, new CheckBox { AutoSize = true }, "cbSiteConfigdstFlags0x01000_IgnoreCertDN", 220, 18, 0, "Ignore certificate DN");
            cbSiteConfigdstSecurityFlags0x00080_IgnoreRevocation = put(gbSiteConfigdstFlagsSSLOptions, new CheckBox { AutoSize = true }, "cbSiteConfigdstSecurityFlags0x00080_IgnoreRevocation", 430, 18, 0, "Ignore revocation");
            cbSiteConfigdstSecurityFlags0x00100_IgnoreUnknownCA = put(gbSiteConfigdstFlagsSSLOptions, new CheckBox { AutoSize = true }, "cbSiteConfigdstSecurityFlags0x00100_IgnoreUnknownCA", 10, 42, 0, "Ignore unknown CA");
            cbSiteConfigdstSecurityFlags0x00200_IgnoreWrongUsage = put(gbSiteConfigdstFlagsSSLOptions, new CheckBox { AutoSize = true }, "cbSiteConfigdstSecurityFlags0x00200_IgnoreWrongUsage", 220, 42, 0, "Ignore wrong usage");
            tbSiteConfigLoginURL = field(tpSiteTarget, new TextBox(), "tbSiteConfigLoginURL", "Login URL:", 8, 164, 510);
            cbLoginRequestMethod = field(tpSiteTarget, list(new CKeyValuePair("POST", "POST"), new CKeyValuePair("GET", "GET")), "cbLoginRequestMethod", "Request method:", 8, 190, 80);
            tbSiteConfigPostData = field(tpSiteTarget, new TextBox(), "tbSiteConfigPostData", "Post data:", 220, 190, 298);
            cobSiteContentTypesFilterType = field(tpSiteTarget, list(cobSiteContentTypesFilterTypeItemProcessAll, new CKeyValuePair("Process only these content types:", 1)), "cobSiteContentTypesFilterType", "Content types:", 8, 216, 220);
            tbSiteContentTypesFilter = put(tpSiteTarget, new TextBox(), "tbSiteContentTypesFilter", 358, 216, 280, null);

            tpSiteDetection = put(tcSiteModule, new TabPage(), "tpSiteDetection", 0, 0, 0, "Detection");
            gbSiteLoginDetect = triggerGroup(tpSiteDetection, "gbSiteLoginDetect", "Login detection", 6, 4, new[] { "cobSiteLoginDetectTextURLEnabled", "tbSiteLoginDetectTextURL",
                "cobSiteLoginDetectTextHeaderEnabled", "tbSiteLoginDetectTextHeader", "cobSiteLoginDetectTextContentEnabled", "tbSiteLoginDetectTextContent" }, out s, out t);
            cobSiteLoginDetectTextURLEnabled = s[0]; cobSiteLoginDetectTextHeaderEnabled = s[1]; cobSiteLoginDetectTextContentEnabled = s[2];
            tbSiteLoginDetectTextURL = t[0]; tbSiteLoginDetectTextHeader = t[1]; tbSiteLoginDetectTextContent = t[2];
            gbSiteLogoutDetect = triggerGroup(tpSiteDetection, "gbSiteLogoutDetect", "Logout detection", 6, 102, new[] { "cobSiteLogoutDetectTextURLEnabled", "tbSiteLogoutDetectTextURL",
                "cobSiteLogoutDetectTextHeaderEnabled", "tbSiteLogoutDetectTextHeader", "cobSiteLogoutDetectTextContentEnabled", "tbSiteLogoutDetectTextContent" }, out s, out t);
            cobSiteLogoutDetectTextURLEnabled = s[0]; cobSiteLogoutDetectTextHeaderEnabled = s[1]; cobSiteLogoutDetectTextContentEnabled = s[2];
            tbSiteLogoutDetectTextURL = t[0]; tbSiteLogoutDetectTextHeader = t[1]; tbSiteLogoutDetectTextContent = t[2];
            groupBox3 = triggerGroup(tpSiteDetection, "groupBox3", "Login data modifier trigger", 6, 200, new[] { "cobLoginDataModifierURLEnabled", "tbLoginDataModifierURL",
                "cobLoginDataModifierHeaderEnabled", "tbLoginDataModifierHeader", "cobLoginDataModifierContentEnabled", "tbLoginDataModifierContent" }, out s, out t);
            cobLoginDataModifierURLEnabled = s[0]; cobLoginDataModifierHeaderEnabled = s[1]; cobLoginDataModifierContentEnabled = s[2];
            tbLoginDataModifierURL = t[0]; tbLoginDataModifierHeader = t[1]; tbLoginDataModifierContent = t[2];

            tpSiteTargetLoginVariables = put(tcSiteModule, new TabPage(), "tpSiteTargetLoginVariables", 0, 0, 0, "Login variables");
            lbLoginVariables = put(tpSiteTargetLoginVariables, new ListBox { Height = 250, IntegralHeight = false }, "lbLoginVariables", 6, 6, 160, null);
            lbLoginVariables.SelectedIndexChanged += lbLoginVariables_SelectedIndexChanged;
            btLoginVariableAdd = put(tpSiteTargetLoginVariables, new Button(), "btLoginVariableAdd", 6, 262, 75, "Add");
            btLoginVariableAdd.Click += btLoginVariableAdd_Click;
            btLoginVariableDelete = put(tpSiteTargetLoginVariables, new Button(), "btLoginVariableDelete", 91, 262, 75, "Delete");
            btLoginVariableDelete.Click += btLoginVariableDelete_Click;
            tbLoginVariableName = field(tpSiteTargetLoginVariables, new TextBox(), "tbLoginVariableName", "Name:", 176, 8, 300);
            tbLoginVariableIndex = field(tpSiteTargetLoginVariables, new TextBox(), "tbLoginVariableIndex", "Index:", 176, 34, 120);
            tbLoginVariableFlags = field(tpSiteTargetLoginVariables, new TextBox(), "tbLoginVariableFlags", "Flags:", 176, 60, 120);
            btLoginVariablesFlagsHelp = put(tpSiteTargetLoginVariables, new Button(), "btLoginVariablesFlagsHelp", 424, 59, 30, "?");
            btLoginVariablesFlagsHelp.Click += btLoginVariablesFlagsHelp_Click;
            cobLoginVariableSource = field(tpSiteTargetLoginVariables, list(), "cobLoginVariableSource", "Source:", 176, 86, 120);
            tbLoginVariableExpression = field(tpSiteTargetLoginVariables, new TextBox(), "tbLoginVariableExpression", "Search expression:", 176, 112, 300);
            tbLoginVariableFormatter = field(tpSiteTargetLoginVariables, new TextBox(), "tbLoginVariableFormatter", "Replace with:", 176, 138, 300);

            tpSiteDataModifiers = put(tcSiteModule, new TabPage(), "tpSiteDataModifiers", 0, 0, 0, "Data modifiers");
            dnelDataModifiers = put(tpSiteDataModifiers, new ctlDNEntriesList { Height = 300 }, "dnelDataModifiers", 4, 4, 180, null);
            tbSiteConfigDataModifiersName = field(tpSiteDataModifiers, new TextBox(), "tbSiteConfigDataModifiersName", "Name:", 192, 8, 300);
            cbDataModifierHold = put(tpSiteDataModifiers, new CheckBox { AutoSize = true }, "cbDataModifierHold", 312, 34, 0, "Hold");
            gbSiteConfigDataModifierTrigger = triggerGroup(tpSiteDataModifiers, "gbSiteConfigDataModifierTrigger", "Trigger", 192, 58, new[] { "cobSiteConfigDataModifiersTriggerURLEnabled", "tbSiteConfigDataModifiersTriggerURL",
                "cobSiteConfigDataModifiersTriggerHeaderEnabled", "tbSiteConfigDataModifiersTriggerHeader", "cobSiteConfigDataModifiersTriggerContentEnabled", "tbSiteConfigDataModifiersTriggerContent" }, out s, out t);
            gbSiteConfigDataModifierTrigger.Width = 460;
            cobSiteConfigDataModifiersTriggerURLEnabled = s[0]; cobSiteConfigDataModifiersTriggerHeaderEnabled = s[1]; cobSiteConfigDataModifiersTriggerContentEnabled = s[2];
            tbSiteConfigDataModifiersTriggerURL = t[0]; tbSiteConfigDataModifiersTriggerHeader = t[1]; tbSiteConfigDataModifiersTriggerContent = t[2];
            foreach (TextBox tb in t) {
                tb.Width = 220;
            }
            cobSiteConfigDataModifiersSource = field(tpSiteDataModifiers, list(new CKeyValuePair("Header", 1), new CKeyValuePair("Content", 2)), "cobSiteConfigDataModifiersSource", "Source:", 192, 160, 120);
            gbSiteConfigDataModifierExpression = put(tpSiteDataModifiers, new GroupBox { Height = 72 }, "gbSiteConfigDataModifierExpression", 192, 188, 460, "Expression");
            tbSiteConfigDataModifiersExpression = field(gbSiteConfigDataModifierExpression, new TextBox(), "tbSiteConfigDataModifiersExpression", "Search:", 10, 18, 320);
            tbSiteConfigDataModifiersFormatter = field(gbSiteConfigDataModifierExpression, new TextBox(), "tbSiteConfigDataModifiersFormatter", "Replace with:", 10, 44, 320);

            // IIS
            tabPageIIS = put(tabControl1, new TabPage(), "tabPageIIS", 0, 0, 0, "IIS");
            cobIISSites = field(tabPageIIS, new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList }, "cobIISSites", "IIS site:", 10, 10, 300);
            cobIISSites.SelectedIndexChanged += cobIISSites_SelectedIndexChanged;
            lbIISVirtualDirs = field(tabPageIIS, new ListBox { Height = 200, IntegralHeight = false }, "lbIISVirtualDirs", "Gateway directories:", 10, 38, 300);
            tbIISWebGatewayVirtualDir = field(tabPageIIS, new TextBox(), "tbIISWebGatewayVirtualDir", "New directory:", 10, 246, 220);
            tbIISWebGatewayVirtualDir.KeyDown += tbIISWebGatewayVirtualDir_KeyDown;
            tbIISWebGatewayVirtualDir.PreviewKeyDown += tbIISWebGatewayVirtualDir_PreviewKeyDown;
            btIISVirtualDirAdd = put(tabPageIIS, new Button(), "btIISVirtualDirAdd", 355, 245, 75, "Add");
            btIISVirtualDirAdd.Click += btnIISVirtualDirAdd_Click;

            // Service control
            tabPageServiceControl = put(tabControl1, new TabPage(), "tabPageServiceControl", 0, 0, 0, "Service");
            btStartService = put(tabPageServiceControl, new Button(), "btStartService", 10, 10, 90, "Start");
            btStopService = put(tabPageServiceControl, new Button(), "btStopService", 110, 10, 90, "Stop");
            cbServiceStartMode = field(tabPageServiceControl, new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList }, "cbServiceStartMode", "Start mode:", 220, 10, 150);
            cbServiceStartMode.SelectedIndexChanged += cbServiceStartMode_SelectedIndexChanged;
            lbEvents = put(tabPageServiceControl, new ListBox { Height = 380, IntegralHeight = false }, "lbEvents", 10, 40, 810, null);

            // Licensing
            tabPageLicensing = put(tabControl1, new TabPage(), "tabPageLicensing", 0, 0, 0, "Licensing");
            tbLicInfo = put(tabPageLicensing, new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, Height = 390 }, "tbLicInfo", 10, 10, 810, null);
            btnOrderLicense = put(tabPageLicensing, new Button(), "btnOrderLicense", 10, 408, 160, "Ordering information");
            btnOrderLicense.Click += btnOrderLicense_Click;
            btnLoadLicense = put(tabPageLicensing, new Button(), "btnLoadLicense", 180, 408, 160, "Load licence...");
            btnLoadLicense.Click += btnLoadLicense_Click;

            // About
            tabPageAbout = put(tabControl1, new TabPage(), "tabPageAbout", 0, 0, 0, "About");
            dgvFiles = put(tabPageAbout, new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, RowHeadersVisible = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill }, "dgvFiles", 0, 0, 0, null);
            dgvFiles.Columns.Add("file", "File");
            dgvFiles.Columns.Add("size", "Size");
            dgvFiles.Columns.Add("version", "Version");
            dgvFiles.Columns.Add("date", "Date");
            dgvFiles.Columns.Add("status", "Status");

            ResumeLayout(false);
            PerformLayout();
        }
    }
}
