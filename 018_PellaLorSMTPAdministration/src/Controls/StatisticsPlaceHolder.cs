/*
 * Builds an ASP.NET control that renders email statistics as an HTML table with all-time totals, a
 * period graph image, period totals and one totals box per mail filter. CreateChildControls drives
 * the whole build. It loads all-time and period statistics through SMTPAdministrationFactory and
 * shifts the period data into the user's time zone. It then calls the output helpers in an order
 * set by the Mailbox flag. _periodStatistics feeds the graph, through a cache entry keyed by the
 * image's query string, and every list box. _globalStatistics is disposed as soon as its box is
 * built.
 */
using System;
using System.Data;
using System.Text;
using System.Web.UI;
using System.Collections.Generic;

using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.Web.Controls.Resources.Text;
using PellaLor.Common.Policy.Settings;
using PellaLor.Common.Web.Controls.Statistics;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Plugin.v1.Client.Web.Controls;
using PellaLor.SMTP.UserDirectory;

namespace PellaLor.SMTP.Administration.Controls
{
	/// <summary>
	/// Nothing renders unless both StartDate and EndDate have been set before child controls are
	/// created.
	/// </summary>
	public sealed class StatisticsPlaceHolder : Common.Web.Controls.BaseControl
	{
		/// <summary>
		/// This value is assigned to DelayMilliseconds on every ExToolTip this control creates.
		/// </summary>
		private const int TOOLTIP_DELAY_SECONDS = 600;

		/// <summary>
		/// Guid.Empty means no single mailbox is selected.
		/// </summary>
		private Guid _uniqueUserID;
		private StatisticsTypeEnum _statisticsType;
		private DateTime _startDate;
		private DateTime _endDate;
		private bool _includeToolTip;
		/// <summary>
		/// Assigned in CreateChildControls and disposed and nulled by OutputGlobalStatistics, so it
		/// only holds data between those two steps.
		/// </summary>
		private Common.Data.Schemas.PeriodStatisticsEx _globalStatistics;
		/// <summary>
		/// Time-shifted into the user's zone, then cached for the graph and bound to the period and
		/// per-filter lists.
		/// </summary>
		private Common.Data.Schemas.PeriodStatisticsEx _periodStatistics;

		public StatisticsPlaceHolder()
		{
			_uniqueUserID = Guid.Empty;
			_statisticsType = StatisticsTypeEnum.Today;
			_startDate = DateTime.MinValue;
			_endDate = DateTime.MinValue;
			_includeToolTip = true;
			// Children are rebuilt from freshly loaded statistics on every request rather than
			// restored from view state.
			EnableViewState = false;
		}

		public bool IncludeToolTip
		{
			get { return _includeToolTip; }
			set { _includeToolTip = value; }
		}

		public Guid UniqueUserID
		{
			get { return _uniqueUserID; }
			set { _uniqueUserID = value; }
		}

		public DateTime StartDate
		{
			get { return _startDate; }
			set { _startDate = value; }
		}

		public DateTime EndDate
		{
			get { return _endDate; }
			set { _endDate = value; }
		}

		public StatisticsTypeEnum StatisticsType
		{
			get { return _statisticsType; }
			set {  _statisticsType = value; }
		}

		/// <summary>
		/// Flags are tested in the order Today, LastWeek, LastMonth, Custom, and the first match
		/// wins. Mailbox|LastWeek returns the LastWeek text, Today|Custom returns the Today text,
		/// and Mailbox alone returns an empty string.
		/// </summary>
		public string PeriodText
		{
			get
			{
				if ((StatisticsType & StatisticsTypeEnum.Today) == StatisticsTypeEnum.Today)
				{
					return StatisticsTextResource.GetText(LanguageID, 37);
				}
				else if ((StatisticsType & StatisticsTypeEnum.LastWeek) == StatisticsTypeEnum.LastWeek)
				{
					return StatisticsTextResource.GetText(LanguageID, 19);
				}
				else if ((StatisticsType & StatisticsTypeEnum.LastMonth) == StatisticsTypeEnum.LastMonth)
				{
					return StatisticsTextResource.GetText(LanguageID, 20);
				}
				else if ((StatisticsType & StatisticsTypeEnum.Custom) == StatisticsTypeEnum.Custom)
				{
					return StatisticsTextResource.GetText(LanguageID, 21);
				}
				return string.Empty;
			}
		}

		/// <summary>
		/// Every statistics query and list control here takes the usergroup through this method,
		/// which returns the inherited UsergroupID unchanged.
		/// </summary>
		private Guid GetStatisticsUsergroupID()
		{
			return UsergroupID;
		}

