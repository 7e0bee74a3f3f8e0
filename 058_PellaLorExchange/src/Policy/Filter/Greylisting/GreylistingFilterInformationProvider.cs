using System;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.UserDirectory;
using PellaLor.Exchange.Policy.Filter.Greylisting.Web;
// the settings of the greylisting filter are those of the enterprise line (044 maps this edition's older serialized type to them)
using GreylistingFilterSettings = PellaLor.Enterprise.Policy.Filter.Greylisting.GreylistingFilterSettings;

namespace PellaLor.Exchange.Policy.Filter.Greylisting
{
    internal sealed class GreylistingFilterInformationProvider
        : IMailFilterInformationProvider
    {
        private readonly MailDirectionEnum
            _mailDirection;

        /// <summary>
        /// Private constructor keeps every instance bound to a mail direction supplied through the
        /// internal constructor.
        /// </summary>
        private GreylistingFilterInformationProvider()
        {
        }

        internal GreylistingFilterInformationProvider(MailDirectionEnum mailDirection)
        {
            _mailDirection = mailDirection;
        }

        #region IMailFilterInformationProvider Members

        public Type WebGlobalSettingsAdministration
        {
            get
            {
                return typeof (GreylistingFilterAdministration);
            }
        }

        public Type WebUserSettingsAdministration
        {
            get
            {
                // No per-user settings page; greylisting is switched per user only by the user
                // state flag.
                return null;
            }
        }

        public Type OutlookToolbarSettingsAdministration
        {
            get
            {
                return null;
            }
        }

        public ISettings CreateDefaultGlobalSettings()
        {
            return new GreylistingFilterSettings();
        }

        public IMailFilterUserSettings CreateDefaultUserSettings()
        {
            // Null pairs with the missing user settings page: the filter keeps no per-user
            // settings.
            return null;
        }

        public int DefaultFilterOrder
        {
            get
            {
                // Order value 10001 places this filter relative to other filters by
                // DefaultFilterOrder.
                return 10001;
            }
        }

        public MailFilterLicenseTypeRequiredEnum LicenseTypeRequired
        {
            get
            {
                return MailFilterLicenseTypeRequiredEnum.GreyListingFilter;
            }
        }

        public bool ShouldFilterEmail(ISolutionUser user)
        {
            // Filters only when the EnableGreyListingFilter bit is set in the user's flags; other
            // bits are ignored. The cast throws InvalidCastException for users that are not
            // IPluginUser.
            return (((IPluginUser) user).UserState & UserStateEnum.EnableGreyListingFilter) == UserStateEnum.EnableGreyListingFilter;
        }

        public MailDirectionEnum SupportedMailDirection
        {
            get
            {
                return _mailDirection;
            }
        }

        #endregion
    }
}
