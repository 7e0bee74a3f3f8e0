/*
 * Maps notification-page text IDs to display strings for a given language. GetText looks each ID
 * up through TextResource under the EnterpriseAdministrationNotification section, passing the
 * English entry at the same index of TEXT as the default text. For three tool-tip texts it then
 * fills in the product name and a line break with string.Format. The ID constants and TEXT are
 * matched only by position: ID 13 is the update-available tool tip, and entry 13 of TEXT is its
 * default. Nothing is written after type initialization, so calls do not depend on one another.
 */
namespace PellaLor.Enterprise.Administration.Resources.Text
{
    using PellaLor.Common;
    using PellaLor.Common.Resources.Text;

    /// <summary>
    /// Static class, so it cannot be instantiated and it exposes no instance members.
    /// </summary>
    internal static class EnterpriseAdministrationNotificationTextResources
    {
        /// <summary>
        /// Section key passed with every lookup, so these IDs are read from their own group of
        /// texts.
        /// </summary>
        private const string TEXT_SECTION = "EnterpriseAdministrationNotification";

        /// <summary>
        /// Each ID is the index of its default string in TEXT. A new text must be appended both
        /// here and at the same position in the array.
        /// </summary>
        internal const int TextIDAdministration = 0;
        internal const int TextIDNotification = 1;
        internal const int TextIDEditNotificationSettings = 2;
        internal const int TextIDNotificationWorkSpaceDescription = 3;
        internal const int TextIDDailyStatistics = 4;
        internal const int TextIDWeeklyStatistics = 5;
        internal const int TextIDMonthlyStatistics = 6;
        internal const int TextIDUpdateAvailable = 7;
        internal const int TextIDImportantInformation = 8;
        internal const int TextIDLatestNews = 9;
        internal const int TextIDDailyStatisticsToolTip = 10;
        internal const int TextIDWeeklyStatisticsToolTip = 11;
        /// <summary>
        /// This ID holds the monthly-statistics tool tip; it keeps the name as it stands.
        /// </summary>
        internal const int TextIDMontlyStatisticsToolTip = 12;
        internal const int TextIDUpdateAvailableToolTip = 13;
        internal const int TextIDImportantInformationToolTip = 14;
        internal const int TextIDLatestNewsToolTip = 15;
        internal const int TextIDNewEmailAddress = 16;
        internal const int TextIDChooseExistingUser = 17;
        internal const int TextIDEnterAnEmailAddress = 18;
        internal const int TextIDPageTitle = 19;
        internal const int TextIDPageDescription = 20;
        internal const int TextIDUsergroupToolTip = 21;
        internal const int TextIDWeeklyQuarantinedEmailCountDescription = 22;
        internal const int TextIDWeeklyQuarantinedEmailCount = 23;

        /// <summary>
        /// Entry order must follow IDs 0 to 23 exactly, because GetText indexes this array with the
        /// ID itself.
        /// </summary>
        private static readonly string[] TEXT = new string[] 
		{
			"Administration",							// TextIDAdministration
			"Notification",								// TextIDNotification
			"Edit notification settings",				// TextIDEditNotificationSettings
			"|SOLUTIONNAME| can send out various e-mails regarding various subjects.|BR| Add / Remove e-mail addresses and edit which kind of e-mail notifications that should be sent.",		// TextIDNotificationWorkSpaceDescription
			"Daily statistics",							// TextIDDailyStatistics
			"Weekly statistics",						// TextIDWeeklyStatistics
			"Monthly statistics",						// TextIDMonthlyStatistics
			"Update available",							// TextIDUpdateAvailable
			"Important information",					// TextIDImportantInformation
			"Latest news",								// TextIDLatestNews
			"Receive a daily e-mail containing statistics of the past day's email processing.",		// TextIDDailyStatisticsToolTip
			"Receive a weekly e-mail containing statistics of the past week's email processing.",	// TextIDWeeklyStatisticsToolTip
			"Receive a montly e-mail containing statistics of the past month's email processing.",	// TextIDMontlyStatisticsToolTip
			"Receive an e-mail when a new update for |SOLUTIONNAME| is available",	// TextIDUpdateAvailableToolTip
			"Receive an e-mail when important information regarding the running of |SOLUTIONNAME| is available.|BR|This could be a warning about the license key is about to expire, critical errors in |SOLUTIONNAME| etc.",	// TextIDImportantInformationToolTip
			"Receive an e-mail when PellaLor has released a news bulletin regarding |SOLUTIONNAME| in the RSS feed.",// TextIDLatestNewsToolTip
            "New e-mail address",						// TextIDNewEmailAddress
            "Choose existing user",						// TextIDChooseExistingUser
            "Enter an e-mail address that should receive notifications",// TextIDEnterAnEmailAddress
            "E-mail Notification",                      // TextIDPageTitle
            "Configure which types of e-mail notifications that should be send to selected users", // TextIDPageDescription
            "Which usergroup should the data be retrieved from",   // TextIDUsergroupToolTip
            "Receive a weekly e-mail containing the total number of e-mails in users' quarantine folders", // TextIDWeeklyQuarantinedEmailCountDescription
            "Weekly quarantined e-mail count" // TextIDWeeklyQuarantinedEmailCount
		};

        /// <summary>
        /// Get a text resource
        /// </summary>
        /// <param name="languageID">Language ID to retrieve resource from</param>
        /// <param name="textID">Text ID to retrieve resource from</param>		
        /// <returns></returns>
        internal static string GetText(int languageID, int textID)
        {
            // The default is read from TEXT before the lookup, so an ID outside 0 to 23 throws
            // IndexOutOfRangeException whatever the language.
            string resource = TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);

            // Only the three tool tips below go through string.Format. Every other ID is returned
            // as TextResource gave it.
            switch (textID)
            {
                case TextIDUpdateAvailableToolTip:
                    // The default text has one marker, |SOLUTIONNAME|, and it receives the
                    // configured product name.
                    resource = string.Format(resource, WhitelabelConfiguration.ProductName);
                    break;

                case TextIDImportantInformationToolTip:
                    // The arguments line up in order with the three markers in the default text:
                    // |SOLUTIONNAME|, |BR| and |SOLUTIONNAME|. That gives product name, double
                    // line break, product name. string.Format throws FormatException if the text
                    // refers to a placeholder index above 2.
                    resource = string.Format(resource, WhitelabelConfiguration.ProductName, "<br/><br/>", WhitelabelConfiguration.ProductName);
                    break;

                case TextIDLatestNewsToolTip:
                    // The one |SOLUTIONNAME| marker gets the product name; the fixed word PellaLor
                    // in the text is left as is.
                    resource = string.Format(resource, WhitelabelConfiguration.ProductName);
                    break;
            }

            // Returns the looked-up text, formatted only for the three tool-tip cases.
            return resource;
        }
    }
}
