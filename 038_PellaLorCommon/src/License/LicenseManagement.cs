using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;
using PellaLor.Common.Data;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Net.Distributed;
using PellaLor.Common.Threading;

namespace PellaLor.Common.License
{
    /// <summary>
    /// Base of an edition's licence management: keeps the edition's licence data (one
    /// <see cref="LicenseData"/> per product code, with its product keys), logs in at the licence
    /// server to renew it, stores it in the product's database and tells the engine the outcome
    /// through the solution events LICENSELOGINSUCCESSFULL, LICENSELOGINVALIDATIONERROR and
    /// LICENSELOGINPERMANENTFAILURE.
    /// </summary>
    /// <remarks>
    /// The licence server is named by the app setting "LicenseServerUrl". When no server answers, the
    /// licence data stored in the database stays in force as it is; nothing here makes or extends a
    /// licence. The stored data is a cluster aware value, so every server of a cluster reloads it
    /// when one of them changes it.
    /// </remarks>
    public abstract class LicenseManagement : ExDisposable, IClusterAwareObject
    {
        #region Constants

        /// <summary>
        /// The app setting that names the licence server's login address.
        /// </summary>
        public const string LICENSE_SERVER_URL_SETTING = "LicenseServerUrl";

        /// <summary>
        /// The configuration key under which the licence data is stored.
        /// </summary>
        protected const string LICENSE_CONFIGURATION_KEY = "License";

        /// <summary>
        /// The name under which the licence data list is stored.
        /// </summary>
        protected const string LICENSE_DATA_LIST_NAME = "LicenseDataList";

        private const string EVENTTAG_LOGIN_SUCCESSFULL = "LICENSELOGINSUCCESSFULL";
        private const string EVENTTAG_LOGIN_PERMANENTFAILURE = "LICENSELOGINPERMANENTFAILURE";
        private const string EVENTTAG_LOGIN_VALIDATIONERROR = "LICENSELOGINVALIDATIONERROR";

        /// <summary>
        /// Time between two logins while the management runs.
        /// </summary>
        private static readonly TimeSpan LOGIN_INTERVAL = TimeSpan.FromHours(12);

        private const int REQUEST_TIMEOUT_MILLISECONDS = 60000;

        #endregion

        #region Types

        /// <summary>
        /// Gives the scanning engine's (community) login of the installation or of a user: the
        /// account ID and its secret; false when there is none.
        /// </summary>
        public delegate bool EnsureCoreLoginDelegate(Guid uniqueUserID, CoreLoginTypeEnum type, out ulong accountID, out string secretPassword);

        #endregion

        #region Fields

        /// <summary>
        /// The licence data in force; null until it is loaded or a login has run.
        /// </summary>
        protected LicenseDataList _licenseDataList;

        private readonly IReaderWriterLock _syncObject = new SpinReaderWriterLock();
        private System.Threading.Timer _loginTimer;

        #endregion

        #region Construction

        protected LicenseManagement()
        {
            SolutionEventPool.Current.Publish(EVENTTAG_LOGIN_SUCCESSFULL);
            SolutionEventPool.Current.Publish(EVENTTAG_LOGIN_PERMANENTFAILURE);
            SolutionEventPool.Current.Publish(EVENTTAG_LOGIN_VALIDATIONERROR);
        }

        #endregion

        #region Properties

        /// <summary>
        /// The object that guards the licence data.
        /// </summary>
        protected IReaderWriterLock SyncObject
        {
            get { return _syncObject; }
        }

        #endregion

        #region Abstract members (the edition's part)

        /// <summary>
        /// Stores the licence data list in the edition's database under the given name.
        /// </summary>
        protected abstract void SaveLicenseDataList(string name);

        /// <summary>
        /// Disables every user, when the licence is violated.
        /// </summary>
        protected abstract void DisableAllUsers();

        /// <summary>
        /// Creates the edition's empty licence data list.
        /// </summary>
        protected abstract LicenseDataList CreateEmptyLicenseData();

        /// <summary>
        /// The product codes that the edition logs in for.
        /// </summary>
        protected abstract string[] GetLoginProductCodes();

        /// <summary>
        /// Checks the users and mailboxes in use against the product keys of the list.
        /// </summary>
        protected abstract void ValidateProductKeys(LicenseDataList licenseDataList);

