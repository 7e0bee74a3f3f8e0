using System;
using System.Collections.Generic;
using System.Xml;
using PellaLor.Common.Data;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Policy.Settings;
using PellaLor.Common.Threading;
using PellaLor.Common.UserDirectory;

namespace PellaLor.Common.Policy
{
    /// <summary>
    /// Holds the policies of the installation: their settings (a <see cref="PolicySettingsListEx"/>,
    /// kept in the product's database) and, built from them, the policies that the mail processing
    /// runs each mail through. A user is processed by the policy that the user names, or else by the
    /// default policy of the user's usergroup.
    /// </summary>
    public sealed class PolicyManager : ISingleton, IPluginGlobalMasterServiceSettingsParticipant
    {
        #region Constants

        /// <summary>
        /// The order in which a filter reads its settings: the user's own first, then the policy's.
        /// </summary>
        public static readonly MailFilterSettingsTypeEnum[] DEFAULT_MAILFILTER_SETTINGS_ORDER = new MailFilterSettingsTypeEnum[] { MailFilterSettingsTypeEnum.UserSettings, MailFilterSettingsTypeEnum.GlobalSettings };

        private const string CONFIGURATION_KEY = "Configuration\\Policy";
        private const string CONFIGURATION_NAME = "Policies";
        private const string DEFAULT_POLICY_NAME = "Default";

        #endregion

        #region Fields

        private static readonly object _instanceSyncObject = new object();
        private static PolicyManager _instance;

        private readonly IReaderWriterLock _syncRoot = new SpinReaderWriterLock();
        private PolicySettingsListEx _policyList;
        private Dictionary<Guid, IPolicy> _policies;

        #endregion

        #region Construction

        private PolicyManager()
        {
            // disposed with the process's singletons, which releases the filters of its policies
            SingletonDisposer.Current.Register(this);
        }

