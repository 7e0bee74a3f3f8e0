using System;

using PellaLor.Common.Diagnostics;
using PellaLor.Common.IO;
using PellaLor.Common.License;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Plugin.v1.Client.Service;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Policy.Settings;
using PellaLor.Common.Policy.PolicyAction;
using PellaLor.Common.Reflection;
using PellaLor.Common.Web.Administration.Client;
using PellaLor.Enterprise.Data;
using PellaLor.Enterprise.Data.Statistics;
using PellaLor.Enterprise.Plugin.v1.Client.Service.NotificationManager;
using PellaLor.Enterprise.Platform.MicrosoftUpdate;
using PellaLor.Enterprise.UserDirectory;

namespace PellaLor.Enterprise.Administration.Client
{
    /// <summary>
    /// This is the enterprise version of the remote interface object.
    /// </summary>
    public class EnterpriseClientAdministrationInterface : ClientAdministrationInterface, IEnterpriseAdminInteraction
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="EnterpriseClientAdministrationInterface"/> class.
        /// </summary>
        protected EnterpriseClientAdministrationInterface()
        {
        }

        #endregion

        /// <summary>
        /// Uses "as", so this is null whenever the underlying remote object does not implement
        /// IEnterpriseAdminInteraction. It is re-read on every call rather than cached, so each
        /// request follows whatever object the base class currently holds.
        /// </summary>
        private IEnterpriseAdminInteraction StrongIPCClientInteractionRemoteObject
        {
            // A null result is not reported here. Each caller below finds out only when it builds
            // its delegate from this property.
            get { return IPCClientInteractionRemoteObject as IEnterpriseAdminInteraction; }
        }

        #region IEnterpriseAdminInteraction Members

        /// <summary>
        /// Gets the statistics information for the selected periode.
        /// </summary>
        /// <param name="startDate">The start date.</param>
        /// <param name="endDate">The end date.</param>
        /// <param name="usergroupID">The usergroup ID.</param>
        /// <param name="policyGUID">The global unique identifier.</param>
        /// <param name="uniqueID">The unique identifier.</param>
        /// <param name="mailDirection">The mail direction.</param>
        /// <returns>
        /// PeriodStatisticsList with result of query.
        /// </returns>
        public PeriodStatisticsList GetPeriodPeriodStatistics(DateTime startDate, DateTime endDate, Guid usergroupID, Guid policyGUID, Guid uniqueID, MailDirectionEnum mailDirection)
        {
            // The property is read and the delegate is bound here, at the call site, before
            // RemoteInvoke runs. A null remote object therefore fails in this method, not inside
            // RemoteInvoke. The delegate's type arguments must match the interface signature and
            // the argument order exactly.
            return RemoteInvoke((Func<DateTime, DateTime, Guid, Guid, Guid, MailDirectionEnum, PeriodStatisticsList>)StrongIPCClientInteractionRemoteObject.GetPeriodPeriodStatistics, 
                startDate, endDate, usergroupID, policyGUID, uniqueID, mailDirection);
        }

        /// <summary>
        /// Gets the top X number of mailboxes based on the incomming spmascore.
        /// </summary>
        /// <param name="startDate">The start date.</param>
        /// <param name="endDate">The end date.</param>
        /// <param name="policyGuid">The policy Guid.</param>
        /// <param name="usergroupID">The usergroup ID.</param>
        /// <param name="mailDirection">The mail direction.</param>
        /// <param name="numberOfEntries">The number of mailboxes that will be returned.</param>
        /// <returns>
        /// TopMailboxesStatisticsList with result of query.
        /// </returns>
        public TopMailboxesStatisticsList GetTopMailboxStatistics(DateTime startDate, DateTime endDate, Guid policyGuid, Guid usergroupID, MailDirectionEnum mailDirection, ulong numberOfEntries)
        {
            // policyGuid comes before usergroupID here, which is the reverse of
            // GetPeriodPeriodStatistics. Both are Guids, so swapping them still compiles and only
            // gives wrong results. numberOfEntries is unsigned, so a negative count cannot be
            // passed.
            return RemoteInvoke((Func<DateTime, DateTime, Guid, Guid, MailDirectionEnum, ulong, TopMailboxesStatisticsList>)StrongIPCClientInteractionRemoteObject.GetTopMailboxStatistics, 
                startDate, endDate, policyGuid, usergroupID, mailDirection, numberOfEntries);
        }

