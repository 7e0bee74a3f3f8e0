/*
 * Supplies the texts used on the enterprise base page: header links, license and network warnings,
 * guide steps and page help. GetText looks an ID up through TextResource under the
 * EnterpriseBasePage section, with the TEXT_BASE entry at that index as the default. For the four
 * license-warning texts it then runs string.Format to put in a double line break and to turn the
 * link markers into {0} and {1}. Those two placeholders are left in the returned string, so that
 * text needs a further Format step before it can be shown. The guide and page-help texts come back
 * without formatting.
 */
namespace PellaLor.Enterprise.Administration.Resources.Text
{
    using PellaLor.Enterprise.Resources.Text;
    using PellaLor.Common.Resources.Text;

	/// <summary>
	/// Resources from EnterpriseBasePage text section
	/// </summary>
	public sealed class EnterpriseBasePageTextResources : PellaLor.Enterprise.Resources.Text.IEnterpriseTextSection
	{
        /// <summary>
        /// Section key for every lookup in this class; it is internal, so other assembly code can
        /// use the same section.
        /// </summary>
        internal const string TEXT_SECTION_BASE = "EnterpriseBasePage";

        /// <summary>
        /// Twenty-five defaults, matched to IDs 0 to 24 by position. The entries are declared
        /// before the constants, but their order must still follow the constant values.
        /// </summary>
        internal static readonly string[] TEXT_BASE = new string[] 
		{
			"Help",												// TextIDHelp
			"Log out",											// TextIDLogOut
            "A possible network connection problem has been detected.|BR|Use the Connectivity Test application located in the Start Menu to check for possible network connectivity issues.", // TextIDPossibleNetworkConnectionProblemDescription
            "One or more of your licenses has expired|BR||LINK|Click here to review your current licenses|/LINK|",  // TextIDLicenseExpired
            "One or more of your licenses are about to expire|BR||LINK|Click here to review your current licenses|/LINK|",  // TextIDLicenseAboutToExpire
            "You have more filter enabled mailboxes than your license allows|BR||LINK|Click here to review your current licenses|/LINK|",  // TextIDMissingValidLicenses
            "One of your customers has more filter enabled mailboxes than his license allows|BR||LINK|Click here to review their current licenses|/LINK|",   // TextIDMissingValidLicensesForUsergroup
            "One of your customers has licenses which are about to expire|BR||Link|Click here to review their current licenses|/LINK|",   // TextIDLicenseAboutToExpireForUsergroup
            "One of your customers has expired licenses|BR||LINK|Click here to review their current licenses|/LINK|", // TextIDLicenseExpiredForUsergroup

            "The |FRONTPAGE| is the main entry into |SOLUTION NAME| and displays generic information and current threat level.", // TextIDGuidePart_FrontpageIntroduction
            "This image indicates the current threat level - which is a ratio of how many e-mails that have been classified as unwanted in the past 24 hours.", // TextIDGuidePart_ThreatLevel
            "This menu is the primary way to navigate to the various sections of |SOLUTION NAME|.|BR|The menu is conveniently divided into various logical sections where each section points to a set of logically grouped features.|BR|A menu section can easily be collapsed or expanded by clicking the header of a section, and navigation to the various features of the solution is done by clicking one of the menu items.", // TextIDGuidePart_Menu,
            "The |GENERAL| section includes various generic information.",  // TextIDGuidePart_MenuSectionGeneral
            "The |CONFIGURATION| section includes various sections that manages configuration of which mailboxes should be configured, policies that define how e-mails are to be filtered and various useful plugins.",    // TextIDGuidePart_MenuSectionConfiguration
            "The |STATISTICS| section allows users to see aggregated and detailed statistics of e-mails that have been processed by |SOLUTION NAME|.", // TextIDGuidePart_MenuSectionStatistics
            "The |ADMINISTRATION| section is only visible for users that have the appropriate security level. This section allows administrators to perform various administrative tasks in regards to |SOLUTION NAME|.", // TextIDGuidePart_MenuSectionAdministration
            "The |HELP| section includes various usefull information and features in regards to assiting users that may have questions or issues with e-mail filtering.|BR|It also contains some usefull diagnostics features related to the machine |SOLUTION NAME| has been installation on.", //TextIDGuidePart_MenuSectionHelp

            "|P||SOLUTION NAME| is primarely used through this web interface by navigating to various sections using the menu to the left.|/P||GUIDE||P|The menu is conveniently divided into the following sections:|/P|",  // TextIDPageHelp_FrontPage
            "|P|Welcome to |SOLUTION NAME||/P||DESCRIPTION||P|In order to use this system you need to log in using your personal user account credentials. If you are in doubt about these then please contact your Administrator.|/P||P|It is possible to obtain administrative access without login by using the |DEDICATED_LINK| entry in the Windows Start Menu.|/P|",    // TextIDPageHelp_SecureLogin
            "Welcome to |SOLUTION_NAME|.",    // TextIDPageHelp_WelcomeToSolution
            "The following is a quick walk-through of the main features of |SOLUTION_NAME|",    // TextIDPageHelp_GuideDescription
            "You will always be able to get extended help and view guides such as this by clicking the |HELP| tab", // TextIDPageHelp_HelpDescription
            "This concludes this walk-trough.", // TextIDPageHelp_WalkthroughComplete

            "My account",
            "My policy"
		};

