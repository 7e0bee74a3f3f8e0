/*
 * Supplies the labels for the administration menu under one text section. Each ID constant is a
 * position in the TEXT array, and GetText passes the language, section name, ID and the English
 * string at that position to TextResource.GetText.
 */
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web.Controls.Menu;
using PellaLor.Exchange.Resources.Text;

namespace PellaLor.Exchange.Administration.Resources.Text
{
    public sealed class MenuDefinitionTextResources : IExchangeTextSection, IMenuDefinitionTextSection, ITextSection
    {
        /// <summary>
        /// The same section name is passed on every lookup and is also what the TextSection
        /// property returns.
        /// </summary>
        internal const string TEXT_SECTION = "ExchangeAdministrationMenuDefinition";

        /// <summary>
        /// Each ID must equal the position of its string in TEXT, so a new label needs a new
        /// constant and a string added at the matching position. For example, ID 14 gives
        /// "Mailboxes", the same text as ID 7 but a separate entry.
        /// </summary>
        internal const int TextIDGeneral = 0;
        internal const int TextIDConfiguration = 1;
        internal const int TextIDStatistics = 2;
        internal const int TextIDAdministration = 3;
        internal const int TextIDHelp = 4;
        internal const int TextIDFrontPage = 5;
        internal const int TextIDLatestNews = 6;
        internal const int TextIDMailboxes = 7;
        internal const int TextIDPolicies = 8;
        internal const int TextIDPlugins = 9;
        internal const int TextIDUsergroups = 10;
        internal const int TextIDStatisticsLast24Hours = 11;
        internal const int TextIDStatisticsLastWeek = 12;
        internal const int TextIDStatisticsLastMonth = 13;
        internal const int TextIDStatisticsMailboxes = 14;
        internal const int TextIDStatisticsEmail = 15;
        internal const int TextIDUpdate = 16;
        internal const int TextIDLogging = 17;
        internal const int TextIDAdvanced = 18;
        internal const int TextIDProductKeys = 19;
        internal const int TextIDContactPellaLor = 20;
        internal const int TextIDAbout = 21;
        internal const int TextIDUsergroupDetails = 22;
        internal const int TextIDToolbars = 23;

        /// <summary>
        /// There are 24 entries, so valid IDs run from 0 to 23.
        /// </summary>
        internal static readonly string[] TEXT =
        {
            "General",
            "Configuration",
            "Statistics",
            "Administration",
            "Help",
            "Front page",
            "Latest news",
            "Mailboxes",
            "Policies",
            "Plugins",
            "Usergroups",
            "Last 24 hours",
            "Last week",
            "Last month",
            "Mailboxes",
            "Statistics e-mail",
            "Update",
            "Logging",
            "Advanced",
            "Product keys",
            "Contact PellaLor",
            "About",
            "Usergroup details",
            "Toolbars"
        };

        public string TextSection
        {
            get
            {
                return TEXT_SECTION;
            }
        }

        /// <summary>
        /// TEXT[textID] is evaluated before the call, so an ID outside 0 to 23 throws
        /// IndexOutOfRangeException before any lookup. languageID is passed on unchecked.
        /// </summary>
        public string GetText(int languageID, int textID)
        {
            return TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);
        }
    }
}
