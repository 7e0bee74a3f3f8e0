using System;
using System.Runtime.Serialization;

using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;

namespace PellaLor.MailGateway.Policy.Filter.Linger
{
    /// <summary>
    /// Information provider
    /// </summary>
    [Serializable]
    public sealed class LingerFilterInformationProvider : MailFilterInformationProviderBase
    {
        /// <summary>
        /// Public default constructor
        /// </summary>
        // ReSharper disable UnusedMember.Global
        public LingerFilterInformationProvider()
        // ReSharper restore UnusedMember.Global
        {
        }

        /// <summary>
        /// Public constructor
        /// </summary>
        /// <param name="mailDirection"></param>
        /// <param name="filterGuid"></param>
        internal LingerFilterInformationProvider(MailDirectionEnum mailDirection, string filterGuid)
            : base(mailDirection, filterGuid)
        {
        }
        /// <summary>
        /// Public constructor
        /// </summary>
        /// <param name="reader">The reader to use</param>
        public LingerFilterInformationProvider(SerializationReader reader)
            : base(reader)
        {
        }

        /// <summary>
        /// Serialization constructor.
        /// </summary>
        /// <param name="info">The serialization information object</param>
        /// <param name="context">The serialization context object</param>
        private LingerFilterInformationProvider(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Creates a default settings object
        /// </summary>
        /// <returns>A mail filter settings object</returns>
        public override IMailFilterSettings CreateDefaultGlobalSettings()
        {
            // New global settings start from the defaults of LingerFilterSettings.
            return new LingerFilterSettings();
        }

        /// <summary>
        /// The default order of the plugin
        /// </summary>
        public override int DefaultFilterOrder
        {
            get {
                // This fixed order value is used when no other order has been configured for the
                // filter.
                return 10000;
            }
        }

        /// <summary>
        /// Gets the filter title.
        /// </summary>
        /// <param name="languageID">ID of the language.</param>
        /// <returns></returns>
        public override string GetMailFilterTitle(int languageID)
        {
            return LingerFilterTextResource.GetText(languageID, LingerFilterTextResource.TextIDModuleFullName);
        }

        /// <summary>
        /// Gets the filter description.
        /// </summary>
        /// <param name="languageID">ID of the language.</param>
        /// <returns></returns>
        public override string GetMailFilterDescription(int languageID)
        {
            return LingerFilterTextResource.GetText(languageID, LingerFilterTextResource.TextIDModuleDescription);
        }

        /// <summary>
        /// Gets the processing result types.
        /// </summary>
        /// <value>The type of the processing result.</value>
        public override MailFilterProcessingResultTypeEnum ProcessingResultTypes
        {
            get
            {
                // The filter declares only the ReceiveSender processing result type.
                return MailFilterProcessingResultTypeEnum.ReceiveSender;
            }
        }
    }
}
