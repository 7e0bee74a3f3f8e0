using System;
using System.Collections.Generic;
using System.Xml;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Plugin.v1.Server;
using PellaLor.Common.Policy.PolicyAction;
using PellaLor.Common.Policy.Settings;
using PellaLor.Common.Threading;

namespace PellaLor.Common.Policy
{
    /// <summary>
    /// A policy as the mail processing runs it, built from its settings: for each mail direction
    /// the mail filters (found by the plug-in manager by module GUID and given their settings), the
    /// actions for accepted and for blocked mail, and the advanced block actions by spam score range.
    /// </summary>
    public sealed class Policy : IPolicy
    {
        #region Fields

        private readonly PolicySettings _settings;
        private readonly IReaderWriterLock _syncRoot = new SpinReaderWriterLock();
        private readonly List<IMailFilter>[] _filters = new List<IMailFilter>[MailDirectionEnumIndexMapper.COUNT];
        private readonly PolicyActionList[] _acceptActions = new PolicyActionList[MailDirectionEnumIndexMapper.COUNT];
        private readonly PolicyActionList[] _blockActions = new PolicyActionList[MailDirectionEnumIndexMapper.COUNT];
        private readonly List<PolicyActionRangeList>[] _advancedBlockActions = new List<PolicyActionRangeList>[MailDirectionEnumIndexMapper.COUNT];
        private readonly List<Guid>[] _advancedBlockActionFilters = new List<Guid>[MailDirectionEnumIndexMapper.COUNT];

        #endregion

        #region Construction

        /// <summary>
        /// Builds the policy from its settings with the plug-ins of the plug-in manager.
        /// </summary>
        public Policy(PolicySettings settings)
            : this(settings, PluginManager.Current)
        {
        }

        /// <summary>
        /// Builds the policy from its settings with the plug-ins of the given plug-in manager.
        /// Filters and actions that the manager does not have (or does not allow) are left out.
        /// </summary>
        public Policy(PolicySettings settings, IPluginManager pluginManager)
        {
            if (settings == null)
                throw new ArgumentNullException("settings");

            _settings = settings;

            foreach (MailDirectionEnum mailDirection in MailDirectionEnumIndexMapper.GetMailDirectionEnumerator())
            {
                int index = MailDirectionEnumIndexMapper.GetIndex(mailDirection);

                List<IMailFilter> filters = new List<IMailFilter>();
                foreach (PolicyMailFilterSettings filterSettings in settings.GetMailFilterSettings(mailDirection))
                {
                    IMailFilter filter = pluginManager.NewMailFilterInstance(filterSettings.MailFilterGuid);
                    if (filter == null)
                        continue;

                    if (filterSettings.Settings != null)
                        filter.SetSettings(filterSettings.Settings);
                    // bound to the policy before its first mail (MailFilter.InitializeMailFilter)
                    MailFilter mailFilter = filter as MailFilter;
                    if (mailFilter != null)
                        mailFilter.InitializeMailFilter(settings.PolicyGuid);
                    filters.Add(filter);
                }
                _filters[index] = filters;

                _acceptActions[index] = CreatePolicyActions(pluginManager, settings.PolicyGuid, PolicyActionTypeEnum.Accept, Guid.Empty, settings.GetAcceptActionsSettings(mailDirection));
                _blockActions[index] = CreatePolicyActions(pluginManager, settings.PolicyGuid, PolicyActionTypeEnum.Block, Guid.Empty, settings.GetBlockActionsSettings(mailDirection));

                List<PolicyActionRangeList> ranges = new List<PolicyActionRangeList>();
                List<Guid> rangeFilters = new List<Guid>();
                foreach (PolicyActionListRangeSettings rangeSettings in settings.GetAdvancedBlockActionRangeSettings(mailDirection))
                {
                    ranges.Add(new PolicyActionRangeList(rangeSettings.RangeGuid, rangeSettings.RangeMin, rangeSettings.RangeMax, CreatePolicyActions(pluginManager, settings.PolicyGuid, PolicyActionTypeEnum.Block, rangeSettings.RangeGuid, rangeSettings.PolicyActionSettings)));
                    rangeFilters.Add(rangeSettings.MailFilterGuid);
                }
                _advancedBlockActions[index] = ranges;
                _advancedBlockActionFilters[index] = rangeFilters;
            }
        }