        /// <summary>
        /// Gets the globals the community statistics.
        /// </summary>
        /// <returns>Returns the statistics container, with all global community statistics.</returns>
        public GlobalCommunityStatisticsContainer GetGlobalCommunityStatistics()
        {
            // The method group is bound to the current remote object when this line runs. If no
            // remote object is present, this throws before any remote request is made.
            return RemoteInvoke((Func<GlobalCommunityStatisticsContainer>)StrongIPCClientInteractionRemoteObject.GetGlobalCommunityStatistics);
        }

        /// <summary>
        /// Gets the user list.
        /// </summary>
        /// <returns>Returns a PluginUserList with found mailboxes.</returns>
        public PluginUserList GetUserList()
        {
            return RemoteInvoke((Func<PluginUserList>)StrongIPCClientInteractionRemoteObject.GetUserList);
        }

        /// <summary>
        /// Sets the user list.
        /// </summary>
        /// <param name="list">The list.</param>
        public void SetUserList(PluginUserList list)
        {
            RemoteInvoke((Action<PluginUserList>)StrongIPCClientInteractionRemoteObject.SetUserList, list);
        }

        /// <summary>
        /// This will try to login. LoginInfo.Succeeded can be used to verify successful login.
        /// </summary>
        /// <param name="loginInfo">The login info.</param>
        /// <returns>Return the filled out login information.</returns>
        public LogonUserInformationUserInfo Login(LogonUserInformationLogonInfo loginInfo)
        {
            // The login result comes back from the service, so success is shown by the returned
            // information, not by an exception here.
            return RemoteInvoke((Func<LogonUserInformationLogonInfo, LogonUserInformationUserInfo>)StrongIPCClientInteractionRemoteObject.Login, loginInfo);
        }

        /// <summary>
        /// Refreshes the user list.
        /// </summary>
        public void RefreshUserList()
        {
            RemoteInvoke((Action)StrongIPCClientInteractionRemoteObject.RefreshUserList);
        }

        /// <summary>
        /// Gets the installation details.
        /// </summary>
        /// <returns>Returns the installation details.</returns>
        public InstallationDetails GetInstallationDetails()
        {
            return RemoteInvoke((Func<InstallationDetails>)StrongIPCClientInteractionRemoteObject.GetInstallationDetails);
        }

        /// <summary>
        /// Gets the license data.
        /// </summary>
        /// <param name="usergroupID">The usergroup ID.</param>
        /// <returns>
        /// Returns a LicenseDataList.
        /// </returns>
        public LicenseDataList GetLicenseData(Guid usergroupID)
        {
            return RemoteInvoke((Func<Guid, LicenseDataList>)StrongIPCClientInteractionRemoteObject.GetLicenseData, usergroupID);
        }

        /// <summary>
        /// Converts the license.
        /// </summary>
        /// <param name="licenseKeyType">Type of the license key.</param>
        /// <param name="newMailboxLicenseCount">The new number of mailbox licenses.</param>
        /// <param name="languageID">The current language ID.</param>
        /// <param name="usergroupID">The usergroup ID.</param>
        /// <param name="processMessage">The process message.</param>
        /// <returns>Returns true if license was converted.</returns>
        public bool ConvertLicense(LicenseKeyTypeEnum licenseKeyType, int newMailboxLicenseCount, int languageID, Guid usergroupID, out string processMessage)
        {
            // ConvertLicense needs an out parameter, which Func cannot carry, so it goes through
            // FuncWithOutParam and RemoteInvokeRetvalWithOutParam. processMessage is assigned by
            // that helper and not by this method.
            return RemoteInvokeRetvalWithOutParam((FuncWithOutParam<LicenseKeyTypeEnum, int, int, Guid, string, bool>)StrongIPCClientInteractionRemoteObject.ConvertLicense,
                licenseKeyType, newMailboxLicenseCount, languageID, usergroupID, out processMessage);
        }

        /// <summary>
        /// Gets the policy list.
        /// </summary>
        /// <returns>
        /// PolicySettingListEx with all PolicySettings stored in the database.
        /// </returns>
        public PolicySettingsListEx GetPolicyList()
        {
            return RemoteInvoke((Func<PolicySettingsListEx>)StrongIPCClientInteractionRemoteObject.GetPolicyList);
        }

        /// <summary>
        /// Sets the policy list.
        /// </summary>
        /// <param name="list">The list.</param>
        public void SetPolicyList(PolicySettingsListEx list)
        {
            RemoteInvoke((Action<PolicySettingsListEx>)StrongIPCClientInteractionRemoteObject.SetPolicyList, list);
        }

