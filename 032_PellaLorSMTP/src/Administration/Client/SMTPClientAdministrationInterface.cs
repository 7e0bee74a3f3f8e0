/*
 * Forwards each administration request for the SMTP service to a remote object over IPC and hands
 * back the remote result. Every public method follows the same path. It binds a delegate to the
 * strongly typed remote object, packs its arguments into an object array (or passes null when
 * there are none) and calls the inherited RemoteInvoke with the constant 120000. It then converts
 * the returned object to its declared type, or discards it for void methods. The class keeps no
 * fields of its own, so calls share only base-class state and need no particular order. Results
 * are converted in three ways, which differ on a missing result: `as` gives null,
 * Convert.ToBoolean gives false, and Guid unboxing and object[] casts throw.
 */
using System;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.License;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Policy;
using PellaLor.Common.Policy.Settings;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.Web.Controls.Administration.Client;
using PellaLor.SMTP.Data.Schemas;
using PellaLor.SMTP.Net;
using PellaLor.SMTP.UserDirectory;
using PellaLor.Common.Data.Schemas;
using PolicyActionTypeEnum = PellaLor.Common.Policy.PolicyAction.PolicyActionTypeEnum;


namespace PellaLor.SMTP.Administration.Client
{
    public sealed partial class SMTPClientAdministrationInterface :
        ClientAdministrationInterface,
        Web.Controls.Administration.IAdminInteraction,
        Web.Controls.Administration.IHostedAdminInteraction
    {
        /// <summary>
        /// Typed view of the inherited remote object, looked up again on every access so that no
        /// stale reference is kept. Because it uses `as`, an object that does not implement the
        /// SMTP IAdminInteraction yields null. Every method below then fails while creating its
        /// delegate, since binding a method group to a null instance throws NullReferenceException
        /// before RemoteInvoke is reached.
        /// </summary>
        private PellaLor.SMTP.Web.Controls.Administration.IAdminInteraction StrongIPCClientInteractionRemoteObject
        {
            get
            {
                return IPCClientInteractionRemoteObject
                            as PellaLor.SMTP.Web.Controls.Administration.IAdminInteraction;
            }
        }

        #region ISMTPAdminInteraction Members

        /// <summary>
        /// The remote result goes through Convert.ToBoolean, so a boxed true gives true, while a
        /// boxed false or a null result both give false. The caller cannot tell a failed test from
        /// a call that returned nothing.
        /// </summary>
        public bool TestAdministrationConnection()
        {
            // The delegate captures the remote target at this point but is only invoked inside
            // RemoteInvoke. The argument array is null because the remote method takes no
            // parameters.
            TestAdministrationConnectionDelegate del = StrongIPCClientInteractionRemoteObject.TestAdministrationConnection;
            return (Convert.ToBoolean(RemoteInvoke(del, null, 120000)) );
        }

        public InstallationDetailsEx GetInstallationDetails()
        {
            GetInstallationDetailsDelegate del = StrongIPCClientInteractionRemoteObject.GetInstallationDetails;
            // `as` turns a missing result, or one of another type, into null instead of throwing,
            // so callers must check for null.
            return RemoteInvoke(del, null, 120000) as InstallationDetailsEx;
        }

        public byte[][] GetPublicKey()
        {
            // The key comes back as a jagged array of byte arrays. Any other result type becomes
            // null through the `as` cast below.
            GetPublicKeyDelegate del = StrongIPCClientInteractionRemoteObject.GetPublicKey;
            return RemoteInvoke(del, null, 120000) as byte[][];
        }

        public ISettings GetRoutingList()
        {
            // The returned ISettings is whatever object RemoteInvoke produced. This method neither
            // copies nor checks it.
            GetRoutingListDelegate del = StrongIPCClientInteractionRemoteObject.GetRoutingList;
            return RemoteInvoke(del, null, 120000) as ISettings;
        }

        public void SetRoutingList(ISettings settings)
        {
            // The settings object is wrapped as the only element of the argument array.
            // RemoteInvoke's return value is discarded, so only an exception can report a failure
            // to the caller.
            SetRoutingListDelegate del = StrongIPCClientInteractionRemoteObject.SetRoutingList;
            RemoteInvoke(del, new object[] { settings }, 120000);
        }

        public bool CheckRoutingAddress(string address, ushort port)
        {
            // The address and port are boxed in parameter order. The port stays a ushort, so the
            // delegate receives 0 to 65535 and never an int. For example, port 25 travels as a
            // boxed ushort 25.
            CheckRoutingAddressDelegate del = StrongIPCClientInteractionRemoteObject.CheckRoutingAddress;
            return Convert.ToBoolean(RemoteInvoke(del, new object[] { address, port },
                                      120000));
        }


        #region ISMTPAdminInteraction Members

        public bool CheckRouting(Guid uniqueID)
        {
            // A null or false remote result both read as false here, the same way as in
            // TestAdministrationConnection.
            CheckRoutingDelegate del = StrongIPCClientInteractionRemoteObject.CheckRouting;
            return Convert.ToBoolean(RemoteInvoke(del, new object[] { uniqueID },
                                      120000));
        }

        #endregion

        public string[] GetServerIPAddresses()
        {
            GetServerIPAddressesDelegate del = StrongIPCClientInteractionRemoteObject.GetServerIPAddresses;
            // `as string[]` gives null rather than an empty array when nothing usable comes back.
            return RemoteInvoke(del, null, 120000) as string[];
        }

        #endregion

        #region ISMTPAdminInteraction Members


        public object[] GetRoutingDomainErrors()
        {
            // The result is untyped, so callers must inspect each element's runtime type
            // themselves.
            GetRoutingDomainErrorsDelegate del = StrongIPCClientInteractionRemoteObject.GetRoutingDomainErrors;
            return RemoteInvoke(del, null, 120000) as object[];
        }

        public void CheckOutboundRoutings()
        {
            // This is a void remote call with no arguments. Its completion is only observable
            // through the absence of an exception.
            CheckOutboundRoutingsDelegate del = StrongIPCClientInteractionRemoteObject.CheckOutboundRoutings;
            RemoteInvoke(del, null, 120000);
        }

        #endregion

        #region ISMTPAdminInteraction Members

        public PluginUserList GetUserList()
        {
            // The user list is returned as the remote end built it, or as null when the result is
            // not a PluginUserList.
            GetUserListDelegate del = StrongIPCClientInteractionRemoteObject.GetUserList;
            return RemoteInvoke(del, null, 120000) as PluginUserList;
        }

        public void SetUserList(PluginUserList list)
        {
            SetUserListDelegate del = StrongIPCClientInteractionRemoteObject.SetUserList;
            // The whole list goes as a single argument, not spread element by element, so the
            // array always has exactly one entry.
            RemoteInvoke(del, new object[] { list }, 120000);
        }

        public void SetUserDirectoryType(UserDirectoryTypeEnum type)
        {
            SetUserDirectoryTypeDelegate del = StrongIPCClientInteractionRemoteObject.SetUserDirectoryType;
            // The enum value is boxed as UserDirectoryTypeEnum and keeps that type in the argument
            // array.
            RemoteInvoke(del, new object[] { type }, 120000);
        }

        public ISettings GetUserDirectorySettings()
        {
            GetUserDirectorySettingsDelegate del = StrongIPCClientInteractionRemoteObject.GetUserDirectorySettings;
            // A result that is not ISettings becomes null.
            return RemoteInvoke(del, null, 120000) as ISettings;
        }

        public void SetUserDirectorySettings(ISettings settings)
        {
            SetUserDirectorySettingsDelegate del = StrongIPCClientInteractionRemoteObject.SetUserDirectorySettings;
            // The settings are sent unchanged as the only argument. The remote call's result is
            // dropped.
            RemoteInvoke(del, new object[] { settings }, 120000);
        }

        public void UpdateUserListBasedOnCriteria(Guid usergroupID)
        {
            UpdateUserListBasedOnCriteriaDelegate del = StrongIPCClientInteractionRemoteObject.UpdateUserListBasedOnCriteria;
            // The group id is a Guid boxed into the array. Guid.Empty is passed through like any
            // other value, with no check here.
            RemoteInvoke(del, new object[] { usergroupID }, 120000);
        }

        public void RegenerateAndSendPassword(Guid uniqueUserID)
        {
            RegenerateAndSendPasswordDelegate del = StrongIPCClientInteractionRemoteObject.RegenerateAndSendPassword;
            // This method only forwards the user id. Its result is discarded, so the caller learns
            // nothing back except by exception.
            RemoteInvoke(del, new object[] { uniqueUserID }, 120000);
        }

        public IDomainDirectory GetDomainDirectory()
        {
            GetDomainDirectoryDelegate del = StrongIPCClientInteractionRemoteObject.GetDomainDirectory;
            // A null result and a result of the wrong type both come back as null.
            return RemoteInvoke(del, null, 120000) as IDomainDirectory;
        }

        public void AddDomain(IDomain domain)
        {
            AddDomainDelegate del = StrongIPCClientInteractionRemoteObject.AddDomain;
            // AddDomain, UpdateDomain and DeleteDomain each pass the same IDomain instance
            // unchanged as their only argument, with no local validation.
            RemoteInvoke(del, new object[] { domain }, 120000);
        }

        public void UpdateDomain(IDomain domain)
        {
            UpdateDomainDelegate del = StrongIPCClientInteractionRemoteObject.UpdateDomain;
            RemoteInvoke(del, new object[] { domain }, 120000);
        }

        public void DeleteDomain(IDomain domain)
        {
            DeleteDomainDelegate del = StrongIPCClientInteractionRemoteObject.DeleteDomain;
            RemoteInvoke(del, new object[]{domain}, 120000);
        }

        public PolicySettingsListEx GetPolicyList()
        {
            GetPolicyListDelegate del = StrongIPCClientInteractionRemoteObject.GetPolicyList;
            // `as` yields null instead of an exception when the result is not a
            // PolicySettingsListEx.
            return RemoteInvoke(del, null, 120000) as PolicySettingsListEx;
        }
        
        public void SetPolicyList(PolicySettingsListEx list)
        {
            SetPolicyListDelegate del = StrongIPCClientInteractionRemoteObject.SetPolicyList;
            // The entire policy list travels as one argument. The remote return value is ignored.
            RemoteInvoke(del, new object[] { list }, 120000);
        }

        public ISettings GetPolicyActionSettings(Guid policyGUID, Guid policyActionGUID, PolicyActionTypeEnum policyActionType)
        {
            // The three keys are placed in parameter order: policy, action, then action type.
            // Reordering the array would hand values to the wrong delegate parameters.
            GetPolicyActionSettingsDelegate del = StrongIPCClientInteractionRemoteObject.GetPolicyActionSettings;
            return RemoteInvoke(del,
                new object[] { policyGUID, policyActionGUID, policyActionType },
                120000)
                as ISettings;
        }

        public ISettings GetAdvancedPolicyActionSettings(Guid policyGUID, Guid policyActionGUID, Guid policyActionRangeGuid, PolicyActionTypeEnum policyActionType)
        {
            // The advanced variant inserts the range Guid between the action Guid and the type.
            // The array therefore has four entries, and the type sits at index 3.
            GetAdvancedPolicyActionSettingsDelegate del = StrongIPCClientInteractionRemoteObject.GetAdvancedPolicyActionSettings;
            return RemoteInvoke(del,
                new object[] { policyGUID, policyActionGUID, policyActionRangeGuid, policyActionType },
                120000)
                as ISettings;
        }

        public void SetPolicyActionSettings(Guid policyGUID, Guid policyActionGUID, PolicyActionTypeEnum policyActionType, ISettings settings)
        {
            // The settings go last, after the three keys, matching the delegate's parameter order.
            SetPolicyActionSettingsDelegate del = StrongIPCClientInteractionRemoteObject.SetPolicyActionSettings;
            RemoteInvoke(del,
                new object[] { policyGUID, policyActionGUID, policyActionType, settings },
                120000);
        }

        public void SetAdvancedPolicyActionSettings(Guid policyGUID, Guid policyActionGUID, Guid policyActionRangeGuid, PolicyActionTypeEnum policyActionType, ISettings settings)
        {
            // This sends five entries: three Guids, the type and then the settings.
            SetAdvancedPolicyActionSettingsDelegate del = StrongIPCClientInteractionRemoteObject.SetAdvancedPolicyActionSettings;
            RemoteInvoke(del,
                new object[] { policyGUID, policyActionGUID, policyActionRangeGuid, policyActionType, settings },
                120000);
        }

        public void SetPolicyActionRangeSettings(Guid policyGuid, Guid policyActionRangeGuid, PolicyActionTypeEnum type, PolicyActionListRangeSettings settings)
        {
            // No action Guid is passed here, only policy, range, type and the range settings, in
            // that order.
            SetPolicyActionRangeSettingsDelegate del = StrongIPCClientInteractionRemoteObject.SetPolicyActionRangeSettings;
            RemoteInvoke(del,
                new object[] {policyGuid, policyActionRangeGuid, type, settings},
                120000);
        }

        public void DeletePolicyAction(Guid policyGUID, Guid policyActionGUID, PolicyActionTypeEnum type)
        {
            DeletePolicyActionDelegate del = StrongIPCClientInteractionRemoteObject.DeletePolicyAction;
            // The deletion is identified by the same three keys that GetPolicyActionSettings
            // reads.
            RemoteInvoke(del,
                new object[] {policyGUID, policyActionGUID, type},
                120000);
        }

        public void DeleteAdvancedPolicyAction(Guid policyGUID, Guid policyActionGUID, Guid policyActionRangeGuid, PolicyActionTypeEnum type)
        {
            DeleteAdvancedPolicyActionDelegate del = StrongIPCClientInteractionRemoteObject.DeleteAdvancedPolicyAction;
            // The range Guid again sits between the action Guid and the type, as in the other
            // advanced calls.
            RemoteInvoke(del,
                new object[] { policyGUID, policyActionGUID, policyActionRangeGuid, type },
                120000);
        }

        public void ToggleAdvancedPolicyAction(Guid policyGuid, bool useAdvancedPolicyActionRanges)
        {
            // The flag is boxed as a bool, and both true and false are forwarded as given.
            ToggleAdvancedPolicyActionDelegate del = StrongIPCClientInteractionRemoteObject.ToggleAdvancedPolicyAction;
            RemoteInvoke(del,
                new object[] { policyGuid, useAdvancedPolicyActionRanges },
                120000);
        }

        public Guid CreateNewAdvancedPolicyActionRange(Guid policyGuid, PolicyActionTypeEnum policyActionType, uint minSpamScore, uint maxSpamScore, bool copyStandardPolicies, Guid copyFromAdvancedPolicyActionRangeGuid)
        {
            // Unboxing the result with (Guid) throws NullReferenceException when the remote call
            // returns null, and InvalidCastException for any other type, so there is no silent
            // fallback. The score bounds are not checked here. With minSpamScore 10 and
            // maxSpamScore 50, indexes 2 and 3 hold boxed uint values 10 and 50, and min above max
            // is sent as is.
            CreateNewAdvancedPolicyActionRangeDelegate del = StrongIPCClientInteractionRemoteObject.CreateNewAdvancedPolicyActionRange;
            return (Guid)RemoteInvoke(del,
                new object[] { policyGuid, policyActionType, minSpamScore, maxSpamScore, copyStandardPolicies, copyFromAdvancedPolicyActionRangeGuid },
                120000);
        }

        public void DeleteAdvancedPolicyActionRange(Guid policyGuid, Guid policyActionRangeGuid, PolicyActionTypeEnum type)
        {
            DeleteAdvancedPolicyActionRangeDelegate del = StrongIPCClientInteractionRemoteObject.DeleteAdvancedPolicyActionRange;
            // Here the range Guid precedes the type, the same layout as
            // SetPolicyActionRangeSettings.
            RemoteInvoke(del,
                new object[] { policyGuid, policyActionRangeGuid, type },
                120000);
        }

        //Policy Settings
        public ISettings GetFilterSettings(Guid policyGUID, Guid filterGUID)
        {
            // The policy and filter Guids are passed in that order. A non-ISettings result becomes
            // null.
            GetFilterSettingsDelegate del = StrongIPCClientInteractionRemoteObject.GetFilterSettings;
            return RemoteInvoke(del,
                new object[] { policyGUID, filterGUID },
                120000)
                as ISettings;
        }

        public void SetFilterSettings(Guid policyGUID, Guid filterGUID, ISettings settings)
        {
            SetFilterSettingsDelegate del = StrongIPCClientInteractionRemoteObject.SetFilterSettings;
            // The settings are the third argument, after both identifying Guids.
            RemoteInvoke(del,
                new object[] { policyGUID, filterGUID, settings },
                120000);
        }

        public void DeleteMailFilter(Guid policyGUID, Guid mailFilterGUID)
        {
            DeleteMailFilterDelegate del = StrongIPCClientInteractionRemoteObject.DeleteMailFilter;
            // Only the two Guids are sent. Nothing is returned to the caller.
            RemoteInvoke(del,
                new object[] { policyGUID, mailFilterGUID },
                120000);
        }

        public Guid CreateNewPolicy(string policyName, Guid usergroupID, Guid copySettingsFromPolicyGUID)
        {
            // The new policy's Guid is unboxed directly, so a null or non-Guid result throws
            // instead of returning Guid.Empty.
            CreateNewPolicyDelegate del = StrongIPCClientInteractionRemoteObject.CreateNewPolicy;
            return (Guid)RemoteInvoke(del,
                                                new object[] {policyName, usergroupID, copySettingsFromPolicyGUID},
                                                120000);
        }

        public void DeletePolicy(Guid policyGUID, Guid usergroupID)
        {
            // Both the policy and the user group ids are forwarded. This method does not check
            // that they belong together.
            DeletePolicyDelegate del = StrongIPCClientInteractionRemoteObject.DeletePolicy;
            RemoteInvoke(del,
                new object[] { policyGUID, usergroupID },
                120000);
        }

        //Settings
        public void SetMailFilterOrder(Guid policyGuid, Guid[] mailFilterOrder)
        {
            // The Guid[] occupies one array slot, so the argument array always has two entries
            // whatever the order's length.
            SetMailFilterOrderDelegate del = StrongIPCClientInteractionRemoteObject.SetMailFilterOrder;
            RemoteInvoke(del,
                new object[] { policyGuid, mailFilterOrder },
                120000);
        }

        public void StartPluginService(Guid moduleGUID)
        {
            // The module Guid is the only argument. StartPluginService and StopPluginService
            // differ only in the delegate they bind.
            StartPluginServiceDelegate del = StrongIPCClientInteractionRemoteObject.StartPluginService;
            RemoteInvoke(del, new object[]{moduleGUID}, 
                120000);
        }

        public void StopPluginService(Guid moduleGUID)
        {
            StopPluginServiceDelegate del = StrongIPCClientInteractionRemoteObject.StopPluginService;
            RemoteInvoke(del, new object[] { moduleGUID },
                120000);
        }

        public ISettings GetPluginServiceSettings(Guid moduleGUID)
        {
            // A result that is not ISettings becomes null.
            GetPluginServiceSettingsDelegate del = StrongIPCClientInteractionRemoteObject.GetPluginServiceSettings;
            return RemoteInvoke(del,
                new object[] { moduleGUID },
                120000)
                as ISettings;
        }

        public void SetPluginServiceSettings(Guid moduleGUID, ISettings settings)
        {
            SetPluginServiceSettingsDelegate del = StrongIPCClientInteractionRemoteObject.SetPluginServiceSettings;
            // The module Guid comes first, then the settings.
            RemoteInvoke(del,
                new object[] { moduleGUID, settings },
                120000);
        }

        //statistics
        public PeriodStatisticsEx GetGlobalPeriodStatistics(DateTime startDate, DateTime endDate, Guid usergroupID, Guid uniqueID)
        {
            // The dates are boxed as DateTime values. This method does not check that startDate
            // precedes endDate.
            GetGlobalPeriodStatisticsDelegate del = StrongIPCClientInteractionRemoteObject.GetGlobalPeriodStatistics;
            return RemoteInvoke(del, new object[] { startDate, endDate, usergroupID, uniqueID }, 
                120000) as PeriodStatisticsEx;
        }

        public TopMailboxStatisticsEx GetTopMailboxStatistics(DateTime startDate, DateTime endDate, Guid usergroupID, ulong numberOfEntries)
        {
            // The entry count stays a ulong in the array, so the delegate receives a 64-bit
            // unsigned value, not an int.
            GetTopMailboxStatisticsDelegate del = StrongIPCClientInteractionRemoteObject.GetTopMailboxStatistics;
            return RemoteInvoke(del, new object[] { startDate, endDate, usergroupID, numberOfEntries }, 
                120000) as TopMailboxStatisticsEx;
        }

        public ISettings GetEngineSettings()
        {
            GetEngineSettingsDelegate del = StrongIPCClientInteractionRemoteObject.GetEngineSettings;
            // A null or non-ISettings result comes back as null.
            return RemoteInvoke(del, null, 
                120000) as ISettings;
        }

        public void SetEngineSettings(ISettings settings)
        {
            SetEngineSettingsDelegate del = StrongIPCClientInteractionRemoteObject.SetEngineSettings;
            // The engine settings are sent as the only argument, and the remote result is
            // discarded.
            RemoteInvoke(del, new object[] { settings }, 120000);
        }

        public void RestartService()
        {
            RestartServiceDelegate del = StrongIPCClientInteractionRemoteObject.RestartService;
            // This call takes no arguments and returns nothing to the caller. Any failure surfaces
            // only as an exception from RemoteInvoke.
            RemoteInvoke(del, null, 120000);
        }

        public IDiagnosticsSettings GetDiagnosticsSettings()
        {
            GetDiagnosticsSettingsDelegate del = StrongIPCClientInteractionRemoteObject.GetDiagnosticsSettings;
            // Here `as` targets IDiagnosticsSettings rather than ISettings.
            return RemoteInvoke(del, null,
                120000) as IDiagnosticsSettings;
        }

        public void SetDiagnosticsSettings(IDiagnosticsSettings settings)
        {
            SetDiagnosticsSettingsDelegate del = StrongIPCClientInteractionRemoteObject.SetDiagnosticsSettings;
            // The diagnostics settings are forwarded unchanged.
            RemoteInvoke(del,
                new object[] { settings },
                120000);
        }

        #endregion


        #region ISMTPAdminInteraction Members


        public LogonUserInformationEx Login(LogonUserInformationEx loginInfo)
        {
            // The same type flows both ways. The returned object is what RemoteInvoke yields, or
            // null when it is not a LogonUserInformationEx.
            LoginDelegate del = StrongIPCClientInteractionRemoteObject.Login;
            return RemoteInvoke(del, new object[] { loginInfo },
                120000) as LogonUserInformationEx;
        }

        #endregion

        #region ISMTPAdminInteraction Members

        public ISettings GetClusterConfiguration()
        {
            GetClusterConfigurationDelegate del = StrongIPCClientInteractionRemoteObject.GetClusterConfiguration;
            // A result of any other type becomes null.
            return RemoteInvoke(del, null, 120000) as ISettings;
        }

        public void SetClusterConfiguration(ISettings configuration)
        {
            SetClusterConfigurationDelegate del = StrongIPCClientInteractionRemoteObject.SetClusterConfiguration;
            // The configuration is the only argument, and its result is dropped.
            RemoteInvoke(del, new object[] { configuration },
                120000);
        }

        public bool AddCurrentInstanceAsClient(string serverAddress, int serverPort)
        {
            // The port here is an int, unlike the ushort in CheckRoutingAddress, so values outside
            // 0 to 65535 are not excluded by the type. Both a null result and false map to false.
            AddCurrentInstanceAsClientDelegate del =
                StrongIPCClientInteractionRemoteObject.AddCurrentInstanceAsClient;
            return Convert.ToBoolean(
                RemoteInvoke(del, new object[] { serverAddress, serverPort },
                    120000));
        }

        public void EvictInstanceFromGrid(Guid clientID)
        {
            EvictInstanceFromGridDelegate del =
                StrongIPCClientInteractionRemoteObject.EvictInstanceFromGrid;
            // The client id is forwarded as the only argument. The result is discarded.
            RemoteInvoke(del, new object[] {clientID},
                            120000);
        }

        public void RestartGrid()
        {
            RestartGridDelegate del = StrongIPCClientInteractionRemoteObject.RestartGrid;
            // This call takes no arguments and returns no result.
            RemoteInvoke(del, null, 120000);
        }

        public NotificationListEx GetNotificationList()
        {
            GetNotificationListDelegate del = StrongIPCClientInteractionRemoteObject.GetNotificationList;
            // A null or mismatched result comes back as null.
            return RemoteInvoke(del, null, 120000) as NotificationListEx;
        }

        public void SetNotificationList(NotificationListEx list)
        {
            SetNotificationListDelegate del = StrongIPCClientInteractionRemoteObject.SetNotificationList;
            // The list is sent whole, as one argument.
            RemoteInvoke(del, new object[] { list }, 120000);
        }

        #endregion

        #region ISMTPAdminInteraction Members


        public Guid CreateUsergroup(IUsergroup usergroup, RoutingEntryData data)
        {
            CreateUsergroupDelegate del = StrongIPCClientInteractionRemoteObject.CreateUsergroup;
            // The Guid is unboxed with a hard cast, so a null result throws NullReferenceException
            // rather than yielding Guid.Empty.
            return (Guid)RemoteInvoke(del, new object[] { usergroup, data }, 
                120000);
        }

        public void LoginUsergroup(Guid usergroupID, Guid mailboxID)
        {
            LoginUsergroupDelegate del = StrongIPCClientInteractionRemoteObject.LoginUsergroup;
            // The user group and mailbox ids are passed in that order.
            RemoteInvoke(del, new object[] { usergroupID, mailboxID },
                120000);
        }

        public LicenseDataList GetLicenseData(Guid usergroupID)
        {
            GetLicenseDataDelegate del = StrongIPCClientInteractionRemoteObject.GetLicenseData;
            // A null or mismatched result gives null.
            return RemoteInvoke(del, new object[] { usergroupID },
                120000) as LicenseDataList;
        }
        #endregion

        #region ISMTPAdminInteraction Members


        public void LogActivity(int logType, string logMessage)
        {
            LogActivityDelegate del = StrongIPCClientInteractionRemoteObject.LogActivity;
            // The log type is boxed as an int and the message as a string. Neither is checked
            // here.
            RemoteInvoke(del, new object[] { logType, logMessage }, 
                120000);
        }

        public void PauseOutboundQueue()
        {
            // PauseOutboundQueue and ResumeOutboundQueue, like the inbound pair below, are
            // independent argument-free calls. Nothing here tracks whether a queue is paused, so
            // repeated or unmatched calls are all forwarded.
            PauseOutboundQueueDelegate del = StrongIPCClientInteractionRemoteObject.PauseOutboundQueue;
            RemoteInvoke(del, null, 120000);
        }

        public void ResumeOutboundQueue()
        {
            ResumeOutboundQueueDelegate del = StrongIPCClientInteractionRemoteObject.ResumeOutboundQueue;
            RemoteInvoke(del, null, 120000);
        }

        public void PauseInboundQueue()
        {
            PauseInboundQueueDelegate del = StrongIPCClientInteractionRemoteObject.PauseInboundQueue;
            RemoteInvoke(del, null, 120000);
        }

        public void ResumeInboundQueue()
        {
            ResumeInboundQueueDelegate del = StrongIPCClientInteractionRemoteObject.ResumeInboundQueue;
            RemoteInvoke(del, null, 120000);
        }

        #endregion

        #region ISMTPAdminInteraction Members

        public bool CheckEmailExist(string emailAddr, Guid excludeUserIDInCheck)
        {
            CheckEmailExistDelegate del = StrongIPCClientInteractionRemoteObject.CheckEmailExist;
            // Convert.ToBoolean maps a null result to false, which reads the same as "address does
            // not exist".
            return Convert.ToBoolean(RemoteInvoke(del, new object[]{emailAddr, excludeUserIDInCheck}, 
                120000));
        }

        public string[] CheckOutSMTPAddresses(string[] smtpAddresses, Guid excludeUserIDInCheck)
        {
            CheckOutSMTPAddressesDelegate del = StrongIPCClientInteractionRemoteObject.CheckOutSMTPAddresses;
            // Here `as` targets string[] rather than bool. A missing result becomes null, not an
            // empty array.
            return RemoteInvoke(del, new object[] {smtpAddresses, excludeUserIDInCheck},
                120000) as string[];
        }

        public bool ValidateUsername(string username, Guid excludeUserIDInCheck)
        {
            ValidateUsernameDelegate del = StrongIPCClientInteractionRemoteObject.ValidateUsername;
            // Validation depends entirely on the remote reply. A null reply gives false.
            return Convert.ToBoolean(RemoteInvoke(del, new object[]{username, excludeUserIDInCheck},
                120000));
            
        }

        #endregion

        #region IHostedAdminInteraction Members

        public object[] CreateHostedTrialSolution(string querystring)
        {
            // The typed remote object is cast explicitly to IHostedAdminInteraction. That cast
            // throws InvalidCastException when the object does not implement that interface, and a
            // null object stays null so delegate creation throws.
            CreateHostedTrialSolutionDelegate del =
                ((Web.Controls.Administration.IHostedAdminInteraction)StrongIPCClientInteractionRemoteObject).
                CreateHostedTrialSolution;
            // A hard (object[]) cast is used instead of `as`. A null result passes through as
            // null, but any other type throws InvalidCastException.
            return (object[]) RemoteInvoke(del, new object[] {querystring},
                                           120000);
        }

        public object[] ValidateTrialSolutionDataForCreation(string querystring)
        {
            // The same explicit cast to the hosted interface is needed here, with the same failure
            // cases as in CreateHostedTrialSolution.
            ValidateTrialSolutionDataForCreationDelegate del =
                ((Web.Controls.Administration.IHostedAdminInteraction)StrongIPCClientInteractionRemoteObject).
                ValidateTrialSolutionDataForCreation;
            // The query string is forwarded unparsed as the only argument, and the result is cast
            // the same way as in CreateHostedTrialSolution.
            return (object[])RemoteInvoke(del, new object[] { querystring },
                                           120000);
        }

        #endregion
    } 
}
