/*
 * Builds the images and data blocks behind a mail-filtering statistics page. Colours are read once
 * from a stylesheet into a lazily created StatisticsMainGraphDetails, which also loads three font
 * files and writes ring-shaped marker PNGs to disk. GetPeriodStatistics fetches period and
 * all-time statistics and turns them into PeriodStatisticsBlock values. Each block carries
 * doughnut and line charts rendered to JPEG bytes, and per-filter statistics are optionally
 * ordered by policy settings. CreateStatisticsMainGraph separately paints a five-column funnel
 * bitmap with GDI+. Several drawing helpers read the shared _graphDetails field directly, so
 * GraphDetails must have been read before they run.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Globalization;
using System.Windows.Forms.DataVisualization.Charting;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Drawing.Drawing2D;

using PellaLor.Common;
using PellaLor.Common.IO;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Drawing;
using PellaLor.Common.Parser.Css;
using PellaLor.Common.Policy.Settings;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Enterprise.UserDirectory;
using PellaLor.Enterprise.Resources.Text;
using PellaLor.Enterprise.Data.Statistics.Presentation.JSON;
using PellaLor.Common.Plugin.v1.Client.Filter;

namespace PellaLor.Enterprise.Data.Statistics.Presentation
{
    public static class StatisticsPresentationDataFactory
    {
        /// <summary>
        /// JPEG quality used for every image encoded here. Because it is not 50, SaveChartToStream
        /// takes its BMP-then-JPEG path for all charts.
        /// </summary>
        private const long DEFAULT_GRAPH_QUALITY = 95;

        /// <summary>
        /// MIME type sent to clients in PeriodStatisticsAdditionalInfo. It matches the JPEG bytes
        /// produced by GetChartAsBytes and CreateStatisticsMainGraphAsBytes.
        /// </summary>
        private const string GRAPH_CONTENTYTPE = "image/jpeg";

        /// <summary>
        /// Selects what CreateLineChart sums in each time bucket. Processed, Blocked and Ignored
        /// each sum a single counter. Ratio sums both processed and blocked, then plots
        /// CalculateRatio of the two on a 0–100 percent axis.
        /// </summary>
        public enum DataPointTypeEnum
        {
            Processed,
            Blocked,
            Ignored,
            Ratio
        }

        /// <summary>
        /// Colour set shared by both chart kinds. CreateGraphFont lets each subclass choose its own
        /// font size, and the caller owns and must dispose the Font it returns.
        /// </summary>
        public abstract class StatisticsChartDetails
        {
            /// <summary>
            /// Slice and line colours for processed, ignored and blocked mail. They are set once in
            /// the constructor and never change afterwards.
            /// </summary>
            public readonly Color ProcessColor;
            public readonly Color IgnoreColor;
            public readonly Color BlockColor;
            
            /// <summary>
            /// Implementations build a new Font from the shared StatisticsGraphFontDetails
            /// collections on each call. GetPeriodStatistics wraps both results in using blocks.
            /// </summary>
            internal abstract Font CreateGraphFont(StatisticsGraphFontDetails fontDetails);

            protected StatisticsChartDetails(Color processColor, Color ignoreColor, Color blockColor)
            {
                this.ProcessColor = processColor;
                this.IgnoreColor = ignoreColor;
                this.BlockColor = blockColor;
            }
        }

        /// <summary>
        /// Colours and font for the doughnut charts. The extra font colour is applied to both
        /// titles in CreatePieChart.
        /// </summary>
        public sealed class StatisticsPieChartDetails : StatisticsChartDetails
        {
            /// <summary>
            /// Passed in by StatisticsMainGraphDetails as a fixed colour rather than read from the
            /// stylesheet.
            /// </summary>
            public readonly Color PieGraphFontColor;
            
            internal StatisticsPieChartDetails(Color pieGraphFontColor, Color processColor, Color ignoreColor, Color blockColor) :
                base(processColor, ignoreColor, blockColor)
            {
                this.PieGraphFontColor = pieGraphFontColor;
            }

            internal override Font CreateGraphFont(StatisticsGraphFontDetails fontDetails)
            {
                // A 28-point bold face. GetPeriodStatistics passes it as the number font for the
                // large percentage shown under each doughnut.
                return fontDetails.CreateBoldFont(28);
            }
        }

        /// <summary>
        /// Colours, marker images and axis font for the line charts. Constructing an instance
        /// writes four PNG marker files under the resources folder, so it has disk side effects.
        /// </summary>
        public sealed class StatisticsLineChartDetails : StatisticsChartDetails
        {
            /// <summary>
            /// Inbound lines reuse the processed colour, so the inbound marker, which is drawn from
            /// processColor, matches its line.
            /// </summary>
            public Color InboundColor
            {
                get { return base.ProcessColor; }
            }

            /// <summary>
            /// Line colours for the antivirus and spam ratio charts built in GetPeriodStatistics.
            /// </summary>
            public readonly Color AntivirusColor;
            public readonly Color SpamColor;

            /// <summary>
            /// Full paths returned by GenerateMarker, assigned to Series.MarkerImage in
            /// CreateLineChart.
            /// </summary>
            public readonly string AntivirusMarkerFilePath;
            public readonly string SpamMarkerFilePath;
            public readonly string InboundMarkerFilePath;
            public readonly string BlockMarkerFilePath;

            /// <summary>
            /// Argument order matters: the marker background comes first, then the antivirus, spam,
            /// process, ignore and block colours. This matches the positional call in
            /// StatisticsMainGraphDetails.
            /// </summary>
            internal StatisticsLineChartDetails(Color markerBackgroundColor, Color antivirusColor, Color spamColor, Color processColor, Color ignoreColor, Color blockColor) :
                base(processColor, ignoreColor, blockColor)
            {
                this.AntivirusColor = antivirusColor;
                this.SpamColor = spamColor;
                // Markers are regenerated on every construction and overwrite any earlier file of
                // the same name.
                this.AntivirusMarkerFilePath = GenerateMarker("antivirusmarker.png", antivirusColor, markerBackgroundColor);
                this.SpamMarkerFilePath = GenerateMarker("spammarker.png", spamColor, markerBackgroundColor);
                this.InboundMarkerFilePath = GenerateMarker("inboundmarker.png", processColor, markerBackgroundColor);
                this.BlockMarkerFilePath = GenerateMarker("blockmarker.png", blockColor, markerBackgroundColor);
            }

            internal override Font CreateGraphFont(StatisticsGraphFontDetails fontDetails)
            {
                // A 9-point regular face. It is used for the axis labels and, through
                // GetPeriodStatistics, for the small title above each doughnut.
                return fontDetails.CreateRegularFont(9);
            }

            /// <summary>
            /// Draws an 18×18 ring, saves it as a PNG and returns its full path. Any drawing or
            /// save failure is swallowed, so the returned path may name a file that was never
            /// written.
            /// </summary>
            private static string GenerateMarker(string filename, Color color, Color backgroundColor)
            {
                string markerPath = System.IO.Path.Combine(Configuration.ResourcesPath, "Statistics");
                DirectoryHelper.DirectoryEnsureExists(markerPath);

                string markerFilePath = System.IO.Path.Combine(markerPath, filename);
                // Deleting first means a failed save cannot leave an older marker in a different
                // colour behind.
                FileHelper.FileDelete(markerFilePath);

                System.Drawing.Bitmap bitmap = null;
                System.Drawing.Graphics graphics = null;
                System.Drawing.Brush brush = null;
                try
                {
                    bitmap = new System.Drawing.Bitmap(18, 18);
                    graphics = System.Drawing.Graphics.FromImage(bitmap);
                    graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                    // A transparent background means only the ring covers the chart line where a
                    // marker sits.
                    graphics.Clear(System.Drawing.Color.Transparent);

                    brush = new SolidBrush(color);
                    // Outer disc with a 16 px diameter starting at (1,1), leaving a 1 px margin on
                    // every side for the anti-aliased edge.
                    graphics.FillPie(brush, 1, 1, 16, 16, 0, 360);
                    // The first brush is released before the variable is reused, so the finally
                    // block only has the second brush left to dispose.
                    brush.Dispose();
                    brush = new SolidBrush(backgroundColor);
                    // Inner 12 px disc at (3,3) in the background colour. It hollows the centre
                    // and leaves a coloured ring 2 px wide.
                    graphics.FillPie(brush, 3, 3, 12, 12, 0, 360);

                    bitmap.Save(markerFilePath, ImageFormat.Png);
                }
                catch
                {
                }
                finally
                {
                    if (brush != null)
                    {
                        brush.Dispose();
                        brush = null;
                    }

                    if (graphics != null)
                    {
                        graphics.Dispose();
                        graphics = null;
                    }

                    if (bitmap != null)
                    {
                        bitmap.Dispose();
                        bitmap = null;
                    }
                }

                // Returned whether or not the save succeeded, so callers cannot tell a failure
                // from the result.
                return markerFilePath;
            }
        }

        /// <summary>
        /// Owns three private font collections loaded from TrueType files under the font resources
        /// folder. Each collection holds a single file, so Families[0] is its only family. Every
        /// Create*Font call returns a new Font that the caller must dispose.
        /// </summary>
        public sealed class StatisticsGraphFontDetails : IDisposable
        {
            private PrivateFontCollection RegularFontCollection;
            private PrivateFontCollection SemiboldFontCollection;
            private PrivateFontCollection BoldFontCollection;

            /// <summary>
            /// Fonts load eagerly here. A missing or unreadable file makes AddFontFile throw, which
            /// aborts construction of StatisticsMainGraphDetails and so fails the first
            /// GraphDetails read.
            /// </summary>
            internal StatisticsGraphFontDetails()
            {
                RegularFontCollection = new PrivateFontCollection();
                RegularFontCollection.AddFontFile(System.IO.Path.Combine(Configuration.FontResourcesPath, "opensans-regular-webfont.ttf"));
                SemiboldFontCollection = new PrivateFontCollection();
                SemiboldFontCollection.AddFontFile(System.IO.Path.Combine(Configuration.FontResourcesPath, "opensans-semibold-webfont.ttf"));
                BoldFontCollection = new PrivateFontCollection();
                BoldFontCollection.AddFontFile(System.IO.Path.Combine(Configuration.FontResourcesPath, "opensans-bold-webfont.ttf"));
            }

            internal Font CreateRegularFont(float emSize)
            {
                // Each call returns a new Font, sized in points (the Font constructor's default
                // unit).
                return new Font(RegularFontCollection.Families[0], emSize);
            }

            internal Font CreateSemiboldFont(float emSize)
            {
                // Used at 13 points for the percentages and counts on the main graph.
                return new Font(SemiboldFontCollection.Families[0], emSize, FontStyle.Bold);
            }

            internal Font CreateBoldFont(float emSize)
            {
                return new Font(BoldFontCollection.Families[0], emSize, FontStyle.Bold);
            }

            /// <summary>
            /// Releases the three collections. After this, every Create*Font call fails because the
            /// collection fields are null.
            /// </summary>
            public void Dispose()
            {
                // Dispose of this object's unmanaged resources.
                Dispose(true);
            }

            /// <summary>
            /// The fields are nulled once disposed, so a second Dispose call does nothing.
            /// </summary>
            private void Dispose(bool disposing)
            {
                if (disposing)
                {
                    // Release our managed resources, if we have any
                    // and we've been asked to do so.
                    if (RegularFontCollection != null)
                    {
                        RegularFontCollection.Dispose();
                        RegularFontCollection = null;
                    }
                    if (SemiboldFontCollection != null)
                    {
                        SemiboldFontCollection.Dispose();
                        SemiboldFontCollection = null;
                    }
                    if (BoldFontCollection != null)
                    {
                        BoldFontCollection.Dispose();
                        BoldFontCollection = null;
                    }
                }
            }
        }

        /// <summary>
        /// Holds every colour, opacity and size used by the statistics graphics, plus the pie and
        /// line chart settings and the shared fonts. It is built once by the GraphDetails property.
        /// Construction reads the stylesheet, loads the fonts and writes the marker files.
        /// </summary>
        public sealed class StatisticsMainGraphDetails : IDisposable
        {
            /// <summary>
            /// Public and mutable so Dispose can null it. The three Create*Font helpers below
            /// dereference it, so they fail after Dispose.
            /// </summary>
            public StatisticsGraphFontDetails FontDetails;

            public readonly StatisticsPieChartDetails PieChartDetails;
            public readonly StatisticsLineChartDetails LineChartDetails;
            /// <summary>
            /// Height in pixels of each column body. The main graph adds a 60 px header band above
            /// and a 30 px footer band below, giving 390 px in total.
            /// </summary>
            public readonly int BlockHeight = 300;
            /// <summary>
            /// Width in pixels of each of the five columns. With 3 px gaps the main bitmap is 180 *
            /// 5 + 12 = 912 px wide.
            /// </summary>
            public readonly int BlockWidth = 180;

            /// <summary>
            /// Opacity of the dark label box inside each column. CreateStatisticsBlock turns 0.15
            /// into an alpha of 0.15 * 100 * 255 / 100 = 38.25, which rounds to 38.
            /// </summary>
            public readonly float InnerBlockOpacity = 0.15f;
            public readonly System.Drawing.Color GraphBackgroundColor;
            public readonly System.Drawing.Color DefaultFontColor;
            public readonly System.Drawing.Color InnerBlockTextColor;
            public readonly System.Drawing.Color InboundBackgroundColor;
            public readonly System.Drawing.Color InboundBlockColor;
            public readonly System.Drawing.Color AntivirusBackgroundColor;
            public readonly System.Drawing.Color AntivirusBlockColor;
            public readonly System.Drawing.Color PassedBackgroundColor;
            public readonly System.Drawing.Color PassedBlockColor;
            public readonly System.Drawing.Color SpamBackgroundColor;
            public readonly System.Drawing.Color SpamBlockColor;
            /// <summary>
            /// Parsed from the stylesheet's opacity text in CreateStatisticsMainGraph. A value of
            /// 0.6 becomes an alpha of 153 there.
            /// </summary>
            public readonly float SpamWhitelistedBackgroundOpacity;
            public readonly System.Drawing.Color SpamWhitelistedBackgroundColor;
            public readonly System.Drawing.Color SpamWhitelistedFontColor;
            public readonly float SpamBlacklistedBackgroundOpacity;
            public readonly System.Drawing.Color SpamBlacklistedBackgroundColor;
            public readonly System.Drawing.Color SpamBlacklistedFontColor;
            public readonly System.Drawing.Color ReceivedBackgroundColor;
            public readonly System.Drawing.Color ReceivedBlockColor;
            public readonly System.Drawing.Color BlacklistedColor;
            public readonly System.Drawing.Color WhitelistedColor;
            public readonly System.Drawing.Color MoneySavedColor;
            public readonly System.Drawing.Color TimeSavedColor;
            
            /// <summary>
            /// A 13-point semibold face for the percentages and counts. The caller disposes it.
            /// </summary>
            public Font CreateInnerBlockPercentageFont()
            {
                return FontDetails.CreateSemiboldFont(13);
            }
            
            /// <summary>
            /// A 9-point regular face for the caption under the percentage in each column.
            /// </summary>
            public Font CreateInnerBlockTextFont()
            {
                return FontDetails.CreateRegularFont(9);
            }
            
            /// <summary>
            /// An 11-point regular face for the header and footer text.
            /// </summary>
            public Font CreateDefaultFont()
            {
                return FontDetails.CreateRegularFont(11);
            }

            /// <summary>
            /// Each colour is looked up by CSS selector and property, with a default colour passed
            /// alongside the lookup. Several colours are copied from GraphBackgroundColor instead
            /// of being read, so changing the panel background also changes the inner text colour
            /// and the inbound, passed and received column backgrounds.
            /// </summary>
            internal StatisticsMainGraphDetails()
            {
                // Fonts load first, so a missing font file throws before any stylesheet read or
                // marker file write.
                this.FontDetails = new StatisticsGraphFontDetails();
                
                // The stylesheet path is fixed relative to the resources folder. The reader is
                // only used inside this constructor.
                StylesheetValueReader stylesheetReader = new StylesheetValueReader(System.IO.Path.Combine(Configuration.ResourcesPath, @"web\scripts\css\site.legacy.css"));
                this.GraphBackgroundColor = stylesheetReader.GetColorFromStyleSheet(".site-content-panel", "background-color", System.Drawing.Color.FromArgb(0xff, 0xff, 0xff));
                this.DefaultFontColor = stylesheetReader.GetColorFromStyleSheet(".site-content-panel", "color", System.Drawing.Color.FromArgb(0x58, 0x58, 0x58));
                // Inner-block text takes the background colour so that numbers drawn on a filled
                // block appear knocked out. CreateStatisticsMainGraph switches to DefaultFontColor
                // when a column has no fill.
                this.InnerBlockTextColor = this.GraphBackgroundColor;
                this.InboundBackgroundColor = this.GraphBackgroundColor;
                this.InboundBlockColor = stylesheetReader.GetColorFromStyleSheet(".statistics-main-graph-block-inbound", "background-color", System.Drawing.Color.FromArgb(0xcd, 0x44, 0x44));
                this.AntivirusBackgroundColor = stylesheetReader.GetColorFromStyleSheet(".statistics-main-graph-block-antivirus>.statistics-main-graph-block-top", "background-color", System.Drawing.Color.FromArgb(0xe4, 0xe4, 0xe4));
                this.AntivirusBlockColor = stylesheetReader.GetColorFromStyleSheet(".statistics-main-graph-block-antivirus", "background-color", System.Drawing.Color.FromArgb(0xcd, 0x44, 0x44));
                this.PassedBackgroundColor = this.GraphBackgroundColor;
                this.PassedBlockColor = stylesheetReader.GetColorFromStyleSheet(".statistics-main-graph-block-passed", "background-color", System.Drawing.Color.FromArgb(0xfa, 0xc8, 0x77));
                this.SpamBackgroundColor = stylesheetReader.GetColorFromStyleSheet(".statistics-main-graph-block-spam>.statistics-main-graph-block-top", "background-color", System.Drawing.Color.FromArgb(0xe4, 0xe4, 0xe4));
                this.SpamBlockColor = stylesheetReader.GetColorFromStyleSheet(".statistics-main-graph-block-spam", "background-color", System.Drawing.Color.FromArgb(0xfa, 0xc8, 0x77));
                // Converted with the invariant number format, so "0.6" parses the same on any
                // system locale. Text that is not a number makes Convert.ToSingle throw, which
                // aborts construction.
                this.SpamWhitelistedBackgroundOpacity = System.Convert.ToSingle(stylesheetReader.GetValueFromStyleSheet(".statistics-main-graph-block-spam-whitelisted", "opacity", "0.6"), System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                this.SpamWhitelistedBackgroundColor = stylesheetReader.GetColorFromStyleSheet(".statistics-main-graph-block-spam-whitelisted", "background-color", System.Drawing.Color.FromArgb(0xff, 0xff, 0xff));
                this.SpamWhitelistedFontColor = stylesheetReader.GetColorFromStyleSheet(".statistics-main-graph-block-spam-whitelisted", "color", System.Drawing.Color.FromArgb(0x58, 0x58, 0x58));
                this.SpamBlacklistedBackgroundOpacity = System.Convert.ToSingle(stylesheetReader.GetValueFromStyleSheet(".statistics-main-graph-block-spam-blacklisted", "opacity", "0.6"), System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                this.SpamBlacklistedBackgroundColor = stylesheetReader.GetColorFromStyleSheet(".statistics-main-graph-block-spam-blacklisted", "background-color", System.Drawing.Color.FromArgb(0x2e, 0x2e, 0x2e));
                this.SpamBlacklistedFontColor = stylesheetReader.GetColorFromStyleSheet(".statistics-main-graph-block-spam-blacklisted", "color", System.Drawing.Color.FromArgb(0xff, 0xff, 0xff));
                this.ReceivedBackgroundColor = this.GraphBackgroundColor;
                this.ReceivedBlockColor = stylesheetReader.GetColorFromStyleSheet(".statistics-main-graph-block-received", "background-color", System.Drawing.Color.FromArgb(0x96, 0xc0, 0x62));

                // Pie-chart
                this.PieChartDetails = new StatisticsPieChartDetails(
                    System.Drawing.Color.FromArgb(0x66, 0x66, 0x66),
                    stylesheetReader.GetColorFromStyleSheet(".statistics-period-data-processed>.statistics-period-data-indicator", "background-color", System.Drawing.Color.FromArgb(0xe2, 0xe2, 0xe2)),
                    stylesheetReader.GetColorFromStyleSheet(".statistics-period-data-ignored>.statistics-period-data-indicator", "background-color", System.Drawing.Color.FromArgb(0x76, 0xac, 0xf3)),
                    stylesheetReader.GetColorFromStyleSheet(".statistics-period-data-blocked>.statistics-period-data-indicator", "background-color", System.Drawing.Color.FromArgb(0xfa, 0xc8, 0x77)));
                // Positional arguments map to marker background, antivirus, spam, process, ignore
                // and block. The graph background is used as the marker background, so each ring's
                // centre matches the panel colour.
                this.LineChartDetails = new StatisticsLineChartDetails(
                    this.GraphBackgroundColor,
                    stylesheetReader.GetColorFromStyleSheet(".statistics-marker-colors1", "color", System.Drawing.Color.FromArgb(0xdf, 0x80, 0x80)),
                    stylesheetReader.GetColorFromStyleSheet(".statistics-marker-colors1", "background-color", System.Drawing.Color.FromArgb(0xfa, 0xc8, 0x77)),
                    stylesheetReader.GetColorFromStyleSheet(".statistics-marker-colors2", "background-color", System.Drawing.Color.FromArgb(0xe2, 0xe2, 0xe2)),
                    stylesheetReader.GetColorFromStyleSheet(".statistics-marker-colors3", "color", System.Drawing.Color.FromArgb(0x76, 0xac, 0xf3)),
                    stylesheetReader.GetColorFromStyleSheet(".statistics-marker-colors2", "color", System.Drawing.Color.FromArgb(0xfa, 0xc8, 0x77)));

                // Indicator colours for the blacklisted, whitelisted, money-saved and time-saved
                // figures. They are read here but not drawn by any method in this class.
                this.BlacklistedColor = stylesheetReader.GetColorFromStyleSheet(".statistics-period-data-blacklisted>.statistics-period-data-indicator", "background-color", System.Drawing.Color.FromArgb(0x77, 0x77, 0x77));
                this.WhitelistedColor = stylesheetReader.GetColorFromStyleSheet(".statistics-period-data-whitelisted>.statistics-period-data-indicator", "background-color", System.Drawing.Color.FromArgb(0xf4, 0xf4, 0xf4));
                this.MoneySavedColor = stylesheetReader.GetColorFromStyleSheet(".statistics-period-data-moneysaved>.statistics-period-data-indicator", "background-color", System.Drawing.Color.FromArgb(0xf2, 0xf2, 0xf2));
                this.TimeSavedColor = stylesheetReader.GetColorFromStyleSheet(".statistics-period-data-timesaved>.statistics-period-data-indicator", "background-color", System.Drawing.Color.FromArgb(0xf2, 0xf2, 0xf2));
            }

            /// <summary>
            /// Releases the font collections. The marker files on disk are left in place.
            /// </summary>
            public void Dispose()
            {
                // Dispose of unmanaged resources.
                Dispose(true);
                // Suppress finalization.
                GC.SuppressFinalize(this);
            }

            /// <summary>
            /// Only the font details need releasing; all the colours are value types.
            /// </summary>
            private void Dispose(bool disposing)
            {
                if (disposing)
                {
                    // Release our managed resources, if we have any
                    // and we've been asked to do so.
                    if (this.FontDetails != null)
                    {
                        this.FontDetails.Dispose();
                        this.FontDetails = null;
                    }
                }
            }
        }

        /// <summary>
        /// Backing field for the shared graph details. CreateStatisticsMainGraph,
        /// CreateStatisticsBlock and SetFont read this field directly rather than through
        /// GraphDetails. A GetPeriodStatistics call or another GraphDetails read must therefore
        /// come before them, or they meet a null field.
        /// </summary>
        private static StatisticsMainGraphDetails _graphDetails = null;
        public static StatisticsMainGraphDetails GraphDetails
        {
            get
            {
                // Created on the first read and reused after that. The first call is the costly
                // one, because construction reads the stylesheet, loads the fonts and rewrites the
                // marker PNGs.
                if (_graphDetails == null)
                {
                    _graphDetails = new StatisticsMainGraphDetails();
                }

                return _graphDetails;
            }
        }

        /// <summary>
        /// Turns a blocked-message count into an HTML string of time units, counting 7 seconds per
        /// blocked message. The total is split into seconds, minutes, hours, days, 30-day months
        /// and 12-month years. Each unit uses a localized format string from
        /// StatisticsTextResource, filled with a number formatted for the language, and units are
        /// separated by "&amp;nbsp;&lt;br/&gt;".
        /// </summary>
        public static string FormatTimeSaved(long blocked, int languageID)
        {
            // Computed in long arithmetic. A negative count gives remainders that are never above
            // zero, so only the seconds line appears.
            long secsSaved = (blocked * 7);
            // Each step takes the remainder for the current unit, then divides what is left by
            // that unit's size. For example, blocked = 1000 gives 7000 s, which splits into 40 s,
            // then 116 min leaving 56 min, then 1 h, 0 days, 0 months and 0 years.
            long secs = secsSaved % 60;
            secsSaved = (secsSaved - secs) / 60;
            long mins = secsSaved % 60;
            secsSaved = (secsSaved - mins) / 60;
            long hours = secsSaved % 24;
            secsSaved = (secsSaved - hours) / 24;
            // Months are fixed 30-day spans and years are 12 such months (360 days), not calendar
            // lengths.
            long days = secsSaved % 30;
            secsSaved = (secsSaved - days) / 30;
            long months = secsSaved % 12;
            long years = (secsSaved - months) / 12;

            // Leading zero units are skipped. Once a larger unit has been written, every smaller
            // unit is written too, even when zero, so "1 month" is still followed by a days line
            // showing 0.
            bool showValue = false;
            StringBuilder timeSavedValue = new StringBuilder();
            if (years > 0)
            {
                timeSavedValue.AppendFormat((StatisticsTextResource.GetText(languageID, 14) + "&nbsp;<br/>"), Conversion.ConvertToCultureNumberFormat(years, languageID));
                showValue = true;
            }
            if (months > 0 || showValue)
            {
                timeSavedValue.AppendFormat((StatisticsTextResource.GetText(languageID, 13) + "&nbsp;<br/>"), Conversion.ConvertToCultureNumberFormat(months, languageID));
                showValue = true;
            }
            if (days > 0 || showValue)
            {
                timeSavedValue.AppendFormat((StatisticsTextResource.GetText(languageID, 12) + "&nbsp;<br/>"), Conversion.ConvertToCultureNumberFormat(days, languageID));
                showValue = true;
            }
            if (hours > 0 || showValue)
            {
                timeSavedValue.AppendFormat((StatisticsTextResource.GetText(languageID, 11) + "&nbsp;<br/>"), Conversion.ConvertToCultureNumberFormat(hours, languageID));
                showValue = true;
            }
            if (mins > 0 || showValue)
            {
                timeSavedValue.AppendFormat((StatisticsTextResource.GetText(languageID, 10) + "&nbsp;<br/>"), Conversion.ConvertToCultureNumberFormat(mins, languageID));
                showValue = true;
            }
            // Seconds are always appended, with no trailing break. A count of 0 yields just the
            // seconds text with 0, and the 1000 example yields hours, minutes and seconds lines.
            timeSavedValue.AppendFormat(StatisticsTextResource.GetText(languageID, 9), Conversion.ConvertToCultureNumberFormat(secs, languageID));

            return timeSavedValue.ToString();
        }

        /// <summary>
        /// Renders the main graph and encodes it as JPEG at DEFAULT_GRAPH_QUALITY. The intermediate
        /// bitmap is disposed whether or not encoding succeeds. Exceptions from either step reach
        /// the caller.
        /// </summary>
        public static byte[] CreateStatisticsMainGraphAsBytes(PeriodStatisticsDataResponse graphData, int languageID)
        {
            System.Drawing.Bitmap bitmap = null;
            try
            {
                bitmap = CreateStatisticsMainGraph(graphData, languageID);
                return ImageHelper.SaveBitmapToJpegBytes(bitmap, DEFAULT_GRAPH_QUALITY);
            }
            finally
            {
                if (bitmap != null)
                {
                    bitmap.Dispose();
                    bitmap = null;
                }
            }
        }

        /// <summary>
        /// Paints the funnel image as five columns of BlockWidth separated by 3 px gaps (x = 0,
        /// 183, 366, 549 and 732 with the defaults). Each column has a 60 px header band, a body
        /// from y = 60 to BlockHeight + 60, and a 30 px footer band. Every column body is scaled
        /// against Inbound.Processed. The caller owns and disposes the returned bitmap; on failure
        /// the bitmap is disposed here and the exception rethrown.
        /// </summary>
        public static System.Drawing.Bitmap CreateStatisticsMainGraph(PeriodStatisticsDataResponse graphData, int languageID)
        {
            System.Drawing.Bitmap bitmap = null;
            System.Drawing.Graphics graphics = null;
            System.Drawing.Brush brush = null;
            System.Drawing.Font percentageFont = null;
            System.Drawing.Font innerBlockTextFont = null;
            System.Drawing.Font defaultFont = null;

            try
            {
                // Reads _graphDetails directly, so GraphDetails must already have been read.
                percentageFont = _graphDetails.CreateInnerBlockPercentageFont();
                innerBlockTextFont = _graphDetails.CreateInnerBlockTextFont();
                defaultFont = _graphDetails.CreateDefaultFont();
                // With the defaults the bitmap is 180 * 5 + 3 * 4 = 912 by 300 + 60 + 30 = 390
                // pixels.
                bitmap = new System.Drawing.Bitmap(_graphDetails.BlockWidth * 5 + (3 * 4), _graphDetails.BlockHeight + 60 + 30);
                graphics = System.Drawing.Graphics.FromImage(bitmap);

                // Fills everything with the panel background first, including the 3 px gaps and
                // any header or footer band not painted below.
                graphics.Clear(_graphDetails.GraphBackgroundColor);

                // Mail Inbound
                CreateStatisticsBlock(0, graphics, _graphDetails.InboundBackgroundColor, _graphDetails.InboundBlockColor,
                    graphData.PeriodStatistics.Inbound.Processed, graphData.PeriodStatistics.Inbound, 100,
                    StatisticsTextResource.GetText(languageID, int.MinValue + 2).ToUpperInvariant(), true);

                // The inbound column above was drawn with its own count as the total. Its whole
                // body is therefore block-coloured, and its caption shows a fixed 100%. The raw
                // count is centred at y = BlockHeight + 25 (325 by default), inside the filled
                // body.
                string processedValue = Conversion.ConvertToCultureNumberFormat(graphData.PeriodStatistics.Inbound.Processed, languageID);
                // A nonzero count sits on the filled block, so it uses the knocked-out inner text
                // colour. A zero count leaves the body in the background colour, so the default
                // font colour is used instead to keep the digits visible.
                brush = new SolidBrush(graphData.PeriodStatistics.Inbound.Processed != 0 ? _graphDetails.InnerBlockTextColor : _graphDetails.DefaultFontColor);
                System.Drawing.SizeF size = graphics.MeasureString(processedValue, percentageFont);
                // Centred horizontally as column left plus half the column width minus half the
                // measured text width. For example, text 60 px wide in column 0 starts at 90 - 30
                // = 60.
                graphics.DrawString(processedValue, percentageFont, brush, new System.Drawing.PointF(0f + (_graphDetails.BlockWidth / 2f - size.Width / 2f), _graphDetails.BlockHeight - 35 + 60));
                brush.Dispose();
                brush = null;

                brush = new SolidBrush(_graphDetails.AntivirusBackgroundColor);
                // Antivirus header band from y = 0 to 60 at x = BlockWidth + 3. It is filled
                // before its caption so the text lands on top.
                graphics.FillRectangle(brush, _graphDetails.BlockWidth + 3, 0, _graphDetails.BlockWidth, 60);
                brush.Dispose();
                brush = null;

                processedValue = StatisticsTextResource.GetText(languageID, 68);
                brush = new SolidBrush(_graphDetails.DefaultFontColor);
                size = graphics.MeasureString(processedValue, defaultFont);
                // Centred vertically in the 60 px band by subtracting half the measured text
                // height from 30.
                graphics.DrawString(processedValue, defaultFont, brush, new System.Drawing.PointF(_graphDetails.BlockWidth + 3 + (_graphDetails.BlockWidth / 2f - size.Width / 2f), 30f - size.Height / 2f));
                brush.Dispose();
                brush = null;

                brush = new SolidBrush(_graphDetails.SpamBackgroundColor);
                // Footer band of the antivirus column, directly below the body at y = BlockHeight
                // + 60.
                System.Drawing.Point spamBlockLocation = new System.Drawing.Point(_graphDetails.BlockWidth + 3, _graphDetails.BlockHeight + 60);
                graphics.FillRectangle(brush, spamBlockLocation.X, spamBlockLocation.Y, _graphDetails.BlockWidth, 30);
                brush.Dispose();
                brush = null;

                processedValue = Conversion.ConvertToCultureNumberFormat(graphData.PeriodStatistics.Antivirus.Blocked, languageID);
                brush = new SolidBrush(_graphDetails.DefaultFontColor);
                size = graphics.MeasureString(processedValue, defaultFont);
                // The antivirus blocked count is centred in the 30 px footer around y = footer top
                // + 16.
                graphics.DrawString(processedValue, defaultFont, brush,
                    new System.Drawing.PointF(spamBlockLocation.X + (_graphDetails.BlockWidth / 2f - size.Width / 2f), (spamBlockLocation.Y + 16) - size.Height / 2f));
                brush.Dispose();
                brush = null;

                // Antivirus body, scaled against inbound processed, with its caption percentage
                // taken from the block's own Ratio. It only covers y = 60 to BlockHeight + 60, so
                // the header and footer already drawn stay untouched. Blocked mail draws as the
                // diagonal wedge because isInbound defaults to false.
                CreateStatisticsBlock(_graphDetails.BlockWidth + 3, graphics, _graphDetails.AntivirusBackgroundColor, _graphDetails.AntivirusBlockColor,
                    graphData.PeriodStatistics.Inbound.Processed, graphData.PeriodStatistics.Antivirus,
                    StatisticsTextResource.GetText(languageID, 6).ToUpperInvariant());

                // Mail Passed
                CreateStatisticsBlock((_graphDetails.BlockWidth + 3) * 2, graphics, _graphDetails.PassedBackgroundColor, _graphDetails.PassedBlockColor,
                    graphData.PeriodStatistics.Inbound.Processed, graphData.PeriodStatistics.Passed, 100,
                    StatisticsTextResource.GetText(languageID, int.MinValue + 3).ToUpperInvariant(), false);

                // The passed column, drawn by the call above with a fixed 100% caption, gets its
                // count printed where inbound's was. The text colour is chosen the same way.
                processedValue = Conversion.ConvertToCultureNumberFormat(graphData.PeriodStatistics.Passed.Processed, languageID);
                brush = new SolidBrush(graphData.PeriodStatistics.Passed.Processed != 0 ? _graphDetails.InnerBlockTextColor : _graphDetails.DefaultFontColor);
                size = graphics.MeasureString(processedValue, percentageFont);
                graphics.DrawString(processedValue, percentageFont, brush, new System.Drawing.PointF((_graphDetails.BlockWidth + 3) * 2 + (_graphDetails.BlockWidth / 2f - size.Width / 2f), _graphDetails.BlockHeight - 35 + 60));
                brush.Dispose();
                brush = null;

                brush = new SolidBrush(_graphDetails.SpamBackgroundColor);
                // Spam header band at x = (BlockWidth + 3) * 3, built like the antivirus one.
                graphics.FillRectangle(brush, (_graphDetails.BlockWidth + 3) * 3, 0, _graphDetails.BlockWidth, 60);
                brush.Dispose();
                brush = null;

                processedValue = StatisticsTextResource.GetText(languageID, 69);
                brush = new SolidBrush(_graphDetails.DefaultFontColor);
                size = graphics.MeasureString(processedValue, defaultFont);
                graphics.DrawString(processedValue, defaultFont, brush, new System.Drawing.PointF((_graphDetails.BlockWidth + 3) * 3 + (_graphDetails.BlockWidth / 2f - size.Width / 2f), 30f - size.Height / 2f));
                brush.Dispose();
                brush = null;
                brush = new SolidBrush(_graphDetails.SpamBackgroundColor);
                // Spam footer band, with the same geometry as the antivirus footer.
                spamBlockLocation = new System.Drawing.Point((_graphDetails.BlockWidth + 3) * 3, _graphDetails.BlockHeight + 60);
                graphics.FillRectangle(brush, spamBlockLocation.X, spamBlockLocation.Y, _graphDetails.BlockWidth, 30);
                brush.Dispose();
                brush = null;

                processedValue = Conversion.ConvertToCultureNumberFormat(graphData.PeriodStatistics.Spam.Blocked, languageID);
                brush = new SolidBrush(_graphDetails.DefaultFontColor);
                size = graphics.MeasureString(processedValue, defaultFont);
                graphics.DrawString(processedValue, defaultFont, brush,
                    new System.Drawing.PointF(spamBlockLocation.X + (_graphDetails.BlockWidth / 2f - size.Width / 2f), (spamBlockLocation.Y + 16) - size.Height / 2f));
                brush.Dispose();
                brush = null;


                // Spam body. It is drawn before the whitelisted and blacklisted bands, so those
                // semi-transparent bands overlay it rather than being painted over.
                CreateStatisticsBlock((_graphDetails.BlockWidth + 3) * 3, graphics, _graphDetails.SpamBackgroundColor, _graphDetails.SpamBlockColor,
                    graphData.PeriodStatistics.Inbound.Processed, graphData.PeriodStatistics.Spam,
                    StatisticsTextResource.GetText(languageID, 6).ToUpperInvariant());

                // Semi-transparent band over the spam body from y = 60 to 110. Its alpha is
                // opacity * 255, so 0.6 gives 153, and it blends with whatever the spam body
                // painted there.
                brush = new SolidBrush(Color.FromArgb(Convert.ToInt32(_graphDetails.SpamWhitelistedBackgroundOpacity * 100 * 255f / 100), _graphDetails.SpamWhitelistedBackgroundColor.R, _graphDetails.SpamWhitelistedBackgroundColor.G, _graphDetails.SpamWhitelistedBackgroundColor.B));
                graphics.FillRectangle(brush, (_graphDetails.BlockWidth + 3) * 3, 60, _graphDetails.BlockWidth, 50);
                brush.Dispose();
                brush = null;
                brush = new SolidBrush(_graphDetails.SpamWhitelistedFontColor);
                processedValue = StatisticsTextResource.GetText(languageID, int.MinValue).ToUpperInvariant();
                // Caption sits 10 px from the column's left edge and 5 px into the band, with the
                // count 15 px below it in the larger font. Both use the same brush.
                graphics.DrawString(processedValue, innerBlockTextFont, brush, (float)((_graphDetails.BlockWidth + 3) * 3 + 10), 65);
                processedValue = Conversion.ConvertToCultureNumberFormat(graphData.PeriodStatistics.Spam.Whitelisted, languageID);
                graphics.DrawString(processedValue, percentageFont, brush, (float)((_graphDetails.BlockWidth + 3) * 3 + 10), 80);
                brush.Dispose();
                brush = null;

                // Second band from y = 110 to 160 for the blacklisted count, built the same way as
                // the whitelisted band.
                brush = new SolidBrush(Color.FromArgb(Convert.ToInt32(_graphDetails.SpamBlacklistedBackgroundOpacity * 100 * 255f / 100), _graphDetails.SpamBlacklistedBackgroundColor.R, _graphDetails.SpamBlacklistedBackgroundColor.G, _graphDetails.SpamBlacklistedBackgroundColor.B));
                graphics.FillRectangle(brush, (_graphDetails.BlockWidth + 3) * 3, 110, _graphDetails.BlockWidth, 50);
                brush.Dispose();
                brush = null;
                brush = new SolidBrush(_graphDetails.SpamBlacklistedFontColor);
                processedValue = StatisticsTextResource.GetText(languageID, int.MinValue + 1).ToUpperInvariant();
                graphics.DrawString(processedValue, innerBlockTextFont, brush, (float)((_graphDetails.BlockWidth + 3) * 3 + 10), 115);
                processedValue = Conversion.ConvertToCultureNumberFormat(graphData.PeriodStatistics.Spam.Blacklisted, languageID);
                graphics.DrawString(processedValue, percentageFont, brush, (float)((_graphDetails.BlockWidth + 3) * 3 + 10), 130);
                brush.Dispose();
                brush = null;

                // Mail Received
                CreateStatisticsBlock((_graphDetails.BlockWidth + 3) * 4, graphics, _graphDetails.ReceivedBackgroundColor, _graphDetails.ReceivedBlockColor,
                    graphData.PeriodStatistics.Inbound.Processed, graphData.PeriodStatistics.Received,
                    graphData.PeriodStatistics.Inbound.Processed != 0 ? Math.Round(graphData.PeriodStatistics.Received.Processed * 100d / graphData.PeriodStatistics.Inbound.Processed) : 0,
                    StatisticsTextResource.GetText(languageID, int.MinValue + 4).ToUpperInvariant(), false);
        
                // The received column's caption percentage is computed in the call above as
                // received over inbound, rounded. It is 0 when inbound is zero, which avoids a
                // division by zero; for example, 750 of 1000 gives 75.
                processedValue = Conversion.ConvertToCultureNumberFormat(graphData.PeriodStatistics.Received.Processed, languageID);
                brush = new SolidBrush(graphData.PeriodStatistics.Received.Processed != 0 ? _graphDetails.InnerBlockTextColor : _graphDetails.DefaultFontColor);
                size = graphics.MeasureString(processedValue, percentageFont);
                graphics.DrawString(processedValue, percentageFont, brush, new System.Drawing.PointF((_graphDetails.BlockWidth + 3) * 4 + (_graphDetails.BlockWidth / 2f - size.Width / 2f), _graphDetails.BlockHeight - 35 + 60));
                brush.Dispose();
                brush = null;


                // The received column's footer shows the share of inbound mail not received,
                // followed by text 67. For example, (1000 - 750) * 100 / 1000 = 25; zero inbound
                // shows 0.
                spamBlockLocation = new System.Drawing.Point((_graphDetails.BlockWidth + 3) * 4, _graphDetails.BlockHeight + 60);
                brush = new SolidBrush(_graphDetails.DefaultFontColor);
                processedValue = String.Format("{0}% {1}",
                    graphData.PeriodStatistics.Inbound.Processed != 0 ? Math.Round((graphData.PeriodStatistics.Inbound.Processed - graphData.PeriodStatistics.Received.Processed) * 100d / graphData.PeriodStatistics.Inbound.Processed) : 0,
                    StatisticsTextResource.GetText(languageID, 67));
                size = graphics.MeasureString(processedValue, defaultFont);
                graphics.DrawString(processedValue, defaultFont, brush,
                    new System.Drawing.PointF(spamBlockLocation.X + (_graphDetails.BlockWidth / 2f - size.Width / 2f), (spamBlockLocation.Y + 16) - size.Height / 2f));
                brush.Dispose();
                brush = null;

                // Ownership passes to the caller here. The finally block still disposes the
                // graphics object, the fonts and any remaining brush, but not the bitmap.
                return bitmap;
            }
            catch
            {
                // The bitmap is released only on failure, so a partly drawn image never reaches a
                // caller.
                if (bitmap != null)
                {
                    bitmap.Dispose();
                    bitmap = null;
                }

                throw;
            }
            finally
            {
                if (brush != null)
                {
                    brush.Dispose();
                    brush = null;
                }

                if (graphics != null)
                {
                    graphics.Dispose();
                    graphics = null;
                }
                if (percentageFont != null)
                {
                    percentageFont.Dispose();
                    percentageFont = null;
                }
                if (innerBlockTextFont != null)
                {
                    innerBlockTextFont.Dispose();
                    innerBlockTextFont = null;
                }
                if (defaultFont != null)
                {
                    defaultFont.Dispose();
                    defaultFont = null;
                }
            }
        }

        /// <summary>
        /// Loads statistics for the request from the StatisticsManager for the given directory
        /// types, shifts them to the usergroup's time zone and sorts them. It then builds two
        /// totals: one for the requested window, and one from a second query spanning
        /// DateTime.MinValue to MaxValue. Both totals and the global community figures go to the
        /// seven-argument overload. Because no policy settings are passed on, the response's
        /// per-filter statistics are null.
        /// </summary>
        public static PeriodStatisticsDataResponse GetPeriodStatistics<TUserDirectory, TUser>(StatisticsPeriodRequestData requestData, IUsergroup usergroup, int languageID) where TUserDirectory : IEnterpriseUserDirectory<TUser> where TUser : IEnterpriseUser
        {
            // Query filters are the usergroup, policy, user and mail direction.
            PeriodStatisticsList periodStatisticsList = StatisticsManager<TUserDirectory, TUser>.Current.GetPeriodStatistics(
                requestData.StartDate, requestData.EndDate, usergroup.UsergroupID, requestData.PolicyGuid, requestData.UniqueUserID, requestData.MailDirection);
            // The shift happens before any totals are taken, so every later bucket and date
            // comparison uses the usergroup's local times.
            periodStatisticsList.TimeShiftPeriodStatistics(usergroup.TimeZoneType);
            periodStatisticsList.Sort(); // Because the timeshift, which is based on timezones in minutes in generated wrongly may not be sorted

            //retrive total
            PeriodStatistics totalStatistics = PeriodStatisticsList.CreateTotalStatistics(periodStatisticsList, requestData.StartDate, requestData.UsergroupID, requestData.MailDirection, MailFilterLicenseTypeRequiredEnum.Normal);
            // All-time total for the Normal license type, built from a second query with the same
            // filters. It ends up as the response's total block.
            PeriodStatistics totalStatisticsConcat = PeriodStatisticsList.CreateTotalStatistics(
                StatisticsManager<TUserDirectory, TUser>.Current.GetPeriodStatistics(
                DateTime.MinValue, DateTime.MaxValue, usergroup.UsergroupID, requestData.PolicyGuid, requestData.UniqueUserID, requestData.MailDirection),
                DateTime.MinValue, requestData.UsergroupID, requestData.MailDirection, MailFilterLicenseTypeRequiredEnum.Normal
            );

            // Community figures are fetched on every call. The overload below extrapolates them to
            // the current time.
            GlobalCommunityStatisticsContainer communityStatistics = GlobalCommunityStatisticsDataHandler.GetStatistics();

            // Argument order matters: the window total goes into the periodStatisticsConcat slot,
            // which feeds the main block. The all-time total goes into the totalStatistics slot.
            return StatisticsPresentationDataFactory.GetPeriodStatistics(requestData, periodStatisticsList, totalStatistics, totalStatisticsConcat, communityStatistics, usergroup, languageID);
        }
        
        /// <summary>
        /// Convenience overload with no policy settings, so the per-filter list in the response is
        /// null.
        /// </summary>
        public static PeriodStatisticsDataResponse GetPeriodStatistics(StatisticsPeriodRequestData requestData, PeriodStatisticsList periodStatisticsList, PeriodStatistics periodStatisticsConcat, PeriodStatistics totalStatistics, GlobalCommunityStatisticsContainer globalCommunityStatistics, IUsergroup usergroup, int languageID)
        {
            return StatisticsPresentationDataFactory.GetPeriodStatistics(requestData, periodStatisticsList, periodStatisticsConcat, totalStatistics, globalCommunityStatistics, usergroup, null, languageID);
        }
        
        /// <summary>
        /// Builds the full response. It contains a main block for the window (with a doughnut and
        /// inbound and blocked line charts) and antivirus and spam blocks with ratio line charts.
        /// It also holds derived passed counts, an all-time block, an extrapolated community block,
        /// and, when policies are given, per-filter statistics in policy order. Chart images are
        /// JPEG byte arrays; any chart that fails to render is null.
        /// </summary>
        public static PeriodStatisticsDataResponse GetPeriodStatistics(StatisticsPeriodRequestData requestData, PeriodStatisticsList periodStatisticsList, PeriodStatistics periodStatisticsConcat, PeriodStatistics totalStatistics, GlobalCommunityStatisticsContainer globalCommunityStatistics, IUsergroup usergroup, List<PolicySettings> policySettingsList, int languageID)
        {
            // Reading the property also guarantees _graphDetails is set for SetFont, which
            // CreateLineChart calls.
            StatisticsMainGraphDetails graphDetails = GraphDetails;
            Font lineChartFont = null, pieChartFont = null;
            // Both fonts are disposed when the using block ends, after every chart has already
            // been rendered to bytes.
            using (lineChartFont = graphDetails.LineChartDetails.CreateGraphFont(graphDetails.FontDetails))
            using (pieChartFont = graphDetails.PieChartDetails.CreateGraphFont(graphDetails.FontDetails))
            {
                // The same localized text titles every doughnut in the response.
                string txtSpamRatio = StatisticsTextResource.GetText(languageID, 67);

                // The main block's counts come from the window total passed in. Its doughnut is
                // recomputed from the list for the Normal license type. Its two line charts plot
                // only Normal rows whose filter GUID is empty.
                PeriodStatisticsBlock main = new PeriodStatisticsBlock(periodStatisticsConcat, new List<byte[]>(
                new byte[][]{
                CreatePieChart(PeriodStatisticsList.CreateTotalStatistics(periodStatisticsList, requestData.StartDate, requestData.UsergroupID, requestData.MailDirection, MailFilterLicenseTypeRequiredEnum.Normal),
                    graphDetails.PieChartDetails.ProcessColor, graphDetails.PieChartDetails.BlockColor, graphDetails.PieChartDetails.IgnoreColor, txtSpamRatio, lineChartFont, pieChartFont, graphDetails.PieChartDetails.PieGraphFontColor),
                CreateLineChart(new PeriodStatisticsList(periodStatisticsList.FindAll(p => p.LicenseType == MailFilterLicenseTypeRequiredEnum.Normal && p.FilterGUID == Guid.Empty)), 
                    graphDetails.LineChartDetails.InboundColor, StatisticsPresentationDataFactory.DataPointTypeEnum.Processed, requestData.StartDate, requestData.EndDate, graphDetails.LineChartDetails.InboundMarkerFilePath, lineChartFont),
                CreateLineChart(new PeriodStatisticsList(periodStatisticsList.FindAll(p => p.LicenseType == MailFilterLicenseTypeRequiredEnum.Normal && p.FilterGUID == Guid.Empty)), 
                    graphDetails.LineChartDetails.BlockColor, StatisticsPresentationDataFactory.DataPointTypeEnum.Blocked, requestData.StartDate, requestData.EndDate, graphDetails.LineChartDetails.BlockMarkerFilePath, lineChartFont)
            }));

                //Antivirus graph data
                PeriodStatistics av = PeriodStatisticsList.CreateTotalStatistics(periodStatisticsList, requestData.StartDate, requestData.UsergroupID, requestData.MailDirection, MailFilterLicenseTypeRequiredEnum.ClienServerVirusCheck);
                // Antivirus processed is raised to at least main.Processed. For example,
                // av.Processed = 900 with main = 1000 gives 1000.
                PeriodStatisticsBlock antivirus = new PeriodStatisticsBlock(
                    Math.Max(av.Processed, main.Processed), av.Ignored, av.Blocked, av.Whitelisted, av.Blacklisted,
                    CreateLineChart(periodStatisticsList.ConcatByTimeperiod(MailFilterLicenseTypeRequiredEnum.ClienServerVirusCheck, true), 
                        graphDetails.LineChartDetails.AntivirusColor, DataPointTypeEnum.Ratio, requestData.StartDate, requestData.EndDate, graphDetails.LineChartDetails.AntivirusMarkerFilePath, lineChartFont));
                // Messages left after antivirus are main processed minus antivirus blocked, for
                // example 1000 - 50 = 950. The block has no chart, hence the typed null for its
                // chart list.
                PeriodStatisticsBlock antivirusPassed = new PeriodStatisticsBlock(main.Processed - antivirus.Blocked, 0, 0, 0, 0, (List<byte[]>)null);

                // Spam totals use the Spam license type, and spam processed is raised to at least
                // the count that passed antivirus.
                PeriodStatistics sp = PeriodStatisticsList.CreateTotalStatistics(periodStatisticsList, requestData.StartDate, requestData.UsergroupID, requestData.MailDirection, MailFilterLicenseTypeRequiredEnum.Spam);
                PeriodStatisticsBlock spam = new PeriodStatisticsBlock(
                    Math.Max(sp.Processed, antivirusPassed.Processed), sp.Ignored, sp.Blocked, sp.Whitelisted, sp.Blacklisted,
                    CreateLineChart(periodStatisticsList.ConcatByTimeperiod(MailFilterLicenseTypeRequiredEnum.Spam, true),
                        graphDetails.LineChartDetails.SpamColor, StatisticsPresentationDataFactory.DataPointTypeEnum.Ratio, requestData.StartDate, requestData.EndDate, graphDetails.LineChartDetails.SpamMarkerFilePath, lineChartFont));
                // The count passing spam is taken from the main block's blocked figure, not from
                // the spam block's.
                PeriodStatisticsBlock spamPassed = new PeriodStatisticsBlock(main.Processed - main.Blocked, 0, 0, 0, 0, (List<byte[]>)null);

                // All-time block with its own doughnut built from the totals argument, and no line
                // charts.
                PeriodStatisticsBlock total = new PeriodStatisticsBlock(totalStatistics,
                    CreatePieChart(totalStatistics,
                    graphDetails.PieChartDetails.ProcessColor, graphDetails.PieChartDetails.BlockColor, graphDetails.PieChartDetails.IgnoreColor, txtSpamRatio, lineChartFont, pieChartFont, graphDetails.PieChartDetails.PieGraphFontColor));

                // Community counts grow linearly from a base value: base total plus a per-second
                // factor times the seconds since the base timestamp. For example, 1,000,000 + 2.5
                // * 3600 = 1,009,000 an hour later. Convert.ToInt64 rounds the result to the
                // nearest whole number.
                double bcTimeFrame = (DateTime.UtcNow - globalCommunityStatistics.CommunityBaseValueTimestampUTC).TotalSeconds;
                long comTotProc = Convert.ToInt64(globalCommunityStatistics.CommunityTotalProcessed + globalCommunityStatistics.CommunityProcessedFactor * bcTimeFrame);
                long comTotBlock = Convert.ToInt64(globalCommunityStatistics.CommunityTotalBlocked + globalCommunityStatistics.CommunityBlockedFactor * bcTimeFrame);
                // The community block has no ignored, whitelisted or blacklisted figures, so those
                // are passed as zero to both the block and its doughnut.
                PeriodStatisticsBlock community = new PeriodStatisticsBlock(comTotProc, 0, comTotBlock, 0, 0,
                    CreatePieChart(comTotProc, 0, comTotBlock,
                    graphDetails.PieChartDetails.ProcessColor, graphDetails.PieChartDetails.BlockColor, graphDetails.PieChartDetails.IgnoreColor, txtSpamRatio, lineChartFont, pieChartFont, graphDetails.PieChartDetails.PieGraphFontColor));

                // Stays null unless policy settings are supplied, in which case the response
                // carries no per-filter list.
                Dictionary<Guid, int> mailFilterSortOrder = null;
                if (policySettingsList != null)
                {
                    // Filter GUIDs that already have rows. Filters configured in a policy but
                    // lacking rows get zero rows below, so they still appear.
                    List<Guid> mailFilterList = periodStatisticsList.GetFilterGuids();
                    // Template for those zero rows: dated at the request start, with the Normal
                    // license type and the request's policy, usergroup and direction. It is cloned
                    // per filter so each added row is a separate object.
                    PeriodStatistics defaultStats = new PeriodStatistics(requestData.StartDate, 0, 0, 0, 0, 0, 0, 0, 0, 0, Guid.Empty, requestData.PolicyGuid, requestData.UsergroupID, requestData.MailDirection, MailFilterLicenseTypeRequiredEnum.Normal);

                    mailFilterSortOrder = new Dictionary<Guid, int>();
                    foreach (PolicySettings ps in policySettingsList)
                    {
                        // Decides which policies count. For the global usergroup, every policy
                        // belonging to a non-global usergroup counts; for any other usergroup,
                        // only its own policies count. Policies owned by the global usergroup are
                        // therefore skipped when the global usergroup is viewed.
                        if (usergroup.UsergroupID == PluginUsergroupConstants.GLOBAL_USERGROUPID && ps.UsergroupID != PluginUsergroupConstants.GLOBAL_USERGROUPID ||
                            (usergroup.UsergroupID != PluginUsergroupConstants.GLOBAL_USERGROUPID && usergroup.UsergroupID == ps.UsergroupID))
                        {
                            // The position restarts at 0 for each policy, and the first position
                            // seen for a GUID wins. A filter listed in several policies thus keeps
                            // its rank from the earliest policy in policySettingsList.
                            int order = 0;
                            foreach (PolicyMailFilterSettings mfs in ps.GetMailFilterSettings(requestData.MailDirection))
                            {
                                if (!mailFilterSortOrder.ContainsKey(mfs.MailFilterGuid))
                                {
                                    mailFilterSortOrder.Add(mfs.MailFilterGuid, order);
                                }

                                // Incremented for every filter setting, duplicates included, so
                                // ranks follow list positions within a policy.
                                order++;

                                //Add missing filters to make sure all filters shows up in the graph
                                if (mailFilterList.Contains(mfs.MailFilterGuid) == false)
                                {
                                    // Array.BinarySearch requires usergroup.PluginsAllowed to be
                                    // sorted in Guid order. Only filters the usergroup is allowed
                                    // to use get a zero row.
                                    if (Array.BinarySearch(usergroup.PluginsAllowed, mfs.MailFilterGuid) >= 0)
                                    {
                                        // Recorded in mailFilterList so that the same filter
                                        // appearing in a later policy is not added twice.
                                        mailFilterList.Add(mfs.MailFilterGuid);
                                        PeriodStatistics newPeriodStatistics = defaultStats.Clone();
                                        newPeriodStatistics.FilterGUID = mfs.MailFilterGuid;
                                        // These rows are appended after every chart above was
                                        // built. They only affect the grouped per-filter
                                        // statistics.
                                        periodStatisticsList.Add(newPeriodStatistics);
                                    }
                                }
                            }
                        }
                    }
                }

                // Grouping by filter happens only when an order exists. The additional info
                // combines the usergroup's money ratio and currency symbol with the fixed value
                // 7000 and the JPEG content type.
                PeriodStatisticsDataResponse returnResponse = new PeriodStatisticsDataResponse(
                    community,
                    total,
                    new PeriodStatisticsConcatenated(main, antivirus, antivirusPassed, spam, spamPassed),
                    mailFilterSortOrder != null ? periodStatisticsList.GroupByFilters().SortFilterStatistics(mailFilterSortOrder) : null,
                    new PeriodStatisticsAdditionalInfo(usergroup.StatisticalMoneyRatio, usergroup.StatisticalCurrencySymbol, 7000, GRAPH_CONTENTYTPE)
                );

                return returnResponse;
            }
        }

        /// <summary>
        /// Sorts the list in place by each row's filter rank and returns the same list so it can be
        /// chained. Filters without a rank get int.MaxValue and sort last. List.Sort is not stable,
        /// so rows with equal rank may come out in any relative order.
        /// </summary>
        private static PeriodStatisticsList SortFilterStatistics(this PeriodStatisticsList list, Dictionary<Guid, int> mailFilterSortOrder)
        {
            list.Sort(delegate(PeriodStatistics p1, PeriodStatistics p2)
            {
                int i1, i2;
                if (!mailFilterSortOrder.TryGetValue(p1.FilterGUID, out i1))
                {
                    i1 = int.MaxValue;
                }
                if (!mailFilterSortOrder.TryGetValue(p2.FilterGUID, out i2))
                {
                    i2 = int.MaxValue;
                }
        
                return i1.CompareTo(i2);
            });
            return list;
        }

        /// <summary>
        /// Unpacks the processed, ignored and blocked counts. Whitelisted and blacklisted figures
        /// are not charted.
        /// </summary>
        private static byte[] CreatePieChart(PeriodStatistics statistics, Color processedColor, Color blockedColor, Color ignoredColor, string txtSpamRatio, Font titleFont, Font numberFont, Color fontColor)
        {
            return CreatePieChart(statistics.Processed, statistics.Ignored, statistics.Blocked, processedColor, blockedColor, ignoredColor, txtSpamRatio, titleFont, numberFont, fontColor);
        }
        
        /// <summary>
        /// Renders a 185×185 doughnut as JPEG bytes, with a title above and the rounded ratio
        /// below. The slices are the blocked and ignored shares plus the remainder to 100 for
        /// processed. Any exception yields null instead of propagating.
        /// </summary>
        private static byte[] CreatePieChart(long processed, long ignored, long blocked, Color processedColor, Color blockedColor, Color ignoredColor, string txtSpamRatio, Font titleFont, Font numberFont, Color fontColor)
        {
            Chart chart = null;
            Series series = null;
            ChartArea area = null;

            try
            {
                chart = CreateChart(185, 185);
                chart.TextAntiAliasingQuality = System.Windows.Forms.DataVisualization.Charting.TextAntiAliasingQuality.Normal;
                chart.AntiAliasing = AntiAliasingStyles.All;
                Title t = new Title(txtSpamRatio);
                t.Font = titleFont;
                t.ForeColor = fontColor;
                t.Alignment = System.Drawing.ContentAlignment.MiddleCenter;
                t.Docking = Docking.Top;
                // The two opposite docking offsets pull the top title and the bottom number in
                // toward the ring.
                t.DockingOffset = 30;
                chart.Titles.Add(t);

                // Rounded and suffixed with a percent sign; for example, a ratio of 12.6 becomes
                // "13%".
                t = new Title(Math.Round(PeriodStatisticsBlock.CalculateRatio(processed, ignored, blocked)) + "%");
                t.Font = numberFont;
                t.ForeColor = fontColor;
                t.Alignment = System.Drawing.ContentAlignment.MiddleCenter;
                t.Docking = Docking.Bottom;
                t.DockingOffset = -30;
                chart.Titles.Add(t);

                series = new Series();
                series.ChartType = SeriesChartType.Doughnut;
                series.MarkerStyle = MarkerStyle.None;
                // Custom properties set the ring thickness, hide slice labels and start the first
                // slice at 270 degrees.
                series.CustomProperties = "DoughnutRadius=25, PieLabelStyle=Disabled, PieStartAngle=270";
                series.XValueType = ChartValueType.String;
                series.YValueType = ChartValueType.Double;
                series.IsValueShownAsLabel = false;
                series.IsVisibleInLegend = false;
                chart.Series.Add(series);

                // Slices are added in the order blocked, ignored, processed, so blocked comes
                // first from the start angle.
                float ratio = PeriodStatisticsBlock.CalculateRatio(processed, blocked);
                DataPoint dataPoint = new DataPoint(0, (double)ratio);
                dataPoint.CustomProperties = "Exploded=false";
                dataPoint.Color = blockedColor;
                series.Points.Add(dataPoint);

                float ratio2 = PeriodStatisticsBlock.CalculateRatio(processed, ignored);
                dataPoint = new DataPoint(0, (double)ratio2);
                dataPoint.CustomProperties = "Exploded=false";
                dataPoint.Color = ignoredColor;
                series.Points.Add(dataPoint);

                // The remainder slice is 100 minus both shares; for example, 20 blocked and 5
                // ignored leave 75 processed.
                dataPoint = new DataPoint(0, (double)(100 - ratio2 - ratio));
                dataPoint.CustomProperties = "Exploded=false";
                dataPoint.Color = processedColor;
                series.Points.Add(dataPoint);

                area = new ChartArea();
                area.BackColor = Color.Transparent;
                area.Area3DStyle.Enable3D = false;
                area.IsSameFontSizeForAllAxes = true;
                area.AxisX.Enabled = AxisEnabled.False;
                area.AxisY.Enabled = AxisEnabled.False;
                // The area fills the whole chart and both axes are hidden, so only the ring and
                // the titles are drawn.
                area.Position = new ElementPosition(0, 0, 100, 100);
                chart.ChartAreas.Add(area);

                // Assigns palette colours to any point without an explicit colour before
                // rendering. All three points here already have one.
                chart.ApplyPaletteColors();

                // Rendered to bytes before the finally block disposes the chart, series and area.
                return chart.GetChartAsBytes(DEFAULT_GRAPH_QUALITY);
            }
            catch
            {
                // Swallowing the failure leaves a null entry in the byte list rather than aborting
                // the whole response.
                return null;
            }
            finally
            {
                if (chart != null)
                {
                    chart.Dispose();
                    chart = null;
                }
                if (series != null)
                {
                    series.Dispose();
                    series = null;
                }
                if (area != null)
                {
                    area.Dispose();
                    area = null;
                }
            }
        }

        /// <summary>
        /// Renders a 380×150 line chart as JPEG bytes by summing the list into fixed-width time
        /// buckets between startDate and endDate. Spans under 24 hours use 4-hour buckets; longer
        /// spans use buckets of round(days / 7) days, at least one. Passing a font fixes the axis
        /// label font; without one, labels auto-fit up to 8 points and get an extra leading line
        /// break. Failures return null.
        /// </summary>
        public static byte[] CreateLineChart(PeriodStatisticsList statistics, Color lineColor, StatisticsPresentationDataFactory.DataPointTypeEnum dataPointType, DateTime startDate, DateTime endDate, string markerFilePath, Font font = null)
        {
            bool isHourlyStats = ((endDate - startDate).TotalHours < 24);
            int intervals;
            DateTimeIntervalType intervalType;
            int hoursInBlock;

            if (isHourlyStats)
            {
                intervals = 4;
                intervalType = DateTimeIntervalType.Hours;
                hoursInBlock = intervals;
            }
            else
            {
                // For example, a 30-day span gives 30 / 7 = 4.29, which rounds to 4: 96-hour
                // buckets and a label every 4 days. A 3-day span rounds to 0 and is raised to 1.
                intervals = Math.Max((int)Math.Round((endDate - startDate).TotalDays / 7), 1);
                intervalType = DateTimeIntervalType.Days;
                hoursInBlock = intervals * 24;
            }

            Chart chart = null;
            Series series = null;
            ChartArea area = null;
            try
            {
                chart = CreateChart(380, 150);
                chart.TextAntiAliasingQuality = System.Windows.Forms.DataVisualization.Charting.TextAntiAliasingQuality.Normal;
                area = new ChartArea();
                area.BackColor = Color.Transparent;
                area.Area3DStyle.Enable3D = false;
                area.IsSameFontSizeForAllAxes = true;
                area.Position = new ElementPosition(0, 5, 97, 100);//moved down to not clip off the top of text
                area.AxisX.Enabled = AxisEnabled.True;
                area.AxisX.LineColor = System.Drawing.Color.Transparent;
                area.AxisX.IsMarginVisible = false;
                area.AxisX.MajorTickMark.Enabled = false;
                area.AxisX.MinorTickMark.Enabled = false;
                area.AxisX.MajorGrid.Enabled = false;
                if (isHourlyStats)
                {
                    // Leading line breaks push the hour labels down below the plot: one with a
                    // fixed font, two otherwise.
                    area.AxisX.LabelStyle.Format = (font != null ? "\nHH" : "\n\nHH");
                }
                else
                {
                    //The check cannot be restrained to whether the startdate and enddate is in the same 'year' as the enddate will be midnight on the first date outside the span
                    if (startDate.Year == endDate.Year)
                    {
                        //Do not show year if it's the same year
                        area.AxisX.LabelStyle.Format = (font != null ? "\nMM/dd" : "\n\nMM/dd");
                    }
                    else
                    {
                        //If the data span over two years, show the year also
                        area.AxisX.LabelStyle.Format = (font != null ? "\nyyyy/MM" : "\n\nyyyy/MM");
                    }
                }
                area.AxisX.ArrowStyle = AxisArrowStyle.None;
                SetFont(area.AxisX, font);
                // Labels are spaced one bucket apart, so each plotted point gets one label.
                area.AxisX.Interval = intervals;
                area.AxisX.IntervalType = intervalType;
                area.AxisY.Enabled = AxisEnabled.True;
                area.AxisY.LineColor = System.Drawing.Color.Transparent;
                area.AxisY.MajorTickMark.Enabled = false;
                area.AxisY.MinorTickMark.Enabled = false;
                // FixedCount lets the charting library choose the number of Y gridlines. The
                // explicit Interval set after the loop then governs spacing.
                area.AxisY.IntervalAutoMode = IntervalAutoMode.FixedCount;
                area.AxisY.MajorGrid.Enabled = true;
                area.AxisY.MajorGrid.LineDashStyle = ChartDashStyle.Solid;
                area.AxisY.MajorGrid.LineColor = System.Drawing.Color.FromArgb(0xff, 0xe2, 0xe2, 0xe2);
                area.AxisY.IsMarginVisible = true;
                area.AxisY.ArrowStyle = AxisArrowStyle.None;
                SetFont(area.AxisY, font);
                chart.ChartAreas.Add(area);

                series = new Series();
                series.ChartType = SeriesChartType.Line;
                series.Color = lineColor;
                series.IsValueShownAsLabel = false;
                series.IsVisibleInLegend = false;
                series.MarkerImage = markerFilePath;
                series.YValueType = ChartValueType.Int64;
                series.XValueType = ChartValueType.DateTime;
                series.XAxisType = AxisType.Primary;
                series.YAxisType = AxisType.Primary;
                series.BorderWidth = 2;
                chart.Series.Add(series);

                // Tracks the largest plotted value, which sizes the Y axis after the loop.
                double maxs = 0;
                double mins = double.MaxValue;

                // Half a bucket in whole hours, by integer division: a 4-hour bucket gives 2 and a
                // 24-hour bucket gives 12.
                int block = hoursInBlock / 2;

                // Starts half a bucket early so each bucket is centred on the time it is plotted
                // at. For example, from 00:00 to 12:00 with 4-hour buckets, buckets start at
                // -2:00, 2:00, 6:00 and 10:00 and are plotted at 0:00, 4:00, 8:00 and 12:00.
                startDate = startDate.AddHours(block * -1);

                // The startDate parameter doubles as the loop cursor. The last bucket may extend
                // past endDate.
                while (startDate < endDate)
                {
                    long totalDP = 0;
                    long blockDP = 0;
                    DateTime to = startDate.AddHours(hoursInBlock);
                    // Each row returned for the bucket's start and end is added to the running
                    // sums chosen by dataPointType.
                    foreach (PeriodStatistics p in statistics.Select(startDate, to))
                    {
                        switch (dataPointType)
                        {
                            case DataPointTypeEnum.Processed:
                                totalDP += p.Processed;
                                break;
                            case DataPointTypeEnum.Blocked:
                                totalDP += p.Blocked;
                                break;
                            case DataPointTypeEnum.Ignored:
                                totalDP += p.Ignored;
                                break;
                            case DataPointTypeEnum.Ratio:
                                totalDP += p.Processed;
                                blockDP += p.Blocked;
                                break;
                        }
                    }

                    // Plotted at the bucket centre, capped at endDate so the final point stays
                    // inside the axis range.
                    DateTime adjustedFrom = startDate.AddHours(block);
                    if (adjustedFrom > endDate)
                    {
                        adjustedFrom = endDate;
                    }

                    // X values of a DateTime series are given as OLE Automation dates.
                    double x = adjustedFrom.ToOADate();
                    // Ratio buckets become CalculateRatio(processed, blocked); the other types
                    // plot the raw sum, which is 0 for an empty bucket.
                    double point = (dataPointType == DataPointTypeEnum.Ratio ? PeriodStatisticsBlock.CalculateRatio(totalDP, blockDP) : totalDP);
                    if (maxs < point)
                    {
                        maxs = point;
                    }

                    if (mins > point)
                    {
                        mins = point;
                    }

                    DataPoint dp = new DataPoint(x, point);
                    series.Points.Add(dp);

                    startDate = to;
                }

                // Ratio axes are capped at the smallest of 10, 20, 50, 70 or 100 that lies above
                // the peak. Each cap has an interval and offset giving about three labelled
                // gridlines; for example, a peak of 35 gives a maximum of 50 with lines at 5, 22
                // and 39.
                if (dataPointType == DataPointTypeEnum.Ratio)
                {
                    area.AxisY.Maximum = 100;
                    area.AxisY.Minimum = 0;
                    
                    // Figure spaces (U+2007) after each label widen the label column: 8 with a
                    // fixed font and 2 otherwise.
                    area.AxisY.LabelStyle.Format =  (font != null ? "{0}%" + new string('\u2007', 8) : "{0}%" + new string('\u2007', 2));
                    area.AxisY.Minimum = 0;
                    area.AxisY.IntervalOffsetType = DateTimeIntervalType.Number;

                    // A peak below 10 gives a maximum of 10, with lines at 3, 6 and 9.
                    if (maxs < 10)
                    {
                        area.AxisY.Maximum = 10;
                        area.AxisY.Interval = 3;
                        area.AxisY.IntervalOffset = 3;
                    }
                    else if (maxs < 20)
                    {
                        area.AxisY.Maximum = 20;
                        area.AxisY.IntervalOffset = 5;
                        area.AxisY.Interval = 7;
                    }
                    else if (maxs < 50)
                    {
                        area.AxisY.Maximum = 50;
                        area.AxisY.IntervalOffset = 5;
                        area.AxisY.Interval = 17;
                    }
                    else if (maxs < 70)
                    {
                        area.AxisY.Maximum = 70;
                        area.AxisY.IntervalOffset = 5;
                        area.AxisY.Interval = 24;
                    }
                    else
                    {
                        area.AxisY.Maximum = 100;
                        area.AxisY.IntervalOffset = 5;
                        area.AxisY.Interval = 32;
                    }
                }
                else
                {
                    // Count axes span at least 0–10 when the peak is below 10; otherwise the
                    // maximum is automatic (NaN) and the interval is peak / 3. For example, a peak
                    // of 900 gives an interval of 300. A peak of exactly 10 keeps the automatic
                    // maximum but uses interval 3.
                    area.AxisY.Maximum = (maxs < 10 ? 10 : Double.NaN);
                    area.AxisY.Minimum = 0;
                    area.AxisY.Interval = (maxs <= 10 ? 3 : maxs / 3);
                    area.AxisY.LabelStyle.Format =  (font != null ? "{0}" + new string('\u2007', 8) : "{0}" + new string('\u2007', 2));
                }

                // Applied last so the series and gridline colours are settled before rendering.
                chart.ApplyPaletteColors();

                // The bytes are taken before the finally block disposes the chart, series and
                // area.
                return chart.GetChartAsBytes(DEFAULT_GRAPH_QUALITY);
            }
            catch { return null; }
            finally
            {
                if (chart != null)
                {
                    chart.Dispose();
                    chart = null;
                }
                if (series != null)
                {
                    series.Dispose();
                    series = null;
                }
                if (area != null)
                {
                    area.Dispose();
                    area = null;
                }
            }
        }

        /// <summary>
        /// With a font, auto-fit is switched off so the labels keep that exact font. Without one,
        /// the library may shrink labels up to 8 points. The label colour always comes from
        /// _graphDetails, which must already be set.
        /// </summary>
        private static void SetFont(Axis axis, Font font)
        {
            if (font != null)
            {
                axis.LabelAutoFitStyle = LabelAutoFitStyles.None;
                axis.LabelStyle.Font = font;
            }
            else
            {
                axis.LabelAutoFitMaxFontSize = 8;
            }
            
            axis.LabelStyle.ForeColor = _graphDetails.DefaultFontColor;
        }

        /// <summary>
        /// Common chart base: the given pixel size, no border skin or hatch, a white background and
        /// the Bright palette. Callers add the titles, series and areas.
        /// </summary>
        private static Chart CreateChart(int width, int height)
        {
            Chart chart = new Chart();
            chart.Width = width;
            chart.Height = height;
            chart.BorderSkin.SkinStyle = BorderSkinStyle.None;
            chart.BorderSkin.BorderDashStyle = ChartDashStyle.NotSet;
            chart.BackHatchStyle = ChartHatchStyle.None;
            chart.BackGradientStyle = GradientStyle.TopBottom;
            chart.Palette = ChartColorPalette.Bright;
            chart.BackColor = System.Drawing.Color.White;
            return chart;
        }

        /// <summary>
        /// Overload that takes the caption percentage from the block's own Ratio, rounded by
        /// Math.Round. That rounding sends halves to the even neighbour, so 12.5 shows as 12.
        /// </summary>
        private static void CreateStatisticsBlock(int x, Graphics graphics, Color backgroundColor, Color blockColor,
            long totalMailCount, PeriodStatisticsBlock blockData,  string innerPhrase, bool isInbound = false)
        {
            CreateStatisticsBlock(x, graphics, backgroundColor, blockColor, totalMailCount, blockData, Math.Round(blockData.Ratio), innerPhrase, isInbound);
        }
        
        /// <summary>
        /// Paints one column body between y = 60 and y = BlockHeight + 60 at left edge x. The top
        /// part, in the background colour, is for mail not reaching this stage; a diagonal wedge
        /// shows blocked mail; a solid part at the bottom shows passed mail. A dark translucent
        /// label box with an arrow tip then holds the percentage and the caption. All heights are
        /// scaled against totalMailCount.
        /// </summary>
        private static void CreateStatisticsBlock(int x, Graphics graphics, Color backgroundColor, Color blockColor,
            long totalMailCount, PeriodStatisticsBlock blockData, double ratio, string innerPhrase, bool isInbound = false)
        {
            Brush brush = null;
            GraphicsPath path = null;
            Font percentageFont = null;
            Font innerBlockTextFont = null;
            try
            {
                // _graphDetails must be set before this runs.
                percentageFont = _graphDetails.CreateInnerBlockPercentageFont();
                innerBlockTextFont = _graphDetails.CreateInnerBlockTextFont();
                //background block
                int heightBackgroundBlock = (totalMailCount != 0 ? Convert.ToInt32(_graphDetails.BlockHeight - (_graphDetails.BlockHeight * ((blockData.Processed * 1f) / totalMailCount))) : _graphDetails.BlockHeight);
                //block of blocked mails if sent  
                int heightBlockedBlock = (!isInbound && totalMailCount != 0 ? Convert.ToInt32(_graphDetails.BlockHeight - (_graphDetails.BlockHeight * ((totalMailCount - blockData.Blocked * 1f) / totalMailCount))) : 0);
                //block of passed mails
                int heightPassedBlock = (totalMailCount != 0 ? Convert.ToInt32(_graphDetails.BlockHeight - heightBackgroundBlock - heightBlockedBlock) : 0);

                // Worked example with BlockHeight 300, total 1000, processed 800, blocked 200 and
                // not inbound. Background = 300 - 240 = 60, blocked = 300 - 300 * 800 / 1000 = 60,
                // and passed = 300 - 60 - 60 = 180. The background fill covers y = 60 to 180, so
                // the half of the wedge's rectangle above the slope shows background. A zero total
                // gives a full-height background and no other parts.
                if (heightBackgroundBlock + heightBlockedBlock != 0)
                {
                    brush = new SolidBrush(backgroundColor);
                    graphics.FillRectangle(brush, x, 60, _graphDetails.BlockWidth, heightBackgroundBlock + heightBlockedBlock);
                    brush.Dispose();
                    brush = null;
                }

                // The wedge is a right triangle running from the left edge at the top of the
                // blocked part to the bottom-right and bottom-left corners of that part. Blocked
                // mail thus appears as a slope falling to the right.
                if (heightBlockedBlock != 0)
                {
                    System.Drawing.Point triangle1 = new System.Drawing.Point(x, 60 + heightBackgroundBlock);
                    System.Drawing.Point triangle2 = new System.Drawing.Point(x + _graphDetails.BlockWidth, 60 + heightBackgroundBlock + heightBlockedBlock);
                    System.Drawing.Point triangle3 = new System.Drawing.Point(x, triangle2.Y);

                    path = new GraphicsPath();
                    path.AddLine(triangle1, triangle2);
                    path.AddLine(triangle2, triangle3);
                    path.CloseFigure();

                    brush = new SolidBrush(blockColor);
                    // Anti-aliasing is switched on only for the diagonal edge and the previous
                    // mode is then restored, so the rectangles keep crisp edges.
                    SmoothingMode prev = graphics.SmoothingMode;
                    graphics.SmoothingMode = SmoothingMode.AntiAlias;
                    graphics.FillPath(brush, path);
                    graphics.SmoothingMode = prev;

                    path.Dispose();
                    path = null;
                    brush.Dispose();
                    brush = null;
                }

                // The passed part starts right below the wedge and runs to the bottom of the body.
                if (heightPassedBlock != 0)
                {
                    brush = new SolidBrush(blockColor);
                    graphics.FillRectangle(brush, x, 60 + heightBackgroundBlock + heightBlockedBlock, _graphDetails.BlockWidth, heightPassedBlock);
                    brush.Dispose();
                    brush = null;
                }

                // Black at InnerBlockOpacity, giving an alpha of 38 with the default 0.15.
                brush = new SolidBrush(Color.FromArgb(Convert.ToInt32(_graphDetails.InnerBlockOpacity * 100 * 255f / 100), 0, 0, 0));
                // The label box is BlockWidth - 20 wide and 80 high, with its bottom 50 px above
                // the body's bottom; with the defaults it spans y = 230 to 310.
                graphics.FillRectangle(brush, x, _graphDetails.BlockHeight + 60 - 50 - 80, _graphDetails.BlockWidth - 20, 80);
                // The arrow tip joins the box's top-right and bottom-right corners through a point
                // 20 px further right at mid-height. It reuses the translucent brush.
                System.Drawing.Point triangle4 = new System.Drawing.Point(x + _graphDetails.BlockWidth - 20, _graphDetails.BlockHeight + 60 - 50 - 80);
                System.Drawing.Point triangle5 = new System.Drawing.Point(x + _graphDetails.BlockWidth, _graphDetails.BlockHeight + 60 - 50 - 40);
                System.Drawing.Point triangle6 = new System.Drawing.Point(x + _graphDetails.BlockWidth - 20, _graphDetails.BlockHeight + 60 - 50);

                path = new GraphicsPath();
                path.AddLine(triangle4, triangle5);
                path.AddLine(triangle5, triangle6);
                path.CloseFigure();

                graphics.FillPath(brush, path);

                path.Dispose();
                path = null;
                brush.Dispose();
                brush = null;

                brush = new SolidBrush(_graphDetails.InnerBlockTextColor);
                // The percentage sits 20 px and the caption 45 px below the box top, both 10 px in
                // from the column's left edge.
                graphics.DrawString(String.Format("{0}%", ratio), percentageFont, brush, x + 10, _graphDetails.BlockHeight + 60 - 50 - 80 + 20);
                graphics.DrawString(innerPhrase, innerBlockTextFont, brush, x + 10, _graphDetails.BlockHeight + 60 - 50 - 80 + 45);
                brush.Dispose();
                brush = null;
            }
            finally
            {
                if (percentageFont != null)
                {
                    percentageFont.Dispose();
                    percentageFont = null;
                }
                if (innerBlockTextFont != null)
                {
                    innerBlockTextFont.Dispose();
                    innerBlockTextFont = null;
                }
                if (path != null)
                {
                    path.Dispose();
                    path = null;
                }
                if (brush != null)
                {
                    brush.Dispose();
                    brush = null;
                }
            }
        }
        
	/// <summary>
	/// Writes the chart as JPEG into outputStream from its current position, then rewinds the
	/// stream to that position. For any quality other than 50, the chart is first rendered to an
	/// in-memory BMP, loaded as a Bitmap and re-encoded through ImageHelper. At 50 the charting
	/// library writes the JPEG directly.
	/// </summary>
	private static void SaveChartToStream(this Chart chart, System.IO.Stream outputStream, long quality = DEFAULT_GRAPH_QUALITY)
        {
            System.IO.MemoryStream chartOutputStream = null;
            System.Drawing.Bitmap chartImage = null;

            try
            {
                // Saved so the stream can be rewound afterwards, which requires a seekable stream.
                long positionToReset = outputStream.Position;
                if (quality != 50)
                {
                    // We need to scale down the image, so save as Bmp first to minimize visible noise
                    chartOutputStream = new System.IO.MemoryStream();
                    chart.SaveImage(chartOutputStream, ChartImageFormat.Bmp);
                    // Rewound so the Bitmap reads the BMP from its first byte.
                    chartOutputStream.Position = 0;
                    // GDI+ needs the source stream open for the bitmap's whole lifetime. The
                    // finally block therefore disposes the bitmap before the memory stream.
                    chartImage = new System.Drawing.Bitmap(chartOutputStream);
                    ImageHelper.SaveBitmapToJpegStream(outputStream, chartImage, DEFAULT_GRAPH_QUALITY);
                }
                else
                {
                    chart.SaveImage(outputStream, ChartImageFormat.Jpeg);
                }
                // Rewinding leaves the written image ready to read. GetChartAsBytes uses ToArray,
                // which ignores the position.
                outputStream.Position = positionToReset;
            }
            finally
            {
                if (chartImage != null)
                {
                    chartImage.Dispose();
                    chartImage = null;
                }
                
                if (chartOutputStream != null)
                {
                    chartOutputStream.Dispose();
                    chartOutputStream = null;
                }
            }
        }

        /// <summary>
        /// Renders the chart into a fresh memory stream and returns a copy of its contents.
        /// Exceptions pass to the caller, where the pie and line chart builders turn them into
        /// null.
        /// </summary>
        private static byte[] GetChartAsBytes(this Chart chart, long quality = DEFAULT_GRAPH_QUALITY)
        {
            System.IO.MemoryStream chartStream = null;
            try
            {
                chartStream = new System.IO.MemoryStream();
                chart.SaveChartToStream(chartStream, quality);
                return chartStream.ToArray();
            }
            finally
            {
                if (chartStream != null)
                {
                    chartStream.Dispose();
                    chartStream = null;
                }
            }
        }
    }
}