		protected override void CreateChildControls()
		{
			base.CreateChildControls();
			// DateTime.MinValue stands for "not set". If either date is unset, no table is emitted
			// at all.
			if ((StartDate == DateTime.MinValue) || (EndDate == DateTime.MinValue))
			{
				return;
			}

			ListData listData = null;
			Web.Controls.TableDivider tableDivider = new Web.Controls.TableDivider(Web.Controls.TableDivider.TableDividerTypeEnum.Vertical, Web.Controls.TableDivider.TableDividerLineTypeEnum.Solid);
			// This usergroup supplies the currency symbol, the money ratio and the allowed plugin
			// list used below.
			IUsergroup usergroup = CacheManager.GetUsergroups(true).GetUsergroup(UsergroupID);

			Controls.Add(new LiteralControl("<table cellspacing=\"20\" style=\"border-width:0px;padding:2px;\" id=\"" + ClientID + "\">"));
			// Non-mailbox views get all-time totals for the usergroup across all users. A mailbox
			// view with a user gets that user's all-time totals. A mailbox view without a user
			// gets an empty object, so OutputGlobalStatistics still has something to bind and
			// dispose.
			if ((StatisticsType & StatisticsTypeEnum.Mailbox) != StatisticsTypeEnum.Mailbox)
			{
				_globalStatistics = SMTPAdministrationFactory.Current.GetGlobalPeriodStatistics(DateTime.MinValue, DateTime.MaxValue, GetStatisticsUsergroupID(), Guid.Empty);
			}
			else if (UniqueUserID != Guid.Empty)
			{
				_globalStatistics = SMTPAdministrationFactory.Current.GetGlobalPeriodStatistics(DateTime.MinValue, DateTime.MaxValue, GetStatisticsUsergroupID(), UniqueUserID);
			}
			else
			{
				_globalStatistics = new Common.Data.Schemas.PeriodStatisticsEx();
			}

			_periodStatistics = SMTPAdministrationFactory.Current.GetGlobalPeriodStatistics(StartDate, EndDate, GetStatisticsUsergroupID(), UniqueUserID);
			TimeZoneEx timeZone = SMTPSecurityManager.GetUserTimeZone();
			// The shift happens before OutputGraph caches the data and before any list binds it,
			// so both show times in the user's zone.
			_periodStatistics.TimeShiftPeriodStatistics(timeZone);
			// In mailbox mode the first row holds the owner cell, the divider and a graph spanning
			// three rows, and the all-time box moves below. Otherwise the all-time box shares the
			// first row with the divider and a graph spanning two rows.
			if ((StatisticsType & StatisticsTypeEnum.Mailbox) == StatisticsTypeEnum.Mailbox)
			{
				OutputMailboxOwnerInformation();
				Controls.Add(tableDivider);
				OutputGraph(timeZone.TimeZoneType);
				OutputGlobalStatistics(usergroup);
			}
			else
			{
				OutputGlobalStatistics(usergroup);
				Controls.Add(tableDivider);
				OutputGraph(timeZone.TimeZoneType);
			}

			Controls.Add(new LiteralControl("<tr><td style=\"vertical-align:top;width:250px;\">"));
			listData = CreateListDataControl(PeriodText, GetStatisticsUsergroupID(), _periodStatistics, usergroup.StatisticalCurrencySymbol, usergroup.StatisticalMoneyRatio);
			listData.ID = "PeriodListData";
			Controls.Add(listData);
			if (IncludeToolTip)
			{
				// The |PERIODNAME| placeholder in the description text is replaced with the period
				// label.
				Controls.Add(CreateToopTipControl(listData, PeriodText, StatisticsTextResource.GetText(LanguageID, 28).Replace("|PERIODNAME|", PeriodText)));
			}
			Controls.Add(new LiteralControl("<br/><br/></td></tr>"));

			// This loop collects distinct mail filter GUIDs from the policies that apply to this
			// usergroup. For the global usergroup, it takes every policy except the global one's
			// own. A filter is kept only if its GUID is found in usergroup.PluginsAllowed.
			// Array.BinarySearch gives correct results only if that array is sorted ascending.
			BasePluginAdministration<PellaLor.Common.Plugin.v1.ISettings> pluginAdmin = null;
			PolicySettingsListEx policyList = CacheManager.GetPolicyList(true);
			List<Guid> plugins = new List<Guid>();
			foreach (PolicySettings policy in policyList.Policies)
			{
				if (usergroup.UsergroupID == PluginUsergroupConstants.GLOBAL_USERGROUPID)
				{
					if (policy.UsergroupID == PluginUsergroupConstants.GLOBAL_USERGROUPID)
						continue;
				}
				else if (usergroup.UsergroupID != policy.UsergroupID)
				{
					continue;
				}

				foreach (PolicyMailFilterSettings mailFilterSetting in policy.MailFilterSettings)
				{
					if (!plugins.Contains(mailFilterSetting.MailFilterGuid) && (Array.BinarySearch(usergroup.PluginsAllowed, mailFilterSetting.MailFilterGuid) >= 0))
					{
						plugins.Add(mailFilterSetting.MailFilterGuid);
					}
				}
			}

			// Filter boxes are laid out two per row. isFirstInRow flips after each shown filter,
			// so filters 1, 3, 5 and so on open a row. With three visible filters the output is
			// "<tr>A B</tr><tr>C", the closing tag comes after the loop, and row ends at 2.
			int row = 0;
			bool isFirstInRow = true;

			// Filters appear in the order of the installation details table. Hidden filters and
			// filters not collected above are skipped.
			foreach (PellaLor.SMTP.Data.Schemas.InstallationDetails.FiltersRow filterDetail in CacheManager.GetInstallationDetails(true).Filters.Rows)
			{
				if (plugins.Contains(filterDetail.FilterGUID) && !filterDetail.FilterHide)
				{
					if (isFirstInRow)
					{
						Controls.Add(new LiteralControl((row == 0) ? "<tr>" : "</tr><tr>"));
						row++;
					}

					string title = filterDetail.FilterName;
					// When the admin plugin loads, its ModuleShortName replaces FilterName as the
					// title. The instance is disposed at once because only the name is needed.
					if (BasePluginAdministrationHelper.CreatePluginAdmin(filterDetail.FilterFilename, filterDetail.FilterAdminTypeName, null, out pluginAdmin))
					{
						pluginAdmin.LanguageID = LanguageID;
						title = pluginAdmin.ModuleShortName;
						pluginAdmin.Dispose();
						pluginAdmin = null;
					}

					// DataTable.Select narrows the period rows to this filter's GUID, so the list
					// binds to a DataRow array rather than the whole statistics object.
					listData = CreateListDataControl(string.Format(StatisticsTextResource.GetText(LanguageID, 22), title), GetStatisticsUsergroupID(), _periodStatistics.StatisticsData.Select("FilterGUID='" + filterDetail.FilterGUID.ToString() + "'"), usergroup.StatisticalCurrencySymbol, usergroup.StatisticalMoneyRatio);
					listData.ID = filterDetail.FilterGUID.ToString();
					Controls.Add(new LiteralControl("<td style=\"vertical-align:top;width:250px;\">"));
					Controls.Add(listData);
					if (IncludeToolTip)
					{
						Controls.Add(CreateToopTipControl(listData, title, StatisticsTextResource.GetText(LanguageID, 27).Replace("|FILTERNAME|", string.Format(StatisticsTextResource.GetText(LanguageID, 22), title))));
					}
					Controls.Add(new LiteralControl("<br/><br/></td>"));
					isFirstInRow = !isFirstInRow;
				}
			}
			if (row > 0)
			{
				Controls.Add(new LiteralControl("</tr>"));
			}
			// The divider spans the filter rows plus the fixed rows: two in normal mode and three
			// in mailbox mode. Two filter rows in normal mode give a RowSpan of 4. It is set after
			// counting because rendering happens later.
			tableDivider.RowSpan = (row + (((StatisticsType & StatisticsTypeEnum.Mailbox) != StatisticsTypeEnum.Mailbox) ? 2 : 3));
			Controls.Add(new LiteralControl("</table>"));
		}

