using System;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Policy.Filter.Sender;
using PellaLor.Common.Policy.Filter.Sender.Inbound;
using PellaLor.Common.Threading;
using PellaLor.Common.Datatypes;

namespace PellaLor.Common.Policy.Filter.TrustedSender.Outbound
{
    /// <summary>
    /// trusted sender filter
    /// adds safe recipients to the trusted sender database (filed in the GUI as TRUSTED SENDERS filter)
    /// for sent emails, the recipient is added to the trusted sender database
    /// </summary>
    public sealed class TrustedSenderFilter : MailFilter
    {
        /// <summary>
        /// id to distinguish the filter 
        /// </summary>
        internal static readonly Guid MODULE_GUID = new Guid("{E7A4B3C5-1AE0-4420-967E-4171CAD25814}");

        /// <summary>
        /// Cached once per process on first read of PluginAllowed, so a change in solution support
        /// is not seen until restart.
        /// </summary>
        private static TriState _pluginAllowed = TriState.Unknown;

        /// <summary>
        /// The information provider.
        /// </summary>
        private static readonly TrustedSenderFilterInformationProvider _informationProvider =
            new TrustedSenderFilterInformationProvider(MailDirectionEnum.Outbound, MODULE_GUID);

        /// <summary>
        /// The policy GUID is appended to this tag, so each policy gets its own availability event.
        /// </summary>
        private const string EVENT_TAG_IS_TRUSTED_SENDER_FILTER_AVAILABLE = "ISTRUSTEDSENDERFILTERAVAILABLE";

        /// <summary>
        /// Defaults to true, so recipients are recorded even when no SenderFilterSettings are
        /// loaded.
        /// </summary>
        private bool _whitelistOutboundEmailAddresses = true;

        /// <summary>
        /// initialize class object
        /// </summary>
        public TrustedSenderFilter()
        {
        }

        internal static string GetEventTagIsTrustedSenderFilterAvailable(Guid policyGuid)
        {
            return BuildPolicyPluginGroupEventTag(EVENT_TAG_IS_TRUSTED_SENDER_FILTER_AVAILABLE, policyGuid);
        }

        private static string BuildPolicyPluginGroupEventTag(string eventTag, Guid policyGuid)
        {
            // Format "D" gives the hyphenated form without braces, so a tag reads like the prefix
            // followed by a GUID such as xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx.
            return eventTag + policyGuid.ToString("D");
        }

        /// <summary>
        /// Announces availability to the sender filter of the same policy, then answers its later
        /// availability queries; uninitialize reverses both steps.
        /// </summary>
        protected override void InitializeMailFilterCallback()
        {
            ObjectEventArgs e = new ObjectEventArgs(true);
            SolutionEventPool.Current.FireEvent(SenderFilter.GetEventTagTrustedSenderFilterAvailable(PolicyGUID), e);
            SolutionEventPool.Current.Subscribe(GetEventTagIsTrustedSenderFilterAvailable(PolicyGUID), IsTrustedSenderFilterAvailable);
        }

        protected override void UninitializeMailFilterCallback()
        {
            // Firing false tells the sender filter of this policy that trusted-sender data is no
            // longer being fed.
            ObjectEventArgs e = new ObjectEventArgs(false);
            SolutionEventPool.Current.FireEvent(SenderFilter.GetEventTagTrustedSenderFilterAvailable(PolicyGUID), e);
            SolutionEventPool.Current.Unsubscribe(GetEventTagIsTrustedSenderFilterAvailable(PolicyGUID), IsTrustedSenderFilterAvailable);
        }

        /// <summary>
        /// Handler for availability queries: any caller asking on this policy's tag gets true while
        /// this filter is subscribed.
        /// </summary>
        private void IsTrustedSenderFilterAvailable(object sender, EventArgs e)
        {
            FeedbackObjectEventArgs feedbackObjectEventArgs = e as FeedbackObjectEventArgs;

            // Assumes the event args are FeedbackObjectEventArgs; any other type leaves the cast
            // null and throws here.
            feedbackObjectEventArgs.FeedbackResult = true;
        }

        /// <summary>
        /// gets the update module GUID
        /// </summary>
        public override Guid UpdateModuleGUID
        {
            get { return FilterCommonConfiguration.UPDATE_MODULE_GUID; }
        }

        /// <summary>
        /// gets a value that indicates whether this plugin shares its settings across different policies of the same plugin group.
        /// </summary>
        public override bool SharesSettingsAcrossPolicyPluginGroup
        {
            // True, so settings such as WhitelistOutboundEmailAddresses come from the sender
            // filter plugin group and are shared by all policies in it.
            get { return true; }
        }

