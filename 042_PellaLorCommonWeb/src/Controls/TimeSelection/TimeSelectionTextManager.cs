/*
 * Sets the seven weekday keys, monday through sunday, in a text collection to the localized day
 * names for the given language.
 */
using System;
using System.Collections.Specialized;
using PellaLor.Common.Resources.Text;

namespace PellaLor.Common.Web.Controls.TimeSelection {
	public static class TimeSelectionTextManager {
		/// <summary>
		/// Adds the custom i18.
		/// </summary>
		/// <param name="i18">The i18.</param>
		/// <param name="languageID">The language ID.</param>
		public static void AddCustomI18(NameValueCollection i18, Int32 languageID) {
			// The indexer replaces an existing value instead of appending to it, so repeated calls
			// still leave one entry per day.
			i18["monday"] = CommonPhrases.GetText(languageID, CommonPhrases.MON);
			i18["tuesday"] = CommonPhrases.GetText(languageID, CommonPhrases.TUE);
			i18["wednesday"] = CommonPhrases.GetText(languageID, CommonPhrases.WED);
			i18["thursday"] = CommonPhrases.GetText(languageID, CommonPhrases.THU);
			i18["friday"] = CommonPhrases.GetText(languageID, CommonPhrases.FRI);
			i18["saturday"] = CommonPhrases.GetText(languageID, CommonPhrases.SAT);
			i18["sunday"] = CommonPhrases.GetText(languageID, CommonPhrases.SUN);
		}
	}
}
