using System;
using System.Collections.Generic;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Policy.Filter.Sender;
using PellaLor.Common.Platform;

namespace PellaLor.Common.Policy.Filter.Recipient.Outbound
{
    /// <summary>
    /// Filter over all outbound messages.
    /// </summary>
    /// <remarks>Establish a whitelist filtering on "MAIL TO" address.</remarks>
    public sealed class RecipientFilter :
        SenderFilterBase
    {
        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>
        public RecipientFilter()
            : base(_informationProvider,
                   MailFilterCacheFilterResultEnum.Whitelisted)
        {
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
        /// If this filter supports Trusted Sender Filtering the method
        /// must be implemented.
        /// </summary>
        /// <param name="user">The sender</param>
        /// <param name="fromAddress">The mail from address</param>
        /// <param name="fromCollection">The From headers address collection</param>
        /// <param name="collectionCount">The number of valid SENDER headers in collection.</param>
        /// <param name="transaction">Transaction.</param>
        /// <returns>True if the recipients is acceptable.</returns>
        protected override bool TrustedSenderFiltering(IPluginUser user, string fromAddress,
            IList<string> fromCollection,
            int collectionCount,
            IMailFilterTransaction transaction)
        {
            // Recipient filtering never uses the trusted sender list, so this always returns false
            // and defers to the normal list checks.
            return false;
        }

        /// <summary>
        /// Gets the plugin module description.
        /// </summary>
        /// <param name="languageID">The matching language ID.</param>
        /// <returns>A textstring.</returns>
        public override string GetModuleDescription(int languageID)
        {
            // Text IDs 44 and 43 are read from the sender filter's text resource and must exist
            // there.
            return SenderFilterTextResource.GetText(languageID, 44);
        }

        /// <summary>
        /// Gets the plugin module full name.
        /// </summary>
        /// <param name="languageID">The matching language ID.</param>
        /// <returns>A textstring.</returns>
        public override string GetModuleFullName(int languageID)
        {
            return SenderFilterTextResource.GetText(languageID, 43);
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
            // Applies the sender filter's list logic to the MAIL TO recipients instead of the
            // senders.
            FilterMessageCallback(transaction, transaction.MailTo);
        }

        private static readonly Guid POLICY_PLUGIN_GROUP_GUID = new Guid("{42AE7E56-6038-410C-9F6A-30AA65BC796F}");
        /// <summary>
        /// This GUID identifies the module. Changing it separates the module from settings stored
        /// under the old value.
        /// </summary>
        internal static readonly Guid MODULE_GUID = new Guid("{58D446E1-C4B3-4C28-93AC-9A0B526D403A}");

        private static readonly RecipientFilterInformationProvider _informationProvider =
            new RecipientFilterInformationProvider(MailDirectionEnum.Outbound, MODULE_GUID);
    }
}