        private static PolicyActionList CreatePolicyActions(IPluginManager pluginManager, Guid policyGuid, PolicyActionTypeEnum policyActionType, Guid rangeGuid, List<PolicyActionSettings> actionSettings)
        {
            PolicyActionList policyActions = new PolicyActionList();
            foreach (PolicyActionSettings settings in actionSettings)
            {
                IPolicyAction policyAction = pluginManager.NewPolicyActionInstance(settings.PolicyActionGuid);
                if (policyAction == null)
                    continue;

                // bound to its policy, set and range before its settings (null: its defaults for the set) are loaded
                PolicyAction.PolicyAction boundAction = policyAction as PolicyAction.PolicyAction;
                if (boundAction != null)
                    boundAction.InitializePolicyAction(policyGuid, policyActionType, rangeGuid);
                policyAction.SetSettings(settings.Settings);
                policyActions.Add(policyAction);
            }

            return policyActions;
        }

        #endregion

        #region Properties

        public string Name
        {
            get { return _settings.Name; }
        }

        public Guid PolicyGUID
        {
            get { return _settings.PolicyGuid; }
        }

        public Guid UsergroupID
        {
            get { return _settings.UsergroupID; }
        }

        public bool IsDefault
        {
            get { return _settings.IsDefault; }
        }

        public IReaderWriterLock SyncRoot
        {
            get { return _syncRoot; }
        }

        #endregion

        #region Filters

        public List<IMailFilter> GetFilters(MailDirectionEnum mailDirection)
        {
            return _filters[MailDirectionEnumIndexMapper.GetIndex(mailDirection)];
        }

        public IMailFilter GetMailFilter(Guid mailFilterGUID, MailDirectionEnum mailDirection)
        {
            return GetFilters(mailDirection).Find(delegate(IMailFilter filter) { return filter.ModuleGUID == mailFilterGUID; });
        }

        public List<ISmtpMailFilter> GetSmtpMailFilters(MailDirectionEnum mailDirection)
        {
            List<ISmtpMailFilter> smtpMailFilters = new List<ISmtpMailFilter>();
            foreach (IMailFilter filter in GetFilters(mailDirection))
            {
                ISmtpMailFilter smtpMailFilter = filter as ISmtpMailFilter;
                if (smtpMailFilter != null)
                    smtpMailFilters.Add(smtpMailFilter);
            }

            return smtpMailFilters;
        }

