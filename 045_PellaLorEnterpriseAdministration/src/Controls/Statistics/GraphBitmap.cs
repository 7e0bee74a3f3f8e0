using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using PellaLor.Enterprise.Data;

namespace PellaLor.Enterprise.Administration.Controls.Statistics
{
	/// <summary>
	/// Draws the statistics graph of the older site's pages (GraphImageStreamer): the processed and blocked mails
	/// of each day from start to end, summed over the filters of the statistics' StatisticsData rows, as bars.
	/// </summary>
	public static class GraphBitmap
	{
		private const int WIDTH = 600;
		private const int HEIGHT = 240;
		private const int MARGIN = 30;

		public static Bitmap CreateGraph(PeriodicalStatisticsEx statistics, DateTime start, DateTime end, int languageID, int userGroupID)
		{
			return CreateGraph(statistics, start, end, null, languageID, userGroupID);
		}

		public static Bitmap CreateGraph(PeriodicalStatisticsEx statistics, DateTime start, DateTime end, string title, int languageID, int userGroupID)
		{
			int days = Math.Max(1, Math.Min(366, (int)Math.Ceiling((end.Date - start.Date).TotalDays) + 1));
			long[] processed = new long[days];
			long[] blocked = new long[days];
			if (statistics != null)
			{
				foreach (DataRow row in statistics.StatisticsData.Rows)
				{
					int day = (int)(((DateTime)row["TimeStamp"]).Date - start.Date).TotalDays;
					if (day < 0 || day >= days)
						continue;
					processed[day] += Convert.ToInt64(row["Processed"]);
					blocked[day] += Convert.ToInt64(row["Blocked"]);
				}
			}
			long max = 1;
			for (int i = 0; i < days; i++)
				max = Math.Max(max, processed[i]);

			Bitmap bitmap = new Bitmap(WIDTH, HEIGHT);
			using (Graphics graphics = Graphics.FromImage(bitmap))
			using (Font font = new Font(FontFamily.GenericSansSerif, 8))
			{
				graphics.Clear(Color.White);
				if (title != null)
					graphics.DrawString(title, font, Brushes.Black, MARGIN, 5);
				graphics.DrawString(max.ToString(), font, Brushes.Black, 2, MARGIN - 12);
				float barWidth = (WIDTH - 2 * MARGIN) / (float)days;
				float plotHeight = HEIGHT - 2 * MARGIN;
				for (int i = 0; i < days; i++)
				{
					float x = MARGIN + i * barWidth;
					float hProcessed = plotHeight * processed[i] / max;
					float hBlocked = plotHeight * blocked[i] / max;
					graphics.FillRectangle(Brushes.SteelBlue, x, HEIGHT - MARGIN - hProcessed, Math.Max(1, barWidth - 1), hProcessed);
					graphics.FillRectangle(Brushes.Firebrick, x, HEIGHT - MARGIN - hBlocked, Math.Max(1, barWidth - 1), hBlocked);
				}
				graphics.DrawLine(Pens.Black, MARGIN, HEIGHT - MARGIN, WIDTH - MARGIN, HEIGHT - MARGIN);
				graphics.DrawString(start.ToShortDateString(), font, Brushes.Black, MARGIN, HEIGHT - MARGIN + 3);
				graphics.DrawString(end.ToShortDateString(), font, Brushes.Black, WIDTH - MARGIN - 60, HEIGHT - MARGIN + 3);
			}
			return bitmap;
		}
	}
}
