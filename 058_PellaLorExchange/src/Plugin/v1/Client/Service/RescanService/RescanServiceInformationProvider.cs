using System;
using System.Runtime.Serialization;

using PellaLor.Common;
using PellaLor.Common.Resources;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Plugin.v1.Client.Service;

namespace PellaLor.Exchange.Plugin.v1.Client.Service.RescanService
{
	#region RescanServiceInformationProvider
	/// <summary>
	/// This class is used to create objects that contains the needed information
	/// to manage the service within configuration.
	/// </summary>
	[Serializable]
	public sealed class RescanServiceInformationProvider : PluginServiceInformationProviderBase
	{
		#region RescanServiceInformationProvider() constructor
		/// <summary>
		/// Initializes a new instance of the <see cref="RescanServiceInformationProvider"/>.
		/// </summary>
		public RescanServiceInformationProvider()
		{
		} // RescanServiceInformationProvider() constructor
		#endregion

		#region RescanServiceInformationProvider(string pluginServiceGuid) constructor
		/// <summary>
		/// Initializes a new instance of <see cref="RescanServiceInformationProvider"/>.
		/// </summary>
		///
		/// <param name="pluginServiceGuid">identifies the plugin service option</param>
		internal RescanServiceInformationProvider(string pluginServiceGuid) : base(pluginServiceGuid)
		{
		} // RescanServiceInformationProvider(string pluginServiceGuid) constructor
		#endregion

		#region RescanServiceInformationProvider(SerializationReader reader) constructor
		/// <summary>
		/// Initializes a new instance of <see cref="RescanServiceInformationProvider"/>.
		/// </summary>
		///
		/// <param name="reader"><see cref="SerializationReader"/> that contains the data.</param>
		public RescanServiceInformationProvider(SerializationReader reader) : base(reader)
		{
		} // RescanServiceInformationProvider(SerializationReader reader) constructor
		#endregion

		#region RescanServiceInformationProvider(SerializationInfo info, StreamingContext context) constructor
		/// <summary>
		/// Initializes a new instance of the <see cref="RescanServiceInformationProvider"/> class.
		/// </summary>
		///
		/// <param name="info">
		/// <see cref="SerializationInfo"/> that contains the data.
		/// </param>
		///
		/// <param name="context"><see cref="StreamingContext"/> for serialization.</param>
		private RescanServiceInformationProvider(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		} // RescanServiceInformationProvider(SerializationInfo info, StreamingContext context) constructor
		#endregion

		#region CreateDefaultSettings() method
		/// <summary>
		/// Implements <see cref="ICommonPluginServiceInformationProvider.CreateDefaultSettings"/>.
		/// </summary>
		///
		/// <returns>a <see cref="RescanServiceSettings"/>.</returns>
		public override IPluginServiceSettings CreateDefaultSettings()
		{
			// A new settings object is built on every call, so each caller gets its own instance
			// and changes made to one never carry into another. The declared return type is the
			// interface, but the object returned is always a RescanServiceSettings.
			return new RescanServiceSettings();
		} // CreateDefaultSettings() method
		#endregion

		#region GetPluginServiceTitle(int languageID) method
		/// <summary>
		/// Implements <see cref="ICommonPluginServiceInformationProvider.GetPluginServiceTitle"/>.
		/// </summary>
		///
		/// <param name="languageID">Language id that must be used.</param>
		///
		/// <returns>This plugin service's title.</returns>
		public override string GetPluginServiceTitle(int languageID)
		{
			// The title id comes from the RescanService group of TextResources and is cast to int
			// because GetText takes the text id as an int. An id from another service's group
			// would fetch that service's text instead.
			return RescanServiceTextResource.GetText(languageID, (int) TextResources.RescanService.Title);
		} // GetPluginServiceTitle(int languageID) method
		#endregion

		#region GetPluginServiceDescription(int languageID) method
		/// <summary>
		/// Implements <see cref="ICommonPluginServiceInformationProvider.GetPluginServiceDescription"/>.
		/// </summary>
		///
		/// <param name="languageID">Language id that must be used.</param>
		///
		/// <returns>This plugin service's description.</returns>
		public override string GetPluginServiceDescription(int languageID)
		{
			// This is the same lookup as the title with the Description id. Title and description
			// are therefore read from the same resource class for the same languageID, so they
			// stay in one language.
			return RescanServiceTextResource.GetText(languageID, (int) TextResources.RescanService.Description);
		} // GetPluginServiceDescription(int languageID) method
		#endregion
	} // RescanServiceInformationProvider class
	#endregion
} // PellaLor.Exchange.Plugin.v1.Client.Service.RescanService namespace
