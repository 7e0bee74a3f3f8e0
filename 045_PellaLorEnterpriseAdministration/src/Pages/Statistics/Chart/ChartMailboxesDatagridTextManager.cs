/*
 * Adds seven localized column captions for the mailbox chart grid to a collection the caller
 * supplies, each under a fixed key, using the statistics text resource for the given language.
 */
namespace PellaLor.Enterprise.Administration.Pages.Statistics.Chart {
    using System;
    using System.Collections.Specialized;
	using PellaLor.Enterprise.Resources.Text;

	/// <summary>
	/// Adds the column captions for the mailbox chart data grid. The "NonSpam" key is filled with
	/// the non-spam text (TextIDWord_PleaseNote names TextIDNonSpam).
	/// </summary>
	public static class ChartMailboxesDatagridTextManager {
		/// <summary>
		/// NameValueCollection.Add appends rather than replaces. Calling this twice on the same
		/// collection, or on one that already holds any of these keys, leaves comma-joined values
		/// such as "Blocked,Blocked" under that key.
		/// </summary>
		public static void AddCustomI18(NameValueCollection i18, Int32 languageID) {
			i18.Add("Processed", StatisticsTextResource.GetText(languageID, StatisticsTextResource.TextIDWord_Processed));
			i18.Add("Blocked", StatisticsTextResource.GetText(languageID, StatisticsTextResource.TextIDWord_Blocked));
            i18.Add("Ignored", StatisticsTextResource.GetText(languageID, StatisticsTextResource.TextIDWord_Ignored));
            i18.Add("Ratio", StatisticsTextResource.GetText(languageID, StatisticsTextResource.TextIDWord_Ratio));
            i18.Add("TimeSaved", StatisticsTextResource.GetText(languageID, StatisticsTextResource.TextIDCaption_TimeSaved));
            i18.Add("MoneySaved", StatisticsTextResource.GetText(languageID, StatisticsTextResource.TextIDCaption_MoneySaved));
            i18.Add("NonSpam", StatisticsTextResource.GetText(languageID, StatisticsTextResource.TextIDWord_PleaseNote));
		}
	}
}
