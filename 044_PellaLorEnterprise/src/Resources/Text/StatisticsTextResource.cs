/*
 * Maps integer text IDs to the texts of the statistics pages. For an ID from 0 to 83, GetText
 * queries the shared TextResource under the CommonStatistics section and passes along the English
 * entry at the same index of TEXT. Selected results then go through string.Format, which inserts
 * HTML separators, other labels or the product name. Seven IDs starting at int.MinValue never
 * index TEXT: they fetch the semicolon-joined text at 70 or 71 and return one part of it. Many
 * public constants are aliases that hold the value of an earlier ID and so return the same text.
 */
using PellaLor.Common;
using PellaLor.Common.Resources.Text;

namespace PellaLor.Enterprise.Resources.Text
{
  /// <summary>
  /// TextResource for common statistics
  /// </summary>
  public static class StatisticsTextResource
  {
    /// <summary>
    /// The name of the text section containing the actual text
    /// </summary>
    private const string TEXT_SECTION = "CommonStatistics";

    /// <summary>
    /// Each ID is the index of its English entry in TEXT, so TextIDToday = 0 goes through the
    /// default branch of GetText and is looked up as section CommonStatistics, ID 0, with "Today"
    /// passed along.
    /// </summary>
    public const int TextIDToday = 0;
    public const int TextIDLastWeek = 1;
    public const int TextIDLastMonth = 2;
    /// <summary>
    /// This entry holds the tokens |startdate| and |enddate|; GetText returns it through the inner
    /// default case, so both tokens come back in place for the caller to fill.
    /// </summary>
    public const int TextIDStatisticsFromStartDateToEndDate = 3;
    /// <summary>
    /// 4 is also the label that GetText inserts last into the graph tooltip at 26 and into the
    /// ratio description at 63.
    /// </summary>
    public const int TextIDRatio = 4;
    public const int TextIDIgnored = 5;
    public const int TextIDBlocked = 6;
    /// <summary>
    /// 7 is the first label inserted into the tooltips at 26 and 27 and the argument of the
    /// processed description at 60.
    /// </summary>
    public const int TextIDProcessed = 7;
    public const int TextIDTimeSaved = 8;
    /// <summary>
    /// IDs 9 to 15 are "|NUMBER| unit" texts that GetText returns with the |NUMBER| token
    /// unchanged; weeks is 15 and comes after years at 14.
    /// </summary>
    public const int TextIDNumberSeconds = 9;
    public const int TextIDNumberMinutes = 10;
    public const int TextIDNumberHours = 11;
    public const int TextIDNumberDays = 12;
    public const int TextIDNumberMonths = 13;
    public const int TextIDNumberYears = 14;
    public const int TextIDNumberWeeks = 15;
    /// <summary>
    /// 16 is also the label that GetText inserts into the filter tooltip at 27 and into the money
    /// saved description at 64.
    /// </summary>
    public const int TextIDMoneySaved = 16;
    public const int TextIDGlobalStatistics = 17;
    public const int TextIDTodaysStatistics = 18;
    public const int TextIDLastWeeksStatistics = 19;
    public const int TextIDLastMonthsStatistics = 20;
    public const int TextIDCustomPeriodsStatistics = 21;
    /// <summary>
    /// The |FILTERNAME| token stays in the returned text.
    /// </summary>
    public const int TextIDFilterNameStatistics = 22;
    public const int TextIDCustomPeriod = 23;
    public const int TextIDStatisticsForDate = 24;
    /// <summary>
    /// 25 is a plain title returned as looked up; the description at 26 is the one that GetText
    /// formats.
    /// </summary>
    public const int TextIDStatisticsGraphToolTipTitle = 25;
    /// <summary>
    /// GetText formats this entry with eight arguments: positions 0, 2, 4 and 6 get
    /// "&lt;br/&gt;&lt;br/&gt;", and positions 1, 3, 5 and 7 get the italic labels of 7, 5, 6 and
    /// 4, in that order.
    /// </summary>
    public const int TextIDStatisticsGraphToolTipDescription = 26;
    /// <summary>
    /// Formatted with thirteen arguments: position 0 is the literal "|FILTERNAME|", then each of
    /// six icon-token-plus-italic-label pairs for 7, 6, 5, 4, 16 and 8 follows a
    /// "&lt;br/&gt;&lt;br/&gt;".
    /// </summary>
    public const int TextIDFilterToolTipDescription = 27;
    /// <summary>
    /// Formatted so that the result still contains placeholders {0} to {5} for a later
    /// string.Format by the caller.
    /// </summary>
    public const int TextIDPeriodToolTipDescription = 28;
    /// <summary>
    /// Shares its formatting case with 51; it differs from the period case at 28 only in taking the
    /// product name at position 0.
    /// </summary>
    public const int TextIDGlobalStatisticsToolTipDescription = 29;
    /// <summary>
    /// 30 is also the value of TextIDTableGraphMailboxTable, and 34 that of
    /// TextIDTableGraphMailboxTableHelp.
    /// </summary>
    public const int TextIDMailboxDetails = 30;
    public const int TextIDFullname = 31;
    public const int TextIDUsername = 32;
    public const int TextIDEmailAddress = 33;
    public const int TextIDMailboxDetailsToolTipDescription = 34;
    public const int TextIDUnknownUser = 35;
    public const int TextIDPeriodsStatistics = 36;
    /// <summary>
    /// TextIDWord_Last24 and TextIDSetLast24 below hold the same value 37, so they return this
    /// text.
    /// </summary>
    public const int TextIDLast24Hours = 37;
    public const int TextIDOverview = 38;
    /// <summary>
    /// IDs 39 to 48 pair an hours form and a days form for each figure, and each keeps its |NUMBER|
    /// token.
    /// </summary>
    public const int TextIDIgnoredNumberHoursAgo = 39;
    public const int TextIDIgnoredNumberDaysAgo = 40;
    public const int TextIDBlockedNumberHoursAgo = 41;
    public const int TextIDBlockedNumberDaysAgo = 42;
    public const int TextIDProcessedNumberHoursAgo = 43;
    public const int TextIDProcessedNumberDaysAgo = 44;
    public const int TextIDNonSpamNumberHoursAgo = 45;
    public const int TextIDNonSpamNumberDaysAgo = 46;
    public const int TextIDRatioNumberHoursAgo = 47;
    public const int TextIDRatioNumberDaysAgo = 48;
    /// <summary>
    /// 49 is also the value of TextIDWord_PleaseNote, so that alias returns this "Non-spam" text.
    /// </summary>
    public const int TextIDNonSpam = 49;
    public const int TextIDTotalStatistics = 50;
    /// <summary>
    /// Handled by the same case as 29, so it receives the product name and the same placeholder
    /// handling.
    /// </summary>
    public const int TextIDTotalStatisticsToolTipDescription = 51;
    public const int TextIDGlobalCommunityStatistics = 52;
    public const int TextIDTypeOfStatistics = 53;
    /// <summary>
    /// Six comparison labels, 54 to 59, returned unchanged.
    /// </summary>
    public const int TextIDLast24HoursVersus48HoursAgo = 54;
    public const int TextIDLast24HoursVersus7DaysAgo = 55;
    public const int TextIDLast24HoursVersus1MonthAgo = 56;
    public const int TextIDLastWeekVersus2WeeksAgo = 57;
    public const int TextIDLastWeekVersus1MonthAgo = 58;
    public const int TextIDLastMonthVersus2MonthsAgo = 59;
    /// <summary>
    /// Formatted with the text of 7 as argument 0; the English entry starts with the |PROCESSED|
    /// token and has no {0}, so for that entry Format returns it as is.
    /// </summary>
    public const int TextIDProcessedDescription = 60;
    public const int TextIDBlockedDescription = 61;
    public const int TextIDIgnoredDescription = 62;
    public const int TextIDRatioDescription = 63;
    public const int TextIDMoneySavedDescription = 64;
    /// <summary>
    /// 64 and 65 take a second argument, the product name, in place of {1}.
    /// </summary>
    public const int TextIDTimeSavedDescription = 65;
    public const int TextIDEstimatedSavings = 66;
    /// <summary>
    /// 67 is shared by TextIDTrending_SpamRatio and TextIDTableGraphSpamRatio.
    /// </summary>
    public const int TextIDSpamRatio = 67;
    public const int TextIDAntivirusFiltering = 68;
    public const int TextIDSpamFiltering = 69;
    /// <summary>
    /// The public IDs jump from 69 to 72 because 70 and 71 belong to the private combined texts
    /// declared further down.
    /// </summary>
    public const int TextIDPercentageOfBlockedAndOrQuarantinedEmails = 72;
    public const int TextIDNumberOfProcessedEmailsOverTime = 73;
    public const int TextIDMoneySavedEstimated = 74;
    public const int TextIDTimeSavedEstimated = 75;
    /// <summary>
    /// 76 is the last public ID declared in this run; 77 to 83 are declared among the aliases
    /// below.
    /// </summary>
    public const int TextIDNumberOfBlockedEmailsOverTime = 76;

