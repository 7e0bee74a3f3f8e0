/*
 * Returns the blocked-delivery action's texts by section and numeric ID, passing the matching
 * built-in entry from TEXT to TextResource.GetText. Two synthetic IDs split the administration
 * description at its first pipe into a header and a body. The default branch formats the
 * notification header and the administration description before returning them.
 */
using PellaLor.Common.Resources.Text;

namespace PellaLor.Common.Policy.PolicyAction.BlockedDelivery
{
	internal static class BlockedDeliveryPolicyActionTextResource
	{
		/// <summary>
		/// Section name passed with every lookup; the numeric IDs below are unique only within it.
		/// </summary>
		internal const string TEXT_SECTION = "CommonPolicyActionBlockedDelivery";
		internal const int TextIDModuleFullName = 0;
		internal const int TextIDModuleDescription = 1;
		internal const int TextIDNotificationEmailHeaderDescription = 2;
		internal const int TextIDNotificationEmailReasonDescription = 3;
		internal const int TextIDNotificationEmailSubject = 4;
		internal const int TextIDAdministrationDescription = 5;
		internal const int TextIDDeleteOriginalEmail = 6;

		/// <summary>
		/// int.MinValue and the next value lie far outside TEXT's indices 0 to 6, so these IDs
		/// never clash with a real entry; only the switch below handles them.
		/// </summary>
		internal const int TextIDDescriptionHeader = int.MinValue;
		internal const int TextIDDescription = TextIDDescriptionHeader + 1;

		internal static readonly string[] TEXT = new string[]
		{
		// [0] TextIDModuleFullName
		"PellaLor Blocked Delivery Sender Report Policy Action",

		// [1] TextIDModuleDescription
		"Informs the sender of blocked e-mail delivery",

		// [2] TextIDNotificationEmailHeaderDescription
		"The e-mail with the subject |SUBJECT| was blocked for one or more recipients:",

		// [3] TextIDNotificationEmailReasonDescription
		"Delivery to the following recipients: |RECIPIENTS| was blocked for the following reason: |REASON|",

		// [4] TextIDNotificationEmailSubject
		"Your e-mail was blocked",

		// [5] TextIDAdministrationDescription
		"|STRONG|Blocked Delivery Sender Report|/STRONG|This policy action will send an e-mail back to the sender with information about the recipients that were blocked and the reason for the blockage.|BR|If the checkbox is marked, then the e-mail to the recipients will be deleted immediately and further processing is stopped.",

		// [6] TextIDDeleteOriginalEmail
		"Delete original e-mail",
		};

		/// <summary>
		/// For a text "{0}Title{1}Body{2}More", the header case returns "Title" and the description
		/// case returns "Body&lt;br/&gt;&lt;br/&gt;More". If the formatted text has no pipe,
		/// IndexOf returns -1 and Substring throws. Any other ID outside 0 to 6 throws on
		/// TEXT[textID].
		/// </summary>
		internal static string GetText(int languageID, int textID)
		{
			switch (textID)
			{
				case TextIDDescriptionHeader:
					string formattedText = string.Format(
						TextResource.GetText(languageID, TEXT_SECTION, TextIDAdministrationDescription, TEXT[TextIDAdministrationDescription]),
						string.Empty,
						"|",
						"<br/><br/>");
					int index = formattedText.IndexOf('|');
					return formattedText.Substring(0, index);

				case TextIDDescription:
					string formattedText2 = string.Format(
						TextResource.GetText(languageID, TEXT_SECTION, TextIDAdministrationDescription, TEXT[TextIDAdministrationDescription]),
						string.Empty,
						"|",
						"<br/><br/>");
					int index2 = formattedText2.IndexOf('|');
					return formattedText2.Substring(index2 + 1);

				default:
					string text = TextResource.GetText(
						languageID,
						TEXT_SECTION,
						textID,
						TEXT[textID]);

					if (textID == TextIDNotificationEmailHeaderDescription)
					{
						// Replaces the {0} slot with a quoted "{0}", so the result is again a
						// format string and the caller fills its new slot.
						text = string.Format(text, "\"{0}\"");
					}

					if (textID == TextIDAdministrationDescription)
					{
						// Fills {0}, {1} and {2} with a bold start, a bold end plus line break,
						// and a paragraph break.
						text = string.Format(text, "<b>", "</b><br/>", "<br/><br/>");
					}

					return text;
			}
		}
	}
}
