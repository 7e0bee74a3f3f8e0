/*
 * Declares the contract of the administration service that the web controls talk to, plus the
 * contact types used when it sends email. Besides the plugin remoting calls inherited from
 * IPluginRemotingInteraction, it groups operations for availability, licensing, web service
 * settings, usergroups, email, updates, news and exception logging.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Remoting.Messaging;

using PellaLor.Common.Datatypes;
using PellaLor.Common.Data.Schemas;
using PellaLor.Common.Net.Rss;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.License;
using PellaLor.Common.Plugin;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Server.Web.HttpHandler;
using PellaLor.Common.Update;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.Platform.IPC.Client;
using PellaLor.Common.Web.Controls.WebServices;

namespace PellaLor.Common.Web.Controls.Administration
{
    /// <summary>
    /// Stored as a byte; the two values, 0 and 1, are what SendEmail receives as its type.
    /// </summary>
    public enum SupportContactTypeEnum : byte
    {
        Sales                   = 0,
        Support                 = 1
    }

    public interface IAdminInteraction : IPluginRemotingInteraction
    {
        bool AvailabilityTest();

        string[] GetExternalLicenseText();

        long GetPerformanceValue(byte type);
        ADGroupList GetActiveDirectoryGroups();

        WebServiceSecuritySettingsList GetWebServiceSecuritySettings();
        Triplet<string, string, int>[] GetWebserviceMethodDescription(bool reload);
        Dictionary<string, Type> GetWebserviceList();

        List<Pair<string, Guid>> GetPluginList();

        void ClearCache();

        /// <summary>
        /// Returns a bool and also fills processMessage through an out parameter, so unlike the
        /// OneWay calls below the caller must wait for the server's reply.
        /// </summary>
        bool UseProductKey(LicenseKeyTypeEnum type, string licenseKey, int languageLCID, out string processMessage, Guid usergroupID);
        LicenseDataList GetLicenseData();

        /// <summary>
        /// With OneWay, .NET Remoting sends the call without waiting for a reply, so the caller
        /// gets no exception or completion signal back from the server.
        /// </summary>
        [OneWay]
        void ForceLogin(Guid usergroupID);

        [OneWay]
        void UserLoggedIn(Guid usergroupID, Guid uniqueUserID);

        bool UnblockForcefullyBlockedInstallation(string code);

        UrlRewriteConfigList GetUrlRewriteConfigTypes();

        IUsergroupList GetUsergroups();
        Guid CreateUsergroup(IUsergroup usergroup);
        void DeleteUsergroup(Guid usergroupID);
        void UpdateUsergroup(IUsergroup usergroup);
        bool ValidateUsergroupName(string usergroupName);

        void SendEmail(SupportContactTypeEnum type, string from, string subject, string body, bool sendCopy);
        void SendDeletedByUserEmail(Guid usergroupID, Guid mailboxID);
        void SendTestSpamMail(Guid uniqueUserID);

        ISettings GetUpdateManagerSettings();
        void SetUpdateManagerSettings(ISettings settings);
        /// <summary>
        /// Its results come back only through the two out parameters, so the call waits for the
        /// remote answer.
        /// </summary>
        void CheckForUpdate(Guid productUpdateGUID, int languageID, out bool isUpdateAvailable, out string updateDescription);
        void InitiateUpdate(Guid productUpdateGUID, bool async);
        UpdateManagerStateEnum GetUpdateManagerState();

        bool GetLatestNews(int languageId, out IRssItemList itemList, out string rssFeedUri);

        void LogException(Exception ex);
        void LogExceptionMessage(string message);
    }
}
