/*
 * Once a day at 05:15 on the shared TaskTimer, and only from Tuesday to Friday, scans the
 * usergroups for two cases: groups that were deleted long ago, and groups that are still
 * unlicensed well past the trial period. Groups two days from the limit are reported as warnings.
 * Groups past the limit are removed, unless an MX record of one of their domains points to a
 * configured server domain; those groups are reported instead. Summaries are mailed to the
 * configured notification addresses. The plugin start and stop callbacks add and remove the task
 * item, and each run schedules the next run when it ends. HasValidLicense supplies the license
 * test, and the settings loaded through LoadSettingsCallback are read during the run while the
 * base SyncObject reader lock is held.
 */
namespace PellaLor.SMTP.Plugin.v1.Client.Service.BRAVORO.UsergroupDataChecker
{
    using System;
    using System.Collections.Generic;
    using System.DirectoryServices;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using PellaLor.Common;
    using PellaLor.Common.Datatypes;
    using PellaLor.Common.IO;
    using PellaLor.Common.License;
    using PellaLor.Common.Net;
    using PellaLor.Common.Net.Mail;
    using PellaLor.Common.Plugin.v1;
    using PellaLor.Common.Plugin.v1.Client.Service;
    using PellaLor.Common.Plugin.v1.Server;
    using PellaLor.Common.Plugin.v1.UserDirectory;
    using PellaLor.Common.Reflection;
    using PellaLor.Common.Resources;
    using PellaLor.Common.Threading;
    using PellaLor.Common.UserDirectory;
    using PellaLor.SMTP.License;
    using PellaLor.SMTP.Resources;
    using PellaLor.SMTP.UserDirectory;
    using UsergroupDataCheckerSettings = PellaLor.MailGateway.Plugin.v1.Client.Service.BRAVORO.UsergroupDataChecker.UsergroupDataCheckerSettings;