        /// <summary>
        /// Gets the policy action settings.
        /// </summary>
        /// <param name="policyGUID">The policy GUID.</param>
        /// <param name="policyActionGUID">The policy action GUID.</param>
        /// <param name="policyActionType">Type of the policy action.</param>
        /// <param name="mailDirection">The mail direction.</param>
        /// <returns>
        /// Returns the policyAction settings.
        /// </returns>
        public ISettings GetPolicyActionSettings(Guid policyGUID, Guid policyActionGUID, PolicyActionTypeEnum policyActionType, MailDirectionEnum mailDirection)
        {
            // The returned ISettings is whatever the service supplies for this policy, action,
            // type and direction.
            return RemoteInvoke((Func<Guid, Guid, PolicyActionTypeEnum, MailDirectionEnum, ISettings>)StrongIPCClientInteractionRemoteObject.GetPolicyActionSettings, 
                policyGUID, 
                policyActionGUID, 
                policyActionType, 
                mailDirection);
        }

        /// <summary>
        /// Gets the advanced policy action settings.
        /// </summary>
        /// <param name="policyGUID">The global unique identifier.</param>
        /// <param name="policyActionGUID">The policy action GUID.</param>
        /// <param name="policyActionRangeGuid">The policy action range Guid.</param>
        /// <param name="policyActionType">Type of the policy action.</param>
        /// <param name="mailDirection">The mail direction.</param>
        /// <returns>
        /// Returns the advanced policyAction settings.
        /// </returns>
        public ISettings GetAdvancedPolicyActionSettings(Guid policyGUID, Guid policyActionGUID, Guid policyActionRangeGuid, PolicyActionTypeEnum policyActionType, MailDirectionEnum mailDirection)
        {
            // policyActionRangeGuid sits between the action Guid and the type. Keep the delegate
            // type arguments in that same position.
            return RemoteInvoke((Func<Guid, Guid, Guid, PolicyActionTypeEnum, MailDirectionEnum, ISettings>)StrongIPCClientInteractionRemoteObject.GetAdvancedPolicyActionSettings, 
                policyGUID, 
                policyActionGUID, 
                policyActionRangeGuid,
                policyActionType, 
                mailDirection);
        }

        /// <summary>
        /// Sets the policy action settings.
        /// </summary>
        /// <param name="policyGUID">The policy GUID.</param>
        /// <param name="policyActionGUID">The policy action GUID.</param>
        /// <param name="policyActionType">Type of the policy action.</param>
        /// <param name="mailDirection">The mail direction.</param>
        /// <param name="settings">The settings.</param>
        public void SetPolicyActionSettings(Guid policyGUID, Guid policyActionGUID, PolicyActionTypeEnum policyActionType, MailDirectionEnum mailDirection, IPolicyActionSettings settings)
        {
            // This wraps the call in a lambda instead of binding the method group directly. The
            // property is read only when RemoteInvoke invokes the delegate, so a missing remote
            // object fails inside RemoteInvoke and not at this call site.
            RemoteInvoke((Action<Guid, Guid, PolicyActionTypeEnum, MailDirectionEnum, IPolicyActionSettings>)
                ((policyGuid, policyActionGuid, policyActionType1, mailDirection1, settings1) => StrongIPCClientInteractionRemoteObject.SetPolicyActionSettings(policyGuid, policyActionGuid, policyActionType1, mailDirection1, settings1)), 
                policyGUID, 
                policyActionGUID, 
                policyActionType, 
                mailDirection, 
                settings);
        }

        /// <summary>
        /// Sets the advanced policy action settings.
        /// </summary>
        /// <param name="policyGUID">The policy GUID.</param>
        /// <param name="policyActionGUID">The policy action GUID.</param>
        /// <param name="policyActionRangeGuid">The policy action range GUID.</param>
        /// <param name="policyActionType">Type of the policy action.</param>
        /// <param name="mailDirection">The mail direction.</param>
        /// <param name="settings">The settings.</param>
        public void SetAdvancedPolicyActionSettings(Guid policyGUID, Guid policyActionGUID, Guid policyActionRangeGuid, PolicyActionTypeEnum policyActionType, MailDirectionEnum mailDirection, IPolicyActionSettings settings)
        {
            // As in SetPolicyActionSettings, the lambda defers reading the property until
            // RemoteInvoke runs the delegate. The three Guid parameters go in the order policy,
            // action, range, and only their position tells them apart.
            RemoteInvoke((Action<Guid, Guid, Guid, PolicyActionTypeEnum, MailDirectionEnum, IPolicyActionSettings>)
                ((policyGuid, policyActionGuid, policyActionRangeGuid1, policyActionType1, mailDirection1, settings1) => StrongIPCClientInteractionRemoteObject.SetAdvancedPolicyActionSettings(policyGuid, policyActionGuid, policyActionRangeGuid1, policyActionType1, mailDirection1, settings1)),
                policyGUID, 
                policyActionGUID, 
                policyActionRangeGuid,
                policyActionType, 
                mailDirection, 
                settings);
        }

