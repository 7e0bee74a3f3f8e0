/*
 * Declares the calls an administration client makes on the enterprise service: statistics, the
 * user list and login, licences, policies with their actions and advanced spam-score action
 * ranges, mail filters, plugin services, engine, diagnostics and user-directory settings,
 * notifications, the cluster grid and Windows updates. Most data moves in matching Get and Set
 * pairs that carry whole lists or settings objects. Policy items are addressed by a policy GUID,
 * an item GUID and a MailDirectionEnum, and the advanced variants add a range GUID. Implementers
 * must also supply every member of IAdminInteraction and IPluginRemotingInteraction, which this
 * interface extends.
 */
using System;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.License;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Plugin.v1.Client.Service;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Policy.PolicyAction;
using PellaLor.Common.Policy.Settings;
using PellaLor.Common.Web.Administration;
using PellaLor.Enterprise.Data;
using PellaLor.Enterprise.Data.Statistics;
using PellaLor.Enterprise.Plugin.v1.Client.Service.NotificationManager;
using PellaLor.Enterprise.Platform.MicrosoftUpdate;
using PellaLor.Enterprise.UserDirectory;

namespace PellaLor.Enterprise.Administration
{
    public interface IEnterpriseAdminInteraction : IAdminInteraction, IPluginRemotingInteraction
    {
        /// <summary>
        /// Takes usergroupID before policyGUID, while GetTopMailboxStatistics takes them the other
        /// way round; both are Guid, so a swapped argument still compiles.
        /// </summary>
        PeriodStatisticsList GetPeriodPeriodStatistics(DateTime startDate, DateTime endDate, Guid usergroupID,
                                                       Guid policyGUID, Guid uniqueID, MailDirectionEnum mailDirection);

        /// <summary>
        /// numberOfEntries is a ulong, so no negative count can be passed.
        /// </summary>
        TopMailboxesStatisticsList GetTopMailboxStatistics(DateTime startDate, DateTime endDate, Guid policyGuid,
                                                           Guid usergroupID, MailDirectionEnum mailDirection,
                                                           ulong numberOfEntries);

        GlobalCommunityStatisticsContainer GetGlobalCommunityStatistics();

        PluginUserList GetUserList();

        void SetUserList(PluginUserList list);

        LogonUserInformationUserInfo Login(LogonUserInformationLogonInfo loginInfo);

        void RefreshUserList();

        InstallationDetails GetInstallationDetails();

        LicenseDataList GetLicenseData(Guid usergroupID);

        /// <summary>
        /// Gives its outcome as the bool and its text through processMessage, which, as an out
        /// parameter, every implementation must assign on each return path.
        /// </summary>
        bool ConvertLicense(LicenseKeyTypeEnum licenseKeyType, int newMailboxLicenseCount, int languageID,
                            Guid usergroupID, out string processMessage);

        PolicySettingsListEx GetPolicyList();

        void SetPolicyList(PolicySettingsListEx list);

        /// <summary>
        /// Returns the general ISettings, but SetPolicyActionSettings takes IPolicyActionSettings,
        /// so settings read here must be of that type before they can be written back; the advanced
        /// variants work the same way.
        /// </summary>
        ISettings GetPolicyActionSettings(Guid policyGUID, Guid policyActionGUID,
                                          PolicyActionTypeEnum policyActionType, MailDirectionEnum mailDirection);

        ISettings GetAdvancedPolicyActionSettings(Guid policyGUID, Guid policyActionGUID, Guid policyActionRangeGuid,
                                                  PolicyActionTypeEnum policyActionType, MailDirectionEnum mailDirection);

        void SetPolicyActionSettings(Guid policyGUID, Guid policyActionGUID, PolicyActionTypeEnum policyActionType,
                                     MailDirectionEnum mailDirection, IPolicyActionSettings settings);

        void SetAdvancedPolicyActionSettings(Guid policyGUID, Guid policyActionGUID, Guid policyActionRangeGuid,
                                             PolicyActionTypeEnum policyActionType, MailDirectionEnum mailDirection,
                                             IPolicyActionSettings settings);

        void DeletePolicyAction(Guid policyGUID, Guid policyActionGUID, PolicyActionTypeEnum type,
                                MailDirectionEnum mailDirection);

        void DeleteAdvancedPolicyAction(Guid policyGUID, Guid policyActionGUID, Guid policyActionRangeGuid,
                                        PolicyActionTypeEnum type, MailDirectionEnum mailDirection);

