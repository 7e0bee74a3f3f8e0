/*
 * Supplies the localized strings for the virtual mailbox administration pages. Callers pass a
 * TextID constant, or one of its aliases, to GetText, which looks the string up in the
 * "SMTPMailboxes" section for the given language and supplies the matching TEXT entry as the
 * default. Everything is static or const.
 */
using PellaLor.Common.Resources.Text;
using PellaLor.SMTP.Resources.Text;

namespace PellaLor.SMTP.Administration.Resources.Text
{
	/// <summary>
	/// Static text resources for the Administration pages containing virtual mailbox administration.
	/// </summary>
	internal sealed class MailboxesTextResources : ISMTPTextSection
	{
		/// <summary>
		/// The private constructor keeps the class from being instantiated, so its members are
		/// reached only through the type.
		/// </summary>
		private MailboxesTextResources()
		{
		}

		internal const string TEXT_SECTION = "SMTPMailboxes";
		/// <summary>
		/// Each TextID is an index into TEXT, so the IDs and the array order must stay in step, and
		/// a new string needs both a new ID and a new entry at that index.
		/// </summary>
		internal const int TextIDConfiguration = 0;
		internal const int TextIDMailboxes = 1;
		internal const int TextIDDomains = 2;
		internal const int TextIDCreateNewMailbox = 3;
		internal const int TextIDCheckAll = 4;
		internal const int TextIDUncheckAll = 5;
		internal const int TextIDCreateNewDomain = 6;
		internal const int TextIDPageTitle = 7;
		internal const int TextIDPageDescription = 8;
		internal const int TextIDUsergroups = 9;
		internal const int TextIDCreateNewUsergroup = 10;
		internal const int TextIDMergeMultipleMailboxes = 11;
		internal const int TextIDRefresh = 12;
		internal const int TextIDImportMailboxes = 13;
		internal const int TextIDDeleteMailboxes = 14;
		// the names the mailboxes page gives them: its title and description, its tabs (domains, import), its buttons
		// and the section its title names
		internal const int MAILBOXES_TITLE = TextIDPageTitle;
		internal const int MAILBOXES_DESCRIPTION = TextIDPageDescription;
		/// <summary>
		/// Aliases share their TextID's index, so MAILBOXES_TAB_DOMAINS (2) returns the same string
		/// as TextIDDomains, "Domains".
		/// </summary>
		internal const int MAILBOXES_TAB_DOMAINS = TextIDDomains;
		internal const int MAILBOXES_TAB_IMPORT = TextIDImportMailboxes;
		internal const int CREATE_NEW = TextIDCreateNewMailbox;
		internal const int CREATE_NEW_DOMAIN = TextIDCreateNewDomain;
		internal const int CREATE_NEW_USERGROUP = TextIDCreateNewUsergroup;
		internal const int REFRESH = TextIDRefresh;
		internal const int CHECK_ALL = TextIDCheckAll;
		internal const int UNCHECK_ALL = TextIDUncheckAll;
		internal const int SECURITY = TextIDConfiguration;


		internal readonly static string[] TEXT =
		{
			"Configuration",
			"Mailboxes",
			"Domains",
			"Create new mailbox",
			"Check all",
			"Uncheck all",
			"Create new domain",
			"Mailboxes",
			"Create new mailboxes or configure existing mailboxes",
			"Usergroups",
			"Create new usergroup",
			"Merge mailboxes",
			"Refresh",
			"Import mailboxes",
			"Delete mailboxes"
		};

		internal static string GetText(int languageID, int textID)
		{
			// A textID outside 0–14 throws IndexOutOfRangeException while TEXT is indexed, before
			// the resource lookup is called.
			return TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);
		}
	}
}
