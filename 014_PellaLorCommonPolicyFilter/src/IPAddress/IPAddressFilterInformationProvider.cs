using System;
using System.Runtime.Serialization;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;

namespace PellaLor.Common.Policy.Filter.IPAddress
{
    /// <summary>
    /// Summary description for IPAddressFilterInformationProvider.
    /// </summary>
    [Serializable]
    public sealed class IPAddressFilterInformationProvider : MailFilterInformationProviderBase 
    {
        #region Construction
        /// <summary>
        /// Default constructor. 
        /// Shall never throw any exception.
        /// </summary>
        public IPAddressFilterInformationProvider()
        {
        }
        
        /// <summary>
        /// Only the plugin's own assembly can create a provider bound to a mail direction and
        /// filter guid; the public constructors exist for serialization and runtime loading.
        /// </summary>
        internal IPAddressFilterInformationProvider(MailDirectionEnum mailDirection, Guid    filterGuid)
            : base(mailDirection, filterGuid)
        {
        }

        /// <summary>
        /// Used by the runtime deserialization
        /// </summary>
        /// <param name="reader">SerializationReader</param>
        public IPAddressFilterInformationProvider(SerializationReader reader)
            :
            base(reader)
        {
        }

        /// <summary>
        /// Used by the binary serialization deserialization
        /// </summary>
        private IPAddressFilterInformationProvider(SerializationInfo info, StreamingContext context)
            :
            base(info, context)
        {
        }
        #endregion


  
        #region DistributedPlugin overrides
        #region CreateDefaultGlobalSettings - Create default settings object
        /// <summary>
        /// Overrides <see cref="MailFilterInformationProviderBase.CreateDefaultGlobalSettings"/>
        /// </summary>
        public override IMailFilterSettings CreateDefaultGlobalSettings()
        {
            // Each call returns a fresh settings object, so callers may change it without
            // affecting other filters.
            return new IPAddressFilterSettings();          
        }
        #endregion
        #endregion

        #region MailFilterInformationProviderBase overrides
        /// <summary>
        /// The administration control of the filter's settings in a policy.
        /// </summary>
        public override Type WebGlobalSettingsAdministration
        {
            get { return typeof(PellaLor.Common.Policy.Filter.IPAddress.Web.IPAddressFilterAdministration); }
        }

        /// <summary>
        /// Overrides <see cref="MailFilterInformationProviderBase.DefaultFilterOrder"/> 
        /// </summary>
        public override int DefaultFilterOrder
        {
            get
            {
                // The default position of this filter among the other mail filters; the language
                // filter uses 5000.
                return 400;
            }
        }

        /// <summary>
        /// Overrides <see cref="MailFilterInformationProviderBase.ProcessingResultTypes"/> 
        /// </summary>
        public override MailFilterProcessingResultTypeEnum ProcessingResultTypes
        {
            get
            {
                // Declares every result this filter may produce, including Error, which the
                // language filter does not declare.
                return
                    MailFilterProcessingResultTypeEnum.Allow |
                    MailFilterProcessingResultTypeEnum.Block |
                    MailFilterProcessingResultTypeEnum.CriticalBlock |
                    MailFilterProcessingResultTypeEnum.Error;
            }
        }
        #endregion
        #region IMailFilterInformationProvider overrides
        /// <summary>
        /// Overrides <see cref="IMailFilterInformationProvider.GetMailFilterTitle"/> 
        /// </summary>
        public override string GetMailFilterTitle(int languageID)
        {
            // Text index 0 is the title and index 1 the description, the same layout the language
            // filter's text resource uses.
            return IPAddressFilterTextResource.GetText(languageID, 0);
        }

        /// <summary>
        /// Overrides <see cref="IMailFilterInformationProvider.GetMailFilterDescription"/> 
        /// </summary>
        public override string GetMailFilterDescription(int languageID)
        {
            return IPAddressFilterTextResource.GetText(languageID, 1);
        }
        #endregion
    }
}
