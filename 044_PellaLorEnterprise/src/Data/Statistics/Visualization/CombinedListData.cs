/*
 * Builds an HTML statistics table whose value columns show the period figures, the totals from a
 * second statistics set and the community-wide totals, extending the single-column table of the
 * base list control. The period and total figures come from the base CalculateStatistics helper,
 * and the community figures come from the global community container; all are formatted with the
 * culture made from LanguageID. The optional ratio, money and time rows use the same flags as the
 * base class. The markup goes into the shared builder with cid: icon placeholders, which the base
 * Render replaces with web icon URLs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using PellaLor.Common.Web.Controls;
using PellaLor.Enterprise.Resources.Text;

namespace PellaLor.Enterprise.Data.Statistics.Visualization
{
	/// <summary>
	/// Control that generates an HTML table of period, total and community statistics
	/// </summary>
	public sealed class CombinedListData : ListData
	{
		#region Properties

		/// <summary>
		/// Second statistics set, summed the same way as the period set to fill the middle value
		/// column; binding produces nothing while it is null.
		/// </summary>
		private IEnumerable<PeriodStatistics> _totalStatistics;
		/// <summary>
		/// Source of the community figures in the last value column; only its total processed and
		/// blocked counts reach the table.
		/// </summary>
		private GlobalCommunityStatisticsContainer _globalCommunityStatistics;

		public GlobalCommunityStatisticsContainer GlobalCommunityStatistics
		{
			get { return _globalCommunityStatistics; }
			set { _globalCommunityStatistics = value; }
		}


		public IEnumerable<PeriodStatistics> TotalStatistics
		{
			get { return _totalStatistics; }
			set { _totalStatistics = value; }
		}
		#endregion

		/// <summary>
		/// Runs from the base OnDataBinding, so the statistics sets and GlobalCommunityStatistics
		/// must be set before DataBind is called, since the container is used without a null check.
		/// </summary>
		protected override void CreateBoundData()
		{
			// Nothing is appended unless both the period and the total sets are present.
			if (_periodStatistics == null || _totalStatistics == null)
				return;

			string periodProcessed			= StatisticsTextResource.GetText(LanguageID, 7);
			string periodBlocked			= StatisticsTextResource.GetText(LanguageID, 6);
			string periodIgnored			= StatisticsTextResource.GetText(LanguageID, 5);
			string statisticsText			= StatisticsTextResource.GetText(LanguageID, 4);
			string timeSaved				= StatisticsTextResource.GetText(LanguageID, 8);
			string moneySaved				= StatisticsTextResource.GetText(LanguageID, 16);
			string totalLoc					= StatisticsTextResource.GetText(LanguageID, 50);
			string todayLoc					= StatisticsTextResource.GetText(LanguageID, 52);

			long totalProcessedV;
			long totalBlockedV;
			long totalIgnoredV; 
			// The same UsergroupID filter applies to both sets, so a non-empty usergroup narrows
			// the period and total columns alike.
			CalculateStatistics(_totalStatistics, _usergroupID, out totalProcessedV, out totalBlockedV, out totalIgnoredV);

			long periodProcessedV;
			long periodBlockedV;
			long periodIgnoredV; 
			CalculateStatistics(_periodStatistics, _usergroupID, out periodProcessedV, out periodBlockedV, out periodIgnoredV);

			ulong communityPeriodProcessed;
			ulong communityPeriodBlocked;
			ulong communityTotalProcessed;
			ulong communityTotalBlocked;
			// The period community counts are fetched as well, but only the two total counts are
			// shown.
			_globalCommunityStatistics.CalculateCurrentStatistics(out communityPeriodProcessed, out communityPeriodBlocked,
				out communityTotalProcessed, out communityTotalBlocked);

			// LanguageID doubles as the culture identifier here, so digit grouping and decimal
			// separators in every n0 and n2 cell follow that language.
			CultureInfo cultureInfo		= new CultureInfo(LanguageID);

			// A header row with the title and two captions is followed by processed, blocked and
			// ignored rows. Each value row holds an icon cell with a cid: placeholder and the
			// label, then the period, total and community values in that order. The ignored row
			// shows a dash in the community column because the container supplies no ignored
			// count.
			_htmlStringBuilder
				.Append("<table border=0 cellspacing=\"2\" width=\"250\" style=\"background-color:#efefef;\" onmouseover=\"this.style.backgroundColor='#e0e0e0';return false;\" onmouseout=\"this.style.backgroundColor='#efefef';return false;\"><tr><td colspan=\"2\" style=\"vertical-align:top;text-align:left;\">" + (_showInformationIcon ? "<img src=\"" + ASPNetHelper.GetSolutionWebImage("information_14x14.gif") + "\" style=\"border-width:0px;\"/>" : string.Empty) + "</td><td style=\"white-space:nowrap;font-weight:bold;padding-bottom:6px;\">" + Title + "</td><td style=\"padding-left:20px;white-space:nowrap;font-weight:bold;padding-bottom:6px;\">" + totalLoc + "</td><td style=\"padding-left:20px;white-space:nowrap;font-weight:bold;padding-bottom:6px;\">" + todayLoc + "</td></tr>")
				.Append("<tr><td style=\"width:26px;vertical-align:top;\"><img src=\"cid:processed\"/></td>")
				.AppendFormat("<td style=\"width:100%;vertical-align:top;white-space:nowrap;\">&nbsp;{0}:</td>", periodProcessed)
				.AppendFormat(cultureInfo, "<td style=\"vertical-align:top;text-align:right;\">{0:n0}&nbsp;</td>", periodProcessedV)
				.AppendFormat(cultureInfo, "<td style=\"vertical-align:top;text-align:right;\">{0:n0}&nbsp;</td>", totalProcessedV)
				.AppendFormat(cultureInfo, "<td style=\"vertical-align:top;text-align:right;\">{0:n0}&nbsp;</td>", communityTotalProcessed)
				.Append("</tr><tr><td style=\"vertical-align:top;width:26px;\"><img src=\"cid:blocked\" /></td>")
				.AppendFormat("<td style=\"width:100%;vertical-align:top;white-space:nowrap;\">&nbsp;{0}:</td>", periodBlocked)
				.AppendFormat(cultureInfo, "<td style=\"vertical-align:top;text-align:right;\">{0:n0}&nbsp;</td>", periodBlockedV)
				.AppendFormat(cultureInfo, "<td style=\"vertical-align:top;text-align:right;\">{0:n0}&nbsp;</td>", totalBlockedV)
				.AppendFormat(cultureInfo, "<td style=\"vertical-align:top;text-align:right;\">{0:n0}&nbsp;</td>", communityTotalBlocked)
				.Append("</tr><tr><td style=\"vertical-align:top;width:26px;\"><img src=\"cid:ignored\" /></td>")
				.AppendFormat("<td style=\"width:100%;vertical-align:top;white-space:nowrap;\">&nbsp;{0}:</td>", periodIgnored)
				.AppendFormat(cultureInfo, "<td style=\"vertical-align:top;text-align:right;\">{0:n0}&nbsp;</td>", periodIgnoredV)
				.AppendFormat(cultureInfo, "<td style=\"vertical-align:top;text-align:right;\">{0:n0}&nbsp;</td>", totalIgnoredV)
				.Append("<td style=\"vertical-align:top;text-align:right;\">-&nbsp;</td>")
				.Append("</tr>")
			;

			if (_generateRatioBool)
			{
				// Zero processed gives 0, and blocked at or above processed is capped at 100;
				// otherwise the percentage is computed, so 40 blocked of 160 processed gives 25.
				// Convert.ToInt32 below rounds the float to the nearest whole number, with halves
				// going to even.
				float periodSpamRatio	= periodProcessedV == 0 ? 0 : (periodProcessedV <= periodBlockedV) ? 100 : (periodBlockedV * 100f) / periodProcessedV;
				float totalSpamRatio	= totalProcessedV == 0 ? 0 : (totalProcessedV <= totalBlockedV) ? 100 : (totalBlockedV * 100f) / totalProcessedV;
				// The unsigned community counts are cast to float before dividing, so very large
				// totals lose precision but follow the same 0 and 100 rules.
				float communitySpamRatio= communityTotalProcessed == 0 ? 0 : (communityTotalProcessed <= communityTotalBlocked) ? 100 : ((float)communityTotalBlocked * 100) / (float)communityTotalProcessed;
				_htmlStringBuilder
					.Append("<tr><td style=\"vertical-align:top;width:26px;\"><img src=\"cid:spamratio\"/></td>")
					.AppendFormat("<td style=\"width:100%;vertical-align:top;white-space:nowrap;\">&nbsp;{0}:</td>", statisticsText)
					.AppendFormat(cultureInfo, "<td style=\"white-space:nowrap;vertical-align:top;text-align:right;\">{0}&nbsp;%&nbsp;</td>", Convert.ToInt32(periodSpamRatio))
					.AppendFormat(cultureInfo, "<td style=\"white-space:nowrap;vertical-align:top;text-align:right;\">{0}&nbsp;%&nbsp;</td>", Convert.ToInt32(totalSpamRatio))
					.AppendFormat(cultureInfo, "<td style=\"white-space:nowrap;vertical-align:top;text-align:right;\">{0}&nbsp;%&nbsp;</td>", Convert.ToInt32(communitySpamRatio))
					.Append("</tr>");
			}

			if (_generateMoneySavedBool)
			{
				// Money saved is a flat rate per blocked message: at the base default rate of
				// 0.04, 250 blocked messages give 10.00, printed after the currency symbol with
				// two decimals.
				double periodMoneySaved	= (double)periodBlockedV * _dblMoneySavedRatio;
				double totalMoneySaved	= (double)totalBlockedV * _dblMoneySavedRatio;
				double totalMoneySvd2	= (double)communityTotalBlocked * _dblMoneySavedRatio;

				_htmlStringBuilder
					.Append("<tr><td style=\"vertical-align:top;width:26px;\"><img src=\"cid:moneysaved\"/></td>")
					.AppendFormat("<td style=\"width:100%;vertical-align:top;white-space:nowrap;\">&nbsp;{0}:</td>", moneySaved)
					.AppendFormat(cultureInfo, "<td style=\"white-space:nowrap;vertical-align:top;text-align:right;\">{0} {1:n2}&nbsp;</td>", _moneySavedCurrencySymbol, periodMoneySaved)
					.AppendFormat(cultureInfo, "<td style=\"white-space:nowrap;vertical-align:top;text-align:right;\">{0} {1:n2}&nbsp;</td>"
					, _moneySavedCurrencySymbol, totalMoneySaved)
					.AppendFormat(cultureInfo, "<td style=\"white-space:nowrap;vertical-align:top;text-align:right;\">{0} {1:n2}&nbsp;</td>", _moneySavedCurrencySymbol, totalMoneySvd2)
					.Append("</tr>");
			}

			if (_generateTimeSavedBool)
			{
				_htmlStringBuilder
					.Append("<tr><td style=\"vertical-align:top;width:26px;\"><img src=\"cid:timesaved\"/></td>")
					.AppendFormat("<td style=\"width:100%;vertical-align:top;white-space:nowrap;\">&nbsp;{0}:</td>", timeSaved)
					.Append("<td style=\"vertical-align:top;text-align:right;white-space:nowrap;\">")
				;

				// Each call writes the multi-line duration straight into the builder, which is why
				// the cell tags are appended around the calls rather than in one chain.
				OutputTimeSaved(cultureInfo, periodBlockedV);

				_htmlStringBuilder.Append("&nbsp;</td><td style=\"vertical-align:top;text-align:right;white-space:nowrap;\">");
				OutputTimeSaved(cultureInfo, totalBlockedV);
				_htmlStringBuilder.Append("&nbsp;</td><td style=\"vertical-align:top;text-align:right;white-space:nowrap;\">");
				// Convert.ToInt64 throws an OverflowException if the unsigned community count
				// exceeds long.MaxValue; otherwise the count goes through the same per-message
				// time conversion as the other columns.
				OutputTimeSaved(cultureInfo, Convert.ToInt64(communityTotalBlocked));
				_htmlStringBuilder.Append("&nbsp;</td></tr>");
			}

			_htmlStringBuilder.Append("</table>");
		}
	}
}//END OF NAMESPACE
