/*
 * Maps statistics-screen text IDs to built-in English strings and returns display text by passing
 * language, section, ID and that string to the shared TextResource lookup. The integer constants
 * are used both as public IDs and as indexes into the TEXT array, so each constant's value must
 * equal the position of its string. GetText sends the four tooltip-description IDs through
 * string.Format, filling in HTML line breaks and italic labels. It builds those labels by calling
 * itself with plain label IDs. Every other ID is returned straight from the lookup.
 */
namespace PellaLor.Common.Web.Controls.Resources.Text
{
    public static class StatisticsTextResource
    {
        /// <summary>
        /// Passed as the section argument on every lookup, so all IDs below are scoped to this one
        /// section.
        /// </summary>
        private const string TEXT_SECTION ="CommonStatistics";

        // Graph
        public const int TextIDToday = 0 ;
        public const int TextIDLastWeek = 1;
        public const int TextIDLastMonth = 2;
        public const int TextIDStatisticsFromStartDateToEndDate = 3;
        public const int TextIDRatio = 4;
        public const int TextIDIgnored = 5;
        public const int TextIDBlocked = 6;
        public const int TextIDProcessed = 7;
        public const int TextIDTimeSaved = 8;
        public const int TextIDNumberSeconds = 9;
        public const int TextIDNumberMinutes = 10;
        public const int TextIDNumberHours = 11;
        public const int TextIDNumberDays = 12;
        public const int TextIDNumberMonths = 13;
        public const int TextIDNumberYears = 14;
        /// <summary>
        /// Weeks is 15, after years at 14, and the "|NUMBER| weeks" string sits at index 15 to
        /// match, so new units must be appended rather than inserted.
        /// </summary>
        public const int TextIDNumberWeeks = 15;
        public const int TextIDMoneySaved = 16;

        public const int TextIDGlobalStatistics = 17;
        public const int TextIDTodaysStatistics = 18;
        public const int TextIDLastWeeksStatistics = 19;
        public const int TextIDLastMonthsStatistics = 20;
        public const int TextIDCustomPeriodsStatistics = 21;
        public const int TextIDFilterNameStatistics = 22;

        public const int TextIDCustomPeriod = 23;

        /// <summary>
        /// Index 24 holds "Statistics for |date|"; as with the other pipe tokens, GetText returns
        /// |date| unreplaced.
        /// </summary>
        public const int TextIDStatisticsForDate = 24;

        public const int TextIDStatisticsGraphToolTipTitle = 25;
        public const int TextIDStatisticsGraphToolTipDescription = 26;

        public const int TextIDFilterToolTipDescription = 27;
        public const int TextIDPeriodToolTipDescription = 28;
        public const int TextIDGlobalStatisticsToolTipDescription = 29;

        public const int TextIDMailboxDetails = 30;
        public const int TextIDFullname = 31;
        public const int TextIDUsername = 32;
        public const int TextIDEmailAddress = 33;

        public const int TextIDMailboxDetailsToolTipDescription = 34;

        public const int TextIDUnknownUser = 35;
        public const int TextIDPeriodsStatistics = 36;    
        public const int TextIDLast24Hours = 37;


