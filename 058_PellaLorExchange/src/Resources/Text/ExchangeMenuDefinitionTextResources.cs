/*
 * Supplies the localized labels of the Exchange administration menu. Each label has a numeric ID
 * that is also its position in an array of English default texts. Lookups go to the shared text
 * resource under this class's section name, with the array entry as the fallback; the front-page
 * label instead comes from the statistics text resource.
 */
namespace PellaLor.Exchange.Resources.Text
{
	using PellaLor.Common.Resources.Text;
	using PellaLor.Enterprise.Resources.Text;
	using PellaLor.Enterprise.Administration.Resources.Text;

	public sealed class ExchangeMenuDefinitionTextResources : IExchangeTextSection, IMenuDefinitionTextSection
	{
		/// <summary>
		/// Section name under which TextResource looks up every label except the front page.
		/// </summary>
		const string TEXT_SECTION = "ExchangeAdministrationMenuDefinition";
		/// <summary>
		/// Each ID must equal the position of its English default in TEXT below; for example,
		/// TextIDQuarantine is 26, the last of the 27 entries.
		/// </summary>
		public const int TextIDGeneral = 0;
		public const int TextIDConfiguration = 1;
		public const int TextIDStatistics = 2;
		public const int TextIDAdministration = 3;
		public const int TextIDHelp = 4;
        public const int TextIDFrontPage = 5;
        public const int TextIDLatestNews = 6;
        public const int TextIDMailboxes = 7;
        public const int TextIDPolicies = 8;
        public const int TextIDPlugins = 9;
        public const int TextIDUsergroups = 10;
        public const int TextIDStatisticsLast24Hours = 11;
        public const int TextIDStatisticsLastWeek = 12;
        public const int TextIDStatisticsLastMonth = 13;
        public const int TextIDStatisticsMailboxes = 14;
        public const int TextIDStatisticsEmail = 15;
        public const int TextIDUpdate = 16;
        public const int TextIDLogging = 17;
        public const int TextIDAdvanced = 18;
        public const int TextIDProductKeys = 19;
        public const int TextIDContactPellaLor = 20;
        public const int TextIDAbout = 21;
        public const int TextIDUsergroupDetails = 22;
        public const int TextIDToolbars = 23;
        public const int TextIDDiagnostics = 24;
        public const int TextIDOverview = 25;
        public const int TextIDQuarantine = 26;

        /// <summary>
        /// A new label needs a new ID constant and its default appended at the matching position.
        /// Two positions, 7 and 14, both hold "Mailboxes".
        /// </summary>
        static readonly string[] TEXT =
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
                "Toolbars",
                "Diagnostics",
				"Overview",
                "Quarantine"
			};

		public ExchangeMenuDefinitionTextResources()
		{   
		}

        #region ITextSection interface implementation.
        public string TextSection
        {
            get
            {
                return TEXT_SECTION;
            }
        }

        /// <summary>
        /// Instance entry point for the text section interface; it just forwards to GetTextStatic.
        /// </summary>
        public string GetText(int languageID,
            int textID)
        {
			return GetTextStatic(languageID,textID);
        }
        #endregion

        /// <summary>
        /// TextIDFrontPage is answered by StatisticsTextResource entry 38, so the "Front page"
        /// entry of TEXT is never read here. Every other ID reads TEXT[textID] to build the call,
        /// so an ID outside 0 to 26 throws IndexOutOfRangeException before any lookup takes place.
        /// </summary>
        public static string GetTextStatic(int languageID,int textID)
		{
			switch (textID)
			{
				case TextIDFrontPage:
				{
					return StatisticsTextResource.GetText(languageID, 38);
				}
				default:
				{
					return TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]); 
				}
			}
		}

	} // end of public sealed class ExchangeMenuDefinitionTextResources : IExchangeTextSection, IMenuDefinitionTextSection
} // end of namespace PellaLor.Exchange.Resources.Text
