namespace PellaLor.Enterprise.Administration.Resources.Text
{
    #region Namespace using directives

    using PellaLor.Common.Resources.Text;
    using PellaLor.Enterprise.Resources.Text;

    #endregion


    /// <summary>
    /// Default English texts for the configure-usergroup dialog, the usergroup web methods and the
    /// user type names of the mailbox grid.
    /// </summary>
    internal sealed class EnterpriseConfigureUsergroupTextResources : IEnterpriseTextSection
    {
#region TEXT_SECTION
        private const string TEXT_SECTION = "EnterpriseModalDialogConfigureUsergroup";
#endregion TEXT_SECTION

#region TEXT Ids
        private const int TextIDPluginsAllowedForUseInUsergroup = 22;
        private const int TextIDActiveDirectoryUpdateUserList = 29;
        internal const int Resource_Description_Invalid = 40;

        /// <summary>
        /// Text ids of the configure-usergroup dialog; each is an index into TEXT, except the two
        /// entry indexes of ECURProceedMoveMailboxUsergroup.
        /// </summary>
        internal static class Resources
        {
            internal const int ECURTitle = 0;
            internal const int ECURConfigureUsergroup = 0;
            internal const int ECURCreateNewUsergroup = 1;
            internal const int ECURDefaultLanguage = 7;
            internal const int ECURPluginsRestriction = TextIDPluginsAllowedForUseInUsergroup;
            internal const int ECURPluginsAllowed = 23;
            internal const int ECURPluginsAvailable = 24;
            internal const int ECURProceedMoveMailboxUsergroup = TextIDActiveDirectoryUpdateUserList;
            internal const int ECURProceedMoveMailboxUsergroupTitle = 0;
            internal const int ECURProceedMoveMailboxUsergroupDescription = 1;
            internal const int ECURSenderTopdomain = 31;
            internal const int ECURInvalidEmailAddress = Resource_Description_Invalid;
            internal const int ECURBasicSettings = 54;
            internal const int ECURSecurity = 55;
            internal const int ECURUsernameReadOnly = 56;
            internal const int ECURPasswordHidden = 57;
            internal const int ECURPasswordShow = 58;
            internal const int ECURPasswordMustMatch = 59;
            internal const int ECURPasswordNotMatch = 60;
            internal const int ECURPasswordMustMatchHead = 61;
            internal const int ECURUsergroupSettings = 62;
            internal const int ECURPolicyApplied = 63;
            internal const int ECURInheritFromUsergroup = 64;
            internal const int ECURSenderDomainRestriction = 65;
            internal const int ECURApplyTopdomain = 66;
            internal const int ECURUsergroupName = 67;
            internal const int ECURUsernameAd = 68;
            internal const int ECURUsergroupDetails = 69;
        }
#endregion TEXT Ids

        private EnterpriseConfigureUsergroupTextResources()
        {
        }

        /// <summary>
        /// textID must be a valid index into TEXT, otherwise the array lookup throws.
        /// </summary>
        internal static string GetText(int languageID, int textID)
        {
            string text = TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);

            if (textID == TextIDPluginsAllowedForUseInUsergroup)
            {
                text = string.Format(text, "<br/>");
            }

            return text;
        }

        /// <summary>
        /// Splits the text on ':' for the user list update (title, then question) and on ',' for
        /// the others, such as the user type names (53), which are indexed by user type. An index
        /// past the last entry gives null.
        /// </summary>
        internal static string GetMultipleEntryText(int textID, int index, int languageID)
        {
            string[] entries = TextResource.GetMultipleEntryText(languageID, TEXT_SECTION, textID, TEXT[textID],
                new char[] { textID == TextIDActiveDirectoryUpdateUserList ? ':' : ',' });

            return index < entries.Length ? entries[index] : null;
        }