        /// <summary>
        /// Sets the policy action range settings.
        /// </summary>
        /// <param name="policyGuid">The policy global unique identifier.</param>
        /// <param name="policyActionRangeGuid">The policy action range global unique identifier.</param>
        /// <param name="type">The policy action type.</param>
        /// <param name="settings">The policy action list range settings.</param>
        /// <param name="mailDirection">The mail direction.</param>
        public void SetPolicyActionRangeSettings(Guid policyGuid, Guid policyActionRangeGuid, PolicyActionTypeEnum type, PolicyActionListRangeSettings settings, MailDirectionEnum mailDirection)
        {
            // The delegate order is policy, range, type, settings, direction, so the settings come
            // before the mail direction here, unlike most policy-action calls.
            RemoteInvoke((Action<Guid, Guid, PolicyActionTypeEnum, PolicyActionListRangeSettings, MailDirectionEnum>)StrongIPCClientInteractionRemoteObject.SetPolicyActionRangeSettings, 
                policyGuid, policyActionRangeGuid, type, settings, mailDirection);
        }

        /// <summary>
        /// Toggles the advanced policy action.
        /// </summary>
        /// <param name="policyGuid">The policy global unique identifier.</param>
        /// <param name="useAdvancedPolicyActionRanges">if set to <c>true</c> use advanced policy action ranges.</param>
        /// <param name="mailDirection">The mail direction.</param>
        public void ToggleAdvancedPolicyAction(Guid policyGuid, bool useAdvancedPolicyActionRanges, MailDirectionEnum mailDirection)
        {
            // The bool selects whether advanced ranges are used for the given policy and
            // direction.
            RemoteInvoke((Action<Guid, bool, MailDirectionEnum>)StrongIPCClientInteractionRemoteObject.ToggleAdvancedPolicyAction,
                policyGuid, useAdvancedPolicyActionRanges, mailDirection);
        }

        /// <summary>
        /// Deletes the policy action.
        /// </summary>
        /// <param name="policyGUID">The policy GUID.</param>
        /// <param name="policyActionGUID">The policy action GUID.</param>
        /// <param name="type">The type.</param>
        /// <param name="mailDirection">The mail direction.</param>
        public void DeletePolicyAction(Guid policyGUID, Guid policyActionGUID, PolicyActionTypeEnum type, MailDirectionEnum mailDirection)
        {
            // This and the other one-line wrappers only forward their arguments, so the delegate
            // type arguments are the only check against the interface signature.
            RemoteInvoke((Action<Guid, Guid, PolicyActionTypeEnum, MailDirectionEnum>)StrongIPCClientInteractionRemoteObject.DeletePolicyAction, 
                policyGUID, policyActionGUID, type, mailDirection);
        }

        /// <summary>
        /// Deletes the advanced policy action.
        /// </summary>
        /// <param name="policyGUID">The policy GUID.</param>
        /// <param name="policyActionGUID">The policy action GUID.</param>
        /// <param name="policyActionRangeGuid">The policy action range Guid.</param>
        /// <param name="type">The type.</param>
        /// <param name="mailDirection">The mail direction.</param>
        public void DeleteAdvancedPolicyAction(Guid policyGUID, Guid policyActionGUID, Guid policyActionRangeGuid, PolicyActionTypeEnum type, MailDirectionEnum mailDirection)
        {
            // Same binding rule as the other method-group calls: the remote object is read at the
            // call site.
            RemoteInvoke((Action<Guid, Guid, Guid, PolicyActionTypeEnum, MailDirectionEnum>)StrongIPCClientInteractionRemoteObject.DeleteAdvancedPolicyAction, 
                policyGUID, policyActionGUID, policyActionRangeGuid, type, mailDirection);
        }

