using System;
using System.Runtime.Serialization;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Plugin.v1.Client.Service;

namespace PellaLor.Common.Policy.PolicyAction.Quarantine.Service
{
    /// <summary>
    /// Describes the quarantine service (the store of the quarantined mail) to the administration.
    /// </summary>
    [Serializable]
    public sealed class QuarantinePolicyActionServiceInformationProvider : PluginServiceInformationProviderBase
    {
        public QuarantinePolicyActionServiceInformationProvider()
        {
        }

        internal QuarantinePolicyActionServiceInformationProvider(string pluginServiceGuid)
            : base(pluginServiceGuid)
        {
        }

        public QuarantinePolicyActionServiceInformationProvider(SerializationReader reader)
            : base(reader)
        {
        }

        private QuarantinePolicyActionServiceInformationProvider(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// The quarantine service has no administration page; its mail is read through the quarantine pages.
        /// </summary>
        public override bool HasAdmin
        {
            get { return false; }
        }

        public override IPluginServiceSettings CreateDefaultSettings()
        {
            // The same settings as QuarantinePolicyActionService.CreateDefaultSettings.
            return new QuarantinePolicyActionServiceSettings();
        }

        public override string GetPluginServiceTitle(int languageID)
        {
            return QuarantinePolicyActionTextResource.GetText(languageID, (int)QuarantinePolicyActionTextIDEnum.MODULE_FULLNAME);
        }

        public override string GetPluginServiceDescription(int languageID)
        {
            return QuarantinePolicyActionTextResource.GetText(languageID, (int)QuarantinePolicyActionTextIDEnum.MODULE_DESCRIPTION);
        }
    }
}