        private static readonly string[] TEXT = new string[] 
        {           
	/* 0 - ECURTitle, ECURConfigureUsergroup */
		"Configure usergroup",

	/* 1 - ECURCreateNewUsergroup */
		"Create new usergroup",

	/* 2 - usergroup caption */
		"Usergroup",

	/* 3 */
		"Enter the name of the usergroup",

	/* 4 */
		"Enter the address of the usergroup administration module",

	/* 5 */
		"Enter the port of the usergroup administration module",

	/* 6 */
		"Enter the system mail address of the usergroup",

	/* 7 - ECURDefaultLanguage */
		"Default language",

	/* 8 */
		"Name",

	/* 9 */
		"Administration Module address",

	/* 10 */
		"System mail address",

	/* 11 */
		"Statistics money saved ratio",

	/* 12 */
		"Enter the money saved ratio per email",

	/* 13 */
		"|ITALIC|Configure Usergroup|/ITALIC| serves as a way to split a |SOLUTIONNAME| installation up into independent solutions with separate mailbox settings, policy settings, contact information and basic plugin access settings for each usergroup.|BR||ITALIC|The 'Configuration' tab|/ITALIC| holds information about a company and its contact person as well as information about public access to the usergroup's Administration Module.|BR||ITALIC|The 'Plugin' tab|/ITALIC| enables the Solution Administrator to configure which plugins that are available for the usergroup.",

	/* 14 */
		"Please enter a name",

	/* 15 */
		"Please enter the address of the administration module",

	/* 16 */
		"Please enter the port of the administration module",

	/* 17 */
		"Please enter the statistical money ratio",

	/* 18 */
		"Please enter the default system mail address",

	/* 19 */
		"Company name",

	/* 20 */
		"Company contact",

	/* 21 */
		"Company contact e-mail",

	/* 22 - ECURPluginsRestriction */
		"Plugins available section: All plugins available for this usergroup.|BR|Plugins allowed section: Plugins selected for using in this usergroup.",

	/* 23 - ECURPluginsAllowed */
		"Plugins allowed",

	/* 24 - ECURPluginsAvailable */
		"Plugins available",

	/* 25 */
		"Default filter state",

	/* 26 */
		"",

	/* 27 */
		"",

	/* 28 */
		"",

	/* 29 - ECURProceedMoveMailboxUsergroup: title, description */
		"Update user list: Active Directory filter criteria has been changed. Should the user list be updated to reflect these changes? Please note, existing users in other usergroups will be moved to this usergroup.",

	/* 30 */
		"New top domain",

	/* 31 - ECURSenderTopdomain */
		"Top domains",

	/* 32 */
		"Enter a new top domain allowed for this usergroup",

	/* 33 - invalid top domain */
		"Please enter a valid top domain name",

	/* 34 - top domain in use */
		"The top domain already exist in the list",

	/* 35 */
		"Enter * to allow all domains to be used in this usergroup.|BR|Use * as wildcard character (*.domain.com)",

	/* 36 */
		"Please enter a unique name for the usergroup",

	/* 37 */
		"Enable new plugins automatically",

	/* 38 */
		"Administration module port is not in a valid format. It must be a number between 0 and 65535.",

	/* 39 */
		"",

	/* 40 - ECURInvalidEmailAddress, Resource_Description_Invalid */
		"Invalid e-mail address",

	/* 41 */
		"Please enter the company name",

	/* 42 */
		"Please enter the company contact",

	/* 43 */
		"Please enter the company contact e-mail",

	/* 44 */
		"The company contact e-mail is not valid",

	/* 45 */
		"The system mail address is not valid",

	/* 46 */
		"Enable",

	/* 47 */
		"",

	/* 48 */
		"",

	/* 49 */
		"Assign users manually to this usergroup",

	/* 50 */
		"Assign users to this usergroup automatically",

	/* 51 */
		"Only assign users to this usergroup based on domain or organizational unit membership",

	/* 52 */
		"",

	/* 53 - user type names, by UserTypeEnum value */
		"Unspecified, User, Distribution group, Public folder, Security group, Deleted user, Contact, Merged mailbox, Mailbox to be merged, Merged user, Disabled user, Room mailbox, Equipment mailbox, Linked mailbox, Shared mailbox",

	/* 54 - ECURBasicSettings */
		"Basic settings",

	/* 55 - ECURSecurity */
		"Security",

	/* 56 - ECURUsernameReadOnly */
		"The username cannot be changed",

	/* 57 - ECURPasswordHidden */
		"Hide password",

	/* 58 - ECURPasswordShow */
		"Show password",

	/* 59 - ECURPasswordMustMatch */
		"The two passwords must match",

	/* 60 - ECURPasswordNotMatch */
		"The passwords do not match",

	/* 61 - ECURPasswordMustMatchHead */
		"Confirm password",

	/* 62 - ECURUsergroupSettings */
		"Usergroup settings",

	/* 63 - ECURPolicyApplied */
		"Policy applied",

	/* 64 - ECURInheritFromUsergroup */
		"Inherit from usergroup",

	/* 65 - ECURSenderDomainRestriction */
		"Sender domain restriction",

	/* 66 - ECURApplyTopdomain */
		"Apply top domain",

	/* 67 - ECURUsergroupName */
		"Usergroup name",

	/* 68 - ECURUsernameAd */
		"Username (Active Directory)",

	/* 69 - ECURUsergroupDetails */
		"Usergroup details",

	/* 70 - the administration module's address is not valid (the WebForms dialog) */
		"Administration module address is not valid. It must be a host name or an IP address.",

	/* 71 - the heading of the user type selector (the WebForms dialog) */
		"Use the following user types",

	/* 72 - the heading of the Active Directory tab (the WebForms dialog) */
		"Only applicable when the administration usergroup is using Active Directory"
        };
    }
}