        /// <summary>
        /// Creates the new advanced policy action range, and optionally copies standard settings from most approproate other settings.source.
        /// </summary>
        /// <param name="policyGuid">The policy guid.</param>
        /// <param name="policyActionType">Type of the policy action.</param>
        /// <param name="mailDirection">The mail direction.</param>
        /// <param name="minSpamScore">The min spam score.</param>
        /// <param name="maxSpamScore">The max spam score.</param>
        /// <param name="copyStandardPolicies">if set to <c>true</c> copy standard policies.</param>
        /// <param name="copyFromAdvancedPolicyActionRangeGuid">The Guid of the policy action range to advanced policy action range</param>
        /// <returns>
        /// Returns the Guid of the new policy action range.
        /// </returns>
        public Guid CreateNewAdvancedPolicyActionRange(Guid policyGuid, 
            PolicyActionTypeEnum policyActionType, 
            MailDirectionEnum mailDirection, 
            uint minSpamScore, 
            uint maxSpamScore,
            bool copyStandardPolicies,
            Guid copyFromAdvancedPolicyActionRangeGuid)
        {
            // The two uint scores set the new range's bounds and cannot be negative. The result is
            // the Guid of the range that was created, which later calls take as
            // policyActionRangeGuid.
            return RemoteInvoke((Func<Guid, PolicyActionTypeEnum, MailDirectionEnum, uint, uint, bool, Guid, Guid>) StrongIPCClientInteractionRemoteObject.CreateNewAdvancedPolicyActionRange, 
                policyGuid, policyActionType, mailDirection, minSpamScore, maxSpamScore, copyStandardPolicies, copyFromAdvancedPolicyActionRangeGuid);
        }

        /// <summary>
        /// Deletes the advanced policy action range.
        /// </summary>
        /// <param name="policyGuid">The policy Guid.</param>
        /// <param name="policyActionRangeGuid">The policy action range Guid.</param>
        /// <param name="type">Type of policy action.</param>
        /// <param name="mailDirection">Direction of mail.</param>
        public void DeleteAdvancedPolicyActionRange(
            Guid policyGuid, 
            Guid policyActionRangeGuid, 
            PolicyActionTypeEnum type, 
            MailDirectionEnum mailDirection)
        {
            // This removes the range identified by policyActionRangeGuid, the value that
            // CreateNewAdvancedPolicyActionRange returns.
            RemoteInvoke((Action<Guid, Guid, PolicyActionTypeEnum, MailDirectionEnum>)StrongIPCClientInteractionRemoteObject.DeleteAdvancedPolicyActionRange, 
                policyGuid, policyActionRangeGuid, type, mailDirection);
        }

        /// <summary>
        /// Gets the filter settings.
        /// </summary>
        /// <param name="policyGUID">The policy GUID.</param>
        /// <param name="filterGUID">The filter GUID.</param>
        /// <param name="mailDirection">The mail direction.</param>
        /// <returns>
        /// Returns the MailFilterSettings.
        /// </returns>
        public IMailFilterSettings GetFilterSettings(Guid policyGUID, Guid filterGUID, MailDirectionEnum mailDirection)
        {
            // The parameter order is policy, filter, direction, and it must stay in step with the
            // delegate's type arguments.
            return RemoteInvoke((Func<Guid, Guid, MailDirectionEnum, IMailFilterSettings>)StrongIPCClientInteractionRemoteObject.GetFilterSettings, 
                policyGUID, filterGUID, mailDirection);
        }

        /// <summary>
        /// Sets the filter settings.
        /// </summary>
        /// <param name="policyGUID">The policy GUID.</param>
        /// <param name="filterGUID">The filter GUID.</param>
        /// <param name="settings">The settings.</param>
        /// <param name="mailDirection">The mail direction.</param>
        public void SetFilterSettings(Guid policyGUID, Guid filterGUID, MailDirectionEnum mailDirection, IMailFilterSettings settings)
        {
            // mailDirection is placed before settings, which matches the delegate type and not the
            // order of the param tags above.
            RemoteInvoke((Action<Guid, Guid, MailDirectionEnum, IMailFilterSettings>)StrongIPCClientInteractionRemoteObject.SetFilterSettings, 
                policyGUID, filterGUID, mailDirection, settings);
        }

        /// <summary>
        /// Deletes the mail filter.
        /// </summary>
        /// <param name="policyGUID">The policy GUID.</param>
        /// <param name="mailFilterGUID">The mail filter GUID.</param>
        /// <param name="mailDirection">The mail direction.</param>
        public void DeleteMailFilter(Guid policyGUID, Guid mailFilterGUID, MailDirectionEnum mailDirection)
        {
            // Arguments are passed in the order of the delegate's type arguments: policy, filter,
            // direction.
            RemoteInvoke((Action<Guid, Guid, MailDirectionEnum>)StrongIPCClientInteractionRemoteObject.DeleteMailFilter,
                policyGUID, 
                mailFilterGUID, 
                mailDirection);
        }

