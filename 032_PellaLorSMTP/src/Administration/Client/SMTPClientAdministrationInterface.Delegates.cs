using System;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.License;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Policy;
using PellaLor.Common.Policy.Settings;
using PellaLor.Common.UserDirectory;
using PellaLor.SMTP.Data.Schemas;
using PellaLor.SMTP.Net;
using PellaLor.SMTP.UserDirectory;
using PellaLor.Common.Data.Schemas;
using PolicyActionTypeEnum = PellaLor.Common.Policy.PolicyAction.PolicyActionTypeEnum;

namespace PellaLor.SMTP.Administration.Client
{
    /// <summary>
    /// The other half of the administration client: the delegates its calls bind to the remote object's methods,
    /// each of the signature of the method it calls.
    /// </summary>
    public sealed partial class SMTPClientAdministrationInterface
    {
        private delegate bool AddCurrentInstanceAsClientDelegate(string serverAddress, int serverPort);
        private delegate void AddDomainDelegate(IDomain domain);
        private delegate object[] CreateHostedTrialSolutionDelegate(string querystring);
        private delegate void EvictInstanceFromGridDelegate(Guid clientID);
        private delegate object[] ValidateTrialSolutionDataForCreationDelegate(string querystring);
        private delegate bool CheckEmailExistDelegate(string emailAddr, Guid excludeUserIDInCheck);
        private delegate string[] CheckOutSMTPAddressesDelegate(string[] smtpAddresses, Guid excludeUserIDInCheck);
        private delegate void CheckOutboundRoutingsDelegate();
        private delegate bool CheckRoutingAddressDelegate(string address, ushort port);
        private delegate bool CheckRoutingDelegate(Guid uniqueID);
        private delegate Guid CreateNewAdvancedPolicyActionRangeDelegate(Guid policyGuid, PolicyActionTypeEnum policyActionType, uint minSpamScore, uint maxSpamScore, bool copyStandardPolicies, Guid copyFromAdvancedPolicyActionRangeGuid);
        private delegate Guid CreateNewPolicyDelegate(string policyName, Guid usergroupID, Guid copySettingsFromPolicyGUID);
        private delegate Guid CreateUsergroupDelegate(IUsergroup usergroup, RoutingEntryData data);
        private delegate void DeleteAdvancedPolicyActionDelegate(Guid policyGUID, Guid policyActionGUID, Guid policyActionRangeGuid, PolicyActionTypeEnum type);
        private delegate void DeleteAdvancedPolicyActionRangeDelegate(Guid policyGuid, Guid policyActionRangeGuid, PolicyActionTypeEnum type);
        private delegate void DeleteDomainDelegate(IDomain domain);
        private delegate void DeleteMailFilterDelegate(Guid policyGUID, Guid mailFilterGUID);
        private delegate void DeletePolicyActionDelegate(Guid policyGUID, Guid policyActionGUID, PolicyActionTypeEnum type);
        private delegate void DeletePolicyDelegate(Guid policyGUID, Guid usergroupID);
        private delegate ISettings GetAdvancedPolicyActionSettingsDelegate(Guid policyGUID, Guid policyActionGUID, Guid policyActionRangeGuid, PolicyActionTypeEnum policyActionType);
        private delegate ISettings GetClusterConfigurationDelegate();
        private delegate IDiagnosticsSettings GetDiagnosticsSettingsDelegate();
        private delegate IDomainDirectory GetDomainDirectoryDelegate();
        private delegate ISettings GetEngineSettingsDelegate();
        private delegate ISettings GetFilterSettingsDelegate(Guid policyGUID, Guid filterGUID);
        private delegate PeriodStatisticsEx GetGlobalPeriodStatisticsDelegate(DateTime startDate, DateTime endDate, Guid usergroupID, Guid uniqueID);
        private delegate InstallationDetailsEx GetInstallationDetailsDelegate();
        private delegate LicenseDataList GetLicenseDataDelegate(Guid usergroupID);
        private delegate NotificationListEx GetNotificationListDelegate();
        private delegate ISettings GetPluginServiceSettingsDelegate(Guid moduleGUID);
        private delegate ISettings GetPolicyActionSettingsDelegate(Guid policyGUID, Guid policyActionGUID, PolicyActionTypeEnum policyActionType);
        private delegate PolicySettingsListEx GetPolicyListDelegate();
        private delegate byte[][] GetPublicKeyDelegate();
        private delegate object[] GetRoutingDomainErrorsDelegate();
        private delegate ISettings GetRoutingListDelegate();
        private delegate string[] GetServerIPAddressesDelegate();
        private delegate TopMailboxStatisticsEx GetTopMailboxStatisticsDelegate(DateTime startDate, DateTime endDate, Guid usergroupID, ulong numberOfEntries);
        private delegate ISettings GetUserDirectorySettingsDelegate();
        private delegate PluginUserList GetUserListDelegate();
        private delegate void LogActivityDelegate(int logType, string logMessage);
        private delegate LogonUserInformationEx LoginDelegate(LogonUserInformationEx loginInfo);
        private delegate void LoginUsergroupDelegate(Guid usergroupID, Guid mailboxID);
        private delegate void RegenerateAndSendPasswordDelegate(Guid uniqueUserID);
        private delegate void RestartGridDelegate();
        private delegate void RestartServiceDelegate();
        private delegate void SetAdvancedPolicyActionSettingsDelegate(Guid policyGUID, Guid policyActionGUID, Guid policyActionRangeGuid, PolicyActionTypeEnum policyActionType, ISettings settings);
        private delegate void SetClusterConfigurationDelegate(ISettings configuration);
        private delegate void SetDiagnosticsSettingsDelegate(IDiagnosticsSettings settings);
        private delegate void SetEngineSettingsDelegate(ISettings settings);
        private delegate void SetFilterSettingsDelegate(Guid policyGUID, Guid filterGUID, ISettings settings);
        private delegate void SetMailFilterOrderDelegate(Guid policyGuid, Guid[] mailFilterOrder);
        private delegate void SetNotificationListDelegate(NotificationListEx list);
        private delegate void SetPluginServiceSettingsDelegate(Guid moduleGUID, ISettings settings);
        private delegate void SetPolicyActionRangeSettingsDelegate(Guid policyGuid, Guid policyActionRangeGuid, PolicyActionTypeEnum type, PolicyActionListRangeSettings settings);
        private delegate void SetPolicyActionSettingsDelegate(Guid policyGUID, Guid policyActionGUID, PolicyActionTypeEnum policyActionType, ISettings settings);
        private delegate void SetPolicyListDelegate(PolicySettingsListEx list);
        private delegate void SetRoutingListDelegate(ISettings settings);
        private delegate void SetUserDirectorySettingsDelegate(ISettings settings);
        private delegate void SetUserDirectoryTypeDelegate(UserDirectoryTypeEnum type);
        private delegate void SetUserListDelegate(PluginUserList list);
        private delegate void StartPluginServiceDelegate(Guid moduleGUID);
        private delegate void StopPluginServiceDelegate(Guid moduleGUID);
        private delegate bool TestAdministrationConnectionDelegate();
        private delegate void ToggleAdvancedPolicyActionDelegate(Guid policyGuid, bool useAdvancedPolicyActionRanges);
        private delegate void UpdateDomainDelegate(IDomain domain);
        private delegate void UpdateUserListBasedOnCriteriaDelegate(Guid usergroupID);
        private delegate bool ValidateUsernameDelegate(string username, Guid excludeUserIDInCheck);
        private delegate void PauseOutboundQueueDelegate();
        private delegate void ResumeOutboundQueueDelegate();
        private delegate void PauseInboundQueueDelegate();
        private delegate void ResumeInboundQueueDelegate();
    }
}
