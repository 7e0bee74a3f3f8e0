using System;

using PellaLor.Common.Datatypes;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Algorithms.GreyListing.Service.Data;
using PellaLor.Common.Policy;
using PellaLor.Common.Net.Mail.Mime;
using PellaLor.Common.Policy.Filter;

namespace PellaLor.MailGateway.Policy.Filter.Linger
{
    /// <summary>
    /// Class for filter.
    /// </summary>
    public abstract class LingerFilterBase : MailFilter
    {
        /// <summary>
        /// This fixed group GUID is shared by every filter derived from this base class.
        /// </summary>
        private static readonly Guid POLICY_PLUGIN_GROUP_GUID = new Guid("{0766770D-AB37-48B2-B690-3D3574F6F793}");

        /// <summary>
        /// The info provider
        /// </summary>
        private readonly LingerFilterInformationProvider _informationProvider;
        /// <summary>
        /// Data provider for the specified filter
        /// </summary>
        private IGreyListingDataProvider _dataprovider;

        /// <summary>
        /// Settings of plugin 
        /// </summary>
        private LingerFilterSettings _settings = new LingerFilterSettings();


        /// <summary>
        /// Public constructor with information provider 
        /// </summary>
        /// <param name="informationProvider">The information provider to use</param>
        protected LingerFilterBase(MailFilterInformationProviderBase informationProvider)
        {
            // This is an "as" cast, so any other provider type leaves the field null, and
            // InformationProvider then returns null.
            this._informationProvider = informationProvider as LingerFilterInformationProvider;
        }

        /// <summary>
        /// Gets the plugin group guid.
        /// </summary>
        /// <value>The guid.</value>
        public override Guid PolicyPluginGroupGuid
        {
            get
            {
                return POLICY_PLUGIN_GROUP_GUID;
            }
        }

        /// <summary>
        /// Gets the mail filter information provider.
        /// </summary>
        /// <value>The provider.</value>
        public override MailFilterInformationProviderBase InformationProvider
        {
            get
            {
                return this._informationProvider;
            }
        }

