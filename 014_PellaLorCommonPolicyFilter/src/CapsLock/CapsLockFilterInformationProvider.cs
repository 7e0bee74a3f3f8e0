using System;
using System.Runtime.Serialization;

using sw_common=PellaLor.Common;
using sw_common_resources_text=PellaLor.Common.Resources.Text;
using sw_common_io_serialization=PellaLor.Common.IO.Serialization;
using sw_common_plugin=PellaLor.Common.Plugin.v1;
using sw_common_plugin_client_filter=PellaLor.Common.Plugin.v1.Client.Filter;

namespace PellaLor.Common.Policy.Filter.CapsLock
{
	/// <summary>
	/// Describes the Caps Lock filter to the plug-in host: its default settings, its order and its
	/// texts.
	/// </summary>
	[Serializable]
	public sealed class CapsLockFilterInformationProvider : sw_common_plugin_client_filter.MailFilterInformationProviderBase
	{
		#region Constructor

		/// <summary>
		/// A parameterless constructor that leaves the direction and the Guid to the base class.
		/// </summary>
		public CapsLockFilterInformationProvider()
		{ }

		/// <summary>
		/// Creates a new instance of the CapsLockFilterInformationProvider class.
		/// </summary>
		/// <param name="mailDirection">The Mail Direction.</param>
		/// <param name="filterGuid">The filter Guid.</param>
		internal CapsLockFilterInformationProvider(sw_common_plugin.MailDirectionEnum mailDirection, Guid filterGuid)
			: base(mailDirection, filterGuid)
		{ }

		/// <summary>
		/// Restores the provider from a SerializationReader; the base class reads the stored
		/// fields.
		/// </summary>
		public CapsLockFilterInformationProvider(sw_common_io_serialization.SerializationReader reader) : base(reader)
		{ }

		/// <summary>
		/// Used by runtime serialization, which the Serializable attribute requires.
		/// </summary>
		private CapsLockFilterInformationProvider(SerializationInfo info, StreamingContext context) : base(info, context)
		{ }
		#endregion

		#region MailFilterInformationProviderBase Overrides

		/// <summary>
		/// Every call returns a fresh instance with 5 words and 40 percent.
		/// </summary>
		public override sw_common_plugin_client_filter.IMailFilterSettings CreateDefaultGlobalSettings()
		{ return new CapsLockFilterSettings(); }

		/// <summary>
		/// The administration control of the filter's settings in a policy.
		/// </summary>
		public override Type WebGlobalSettingsAdministration
		{
			get { return typeof(PellaLor.Common.Policy.Filter.CapsLock.Web.CapsLockFilterAdministration); }
		}

		public override int DefaultFilterOrder
		{
			// The position this filter takes in the filter order unless it is configured
			// otherwise.
			get { return(2100); }
		}

		/// <summary>
		/// Returns the title of the mail filter.
		/// </summary>
		/// <param name="languageID">The LanguageID of the returned text.</param>
		/// <returns>The title of the mail filter.</returns>
		public override string GetMailFilterTitle(int languageID)
		{ return(CapsLockFilterTextResource.GetText(languageID, CapsLockFilterTextResource.TextIDModuleFullName)); }
		
		/// <summary>
		/// Returns the description of the mail filter.
		/// </summary>
		/// <param name="languageID">The LanguageID of the returned text.</param>
		/// <returns>The description of the mail filter.</returns>
		public override string GetMailFilterDescription(int languageID)
		{ return(CapsLockFilterTextResource.GetText(languageID, CapsLockFilterTextResource.TextIDModuleDescription)); }
		
		#endregion
	}
}
