/*
 * Supplies the localized strings for the mailbox search control. Integer IDs index an English
 * fallback array, and GetText asks TextResource for the text under one fixed section name, passing
 * the English entry as the default.
 */
using PellaLor.Common;
using PellaLor.Common.Resources.Text;

namespace PellaLor.SMTP.Administration.Resources.Text
{
	public static class MailboxSearchControlTextResource
	{
		private const string TEXT_SECTION = "SMTPMailboxSearchCtrl";

		internal const int TextIDChooseMailbox = 0;
		internal const int TextIDUsername = 1;
		internal const int TextIDFullName = 2;
		internal const int TextIDEmailAddress = 3;
		internal const int TextIDSearchForAMailbox = 4;
		// the names the search control gives its title, its choose button and the e-mail address field
		internal const int TextIDSearchMailbox = TextIDSearchForAMailbox;
		internal const int TextIDAddMailbox = TextIDChooseMailbox;
		internal const int TextIDEmailAddresses = TextIDEmailAddress;

		private static readonly string[] TEXT = {
			#region English

				"Choose mailbox",
				"Username",
				"Full name",
				"E-mail address",
				"Search for a mailbox"

			#endregion
		};

		/// <summary>
		/// textID must be 0 to 4. The English array is indexed before the lookup, so any other ID
		/// throws IndexOutOfRangeException even when a translation would exist.
		/// </summary>
		internal static string GetText(int languageID, int textID)
		{
			return TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);
		}
	}
}
