namespace PellaLor.Exchange.Administration.Resources.Text
{
	/// <summary>
	/// The texts of <see cref="ExchangeHelpDiagnosticsTextResources"/> under the names the site's system notifications give them.
	/// </summary>
	internal static class ExchangeHelpDiagnosticsTextResourcesLabels
	{
		/// <summary>The notice that an update of the Exchange installation exists.</summary>
		internal const int EXCHANGE_UPDATE_AVAILABLE = ExchangeHelpDiagnosticsTextResources.TextIDMicrosoftExchangeVersionUpdateInfo;
	}
}
