using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using PellaLor.Common.Data.Schemas;

namespace PellaLor.Common.Web.Controls.Statistics
{
    /// <summary>
    /// Draws the statistics of a period as a bitmap, as the SMTP edition's notification manager puts it into its
    /// statistics mails: a bar per day of the mails processed, blocked and ignored, in the usergroup's clock.
    /// </summary>
    public static class GraphBitmap
    {
        private static readonly Color[] SERIES_COLORS = { Color.SteelBlue, Color.Firebrick, Color.Goldenrod };
        private static readonly string[] SERIES_NAMES = { "Processed", "Blocked", "Ignored" };

        /// <summary>
        /// Draws the days from start to end; each series is drawn when its flag is set, and the legend when the last is.
        /// </summary>
        public static Bitmap CreateGraph(PeriodStatisticsEx statistics, DateTime start, DateTime end, int languageID, Guid usergroupID,
                                         int width, int height, bool showProcessed, bool showBlocked, bool showIgnored, bool showLegend, TimeZoneEx timeZone)
        {
            TimeSpan offset = timeZone != null ? timeZone.CurrentMachineTimeOffset : TimeSpan.Zero;
            DateTime firstDay = start.Add(offset).Date;
            int days = Math.Max(1, (int)Math.Ceiling((end.Add(offset).Date - firstDay).TotalDays) + 1);
            ulong[,] values = new ulong[days, 3];
            ulong max = 1;
            foreach (PeriodStatistics.StatisticsDataRow row in statistics.StatisticsData.Rows)
            {
                int day = (int)(row.TimeStamp.Date - firstDay).TotalDays;
                if (day < 0 || day >= days || (usergroupID != Guid.Empty && row.UsergroupID != usergroupID))
                {
                    continue;
                }
                values[day, 0] += row.Processed;
                values[day, 1] += row.Blocked;
                values[day, 2] += row.Ignored;
                for (int series = 0; series != 3; series++)
                {
                    max = Math.Max(max, values[day, series]);
                }
            }

            bool[] shown = { showProcessed, showBlocked, showIgnored };
            Bitmap bitmap = new Bitmap(width, height);
            using (Graphics graphics = Graphics.FromImage(bitmap))
            using (Font font = new Font(FontFamily.GenericSansSerif, 7f))
            {
                graphics.SmoothingMode = SmoothingMode.AntiAlias;
                graphics.Clear(Color.White);
                int left = 40, top = showLegend ? 20 : 5, bottom = height - 20, right = width - 5;
                graphics.DrawLine(Pens.Gray, left, top, left, bottom);
                graphics.DrawLine(Pens.Gray, left, bottom, right, bottom);
                graphics.DrawString(max.ToString(), font, Brushes.Black, 2, top);
                float slot = (float)(right - left) / days;
                float barWidth = Math.Max(1f, slot / 4f);
                for (int day = 0; day != days; day++)
                {
                    float x = left + day * slot + barWidth / 2;
                    for (int series = 0; series != 3; series++)
                    {
                        if (!shown[series])
                        {
                            continue;
                        }
                        float barHeight = (float)values[day, series] / max * (bottom - top);
                        using (Brush brush = new SolidBrush(SERIES_COLORS[series]))
                        {
                            graphics.FillRectangle(brush, x + series * barWidth, bottom - barHeight, barWidth, barHeight);
                        }
                    }
                    graphics.DrawString(firstDay.AddDays(day).ToString("dd"), font, Brushes.Black, left + day * slot, bottom + 2);
                }
                if (showLegend)
                {
                    float x = left;
                    for (int series = 0; series != 3; series++)
                    {
                        if (shown[series])
                        {
                            using (Brush brush = new SolidBrush(SERIES_COLORS[series]))
                            {
                                graphics.FillRectangle(brush, x, 5, 8, 8);
                            }
                            graphics.DrawString(SERIES_NAMES[series], font, Brushes.Black, x + 10, 4);
                            x += 80;
                        }
                    }
                }
            }
            return bitmap;
        }
    }
}
