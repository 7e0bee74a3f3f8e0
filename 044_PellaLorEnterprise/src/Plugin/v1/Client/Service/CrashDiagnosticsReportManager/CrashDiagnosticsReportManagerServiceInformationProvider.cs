using System;
using System.Runtime.Serialization;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Plugin.v1.Client.Service;
using ExceptionLevelEnum = PellaLor.Common.Diagnostics.ExceptionLevelEnum;
using PellaLor.Common.Data;

namespace PellaLor.Enterprise.Plugin.v1.Client.Service.CrashDiagnosticsReportManager
{
    /// <summary>
    /// Represents the crash diagnostics report manager service information provider.
    /// </summary>
    [Serializable]
    public sealed class CrashDiagnosticsReportManagerServiceInformationProvider : PluginServiceInformationProviderBase
	{
        /// <summary>
        /// Parameterless constructor, kept alongside the serialization constructors below.
        /// </summary>
        public CrashDiagnosticsReportManagerServiceInformationProvider() { }
        
		/// <summary>
		/// Internal constructor that binds the provider to the service's module GUID.
		/// </summary>
		internal CrashDiagnosticsReportManagerServiceInformationProvider(String pluginServiceGuid) : base(pluginServiceGuid) { }
		
        /// <summary>
        /// Rebuilds the provider from a SerializationReader by handing it to the base class.
        /// </summary>
        public CrashDiagnosticsReportManagerServiceInformationProvider(SerializationReader reader) : base(reader)
        {
        }

        /// <summary>
        /// Runtime serialization constructor, required for a [Serializable] type that carries
        /// custom state.
        /// </summary>
        private CrashDiagnosticsReportManagerServiceInformationProvider(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
        
        
        /// <summary>
        /// Gets a value indicating whether a plugin has administration capabilities.
        /// </summary>
		public override Boolean HasAdmin
		{
			get
			{
				return false;
			}
		}
		
		/// <summary>
        /// Creates a plugin service settings object having default values.
        /// </summary>
        /// <returns>A plugin service settings object having default values.</returns>
        public override IPluginServiceSettings CreateDefaultSettings()
        {
        	// Returns the same empty settings as the service itself, with no processed folders.
        	return new CrashDiagnosticsReportManagerServiceSettings();
        }
        
        /// <summary>
        /// Gets the title for a plugin.
        /// </summary>
        /// <param name="languageID">The language to be used for the operation.</param>
        public override String GetPluginServiceTitle(Int32 languageID)
        {
        	return "Crash Diagnostics Report Manager Service";
        }
        
        /// <summary>
        /// Gets the description for a plugin.
        /// </summary>
        /// <param name="languageID">The language to be used for the operation.</param>
        public override String GetPluginServiceDescription(Int32 languageID)
        {
        	return "Reports possible crashes to PellaLor";
        }
	}
}