		/// <summary>
		/// This method opens the first row and a cell, and the cell stays empty apart from spacing
		/// when no user is selected. A user missing from the cache shows the same placeholder text
		/// as both name and username, with no addresses. All user values are HTML-encoded before
		/// being placed in the literal markup.
		/// </summary>
		private void OutputMailboxOwnerInformation()
		{
			Controls.Add(new LiteralControl("<tr><td style=\"vertical-align:top;width:250px;\">"));
			if (UniqueUserID != Guid.Empty)
			{
				string name = string.Empty;
				string username = string.Empty;
				string addresses = string.Empty;
				ISMTPUser user = CacheManager.GetUserList(true).GetUser(UniqueUserID) as ISMTPUser;
				if (user != null)
				{
					name = Common.Functions.HtmlEncode(user.Name);
					username = Common.Functions.HtmlEncode(user.Username);
					StringBuilder sb = new StringBuilder(128);
					sb.Append(Common.Functions.HtmlEncode(user.PrimarySMTPAddress));
					foreach (string address in user.SecondarySMTPAddresses)
					{
						// The separator is added only after existing text, so an empty primary
						// address leaves no leading break.
						if (sb.Length != 0) sb.Append("<br/>");
						sb.Append(Common.Functions.HtmlEncode(address));
					}
					addresses = sb.ToString();
				}
				else
				{
					name = username = StatisticsTextResource.GetText(LanguageID, 35);
				}
				// The span's id is the user GUID, which the tooltip below uses as its target.
				Controls.Add(new LiteralControl("<span id=\"" + UniqueUserID.ToString() + "\">"));
				Controls.Add(new LiteralControl("<table border=0 cellspacing=\"2\" width=\"250\" style=\"background-color:#efefef;\" onmouseover=\"this.style.backgroundColor='#e0e0e0';return false;\" onmouseout=\"this.style.backgroundColor='#efefef';return false;\">"));
				Controls.Add(new LiteralControl("<tr><td style=\"white-space:nowrap;font-weight:bold;padding-bottom:6px;\">" + StatisticsTextResource.GetText(LanguageID, 30) + "</td><td style=\"vertical-align:top;text-align:right;\"><img src=\"images/information_14x14.gif\" style=\"border-width:0px;\"/></td></tr>"));
				Controls.Add(new LiteralControl("<tr style=\"white-space:nowrap;\"><td>" + StatisticsTextResource.GetText(LanguageID, 31) + ":</td><td>" + name + "</td></tr>"));
				Controls.Add(new LiteralControl("<tr style=\"white-space:nowrap;\"><td>" + StatisticsTextResource.GetText(LanguageID, 32) + ":</td><td>" + username + "</td></tr>"));
				Controls.Add(new LiteralControl("<tr><td style=\"white-space:nowrap;vertical-align:top;\">" + StatisticsTextResource.GetText(LanguageID, 33) + ":</td><td>" + addresses + "</td></tr>"));
				Controls.Add(new LiteralControl("</table></span>"));
				ExToolTip toolTip = new ExToolTip();
				toolTip.ToolTipControlClientID = UniqueUserID.ToString();
				toolTip.Title = StatisticsTextResource.GetText(LanguageID, 30);
				toolTip.ToolTip = StatisticsTextResource.GetText(LanguageID, 34);
				toolTip.DelayMilliseconds = TOOLTIP_DELAY_SECONDS;
				Controls.Add(toolTip);
			}
			Controls.Add(new LiteralControl("<br/><br/></td>"));
		}

