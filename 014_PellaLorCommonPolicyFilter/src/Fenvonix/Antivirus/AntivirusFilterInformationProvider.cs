using System;
using System.Runtime.Serialization;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;

namespace PellaLor.Common.Policy.Filter.Fenvonix.Antivirus
{
	/// <summary>
	/// Describes the antivirus filter to the plug-in host: its default settings, its order (first
	/// of all filters) and its texts.
	/// </summary>
	[Serializable]
	public sealed class AntivirusFilterInformationProvider : MailFilterInformationProviderBase
	{
		/// <summary>
		/// Parameterless constructor for the plugin loader; direction and filter Guid stay unset.
		/// </summary>
		public AntivirusFilterInformationProvider()
		{
		}

		internal AntivirusFilterInformationProvider(MailDirectionEnum mailDirection, Guid filterGuid)
			: base(mailDirection, filterGuid)
		{
		}

		public AntivirusFilterInformationProvider(SerializationReader reader)
			: base(reader)
		{
		}

		private AntivirusFilterInformationProvider(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		public override IMailFilterSettings CreateDefaultGlobalSettings()
		{
			return new AntivirusFilterSettings();
		}

		/// <summary>
		/// The administration control of the filter's settings in a policy.
		/// </summary>
		public override Type WebGlobalSettingsAdministration
		{
			get { return typeof(PellaLor.Common.Policy.Filter.Fenvonix.Antivirus.Web.AntivirusFilterAdministration); }
		}

		/// <summary>
		/// The antivirus licence, as the filter's administration control asks for it.
		/// </summary>
		public override MailFilterLicenseTypeRequiredEnum LicenseTypeRequired
		{
			get { return MailFilterLicenseTypeRequiredEnum.AntiVirus; }
		}

		public override int DefaultFilterOrder
		{
			get { return FilterConstants.AntivirusFilterOrder; }
		}

		public override string GetMailFilterTitle(int languageID)
		{
			return FenvonixFilterTextResource.GetText(languageID, FenvonixFilterTextResource.TextIDVIRUSfighterModuleFullName);
		}

		public override string GetMailFilterDescription(int languageID)
		{
			return FenvonixFilterTextResource.GetText(languageID, FenvonixFilterTextResource.TextIDVIRUSfighterModuleDescription);
		}
	}
}
