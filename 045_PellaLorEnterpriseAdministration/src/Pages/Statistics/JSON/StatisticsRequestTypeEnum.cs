/*
 * Statistics request kinds numbered 1 to 10, with Unknown set to int.MinValue so it stays apart
 * from them; values 4 to 9 pair a recent period with an earlier one.
 */
namespace PellaLor.Enterprise.Administration.Pages.Statistics.JSON
{
    public enum StatisticsRequestTypeEnum
    {
        Unknown = int.MinValue,
        Last24 = 1,
        LastWeek = 2,
        LastMonth = 3,
        Last24HoursVersus48HoursAgo = 4,
        Last24HoursVersus7DaysAgo = 5,
        Last24HoursVersus1MonthAgo = 6,
        LastWeekVersus2WeeksAgo = 7,
        LastWeekVersus1MonthAgo = 8,
        LastMonthVersus2MonthsAgo = 9,
        CustomPeriod = 10
    }
}