        protected abstract uint GetLoginSystemErrorCount();

        protected abstract void SetLoginSystemErrorCount(uint errorCount);

        protected abstract void DeleteLoginSystemErrorCount();

        protected abstract void SetLoginSystemSuccessCount(byte successCount);

        protected abstract byte GetLoginSystemSuccessCount();

        /// <summary>
        /// Reads the product keys of a product code from a profile answer of the licence server.
        /// </summary>
        protected abstract bool ParseGetProfileResult(string productCode, XmlDocument xmlDoc, out List<LicenseData.ProductKeyData> productKeyList);

        /// <summary>
        /// Called when a product key has been added.
        /// </summary>
        protected abstract void OnProductKeyAdded();

        protected abstract LicenseKeyTypeEnum ConvertProductCodeToLicenseKeyType(string productCode);

        protected abstract string ConvertLicenseKeyTypeToProductCode(LicenseKeyTypeEnum type);

        public abstract void AddNewUsergroup(Guid usergroupID);

        public abstract void LoginNewUsergroup(Guid usergroupID, Guid mailboxID);

        public abstract void SendDeletedByUserEmail(Guid usergroupID, Guid mailboxID);

        public abstract void RemoveUsergroup(Guid usergroupID);

        public abstract bool UsergroupInList(Guid usergroupID);

        #endregion

        #region Licence data

        /// <summary>
        /// Gets the licence data in force: the stored data, or, when none is stored, the data of a login.
        /// </summary>
        public virtual LicenseDataList GetLicenseData()
        {
            using (new ReaderWriterLockManager(_syncObject, ReaderWriterLockTypeEnum.WriterLock))
            {
                if (_licenseDataList == null)
                {
                    _licenseDataList = LoadLicenseDataList();
                    if (_licenseDataList == null)
                        Login();
                }

                return _licenseDataList;
            }
        }

        /// <summary>
        /// Gets the licence data of a usergroup; editions without licences per usergroup have none.
        /// </summary>
        public virtual LicenseDataList GetLicenseData(Guid usergroupID)
        {
            return null;
        }

        /// <summary>
        /// Reads the licence data list stored in the product's database, or null.
        /// </summary>
        private LicenseDataList LoadLicenseDataList()
        {
            return DataManager.Current.GetConfigurationValue(LICENSE_CONFIGURATION_KEY, LICENSE_DATA_LIST_NAME) as LicenseDataList;
        }

        #endregion

        #region Login

        /// <summary>
        /// Starts the management: a login now and then at every login interval.
        /// </summary>
        public virtual void Start()
        {
            using (new ReaderWriterLockManager(_syncObject, ReaderWriterLockTypeEnum.WriterLock))
            {
                if (_loginTimer == null)
                {
                    _loginTimer = new System.Threading.Timer(LoginTimerCallback, null, TimeSpan.Zero, LOGIN_INTERVAL);
                }
            }
        }

        /// <summary>
        /// Stops the logins.
        /// </summary>
        public virtual void Stop()
        {
            using (new ReaderWriterLockManager(_syncObject, ReaderWriterLockTypeEnum.WriterLock))
            {
                if (_loginTimer != null)
                {
                    _loginTimer.Dispose();
                    _loginTimer = null;
                }
            }
        }

        /// <summary>
        /// Starts the login interval anew from now, after a completed login (a running management only).
        /// </summary>
        protected virtual void RestartTimer()
        {
            using (new ReaderWriterLockManager(_syncObject, ReaderWriterLockTypeEnum.WriterLock))
            {
                if (_loginTimer != null)
                {
                    _loginTimer.Change(LOGIN_INTERVAL, LOGIN_INTERVAL);
                }
            }
        }

        private void LoginTimerCallback(object state)
        {
            if (Configuration.ShutdownFlag)
                return;

            try
            {
                Login();
            }
            catch (Exception ex)
            {
                if (ExceptionLog.Enabled)
                    ExceptionLog.Publish(ex);
            }
        }

        /// <summary>
        /// Logs in at once for the usergroup (the whole installation for <see cref="Guid.Empty"/>).
        /// </summary>
        public virtual void ForceLogin(Guid usergroupID)
        {
            Login();
        }

