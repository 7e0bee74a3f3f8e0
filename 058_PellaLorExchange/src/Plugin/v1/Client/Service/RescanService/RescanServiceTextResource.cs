/*
 * Supplies the rescan service's UI texts by ID, passing the built-in English text for each ID to
 * TextResource as the default. Two IDs get extra formatting: the configuration description, and
 * the help description, which is composed from other texts of this class.
 */
using PellaLor.Common.Resources.Text;

namespace PellaLor.Exchange.Plugin.v1.Client.Service.RescanService
{
    internal sealed class RescanServiceTextResource : Exchange.Resources.Text.IExchangeTextSection
    {
        #region Text sections

        /// <summary>
        /// Section name under which TextResource looks up these IDs.
        /// </summary>
        private const string TEXT_SECTION = "ExchangeRescanService";

        /// <summary>
        /// Each ID is also the index of its default text in TEXT, so the IDs and the array order
        /// must stay in step.
        /// </summary>
        internal const int TextIDModuleFullName = 0;
        internal const int TextIDModuleDescription = 1;
        internal const int TextIDOnlyRescanUnreadEmails = 2;
        internal const int TextIDPleaseSelectAUsergroup = 3;
        internal const int TextIDConfigurationDescription = 4;
        internal const int TextIDRescanSelectiveUsers = 5;
        internal const int TextIDStartRescanProcess = 6;
        internal const int TextIDHelpDescription = 7;
        internal const int TextIDRescanSchedule = 8;

        /// <summary>
        /// An ID into CommonPhrases, not into TEXT.
        /// </summary>
        private const int CommonPhraseIDEnabled = 25;

        #endregion //Text sections

        private RescanServiceTextResource()
        { }

        internal static string GetText(int languageID, int textID)
        {
            // An ID outside 0 to 8 throws on the TEXT access before any lookup happens.
            string text = TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);

            if (textID == TextIDConfigurationDescription) //Is the "Configuration Description" text.
            {
                // Fills four format slots of the resolved text: the first three with empty strings
                // and the fourth with two line breaks.
                text = string.Format(text, "", "", "", "<br/><br/>");
            }
            else if (textID == TextIDHelpDescription)
            {
                // Builds the help text from the configuration description and a bulleted list of
                // the Enabled, only-unread and schedule labels. Each item after the first closes
                // the previous list item, and the list is closed after formatting. The nested
                // GetText calls use other IDs, so the recursion stops after one level.
                text = string.Format(text,
                                     GetText(languageID, TextIDConfigurationDescription),
                                     "<ul><li>" + CommonPhrases.GetText(languageID, CommonPhraseIDEnabled),
                                     "</li><li>" + GetText(languageID, TextIDOnlyRescanUnreadEmails),
                                     "</li><li>" + GetText(languageID, TextIDRescanSchedule)) + "</li></ul>";
            }

            return text;
        }

        /// <summary>
        /// Default texts in ID order: nine entries, for IDs 0 to 8.
        /// </summary>
        private static readonly string[] TEXT = new string[]
        {
            "PellaLor Rescan Service", //Text ID: 0 = TextIDModuleFullName
            "Performs periodical rescan of mailboxes and public folders.", //Text ID: 1 = TextIDModuleDescription
            "Only rescan unread e-mails", //Text ID: 2 = TextIDOnlyRescanUnreadEmails
            "Please select a usergroup", //Text ID: 3 = TextIDPleaseSelectAUsergroup
            "|STRONG||MODULEFULLNAME||/STRONG|Some filters base their filtering on dynamic data and automatic learning in order to filter unwanted e-mails. Because attack vectors keep changing and filter settings may be changed at runtime a minority of unwanted e-mails may have been passed through uncaught.|BR|As a unique feature this service can periodically rescan e-mails in order to catch these types of unwanted e-mails.",
            //Text ID: 4 = TextIDConfigurationDescription
            "Rescan selective users", //Text ID: 5 = TextIDRescanSelectiveUsers
            "Start rescan process", //Text ID: 6 = TextIDStartRescanProcess
            "|ConfigurationDescription| Each usergroup can be configured individually with the following settings:|ENABLED|: Configures whether or not mailboxes in the current usergroup should be rescanned.|ONLYRESCANUNREAD|: Configures which types of e-mails should be included in the rescan.|RESCANSCHEDULE|: Configures when and how often the rescan should be performed.", //Text ID: 7 = TextIDHelpDescription
            "Rescan schedule" //Text ID: 8 = TextIDRescanSchedule
        };
    }
}