        /// <summary>
        /// Holds 38 entries, indexes 0 to 37, lined up with the constants above. Tokens such as
        /// |BR|, |NUMBER| and |FILTERNAME| are plain text here and are not the {n} markers that
        /// string.Format fills.
        /// </summary>
        private static readonly string[] TEXT = new string[]{"Today", "Last week", "Last month", 
            "Statistics from |startdate| to |enddate|", "Ratio", "Ignored", "Blocked", "Processed", 
            "Time saved", "|NUMBER| seconds", "|NUMBER| minutes", "|NUMBER| hours", "|NUMBER| days", 
            "|NUMBER| months", "|NUMBER| years", "|NUMBER| weeks", "Money saved", "Global statistics", 
            "Today's statistics", "Last week's statistics", "Last month's statistics", "Custom period's statistics", 
            "|FILTERNAME| statistics","Custom period","Statistics for |date|", 
            "Statistics graph","The statistics graph displays time graduated e-mail filtering activity. In detail, the graph displays the amount of SPAM using the following legends:|BR||PROCESSED|: The number of e-mails processed|BR||IGNORED|: The number of e-mails that has been ignored (i.e. a filter has explicitly marked them as non-spam)|BR||BLOCKED|: The number of e-mails that has been blocked (i.e. a filter has explicitly marked them as spam)|BR||RATIO|: The amount of SPAM in %",
            "The |FILTERNAME STATISTICS| shows the overall filtering done by the filter in the period chosen.|BR||PROCESSED|: The number of e-mails processed by this filter|BR||BLOCKED|: The number of e-mails that has been blocked by this filter (i.e. spam)|BR||IGNORED|: The number of e-mails that has been ignored by this filter (i.e. non-spam)|BR||RATIO|: The amount of SPAM count by this filter|BR||MONEYSAVED|: An estimated amount of money saved by using this filter|BR||TIMESAVED|: An estimated amount of time by using this filter",
            "The |PERIOD STATISTICS| shows the overall filtering done by all filters in the period chosen.|BR||PROCESSED|: The number of e-mails processed by all filters|BR||BLOCKED|: The number of e-mails that has been blocked by all filters (i.e. a filter has explicitly marked them as spam)|BR||IGNORED|: The number of e-mails that has been ignored by all filters (i.e. a filter has explicitly marked them as non-spam)|BR||RATIO|: The amount of SPAM count by all filters filter|BR||MONEYSAVED|: An estimated amount of money saved by all filters|BR||TIMESAVED|: An estimated amount of time by all filters",
            "The Global statistics shows the overall filtering done by all filters in since the installation of |SOLUTION NAME|.|BR||PROCESSED|: The number of e-mails processed by all filters|BR||BLOCKED|: The number of e-mails that has been blocked by all filters (i.e. a filter has explicitly marked them as spam)|BR||IGNORED|: The number of e-mails that has been ignored by all filters (i.e. a filter has explicitly marked them as non-spam)|BR||RATIO|: The amount of SPAM count by all filters filter|BR||MONEYSAVED|: An estimated amount of money saved by all filters|BR||TIMESAVED|: An estimated amount of time by all filters",
            "Mailbox details", "Full name", "Username", 
            "E-mail addresses", "The Mailbox details shows a short description about the mailbox chosen", 
            "Unknown user","Period's statistics","Last 24 hours"};


