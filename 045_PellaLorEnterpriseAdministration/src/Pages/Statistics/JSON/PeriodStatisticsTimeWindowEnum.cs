/*
 * Four time-window sizes numbered 0 to 3; PerHour is 0 and so is also the default value.
 */
namespace PellaLor.Enterprise.Administration.Pages.Statistics.JSON
{
    internal enum PeriodStatisticsTimeWindowEnum
    {
        PerHour = 0,
        PerDay = 1,
        PerWeek = 2,
        PerMonth = 3
    }
}
