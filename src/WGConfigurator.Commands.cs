/*
 * Handles the configurator form's command buttons, license install, certificate path pickers and
 * context help, and after changes decides whether the configured Windows service on the connected
 * host should be stopped, started or restarted. OK and Apply both end in
 * handleServiceModeStartStopRestart, which reads the service's start mode and status fresh and
 * asks the user before acting. The suggestServiceRestart flag decides whether a running service is
 * offered a restart: Apply and a license install raise it, and only a successful start or restart
 * clears it. Most handlers do nothing unless connected is set. The pickers convert between
 * host-local paths kept in the text boxes and paths this machine can open, using transformToRemote
 * and transformToLocal. Help texts are keyed by control name and shown in tbHelp whenever a
 * control gains focus or is hovered.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Solbetec.ComtMC;
using Solbetec.Win32API;
using System.ServiceProcess;
using System.IO;
using Microsoft.Win32;
using Microsoft.Web.Administration;
using System.DirectoryServices;

namespace Solbetec.LDRConfigurator
{
    public partial class WGConfigurator : ConnectableForm
    {
        /// <summary>
        /// Writes the start mode to the service as soon as the selection changes, with no Apply
        /// step needed. Only an item whose runtime type is ServiceStartMode is sent, and an item of
        /// any other type in the list is ignored. While disconnected the handler returns at once,
        /// so a selection made then is never written.
        /// </summary>
        private void cbServiceStartMode_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!connected)
                return;
            if (cbServiceStartMode.SelectedItem.GetType() == typeof(ServiceStartMode))
                Services.setServiceStartMode(host, ServiceName, (ServiceStartMode)cbServiceStartMode.SelectedItem);
        }

        /// <summary>
        /// Closes the configurator after settling pending work. An enabled Apply button means there
        /// are unsaved changes, so the Apply handler runs, and that handler already calls
        /// handleServiceModeStartStopRestart. Otherwise the method is called directly. Either way
        /// the service prompt runs exactly once before the remote host is saved and the application
        /// exits.
        /// </summary>
        private void buttonOK_Click(object sender, EventArgs e)
        {
            if (btApply.Enabled)
                buttonApply_Click(sender, e);
            else
                handleServiceModeStartStopRestart();
            // Runs even when a service action failed, because the failure branches return from the
            // service method and not from this handler.
            saveRemoteHost();

            Application.Exit();
        }

        /// <summary>
        /// Brings the service's running state in line with its start mode, asking before each
        /// action. If the mode is Disabled and the service is neither stopped nor stopping, a stop
        /// is offered. If the mode is anything else and the service is Stopped or StopPending, a
        /// start is offered. In any other state (Running, StartPending, Paused and the like), a
        /// restart is offered, but only when suggestServiceRestart is set. Every failure shows a
        /// message box and returns, which leaves suggestServiceRestart unchanged, so the next OK or
        /// Apply asks again.
        /// </summary>
        private void handleServiceModeStartStopRestart()
        {
            if (!connected)
                return;
            // Both values are read on every call, so the prompt reflects the service at that
            // moment rather than when the form was loaded.
            ServiceStartMode ssmt = Services.getServiceStartMode(host, ServiceName);
            ServiceControllerStatus scst = Services.getServiceStatus(host, ServiceName);
            if (ssmt == ServiceStartMode.Disabled)
            {
                switch (scst)
                {
                    // A stopped or stopping service already matches the Disabled mode, so there is
                    // nothing to ask.
                    case ServiceControllerStatus.Stopped:
                    case ServiceControllerStatus.StopPending:
                        break;
                    default:
                        DialogResult dr = MessageBox.Show("The service start-mode is set to disabled but the service is running.\nShould the service \"IIS\" be stopped?",
                            Text + " - \"IIS\"", MessageBoxButtons.YesNo);
                        if (dr == DialogResult.Yes)
                        {
                            // DoEvents lets the closed message box repaint away before the
                            // blocking calls below, and the wait cursor then covers the stop.
                            Application.DoEvents();
                            Cursor = Cursors.WaitCursor;
                            try
                            {
                                Services.StopService(host, ServiceName);
                                // Waits in two stages. A short first wait reports failure by
                                // returning false instead of throwing. If the service is not yet
                                // stopped, pending messages are pumped once and the wait cursor is
                                // reapplied. Then a longer wait runs, and it throws
                                // TimeoutException. The longer wait also runs after a successful
                                // first one.
                                if (!Services.WaitForServiceStatusWOE(host, ServiceName, ServiceControllerStatus.Stopped, 2))
                                {
                                    Application.DoEvents();
                                    Cursor = Cursors.WaitCursor;
                                }
                                Services.WaitForServiceStatus(host, ServiceName, ServiceControllerStatus.Stopped, 58);
                            }
                            catch (System.ServiceProcess.TimeoutException)
                            {
                                // A timeout ends the method here, and the finally block still
                                // restores the default cursor.
                                MessageBox.Show("WaitForServiceStatus(Stopped) for the service \"IIS\" timed out.");
                                return;
                            }
                            catch (Exception exc)
                            {
                                // Every other exception is shown with its message and also ends
                                // the method before the cursor reset in finally.
                                MessageBox.Show("An exception occured while trying to stop the service \"IIS\"."
                                    + Environment.NewLine + exc.Message);
                                return;
                            }
                            finally
                            {
                                Cursor = Cursors.Default;
                            }
                        }
                        break;
                }
            }
            else
            {
                // Any start mode other than Disabled is treated as wanting the service up.
                switch (scst)
                {
                    // StopPending is treated like Stopped, so a service that is still stopping is
                    // offered a start. The start request then waits for the stop to finish.
                    case ServiceControllerStatus.Stopped:
                    case ServiceControllerStatus.StopPending:
                        DialogResult dr = MessageBox.Show("Should the service \"IIS\" be started?",
                            Text + " - \"IIS\"", MessageBoxButtons.YesNo);
                        if (dr == DialogResult.Yes)
                        {
                            Application.DoEvents();
                            Cursor = Cursors.WaitCursor;
                            try
                            {
                                // A stop that is still in progress is waited out first with the
                                // non-throwing wait. Its result is ignored, so if the stop has not
                                // finished, the failure surfaces from StartService or the waits
                                // after it and lands in the catch blocks below.
                                if (scst == ServiceControllerStatus.StopPending)
                                    Services.WaitForServiceStatusWOE(host, ServiceName, ServiceControllerStatus.Stopped, 60);
                                Services.StartService(host, ServiceName);
                                if (!Services.WaitForServiceStatusWOE(host, ServiceName, ServiceControllerStatus.Running, 2))
                                {
                                    Application.DoEvents();
                                    Cursor = Cursors.WaitCursor;
                                }
                                Services.WaitForServiceStatus(host, ServiceName, ServiceControllerStatus.Running, 28);
                            }
                            catch (System.ServiceProcess.TimeoutException)
                            {
                                MessageBox.Show("WaitForServiceStatus(Running) for the service \"IIS\" timed out.");
                                return;
                            }
                            catch (Exception exc)
                            {
                                MessageBox.Show("An exception occured while trying to start the service \"IIS\"."
                                    + Environment.NewLine + exc.Message);
                                return;
                            }
                            finally
                            {
                                Cursor = Cursors.Default;
                            }
                            // Cleared only after the start succeeded. A declined prompt or a
                            // failure keeps any pending restart suggestion.
                            suggestServiceRestart = false;
                        }
                        break;
                    default:
                        // A running or transitioning service is left alone unless Apply or a
                        // license install raised suggestServiceRestart since the last successful
                        // start or restart.
                        if (suggestServiceRestart)
                        {
                            DialogResult dr2 = MessageBox.Show("Should the service \"IIS\" be restarted?",
                                Text + " - \"IIS\"", MessageBoxButtons.YesNo);
                            if (dr2 == DialogResult.Yes)
                            {
                                Application.DoEvents();
                                Cursor = Cursors.WaitCursor;
                                try
                                {
                                    // A restart is a stop followed by a start, each with the same
                                    // two-stage wait. If the stop fails, the method returns before
                                    // any start is attempted, so the service may be left stopped,
                                    // which is why these messages tell the user to act manually.
                                    Services.StopService(host, ServiceName);
                                    if (!Services.WaitForServiceStatusWOE(host, ServiceName, ServiceControllerStatus.Stopped, 2))
                                    {
                                        Application.DoEvents();
                                        Cursor = Cursors.WaitCursor;
                                    }
                                    Services.WaitForServiceStatus(host, ServiceName, ServiceControllerStatus.Stopped, 58);
                                }
                                catch (System.ServiceProcess.TimeoutException)
                                {
                                    MessageBox.Show("WaitForServiceStatus(Stopped) for the service \"IIS\" timed out. The \"IIS\" service has to be started manually!!");
                                    return;
                                }
                                catch (Exception exc)
                                {
                                    MessageBox.Show("An exception occured while trying to stop the service \"IIS\". The \"IIS\" service has to be restarted manually!!"
                                        + Environment.NewLine + exc.Message);
                                    return;
                                }
                                finally
                                {
                                    Cursor = Cursors.Default;
                                }
                                // The finally block above reset the cursor to the default, so it
                                // is set again for the start phase.
                                Cursor = Cursors.WaitCursor;
                                try
                                {
                                    Services.StartService(host, ServiceName);
                                    if (!Services.WaitForServiceStatusWOE(host, ServiceName, ServiceControllerStatus.Running, 2))
                                    {
                                        Application.DoEvents();
                                        Cursor = Cursors.WaitCursor;
                                    }
                                    Services.WaitForServiceStatus(host, ServiceName, ServiceControllerStatus.Running, 28);
                                }
                                catch (System.ServiceProcess.TimeoutException)
                                {
                                    MessageBox.Show("WaitForServiceStatus(Running) for the service \"IIS\" timed out.");
                                    return;
                                }
                                catch (Exception exc)
                                {
                                    MessageBox.Show("An exception occured while trying to start the service \"IIS\"."
                                        + Environment.NewLine + exc.Message);
                                    return;
                                }
                                finally
                                {
                                    Cursor = Cursors.Default;
                                }
                                // Reached only when both the stop and the start succeeded.
                                suggestServiceRestart = false;
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Exits without asking when Apply is disabled, meaning nothing is pending; otherwise it
        /// exits only after the user confirms. Unlike OK, it never runs the service prompt, and it
        /// does not call the Apply handler. The remote host is saved on either exit path.
        /// </summary>
        private void buttonCancel_Click(object sender, EventArgs e)
        {
            if (!btApply.Enabled || DialogResult.Yes == MessageBox.Show("Do you really want to discard the chances?", this.Text, MessageBoxButtons.YesNo))
            {
                saveRemoteHost();
                Application.Exit();
            }
        }

        /// <summary>
        /// Commits the edited configuration through dpr.update, then flags that a restart should be
        /// offered, disables Apply and clears configReallyChanged. The flags are set before
        /// handleServiceModeStartStopRestart runs, so a running service is offered a restart right
        /// away. The disabled Apply button also tells OK and Cancel that nothing is pending.
        /// </summary>
        private void buttonApply_Click(object sender, EventArgs e)
        {
            dpr.update(this.dn, true);
            suggestServiceRestart = true;
            btApply.Enabled = false;
            configReallyChanged = false;
            handleServiceModeStartStopRestart();
        }

        #region license and ordering information
        /// <summary>
        /// Shows the ordering information form modally, owned by this form. No connection is
        /// required.
        /// </summary>
        private void btnOrderLicense_Click(object sender, EventArgs e)
        {
            frmOrderingInformation frmOI = new frmOrderingInformation();
            frmOI.ShowDialog(this);
        }

        /// <summary>
        /// Installs a license key file chosen by the user into the connected directory. The file's
        /// info text is shown in a preview form first, and nothing is copied unless that form
        /// returns OK. After a copy, suggestServiceRestart and configReallyChanged are raised and
        /// ConfiguratorSetConfigChanged is called, so the next OK or Apply offers a restart.
        /// updateLicenseInfo runs after a copy, after a failure and after a cancelled preview. It
        /// does not run when the file dialog is cancelled or when the key is already in place.
        /// </summary>
        private void btnLoadLicense_Click(object sender, EventArgs e)
        {
            if (connected == false)
                return;
            // The filter and the default name both accept only the exact file name key0802, which
            // is also the name used for the copy below.
            openFileDialog1.Filter = "Solbetec WebGateway 2008 License File|key0802";
            openFileDialog1.FileName = "key0802";
            if (openFileDialog1.ShowDialog(this) == DialogResult.OK)
            {
                LicenseKeyPreviewForm lkpf = new LicenseKeyPreviewForm();
                // The info text is read from the chosen file before anything is copied, so the
                // preview shows the new key rather than the installed one.
                lkpf.LicenceText = LicKey.getLicKeyInfoText(openFileDialog1.FileName);
                if (lkpf.ShowDialog() == DialogResult.OK)
                {
                    try
                    {
                        // The destination is the connected directory plus the fixed file name,
                        // whatever the chosen file was called.
                        string dir = getConnectedDirectory();
                        string savedTo = dir + "\\key0802";
                        // The comparison ignores case, matching Windows path rules, so choosing
                        // the already installed file is caught before File.Copy would copy a file
                        // onto itself. This return also skips updateLicenseInfo.
                        if (0 == String.Compare(savedTo, openFileDialog1.FileName, true))
                        {
                            setStatusError("License key already installed.");
                            return;
                        }
                        // Overwrites any key already at the destination.
                        File.Copy(openFileDialog1.FileName, savedTo, true);
                        // The status and flags are set only after the copy returns, so a failed
                        // copy marks nothing as changed.
                        setStatusOK("New license key installed.");
                        suggestServiceRestart = true;
                        configReallyChanged = true;
                        ConfiguratorSetConfigChanged();
                    }
                    catch (FileNotFoundException)
                    {
                        setStatusError("File not found.");
                    }
                    catch (UnauthorizedAccessException)
                    {
                        setStatusError("Access violation.");
                    }
                    catch
                    {
                        // Any other exception gets a generic status message. Every failure leaves
                        // the restart flags untouched.
                        setStatusError("Error installing new licence key.");
                    }
                }
                else
                {
                    setStatusOK("Canceled");
                }
                updateLicenseInfo();
            }
        }
        #endregion

        #region fileman
        /// <summary>
        /// Lets the user browse for the CA file on the connected host. The text box holds the path
        /// as the host sees it. transformToRemote turns that path into one this machine can open
        /// for the dialog. transformToLocal turns the choice back with relative paths not allowed,
        /// so the box always receives a full path. openFileDialog2 is shared with the certificate
        /// and key pickers, so the title and filter are set on every call.
        /// </summary>
        private void btnOpenCAfile_Click(object sender, EventArgs e)
        {
            if (!connected)
                return;
            openFileDialog2.FileName = this.transformToRemote(tbProxyTSLCaFile.Text);
            openFileDialog2.Title = Text+" : TSLCaFile";
            openFileDialog2.Filter = "Certificate Files (*.cer,*.pem)|*.cer;*.pem|All Files (*.*)|*.*";
            if (openFileDialog2.ShowDialog() == DialogResult.OK)
            {
                tbProxyTSLCaFile.Text = this.transformToLocal(openFileDialog2.FileName, false);
                // Moving focus to the box fires its Enter handler, which shows that box's help
                // text in tbHelp.
                tbProxyTSLCaFile.Focus();
            }
        }

        /// <summary>
        /// Uses the same round trip as the CA file picker, but for a directory through
        /// folderBrowserDialog1.
        /// </summary>
        private void btnOpenCADir_Click(object sender, EventArgs e)
        {
            if (!connected)
                return;
            folderBrowserDialog1.SelectedPath = this.transformToRemote(tbProxyTSLCaDir.Text);
            folderBrowserDialog1.Description = Text + " : CaDir";
            if (folderBrowserDialog1.ShowDialog() == DialogResult.OK)
            {
                tbProxyTSLCaDir.Text = this.transformToLocal(folderBrowserDialog1.SelectedPath, false);
                tbProxyTSLCaDir.Focus();
            }
        }

        /// <summary>
        /// Uses the same pattern as the CA file picker, for the certificate file.
        /// </summary>
        private void btnOpenCerFile_Click(object sender, EventArgs e)
        {
            if (!connected)
                return;
            openFileDialog2.FileName = this.transformToRemote(tbProxyTSLCertFile.Text);
            openFileDialog2.Title = Text + " : TSLCertificateFile";
            openFileDialog2.Filter = "Certificate Files (*.cer,*.pem)|*.cer;*.pem|All Files (*.*)|*.*";
            if (openFileDialog2.ShowDialog() == DialogResult.OK)
            {
                tbProxyTSLCertFile.Text = this.transformToLocal(openFileDialog2.FileName, false);
                tbProxyTSLCertFile.Focus();
            }
        }

        /// <summary>
        /// Uses the same pattern for the private key. Here the filter admits .cer as well as .key
        /// and .pem.
        /// </summary>
        private void btnOpenCerKey_Click(object sender, EventArgs e)
        {
            if (!connected)
                return;
            openFileDialog2.FileName = this.transformToRemote(tbProxyTSLKeyFile.Text);
            openFileDialog2.Title = Text + " : TSLCertificateKeyFile";
            openFileDialog2.Filter = "Certificate Key (*.key,*.pem,*.cer)|*.key;*.pem;*.cer|All Files (*.*)|*.*";
            if (openFileDialog2.ShowDialog() == DialogResult.OK)
            {
                tbProxyTSLKeyFile.Text = this.transformToLocal(openFileDialog2.FileName, false);
                tbProxyTSLKeyFile.Focus();
            }
        }

        /// <summary>
        /// Opens the configured log file in Notepad, using the same path conversion as the pickers.
        /// There is no connected check, and any exception from starting the process is swallowed
        /// without a message.
        /// </summary>
        private void btLogOpenLogFile_Click(object sender, EventArgs e)
        {            
            try
            {
                System.Diagnostics.Process.Start("notepad.exe", transformToRemote(tbLogFilename.Text));
            }
            catch (Exception) { }
        }
        #endregion

        #region variables
        /// <summary>
        /// Enter in the virtual directory box acts like the Add button. Handled is set so the
        /// control does not process the key any further.
        /// </summary>
        private void tbIISWebGatewayVirtualDir_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                btnIISVirtualDirAdd_Click(sender, new EventArgs());
                e.Handled = true;
            }
        }

        /// <summary>
        /// Marking Return as an input key makes the text box receive it in KeyDown instead of the
        /// form treating it as a dialog key, for example to trigger an accept button. Without this,
        /// the KeyDown handler above might never see Return.
        /// </summary>
        private void tbIISWebGatewayVirtualDir_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                e.IsInputKey = true;
            }
        }

        #endregion

        #region log-level settings
        private void cbLogProcessInformation_CheckedChanged(object sender, EventArgs e)
        {
        }
        #endregion

        #region login-variables
        /// <summary>
        /// Opens the regular-expression flags help window without blocking, and each click creates
        /// a new window.
        /// </summary>
        private void btLoginVariablesFlagsHelp_Click(object sender, EventArgs e)
        {
            regexpFlagsHelp lvf = new regexpFlagsHelp();
            lvf.Show();
        }

        /// <summary>
        /// Fills helpTexts with the text shown in tbHelp for each control. The keys are control
        /// Name values, so a key must match a designer name exactly or its text never appears.
        /// Several controls share identical texts so that related fields show the same help. A
        /// control with no entry leaves whatever text was shown before. helpTextsLoaded keeps
        /// InitializeEnterFocusEvents from loading the texts again.
        /// </summary>
        private void LoadHelpTexts()
        {
            helpTexts.Add("tbinetReceiveTimeout", "Defines the timeout in ms for outgoing (forwarded) requests.\r\nA value of 0 uses System default which cen be pretty height.\r\nValues of about 30000 (30 seconds) are recommended.");
            helpTexts.Add("tbinetSendTimeout", "Defines the timeout in ms for outgoing (forwarded) requests.\r\nA value of 0 uses System default which cen be pretty height.\r\nValues of about 30000 (30 seconds) are recommended.");
            helpTexts.Add("tbinetConnectTimeout", "Defines the timeout in ms for outgoing (forwarded) requests.\r\nA value of 0 uses System default which cen be pretty height.\r\nValues of about 30000 (30 seconds) are recommended.");
            helpTexts.Add("tbinetMaxConnectionsPer_1_0_Server", "Defines how many outgoing connections are allowed at once per HTTP 1.1 or HTTP 1.0 server.\r\nThis doesn't influence any incoming requests but only forwarding requests.\r\nA value of 0 ignores this setting, meaning that the Operating System Default is used.");
            helpTexts.Add("tbinetMaxConnectionsPerServer", "Defines how many outgoing connections are allowed at once per HTTP 1.1 or HTTP 1.0 server.\r\nThis doesn't influence any incoming requests but only forwarding requests.\r\nA value of 0 ignores this setting, meaning that the Operating System Default is used.");
            helpTexts.Add("cbGeneralDisableHTTPKeepAlive", "This parameter forces HTTP-KeepAlive to be disabled for the areas of IIS for which 'Solbetec Web Gateway 2008' is active.");
            helpTexts.Add("cbGeneralEnableCompression", "Enables gzip HTTP compression for all content sent by 'Solbetec Web Gateway 2008'.\r\nThis also affects forwarded content.");
            helpTexts.Add("cobGeneralCompressionLevel", "The compression level to be used.\r\nTests have shown that 6 offers the best \"compression/computing time\"-ratio, thus is recommended.");
            helpTexts.Add("tbProxyFilterUsername", "This Parameter defines filter criteria which specify the initial of the usernames which has to be synchronised over this proxy server.\r\nTo define multible entries they have to be separated by a comma \",\".\r\n\r\nIf you leave this field empty, all user names match for this proxy.\r\nDefault Value: <empty>");
            helpTexts.Add("tbProxyName", "Name of the Proxy Server Entry.");
            helpTexts.Add("tbProxyPort", "Port of the Proxy Server. Default is 2003.");
            helpTexts.Add("tbProxyHost", "The host name or IP-address of the Proxy Server.");
            helpTexts.Add("tbProxySyncPacketTTL", "TTL of the Sync Packet in seconds.");
            helpTexts.Add("cbTrustOptions", "Trust Options according to the WebGateway-Proxy communication\r\n Definition of requirements for a position of trust between the LDAP Directory Replicator and the SignOn Proxy\r\n\r\nAlways: The Proxy Certificate has to be trusted by the RootCA.\r\nCertificate OIDs: The OIDs of the Proxy has to fit the Proxy-OIDs\r\nCertificate FQDN: The FQDN of the Proxy has to match with the FQDN of the Certificate.\r\n");
            helpTexts.Add("cbProxyTrustoptions0x100", "Trust Options according to the WebGateway-Proxy communication\r\n Definition of requirements for a position of trust between the LDAP Directory Replicator and the SignOn Proxy\r\n\r\nAlways: The Proxy Certificate has to be trusted by the RootCA.\r\nCertificate OIDs: The OIDs of the Proxy has to fit the Proxy-OIDs\r\nCertificate FQDN: The FQDN of the Proxy has to match with the FQDN of the Certificate.\r\n");
            helpTexts.Add("cbProxyTrustOptions0x2", "Trust Options according to the WebGateway-Proxy communication\r\n Definition of requirements for a position of trust between the LDAP Directory Replicator and the SignOn Proxy\r\n\r\nAlways: The Proxy Certificate has to be trusted by the RootCA.\r\nCertificate OIDs: The OIDs of the Proxy has to fit the Proxy-OIDs\r\nCertificate FQDN: The FQDN of the Proxy has to match with the FQDN of the Certificate.\r\n");
            helpTexts.Add("lbProxies", "List of configured SignOn Proxy servers.");
            helpTexts.Add("tabPageProxies", "Configuration of the Proxy servers.\r\nMultiple Proxy Servers can be defined. A site can have multiple Proxy servers assigned.\r\nIf a site has more than one Proxy Server assigned, \"Filter Username\" has to be used for Proxy-selection.");
            helpTexts.Add("tbSiteModuleAlias", "The \"Module Alias\" defines a virtual alias for the ISAPI-DLL functionality. (For example 'WebSyncClient')\r\nIf this value is empty, no alias will be available.\r\n\r\nTo access the DLL, you can either navigate to a defined Virtual Directory including the name of the DLL, for example: http://gateway.example/WebGateway/ComtWebGateway.dll or by using the defined alias instead of the name of the DLL.");
            helpTexts.Add("tbSiteUrl", "Defines the part of the URL after the hostname, which usually begins with a '/', for this site to match.\r\nThe match is evaluated with a 'BeginsWith'-expression.\r\nIf this field is empty, all sub-parts will match for this site. If the \"matching host\" is left empty, this value must be set. (can be \"/\" for \"all\")\r\nFor a site to be active, it also has to be enabled in the IIS Configuration.");
            helpTexts.Add("tbSiteHost", "Defines the host-part (of the HTTP-request) for this site to match.\r\nIf this field is empty, all hostnames will match for this site.\r\nFor a site to be active, it also has to be enabled in the IIS Configuration.");
            helpTexts.Add("cobSiteModuleName", "The 'ModuleName' indicates which module should be used for a configured site.");
            helpTexts.Add("tbSiteName", "Defines the name of the site.");
            helpTexts.Add("lbSiteProxies", "Defines one or more Proxy servers which will be used for this site.\r\nIf more than one Proxy server is defined, the first Proxy with a matching 'FilterUsername' will be used.");
            helpTexts.Add("tbSiteProxies", "Defines one or more Proxy servers which will be used for this site.\r\nIf more than one Proxy server is defined, the first Proxy with a matching 'FilterUsername' will be used.");
            helpTexts.Add("cbSiteEnsureTopFrame", "Ensures that the WebGateway Logon Screen doesn't get loaded into a frameset.");
            helpTexts.Add("tbSiteDstHost", "The host name of the HTTP-server to which all requests will be forwarded.");
            helpTexts.Add("tbSiteDstPort", "The port of the HTTP-server to which all requests will be forwarded.");
            helpTexts.Add("lbSites", "List of configured sites.");
            helpTexts.Add("tabPageSites", "Configuration of the sites.\r\nA site defines the configuration for a specific matching host/URL part.");
            helpTexts.Add("btIISVirtualDirDelete", "Deletes the selected Solbetec Web Gateway 2008-Virtual Directory.");
            helpTexts.Add("tbIISWebGatewayVirtualDir", "Defines the name of the Virtual Directory to add.");
            helpTexts.Add("btIISVirtualDirAdd", "Adds a new Virtual Directory, with the Solbetec Web Gateway 2008-module enabled, to the selected site.");
            helpTexts.Add("cbIISEnableForRoot", "Enables the Solbetec Web Gateway 2008-module for the whole site. All requests will be handled by the Web Gateway.\r\nIf this option is set, all requests will be forwarded. This option only makes sense in combination with a \"Forward\" or \"CAisd\" configuration.");
            helpTexts.Add("cbIISEnableModule", "Adds or removes the Solbetec WebGateway 2008 Module Extension from the IIS Web Services Extension list.\r\nIt must be enabled for any functionality.");
            helpTexts.Add("tbLogProcessInformationIntervall", "Enables logging of additional Process Informations after each X request.\r\nThe Intervall defines after how many Requests the Process Information should be logged. An Intervall of 0 will never be triggered.");
            helpTexts.Add("cbLogProcessInformation", "Enables logging of additional Process Informations after each X request.\r\nThe Intervall defines after how many Requests the Process Information should be logged. An Intervall of 0 will never be triggered.");
            helpTexts.Add("cbLogEnableLogTransactions", "If the 'log transactions' functionality is enabled, the configured log level will be used in general, but if an error occurs, the current action will be logged with 'debug' level.\r\nThis helps keeping the log level compact, yet gives full information if errors occur.");
            helpTexts.Add("tbLogMaxLogfileHistory", "Defines the amount of logfiles to be rotated.");
            helpTexts.Add("cbLogLevel", "The verbosity level for logging.");
            helpTexts.Add("tbLogFilename", "The filename for the logfile.");
            helpTexts.Add("tbLogMaxLogfileSize", "Defines the size at which the logfile should be rotated.\r\nDefault: 26214400 (25 MB)");
            helpTexts.Add("tabPageLogging", "Logging related configuration.");
            helpTexts.Add("cbServiceStartMode", "Used to change the start mode of the service.");
            helpTexts.Add("btSiteAdd", "Add a new site.");
            helpTexts.Add("btSiteDelete", "Delete the selected site.");
            helpTexts.Add("cbSiteDisabled", "Disable the side temporarly.\r\n\r\nThe site will be inactive but the configuration is kept.");
            helpTexts.Add("tbSiteConfigLoginHeader", "Header displayed on the Solbetec login form.\r\n\r\n%SITENAME% will be replaced by the name of the current site.");
            helpTexts.Add("cbSiteConfigHideDomainInput", "Hide the domain input field of the Solbetec login form.");
            helpTexts.Add("cbSiteConfigSupportDecompression", "Wheter compressed content from the target host should be decompressed.\r\n\r\nIf the content is compressed and decompression is disabled, login and logout detect content won't work.");
            helpTexts.Add("tbSiteLogoutRedirectURL", "URL to redirect to when a logout is detected.");
            helpTexts.Add("tbSiteLogoutCookies", "Cookies to set/unset when a logout is detected.");
            helpTexts.Add("gbSiteLogoutDetect", "Logout Detection\r\nAll enabled parts have to contain the respective string in order to trigger a 'Logout'.\r\ne.g.:\r\nURL: logout.php\r\nHeader: SetCookie: session=\"invalid\"\r\nContent: You have been logged out.");
            helpTexts.Add("gbSiteLoginDetect", "Login Detection (When to login)\r\nAll enabled parts have to contain the respective string in order to trigger a 'Login'.\r\ne.g.:\r\nURL: login.php\r\nHeader: SetCookie: session\r\nContent: <form name=\"login\"");
            helpTexts.Add("tbSiteConfigLoginURL", "The target login URL.\r\nThis is the target location which performs the login. \r\nVariables will be replaced by the following values:\r\n%USERNAME% to the username, %USERNAME_LC% by the username in lower case, %USERNAME_UC% by the username in upper case.\r\n%PASSWORD% by the user password. And all other defined \"Login Variables\"\r\ne.g.: login.php?user=%USERNAME_UC%&pass=%PASSWORD%");
            helpTexts.Add("tbSiteConfigPostData", "The post data submited to the \"Login URL\":\r\nVariables will be replaced by the following values:\r\n%USERNAME% to the username, %USERNAME_LC% by the username in lower case, %USERNAME_UC% by the username in upper case.\r\n%PASSWORD% by the user password (%PASSWORDHASH%  for the typo3 module). And all other defined \"Login Variables\"\r\nAdditional values can also be submitted.\r\ne.g.: username=%USERNAME%,password=%PASSWORD%,language=EN,theme=classic");
            helpTexts.Add("tbSmartcardUserAttribute", "Defines which part of the certificate subject-DN maps to the LDAP username.\r\nUse \"UPN\" to use the username part of the UPN as username.");
            helpTexts.Add("tbLogoutURL", "Defines the global logout redirection URL.\r\n\r\nThe user will be redirected to this URL after invoking the WebGateway ?LOGOUT function.");
            helpTexts.Add("tbGeneralCookieExpire", "Defines for how long the Solbetec WebGateway cookie should be kept.");
            helpTexts.Add("cbGeneralUseSessionCookie", "Use session-bound rather than time-bound cookies.\r\nThis is strongly recommended.\r\n\r\nFor SmartCard logon, this has to be enabled.");
            helpTexts.Add("tbGeneralCookiePath", "The path part of the cookie.");
            helpTexts.Add("tbGeneralCookieDomain", "The domain part of the cookie.\r\nIf empty the hostname is used, %DOMAIN% can be used for the actual domain.");
            helpTexts.Add("tbProxyTSLCaFile", "Absolute path to the CA certificate to use.");
            helpTexts.Add("tbProxyTSLCaDir", "Absolute path to a directory with multiple CA certificates to use.");
            helpTexts.Add("tbProxyTSLCertFile", "Absolute path to the certificate to use.");
            helpTexts.Add("tbProxyTSLKeyFile", "Absolute path to the private key to use.");
            helpTexts.Add("cbLogUrgencyConfigDump", "Dump all config values on startup to the logfile.");
            // These empty entries mean that entering the tab, group box or status area clears the
            // help box instead of keeping stale text.
            helpTexts.Add("tabPageAbout", "");
            helpTexts.Add("tabPageLicensing", "");
            helpTexts.Add("gbStatus", "");
            helpTexts.Add("btStopService", "Stop the IIS.");
            helpTexts.Add("btStartService", "Start the IIS.");
            helpTexts.Add("cbSiteConfigdstFlags0x800000_EnableSSL", "Enables SSL communication with the server.\r\nThis is equivalent to using \"HTTPS://\".\r\nThis must be set if the server expects https connections on the specified port and must not be set if the server expects http connections.");
            helpTexts.Add("cbSiteConfigdstFlags0x02000_IgnoreCertDate", "Ignores the validity period of the server certificate.");
            helpTexts.Add("cbSiteConfigdstFlags0x01000_IgnoreCertDN", "Ignores the DN of the server certificate.\r\nOtherwise the DN of the certificate must match the specified \"destination host\".");
            helpTexts.Add("cbSiteConfigdstSecurityFlags0x00080_IgnoreRevocation", "Ignores revocation problems of the destination server certificate.");
            helpTexts.Add("cbSiteConfigdstSecurityFlags0x00100_IgnoreUnknownCA", "Ignores unknown certificate authority problems of the destination server certificate.");
            helpTexts.Add("cbSiteConfigdstSecurityFlags0x00200_IgnoreWrongUsage", "Ignores incorrect usage problems of the destination server certificate.");
            helpTexts.Add("cbSiteUseAccessControl", "If this option is enabled, only users who have this Site (site entry name) in the list of their allowed applications, are allowed to access this site.\r\n\r\nThe list is built by the SignOn Proxy by fetching the multivalue LDAP-Attribute ComtWGApplicationName of the LDAP-userobject and its groups.");
            helpTexts.Add("tbLoginVariableIndex", "If the regular expression returns more than one match, this index defines which match to use. \r\nUse 0xFFFFFFFF to export all matches as variables. The results have to be in the form \"varname=varvalue\" for this.");
            helpTexts.Add("tpSiteTargetLoginVariables", "Login Variables are used to extract parts of the login page and saves it in variables which can be used for the login request.");
            helpTexts.Add("tbLoginVariableName", "This parameter specifies the resulting name of the variable.\r\nTo use the variable in the login request use \"%variablename%\" (without quotes) and replace 'variablename' by the name of the variable.");
            helpTexts.Add("cobLoginVariableSource", "Specifies which part of the login page contains the information to be extracted.\r\nIt can be the URL, the HTTP header, or the webpage content.");
            helpTexts.Add("tbLoginVariableExpression", "Specifies a regular expression search to find the value.");
            helpTexts.Add("tbLoginVariableFormatter", "Specifies a regular expression replace string which leads to the resulting value of the variable.");
            helpTexts.Add("tpSiteDataModifiers", "Data Modifies offer the possibility to modify HTTP headers or web page contents.");
            helpTexts.Add("dnelDataModifiers", "Data Modifies offer the possibility to modify HTTP headers or web page contents.");
            helpTexts.Add("tbSiteConfigDataModifiersName", "Specifies a name for this entry in the list.");
            helpTexts.Add("cbDataModifierHold", "This option disables the Data Modifier temporarly.");
            helpTexts.Add("gbSiteConfigDataModifierTrigger", "Trigger (When to modify the data)\r\nAll enabled parts have to match the respective string in order to trigger this Data Modifier'.\r\ne.g.:\r\nURL: login.php\r\nHeader: SetCookie: session\r\nContent: <form name=\"login\"");
            helpTexts.Add("cobSiteConfigDataModifiersSource", "Specifies whether the HTTP header or the page content has to be affected.");
            helpTexts.Add("groupBox2", "");
            helpTexts.Add("gbSiteConfigDataModifierExpression", "Specifies a search and replace regular expression which has to be applied on the selected data source.");
            helpTexts.Add("groupBox3", "Login Data Modifier trigger. All enabled parts have to contain the respective string in order to trigger a 'Login'.\r\nIf the trigger matches, the following strings will be replaced in the request data from the client (these variables don't use '%'):\r\n\"COMTUSERNAME\" followed by \"OC\" for original case OR \"LC\" for lower case OR \"UC\" for upper case\" AND \"NE\" for no encoding (ascii) OR \"UE\" for URLencoding OR \"HE\" for HTML encoding. In Example: \"COMTUSERNAMEOCHE\" for the user name in original case in HTML encoding.\r\n\"COMTPASSWORD\" followed by \"NE\" for no encoding (ascii) OR \"UE\" for URL encoding, or \"HE\" for HTML encoding.");
            // Set last, so the flag is raised only after every entry has been added.
            helpTextsLoaded = true;
        }
        /// <summary>
        /// Recursively hooks c and every control under it, so that both keyboard focus (Enter) and
        /// mouse hover update the help box. Recursion is needed because Controls holds only direct
        /// children, and nested panels, tab pages and group boxes would otherwise be missed. The
        /// help texts are loaded lazily on the first call.
        /// </summary>
        private void InitializeEnterFocusEvents(Control c)
        {
            if (!helpTextsLoaded)
                LoadHelpTexts();
            c.Enter += new EventHandler(control_EnterFocus);
            c.MouseHover += new EventHandler(control_EnterFocus);            
            foreach (Control cc in c.Controls)
            {
                InitializeEnterFocusEvents(cc);
            }
        }

        /// <summary>
        /// Shared handler for Enter and MouseHover. sender is always a Control, because only
        /// Control events are hooked. The lookup uses Name, and when there is no match tbHelp keeps
        /// its current text.
        /// </summary>
        void control_EnterFocus(object sender, EventArgs e)
        {
            Control c = (Control)sender;
            string rv;
            if (helpTexts.TryGetValue(c.Name, out rv))
                tbHelp.Text = rv;
        }
        #endregion

        #region helping functions
        /// <summary>
        /// Reverses the remote path form. With host "srv", "\\srv\C$\certs\ca.pem" becomes
        /// "C:\certs\ca.pem". Only the '$' of the drive's share name is replaced; one in a folder
        /// or file name stays.
        /// </summary>
        private string transformToLocal(String path, bool allowRelativePath)
        {
            // With host "." the path is already local and passes through unchanged. Otherwise the
            // "\\host\" prefix is removed wherever it appears, matching case exactly, and the
            // drive letter's '$' at the very start becomes ':'.
            string rstr = path;
            // remove local part of the full path and replace $ by :
            if (host != ".")
                rstr = System.Text.RegularExpressions.Regex.Replace(rstr.Replace(@"\\" + host + @"\", ""), @"^([A-Za-z])\$", "$1:");
            // With allowRelativePath, a path inside the connected local directory is cut down to a
            // path relative to it, and the prefix test ignores case. With directory C:\gw,
            // "C:\gw\logs\a.log" becomes "logs\a.log", while a path outside that directory stays
            // absolute. All the pickers in this form pass false.
            if (allowRelativePath)
            {
                string cd = getConnectedLocalDirectory();
                if (rstr.ToLower().StartsWith(cd.ToLower()))
                {
                    rstr = rstr.Substring(cd.Length, rstr.Length - cd.Length);
                    // Removes the separator that is left when the directory has no trailing
                    // backslash, so the relative result does not start with one.
                    if (rstr.StartsWith(@"\"))
                        rstr = rstr.Substring(1);
                }
            }
            return rstr;
        }
        #endregion
    }
}