        /// <summary>
        /// Logs in at the licence server for the edition's product codes. An answer replaces the
        /// licence data, which is validated, stored and announced as LICENSELOGINSUCCESSFULL; an
        /// answer that refuses the login is announced as LICENSELOGINPERMANENTFAILURE. When no
        /// server answers, the licence data in force is validated as it is:
        /// LICENSELOGINVALIDATIONERROR is announced while it holds a licence that is not
        /// disabled, LICENSELOGINPERMANENTFAILURE when it holds none. The login system's error
        /// and success counts are the edition's: its <see cref="ValidateProductKeys"/> keeps them.
        /// </summary>
        public virtual void Login()
        {
            string eventTag;

            using (new ReaderWriterLockManager(_syncObject, ReaderWriterLockTypeEnum.WriterLock))
            {
                if (_licenseDataList == null)
                    _licenseDataList = LoadLicenseDataList();

                XmlDocument xmlDoc = null;
                try
                {
                    string url;
                    string body;
                    GenerateLoginInformation(Guid.Empty, out url, out body);
                    xmlDoc = PerformRequest(url, body);
                }
                catch (Exception ex)
                {
                    if (ExceptionLog.Enabled)
                        ExceptionLog.Publish(new Exception("License :: Login failed", ex));
                }

                if (xmlDoc == null)
                {
                    if (_licenseDataList == null)
                        _licenseDataList = CreateEmptyLicenseData();
                    ValidateProductKeys(_licenseDataList);
                    // The licence data in force stays; without any licence that is not disabled,
                    // the login has failed for good.
                    eventTag = HoldsEnabledLicense(_licenseDataList) ? EVENTTAG_LOGIN_VALIDATIONERROR : EVENTTAG_LOGIN_PERMANENTFAILURE;
                }
                else
                {
                    LicenseDataList licenseDataList = CreateEmptyLicenseData();
                    bool succeeded = true;
                    foreach (string productCode in GetLoginProductCodes())
                    {
                        LicenseData licenseData;
                        if (ParseLoginResult(productCode, xmlDoc, out licenseData))
                        {
                            licenseDataList.Add(licenseData);
                        }
                        else
                        {
                            succeeded = false;
                        }
                    }

                    if (succeeded)
                    {
                        _licenseDataList = licenseDataList;
                        ValidateProductKeys(_licenseDataList);
                        SaveLicenseDataList(LICENSE_DATA_LIST_NAME);
                        eventTag = EVENTTAG_LOGIN_SUCCESSFULL;
                    }
                    else
                    {
                        // refused: the licence data in force stays, and without any it is none (the empty list, which the
                        // administration pages show as missing licence data)
                        if (_licenseDataList == null)
                            _licenseDataList = CreateEmptyLicenseData();
                        eventTag = EVENTTAG_LOGIN_PERMANENTFAILURE;
                    }
                }
            }

            if (ActivityLog.Enabled)
                ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup, eventTag == EVENTTAG_LOGIN_SUCCESSFULL ? ActivityStatusEnum.Successfull : ActivityStatusEnum.Error, "License :: " + eventTag);

            SolutionEventPool.Current.FireEvent(eventTag, this);
        }

        /// <summary>
        /// Adds a product key of the type to the installation (or the usergroup) at the licence server; when the server
        /// takes it, the licences are asked again. False, with the server's message, when it refuses.
        /// </summary>
        public virtual bool UseProductKey(LicenseKeyTypeEnum type, string productKey, int languageLCID, out string processMessage, Guid usergroupID)
        {
            string url;
            string body;
            GenerateUseProductKeyInformation(ConvertLicenseKeyTypeToProductCode(type), productKey, languageLCID, out url, out body, usergroupID);
            if (!PerformLicenseRequest(url, body, out processMessage))
                return false;

            OnProductKeyAdded();
            ForceLogin(usergroupID);
            return true;
        }

        /// <summary>
        /// Asks the licence server to convert the licence of the type to a new number of mailboxes; when it does, the
        /// licences are asked again.
        /// </summary>
        public virtual bool ConvertLicense(LicenseKeyTypeEnum licenseKeyType, int newMailboxLicenseCount, int languageID, out string processMessage, Guid usergroupID)
        {
            string url = Configuration.AppSettings[LICENSE_SERVER_URL_SETTING] + "?Login_Product=" + Uri.EscapeDataString(ConvertLicenseKeyTypeToProductCode(licenseKeyType))
                + "&Login_ConvertMailboxCount=" + newMailboxLicenseCount.ToString(System.Globalization.CultureInfo.InvariantCulture) + "&Login_Lang=" + languageID.ToString(System.Globalization.CultureInfo.InvariantCulture);
            if (!PerformLicenseRequest(url, null, out processMessage))
                return false;

            ForceLogin(usergroupID);
            return true;
        }