		/// <summary>
		/// Call this exactly once, after _globalStatistics is assigned. It disposes and nulls the
		/// field, so a second call in the same build would reach Dispose on null.
		/// </summary>
		private void OutputGlobalStatistics(IUsergroup usergroup)
		{
			Controls.Add(new LiteralControl("<tr><td style=\"vertical-align:top;width:250px;\">"));
			ListData listData = CreateListDataControl(StatisticsTextResource.GetText(LanguageID, 17), GetStatisticsUsergroupID(), _globalStatistics, usergroup.StatisticalCurrencySymbol, usergroup.StatisticalMoneyRatio);
			listData.ID = "GlobalListData";
			Controls.Add(listData);
			if (IncludeToolTip)
			{
				Controls.Add(CreateToopTipControl(listData, StatisticsTextResource.GetText(LanguageID, 17), StatisticsTextResource.GetText(LanguageID, 29)));
			}
			Controls.Add(new LiteralControl("<br/><br/></td>"));
			_globalStatistics.Dispose();
			_globalStatistics = null;
		}

		private void OutputGraph(TimeZoneTypeEnum timeZoneType)
		{
			// This string is both the cache key and the image query string, so the two always
			// match. The dates are passed as UTC file times. The cached entry expires two minutes
			// after rendering.
			string urlParams = "s=" + Common.Conversion.ToFileTimeUtc(StartDate) + "&e=" + Common.Conversion.ToFileTimeUtc(EndDate) + "&u=" + GetStatisticsUsergroupID() + "&uid=" + UniqueUserID.ToString() + "&tz=" + (int)timeZoneType;
			CacheManager.AddToCache(urlParams, _periodStatistics, DateTime.Now.AddMinutes(2));
			// The rowspan of 2 or 3 follows the layout chosen in CreateChildControls. This cell
			// also closes the first table row.
			Controls.Add(new LiteralControl("<td rowspan=\"" + (((StatisticsType & StatisticsTypeEnum.Mailbox) != StatisticsTypeEnum.Mailbox) ? "2" : "3") + "\" style=\"vertical-align:top;padding-top:16px;\"><img src=\"PellaLor.axd?sfh=GraphImage&" + urlParams + "&langID=" + LanguageID + "\" alt=\"" + PeriodText + "\" id=\"" + ClientID + "GraphImg\" width=\"450\" height=\"300\"/></td></tr>"));
			ExToolTip toolTip = new ExToolTip();
			toolTip.ToolTipControlClientID = ClientID + "GraphImg";
			toolTip.Title = StatisticsTextResource.GetText(LanguageID, 25);
			toolTip.ToolTip = StatisticsTextResource.GetText(LanguageID, 26);
			toolTip.DelayMilliseconds = TOOLTIP_DELAY_SECONDS;
			Controls.Add(toolTip);
		}