        /// <summary>
        /// The policy manager of the process, created on first use.
        /// </summary>
        public static PolicyManager Current
        {
            get
            {
                lock (_instanceSyncObject)
                {
                    if (_instance == null)
                        _instance = new PolicyManager();
                    return _instance;
                }
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// The lock that guards the policies.
        /// </summary>
        public IReaderWriterLock SyncRoot
        {
            get { return _syncRoot; }
        }

        #endregion

        #region Policy list

        /// <summary>
        /// Gets the settings of all policies: the stored ones, or, when none are stored, a list with
        /// one default policy (without filters or actions) for the default usergroup, stored at once
        /// so that the default policy keeps its GUID.
        /// </summary>
        public PolicySettingsListEx GetPolicyList()
        {
            using (new ReaderWriterLockManager(_syncRoot, ReaderWriterLockTypeEnum.WriterLock))
            {
                EnsureLoaded();
                return _policyList;
            }
        }

        /// <summary>
        /// Stores the settings of all policies and builds the policies anew from them.
        /// </summary>
        public void SetPolicyList(PolicySettingsListEx list)
        {
            if (list == null)
                throw new ArgumentNullException("list");

            using (new ReaderWriterLockManager(_syncRoot, ReaderWriterLockTypeEnum.WriterLock))
            {
                DataManager.Current.SetConfigurationValue(CONFIGURATION_KEY, CONFIGURATION_NAME, list);
                BuildPolicies(list);
            }
        }

        /// <summary>
        /// The policy settings as the engine's settings.
        /// </summary>
        public ISettings GetSettings()
        {
            return GetPolicyList();
        }

        /// <summary>
        /// Sets the policy settings given as the engine's settings.
        /// </summary>
        public void SetSettings(ISettings settings)
        {
            PolicySettingsListEx list = settings as PolicySettingsListEx;
            if (list != null)
                SetPolicyList(list);
        }

        private void EnsureLoaded()
        {
            if (_policies != null)
                return;

            PolicySettingsListEx list = DataManager.Current.GetConfigurationValue(CONFIGURATION_KEY, CONFIGURATION_NAME) as PolicySettingsListEx;
            if (list == null)
            {
                list = new PolicySettingsListEx();
                list.Policies.Add(new PolicySettings(Guid.NewGuid(), PluginUsergroupConstants.DEFAULT_USERGROUPID, DEFAULT_POLICY_NAME, true));
                DataManager.Current.SetConfigurationValue(CONFIGURATION_KEY, CONFIGURATION_NAME, list);
            }

            // a plug-in that asks for a policy while the policies are built (the quarantine service
            // when its action loads its settings) finds none yet, instead of building them again
            _policies = new Dictionary<Guid, IPolicy>();
            BuildPolicies(list);
        }

        private void BuildPolicies(PolicySettingsListEx list)
        {
            Dictionary<Guid, IPolicy> policies = new Dictionary<Guid, IPolicy>(list.Policies.Count);
            foreach (PolicySettings settings in list.Policies)
            {
                try
                {
                    policies[settings.PolicyGuid] = new Policy(settings);
                }
                catch (Exception ex)
                {
                    if (ExceptionLog.Enabled)
                        ExceptionLog.Publish(new Exception("Policy \"" + settings.Name + "\" could not be built", ex));
                }
            }

            UninitializePolicies();
            _policyList = list;
            _policies = policies;
        }

        /// <summary>
        /// Releases the filters of the policies that leave the manager.
        /// </summary>
        private void UninitializePolicies()
        {
            if (_policies == null)
                return;

            foreach (IPolicy policy in _policies.Values)
            {
                Policy builtPolicy = policy as Policy;
                if (builtPolicy != null)
                    builtPolicy.UninitializeMailFilters();
            }
        }

        #endregion

        #region Policies

        /// <summary>
        /// Gets the policy of the given GUID, or null.
        /// </summary>
        public IPolicy GetPolicy(Guid policyGuid)
        {
            using (new ReaderWriterLockManager(_syncRoot, ReaderWriterLockTypeEnum.WriterLock))
            {
                EnsureLoaded();
                IPolicy policy;
                return _policies.TryGetValue(policyGuid, out policy) ? policy : null;
            }
        }

        /// <summary>
        /// Gets the default policy of the usergroup; a usergroup without one falls back to the
        /// default policy of the default usergroup, and then of the global usergroup. Null when there
        /// is none.
        /// </summary>
        public IPolicy GetDefaultPolicy(Guid usergroupID)
        {
            using (new ReaderWriterLockManager(_syncRoot, ReaderWriterLockTypeEnum.WriterLock))
            {
                EnsureLoaded();
                return FindDefaultPolicy(usergroupID) ?? FindDefaultPolicy(PluginUsergroupConstants.DEFAULT_USERGROUPID) ?? FindDefaultPolicy(PluginUsergroupConstants.GLOBAL_USERGROUPID);
            }
        }

        private IPolicy FindDefaultPolicy(Guid usergroupID)
        {
            foreach (IPolicy policy in _policies.Values)
            {
                if (policy.IsDefault && policy.UsergroupID == usergroupID)
                    return policy;
            }

            return null;
        }

        /// <summary>
        /// Gets the policy that processes the user's mail: the policy the user names, or, if it does
        /// not exist, the default policy of the user's usergroup.
        /// </summary>
        public bool TryGetUserPolicyOrDefaultPolicy(ISolutionUser user, out IPolicy policy)
        {
            policy = null;
            if (user == null)
                return false;

            if (user.PolicyGUID != Guid.Empty)
                policy = GetPolicy(user.PolicyGUID);
            if (policy == null)
                policy = GetDefaultPolicy(user.UsergroupID);

            return policy != null;
        }

        #endregion

        #region Editing (the administration)

        /// <summary>
        /// Creates a policy of the usergroup (with the settings of another policy when one is named) and saves the list;
        /// gives its GUID.
        /// </summary>
        public Guid CreateNewPolicy(string policyName, Guid usergroupID, Guid copySettingsFromPolicyGUID)
        {
            PolicySettingsListEx list = GetPolicyList();
            PolicySettings policy = new PolicySettings(Guid.NewGuid(), usergroupID, policyName, false);
            PolicySettings source = copySettingsFromPolicyGUID == Guid.Empty ? null : list.GetPolicy(copySettingsFromPolicyGUID);
            if (source != null)
            {
                foreach (MailDirectionEnum mailDirection in MailDirectionEnumIndexMapper.GetMailDirectionEnumerator())
                {
                    foreach (PolicyMailFilterSettings filter in source.GetMailFilterSettings(mailDirection))
                        policy.GetMailFilterSettings(mailDirection).Add(new PolicyMailFilterSettings(filter.MailFilterGuid, filter.LicenseTypeRequired, filter.Settings == null ? null : filter.Settings.Clone()));
                    CopyActionSettings(source.GetAcceptActionsSettings(mailDirection), policy.GetAcceptActionsSettings(mailDirection));
                    CopyActionSettings(source.GetBlockActionsSettings(mailDirection), policy.GetBlockActionsSettings(mailDirection));
                    foreach (PolicyActionListRangeSettings range in source.GetAdvancedBlockActionRangeSettings(mailDirection))
                    {
                        PolicyActionListRangeSettings copy = new PolicyActionListRangeSettings(Guid.NewGuid(), range.RangeMin, range.RangeMax, range.MailFilterGuid);
                        CopyActionSettings(range.PolicyActionSettings, copy.PolicyActionSettings);
                        policy.GetAdvancedBlockActionRangeSettings(mailDirection).Add(copy);
                    }
                    policy.SetUseAdvancedBlockActionList(mailDirection, source.GetUseAdvancedBlockActionList(mailDirection));
                }
            }

            list.Policies.Add(policy);
            SetPolicyList(list);
            return policy.PolicyGuid;
        }

        private static void CopyActionSettings(List<PolicyActionSettings> source, List<PolicyActionSettings> destination)
        {
            foreach (PolicyActionSettings action in source)
                destination.Add(new PolicyActionSettings(action.PolicyActionGuid, action.PolicyActionType, action.Settings == null ? null : action.Settings.Clone()));
        }

        /// <summary>
        /// Deletes a policy of the usergroup and saves the list: false for the usergroup's default policy, or a policy
        /// that is not the usergroup's.
        /// </summary>
        public bool DeletePolicy(Guid policyGUID, Guid usergroupID)
        {
            PolicySettingsListEx list = GetPolicyList();
            PolicySettings policy = list.GetPolicy(policyGUID);
            if (policy == null || policy.IsDefault || policy.UsergroupID != usergroupID)
                return false;

            list.Policies.Remove(policy);
            SetPolicyList(list);
            return true;
        }

        /// <summary>
        /// Turns the advanced block actions (by spam score range) of a direction of the policy on or off, and saves.
        /// </summary>
        public void ToggleAdvancedPolicyAction(Guid policyGuid, bool useAdvancedPolicyActionRanges, MailDirectionEnum mailDirection)
        {
            PolicySettingsListEx list = GetPolicyList();
            PolicySettings policy = list.GetPolicy(policyGuid);
            if (policy == null)
                return;

            policy.SetUseAdvancedBlockActionList(mailDirection, useAdvancedPolicyActionRanges);
            SetPolicyList(list);
        }

        /// <summary>
        /// Adds a spam score range to the advanced block actions of a direction of the policy, with the block actions of
        /// the policy, or those of another range, or none, and saves; gives the range's GUID (Guid.Empty without the
        /// policy).
        /// </summary>
        public Guid CreateNewAdvancedPolicyActionRange(Guid policyGuid, PolicyAction.PolicyActionTypeEnum policyActionType, MailDirectionEnum mailDirection, uint minSpamScore, uint maxSpamScore, bool copyStandardPolicies, Guid copyFromAdvancedPolicyActionRangeGuid)
        {
            PolicySettingsListEx list = GetPolicyList();
            PolicySettings policy = list.GetPolicy(policyGuid);
            if (policy == null)
                return Guid.Empty;

            PolicyActionListRangeSettings range = new PolicyActionListRangeSettings(Guid.NewGuid(), minSpamScore, maxSpamScore, Guid.Empty);
            if (copyStandardPolicies)
            {
                CopyActionSettings(policy.GetBlockActionsSettings(mailDirection), range.PolicyActionSettings);
            }
            else if (copyFromAdvancedPolicyActionRangeGuid != Guid.Empty)
            {
                PolicyActionListRangeSettings source = PolicyActionListRangeSettings.GetPolicyActionRangeList(policy.GetAdvancedBlockActionRangeSettings(mailDirection), copyFromAdvancedPolicyActionRangeGuid);
                if (source != null)
                    CopyActionSettings(source.PolicyActionSettings, range.PolicyActionSettings);
            }

            policy.GetAdvancedBlockActionRangeSettings(mailDirection).Add(range);
            SetPolicyList(list);
            return range.RangeGuid;
        }

        /// <summary>
        /// Calls a method of a filter or an action of a direction of the policy (the plug-in's administration asks its
        /// instance there); null without the policy or the plug-in.
        /// </summary>
        public object PolicyPluginMethodInvocation(Guid policyGUID, Guid moduleGUID, MailDirectionEnum mailDirection, string methodName, object[] parameters)
        {
            Policy policy = GetPolicy(policyGUID) as Policy;
            if (policy == null)
                return null;

            IMailFilter filter = policy.GetMailFilter(moduleGUID, mailDirection);
            if (filter != null)
                return filter.PluginMethodInvocation(methodName, parameters, true);

            PolicyAction.IPolicyAction policyAction = policy.GetPolicyAction(moduleGUID, PolicyAction.PolicyActionTypeEnum.Accept, mailDirection) ?? policy.GetPolicyAction(moduleGUID, PolicyAction.PolicyActionTypeEnum.Block, mailDirection);
            return policyAction == null ? null : policyAction.PluginMethodInvocation(methodName, parameters, true);
        }

        #endregion

        #region IPluginGlobalMasterServiceSettingsParticipant Members

        /// <summary>
        /// Hands the master service settings on to every policy.
        /// </summary>
        public void OnGlobalMasterServiceSettingsSynchronizeCallback(XmlDocument doc)
        {
            List<IPolicy> policies;
            using (new ReaderWriterLockManager(_syncRoot, ReaderWriterLockTypeEnum.WriterLock))
            {
                EnsureLoaded();
                policies = new List<IPolicy>(_policies.Values);
            }

            foreach (IPolicy policy in policies)
                policy.OnGlobalMasterServiceSettingsSynchronizeCallback(doc);
        }

        #endregion

        #region ISingleton Members

        public SingletonDisposeStrategyEnum DisposeStrategy
        {
            get { return SingletonDisposeStrategyEnum.Normal; }
        }

        /// <summary>
        /// Drops the policies (releasing their filters), so the next use builds them again from the stored settings.
        /// </summary>
        public void Dispose()
        {
            using (new ReaderWriterLockManager(_syncRoot, ReaderWriterLockTypeEnum.WriterLock))
            {
                UninitializePolicies();
                _policies = null;
                _policyList = null;
            }
        }

        #endregion
    }
}
