/*
 * Describes the sender filter to the plugin host: which settings objects to create, which web and
 * Outlook administration controls to offer, its localized title and description, its default order
 * and its possible outcomes. Most direction-dependent members read SupportedMailDirection from the
 * base class. Only the incoming direction gets user settings, a user settings web control and an
 * Outlook toolbar control; any other direction gets null for these.
 */
using System;
using System.Windows.Forms;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Policy.Filter.Sender.Toolbar.Outlook;

namespace PellaLor.Common.Policy.Filter.Sender
{
    [Serializable]
    public class SenderFilterInformationProvider: MailFilterInformationProviderBase
    {
        public SenderFilterInformationProvider()
        {
        }

        /// <summary>
        /// Binds the provider to one mail direction and filter guid, which the direction-dependent
        /// members below read through SupportedMailDirection.
        /// </summary>
        internal SenderFilterInformationProvider(MailDirectionEnum mailDirection, Guid filterGuid)
            : base(mailDirection, filterGuid)
        {
        }

        /// <summary>
        /// Restores state entirely through the base class reader path, since this class adds no
        /// fields of its own.
        /// </summary>
        public SenderFilterInformationProvider(SerializationReader reader)
            : base(reader)
        {
        }

        /// <summary>
        /// Deserialization constructor for runtime serialization of this [Serializable] type,
        /// forwarding everything to the base.
        /// </summary>
        protected SenderFilterInformationProvider(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }

        public override bool IsUserFilter
        {
            // A filter counts as a user filter only when it handles incoming mail, matching the
            // members that offer user settings.
            get { return SupportedMailDirection == MailDirectionEnum.Incoming; }
        }

        public override Type OutlookToolbarSettingsAdministration
        {
            get
            {
                if (SupportedMailDirection != MailDirectionEnum.Incoming)
                {
                    return null;
                }
                return typeof(SenderFilterOutlookAdministration);
            }
        }

        public override IMailFilterSettings CreateDefaultGlobalSettings()
        {
            // Global settings are created for every direction, unlike user settings below.
            return new SenderFilterSettings();
        }

        public override IMailFilterUserSettings CreateDefaultUserSettings()
        {
            if (SupportedMailDirection != MailDirectionEnum.Incoming)
            {
                return null;
            }
            return new SenderFilterUserSettings();
        }


        /// <summary>
        /// The administration control of the filter's settings in a policy.
        /// </summary>
        public override Type WebGlobalSettingsAdministration
        {
            get { return typeof(PellaLor.Common.Policy.Filter.Sender.Web.SenderFilterAdministration); }
        }

        /// <summary>
        /// The administration control of a mailbox's own lists (the incoming filter's alone, as its user settings).
        /// </summary>
        public override Type WebUserSettingsAdministration
        {
            get { return SupportedMailDirection == MailDirectionEnum.Incoming ? typeof(PellaLor.Common.Policy.Filter.Sender.Web.SenderFilterUserSettingsAdministration) : null; }
        }

        public override int DefaultFilterOrder
        {
            // The same value is returned for every direction.
            get { return 1000; }
        }

        #region IMailFilterInformationProvider Members

        public override string GetMailFilterTitle(int languageID)
        {
            // Both texts are looked up by language id in the same resource, differing only in the
            // text id.
            return SenderFilterTextResource.GetText(languageID, SenderFilterTextResource.TextIDModuleFullName);
        }

        public override string GetMailFilterDescription(int languageID)
        {
            return SenderFilterTextResource.GetText(languageID, SenderFilterTextResource.TextIDModuleDescription);
        }

        public override MailFilterProcessingResultTypeEnum ProcessingResultTypes
        {
            // Flags are combined with bitwise OR, so a result may be accepted, rejected, deleted
            // or none.
            get { return MailFilterProcessingResultTypeEnum.Accepted | MailFilterProcessingResultTypeEnum.Rejected | MailFilterProcessingResultTypeEnum.Deleted | MailFilterProcessingResultTypeEnum.NoResult; }
        }
        #endregion
    }
}
