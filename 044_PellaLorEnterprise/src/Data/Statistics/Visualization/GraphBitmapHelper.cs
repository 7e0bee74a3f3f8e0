/*
 * Renders statistics charts to PNG and gives them a shared look. CreateChart builds the chart from
 * a GraphContextBase and adds a bottom legend that points at an area named "Default".
 * CreateChartArea must be called after it, because it names its area from that legend and sets the
 * axes from the context's adjusted dates and view. SaveChart writes a finished Chart or a Bitmap
 * as PNG to any stream, going through a MemoryStream when the target is not one.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms.DataVisualization.Charting;
using PellaLor.Common;

namespace PellaLor.Enterprise.Data.Statistics.Visualization
{
	internal static class GraphBitmapHelper
	{
		#region "Constants"

		private const ChartImageFormat CHART_IMAGE_FORMAT = ChartImageFormat.Png;
		public const string SPLINE_TENSION = "0.4";

		#endregion

		#region "Properties"

		/// <summary>
		/// Start colour of the background gradient, used by CreateChart when ShowBackground is on;
		/// BackgroundGradiantToColor is the end colour, plain white.
		/// </summary>
		public static Color BackgroundGradiantFromColor
		{
			get
			{
				return Color.FromArgb(211, 223, 240);
			}
		}

		public static Color BackgroundGradiantToColor
		{
			get
			{
				return Color.FromArgb(255, 255, 255);
			}
		}

		public static Color TextColor
		{
			get
			{
				return Color.Black;
			}
		}

		#endregion

		/// <summary>
		/// When the target is already a MemoryStream, the PNG goes straight into it and the stream
		/// is left rewound to position 0, so a caller reading it gets the image from its start. Any
		/// other stream gets a copy of a temporary buffer, and that buffer is always disposed, even
		/// if saving or copying throws.
		/// </summary>
		public static void SaveChart(Bitmap bmp, Stream outputStream)
		{
			MemoryStream ms = outputStream as MemoryStream;

			if (ms != null)
			{
				SaveChartInternal(bmp, ms);
				return;
			}

			try
			{
				ms = new MemoryStream();

				SaveChartInternal(bmp, ms);

				Functions.StreamCopy(ms, outputStream);
			}
			finally
			{
				if (ms != null)
				{
					ms.Dispose();
					ms = null;
				}
			}
		}

		private static void SaveChartInternal(Bitmap bmp, MemoryStream memoryStream)
		{
			bmp.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Png);

			// Rewinds after writing so the copy in SaveChart, or a caller reading a passed-in
			// MemoryStream, starts at the first image byte rather than past the end of the image.
			memoryStream.Position = 0;
		}

		/// <summary>
		/// Same flow as the Bitmap overload, except that the chart control renders itself through
		/// SaveImage in CHART_IMAGE_FORMAT.
		/// </summary>
		public static void SaveChart(Chart chart, Stream outputStream)
		{
			MemoryStream ms = outputStream as MemoryStream;

			if (ms != null)
			{
				SaveChartInternal(chart, ms);
				return;
			}

			try
			{
				ms = new MemoryStream();

				SaveChartInternal(chart, ms);

				Functions.StreamCopy(ms, outputStream);
			}
			finally
			{
				if (ms != null)
				{
					ms.Dispose();
					ms = null;
				}
			}
		}

		private static void SaveChartInternal(Chart chart, MemoryStream memoryStream)
		{
			chart.SaveImage(memoryStream, CHART_IMAGE_FORMAT);

			memoryStream.Position = 0;
		}

		/// <summary>
		/// The legend is named "Legends" and docked outside the area, at the bottom, to the chart
		/// area named "Default". CreateChartArea reads that name from Legends[0], so this legend
		/// must stay first. With ShowLegends off the legend still exists, only disabled, which
		/// keeps that lookup working.
		/// </summary>
		public static Chart CreateChart(GraphContextBase graphContext)
		{
			Chart chart = new Chart();
			chart.Width = graphContext.Width;
			chart.Height = graphContext.Height;
			// Border
			chart.BorderSkin.SkinStyle = BorderSkinStyle.None;
			chart.BorderSkin.BorderDashStyle = ChartDashStyle.NotSet;
			chart.BackHatchStyle = ChartHatchStyle.None;
			chart.BackGradientStyle = GradientStyle.TopBottom;
			chart.Palette = ChartColorPalette.BrightPastel;
			// Colors
			if (graphContext.ShowBackground)
			{
				chart.BackColor = BackgroundGradiantFromColor;
				chart.BorderSkin.BackSecondaryColor = BackgroundGradiantToColor;
			}
			else
			{
				chart.BackColor = Color.White;
			}

			// A title is added only when ShowTitle is on and Title is non-empty.
			if (graphContext.ShowTitle && !string.IsNullOrEmpty(graphContext.Title))
			{
				Title title = new Title();
				title.Text = graphContext.Title;
				title.Docking = Docking.Top;
				title.Alignment = System.Drawing.ContentAlignment.TopCenter;
				title.IsDockedInsideChartArea = true;

				chart.Titles.Add(title);
			}

			Legend defaultLegend = new Legend("Legends");
			defaultLegend.BackColor = Color.Transparent;
			defaultLegend.BorderColor = Color.Transparent;
			defaultLegend.BorderDashStyle = ChartDashStyle.NotSet;
			defaultLegend.Docking = Docking.Bottom;
			defaultLegend.Alignment = System.Drawing.StringAlignment.Center;
			defaultLegend.IsDockedInsideChartArea = false;
			defaultLegend.DockedToChartArea = "Default";
			defaultLegend.Enabled = graphContext.ShowLegends;

			chart.Legends.Add(defaultLegend);

			return chart;
		}

		public static ChartArea CreateChartArea(Chart chart, GraphContextBase graphContext)
		{
			return CreateChartArea(chart, graphContext, 0);
		}

		public static ChartArea CreateChartArea(Chart chart, GraphContextBase graphContext, double maxYValue)
		{
			return CreateChartArea(chart, graphContext, 0, maxYValue);
		}

		/// <summary>
		/// Expects a chart built by CreateChart. The two shorter overloads pass zeros, so
		/// CreateChartArea(chart, ctx) gives a min of 0 and a max of 0.
		/// </summary>
		public static ChartArea CreateChartArea(Chart chart, GraphContextBase graphContext, double minYValue, double maxYValue)
		{
			ChartArea ca = new ChartArea(chart.Legends[0].DockedToChartArea);
			ca.Area3DStyle.Inclination = 15;
			ca.Area3DStyle.Rotation = 10;
			ca.Area3DStyle.IsClustered = true;
			ca.Area3DStyle.WallWidth = 0;
			ca.Area3DStyle.IsRightAngleAxes = true;
			ca.Area3DStyle.LightStyle = LightStyle.Realistic;
			ca.Area3DStyle.Enable3D = graphContext.GraphDimensions == GraphDimensionsEnum.ThreeD;
			ca.BackColor = Color.Transparent;
			ca.AxisY.Enabled = graphContext.ShowYAxis ? AxisEnabled.True : AxisEnabled.False;
			ca.AxisX.Enabled = graphContext.ShowXAxis ? AxisEnabled.True : AxisEnabled.False;

			ca.AxisX.Minimum = graphContext.AdjustedStartDate.ToOADate();
			ca.AxisX.Maximum = graphContext.AdjustedEndDate.ToOADate();

			// Swapping keeps the axis valid when the adjusted end lies before the adjusted start.
			if (ca.AxisX.Minimum > ca.AxisX.Maximum)
			{
				double tmp = ca.AxisX.Minimum;
				ca.AxisX.Minimum = ca.AxisX.Maximum;
				ca.AxisX.Maximum = tmp;
			}

			// A max of 0 fixes the top at 10; any other value leaves it NaN, which the chart
			// control treats as automatic. A min of 0 also means automatic, while any other min is
			// used as is. For example, min 0 and max 0 give an automatic bottom and a top of 10.
			ca.AxisY.Maximum = maxYValue == 0 ? 10 : Double.NaN;
			ca.AxisY.Minimum = minYValue == 0 ? Double.NaN : minYValue;
			ca.AxisY.MajorGrid.LineDashStyle = ChartDashStyle.Dot;
			ca.AxisY.MajorGrid.LineColor = Color.FromArgb(240, 0, 0, 0);

			ca.AxisX.MajorGrid.Enabled = false;
			// 24-hour views label the X axis by hour; all others label it by day and month.
			ca.AxisX.LabelStyle.Format = graphContext.Is24HourView ? "HH" : "dd/MM";

			foreach (Axis a in ca.Axes)
			{
				a.LabelAutoFitMaxFontSize = 8;
			}

			return ca;
		}
	}
}
