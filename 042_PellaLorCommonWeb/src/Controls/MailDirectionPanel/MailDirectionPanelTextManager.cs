using System;
using System.Collections.Specialized;
using PellaLor.Common.Resources.Text;

namespace PellaLor.Common.Web.Controls.MailDirectionPanel {
	public static class MailDirectionPanelTextManager {
		/// <summary>
		/// Adds the custom i18.
		/// </summary>
		/// <param name="i18">The i18.</param>
		/// <param name="languageID">The language ID.</param>
		public static void AddCustomI18(NameValueCollection i18, Int32 languageID) {
			// Entry 201 holds several texts; their order is inbound, outbound, internal and must
			// stay in line with these keys.
			i18.Add("InboundEmails", CommonPhrases.GetMultipleEntryText(languageID, 201)[0]);
			i18.Add("OutboundEmails", CommonPhrases.GetMultipleEntryText(languageID, 201)[1]);
			i18.Add("InternalEmails", CommonPhrases.GetMultipleEntryText(languageID, 201)[2]);
		}
	}
}
