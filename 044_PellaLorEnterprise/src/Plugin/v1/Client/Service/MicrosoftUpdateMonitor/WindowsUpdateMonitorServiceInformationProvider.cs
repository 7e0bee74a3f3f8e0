using System;
using System.Runtime.Serialization;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Plugin.v1.Client.Service;

namespace PellaLor.Enterprise.Plugin.v1.Client.Service.MicrosoftUpdateMonitor
{
	/// <summary>
	/// Represents the Microsoft Update monitor service information provider.
	/// </summary>
	[Serializable]
	public sealed class WindowsUpdateMonitorServiceInformationProvider : PluginServiceInformationProviderBase
	{
		public WindowsUpdateMonitorServiceInformationProvider() { }

		internal WindowsUpdateMonitorServiceInformationProvider(String pluginServiceGuid) : base(pluginServiceGuid) { }

		public WindowsUpdateMonitorServiceInformationProvider(SerializationReader reader) : base(reader)
		{
		}

		private WindowsUpdateMonitorServiceInformationProvider(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		public override IPluginServiceSettings CreateDefaultSettings()
		{
			return new WindowsUpdateMonitorServiceSettings();
		}

		public override String GetPluginServiceTitle(Int32 languageID)
		{
			return WindowsUpdateMonitorServiceTextResource.GetText(languageID, WindowsUpdateMonitorServiceTextResource.TextIDWindowsUpdate);
		}

		public override String GetPluginServiceDescription(Int32 languageID)
		{
			return WindowsUpdateMonitorServiceTextResource.GetText(languageID, WindowsUpdateMonitorServiceTextResource.TextIDDiagnosticsHeader);
		}

		/// <summary>
		/// The service's administration control.
		/// </summary>
		public override System.Type WebAdministration
		{
			get { return typeof(Web.WindowsUpdateMonitorServiceAdministration); }
		}
	}
}
