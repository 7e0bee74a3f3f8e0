namespace PellaLor.Exchange.Administration.Resources.Text
{
	/// <summary>
	/// The names the older diagnostics page (pageHelpDiagnostics) gives the texts of
	/// <see cref="ExchangeAdministrationAdvancedTextSection"/>.
	/// </summary>
	internal enum ExchangeAdministrationAdvancedTextSectionEntries
	{
		PlatformTypeHeader = ExchangeAdministrationAdvancedTextSection.TextIDPlatformType
	}
}
