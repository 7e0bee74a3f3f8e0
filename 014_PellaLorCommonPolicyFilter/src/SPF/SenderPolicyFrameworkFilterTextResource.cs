/*
 * Looks up the sender policy framework filter's localized texts by ID in one text section, passing
 * the matching built-in English string with each lookup. Two of the texts are then formatted
 * further, the second reusing the first.
 */
using System;
using PellaLor.Common.Resources.Text;

namespace PellaLor.Common.Policy.Filter.SPF
{
	internal static class SenderPolicyFrameworkFilterTextResource
	{
		private const string TEXT_SECTION = "CommonMailFilterSenderPolicyFrameworkFilter";

		#region TEXTS

		/// <summary>
		/// Indexed by the TextID constants below; each entry goes to TextResource.GetText along
		/// with its ID.
		/// </summary>
		static readonly string[] TEXT = new string[] { "|PARTNERNAME| Sender Policy Framework Filter", "Filters e-mails based on Sender Policy Framework records.", "|MODULEFULLNAME| filters e-mails based upon the senders |LINK|SPF record|/LINK| if present.|BR|To prevent forging of senders, domain owners can define a so-called SPF record. If such a SPF record has been configured for a given domain, |MODULENAME| will check if the e-mail originates from a trusted mail server.|BR|No parameters are available for this filter." };
		internal const int TextIDModuleFullName = 0;
		internal const int TextIDModuleDescription = 1;
		internal const int TextIDAboutDescription = 2;

		/// <summary>
		/// The names the filter's administration control gives the texts above.
		/// </summary>
		internal enum Keys
		{
			ModuleFullName = TextIDModuleFullName,
			ModuleDescription = TextIDModuleDescription,
			AboutDescriptionText2 = TextIDAboutDescription
		}

		#endregion TEXTS

		internal static string GetText(int languageID, int textID)
		{
			// textID must be 0 to 2; any other value throws IndexOutOfRangeException when TEXT is
			// indexed, before the lookup runs.
			string txt = TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);
			if (textID == TextIDModuleFullName)
			{
				// Formats partner phrase 0 for the configured partner into the full name.
				txt = String.Format(txt, CommonPartnerPhrases.GetText(Configuration.PartnerID, languageID, 0));
			}
			else if (textID == TextIDAboutDescription)
			{
				// The recursion is one level deep, because the full-name branch never calls
				// GetText again.
				string moduleFullName = GetText(languageID, TextIDModuleFullName);
				// Builds HTML from a bold full name, two line breaks, then the text formatted with
				// arguments 0 and 4 as the full name, 1 and 2 as link open and close tags, and 3
				// and 5 as paragraph breaks.
				txt = String.Format("<b>{0}</b><br/><br/>{1}", moduleFullName, String.Format(txt, moduleFullName, "<a href=\"http://en.wikipedia.org/wiki/Sender_Policy_Framework\" target=\"_blank\">", "</a>", "<br/><br/>", moduleFullName, "<br/><br/>"));
			}
			return txt;
		}
	}
}