        /// <summary>
        /// Creates the new policy.
        /// </summary>
        /// <param name="policyName">Name of the policy.</param>
        /// <param name="usergroupID">The usergroup ID.</param>
        /// <param name="copySettingsFromPolicyGUID">The copy settings from policy GUID.</param>
        /// <returns>
        /// Returns the GUID for the new policy.
        /// </returns>
        public Guid CreateNewPolicy(string policyName, Guid usergroupID, Guid copySettingsFromPolicyGUID)
        {
            // The result is the Guid of the new policy. copySettingsFromPolicyGUID is forwarded
            // unchanged.
            return RemoteInvoke((Func<string, Guid, Guid, Guid>)StrongIPCClientInteractionRemoteObject.CreateNewPolicy, policyName, usergroupID, copySettingsFromPolicyGUID);
        }

        /// <summary>
        /// Deletes the policy.
        /// </summary>
        /// <param name="policyGUID">The policy GUID.</param>
        /// <param name="usergroupID">The usergroup ID.</param>
        public void DeletePolicy(Guid policyGUID, Guid usergroupID)
        {
            // Both the policy and the usergroup Guid are sent, in that order.
            RemoteInvoke((Action<Guid, Guid>)StrongIPCClientInteractionRemoteObject.DeletePolicy, 
                policyGUID, usergroupID);
        }

        /// <summary>
        /// Sets the mail filter order.
        /// </summary>
        /// <param name="policyGuid">The policy GUID.</param>
        /// <param name="mailFilterOrder">The mail filter order.</param>
        /// <param name="mailDirection">The mail direction.</param>
        public void SetMailFilterOrder(Guid policyGuid, Guid[] mailFilterOrder, MailDirectionEnum mailDirection)
        {
            // The array is passed as it is. Its order is the filter order sent to the service.
            RemoteInvoke((Action<Guid, Guid[], MailDirectionEnum>)StrongIPCClientInteractionRemoteObject.SetMailFilterOrder, policyGuid, mailFilterOrder, mailDirection);
        }

        /// <summary>
        /// Starts the plugin service.
        /// </summary>
        /// <param name="moduleGUID">The module GUID.</param>
        public void StartPluginService(Guid moduleGUID)
        {
            // Start and stop take only the module Guid and return nothing, so no outcome reaches
            // this client from this call.
            RemoteInvoke((Action<Guid>)StrongIPCClientInteractionRemoteObject.StartPluginService, moduleGUID);
        }

        /// <summary>
        /// Stops the plugin service.
        /// </summary>
        /// <param name="moduleGUID">The module GUID.</param>
        public void StopPluginService(Guid moduleGUID)
        {
            // Mirrors StartPluginService with the same single module Guid.
            RemoteInvoke((Action<Guid>) StrongIPCClientInteractionRemoteObject.StopPluginService, moduleGUID);
        }

        /// <summary>
        /// Gets the plugin service settings.
        /// </summary>
        /// <param name="moduleGUID">The module GUID.</param>
        /// <returns>
        /// Returns the settings for the given module.
        /// </returns>
        public ISettings GetPluginServiceSettings(Guid moduleGUID)
        {
            // The getter returns ISettings, but the matching setter takes IPluginServiceSettings.
            return RemoteInvoke((Func<Guid, ISettings>)StrongIPCClientInteractionRemoteObject.GetPluginServiceSettings, moduleGUID);
        }

        /// <summary>
        /// Sets the plugin service settings.
        /// </summary>
        /// <param name="moduleGUID">The module GUID.</param>
        /// <param name="settings">The settings.</param>
        public void SetPluginServiceSettings(Guid moduleGUID, IPluginServiceSettings settings)
        {
            // This also goes through a lambda, so the remote object is looked up only when
            // RemoteInvoke executes the delegate, unlike the method-group bindings around it.
            RemoteInvoke((Action<Guid, IPluginServiceSettings>)((moduleGuid, settings1) => StrongIPCClientInteractionRemoteObject.SetPluginServiceSettings(moduleGuid,settings1)),
                moduleGUID, settings);
        }

        /// <summary>
        /// Gets the engine settings.
        /// </summary>
        /// <returns>
        /// Returns ISettings for engine.
        /// </returns>
        public ISettings GetEngineSettings()
        {
            // This returns the engine settings as a plain ISettings.
            return RemoteInvoke((Func<ISettings>)StrongIPCClientInteractionRemoteObject.GetEngineSettings);
        }

        /// <summary>
        /// Sets the engine settings.
        /// </summary>
        /// <param name="settings">The settings.</param>
        public void SetEngineSettings(ISettings settings)
        {
            // The settings object is forwarded as it is.
            RemoteInvoke((Action<ISettings>)StrongIPCClientInteractionRemoteObject.SetEngineSettings, settings);
        }

