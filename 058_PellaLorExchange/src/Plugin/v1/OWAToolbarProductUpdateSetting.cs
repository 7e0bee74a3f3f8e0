using System;

using PellaLor.Common.Resources.Text;
using PellaLor.Common.Update;
using PellaLor.Enterprise.Plugin.v1.Client.Service.UpdateManager;
using PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService;

namespace PellaLor.Exchange.Plugin.v1
{
	/// <summary>
	/// The update settings of the Outlook Web Access toolbar: the module of the toolbar service, in the version its
	/// installation wrote (<see cref="ExchangeConfiguration.OWAToolbarVersion"/>), installed from its MSI package as the
	/// product is.
	/// </summary>
	[Serializable]
	public sealed class OWAToolbarProductUpdateSetting : ProductUpdateSetting
	{
		private const string TEXT_SECTION = "ExchangeOWAToolbarProductUpdateSetting";

		/// <summary>The module's name and description, in English.</summary>
		private static readonly string[] TEXT = new string[] {
			/* 0 */ "Outlook Web Access (OWA) Toolbar",
			/* 1 */ "The toolbar of Outlook Web Access."
		};

		public override ProductUpdateTypeEnum UpdateType
		{
			get { return ProductUpdateTypeEnum.WinMSI; }
		}

		public override Guid ModuleGUID
		{
			get { return ToolbarServiceConstants.MODULE_GUID; }
		}

		public override long ProductVersionNumber
		{
			get { return ExchangeConfiguration.OWAToolbarVersion; }
		}

		public override ProductUpdateEngine CreateProductUpdateEngine()
		{
			return new EnterpriseProductUpdateEngine();
		}

		public override string GetModuleFullName(int languageID)
		{
			return TextResource.GetText(languageID, TEXT_SECTION, 0, TEXT[0]);
		}

		public override string GetModuleDescription(int languageID)
		{
			return TextResource.GetText(languageID, TEXT_SECTION, 1, TEXT[1]);
		}
	}
}
