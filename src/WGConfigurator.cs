/*
 * Runs a settings window that reads a configuration subtree from a host's registry, binds its
 * entries to form controls through a CDataBinding object, and shows service status, file versions
 * and license text. Control enters through the constructor, which either builds the UI and calls
 * connect for the local machine, or runs an uninstall path with no UI and closes. _connect clears
 * the displays, rebuilds the provider and the binding object, loads and defaults the tree, then
 * refreshes every list. Picking a proxy, site or login variable first unbinds the previous detail
 * controls and then binds the new node's entries. The connected flag gates most refresh and
 * selection methods, and the binding events decide when Apply is enabled.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Solbetec.Data;
using Solbetec.Win32API;
using Solbetec.DranolinMC;
using System.Diagnostics;
using System.IO;
using System.Drawing;
using System.Net.NetworkInformation;
using System.Reflection;
using System.ServiceProcess;
using System.Security.Principal;


namespace Solbetec.LDRConfigurator
{
    public partial class WGConfigurator : ConnectableForm
    {
        public override void EnableApply()
        {
            btApply.Enabled = true;
        }

        /// <summary>
        /// Reports the flag that _connect sets only after the registry tree has loaded and the
        /// service status has been read.
        /// </summary>
        public override bool GetConnected()
        {
            return connected;
        }

        private bool useAppHost = true;

        /// <summary>
        /// The parameterless form opens the normal UI for the local machine, with the remote-host
        /// menu item left hidden.
        /// </summary>
        public WGConfigurator()
            : this(false, false)
        {
        }

        /// <summary>
        /// "." stands for the local machine in the registry provider and service calls; _connect
        /// shows it as "localhost".
        /// </summary>
        private string host = ".";

        /// <summary>
        /// updateLogBindings adds this exact instance to cbLogLevel, and the enable checks compare
        /// SelectedItem by reference, so a new pair with the same text and value would not match.
        /// </summary>
        private CKeyValuePair ckvpLogLevelDebug = new CKeyValuePair("+ Debug", 5);
        /// <summary>
        /// Compared by reference against cobSiteContentTypesFilterType.SelectedItem, so the combo
        /// must hold this same instance for "process all" to be recognised.
        /// </summary>
        private CKeyValuePair cobSiteContentTypesFilterTypeItemProcessAll = new CKeyValuePair("Process all content types", 0);


        private Dictionary<string, string> helpTexts = new Dictionary<string, string>();

        public WGConfigurator(bool uninstall, bool allownet)
        {
            // The uninstall path builds no controls at all, so none of the form-based methods may
            // run in that branch.
            if (!uninstall) {
                InitializeComponent();
                dnelDataModifiers.init("Data Modifiers", "DataModifiers", tbSiteConfigDataModifiersName, true);
                dnelDataModifiers.EntrySelected += new EventHandler<ctlDNEntriesList.SelectedDataNodeEventArgs>(dnelDataModifiers_EntrySelected);
                dnelDataModifiers.EntryDeselected += new EventHandler(dnelDataModifiers_EntryDeselected);

                InitializeEnterFocusEvents(this);
                InitializeCbServiceStartMode();

                // The service-control tab is detached from the tab control, so it is not shown at
                // start.
                tabControl1.TabPages.Remove(tabPageServiceControl);
                loadRemoteHost();
                // Lets queued window messages run so the form can paint before the splash screen
                // and the blocking connect.
                Application.DoEvents();

                ShowSplashScreen();
                // Always connects to the local machine first; other hosts are reached only through
                // the remote-host menu, which is made visible only when allownet is set.
                connect(".");
                if (allownet) {
                    remoteHostToolStripMenuItem.Visible = true;
                }
            } else {
                host = ".";
                dpr = new DataProviderRegistry(host);
                try {
                    // Any failure reading the tree is rethrown with a readable prefix; the caller
                    // gets the exception because there is no form to show a status on.
                    dn = dpr.search(RootRegKeyPath, DataProvider.SearchScope.SubTree, null);
                } catch (Exception e) {
                    throw new Exception("Error Accessing the Registry!" + Environment.NewLine + e.Message);
                }

                // This path requires "Path", whereas _connect accepts either "Path" or
                // "ImagePath".
                if (dn.getEntryByName("Path") == null) {
                    throw new Exception("Error \"Path\" not found in \"" + dn.getRdn() + "\". Product seems to be improperly installed.");
                }

                // Set by hand because _connect never runs here; IISUninstall runs after it and the
                // form is closed.
                connected = true;
                IISUninstall();
                this.Close();
            }
        }

        /// <summary>
        /// Fills the combo with the enum values so updateServiceStatus can select the host's
        /// current start mode by value.
        /// </summary>
        private void InitializeCbServiceStartMode()
        {
            cbServiceStartMode.Items.Clear();
            cbServiceStartMode.Items.Add(ServiceStartMode.Automatic);
            cbServiceStartMode.Items.Add(ServiceStartMode.Manual);
            cbServiceStartMode.Items.Add(ServiceStartMode.Disabled);
        }

        /// <summary>
        /// Wraps _connect in UI feedback: the status text is pumped to the screen, the wait cursor
        /// is shown, and window redraw is frozen so the many rebinding steps do not flicker.
        /// LockWindowUpdate with IntPtr.Zero ends the freeze.
        /// </summary>
        private void connect(string host)
        {
            setStatusOK("connecting...");
            Application.DoEvents();
            this.Cursor = Cursors.WaitCursor;
            User32.LockWindowUpdate(this.Handle);
            _connect(host);
            User32.LockWindowUpdate(IntPtr.Zero);
            this.Cursor = Cursors.Default;

        }

        /// <summary>
        /// Starts with connected false so the four update calls clear the license box, file grid
        /// and proxy lists and show "Not connected." This keeps data from a previous host off
        /// screen if the load below fails.
        /// </summary>
        private void _connect(string host)
        {
            connected = false;
            updateLicenseInfo();
            updateFileVersionsList();
            updateProxiesListView();
            updateServiceStatus();

            string shost = host;
            if (host == ".") {
                shost = "localhost";
            }
            this.host = host;
            gbStatus.Text = "Internet Information Server on " + shost;
            // A fresh provider is made for each host, while the binding object is only reset and
            // keeps its four event subscriptions.
            dpr = new DataProviderRegistry(host);
            if (cdb != null) {
                cdb.reset();
            } else {
                cdb = new CDataBinding();
                cdb.ValidateDataEvent += new ValidateDataDelegate(cdb_ValidateDataEvent);
                cdb.ValidationFailedEvent += new ValidationFailedDelegate(cdb_ValidationFailedEvent);
                cdb.DataSubmittedEvent += new DataSubmittedDelegate(cdb_DataSubmittedEvent);
                cdb.ControlDataChangedEvent += new CBoundObjectDelegate(cdb_ControlDataChangedEvent);
            }
            try {
                // Each failure sets a status message and returns with connected still false,
                // leaving the form empty.
                dn = dpr.search(RootRegKeyPath, DataProvider.SearchScope.SubTree, null);
            } catch (NullReferenceException) {
                setStatusError("Error reading the configuration from the Registry.");
                return;
            } catch (UnauthorizedAccessException) {
                setStatusError("Unauthorized Access.");
                return;
            } catch {
                setStatusError("Unknown Access Error");
                return;
            }

            DataAttribute daImagePath = dn.getEntryByName("ImagePath");
            DataAttribute daPath = dn.getEntryByName("Path");
            if ((daImagePath == null) && (daPath == null)) {
                setStatusError("Neither \"Path\" nor \"ImagePath\" found in \"" + dn.getRdn() + "\". Product seems to be improperly installed.");
                return;
            }

            // Fills in defaults from ConfigGetDefaultValues before any control is bound, so the
            // general and log bindings below look up entries in a tree that already holds the
            // default values.
            ConfigAssignDefaultValues(dn, ConfigGetDefaultValues());

            dnProxies = dn.childs["Proxies"];
            dnSites = dn.childs["Sites"];
            // Must be set before the refresh calls below, since each of them returns early while
            // connected is false.
            connected = true;

            // Service lookup errors undo the connection, so a host whose service cannot be queried
            // is treated as not connected.
            try {
                updateServiceStatus();
            } catch (Exception e) {
                setStatusError(e.Message);
                connected = false;
                return;
            }
            updateProxiesListView();
            updateSitesListView();
            updateGeneralBindings();
            updateFileVersionsList();
            setStatusOK("connected");
            updateLicenseInfo();

            IISLoadConfiguration();
        }

        /// <summary>
        /// configReallyChanged stays set once a real change is submitted; cdb_DataSubmittedEvent
        /// checks it so that later unchanged submissions do not disable Apply.
        /// </summary>
        private void ConfiguratorSetConfigChanged()
        {
            btApply.Enabled = true;
            configReallyChanged = true;
        }

        /// <summary>
        /// Runs after the binding object writes a control's value back. Besides updating Apply and
        /// the status, it keeps the list boxes in step with renamed nodes.
        /// </summary>
        private void cdb_DataSubmittedEvent(CBoundObject boundObject, bool dataChanged)
        {
            if (dataChanged) {
                ConfiguratorSetConfigChanged();
                setStatusOK("OK");
            } else {
                if (configReallyChanged == false) {
                    btApply.Enabled = false;
                }
                setStatusOK("");
            }

            // The name boxes are bound to the node itself, so a submitted name can change the list
            // entry. The list is rebuilt, which selects index 0, and then the item with the new
            // name is reselected. The proxy case matches the control by Name and the other two
            // match by reference.
            if (boundObject.boundControl.Name == "tbProxyName") {
                string name = tbProxyName.Text;
                updateProxiesListView();
                if (lbProxies.Items.Contains(name)) {
                    lbProxies.SelectedItem = name;
                }
            }
            if (boundObject.boundControl == tbSiteName) {
                string name = tbSiteName.Text;
                updateSitesListView();
                if (lbSites.Items.Contains(name)) {
                    lbSites.SelectedItem = name;
                }
            }
            if (boundObject.boundControl == tbLoginVariableName) {
                string name = tbLoginVariableName.Text;
                updateLoginVariablesListView();
                if (lbLoginVariables.Items.Contains(name)) {
                    lbLoginVariables.SelectedItem = name;
                }
            }
            // A new module name needs a different set of module controls, so the module
            // configuration is rebound, but only when the value really changed.
            if (dataChanged && boundObject.boundControl == cobSiteModuleName) {
                bindSiteModuleConfiguration();
            }
        }

        private void cdb_ValidationFailedEvent(CBoundObject boundObject, string ErrorText)
        {
            setStatusError(ErrorText);
        }

        /// <summary>
        /// Only the site proxies box is checked: each comma-separated name, trimmed, must appear in
        /// lbSiteProxies. Example: with proxies "a" and "b", "a, b" is valid and "a,x" fails with
        /// "Proxy x not found". Empty text splits to a single "" and is accepted. A trailing comma
        /// in "a," gives an empty name, which is rejected. If several names fail, errorText holds
        /// the last one.
        /// </summary>
        private bool cdb_ValidateDataEvent(CBoundObject boundObject, out string errorText)
        {
            bool valid = true;
            errorText = "";

            if (boundObject.boundControl == tbSiteProxies) {
                string[] sp;
                sp = tbSiteProxies.Text.Split(new char[] { ',' });
                if ((sp.Length != 1) || (sp[0] != "")) {
                    foreach (string proxy in sp) {
                        if (!lbSiteProxies.Items.Contains(proxy.Trim())) {
                            valid = false;
                            errorText = "Proxy " + proxy + " not found";
                        }
                    }
                }
            }
            return (valid);
        }

        /// <summary>
        /// Enables Apply on any edit and sets the enabled state of dependent controls, so that
        /// options which do not apply to the current choice are greyed out.
        /// </summary>
        private void cdb_ControlDataChangedEvent(CBoundObject boundObject)
        {
            btApply.Enabled = true;
            if ((boundObject.boundControl == cbLogProcessInformation) ||
                (boundObject.boundControl == cbLogLevel))
            {
                // Detail flags apply only at the debug level, matched by reference to
                // ckvpLogLevelDebug.
                gbLogDetailFlags.Enabled = ((cbLogLevel.SelectedItem == ckvpLogLevelDebug));
                tbLogProcessInformationIntervall.Enabled = cbLogProcessInformation.Checked;
            } else if ((boundObject.boundControl == cbGeneralEnableCompression))
            {
                cobGeneralCompressionLevel.Enabled = cbGeneralEnableCompression.Checked;
            }
            if ((boundObject.boundControl == cbSiteDisabled) ||
                (boundObject.boundControl == cobSiteLoginDetectTextURLEnabled) ||
                (boundObject.boundControl == cobSiteLoginDetectTextHeaderEnabled) ||
                (boundObject.boundControl == cobSiteLoginDetectTextContentEnabled) ||
                (boundObject.boundControl == cobSiteLogoutDetectTextURLEnabled) ||
                (boundObject.boundControl == cobSiteLogoutDetectTextHeaderEnabled) ||
                (boundObject.boundControl == cobSiteLogoutDetectTextContentEnabled) ||
                (boundObject.boundControl == cobLoginDataModifierURLEnabled) ||
                (boundObject.boundControl == cobLoginDataModifierHeaderEnabled) ||
                (boundObject.boundControl == cobLoginDataModifierContentEnabled))
            {
                // Any change to the site's disabled flag or to a login, logout or data-modifier
                // selector sends all site module controls through UpdateSiteModuleControls.
                UpdateSiteModuleControls();
            } else if (boundObject.boundControl == cobSiteContentTypesFilterType)
            {
                tbSiteContentTypesFilter.Enabled = (cobSiteContentTypesFilterType.SelectedItem != cobSiteContentTypesFilterTypeItemProcessAll);
            } else if (boundObject.boundControl == cbSiteConfigdstFlags0x800000_EnableSSL)
            {
                gbSiteConfigdstFlagsSSLOptions.Enabled = cbSiteConfigdstFlags0x800000_EnableSSL.Checked;
            } else if ((boundObject.boundControl == cbDataModifierHold) ||
                       (boundObject.boundControl == cobSiteConfigDataModifiersTriggerURLEnabled) ||
                       (boundObject.boundControl == cobSiteConfigDataModifiersTriggerHeaderEnabled) ||
                       (boundObject.boundControl == cobSiteConfigDataModifiersTriggerContentEnabled))
            {
                UpdateSiteModuleDataModifiersControls();
            } else if (boundObject.boundControl == cbLoginRequestMethod)
            {
                // Post data is editable only when the first request method in the combo is
                // selected.
                tbSiteConfigPostData.Enabled = (cbLoginRequestMethod.SelectedIndex == 0);
            }
            
        }

        /// <summary>
        /// While "hold" is checked, the trigger, expression and source controls are disabled. Each
        /// trigger text box is enabled whenever its selector is not at index 0, whatever the hold
        /// state.
        /// </summary>
        private void UpdateSiteModuleDataModifiersControls()
        {
            gbSiteConfigDataModifierTrigger.Enabled = !cbDataModifierHold.Checked;
            gbSiteConfigDataModifierExpression.Enabled = !cbDataModifierHold.Checked;
            cobSiteConfigDataModifiersSource.Enabled = !cbDataModifierHold.Checked;
            tbSiteConfigDataModifiersTriggerURL.Enabled = (cobSiteConfigDataModifiersTriggerURLEnabled.SelectedIndex != 0);
            tbSiteConfigDataModifiersTriggerHeader.Enabled = (cobSiteConfigDataModifiersTriggerHeaderEnabled.SelectedIndex != 0);
            tbSiteConfigDataModifiersTriggerContent.Enabled = (cobSiteConfigDataModifiersTriggerContentEnabled.SelectedIndex != 0);
        }

        /// <summary>
        /// Both proxy lists are cleared even when not connected. lbSiteProxies doubles as the set
        /// of valid names for cdb_ValidateDataEvent, so it has to match lbProxies.
        /// </summary>
        private void updateProxiesListView()
        {
            lbProxies.Items.Clear();
            lbSiteProxies.Items.Clear();


            if (!connected) {
                return;
            }

            // Releases the current proxy bindings before the rebuilt list triggers a new
            // selection.
            _deselectProxy();

            foreach (DataNode dn in dnProxies.childs.Values) {
                // Nodes marked _DELETE stay in the tree until saved but are hidden from the lists.
                if (dn.state != DataNode.State._DELETE) {
                    lbProxies.Items.Add(dn.getRdn());
                    lbSiteProxies.Items.Add(dn.getRdn());
                }
            }

            if (lbProxies.Items.Count > 0) {
                // Setting SelectedIndex raises lbProxies_SelectedIndexChanged, which binds the
                // first proxy's detail controls.
                lbProxies.SelectedIndex = 0;
                lbSiteProxies.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Precondition: dnSelectedSite must be set and have "Configuration" and "Variables"
        /// children. Nodes in the _DELETE or _TEMP state are not listed.
        /// </summary>
        private void updateLoginVariablesListView() 
        {
            lbLoginVariables.Items.Clear();
            if (!connected) {
                return;
            }
            _deselectLoginVariable();

            foreach (DataNode dn in dnSelectedSite.childs["Configuration"].childs["Variables"].childs.Values) {
                if ((dn.state != DataNode.State._DELETE) && (dn.state != DataNode.State._TEMP)) {
                    lbLoginVariables.Items.Add(dn.getRdn());
                }
            }
            if (lbLoginVariables.Items.Count > 0) {
                lbLoginVariables.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Same pattern as the proxy list. Selecting index 0 raises lbSites_SelectedIndexChanged,
        /// which binds that site's details and its module configuration.
        /// </summary>
        private void updateSitesListView()
        {
            lbSites.Items.Clear();
            if (!connected) {
                return;
            }
            _deselectSite();

            foreach (DataNode dn in dnSites.childs.Values) {
                if (dn.state != DataNode.State._DELETE) {
                    lbSites.Items.Add(dn.getRdn());
                }
            }
            if (lbSites.Items.Count > 0) {
                lbSites.SelectedIndex = 0;
            }
        }

        private void _deselectProxy()
        {
            // Each control is unbound before the next bind, so an edit in a detail box cannot land
            // on the previously selected proxy.
            cdb.unbind(tbProxyHost);
            cdb.unbind(tbProxyPort);
            cdb.unbind(tbProxyName);
            cdb.unbind(tbProxySyncPacketTTL);
            cdb.unbind(tbProxyTSLKeyFile);
            cdb.unbind(tbProxyTSLCertFile);
            cdb.unbind(tbProxyTSLCaFile);
            cdb.unbind(tbProxyTSLCaDir);
            cdb.unbind(tbProxyFilterUsername);
            cdb.unbind(cbProxyTrustOptions0x2);
            cdb.unbind(cbProxyTrustoptions0x100);
            cdb.unbind(cbTrustOptions);
            
            // The trust options items are added again on each selection, so they are cleared here
            // to stop them piling up.
            cbTrustOptions.Items.Clear();
            cbTrustOptions.Text = "";
        }
        private void _deselectSite()
        {
            cdb.unbind(tbSiteName);
            cdb.unbind(tbSiteHost);
            cdb.unbind(tbSiteUrl);
            cdb.unbind(cbSiteEnsureTopFrame);
            cdb.unbind(tbSiteModuleAlias);
            cdb.unbind(cobSiteModuleName);
            cobSiteModuleName.Items.Clear();
            cobSiteModuleName.Text = "";
            unbindSiteModuleConfiguration();
            // Cleared so that lbLoginVariables_SelectedIndexChanged returns early until another
            // site is bound.
            dnSelectedSite = null;
        }

        private void _deselectLoginVariable()
        {
            cdb.unbind(tbLoginVariableName);
            cdb.unbind(tbLoginVariableIndex);
            cdb.unbind(tbLoginVariableFlags);
            cdb.unbind(cobLoginVariableSource);
            cdb.unbind(tbLoginVariableExpression);
            cdb.unbind(tbLoginVariableFormatter);
        }

        private void setStatusError(string errorText)
        {
            lblStatus.Text = errorText;
            lblStatus.ForeColor = Color.Red;
        }

        private void setStatusOK(string okText)
        {
            lblStatus.Text = okText;
            lblStatus.ForeColor = Color.DarkGreen;
        }

        private void updateGeneralBindings()
        {
            // The combo holds key and value pairs for levels 1 to 9, so the numeric
            // CompressionLevel entry can select the pair with the matching value.
            cobGeneralCompressionLevel.Items.Clear();
            cobGeneralCompressionLevel.Items.Add(new CKeyValuePair("1 Fastest / Lowest", 1));
            cobGeneralCompressionLevel.Items.Add(new CKeyValuePair("2 Fast++", 2));
            cobGeneralCompressionLevel.Items.Add(new CKeyValuePair("3 Fast+", 3));
            cobGeneralCompressionLevel.Items.Add(new CKeyValuePair("4 Fast", 4));
            cobGeneralCompressionLevel.Items.Add(new CKeyValuePair("5 Medium / Medium", 5));
            cobGeneralCompressionLevel.Items.Add(new CKeyValuePair("6 Good (default)", 6));
            cobGeneralCompressionLevel.Items.Add(new CKeyValuePair("7 Good+", 7));
            cobGeneralCompressionLevel.Items.Add(new CKeyValuePair("8 Good++", 8));
            cobGeneralCompressionLevel.Items.Add(new CKeyValuePair("9 Slowest / Best", 9));
            cdb.bind(cobGeneralCompressionLevel, dn.getEntryByName("CompressionLevel"));
            cdb.bind(cbGeneralEnableCompression, dn.getEntryByName("EnableCompression"), 1);
            // Set right after binding so the level combo matches the loaded flag. Later edits
            // update it through cdb_ControlDataChangedEvent.
            cobGeneralCompressionLevel.Enabled = cbGeneralEnableCompression.Checked;
            cdb.bind(cbGeneralDisableHTTPKeepAlive, dn.getEntryByName("DisableHTTPKeepAlive"), 1);
            cdb.bind(cbGeneralUseSessionCookie, dn.getEntryByName("useSessionCookie"), 1);
            cdb.bind(tbGeneralCookieExpire, dn.getEntryByName("cookieExpire"));
            cdb.bind(tbGeneralCookiePath, dn.getEntryByName("cookiePath"));
            cdb.bind(tbGeneralCookieDomain, dn.getEntryByName("cookieDomain"));
            cdb.bind(tbinetMaxConnectionsPerServer, dn.getEntryByName("inetMaxConnectionsPerServer"));
            cdb.bind(tbinetMaxConnectionsPer_1_0_Server, dn.getEntryByName("inetMaxConnectionsPer_1_0_Server"));
            cdb.bind(tbinetConnectTimeout, dn.getEntryByName("inetConnectTimeout"));
            cdb.bind(tbinetSendTimeout, dn.getEntryByName("inetSendTimeout"));
            cdb.bind(tbinetReceiveTimeout, dn.getEntryByName("inetRecvTimeout"));
            cdb.bind(tbSmartcardUserAttribute, dn.getEntryByName("smartCardUserAttribute"));
            cdb.bind(tbLogoutURL, dn.getEntryByName("logoutURL"));

            updateLogBindings();
        }

        private void updateLogBindings()
        {
            // Level values are 0, 2, 3, 4 and 5; no pair carries 1. logLevel, logMask, the file
            // name, size, history and transaction entries are read from the "Log" child node,
            // while the process-information entries come from the root node.
            cbLogLevel.Items.Clear();
            cbLogLevel.Items.Add(new CKeyValuePair("Disabled", 0));
            cbLogLevel.Items.Add(new CKeyValuePair("Errors and Exceptions", 2));
            cbLogLevel.Items.Add(new CKeyValuePair("+ Warnings", 3));
            cbLogLevel.Items.Add(new CKeyValuePair("+ Informations", 4));
            cbLogLevel.Items.Add(ckvpLogLevelDebug);
            cdb.bind(cbLogLevel, dn.childs["Log"].getEntryByName("logLevel"));
            cdb.bind(cbLogProcessInformation, dn.getEntryByName("logProcessInformation"), 1);
            cdb.bind(tbLogProcessInformationIntervall, dn.getEntryByName("logProcessInformationInterval"));
            // This checkbox is bound to logMask with 0x4000, one of the numeric arguments passed
            // to these checkbox binds.
            cdb.bind(cbLogUrgencyConfigDump, dn.childs["Log"].getEntryByName("logMask"), 0x4000);
            gbLogDetailFlags.Enabled = (cbLogLevel.SelectedItem == ckvpLogLevelDebug);
            tbLogProcessInformationIntervall.Enabled = cbLogProcessInformation.Checked;
            cdb.bind(tbLogFilename, dn.childs["Log"].getEntryByName("logFileName"));
            cdb.bind(tbLogMaxLogfileSize, dn.childs["Log"].getEntryByName("maxLogFileSize"));
            cdb.bind(tbLogMaxLogfileHistory, dn.childs["Log"].getEntryByName("maxLogFileHistory"));
            cdb.bind(cbLogEnableLogTransactions, dn.childs["Log"].getEntryByName("enableLogTransactions"), 1);
        }

        private void updateEventList()
        {
            updateEventList(host);
        }


        /// <summary>
        /// Lists this executable and the gateway library from the connected directory, and compares
        /// each file's version with this executable's own FileVersion.
        /// </summary>
        private void updateFileVersionsList()
        {
            dgvFiles.Rows.Clear();
            if (!connected) {
                return;
            }
            Assembly a = Assembly.GetExecutingAssembly();

            string gatewayDir = getConnectedDirectory();

            string ourName = Path.GetFileName(a.Location);

            DirectoryInfo gatewayDI = new DirectoryInfo(gatewayDir);

            FileVersionInfo ourFvi = FileVersionInfo.GetVersionInfo(a.Location);

            string assemblyVersion = ourFvi.FileVersion.Replace(',', '.');

            // Keyed by relative path; the value holds the display name and whether to compare
            // versions. Both entries compare, so the plain "ok" branch is not reached with this
            // list.
            Dictionary<string, KeyValuePair<string, bool>> files = new Dictionary<string, KeyValuePair<string, bool>>();
            files.Add(ourName.ToLower(), new KeyValuePair<string, bool>(ourName, true));
            files.Add(@"isapi\DranolinWebGateway.dll", new KeyValuePair<string, bool>(@"isapi\DranolinWebGateway.dll", true));

            foreach (string f in files.Keys) {
                string fullname = gatewayDI.FullName + "\\" + f;
                if (File.Exists(fullname.ToLower())) {
                    FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(fullname);
                    FileInfo fi = new FileInfo(fullname);

                    // A missing or empty version is shown as "-.-.-.-", which never equals the
                    // executable's version and so reports "Version mismatch".
                    string version = (fvi.FileVersion == null) || (fvi.FileVersion == "") ? "-.-.-.-" : fvi.FileVersion.Replace(',', '.');
                    // Rows.Add returns the new row's index, which is used to fetch the row and
                    // fill its status cell.
                    DataGridViewRow dgvr = dgvFiles.Rows[dgvFiles.Rows.Add(files[f].Key, fi.Length, version, fi.LastWriteTime, "")];
                    if (files[f].Value) {
                        dgvr.Cells[4].Value = (version == assemblyVersion) ? "ok" : "Version mismatch";
                    } else {
                        dgvr.Cells[4].Value = "ok";
                    }
                } else {
                    dgvFiles.Rows.Add(files[f].Key, "---", "-.-.-.-", "", "Not Found");
                }
            }
        }

        /// <summary>
        /// Any error reading the key file is shown as text in the box instead of being thrown, so a
        /// missing file does not stop the connect.
        /// </summary>
        private void updateLicenseInfo()
        {
            if (!connected) {
                tbLicInfo.Text = "";
                return;
            }

            try {
                string gatewayDir = getConnectedDirectory();
                string file = gatewayDir + "\\key0802";
                tbLicInfo.Text = LicKey.getLicKeyInfoText(file);
            } catch (Exception e) {
                tbLicInfo.Text = e.Message;
            }
        }

        /// <summary>
        /// Timer tick that keeps the service state and buttons current while connected.
        /// </summary>
        private void tStatusUpdate_Tick(object sender, EventArgs e)
        {
            if (connected) {
                updateServiceStatus();
            }
        }

        /// <summary>
        /// Exceptions from the service queries propagate; _connect catches them and drops the
        /// connection.
        /// </summary>
        private void updateServiceStatus()
        {
            if (!connected) {
                lbServiceStatus.Text = "Not connected.";
                btStartService.Enabled = false;
                btStopService.Enabled = false;
                return;
            }

            ServiceControllerStatus sr = Services.getServiceStatus(host, ServiceName);
            lbServiceStatus.Text = sr.ToString().ToUpper();

            ServiceStartMode ssm = Services.getServiceStartMode(host, ServiceName);
            cbServiceStartMode.SelectedItem = ssm;

            // Start is offered only for a stopped service whose start mode is not Disabled, and
            // Stop only for a running one. Paused and pending states disable both.
            btStartService.Enabled = ((sr == ServiceControllerStatus.Stopped) && (ssm != ServiceStartMode.Disabled));
            btStopService.Enabled = (sr == ServiceControllerStatus.Running);
        }

        private void lbProxies_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!connected) {
                return;
            }
            // A null selection, for example after the list is cleared, becomes "" so the lookup
            // below gets a non-null key and simply finds nothing.
            string name = (string)lbProxies.SelectedItem;
            if (name == null) {
                name = "";
            }
            _deselectProxy();
            if (dnProxies.childs.ContainsKey(name)) {
                cdb.bind(tbProxyHost, dnProxies.childs[name].getEntryByName("syncProxy"));
                cdb.bind(tbProxyPort, dnProxies.childs[name].getEntryByName("proxyPort"));
                // Bound to the node itself rather than an attribute, which is what makes the proxy
                // name editable.
                cdb.bind(tbProxyName, dnProxies.childs[name]);
                cdb.bind(tbProxySyncPacketTTL, dnProxies.childs[name].getEntryByName("syncPacketTTL"));
                cdb.bind(tbProxyTSLKeyFile, dnProxies.childs[name].getEntryByName("tlsKeyFile"));
                cdb.bind(tbProxyTSLCertFile, dnProxies.childs[name].getEntryByName("tlsCertFile"));
                cdb.bind(tbProxyTSLCaFile, dnProxies.childs[name].getEntryByName("tlsCaFile"));
                cdb.bind(tbProxyTSLCaDir, dnProxies.childs[name].getEntryByName("tlsCaDir"));
                cdb.bind(tbProxyFilterUsername, dnProxies.childs[name].getEntryByName("filterUsername"));
                // trustOptionsClient is bound three times: to two checkboxes with 0x2 and 0x100,
                // and to the combo below. The combo's values 0, 2 and 2 + 256 = 258 are the same
                // numbers combined, so "OID+FQDN" covers both checkbox values.
                cdb.bind(cbProxyTrustOptions0x2, dnProxies.childs[name].getEntryByName("trustOptionsClient"), 0x2);
                cdb.bind(cbProxyTrustoptions0x100, dnProxies.childs[name].getEntryByName("trustOptionsClient"), 0x100);

                cbTrustOptions.Items.Add(new CKeyValuePair("simple", 0));
                cbTrustOptions.Items.Add(new CKeyValuePair("OID", 2));
                cbTrustOptions.Items.Add(new CKeyValuePair("OID+FQDN", 2 + 256));

                cdb.bind(cbTrustOptions, dnProxies.childs[name].getEntryByName("trustOptionsClient"));
            }
        }

        private void lbLoginVariables_SelectedIndexChanged(object sender, EventArgs e) 
        {
            if (!connected) {
                return;
            }
            string ListItem = (string)lbLoginVariables.SelectedItem;
            if (ListItem == null) {
                ListItem = "";
            }
            _deselectLoginVariable();
            if (dnSelectedSite == null) {
                return;
            }
            DataNode dnVariables = dnSelectedSite.childs["Configuration"].childs["Variables"];
            DataNode dn;
            if (dnVariables.childs.TryGetValue(ListItem, out dn)) {
                // Defaults from ConfigGetDefaultVariable are applied to the node before its
                // entries are looked up for binding.
                ConfigAssignDefaultValues(dn, ConfigGetDefaultVariable());
                cdb.bind(tbLoginVariableName, dn);
                cdb.bind(tbLoginVariableIndex, dn.getEntryByName("index"), true);
                cdb.bind(tbLoginVariableFlags, dn.getEntryByName("flags"), true);
                cobLoginVariableSource.Items.Clear();
                cobLoginVariableSource.Items.Add(new CKeyValuePair("URL", 0));
                cobLoginVariableSource.Items.Add(new CKeyValuePair("Header", 1));
                cobLoginVariableSource.Items.Add(new CKeyValuePair("Content", 2));
                cdb.bind(cobLoginVariableSource, dn.getEntryByName("source"));
                cdb.bind(tbLoginVariableExpression, dn.getEntryByName("expression"));
                cdb.bind(tbLoginVariableFormatter, dn.getEntryByName("formatter"));
            }

        }

        private void lbSites_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!connected) {
                return;
            }
            // Same null-to-empty mapping as the proxy handler. _deselectSite also clears
            // dnSelectedSite and the module combo before the new site is bound.
            string ListItem = (string)lbSites.SelectedItem;
            if (ListItem == null) {
                ListItem = "";
            }
            _deselectSite();
            if (dnSites.childs.ContainsKey(ListItem)) {
                // Site defaults are applied first, so the entries looked up below come from a
                // defaulted node.
                ConfigAssignDefaultValues(dnSites.childs[ListItem], ConfigGetDefaultSite());
                cdb.bind(tbSiteName, dnSites.childs[ListItem]);
                // Set here because bindSiteModuleConfiguration and the login variable methods read
                // the selected site through this field.
                dnSelectedSite = dnSites.childs[ListItem];
                cdb.bind(tbSiteHost, dnSites.childs[ListItem].getEntryByName("host"));
                cdb.bind(tbSiteUrl, dnSites.childs[ListItem].getEntryByName("url"));
                
                cdb.bind(tbSiteModuleAlias, dnSites.childs[ListItem].getEntryByName("moduleAlias"));
                // Each pair shows one text and stores a module identifier, and the bound
                // moduleName entry selects by that value.
                cobSiteModuleName.Items.Add(new CKeyValuePair("Sync Client", "SyncClient"));
                cobSiteModuleName.Items.Add(new CKeyValuePair("CookieSession", "CookieSession"));
                cobSiteModuleName.Items.Add(new CKeyValuePair("HTTPAuth", "HTTPAuth"));
                cobSiteModuleName.Items.Add(new CKeyValuePair("CitrixPNAgent", "CitrixPNAgent"));
                cdb.bind(cobSiteModuleName, dnSites.childs[ListItem].getEntryByName("moduleName"));
                cdb.bind(cbSiteDisabled, dnSites.childs[ListItem].getEntryByName("disabled"), 1);
                cdb.bind(cbSiteUseAccessControl, dnSites.childs[ListItem].getEntryByName("useAccessControl"), 1);
                // Runs last, once dnSelectedSite and the module name are bound, and is called
                // again from cdb_DataSubmittedEvent when the module name changes.
                bindSiteModuleConfiguration();
            }

        }
    }
}
