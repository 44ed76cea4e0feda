/*
 * Builds default configuration trees of DataNode entries and children, and fills any missing ones
 * into existing nodes before controls are bound to them through cdb. Site, proxy and
 * login-variable lists gain children with unique names and defaults, and deleted children are only
 * flagged with a state. The gateway's folder is worked out from the root node's "Path" or
 * "ImagePath" and turned into a share path when the host is not ".". The remote host name is kept
 * under the current user's registry key. The file also shows a splash window, lists the service's
 * Application event log entries, and adds or removes IIS applications whose physical path is the
 * gateway's isapi folder. dnSelectedSite must be set before the site module is bound.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using Microsoft.Web.Administration;
using Microsoft.Win32;
using Solbetec.Data;
using Solbetec.DranolinMC;

namespace Solbetec.LDRConfigurator
{
    /// <summary>The members of the form that the two halves use and don't hold.</summary>
    public partial class WGConfigurator
    {
        private const string RootRegKeyPath = @"SOFTWARE\Solbetec\WebGateway2008";
        /// <summary>
        /// Used as the event source name that updateEventList keeps.
        /// </summary>
        private const string ServiceName = "W3SVC";
        /// <summary>
        /// Per-user key where loadRemoteHost and saveRemoteHost keep the chosen host.
        /// </summary>
        private const string SettingsRegKeyPath = @"Software\Solbetec\WGConfigurator";

        /// <summary>
        /// Guards adding, deleting and the IIS actions; while false they return without effect.
        /// </summary>
        private bool connected;
        private bool configReallyChanged;
        private bool suggestServiceRestart;
        private bool helpTextsLoaded;
        /// <summary>
        /// Root node; getConnectedLocalDirectory reads its "Path" or "ImagePath" entry.
        /// </summary>
        private DataNode dn;
        private DataNode dnProxies;
        private DataNode dnSites;
        /// <summary>
        /// Site whose "Configuration" child bindSiteModuleConfiguration binds; null while no site
        /// is chosen, which makes dnSelectedSiteVariables null.
        /// </summary>
        private DataNode dnSelectedSite;
        private DataProviderRegistry dpr;
        private CDataBinding cdb;
        /// <summary>
        /// "." stands for this machine; loadRemoteHost and the host menu item replace it.
        /// </summary>
        private string remoteHost = ".";

        /// <summary>
        /// The order URL, Header, Content must match the order of each group of three text boxes
        /// and selectors, because the binding loops index this array with i % 3 or i.
        /// </summary>
        private static readonly string[] TriggerParts = { "URL", "Header", "Content" };
        /// <summary>
        /// Its order must match the three groups of three in DetectionTextBoxes, because the
        /// binding loop picks the group with i / 3.
        /// </summary>
        private static readonly string[] DetectionValues = { "loginDetectText", "logoutDetectText", "loginDataModifier" };

        #region default values
        /// <summary>A node holding the given name, value, name, value, ...</summary>
        private static DataNode ConfigNode(string rdn, params object[] namesAndValues)
        {
            // The arguments are read in pairs, so an odd count reaches past the end at i + 1. For
            // example, ("Log", "logLevel", 2) gives a node "Log" with the entry logLevel = 2.
            DataNode node = new DataNode(rdn);
            for (int i = 0; i < namesAndValues.Length; i += 2) {
                node.addEntry((string)namesAndValues[i], namesAndValues[i + 1]);
            }
            return node;
        }

        /// <summary>Adds, for each prefix, prefix + URL, Header and Content (text) and each with "Enabled" (0).</summary>
        private static void ConfigAddTriggerValues(DataNode node, params string[] prefixes)
        {
            // For the prefix "trigger" this adds six entries: triggerURL, triggerURLEnabled,
            // triggerHeader, triggerHeaderEnabled, triggerContent and triggerContentEnabled.
            foreach (string prefix in prefixes) {
                foreach (string part in TriggerParts) {
                    node.addEntry(prefix + part, "");
                    node.addEntry(prefix + part + "Enabled", 0);
                }
            }
        }

        private DataNode ConfigGetDefaultValues()
        {
            DataNode defaults = ConfigNode("", "EnableCompression", 0, "CompressionLevel", 6, "DisableHTTPKeepAlive", 0,
                "useSessionCookie", 0, "cookieExpire", 0, "cookiePath", "", "cookieDomain", "",
                "inetMaxConnectionsPerServer", 0, "inetMaxConnectionsPer_1_0_Server", 0, "inetConnectTimeout", 0,
                "inetSendTimeout", 0, "inetRecvTimeout", 0, "smartCardUserAttribute", "", "logoutURL", "",
                "logProcessInformation", 0, "logProcessInformationInterval", 0);
            // Log settings live in a child node, so ConfigAssignDefaultValues recurses into it.
            defaults.addChild(ConfigNode("Log", "logLevel", 2, "logMask", 0, "logFileName", "", "maxLogFileSize", 26214400,
                "maxLogFileHistory", 0, "enableLogTransactions", 0));
            // Empty children still matter: ConfigAssignDefaultValues creates a missing "Proxies"
            // or "Sites" container on the target even though they carry no entries.
            defaults.addChild(new DataNode("Proxies"));
            defaults.addChild(new DataNode("Sites"));
            return defaults;
        }

        private DataNode ConfigGetDefaultProxy()
        {
            return ConfigNode("", "syncProxy", "", "proxyPort", 2003, "syncPacketTTL", 0, "tlsKeyFile", "", "tlsCertFile", "",
                "tlsCaFile", "", "tlsCaDir", "", "filterUsername", "", "trustOptionsClient", 0);
        }

        private DataNode ConfigGetDefaultSite()
        {
            DataNode site = ConfigNode("", "host", "", "url", "", "moduleAlias", "", "moduleName", "SyncClient", "disabled", 0, "useAccessControl", 0);
            // addChild's return value is used here as the added child, so the entries below land
            // under "Configuration".
            DataNode configuration = site.addChild(ConfigNode("Configuration", "proxies", "", "dstHost", "", "dstPort", 80,
                "dstFlags", 0, "dstSecurityFlags", 0, "ensureTopFrame", 0, "loginURL", "", "loginRequestMethod", "POST",
                "postData", "", "contentTypesFilterType", 0, "contentTypesFilter", ""));
            // Adds eighteen entries, a text and an "Enabled" value for each of the nine detection
            // names, such as logoutDetectTextHeader; bindSiteModuleConfiguration binds these same
            // names.
            ConfigAddTriggerValues(configuration, DetectionValues);
            // dnSelectedSiteVariables reaches the login variables through this child.
            configuration.addChild(new DataNode("Variables"));
            configuration.addChild(new DataNode("DataModifiers"));
            return site;
        }

        private DataNode ConfigGetDefaultVariable()
        {
            return ConfigNode("", "index", 0, "flags", 0, "source", 0, "expression", "", "formatter", "");
        }

        private DataNode ConfigGetDefaultDataModifier()
        {
            // Unlike a variable, whose default source is 0, a modifier starts with source 1.
            DataNode modifier = ConfigNode("", "hold", 0, "source", 1, "expression", "", "formatter", "");
            // Gives the six trigger entries that dnelDataModifiers_EntrySelected binds.
            ConfigAddTriggerValues(modifier, "trigger");
            return modifier;
        }

        /// <summary>
        /// Adds to target, recursively, each value and child that defaults has and target lacks, so
        /// that Apply writes them. Existing values stay.
        /// </summary>
        private void ConfigAssignDefaultValues(DataNode target, DataNode defaults)
        {
            // Matching is by entry name only; an existing entry keeps its value, whatever its
            // type.
            foreach (DataAttribute da in defaults.entries.Values) {
                if (target.getEntryByName(da.getName()) == null) {
                    target.addEntry(da.getName(), da.getValue());
                }
            }
            // A missing child is first created empty and then filled by the recursive call. A
            // target without "Log" gets one with logLevel 2 and the other log defaults; a target
            // whose Log has logLevel 4 keeps 4 but gains logMask and the rest.
            foreach (DataNode child in defaults.childs.Values) {
                if (!target.childs.ContainsKey(child.getRdn())) {
                    target.addChild(new DataNode(child.getRdn()));
                }
                ConfigAssignDefaultValues(target.childs[child.getRdn()], child);
            }
        }
        #endregion

        #region site module settings
        /// <summary>
        /// A new array is built on each get, in the order of DetectionValues times TriggerParts, so
        /// index i pairs with DetectionSelectors[i].
        /// </summary>
        private TextBox[] DetectionTextBoxes
        {
            get {
                return new TextBox[] { tbSiteLoginDetectTextURL, tbSiteLoginDetectTextHeader, tbSiteLoginDetectTextContent,
                    tbSiteLogoutDetectTextURL, tbSiteLogoutDetectTextHeader, tbSiteLogoutDetectTextContent,
                    tbLoginDataModifierURL, tbLoginDataModifierHeader, tbLoginDataModifierContent };
            }
        }

        private ComboBox[] DetectionSelectors
        {
            get {
                return new ComboBox[] { cobSiteLoginDetectTextURLEnabled, cobSiteLoginDetectTextHeaderEnabled, cobSiteLoginDetectTextContentEnabled,
                    cobSiteLogoutDetectTextURLEnabled, cobSiteLogoutDetectTextHeaderEnabled, cobSiteLogoutDetectTextContentEnabled,
                    cobLoginDataModifierURLEnabled, cobLoginDataModifierHeaderEnabled, cobLoginDataModifierContentEnabled };
            }
        }

        /// <summary>
        /// Lists every control that bindSiteModuleConfiguration binds, so
        /// unbindSiteModuleConfiguration can release each one.
        /// </summary>
        private Control[] SiteModuleControls
        {
            get {
                return new Control[] { tbSiteProxies, tbSiteDstHost, tbSiteDstPort, cbSiteConfigdstFlags0x800000_EnableSSL,
                    cbSiteConfigdstFlags0x02000_IgnoreCertDate, cbSiteConfigdstFlags0x01000_IgnoreCertDN,
                    cbSiteConfigdstSecurityFlags0x00080_IgnoreRevocation, cbSiteConfigdstSecurityFlags0x00100_IgnoreUnknownCA,
                    cbSiteConfigdstSecurityFlags0x00200_IgnoreWrongUsage, cbSiteEnsureTopFrame, tbSiteConfigLoginURL,
                    cbLoginRequestMethod, tbSiteConfigPostData, cobSiteContentTypesFilterType, tbSiteContentTypesFilter,
                    cbSiteDisabled, cbSiteUseAccessControl }.Concat(DetectionTextBoxes).Concat(DetectionSelectors).ToArray();
            }
        }

        private void bindSiteModuleConfiguration()
        {
            // Requires a selected site with a "Configuration" child, as ConfigGetDefaultSite
            // provides.
            DataNode configuration = dnSelectedSite.childs["Configuration"];
            cdb.bind(tbSiteProxies, configuration.getEntryByName("proxies"));
            cdb.bind(tbSiteDstHost, configuration.getEntryByName("dstHost"));
            cdb.bind(tbSiteDstPort, configuration.getEntryByName("dstPort"));
            // Three check boxes share dstFlags, each bound with a different bit value, so that one
            // entry holds their combination; the security flags below work the same way.
            cdb.bind(cbSiteConfigdstFlags0x800000_EnableSSL, configuration.getEntryByName("dstFlags"), 0x800000);
            cdb.bind(cbSiteConfigdstFlags0x02000_IgnoreCertDate, configuration.getEntryByName("dstFlags"), 0x2000);
            cdb.bind(cbSiteConfigdstFlags0x01000_IgnoreCertDN, configuration.getEntryByName("dstFlags"), 0x1000);
            cdb.bind(cbSiteConfigdstSecurityFlags0x00080_IgnoreRevocation, configuration.getEntryByName("dstSecurityFlags"), 0x80);
            cdb.bind(cbSiteConfigdstSecurityFlags0x00100_IgnoreUnknownCA, configuration.getEntryByName("dstSecurityFlags"), 0x100);
            cdb.bind(cbSiteConfigdstSecurityFlags0x00200_IgnoreWrongUsage, configuration.getEntryByName("dstSecurityFlags"), 0x200);
            cdb.bind(cbSiteEnsureTopFrame, configuration.getEntryByName("ensureTopFrame"), 1);
            cdb.bind(tbSiteConfigLoginURL, configuration.getEntryByName("loginURL"));
            cdb.bind(cbLoginRequestMethod, configuration.getEntryByName("loginRequestMethod"));
            cdb.bind(tbSiteConfigPostData, configuration.getEntryByName("postData"));
            cdb.bind(cobSiteContentTypesFilterType, configuration.getEntryByName("contentTypesFilterType"));
            cdb.bind(tbSiteContentTypesFilter, configuration.getEntryByName("contentTypesFilter"));
            // Trace for i = 4: DetectionValues[1] "logoutDetectText" plus TriggerParts[1] "Header"
            // gives "logoutDetectTextHeader", bound to tbSiteLogoutDetectTextHeader, and its
            // selector gets "logoutDetectTextHeaderEnabled".
            for (int i = 0; i < DetectionTextBoxes.Length; i++) {
                string name = DetectionValues[i / 3] + TriggerParts[i % 3];
                cdb.bind(DetectionTextBoxes[i], configuration.getEntryByName(name));
                cdb.bind(DetectionSelectors[i], configuration.getEntryByName(name + "Enabled"));
            }
            // The modifier list is given the Configuration node as its data.
            dnelDataModifiers.setDataNode(configuration);
            updateLoginVariablesListView();
            // Called last, so the enabled states follow the values that were just bound.
            UpdateSiteModuleControls();
        }

        private void unbindSiteModuleConfiguration()
        {
            // Clears the modifier list and the variable list too, so nothing shown still refers to
            // the old site.
            foreach (Control c in SiteModuleControls) {
                cdb.unbind(c);
            }
            dnelDataModifiers.setDataNode(null);
            lbLoginVariables.Items.Clear();
            _deselectLoginVariable();
        }

        /// <summary>
        /// Each detection text box is enabled only when its selector is not on its first entry; the
        /// module settings are disabled while the site is.
        /// </summary>
        private void UpdateSiteModuleControls()
        {
            // The whole module tab is disabled while the site's disabled box is checked.
            tcSiteModule.Enabled = !cbSiteDisabled.Checked;
            for (int i = 0; i < DetectionTextBoxes.Length; i++) {
                // The default value of each "Enabled" entry is 0, and its text box is disabled
                // while its selector is on index 0.
                DetectionTextBoxes[i].Enabled = (DetectionSelectors[i].SelectedIndex != 0);
            }
            // The SSL options group is usable only while the SSL bit box is checked.
            gbSiteConfigdstFlagsSSLOptions.Enabled = cbSiteConfigdstFlags0x800000_EnableSSL.Checked;
            tbSiteContentTypesFilter.Enabled = (cobSiteContentTypesFilterType.SelectedItem != cobSiteContentTypesFilterTypeItemProcessAll);
            tbSiteConfigPostData.Enabled = (cbLoginRequestMethod.SelectedIndex == 0);
        }

        /// <summary>
        /// Lists every control that dnelDataModifiers_EntrySelected binds, so EntryDeselected can
        /// unbind them all.
        /// </summary>
        private Control[] DataModifierControls
        {
            get {
                return new Control[] { tbSiteConfigDataModifiersName, cbDataModifierHold, cobSiteConfigDataModifiersSource,
                    tbSiteConfigDataModifiersExpression, tbSiteConfigDataModifiersFormatter }.Concat(DataModifierTriggerTextBoxes).Concat(DataModifierTriggerSelectors).ToArray();
            }
        }

        private TextBox[] DataModifierTriggerTextBoxes
        {
            get { return new TextBox[] { tbSiteConfigDataModifiersTriggerURL, tbSiteConfigDataModifiersTriggerHeader, tbSiteConfigDataModifiersTriggerContent }; }
        }

        private ComboBox[] DataModifierTriggerSelectors
        {
            get { return new ComboBox[] { cobSiteConfigDataModifiersTriggerURLEnabled, cobSiteConfigDataModifiersTriggerHeaderEnabled, cobSiteConfigDataModifiersTriggerContentEnabled }; }
        }

        private void dnelDataModifiers_EntrySelected(object sender, ctlDNEntriesList.SelectedDataNodeEventArgs e)
        {
            DataNode modifier = e.DataNode;
            // Fills in entries the selected modifier lacks, such as its trigger values, so that
            // each name looked up below exists before binding; this changes the node itself.
            ConfigAssignDefaultValues(modifier, ConfigGetDefaultDataModifier());
            // The name box is bound to the node itself, not to one of its entries.
            cdb.bind(tbSiteConfigDataModifiersName, modifier);
            cdb.bind(cbDataModifierHold, modifier.getEntryByName("hold"), 1);
            // For i = 2 this binds "triggerContent" and "triggerContentEnabled".
            for (int i = 0; i < TriggerParts.Length; i++) {
                cdb.bind(DataModifierTriggerTextBoxes[i], modifier.getEntryByName("trigger" + TriggerParts[i]));
                cdb.bind(DataModifierTriggerSelectors[i], modifier.getEntryByName("trigger" + TriggerParts[i] + "Enabled"));
            }
            cdb.bind(cobSiteConfigDataModifiersSource, modifier.getEntryByName("source"));
            cdb.bind(tbSiteConfigDataModifiersExpression, modifier.getEntryByName("expression"));
            cdb.bind(tbSiteConfigDataModifiersFormatter, modifier.getEntryByName("formatter"));
            UpdateSiteModuleDataModifiersControls();
        }

        private void dnelDataModifiers_EntryDeselected(object sender, EventArgs e)
        {
            foreach (Control c in DataModifierControls) {
                cdb.unbind(c);
            }
        }
        #endregion

        #region adding and deleting entries
        /// <summary>
        /// Adds a child with a unique name and the defaults to parent, refreshes the list and
        /// selects the new entry.
        /// </summary>
        private void addListEntry(DataNode parent, string baseName, DataNode defaults, ListBox list, Action refresh)
        {
            // Does nothing when not connected or when there is no parent, for example variables
            // while no site is selected.
            if (!connected || (parent == null)) {
                return;
            }
            // getUniqueChildName derives a free name from baseName, so repeated clicks do not
            // reuse a name.
            DataNode entry = parent.addChild(new DataNode(parent.getUniqueChildName(baseName)));
            ConfigAssignDefaultValues(entry, defaults);
            ConfiguratorSetConfigChanged();
            // The list is refreshed before the selection is set, so the new name is already among
            // its items.
            refresh();
            list.SelectedItem = entry.getRdn();
        }

        /// <summary>Marks the selected entry for deletion on Apply, and refreshes the list.</summary>
        private void deleteListEntry(DataNode parent, ListBox list, Action refresh)
        {
            if (!connected || (parent == null) || (list.SelectedItem == null)) {
                return;
            }
            // The child stays in childs and only gets the _DELETE state.
            parent.childs[(string)list.SelectedItem].state = DataNode.State._DELETE;
            ConfiguratorSetConfigChanged();
            refresh();
        }

        private DataNode dnSelectedSiteVariables
        {
            // Null when no site is selected, which makes the add and delete helpers return early.
            get { return (dnSelectedSite == null) ? null : dnSelectedSite.childs["Configuration"].childs["Variables"]; }
        }

        private void btProxyAdd_Click(object sender, EventArgs e)
        {
            addListEntry(dnProxies, "New Proxy", ConfigGetDefaultProxy(), lbProxies, updateProxiesListView);
        }

        private void btProxyDelete_Click(object sender, EventArgs e)
        {
            deleteListEntry(dnProxies, lbProxies, updateProxiesListView);
        }

        private void btSiteAdd_Click(object sender, EventArgs e)
        {
            addListEntry(dnSites, "New Site", ConfigGetDefaultSite(), lbSites, updateSitesListView);
        }

        private void btSiteDelete_Click(object sender, EventArgs e)
        {
            deleteListEntry(dnSites, lbSites, updateSitesListView);
        }

        private void btLoginVariableAdd_Click(object sender, EventArgs e)
        {
            addListEntry(dnSelectedSiteVariables, "NewVariable", ConfigGetDefaultVariable(), lbLoginVariables, updateLoginVariablesListView);
        }

        private void btLoginVariableDelete_Click(object sender, EventArgs e)
        {
            deleteListEntry(dnSelectedSiteVariables, lbLoginVariables, updateLoginVariablesListView);
        }
        #endregion

        #region paths and hosts
        /// <summary>The gateway's folder as this machine reaches it.</summary>
        private string getConnectedDirectory()
        {
            // For example "C:\WG" from the host becomes "\\srv\C$\WG" when host is "srv".
            return transformToRemote(getConnectedLocalDirectory());
        }

        /// <summary>The gateway's folder as its host sees it: "Path", else the folder of "ImagePath".</summary>
        private string getConnectedLocalDirectory()
        {
            // "Path" wins when present; trailing backslashes are cut so callers can append
            // "\name".
            DataAttribute path = dn.getEntryByName("Path");
            if (path != null) {
                return path.getValue().ToString().TrimEnd('\\');
            }
            // Quotes are trimmed and everything from the last backslash on is dropped:
            // "\"C:\WG\bin\svc.exe\"" gives "C:\WG\bin". With no backslash, LastIndexOf gives -1,
            // Math.Max turns it into 0, and the result is an empty string.
            string imagePath = dn.getEntryByName("ImagePath").getValue().ToString().Trim('"');
            return imagePath.Substring(0, Math.Max(0, imagePath.LastIndexOf('\\')));
        }

        /// <summary>
        /// The reverse of transformToLocal: a relative path is taken below the gateway's folder, and
        /// for a remote host "C:\x" becomes "\\host\C$\x".
        /// </summary>
        private string transformToRemote(string path)
        {
            string rstr = path;
            // A path is taken as absolute when it starts with "\" or "/" or has ':' as its second
            // character; "logs\a.txt" becomes "C:\WG\logs\a.txt" when the folder is "C:\WG".
            if (!(rstr.StartsWith(@"\") || rstr.StartsWith("/") || ((rstr.Length > 1) && (rstr[1] == ':')))) {
                rstr = getConnectedLocalDirectory() + @"\" + rstr;
            }
            if (host != ".") {
                // Replace changes every ':' in the path, not only the one after the drive letter.
                rstr = @"\\" + host + @"\" + rstr.Replace(':', '$');
            }
            return rstr;
        }

        private void loadRemoteHost()
        {
            // If the key is missing, the current value (at first ".") stays; GetValue also falls
            // back to it when the value is absent.
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(SettingsRegKeyPath)) {
                if (key != null) {
                    remoteHost = (string)key.GetValue("RemoteHost", remoteHost);
                }
            }
        }

        private void saveRemoteHost()
        {
            // CreateSubKey opens the key or creates it, so this works the first time too.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(SettingsRegKeyPath)) {
                key.SetValue("RemoteHost", remoteHost);
            }
        }

        private void remoteHostToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // InputBox returns an empty string on Cancel, so Cancel and blank input both leave the
            // host unchanged.
            string name = Interaction.InputBox("Host name (\".\" for this machine):", Text, remoteHost);
            if (name.Trim() != "") {
                remoteHost = name.Trim();
                connect(remoteHost);
            }
        }
        #endregion

        private void ShowSplashScreen()
        {
            // A borderless topmost window, centred and kept off the taskbar.
            Form splash = new Form { FormBorderStyle = FormBorderStyle.None, StartPosition = FormStartPosition.CenterScreen, Size = new Size(320, 90), ShowInTaskbar = false, TopMost = true };
            splash.Controls.Add(new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter, BorderStyle = BorderStyle.FixedSingle, Text = Text + Environment.NewLine + "loading..." });
            // This is a Windows Forms timer, so Tick runs on the UI thread once the message loop
            // runs; after 2000 ms it disposes itself and closes the splash.
            Timer close = new Timer { Interval = 2000 };
            close.Tick += (s, e) => { close.Dispose(); splash.Close(); };
            close.Start();
            // Show does not block, so the caller continues loading; Refresh paints the label at
            // once.
            splash.Show();
            splash.Refresh();
        }

        /// <summary>The Application event log entries of host that the service wrote.</summary>
        private void updateEventList(string host)
        {
            lbEvents.Items.Clear();
            try {
                // Reads every entry of the host's Application log and keeps those whose Source
                // equals ServiceName.
                using (EventLog log = new EventLog("Application", host)) {
                    foreach (EventLogEntry entry in log.Entries) {
                        if (entry.Source == ServiceName) {
                            lbEvents.Items.Add(entry.TimeGenerated + " " + entry.EntryType + ": " + entry.Message);
                        }
                    }
                }
            } catch (Exception e) {
                // Any failure, such as a host that cannot be reached, is shown as a list line
                // instead of being thrown.
                lbEvents.Items.Add(e.Message);
            }
        }

        #region IIS
        /// <summary>The gateway's isapi folder, the physical path of its applications.</summary>
        private string IISGatewayPath
        {
            get { return getConnectedDirectory() + @"\isapi"; }
        }

        private bool IISIsGatewayPath(string physicalPath)
        {
            // Compares ignoring case, after trimming trailing backslashes from the IIS path.
            return String.Compare(physicalPath.TrimEnd('\\'), IISGatewayPath, true) == 0;
        }

        private void IISLoadConfiguration()
        {
            cobIISSites.Items.Clear();
            lbIISVirtualDirs.Items.Clear();
            if (!connected) {
                return;
            }
            try {
                // The parameterless ServerManager works with this machine's IIS configuration.
                using (ServerManager sm = new ServerManager()) {
                    cobIISSites.Items.AddRange(sm.Sites.Select(s => s.Name).ToArray());
                }
            } catch (Exception e) {
                setStatusError("IIS: " + e.Message);
            }
            if (cobIISSites.Items.Count > 0) {
                // Setting the index raises SelectedIndexChanged, which fills the application list.
                cobIISSites.SelectedIndex = 0;
            }
        }

        /// <summary>Lists the gateway's applications of the selected site.</summary>
        private void cobIISSites_SelectedIndexChanged(object sender, EventArgs e)
        {
            lbIISVirtualDirs.Items.Clear();
            using (ServerManager sm = new ServerManager()) {
                foreach (Site site in sm.Sites.Where(s => s.Name == (string)cobIISSites.SelectedItem)) {
                    // Only applications whose root virtual directory "/" points at IISGatewayPath
                    // are listed.
                    lbIISVirtualDirs.Items.AddRange(site.Applications.Where(a => IISIsGatewayPath(a.VirtualDirectories["/"].PhysicalPath)).Select(a => a.Path).ToArray());
                }
            }
        }

        private void btnIISVirtualDirAdd_Click(object sender, EventArgs e)
        {
            // Trims spaces and then slashes, so " /app/ " becomes "app".
            string name = tbIISWebGatewayVirtualDir.Text.Trim().Trim('/');
            if (!connected || (cobIISSites.SelectedItem == null)) {
                return;
            }
            if (name == "") {
                setStatusError("Please enter the name of the virtual directory.");
                return;
            }
            using (ServerManager sm = new ServerManager()) {
                // First throws if the selected site no longer exists; the new application's
                // physical path is the gateway's isapi folder.
                sm.Sites.First(s => s.Name == (string)cobIISSites.SelectedItem).Applications.Add("/" + name, IISGatewayPath);
                sm.CommitChanges();
            }
            // Reloads the list so the new application shows up.
            cobIISSites_SelectedIndexChanged(sender, e);
            setStatusOK("Virtual directory /" + name + " added to " + cobIISSites.SelectedItem + ".");
        }

        /// <summary>Removes the gateway's applications from every IIS site.</summary>
        private void IISUninstall()
        {
            if (!connected) {
                return;
            }
            using (ServerManager sm = new ServerManager()) {
                foreach (Site site in sm.Sites) {
                    // ToList takes a copy first, so removing applications does not change the
                    // collection being enumerated.
                    foreach (var application in site.Applications.Where(a => IISIsGatewayPath(a.VirtualDirectories["/"].PhysicalPath)).ToList()) {
                        site.Applications.Remove(application);
                    }
                }
                // One commit writes all removals from every site.
                sm.CommitChanges();
            }
        }
        #endregion
    }
}