    /// <summary>
    /// The names the administration's mailbox chart grid gives the column captions above.
    /// </summary>
    public const int TextIDWord_Processed = TextIDProcessed;
    /// <summary>
    /// Each TextIDWord or TextIDCaption constant is assigned from a base ID, so it has the same
    /// value and GetText returns the same text; changing the base constant moves the alias with it.
    /// </summary>
    public const int TextIDWord_Blocked = TextIDBlocked;
    public const int TextIDWord_Ignored = TextIDIgnored;
    public const int TextIDWord_Ratio = TextIDRatio;
    public const int TextIDCaption_TimeSaved = TextIDTimeSaved;
    public const int TextIDCaption_MoneySaved = TextIDMoneySaved;
    /// <summary>
    /// Its value is 49, so GetText returns the "Non-spam" entry.
    /// </summary>
    public const int TextIDWord_PleaseNote = TextIDNonSpam;

    /// <summary>
    /// The names the administration's statistics page gives the texts above, and the captions of its panels, period buttons and
    /// tables (77 to 83).
    /// </summary>
    public const int TextIDDialog_Statistics = TextIDStatisticsFromStartDateToEndDate;
    /// <summary>
    /// Value 50, the "Total statistics" entry; the next line has value 17, "Global statistics".
    /// </summary>
    public const int TextIDHeader_StatisticsTotal = TextIDTotalStatistics;
    public const int TextIDHeader_StatisticsGlobal = TextIDGlobalStatistics;
    /// <summary>
    /// Value 14, so this returns the "|NUMBER| years" entry with its token; the Month to Second
    /// aliases below likewise return the |NUMBER| texts at 13 down to 9.
    /// </summary>
    public const int TextIDWord_Year = TextIDNumberYears;
    public const int TextIDWord_Month = TextIDNumberMonths;
    public const int TextIDWord_Day = TextIDNumberDays;
    public const int TextIDWord_Hour = TextIDNumberHours;
    public const int TextIDWord_Minute = TextIDNumberMinutes;
    public const int TextIDWord_Second = TextIDNumberSeconds;
    /// <summary>
    /// Value 37; the next two lines reuse 1 and 2.
    /// </summary>
    public const int TextIDWord_Last24 = TextIDLast24Hours;
    public const int TextIDWord_LastWeek = TextIDLastWeek;
    public const int TextIDWord_LastMonth = TextIDLastMonth;
    /// <summary>
    /// Same value 67 as the next line, so both return "Spam ratio".
    /// </summary>
    public const int TextIDTrending_SpamRatio = TextIDSpamRatio;
    public const int TextIDTableGraphSpamRatio = TextIDSpamRatio;
    /// <summary>
    /// TextIDSetToday to TextIDSetLast24 reuse 0, 1, 2 and 37.
    /// </summary>
    public const int TextIDSetToday = TextIDToday;
    public const int TextIDSetLastWeek = TextIDLastWeek;
    public const int TextIDSetLastMonth = TextIDLastMonth;
    public const int TextIDSetLast24 = TextIDLast24Hours;
    public const int TextIDTableGraphMailboxTable = TextIDMailboxDetails;
    public const int TextIDTableGraphMailboxTableHelp = TextIDMailboxDetailsToolTipDescription;
    /// <summary>
    /// 77 to 83 are new indexes with their own TEXT entries, "Day" through "Export mailboxes"; TEXT
    /// ends at index 83, so a new ID needs an entry appended at its index.
    /// </summary>
    public const int TextIDPanel_Day = 77;
    public const int TextIDPanel_Year = 78;
    public const int TextIDColumn_Total = 79;
    public const int TextIDSetMax = 80;
    public const int TextIDExportTable = 81;
    public const int TextIDSetHelpVideo = 82;
    /// <summary>
    /// 83 is the highest index that TEXT holds.
    /// </summary>
    public const int TextIDTableGraphMailboxExport = 83;

