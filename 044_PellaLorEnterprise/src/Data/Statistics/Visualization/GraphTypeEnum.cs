namespace PellaLor.Enterprise.Data.Statistics.Visualization
{
	public enum GraphTypeEnum { 
		Area = 1, Pie, Range, Funnel, Column, StackedColumn, StackedArea, StackedColumn100, StackedArea100, Dougnut,
		Bar, StackedBar, StackedBar100, BarPerFilter, StackedBarPerFilter, StackedBar100PerFilter,
		ColumnPerFilter, StackedColumnPerFilter, StackedColumn100PerFilter, RadarPerFilter, Radar, Spline, SplineCompare,
		RatioCompare, RatioGauge
	}
}
