/*
 * Supplies the SMTP settings to the shared data manager provider configuration base, overriding
 * only the configuration name and default provider identifier it reads.
 */
namespace PellaLor.SMTP.Data
{
    using System;
    using PellaLor.Common.Data;

    [Serializable]
    public sealed class SMTPDataManagerProviderConfiguration : DataManagerProviderConfiguration
    {
        private const string PROVIDER_CONFIGURATION_NAME = "Engine";

        public SMTPDataManagerProviderConfiguration()
            : base()
        {
        }
        /// <summary>
        /// Serialization constructor handing the stored state to the base class; private is enough
        /// because the class is sealed.
        /// </summary>
        private SMTPDataManagerProviderConfiguration(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
        protected override string ProviderConfigurationName
        {
            get
            {
                return PROVIDER_CONFIGURATION_NAME;
            }
        }
        protected override Guid DefaultDataProvider
        {
            get
            {
                // Builds a new Guid on each read, always with the same fixed value.
                return new Guid("{2E3F1DFC-E07A-4545-918E-5AE4E93753DA}");
            }
        }
    }
}