		/// <summary>
		/// statData is either a PeriodStatisticsEx or the DataRow array from a Select. UsergroupID
		/// is left unset for an empty or global usergroup. DataBind runs here, so the icon URLs are
		/// available when a tooltip is built from this list.
		/// </summary>
		private ListData CreateListDataControl(string title, Guid usergroupID, object statData, string moneySavedCurrencySymbol, double moneySavedRatio)
		{
			ListData listData = new ListData();
			listData.Title = title;
			listData.LanguageID = LanguageID;
			if ((usergroupID != Guid.Empty) && (usergroupID != PluginUsergroupConstants.GLOBAL_USERGROUPID))
			{
				listData.UsergroupID = usergroupID;
			}
			listData.MoneySavedCurrencySymbol = moneySavedCurrencySymbol;
			listData.MoneySavedRatio = moneySavedRatio;
			listData.DataSource = statData;
			listData.DataBind();
			return listData;
		}

		/// <summary>
		/// Six icon placeholders in the description are replaced with img tags whose src values are
		/// the list's icon URLs, encoded by XHTML_UrlEncode. The tooltip targets the list's
		/// ClientID, so the list's ID must be set before this call.
		/// </summary>
		private static ExToolTip CreateToopTipControl(ListData lstData, string title, string description)
		{
			ExToolTip toolTip = new ExToolTip();
			toolTip.DelayMilliseconds = TOOLTIP_DELAY_SECONDS;
			toolTip.ToolTipControlClientID = lstData.ClientID;
			toolTip.Title = title;
			toolTip.ToolTip = Functions.Replace
				(
					description,
					new Pair<string, string>[]
					{
						new Pair<string, string>("|PROCESSEDICON|", "<img src='" + ASPNetHelper.XHTML_UrlEncode(lstData.ProcessedIconUrl) + "' style='float:left;padding-right:2px;'/>"),
						new Pair<string, string>("|BLOCKEDICON|", "<img src='" + ASPNetHelper.XHTML_UrlEncode(lstData.BlockedIconUrl) + "' style='float:left;padding-right:2px;'/>"),
						new Pair<string, string>("|IGNOREDICON|", "<img src='" + ASPNetHelper.XHTML_UrlEncode(lstData.IgnoredIconUrl) + "' style='float:left;padding-right:2px;'/>"),
						new Pair<string, string>("|RATIOICON|", "<img src='" + ASPNetHelper.XHTML_UrlEncode(lstData.SpamRatioIconUrl) + "' style='float:left;padding-right:2px;'/>"),
						new Pair<string, string>("|MONEYSAVEDICON|", "<img src='" + ASPNetHelper.XHTML_UrlEncode(lstData.MoneySavedIconUrl) + "' style='float:left;padding-right:2px;'/>"),
						new Pair<string, string>("|TIMESAVEDICON|", "<img src='" + ASPNetHelper.XHTML_UrlEncode(lstData.TimeSavedIconUrl) + "' style='float:left;padding-right:2px;'/>"),
					}
				);
			return toolTip;
		}

		/// <summary>
		/// These are bit flags in a byte. A view normally combines one period flag with an optional
		/// Mailbox flag, for example LastMonth|Mailbox = 4|16 = 20.
		/// </summary>
		[Flags]
		public enum StatisticsTypeEnum : byte
		{
			Today = 1,
			LastWeek = 1 << 1,
			LastMonth = 1 << 2,
			Custom = 1 << 3,
			Mailbox = 1 << 4
		}
	}
}
