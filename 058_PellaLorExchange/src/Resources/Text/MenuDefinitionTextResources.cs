/*
 * Supplies the texts of the administration menu: one index constant per menu entry and an array of
 * English defaults at the same indexes. Lookups go through the shared TextResource under the
 * menu's section name, falling back to the array entry. The instance members serve callers that
 * reach the class through its two text-section interfaces, and GetTextStatic serves callers that
 * hold no instance.
 */
using PellaLor.Common.Resources;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.Web.Controls.Menu;

namespace PellaLor.Exchange.Resources.Text
{
    public sealed class MenuDefinitionTextResources : IExchangeTextSection, IMenuDefinitionTextSection
	{
		/// <summary>
		/// The section name passed to TextResource and returned by TextSection.
		/// </summary>
		internal const string TEXT_SECTION = "ExchangeAdministrationMenuDefinition";

        #region index

        /// <summary>
        /// Each ID is the index of its default in TEXT; IDs 0 to 25 cover the 26 entries.
        /// </summary>
        public const int TextIDGeneral = 0;

        public const int TextIDConfiguration = 1;

        public const int TextIDStatistics = 2;

        public const int TextIDAdministration = 3;

        public const int TextIDHelp = 4;

        public const int TextIDFrontPage = 5;

        public const int TextIDLatestNews = 6;

        /// <summary>
        /// Mailboxes appears again as ID 14 with the same default. The separate IDs are looked up
        /// separately, so each can be translated on its own.
        /// </summary>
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

        #endregion

        #region TEXT
        /// <summary>
        /// The order must match the IDs; the trailing comment on each entry gives its index.
        /// </summary>
        internal static readonly string[] TEXT = new string[]
		    {
			      "General"				                                        //- 0
            , "Configuration"		                                    //- 1
            , "Statistics"			                                    //- 2
            , "Administration"	                                    //- 3
            , "Help"				                                        //- 4

			      , "Front page"		                                    //- 5
            , "Latest news"			                                  //- 6
            , "Mailboxes"			                                    //- 7
            , "Policies"			                                    //- 8 
            , "Plugins"				                                    //- 9
			      , "Usergroups"			                                  //- 10
			      , "Last 24 hours"		                                  //- 11
			      , "Last week"			                                    //- 12
			      , "Last month"		                                    //- 13
			      , "Mailboxes"			                                    //- 14
			      , "Statistics e-mail"	                              //- 15
			      , "Update"			                                    //- 16
			      , "Logging"				                                  //- 17
			      , "Advanced"			                                  //- 18
            , "Product keys"		                                  //- 19
            , "Contact PellaLor"                               //- 20
            , "About"                                             //- 21
            , "Usergroup details"                                 //- 22
            , "Toolbars"                                          //- 23
            , "Diagnostics"                                       //- 24
            , "Overview"                                          //- 25
		    };
        #endregion

        #region get Text
        /// <summary>
        /// The section name, for callers that hold only the interface.
        /// </summary>
        public string TextSection { get { return TEXT_SECTION; } }

        public string GetText(int languageID, int textID)
        {
            // Delegates to the static method, so instance and static lookups always return the
            // same text.
            return GetTextStatic(languageID, textID);
        }

        public static string GetTextStatic(int languageID, int textID)
        {
            // TEXT[textID] is evaluated first, so an ID outside 0 to 25 throws
            // IndexOutOfRangeException before any lookup.
            return TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);
        }
		#endregion
	}
}
