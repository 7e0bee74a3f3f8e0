namespace PellaLor.Exchange.Administration.Resources.Text
{
	/// <summary>
	/// The names the older diagnostics page (pageHelpDiagnostics) gives the texts of
	/// <see cref="ExchangeHelpDiagnosticsTextResources"/> it reads as lists.
	/// </summary>
	internal enum ExchangeHelpDiagnosticsMultipleTextEntries
	{
		ExchangeVersionInfoHeaders = ExchangeHelpDiagnosticsTextResources.TextIDExchangeVersionInfoHeaders
	}
}