        /// <summary>
        /// Restarts the service.
        /// </summary>
        public void RestartService()
        {
            // This takes no arguments and returns nothing, so the caller learns about a failed
            // restart only through what RemoteInvoke does.
            RemoteInvoke((Action)StrongIPCClientInteractionRemoteObject.RestartService);
        }

        /// <summary>
        /// Gets the diagnostics settings.
        /// </summary>
        /// <returns>
        /// Returns IDiagnosticsSettings.
        /// </returns>
        public IDiagnosticsSettings GetDiagnosticsSettings()
        {
            // The settings come from the service and are typed as IDiagnosticsSettings.
            return RemoteInvoke((Func<IDiagnosticsSettings>)StrongIPCClientInteractionRemoteObject.GetDiagnosticsSettings);
        }

        /// <summary>
        /// Sets the diagnostics settings.
        /// </summary>
        /// <param name="settings">The settings.</param>
        public void SetDiagnosticsSettings(IDiagnosticsSettings settings)
        {
            // Forwarded through the same RemoteInvoke path as the other setters.
            RemoteInvoke((Action<IDiagnosticsSettings>)StrongIPCClientInteractionRemoteObject.SetDiagnosticsSettings, settings);
        }

        /// <summary>
        /// Tests the administration connection.
        /// </summary>
        /// <returns>
        /// Returns true if the connections are approved. False if not.
        /// </returns>
        public bool TestAdministrationConnection()
        {
            // The result is the service's answer, as a bool.
            return RemoteInvoke((Func<bool>) StrongIPCClientInteractionRemoteObject.TestAdministrationConnection);
        }

        /// <summary>
        /// Gets the public key.
        /// </summary>
        /// <returns>
        /// Returns the byte[] public key.
        /// </returns>
        public byte[][] GetPublicKey()
        {
            // The return type is a jagged array, an array of byte arrays, even though the summary
            // speaks of a single key.
            return RemoteInvoke((Func<byte[][]>) StrongIPCClientInteractionRemoteObject.GetPublicKey);
        }

        /// <summary>
        /// Gets the user directory settings.
        /// </summary>
        /// <returns>
        /// Returns IEnterpriseUserDirectorySettings.
        /// </returns>
        public IEnterpriseUserDirectorySettings GetUserDirectorySettings()
        {
            // The type returned here is the enterprise-specific user directory settings interface.
            return RemoteInvoke((Func<IEnterpriseUserDirectorySettings>)StrongIPCClientInteractionRemoteObject.GetUserDirectorySettings);
        }

        /// <summary>
        /// Sets the user directory settings.
        /// </summary>
        /// <param name="settings">The settings.</param>
        public void SetUserDirectorySettings(IEnterpriseUserDirectorySettings settings)
        {
            // This pairs with GetUserDirectorySettings.
            RemoteInvoke((Action<IEnterpriseUserDirectorySettings>)StrongIPCClientInteractionRemoteObject.SetUserDirectorySettings, settings);
        }

        /// <summary>
        /// Updates the user list based on criteria.
        /// </summary>
        /// <param name="usergroupID">The usergroup ID.</param>
        /// <param name="includeUsersInOtherUsergroups">if set to <c>true</c> [include users in other usergroups].</param>
        public void UpdateUserListBasedOnCriteria(Guid usergroupID, bool includeUsersInOtherUsergroups)
        {
            // The bool is passed next to the usergroup Guid in the order the delegate declares.
            RemoteInvoke((Action<Guid, bool>)StrongIPCClientInteractionRemoteObject.UpdateUserListBasedOnCriteria, 
                usergroupID, includeUsersInOtherUsergroups);
        }

        /// <summary>
        /// Gets the notification list.
        /// </summary>
        /// <returns>Returns the list of all notifications stored in the database.</returns>
        public NotificationList GetNotificationList()
        {
            // This returns the full notification list in one call.
            return RemoteInvoke((Func<NotificationList>)StrongIPCClientInteractionRemoteObject.GetNotificationList);
        }

        /// <summary>
        /// Sets the notification list.
        /// </summary>
        /// <param name="list">The list.</param>
        public void SetNotificationList(NotificationList list)
        {
            // The whole list is sent in one call.
            RemoteInvoke((Action<NotificationList>)StrongIPCClientInteractionRemoteObject.SetNotificationList, list);
        }

        /// <summary>
        /// Gets the cluster configuration.
        /// </summary>
        /// <returns>
        /// Returns the cluster configuration.
        /// </returns>
        public ISettings GetClusterConfiguration()
        {
            // The cluster configuration travels as ISettings, both here and in the setter.
            return RemoteInvoke((Func<ISettings>) StrongIPCClientInteractionRemoteObject.GetClusterConfiguration);
        }

