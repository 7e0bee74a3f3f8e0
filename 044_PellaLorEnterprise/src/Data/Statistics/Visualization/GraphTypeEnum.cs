/*
 * Graph kinds, numbered from 1 in declaration order. The number is what goes into the "grt" URL
 * parameter and the ETag, so inserting or reordering members changes existing URLs and tags.
 * IncomingMail is only another name for StackedColumn and shares its value.
 */
namespace PellaLor.Enterprise.Data.Statistics.Visualization
{
	public enum GraphTypeEnum { 
		Area = 1, Pie, Range, Funnel, Column, StackedColumn, StackedArea, StackedColumn100, StackedArea100, Dougnut,
		Bar, StackedBar, StackedBar100, BarPerFilter, StackedBarPerFilter, StackedBar100PerFilter,
		ColumnPerFilter, StackedColumnPerFilter, StackedColumn100PerFilter, RadarPerFilter, Radar, Spline, SplineCompare,
		RatioCompare, RatioGauge,
		// the graphs the administration's statistics controls and their graph streamer name
		RangeGauge, SplineCombined, StackedColumnCombined,
		StatisticSelectedMailFiltersPolicyProgress, StatisticSelectedMailFiltersPolicyProgressNumber,
		StatisticSelectedMailFiltersProgress, StatisticSelectedMailFiltersProgressNumber,
		StatisticSelectedMailFiltersDetailedProgress, StatisticSelectedMailFiltersDetailedProgressNumber,
		StatisticSelectedMailFiltersTotal, StatisticSelectedMailFiltersTotalNumber,
		StatisticSelectedMailFiltersDetailedTotal, StatisticSelectedMailFiltersDetailedTotalNumber,
		// the graph the administration's WebForms mailbox dialog shows of a mailbox's mails over a month: its mails a day, stacked
		IncomingMail = StackedColumn
	}
}