    /// <summary>
    /// The five-part semicolon-joined text read by the sentinel cases from Whitelisted to Received
    /// in GetText.
    /// </summary>
    private const int TextIDWhitelistedBlacklistedInboundBlockedPassedReceived = 70;
    /// <summary>
    /// The two-part text read by the VirusFilters and SpamFilters cases.
    /// </summary>
    private const int TextIDVirusFiltersSpamFilters = 71;

    // Static feature texts
    public const int TextIDWhitelisted = int.MinValue;
    /// <summary>
    /// These values count up from int.MinValue, far below 0, so none can equal a TEXT index; they
    /// mean something only through the cases at the top of GetText.
    /// </summary>
    public const int TextIDBlacklisted = int.MinValue + 1;
    public const int TextIDInbound = int.MinValue + 2;
    public const int TextIDPassed = int.MinValue + 3;
    public const int TextIDReceived = int.MinValue + 4;
    public const int TextIDVirusFilters = int.MinValue + 5;
    /// <summary>
    /// int.MinValue + 6 is the last sentinel; a new one needs its own case, or it reaches
    /// TEXT[textID] and throws.
    /// </summary>
    public const int TextIDSpamFilters = int.MinValue + 6;

    /// <summary>
    /// The text array.
    /// </summary>
    private static readonly string[] TEXT = new string[] {
                                                           // = 0 
                                                           "Today",
                                                           // = 1 									
                                                           "Last week",
                                                           // = 2
                                                           "Last month",
                                                           // = 3
                                                           "Statistics from |startdate| to |enddate|",
                                                           // = 4
                                                           "Ratio",
                                                           // = 5
                                                           "Ignored",
                                                           // = 6
                                                           "Blocked",
                                                           // = 7
                                                           "Processed",
                                                           // = 8
                                                           "Time saved",
                                                           // = 9
                                                           "|NUMBER| seconds",
                                                           // = 10
                                                           "|NUMBER| minutes",
                                                           // = 11
                                                           "|NUMBER| hours",
                                                           // = 12
                                                           "|NUMBER| days",
                                                           // = 13
                                                           "|NUMBER| months",
                                                           // = 14
                                                           "|NUMBER| years",
                                                           // = 15
                                                           "|NUMBER| weeks",
                                                           // = 16
                                                           "Money saved",
                                                           // = 17
                                                           "Global statistics",
                                                           // = 18
                                                           "Today's statistics",
                                                           // = 19
                                                           "Last week's statistics",
                                                           // = 20
                                                           "Last month's statistics",
                                                           // = 21
                                                           "Custom period's statistics",
                                                           // = 22
                                                           "|FILTERNAME| statistics",
                                                           // = 23
                                                           "Custom period",
                                                           // = 24
                                                           "Statistics for |date|",
                                                           // = 25
                                                           "Statistics graph",
                                                           // = 26
                                                           "The statistics graph displays time graduated e-mail filtering activity. " +
                                                           "In detail, the graph displays the amount of SPAM using the following legends:" +
                                                            "|BR||PROCESSED|: The number of e-mails processed" +
                                                            "|BR||IGNORED|: The number of e-mails that has been ignored (i.e. a filter has explicitly marked them as non-spam)" +
                                                            "|BR||BLOCKED|: The number of e-mails that has been blocked (i.e. a filter has explicitly marked them as spam)" +
                                                           "|BR||RATIO|: The amount of SPAM in %",
                                                           // = 27
                                                           "The |FILTERNAME STATISTICS| shows the overall filtering done by the filter in the period chosen." +
                                                            "|BR||PROCESSED|: The number of e-mails processed by this filter" +
                                                            "|BR||BLOCKED|: The number of e-mails that has been blocked by this filter (i.e. spam)" +
                                                            "|BR||IGNORED|: The number of e-mails that has been ignored by this filter (i.e. non-spam)" +
                                                            "|BR||RATIO|: The amount of SPAM count by this filter" +
                                                            "|BR||MONEYSAVED|: An estimated amount of money saved by using this filter" +
                                                            "|BR||TIMESAVED|: An estimated amount of time by using this filter",
                                                           // = 28
                                                           "The |PERIOD STATISTICS| shows the overall filtering done by all filters in the period chosen." +
                                                            "|BR||PROCESSED|: The number of e-mails processed by all filters" +
                                                            "|BR||BLOCKED|: The number of e-mails that has been blocked by all filters (i.e. a filter has explicitly marked them as spam)" +
                                                            "|BR||IGNORED|: The number of e-mails that has been ignored by all filters (i.e. a filter has explicitly marked them as non-spam)" +
                                                            "|BR||RATIO|: The amount of SPAM count by all filters filter" +
                                                            "|BR||MONEYSAVED|: An estimated amount of money saved by all filters" +
                                                            "|BR||TIMESAVED|: An estimated amount of time by all filters",
                                                           // = 29
                                                           "The Global statistics shows the overall filtering done by all filters in since the installation of |SOLUTION NAME|." +
                                                           "|BR||PROCESSED|: The number of e-mails processed by all filters" +
                                                            "|BR||BLOCKED|: The number of e-mails that has been blocked by all filters (i.e. a filter has explicitly marked them as spam)" +
                                                            "|BR||IGNORED|: The number of e-mails that has been ignored by all filters (i.e. a filter has explicitly marked them as non-spam)" +
                                                            "|BR||RATIO|: The amount of SPAM count by all filters filter" +
                                                            "|BR||MONEYSAVED|: An estimated amount of money saved by all filters" +
                                                            "|BR||TIMESAVED|: An estimated amount of time by all filters",
                                                           // = 30
                                                           "Mailbox details",
                                                           // = 31
                                                           "Full name",
                                                           // = 32
                                                           "Username",
                                                           // = 33
                                                           "E-mail addresses",
                                                           // = 34
                                                           "The Mailbox details shows a short description about the mailbox chosen",
                                                           // = 35
                                                           "Unknown user",
                                                           // = 36
                                                           "Period's statistics",
                                                           // = 37
                                                           "Last 24 hours",
                                                           // = 38
                                                           "Overview",
                                                           // = 39
                                                           "Ignored |NUMBER| hours ago",
                                                           // = 40
                                                           "Ignored |NUMBER| days ago",
                                                           // = 41
                                                           "Blocked |NUMBER| hours ago",
                                                           // = 42
                                                           "Blocked |NUMBER| days ago",
                                                           // = 43
                                                           "Processed |NUMBER| hours ago",
                                                           // = 44
                                                           "Processed |NUMBER| days ago",
                                                           // = 45
                                                           "Non-spam |NUMBER| hours ago",
                                                           // = 46
                                                           "Non-spam |NUMBER| days ago",
                                                           // = 47
                                                           "Ratio |NUMBER| hours ago",
                                                           // = 48
                                                           "Ratio |NUMBER| days ago",
                                                           // = 49
                                                           "Non-spam",
                                                           // = 50
                                                           "Total statistics",
                                                           // = 51
                                                           "The Total statistics shows the overall filtering done by all filters in since the installation of |SOLUTION NAME|." +
                                                            "|BR||PROCESSED|: The number of e-mails processed by all filters" +
                                                            "|BR||BLOCKED|: The number of e-mails that has been blocked by all filters (i.e. a filter has explicitly marked them as spam)" +
                                                            "|BR||IGNORED|: The number of e-mails that has been ignored by all filters (i.e. a filter has explicitly marked them as non-spam)" +
                                                            "|BR||RATIO|: The amount of SPAM count by all filters filter" +
                                                            "|BR||MONEYSAVED|: An estimated amount of money saved by all filters" +
                                                            "|BR||TIMESAVED|: An estimated amount of time by all filters",
                                                           // = 52
                                                           "Global community statistics",
                                                           // = 53
                                                           "Type of statistics",
                                                           // = 54
                                                           "Last 24 hours versus 48 hours ago",
                                                           // = 55
                                                           "Last 24 hours versus 7 days ago",
                                                           // = 56
                                                           "Last 24 hours versus 1 month ago",
                                                           // = 57
                                                           "Last week versus 2 weeks ago",
                                                           // = 58
                                                           "Last week versus 1 month ago",
                                                           // = 59
                                                           "Last month versus 2 months ago",
                                                           // = 60
                                                           "|PROCESSED|: The number of e-mails that has been processed / blocked or ignored",
                                                           // = 61
                                                           "|BLOCKED|: The number of e-mails that have been classified as unwanted",
                                                           // = 62
                                                           "|IGNORED|: The number of e-mails that have been classified as safe by a specific filter",
                                                           // = 63
                                                           "|RATIO|: The amount of unwanted e-mails blocked as a percentage",
                                                           // = 64
                                                           "|MONEYSAVED|: An estimated amount of money saved by using |SOLUTION NAME|",
                                                           // = 65
                                                           "|TIMESAVED|: An estimated amount of time saved by using |SOLUTION NAME|",
                                                           // = 66
                                                           "Estimated savings",
                                                           // = 67
                                                           "Spam ratio",
                                                           // = 68
                                                           "Antivirus filtering",
                                                           // = 69
                                                           "Spam filtering",
                                                           // = 70
                                                           "Whitelisted;Blacklisted;Inbound;Passed;Received",
                                                           // = 71
                                                           "Virus filters;Spam filters",
                                                           // = 72
                                                           "Percentage of blocked and / or quarantined e-mails",
                                                           // = 73
                                                           "Number of processed e-mails over time",
                                                           // = 74
                                                           "Money saved (estimated)",
                                                           // = 75
                                                           "Time saved (estimated)",
                                                           // = 76
                                                           "Number of blocked e-mails over time",
                                                           // = 77
                                                           "Day",
                                                           // = 78
                                                           "Year",
                                                           // = 79
                                                           "Total",
                                                           // = 80
                                                           "Max",
                                                           // = 81
                                                           "Export table",
                                                           // = 82
                                                           "Help video",
                                                           // = 83
                                                           "Export mailboxes"
                                                         };