        /// <summary>
        /// Unblocks an installation that the licence system blocked, with the code its owner got: the licence server
        /// checks the code; when it takes it, the block is lifted and the licences are asked again.
        /// </summary>
        public virtual bool UnblockForcefullyBlockedInstallation(string code)
        {
            string processMessage;
            string url = Configuration.AppSettings[LICENSE_SERVER_URL_SETTING] + "?Login_UnblockCode=" + Uri.EscapeDataString(code ?? string.Empty);
            if (!PerformLicenseRequest(url, null, out processMessage))
                return false;

            Configuration.LicenseSystemBlockInstallation = false;
            Login();
            return true;
        }

        /// <summary>
        /// Sends a request of the licence system: true when the server answers without a LoginError, else false with the
        /// server's message (or the failure).
        /// </summary>
        private static bool PerformLicenseRequest(string url, string body, out string processMessage)
        {
            XmlDocument xmlDoc;
            try
            {
                xmlDoc = PerformRequest(url, body);
            }
            catch (Exception ex)
            {
                processMessage = ex.Message;
                return false;
            }

            XmlNode error = xmlDoc == null ? null : xmlDoc.SelectSingleNode("/LoginSystem/LoginError");
            if (xmlDoc == null || error != null)
            {
                processMessage = error != null ? error.InnerText : "License :: no answer from the licence server";
                return false;
            }

            processMessage = string.Empty;
            return true;
        }

        /// <summary>
        /// Tells the engine that the login failed its validation (the event the engine subscribes to).
        /// </summary>
        protected void FireOnLoginLicenseValidationError()
        {
            SolutionEventPool.Current.FireEvent(EVENTTAG_LOGIN_VALIDATIONERROR, this);
        }

        /// <summary>
        /// Ends a login that the edition made itself: a successful one saves the licence data under the name and tells
        /// the engine; a failed one tells the engine that the validation failed.
        /// </summary>
        protected void ValidateLoginResult(bool loginSucceeded, string licenseDataListName)
        {
            if (loginSucceeded)
            {
                SaveLicenseDataList(licenseDataListName);
                SolutionEventPool.Current.FireEvent(EVENTTAG_LOGIN_SUCCESSFULL, this);
            }
            else
            {
                FireOnLoginLicenseValidationError();
            }
        }

        /// <summary>
        /// The checksum that a machine ID carries when it is sent to the licence server.
        /// </summary>
        public static string CreateMachineIDChecksum(string machineID)
        {
            return PellaLor.Common.Security.Checksum.GenerateChecksum(machineID);
        }

