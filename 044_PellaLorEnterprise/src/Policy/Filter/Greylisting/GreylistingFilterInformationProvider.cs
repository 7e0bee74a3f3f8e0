/*
 * Describes the greylisting filter to the plugin host: its default global settings, its web
 * administration control type, its default order, its localized title and description, and the
 * processing-result type it reports. The four constructors only pass their arguments to the base
 * class, covering parameterless creation, creation for a mail direction and filter GUID, custom
 * serialization through a reader, and standard .NET serialization.
 */
using System;
using System.Runtime.Serialization;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Plugin.v1;

namespace PellaLor.Enterprise.Policy.Filter.Greylisting
{
    [Serializable]
    public sealed class GreylistingFilterInformationProvider : MailFilterInformationProviderBase
    {
        public GreylistingFilterInformationProvider()
        {
        }

        internal GreylistingFilterInformationProvider(MailDirectionEnum mailDirection, Guid filterGuid) : base(mailDirection, filterGuid)
        {
        }

        public GreylistingFilterInformationProvider(SerializationReader reader) : base(reader)
        {
        }

        /// <summary>
        /// Used by standard .NET serialization, which the Serializable attribute enables for this
        /// class.
        /// </summary>
        private GreylistingFilterInformationProvider(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
        
        public override IMailFilterSettings CreateDefaultGlobalSettings()
        {
            // Each call returns a new object holding the same defaults that GreylistingFilterBase
            // starts with before settings are loaded.
            return new GreylistingFilterSettings();
        }

        /// <summary>
        /// The administration control of the filter's settings in a policy.
        /// </summary>
        public override Type WebGlobalSettingsAdministration
        {
            get { return typeof(PellaLor.Enterprise.Policy.Filter.Greylisting.Web.GreylistingFilterAdministration); }
        }

        public override int DefaultFilterOrder
        {
            get { return 10001; }
        }

        public override string GetMailFilterTitle(int languageID)
        {
            // Uses the same text ID as the base filter's GetModuleFullName, so both report an
            // identical name.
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
        
    }
}
