/*
 * Renders extended SMTP filtering statistics as a spline chart written to a stream. CreateGraph
 * dispatches on the context's graph type, and CreateSplineGraph builds three series for
 * intelligent routing, wildcard addressing and catch-all counts. It then walks from the context's
 * adjusted start date in hourly or daily steps. At each step CreateGraphDataPoints asks Select for
 * the entries in that one-step window and sums their three counts into an array indexed by the
 * index constants. After filling the series, the method adds legend items for the enabled series,
 * builds the chart area from the tracked value range and saves the chart, with series names taken
 * from the localized text helpers.
 */
using System;
using System.Drawing;
using System.IO;

using PellaLor.Common;
using PellaLor.Enterprise.Data.Statistics.Visualization;
using PellaLor.Exchange.Plugin.v1.Client.Service.ExtendedSMTPFilteringService.Data;


namespace PellaLor.Exchange.Plugin.v1.Client.Service.
    ExtendedSMTPFilteringService.Web.Controls.Statistics
{
	/// <summary>
	/// Creates a graph based on a given context.
	/// </summary>
	internal static class ExtendedSMTPFilteringGraphBitmap
	{
		#region Constants

		/// <summary>
		///		Index of IntelligentRoutingCount data.
		/// </summary>
		private const int INTELLIGENT_ROUTING_INDEX = 0;
		/// <summary>
		///		Index of WildcardAddressCount data.
		/// </summary>
		private const int WILDCARD_ADDRESSING_INDEX = 1;
		/// <summary>
		///		Index of CatchAllCount data.
		/// </summary>
		private const int CATCHALL_INDEX = 2;

		/// <summary>
		/// Represents the content type for a PNG image.
		/// </summary>
		internal const string ImageContentType = "image/png";

		#endregion

		#region Colors

		/// <summary>
		///		WildcardAddress Color.
		/// </summary>
		private static Color WildcardAddressColor
		{
			// Color.FromArgb takes alpha first, so each series color here uses alpha 220 of 255
			// and draws slightly translucent where lines cross. The same property is read again
			// for the matching legend item, so the line and its legend swatch agree.
			get { return Color.FromArgb(220, 252, 180, 065); }
		}

		/// <summary>
		///		CatchAll Color.
		/// </summary>
		private static Color CatchAllColor
		{
			// Read twice, once for the catch-all series line and once for its custom legend entry,
			// so changing it here keeps both in step.
			get { return Color.FromArgb(220, 149, 188, 086); }
		}

		/// <summary>
		///		IntelligentRouting Color.
		/// </summary>
		private static Color IntelligentRoutingColor
		{
			// Used for the intelligent routing series and for its legend item; each read builds
			// the same value.
			get { return Color.FromArgb(220, 065, 140, 240); }
		}
		#endregion

		#region Methods

		/// <summary>
		/// The stats list supplies the counts, and the context supplies range, view mode, language
		/// and display options; the rendered chart goes to outputStream.
		/// </summary>
		internal static void CreateGraph(ExtendedSMTPFilteringServiceStatisticList stats, ExtendedSMTPFilteringGraphContext graphContext, Stream outputStream)
        {
            var graphType = graphContext.GraphType;

            // Only Spline is handled. Any other graph type, including one read from a request,
            // ends in a plain Exception before anything is written to the stream.
            switch (graphType)
            {
                case ExtendedSMTPFilteringGraphTypeEnum.Spline:
                    CreateSplineGraph(stats, graphContext, outputStream);
                    break;
                default:
                    throw new Exception("Unknown graph type");
            }
        }

		#endregion Methods
 
		#region Private methods
		/// <summary>
		/// Creates a Spline graph.
		/// </summary>
		/// <param name="graphContext">The <see cref="ExtendedSMTPFilteringGraphContext"/> that is currently used.</param>
		/// <param name="outputStream">The output <see cref="Stream"/>.</param>
		private static void CreateSplineGraph(ExtendedSMTPFilteringServiceStatisticList stats, ExtendedSMTPFilteringGraphContext graphContext, Stream outputStream)
		{
			// Read once and used for two things: the step size and whether the loop end is
			// inclusive.
			bool is24hView = graphContext.Is24HourView;

            // The using block disposes the chart after SaveChart, so every step that touches the
            // chart must happen inside it.
            using (var chart = GraphBitmapHelper.CreateChart(graphContext))
            {
                // Variables for setting vertical axes interval
                ulong maxValueY = 0;
                // Counts are unsigned and the running minimum starts at 0, so the minimum passed
                // to CreateChartArea stays 0 for any data.
                ulong minValueY = 0;

                // Each name doubles as the series Name and later as the legend item text, so these
                // strings are what the reader sees in the legend.
                var intelligentRoutingText = TextIntelligentRouting(graphContext.LanguageID);
                var catchAllText = TextCatchAll(graphContext.LanguageID);
                var wildcardAddressingText = TextWildcardAddressing(graphContext.LanguageID);

                #region Create Actual data series and add them to the chart

                // The series hides itself from the legend and is Enabled only when the requested
                // data type is All or its own type; disabled series still receive every point
                // below. The three series differ only in name, color and marker shape, so the
                // markers tell them apart when ShowMarkers is on.
                var intelligentRoutingSeries = new System.Windows.Forms.DataVisualization.Charting.Series(intelligentRoutingText)
                    {
                        ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.Spline,
                        BorderWidth = 3,
                        Color = IntelligentRoutingColor,
                        IsValueShownAsLabel = false,
                        IsVisibleInLegend = false,
                        MarkerStyle = graphContext.ShowMarkers ? System.Windows.Forms.DataVisualization.Charting.MarkerStyle.Diamond : System.Windows.Forms.DataVisualization.Charting.MarkerStyle.None,
                        YValueType = System.Windows.Forms.DataVisualization.Charting.ChartValueType.UInt64,
                        XValueType = System.Windows.Forms.DataVisualization.Charting.ChartValueType.DateTime,
                        XAxisType = System.Windows.Forms.DataVisualization.Charting.AxisType.Primary,
                        YAxisType = System.Windows.Forms.DataVisualization.Charting.AxisType.Primary,
                        Enabled = graphContext.StatisticsDataType == ExtendedSMTPFilteringStatisticsDataTypeEnum.All || graphContext.StatisticsDataType == ExtendedSMTPFilteringStatisticsDataTypeEnum.IntelligentRouting
                    };
                // LineTension is a spline custom attribute passed as a string; it sets how far the
                // curve bends between points, with 0 giving straight segments.
                intelligentRoutingSeries["LineTension"] = "0.4";
                // Series are added before any points exist; the local references are kept so
                // points can be added and Enabled checked afterwards.
                chart.Series.Add(intelligentRoutingSeries);

                var wildcardAddressingSeries = new System.Windows.Forms.DataVisualization.Charting.Series(wildcardAddressingText)
                    {
                        ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.Spline,
                        BorderWidth = 3,
                        Color = WildcardAddressColor,
                        IsValueShownAsLabel = false,
                        IsVisibleInLegend = false,
                        MarkerStyle = graphContext.ShowMarkers ? System.Windows.Forms.DataVisualization.Charting.MarkerStyle.Circle : System.Windows.Forms.DataVisualization.Charting.MarkerStyle.None,
                        YValueType = System.Windows.Forms.DataVisualization.Charting.ChartValueType.UInt64,
                        XValueType = System.Windows.Forms.DataVisualization.Charting.ChartValueType.DateTime,
                        XAxisType = System.Windows.Forms.DataVisualization.Charting.AxisType.Primary,
                        YAxisType = System.Windows.Forms.DataVisualization.Charting.AxisType.Primary,
                        Enabled = graphContext.StatisticsDataType == ExtendedSMTPFilteringStatisticsDataTypeEnum.All || graphContext.StatisticsDataType == ExtendedSMTPFilteringStatisticsDataTypeEnum.WildcardAddressing
                    };
                wildcardAddressingSeries["LineTension"] = "0.4";
                chart.Series.Add(wildcardAddressingSeries);

                var catchAllSeries = new System.Windows.Forms.DataVisualization.Charting.Series(catchAllText)
                {
                    ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.Spline,
                    BorderWidth = 3,
                    Color = CatchAllColor,
                    IsValueShownAsLabel = false,
                    IsVisibleInLegend = false,
                    MarkerStyle = graphContext.ShowMarkers ? System.Windows.Forms.DataVisualization.Charting.MarkerStyle.Triangle : System.Windows.Forms.DataVisualization.Charting.MarkerStyle.None,
                    YValueType = System.Windows.Forms.DataVisualization.Charting.ChartValueType.UInt64,
                    XValueType = System.Windows.Forms.DataVisualization.Charting.ChartValueType.DateTime,
                    XAxisType = System.Windows.Forms.DataVisualization.Charting.AxisType.Primary,
                    YAxisType = System.Windows.Forms.DataVisualization.Charting.AxisType.Primary,
                    Enabled = graphContext.StatisticsDataType == ExtendedSMTPFilteringStatisticsDataTypeEnum.All || graphContext.StatisticsDataType == ExtendedSMTPFilteringStatisticsDataTypeEnum.CatchAll
                };
                catchAllSeries["LineTension"] = "0.4";
                chart.Series.Add(catchAllSeries);

                #endregion

                #region Fill series with data

                // The walk begins exactly at AdjustedStartDate, so its time of day sets where
                // every hourly or daily bucket starts.
                var dateTime = graphContext.AdjustedStartDate;
                var endDateTime = graphContext.AdjustedEndDate;

                // This is a do-while, so at least one bucket is plotted even when the start is at
                // or past the end.
                do
                {
                    // Each call scans the stats for one window, so the loop performs one Select
                    // per bucket.
                    var graphData = CreateGraphDataPoints(stats, graphContext, dateTime);
                    // ToOADate turns the bucket start into the double the chart stores as a
                    // DateTime X value. The same position is shared by all three series so their
                    // points line up.
                    double posx = dateTime.ToOADate();

                    var dataPoint = new System.Windows.Forms.DataVisualization.Charting.DataPoint(posx, graphData[INTELLIGENT_ROUTING_INDEX]);
                    intelligentRoutingSeries.Points.Add(dataPoint);

                    dataPoint = new System.Windows.Forms.DataVisualization.Charting.DataPoint(posx, graphData[WILDCARD_ADDRESSING_INDEX]);
                    wildcardAddressingSeries.Points.Add(dataPoint);

                    dataPoint = new System.Windows.Forms.DataVisualization.Charting.DataPoint(posx, graphData[CATCHALL_INDEX]);
                    catchAllSeries.Points.Add(dataPoint);

                    // The range is tracked over all three series, whether or not they are enabled.
                    maxValueY = Math.Max(Math.Max(Math.Max(graphData[INTELLIGENT_ROUTING_INDEX], graphData[WILDCARD_ADDRESSING_INDEX]), graphData[CATCHALL_INDEX]), maxValueY);
                    minValueY = Math.Min(Math.Min(Math.Min(graphData[INTELLIGENT_ROUTING_INDEX], graphData[WILDCARD_ADDRESSING_INDEX]), graphData[CATCHALL_INDEX]), minValueY);

                    // In the 24-hour view from 00:00 to 23:00 the condition is inclusive, and the
                    // loop plots 24 hourly points. In the daily view from day 1 to day 8 it is
                    // exclusive and plots 7 daily points, days 1 through 7.
                    dateTime = is24hView ? dateTime.AddHours(1) : dateTime.AddDays(1);
                } while (is24hView ? dateTime <= endDateTime : dateTime < endDateTime);

                #endregion

                #region Custom legends

                // Because the series hide themselves from the legend, these custom items are the
                // only legend entries. One is added per enabled series, as a plain rectangle in
                // the series color.
                if (intelligentRoutingSeries.Enabled)
                {
                    var legendItem = new System.Windows.Forms.DataVisualization.Charting.LegendItem
                                         {
                                             Name = intelligentRoutingSeries.Name,
                                             ImageStyle = System.Windows.Forms.DataVisualization.Charting.LegendImageStyle.Rectangle,
                                             Color = IntelligentRoutingColor
                                         };
                    // Relies on the chart from CreateChart already holding at least one legend;
                    // with none, indexing Legends[0] throws.
                    chart.Legends[0].CustomItems.Add(legendItem);
                }

                if (wildcardAddressingSeries.Enabled)
                {
                    var legendItem = new System.Windows.Forms.DataVisualization.Charting.LegendItem
                                         {
                                             Name = wildcardAddressingSeries.Name,
                                             ImageStyle = System.Windows.Forms.DataVisualization.Charting.LegendImageStyle.Rectangle,
                                             Color = WildcardAddressColor
                                         };
                    chart.Legends[0].CustomItems.Add(legendItem);
                }

                if (catchAllSeries.Enabled)
                {
                    var legendItem = new System.Windows.Forms.DataVisualization.Charting.LegendItem
                                         {
                                             Name = catchAllSeries.Name,
                                             ImageStyle = System.Windows.Forms.DataVisualization.Charting.LegendImageStyle.Rectangle,
                                             Color = CatchAllColor
                                         };
                    chart.Legends[0].CustomItems.Add(legendItem);
                }
                #endregion

                // The chart area is built last, after all points exist, and receives the tracked
                // minimum and maximum for the vertical axis.
                var chartArea = GraphBitmapHelper.CreateChartArea(chart, graphContext, minValueY, maxValueY);
                chart.ChartAreas.Add(chartArea);
                // Writes the finished chart into outputStream while the chart is still alive
                // inside the using block.
                GraphBitmapHelper.SaveChart(chart, outputStream);
            }
		}

        /// <summary>
        /// Creates the graph data points.
        /// </summary>
        /// <param name="graphContext">Context.</param>
        /// <param name="timeStamp">Date.</param>
        /// <returns>graph data point.</returns>
        private static ulong[] CreateGraphDataPoints(ExtendedSMTPFilteringServiceStatisticList stats, ExtendedSMTPFilteringGraphContext graphContext, DateTime timeStamp)
        {
            // Slots follow the index constants: 0 is intelligent routing, 1 is wildcard addressing
            // and 2 is catch-all. A window with no entries returns all zeros.
            var result = new ulong[3];
            // Two entries in the window with intelligent routing counts 3 and 5 give result[0] =
            // 8; the other slots sum the same way.
            foreach (var item in Select(graphContext, timeStamp, stats))
            {
                result[INTELLIGENT_ROUTING_INDEX] += item.IntelligentRoutingCount;
                result[CATCHALL_INDEX] += item.CatchAllCount;
                result[WILDCARD_ADDRESSING_INDEX] += item.WildcardAddressCount;
            }
            return result;
        }

        /// <summary>
        /// Selects the items.
        /// </summary>
        /// <param name="graphContext">The <see cref="ExtendedSMTPFilteringGraphContext"/>.</param>
        /// <param name="startTime">Start time.</param>
        /// <param name="statisticsData">ExtendedSMTPFilteringServiceStatisticList</param>
        /// <returns>List of statistics.</returns>
        private static System.Collections.Generic.IEnumerable<ExtendedSMTPFilteringServiceStatisticsEntryBase> Select(ExtendedSMTPFilteringGraphContext graphContext, DateTime startTime, ExtendedSMTPFilteringServiceStatisticList statisticsData)
        {
            // The window is one step long, matching the caller's step. A start of 10:00 in the
            // 24-hour view asks for 10:00 to 11:00; in the daily view it asks up to the same time
            // on the next day.
            DateTime endTime = graphContext.Is24HourView ? startTime.AddHours(1) : startTime.AddDays(1);

            // Whether each window boundary counts as inside is decided by the list's own Select.
            return statisticsData.Select(startTime, endTime);
        }
       
		#endregion

		#region Language Related

		/// <summary>
		/// Returns the default string.
		/// </summary>
		/// <param name="languageID">Language ID.</param>
		/// <returns>String.</returns>
		private static string TextIntelligentRouting(int languageID)
		{
			// Offset 0 picks the plain series name rather than a relative-time phrase.
			return TextIntelligentRouting(languageID, 0);
		}
		/// <summary>
		/// Returns the string based on the offset.
		/// </summary>
		/// <param name="languageID">Language ID.</param>
		/// <param name="offsetHours">Offset in hours.</param>
		/// <returns>String.</returns>
		private static string TextIntelligentRouting(int languageID, int offsetHours)
		{
			// Offset 0 returns entry 0 of the tab-area text list, the same list the other helpers
			// index at 1, 2 and 3. Exactly 24 formats the hours-ago text with "24". Any other
			// offset becomes whole days by integer division, so 72 gives 3 and 36 gives 1.
			if (offsetHours == 0) return ExtendedSMTPFilteringTextResource.GetMultipleEntryText(languageID, ExtendedSMTPFilteringTextResource.TextIDTabAreas)[0];
			if (offsetHours == 24) return string.Format(ExtendedSMTPFilteringTextResource.GetText(languageID, ExtendedSMTPFilteringTextResource.TextIDIntelligentRoutingHoursAgo), "24");
			return string.Format(ExtendedSMTPFilteringTextResource.GetText(languageID, ExtendedSMTPFilteringTextResource.TextIDIntelligentRoutingDaysAgo), offsetHours / 24);
		}
		/// <summary>
		/// Returns the default string.
		/// </summary>
		/// <param name="languageID">Language ID.</param>
		/// <returns>String.</returns>
		private static string TextWildcardAddressing(int languageID)
		{
			// Offset 0 yields the plain series name used for the wildcard addressing series and
			// its legend entry.
			return TextWildcardAddressing(languageID, 0);
		}
		/// <summary>
		/// Returns the string based on the offset.
		/// </summary>
		/// <param name="languageID">Language ID.</param>
		/// <param name="offsetHours">Offset in hours.</param>
		/// <returns>String.</returns>
		private static string TextWildcardAddressing(int languageID, int offsetHours)
		{
			// Same pattern as the intelligent routing helper, using entry 1 of the tab-area list
			// and the dynamic addressing texts for relative offsets.
			if (offsetHours == 0) return ExtendedSMTPFilteringTextResource.GetMultipleEntryText(languageID, ExtendedSMTPFilteringTextResource.TextIDTabAreas)[1];
			if (offsetHours == 24) return string.Format(ExtendedSMTPFilteringTextResource.GetText(languageID, ExtendedSMTPFilteringTextResource.TextIDDynamicAddressingHoursAgo), "24");
			return string.Format(ExtendedSMTPFilteringTextResource.GetText(languageID, ExtendedSMTPFilteringTextResource.TextIDDynamicAddressingDaysAgo), offsetHours / 24);
		}
		/// <summary>
		/// Returns the default string.
		/// </summary>
		/// <param name="languageID">Language ID.</param>
		/// <returns>String.</returns>
		private static string TextCatchAll(int languageID)
		{
			// Offset 0 yields the plain catch-all name used for that series and its legend entry.
			return TextCatchAll(languageID, 0);
		}
		/// <summary>
		/// Returns the string based on the offset.
		/// </summary>
		/// <param name="languageID">Language ID.</param>
		/// <param name="offsetHours">Offset in hours.</param>
		/// <returns>String.</returns>
		private static string TextCatchAll(int languageID, int offsetHours)
		{
			// Offset 0 takes entry 2 of the tab-area list; otherwise the catch-all hours-ago or
			// days-ago text is used, with days computed as offsetHours / 24.
			if (offsetHours == 0) return ExtendedSMTPFilteringTextResource.GetMultipleEntryText(languageID, ExtendedSMTPFilteringTextResource.TextIDTabAreas)[2];
			if (offsetHours == 24) return string.Format(ExtendedSMTPFilteringTextResource.GetText(languageID, ExtendedSMTPFilteringTextResource.TextIDCatchAllHoursAgo), "24");
			return string.Format(ExtendedSMTPFilteringTextResource.GetText(languageID, ExtendedSMTPFilteringTextResource.TextIDCatchAllDaysAgo), offsetHours / 24);
		}
		/// <summary>
		/// Returns the default string.
		/// </summary>
		/// <param name="languageID">Language ID.</param>
		/// <returns>String.</returns>
		private static string TextHoneypot(int languageID)
		{
			return TextHoneypot(languageID, 0);
		}
		/// <summary>
		/// Returns the string based on the offset.
		/// </summary>
		/// <param name="languageID">Language ID.</param>
		/// <param name="offsetHours">Offset in hours.</param>
		/// <returns>String.</returns>
		private static string TextHoneypot(int languageID, int offsetHours)
		{
			// Entry 3 is read here, so the tab-area list must hold at least four entries for this
			// call to succeed. Relative offsets use the honeypot texts, with the same 24-hour and
			// whole-day rules as the other helpers.
			if (offsetHours == 0) return ExtendedSMTPFilteringTextResource.GetMultipleEntryText(languageID, ExtendedSMTPFilteringTextResource.TextIDTabAreas)[3];
			if (offsetHours == 24) return string.Format(ExtendedSMTPFilteringTextResource.GetText(languageID, ExtendedSMTPFilteringTextResource.TextIDHoneypotHoursAgo), "24");
			return string.Format(ExtendedSMTPFilteringTextResource.GetText(languageID, ExtendedSMTPFilteringTextResource.TextIDHoneypotDaysAgo), offsetHours / 24);
		}
		#endregion Language Related
	}
}
