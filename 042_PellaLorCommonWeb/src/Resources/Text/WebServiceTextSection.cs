/*
 * Provides descriptions of web service operations and services that can be localized through
 * TextResource under its own section name. The constants are public, so callers outside the
 * assembly can pass the IDs. GetText uses the same number to look up the English string in TEXT,
 * so each constant must equal the index of its string.
 */
using PellaLor.Common.Resources.Text;

namespace PellaLor.Common.Web.Resources.Text
{
	public static class WebServiceTextSection
	{
		internal const string TEXT_SECTION = "CommonWebServiceTextSection";

		/// <summary>
		/// Gaps in the numbering only work if TEXT keeps filler entries at the skipped positions.
		/// </summary>
		public const int TextIDCreateNewUsergoups = 0;
		public const int TextIDPluginNameGuidList = 1;
		public const int TextIDUsergroupNameGuidList = 2;
		public const int TextIDRevomeUsergoup = 3;
		public const int TextIDUpdateUsergroup = 4;
		public const int TextIDGetToken = 5;
		public const int TextIDTokenProviderDescription = 6;
		public const int TextIDMailboxManagerDescription = 7;
		public const int TextIDCreateMailboxes = 8;
		/// <summary>
		/// IDs jump from 8 to 11, and positions 9 and 10 in TEXT hold empty strings so that
		/// "Deletes mailbox identified by Unique User ID" stays at index 11.
		/// </summary>
		public const int TextIDDeleteMailboxByUniqueUserID = 11;
		public const int TextIDDeleteMailboxByPrimarySMTPAddress = 12;
		public const int TextIDPolicyListForUsergroup = 13;
		public const int TextIDAllLanguageIDs = 14;
		public const int TextIDCheckOutEmail = 15;
		public const int TextIDCheckOutDomains = 16;
		public const int TextIDCheckOutCompanyName = 17;
		public const int TextIDLoginusergroup = 18;
		public const int TextIDUpdateMailbox = 19;
		public const int TextIDCreateMailbox = 20;
		public const int TextIDMatchDomainsMXRecords = 21;
		public const int TextIDCheckOutUserName = 22;
		public const int TextIDCreateDomain = 23;
		public const int TextIDAddMailboxToNotificationList = 24;
		public const int TextIDCreateHostedMailGatewayTrialSolution = 25;
		public const int TextIDValidateTrialSolutionDataForCreation = 26;

		/// <summary>
		/// Some position comments in this array do not repeat the constant names exactly, for
		/// example at 18 to 22. The numbers decide which string a constant gets, not those labels.
		/// </summary>
		internal static readonly string[] TEXT =
		{
			/* 0 TextIDCreateNewUsergoups */"Creates new usergroups",
			/* 1 TextIDPluginNameGuidList */"Provides a list of names and guids of available plugins",
			/* 2 TextIDUsergroupNameGuidList */"Provides a list of names and guids of all usegroups",
			/* 3 TextIDRevomeUsergoup */"Removes usergroups",
			/* 4 TextIDUpdateUsergroup */"Updates usergroups",
			/* 5 TextIDGetToken */"Provides a security token and salt",
			/* 6 TextIDTokenProviderDescription */"A web service which provides security tokens.",
			/* 7 TextIDMailboxManagerDescription */"A web service for managing mailboxes.",
			/* 8 TextIDCreateMailboxes */"Creates new mailboxes",
			/* 9*/"",
			/* 10*/"",
			/* 11 TextIDDeleteMailboxByUniqueUserID */"Deletes mailbox identified by Unique User ID",
			/* 12 TextIDDeleteMailboxByPrimarySMTPAddress */"Deletes mailbox identified by primary SMTP address",
			/* 13 TextIDPolicyListForUsergroup*/"Provides a list of policies for specified usergroup",
			/* 14 TextIDAllLanguageIDs */"Provides a list of all available language IDs",
			/* 15 TextIDCheckOutEmail */"Checks out whether an e-mail exists in the solution",
			/* 16 TextIDCheckOutDomains */"Checks out whether a domain exists in the solution",
			/* 17 TextIDCheckOutCompanyName */"Checks out whether a company name exists in the solution",
			/* 18 TextIDLoginUsergroup */"Performs login",
			/* 19 TextUpdateMailbox */"Updates mailboxes",
			/* 20 TextCreateMailbox */"Creates a new mailbox",
			/* 21 TextMatchDomainMXRecord */"Matches domain names with mx records",
			/* 22 TextCheckOutUserName */"Checks out whether a user name exists in the solution",
			/* 23 TextIDCreateDomain */"Creates a new domain",
			/* 24 TextAddMailboxToNotificationList */"Adds an e-mail address into the notification list",
			/* 25 TextIDCreateHostedMailGatewayTrialSolution */"Create Hosted Mail Gateway trial solution",
			/* 26 TextIDValidateTrialSolutionDataForCreation */"Validates data before creation of Hosted Mail Gateway trial solution",
		};

		public static string GetText(int languageID, int textID)
		{
			// IDs 9 and 10 have no constant but still index valid entries. Any ID below 0 or above
			// 26 throws IndexOutOfRangeException while the arguments are being built.
			return TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);
		}
	}
}
