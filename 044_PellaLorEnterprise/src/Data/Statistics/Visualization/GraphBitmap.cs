using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms.DataVisualization.Charting;
using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Enterprise.Resources.Text;

namespace PellaLor.Enterprise.Data.Statistics.Visualization
{
	/// <summary>
	/// Draws the mail statistics graph that a <see cref="GraphCacheEntry"/> describes (the enterprise administration's graph streamer and
	/// statistics controls), as the extended SMTP filtering graph draws its own: a chart of <see cref="GraphBitmapHelper"/>
	/// with one point per hour (24-hour view) or per day, saved as PNG into the output stream.
	/// </summary>
	public static class GraphBitmap
	{
		#region Constants

		private static readonly Color[] DATA_TYPE_COLORS = { Color.FromArgb(220, 065, 140, 240), Color.FromArgb(220, 224, 064, 010), Color.FromArgb(220, 252, 180, 065) };
		private static readonly StatisticsDataTypeEnum[] DATA_TYPES = { StatisticsDataTypeEnum.Processed, StatisticsDataTypeEnum.Blocked, StatisticsDataTypeEnum.Ignored };
		private static readonly Color[] FILTER_COLORS = { Color.SteelBlue, Color.Firebrick, Color.Goldenrod, Color.SeaGreen, Color.MediumPurple, Color.DarkOrange, Color.Teal, Color.SlateGray, Color.IndianRed, Color.OliveDrab };

		#endregion

		#region Public methods

		/// <summary>
		/// The statistics of one period: each data type the entry shows as a series over the time, or, for the pie, funnel,
		/// doughnut and gauges, as the period's totals; the per-filter graphs as a bar or column per filter.
		/// </summary>
		public static void CreateGraph(PeriodStatisticsList stats, GraphCacheEntry entry, Stream outputStream)
		{
			using (Chart chart = GraphBitmapHelper.CreateChart(entry))
			{
				switch (entry.GraphType)
				{
					case GraphTypeEnum.Pie:
					case GraphTypeEnum.Dougnut:
					case GraphTypeEnum.Funnel:
						AddTotals(chart, stats, entry, GetChartType(entry.GraphType));
						break;

					case GraphTypeEnum.RatioGauge:
					case GraphTypeEnum.RangeGauge:
						AddRatio(chart, stats, entry);
						break;

					case GraphTypeEnum.BarPerFilter:
					case GraphTypeEnum.StackedBarPerFilter:
					case GraphTypeEnum.StackedBar100PerFilter:
					case GraphTypeEnum.ColumnPerFilter:
					case GraphTypeEnum.StackedColumnPerFilter:
					case GraphTypeEnum.StackedColumn100PerFilter:
					case GraphTypeEnum.RadarPerFilter:
						AddPerFilter(chart, stats, entry);
						break;

					default:
						double max = 0;
						for (int index = 0; index != DATA_TYPES.Length; index++)
						{
							if (IsShown(entry, DATA_TYPES[index]))
							{
								max = Math.Max(max, AddProgress(chart, stats, entry, entry, 0, GetText(entry, DATA_TYPES[index]), DATA_TYPE_COLORS[index], delegate(PeriodStatistics s) { return GetValue(s, DATA_TYPES[index]); }));
							}
						}
						ChartArea area = GraphBitmapHelper.CreateChartArea(chart, entry, max);
						if (entry.ShowRatio)
						{
							AddRatioProgress(chart, area, stats, entry);
						}
						chart.ChartAreas.Add(area);
						break;
				}
				GraphBitmapHelper.SaveChart(chart, outputStream);
			}
		}