        /// <summary>
        /// gets the policy plugin group GUID
        /// </summary>
        public override Guid PolicyPluginGroupGuid
        {
            get { return SenderFilter.POLICY_PLUGIN_GROUP_GUID; }
        }

        /// <summary>
        /// gets a value indicating whether the MailFilter is allowed from the whole system.
        /// </summary>
        public override bool PluginAllowed
        {
            get
            {
                // Solution support is queried only while the state is still unknown.
                if (_pluginAllowed == TriState.Unknown)
                {
                    _pluginAllowed = TrustedSenderFilterInformationProvider.IsTrustedSenderSupportedBySolution ? TriState.True : TriState.False;
                }
                return _pluginAllowed == TriState.True;
            }
        }

        /// <summary>
        /// Gets the information provider.
        /// </summary>
        /// <value>The information provider.</value>
        public override MailFilterInformationProviderBase InformationProvider
        {
            get { return _informationProvider; }
        }

        /// <summary>
        /// gets the module GUID
        /// </summary>
        public override Guid ModuleGUID
        {
            get { return MODULE_GUID; }
        }

        /// <summary>
        /// gets the trusted sender filter module description
        /// </summary>
        /// <param name="languageID"> language id in DB </param>
        public override string GetModuleDescription(int languageID)
        {
            return SenderFilterTextResource.GetText(languageID, 42);
        }

        /// <summary>
        /// gets the filter module full name
        /// </summary>
        /// <param name="languageID"> language id in DB </param>
        public override string GetModuleFullName(int languageID)
        {
            return SenderFilterTextResource.GetText(languageID, 41);
        }

        /// <summary>
        /// clears the cache
        /// </summary>
        public override void ClearCache()
        {
            // Nothing is cached here; trusted addresses live in the shared store.
            return;
        }

        /// <summary>
        /// Actual implementation of LoadSettings.
        /// </summary>
        /// <param name="settings">The settings.</param>
        protected override void LoadSettingsCallback(IMailFilterSettings settings)
        {
            this.LoadSettingsCallback(settings as SenderFilterSettings);
        }
        
        /// <summary>
        /// A null or non-SenderFilterSettings object keeps the current value instead of resetting
        /// it.
        /// </summary>
        private void LoadSettingsCallback(SenderFilterSettings settings)
        {
            if (settings != null)
            {
                _whitelistOutboundEmailAddresses = settings.WhitelistOutboundEmailAddresses;
            }
        }

        /// <summary>
        /// Should the message be procesed by this filter in the current transaction state？
        /// </summary>
        /// <param name="currentTransactionState">current transaction state</param>
        /// <returns>
        /// True when this filter should process the transaction; otherwise false.
        /// </returns>
        public override bool ShouldProcessMessage(MailFilterResponseEnum currentTransactionState)
        {
            // Mail already judged trusted, whitelisted or spam is skipped, so spam recipients
            // never become trusted senders.
            switch (currentTransactionState)
            {
                case MailFilterResponseEnum.IsFromTrusted:
                case MailFilterResponseEnum.IsFromWhiteList:
                case MailFilterResponseEnum.IsSpam:
                    return false;
            }

            return true;
        }

        #region private method: FilterMessageCallback

        protected override void FilterMessageCallback(IMailFilterTransaction transaction)
        {
            // Outgoing mail is always marked safe, and never cached, so every message reaches the
            // trust-recording step.
            transaction.FilterResult.Result = MailFilterResponseEnum.Safe;
            transaction.CacheFilterResult = MailFilterCacheFilterResultEnum.NeverCache;
            if (_whitelistOutboundEmailAddresses)
            {
                // Every recipient is recorded; the payload order is user ID then address,
                // which the add-trust-sender handler must match.
                foreach (var recipient in transaction.MailTo)
                {
                    ObjectEventArgs eventArgs = new ObjectEventArgs(new object[] { transaction.User.UniqueID, recipient });
                    SolutionEventPool.Current.FireEvent(SenderFilter.GetEventTagAddTrustSender(PolicyGUID), eventArgs);
                }
            }
        }

        #endregion private method: FilterMessageCallback

        #region PluginMethod ClearTrustList

        /// <summary>
        /// clears the whole trusted sender list
        /// </summary>
        [PluginMethodInvokeType(PluginInvokeTypeEnum.FromGUI)]
        public void ClearTrustList()
        {
            // Clears the list for this policy only; the event carries no user, so every user's
            // entries in the policy go.
            SolutionEventPool.Current.FireEvent(SenderFilter.GetEventTagClearTrustList(PolicyGUID));
        }

        #endregion PluginMethod ClearTrustList
    }
}
