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
        /// Unbinds the filters from the policy when the policy leaves the policy manager.
        /// </summary>
        internal void UninitializeMailFilters()
        {
            foreach (List<IMailFilter> filters in _filters)
            {
                foreach (IMailFilter filter in filters)
                {
                    MailFilter mailFilter = filter as MailFilter;
                    if (mailFilter != null)
                        mailFilter.UninitializeMailFilter();
                }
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
