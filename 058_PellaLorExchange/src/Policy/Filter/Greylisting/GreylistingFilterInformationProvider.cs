using System;
using System.Runtime.Serialization;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.UserDirectory;
using PellaLor.Exchange.Policy.Filter.Greylisting.Web;
// the settings of the greylisting filter are those of the enterprise line (the enterprise bootstrapper maps this edition's older serialized type to them)
using GreylistingFilterSettings = PellaLor.Enterprise.Policy.Filter.Greylisting.GreylistingFilterSettings;

namespace PellaLor.Exchange.Policy.Filter.Greylisting
{
    /// <summary>
    /// Private constructors serve serialization; the SerializationInfo constructor hands all
    /// restoring to the base class and assigns nothing here.
    /// </summary>
    [Serializable]
    internal sealed class GreylistingFilterInformationProvider
        : MailFilterInformationProviderBase
    {
        private readonly MailDirectionEnum
            _mailDirection;

        private GreylistingFilterInformationProvider()
        {
        }

        private GreylistingFilterInformationProvider(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// The base receives the direction together with the inbound greylisting module GUID, and
        /// the field keeps a copy of that direction for SupportedMailDirection.
        /// </summary>
        internal GreylistingFilterInformationProvider(MailDirectionEnum mailDirection)
            : base(mailDirection, Inbound.GreylistingFilter.MODULE_GUID)
        {
            _mailDirection = mailDirection;
        }

        #region IMailFilterInformationProvider Members

        /// <summary>
        /// Only global settings get a web administration type; the user-level and Outlook
        /// properties below return null, so no type is supplied for those.
        /// </summary>
        public override Type WebGlobalSettingsAdministration
        {
            get
            {
                return typeof (GreylistingFilterAdministration);
            }
        }

        public override Type WebUserSettingsAdministration
        {
            get
            {
                return null;
            }
        }

        public override Type OutlookToolbarSettingsAdministration
        {
            get
            {
                return null;
            }
        }

        public override IMailFilterSettings CreateDefaultGlobalSettings()
        {
            return new GreylistingFilterSettings();
        }

        /// <summary>
        /// Returns null rather than a settings object, so the filter has no per-user defaults and
        /// CreateDefaultGlobalSettings is its only source of defaults.
        /// </summary>
        public override IMailFilterUserSettings CreateDefaultUserSettings()
        {
            return null;
        }

        public override int DefaultFilterOrder
        {
            get
            {
                return 10001;
            }
        }

        public override MailFilterLicenseTypeRequiredEnum LicenseTypeRequired
        {
            get
            {
                return MailFilterLicenseTypeRequiredEnum.GreyListingFilter;
            }
        }

        /// <summary>
        /// Tests a single flag bit: a UserState containing EnableGreyListingFilter gives true, one
        /// without it gives false, whatever other flags are set. The hard cast requires the user to
        /// implement IPluginUser, otherwise it throws InvalidCastException.
        /// </summary>
        public override bool ShouldFilterEmail(ISolutionUser user)
        {
            return (((IPluginUser) user).UserState & UserStateEnum.EnableGreyListingFilter) == UserStateEnum.EnableGreyListingFilter;
        }

        /// <summary>
        /// Declared with new, so it hides the base member instead of overriding it: only callers
        /// holding this exact type read _mailDirection, while calls through a base reference get
        /// the base implementation.
        /// </summary>
        public new MailDirectionEnum SupportedMailDirection
        {
            get
            {
                return _mailDirection;
            }
        }

        /// <summary>
        /// Title and description both come from the same text resource, looked up by language ID
        /// with a fixed text ID.
        /// </summary>
        public override string GetMailFilterTitle(int languageID)
        {
            return GreylistingFilterTextResource.GetText(languageID, GreylistingFilterTextResource.TextIDModuleFullName);
        }

        public override string GetMailFilterDescription(int languageID)
        {
            return GreylistingFilterTextResource.GetText(languageID, GreylistingFilterTextResource.TextIDModuleDescription);
        }

        public override MailFilterProcessingResultTypeEnum ProcessingResultTypes
        {
            get { return MailFilterProcessingResultTypeEnum.Greylisting; }
        }

        #endregion
    }
}
