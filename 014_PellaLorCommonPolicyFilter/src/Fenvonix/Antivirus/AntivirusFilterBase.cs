/*
 * Shared base for the three direction-specific antivirus filters. It fixes the filter type to the
 * combined Antivirus and Spyware flags and supplies the plugin group GUID and the localized module
 * names. It also exposes the information provider that each sealed subclass passes in.
 */
using System;
using PellaLor.Common.Plugin.v1.Client;
using PellaLor.Common.Plugin.v1.Client.Filter;

namespace PellaLor.Common.Policy.Filter.Fenvonix.Antivirus
{
	public abstract class AntivirusFilterBase : FenvonixFilter
	{
		private static readonly Guid POLICY_PLUGIN_GROUP_GUID	= new Guid(@"{1740DC3A-722C-4445-84F9-C28AF6E934B0}");
		private readonly AntivirusFilterInformationProvider _informationProvider;

		protected AntivirusFilterBase(MailFilterInformationProviderBase informationProvider)
			: base(FenvonixFilterTypeEnum.Antivirus | FenvonixFilterTypeEnum.Spyware)
		{
			// The `as` cast yields null for a provider of any other type, and InformationProvider
			// then returns null.
			_informationProvider = informationProvider as AntivirusFilterInformationProvider;
		}

		public override Guid PolicyPluginGroupGuid
		{
			get
			{
				return POLICY_PLUGIN_GROUP_GUID;
			}
		}

		public override String GetModuleDescription(Int32 languageID)
		{
			return FenvonixFilterTextResource.GetText(languageID, FenvonixFilterTextResource.TextIDVIRUSfighterModuleDescription);
		}

		public override String GetModuleFullName(Int32 languageID)
		{
			return FenvonixFilterTextResource.GetText(languageID, FenvonixFilterTextResource.TextIDVIRUSfighterModuleFullName);
		}

		public override MailFilterInformationProviderBase InformationProvider
		{
			get
			{
				return _informationProvider;
			}
		}
	}
}
