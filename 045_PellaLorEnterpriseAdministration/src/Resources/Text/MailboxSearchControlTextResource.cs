/*
 * Supplies the mailbox search control's five labels, each fetched from TextResource by language
 * under one section, with the matching TEXT entry as its fallback.
 */
namespace PellaLor.Enterprise.Administration.Resources.Text
{
	#region Namespace using directives

    using PellaLor.Common.Resources.Text;

	#endregion


	internal static class MailboxSearchControlTextResource
	{
#region TEXT_SECTION
		private const string TEXT_SECTION = "EnterpriseMailboxSearchCtrl";
#endregion TEXT_SECTION

#region TEXT Ids
/* TextIDChooseMailbox */
		public const int TextIDChooseMailbox = 0;

/* TextIDUsername */
		public const int TextIDUsername = 1;

/* TextIDFullName */
		public const int TextIDFullName = 2;

/* TextIDEmailAddress */
		public const int TextIDEmailAddress = 3;

/* TextIDSearchForAMailbox */
		public const int TextIDSearchForAMailbox = 4;

#endregion TEXT Ids

		public static string GetText(int languageID, int textID)
		{
			// Ids double as TEXT indexes, so only 0 to 4 are valid. The public constants are still
			// reachable only inside the assembly because the class is internal.
			return PellaLor.Common.Resources.Text.TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);
		}

		private static readonly string[] TEXT = new string[] 
		{           
	/* TextIDChooseMailbox */
		"Choose mailbox",

	/* TextIDUsername */
		"Username",

	/* TextIDFullName */
		"Full name",

	/* TextIDEmailAddress */
		"E-mail address",

	/* TextIDSearchForAMailbox */
		"Search for a mailbox"
		};


	}
}
