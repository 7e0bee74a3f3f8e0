using System;
using System.Runtime.Serialization;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Plugin.v1.Client.Service;

namespace PellaLor.Common.Update
{
	/// <summary>
	/// Describes the update manager service to the plug-in manager.
	/// </summary>
	[Serializable]
	public sealed class UpdateManagerServiceInformationProvider : PluginServiceInformationProviderBase
	{
		#region constructor
		public UpdateManagerServiceInformationProvider()
			: base()
		{
		}

		internal UpdateManagerServiceInformationProvider(string pluginServiceGuid)
			: base(pluginServiceGuid)
		{
		}

		public UpdateManagerServiceInformationProvider(SerializationReader reader)
			: base(reader)
		{
		}

		private UpdateManagerServiceInformationProvider(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
		#endregion

		#region properties
		/// <summary>
		/// The update manager has no administration page of its own.
		/// </summary>
		public override bool HasAdmin
		{
			get { return false; }
		}
		#endregion

		#region methods
		public override IPluginServiceSettings CreateDefaultSettings()
		{
			return new UpdateManagerService.UpdateSettings();
		}

		public override string GetPluginServiceTitle(int languageID)
		{
			return "Update Manager Service";
		}

		public override string GetPluginServiceDescription(int languageID)
		{
			return "Checks for and installs the updates of the product and its modules";
		}
		#endregion
	}
}
