/*
 * Builds a detailed statistics view for a usergroup, or for a single mailbox, as one HTML table
 * inside a child container that is filled during PreRender. The layout has a summary column and a
 * large graph cell beside it. The summary column holds global totals, plus owner details for
 * mailboxes, and the period list. Below these come per-filter lists laid out two per row. Period
 * data, dates, user, direction and language come from the inherited StatisticsBaseControl state.
 * Graph images are requested through URLs built from GraphCacheEntry objects, and the period
 * statistics are placed in the enterprise cache under the main entry's CacheID for two minutes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using PellaLor.Common;
using PellaLor.Common.Plugin.v1.Client.Web.Controls;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Policy.Settings;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.Web.Controls;
using PellaLor.Enterprise.Administration.Controls.Data.Statistics;
using PellaLor.Enterprise.Data;
using PellaLor.Enterprise.Data.Statistics;
using PellaLor.Enterprise.Data.Statistics.Visualization;
using PellaLor.Enterprise.Resources.Text;
using PellaLor.Enterprise.UserDirectory;

namespace PellaLor.Enterprise.Administration.Controls
{
	public sealed class StatisticsPlaceHolder : StatisticsBaseControl
	{
		/// <summary>
		/// Container that receives all generated markup. It is created in CreateChildControls and
		/// populated in OnPreRender.
		/// </summary>
		private Control _plcDetailed;

		public StatisticsPlaceHolder()
		{
		}

		#region Properties

		/// <summary>
		/// The first matching statistics type decides the label. An empty string is returned when
		/// none of the four types match.
		/// </summary>
		public string PeriodText
		{
			get
			{
				if (this.IsStatisticsType(StatisticsTypeEnum.Last24Hours))
				{
					return StatisticsTextResource.GetText(this.LanguageID, StatisticsTextResource.TextID.LastPeriodDay);
				}
				else if (this.IsStatisticsType(StatisticsTypeEnum.LastWeek))
				{
					return StatisticsTextResource.GetText(this.LanguageID, StatisticsTextResource.TextID.LastPeriodWeek);
				}
				else if (this.IsStatisticsType(StatisticsTypeEnum.LastMonth))
				{
					return StatisticsTextResource.GetText(this.LanguageID, StatisticsTextResource.TextID.LastPeriodMonth);
				}
				else if (this.IsStatisticsType(StatisticsTypeEnum.Custom))
				{
					return StatisticsTextResource.GetText(this.LanguageID, StatisticsTextResource.TextID.LastPeriodCustom);
				}
				return string.Empty;
			}
		}
		#endregion

		protected override void CreateChildControls()
		{
			base.CreateChildControls();

			// create placeholders
			this._plcDetailed = new Control();
			this._plcDetailed.ID = "_plcDetailed";
			// The content is regenerated on each request, so the container keeps no ViewState.
			this._plcDetailed.EnableViewState = false;
			this.Controls.Add(this._plcDetailed);
		}

		/// <summary>
		/// Writes the table in this order: header rows with the graph cell spanning them, the
		/// period list row, then filter rows. The divider's RowSpan can only be set at the end,
		/// once the number of filter rows is known.
		/// </summary>
		private void CreateDetailedControls()
		{
			ListData listDataCtl = null;

			TableDivider divider = new TableDivider(TableDivider.TableDividerTypeEnum.LongFullWithLine,TableDivider.TableDividerLineTypeEnum.Spacing);

			// get usergroup settings
			IUsergroup usergroup = EnterpriseCacheManager.GetUsergroups(true).GetUsergroup(this.UsergroupID);

			// begin
			this._plcDetailed.Controls.Add(new LiteralControl("<table cellspacing=\"20\" style=\"border-width:0px;padding:2px;\" id=\"" + this.ClientID + "\">"));

			// The mailbox layout puts the owner cell first, and the graph closes that row. Global
			// totals then go on their own row. Otherwise global totals share the first row with
			// the graph.
			if (this.IsStatisticsType(StatisticsTypeEnum.Mailbox))
			{
				// mailbox owner
				this.OutputMailboxOwnerInformation(this._plcDetailed);

				// divider
				this._plcDetailed.Controls.Add(divider);

				// period graph
				this.OutputGraph(this.UserTimeZone.TimeZoneType, GraphTypeEnum.Accepted_Rejected_Policy, this._plcDetailed, GraphDimensionsEnum.Large, this.IncludeToolTip, true);

				// period sums
				this.OutputGlobalStatistics(usergroup, this._plcDetailed);
			}
			else
			{
				// period sums
				this.OutputGlobalStatistics(usergroup, this._plcDetailed);

				// divider
				this._plcDetailed.Controls.Add(divider);

				// period graph
				this.OutputGraph(this.UserTimeZone.TimeZoneType, GraphTypeEnum.Accepted_Rejected_Policy, this._plcDetailed, GraphDimensionsEnum.Large, this.IncludeToolTip, true);
			}

			// Period list row, always present, so the graph's rowspan of 3 or 2 counts it.
			this._plcDetailed.Controls.Add(new LiteralControl("<tr><td style=\"vertical-align:top;width:250px;\">"));

			// last period
			listDataCtl = this.CreateListDataControl(this.PeriodText, this.UsergroupID, this.PeriodStatistics, usergroup.StatisticalCurrencySymbol, usergroup.StatisticalMoneyRatio);
			listDataCtl.ID = "PeriodListData";
			this._plcDetailed.Controls.Add(listDataCtl);
			if (this.IncludeToolTip)
			{
				// The tooltip text template carries a |PERIODNAME| marker, which is replaced by
				// the period label.
				this._plcDetailed.Controls.Add(CreateToopTipControl(listDataCtl, this.PeriodText, StatisticsTextResource.GetText(this.LanguageID, StatisticsTextResource.TextID.ToolTipPeriodStatistics).Replace("|PERIODNAME|", this.PeriodText)));
			}

			this._plcDetailed.Controls.Add(new LiteralControl("<br/><br/></td></tr>"));

			// filter summary statistics
			PolicySettingsListEx listEx = EnterpriseCacheManager.GetPolicyList(true);
			// Collects the GUIDs of the mail filters used by the relevant policies, without
			// duplicates.
			List<Guid> filtersGuid = new List<Guid>();
			foreach (PolicySettings policy in listEx.Policies)
			{
				// For the global usergroup this takes policies of every other usergroup but not
				// global ones; for any other usergroup only its own policies count.
				if ((usergroup.UsergroupID == Common.Plugin.v1.UserDirectory.PluginUsergroupConstants.GLOBAL_USERGROUPID && policy.UsergroupID != Common.Plugin.v1.UserDirectory.PluginUsergroupConstants.GLOBAL_USERGROUPID) ||
					 (usergroup.UsergroupID != Common.Plugin.v1.UserDirectory.PluginUsergroupConstants.GLOBAL_USERGROUPID && usergroup.UsergroupID == policy.UsergroupID))
				{
					foreach (PolicyMailFilterSettings filterSettings in policy.GetMailFilterSettings(this.MailDirection))
					{
						// A filter is kept only if usergroup.PluginsAllowed contains it.
						// Array.BinarySearch gives a correct answer only when that array is
						// sorted.
						if (!filtersGuid.Contains(filterSettings.MailFilterGuid) && Array.BinarySearch(usergroup.PluginsAllowed, filterSettings.MailFilterGuid) >= 0)
						{
							filtersGuid.Add(filterSettings.MailFilterGuid);
						}
					}
				}
			}

			InstallationDetails installationDetails = EnterpriseCacheManager.GetInstallationDetails(true);
			int countRow = 0;
			bool isNewRow = true;
			// Iterating installation filters rather than the collected GUIDs makes display order
			// follow installation order.
			foreach (InstallationDetails.FilterInformation info in installationDetails.GetFilters(this.MailDirection))
			{
				if (filtersGuid.Contains(info.FilterGuid))
				{
					// isNewRow flips after each shown filter, so rows hold two cells. With three
					// filters, filters 1 and 3 open rows ("<tr>" then "</tr><tr>"), giving
					// countRow = 2.
					if (isNewRow)
					{
						this._plcDetailed.Controls.Add(new LiteralControl(countRow == 0 ? "<tr>" : "</tr><tr>"));
						countRow++;
					}

					// Falls back to the installed filter name when its administration object
					// cannot be created.
					string title = info.Name;
					BasePluginAdministration basePluginAdmin = null;
					if (BasePluginAdministration.CreatePluginAdmin(info.Filename, info.AdminTypeName.FullName, null, out basePluginAdmin))
					{
						basePluginAdmin.LanguageID = this.LanguageID;
						title = basePluginAdmin.ModuleShortName;
						basePluginAdmin.Dispose();
						basePluginAdmin = null;
					}
					listDataCtl = this.CreateListDataControl(String.Format(StatisticsTextResource.GetText(this.LanguageID, StatisticsTextResource.TextID.ListDataPeriodStatisticsByFilter), title), this.UsergroupID, this.PeriodStatistics.SelectFilterEntries(info.FilterGuid), usergroup.StatisticalCurrencySymbol, usergroup.StatisticalMoneyRatio);
					// Filter GUIDs are unique after de-duplication, so each list control gets a
					// distinct ID.
					listDataCtl.ID = info.FilterGuid.ToString();
					this._plcDetailed.Controls.Add(new LiteralControl("<td style=\"vertical-align:top;width:250px;\">"));
					this._plcDetailed.Controls.Add(listDataCtl);
					if (this.IncludeToolTip)
					{
						this._plcDetailed.Controls.Add(CreateToopTipControl(listDataCtl, title, StatisticsTextResource.GetText(this.LanguageID, StatisticsTextResource.TextID.ToolTipPeriodStatisticsByFilter).Replace("|FILTERNAME|", String.Format(StatisticsTextResource.GetText(this.LanguageID, StatisticsTextResource.TextID.ListDataPeriodStatisticsByFilter), title))));
					}
					this._plcDetailed.Controls.Add(new LiteralControl("<br/><br/></td>"));

					isNewRow = !isNewRow;
				}
			}

			// Closes the last filter row; with no matching filters no row was opened.
			if (countRow != 0)
			{
				this._plcDetailed.Controls.Add(new LiteralControl("</tr>"));
			}

			// change row span on divider
			divider.RowSpan = countRow + (this.IsStatisticsType(StatisticsTypeEnum.Mailbox) ? 3 : 2);

			// end
			this._plcDetailed.Controls.Add(new LiteralControl("</table>"));
		}

		/// <summary>
		/// The cell is opened and closed even when no user is set, so the header row keeps its
		/// shape.
		/// </summary>
		private void OutputMailboxOwnerInformation(Control placeholder)
		{
			placeholder.Controls.Add(new LiteralControl("<tr><td style=\"vertical-align:top;width:250px;\">"));

			if (UniqueUserID != Guid.Empty)
			{
				string name = String.Empty;
				string username = String.Empty;
				string userAddresses = String.Empty;
				// Name, username and addresses stay empty strings unless the user is found.
				IEnterpriseUser user = EnterpriseCacheManager.GetUserList(true).GetUser(this.UniqueUserID) as IEnterpriseUser;
				if (user != null)
				{
					// Name, username and addresses are HTML-encoded before being written into markup.
					name = Functions.HtmlEncode(user.Name);
					username = Functions.HtmlEncode(user.Username);
					StringBuilder builder = new StringBuilder(128);
					builder.Append(Functions.HtmlEncode(user.PrimarySMTPAddress));
					foreach (string address in user.SecondarySMTPAddresses)
					{
						// The separator is added only between entries, so no "<br/>" precedes the
						// first written address.
						if (builder.Length != 0)
						{
							builder.Append("<br/>");
						}

						builder.Append(Functions.HtmlEncode(address));
					}
					userAddresses = builder.ToString();
				}
				else
				{
					// For an unknown user both name and username show the localized unknown-user
					// text, and no addresses are listed.
					name = username = StatisticsTextResource.GetText(this.LanguageID, StatisticsTextResource.TextID.LblUnknownUser);
				}

				// placeholder for tooltip
				placeholder.Controls.Add(new LiteralControl("<span id=\"" + this.UniqueUserID.ToString() + "\">"));

				// add information about mailbox owner to first row
				placeholder.Controls.Add(new LiteralControl("<table border=0 cellspacing=\"2\" width=\"250\" style=\"background-color:#efefef;\" onmouseover=\"this.style.backgroundColor='#e0e0e0';return false;\" onmouseout=\"this.style.backgroundColor='#efefef';return false;\">"));
				placeholder.Controls.Add(new LiteralControl("<tr><td style=\"white-space:nowrap;font-weight:bold;padding-bottom:6px;\">" + StatisticsTextResource.GetText(this.LanguageID, StatisticsTextResource.TextID.ToolTipTitle) + "</td><td style=\"vertical-align:top;text-align:right;\"><img src=\"" + ASPNetHelper.GetSolutionWebImage("information_14x14.gif") + "\" style=\"border-width:0px;\"/></td></tr>"));
				placeholder.Controls.Add(new LiteralControl("<tr style=\"white-space:nowrap;\"><td>" + StatisticsTextResource.GetText(this.LanguageID, StatisticsTextResource.TextID.ToolTipName) + ":</td><td>" + name + "</td></tr>"));
				placeholder.Controls.Add(new LiteralControl("<tr style=\"white-space:nowrap;\"><td>" + StatisticsTextResource.GetText(this.LanguageID, StatisticsTextResource.TextID.ToolTipUsername) + ":</td><td>" + username + "</td></tr>"));
				placeholder.Controls.Add(new LiteralControl("<tr><td style=\"white-space:nowrap;vertical-align:top;\">" + StatisticsTextResource.GetText(this.LanguageID, StatisticsTextResource.TextID.ToolTipMailAddresses) + ":</td><td>" + userAddresses + "</td></tr>"));

				placeholder.Controls.Add(new LiteralControl("</table></span>"));

				ExToolTip toolTip = new ExToolTip();
				toolTip.ToolTipControlClientID = this.UniqueUserID.ToString();
				toolTip.Title = StatisticsTextResource.GetText(this.LanguageID, StatisticsTextResource.TextID.ToolTipTitle);
				toolTip.ToolTip = StatisticsTextResource.GetText(this.LanguageID, StatisticsTextResource.TextID.ToolTipClickForMoreMailboxInformation);
				toolTip.DelayMilliseconds = TOOLTIP_DELAY_SECONDS;
				placeholder.Controls.Add(toolTip);
			}

			placeholder.Controls.Add(new LiteralControl("<br/><br/></td>"));
		}

		private void OutputGlobalStatistics(IUsergroup usergroup, Control placeholder)
		{
			placeholder.Controls.Add(new LiteralControl("<tr><td style=\"vertical-align:top;width:250px;\">"));

			ListData globalListDataCtl = this.CreateListDataControl(StatisticsTextResource.GetText(this.LanguageID, StatisticsTextResource.TextID.LastPeriodGlobal), this.UsergroupID, this.TotalStatistics, usergroup.StatisticalCurrencySymbol, usergroup.StatisticalMoneyRatio);
			globalListDataCtl.ID = "GlobalListData";
			placeholder.Controls.Add(globalListDataCtl);
			if (this.IncludeToolTip)
			{
				placeholder.Controls.Add(CreateToopTipControl(globalListDataCtl, StatisticsTextResource.GetText(this.LanguageID, StatisticsTextResource.TextID.LastPeriodGlobal), StatisticsTextResource.GetText(this.LanguageID, StatisticsTextResource.TextID.ToolTipPeriodGlobalStatistics)));
			}

			placeholder.Controls.Add(new LiteralControl("<br/><br/></td>"));
		}

		/// <summary>
		/// Overload that draws mail statistics.
		/// </summary>
		private void OutputGraph(TimeZoneTypeEnum timeZoneType, GraphTypeEnum graphType, Control placeholder, GraphDimensionsEnum graphDimensions, bool includeToolTip, bool endTableRow)
		{
			OutputGraph(timeZoneType, graphType, StatisticsDataTypeEnum.Mail, placeholder, graphDimensions, includeToolTip, endTableRow);
		}

		private void OutputGraph(TimeZoneTypeEnum timeZoneType, GraphTypeEnum graphType, StatisticsDataTypeEnum statisticsDataType, Control placeholder, GraphDimensionsEnum graphDimensions, bool includeToolTip, bool endTableRow)
		{
			// The two entries share the range, user, time zone, direction, dimensions and
			// language. The second draws the Ratio graph at height 180 without ShowRatio set.
			GraphCacheEntry visualInfo = new GraphCacheEntry(this.UsergroupID);
			visualInfo.StartDate = this.StartDate;
			visualInfo.EndDate = this.EndDate;
			visualInfo.UniqueUserID = this.UniqueUserID;
			visualInfo.TimeZone = TimeZoneEx.GetTimeZoneEx(timeZoneType);
			visualInfo.MailDirection = this.MailDirection;
			visualInfo.GraphType = graphType;
			// Titles are shown only when drawing into the detailed container.
			visualInfo.ShowTitle = placeholder == this._plcDetailed;
			visualInfo.GraphDimensions = graphDimensions;
			visualInfo.StatisticsDataType = statisticsDataType;
			visualInfo.ShowRatio = true;
			visualInfo.LanguageID = this.LanguageID;

			GraphCacheEntry visualInfoRatio = new GraphCacheEntry(this.UsergroupID);
			visualInfoRatio.StartDate = this.StartDate;
			visualInfoRatio.EndDate = this.EndDate;
			visualInfoRatio.UniqueUserID = this.UniqueUserID;
			visualInfoRatio.TimeZone = TimeZoneEx.GetTimeZoneEx(timeZoneType);
			visualInfoRatio.MailDirection = this.MailDirection;
			visualInfoRatio.GraphType = GraphTypeEnum.Ratio;
			visualInfoRatio.ShowTitle = placeholder == this._plcDetailed;
			visualInfoRatio.GraphDimensions = graphDimensions;
			visualInfoRatio.StatisticsDataType = statisticsDataType;
			visualInfoRatio.LanguageID = this.LanguageID;
			visualInfoRatio.Height = 180;

			// save current statistics period
			EnterpriseCacheManager.AddToCache(visualInfo.CacheID, this.PeriodStatistics, DateTime.Now.AddMinutes(2));
			// In the detailed container the cell spans 3 rows for mailboxes and 2 otherwise,
			// matching the header rows. endTableRow decides whether the row is also closed here.
			placeholder.Controls.Add(new LiteralControl("<td" + (placeholder == this._plcDetailed ? (this.IsStatisticsType(StatisticsTypeEnum.Mailbox) ? " rowspan=\"3\"" : " rowspan=\"2\"") : string.Empty) +" style=\"vertical-align:top;padding-top:16px;\"><img src=\"" + GraphImageStreamer.CreateUrl(visualInfo) + "\" alt=\"" + PeriodText + "\" id=\"" + this.ClientID + "GraphImg\" width=\"450\" height=\"300\"/><br/><img src=\"" + GraphImageStreamer.CreateUrl(visualInfoRatio) + "\" alt=\"" + PeriodText + "\" id=\"" + this.ClientID + "GraphRatio\" width=\"450\" height=\"" + visualInfoRatio.Height + "\"/>" + (endTableRow ? "</td></tr>" : "</td>")));

			if (includeToolTip)
			{
				ExToolTip toolTip = new ExToolTip();
				// Targets the main graph image by the id written in the markup above, not the
				// ratio image.
				toolTip.ToolTipControlClientID = this.ClientID + "GraphImg";
				toolTip.Title = StatisticsTextResource.GetText(this.LanguageID, StatisticsTextResource.TextID.ToolTipGraphTitle);
				toolTip.ToolTip = StatisticsTextResource.GetText(this.LanguageID, StatisticsTextResource.TextID.ToolTipGraph);
				toolTip.DelayMilliseconds = TOOLTIP_DELAY_SECONDS;
				placeholder.Controls.Add(toolTip);
			}
		}

		/// <summary>
		/// UsergroupID is assigned only for a specific, non-global usergroup. DataBind runs before
		/// the control is returned, so it is populated before being added to the page.
		/// </summary>
		private ListData CreateListDataControl(string title, Guid usergroupID, IEnumerable<PeriodStatistics> statData, string moneySavedCurrencySymbol, double moneySavedRatio)
		{
			ListData listData = new ListData();
			listData.Title = title;
			listData.LanguageID = this.LanguageID;
			if (usergroupID != Guid.Empty && usergroupID != Common.Plugin.v1.UserDirectory.PluginUsergroupConstants.GLOBAL_USERGROUPID)
			{
				listData.UsergroupID = usergroupID;
			}
			listData.MoneySavedCurrencySymbol = moneySavedCurrencySymbol;
			listData.MoneySavedRatio = moneySavedRatio;
			listData.PeriodStatistics = statData;
			listData.DataBind();
			return listData;
		}

		protected override void OnPreRender(EventArgs e)
		{
			// Nothing is built until both StartDate and EndDate have been set; DateTime.MinValue
			// counts as unset.
			if (this.StartDate == DateTime.MinValue || this.EndDate == DateTime.MinValue)
			{
				base.OnPreRender(e);
				return;
			}

			this._plcDetailed.Visible = true;
			if (this._plcDetailed.Visible)
			{
				// Building during PreRender uses whatever period, dates and usergroup the page has
				// set by that point in the request.
				this.CreateDetailedControls();
			}
			base.OnPreRender(e);
		}
	}
}