        /// <summary>
        /// Sets the cluster configuration.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        public void SetClusterConfiguration(ISettings configuration)
        {
            // This pairs with GetClusterConfiguration.
            RemoteInvoke((Action<ISettings>) StrongIPCClientInteractionRemoteObject.SetClusterConfiguration, configuration);
        }

        /// <summary>
        /// Adds the current instance as client.
        /// </summary>
        /// <param name="serverAddress">The server address.</param>
        /// <param name="serverPort">The server port.</param>
        /// <returns>
        /// Returns true if the given instance is accepted.
        /// </returns>
        public bool AddCurrentInstanceAsClient(string serverAddress, int serverPort)
        {
            // The address and port are forwarded as given. The bool result comes from the service.
            return RemoteInvoke((Func<string, int, bool>) StrongIPCClientInteractionRemoteObject.AddCurrentInstanceAsClient, serverAddress, serverPort);
        }

        /// <summary>
        /// Evicts the instance from grid.
        /// </summary>
        /// <param name="clientID">The client ID.</param>
        public void EvictInstanceFromGrid(Guid clientID)
        {
            // The client Guid is the only argument.
            RemoteInvoke((Action<Guid>) StrongIPCClientInteractionRemoteObject.EvictInstanceFromGrid, clientID);
        }

        /// <summary>
        /// Restarts the grid.
        /// </summary>
        public void RestartGrid()
        {
            // This takes no arguments, like RestartService.
            RemoteInvoke((Action) StrongIPCClientInteractionRemoteObject.RestartGrid);
        }

        /// <summary>
        /// Gets the filter user settings.
        /// </summary>
        /// <param name="uniqueUserID">The unique user ID.</param>
        /// <param name="filterGUID">The filter GUID.</param>
        /// <returns>Returns IMailFilterUserSettings for the given user ID and filter Guid.</returns>
        public IMailFilterUserSettings GetFilterUserSettings(Guid uniqueUserID, Guid filterGUID)
        {
            // The user Guid comes before the filter Guid, and both are plain Guids, so their
            // position alone tells them apart.
            return RemoteInvoke((Func<Guid, Guid, IMailFilterUserSettings>) StrongIPCClientInteractionRemoteObject.GetFilterUserSettings, uniqueUserID, filterGUID);
        }

        /// <summary>
        /// Sets the filter user settings.
        /// </summary>
        /// <param name="uniqueUserID">The unique user ID.</param>
        /// <param name="filterGUID">The filter GUID.</param>
        /// <param name="settings">The settings.</param>
        public void SetFilterUserSettings(Guid uniqueUserID, Guid filterGUID, IMailFilterUserSettings settings)
        {
            // Same argument order as GetFilterUserSettings, followed by the settings.
            RemoteInvoke((Action<Guid, Guid, IMailFilterUserSettings>) StrongIPCClientInteractionRemoteObject.SetFilterUserSettings, uniqueUserID, filterGUID, settings);
        }

        /// <summary>
        /// Deletes the filter user settings.
        /// </summary>
        /// <param name="uniqueUserID">The unique user ID.</param>
        /// <param name="filterGUID">The filter GUID.</param>
        public void DeleteFilterUserSettings(Guid uniqueUserID, Guid filterGUID)
        {
            // Same two-Guid order as the get and set calls.
            RemoteInvoke((Action<Guid, Guid>)StrongIPCClientInteractionRemoteObject.DeleteFilterUserSettings, uniqueUserID, filterGUID);
        }

        /// <summary>
        /// Sets the type of the user directory.
        /// </summary>
        /// <param name="type">The type.</param>
        public void SetUserDirectoryType(UserDirectoryTypeEnum type)
        {
            // The enum value is forwarded unchanged.
            RemoteInvoke((Action<UserDirectoryTypeEnum>)StrongIPCClientInteractionRemoteObject.SetUserDirectoryType, type);
        }

        /// <summary>
        /// Gets the windows updates.
        /// </summary>
        /// <param name="languageID">The language ID.</param>
        /// <returns>Returns the list of current updates.</returns>
        public WindowsUpdateEntryList GetWindowsUpdates(int languageID)
        {
            // languageID is forwarded as an int, in the same way ConvertLicense forwards its
            // languageID.
            return RemoteInvoke((Func<int, WindowsUpdateEntryList>)StrongIPCClientInteractionRemoteObject.GetWindowsUpdates, languageID);
        }

        #endregion
    }
}
