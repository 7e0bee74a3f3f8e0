/*
 * Keeps per-usergroup license data for a multi-tenant installation and refreshes it by logging in
 * to a remote login system over HTTP. One LicenseData entry is created for every usergroup, keyed
 * by a customer ID built from a hardware hash plus a hash of the usergroup ID. FullLogin runs a
 * profile login for each entry in turn and then schedules itself again through TaskTimer. Login
 * parses the XML replies into those entries and falls back to the list stored in configuration
 * when a login fails. When licenses run short it clears feature flags on users in the user
 * directory. Almost every member takes the same SyncObject writer lock, so logins, list changes
 * and license reads run one at a time.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.IO;
using System.Xml;
using System.Security.Cryptography;
using PellaLor.Common.Threading;
using PellaLor.Common.License;
using PellaLor.Common.Datatypes;
using PellaLor.Common;
using PellaLor.Common.Platform;
using PellaLor.Common.Security;
using static PellaLor.Common.Configuration;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Resources;
using PellaLor.Common.Data;
using PellaLor.Common.Core;
using PellaLor.Common.Resources.Text;
using PellaLor.SMTP.UserDirectory;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.Net;
using PellaLor.Common.Net.Http;
using static PellaLor.Common.Net.Mail.MailStrategy;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Reflection;
using PellaLor.SMTP.Plugin.v1.Client.Service.NotificationManager;

namespace PellaLor.SMTP.License
{
    /// <summary>
    /// License management for the hosted edition.
    /// </summary>
    internal sealed class SMTPLicenseManagementHosted : SMTPLicenseManagement
    {
        private const Int32 VALID_SOLUTION_LICENSE_COUNT = 1;
        /// <summary>
        /// The key under the "License" configuration section where the list is persisted.
        /// ValidateLoginResult writes the list here, and the failure path in Login reads it back.
        /// </summary>
        private const string LICENSEDATALIST_DATABASE_KEY = "DataHosted";

        /// <summary>
        /// The window used by GetLicenseData: a read more than one minute after the last refresh
        /// triggers a new login before the list is returned.
        /// </summary>
        private const int LICENSE_ACCESS_CACHE_TIME = 1; // Minutes

        #region Full login
        /// <summary>
        /// Set by FullLogin and moved to Aborted by Login's failure path. While it is InProgress,
        /// Login skips product-key validation and ValidateLoginResult, so those run only once at
        /// the end of a full login.
        /// </summary>
        private FullLoginStatusEnum _fullLoginStatus;
        private const int FULL_LOGIN_AFTER_START_DELAY = 5;
        /// <summary>
        /// Delay in minutes before the next full login after a completed run: 1440 minutes is 24
        /// hours.
        /// </summary>
        private const int RESTART_FULL_LOGIN_TIME = 1440;
        /// <summary>
        /// Delay in minutes before retrying after an aborted full login: 180 minutes is 3 hours.
        /// </summary>
        private const int RESTART_ABORTED_FULL_LOGIN_TIME = 180;

        private enum FullLoginStatusEnum : byte
        {
            NotStarted = 0,
            InProgress = 1,
            Aborted = 2,
            Done = 4,
        }
        #endregion
        #region Declaration
        /// <summary>
        /// Full Login Task Item
        /// </summary>
        private TaskTimer.TaskItem _fullLoginTaskItem = null;

        /// <summary>
        /// Last license access time
        /// </summary>
        private DateTime _lastLicenseAccessTime = DateTime.MinValue;
        #endregion
        #region Constructors

        /// <summary>
        /// Starts with the access time at MinValue, so the first GetLicenseData call always
        /// performs a login.
        /// </summary>
        public SMTPLicenseManagementHosted()
            : base()
        {
            _lastLicenseAccessTime = DateTime.MinValue;
        }

        /// <summary>
        /// Builds the list lazily, one entry per usergroup, the first time any member reads it. The
        /// same list is replaced by the stored copy when a login fails.
        /// </summary>
        private LicenseDataList LocalLicenseDataList
        {
            get
            {
                if (_licenseDataList == null)
                {
                    CreateLicenseDataList();
                }
                return _licenseDataList;
            }
        }
        #endregion
        #region Implemenation

        /// <summary>
        /// Determines whether the specified usergroup id is in list.
        /// </summary>
        /// <param name="usergroupID">The usergroup ID.</param>
        /// <returns>
        /// 	<c>true</c> if the specified usergroup id is in list; otherwise, <c>false</c>.
        /// </returns>
        public override bool UsergroupInList(Guid usergroupID)
        {
            // A linear scan over the list's entries. It also builds the list on first use, so a
            // usergroup that exists in the directory is found even before any login.
            foreach (LicenseData licenseData in LocalLicenseDataList)
            {
                if (licenseData.ExtendedProperties.UsergroupID == usergroupID)
                {
                    return true;
                }
            }
            return false;
        }
        
        /// <summary>
        /// Start this license management.
        /// </summary>
        public override void Start()
        {
            // Runs a full login right away under the writer lock. FullLogin then schedules all
            // later full logins itself.
            using (ReaderWriterLockManager manager = new ReaderWriterLockManager(
                SyncObject, ReaderWriterLockTypeEnum.WriterLock))
            {
                // fire a full login at the startup
                FullLogin();
            }
        }

        /// <summary>
        /// Restart the full login
        /// </summary>
        /// <param name="timeUnits">Minutes</param>
        private void RestartFullLogin(Int32 timeUnits)
        {
            // Cancels any pending full-login task before scheduling a new one, so at most one is
            // queued. For example, timeUnits 180 queues FullLogin three hours from now.
            using (ReaderWriterLockManager manager = new ReaderWriterLockManager(
                SyncObject, ReaderWriterLockTypeEnum.WriterLock))
            {
                // first stop the full login timer
                StopFullLogin();

                // fire in timeUnits minutes
                _fullLoginTaskItem = new TaskTimer.TaskItem(DateTime.Now.AddMinutes(timeUnits),
                    new TaskTimerItemNoParamCallback(FullLogin));
                // TaskTimer calls FullLogin when the due time is reached, and FullLogin then calls
                // back into this method to schedule the next run.
                TaskTimer.Current.AddTaskItem(_fullLoginTaskItem);
            }
        }

        /// <summary>
        /// Stops the full login timer.
        /// </summary>
        private void StopFullLogin()
        {
            // Removes the pending task from the timer (when a timer exists), disposes it and
            // clears the field. This makes a second call a no-op.
            using (ReaderWriterLockManager manager = new ReaderWriterLockManager(
                SyncObject, ReaderWriterLockTypeEnum.WriterLock))
            {
                if (_fullLoginTaskItem != null)
                {
                    // remove the task
                    if (TaskTimer.Current != null)
                    {
                        TaskTimer.Current.RemoveTaskItem(_fullLoginTaskItem);
                    }      

                    // Dispose the task
                    _fullLoginTaskItem.Dispose();
                    _fullLoginTaskItem = null;
                }
            }
        }

        /// <summary>
        /// Full login
        /// </summary>
        private void FullLogin()
        {
            // In public mode no full login runs and nothing is rescheduled, so the periodic cycle
            // stops here.
            if (License.Management.IsPublic)
            {
                return;
            }

            using (ReaderWriterLockManager manager = new ReaderWriterLockManager(
                SyncObject, ReaderWriterLockTypeEnum.WriterLock))
            {
                // Marks the run as in progress so the per-usergroup Login calls defer validation
                // and result handling.
                _fullLoginStatus = FullLoginStatusEnum.InProgress;

                // Do a full login for each found usergroup in the license data list
                for (Int32 i = 0, iLen = LocalLicenseDataList.Count; i != iLen; ++i)
                {
                    LicenseData licenseData = LocalLicenseDataList[i];

                    // The status turns to Done just before the last usergroup's login. That last
                    // Login call therefore sees a status other than InProgress and runs
                    // ValidateProductKeys and ValidateLoginResult once for the whole run. With
                    // three entries, for example, this happens when i is 2.
                    if (i == iLen - 1)
                    {
                        _fullLoginStatus = FullLoginStatusEnum.Done;
                    }
                    
                    DoFullLoginForUsergroup(licenseData.ExtendedProperties.UsergroupID);

                    // A failed login inside DoFullLoginForUsergroup sets Aborted, which stops the
                    // remaining usergroups from being processed.
                    if (_fullLoginStatus == FullLoginStatusEnum.Aborted)
                    {
                        break;
                    }
                }

                // An aborted run retries after 180 minutes, any other outcome waits 1440 minutes.
                // With an empty list the loop never runs and the status stays InProgress, so the
                // longer delay applies.
                if (_fullLoginStatus == FullLoginStatusEnum.Aborted)
                {
                    RestartFullLogin(RESTART_ABORTED_FULL_LOGIN_TIME);
                }
                else
                {
                    RestartFullLogin(RESTART_FULL_LOGIN_TIME);
                }
            }
        }
        #region Login

        /// <summary>
        /// The default login with a fresh LoginContext. Which login type this runs depends on that
        /// context's defaults.
        /// </summary>
        public override void Login()
        {
            // Log in in the default case (current usergroupID and current login type)
            // after the _licenseDataList has been created

            Login(new LoginContext());
        }

        /// <summary>
        /// Do a full login for the given usergroup.
        /// </summary>
        /// <param name="usergroupID">Usergroup ID.</param>
        protected override void DoFullLoginForUsergroup(Guid usergroupID)
        {
            // Builds a profile-type context for one usergroup and runs the normal Login path with
            // it.
            ILoginContext loginContext = new LoginContext();
            loginContext.UsergroupID = usergroupID;

            loginContext.LoginType = LoginTypeEnum.Profile;
            Login(loginContext);
        }

        /// <summary>
        /// Validate product keys
        /// </summary>
        /// <param name="context">The login context.</param>
        protected override void Login(ILoginContext context)
        {
            // In public mode no request is sent: no counters change, no events fire and no timers
            // restart.
            if (License.Management.IsPublic)
            {
                return;
            }

            if (ActivityLog.Enabled)
            {
                ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup, ActivityStatusEnum.Progress, 
                    "Initiating License validation");
            }

            Boolean loginSuccessfull = false;

            // Receives the entries parsed from a profile reply. The data that matters is written
            // onto the entries of the local list by the parse methods.
            LicenseDataList licenseDataList = new LicenseDataList();

            // Make sure the Stop is not executed while the login process in this method is
            // executed. (Therefore this method on this object is locked before executing) Neither
            // Login can be called by multiple threads at the same time. (so therefore ReaderWriterLockTypeEnum.WriterLock)          
            ReaderWriterLockManager manager = new ReaderWriterLockManager(
                SyncObject, ReaderWriterLockTypeEnum.WriterLock);
            // Everything up to the finally block runs under the writer lock, so timer-driven and
            // caller-driven logins never overlap.
            try
            {
                //6. Stop login timer so that nobody else will call this method within 5 min. (for instance
                // the Timer timer) or until this method is finished with validating point 6. 
                // (remember – we are behind a lock here so no other thread can execute this method)
                Stop();

                try
                {
                    String url = string.Empty;
                    String body = string.Empty;

                    // A simple login puts the product codes into the URL. A profile login builds
                    // the URL and body for one usergroup. Any other type leaves both empty.
                    if (context.LoginType == LoginTypeEnum.SimpleLogin)
                    {
                        // Generate login information
                        GenerateSimpleLoginInformation(out url, out body);
                    }
                    else if (context.LoginType == LoginTypeEnum.Profile)
                    {
                        // Generate login information for the current usergroup
                        GenerateLoginInformation(context.UsergroupID, out url, out body);
                    }

                    Byte[] bodyBytes;
                    // An empty body becomes null bytes, so the request carries no payload.
                    if (String.IsNullOrEmpty(body))
                    {
                        bodyBytes = null;
                    }
                    else
                    {
                        bodyBytes = Encoding.UTF8.GetBytes(body);
                    }
                    XmlDocument xmlDoc = null;

                    // Do login and get the result back in an xml file
                    base.PerformRequest(url, bodyBytes, RequestTypeEnum.Login, out xmlDoc);
                    // A null reply or a document without nodes is treated as a failure and goes to
                    // the outer catch.
                    if (xmlDoc != null && xmlDoc.HasChildNodes)
                    {
                        XmlNode xmlNode = null;
                        string errorMessage = String.Empty;
                        String currentUserID = String.Empty;
                        String currentKey = String.Empty;

                        try
                        {
                            if (context.LoginType == LoginTypeEnum.SimpleLogin)
                            {
                                // Read the xml result into the license data list
                                errorMessage = ReadSimpleLoginResult(xmlDoc, GetLoginProductCodes());
                            }
                            else if (context.LoginType == LoginTypeEnum.Profile)
                            {
                                // Read the xml result into the license data list
                                errorMessage = ReadLoginResult(xmlDoc, licenseDataList);
                                // A profile reply with errors is rejected here, before GetProfile
                                // runs, so no profile data is fetched for a failed login.
                                if (!string.IsNullOrEmpty(errorMessage))
                                {
                                    throw new Exception(errorMessage);
                                }

                                // The UserID and Key nodes under LoginKey identify the session
                                // used for the follow-up profile request. Missing nodes leave
                                // empty strings.
                                if ((xmlNode = xmlDoc.SelectSingleNode("/LoginSystem/LoginKey/UserID")) != null)
                                {
                                    currentUserID = xmlNode.InnerText;
                                }
                                if ((xmlNode = xmlDoc.SelectSingleNode("/LoginSystem/LoginKey/Key")) != null)
                                {
                                    currentKey = xmlNode.InnerText;
                                }

                                GetProfile(currentUserID, currentKey, ref licenseDataList);
                            }
                            
                            // A simple login's error text goes through the same throw, so both
                            // login types end in the same catch.
                            if (!string.IsNullOrEmpty(errorMessage))
                            {
                                throw new Exception(errorMessage);
                            }

                            loginSuccessfull = true;

                            // When the full login is not in progress, this is for sure
                            if (_fullLoginStatus != FullLoginStatusEnum.InProgress)
                            {
                                // Validation runs only outside a full login in progress. Within
                                // FullLogin this means only during the last usergroup's login,
                                // once the status is Done.
                                ValidateProductKeys(LocalLicenseDataList);
                            }
                        }
                        catch (Exception ex)
                        {
                            // The reply is serialized and appended to the message so the failure
                            // log shows exactly what the login system returned. The exception is
                            // then handed to the outer catch.
                            xmlNode = xmlDoc.SelectSingleNode(
                                    "/LoginSystem/ShowMessage/Message");

                            StringBuilder xmlBuilder = new StringBuilder(1024);
                            using (StringWriter xmlStringWriter = new StringWriter(xmlBuilder))
                            {
                                xmlDoc.Save(xmlStringWriter);
                            }

                            throw new Exception(
                                ex.Message + "\nXML returned\n" + xmlBuilder.ToString());
                        }
                    }
                    else
                    {
                        // Something has gone terribly wrong
                        throw new Exception("License :: LoginError :: Empty result returned");
                    }

                    // Do settings based on results from login (5.1. is done here e.g.)
                    // 3. Update settings that is based on the outcome of the login results
                    //    form the loginserver – e.g.
                    if (loginSuccessfull)
                    {
                        // Any successful reply resets the streak of consecutive failures.
                        LoginFailureCount = 0;
                    }
                }
                catch (Exception ex)
                {
                    // Counts consecutive failures. The value is compared with 80 both here and in
                    // ValidateLoginResult.
                    LoginFailureCount += 1;

                    if (ExceptionLog.Enabled)
                    {
                        ExceptionLog.Publish(ex, ExceptionLevelEnum.Severe);
                    }
                    if (ActivityLog.Enabled)
                    {
                        ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup, ActivityStatusEnum.Error,
                            String.Format("License validation failed for {0} times", LoginFailureCount.ToString()));
                    }

                    // Flags the running full login so FullLogin stops after this usergroup and
                    // reschedules with the shorter retry delay.
                    if (_fullLoginStatus == FullLoginStatusEnum.InProgress)
                    {
                        _fullLoginStatus = FullLoginStatusEnum.Aborted;
                    }

                    // Read earlier login data from db if the program has not failed 80 times in a row
                    if (LoginFailureCount < 80)
                    {
                        // While fewer than 80 consecutive failures have occurred, the last
                        // persisted list replaces the in-memory one, so licensing continues on the
                        // earlier known data.
                        _licenseDataList = DataManager.Current.GetConfigurationValue(
                            "License", LICENSEDATALIST_DATABASE_KEY) as LicenseDataList;

                        // Nothing has been stored yet, so the list is rebuilt from the usergroup
                        // directory with fresh entries.
                        if (_licenseDataList == null)
                        {
                            // This case happened the first time on a clean installation 
                            // The statistic database table is empty so use the internal database
                            CreateLicenseDataList();
                        }

                        // Falling back to stored data counts as success for ValidateLoginResult,
                        // so the login timer is restarted and the success event fires.
                        loginSuccessfull = true;
                    }
                }

                // When the full login is not in progress, this is for sure
                if (_fullLoginStatus != FullLoginStatusEnum.InProgress)
                {
                    // Do special stuff based on the outcome of the login attempt
                    ValidateLoginResult(loginSuccessfull, LICENSEDATALIST_DATABASE_KEY);                    
                }
            }
            finally
            {
                // The lock is released explicitly in finally, so the closing activity log entry is
                // written outside the lock.
                manager.Dispose();
            }

            // The closing entry is logged whether the login succeeded, fell back or failed.
            if (ActivityLog.Enabled)
            {
                ActivityLog.LogActivityEvent(ActivityTypeEnum.Shutdown, ActivityStatusEnum.Progress,
                    "License validation ended");
            }
        }
        
        /// <summary>
        /// Do extra stuff based on the results of the login attempt (e.g. fire events, update config - 
        /// everything is set to be done in this method)
        /// </summary>
        /// <param name="loginSuccessfull">
        /// A value indicating whether login was successfull or not.
        /// </param>
        /// <param name="name">Name of the license data list</param>
        protected new void ValidateLoginResult(Boolean loginSuccessfull, String name)
        {
            // Decides the outcome from the global usergroup's entry and the failure streak. It
            // hides the base method, so calls made from this class use this version.
            LicenseData licenseData =
                LocalLicenseDataList.GetLicenseDataByUsergroupID(PluginUsergroupConstants.GLOBAL_USERGROUPID);

            Boolean isPermanentFailure = false;
            String errorMessage = String.Empty;
           
            // 3. Update settings that are based on the outcome of the login results e.g.
            // - Expired subscription
            // - Missing product key
            if (licenseData == null || licenseData.IsDisabled)
            {
                // A missing or disabled global entry is permanent regardless of the login outcome.
                errorMessage =
                    "Solution license not found or disabled. " +
                    "All accounts filtering will be disabled and the service shutdown.";
                isPermanentFailure = true;
            }
            // 4. Check if login should be terminated e.g. has the program failed 80 times in a row.
            else if (LoginFailureCount > 80)
            {
                // Only counts above 80 are permanent. At exactly 80 the Login fallback has not set
                // success and this branch does not apply, so neither branch below runs.
                errorMessage = "Login has failed " + LoginFailureCount + " times in a row. " +
                    "This is considered a permanent error and the service will shutdown. " +
                    "Please check the network connection.";
                isPermanentFailure = true;
            }

            // On permanent failure the current list is still persisted before the event fires.
            if (isPermanentFailure)
            {
                DataManager.Current.SetConfigurationValue("License", name, LocalLicenseDataList);

                if (ActivityLog.Enabled)
                {
                    ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup, ActivityStatusEnum.Error, errorMessage);
                }
                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(errorMessage, ExceptionLevelEnum.Severe);
                }

                this.FireOnLoginPermanentFailure();
            }
            else if (loginSuccessfull)
            {
                // Start timer for next login

                // 5. If the login is completely done – restart login task timer item so that it will login
                //    in the near future again.
                RestartTimer();
             
                if (loginSuccessfull)
                {
                    // Persists the list after each successful outcome, giving later failed logins
                    // a copy to fall back to.
                    DataManager.Current.SetConfigurationValue("License", name, LocalLicenseDataList);

                    this.FireOnLoginSuccessfull();
                }
            }
        }

        /// <summary>
        /// Generate the simple login url and body
        /// </summary>
        /// <param name="url">Url</param>
        /// <param name="body">Body</param>
        private void GenerateSimpleLoginInformation(out String url, out String body)
        {
            // The machine ID is derived from the hardware ID only, so it is the same for all
            // usergroups.
            String machineID = CreateMachineID(false);

            Int32 i = 0;
            body = String.Empty;
            String[] loginProductCodes = GetLoginProductCodes();

            foreach (String productCode in loginProductCodes)
            {
                // Numbers the product codes from 1. Two codes give
                // "&Login_Product(1)=…&Login_Product(2)=…".
                body += String.Format("&Login_Product({0})={1}", ++i, productCode);
            }

            // The product list built above is appended to the end of the query string. Argument
            // {4} supplies the prefix.
            url = String.Format(
                "{4}ProfileMulti/?Login_PartnerID={1}&Login_CurrentMachineID={2}&Login_Lang={3}{0}",
                body, 5.ToString(), machineID, "EN", "http://login.vendor.example/loginsystem/");
            // Clearing the body after it has been put into the URL means Login sends no payload
            // for a simple login.
            body = null;
        }

        /// <summary>
        /// Parses a profile login reply for every login product code and collects error text,
        /// joined by newlines. An empty return value means success. A global ERROR node skips all
        /// per-product processing.
        /// </summary>
        protected override string ReadLoginResult(XmlDocument xmlDoc, LicenseDataList licenseDataList)
        {
            XmlNode xmlNode = null;
            string userMessage = String.Empty;

            // The global ERROR node sets the message, and the non-empty message skips the whole
            // product loop below.
            if ((xmlNode = xmlDoc.SelectSingleNode("/LoginSystem/ERROR")) != null)
            {
                userMessage = "License :: LoginError :: " + xmlNode.InnerText;
            }

            // No errors
            if (string.IsNullOrEmpty(userMessage))
            {             
                // Iterate through all product ciphers
                String[] loginProductCodes = GetLoginProductCodes();
                // Each product is processed on its own. A failure adds a line to the message and
                // continues with the next code, so one bad product does not hide the results of
                // the others.
                foreach (String productCode in loginProductCodes)
                {
                    LicenseData licenseData = null;
                    String machineID = null;

                    // A product without a Success node is reported. Any global ShowMessage text is
                    // attached to help diagnose the failure.
                    if ((xmlNode = xmlDoc.SelectSingleNode(
                        "/LoginSystem/" + productCode + "/User/Success")) == null)
                    {
                        if (!String.IsNullOrEmpty(userMessage))
                        {
                            userMessage += Environment.NewLine;
                        }
                        userMessage += "License :: LoginError :: " + productCode + 
                            " :: No success parameter present";

                        if ((xmlNode = xmlDoc.SelectSingleNode(
                            "/LoginSystem/ShowMessage/Message")) != null)
                        {
                            userMessage += " ; Message == " + xmlNode.InnerText;
                        }

                        continue;
                    }

                    // Only the text before the first '-' of MachineID is validated and stored as
                    // the last machine ID. ParseLoginResult looks up the entry by the full node
                    // text.
                    if ((xmlNode = xmlDoc.SelectSingleNode(
                        "/LoginSystem/" + productCode + "/User/MachineID")) != null)
                    {
                        // Parse MachineID
                        machineID = GetMachineID(xmlNode.InnerText);

                        // Check whether machine ID is valid
                        if (!ValidateMachineID(productCode, machineID))
                        {
                            // An invalid machine ID is recorded and the product is skipped, so its
                            // license data is not parsed.
                            if (!String.IsNullOrEmpty(userMessage))
                            {
                                userMessage += Environment.NewLine;
                            }
                            userMessage += "Invalid MachineID returned";

                            continue;
                        }

                        // Parse login result
                        if (!ParseLoginResult(productCode, xmlDoc, out licenseData))
                        {
                            if (!String.IsNullOrEmpty(userMessage))
                            {
                                userMessage += Environment.NewLine;
                            }
                            userMessage += "Could not parse login result";

                            continue;
                        }
                    }
                    else
                    {
                        if (!String.IsNullOrEmpty(userMessage))
                        {
                            userMessage += Environment.NewLine;
                        }
                        userMessage += "Could not retrieve MachineID node";

                        continue;
                    }
                    
                    // Add license data
                    licenseDataList.Add(licenseData);

                    // When the machine ID reported for this product differs from the stored one,
                    // the change handler runs first and the new value is stored after it. The
                    // handler can therefore still read the old value.
                    String oldMachineID = GetLastMachineID(productCode, false);
                    String newMachineID = machineID;
                    if (oldMachineID != newMachineID)
                    {
                        OnMachineIDChanged(productCode, oldMachineID, newMachineID);
                        SetLastMachineID(productCode, machineID);
                    }
                }
            }

            return userMessage;
        }
               
        /// <summary>
        /// Checks one product's Success flag, machine ID and matching license entry, then copies
        /// the user and subscription fields onto that entry in the local list. Any missing piece
        /// makes the result false and stops the copying.
        /// </summary>
        protected override bool ParseLoginResult(string productCode, XmlDocument xmlDoc,
            out LicenseData licenseData)
        { 
            Boolean isValidLicense = true;
            licenseData = null;
            XmlNode xmlNode = null;
           
            if ((xmlNode = xmlDoc.SelectSingleNode("/LoginSystem/" + productCode + "/User/Success")) !=
                null)
            {
                // Only the text "1" counts as success. A missing Success node leaves the license
                // treated as valid.
                isValidLicense = xmlNode.InnerText == "1";
            }

            if(isValidLicense)
            {
                String machineID = String.Empty;
                if ((xmlNode = xmlDoc.SelectSingleNode(
                    "/LoginSystem/" + productCode + "/User/MachineID")) != null)
                {
                    machineID = xmlNode.InnerText;
                }

                // A missing or empty MachineID makes the product invalid.
                if (String.IsNullOrEmpty(machineID))
                {
                    isValidLicense = false;
                }

                if (isValidLicense)
                {
                    // The full MachineID text is used as the customer ID for the lookup. An
                    // unknown ID makes the product invalid.
                    licenseData = LocalLicenseDataList.GetLicenseDataByCustomerID(machineID);
                    if (licenseData == null)
                    {
                        isValidLicense = false;
                    }

                    if (isValidLicense)
                    {
                        // The entry must already hold a LicenseInfo for this product's key type.
                        // CreateLicenseData adds one for each login product code.
                        LicenseData.LicenseInfo licenseInfo = 
                            licenseData.GetLicenseInfo(ConvertProductCodeToLicenseKeyType(productCode));
                        if (licenseInfo == null)
                        {
                            isValidLicense = false;
                        }

                        if (isValidLicense)
                        {
                            // Each flag is overwritten only when its node is present. Otherwise
                            // the stored value stays, and any value other than "1" means false.
                            if ((xmlNode = xmlDoc.SelectSingleNode(
                                "/LoginSystem/" + productCode + "/User/UserDisabled")) != null)
                            {
                                licenseInfo.IsDisabled = xmlNode.InnerText == "1";
                            }

                            if ((xmlNode = xmlDoc.SelectSingleNode(
                                "/LoginSystem/" + productCode + "/User/UserID")) != null)
                            {
                                // Convert.ToUInt64 throws on non-numeric text. That exception
                                // leaves this method and is caught by Login's failure handling.
                                licenseData.UserID = Convert.ToUInt64(xmlNode.InnerText);
                            }

                            if ((xmlNode = xmlDoc.SelectSingleNode(
                                "/LoginSystem/" + productCode + "/User/UserPro")) != null)
                            {
                                licenseInfo.IsPro = xmlNode.InnerText == "1";
                            }

                            if ((xmlNode = xmlDoc.SelectSingleNode(
                                "/LoginSystem/" + productCode + "/User/UserDowngrade")) != null)
                            {
                                licenseInfo.IsDowngraded = xmlNode.InnerText == "1";
                            }

                            // The subscription end date is trimmed and parsed from ISO format onto
                            // the entry itself rather than onto the LicenseInfo.
                            if ((xmlNode = xmlDoc.SelectSingleNode(
                                "/LoginSystem/" + productCode + "/Subscription/ValidToUTC")) != null)
                            {
                                licenseData.SubscriptionValidTo =
                                    Conversion.ConvertFromISODate(xmlNode.InnerText.Trim(), true);
                            }
                        }
                    }
                }
            }

            // A valid product can still carry a message. Type ERROR turns the result invalid, and
            // INFORMATION passes the message text to the notification manager plugin. Types are
            // compared without case.
            if (isValidLicense)
            {
                if ((xmlNode = xmlDoc.SelectSingleNode(
                        "/LoginSystem/" + productCode + "/ShowMessage/Type")) != null &&
                        xmlNode.InnerText.Length > 0)
                {
                    if (xmlNode.InnerText.ToUpper() == "ERROR")
                    {
                        isValidLicense = false;
                    }
                    else if (xmlNode.InnerText.ToUpper() == "INFORMATION")
                    {
                        if ((xmlNode = xmlDoc.SelectSingleNode(
                            "/LoginSystem/" + productCode + "/ShowMessage/Message")) != null &&
                            xmlNode.InnerText.Length > 0)
                        {
                            // The notification manager is called by module GUID and method name
                            // through the plugin host, with Guid.Empty as the first argument and
                            // the Important log level.
                            Engine.Current.PluginHost.PluginMethodInvocation(NotificationManagerService.MODULE_GUID,
                                "AddImportantInformation",
                                new object[] { Guid.Empty, xmlNode.InnerText.Trim(),
                                    PellaLor.SMTP.Diagnostics.DatabaseLogLevelEnum.Important },
                                false);
                        }
                    }
                }
            }

            // The out value is always null on return. The changes above stay on the entry held in
            // the local list.
            licenseData = null;

            return isValidLicense;
        }

        /// <summary>
        /// Returns the text before the first '-', for example "abc-123" gives "abc". Text without a
        /// dash gives null.
        /// </summary>
        private static String GetMachineID(String innerText)
        {
            Int32 pos = innerText.IndexOf('-');
            if (pos != -1)
            {
                return innerText.Substring(0, pos);
            }

            return null;
        }

        /// <summary>
        /// Always reads the global usergroup's entry from the local list and ignores the list
        /// passed in. alreadyKnown is true whenever that entry exists, even if its UserID is still
        /// 0.
        /// </summary>
        protected override void GetAccountID(LicenseDataList licenseDataList, out UInt64 accountID, out Boolean alreadyKnown)
        {
            accountID = 0;
            alreadyKnown = false;

            LicenseData licenseData =
                LocalLicenseDataList.GetLicenseDataByUsergroupID(PluginUsergroupConstants.GLOBAL_USERGROUPID);
            if (licenseData != null)
            {
                accountID = licenseData.UserID;
                alreadyKnown = true;
            }            
        }

        /// <summary>
        /// Read login result which has a simple structure
        /// </summary>
        /// <param name="xmlDoc">Xml document</param>
        /// <param name="productCodes">Product codes</param>
        /// <returns>Empty string if result was successfully read, otherwise error message</returns>
        private String ReadSimpleLoginResult(XmlDocument xmlDoc,
            String[] productCodes)
        {
            // Updates entries from a reply that may contain several User nodes per product code,
            // matching each to an entry by MachineID. The returned message is the empty string it
            // starts with.
            String message = String.Empty;

            // Increase failed login count tag
            foreach (LicenseData licenseData in LocalLicenseDataList)
            {
                // Every entry's failure counter goes up first, and entries matched in the reply
                // are reset to 0 further down. The counter therefore counts consecutive simple
                // logins in which an entry got no update. ValidateProductKeys compares it with 80.
                licenseData.ExtendedProperties.FailedLoginCount += 1;
            }

            // Process result
            foreach (String productCode in productCodes)
            {
                // All User nodes under the product are processed, so one reply can update several
                // usergroups.
                foreach (XmlNode node in xmlDoc.SelectNodes(
                    "/LoginSystem/" + productCode + "/User"))
                {
                    String machineID = String.Empty;
                    String key = String.Empty;
                    String keyClass = String.Empty;

                    XmlNode xmlNode = null;
                    Boolean isTrial = false;

                    if ((xmlNode = node.SelectSingleNode("MachineID")) != null)
                    {
                        machineID = xmlNode.InnerText;
                    }

                    // A User node without MachineID is only logged as an unknown key.
                    if (!String.IsNullOrEmpty(machineID))
                    {
                        LicenseData licenseData =
                            LocalLicenseDataList.GetLicenseDataByCustomerID(machineID);

                        DateTime validTo = DateTime.MinValue;
                        DateTime validFrom = DateTime.MinValue;

                        // An unmatched MachineID, or an entry without a LicenseInfo for this key
                        // type, is skipped silently and keeps its increased failure counter.
                        if (licenseData != null)
                        {
                            // Get license key type
                            LicenseKeyTypeEnum licenseKeyType = ConvertProductCodeToLicenseKeyType(productCode);

                            // Get the license info object
                            LicenseData.LicenseInfo licenseInfo = licenseData.GetLicenseInfo(licenseKeyType);
                            // Once the entry and its LicenseInfo are found, the flags and dates
                            // are copied and the failure counter is reset, even if no key is
                            // added.
                            if (licenseInfo != null)
                            {
                                if ((xmlNode = node.SelectSingleNode("UserID")) != null)
                                {
                                    licenseData.UserID = Convert.ToUInt64(xmlNode.InnerText);
                                }

                                if ((xmlNode = node.SelectSingleNode("UserPro")) != null)
                                {
                                    licenseInfo.IsPro = xmlNode.InnerText == "1";
                                }

                                if ((xmlNode = node.SelectSingleNode("UserDowngrade")) != null)
                                {
                                    licenseInfo.IsDowngraded = xmlNode.InnerText == "1";
                                }

                                if ((xmlNode = node.SelectSingleNode("UserDisabled")) != null)
                                {
                                    licenseInfo.IsDisabled = xmlNode.InnerText == "1";
                                }

                                if ((xmlNode = node.SelectSingleNode("ValidToUTC")) != null)
                                {
                                    validTo = Conversion.ConvertFromISODate(xmlNode.InnerText, true);
                                }

                                if ((xmlNode = node.SelectSingleNode("UserTrial")) != null)
                                {
                                    isTrial = xmlNode.InnerText == "1";
                                }

                                if ((xmlNode = node.SelectSingleNode("Key")) != null)
                                {
                                    key = xmlNode.InnerText;
                                }

                                // A trial entry ends up with exactly one placeholder key of key
                                // class 100000. If it does not have exactly one key of this type,
                                // its keys are replaced by that placeholder. Otherwise only the
                                // end date is updated. validFrom stays MinValue in this method.
                                if (isTrial)
                                {
                                    if (licenseData.ProductKeysCount(licenseKeyType) != 1)
                                    {
                                        licenseData.ClearProductKeys(licenseKeyType);
                                        licenseData.ProductKeys.Add(
                                            new LicenseData.ProductKeyData(
                                                licenseKeyType,
                                                "11111111-1111-1111-111111111",
                                                100000,
                                                validFrom,
                                                validTo));
                                    }
                                    else
                                    {
                                        licenseData.SetValidTo(licenseKeyType, validTo);
                                    }
                                }
                                else if ((xmlNode = node.SelectSingleNode("KeyClass")) != null)
                                {
                                    // The key class is the KeyClass text after the product-code
                                    // prefix. With code "AB" and text "AB25" the value is 25. Text
                                    // that does not parse leaves 0 and adds no key.
                                    UInt32 keyClassValue = 0;
                                    Boolean hasSameKey = false;
                                    try
                                    {
                                        keyClassValue = Convert.ToUInt32(
                                            xmlNode.InnerText.Substring(productCode.Length));
                                    }
                                    catch { }

                                    if(keyClassValue != 0)
                                    {
                                        // Check if this key already exists
                                        foreach (LicenseData.ProductKeyData productKeyData in licenseData.ProductKeys)
                                        {
                                            // Keys are compared against all of the entry's keys of
                                            // every type, so a key already present is never added
                                            // twice.
                                            if (productKeyData.ProductKey == key)
                                            {
                                                hasSameKey = true;
                                                break;
                                            }
                                        }

                                        // Add new key
                                        if (!hasSameKey)
                                        {
                                            licenseData.ProductKeys.Add(
                                                new LicenseData.ProductKeyData(
                                                    licenseKeyType, 
                                                    key, 
                                                    keyClassValue, 
                                                    validFrom,
                                                    validTo));
                                        }
                                    }
                                }

                                // The login result is very valid because it has been possible 
                                // to update the license
                                licenseData.ExtendedProperties.FailedLoginCount = 0;
                            }
                        }
                    }
                    else
                    {
                        // Logs User nodes that carry no MachineID.
                        if (ActivityLog.Enabled)
                        {
                            ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup, ActivityStatusEnum.Progress,
                                "License :: ProductKey :: Unknown Product key");
                        }
                    }
                }
            }

            return message;
        }
        /// <summary>
        /// Get the license data
        /// </summary>
        /// <returns>License data</returns>
        public override LicenseDataList GetLicenseData()
        {
            // Returns the shared list under the writer lock, logging in again when more than one
            // minute has passed since the last refresh. Calls within the minute return the cached
            // list without any network request.
            using (ReaderWriterLockManager manager = new ReaderWriterLockManager(
                SyncObject, ReaderWriterLockTypeEnum.WriterLock))
            {
                // If the time has exceeded the maximum time, the login will be restarted
                if (DateTime.Now > _lastLicenseAccessTime.AddMinutes(LICENSE_ACCESS_CACHE_TIME))
                {
                    // Uses a default context, like the parameterless Login.
                    ILoginContext loginContext = new LoginContext();
                    Login(loginContext);

                    // The access time is updated after the login whether it succeeded or fell
                    // back, so a failing login system is contacted at most once per minute from
                    // here.
                    _lastLicenseAccessTime = DateTime.Now;
                }

                return LocalLicenseDataList;
            }
        }
       
        /// <summary>
        /// Get license data filtered on a usergroup
        /// </summary>
        /// <param name="usergroupID">Usergroup ID</param>
        /// <returns>License data</returns>
        public override LicenseDataList GetLicenseData(Guid usergroupID)
        {
            // Wraps the single entry for the usergroup in a new list. Unlike the parameterless
            // overload, this one never triggers a login.
            using (ReaderWriterLockManager manager = new ReaderWriterLockManager(
                SyncObject, ReaderWriterLockTypeEnum.WriterLock))
            {
                LicenseDataList licenseDataList = new LicenseDataList();
                licenseDataList.Add(
                    LocalLicenseDataList.GetLicenseDataByUsergroupID(usergroupID));

                return licenseDataList;
            }
        }

        /// <summary>
        /// Perform a login at a certain login context
        /// </summary>
        /// <param name="usergroupID">Usergroup ID</param>
        public override void ForceLogin(Guid usergroupID)
        {
            // Runs a profile login for one usergroup at once, without waiting for the next full
            // login.
            using (ReaderWriterLockManager manager = new ReaderWriterLockManager(
                SyncObject, ReaderWriterLockTypeEnum.WriterLock))
            {
                DoFullLoginForUsergroup(usergroupID);
            }
        }

        /// <summary>
        /// For each non-global usergroup, counts users with each feature flag and compares the
        /// counts with licensed limits. Where a group is over its limit or its license cannot be
        /// used, it clears flags on cloned users and writes them back to the directory. Any
        /// exception is logged as severe and not rethrown.
        /// </summary>
        protected override void ValidateProductKeys(LicenseDataList licenseDataList)
        {
            if (License.Management.IsPublic)
            {
                return;
            }

            // Each entry holds the usergroup ID and the remaining spam and virus capacity. A
            // negative value means flags must be cleared, and Int64.MinValue means every flagged
            // user is affected.
            List<Triplet<Guid, Int64, Int64>> usergroupDisableCount =
                new List<Triplet<Guid, Int64, Int64>>(licenseDataList.Count);

            try
            {
                // userList is read once and used for both counting and cloning, so both passes see
                // the same set of users.
                IUserDirectory userDirectory =
                    ObjectContainer.ResolveSingleton<UserDirectoryProvider>().Current;
                PluginUserList userList = userDirectory.AllUsers;
                PluginUserList newUserList = new PluginUserList();
                // The antivirus key type is checked only when an antivirus engine is available.
                // Otherwise virusCheckMaxCount stays 0.
                List<LicenseKeyTypeEnum> keyList = new List<LicenseKeyTypeEnum>(2);
                keyList.Add(SMTPLicenseKeyTypeEnum.SMTPGatewayServer);
                if (Configuration.AntivirusEngineAvailable)
                {
                    keyList.Add(SMTPLicenseKeyTypeEnum.VIRUSfighterServer);
                }

                #region Count disabled mailboxes and users that have exceeded the max failure limit

                // Groups without any flagged user add no triplet and are never touched in the
                // second pass.
                for (Int32 i = 0; i != licenseDataList.Count; ++i)
                {
                    // count of spam filtering users
                    Int64 currentSpamFilteringUserCount = 0;
                    // count of virus check users
                    Int64 currentVirusCheckUserCount = 0;

                    Int64 spamFilteringMaxCount = 0;
                    Int64 virusCheckMaxCount = 0;

                    Guid usergroupID = licenseDataList[i].ExtendedProperties.UsergroupID;

                    LicenseData licenseData = licenseDataList[i];

                    // The global usergroup holds the solution license and has no counted users.
                    if (usergroupID != PluginUsergroupConstants.GLOBAL_USERGROUPID)
                    {
                        PluginUserList usergroupUserList =
                            userList.GetUsergroupUsers(usergroupID);

                        for (Int32 j = 0; j != usergroupUserList.Count; ++j)
                        {
                            // count spam filtering
                            ISMTPUser user = usergroupUserList[j] as ISMTPUser;
                            // Users with the UserDeletion flag are counted against the gateway
                            // key, and users with UserVirusUpdate against the antivirus key.
                            if ((user.UserState & UserStateEnum.UserDeletion) ==
                                UserStateEnum.UserDeletion)
                            {
                                currentSpamFilteringUserCount++;
                            }

                            // count virus check
                            if ((user.UserState & UserStateEnum.UserVirusUpdate) ==
                                UserStateEnum.UserVirusUpdate)
                            {
                                currentVirusCheckUserCount++;
                            }
                        }

                        if (!(currentSpamFilteringUserCount == 0 &&
                            currentVirusCheckUserCount == 0))
                        {
                            // Limits are looked up only while no license type is disabled and
                            // fewer than 80 simple-login updates have been missed in a row.
                            if (!licenseData.IsAnyLicenseTypeDisabled &&
                                licenseData.ExtendedProperties.FailedLoginCount < 80)
                            {
                                foreach (SMTPLicenseKeyTypeEnum key in keyList)
                                {
                                    LicenseKeyCheckStateEnum licenseKeyCheckState;
                                    UInt32 licenseCount;

                                    UInt32 currentUserCount = 0;

                                    // Each key type is checked against its own user count.
                                    if (key == SMTPLicenseKeyTypeEnum.SMTPGatewayServer)
                                    {
                                        currentUserCount = (UInt32)currentSpamFilteringUserCount;
                                    }
                                    else if (key == SMTPLicenseKeyTypeEnum.VIRUSfighterServer)
                                    {
                                        currentUserCount = (UInt32)currentVirusCheckUserCount;
                                    }

                                    // When the check result lacks InLicenseLimit, the max count
                                    // stays 0. The delta is then minus the current count, so every
                                    // flagged user of that type is cleared.
                                    licenseDataList.HasValidLicense(key, 
                                        currentUserCount, 
                                        out licenseKeyCheckState, 
                                        out licenseCount, 
                                        usergroupID);

                                    if ((licenseKeyCheckState & LicenseKeyCheckStateEnum.InLicenseLimit) ==
                                        LicenseKeyCheckStateEnum.InLicenseLimit)
                                    {
                                        if (key == SMTPLicenseKeyTypeEnum.SMTPGatewayServer)
                                        {
                                            spamFilteringMaxCount = licenseCount;
                                        }
                                        else if (key == SMTPLicenseKeyTypeEnum.VIRUSfighterServer)
                                        {
                                            virusCheckMaxCount = licenseCount;
                                        }
                                    }
                                }
                                // Spare capacity per feature. For example, a limit of 10 with 13
                                // flagged users gives -3.
                                usergroupDisableCount.Add(
                                    new Triplet<Guid, Int64, Int64>(usergroupID, 
                                        spamFilteringMaxCount - currentSpamFilteringUserCount,
                                        virusCheckMaxCount - currentVirusCheckUserCount));

                                if (ActivityLog.Enabled)
                                {
                                    // Only warnings are logged here. The actual changes happen in
                                    // the second pass.
                                    if (spamFilteringMaxCount - currentSpamFilteringUserCount < 0)
                                    {
                                        ActivityLog.LogActivityEvent(ActivityTypeEnum.Unspecified,
                                            ActivityStatusEnum.Warning,
                                            String.Format("Disabling all users for usergroup {0} due to unsufficient number of spam licenses",
                                                usergroupID));
                                    }

                                    if (virusCheckMaxCount - currentVirusCheckUserCount < 0)
                                    {
                                        ActivityLog.LogActivityEvent(ActivityTypeEnum.Unspecified,
                                            ActivityStatusEnum.Warning,
                                            String.Format("Disabling all users for usergroup {0} due to unsufficient number of virus licenses",
                                                usergroupID));
                                    }
                                }
                            }
                            else
                            {
                                // Int64.MinValue stays negative however many users are counted
                                // back, so every flagged user in the group is cleared.
                                usergroupDisableCount.Add(
                                    new Triplet<Guid, Int64, Int64>(usergroupID,
                                        Int64.MinValue,
                                        Int64.MinValue));

                                if (ActivityLog.Enabled)
                                {
                                    if (licenseData.IsAnyLicenseTypeDisabled)
                                    {
                                        ActivityLog.LogActivityEvent(ActivityTypeEnum.Unspecified,
                                            ActivityStatusEnum.Warning,
                                            String.Format("Disabling all users for usergroup {0} due to disabled license",
                                                usergroupID));
                                    }
                                    else if (licenseData.ExtendedProperties.FailedLoginCount >= 80)
                                    {
                                        ActivityLog.LogActivityEvent(ActivityTypeEnum.Unspecified,
                                            ActivityStatusEnum.Warning,
                                            String.Format("Disabling all users for usergroup {0} due to the exceeded maximum failure login count",
                                                usergroupID));
                                    }
                                    else
                                    {
                                        ActivityLog.LogActivityEvent(ActivityTypeEnum.Unspecified,
                                            ActivityStatusEnum.Warning,
                                            String.Format("Disabling all users for usergroup {0}",
                                                usergroupID));
                                    }
                                }
                            }
                        }
                    }
                }

                #endregion

                #region Disable users
                // Second pass: only triplets with a negative value lead to changes.
                for (Int32 i = 0; i != usergroupDisableCount.Count; ++i)
                {
                    Triplet<Guid, Int64, Int64> triplet = usergroupDisableCount[i];

                    // check whether action should be performed
                    if (triplet.Second < 0 ||
                        triplet.Third < 0)
                    {
                        // The group's users are taken again from the same userList snapshot used
                        // for counting.
                        PluginUserList usergroupUserList = userList.GetUsergroupUsers(triplet.First);

                        Int64 spamFilteringUserDelta = triplet.Second;
                        Int64 virusCheckUserDelta = triplet.Third;

                        // Every user of an affected group is cloned and added to the new list,
                        // including users whose flags are not changed.
                        for (Int32 j = 0; j != usergroupUserList.Count; ++j)
                        {
                            // clone the user object
                            ISMTPUser user = usergroupUserList[j].Clone() as ISMTPUser;

                            // disable spam filtering for the user
                            if (spamFilteringUserDelta < 0)
                            {
                                if ((user.UserState & UserStateEnum.UserDeletion) ==
                                    UserStateEnum.UserDeletion)
                                {
                                    // Subtracting the flag value clears a flag that is known to be
                                    // set. Each cleared user brings the delta one step closer to
                                    // zero, so with -3 the first three flagged users in list order
                                    // lose the flag.
                                    user.UserState -= UserStateEnum.UserDeletion;
                                    spamFilteringUserDelta += 1;
                                }
                            }

                            // disable virus checking for the user
                            if (virusCheckUserDelta < 0)
                            {
                                if ((user.UserState & UserStateEnum.UserVirusUpdate) ==
                                    UserStateEnum.UserVirusUpdate)
                                {
                                    user.UserState -= UserStateEnum.UserVirusUpdate;
                                    virusCheckUserDelta += 1;
                                }
                            }

                            // copy the user object to the new user list
                            newUserList.Add(user);
                        }
                    }
                }

                // The directory is updated and the validation-error event fires only when at least
                // one group was affected.
                if (newUserList.Count != 0)
                {
                    userDirectory.SetUserList(newUserList);
                    this.FireOnLoginLicenseValidationError();
                }
                #endregion
            }
            catch (Exception ex)
            {
                // A failure anywhere leaves the directory unchanged, unless SetUserList had
                // already run.
                ExceptionLog.Publish(ex, ExceptionLevelEnum.Severe);
            }
        }

        /// <summary>
        /// Parses the result of get profile call.
        /// </summary>
        /// <param name="productCode">Product code.</param>
        /// <param name="xmlDoc">The xml doc that contains result.</param>
        /// <param name="productKeyList">List of product keys that is returned.</param>
        /// <returns></returns>
        protected override Boolean ParseGetProfileResult(String productCode, XmlDocument xmlDoc, 
            out List<LicenseData.ProductKeyData> productKeyList)
        {
            // Create a new product key list
            productKeyList = new List<LicenseData.ProductKeyData>();

            // Parses one product's profile reply onto the entry whose customer ID equals the
            // User/Account text. It replaces that entry's keys of this type with the complete
            // ProductKey entries in the reply, or with a trial key when there are none. It always
            // returns true.
            XmlNode xmlNode = null;
            String machineID = String.Empty;

            // Get machine ID
            if ((xmlNode = xmlDoc.SelectSingleNode(
                "/LoginSystem/" + productCode + "/User/Account")) != null)
            {
                machineID = xmlNode.InnerText;

                LicenseData licenseData = LocalLicenseDataList.GetLicenseDataByCustomerID(machineID);
                DateTime validFrom = DateTime.MinValue;
                DateTime validTo = DateTime.MinValue;

                if (licenseData != null)
                {
                    // The product code, UserID and session key (LoginKey) are stored on the entry.
                    // SendNotificationEmail and SendDeletedByUserEmail need LoginKey and a
                    // non-zero UserID.
                    licenseData.ProductCode = productCode;

                    if ((xmlNode = xmlDoc.SelectSingleNode(
                        "/LoginSystem/" + productCode + "/User/UserID")) != null)
                    {
                        licenseData.UserID = Convert.ToUInt64(xmlNode.InnerText);
                    }

                    if ((xmlNode = xmlDoc.SelectSingleNode(
                        "/LoginSystem/LoginKey/Key")) != null)
                    {
                        licenseData.LoginKey = xmlNode.InnerText;
                    }

                    // Keys of this type are cleared before parsing, so keys no longer in the reply
                    // disappear.
                    LicenseKeyTypeEnum ltype = ConvertProductCodeToLicenseKeyType(productCode);

                    // Will be refreshed
                    licenseData.ClearProductKeys(ltype);

                    // Product keys

                    foreach (XmlNode node in xmlDoc.SelectNodes(
                        "/LoginSystem/" + productCode + "/Subscription/ProductKeys/ProductKey"))
                    {
                        String key = null;
                        String keyClass = null;
                        validFrom = DateTime.MinValue;
                        validTo = DateTime.MinValue;

                        if ((xmlNode = node.SelectSingleNode("Key")) != null)
                        {
                            key = xmlNode.InnerText;
                        }

                        if ((xmlNode = node.SelectSingleNode("KeyClass")) != null)
                        {
                            keyClass = xmlNode.InnerText;
                        }

                        if ((xmlNode = node.SelectSingleNode("ValidFrom")) != null)
                        {
                            validFrom = Conversion.ConvertFromISODate(xmlNode.InnerText, true);
                        }

                        if ((xmlNode = node.SelectSingleNode("ValidTo")) != null)
                        {
                            validTo = Conversion.ConvertFromISODate(xmlNode.InnerText, true);
                        }
                        
                        // A ProductKey entry is kept only if it has a key, a key class and both
                        // dates. Incomplete entries are dropped silently.
                        if (key != null && keyClass != null && 
                            validFrom != DateTime.MinValue && validTo != DateTime.MinValue)
                        {
                            // The key class is the text after the product-code prefix. Non-numeric
                            // text throws out of this method.
                            UInt32 theKeyClass = Convert.ToUInt32(keyClass.Substring(productCode.Length));

                            licenseData.ProductKeys.Add(
                                new LicenseData.ProductKeyData(ltype, key, theKeyClass, validFrom, validTo));
                        }
                    }

                    // Trial period
                    if (licenseData.ProductKeysCount(ltype) == 0)
                    {
                        validTo = DateTime.MinValue;
                        validFrom = DateTime.MinValue;

                        if ((xmlNode = xmlDoc.SelectSingleNode(
                            "/LoginSystem/" + productCode + "/Product/Created")) != null)
                        {
                            validFrom = Conversion.ConvertFromISODate(xmlNode.InnerText, true);
                        }

                        // Without any keys, a trial key is derived: it starts at the product's
                        // Created time and ends 30 days later, unless ValidToUTC gives an explicit
                        // end. Created on day D gives an end on day D+30.
                        validTo = validFrom.AddDays(30);

                        if ((xmlNode = xmlDoc.SelectSingleNode(
                        "/LoginSystem/" + productCode + "/Subscription/ValidToUTC")) != null)
                        {
                            validTo = Conversion.ConvertFromISODate(xmlNode.InnerText, true);
                        }

                        // When Created is missing, validFrom stays MinValue and no trial key is
                        // added.
                        if (validFrom != DateTime.MinValue)
                        {
                            licenseData.ProductKeys.Add(
                                new LicenseData.ProductKeyData(
                                    ConvertProductCodeToLicenseKeyType(productCode),
                                    "11111111-1111-1111-111111111", 100000, validFrom, validTo));
                        }
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// A no-op. This class reads product keys through ParseGetProfileResult and
        /// ReadSimpleLoginResult instead.
        /// </summary>
        protected override void SetLicenseDataList(string currentProduct, ref LicenseDataList licenseDataList, ref List<LicenseData.ProductKeyData> productKeyList)
        {
            // Empty. Not needed to support hosted
        }

        /// <summary>
        /// Resets the list to one fresh entry per usergroup in the directory. It is called lazily
        /// by LocalLicenseDataList and by Login's fallback when nothing is stored.
        /// </summary>
        private void CreateLicenseDataList()
        {
            IUsergroupList usergroupList;

            using (ReaderWriterLockManager manager = new ReaderWriterLockManager(
                SyncObject, ReaderWriterLockTypeEnum.WriterLock))
            {
                // Get all usergroups
                usergroupList = ObjectContainer.ResolveSingleton<IUsergroupDirectoryProvider>().Current.Usergroups;
                
                // An existing list is cleared rather than replaced, so every reference to it sees
                // the rebuilt contents.
                if (_licenseDataList == null)
                {
                    _licenseDataList = new LicenseDataList();
                }
                else
                {
                    _licenseDataList.Clear();
                }

                foreach (IUsergroup usergroup in usergroupList)
                {
                    AddNewUsergroupInternal(usergroup.UsergroupID);
                }
            }
        }

        /// <summary>
        /// The entry is added synchronously so it is usable at once. The remote login then runs in
        /// the background with Guid.Empty as mailbox, so no hosted mailbox fields are sent.
        /// </summary>
        public override void AddNewUsergroup(Guid usergroupID)
        {
            AddNewUsergroupInternal(usergroupID);
            AsyncInvoke.FireAndForget(
                new PerformLoginNewUsergroupInternalDelegate(PerformLoginNewUsergroupInternal),
                usergroupID, Guid.Empty);
        }

        /// <summary>
        /// Appends an entry without checking for an existing one, so calling it twice for the same
        /// usergroup adds two entries.
        /// </summary>
        private void AddNewUsergroupInternal(Guid usergroupID)
        {
            LicenseData licenseData;

            using (ReaderWriterLockManager manager = new ReaderWriterLockManager(
                SyncObject, ReaderWriterLockTypeEnum.WriterLock))
            {
                licenseData = CreateLicenseData(usergroupID);
                LocalLicenseDataList.Add(licenseData);
            }
        }

        /// <summary>
        /// Create license data
        /// </summary>
        /// <param name="usergroupID">Usergroup ID</param>
        /// <returns></returns>
        private LicenseData CreateLicenseData(Guid usergroupID)
        {
            // A new entry with the usergroup ID, its customer ID and one empty LicenseInfo per
            // login product code. Parse methods later fill these in by key type.
            LicenseData licenseData = new LicenseData();
            licenseData.ExtendedProperties.UsergroupID = usergroupID;
            licenseData.ExtendedProperties.CustomerID = GenerateCustomerID(usergroupID);

            // Make line for each product code
            String[] productCodes = base.GetLoginProductCodes();
            SMTPLicenseKeyTypeEnum licenseKeyType;
            LicenseData.LicenseInfo licenseInfo;
            foreach (String productCode in productCodes)
            {
                licenseKeyType = base.ConvertProductCodeToLicenseKeyType(productCode) as SMTPLicenseKeyTypeEnum;
                licenseInfo = new LicenseData.LicenseInfo();
                licenseInfo.LicenseKeyType = licenseKeyType;

                licenseData.LicenseInfos.Add(licenseInfo);
            }

            return licenseData;
        }

        /// <summary>
        /// Create md5 hash digest
        /// </summary>
        /// <param name="msg">Message to create md5 from</param>
        /// <returns>MD5 digest</returns>
        private static String GenerateMD5Hash(String msg)
        {
            // Returns the MD5 digest of msg as given by Hashing.MD5Hash.
            return Hashing.MD5Hash(msg);
        }

        /// <summary>
        /// Both outputs are the same customer ID for the usergroup.
        /// </summary>
        protected override void CreateMachineIDs(out String machineID, out String lastMachineID,
            Guid usergroupID)
        {
            machineID = GenerateCustomerID(usergroupID);
            lastMachineID = machineID;
        }

        // Execute PerformLoginNewUsergroupInternal asynchronously
        private delegate void PerformLoginNewUsergroupInternalDelegate(Guid usergroupID, Guid mailboxID);
        /// <summary>
        /// Sends the first login for a new usergroup, processes the reply, then runs a profile
        /// login for it. In public mode it does nothing. It runs on a fire-and-forget thread from
        /// AddNewUsergroup or synchronously from LoginNewUsergroup.
        /// </summary>
        private void PerformLoginNewUsergroupInternal(Guid usergroupID, Guid mailboxID)
        {
            if (License.Management.IsPublic)
            {
                return;
            }

            String customerID;
            String productKeyList;

            using (ReaderWriterLockManager manager = new ReaderWriterLockManager(
                SyncObject, ReaderWriterLockTypeEnum.WriterLock))
            {
                // Get customer ID
                customerID = LocalLicenseDataList.GetLicenseDataByUsergroupID(
                    usergroupID).ExtendedProperties.CustomerID;

                // Keeps the raw customer ID for Login_LastMachineID before the checksum suffix is
                // added.
                String oldCustomerID = customerID;

                productKeyList = String.Empty;

                // Generate main login URL
                String url = String.Empty;
                // The body carries the usergroup's company data and, when a mailbox is given, the
                // hosted mailbox fields.
                String body = GenerateBody(usergroupID, productKeyList, mailboxID);

                if (String.IsNullOrEmpty(customerID))
                {
                    throw new Exception("Could not generate machineID");
                }

                // The current machine ID sent is the customer ID plus "-" and its checksum,
                // URL-encoded as a whole.
                customerID = 
                    Functions.UrlEncode(
                    customerID + "-" + LicenseManagement.CreateMachineIDChecksum(customerID));

                // The OS version, bitness, type and name and the product version are added as
                // query parameters.
                url = String.Format(
                    "http://login.vendor.example/loginsystem/Profile/?Login_key=1{0}&Login_PartnerID={1}&Login_CurrentMachineID={2}&Login_LastMachineID={3}&General_OS_Version={4}&General_OS_Bit={5}&General_OS_Type={6}&General_OS_Name={7}&General_SoftwareVersion={8}",
                    url,
                    Common.Configuration.PartnerID,
                    customerID,
                    Functions.UrlEncode(oldCustomerID),
                    Functions.UrlEncode(GeneralWindowsVersion()),
                    EnvironmentEx.Is64BitMode ? "64" : "32",
                    GeneralOSType(),
                    Functions.UrlEncode(OSInfoEx.GetOperatingSystemName() + " " +
                        OSInfoEx.GetOperatingProductType()),
                    Functions.UrlEncode(EnvironmentEx.ProductVersion));

                Byte[] bodyBytes = Encoding.UTF8.GetBytes(body);
                XmlDocument xmlDoc = null;
                base.PerformRequest(url, bodyBytes, RequestTypeEnum.Login, out xmlDoc);
                if (xmlDoc != null && xmlDoc.HasChildNodes)
                {
                    // The reply is parsed into a throwaway list. Its effects are the updates to
                    // the local entries and the machine-ID change handling.
                    ReadLoginResult(xmlDoc, new LicenseDataList());
                }

                // A profile login follows so the new usergroup gets its UserID, session key and
                // product keys.
                DoFullLoginForUsergroup(usergroupID);

                // Resetting the access time makes the next GetLicenseData call log in again.
                _lastLicenseAccessTime = DateTime.MinValue;
            }
        }

        /// <summary>
        /// Generates the custom body of the login.
        /// </summary>
        /// <param name="usergroupID">Usergroup ID</param>
        /// <param name="body">Body that contains the product information</param>
        /// <param name="mailboxID">Mailbox ID</param>
        /// <returns>String with custom body.</returns>
        private string GenerateBody(Guid usergroupID, string body, Guid mailboxID)
        {
            // Adds the hosted mailbox fields to the standard body when mailboxID is non-empty and
            // names a database directory user. Otherwise the standard body is returned unchanged.
            String ret = GenerateBody(usergroupID, body);

            if (mailboxID != Guid.Empty)
            {
                IDatabaseDirectoryUser mailbox =
                    ObjectContainer.ResolveSingleton<UserDirectoryProvider>().Current.AllUsers.GetUser(mailboxID)
                    as IDatabaseDirectoryUser;

                // The hosted fields are the mailbox's reset-password URL, its username and the MX
                // record value. The MX value is not URL-encoded.
                if (mailbox != null)
                {
                    ret = String.Format(
                        "{0}&Product_HOSTED_URL={1}&Product_HOSTED_LOGIN={2}&Product_HOSTED_IP_ADDRESS={3}",
                        ret,
                        Functions.UrlEncode(PellaLor.SMTP.Security.SMTPResetPasswordAssistant.GetResetPasswordUrl(mailbox)),
                        Functions.UrlEncode(mailbox.Username),
                        GetMXRecordValue());
                }
            }

            return ret;
        }

        /// <summary>
        /// Find IP address
        /// </summary>
        /// <returns>IP address</returns>
        private static String FindIPAddress()
        {
            // Returns the only address when there is exactly one, otherwise the first one that is
            // not 127.0.0.1. With no addresses, or only loopback ones, it returns an empty string.
            IPConfig ipConfig = new IPConfig();
            String ipAddress = String.Empty;

            if (ipConfig.IPAddresses.Length == 1)
            {
                ipAddress = ipConfig.IPAddresses[0].ToString();
            }
            else
            {
                // More than one IP address returned, remove 127.0.0.1
                List<System.Net.IPAddress> ipAddressArray =
                    new List<System.Net.IPAddress>(ipConfig.IPAddresses);

                foreach (System.Net.IPAddress tempIP in ipAddressArray)
                {
                    if (!Functions.StringCompareIgnoreCase(tempIP.ToString(), "127.0.0.1"))
                    {
                        ipAddress = tempIP.ToString();
                        break;
                    }
                }
            }

            return ipAddress;
        }

        /// <summary>
        /// Get MX record value
        /// </summary>
        /// <returns>MX record value</returns>
        private static String GetMXRecordValue()
        {
            // Reads MXRecordValue from the first Hosted/NotificationEmail section of the
            // configuration file. Any error is ignored, and the finally block falls back to this
            // machine's IP address.
            String mailogic_MXRecordValue = String.Empty;
            try
            {

                // Retrieve MX record value from the configuration file
                String configurationFilePath = System.IO.Path.Combine(
                    Configuration.ConfigurationPath,
                    Configuration.AppSettings["ConfigurationFile"]);

                using (ConfigurationFileManager cfm = new ConfigurationFileManager(configurationFilePath))
                {
                    // A missing section leaves the value empty, which triggers the IP fallback.
                    Boolean exist = cfm.SectionExist("Hosted/NotificationEmail");

                    if (exist)
                    {
                        List<ConfigurationFileManager.ConfigurationFileSection> tableResult =
                            cfm.GetSection("Hosted/NotificationEmail");

                        if (tableResult != null && tableResult.Count > 0)
                        {
                            mailogic_MXRecordValue = tableResult[0].GetString("MXRecordValue", string.Empty);
                        }
                    }
                }
            }
            catch
            {
            }
            finally
            {
                // If the MX-record setting could not be located in the config file
                // get the IP address instead.
                if (String.IsNullOrEmpty(mailogic_MXRecordValue))
                {
                    // Runs even after an exception, so the method always returns either the
                    // configured value or an address found locally.
                    mailogic_MXRecordValue = FindIPAddress();
                }
            }

            return mailogic_MXRecordValue;
        }

        /// <summary>
        /// Generates the body of the login.
        /// </summary>
        /// <returns>String with body.</returns>
        protected override String GenerateBody(Guid usergroupID, String body)
        {
            // Builds the form-encoded login body: numbered product entries, antivirus engine
            // versions, the usergroup's company and address fields, and enabled-user counts. The
            // body argument is appended at the very end. It throws when the usergroup is not in
            // the directory.
            Int32 i = 0;
            String[] productCodes = GetLoginProductCodes();
            foreach (String productCode in productCodes)
            {
                // Only the two product codes matched here are sent, and the counter grows only for
                // them. Two matching codes give entries numbered 1 and 2.
                if (productCode == "SYNENOR")
                {
                    body += String.Format("&Login_Product({0})={1}", ++i, productCode);
                }
                else if (productCode == "VFSMTP")
                {
                    String engineVersion = String.Empty;
                    String dbVersion = String.Empty;
                    DateTime buildDate = DateTime.MinValue;

                    AntivirusCore antivirus = null;

                    // The antivirus instance is disposed in finally even if reading its engine
                    // information throws. If it is unavailable, empty versions are sent.
                    try
                    {
                        antivirus = AntivirusCore.Current;

                        if (antivirus != null)
                        {
                            antivirus.GetEngineInformation(out engineVersion, out dbVersion,
                                out buildDate);
                        }
                    }
                    finally
                    {
                        if (antivirus != null)
                        {
                            antivirus.Dispose();
                            antivirus = null;
                        }
                    }

                    body += String.Format("&Login_Product({0})={1}&AntivirusEngineVersion={2}" +
                        "&AntivirusDefinitionVersion={3}",
                        ++i, productCode, Functions.UrlEncode(engineVersion), Functions.UrlEncode(dbVersion));
                }
            }

            // Basic login system information
            IUsergroup currentUsergroup =
                ObjectContainer.ResolveSingleton<IUsergroupDirectoryProvider>().Current
                .Usergroups.GetUsergroup(usergroupID);
            // Without a usergroup no body can be built. The exception propagates to the caller.
            if (currentUsergroup == null)
            {
                throw new Exception("Usergroup not found");
            }

            // The contact email is split into mailbox and domain, which are sent as Login_Username
            // and Login_Site.
            EmailAddressData emailData =
                MailStrategy.SplitEmailAddress(currentUsergroup.CompanyContactEmail);

            PluginUserList pluginUserList = ObjectContainer.ResolveSingleton<UserDirectoryProvider>().Current
                .AllUsers.GetUsergroupUsers(usergroupID);
            UInt32 enabledFilterUserCount;
            UInt32 enabledAntivirusUserCount;
            // These counts are the filter- and antivirus-enabled users of this usergroup only.
            pluginUserList.GetEnabledUsers(out enabledFilterUserCount, out enabledAntivirusUserCount);

            // Login_Schema is the numeric value of the Hosted schema. Product_AntivirusInstalled
            // is always "1", and the passed-in body is added as {19}.
            String loginInformation =
                String.Format(
                "Login_Lang={0}&Login_Schema={1}&" +
                "Product_FrameworkVersion={2}&Product_CompanyName={3}&" +
                "Product_CompanyEmail={4}&Product_CompanyContact={5}&" +
                "Product_FilterEnabledUsers={6}&Product_AntivirusEnabledUsers={7}" +
                "&Product_AntivirusInstalled={8}&Product_CoreVersion={9}" +
                "&Product_InstallationID={10}" +
                "&Login_Username={11}&Login_Site={12}&Product_HOSTED_City={13}" +
                "&Product_HOSTED_Address={14}&Product_HOSTED_Country={15}&Product_HOSTED_ZipCode={16}" +
                "&Product_HOSTED_State={17}&Product_HOSTED_ApproxEmailCount={18}{19}",
                TextResource.ISO639_1_LanguageCode(currentUsergroup.DefaultLanguageID),
                (byte)ProtocolSchemaEnum.Hosted,
                Functions.UrlEncode(EnvironmentEx.SolutionFrameworkVersion),
                Functions.UrlEncode(currentUsergroup.CompanyName),
                Functions.UrlEncode(currentUsergroup.CompanyContactEmail),
                Functions.UrlEncode(currentUsergroup.CompanyContactFullName),
                enabledFilterUserCount,
                enabledAntivirusUserCount,
                "1",
                Functions.UrlEncode(SMTPConfiguration.CoreVersion),
                Functions.UrlEncode(Configuration.InstallationID),
                Functions.UrlEncode(emailData.Mailbox),
                Functions.UrlEncode(emailData.Domain),
                Functions.UrlEncode(currentUsergroup.ExtendedProperties.City),
                Functions.UrlEncode(currentUsergroup.ExtendedProperties.Address),
                Functions.UrlEncode(currentUsergroup.ExtendedProperties.Country),
                Functions.UrlEncode(currentUsergroup.ExtendedProperties.ZipCode),
                Functions.UrlEncode(currentUsergroup.ExtendedProperties.State),
                currentUsergroup.ExtendedProperties.ApproxEmailCount,
                body);

            return loginInformation;
        }

        private void SendNotificationEmail(Guid usergroupID, Guid mailboxID)
        {
            // Asks the login system to send the notification mail for a new usergroup's mailbox.
            // The query string is appended to the configured NotificationMailUrl.
            String url = String.Empty;
            String customerID;
            IDatabaseDirectoryUser mailbox;
            LicenseData licenseData;

            using (ReaderWriterLockManager manager = new ReaderWriterLockManager(
                SyncObject, ReaderWriterLockTypeEnum.WriterLock))
            {
                customerID = String.Empty;
                String productKeyList = String.Empty;
                mailbox = ObjectContainer.ResolveSingleton<UserDirectoryProvider>().Current.AllUsers.GetUser(
                    mailboxID) as IDatabaseDirectoryUser;
                licenseData = LocalLicenseDataList.GetLicenseDataByUsergroupID(usergroupID);

                // The request needs the session key and UserID from an earlier profile login.
                // Without them, or without the mailbox, only a low-level exception entry is
                // written.
                if (mailbox != null && licenseData != null
                    && !String.IsNullOrEmpty(licenseData.LoginKey) && licenseData.UserID != 0)
                {
                    // The login key is HTML-encoded, not URL-encoded. The mailbox's language
                    // selects Login_Lang.
                    url = String.Format("{4}Login_Lang={0}&Login_Key={1}&Login_UserID={2}&Login_Product={3}",
                        TextResource.ISO639_1_LanguageCode(mailbox.LanguageID),
                        Functions.HtmlEncode(licenseData.LoginKey),
                        licenseData.UserID,
                        "SYNENOR", // Source product

                    Common.Configuration.NotificationMailUrl);

                    Byte[] body = null;
                    XmlDocument xmlDoc = null;
                    // Sent with no body. The reply document is not examined.
                    base.PerformRequest(url, body, RequestTypeEnum.SendX, out xmlDoc);
                }
                else
                {
                    if (ExceptionLog.Enabled)
                    {
                        ExceptionLog.Publish("BRAVORO :: Failed to Send Notification Email", ExceptionLevelEnum.Low);
                    }
                }
            }
        }

        /// <summary>
        /// Send email to account that their hosted site has been deleted
        /// </summary>
        /// <param name="usergroupID">Usergroup ID</param>
        /// <param name="mailboxID">Mailbox ID</param>
        public override void SendDeletedByUserEmail(Guid usergroupID, Guid mailboxID)
        {
            // Asks the login system to send the mail that follows deletion of a hosted site. Its
            // preconditions and request shape are the same as SendNotificationEmail, but it uses a
            // fixed endpoint. In public mode it does nothing.
            if (License.Management.IsPublic)
            {
                return;
            }

            String url = String.Empty;
            String customerID;
            IDatabaseDirectoryUser mailbox;
            LicenseData licenseData;

            using (ReaderWriterLockManager manager = new ReaderWriterLockManager(
                SyncObject, ReaderWriterLockTypeEnum.WriterLock))
            {
                customerID = String.Empty;
                String productKeyList = String.Empty;
                mailbox = ObjectContainer.ResolveSingleton<UserDirectoryProvider>().Current.AllUsers.GetUser(
                    mailboxID) as IDatabaseDirectoryUser;
                licenseData = LocalLicenseDataList.GetLicenseDataByUsergroupID(usergroupID);

                // Without a mailbox, an entry, a session key or a UserID, only a low-level
                // exception entry is written.
                if (mailbox != null && licenseData != null
                    && !String.IsNullOrEmpty(licenseData.LoginKey) && licenseData.UserID != 0)
                {
                    url = String.Format("{4}Login_Lang={0}&Login_Key={1}&Login_UserID={2}&Login_Product={3}",
                        TextResource.ISO639_1_LanguageCode(mailbox.LanguageID),
                        Functions.HtmlEncode(licenseData.LoginKey),
                        licenseData.UserID,
                        "SYNENOR", // Source product

                        "http://www.dk.vendor.example/functions/LoginSystem_Mail_Uninstall.asp?");

                    Byte[] body = null;
                    XmlDocument xmlDoc = null;
                    base.PerformRequest(url, body, RequestTypeEnum.SendX, out xmlDoc);
                }
                else
                {
                    if (ExceptionLog.Enabled)
                    {
                        ExceptionLog.Publish("BRAVORO :: Failed to Send 'DELETED' Email", ExceptionLevelEnum.Low);
                    }
                }
            }
        }

        /// <summary>
        /// Removes the given usergroup from the license management.
        /// </summary>
        /// <param name="usergroupID">Usergroup ID</param>
        public override void RemoveUsergroup(Guid usergroupID)
        {
            // Notifies the login system first, because the notification reads the UserID and
            // customer ID from the entry that is removed next.
            LicenseData licenseData;

            using (ReaderWriterLockManager manager = new ReaderWriterLockManager(
                SyncObject, ReaderWriterLockTypeEnum.WriterLock))
            {
                NotifyLoginSystemAboutDeletion(usergroupID);
                licenseData = LocalLicenseDataList.GetLicenseDataByUsergroupID(usergroupID);
                LocalLicenseDataList.Remove(licenseData);
            }
        }

        /// <summary>
        /// Notifies the login system about usergroup deletion.
        /// </summary>
        /// <param name="usergroupID">Usergroup ID</param>
        private void NotifyLoginSystemAboutDeletion(Guid usergroupID)
        {
            // Sends an uninstall request for the usergroup with its UserID, customer ID and
            // language. Request errors are only logged at low level, so a failed notice never
            // blocks the removal.
            if (License.Management.IsPublic)
            {
                return;
            }

            String url = String.Empty;
	        String body = String.Empty;

            IUsergroup usergroup = ObjectContainer.ResolveSingleton<IUsergroupDirectoryProvider>().Current
                .Usergroups.GetUsergroup(usergroupID);
            LicenseData licenseData =
                LocalLicenseDataList.GetLicenseDataByUsergroupID(usergroupID);

            // The usergroup must still be in the directory and in the list. Otherwise only a
            // low-level error is logged.
            if (usergroup != null && licenseData != null)
            {
	            // Product codes
	            String lst = String.Empty;
	            Int32 i = 0;

                // Only the two recognized product codes are listed, numbered from 1.
                String[] productCodes = GetLoginProductCodes();
                foreach (String productCode in productCodes)
                {
	                if (productCode == "SYNENOR")
	                {
		                lst += String.Format("&Login_Product({0})={1}", ++i, productCode);
	                }
	                else if (productCode == "VFSMTP")
	                {
		                lst += String.Format("&Login_Product({0})={1}", ++i, productCode);
	                }
	            }
	            
	            // General URL
	            url = String.Format(
                    "{0}Uninstall/?Login_Product={1}&Login_Lang={2}&Login_UserID={3}&Login_MachineID={4}&Login_PartnerID={5}{6}",
                    "http://login.vendor.example/loginsystem/",
		            "SYNENOR",
		            TextResource.ISO639_1_LanguageCode(usergroup.DefaultLanguageID),
		            licenseData.UserID,
 		            licenseData.ExtendedProperties.CustomerID,
		            5,
		            lst);

    	        // Send request
		        using (MemoryStream ms = new MemoryStream(2048))
		        using (HttpClient client = new HttpClient())
                {
            		
			        client.SocketTimeout = 90000;

                    // HttpClient errors are caught here so RemoveUsergroup still removes the
                    // entry.
                    try
                    {

			            // Login with the system
			            if (String.IsNullOrEmpty(body))
			            {
				            client.Get(url, ms);
			            }
			            else
			            {
				            client.Post(url, body, ms);
                        }
		            }
		            catch (Exception ex)
		            {
                        if (ExceptionLog.Enabled)
                        {
			                ExceptionLog.Publish(ex,
				            ExceptionLevelEnum.Low, false);
                        }
		            }
	            }
            }
	        else
            {
                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish("BRAVORO :: Failed to notify the login system about usergroup deletion", 
                        ExceptionLevelEnum.Low);
                }
            }
        }

        /// <summary>
        /// Generate customer ID
        /// </summary>
        /// <returns>Machine ID</returns>
        private string GenerateCustomerID(Guid usergroupID)
        {
            // Combines the hardware-based machine ID with a hash of the usergroup ID, giving each
            // usergroup on this machine its own customer ID. Guid.Empty hashes the empty string
            // instead.
            String customerID = String.Empty;

            String machineID = CreateMachineID(false);
            String userIDMD5 = GenerateMD5Hash(String.Empty);
            if (usergroupID != Guid.Empty)
            {
                userIDMD5 = GenerateMD5Hash(usergroupID.ToString());
            }

            // The result has the form "<machine ID>-0.2:<usergroup hash>".
            customerID = String.Format("{0}-0.2:{1}", machineID, userIDMD5);

            return customerID;
        }

        /// <summary>
        /// Get the hardware id
        /// </summary>
        private static String GetHardwareID()
        {
            return Checksum.GetHardwareID();
        }

        /// <summary>
        /// Create machine ID
        /// </summary>
        /// <param name="forUninstall"></param>
        /// <returns>Machine ID</returns>
        protected override String CreateMachineID(Boolean forUninstall)
        {
            // Hashes only the first half of the hardware ID. For length 10 that is the first 5
            // characters, and for length 9 the first 4 (integer division).
            String hardwareID = GetHardwareID();
            return "0.1:" + GenerateMD5Hash(
                hardwareID.Substring(0, hardwareID.Length / 2));
        }

        protected override void GenerateUseProductKeyInformation(String productCode, 
            String productKey, Int32 languageLCID, out String url, out String body, Guid usergroupID)
        {
            // In public mode both outputs stay null and no request is prepared.
            if (License.Management.IsPublic)
            {
                // Don't use this feature in public version
                url = null;
                body = null;
                return;
            }

            url = null;
            body = null;

            String customerID = GenerateCustomerID(usergroupID);

            // Generate main login URL
            if (String.IsNullOrEmpty(customerID))
            {
                throw new Exception("Could not generate machineID");
            }

            // The customer ID gets the same checksum suffix and URL encoding as in
            // PerformLoginNewUsergroupInternal.
            customerID = Functions.UrlEncode(
                customerID + "-" + LicenseManagement.CreateMachineIDChecksum(customerID));

            UInt64 userID = 0;
            LicenseData licenseData = LocalLicenseDataList.GetLicenseDataByUsergroupID(usergroupID);
            if (licenseData != null)
            {
                userID = licenseData.UserID;
            }

            // The URL is built only once a UserID is known. Otherwise url stays null while the
            // body is still generated.
            if (userID != 0)
            {
                url = GenerateUserProductKeyUrl(customerID, productKey, productCode, userID);
            }

            // Generate XML body
            body = GenerateUseProductKeyBody(languageLCID);
        }

        /// <summary>
        /// The login runs synchronously before the email, because SendNotificationEmail needs the
        /// session key and UserID that the login stores.
        /// </summary>
        public override void LoginNewUsergroup(Guid usergroupID, Guid mailboxID)
        {
            // do login
            PerformLoginNewUsergroupInternal(usergroupID, mailboxID);

            // send email with the notification uri
            SendNotificationEmail(usergroupID, mailboxID);
        }

        /// <summary>
        /// Both branches start from the base URL. Outside public mode, the recognized product codes
        /// and the default language are appended, and the stored last machine IDs and last login
        /// user are cleared.
        /// </summary>
        public override void GenerateUninstallFlagInformation(out String url)
        {
            if (SMTPLicenseManagement.Management.IsPublic)
            {
                base.GenerateUninstallFlagInformation(out url);
                return;
            }

            base.GenerateUninstallFlagInformation(out url);

	        // Add product codes
	        int i = 0;
	
	        String[] productCodes = GetLoginProductCodes();
            foreach (String productCode in productCodes)
            {
	            // Product entries are numbered from 1 and only the two recognized codes are
	            // included.
	            if (productCode == "SYNENOR")
	            {
		            url += String.Format("&Login_Product({0})={1}", ++i, productCode);
	            }
	            else if (productCode == "VFSMTP")
	            {
		            url += String.Format("&Login_Product({0})={1}", ++i, productCode);
	            }
	        }
	
	        // Adds the language from the default language ID and a fixed Login_Product value.
	        url += String.Format("&Login_Lang={0}&Login_Product={1}",
		            TextResource.ISO639_1_LanguageCode(Configuration.DefaultLanguageID),
		            "BRAVORO");

            // Clear last machine IDs and login user
            foreach (String productCode in productCodes)
            {
                // Clearing each product's last machine ID makes the next login treat the machine
                // ID as unknown.
                Configuration.SetLastMachineID(productCode, null);
            }
            Configuration.LastLoginUserID = null;
        }

        #endregion
        #endregion
    }
}
