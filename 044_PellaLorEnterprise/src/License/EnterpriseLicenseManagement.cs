#if !COMMUNITY
namespace PellaLor.Enterprise.License
{
    using PellaLor.Common;
    using PellaLor.Common.Datatypes;
    using PellaLor.Common.License;
    using PellaLor.Common.Plugin.v1.Client.Filter;

    internal abstract class EnterpriseLicenseManagement : LicenseManagement
    {
        protected EnterpriseLicenseManagement()
        { }

        /// <summary>
        /// A login of the given kind: the editions' login is the solution's (Login); the hosted licence management logs
        /// in each usergroup of a full login apart.
        /// </summary>
        protected virtual void Login(ILoginContext context)
        {
            this.Login();
        }

        /// <summary>
        /// The full login of one usergroup: its licences are asked again.
        /// </summary>
        protected virtual void DoFullLoginForUsergroup(System.Guid usergroupID)
        {
            this.ForceLogin(usergroupID);
        }

        // The steps of a full login that only the hosted licence management takes (it reads the licences of many
        // usergroups from one answer); the editions' login (LicenseManagement.Login) has no such steps.

        protected virtual string ReadLoginResult(System.Xml.XmlDocument xmlDoc, LicenseDataList licenseDataList)
        {
            throw new System.NotSupportedException("Only the hosted licence management reads a full login's result");
        }

        protected virtual void CreateMachineIDs(out string machineID, out string lastMachineID, System.Guid usergroupID)
        {
            throw new System.NotSupportedException("Only the hosted licence management keeps machine IDs per usergroup");
        }

        protected virtual void GetAccountID(LicenseDataList licenseDataList, out ulong accountID, out bool alreadyKnown)
        {
            throw new System.NotSupportedException("Only the hosted licence management keeps an account ID");
        }

        protected virtual void SetLicenseDataList(string currentProduct, ref LicenseDataList licenseDataList, ref System.Collections.Generic.List<LicenseData.ProductKeyData> productKeyList)
        {
            throw new System.NotSupportedException("Only the hosted licence management merges a full login's keys");
        }

        protected virtual void GetProfile(string userID, string loginKey, ref LicenseDataList licenseDataList)
        {
            throw new System.NotSupportedException("Only the hosted licence management reads the profile of a full login");
        }

        /// <summary>
        /// The kinds of request the hosted licence management sends: a plain one, and one that opens the account of a new
        /// user.
        /// </summary>
        protected enum RequestTypeEnum : byte
        {
            None = 0,
            NewUser = 1
        }

        /// <summary>
        /// Sends a request (a form body, or none) to the licence server and reads its XML answer: OK when there is one, else that the service is unavailable.
        /// </summary>
        protected static PellaLor.Common.Net.Http.HttpErrorCodeEnum PerformRequest(string url, byte[] postData, RequestTypeEnum requestType, out System.Xml.XmlDocument xmlDoc)
        {
            xmlDoc = PerformRequest(url, postData == null ? null : System.Text.Encoding.UTF8.GetString(postData));
            return xmlDoc != null ? PellaLor.Common.Net.Http.HttpErrorCodeEnum.OK : PellaLor.Common.Net.Http.HttpErrorCodeEnum.Service_Unavailable;
        }

        /// <summary>
        /// The failed logins in a row, as the login system's error count keeps them.
        /// </summary>
        protected uint LoginFailureCount
        {
            get { return GetLoginSystemErrorCount(); }
            set { SetLoginSystemErrorCount(value); }
        }

        /// <summary>
        /// A machine ID that the licence server answers with is valid only when it is this machine's.
        /// </summary>
        protected virtual bool ValidateMachineID(string productCode, string machineID)
        {
            return machineID == CreateMachineID(false);
        }

        protected virtual void OnMachineIDChanged(string productCode, string lastMachineID, string machineID)
        {
            if (PellaLor.Common.Diagnostics.ActivityLog.Enabled)
            {
                PellaLor.Common.Diagnostics.ActivityLog.LogActivityEvent(PellaLor.Common.Diagnostics.ActivityTypeEnum.Startup, PellaLor.Common.Diagnostics.ActivityStatusEnum.Warning, "License :: the machine ID of " + productCode + " changed");
            }
        }

        /// <summary>
        /// The address that adds a product key to the licence server's account of a usergroup.
        /// </summary>
        protected virtual string GenerateUseProductKeyUrl(string customerID, string productKey, string productCode, ulong usergroupAccount)
        {
            return Configuration.AppSettings[LICENSE_SERVER_URL_SETTING] + "?Login_Product=" + System.Uri.EscapeDataString(productCode) + "&Login_ProductKey=" + System.Uri.EscapeDataString(productKey)
                + "&Login_MachineID=" + customerID + "&Login_UserID=" + usergroupAccount.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        protected static string GeneralOperatingSystemVersion()
        {
            return System.Environment.OSVersion.Version.ToString();
        }

        protected static string GeneralOSType()
        {
            return PellaLor.Common.Platform.OSInfoEx.GetOperatingSystemType().ToString();
        }
    }
}
#endif