		/// <summary>
		/// A policy's progress against an earlier period: the chosen data type of this period and of the period
		/// SecondDateHourOffset hours before, drawn over the same hours or days.
		/// </summary>
		public static void CreateGraph(PeriodStatisticsList stats, PeriodStatisticsList secondStats, GraphCacheEntry entry, Stream outputStream)
		{
			StatisticsDataTypeEnum dataType = entry.StatisticsDataType == StatisticsDataTypeEnum.All ? StatisticsDataTypeEnum.Blocked : entry.StatisticsDataType;
			Func<PeriodStatistics, long> value = delegate(PeriodStatistics s) { return GetValue(s, dataType); };
			using (Chart chart = GraphBitmapHelper.CreateChart(entry))
			{
				double max = AddProgress(chart, stats, entry, entry, 0, GetText(entry, dataType), DATA_TYPE_COLORS[0], value);
				if (secondStats != null)
				{
					GraphCacheEntry second = entry.Clone();
					second.StartDate = entry.StartDate.AddHours(-entry.SecondDateHourOffset);
					second.EndDate = entry.EndDate.AddHours(-entry.SecondDateHourOffset);
					max = Math.Max(max, AddProgress(chart, secondStats, entry, second, entry.SecondDateHourOffset, GetText(entry, dataType, entry.SecondDateHourOffset), DATA_TYPE_COLORS[1], value));
				}
				chart.ChartAreas.Add(GraphBitmapHelper.CreateChartArea(chart, entry, max));
				GraphBitmapHelper.SaveChart(chart, outputStream);
			}
		}