        /// <summary>
        /// Whether a filter of the direction may greylist mail.
        /// </summary>
        public bool MayGreylist(MailDirectionEnum mailDirection)
        {
            foreach (ISmtpMailFilter filter in GetSmtpMailFilters(mailDirection))
            {
                if (filter.MayGreylist)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Releases the filters of the policy (unbound from it) when the policy leaves the policy manager.
        /// </summary>
        internal void UninitializeMailFilters()
        {
            foreach (List<IMailFilter> filters in _filters)
            {
                foreach (IMailFilter filter in filters)
                    PluginManager.Current.ReleaseInstanceOf(filter);
            }
        }

        /// <summary>
        /// Sorts the filters of every direction by their plug-in order.
        /// </summary>
        public void SortMailFilterByDefaultOrder()
        {
            foreach (List<IMailFilter> filters in _filters)
            {
                filters.Sort(delegate(IMailFilter a, IMailFilter b) { return a.PluginOrder.CompareTo(b.PluginOrder); });
            }
        }

        #endregion

        #region Policy actions

        public PolicyActionList GetAcceptActions(MailDirectionEnum mailDirection)
        {
            return _acceptActions[MailDirectionEnumIndexMapper.GetIndex(mailDirection)];
        }

        public PolicyActionList GetBlockActions(MailDirectionEnum mailDirection)
        {
            return _blockActions[MailDirectionEnumIndexMapper.GetIndex(mailDirection)];
        }

        public List<PolicyActionRangeList> GetAdvancedBlockActions(MailDirectionEnum mailDirection)
        {
            return _advancedBlockActions[MailDirectionEnumIndexMapper.GetIndex(mailDirection)];
        }

        public bool GetUseAdvancedBlockActionList(MailDirectionEnum mailDirection)
        {
            return _settings.GetUseAdvancedBlockActionList(mailDirection);
        }

        public void SetUseAdvancedBlockActionList(MailDirectionEnum mailDirection, bool enabled)
        {
            _settings.SetUseAdvancedBlockActionList(mailDirection, enabled);
        }

        /// <summary>
        /// Gets the actions for a mail of the given verdict: the accept actions for accepted mail;
        /// for blocked mail the block actions, or, when the direction uses the advanced block
        /// actions, the actions of the first range that holds the spam score and belongs to the
        /// deciding filter (or to no particular filter). No range found gives no actions.
        /// </summary>
        public PolicyActionList GetSpamScorePolicyActions(PolicyActionTypeEnum type, uint spamScore, Guid mailFilterGuid, MailDirectionEnum mailDirection)
        {
            if (type != PolicyActionTypeEnum.Block)
                return GetAcceptActions(mailDirection);

            if (!GetUseAdvancedBlockActionList(mailDirection))
                return GetBlockActions(mailDirection);

            int index = MailDirectionEnumIndexMapper.GetIndex(mailDirection);
            List<PolicyActionRangeList> ranges = _advancedBlockActions[index];
            for (int i = 0; i != ranges.Count; i++)
            {
                Guid rangeFilter = _advancedBlockActionFilters[index][i];
                if ((rangeFilter == Guid.Empty || rangeFilter == mailFilterGuid) && ranges[i].Contains(spamScore))
                    return ranges[i].PolicyActionList;
            }

            return new PolicyActionList();
        }

        public IPolicyAction GetPolicyAction(Guid policyActionGUID, PolicyActionTypeEnum type, MailDirectionEnum mailDirection)
        {
            PolicyActionList policyActions = type == PolicyActionTypeEnum.Block ? GetBlockActions(mailDirection) : GetAcceptActions(mailDirection);
            return policyActions.Find(delegate(IPolicyAction policyAction) { return policyAction.ModuleGUID == policyActionGUID; });
        }

        public IPolicyAction GetAdvancedPolicyAction(Guid policyActionGUID, PolicyActionTypeEnum type, Guid rangeGuid, MailDirectionEnum mailDirection)
        {
            foreach (PolicyActionRangeList range in GetAdvancedBlockActions(mailDirection))
            {
                if (range.RangeGUID == rangeGuid)
                    return range.PolicyActionList.Find(delegate(IPolicyAction policyAction) { return policyAction.ModuleGUID == policyActionGUID; });
            }

            return null;
        }

        #endregion

        #region Editing (the administration and the upgrades)

        // The filters and actions of the policy are what runs; an edit changes them, and UpdatePolicyInPolicyList writes
        // them (their order and their settings) back into the policy's settings for the policy list to be saved.

        /// <summary>
        /// The settings a filter starts with: those of a new instance of it; null when the filter is not there.
        /// </summary>
        public IMailFilterSettings CreateDefaultMailFilterSettings(Guid mailFilterGUID)
        {
            IMailFilter filter = PluginManager.Current.NewMailFilterInstance(mailFilterGUID);
            return filter == null ? null : filter.GetSettings();
        }

        /// <summary>
        /// Adds the filter to the direction (its instance, bound to the policy), unless it is there already; null when the
        /// filter is not there.
        /// </summary>
        public IMailFilter AddMailFilter(Guid mailFilterGUID, MailDirectionEnum mailDirection)
        {
            IMailFilter filter = GetMailFilter(mailFilterGUID, mailDirection);
            if (filter != null)
                return filter;

            filter = PluginManager.Current.NewMailFilterInstance(mailFilterGUID);
            if (filter == null)
                return null;

            MailFilter mailFilter = filter as MailFilter;
            if (mailFilter != null)
                mailFilter.InitializeMailFilter(PolicyGUID);
            GetFilters(mailDirection).Add(filter);
            return filter;
        }

        public void DeleteMailFilter(Guid mailFilterGUID, MailDirectionEnum mailDirection)
        {
            IMailFilter filter = GetMailFilter(mailFilterGUID, mailDirection);
            if (filter == null)
                return;

            GetFilters(mailDirection).Remove(filter);
            MailFilter mailFilter = filter as MailFilter;
            if (mailFilter != null)
                mailFilter.UninitializeMailFilter();
        }

        /// <summary>
        /// The settings an action of the kind starts with: those of a new instance of it bound to the policy.
        /// </summary>
        public IPolicyActionSettings CreateDefaultPolicyActionSettings(Guid policyActionGUID, PolicyActionTypeEnum type)
        {
            IPolicyAction policyAction = NewPolicyAction(policyActionGUID, type, Guid.Empty);
            return policyAction == null ? null : policyAction.GetSettings();
        }

        private IPolicyAction NewPolicyAction(Guid policyActionGUID, PolicyActionTypeEnum type, Guid rangeGuid)
        {
            IPolicyAction policyAction = PluginManager.Current.NewPolicyActionInstance(policyActionGUID);
            PolicyAction.PolicyAction boundAction = policyAction as PolicyAction.PolicyAction;
            if (boundAction != null)
                boundAction.InitializePolicyAction(PolicyGUID, type, rangeGuid);
            return policyAction;
        }

        /// <summary>
        /// Adds the action to the accept or block actions of the direction, unless it is there already.
        /// </summary>
        public IPolicyAction AddPolicyAction(Guid policyActionGUID, PolicyActionTypeEnum type, MailDirectionEnum mailDirection)
        {
            IPolicyAction policyAction = GetPolicyAction(policyActionGUID, type, mailDirection);
            if (policyAction != null)
                return policyAction;

            policyAction = NewPolicyAction(policyActionGUID, type, Guid.Empty);
            if (policyAction != null)
                (type == PolicyActionTypeEnum.Block ? GetBlockActions(mailDirection) : GetAcceptActions(mailDirection)).Add(policyAction);
            return policyAction;
        }

        public void DeletePolicyAction(Guid policyActionGUID, PolicyActionTypeEnum type, MailDirectionEnum mailDirection)
        {
            IPolicyAction policyAction = GetPolicyAction(policyActionGUID, type, mailDirection);
            if (policyAction != null)
            {
                (type == PolicyActionTypeEnum.Block ? GetBlockActions(mailDirection) : GetAcceptActions(mailDirection)).Remove(policyAction);
                PolicyAction.PolicyAction deleted = policyAction as PolicyAction.PolicyAction;
                if (deleted != null)
                    deleted.DeletePolicyAction();
            }
        }

        private PolicyActionRangeList GetAdvancedPolicyActionRange(Guid rangeGuid, MailDirectionEnum mailDirection)
        {
            return GetAdvancedBlockActions(mailDirection).Find(delegate(PolicyActionRangeList range) { return range.RangeGUID == rangeGuid; });
        }

        /// <summary>
        /// Adds the action to the spam score range of the advanced block actions, unless it is there already; null when
        /// there is no such range.
        /// </summary>
        public IPolicyAction AddAdvancedPolicyAction(Guid policyActionGUID, PolicyActionTypeEnum type, Guid rangeGuid, MailDirectionEnum mailDirection)
        {
            PolicyActionRangeList range = GetAdvancedPolicyActionRange(rangeGuid, mailDirection);
            if (range == null)
                return null;

            IPolicyAction policyAction = GetAdvancedPolicyAction(policyActionGUID, type, rangeGuid, mailDirection);
            if (policyAction != null)
                return policyAction;

            policyAction = NewPolicyAction(policyActionGUID, type, rangeGuid);
            if (policyAction != null)
                range.PolicyActionList.Add(policyAction);
            return policyAction;
        }

        public void DeleteAdvancedPolicyAction(Guid policyActionGUID, PolicyActionTypeEnum type, Guid rangeGuid, MailDirectionEnum mailDirection)
        {
            IPolicyAction policyAction = GetAdvancedPolicyAction(policyActionGUID, type, rangeGuid, mailDirection);
            if (policyAction != null)
                GetAdvancedPolicyActionRange(rangeGuid, mailDirection).PolicyActionList.Remove(policyAction);
        }

        /// <summary>
        /// Sets the score range (and the filter it applies to) of a spam score range of the advanced block actions.
        /// </summary>
        public void SetPolicyActionRangeSettings(Guid rangeGuid, PolicyActionTypeEnum type, PolicyActionListRangeSettings settings, MailDirectionEnum mailDirection)
        {
            int index = MailDirectionEnumIndexMapper.GetIndex(mailDirection);
            List<PolicyActionRangeList> ranges = _advancedBlockActions[index];
            int position = ranges.FindIndex(delegate(PolicyActionRangeList range) { return range.RangeGUID == rangeGuid; });
            if (position == -1)
                return;

            ranges[position] = new PolicyActionRangeList(rangeGuid, settings.RangeMin, settings.RangeMax, ranges[position].PolicyActionList);
            _advancedBlockActionFilters[index][position] = settings.MailFilterGuid;
        }

        public void DeletePolicyActionRange(Guid rangeGuid, PolicyActionTypeEnum type, MailDirectionEnum mailDirection)
        {
            int index = MailDirectionEnumIndexMapper.GetIndex(mailDirection);
            int position = _advancedBlockActions[index].FindIndex(delegate(PolicyActionRangeList range) { return range.RangeGUID == rangeGuid; });
            if (position == -1)
                return;

            _advancedBlockActions[index].RemoveAt(position);
            _advancedBlockActionFilters[index].RemoveAt(position);
        }

        /// <summary>
        /// Writes the filters and actions of the policy, in their order and with their settings, into its settings and
        /// puts these into the list in place of the policy's entry (or adds them).
        /// </summary>
        public void UpdatePolicyInPolicyList(PolicySettingsListEx policyList)
        {
            foreach (MailDirectionEnum mailDirection in MailDirectionEnumIndexMapper.GetMailDirectionEnumerator())
            {
                int index = MailDirectionEnumIndexMapper.GetIndex(mailDirection);

                List<PolicyMailFilterSettings> filterSettings = _settings.GetMailFilterSettings(mailDirection);
                List<PolicyMailFilterSettings> oldFilterSettings = new List<PolicyMailFilterSettings>(filterSettings);
                filterSettings.Clear();
                foreach (IMailFilter filter in _filters[index])
                {
                    PolicyMailFilterSettings old = oldFilterSettings.Find(delegate(PolicyMailFilterSettings entry) { return entry.MailFilterGuid == filter.ModuleGUID; });
                    filterSettings.Add(new PolicyMailFilterSettings(filter.ModuleGUID, old != null ? old.LicenseTypeRequired : GetLicenseTypeRequired(filter.ModuleGUID), filter.GetSettings()));
                }

                WriteActionSettings(_settings.GetAcceptActionsSettings(mailDirection), PolicyActionTypeEnum.Accept, _acceptActions[index]);
                WriteActionSettings(_settings.GetBlockActionsSettings(mailDirection), PolicyActionTypeEnum.Block, _blockActions[index]);

                List<PolicyActionListRangeSettings> rangeSettings = _settings.GetAdvancedBlockActionRangeSettings(mailDirection);
                rangeSettings.Clear();
                for (int i = 0; i != _advancedBlockActions[index].Count; i++)
                {
                    PolicyActionRangeList range = _advancedBlockActions[index][i];
                    PolicyActionListRangeSettings settings = new PolicyActionListRangeSettings(range.RangeGUID, range.MinimumScore, range.MaximumScore, _advancedBlockActionFilters[index][i]);
                    WriteActionSettings(settings.PolicyActionSettings, PolicyActionTypeEnum.Block, range.PolicyActionList);
                    rangeSettings.Add(settings);
                }
            }

            int position = policyList.Policies.FindIndex(delegate(PolicySettings entry) { return entry.PolicyGuid == PolicyGUID; });
            if (position == -1)
                policyList.Policies.Add(_settings);
            else
                policyList.Policies[position] = _settings;
        }

        private static void WriteActionSettings(List<PolicyActionSettings> actionSettings, PolicyActionTypeEnum type, PolicyActionList policyActions)
        {
            actionSettings.Clear();
            foreach (IPolicyAction policyAction in policyActions)
                actionSettings.Add(new PolicyActionSettings(policyAction.ModuleGUID, type, policyAction.GetSettings()));
        }

        private static MailFilterLicenseTypeRequiredEnum GetLicenseTypeRequired(Guid mailFilterGUID)
        {
            MailFilterLicenseTypeRequiredEnum result = 0;
            foreach (MailFilterLicenseTypeRequiredEnum licenseType in Enum.GetValues(typeof(MailFilterLicenseTypeRequiredEnum)))
            {
                // AnyFilter names both types at once: a filter of one of them would be given both
                if (licenseType != MailFilterLicenseTypeRequiredEnum.AnyFilter && PluginManager.Current.GetPluginGuidsByLicenseTypeRequired(licenseType).Contains(mailFilterGUID))
                    result |= licenseType;
            }

            return result == 0 ? MailFilterLicenseTypeRequiredEnum.None : result;
        }

        #endregion

        #region IPluginGlobalMasterServiceSettingsParticipant Members

        /// <summary>
        /// Hands the master service settings on to the filters and actions that take part.
        /// </summary>
        public void OnGlobalMasterServiceSettingsSynchronizeCallback(XmlDocument doc)
        {
            List<object> plugins = new List<object>();
            for (int i = 0; i != MailDirectionEnumIndexMapper.COUNT; i++)
            {
                plugins.AddRange(_filters[i].ToArray());
                plugins.AddRange(_acceptActions[i].ToArray());
                plugins.AddRange(_blockActions[i].ToArray());
            }

            foreach (object plugin in plugins)
            {
                IPluginGlobalMasterServiceSettingsParticipant participant = plugin as IPluginGlobalMasterServiceSettingsParticipant;
                if (participant == null)
                    continue;

                try
                {
                    participant.OnGlobalMasterServiceSettingsSynchronizeCallback(doc);
                }
                catch (Exception ex)
                {
                    if (ExceptionLog.Enabled)
                        ExceptionLog.Publish(ex);
                }
            }
        }

        #endregion
    }
}
