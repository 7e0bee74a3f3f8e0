using System;
using System.Runtime.Serialization;
using PellaLor.Common.Data;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;

namespace PellaLor.Common.Policy.Filter.SPF
{
	/// <summary>
	/// Provides information about the sender policy framework filter.
	/// </summary>
	[Serializable]
	public sealed class SenderPolicyFrameworkFilterInformationProvider : MailFilterInformationProviderBase
	{
		#region SERIALIZATION

		/// <summary>
		/// The parameterless, reader and SerializationInfo constructors let the provider be rebuilt
		/// from stored data; the internal one binds it to a mail direction and filter GUID.
		/// </summary>
		public SenderPolicyFrameworkFilterInformationProvider() {}
		internal SenderPolicyFrameworkFilterInformationProvider(MailDirectionEnum mailDirection, Guid filterGuid) : base(mailDirection, filterGuid) {}
		public SenderPolicyFrameworkFilterInformationProvider(SerializationReader reader) : base(reader) {}
		private SenderPolicyFrameworkFilterInformationProvider(SerializationInfo info, StreamingContext context) : base(info, context) {}

		#endregion SERIALIZATION

		/// <summary>
		/// The administration control of the filter's settings in a policy.
		/// </summary>
		public override Type WebGlobalSettingsAdministration
		{
			get { return typeof(PellaLor.Common.Policy.Filter.SPF.Web.SenderPolicyFrameworkFilterAdministration); }
		}

		/// <summary>
		/// Gets the default filter order.
		/// </summary>
		public override int DefaultFilterOrder
		{
			get
			{
				// Default position among the filters.
				return 500;
			}
		}

		/// <summary>
		/// Creates default global settings.
		/// </summary>
		/// <returns>default global settings</returns>
		public override IMailFilterSettings CreateDefaultGlobalSettings()
		{
			// Global defaults are an empty settings object, since the filter takes no parameters.
			return new SenderPolicyFrameworkFilterSettings();
		}

		/// <summary>
		/// Retrieves filter title for gui visualization.
		/// </summary>
		/// <param name="languageID">language ID</param>
		/// <returns>Mail filter title</returns>
		public override string GetMailFilterTitle(int languageID)
		{
			// The title carries the partner brand, filled in by the text resource.
			return SenderPolicyFrameworkFilterTextResource.GetText(languageID, SenderPolicyFrameworkFilterTextResource.TextIDModuleFullName);
		}

		/// <summary>
		/// Retrieves filter description for gui visualization.
		/// </summary>
		/// <param name="languageID">language ID</param>
		/// <returns>Mail filter description</returns>
		public override string GetMailFilterDescription(int languageID)
		{
			return SenderPolicyFrameworkFilterTextResource.GetText(languageID, SenderPolicyFrameworkFilterTextResource.TextIDModuleDescription);
		}
	}
}
