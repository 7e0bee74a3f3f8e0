namespace PellaLor.Enterprise.Administration.Resources.Text
{
    #region Namespace using directives

    using PellaLor.Common.Resources.Text;
    using PellaLor.Enterprise.Resources.Text;

    #endregion


    /// <summary>
    /// Default English texts for the mailboxes pages, the configure-mailbox and mailbox quarantine
    /// dialogs and the mailbox web methods. Ids 0 to 14 follow the mailboxes sections of the other
    /// editions.
    /// </summary>
    internal sealed class EnterpriseMailboxesTextResources : IEnterpriseTextSection
    {
#region TEXT_SECTION
        private const string TEXT_SECTION = "EnterpriseMailboxes";
#endregion TEXT_SECTION

#region TEXT Ids
        internal const int TextIDMailboxes = 1;
        internal const int TabConfiguration = 0;
        internal const int AddNewUser = 3;
        internal const int MailBoxesPageTitle = 7;
        internal const int MailBoxesPageDescription = 8;
        internal const int MailBoxesTabTitleUsergroups = 9;
        internal const int MailBoxesClickHereToAddNewUsergroup = 10;
        internal const int MailBoxesRefresh = 12;
        internal const int EditUser = 15;
        internal const int AntiVirusCheck = 20;
        internal const int AntiSpamCheck = 21;
        internal const int UserType = 27;
        internal const int MalformedEmailAddress = 28;
        internal const int EmailAddress = 31;
        internal const int Language = 36;
        internal const int TabQuarantine = 37;
        internal const int ChangeUsergroupButton = 39;
        internal const int Policy = 40;
        internal const int PrimarySMTPAddressCannotBeEmpty = 43;
        internal const int EmailAddressNotInTopDomain = 46;
        internal const int MailBoxesCheckAll = 49;
        internal const int MailBoxesUncheckAll = 50;
        internal const int TabStatistics = 51;
        internal const int TabUserFilterSettings = 52;
        internal const int EditUserHelp = 53;
        internal const int EditUserHelp2 = 54;
        internal const int Mailbox = 55;
        internal const int User = 56;
        internal const int UsergroupAdministrator = 57;
        internal const int SolutionAdministrator = 58;
        internal const int Name = 59;
        internal const int Username = 60;
        internal const int Password = 61;
        internal const int NewEmailAddress = 62;
        internal const int EmailAddressAlreadyExists = 63;
        internal const int UsernameCannotBeEmpty = 64;
        internal const int UsernameInUse = 65;
        internal const int PasswordCannotBeEmpty = 66;
        internal const int EmailAddressInUse = 67;
        internal const int UserCannotBeAssignedToGlobalUsergroup = 68;
        internal const int MakePrimaryEmailAddressButton = 72;

        /// <summary>
        /// Text ids of the usergroup pages; each is an index into TEXT.
        /// </summary>
        internal static class Resources
        {
            internal const int EMMENTUsergroup = 71;
            internal const int EMMENTUserType = UserType;
            internal const int EMMEntryDescription = 69;
            internal const int EMMEntryEmptyHead = 70;
        }
#endregion TEXT Ids

        private EnterpriseMailboxesTextResources()
        {
        }

        /// <summary>
        /// textID must be a valid index into TEXT, otherwise the array lookup throws.
        /// EmailAddressAlreadyExists and EmailAddressInUse keep {0} for the address.
        /// </summary>
        internal static string GetText(int languageID, int textID)
        {
            return TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);
        }

        private static readonly string[] TEXT = new string[] 
        {           
	/* 0 - TabConfiguration */
		"Configuration",

	/* 1 - TextIDMailboxes */
		"Mailboxes",

	/* 2 */
		"",

	/* 3 - AddNewUser */
		"Create new mailbox",

	/* 4 - total column */
		"Total",

	/* 5 - quarantine column */
		"Quarantine",

	/* 6 */
		"",

	/* 7 - MailBoxesPageTitle */
		"Mailboxes",

	/* 8 - MailBoxesPageDescription */
		"Create new mailboxes or configure existing mailboxes",

	/* 9 - MailBoxesTabTitleUsergroups */
		"Usergroups",

	/* 10 - MailBoxesClickHereToAddNewUsergroup */
		"Create new usergroup",

	/* 11 */
		"",

	/* 12 - MailBoxesRefresh */
		"Refresh",

	/* 13 */
		"",

	/* 14 - delete mailboxes */
		"Delete mailboxes",

	/* 15 - EditUser */
		"Configure mailbox",

	/* 16 */
		"",

	/* 17 - virus filtering tab */
		"Virus filtering",

	/* 18 - spam filtering tab */
		"Spam filtering",

	/* 19 - notifications tab */
		"Notifications",

	/* 20 - AntiVirusCheck */
		"Antivirus",

	/* 21 - AntiSpamCheck */
		"Antispam",

	/* 22 - image filtering tab */
		"Image filtering",

	/* 23 - image filtering */
		"Image filtering",

	/* 24 */
		"",

	/* 25 */
		"",

	/* 26 */
		"",

	/* 27 - UserType, Resources.EMMENTUserType */
		"User type",

	/* 28 - MalformedEmailAddress */
		"Not a valid e-mail address",

	/* 29 */
		"",

	/* 30 - trusted sources and languages */
		"Trusted sources and languages",

	/* 31 - EmailAddress */
		"E-mail addresses",

	/* 32 - general tab */
		"General",

	/* 33 - usergroup administrator security type */
		"Usergroup administrator",

	/* 34 - solution administrator security type */
		"Solution administrator",

	/* 35 - anonymous security type */
		"Anonymous",

	/* 36 - Language */
		"Language",

	/* 37 - TabQuarantine */
		"Quarantine",

	/* 38 - user security type */
		"User",

	/* 39 - ChangeUsergroupButton */
		"Change usergroup",

	/* 40 - Policy */
		"Policy",

	/* 41 */
		"",

	/* 42 */
		"",

	/* 43 - PrimarySMTPAddressCannotBeEmpty */
		"Please enter an e-mail address",

	/* 44 - address in use */
		"The e-mail address is already in use",

	/* 45 */
		"",

	/* 46 - EmailAddressNotInTopDomain */
		"The e-mail address is not in a top domain of the usergroup",

	/* 47 */
		"",

	/* 48 - security tab */
		"Security",

	/* 49 - MailBoxesCheckAll */
		"Check all",

	/* 50 - MailBoxesUncheckAll */
		"Uncheck all",

	/* 51 - TabStatistics */
		"Statistics",

	/* 52 - TabUserFilterSettings */
		"User filter settings",

	/* 53 - EditUserHelp */
		"Here you can set the name, username, password, e-mail addresses, policy and language of the mailbox.",

	/* 54 - EditUserHelp2 */
		"Use the change usergroup button to move the mailbox to another usergroup.",

	/* 55 - Mailbox */
		"Mailbox",

	/* 56 - User */
		"User",

	/* 57 - UsergroupAdministrator */
		"Usergroup administrator",

	/* 58 - SolutionAdministrator */
		"Solution administrator",

	/* 59 - Name */
		"Name",

	/* 60 - Username */
		"Username",

	/* 61 - Password */
		"Password",

	/* 62 - NewEmailAddress */
		"New e-mail address",

	/* 63 - EmailAddressAlreadyExists */
		"The e-mail address |EMAILADDRESS| is already in the list",

	/* 64 - UsernameCannotBeEmpty */
		"Please enter a username",

	/* 65 - UsernameInUse */
		"The username is already in use.",

	/* 66 - PasswordCannotBeEmpty */
		"Please enter a password",

	/* 67 - EmailAddressInUse */
		"The e-mail address |EMAILADDRESS| is already in use by another mailbox",

	/* 68 - UserCannotBeAssignedToGlobalUsergroup */
		"A mailbox cannot be assigned to the global usergroup",

	/* 69 - Resources.EMMEntryDescription */
		"Select a usergroup in the list to configure it",

	/* 70 - Resources.EMMEntryEmptyHead */
		"No usergroup selected",

	/* 71 - Resources.EMMENTUsergroup */
		"Usergroup",

	/* 72 - MakePrimaryEmailAddressButton */
		"Make primary"
        };
    }
}
