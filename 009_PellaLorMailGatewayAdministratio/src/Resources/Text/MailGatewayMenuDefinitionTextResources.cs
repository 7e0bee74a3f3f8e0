/*
 * Defines the labels of the administration console's menu. They are exposed both through the menu
 * text-section interface (TextSection and the instance GetText) and through GetTextStatic for
 * direct use. Lookups go to TextResource under this section name with TEXT entries as defaults,
 * except two IDs that are redirected to StatisticsTextResource. The instance members hold no state
 * and only forward to the static lookup, so any instance returns the same texts.
 */
using System;

using PellaLor.Common.Resources.Text;
using PellaLor.Enterprise.Administration.Resources.Text;
using PellaLor.Enterprise.Resources.Text;
using PellaLor.MailGateway.Resources.Text;

namespace PellaLor.MailGateway.Administration.Resources.Text
{
    /// <summary>Strings used in the menu definition.</summary>
    public sealed class MailGatewayMenuDefinitionTextResources : IMailGatewayTextSection, IMenuDefinitionTextSection
    {
        /// <summary>
        /// Also returned by TextSection, so callers holding only the interface learn which section
        /// these IDs belong to.
        /// </summary>
        internal const string TEXT_SECTION = "MailGatewayAdministrationMenuDefinition";
        #region TextIDs
        public const int TextIDGeneral                              = 0;
        public const int TextIDConfiguration                        = 1;
        public const int TextIDStatistics                           = 2;
        public const int TextIDAdministration                       = 3;
        public const int TextIDHelp                                 = 4;
        public const int TextIDFrontPage                            = 5;
        public const int TextIDQuarantine                           = 6;
        public const int TextIDLatestNews                           = 7;
        public const int TextIDMailboxes                            = 8;
        public const int TextIDDomains                              = 9;
        public const int TextIDPolicies                             = 10;
        public const int TextIDPlugins                              = 11;
        public const int TextIDUsergroups                           = 12;
        public const int TextIDStatisticsLast24Hours                = 13;
        public const int TextIDStatisticsLastWeek                   = 14;
        public const int TextIDStatisticsLastMonth                  = 15;
        public const int TextIDStatisticsMailboxes                  = 16;
        public const int TextIDStatisticsEmail                      = 17;
        public const int TextIDRouting                              = 18;

        public const int TextIDUpdate = 19;

        public const int TextIDLogging = 20;
        public const int TextIDAdvanced = 21;

        public const int TextIDProductKeys = 22;
        public const int TextIDContactPellaLor = 23;

        public const int TextIDAbout = 24;
        public const int TextIDUsergroupDetails = 25;

        public const int TextIDOverview = 26;

        public const int TextIDDiagnostics = 27;

        /// <summary>
        /// Int32.MinValue has no TEXT entry. GetTextStatic intercepts it before TEXT is indexed, so
        /// that branch must stay ahead of the array access.
        /// </summary>
        public const int TextIDCustomPeriod = Int32.MinValue;
        #endregion

        public string TextSection
        {
            get { return TEXT_SECTION; }
        }
        /// <summary>Please call <see cref="TextResource.GetText(int, string, int, string)"/>.</summary>
        public string GetText(int languageID, int textID)
        {
            // Instance entry point required by the interfaces; it delegates to the static lookup,
            // so both routes resolve identically.
            return GetTextStatic(languageID, textID);
        }
        internal static string GetTextStatic(int languageID, int textID)
        {
            // The custom period text comes from StatisticsTextResource, using this section's
            // TextIDContactPellaLor value (23) as that resource's ID.
            if (textID == TextIDCustomPeriod)
                return StatisticsTextResource.GetText(languageID, TextIDContactPellaLor);
            // The front page ID (5) returns from StatisticsTextResource before TextResource is
            // called. As a result, TEXT[5] "Front page" is never used as a default, and
            // translations stored under this section for ID 5 are not read.
            if (textID == TextIDFrontPage)
                return StatisticsTextResource.GetText(languageID, 38);

            // Reached for IDs 0–27 other than 5; any other value throws IndexOutOfRangeException
            // when TEXT is indexed.
            return TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);
        }

        /// <summary>
        /// Positional defaults: index n is the text for TextID constant n, so the order must match
        /// the constants 0 to 27. For example, index 16 is the second "Mailboxes", used for
        /// TextIDStatisticsMailboxes.
        /// </summary>
        internal static readonly string[] TEXT = new string[] { "General",
            "Configuration",
			"Statistics",
			"Administration",
			"Help",
			"Front page",
			"Quarantine",
			"Latest news",
            "Mailboxes",
            "Domains",
			"Policies",
			"Plugins",
			"Usergroups",
            "Last 24 hours",
            "Last week",
            "Last month",
			"Mailboxes",
			"Statistics e-mail",
			"Routing",
            "Update",
            "Logging",
            "Advanced",
			"Product keys",
			"Contact PellaLor",
			"About",
			"Usergroup details",
            "Overview",
            "Diagnostics"};
    }
}
