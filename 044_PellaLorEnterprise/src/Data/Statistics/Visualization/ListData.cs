/*
 * Renders a statistics summary as an HTML table inside an ASP.NET control. OnDataBinding calls
 * CreateBoundData, which sums the period statistics, formats the rows into the shared string
 * builder and leaves cid: placeholders for the icons. Render later wraps that markup in a span
 * carrying the ClientID and substitutes web icon URLs for the placeholders, so the table only
 * appears after DataBind has run. CalculateStatistics and OutputTimeSaved are shared with derived
 * tables, and the Stream and Url icon properties expose the same six images as files or as web
 * paths.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web.UI;
using System.Globalization;
using System.IO;

using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Web.Controls;
using PellaLor.Enterprise.Resources.Text;


namespace PellaLor.Enterprise.Data.Statistics.Visualization
{
	/// <summary>
	/// Control that generates an HTML table of statistics
	/// </summary>
	[ParseChildren(false)]
	public class ListData : Control
	{
		/// <summary>
		/// Used both as the key for StatisticsTextResource lookups and as the identifier passed to
		/// new CultureInfo(int), so it must be a value CultureInfo accepts or binding throws.
		/// </summary>
		protected int				_langID = 2057;
		/// <summary>
		/// Holds the generated markup between DataBind and Render; derived classes append to it,
		/// and it is read by both InnerHtml and Render.
		/// </summary>
		protected readonly StringBuilder _htmlStringBuilder = new StringBuilder(3000);

		protected string _titleString = string.Empty;
		protected bool _generateRatioBool = true;
		protected bool _generateTimeSavedBool = true;
		protected bool _generateMoneySavedBool = true;
		/// <summary>
		/// Currency amount credited per blocked message in the money-saved row.
		/// </summary>
		protected double _dblMoneySavedRatio = 0.04;
		protected string _moneySavedCurrencySymbol = "$";


		protected IEnumerable<PeriodStatistics> _periodStatistics;
		public IEnumerable<PeriodStatistics> PeriodStatistics
		{
			get { return _periodStatistics; }
			set { _periodStatistics = value; }
		}


		/// <summary>
		/// Unlike Render, this returns the raw markup without the span wrapper and with the cid:
		/// references left in place.
		/// </summary>
		public string InnerHtml {
			get { return _htmlStringBuilder.ToString(); }
		}


		/// <summary>
		/// Guid.Empty means CalculateStatistics counts every entry without usergroup filtering.
		/// </summary>
		protected Guid _usergroupID = Guid.Empty;
		public Guid UsergroupID {
			get { return _usergroupID; }
			set { _usergroupID = value; }
		}

		public double MoneySavedRatio {
			get { return _dblMoneySavedRatio; }
			set { _dblMoneySavedRatio = value; }
		}
		public string MoneySavedCurrencySymbol {
			get { return _moneySavedCurrencySymbol; }
			set { _moneySavedCurrencySymbol = value; }
		}
		public string Title {
			get { return _titleString; }
			set { _titleString = value; }
		}
		public bool CreateSPAMRatio {
			get { return _generateRatioBool; }
			set { _generateRatioBool = value; }
		}
		public bool CreateTimeSaved {
			get { return _generateTimeSavedBool; }
			set { _generateTimeSavedBool = value; }
		}
		public bool CreateMoneySaved {
			get { return _generateMoneySavedBool; }
			set { _generateMoneySavedBool = value; }
		}
		public int LanguageID {
			get { return _langID; }
			set { _langID = value; }
		}
		
		protected bool _showInformationIcon = true;
		public bool ShowInformationIcon
		{
			get { return _showInformationIcon; }
			set { _showInformationIcon = value; }
		}

		/// <summary>
		/// Each call opens a new read-only FileStream under Configuration.ResourcesPath, which the
		/// caller owns and must dispose; a missing file makes the property getter throw.
		/// </summary>
		private static Stream GetIconStream(string iconFilename)
		{
			string iconFilepath = Path.Combine(Configuration.ResourcesPath, @"Web\Img\Statistics\Icons\" + iconFilename);
			return new FileStream(iconFilepath, FileMode.Open, FileAccess.Read, FileShare.Read);
		}
		/// <summary>
		/// Builds the path from Configuration.WebResourcesPath and passes it through
		/// ASPNetHelper.XHTML_UrlEncode; Render uses these URLs in place of the cid: placeholders.
		/// </summary>
		private static string GetWebIconUrl(string iconFilename)
		{
			return ASPNetHelper.XHTML_UrlEncode(Configuration.WebResourcesPath + "web/img/Statistics/Icons/" + iconFilename);
		}


		public Stream BlockedIconStream {
			get { return GetIconStream("blocked.gif"); }
		}
		public string BlockedIconUrl {
			get { return GetWebIconUrl("blocked.gif"); }
		}
		
		public Stream IgnoredIconStream {
			get { return GetIconStream("ignored.gif"); }
		}
		public string IgnoredIconUrl {
			get { return GetWebIconUrl("ignored.gif"); }
		}

		public Stream ProcessedIconStream {
			get { return GetIconStream("processed.gif"); }
		}
		public string ProcessedIconUrl {
			get { return GetWebIconUrl("processed.gif"); }
		}
		

		public Stream MoneySavedIconStream
		{
			get { return GetIconStream("moneysaved.gif"); }
		}
		public string MoneySavedIconUrl
		{
			get { return GetWebIconUrl("moneysaved.gif"); }
		}

		public Stream TimeSavedIconStream
		{
			get { return GetIconStream("timesaved.gif"); }
		}
		public string TimeSavedIconUrl
		{
			get { return GetWebIconUrl("timesaved.gif"); }
		}

		public Stream SpamRatioIconStream
		{
			get { return GetIconStream("spamratio.gif"); }
		}
		public string SpamRatioIconUrl
		{
			get { return GetWebIconUrl("spamratio.gif"); }
		}

		/// <summary>
		/// Rebuilds the single-column table into the builder; it is called from OnDataBinding and
		/// overridden by derived tables.
		/// </summary>
		protected virtual void CreateBoundData()
		{
			// This return happens before the builder is cleared, so any markup from an earlier
			// binding is kept.
			if (_periodStatistics == null)
				return;

			string periodProcessed			= StatisticsTextResource.GetText(LanguageID, 7);
			string periodBlocked			= StatisticsTextResource.GetText(LanguageID, 6);
			string periodIgnored			= StatisticsTextResource.GetText(LanguageID, 5);
			string statisticsText			= StatisticsTextResource.GetText(LanguageID, 4);
			string timeSaved				= StatisticsTextResource.GetText(LanguageID, 8);
			string moneySaved				= StatisticsTextResource.GetText(LanguageID, 16);

			// Clearing the builder makes a repeated DataBind replace the table instead of
			// appending a second one.
			_htmlStringBuilder.Length = 0;
			_htmlStringBuilder
				.Append("<table border=0 cellspacing=\"2\" width=\"250\" style=\"background-color:#efefef;\" onmouseover=\"this.style.backgroundColor='#e0e0e0';return false;\" onmouseout=\"this.style.backgroundColor='#efefef';return false;\">")
				.Append("<tr><td colspan=\"2\"><span style=\"white-space:nowrap;font-weight:bold;padding-bottom:6px;\">" + Title + "</span></td><td style=\"vertical-align:top;text-align:right;\">" + (_showInformationIcon ? "<img src=\"" + ASPNetHelper.GetSolutionWebImage("information_14x14.gif") + "\" style=\"border-width:0px;\"/>" : string.Empty) + "</td></tr>")
			;

			long periodProcessedV;
			long periodBlockedV;
			long periodIgnoredV; 
			CalculateStatistics(_periodStatistics, _usergroupID, out periodProcessedV, out periodBlockedV, out periodIgnoredV);

			CultureInfo cultureInfo = new CultureInfo(LanguageID);
			
			_htmlStringBuilder
				.Append("<tr><td style=\"width:26px;vertical-align:top;\"><img src=\"cid:processed\" /></td>")
				.AppendFormat("<td style=\"width:100%;vertical-align:top;white-space:nowrap;\">&nbsp;{0}:</td>", periodProcessed)
				.AppendFormat(cultureInfo, "<td style=\"vertical-align:top;text-align:right;\">{0:n0}&nbsp;</td>", periodProcessedV)
				.Append("</tr><tr><td style=\"vertical-align:top;width:26px;\"><img src=\"cid:blocked\" /></td>")
				.AppendFormat("<td style=\"width:100%;vertical-align:top;white-space:nowrap;\">&nbsp;{0}:</td>", periodBlocked)
				.AppendFormat(cultureInfo, "<td style=\"vertical-align:top;text-align:right;\">{0:n0}&nbsp;</td>", periodBlockedV)
				.Append("</tr><tr><td style=\"vertical-align:top;width:26px;\"><img src=\"cid:ignored\" /></td>")
				.AppendFormat("<td style=\"width:100%;vertical-align:top;white-space:nowrap;\">&nbsp;{0}:</td>", periodIgnored)
				.AppendFormat(cultureInfo, "<td style=\"vertical-align:top;text-align:right;\">{0:n0}&nbsp;</td>", periodIgnoredV)
				.Append("</tr>")
			;

			float spamRatio;

			if (_generateRatioBool)
			{
				_htmlStringBuilder
					.Append("<tr><td style=\"vertical-align:top;width:26px;\"><img src=\"cid:spamratio\" /></td>")
					.AppendFormat("<td style=\"width:100%;vertical-align:top;white-space:nowrap;\">&nbsp;{0}:</td>", statisticsText)
					.Append("<td style=\"white-space:nowrap;vertical-align:top;text-align:right;\">")
				;

				// The division is done in double: 0 blocked of 0 processed yields NaN and becomes
				// 0, while blocked with 0 processed yields infinity and is capped at 100. For
				// example, 30 blocked of 120 processed gives 25.
				spamRatio = (float)((Convert.ToDouble(periodBlockedV) / Convert.ToDouble(periodProcessedV)) * 100);
				if (Single.IsNaN(spamRatio))
					spamRatio = 0;
				else if (spamRatio > 100)
					spamRatio = 100;

				// Convert.ToInt32 rounds halves to even, so 12.5 prints as 12; the number is
				// written with the invariant culture, not the language culture.
				_htmlStringBuilder.Append(Convert.ToInt32(spamRatio).ToString(CultureInfo.InvariantCulture)).Append("&nbsp;%&nbsp;</td></tr>");
			}

			double moneySavedV;
			if (_generateMoneySavedBool)
			{
				_htmlStringBuilder
					.Append("<tr><td style=\"vertical-align:top;width:26px;\"><img src=\"cid:moneysaved\" /></td>")
					.AppendFormat("<td style=\"width:100%;vertical-align:top;white-space:nowrap;\">&nbsp;{0}:</td>", moneySaved)
					.Append("<td style=\"white-space:nowrap;vertical-align:top;text-align:right;\">")
				;

				// At the default 0.04 rate, 250 blocked gives 10, printed as the currency symbol,
				// a space and the amount with two decimals in the language's culture.
				moneySavedV = (double)Convert.ToDouble(periodBlockedV) * _dblMoneySavedRatio;
				_htmlStringBuilder.AppendFormat(cultureInfo, "{0} {1:n2}", _moneySavedCurrencySymbol, moneySavedV).Append("&nbsp;</td></tr>");
			}

			if (_generateTimeSavedBool)
			{
				_htmlStringBuilder
					.Append("<tr><td style=\"vertical-align:top;width:26px;\"><img src=\"cid:timesaved\" /></td>")
					.AppendFormat("<td style=\"width:100%;vertical-align:top;white-space:nowrap;\">&nbsp;{0}:</td>", timeSaved)
					.Append("<td style=\"vertical-align:top;text-align:right;white-space:nowrap;\">")
				;

				OutputTimeSaved(cultureInfo, periodBlockedV);
				_htmlStringBuilder.Append("&nbsp;</td></tr>");
			}

			_htmlStringBuilder.Append("</table>");
		}


		/// <summary>
		/// Writes a duration of seven seconds per blocked message into the builder, broken into
		/// years, 30-day months, days, hours, minutes and seconds. The localized texts 14 down to 9
		/// serve as format strings with the number as {0}.
		/// </summary>
		protected void OutputTimeSaved(CultureInfo cultureInfo, long periodBlocked)
		{
			long totalSecondsSaved = periodBlocked * 7;

			// Each step keeps the remainder as the unit and carries the quotient up. For example,
			// 1000 blocked gives 7000 seconds: that is 40 seconds and 116 minutes, which become 56
			// minutes and 1 hour, leaving days, months and years at zero.
			int seconds = Convert.ToInt32(totalSecondsSaved % 60);
			totalSecondsSaved = (totalSecondsSaved - seconds) / 60;

			int minutes = Convert.ToInt32(totalSecondsSaved % 60);
			totalSecondsSaved = (totalSecondsSaved - minutes) / 60;

			int hours = Convert.ToInt32(totalSecondsSaved % 24);
			totalSecondsSaved = (totalSecondsSaved - hours) / 24;

			int days = Convert.ToInt32(totalSecondsSaved % 30);
			totalSecondsSaved = (totalSecondsSaved - days) / 30;

			int months = Convert.ToInt32(totalSecondsSaved % 12);
			long years = (totalSecondsSaved - months) / 12;

			// decide if we're to show data for the period.

			bool showValues = false;

			// Output starts at the largest non-zero unit, and once one unit is shown every smaller
			// unit follows, even at zero. The 7000-second example therefore prints hours 1,
			// minutes 56, then seconds 40.
			if (years > 0)
			{
				_htmlStringBuilder.AppendFormat(StatisticsTextResource.GetText(LanguageID, 14) + "&nbsp;<br/>", years.ToString(cultureInfo));
				showValues = true;
			}

			if (months > 0 || showValues)
			{
				_htmlStringBuilder.AppendFormat(StatisticsTextResource.GetText(LanguageID, 13) + "&nbsp;<br/>", months.ToString(cultureInfo));
				showValues = true;
			}
			if (days > 0 || showValues)
			{
				_htmlStringBuilder.AppendFormat(StatisticsTextResource.GetText(LanguageID, 12) + "&nbsp;<br/>", days.ToString(cultureInfo));
				showValues = true;
			}
			if (hours > 0 || showValues)
			{
				_htmlStringBuilder.AppendFormat(StatisticsTextResource.GetText(LanguageID, 11) + "&nbsp;<br/>", hours.ToString(cultureInfo));
				showValues = true;
			}
			if (minutes > 0 || showValues)
			{
				_htmlStringBuilder.AppendFormat(StatisticsTextResource.GetText(LanguageID, 10) + "&nbsp;<br/>", minutes.ToString(cultureInfo));
				showValues = true;
			}

			// Seconds are always written, without a trailing break, and the caller closes the
			// cell; zero blocked prints only the seconds line with 0.
			_htmlStringBuilder.AppendFormat(StatisticsTextResource.GetText(LanguageID, 9), seconds.ToString(cultureInfo));
		}


		/// <summary>
		/// Processed is the largest value within each run of consecutive entries sharing a
		/// TimeStamp, summed across runs, while blocked and ignored are summed over every entry.
		/// For example, entries (t1, 100 processed, 10 blocked), (t1, 80, 5) and (t2, 50, 3) give
		/// 150 processed and 18 blocked. Runs are found only by adjacency, so equal timestamps
		/// separated by another timestamp count as separate runs. An empty sequence gives all
		/// zeros.
		/// </summary>
		protected static void CalculateStatistics(IEnumerable<PeriodStatistics> statistics, Guid usergroupID, out long periodProcessed, out long periodBlocked, out long periodIgnored)
		{
			// A non-empty usergroup narrows the entries through
			// PeriodStatisticsList.SelectUsergroupEntries before counting.
			IEnumerable<PeriodStatistics> list = (usergroupID != Guid.Empty) ? PeriodStatisticsList.SelectUsergroupEntries(statistics, usergroupID) : statistics;

			DateTime firstTimeStamp		= DateTime.MinValue;
			periodProcessed				= 0;
			periodBlocked				= 0;
			periodIgnored				= 0;

			long maxProcessed = 0;

			foreach (PeriodStatistics period in list)
			{
				// The first entry starts a new run unless its TimeStamp is DateTime.MinValue, in
				// which case it joins the initial run, whose maximum starts at zero.
				if (firstTimeStamp != period.TimeStamp)
				{
					firstTimeStamp    = period.TimeStamp;
					periodProcessed  += maxProcessed;
					maxProcessed	  = 0;
				}
				maxProcessed   = Math.Max(period.Processed, maxProcessed);
				periodBlocked += period.Blocked;
				periodIgnored += period.Ignored;
			}

			// Adds the maximum of the last run, which the loop itself never adds.
			periodProcessed += maxProcessed;
		}


		/// <summary>
		/// Markup is built at data-binding time, so properties must be set before DataBind; Render
		/// only outputs what was built.
		/// </summary>
		protected override void OnDataBinding(EventArgs e)
		{
			base.OnDataBinding(e);
			CreateBoundData();
		}


		protected override void Render(HtmlTextWriter writer)
		{
			try
			{
				EnableViewState = false;

				if (Visible)
				{
					// Pairs each cid: placeholder used in the generated markup with the matching
					// web icon URL and hands them, together with the markup, to Functions.Replace.
					Pair<string, string>[] replaceMacros = new Pair<string, string>[] {
						new Pair<string, string>("cid:processed", ProcessedIconUrl),
						new Pair<string, string>("cid:ignored", IgnoredIconUrl),
						new Pair<string, string>("cid:blocked", BlockedIconUrl),
						new Pair<string, string>("cid:moneysaved", MoneySavedIconUrl),
						new Pair<string, string>("cid:timesaved", TimeSavedIconUrl),
						new Pair<string, string>("cid:spamratio", SpamRatioIconUrl)
					};

					writer.Write("<span id=\"" + ClientID + "\">");
					writer.Write(Functions.Replace(_htmlStringBuilder.ToString(), replaceMacros));
					writer.Write("</span>");
				}
			}
			catch (Exception exp)
			{
				// Any exception raised while building the icon URLs or writing the output is
				// written into the page as its message instead of propagating.
				writer.Write("Failed to generate ListData:<br />");
				writer.Write(exp.Message);
			}
		}
	}

}//END OF NAMESPACE