        /// <summary>
        /// The spam-score bounds are unsigned, so neither can be negative; copyStandardPolicies and
        /// copyFromAdvancedPolicyActionRangeGuid name the source to copy from, and the call returns
        /// a Guid.
        /// </summary>
        Guid CreateNewAdvancedPolicyActionRange(Guid policyGuid, PolicyActionTypeEnum policyActionType,
                                                MailDirectionEnum mailDirection, uint minSpamScore, uint maxSpamScore,
                                                bool copyStandardPolicies, Guid copyFromAdvancedPolicyActionRangeGuid);

        void DeleteAdvancedPolicyActionRange(Guid policyGuid, Guid policyActionRangeGuid, PolicyActionTypeEnum type,
                                             MailDirectionEnum mailDirection);

        void SetPolicyActionRangeSettings(Guid policyGuid, Guid policyActionRangeGuid, PolicyActionTypeEnum type,
                                          PolicyActionListRangeSettings settings, MailDirectionEnum mailDirection);

        /// <summary>
        /// The caller passes useAdvancedPolicyActionRanges as a bool for one policy and one mail
        /// direction.
        /// </summary>
        void ToggleAdvancedPolicyAction(Guid policyGuid, bool useAdvancedPolicyActionRanges,
                                        MailDirectionEnum mailDirection);

        IMailFilterSettings GetFilterSettings(Guid policyGUID, Guid filterGUID, MailDirectionEnum mailDirection);

        void SetFilterSettings(Guid policyGUID, Guid filterGUID, MailDirectionEnum mailDirection,
                               IMailFilterSettings settings);

        void DeleteMailFilter(Guid policyGUID, Guid mailFilterGUID, MailDirectionEnum mailDirection);

        /// <summary>
        /// Per-user filter settings are keyed only by the user's unique ID and the filter GUID,
        /// with no policy or mail direction, unlike GetFilterSettings.
        /// </summary>
        IMailFilterUserSettings GetFilterUserSettings(Guid uniqueUserID, Guid filterGUID);

        void SetFilterUserSettings(Guid uniqueUserID, Guid filterGUID, IMailFilterUserSettings settings);

        void DeleteFilterUserSettings(Guid uniqueUserID, Guid filterGUID);

        Guid CreateNewPolicy(string policyName, Guid usergroupID, Guid copySettingsFromPolicyGUID);

        void DeletePolicy(Guid policyGUID, Guid usergroupID);

        /// <summary>
        /// The array holds the filter GUIDs of one policy and direction, and the order of its
        /// elements is the order being set.
        /// </summary>
        void SetMailFilterOrder(Guid policyGuid, Guid[] mailFilterOrder, MailDirectionEnum mailDirection);

        void StartPluginService(Guid moduleGUID);

        void StopPluginService(Guid moduleGUID);

        /// <summary>
        /// As with policy actions, the getter returns ISettings while the setter needs
        /// IPluginServiceSettings; engine settings use ISettings both ways.
        /// </summary>
        ISettings GetPluginServiceSettings(Guid moduleGUID);

        void SetPluginServiceSettings(Guid moduleGUID, IPluginServiceSettings settings);

        ISettings GetEngineSettings();

        void SetEngineSettings(ISettings settings);

        void RestartService();

        IDiagnosticsSettings GetDiagnosticsSettings();

        void SetDiagnosticsSettings(IDiagnosticsSettings settings);

        bool TestAdministrationConnection();

        byte[][] GetPublicKey();

        IEnterpriseUserDirectorySettings GetUserDirectorySettings();

        void SetUserDirectorySettings(IEnterpriseUserDirectorySettings settings);

        void UpdateUserListBasedOnCriteria(Guid usergroupID, bool includeUsersInOtherUsergroups);

        void SetUserDirectoryType(UserDirectoryTypeEnum type);

        NotificationList GetNotificationList();

        void SetNotificationList(NotificationList list);

        ISettings GetClusterConfiguration();

        void SetClusterConfiguration(ISettings configuration);

        /// <summary>
        /// Takes a server address and port and returns a bool; EvictInstanceFromGrid removes a
        /// member later by its client Guid.
        /// </summary>
        bool AddCurrentInstanceAsClient(String serverAddress, Int32 serverPort);

        void EvictInstanceFromGrid(Guid clientID);

        void RestartGrid();

        /// <summary>
        /// languageID is an Int32, the same kind of value that ConvertLicense takes.
        /// </summary>
        WindowsUpdateEntryList GetWindowsUpdates(Int32 languageID);
    }
}
