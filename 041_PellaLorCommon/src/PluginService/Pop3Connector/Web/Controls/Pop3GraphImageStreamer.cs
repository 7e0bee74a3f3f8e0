/*
 * Serves the chart of the last 30 days of downloaded and deleted message counts as a JPEG image.
 * ProcessRequest builds an ETag from the usergroup and language and answers 304 when the browser's
 * copy is still usable. Otherwise it draws the chart from the StatisticsData stored in the ASP.NET
 * cache by the statistics panel and copies it to the response with five minutes of public caching.
 * With no cached statistics the request ends with an empty body.
 */
using System;
using System.IO;

using System.Web;
using System.Web.Caching;

using PellaLor.Common.Net.Http;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.PluginService.Pop3Connector.Data.Schemas;

using System.Drawing;
using System.Windows.Forms.DataVisualization.Charting;

namespace PellaLor.Common.PluginService.Pop3Connector.Web.Controls
{
    /// <summary>
    /// Http Handler for the data graphs viewed in the administration interface
    /// </summary>
    public sealed class Pop3GraphImageStreamer : IHttpHandler
    {
        /// <summary>
        /// The statistics panel stores its data under this same key.
        /// </summary>
        public const string CACHE_KEY = "Pop3GraphImageStreamer";

        /// <summary>
        /// The statistics panel uses these for its image tag too, so chart and tag sizes agree.
        /// </summary>
        public const int IMAGE_WIDTH = 450;
        public const int IMAGE_HEIGHT = 300;

        public Pop3GraphImageStreamer()
        {
        }

        public bool IsReusable
        {
            get
            {
                return true;
            }
        }

        private static string _etag = Guid.NewGuid().ToString("D");

        public void ProcessRequest(HttpContext context)
        {
            // A missing or malformed usergroupid makes this constructor throw, so the request
            // fails before anything is written.
            Guid usergroupID = new Guid(context.Request.QueryString["usergroupid"]);
            int languageID = ASPNetHelper.GetCurrentLanguage(context, usergroupID);

            // The ETag is the quoted usergroup GUID followed by the language number, so it differs
            // per usergroup and language but not when the statistics change.
            string etag = string.Format("\"{0}{1}\"", usergroupID, languageID);
            
            // When HttpStrategy reports that the browser's cached copy may be used, only a 304
            // status is sent and no chart is drawn.
            bool haveBrowserCachedResource = HttpStrategy.UseBrowserCachedResource(context.Request, etag, 150);
            if (haveBrowserCachedResource)
            {
                context.Response.StatusCode = (int)System.Net.HttpStatusCode.NotModified;
                context.ApplicationInstance.CompleteRequest();
                return;
            }

            // Without cached statistics nothing is written, and the request completes with an
            // empty body.
            StatisticsData stats = HttpContext.Current.Cache[CACHE_KEY] as StatisticsData;
            if (stats != null)
            {
                // Browsers and proxies may keep the image for 300 seconds, the same span as the
                // statistics cache's sliding window.
                context.Response.Cache.SetExpires(DateTime.Now.AddSeconds(300));
                context.Response.Cache.SetCacheability(HttpCacheability.Public);
                context.Response.Cache.SetValidUntilExpires(true);
                context.Response.Cache.SetETag(etag);

                context.Response.ContentType = "image/jpeg";

                // The memory stream from CreateGraphImage is disposed once it has been copied to
                // the response.
                using (Stream outStream = CreateGraphImage(stats, languageID))
                {
                    Functions.StreamCopy(outStream, context.Response.OutputStream);
                }
            }

            context.ApplicationInstance.CompleteRequest();
        }

