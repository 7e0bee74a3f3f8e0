using System;
using System.Runtime.Serialization;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Policy.Filter.Sender;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;

namespace PellaLor.Common.Policy.Filter.Recipient.Outbound
{
    /// <summary>
    /// Information provider of the recipient filter.
    /// </summary>
    [Serializable]
    public sealed class RecipientFilterInformationProvider : SenderFilterInformationProvider
    {
        #region Constructors

        /// <summary>
        /// Constructor supporting serialiation.
        /// </summary>
        public RecipientFilterInformationProvider() { }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="mailDirection">Indicates whether the filter is used as inbound or outbound.</param>
        /// <param name="filterGuid">Unique identifier of the filter.</param>
        internal RecipientFilterInformationProvider(
            MailDirectionEnum mailDirection,
            Guid filterGuid) 
            : base(mailDirection, filterGuid) { }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="reader">SerializationReader</param>
        public RecipientFilterInformationProvider(
            SerializationReader reader)
            : base(reader) { }

        /// <summary>
        /// Private constructor needed for serialization when field contain non-serializable data.
        /// </summary>
        /// <param name="info">Info</param>
        /// <param name="context">Context</param>
        private RecipientFilterInformationProvider(
            SerializationInfo info,
            StreamingContext context) 
            : base(info, context) { }

        #endregion

        #region Properties

        /// <summary>
        /// The administration control of the filter's settings in a policy.
        /// </summary>
        public override Type WebGlobalSettingsAdministration
        {
            get { return typeof(PellaLor.Common.Policy.Filter.Recipient.Web.RecipientFilterAdministration); }
        }

        /// <summary>
        /// The recipient filter has no mailbox's own lists.
        /// </summary>
        public override Type WebUserSettingsAdministration
        {
            get { return null; }
        }

        /// <summary>
        /// Gets the type of the toolbar settings administration of the filter; 
        /// the recipient filter has none.
        /// </summary>
        public override Type OutlookToolbarSettingsAdministration
        {
            // Null means the recipient filter offers no toolbar settings administration.
            get { return null; }
        }

        /// <summary>
        /// Indicates whether the filter is a user filter or an admin filter.
        /// </summary>
        public override bool IsUserFilter
        {
            // Always an admin filter, never a user filter.
            get { return false; }
        }

        /// <summary>
        /// Gets which filter processing result is supported by the filter.
        /// </summary>
        public override MailFilterProcessingResultTypeEnum ProcessingResultTypes
        {
            get
            {
                // A flags combination: the filter can report any of these four results, and
                // results outside this set are not declared for it.
                return MailFilterProcessingResultTypeEnum.NeverBlock |
                    MailFilterProcessingResultTypeEnum.Unknown |
                    MailFilterProcessingResultTypeEnum.Whitelist |
                    MailFilterProcessingResultTypeEnum.Blacklist;
            }
        }

        #endregion

        #region Interfaces

        /// <summary>
        /// Gets the title of the filter which is shown for the user in the client.
        /// </summary>
        /// <param name="languageID">Language by that string should be returned.
        /// Possible values can be found in <see cref="PellaLor.Common.ClientEnum.LanguageEnum"/>.</param>
        /// <returns>Localized filter title.</returns>
        public override string GetMailFilterTitle(int languageID)
        {
            // The title comes from the sender filter resources, so the recipient filter shares its
            // text table with the sender filter.
            return SenderFilterTextResource.GetText(languageID, SenderFilterTextResource.TextIDRecipientModuleFullName);
        }

        /// <summary>
        /// Gets the description of the filter which is shown for the user in the client.
        /// </summary>
        /// <param name="languageID">Language by that string should be returned.
        /// Possible values can be found in <see cref="PellaLor.Common.ClientEnum.LanguageEnum"/>.</param>
        /// <returns>Localized filter description.</returns>
        public override string GetMailFilterDescription(int languageID)
        {
            // Same resource table as the title; only the enum entry differs.
            return SenderFilterTextResource.GetText(languageID, SenderFilterTextResource.TextIDRecipientModuleDescription);
        }

        #endregion
    }
}
