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
			// The indexer sets each key, replacing any earlier value rather than adding a second
			// one.
			i18["monday"] = CommonPhrases.GetText(languageID, 39);
			i18["tuesday"] = CommonPhrases.GetText(languageID, 40);
			i18["wednesday"] = CommonPhrases.GetText(languageID, 41);
			i18["thursday"] = CommonPhrases.GetText(languageID, 42);
			i18["friday"] = CommonPhrases.GetText(languageID, 43);
			i18["saturday"] = CommonPhrases.GetText(languageID, 44);
			i18["sunday"] = CommonPhrases.GetText(languageID, 45);
		}
	}
}