    /// <summary>
    /// Monitors usergroups for manual deletion.
    /// </summary>
    public sealed class UsergroupDataCheckerService
        : PluginService
    {
        #region CONSTANTS

        private const string SW_MODULE_GUID = "{DC833C97-205F-4c7a-ADF5-FDABC6AE7E0E}";

        private const string CLEAN_MAIL_FILENAME = "CleanTemplate.eml";

        /// <summary>
        /// The daily run time is 05:15 local time.
        /// </summary>
        private const int CHECKTIME_HOUR = 5;
        private const int CHECKTIME_MINUTE = 15;

        /// <summary>
        /// Days after deletion, or after license expiry, when a group becomes removable. The
        /// warning comes at DELETE_DAYS - 2, which is day 19.
        /// </summary>
        private const int DELETE_DAYS = 21;
        /// <summary>
        /// Days added to the group's creation time before a missing license counts against it.
        /// </summary>
        private const int TRIAL_DAYS = 30;

        #endregion

        #region DATA MEMBERS

        /// <summary>
        /// Built once from SW_MODULE_GUID and returned by ModuleGUID.
        /// </summary>
        private static readonly Guid MODULE_GUID = new Guid(SW_MODULE_GUID);
        /// <summary>
        /// Pending daily task entry; it is set by StartTimer and removed by StopTimer.
        /// </summary>
        private TaskTimer.TaskItem _taskItem = null;

        /// <summary>
        /// Starts with default settings, so a run before any settings are loaded still finds the
        /// lists it reads.
        /// </summary>
        private UsergroupDataCheckerSettings _settings;

        #endregion

        #region CONSTRUCTORS & DESTRUCTORS

        /// <summary>
        /// Creates instance of PellaLor.SMTP.Plugin.v1.Client.Service.BRAVORO.UsergroupDataChecker.
        /// </summary>
        public UsergroupDataCheckerService()
        {
            // With default settings, ServerDomainList is read in every run; if it is empty, the
            // run does nothing.
            _settings = new UsergroupDataCheckerSettings();
        }

        #endregion

        #region INTERNALS

        #region Plugin specific

        protected override void StartPluginServiceCallback()
        {
            StartTimer();
        }

        protected override void StopPluginServiceCallback()
        {
            StopTimer();
        }

        /// <summary>
        /// Starts the Usergroup checker timer.
        /// </summary>
        private void StartTimer()
        {
            // During shutdown no new run is scheduled.
            if (Configuration.ShutdownFlag == false)
            {
                // CalculateExecutionTime gives the next 05:15 for a daily recurrence, and
                // CheckUsergroups runs at that time.
                _taskItem = new TaskTimer.TaskItem(
                    TaskTimer.CalculateExecutionTime(TaskTimer.RecurrenceEnum.Daily, CHECKTIME_HOUR, CHECKTIME_MINUTE),
                    new NoParamDelegate(CheckUsergroups));

                TaskTimer.Current.AddTaskItem(_taskItem);
            }
        }

        /// <summary>
        /// Stops the usergroup checker timer.
        /// </summary>
        private void StopTimer()
        {
            // During shutdown the entry is left on the timer.
            if (_taskItem != null && Configuration.ShutdownFlag == false)
            {
                TaskTimer.Current.RemoveTaskItem(ref _taskItem, true);
            }
        }

        /// <summary>
        /// Forwards only objects of the plugin's own settings type; any other settings object is
        /// ignored.
        /// </summary>
        protected override void LoadSettingsCallback(IPluginServiceSettings settings)
        {
            if (settings is UsergroupDataCheckerSettings)
            {
                LoadSettingsCallback(settings as UsergroupDataCheckerSettings);
            }
        }

        /// <summary>
        /// A null argument keeps the settings that are already in use.
        /// </summary>
        private void LoadSettingsCallback(UsergroupDataCheckerSettings settings)
        {
            if (settings != null)
            {
                _settings = settings;
            }
        }

        public override IPluginServiceSettings CreateDefaultSettings()
        {
            return new UsergroupDataCheckerSettings();
        }

        public override SecurityTypeEnum PluginVisibleTo
        {
            get { return SecurityTypeEnum.Global; }
        }

        public override bool PluginAdmin
        {
            get { return true; }
        }

        /// <summary>
        /// Returns a description of the plugin.
        /// </summary>
        /// <param name="languageID">The language ID of the text.</param>
        public override string GetModuleDescription(int languageID)
        {
            return UsergroupDataCheckerTextSection.GetText(languageID, UsergroupDataCheckerTextSection.TextIDModuleDescription);
        }

        /// <summary>
        /// Returns the full name of the plugin.
        /// </summary>
        /// <param name="languageID">The language ID of the text.</param>
        public override string GetModuleFullName(int languageID)
        {
            return UsergroupDataCheckerTextSection.GetText(languageID, UsergroupDataCheckerTextSection.TextIDModuleFullName);
        }

        /// <summary>
        /// Return the version guid.
        /// </summary>
        /// <remarks>
        /// Return Guid.Empty if refresh is not supported.
        /// </remarks>
        public override System.Guid UpdateModuleGUID
        {
            get { return Guid.Empty; }
        }

        public override Guid ModuleGUID
        {
            get { return MODULE_GUID; }
        }

        /// <summary>
        /// Reports false.
        /// </summary>
        public override bool PluginAllowed
        {
            get { return false; }
        }

        #endregion

        /// <summary>
        /// Checks usergroups for manual deletion.
        /// </summary>
        private void CheckUsergroups()
        {
            // If the sync object is not signalled within 500 ms, this run is skipped. The return
            // comes before the try/finally and before the restart at the end, so it neither
            // releases the reader lock nor schedules the next run.
            if (base.SyncObject.WaitOne(500, false) == false) return;

            try
            {
                // Lock the sync object.
                base.SyncObject.AcquireReaderLock();

                // One timestamp is taken so that every group in this run is measured against the
                // same time.
                DateTime now = DateTime.Now;

                // Do not execute on weekends or Mondays...
                if (now.DayOfWeek != DayOfWeek.Saturday
                    && now.DayOfWeek != DayOfWeek.Sunday
                    && now.DayOfWeek != DayOfWeek.Monday)
                {
                    // License data is loaded once for the whole scan and passed to HasValidLicense
                    // for each group.
                    LicenseDataList licenseList = SMTPLicenseManagementFactory.Current.GetLicenseData();
                    List<LicenseKeyTypeEnum> keyTypesToCheck = new List<LicenseKeyTypeEnum>(new LicenseKeyTypeEnum[]{
                                    SMTPLicenseKeyTypeEnum.SMTPGatewayServer, 
                                    SMTPLicenseKeyTypeEnum.VIRUSfighterServer});
                                    
                    List<string> dnsServers = new List<string>();
                    // DNS servers are read from the local IP configuration. Any failure leaves the
                    // list empty, and an empty list skips the scan below.
                    try
                    {
                        foreach (IPAddress server in (new IPConfig()).DnsServers)
                        {
                            dnsServers.Add(server.ToString());
                        }
                    }
                    catch (Exception)
                    {
                        // do nothing
                    }

                    // Only continue if there is a valid DNS server
                    // Only continue if there is a valid BravoRo server domain
                    if (dnsServers.Count == 0
                        || _settings.ServerDomainList.Count == 0)
                    {
                        // do nothing
                    }
                    else
                    {
                        StringBuilder changeLog = new StringBuilder(256);
                        StringBuilder deleteLog = new StringBuilder(256);
                        StringBuilder licenseLog = new StringBuilder(256);
                        bool userDataChanged = false;

                        // Iterate through the usergroups in the collection
                        foreach (IUsergroup usergroup in new IterationIsolate<IUsergroup>(PluginHost.UsergroupList))
                        {
                            if (Configuration.ShutdownFlag) break;

                            // Skip the Global and Default usergroup
                            if (usergroup.UsergroupID != PluginUsergroupConstants.GLOBAL_USERGROUPID
                                && usergroup.UsergroupID != PluginUsergroupConstants.DEFAULT_USERGROUPID)
                            {
                                // Both ages are measured from now. A group that was never deleted
                                // has DeleteTime equal to MinValue and gets TimeSpan.MinValue. Its
                                // TotalDays is far below zero, so it can never equal 19 or reach
                                // 21.
                                TimeSpan timeSinceInstall = now - usergroup.ExtendedProperties.UsergroupCreated;
                                TimeSpan timeSinceDelete = usergroup.DeleteTime == DateTime.MinValue
                                                            ? TimeSpan.MinValue
                                                            : now - usergroup.DeleteTime;

                                // Warn on the 19th day after deletion, or for unlicensed usergroups past the trial
                                if ((int)timeSinceDelete.TotalDays == (DELETE_DAYS - 2)
                                    || timeSinceInstall.TotalDays >= (TRIAL_DAYS + (DELETE_DAYS - 2)) && !HasValidLicense(licenseList, usergroup, keyTypesToCheck))
                                {
                                    changeLog.AppendFormat("{0}<br/>", usergroup.Name);
                                }
                                else if (timeSinceDelete.TotalDays >= 21
                                        || (timeSinceInstall.TotalDays >= (TRIAL_DAYS + DELETE_DAYS)
                                            && !HasValidLicense(licenseList, usergroup, keyTypesToCheck)))
                                {
                                    bool delete = true;

                                    // Domains that contain wildcards are not looked up. A group
                                    // with no top domains keeps delete = true and is removed.
                                    foreach (string domain in usergroup.TopDomains)
                                    {
                                        if (!WildcardList.HasWildCard(domain))
                                        {
                                            try
                                            {
                                                // If any MX host, lowercased, is in
                                                // ServerDomainList, the group is kept and named in
                                                // the license report. The comparison relies on
                                                // ServerDomainList holding lowercase entries.
                                                foreach (MXRecord mx in MXLookup.GetMXRecords(domain, dnsServers))
                                                {
                                                    if (_settings.ServerDomainList.Contains(mx.Exchange.ToLower()))
                                                    {
                                                        delete = false;

                                                        licenseLog.AppendFormat("{0}<br/>", usergroup.Name);
                                                        break;
                                                    }
                                                }
                                            }
                                            catch (Exception)
                                            {
                                                // do nothing
                                            }
                                        }

                                        if (!delete) break;
                                    }

                                    // Delete it!
                                    if (delete && Configuration.ShutdownFlag == false)
                                    {
                                        // This is set before the removal is attempted, so the
                                        // admin cache event below fires even if the removal
                                        // throws.
                                        userDataChanged = true;

                                        IUserDirectory defaultUserDirectory = ObjectContainer.ResolveSingleton<UserDirectoryProvider>().Current;
                                        // Users of this group are retyped to BravoRoUser and only
                                        // they are written back through SetUserList, before the
                                        // group itself is removed.
                                        PluginUserList originalUserListFromCustomer = defaultUserDirectory.GetUserList();

                                        try
                                        {
                                            // Set the user type to BravoRo User
                                            PluginUserList userListFromCustomer = new PluginUserList();
                                            foreach (ISMTPUser user in originalUserListFromCustomer)
                                            {
                                                if (user.UsergroupID.Equals(usergroup.UsergroupID))
                                                {
                                                    user.UserType = UserTypeEnum.BravoRoUser;
                                                    userListFromCustomer.Add(user);
                                                }
                                            }

                                            // Only the retyped users of this group are passed to
                                            // SetUserList, and this happens before the group
                                            // itself is removed.
                                            defaultUserDirectory.SetUserList(userListFromCustomer);

                                            ObjectContainer.ResolveSingleton<IUsergroupDirectoryProvider>().Current.Remove(usergroup.UsergroupID);

                                            deleteLog.AppendFormat("{0}<br/>", usergroup.Name);
                                        }
                                        catch (Exception ex)
                                        {
                                            // A failure for one group is logged, and the loop
                                            // moves on to the next group.
                                            PluginHost.PublishToErrorLog(this, ex);
                                        }
                                    }
                                }
                            }
                        }

                        // One mail carries both the warning list and the deletion list; an empty
                        // list is shown as "NO USERGROUPS".
                        if (deleteLog.Length > 0 || changeLog.Length > 0)
                        {
                            ASCIIStringBuffer templateBuffer = null;
                            IPluginMail deleteMail = null;
                            try
                            {
                                templateBuffer = new ASCIIStringBuffer();
                                // Loads Emails\CleanTemplate.eml under the resources path. If the
                                // file fails to load, no mail is sent for this run.
                                if (FileHelper.FileLoad(Path.Combine(Configuration.ResourcesPath, "Emails\\" + CLEAN_MAIL_FILENAME), templateBuffer, false)) 
                                {
                                    deleteMail = ObjectContainer.ResolveSingleton<MailFactory>().CreateMail(templateBuffer);

                                    // The template's {CONTENT} placeholder is replaced with the
                                    // HTML lists built during the scan.
                                    deleteMail.HtmlBody = deleteMail.HtmlBody
                                                                .Replace("{CONTENT}",
                                                                            "<b>The following usergroups are eligible for deletion in 2 days:</b>" +
                                                                            "<br/><br/>" + (changeLog.Length == 0 ? "<i>NO USERGROUPS</i>" : changeLog.ToString())
                                                                            + "<br/><br/><br/>" + "<b>The following usergroups have been deleted:</b>" +
                                                                            "<br/><br/>" + (deleteLog.Length == 0 ? "<i>NO USERGROUPS</i>" : deleteLog.ToString())
                                                                           );
                                    
                                    deleteMail.Subject = "Usergroup Data Checker Notification - DELETE USERGROUPS";

                                    // The empty From and the X-Auto-Response-Suppress header ask
                                    // receiving systems not to send delivery reports,
                                    // out-of-office replies or auto-replies back.
                                    deleteMail.From = MailStrategy.MailboxData.Empty;   // <>
                                    deleteMail.AllHeaders.Add(new PellaLor.Common.Net.Mail.Mime.MailHeaderItem(
                                            "X-Auto-Response-Suppress", "DR, OOF, NDR, RN, NRN, AutoReply"));

                                    // Every notification address is converted to SMTP form. With
                                    // no addresses configured, the mail is built and then
                                    // discarded.
                                    string[] to = new string[_settings.NotificationEmailAddresses.Count];
                                    for (int ix = 0; ix != to.Length; ++ix)
                                    {
                                        to[ix] = MailStrategy.ConvertToSMTPAddress(_settings.NotificationEmailAddresses[ix]);
                                    }

                                    // Send the email
                                    if (to.Length > 0)
                                    {
                                        // BeginSendMail is used, and the mail is disposed in the
                                        // finally block right after this call.
                                        PluginHost.SendMail(
                                                    PluginHostCallbackProcessingTypeEnum.BeginSendMail,
                                                    MailStrategy.ConvertToSMTPAddress("<noreply@mailgateway.example>"),
                                                    to,
                                                    deleteMail,
                                                    null);
                                    }
                                }
                            }
                            finally
                            {
                                // Both the template buffer and the mail are disposed whether or
                                // not loading or sending threw.
                                if (templateBuffer != null)
                                {
                                    templateBuffer.Dispose();
                                    templateBuffer = null;
                                }
                                if (deleteMail != null)
                                {
                                    deleteMail.Dispose();
                                    deleteMail = null;
                                }
                            }
                        }
                        
                        // Groups that were kept because their MX records point to a configured
                        // server domain get their own mail. It is built from the same template and
                        // sent to the same addresses as the deletion mail.
                        if (licenseLog.Length > 0)
                        {
                            ASCIIStringBuffer templateBuffer = null;
                            IPluginMail notifyMail = null;
                            try
                            {
                                templateBuffer = new ASCIIStringBuffer();
                                // If the template fails to load, this notice is also skipped
                                // without an error.
                                if (FileHelper.FileLoad(Path.Combine(Configuration.ResourcesPath, "Emails\\" + CLEAN_MAIL_FILENAME), templateBuffer, false)) 
                                {
                                    notifyMail = ObjectContainer.ResolveSingleton<MailFactory>().CreateMail(templateBuffer);

                                    notifyMail.HtmlBody = notifyMail.HtmlBody
                                                                .Replace("{CONTENT}",
                                                                            "<b>The following usergroups are missing a license, but haven't changed their MX-record:</b>" +
                                                                            "<br/><br/>" + licenseLog.ToString()
                                                                           );
                                    
                                    notifyMail.Subject = "Usergroup Data Checker Notification";

                                    notifyMail.From = MailStrategy.MailboxData.Empty;   // <>
                                    notifyMail.AllHeaders.Add(new PellaLor.Common.Net.Mail.Mime.MailHeaderItem(
                                            "X-Auto-Response-Suppress", "DR, OOF, NDR, RN, NRN, AutoReply"));

                                    string[] to = new string[_settings.NotificationEmailAddresses.Count];
                                    for (int ix = 0; ix != to.Length; ++ix)
                                    {
                                        to[ix] = MailStrategy.ConvertToSMTPAddress(_settings.NotificationEmailAddresses[ix]);
                                    }

                                    // Send the email
                                    if (to.Length > 0)
                                    {
                                        PluginHost.SendMail(
                                                    PluginHostCallbackProcessingTypeEnum.BeginSendMail,
                                                    MailStrategy.ConvertToSMTPAddress("<noreply@mailgateway.example>"),
                                                    to,
                                                    notifyMail,
                                                    null);
                                    }
                                }
                            }
                            finally
                            {
                                if (templateBuffer != null)
                                {
                                    templateBuffer.Dispose();
                                    templateBuffer = null;
                                }
                                if (notifyMail != null)
                                {
                                    notifyMail.Dispose();
                                    notifyMail = null;
                                }
                            }
                        }

                        // Fired after any removal was attempted, so the web admin reloads its
                        // usergroup and user data.
                        if (userDataChanged)
                        {
                            SolutionEventPool.Current.FireEvent("CLEARWEBADMINCACHE");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any unexpected error ends the run; it is logged, and the reader lock is still
                // released below.
                PluginHost.PublishToErrorLog(this, ex);
            }
            finally
            {
                base.SyncObject.ReleaseReaderLock();
            }

            // Restart the timer
            if (Configuration.ShutdownFlag == false)
            {
                // Schedules the next daily 05:15 run, unless a shutdown is in progress.
                StartTimer();
            }
        }
        
        /// <summary>
        /// Returns true when the license list has no entry for the group, so groups with no license
        /// record are never treated as unlicensed. Otherwise the latest ValidTo across all product
        /// keys is compared with UTC now. Example: latest expiry 25 days ago gives 25 &gt;= 21, so
        /// the result is false; an expiry 10 days ago gives true. With no product keys, validTo
        /// stays MinValue and the result is false.
        /// </summary>
        private static bool HasValidLicense(LicenseDataList licenseList, IUsergroup usergroup, List<LicenseKeyTypeEnum> keyTypesToCheck)
        {
            bool result = true;

            LicenseData licenseData = licenseList.GetLicenseDataByUsergroupID(usergroup.UsergroupID);
            if (licenseData != null)
            {
                DateTime validTo = DateTime.MinValue;

                foreach (LicenseData.ProductKeyData pk in licenseData.ProductKeys)
                {
                    if (pk.ValidTo > validTo)
                    {
                        validTo = pk.ValidTo;
                    }
                }

                TimeSpan timeFromValid = DateTime.UtcNow - validTo;

                if (timeFromValid.TotalDays >= DELETE_DAYS)
                {
                    result = false;
                }
            }

            return result;
        }

        protected override void Dispose(bool disposing)
        {
            // The daily entry is removed before base disposal, so the timer cannot call
            // CheckUsergroups on a disposed service.
            StopTimer();

            base.Dispose(disposing);
        }

        #endregion
    }
}
