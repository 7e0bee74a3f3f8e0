/*
 * Holds the statistics page texts in one section, with an English fallback for each of the 24
 * positions in TEXT. GetText hands the id both to TextResource and to TEXT as an index, so an id,
 * its constant and its array position are the same number. This method applies no string.Format of
 * its own, so the pipe-delimited tokens in the longer description texts pass through it untouched.
 */
namespace PellaLor.Enterprise.Administration.Resources.Text
{
    #region Namespace using directives

    using PellaLor.Common;
    using PellaLor.Common.Resources.Text;
    using PellaLor.Enterprise.Resources;
    using PellaLor.Enterprise.Resources.Text;

    #endregion


    /// <summary>
    /// Although the class implements IEnterpriseTextSection, every member shown is static, so
    /// callers reach the texts through the type rather than through an instance.
    /// </summary>
    internal sealed class EnterpriseStatisticsTextResources : IEnterpriseTextSection
    {
#region TEXT_SECTION
        /// <summary>
        /// Sent with every lookup, so all ids below share this one section name.
        /// </summary>
        private const string TEXT_SECTION = "EnterpriseStatistics";
#endregion TEXT_SECTION

#region TEXT Ids
/* TextIDPageTitle */
		internal const int TextIDPageTitle = 0;

/* TextIDPageDescription */
		internal const int TextIDPageDescription = 1;

/* TextIDMailboxes */
		internal const int TextIDMailboxes = 2;

/* TextIDStatisticsEmail */
		internal const int TextIDStatisticsEmail = 3;

/* TextIDBuildStatistics */
		internal const int TextIDBuildStatistics = 4;

/* TextIDFromDate */
		internal const int TextIDFromDate = 5;

/* TextIDToDate */
		internal const int TextIDToDate = 6;

/* TextIDCustomPeriodDescription */
		internal const int TextIDCustomPeriodDescription = 7;

/* TextIDShowAll */
		internal const int TextIDShowAll = 8;

/* TextIDShowTop10 */
		internal const int TextIDShowTop10 = 9;

/* The period buttons of the statistics page (after the description entries) */
		internal const int TextIDButtonYesterday = 21;
		/// <summary>
		/// Month and Today follow Yesterday at 22 and 23, and these values must match the last
		/// three TEXT positions.
		/// </summary>
		internal const int TextIDButtonMonth = 22;
		internal const int TextIDButtonToday = 23;

#endregion TEXT Ids

        /// <summary>
        /// Ids 0 to 9 and the period buttons (21 to 23) have constants; TEXT holds further description entries
        /// between them that are reachable only by passing their raw index.
        /// </summary>
        internal static string GetText(int languageID, int textID)
        {
            // The fallback is read before TextResource runs, so any id outside 0 to 23, including
            // a negative one, throws IndexOutOfRangeException. No id here receives format
            // arguments.
            return TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID], false);
        }

        /// <summary>
        /// Position is the id. Entries 10 to 20 are descriptions without constants, and inserting
        /// or removing one shifts the button texts away from 21 to 23. The labels are not unique,
        /// because positions 18 and 19 reuse the labels of 13 and 14, so count positions instead of
        /// trusting the labels. For example, the text about clicking a mailbox sits at 18, not 13.
        /// </summary>
        private static readonly string[] TEXT = new string[] 
        {           
    /* TextIDPageTitle */
		    "Statistics",

	/* TextIDPageDescription */
		    "Provides statistical information about the processing of e-mails",

	/* TextIDMailboxes */
		    "Mailboxes",

	/* TextIDStatisticsEmail */
		    "Statistics e-mail",

	/* TextIDBuildStatistics */
		    "Build statistics",

	/* TextIDFromDate */
		    "From date",

	/* TextIDToDate */
		    "To date",

	/* TextIDCustomPeriodDescription */
		    "Input a date interval to retrieve statistics for the given period. Note: If the \"from date\" or \"to date\" is more than 30 days in the past, data retrieval may take longer than other types of statistics.",

	/* TextIDShowAll */
		    "Show all",

	/* TextIDShowTop10 */
		    "Show top 10",

	/* TextIDSectionDescription */
		    "|P|The |STATISTICS| section is conveniently divided into commonly used feature sets.|/P||P|Each feature set uses graphs and numbers to show the changes of e-mail filtering through a given time frame - with each divided into |INBOUND|, |OUTBOUND| and |INTERNAL|.|/P|",

	/* TextIDSummaryDescription */
		    "This section provides various graphical overviews of current e-mail filtering compared with a previous date.",

	/* TextIDDetailedDescription */
		    "This section provides a combined graphical and numerical overview of the |TIME PERIOD| of e-mail filtering.",

	/* TextIDMailboxesDescription */
		    "This section displays a top 10 list of the mailboxes that have processed, blocked or ignored the most e-mails.",

	/* TextIDStatisticsEmailDescription */
		    "To ease monitoring of e-mail filtering this section also allows you to maintain a list of e-mail addresses that should receive daily, weekly and / or monthly reports with graphical and numerical information about e-mail filtering of mailboxes.",

	/* TextIDDetailedNumbersDescription */
		    "|P|The view is divided into groups of numbers with each describing the filtering statistics in numbers for a given time period. The numbers shown in each section are described as follows:|/P|",

	/* TextIDSummaryViewDescription */
		    "This view displays a number of graphs that shows the relative e-mail filtering against a dataset.|BR|For example it displays the relative e-mail filtering for the |LAST 24 HOURS VERSUS 48 HOURS AGO| and thereby provide a graphical view of whether e-mail processing / blockage or ignorance has increased or decreased.",

	/* TextIDDetailedViewDescription */
		    "It is possible to change the type of statistics shown by choosing a different type of statistics in the drop down box.|BR|For example instead of |LAST 24 HOURS VERSUS 48 HOURS AGO| it is possible to have |LAST WEEK VERSUS 2 WEEKS AGO| shown.",

	/* TextIDMailboxesDescription */
		    "Clicking a given mailbox will display more detailed statistics for the given mailbox.",

	/* TextIDStatisticsEmailDescription */
		    "Those people that wish to receive e-mail notifications, either enter their e-mail address in the field or click the |CHOOSE_EXISTING_USER| to select an already known mailbox e-mail address.",

	/* TextIDStatisticsNotificationTypeDescription */
		    "When one or more e-mail addresses has been added to the system, you can choose which type of notifications each recipient should receive.",

	/* TextIDButtonYesterday */
		    "Yesterday",

	/* TextIDButtonMonth */
		    "Month",

	/* TextIDButtonToday */
		    "Today"
        };


    }
}