        /// <summary>
        /// TEXT[textID] is evaluated before any lookup, so an ID below 0 or above 37 throws
        /// IndexOutOfRangeException. The recursive calls use only label IDs (4 to 8 and 16), which
        /// reach the final return, so recursion stops after one level.
        /// </summary>
        public static string GetText(int languageID, int textID)
        {
            // Supplies eight arguments, {0} to {7}: {0} is a double line break, then the italic
            // labels Processed, Ignored, Blocked and Ratio, each preceded by another break.
            // Substitution only happens where the looked-up text holds {n} markers; the built-in
            // string uses pipe tokens, which pass through string.Format unchanged.
            if (textID == TextIDStatisticsGraphToolTipDescription)
            {
                // The string[] binds to the params object[] through array covariance, so each
                // element becomes one positional argument.
                return string.Format(PellaLor.Common.Resources.Text.TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]),
                    new string[] 
                    {
                        "<br/><br/>",
                        "<i>" + GetText(languageID, TextIDProcessed) + "</i>", "<br/><br/>", 
                        "<i>" + GetText(languageID, TextIDIgnored) + "</i>", "<br/><br/>", 
                        "<i>" + GetText(languageID, TextIDBlocked) + "</i>", "<br/><br/>", 
                        "<i>" + GetText(languageID, TextIDRatio) + "</i>"
                    });
            }
            // Supplies thirteen arguments, {0} to {12}. {0} is the literal token |FILTERNAME|, and
            // each label gets a literal icon token such as |PROCESSEDICON|, so those tokens stay
            // in the returned text. The label order here is Processed, Blocked, Ignored, Ratio,
            // Money saved, Time saved, unlike the graph tooltip.
            if (textID == TextIDFilterToolTipDescription)
            {
                return string.Format(PellaLor.Common.Resources.Text.TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]),
                    new string[] 
                    {
                        "|FILTERNAME|", "<br/><br/>", "|PROCESSEDICON|<i>" + GetText(languageID, TextIDProcessed) + "</i>", 
                        "<br/><br/>", "|BLOCKEDICON|<i>" + GetText(languageID, TextIDBlocked) + "</i>", 
                        "<br/><br/>", "|IGNOREDICON|<i>" + GetText(languageID, TextIDIgnored) + "</i>", 
                        "<br/><br/>", "|RATIOICON|<i>" + GetText(languageID, TextIDRatio) + "</i>", 
                        "<br/><br/>", "|MONEYSAVEDICON|<i>" + GetText(languageID, TextIDMoneySaved) + "</i>", 
                        "<br/><br/>", "|TIMESAVEDICON|<i>" + GetText(languageID, TextIDTimeSaved) + "</i>"
                    });
            }
            // Same thirteen-argument layout as the filter tooltip, except that {0} is the literal
            // token |PERIODNAME|.
            if (textID == TextIDPeriodToolTipDescription)
            {
                return string.Format(PellaLor.Common.Resources.Text.TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]),
                    new string[] 
                    {
                        "|PERIODNAME|", "<br/><br/>", "|PROCESSEDICON|<i>" + GetText(languageID, TextIDProcessed) + "</i>", 
                        "<br/><br/>", "|BLOCKEDICON|<i>" + GetText(languageID, TextIDBlocked) + "</i>", 
                        "<br/><br/>", "|IGNOREDICON|<i>" + GetText(languageID, TextIDIgnored) + "</i>", 
                        "<br/><br/>", "|RATIOICON|<i>" + GetText(languageID, TextIDRatio) + "</i>", 
                        "<br/><br/>", "|MONEYSAVEDICON|<i>" + GetText(languageID, TextIDMoneySaved) + "</i>", 
                        "<br/><br/>", "|TIMESAVEDICON|<i>" + GetText(languageID, TextIDTimeSaved) + "</i>"
                    });
            }
            // Same layout again, but {0} is a fixed product-name string instead of a pipe token,
            // so no later replacement is needed for it.
            if (textID == TextIDGlobalStatisticsToolTipDescription)
            {
                return string.Format(PellaLor.Common.Resources.Text.TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]),
                    new string[] 
                    {
                        "PellaLor Exchange Module", 
                        "<br/><br/>", "|PROCESSEDICON|<i>" + GetText(languageID, TextIDProcessed) + "</i>", 
                        "<br/><br/>", "|BLOCKEDICON|<i>" + GetText(languageID, TextIDBlocked) + "</i>", 
                        "<br/><br/>", "|IGNOREDICON|<i>" + GetText(languageID, TextIDIgnored) + "</i>", 
                        "<br/><br/>", "|RATIOICON|<i>" + GetText(languageID, TextIDRatio) + "</i>", 
                        "<br/><br/>", "|MONEYSAVEDICON|<i>" + GetText(languageID, TextIDMoneySaved) + "</i>", 
                        "<br/><br/>", "|TIMESAVEDICON|<i>" + GetText(languageID, TextIDTimeSaved) + "</i>"
                    });
            }
         // Every ID other than the four tooltip descriptions goes straight to the shared lookup
         // with its built-in string.
         return PellaLor.Common.Resources.Text.TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);
        }
    }
}
