/*
 * Runs an administrator-only Windows Forms tool that integrates a module into the local Exchange
 * installation, starts and stops its service, sets the service account and Active Directory
 * settings, and opens web service and database configuration. Execute checks administrator rights
 * and trims the tab set by command line. InitializeApplication then shows the busy state and
 * schedules OnApplicationStart about one second later to load the current state into the form.
 * Long operations follow one pattern: a click handler validates input, calls ShowWaitDialog and
 * hands an Async method to FireAndForget. That method updates the shared flag _integrated or
 * _serviceRunning and ends with HideWaitDialog, which re-derives button states from those flags.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows.Forms;

using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Platform.Process;
using PellaLor.Common.Platform.Service;
using PellaLor.Common.Reflection;
using PellaLor.Common.Security.Windows;
using PellaLor.Common.Threading;
using PellaLor.Common.UserDirectory.LDAP;
using PellaLor.Common.Windows;
using PellaLor.Common.Windows.Controls;
using PellaLor.Enterprise.UserDirectory;
using PellaLor.Exchange.Platform.Exchange.Server;
using PellaLor.Exchange.Security;
using PellaLor.Exchange.UserDirectory.ActiveDirectory;

namespace PellaLor.Exchange.Windows.Applications.SolutionConfiguration.ExchangeIntegrationManager
{
    public partial class ExchangeIntegrationManagerApplication : WindowsApplicationEntryPoint
    {
        #region Members

        /// <summary>
        /// Name passed to the base entry point and returned by GetApplicationName.
        /// </summary>
        private const string APPLICATION_NAME   = "ExchangeIntegrationManager";

        /// <summary>
        /// Tab positions in the designer's order. Execute removes pages by these positions, so they
        /// only match the full six-page set.
        /// </summary>
        private const int TABID_INTEGRATION = 0;
        private const int TABID_SERVICEACCOUNT = 1;
        private const int TABID_SERVICE_STATUS = 2;
        private const int TABID_WEBSERVER = 3;
        private const int TABID_DATABASE = 4;
        private const int TABID_ACTIVEDIRECTORY = 5;

        /// <summary>
        /// Stays Null until IntegrationManager reports support. Null after startup means the lookup
        /// threw, which triggers the retrieval error message.
        /// </summary>
        private TriState _supportsInstallationLifetimeIntegration = TriState.Null;
        /// <summary>
        /// _integrated and _serviceRunning are written by startup and by the Async workers, and
        /// read by HideWaitDialog to decide which buttons to enable.
        /// </summary>
        private bool _integrated;
        private bool _serviceRunning;
        /// <summary>
        /// int.MinValue until a stored service account supplies a value. It is passed by reference
        /// to ConfigureUserAccountCredentials, and whatever comes back is saved.
        /// </summary>
        private int _powerShellAuthenticationType = int.MinValue;

        #endregion

        #region Constructor

        public ExchangeIntegrationManagerApplication() : base(APPLICATION_NAME, ApplicationTypeEnum.Windows, true, 5000)
        {            
            InitializeComponent();
        }

        #endregion

        #region Language Initialization

        protected override void InitializeLanguageResources()
        {
        }

        #endregion

        protected override string GetApplicationName()
        {
            return APPLICATION_NAME;
        }

        /// <summary>
        /// Puts the form into its busy state, then schedules OnApplicationStart on the TaskTimer
        /// for one second from now instead of running it inline, so Execute goes on to base.Execute
        /// without waiting for the state to load.
        /// </summary>
        private void InitializeApplication()
        {
            _toolStripStatusLabel.Text = "Initializing... Please wait.";

            ShowWaitDialog();

            TaskItem task = new TaskItem(DateTime.UtcNow.AddSeconds(1), OnApplicationStart);
            TaskTimer.Current.AddTaskItem(task);
        }

        public override int Execute(string[] args)
        {
            // The bootstrapper registers serialization for the assembly path and this tool's own
            // registrations, and is disposed as soon as both are added.
            using (Bootstrapper bootstrapper = new Bootstrapper())
            {
                bootstrapper.AddBoostrapper(new SerializationBoostrapper(Configuration.AssemblyPath));
                bootstrapper.AddBoostrapper(new ExchangeIntegrationManagerBootstrapper());
            }

            if (ActivityLog.Enabled)
            { ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup, ActivityStatusEnum.OK, "-------------------------- Startup --------------------------"); }

            if (ActivityLog.Enabled)
            { ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup, ActivityStatusEnum.Alert, "Exchange Integration Manager (Process ID: " + PellaLor.Common.Platform.EnvironmentEx.ProcessID + ")"); }

            // Everything below requires an administrator. Other users get an error box and exit
            // code 1 without the form's entry point ever running.
            if (UserSecurity.IsAdministrator())
            {
                // Pages are removed from the highest position down so each later index still
                // points at the intended page. With the single argument /serviceaccount, positions
                // 5, 4, 3, 2 and 0 go, leaving only the Service account tab. Otherwise only Active
                // Directory and Database go, leaving four tabs at positions 0 to 3.
                if ((args.Length == 1) && Functions.StringCompareIgnoreCase(args[0], "/serviceaccount"))
                {
                    _tabCtrl.TabPages.RemoveAt(TABID_ACTIVEDIRECTORY);
                    _tabCtrl.TabPages.RemoveAt(TABID_DATABASE);
                    _tabCtrl.TabPages.RemoveAt(TABID_WEBSERVER);
                    _tabCtrl.TabPages.RemoveAt(TABID_SERVICE_STATUS);
                    _tabCtrl.TabPages.RemoveAt(TABID_INTEGRATION);
                }
                else
                {
                    _tabCtrl.TabPages.RemoveAt(TABID_ACTIVEDIRECTORY);
                    _tabCtrl.TabPages.RemoveAt(TABID_DATABASE);
                }

                InitializeApplication();

                // Runs the base entry point with the same arguments, and its return value becomes
                // the process result.
                return base.Execute(args);
            }

            MessageBox.Show("Access denied - must be an administrator to access this function", "Access denied", MessageBoxButtons.OK, MessageBoxIcon.Error);
            return 1;
        }

        /// <summary>
        /// Loads current state in four independent steps, each with its own catch so one failure
        /// does not stop the rest: integration support and status, service state, the stored
        /// service account and domain list, and the Active Directory settings.
        /// </summary>
        private void OnApplicationStart()
        {
#pragma warning disable 0168

            #region Integration Manager retrieval

            IntegrationManager integrationManager = null;

            try
            {
                // Integration status is only queried when lifetime integration is supported. For
                // False, _integrated keeps its initial false; for a throw, the catch forces it to
                // false.
                integrationManager = new IntegrationManager();

                _supportsInstallationLifetimeIntegration = integrationManager.SupportsInstallationLifetimeIntegration;
                if (_supportsInstallationLifetimeIntegration == TriState.True)
                { _integrated = integrationManager.IsIntegrated; }
            }
            catch
            {
                ;

                _integrated = false;
            }
            finally
            {
                // The manager is disposed whether or not the queries threw.
                if (integrationManager != null)
                {
                    integrationManager.Dispose(); integrationManager = null;
                }
            }

            #endregion

            #region PellaLor Service retrieval

            // A failed service query is treated as not running, which enables the Start button.
            try { _serviceRunning = SolutionServiceHelper.IsPellaLorServiceRunning(); }
            catch { ; _serviceRunning = false; }

            #endregion

            #region Service account

            try
            {
                string username = String.Empty;
                string domain = String.Empty;

                // The provider's Current may be null. In that case the user name box stays empty
                // and _powerShellAuthenticationType keeps int.MinValue.
                SystemUserAccountProvider systemAccountProvider = ObjectContainer.ResolveSingleton<SystemUserAccountProvider>(true);
                SystemUserAccount systemUserAccount = systemAccountProvider.Current;
                if (systemUserAccount != null)
                {
                    username = systemUserAccount.Username;
                    domain = systemUserAccount.Domain;

                    _txtServiceAccountUserName.Text = username;
                    _powerShellAuthenticationType = systemUserAccount.PowerShellAuthenticationType;
                }

                // Fallback matches for the domain list: the process user's domain and the
                // USERDOMAIN environment variable.
                String[] candidates = new String[] { Environment.UserDomainName, Environment.GetEnvironmentVariable("USERDOMAIN") };

                // Empty entries are skipped and the rest are trimmed before being added.
                // Duplicates are not filtered.
                string[] values = ActiveDirectoryHelper.GetDomainList().ToArray();
                foreach (string value in values)
                {
                    if (!String.IsNullOrEmpty(value))
                    { _ddlServiceAccountDomains.Items.Add(value.Trim()); }
                }

                // Picks the selection. A match with the stored account's domain wins and ends the
                // loop. A match with either fallback is taken but the loop goes on, so a later
                // stored-domain match replaces it. Example: items CORP and LAB, stored domain
                // empty, user domain lab gives index 1; with stored domain corp, index 0 is chosen
                // and the loop stops.
                for (int index = 0, count = _ddlServiceAccountDomains.Items.Count; index != count; ++index)
                {
                    string itemUnderTest = _ddlServiceAccountDomains.Items[index].ToString();

                    if (!String.IsNullOrEmpty(domain) && Functions.StringCompareIgnoreCase(itemUnderTest, domain))
                    {
                        _ddlServiceAccountDomains.SelectedIndex = index;
                        break;
                    }

                    if (Functions.StringCompareIgnoreCase(itemUnderTest, candidates[0]) ||
                        Functions.StringCompareIgnoreCase(itemUnderTest, candidates[1]))
                    { _ddlServiceAccountDomains.SelectedIndex = index; }
                }
                // With no match, the first domain is selected. With an empty list the index stays
                // -1, and the Confirm button then reports that a domain must be chosen.
                if (_ddlServiceAccountDomains.SelectedIndex == -1 && _ddlServiceAccountDomains.Items.Count > 0)
                { _ddlServiceAccountDomains.SelectedIndex = 0; }
            }
            catch (Exception e0)
            {
                // The message is kept only in a local, so the form still opens with whatever
                // fields were filled before the failure.
                string d = e0.Message;
            }

            #endregion

            #region Active Directory

            try
            {
                // Current is cast with as. If it is not the Exchange settings type, p is null, the
                // next line throws, and the catch below leaves the Active Directory fields empty.
                ExchangeActiveDirectoryUserDirectorySettings p = ObjectContainer.ResolveSingleton<IEnterpriseUserDirectorySettingsProvider>(true).Current as ExchangeActiveDirectoryUserDirectorySettings;
                _chkActiveDirectoryAutodetectSettings.Checked = p.AutoDetectSettings;
                _chkActiveDirectoryLookupTrustedDomains.Checked = p.LookupTrustedDomains;
                _txtActiveDirectoryServer.Text = p.Server;
                _txtActiveDirectoryUsername.Text = p.Username;
                _txtActiveDirectoryDomain.Text = p.Domain;
                // Password boxes always start empty; the stored password is not shown.
                _txtActiveDirectoryPassword.Text = String.Empty;
                _txtActiveDirectoryPasswordRetyped.Text = String.Empty;

                // Called directly because setting Checked to an unchanged value does not raise
                // CheckedChanged, so the text boxes' enabled state is applied here.
                _chkActiveDirectoryAutodetectSettings_CheckedChanged(null, EventArgs.Empty);
            }
            catch (Exception e1)
            {
                string d = e1.Message;
            }

            #endregion

            // Hiding the busy state also recomputes the button states from the flags loaded above.
            HideWaitDialog();

            #region Handle error/information messages

            // Only False and Null produce a message; True proceeds silently.
            if (_supportsInstallationLifetimeIntegration == TriState.False)
            {
                MessageBox.Show(this, "This Exchange installation does not support lifetime integration - instead the integration is performed at service startup. If this installation is an Exchange 2003 Service Pack 1, then it is strongly recommended to update to Service Pack 2 or later.", "Integration information", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else if (_supportsInstallationLifetimeIntegration == TriState.Null)
            {
                MessageBox.Show(this, "Failed to retrieve local Exchange installation registration", "Integration information", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            #endregion

            // Add is enabled only when support is True and the installation is not integrated.
            // Remove is enabled only when support is True and it is integrated. Example: support
            // False leaves both disabled regardless of _integrated.
            _btnAddIntegration.SyncInvoke(new MethodInvoker(delegate() { _btnAddIntegration.Enabled = !_integrated && (_supportsInstallationLifetimeIntegration == TriState.True); }));
            _btnRemoveIntegration.SyncInvoke(new MethodInvoker(delegate() { _btnRemoveIntegration.Enabled = _integrated && (_supportsInstallationLifetimeIntegration == TriState.True); }));

            _btnStartService.SyncInvoke(new MethodInvoker(delegate() { _btnStartService.Enabled = !_serviceRunning; }));
            _btnStopService.SyncInvoke(new MethodInvoker(delegate() { _btnStopService.Enabled = _serviceRunning; }));

            _toolStripStatusLabel.Text = "Ready";
        }

        /// <summary>
        /// Disables the action buttons, the service account inputs and the whole tab control, and
        /// shows and starts the busy indicator. Each change goes through SyncInvoke on its control,
        /// and the form is repainted at once so the busy state is visible before work begins.
        /// </summary>
        private void ShowWaitDialog()
        {
            _btnAddIntegration.SyncInvoke(new MethodInvoker(delegate() { _btnAddIntegration.Enabled = false; }));
            _btnRemoveIntegration.SyncInvoke(new MethodInvoker(delegate() { _btnRemoveIntegration.Enabled = false; }));
            _btnSetServiceAccount.SyncInvoke(new MethodInvoker(delegate() { _btnSetServiceAccount.Enabled = false; }));
            _btnStartService.SyncInvoke(new MethodInvoker(delegate() { _btnStartService.Enabled = false; }));
            _btnStopService.SyncInvoke(new MethodInvoker(delegate() { _btnStopService.Enabled = false; }));

            _txtServiceAccountUserName.SyncInvoke(new MethodInvoker(delegate() { _txtServiceAccountUserName.Enabled = false; }));
            _txtServiceAccountPassword.SyncInvoke(new MethodInvoker(delegate() { _txtServiceAccountPassword.Enabled = false; }));
            _txtServiceAccountPasswordRetyped.SyncInvoke(new MethodInvoker(delegate() { _txtServiceAccountPasswordRetyped.Enabled = false; }));
            _ddlServiceAccountDomains.SyncInvoke(new MethodInvoker(delegate() { _ddlServiceAccountDomains.Enabled = false; }));

            _tabCtrl.SyncInvoke(new MethodInvoker(delegate() { _tabCtrl.Enabled = false; }));
            _busyIndicator.SyncInvoke(new MethodInvoker(delegate() { _busyIndicator.Visible = true; _busyIndicator.Start(); }));

            this.SyncInvoke(new MethodInvoker(delegate() { this.Invalidate(); this.Update(); }));
        }
        /// <summary>
        /// Reverses ShowWaitDialog, but enables the integration and service buttons from the
        /// current flags rather than unconditionally, and resets the status text to Ready.
        /// </summary>
        private void HideWaitDialog()
        {
            _btnAddIntegration.SyncInvoke(new MethodInvoker(delegate() { _btnAddIntegration.Enabled = !_integrated && (_supportsInstallationLifetimeIntegration == TriState.True); }));
            _btnRemoveIntegration.SyncInvoke(new MethodInvoker(delegate() { _btnRemoveIntegration.Enabled = _integrated && (_supportsInstallationLifetimeIntegration == TriState.True); }));
            _btnSetServiceAccount.SyncInvoke(new MethodInvoker(delegate() { _btnSetServiceAccount.Enabled = true; }));
            _btnStartService.SyncInvoke(new MethodInvoker(delegate() { _btnStartService.Enabled = !_serviceRunning; }));
            _btnStopService.SyncInvoke(new MethodInvoker(delegate() { _btnStopService.Enabled = _serviceRunning; }));

            _txtServiceAccountUserName.SyncInvoke(new MethodInvoker(delegate() { _txtServiceAccountUserName.Enabled = true; }));
            _txtServiceAccountPassword.SyncInvoke(new MethodInvoker(delegate() { _txtServiceAccountPassword.Enabled = true; }));
            _txtServiceAccountPasswordRetyped.SyncInvoke(new MethodInvoker(delegate() { _txtServiceAccountPasswordRetyped.Enabled = true; }));
            _ddlServiceAccountDomains.SyncInvoke(new MethodInvoker(delegate() { _ddlServiceAccountDomains.Enabled = true; }));

            _tabCtrl.SyncInvoke(new MethodInvoker(delegate() { _tabCtrl.Enabled = true; }));
            _busyIndicator.SyncInvoke(new MethodInvoker(delegate() { _busyIndicator.Visible = false; _busyIndicator.Stop(); }));

            this.SyncInvoke(new MethodInvoker(delegate() { _toolStripStatusLabel.Text = "Ready"; this.Invalidate(); this.Update(); }));
        }

        #region PellaLor service methods

        /// <summary>
        /// Shows the busy state and status text, then hands the start work to FireAndForget. The
        /// handler returns without waiting for that work.
        /// </summary>
        private void _btnStartService_Click(object sender, EventArgs e)
        {
            ShowWaitDialog();
            _toolStripStatusLabel.Text = "Starting PellaLor Exchange Module service... Please wait.";
            AsynchroniousInvoke.FireAndForget(new Action(StartServiceAsync));
        }
        private void StartServiceAsync()
        {
            // The running state is re-queried after the start call rather than assumed, so
            // HideWaitDialog enables Start or Stop from the real outcome.
            SolutionServiceHelper.StartPellaLorService();
            _serviceRunning = SolutionServiceHelper.IsPellaLorServiceRunning();

            HideWaitDialog();
        }

        private void _btnStopService_Click(object sender, EventArgs e)
        {
            ShowWaitDialog();
            _toolStripStatusLabel.Text = "Stopping PellaLor Exchange Module service... Please wait.";
            AsynchroniousInvoke.FireAndForget(new Action(StopServiceAsync));
        }
        private void StopServiceAsync()
        {
            // Same pattern as the start path: re-query the service, then let HideWaitDialog set
            // the buttons.
            SolutionServiceHelper.StopPellaLorService();
            _serviceRunning = SolutionServiceHelper.IsPellaLorServiceRunning();

            HideWaitDialog();
        }

        private void _btnRemoveIntegration_Click(object sender, EventArgs e)
        {
            ShowWaitDialog();
            _toolStripStatusLabel.Text = "Removing PellaLor Exchange Module integration from Exchange... Please wait.";
            AsynchroniousInvoke.FireAndForget(new Action(RemoveIntegrationAsync));
        }
        private void RemoveIntegrationAsync()
        {
            // A true result from RemoveIntegration means removal worked, so the flag becomes
            // false. A false result leaves the form treating Exchange as still integrated.
            _integrated = (!SolutionConfigurationHelper.RemoveIntegration());

            // HideWaitDialog runs inside SyncInvoke on the form, after which the status text is
            // set to Ready.
            this.SyncInvoke(new MethodInvoker(delegate() { this.HideWaitDialog(); _toolStripStatusLabel.Text = "Ready"; }));
        }

        private void _btnAddIntegration_Click(object sender, EventArgs e)
        {
            ShowWaitDialog();
            _toolStripStatusLabel.Text = "Integrating PellaLor Exchange Module into Exchange... Please wait.";
            AsynchroniousInvoke.FireAndForget(new Action(AddIntegrationAsync));
        }
        private void AddIntegrationAsync()
        {
            // Success marks the installation as integrated, which disables Add and enables Remove
            // when support is True.
            _integrated = SolutionConfigurationHelper.AddIntegration();

            this.SyncInvoke(new MethodInvoker(delegate() { this.HideWaitDialog(); _toolStripStatusLabel.Text = "Ready"; }));
        }

        #endregion

        #region Service account

        /// <summary>
        /// Checks in order that user name, password and retyped password are present, the two
        /// passwords are equal, and a domain is selected. The first failure shows a message and
        /// stops. The comparison here uses the untrimmed text.
        /// </summary>
        private void _btnSetServiceAccount_Click(object sender, EventArgs e)
        {
            if (String.IsNullOrEmpty(_txtServiceAccountUserName.Text))
            {
                MessageBox.Show(this, "Please enter a valid username", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            if (String.IsNullOrEmpty(_txtServiceAccountPassword.Text))
            {
                MessageBox.Show(this, "Please enter a valid password", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            if (String.IsNullOrEmpty(_txtServiceAccountPasswordRetyped.Text))
            {
                MessageBox.Show(this, "Please re-enter the password", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            if (_txtServiceAccountPassword.Text != _txtServiceAccountPasswordRetyped.Text)
            {
                MessageBox.Show(this, "The re-typed password does not match the typed password", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            if (_ddlServiceAccountDomains.SelectedIndex == -1)
            {
                MessageBox.Show(this, "Please select a domain", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // A user name of administrator in any letter case, after trimming, needs an explicit
            // Yes before continuing.
            if (Functions.StringCompareIgnoreCase(_txtServiceAccountUserName.Text.Trim(), "administrator"))
            {
                if (MessageBox.Show(this, "The Administrator account should never be used as a service account. Do you wish to continue to use the Administrator account despite this warning?", "Warning", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.No)
                { return; }
            }

            _toolStripStatusLabel.Text = "Saving user account credentials";
            ShowWaitDialog();

            AsynchroniousInvoke.FireAndForget(new Action(SetUserAccountCredentialsAsync));
        }
        private void SetUserAccountCredentialsAsync()
        {
            // A local copy is taken so the by-reference call below can change it without touching
            // the field.
            int powerShellAuthenticationType = this._powerShellAuthenticationType;

            string username = String.Empty;
            string password = String.Empty;
            string domain = String.Empty;
            // Input is read through SyncInvoke on each control and trimmed here, so the saved
            // password has no leading or trailing spaces.
            _txtServiceAccountUserName.SyncInvoke(new MethodInvoker(delegate() { username = _txtServiceAccountUserName.Text.Trim(); }));
            _txtServiceAccountPassword.SyncInvoke(new MethodInvoker(delegate() { password = _txtServiceAccountPassword.Text.Trim(); }));
            // The domain combo is disabled by ShowWaitDialog, so the selection checked in the
            // click handler is still the one read here.
            _ddlServiceAccountDomains.SyncInvoke(new MethodInvoker(delegate() { domain = _ddlServiceAccountDomains.SelectedItem.ToString().Trim(); }));

            // Starts as Success; the configure call's return value, or the caught exception's
            // code, replaces it.
            SolutionConfigurationHelper.UserAccountCredentialsErrorEnum errorCode = SolutionConfigurationHelper.UserAccountCredentialsErrorEnum.Success;
            string errorCodeText = null;
            try
            { errorCode = SolutionConfigurationHelper.ConfigureUserAccountCredentials(username, password, domain, ref powerShellAuthenticationType, false); }
            catch (SolutionConfigurationHelper.UserAccountException ue)
            {
                errorCode = ue.ErrorCode;

                // Builds the shown text from the exception message followed by each inner
                // exception's message, one per line. Example: outer message A with inner B gives
                // A, newline, B, newline.
                StringBuilder sb = new StringBuilder(512);
                sb.Append(ue.Message);
                sb.Append(Environment.NewLine);
                for (Exception e0 = ue.InnerException; e0 != null; e0 = e0.InnerException)
                {
                    sb.Append(e0.Message);
                    sb.Append(Environment.NewLine);
                }

                errorCodeText = sb.ToString();
            }
            catch (Exception e)
            {
                // Exceptions other than UserAccountException are reported as UnknownErrorOccurred,
                // with the same message-chain text.
                errorCode = SolutionConfigurationHelper.UserAccountCredentialsErrorEnum.UnknownErrorOccurred;

                StringBuilder sb = new StringBuilder(512);
                sb.Append(e.Message);
                sb.Append(Environment.NewLine);
                for (Exception e0 = e.InnerException; e0 != null; e0 = e0.InnerException)
                {
                    sb.Append(e0.Message);
                    sb.Append(Environment.NewLine);
                }

                errorCodeText = sb.ToString();
            }

            // Success saves at once. Each listed failure asks whether to use the details anyway
            // and saves only on Yes. A code not listed in the switch leaves this false and nothing
            // is saved.
            bool saveCredentials = false;
            
            switch (errorCode)
            {
                case SolutionConfigurationHelper.UserAccountCredentialsErrorEnum.FailedToCommunicateWithActiveDirectory:
                    saveCredentials = (MessageBox.Show(this, "Failed to communicate with Active Directory server." + Environment.NewLine + Environment.NewLine + "The error message returned from the system was: " + Environment.NewLine + errorCodeText + Environment.NewLine + Environment.NewLine + "Use user account details anyway?", "Error", MessageBoxButtons.YesNo, MessageBoxIcon.Error) == DialogResult.Yes);
                    break;

                case SolutionConfigurationHelper.UserAccountCredentialsErrorEnum.FailedToValidateCredentials:
                    saveCredentials = (MessageBox.Show(this, "Failed to validate credentials - please check username, password and domain." + Environment.NewLine + Environment.NewLine + "The error message returned from the system was: " + Environment.NewLine + errorCodeText + Environment.NewLine + Environment.NewLine + "Use user account details anyway?", "Error", MessageBoxButtons.YesNo, MessageBoxIcon.Error) == DialogResult.Yes);
                    break;

                case SolutionConfigurationHelper.UserAccountCredentialsErrorEnum.FailedToCreateNewUserAccount:
                    saveCredentials = (MessageBox.Show(this, "Failed to create new user account - please check username, password and domain" + Environment.NewLine + Environment.NewLine + "The error message returned from the system was: " + Environment.NewLine + errorCodeText + Environment.NewLine + Environment.NewLine + "Use user account details anyway?", "Error", MessageBoxButtons.YesNo, MessageBoxIcon.Error) == DialogResult.Yes);
                    break;

                case SolutionConfigurationHelper.UserAccountCredentialsErrorEnum.FailedToConfigureUserAccount:
                    saveCredentials = (MessageBox.Show(this, "Failed to configure user account" + Environment.NewLine + Environment.NewLine + "The error message returned from the system was: " + Environment.NewLine + errorCodeText + Environment.NewLine + Environment.NewLine + "Use user account details anyway?", "Error", MessageBoxButtons.YesNo, MessageBoxIcon.Error) == DialogResult.Yes);
                    break;

                case SolutionConfigurationHelper.UserAccountCredentialsErrorEnum.FailedToReferenceExchangeServer:
                    saveCredentials = (MessageBox.Show(this, "Failed to obtain a reference to the local Exchange server" + Environment.NewLine + Environment.NewLine + "The error message returned from the system was: " + Environment.NewLine + errorCodeText + Environment.NewLine + Environment.NewLine + "Use user account details anyway?", "Error", MessageBoxButtons.YesNo, MessageBoxIcon.Error) == DialogResult.Yes);
                    break;

                case SolutionConfigurationHelper.UserAccountCredentialsErrorEnum.Success:
                    saveCredentials = true;
                    break;

                case SolutionConfigurationHelper.UserAccountCredentialsErrorEnum.UnknownErrorOccurred:
                    saveCredentials = (MessageBox.Show(this, "An unknown error occurred" + Environment.NewLine + Environment.NewLine + "The error message returned from the system was: " + Environment.NewLine + errorCodeText + Environment.NewLine + Environment.NewLine + "Use user account details anyway?", "Error", MessageBoxButtons.YesNo, MessageBoxIcon.Error) == DialogResult.Yes);
                    break;
            }

            if (saveCredentials)
            {
                try
                {
                    // Saves the trimmed values and the possibly updated authentication type, then
                    // restarts the service if it is currently running.
                    SolutionConfigurationHelper.SaveUserAccountCredentials(username, password, domain, powerShellAuthenticationType);
                    if (SolutionServiceHelper.IsPellaLorServiceRunning())
                    { SolutionServiceHelper.RestartPellaLorService(); }

                    MessageBox.Show(this, "Credentials successfully changed", "Success", MessageBoxButtons.OK, MessageBoxIcon.Information);

                    // The password boxes are cleared only after a successful save; user name and
                    // domain stay.
                    _txtServiceAccountPassword.SyncInvoke(new MethodInvoker(delegate() { _txtServiceAccountPassword.Text = String.Empty; }));
                    _txtServiceAccountPasswordRetyped.SyncInvoke(new MethodInvoker(delegate() { _txtServiceAccountPasswordRetyped.Text = String.Empty; }));
                }
                catch (Exception e2)
                {
                    // Save failures are reported with the same inner-exception message chain, and
                    // the fields are left as typed.
                    StringBuilder sb = new StringBuilder(512);
                    sb.Append(e2.Message);
                    sb.Append(Environment.NewLine);
                    for (Exception e0 = e2.InnerException; e0 != null; e0 = e0.InnerException)
                    {
                        sb.Append(e0.Message);
                        sb.Append(Environment.NewLine);
                    }

                    errorCodeText = sb.ToString();

                    MessageBox.Show(this, "An error occurred while saving the credentials" + Environment.NewLine + Environment.NewLine + "The error message returned from the system was: " + Environment.NewLine + errorCodeText, "Error", MessageBoxButtons.YesNo, MessageBoxIcon.Error);
                }
            }

            // Reached after both the saved and the not-saved paths, returning the form from its
            // busy state.
            this.SyncInvoke(new MethodInvoker(delegate() { HideWaitDialog(); _toolStripStatusLabel.Text = "Ready"; }));
        }

        #endregion

        #region Web service

        private void _btnLaunchWebserviceConfiguration_Click(object sender, EventArgs e)
        {
            // Starts SFService.exe from the assembly folder with a minimized window, passing
            // arguments that name the web server configuration application and its library.
            string file = Path.Combine(Configuration.AssemblyPath, "SFService.exe");

            ProcessHelper.LaunchProcess(file, "StartApplication WebserverConfiguration SFW3C.dll", false, ProcessWindowStyle.Minimized);
        }

        #endregion

        #region Database

        /// <summary>
        /// Selecting the tab at position TABID_WEBSERVER or TABID_DATABASE launches that
        /// configuration directly, so the tab acts as a launcher. Positions count within the
        /// current, possibly reduced, tab set: in the default mode position 3 is the Administration
        /// Module page.
        /// </summary>
        private void _tabCtrl_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_tabCtrl.SelectedIndex == TABID_WEBSERVER) // web server
            { this._btnLaunchWebserviceConfiguration_Click(null, EventArgs.Empty); }
            
            if (_tabCtrl.SelectedIndex == TABID_DATABASE)  // database
            { this._btnDatabaseLaunchConfiguration_Click(null, EventArgs.Empty); }
        }

        #endregion

        #region Active Directory

        /// <summary>
        /// Validation trims every field and requires server, user name, both passwords matching
        /// after trimming, and domain. This applies even when autodetect is checked and the boxes
        /// are disabled.
        /// </summary>
        private void _btnActiveDirectoryConfirm_Click(object sender, EventArgs e)
        {
            if (String.IsNullOrEmpty(_txtActiveDirectoryServer.Text.Trim()))
            {
                MessageBox.Show(this, "Please enter a valid server name", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            if (String.IsNullOrEmpty(_txtActiveDirectoryUsername.Text.Trim()))
            {
                MessageBox.Show(this, "Please enter a valid username", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            if (String.IsNullOrEmpty(_txtActiveDirectoryPassword.Text.Trim()))
            {
                MessageBox.Show(this, "Please enter a valid password", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            if (String.IsNullOrEmpty(_txtActiveDirectoryPasswordRetyped.Text.Trim()))
            {
                MessageBox.Show(this, "Please re-enter the password", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            if (_txtActiveDirectoryPassword.Text.Trim() != _txtActiveDirectoryPasswordRetyped.Text.Trim())
            {
                MessageBox.Show(this, "The re-typed password does not match the typed password", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            if (String.IsNullOrEmpty(_txtActiveDirectoryDomain.Text.Trim()))
            {
                MessageBox.Show(this, "Please enter a valid domain", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            _toolStripStatusLabel.Text = "Saving Active Directory credentials";
            ShowWaitDialog();

            // The current settings object is changed in place and then assigned back to Current.
            // If Current is not the Exchange settings type, settings is null here.
            ExchangeActiveDirectoryUserDirectorySettings settings = ObjectContainer.ResolveSingleton<IEnterpriseUserDirectorySettingsProvider>(true).Current as ExchangeActiveDirectoryUserDirectorySettings;
            settings.Server = _txtActiveDirectoryServer.Text.Trim();
            settings.Username = _txtActiveDirectoryUsername.Text.Trim();
            settings.Password = _txtActiveDirectoryPassword.Text.Trim();
            settings.Domain = _txtActiveDirectoryDomain.Text.Trim();
            settings.AutoDetectSettings = _chkActiveDirectoryAutodetectSettings.Checked;
            settings.LookupTrustedDomains = _chkActiveDirectoryLookupTrustedDomains.Checked;

            ObjectContainer.ResolveSingleton<IEnterpriseUserDirectorySettingsProvider>(true).Current = settings;

            // Password boxes are cleared after the settings are assigned, matching the startup
            // state.
            _txtActiveDirectoryPassword.Text = String.Empty;
            _txtActiveDirectoryPasswordRetyped.Text = String.Empty;
        }

        #endregion

        #region Database

        private void _btnDatabaseLaunchConfiguration_Click(object sender, EventArgs e)
        {
            if (ActivityLog.Enabled)
            { ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup, ActivityStatusEnum.OK, "-------------------------- Exchange Database Conversion Form startup --------------------------"); }

            // ShowDialog is modal, so the end entry is logged only after the conversion form
            // closes. The using block disposes the form.
            using (ExchangeDatabaseConversionForm form = new ExchangeDatabaseConversionForm())
            { form.ShowDialog(this); }

            if (ActivityLog.Enabled)
            { ActivityLog.LogActivityEvent(ActivityTypeEnum.Shutdown, ActivityStatusEnum.OK, "-------------------------- Exchange Database Conversion Form ended --------------------------"); }
        }

        #endregion

        /// <summary>
        /// Autodetect on disables the server, user name, domain and both password boxes, and off
        /// enables them. The Lookup trusted domains box is not affected.
        /// </summary>
        private void _chkActiveDirectoryAutodetectSettings_CheckedChanged(object sender, EventArgs e)
        {
            bool autodetectSettings = _chkActiveDirectoryAutodetectSettings.Checked;

            _txtActiveDirectoryServer.Enabled = !autodetectSettings;
            _txtActiveDirectoryUsername.Enabled = !autodetectSettings;
            _txtActiveDirectoryDomain.Enabled = !autodetectSettings;
            _txtActiveDirectoryPassword.Enabled = !autodetectSettings;
            _txtActiveDirectoryPasswordRetyped.Enabled = !autodetectSettings;
        }

        #region IDiposable

        /// <summary>
        /// The shutdown entry is logged before the designer components and the base are disposed,
        /// on both the disposing and the non-disposing path.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (ActivityLog.Enabled)
            { ActivityLog.LogActivityEvent(ActivityTypeEnum.Shutdown, ActivityStatusEnum.OK, "-------------------------- Shutdown --------------------------"); }

            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion
    }
}
