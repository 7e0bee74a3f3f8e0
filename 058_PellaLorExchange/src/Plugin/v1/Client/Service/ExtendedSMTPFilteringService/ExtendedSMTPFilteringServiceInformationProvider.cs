using System;
using System.Runtime.Serialization;

using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Plugin.v1.Client.Service;
using PellaLor.Enterprise.Algorithms.ExtendedSMTPFiltering;

namespace PellaLor.Exchange.Plugin.v1.Client.Service.ExtendedSMTPFilteringService
{
    /// <summary>
    /// The Plugin service data.
    /// </summary>
    [Serializable()]
    public sealed class ExtendedSMTPFilteringServiceInformationProvider : PluginServiceInformationProviderBase
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ExtendedSMTPFilteringServiceInformationProvider() 
        {
        }

        /// <summary>
        /// Constructor 
        /// </summary>
        /// <param name="pluginServiceGuid">Plugin Service Id</param>
        internal ExtendedSMTPFilteringServiceInformationProvider(Guid pluginServiceGuid) : base(pluginServiceGuid)
        { 
        }
        
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="reader">Serialization reader</param>
        public ExtendedSMTPFilteringServiceInformationProvider(SerializationReader reader) : base(reader)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="info">Serialization info</param>
        /// <param name="context">Serialization context</param>
        private ExtendedSMTPFilteringServiceInformationProvider(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// Craete the default settings for this service.
        /// </summary>
        /// <returns>The default service settings.</returns>
        public override IPluginServiceSettings CreateDefaultSettings()
        {
            // Each call returns a new settings object, so a caller can change the defaults it gets
            // without affecting those handed to any other caller.
            return new ExtendedSMTPFilteringServiceSettings();
        }

        /// <summary>
        /// Get the service title.
        /// </summary>
        /// <param name="languageID">Language ID</param>
        /// <returns>Service title.</returns>
        public override string GetPluginServiceTitle(int languageID)
        {
            // The title is looked up in the shared text resource by language ID, using the Title
            // entry of IDsPluginService cast to its int value as the key.
            return ExtendedSMTPFilteringTextResource.GetText(languageID, (int)ExtendedSMTPFilteringTextResource.IDsPluginService.Title);
        }

        /// <summary>
        /// Get the service decription.
        /// </summary>        
        /// <param name="languageID">Language ID</param>
        /// <returns>Get the service decription</returns>
        public override string GetPluginServiceDescription(int languageID)
        {
            // The description comes from the same resource by the same language ID, but uses the
            // Descriptor entry rather than Title.
            return ExtendedSMTPFilteringTextResource.GetText(languageID, (int)ExtendedSMTPFilteringTextResource.IDsPluginService.Descriptor);
        }
        
    }
}
