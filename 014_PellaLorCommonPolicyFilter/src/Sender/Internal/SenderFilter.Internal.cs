using System;
using System.Collections.Generic;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Platform;
using PellaLor.Common.Policy.Filter.TrustedSender.Outbound;

namespace PellaLor.Common.Policy.Filter.Sender.Internal
{
    /// <summary>
    /// Internal sender filter for com operation.
    /// </summary>
    public sealed class SenderFilter :
        SenderFilterBase
    {
        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>
        public SenderFilter()
            : base(_informationProvider,
                   MailFilterCacheFilterResultEnum.InternalCommunication)
        {
        }

        /// <summary>
        /// Shares settings across policy plugin group.
        /// </summary>
        public override bool SharesSettingsAcrossPolicyPluginGroup
        {
            get
            {
                // Unlike the inbound filter, these settings stay local to this module and are not
                // shared with the policy plugin group.
                return false;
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
        }

        /// <summary>
        /// Called at shut-down of a mail filter.
        /// </summary>
        protected override void UninitializeMailFilterCallback()
        {
        }

        /// <summary>
        /// If the filter is supporting trusted sender filtering
        /// its passed the inbound senders for validation and if the
        /// penders are to be considered trusted true is returned.
        /// </summary>
        /// <param name="user">The recipient</param>
        /// <param name="fromAddress">The mail from address</param>
        /// <param name="fromCollection">The From headers address collection</param>
        /// <param name="collectionCount">The number of valid SENDER headers in collection.</param>
        /// <param name="transaction">If set the function should update the adequate
        /// parameters with reasons etc. If the result is whitelisted the filtering
        /// will end immediately.</param>
        /// <returns>True if the recipients is acceptable.</returns>
        protected override bool TrustedSenderFiltering(IPluginUser user, string fromAddress,
            IList<string> fromCollection, int collectionCount,
            IMailFilterTransaction transaction)
        {
            // Trusted sender whitelisting never applies to internal communication.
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
                // This static cache belongs to this class alone, so the licence is checked
                // separately from the inbound filter.
                if (_allowWhitelistOutboundEmailAddressesOption == TriState.Unknown)
                {
                    _allowWhitelistOutboundEmailAddressesOption =
                        TrustedSenderFilterInformationProvider.IsTrustedSenderSupportedBySolution ?
                        TriState.True : TriState.False;
                }

                // Only the option flag is set. No trusted sender manager is ever started for
                // internal mail.
                if (_allowWhitelistOutboundEmailAddressesOption == TriState.True)
                {
                    settings.AllowWhitelistOutboundEmailAddressesOption = true;
                }
                else
                {
                    settings.AllowWhitelistOutboundEmailAddressesOption = false;
                }

                // The base load runs last, after the option flag has been set on the settings.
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
            // Settings may be requested before any load, so the licence check is repeated lazily
            // here as well.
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
            // Filters on the header sender addresses, like the inbound filter.
            FilterMessageCallback(transaction, transaction.Mail.SenderEmailAddressCollection);
        }

        internal static readonly Guid POLICY_PLUGIN_GROUP_GUID = new Guid("{BF608BCF-335C-4580-A46C-513B9FACCF4A}");
        /// <summary>
        /// The web sender filter dialog lists this GUID, so one dialog edits both the inbound and
        /// the internal sender filter.
        /// </summary>
        internal static readonly Guid MODULE_GUID = new Guid("{FE9755F3-9364-47EC-A1F4-F2CDFCDDDE2C}");

        private static readonly SenderFilterInformationProvider _informationProvider =
            new SenderFilterInformationProvider(MailDirectionEnum.Internal, MODULE_GUID);

        private static TriState _allowWhitelistOutboundEmailAddressesOption =
            TriState.Unknown;
    }
}