		/// <summary>
		/// The selected mail filters, each under its name and colour index (First the filter, Second the name, Third the
		/// colour): the progress graphs as a series per filter over the time, the total graphs as a bar per filter; the
		/// detailed ones draw the filter's blocked and ignored mails apart, the "Number" ones write the values.
		/// </summary>
		public static void CreateGraph(PeriodStatisticsList stats, List<Triplet<Guid, string, int>> mailFilters, GraphCacheEntry entry, Stream outputStream)
		{
			bool showNumbers = entry.GraphType.ToString().EndsWith("Number", StringComparison.Ordinal);
			bool detailed = entry.GraphType.ToString().Contains("Detailed");
			bool total = entry.GraphType.ToString().Contains("Total");
			StatisticsDataTypeEnum dataType = entry.StatisticsDataType == StatisticsDataTypeEnum.All ? StatisticsDataTypeEnum.Blocked : entry.StatisticsDataType;
			StatisticsDataTypeEnum[] dataTypes = detailed ? new StatisticsDataTypeEnum[] { StatisticsDataTypeEnum.Blocked, StatisticsDataTypeEnum.Ignored } : new StatisticsDataTypeEnum[] { dataType };

			using (Chart chart = GraphBitmapHelper.CreateChart(entry))
			{
				double max = 0;
				if (total)
				{
					for (int index = 0; index != dataTypes.Length; index++)
					{
						StatisticsDataTypeEnum type = dataTypes[index];
						Series series = CreateSeries(chart, GetText(entry, type), DATA_TYPE_COLORS[Array.IndexOf(DATA_TYPES, type)], detailed ? SeriesChartType.StackedBar : SeriesChartType.Bar, showNumbers);
						foreach (Triplet<Guid, string, int> filter in mailFilters)
						{
							long sum = 0;
							foreach (PeriodStatistics s in stats.SelectFilterEntries(filter.First))
							{
								sum += GetValue(s, type);
							}
							series.Points.AddXY(filter.Second, sum);
							max = Math.Max(max, sum);
						}
					}
					ChartArea area = new ChartArea(chart.Legends[0].DockedToChartArea);
					area.BackColor = Color.Transparent;
					area.AxisX.Interval = 1;
					chart.ChartAreas.Add(area);
				}
				else
				{
					foreach (Triplet<Guid, string, int> filter in mailFilters)
					{
						Guid filterGUID = filter.First;
						foreach (StatisticsDataTypeEnum type in dataTypes)
						{
							string name = detailed ? filter.Second + " - " + GetText(entry, type) : filter.Second;
							GraphCacheEntry filterEntry = entry.Clone();
							filterEntry.FilterGUID = filterGUID;
							StatisticsDataTypeEnum shownType = type;
							double seriesMax = AddProgress(chart, stats, filterEntry, filterEntry, 0, name, FILTER_COLORS[filter.Third % FILTER_COLORS.Length], delegate(PeriodStatistics s) { return GetValue(s, shownType); });
							chart.Series[chart.Series.Count - 1].IsValueShownAsLabel = showNumbers;
							max = Math.Max(max, seriesMax);
						}
					}
					chart.ChartAreas.Add(GraphBitmapHelper.CreateChartArea(chart, entry, max));
				}
				GraphBitmapHelper.SaveChart(chart, outputStream);
			}
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Adds a series of the values over the hours (24-hour view) or days of the selection's period, placed on the
		/// entry's time axis (offsetHours later); returns the greatest value.
		/// </summary>
		private static double AddProgress(Chart chart, PeriodStatisticsList stats, GraphCacheEntry entry, GraphCacheEntry selection, int offsetHours, string name, Color color, Func<PeriodStatistics, long> value)
		{
			Series series = CreateSeries(chart, name, color, GetChartType(entry.GraphType), entry.ShowValues && ((entry.GraphType != GraphTypeEnum.Area && entry.GraphType != GraphTypeEnum.Spline) || entry.GraphType.ToString().EndsWith("Number", StringComparison.Ordinal)));
			series.XValueType = ChartValueType.DateTime;
			series.MarkerStyle = entry.ShowMarkers ? MarkerStyle.Circle : MarkerStyle.None;
			series["LineTension"] = GraphBitmapHelper.SPLINE_TENSION;

			double max = 0;
			foreach (DateTime dateTime in GetPoints(selection))
			{
				long sum = 0;
				foreach (PeriodStatistics s in selection.Select(dateTime, stats))
				{
					sum += value(s);
				}
				series.Points.AddXY(dateTime.AddHours(offsetHours).Add(entry.TimeZone.CurrentMachineTimeOffset).ToOADate(), sum);
				max = Math.Max(max, sum);
			}
			return max;
		}

		/// <summary>
		/// The ratio of the blocked to the processed mails of each hour or day, in percent on the secondary axis.
		/// </summary>
		private static void AddRatioProgress(Chart chart, ChartArea area, PeriodStatisticsList stats, GraphCacheEntry entry)
		{
			Series series = CreateSeries(chart, StatisticsTextResource.GetText(entry.LanguageID, StatisticsTextResource.TextIDRatio), Color.DimGray, SeriesChartType.Line, false);
			series.XValueType = ChartValueType.DateTime;
			series.YAxisType = AxisType.Secondary;
			foreach (DateTime dateTime in GetPoints(entry))
			{
				long processed = 0, blocked = 0;
				foreach (PeriodStatistics s in entry.Select(dateTime, stats))
				{
					processed += s.Processed;
					blocked += s.Blocked;
				}
				series.Points.AddXY(dateTime.Add(entry.TimeZone.CurrentMachineTimeOffset).ToOADate(), processed <= 0 ? 0 : Math.Min(100.0, 100.0 * blocked / processed));
			}
			area.AxisY2.Enabled = AxisEnabled.True;
			area.AxisY2.Minimum = 0;
			area.AxisY2.Maximum = 100;
			area.AxisY2.MajorGrid.Enabled = false;
		}

		/// <summary>
		/// A point per data type the entry shows: its sum over the period.
		/// </summary>
		private static void AddTotals(Chart chart, PeriodStatisticsList stats, GraphCacheEntry entry, SeriesChartType chartType)
		{
			Series series = CreateSeries(chart, entry.Title ?? string.Empty, Color.Empty, chartType, entry.ShowValues);
			series.IsVisibleInLegend = true;
			for (int index = 0; index != DATA_TYPES.Length; index++)
			{
				if (IsShown(entry, DATA_TYPES[index]))
				{
					int point = series.Points.AddY(Sum(stats, entry, DATA_TYPES[index]));
					series.Points[point].LegendText = GetText(entry, DATA_TYPES[index]);
					series.Points[point].Color = DATA_TYPE_COLORS[index];
				}
			}
			ChartArea area = new ChartArea(chart.Legends[0].DockedToChartArea);
			area.BackColor = Color.Transparent;
			area.Area3DStyle.Enable3D = entry.GraphDimensions == GraphDimensionsEnum.ThreeD;
			chart.ChartAreas.Add(area);
		}

		/// <summary>
		/// The ratio of the blocked to the processed mails of the period, as a half doughnut with the percentage.
		/// </summary>
		private static void AddRatio(Chart chart, PeriodStatisticsList stats, GraphCacheEntry entry)
		{
			long processed = Sum(stats, entry, StatisticsDataTypeEnum.Processed);
			long blocked = Sum(stats, entry, StatisticsDataTypeEnum.Blocked);
			double ratio = processed <= 0 ? 0 : Math.Min(1.0, (double)blocked / processed);

			Series series = CreateSeries(chart, StatisticsTextResource.GetText(entry.LanguageID, StatisticsTextResource.TextIDRatio), Color.Empty, SeriesChartType.Doughnut, false);
			series.Points.AddY(ratio);
			series.Points[0].Color = DATA_TYPE_COLORS[1];
			series.Points[0].LegendText = GetText(entry, StatisticsDataTypeEnum.Blocked);
			series.Points.AddY(1.0 - ratio);
			series.Points[1].Color = DATA_TYPE_COLORS[0];
			series.Points[1].LegendText = StatisticsTextResource.GetText(entry.LanguageID, StatisticsTextResource.TextIDNonSpam);
			series.IsVisibleInLegend = true;
			series.Label = string.Empty;
			chart.Titles.Add(new Title(Conversion.ConvertToCultureNumberFormat(ratio * 100, 1, entry.LanguageID) + " %", Docking.Bottom));
			ChartArea area = new ChartArea(chart.Legends[0].DockedToChartArea);
			area.BackColor = Color.Transparent;
			chart.ChartAreas.Add(area);
		}

		/// <summary>
		/// A point per filter of the statistics for each data type the entry shows, stacked where the graph type says.
		/// </summary>
		private static void AddPerFilter(Chart chart, PeriodStatisticsList stats, GraphCacheEntry entry)
		{
			List<Guid> filterGuids = stats.GetFilterGuids();
			for (int index = 0; index != DATA_TYPES.Length; index++)
			{
				if (!IsShown(entry, DATA_TYPES[index]))
				{
					continue;
				}
				Series series = CreateSeries(chart, GetText(entry, DATA_TYPES[index]), DATA_TYPE_COLORS[index], GetChartType(entry.GraphType), entry.ShowValues);
				foreach (Guid filterGuid in filterGuids)
				{
					GraphCacheEntry filterEntry = entry.Clone();
					filterEntry.FilterGUID = filterGuid;
					series.Points.AddXY(filterGuid.ToString("B"), Sum(stats, filterEntry, DATA_TYPES[index]));
				}
			}
			ChartArea area = new ChartArea(chart.Legends[0].DockedToChartArea);
			area.BackColor = Color.Transparent;
			area.AxisX.Interval = 1;
			chart.ChartAreas.Add(area);
		}

		private static Series CreateSeries(Chart chart, string name, Color color, SeriesChartType chartType, bool showValues)
		{
			Series series = new Series(name);
			series.ChartType = chartType;
			series.BorderWidth = 3;
			if (!color.IsEmpty)
			{
				series.Color = color;
			}
			series.IsValueShownAsLabel = showValues;
			chart.Series.Add(series);
			return series;
		}

		/// <summary>
		/// The sum of a data type over the hours or days of the entry's period, of the statistics the entry selects.
		/// </summary>
		private static long Sum(PeriodStatisticsList stats, GraphCacheEntry entry, StatisticsDataTypeEnum dataType)
		{
			long sum = 0;
			foreach (DateTime dateTime in GetPoints(entry))
			{
				foreach (PeriodStatistics s in entry.Select(dateTime, stats))
				{
					sum += GetValue(s, dataType);
				}
			}
			return sum;
		}

		/// <summary>
		/// The hours (24-hour view, to the end hour) or days (before the end day) of the entry's period, from its start.
		/// </summary>
		private static IEnumerable<DateTime> GetPoints(GraphCacheEntry entry)
		{
			bool is24hView = entry.Is24HourView;
			DateTime dateTime = entry.StartDate;
			do
			{
				yield return dateTime;
				dateTime = is24hView ? dateTime.AddHours(1) : dateTime.AddDays(1);
			} while (is24hView ? dateTime <= entry.EndDate : dateTime < entry.EndDate);
		}

		private static bool IsShown(GraphCacheEntry entry, StatisticsDataTypeEnum dataType)
		{
			switch (entry.StatisticsDataType)
			{
				case StatisticsDataTypeEnum.All:
					return true;
				case StatisticsDataTypeEnum.SpamAndVirus:
					return dataType != StatisticsDataTypeEnum.Ignored;
				default:
					return entry.StatisticsDataType == dataType;
			}
		}

		/// <summary>
		/// The value of a data type in one statistics row; the spam and virus mails are the blocked mails of the filters that
		/// need an anti-spam or anti-virus licence.
		/// </summary>
		private static long GetValue(PeriodStatistics statistics, StatisticsDataTypeEnum dataType)
		{
			switch (dataType)
			{
				case StatisticsDataTypeEnum.Processed:
					return statistics.Processed;
				case StatisticsDataTypeEnum.Ignored:
					return statistics.Ignored;
				case StatisticsDataTypeEnum.SpamAndVirus:
					return (statistics.LicenseType & MailFilterLicenseTypeRequiredEnum.AnyFilter) != 0 ? statistics.Blocked : 0;
				default:
					return statistics.Blocked;
			}
		}

		private static string GetText(GraphCacheEntry entry, StatisticsDataTypeEnum dataType)
		{
			switch (dataType)
			{
				case StatisticsDataTypeEnum.Processed:
					return StatisticsTextResource.GetText(entry.LanguageID, StatisticsTextResource.TextIDProcessed);
				case StatisticsDataTypeEnum.Ignored:
					return StatisticsTextResource.GetText(entry.LanguageID, StatisticsTextResource.TextIDIgnored);
				default:
					return StatisticsTextResource.GetText(entry.LanguageID, StatisticsTextResource.TextIDBlocked);
			}
		}

		/// <summary>
		/// The name of the earlier period's series: "Blocked 24 hours ago", "Blocked 7 days ago" ...
		/// </summary>
		private static string GetText(GraphCacheEntry entry, StatisticsDataTypeEnum dataType, int offsetHours)
		{
			int textID;
			switch (dataType)
			{
				case StatisticsDataTypeEnum.Processed:
					textID = StatisticsTextResource.TextIDProcessedNumberHoursAgo;
					break;
				case StatisticsDataTypeEnum.Ignored:
					textID = StatisticsTextResource.TextIDIgnoredNumberHoursAgo;
					break;
				default:
					textID = StatisticsTextResource.TextIDBlockedNumberHoursAgo;
					break;
			}
			// the "days ago" text follows each "hours ago" text
			bool inDays = offsetHours > 24 && offsetHours % 24 == 0;
			return StatisticsTextResource.GetText(entry.LanguageID, inDays ? textID + 1 : textID).Replace("|NUMBER|", (inDays ? offsetHours / 24 : offsetHours).ToString());
		}

		private static SeriesChartType GetChartType(GraphTypeEnum graphType)
		{
			switch (graphType)
			{
				case GraphTypeEnum.Pie: return SeriesChartType.Pie;
				case GraphTypeEnum.Dougnut: return SeriesChartType.Doughnut;
				case GraphTypeEnum.Funnel: return SeriesChartType.Funnel;
				case GraphTypeEnum.Range: return SeriesChartType.SplineArea;
				case GraphTypeEnum.Column:
				case GraphTypeEnum.ColumnPerFilter: return SeriesChartType.Column;
				case GraphTypeEnum.StackedColumn:
				case GraphTypeEnum.StackedColumnCombined:
				case GraphTypeEnum.StackedColumnPerFilter: return SeriesChartType.StackedColumn;
				case GraphTypeEnum.StackedColumn100:
				case GraphTypeEnum.StackedColumn100PerFilter: return SeriesChartType.StackedColumn100;
				case GraphTypeEnum.StackedArea: return SeriesChartType.StackedArea;
				case GraphTypeEnum.StackedArea100: return SeriesChartType.StackedArea100;
				case GraphTypeEnum.Bar:
				case GraphTypeEnum.BarPerFilter:
				case GraphTypeEnum.StatisticSelectedMailFiltersTotal:
				case GraphTypeEnum.StatisticSelectedMailFiltersTotalNumber: return SeriesChartType.Bar;
				case GraphTypeEnum.StackedBar:
				case GraphTypeEnum.StackedBarPerFilter:
				case GraphTypeEnum.StatisticSelectedMailFiltersDetailedTotal:
				case GraphTypeEnum.StatisticSelectedMailFiltersDetailedTotalNumber: return SeriesChartType.StackedBar;
				case GraphTypeEnum.StackedBar100:
				case GraphTypeEnum.StackedBar100PerFilter: return SeriesChartType.StackedBar100;
				case GraphTypeEnum.Radar:
				case GraphTypeEnum.RadarPerFilter: return SeriesChartType.Radar;
				case GraphTypeEnum.Area: return SeriesChartType.Area;
				default: return SeriesChartType.Spline;
			}
		}

		#endregion
	}
}