        private static bool HoldsEnabledLicense(LicenseDataList licenseDataList)
        {
            foreach (LicenseData licenseData in licenseDataList)
            {
                if (!licenseData.IsDisabled)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Gives the address and the form body of a login: the address of the licence server (app
        /// setting "LicenseServerUrl"), or null when none is set, and an empty body that the
        /// edition fills.
        /// </summary>
        protected virtual void GenerateLoginInformation(Guid usergroupID, out string url, out string body)
        {
            url = Configuration.AppSettings[LICENSE_SERVER_URL_SETTING];
            body = string.Empty;
        }

        /// <summary>
        /// Gives the address that tells the licence server the product is being uninstalled.
        /// </summary>
        public virtual void GenerateUninstallFlagInformation(out string url)
        {
            url = Configuration.AppSettings[LICENSE_SERVER_URL_SETTING] + "?Login_Uninstall=1";
        }

        /// <summary>
        /// Gives the address and body that add a product key.
        /// </summary>
        protected virtual void GenerateUseProductKeyInformation(string productCode, string productKey, int languageLCID, out string url, out string body, Guid usergroupID)
        {
            url = Configuration.AppSettings[LICENSE_SERVER_URL_SETTING] + "?Login_Product=" + Uri.EscapeDataString(productCode) + "&Login_ProductKey=" + Uri.EscapeDataString(productKey);
            body = string.Empty;
        }

        /// <summary>
        /// Reads the licence data of a product code from a login answer
        /// (/LoginSystem/&lt;productCode&gt;): false when the answer holds no such product or
        /// reports an error for it.
        /// </summary>
        protected virtual bool ParseLoginResult(string productCode, XmlDocument xmlDoc, out LicenseData licenseData)
        {
            licenseData = new LicenseData();
            licenseData.ProductCode = productCode;

            XmlNode productNode = xmlDoc.SelectSingleNode("/LoginSystem/" + productCode);
            if (productNode == null || xmlDoc.SelectSingleNode("/LoginSystem/LoginError") != null)
                return false;

            List<LicenseData.ProductKeyData> productKeyList;
            if (ParseGetProfileResult(productCode, xmlDoc, out productKeyList) && productKeyList != null)
                licenseData.ProductKeys.AddRange(productKeyList);

            XmlNode disabled = productNode.SelectSingleNode("Disabled");
            licenseData.IsDisabled = disabled != null && Functions.StringCompareIgnoreCase(disabled.InnerText, "true");

            return true;
        }

        /// <summary>
        /// Gets the machine ID that the last login of the product code gave.
        /// </summary>
        protected virtual string GetLastMachineID(string productCode, bool forUninstall)
        {
            return CreateMachineID(forUninstall);
        }

        /// <summary>
        /// Creates the ID of this machine that the licence server knows the installation by.
        /// </summary>
        protected virtual string CreateMachineID(bool forUninstall)
        {
            return MachineID.CreateMachineID();
        }

        protected virtual void SetLastMachineID(string productCode, string lastMachineID)
        {
        }

        protected virtual void SetLastLoginUserID(string userID)
        {
            Configuration.LastLoginUserID = userID;
        }

        protected virtual string GetLastLoginUserID(bool forUninstall)
        {
            return Configuration.LastLoginUserID;
        }

        /// <summary>
        /// Sends a request to the licence server and reads its XML answer. No address, or no answer,
        /// gives an exception.
        /// </summary>
        protected static XmlDocument PerformRequest(string url, string body)
        {
            if (string.IsNullOrEmpty(url))
                throw new InvalidOperationException("License :: no licence server is set (" + LICENSE_SERVER_URL_SETTING + ")");

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Timeout = REQUEST_TIMEOUT_MILLISECONDS;
            if (!string.IsNullOrEmpty(body))
            {
                byte[] postData = Encoding.UTF8.GetBytes(body);
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                request.ContentLength = postData.Length;
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(postData, 0, postData.Length);
                }
            }

            using (WebResponse response = request.GetResponse())
            using (Stream stream = response.GetResponseStream())
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(stream);
                return xmlDoc.HasChildNodes ? xmlDoc : null;
            }
        }

        #endregion

        #region Scanning engine login

        /// <summary>
        /// Gives the scanning engine's login of the installation (<see cref="Guid.Empty"/>) or of a
        /// user: the account ID that the licence server gave, as the product's database keeps it,
        /// with the login key of the licence data as its secret. False, with account 0, when the
        /// database keeps none.
        /// </summary>
        public bool EnsureCoreLoginID(Guid uniqueUserID, CoreLoginTypeEnum type, out ulong accountID, out string secretPassword)
        {
            DateTime lastUsed;
            if (DataManager.Current.GetCoreLoginID(uniqueUserID, type, out accountID, out lastUsed) && accountID != 0)
            {
                LicenseDataList licenseDataList = GetLicenseData();
                secretPassword = (licenseDataList != null && licenseDataList.Count != 0) ? licenseDataList[0].LoginKey : null;
                return secretPassword != null;
            }

            accountID = 0;
            secretPassword = null;
            return false;
        }

        #endregion

        #region IClusterAwareObject Members

        public bool IsClusterMaster
        {
            get { return true; }
        }

        public string[] ClusterObjectKeys
        {
            get { return new string[] { LICENSE_CONFIGURATION_KEY }; }
        }

        /// <summary>
        /// Another server of the cluster has stored new licence data: it is read again.
        /// </summary>
        public void OnClusterObjectUpdateCallback(string clusterObjectKey)
        {
            using (new ReaderWriterLockManager(_syncObject, ReaderWriterLockTypeEnum.WriterLock))
            {
                _licenseDataList = LoadLicenseDataList();
            }
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Stop();
        }
    }
}