        /// <summary>
        /// Header and warning IDs are internal. The guide and page-help IDs below are public, so
        /// code outside the assembly can name them even though GetText is internal.
        /// </summary>
        internal const int TextIDHelp                                       = 0;
        internal const int TextIDLogOut                                     = 1;
        internal const int TextIDPossibleNetworkConnectionProblemDescription = 2;
        internal const int TextIDLicenseExpired                             = 3;
        internal const int TextIDLicenseAboutToExpire                       = 4;
        internal const int TextIDMissingValidLicenses                       = 5;
        internal const int TextIDMissingValidLicensesForUsergroup           = 6;
        internal const int TextIDLicenseAboutToExpireForUsergroup           = 7;
        internal const int TextIDLicenseExpiredForUsergroup                 = 8;

        /// <summary>
        /// Guide-part texts describe single screen areas and menu sections; their markers, such as
        /// |FRONTPAGE| and |SOLUTION NAME|, are not formatted here.
        /// </summary>
        public const int TextIDGuidePart_FrontpageIntroduction              = 9;
        public const int TextIDGuidePart_ThreatLevel                        = 10;
        public const int TextIDGuidePart_Menu                               = 11;
        public const int TextIDGuidePart_MenuSectionGeneral                 = 12;
        public const int TextIDGuidePart_MenuSectionConfiguration           = 13;
        public const int TextIDGuidePart_MenuSectionStatistics              = 14;
        public const int TextIDGuidePart_MenuSectionAdministration          = 15;
        public const int TextIDGuidePart_MenuSectionHelp                    = 16;

        /// <summary>
        /// Page-help texts hold paragraph and guide markers, such as |P| and |GUIDE|, that GetText
        /// passes through unformatted.
        /// </summary>
        public const int TextIDPageHelp_FrontPage                           = 17;
        public const int TextIDPageHelp_SecureLogin                         = 18;
        public const int TextIDPageHelp_WelcomeToSolution                   = 19;
        public const int TextIDPageHelp_GuideDescription                    = 20;
        public const int TextIDPageHelp_HelpDescription                     = 21;
        public const int TextIDPageHelp_WalkthroughComplete                 = 22;
        /// <summary>
        /// The last two IDs cover the account and policy entries at positions 23 and 24 of
        /// TEXT_BASE.
        /// </summary>
        public const int TextIDMyAccount                                    = 23;
        public const int TextIDMyPolicy                                     = 24;
        /// <summary>
        /// Set to Int32.MinValue, outside the 0 to 24 range of TEXT_BASE, so it cannot select an
        /// entry in that array.
        /// </summary>
        public const int TextIDPageHelp_WalkthroughComplete_Aggregated      = System.Int32.MinValue;

        /// <summary>
        /// Private constructor, so only the static members and constants can be used.
        /// </summary>
        private EnterpriseBasePageTextResources()
        {
        }

        internal static string GetText(int languageID, int textID, System.Guid usergroupID)
        {
            // The default is read by indexing TEXT_BASE, so any ID outside 0 to 24 throws
            // IndexOutOfRangeException before TextResource is called.
            string resource = TextResource.GetText(languageID, TEXT_SECTION_BASE, textID, TEXT_BASE[textID]);

            // All four license cases apply the same arguments; the cases are grouped by whether
            // the warning concerns the caller's own licenses or a customer's.
            switch (textID)
            {
                case TextIDLicenseAboutToExpire:
                case TextIDLicenseExpired:
                    // Three markers, |BR|, |LINK| and |/LINK|, get a double break and the literal
                    // strings {0} and {1}. string.Format inserts arguments without re-reading
                    // them, so a text shaped like A{0}B{1}C{2} becomes A<br/><br/>B{0}C{1}. The
                    // link placeholders survive for the link target.
                    resource = string.Format(resource, "<br/><br/>", "{0}", "{1}");
                    break;

                case TextIDLicenseAboutToExpireForUsergroup:
                case TextIDLicenseExpiredForUsergroup:
                    // Customer variants of the expiry warnings, formatted with the same three
                    // arguments.
                    resource = string.Format(resource, "<br/><br/>", "{0}", "{1}");
                    break;

                case TextIDMissingValidLicensesForUsergroup:
                    // The missing-license warning for a customer has the same break and link
                    // layout.
                    resource = string.Format(resource, "<br/><br/>", "{0}", "{1}");
                    break;

                case TextIDMissingValidLicenses:
                    // The caller's own missing-license warning, formatted the same way.
                    resource = string.Format(resource, "<br/><br/>", "{0}", "{1}");
                    break;
            }


            // For the license cases, the returned text still contains {0} and {1}, which must be
            // filled before it is displayed.
            return resource;
        }

	}
}
