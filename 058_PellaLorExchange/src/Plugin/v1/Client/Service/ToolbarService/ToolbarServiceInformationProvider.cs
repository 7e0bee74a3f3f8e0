using System;
using System.Runtime.Serialization;

using PellaLor.Common;
using PellaLor.Common.Resources;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Plugin.v1.Client.Service;

namespace PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService
{
	#region ToolbarServiceInformationProvider
	/// <summary>
	/// This class is used to create objects that contains the needed information
	/// to manage the service within configuration.
	/// </summary>
	[Serializable]
	public sealed class ToolbarServiceInformationProvider : PluginServiceInformationProviderBase
	{
		#region ToolbarServiceInformationProvider() constructor
		/// <summary>
		/// Initializes a new instance of the <see cref="ToolbarServiceInformationProvider"/>.
		/// </summary>
		public ToolbarServiceInformationProvider()
		{
		} // ToolbarServiceInformationProvider() constructor
		#endregion

		#region ToolbarServiceInformationProvider(Guid pluginServiceGuid) constructor
		/// <summary>
		/// Initializes a new instance of <see cref="ToolbarServiceInformationProvider"/>.
		/// </summary>
		///
		/// <param name="pluginServiceGuid">identifies the plugin service option</param>
		internal ToolbarServiceInformationProvider(Guid pluginServiceGuid) : base(pluginServiceGuid)
		{
		} // ToolbarServiceInformationProvider(Guid pluginServiceGuid) constructor
		#endregion

		#region ToolbarServiceInformationProvider(SerializationReader reader) constructor
		/// <summary>
		/// Initializes a new instance of <see cref="ToolbarServiceInformationProvider"/>.
		/// </summary>
		///
		/// <param name="reader"><see cref="SerializationReader"/> that contains the data.</param>
		public ToolbarServiceInformationProvider(SerializationReader reader) : base(reader)
		{
		} // ToolbarServiceInformationProvider(SerializationReader reader) constructor
		#endregion

		#region ToolbarServiceInformationProvider(SerializationInfo info, StreamingContext context) constructor
		/// <summary>
		/// Initializes a new instance of the <see cref="ToolbarServiceInformationProvider"/> class.
		/// </summary>
		///
		/// <param name="info">
		/// <see cref="SerializationInfo"/> that contains the data.
		/// </param>
		///
		/// <param name="context"><see cref="StreamingContext"/> for serialization.</param>
		private ToolbarServiceInformationProvider(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		} // ToolbarServiceInformationProvider(SerializationInfo info, StreamingContext context) constructor
		#endregion

		#region CreateDefaultSettings() method
		/// <summary>
		/// Implements <see cref="ICommonPluginServiceInformationProvider.CreateDefaultSettings"/>.
		/// </summary>
		///
		/// <returns>
		/// a <see cref="ToolbarServiceSettings"/>.
		/// </returns>
		public override IPluginServiceSettings CreateDefaultSettings()
		{
			// Each call returns a fresh ToolbarServiceSettings built by its parameterless
			// constructor, so no state of this provider goes into it. Defaults handed to one
			// caller are never shared with another, and callers see the object only through
			// IPluginServiceSettings.
			return new ToolbarServiceSettings();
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
			// The text id is taken from the ToolbarService group of TextResources and passed as an
			// int, the type GetText expects. ToolbarServiceTextResource and this group should stay
			// paired so the id matches the resource class that reads it.
			return ToolbarServiceTextResource.GetText(languageID, (int) TextResources.ToolbarService.Title);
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
			// The description uses the same resource class and languageID as the title and differs
			// only in the Description id. Both strings shown in configuration therefore come from
			// one language.
			return ToolbarServiceTextResource.GetText(languageID, (int) TextResources.ToolbarService.Description);
		} // GetPluginServiceDescription(int languageID) method
		#endregion
	} // ToolbarServiceInformationProvider class
	#endregion
} // PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService namespace