        private static Stream CreateGraphImage(StatisticsData data, int languageID)
        {
            
            // Start is midnight 30 days ago and end is now, so the daily loop below usually gives
            // 31 points, from 30 days ago up to today's midnight.
            DateTime start = DateTime.Today.AddDays(-30);
            DateTime end = DateTime.Now;

            MemoryStream outStream = null;
            Chart graph = null;
            try
            {
                graph = new Chart();
                graph.Width = IMAGE_WIDTH;
                graph.Height = IMAGE_HEIGHT;

                Series downloadSeries = new Series("Downloaded");
                downloadSeries.ChartType = SeriesChartType.SplineArea;
                downloadSeries.IsValueShownAsLabel = false;
                downloadSeries.MarkerStyle = MarkerStyle.Diamond;
                downloadSeries["LineTension"] = "0.4";
                downloadSeries.Color = Color.FromArgb(220, 65, 140, 240);
                downloadSeries.YValueType = ChartValueType.Int32;
                downloadSeries.XValueType = ChartValueType.DateTime;
                downloadSeries.XAxisType = AxisType.Primary;
                downloadSeries.YAxisType = AxisType.Primary;
                graph.Series.Add(downloadSeries);
                Series deletedSeries = new Series("Deleted");
                deletedSeries.ChartType = SeriesChartType.Spline;
                deletedSeries.IsValueShownAsLabel = false;
                deletedSeries["LineTension"] = "0.4";
                deletedSeries.Color = Color.FromArgb(220, 252, 180, 65);
                deletedSeries.MarkerStyle = MarkerStyle.Circle;
                deletedSeries.XValueType = ChartValueType.DateTime;
                deletedSeries.YValueType = ChartValueType.Int32;
                deletedSeries.XAxisType = AxisType.Primary;
                deletedSeries.YAxisType = AxisType.Primary;
                graph.Series.Add(deletedSeries);

                graph.BorderSkin.SkinStyle = BorderSkinStyle.None;
                graph.BorderSkin.BorderDashStyle = ChartDashStyle.NotSet;
                graph.BackHatchStyle = ChartHatchStyle.None;
                graph.BackGradientStyle = GradientStyle.TopBottom;
                graph.BackColor = Color.FromArgb(211, 223, 240);
                graph.BorderSkin.BackSecondaryColor = Color.FromArgb(255, 255, 255);

                int yMaximum = 0;
                for (DateTime timeStamp = start; timeStamp < end; timeStamp = timeStamp.AddDays(1.0))
                {
                    // The invariant format keeps the filter independent of the server culture;
                    // only rows whose timeStamp equals that midnight exactly are counted for the
                    // day.
                    string query = "timeStamp=#" + timeStamp.ToString(@"yyyy-MM-dd HH:mm:ss", System.Globalization.DateTimeFormatInfo.InvariantInfo) + "#";
                    int downloaded = 0, deleted = 0;
                    foreach (StatisticsData.StatisticsRow row in data.Statistics.Select(query))
                    {
                        // Several rows for the same day are added together.
                        downloaded += row.downloaded;
                        deleted += row.deleted;
                    }

                    downloadSeries.Points.AddXY(timeStamp, downloaded);
                    deletedSeries.Points.AddXY(timeStamp, deleted);
                    // Tracks the largest daily value of either series so an all-zero chart can be
                    // detected.
                    yMaximum = Math.Max(yMaximum, Math.Max(downloaded, deleted));
                }
                
                ChartArea graphArea = new ChartArea("Default");
                graphArea.BackColor = Color.Transparent;
                graphArea.AxisY.Enabled = AxisEnabled.True;
                graphArea.AxisX.Enabled = AxisEnabled.True;
                // Chart axes take dates as OLE Automation doubles.
                graphArea.AxisX.Minimum = start.ToOADate();
                graphArea.AxisX.Maximum = end.ToOADate();
                graphArea.AxisY.Minimum = 0;
                // When every count is zero the axis is fixed at 0 to 10 so it still has a range;
                // otherwise NaN lets the chart pick the maximum itself.
                graphArea.AxisY.Maximum = (yMaximum == 0) ? 10 : Double.NaN;
                graphArea.AxisY.MajorGrid.LineDashStyle = ChartDashStyle.Dot;
                graphArea.AxisY.MajorGrid.LineColor = Color.FromArgb(240, 0, 0, 0);
                graphArea.AxisX.MajorGrid.Enabled = false;
                graphArea.AxisX.LabelStyle.Format = "dd/MM";
                graph.ChartAreas.Add(graphArea);

                Legend legend = new Legend("Legends");
                legend.BackColor = Color.Transparent;
                legend.BorderColor = Color.Transparent;
                legend.BorderDashStyle = ChartDashStyle.NotSet;
                legend.Docking = Docking.Bottom;
                legend.Alignment = StringAlignment.Center;
                legend.IsDockedInsideChartArea = false;
                legend.DockedToChartArea = graphArea.Name;
                graph.Legends.Add(legend);

                // The stream is rewound to the start so the caller can copy it from the beginning;
                // the caller disposes it.
                outStream = new MemoryStream();
                graph.SaveImage(outStream, ChartImageFormat.Jpeg);
                outStream.Position = 0;
                return outStream;
            }
            catch (Exception)
            {
                if (outStream != null)
                {
                    outStream.Close();
                    outStream.Dispose();
                    outStream = null;
                }
                throw;
            }
            finally
            {
                // The chart is disposed whether or not drawing worked; the returned image lives
                // only in the memory stream.
                if (graph != null)
                {
                    graph.Dispose();
                    graph = null;
                }
            }
        }
    }
}
