using System;

using PellaLor.Common.Resources.Text;

namespace PellaLor.MailGateway.Resources.Text
{
	internal static class MailGatewayUserDirectoryTextResource
	{
		#region Variables
		/// <summary>
		/// Section name used to look up translations in TextResource.
		/// </summary>
		private const string TEXT_SECTION = "SMTPUserDirectoryTextResource";


		/// <summary>
		/// Each ID is the index of its fallback text in TEXT, so IDs and array order must stay in
		/// step.
		/// </summary>
		internal const int TextIDDatabaseDirectoryModuleDescription = 0;
		internal const int TextIDDatabaseDirectoryModuleFullName = 1;
		internal const int TextIDActiveDirectoryModuleDescription = 2;
		internal const int TextIDActiveDirectoryModuleFullName = 3;
		internal const int TextIDLoginInformation = 4;
		internal const int TextIDLoginName = 5;
		internal const int TextIDLoginPassword = 6;
		internal const int TextIDClickHereToResetYourPasswordAndEnterTheDetailsAbove = 7;
		// the texts of the mail that the database directory sends when it resets a user's password: its body (the
		// link to set a password of one's own between {0} and {1}) and its subject
		internal const int NEW_PASSWORD_HAVE_BEEN_ASSIGNED = 8;
		internal const int PASSWORD_HAS_BEEN_RESET = 9;

		private static readonly String[] TEXT = {
			"Manually user managed database directory of mailboxes.",
			"Database directory",
			"Retrieves mailbox information automatically from Active Directory",
			"Active Directory",
			"Login information",
			"Login name",
			"Login password",
			"|LINK|Click here to reset your password|/LINK| and enter the details above",
			"A new password has been assigned to your login. {0}Click here{1} to choose a password of your own.",
			"Your password has been reset"
		};

		#endregion


		#region Public Static Methods
		/// <summary>
		/// TEXT[textID] is evaluated before the lookup, so an ID outside 0 to 7 throws
		/// IndexOutOfRangeException even if a translation exists.
		/// </summary>
		internal static String GetText(Int32 languageID, Int32 textID)
		{
			return TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);
		}

		#endregion
	}
}