    /// <summary>
    /// Get the text from the specified text section and id
    /// </summary>
    public static string GetText(int languageID, int textID)
    {
      // Any ID not handled by the switch is used directly as a TEXT index. A value outside 0 to 83
      // throws IndexOutOfRangeException.
      switch (textID)
      {
          // Static text on feature names
        case TextIDWhitelisted:
          // Fetches ID 70 through the default branch and splits it on ';'; in the English entry
          // the parts are Whitelisted, Blacklisted, Inbound, Passed and Received, so index 0 gives
          // "Whitelisted".
          return GetText(languageID, TextIDWhitelistedBlacklistedInboundBlockedPassedReceived).Split(
            new[] {';'},
            System.
              StringSplitOptions.RemoveEmptyEntries)[0];
        // Index 1 gives "Blacklisted". RemoveEmptyEntries drops empty segments, so a translation
        // such as "a;;b;c;d" yields four parts, and index 4 would then throw
        // IndexOutOfRangeException.
        case TextIDBlacklisted:
          return GetText(languageID, TextIDWhitelistedBlacklistedInboundBlockedPassedReceived).Split(
            new[] {';'},
            System.
              StringSplitOptions.RemoveEmptyEntries)[1];
        // Index 2, "Inbound" in the English entry.
        case TextIDInbound:
          return GetText(languageID, TextIDWhitelistedBlacklistedInboundBlockedPassedReceived).Split(
            new[] {';'},
            System.
              StringSplitOptions.RemoveEmptyEntries)[2];
        // Index 3, "Passed" in the English entry.
        case TextIDPassed:
          return GetText(languageID, TextIDWhitelistedBlacklistedInboundBlockedPassedReceived).Split(
              new[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries)
            [3];
        // Index 4, "Received", the last of the five parts.
        case TextIDReceived:
          return GetText(languageID, TextIDWhitelistedBlacklistedInboundBlockedPassedReceived).Split(
              new[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries)
            [4];
        // Fetches ID 71 and takes part 0, "Virus filters" in the English entry.
        case TextIDVirusFilters:
          return GetText(languageID, TextIDVirusFiltersSpamFilters).Split(new[] {';'},
                                                                          System.StringSplitOptions.RemoveEmptyEntries)
            [0];
        // Part 1, "Spam filters"; a translation of 71 without a second non-empty part makes this
        // index throw.
        case TextIDSpamFilters:
          return GetText(languageID, TextIDVirusFiltersSpamFilters).Split(new[] {';'},
                                                                          System.StringSplitOptions.RemoveEmptyEntries)
            [1];
        default:
          // Looks the ID up under section CommonStatistics with the English entry at the same
          // index passed along; the inner switch then decides whether the result is formatted.
          string text = PellaLor.Common.Resources.Text.TextResource.GetText(languageID, TEXT_SECTION, textID,
                                                                               TEXT[textID]);
          // Only IDs 26 to 29, 51 and 60 to 65 are formatted here; every other ID returns the
          // looked-up text unchanged.
          switch (textID)
          {
            // Format replaces only {n} placeholders, and a lone { or } in the text makes it throw
            // FormatException; the English entry 26 uses |BR| and |PROCESSED|-style tokens
            // instead, so it comes back unchanged, while a text with {0} to {7} gets the
            // separators and labels in order.
            case TextIDStatisticsGraphToolTipDescription:
              // Using |SD| as Hexadecimal coding might start with e.g. |03| 
              return
                string.Format(text, "<br/><br/>", "<i>" + GetText(languageID, TextIDProcessed) + "</i>", "<br/><br/>",
                              "<i>" + GetText(languageID, TextIDIgnored) + "</i>",
                              "<br/><br/>",
                              "<i>" + GetText(languageID, TextIDBlocked) + "</i>", "<br/><br/>",
                              "<i>" + GetText(languageID, TextIDRatio) + "</i>");
            // Each label comes from a nested GetText call with the same languageID, so it is in
            // the same language as the surrounding text.
            case TextIDFilterToolTipDescription:
              // Using |SD| as Hexadecimal coding might start with e.g. |03| 
              return
                string.Format(text, "|FILTERNAME|", "<br/><br/>",
                              "|PROCESSEDICON|<i>" + GetText(languageID, TextIDProcessed) + "</i>",
                              "<br/><br/>",
                              "|BLOCKEDICON|<i>" + GetText(languageID, TextIDBlocked) + "</i>", "<br/><br/>",
                              "|IGNOREDICON|<i>" + GetText(languageID, TextIDIgnored) + "</i>",
                              "<br/><br/>",
                              "|RATIOICON|<i>" + GetText(languageID, TextIDRatio) + "</i>", "<br/><br/>",
                              "|MONEYSAVEDICON|<i>" + GetText(languageID, TextIDMoneySaved) + "</i>",
                              "<br/><br/>",
                              "|TIMESAVEDICON|<i>" + GetText(languageID, TextIDTimeSaved) + "</i>");
            // Arguments 2, 4 and so on up to 12 are the literal strings "{0}" to "{5}"; with a
            // text "{0}{1}{2}" the result is "<p>Period's statistics</p><p>{0}</p>", which leaves
            // {0} for the caller's own Format.
            case TextIDPeriodToolTipDescription:
              return "<p>" + string.Format(text, GetText(languageID, TextIDPeriodsStatistics), "</p><p>",
                                           "{0}",
                                           "</p><p>", "{1}", "</p><p>", "{2}", "</p><p>", "{3}", "</p><p>",
                                           "{4}", "</p><p>",
                                           "{5}") + "</p>";
            // Shared by 29 and 51: position 0 is WhitelabelConfiguration.ProductName, and the even
            // positions hand back {0} to {5} as in the period case.
            case TextIDGlobalStatisticsToolTipDescription:
            case TextIDTotalStatisticsToolTipDescription:
              // Using |SD| as Hexadecimal coding might start with e.g. |03| 
              return "<p>" + string.Format(text, WhitelabelConfiguration.ProductName, "</p><p>", "{0}",
                                           "</p><p>", "{1}", "</p><p>", "{2}", "</p><p>", "{3}", "</p><p>",
                                           "{4}", "</p><p>",
                                           "{5}") + "</p>";
            // For 60 to 63 the single argument is the label of 7, 6, 5 or 4; the English entries
            // carry tokens such as |PROCESSED| instead of {0}, so Format returns them unchanged.
            case TextIDProcessedDescription:
              return string.Format(text, GetText(languageID, TextIDProcessed));
            case TextIDBlockedDescription:
              return string.Format(text, GetText(languageID, TextIDBlocked));
            case TextIDIgnoredDescription:
              return string.Format(text, GetText(languageID, TextIDIgnored));
            case TextIDRatioDescription:
              return string.Format(text, GetText(languageID, TextIDRatio));
            // 64 and 65 take two arguments, the label of 16 or 8 for {0} and the product name for
            // {1}.
            case TextIDMoneySavedDescription:
              return string.Format(text, GetText(languageID, TextIDMoneySaved),
                                   WhitelabelConfiguration.ProductName);
            case TextIDTimeSavedDescription:
              return string.Format(text, GetText(languageID, TextIDTimeSaved), WhitelabelConfiguration.ProductName);
            // Also reached by the recursive lookups of 70 and 71, so the sentinel cases split the
            // raw looked-up text.
            default:
              return text;
          }
      }
    }

    // the name the administration's WebForms mailbox dialog gives the caption of its graph of a mailbox's mails over time
    public const int NoGenericText = TextIDNumberOfProcessedEmailsOverTime;
  }
}
