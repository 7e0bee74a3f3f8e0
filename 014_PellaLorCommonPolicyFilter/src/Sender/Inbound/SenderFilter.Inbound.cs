using System;
using System.Collections.Generic;
using PellaLor.Common.Net.Distributed.Messaging.Commands;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Policy.Filter.TrustedSender.Outbound;
using PellaLor.Common.Threading;
using PellaLor.Common.Policy.Filter.Sender.Data;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Platform;

namespace PellaLor.Common.Policy.Filter.Sender.Inbound
{
    /// <summary>
    /// Filter over all inbound messages.
    /// </summary>
    /// <remarks>Establish a whitelist.</remarks>
    public sealed class SenderFilter :
        SenderFilterBase, ISmtpMailFilter
    {
        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>
        public SenderFilter()
            : base(_informationProvider,
                   MailFilterCacheFilterResultEnum.Whitelisted)
        {
        }

        /// <summary>
        /// Deletes the common settings.
        /// </summary>
        /// <param name="settings">Settings.</param>
        protected override void DeleteSharedMailFilterCallback(IMailFilterSettings settings)
        {
            // The overload taking SenderFilterSettings is chosen by the cast; settings of any
            // other type become null and nothing is cleared.
            DeleteSharedMailFilterCallback(settings as SenderFilterSettings);
        }

        private void DeleteSharedMailFilterCallback(SenderFilterSettings settings)
        {
            if (settings != null)
            {
                // Empty arrays rather than null, so readers of the global lists see zero entries
                // and need no null check.
                settings.GlobalWhiteListEmails = new string[0] { };
                settings.GlobalWhiteListDomains = new string[0] { };
                settings.GlobalBlackListEmails = new string[0] { };
                settings.GlobalBlackListDomains = new string[0] { };
            }
        }

        internal static string GetEventTagTrustedSenderFilterAvailable(Guid policyGuid)
        {
            // The policy GUID is appended so that each policy group gets its own event channel and
            // filters of different policies never hear each other.
            return BuildPolicyPluginGroupEventTag(EVENT_TAG_TRUSTED_SENDER_FILTER_AVAILABLE, policyGuid);
        }

        internal static string GetEventTagAddTrustSender(Guid policyGuid)
        {
            return BuildPolicyPluginGroupEventTag(EVENTTAG_ADDTRUST_SENDER, policyGuid);
        }

        internal static string GetEventTagClearTrustList(Guid policyGuid)
        {
            return BuildPolicyPluginGroupEventTag(EVENTTAG_CLEAR_TRUST_LIST, policyGuid);
        }

        private static string BuildPolicyPluginGroupEventTag(string eventTag, Guid policyGuid)
        {
            // The "D" format gives the hyphenated GUID without braces, for example
            // "ADDTRUSTSENDER" followed by "08a60684-13ff-4d37-a7ed-d6384aeb06c1". Both publisher
            // and subscriber must build the tag the same way.
            return eventTag + policyGuid.ToString("D");
        }

        /// <summary>
        /// Shares settings across policy plugin group.
        /// </summary>
        public override bool SharesSettingsAcrossPolicyPluginGroup
        {
            get
            {
                // If this method changes behavior the GetEventTagAddTrustSender() and 
                // GetEventTagClearTrustList() methods must
                // be changed to support another way of communicating settings between
                // the policy group and the inbound filter.
                return true;
            }
        }

        /// <summary>
        /// The module GUID as defined for this module.
        /// </summary>
        public override Guid ModuleGUID
        {
            get
            {
                return MODULE_GUID;
            }
        }

        /// <summary>
        /// The policy plugin group GUID as defined for this module.
        /// </summary>
        public override Guid PolicyPluginGroupGuid
        {
            get
            {
                return POLICY_PLUGIN_GROUP_GUID;
            }
        }

        /// <summary>
        /// Gets the plugin module description.
        /// </summary>
        /// <param name="languageID">The matching language ID.</param>
        /// <returns>A textstring.</returns>
        public override string GetModuleDescription(int languageID)
        {
            return SenderFilterTextResource.GetText(languageID, SenderFilterTextResource.TextIDModuleDescription);
        }

        /// <summary>
        /// Gets the plugin module full name.
        /// </summary>
        /// <param name="languageID">The matching language ID.</param>
        /// <returns>A textstring.</returns>
        public override string GetModuleFullName(int languageID)
        {
            return SenderFilterTextResource.GetText(languageID, SenderFilterTextResource.TextIDModuleFullName);
        }

        /// <summary>
        /// If the filter supports the notification callback function for processing
        /// PellaLor system users that have been decommissioned and deleted.
        /// Returning <b>true</b> will make the <i>UsersDeleteCallback</i>
        /// function of this class being called.
        /// </summary>
        public override bool NotifyOnDeletedUsers
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Called at initialization of a mail filter. Filter loaded is not
        /// neccesariyl installed for the users at this point.
        /// </summary>
        protected override void InitializeMailFilterCallback()
        {
            // Subscribe to necessary events
            SolutionEventPool.Current.Subscribe(GetEventTagAddTrustSender(PolicyGUID),
                AddTrustSender);
            // All three subscriptions are keyed by PolicyGUID and must match the unsubscriptions
            // in UninitializeMailFilterCallback exactly, or handlers stay attached after
            // shut-down.
            SolutionEventPool.Current.Subscribe(GetEventTagClearTrustList(PolicyGUID),
                ClearTrustListInternal);
            SolutionEventPool.Current.Subscribe(GetEventTagTrustedSenderFilterAvailable(PolicyGUID),
                TrustedSenderFilterAvailable);

            // Fire events to determine if the Trusted Sender Filter exists
            FeedbackObjectEventArgs args = new FeedbackObjectEventArgs(null);
            // The trusted sender filter answers by setting FeedbackResult. No answer leaves it
            // null, which is read as not available. A later TrustedSenderFilterAvailable event can
            // still switch the flag on.
            SolutionEventPool.Current.FireEvent(
                TrustedSenderFilter.GetEventTagIsTrustedSenderFilterAvailable(PolicyGUID),
                args);

            // Convert.ToBoolean throws on a value it cannot convert, such as an arbitrary string.
            _trustedSenderFilterAvailable = args.FeedbackResult != null && Convert.ToBoolean(args.FeedbackResult);
        }

        /// <summary>
        /// Called at shut-down of a mail filter.
        /// </summary>
        protected override void UninitializeMailFilterCallback()
        {
            // Unsubscribe from necessary events
            SolutionEventPool.Current.Unsubscribe(GetEventTagAddTrustSender(PolicyGUID),
                AddTrustSender);
            SolutionEventPool.Current.Unsubscribe(GetEventTagClearTrustList(PolicyGUID),
                ClearTrustListInternal);
            SolutionEventPool.Current.Unsubscribe(GetEventTagTrustedSenderFilterAvailable(PolicyGUID),
                TrustedSenderFilterAvailable);

            if (_trustedSenderManager != null)
            {
                // Unregister before Dispose so the shared manager drops this policy before the
                // reference is released. The field is nulled so the handlers and the filtering
                // code see the manager as gone.
                _trustedSenderManager.UnRegister(PolicyGUID);
                _trustedSenderManager.Dispose();
                _trustedSenderManager = null;
            }
        }

        /// <summary>
        /// If the filter is supporting trusted sender filtering
        /// its passed the inbound senders for validation and if the
        /// penders are to be considered trusted true is returned.
        /// </summary>
        /// <param name="user">The recipient</param>
        /// <param name="fromAddress">The From header address</param>
        /// <param name="fromCollection">the From headers address collection</param>
        /// <param name="collectionCount">The number of valid SENDER headers in collection.</param>
        /// <param name="transaction">If set the function should update the adequate
        /// parameters with reasons etc. If the result is whitelisted the filtering
        /// will end immediately.</param>
        /// <returns>True if the senderes are acceptable.</returns>
        protected override bool TrustedSenderFiltering(IPluginUser user, string fromAddress,
            IList<string> fromCollection, int collectionCount,
            IMailFilterTransaction transaction)
        {
            // All three conditions must hold: the trusted sender filter answered, the option is
            // on, and a manager is registered. Otherwise no sender is ever trusted here.
            if (_trustedSenderFilterAvailable &&
                _whitelistOutboundEmailAddresses &&
                _trustedSenderManager != null)
            {
                // Only the first collectionCount entries are checked, because the collection may
                // hold more slots than valid headers. A count of zero trusts nobody.
                for (int index = 0; index != collectionCount; index++)
                {
                    MailStrategy.EmailAddressData data =
                        MailStrategy.SplitEmailAddress(
                            MailStrategy.ConvertToEmailAddress(fromCollection[index]));
                    if (data != MailStrategy.EmailAddressData.Empty)
                    {
                        // Addresses are lower-cased before lookup so the trust check does not
                        // depend on letter case. The parameter is reused only as a local.
                        fromAddress = data.EmailAddress.ToLowerInvariant();
                        if (_trustedSenderManager.IsSenderTrusted(user.UniqueID, fromAddress))
                        {
                            if (transaction != null)
                            {
                                transaction.FilterResult.Reason =
                                    "Whitelisted: Trusted sender <" + fromAddress + ">";
                                transaction.FilterResult.Result = MailFilterResponseEnum.Whitelisted;
                            }
                            // The first trusted sender ends the search and whitelists the whole
                            // message.
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Called at loading of the mail filter settings.
        /// </summary>
        /// <param name="settings">Settings the mail filter</param>
        protected override void LoadSettingsCallback(SenderFilterSettings settings)
        {
            // Validate if the trusted senders filter capabilities is available
            // through the solutions represented by the license.
            if (settings != null)
            {
                // The licence check is cached in a static field, so it runs once per process and
                // is shared by every instance of this class.
                if (_allowWhitelistOutboundEmailAddressesOption == TriState.Unknown)
                {
                    _allowWhitelistOutboundEmailAddressesOption =
                        TrustedSenderFilterInformationProvider.IsTrustedSenderSupportedBySolution ?
                        TriState.True : TriState.False;
                }

                if (_allowWhitelistOutboundEmailAddressesOption == TriState.True)
                {
                    // Turning the option off releases this policy's registration with the shared
                    // manager.
                    if (settings.WhitelistOutboundEmailAddresses == false)
                    {
                        if (_trustedSenderManager != null)
                        {
                            _trustedSenderManager.UnRegister(PolicyGUID);
                            _trustedSenderManager.Dispose();
                            _trustedSenderManager = null;
                        }
                    }
                    else if (_trustedSenderManager == null &&
                        settings.WhitelistOutboundEmailAddresses)
                    {
                        // Start the trusted sender manager for this filter
                        // A policy group implements its own internal trusted sender management
                        _trustedSenderManager = SenderFilterTrustedSenderManager.Current;
                        // Only the TrustSenderDays given at first registration are passed. Later
                        // loads with a new value do not re-register while the manager is held.
                        _trustedSenderManager.Register(PolicyGUID, settings.TrustSenderDays);
                    }

                    settings.AllowWhitelistOutboundEmailAddressesOption = true;
                }
                else
                {
                    settings.AllowWhitelistOutboundEmailAddressesOption = false;
                }

                // Stored after the manager is started or stopped, so the event handlers and
                // filtering follow the most recently loaded settings.
                _whitelistOutboundEmailAddresses = settings.WhitelistOutboundEmailAddresses;

                base.LoadSettingsCallback(settings);
            }
        }

        /// <summary>
        /// Called when the settings object for a mail filter is to be
        /// filled with values appropriate for the user.
        /// </summary>
        /// <param name="settings">Empty settings that should be updated.</param>
        /// <returns>Same as input parameter <i>settings</i></returns>
        protected override IMailFilterSettings GetSettingsCallback(IMailFilterSettings settings)
        {
            // The same lazy licence check as in LoadSettingsCallback, because settings may be
            // requested before any have been loaded.
            if (_allowWhitelistOutboundEmailAddressesOption == TriState.Unknown)
            {
                _allowWhitelistOutboundEmailAddressesOption =
                    TrustedSenderFilterInformationProvider.IsTrustedSenderSupportedBySolution ?
                    TriState.True : TriState.False;
            }

            (settings as SenderFilterSettings).AllowWhitelistOutboundEmailAddressesOption =
                _allowWhitelistOutboundEmailAddressesOption == TriState.True ? true : false;
            return settings;
        }

        /// <summary>
        /// Called when ServerSystem users are deleted.
        /// </summary>
        /// <param name="uniqueUserIDs">Unique ID's of deleted users.</param>
        protected override void UsersDeleteCallback(Guid[] uniqueUserIDs)
        {
            // Without a manager there is no stored trust list to purge.
            if (_trustedSenderManager != null)
            {
                _trustedSenderManager.DeleteUsers(uniqueUserIDs);
            }
        }

        /// <summary>
        /// Clears the Trusted Sender list.
        /// </summary>
        [PluginMethodInvokeType(PluginInvokeTypeEnum.DelayedQueued)]
        public void ClearTrustList()
        {
            // Uses the same path as the event handler, so a direct call is also ignored while the
            // option is off.
            ClearTrustListInternal(null, EventArgs.Empty);
        }

        private void ClearTrustListInternal(object sender, EventArgs args)
        {
            if (_trustedSenderManager != null &&
                _whitelistOutboundEmailAddresses)
            {
                _trustedSenderManager.ClearTrustedSenderList(PolicyGUID);
            }
        }

        private void TrustedSenderFilterAvailable(object sender, EventArgs e)
        {
            // This handler expects ObjectEventArgs. A null Result leaves the current availability
            // flag unchanged.
            object avail = (e as ObjectEventArgs).Result;
            if (avail != null)
            {
                _trustedSenderFilterAvailable = Convert.ToBoolean(avail);
            }
        }

        private void AddTrustSender(object sender, EventArgs e)
        {
            if (_trustedSenderManager != null &&
                _whitelistOutboundEmailAddresses)
            {
                // The payload is expected as object[] { Guid user ID, string address }. A missing
                // array is ignored.
                object[] objs = ((e as ObjectEventArgs).Result as object[]);
                if (objs != null)
                {
                    Guid uniqueID = (Guid)objs[0];
                    string emailAddress = objs[1] as string;
                    _trustedSenderManager.AddTrustedSender(PolicyGUID, uniqueID, emailAddress);
                }
            }
        }

        /// <summary>
        /// This function must not block! All externel service calls must be
        /// called in a seperate thread and process all requests in the
        /// mail filter transaction.<br/>
        /// When the process is done it must call MailFilterTransaction.AbortFilter
        /// or MailFilterTransaction.PropagateFilteringToNextSolutionModule
        /// to propegate the filtering to next filter.
        /// </summary>
        /// <param name="transaction">The transaction being filtered by this filter.</param>
        protected override void FilterMessageCallback(IMailFilterTransaction transaction)
        {
            FilterMessageCallback(transaction, transaction.Mail.SenderEmailAddressCollection);
        }

        /// <summary>
        /// This function is not executed in a seperate thread,
        /// please ensure yourselves that the method is properly implemented for
        /// multithreded reentering etc.
        /// </summary>
        /// <param name="user">Recipients</param>
        /// <param name="userSettings">The user spesific settings for the user.</param>
        /// <param name="senderData">The data from the MAIL FROM header.</param>
        /// <returns>A MailFilterResponseEum value.</returns>
        public MailFilterResponseEnum ShouldGreylist(
            IPluginUser user,
            IMailFilterUserSettings userSettings,
            MailFilterSenderData senderData)
        {
            List<string> senders = new List<string>(1);
            senders.Add(senderData.MailFrom.EmailAddress);
            // Builds a one-item list from MAIL FROM so the greylisting check follows the same
            // rules as full message filtering, with no transaction to record a reason in.
            return FilterMessageCallback(user, senders,
                PolicyManager.DEFAULT_MAILFILTER_SETTINGS_ORDER, userSettings as SenderFilterUserSettings,
                null);
        }

        /// <summary>
        /// If this always returns false, likely the rule isn't enabled in UI
        /// </summary>
        public bool MayGreylist
        {
            get
            {
                // Enables/disables rule in UI
                return false;
            }
        }

        internal static readonly Guid POLICY_PLUGIN_GROUP_GUID = new Guid("{08A60684-13FF-4D37-A7ED-D6384AEB06C1}");
        internal static readonly Guid MODULE_GUID = FilterCommonConfiguration.SENDERFILTER_MODULE_GUID;

        private static readonly SenderFilterInformationProvider _informationProvider =
            new SenderFilterInformationProvider(MailDirectionEnum.Inbound, MODULE_GUID);

        private const string EVENTTAG_ADDTRUST_SENDER = "ADDTRUSTSENDER";
        private const string EVENTTAG_CLEAR_TRUST_LIST = "CLEARTRUSTLIST";

        private const string EVENT_TAG_TRUSTED_SENDER_FILTER_AVAILABLE = "TRUSTEDSENDERFILTERAVAILABLE";

        /// <summary>
        /// Static and shared with every instance. It is separate from the field with the same name
        /// in the internal filter class.
        /// </summary>
        private static TriState _allowWhitelistOutboundEmailAddressesOption =
            TriState.Unknown;

        private SenderFilterTrustedSenderManager _trustedSenderManager = null;
        private bool _trustedSenderFilterAvailable = false;
        /// <summary>
        /// Starts true, so events are accepted before the first settings load. They still have no
        /// effect until a manager exists.
        /// </summary>
        private bool _whitelistOutboundEmailAddresses = true;
    }
}
