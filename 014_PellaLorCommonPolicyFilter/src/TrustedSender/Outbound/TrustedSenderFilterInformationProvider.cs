using System;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Policy.Filter.Sender;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Platform;
using PellaLor.Common.Datatypes;

namespace PellaLor.Common.Policy.Filter.TrustedSender.Outbound
{
    /// <summary>
    /// Trusted sender client mail filter.
    /// </summary>
    [Serializable]
    public sealed class TrustedSenderFilterInformationProvider :
        MailFilterInformationProviderBase
    {
        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>
        public TrustedSenderFilterInformationProvider()
        {
        }

        internal TrustedSenderFilterInformationProvider(MailDirectionEnum mailDirection, Guid filterGuid)
            : base(mailDirection, filterGuid)
        {
        }

        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>
        /// <param name="reader">Serialization reader.</param>
        public TrustedSenderFilterInformationProvider(SerializationReader reader)
            : base(reader)
        {
        }

        private TrustedSenderFilterInformationProvider(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Deviated.
        /// </summary>
        /// <returns>The default settings.</returns>
        public override IMailFilterSettings CreateDefaultGlobalSettings()
        {
            // Reuses the sender filter's settings type, so the trusted sender settings share its
            // fields.
            return new SenderFilterSettings();
        }

        /// <summary>
        /// The administration control of the filter's settings in a policy.
        /// </summary>
        public override Type WebGlobalSettingsAdministration
        {
            get { return typeof(PellaLor.Common.Policy.Filter.TrustedSender.Web.TrustedSenderFilterAdministration); }
        }

        /// <summary>
        /// The administration control of a mailbox's own lists (the incoming filter's alone, as its user settings).
        /// </summary>
        public override Type WebUserSettingsAdministration
        {
            get { return SupportedMailDirection == MailDirectionEnum.Incoming ? typeof(PellaLor.Common.Policy.Filter.Sender.Web.SenderFilterUserSettingsAdministration) : null; }
        }

        /// <summary>
        /// Deviated.
        /// </summary>
        public override int DefaultFilterOrder
        {
            get
            {
                // The largest default order among these modules, which places this filter after
                // those with lower numbers.
                return 9999;
            }
        }

        /// <summary>
        /// Deviated.
        /// </summary>
        /// <param name="languageID">Language id.</param>
        /// <returns>A string.</returns>
        public override string GetMailFilterTitle(int languageID)
        {
            // Text IDs 41 and 42 come from the sender filter's text resource.
            return SenderFilterTextResource.GetText(languageID, 41);
        }

        /// <summary>
        /// Deviated.
        /// </summary>
        /// <param name="languageID">Language id.</param>
        /// <returns>A string.</returns>
        public override string GetMailFilterDescription(int languageID)
        {
            return SenderFilterTextResource.GetText(languageID, 42);
        }

        /// <summary>
        /// Any failure to resolve the host type counts as not supported, so callers receive false
        /// instead of an exception.
        /// </summary>
        internal static bool IsTrustedSenderSupportedBySolution
        {
            get
            {
                try
                {
                    // The argument true is passed to ResolveSingleton. Only the host types listed
                    // below enable trusted senders.
                    switch (ObjectContainer.ResolveSingleton<ProductHostTypeResolver>(true).ProductHostType)
                    {
                        case ProductHostTypeEnum.HostedServer:
                        case ProductHostTypeEnum.InternetExchange2000:
                        case ProductHostTypeEnum.InternetExchange2003:
                        case ProductHostTypeEnum.InternetExchange2007:
                        case ProductHostTypeEnum.InternetExchange2010:
                            return true;
                        case ProductHostTypeEnum.IspServer:
                            return true;
                        default:
                            break;
                    };
                }
                catch (Exception)
                {
                }
                return false;
            }
        }

        /// <summary>
        /// Deviating.
        /// </summary>
        public override MailFilterProcessingResultTypeEnum ProcessingResultTypes
        {
            get
            {
                return MailFilterProcessingResultTypeEnum.TrustedSender;
            }
        }
    }
}