        /// <summary>
        /// Gets the plugin allowed.
        /// </summary>
        /// <value>The state.</value>
        public override bool PluginAllowed
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Implementation specific filtering callback method.
        /// </summary>
        /// <param name="transaction">The transaction task which the filter can operate within</param>
        protected override void FilterMessageCallback(IMailFilterTransaction transaction)
        {
            // The result is never cached, because the outcome depends on time and on recorded
            // sender history. The filter starts from Accept and only ever changes it to Retry,
            // never to a rejection.
            transaction.CacheFilterResult = MailFilterCacheFilterResultEnum.NoCaching;
            transaction.FilterResult.Result = MailFilterResponseEnum.Accept;

            // Outbound mail is left as Accept and never touches the data provider.
            if (transaction.MailDirection == MailDirectionEnum.Inbound)
            {
                // Inbound mails solely

                if (
                    transaction.TransactionState == MailFilterResponseEnum.Reject ||
                    transaction.TransactionState == MailFilterResponseEnum.Block)
                {
                    // Handle case when a mail was rejected or blocked
                    this._dataprovider.LingerCheckUpdateBlockedEmail(transaction.SenderIPAddress, transaction.MailFrom, transaction.MailTo);
                }
                else if (transaction.TransactionState == MailFilterResponseEnum.Ignore)
                {
                    // Handle case when a mail was ignored
                    this._dataprovider.LingerCheckUpdateIgnoredEmail(transaction.SenderIPAddress, transaction.MailFrom, transaction.MailTo);
                }
                else
                {
                    // This is reached only for inbound mail whose state is not Reject, Block or
                    // Ignore. Those three states only update the recorded history.
                    IPolicy policy = PolicyManager.Current.GetPolicy(base.PolicyGUID);

                    // A value of 0 minutes for the policy's usergroup disables the check, and the
                    // mail stays accepted without a header.
                    int acceptMinutes = this._settings.GetAcceptSenderMinutes(policy.UsergroupID);

                    // Settings specify to perform this filters functionality
                    if (acceptMinutes != 0)
                    {
                        // Perform mail linger check on the specified e-mail 
                        GreyListingResultEnum result = this._dataprovider.PerformLingerCheck(transaction.SenderIPAddress, transaction.MailFrom, transaction.MailTo, acceptMinutes);

                        switch (result)
                        {
                            case GreyListingResultEnum.SenderUnknown:
                                // Mail linger has determined that this mail should be lingered
                                transaction.FilterResult.Result = MailFilterResponseEnum.Retry;
                                // For example, with 20 minutes and a check at 10:00 UTC, the retry
                                // time is 10:20 UTC.
                                transaction.FilterResult.RetryTime = DateTime.UtcNow.AddMinutes(acceptMinutes);
                                break;
                            // The header timestamp uses local time, while the retry time above
                            // uses UTC. Any other result leaves the mail accepted with no header.
                            case GreyListingResultEnum.AllowSender:
                                // Sender is accepted
                                transaction.FilterResult.MailHeaders.Add(new MailHeaderItem("X-PellaLor-Linger", String.Concat("Sender accepted ", MailStrategy.ConvertDateTimeToMailDateTime(DateTime.Now))));
                                break;
                            case GreyListingResultEnum.AllowDomain:
                                // Domain is accepted
                                transaction.FilterResult.MailHeaders.Add(new MailHeaderItem("X-PellaLor-Linger", String.Concat("Domain accepted ", MailStrategy.ConvertDateTimeToMailDateTime(DateTime.Now))));
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Determines whether the message should be processed in the current transaction state.
        /// </summary>
        /// <param name="currentTransactionState">The current transaction state.</param>
        /// <returns>
        /// 	<c>true</c> if the message should be processed; otherwise, <c>false</c>.
        /// </returns>
        public override bool ShouldProcessMessage(MailFilterResponseEnum currentTransactionState)
        {
            // A mail that an earlier filter already marked for Retry is skipped, so it is not
            // checked or recorded twice.
            return !(currentTransactionState == MailFilterResponseEnum.Retry);
        }

        /// <summary>
        /// Implementation specific settings loading method.
        /// </summary>
        /// <param name="settings">The filter settings object</param>
        protected override void LoadSettingsCallback(IMailFilterSettings settings)
        {
            // Settings of any other type arrive as null and are ignored, so the previous settings,
            // or the defaults, stay in effect.
            this.LoadSettingsCallback(settings as LingerFilterSettings);
        }

        /// <summary>
        /// Loads settings 
        /// </summary>
        /// <param name="settings">Settings</param>
        private void LoadSettingsCallback(LingerFilterSettings settings)
        {
            if (settings != null)
            {
                this._settings = settings;
            }
        }

        public override void ClearCache()
        {
            // No caches to clear
        }

        /// <summary>
        /// Gets the filter update module guid.
        /// </summary>
        /// <value>The update guid.</value>
        public override Guid UpdateModuleGUID
        {
            get
            {
                return FilterCommonConfiguration.UPDATE_MODULE_GUID;
            }

        }

        /// <summary>
        /// Gets the description of the filter.
        /// </summary>
        /// <param name="languageID">ID of the language.</param>
        /// <returns></returns>
        public override string GetModuleDescription(int languageID)
        {
            return LingerFilterTextResource.GetText(languageID, LingerFilterTextResource.TextIDModuleDescription);
        }


        /// <summary>
        /// Gets the name of the filter.
        /// </summary>
        /// <param name="languageID">ID of the language.</param>
        /// <returns></returns>
        public override string GetModuleFullName(int languageID)
        {
            return LingerFilterTextResource.GetText(languageID, LingerFilterTextResource.TextIDModuleFullName);
        }
        /// <summary>
        /// Uninitializes the mail filter this function only frees memory
        /// </summary>
        protected override void UninitializeMailFilterCallback()
        {
            if (this._dataprovider != null)
            {
                this._dataprovider = null;
            }


            base.UninitializeMailFilterCallback();
        }

        /// <summary>
        /// Initializes the mail filter, this function does not do network operations only memory allocation and out casting.
        /// </summary>
        protected override void InitializeMailFilterCallback()
        {
            // FilterMessageCallback relies on this data provider, so the filter must be
            // initialized before any filtering happens.
            this._dataprovider = GreyListingDataManager.Current;

            base.InitializeMailFilterCallback();
        }
    }
}
