/*
 * Renders a statistics dashboard: two auto-postback drop-down lists pick a policy and a reporting
 * period, and below them a block of graph images and a combined statistics list is rebuilt on each
 * pre-render. OnPreRender fills the period list when it is empty. SetPeriodDates then turns the
 * selected index into StartDate, EndDate, StatisticsType and SecondDataHourOffset, and BindData
 * runs only when both dates are set and the control is visible. Every graph starts from
 * CreateBaseGraphCacheEntry, gets its type and size overridden, and becomes an img tag whose src
 * comes from GraphImageStreamer.CreateUrl.
 */
namespace PellaLor.Enterprise.Administration.Controls 
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Web.UI;
    using System.Web.UI.WebControls;

    using PellaLor.Common;
    using PellaLor.Common.Policy;
    using PellaLor.Common.Policy.Settings;
    using PellaLor.Common.UserDirectory;
    using PellaLor.Common.Plugin.v1.UserDirectory;
    using PellaLor.Common.Resources.Text;
    using PellaLor.Common.Web.Controls;
    using PellaLor.Enterprise;
    using PellaLor.Enterprise.Administration.Controls.Data.Statistics;
    using PellaLor.Enterprise.Data;
    using PellaLor.Enterprise.Data.Statistics;
    using PellaLor.Enterprise.Data.Statistics.Visualization;
    using PellaLor.Enterprise.Resources.Text;

    /// <summary>
    /// Builds its layout once in CreateChildControls and fills the data placeholder on each
    /// OnPreRender.
    /// </summary>
    public sealed class StatisticsDashboard : StatisticsBaseControl
    {
        /// <summary>
        /// Pixel sizes for graph images. The first row pairs two default 400-wide graphs with 20 px
        /// of padding between them: 400 + 20 + 400 = 820. The second row pairs the 530-wide bar
        /// graph with the pie padded by 20: 530 + 20 + 270 = 820. Both match the 820 px table that
        /// BindData builds.
        /// </summary>
        private const int DEFAULT_GRAPH_WIDTH = 400;
        private const int DEFAULT_GRAPH_HEIGHT = 300;
        private const int PIE_GRAPH_WIDTH = 270;
        private const int GAUGE_GRAPH_WIDTH = 222;
        private const int GAUGE_GRAPH_HEIGHT = 240;
        private const int GRAPH_SPACING = 20;
        private const int DEFAULT_SECOND_DATE_HOUR_OFFSET = 24;

        /// <summary>
        /// Suffixes appended to ClientID to form the img element ids, so two dashboards on one page
        /// get distinct ids. BindData uses the same combined ids as tooltip targets, so each graph
        /// id and its tooltip must stay in step.
        /// </summary>
        private const string SplineCombinedGraphID = "GraphSC";
        private const string StackedColumnCombinedGraphID = "GraphSCC";
        private const string StackedBarPerFilterGraphID = "GraphSBPF";
        private const string PieGraphID = "GraphP";
        private const string GaugeGraphID = "GraphG";

        /// <summary>
        /// Recreated on every BindData call and also passed to CreateToopTipControl as a tooltip
        /// target.
        /// </summary>
        private CombinedListData _combinedListData;
        private DropDownList _ddlPolicies;
        private DropDownList _ddlStatisticsType;

        /// <summary>
        /// Generic containers: the two selector cells and the data cell that BindData fills.
        /// </summary>
        private Control _plcPoliciesSelector;
        private Control _plcStatisticsSelector;
        private Control _plcStatisticsData;

        private LiteralControl _litTypeOfStatistics;
        private LiteralControl _litPerPolicy;

        public StatisticsDashboard()
        {
        }

        /// <summary>
        /// Kept in view state under "SDHO" and reads back as 24 when never set. It is read only by
        /// the spline and stacked column graph builders.
        /// </summary>
        private int SecondDataHourOffset
        {
            get
            {
                object dataHourOffset = ViewState["SDHO"];
                if (dataHourOffset == null)
                {
                    return StatisticsDashboard.DEFAULT_SECOND_DATE_HOUR_OFFSET;
                }
                else
                {
                    return Convert.ToInt32(dataHourOffset);
                }
            }

            set
            {
                ViewState["SDHO"] = value;
            }
        }

        /// <summary>
        /// Used as the title of every tooltip and substituted into the |PERIODNAME| placeholder of
        /// the list tooltip.
        /// </summary>
        public string PeriodText
        {
            get
            {
                return StatisticsTextResource.GetText(LanguageID, 38);
            }
        }

        /// <summary>
        /// Overrides both dimensions to 222 by 240 and turns on values. The 20 px left padding is
        /// why BindData sizes the gauge's table cell at 222 + 20 = 242 px.
        /// </summary>
        private string CreateRangeGaugeGraphLast24Hours()
        {
            GraphCacheEntry graphCacheEntry = CreateBaseGraphCacheEntry();
            graphCacheEntry.GraphType = GraphTypeEnum.RangeGauge;
            graphCacheEntry.Width = GAUGE_GRAPH_WIDTH;
            graphCacheEntry.Height = GAUGE_GRAPH_HEIGHT;
            graphCacheEntry.ShowTitle = true;
            graphCacheEntry.ShowValues = true;

            return CreateGraphHtml(graphCacheEntry, GRAPH_SPACING, ClientID + GaugeGraphID);
        }

        /// <summary>
        /// Keeps the default 400 by 300 size with no padding, so it sits flush left in the first
        /// row. It and the stacked column graph are the only graphs given SecondDataHourOffset.
        /// </summary>
        private string CreateSplineCombinedGraphLast24Hours()
        {
            GraphCacheEntry graphCacheEntry = CreateBaseGraphCacheEntry();
            graphCacheEntry.GraphType = GraphTypeEnum.SplineCombined;
            graphCacheEntry.SecondDateHourOffset = SecondDataHourOffset;

            return CreateGraphHtml(graphCacheEntry, ClientID + SplineCombinedGraphID);
        }

        private string CreateStackedColumnCombinedGraphLast24Hours()
        {
            GraphCacheEntry graphCacheEntry = CreateBaseGraphCacheEntry();
            graphCacheEntry.GraphType = GraphTypeEnum.StackedColumnCombined;
            graphCacheEntry.SecondDateHourOffset = SecondDataHourOffset;

            return CreateGraphHtml(graphCacheEntry, GRAPH_SPACING, ClientID + StackedColumnCombinedGraphID);
        }

        /// <summary>
        /// Width 530 with the default height of 300 and no padding; this graph starts the second
        /// row.
        /// </summary>
        private string CreateStackedBarPerFilterGraphLast24Hours()
        {
            GraphCacheEntry graphCacheEntry = CreateBaseGraphCacheEntry();
            graphCacheEntry.GraphType = GraphTypeEnum.StackedBarPerFilter;
            graphCacheEntry.Width = 530;

            return CreateGraphHtml(graphCacheEntry, ClientID + StackedBarPerFilterGraphID);
        }

        /// <summary>
        /// Drawn in 3-D at 270 by 300, padded 20 px from the bar graph to its left.
        /// </summary>
        private string CreatePieGraphLast24Hours()
        {
            GraphCacheEntry graphCacheEntry = CreateBaseGraphCacheEntry();
            graphCacheEntry.GraphType = GraphTypeEnum.Pie;
            graphCacheEntry.Width = PIE_GRAPH_WIDTH;
            graphCacheEntry.GraphDimensions = GraphDimensionsEnum.ThreeD;

            return CreateGraphHtml(graphCacheEntry, GRAPH_SPACING, ClientID + PieGraphID);
        }

        /// <summary>
        /// Unpadded form: passes a left spacing of zero.
        /// </summary>
        private static string CreateGraphHtml(GraphCacheEntry graphCacheEntry, string id)
        {
            return CreateGraphHtml(graphCacheEntry, 0, id);
        }

        /// <summary>
        /// A leftSpacing of zero yields a bare img tag, and any other value adds an inline
        /// padding-left style; for example, 20 gives style="padding-left:20px;". The number is
        /// formatted with the invariant culture, so the CSS value does not depend on the server
        /// culture.
        /// </summary>
        private static string CreateGraphHtml(GraphCacheEntry graphCacheEntry, int leftSpacing, string id)
        {
            if (leftSpacing != 0)
            {
                return "<img id=\"" + id + "\" src=\"" +
                    GraphImageStreamer.CreateUrl(graphCacheEntry) + "\" style=\"padding-left:" +
                    leftSpacing.ToString(CultureInfo.InvariantCulture) + "px;\"/>";
            }
            else
            {
                return "<img id=\"" + id + "\" src=\"" + GraphImageStreamer.CreateUrl(graphCacheEntry) + "\"/>";
            }
        }

        /// <summary>
        /// Copies the control's current scope (usergroup, policy, user, mail direction, time zone)
        /// and its period dates into a fresh entry, and callers then override type and size.
        /// Because the dates are read here, SetPeriodDates must have run first, which OnPreRender
        /// ensures.
        /// </summary>
        private GraphCacheEntry CreateBaseGraphCacheEntry()
        {
            GraphCacheEntry retVal = new GraphCacheEntry(UsergroupID);

            retVal.PolicyGUID = PolicyGUID;
            retVal.UniqueUserID = UniqueUserID;
            retVal.MailDirection = MailDirection;
            retVal.TimeZone = UserTimeZone;
            retVal.Width = DEFAULT_GRAPH_WIDTH;
            retVal.Height = DEFAULT_GRAPH_HEIGHT;
            retVal.EndDate = EndDate;
            retVal.StartDate = StartDate;
            retVal.StatisticsDataType = StatisticsDataTypeEnum.SpamAndVirus;
            retVal.ShowTitle = true;
            retVal.ShowRatio = false;
            retVal.LanguageID = LanguageID;

            return retVal;
        }

        /// <summary>
        /// Lays out one table row holding the policy cell and a right-aligned period cell, then a
        /// second row spanning both columns for the data placeholder. Only the policy list gets a
        /// change handler. The period list relies on AutoPostBack and is read afresh by
        /// SetPeriodDates at pre-render.
        /// </summary>
        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            _plcPoliciesSelector = new Control();
            _plcPoliciesSelector.ID = "_plcPoliciesSelector";
            _plcStatisticsSelector = new Control();
            _plcStatisticsSelector.ID = "_plcStatisticsSelector";
            _plcStatisticsData = new Control();
            _plcStatisticsData.ID = "_plcStatisticsData";
            // Its graph markup and list are not kept in view state, because BindData adds them
            // again on every pre-render.
            _plcStatisticsData.EnableViewState = false;

            _ddlStatisticsType = new DropDownList();
            _ddlStatisticsType.ID = "_ddlStatisticsType";
            _ddlStatisticsType.AutoPostBack = true;

            _ddlPolicies = new DropDownList();
            _ddlPolicies.ID = "_ddlPolicies";
            _ddlPolicies.AutoPostBack = true;
            _ddlPolicies.SelectedIndexChanged += new EventHandler(this._ddlPolicies_SelectedIndexChanged);

            _litTypeOfStatistics = new LiteralControl();
            _litTypeOfStatistics.ID = "_litTypeOfStatistics";
            _litPerPolicy = new LiteralControl();
            _litPerPolicy.ID = "_litPerPolicy";

            // Set again in OnPreRender.
            _litTypeOfStatistics.Text = StatisticsTextResource.GetText(LanguageID, 53) + ":&nbsp;";
            _litPerPolicy.Text = CommonPhrases.GetText(LanguageID, 202) + ":&nbsp;";

            _plcPoliciesSelector.Add("<td>", _litPerPolicy);
            _plcPoliciesSelector.Add(_ddlPolicies, "</td>");

            _plcStatisticsSelector.Add("<td align=\"right\" style=\"text-align:right;\">", _litTypeOfStatistics);
            _plcStatisticsSelector.Add(_ddlStatisticsType, "</td>");

            this.Add("<table cellpadding=\"4\" cellspacing=\"4\" border=\"0\" style=\"border-width:0px\"><tr>",
               _plcPoliciesSelector);
            this.Add(_plcStatisticsSelector);
            this.Add("</tr><tr><td colspan=\"2\">", _plcStatisticsData, "</td></tr></table>");
        }

        /// <summary>
        /// EnsureChildControls is needed because both lists are created only in
        /// CreateChildControls. Empty lists are skipped because index 0 is invalid on them, and the
        /// period list stays empty until the first OnPreRender.
        /// </summary>
        public override void ResetValues()
        {
            base.ResetValues();

            this.EnsureChildControls();
            if (_ddlPolicies.Items.Count != 0)
            {
                _ddlPolicies.SelectedIndex = 0;
            }

            if (_ddlStatisticsType.Items.Count != 0)
            {
                _ddlStatisticsType.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Maps the period list index to a date window. The item order added in OnPreRender must
        /// match these cases.
        /// </summary>
        private void SetPeriodDates()
        {
            DateTime dateTimeNow = DateTime.Now;

            switch (_ddlStatisticsType.SelectedIndex)
            {
                case 0:             // Last 24 Hours
                    // At 14:37 the end truncates to 14:00 today and the start becomes 15:00
                    // yesterday, giving 24 hourly points inclusive.
                    EndDate = new DateTime(dateTimeNow.Year, dateTimeNow.Month, dateTimeNow.Day, dateTimeNow.Hour, 0, 0);
                    StartDate = EndDate.AddHours(-23);
                    SecondDataHourOffset = StatisticsDashboard.DEFAULT_SECOND_DATE_HOUR_OFFSET;
                    StatisticsType = StatisticsTypeEnum.Last24Hours;
                    break;
                // Same 24-hour window as index 0; only the offset differs, 168 hours (7 days) here
                // and 720 hours (30 days) in the next case.
                case 1:
                    EndDate = new DateTime(dateTimeNow.Year, dateTimeNow.Month, dateTimeNow.Day, dateTimeNow.Hour, 0, 0);
                    StartDate = EndDate.AddHours(-23);
                    StatisticsType = StatisticsTypeEnum.Last24Hours;
                    SecondDataHourOffset = 168;
                    break;
                case 2:
                    EndDate = new DateTime(dateTimeNow.Year, dateTimeNow.Month, dateTimeNow.Day, dateTimeNow.Hour, 0, 0);
                    StartDate = EndDate.AddHours(-23);
                    StatisticsType = StatisticsTypeEnum.Last24Hours;
                    SecondDataHourOffset = 720;
                    break;
                case 3:            // Last week
                    // The end is the next full hour, so 14:37 becomes 15:00. The start takes
                    // DateTime.Today plus one hour, cuts it back to midnight and subtracts 7 days;
                    // on the 10th that gives the 3rd at 00:00. The offset is 336 hours (14 days),
                    // and index 4 keeps this window with 744 (31 days).
                    dateTimeNow = dateTimeNow.AddHours(1);
                    EndDate = new DateTime(dateTimeNow.Year, dateTimeNow.Month, dateTimeNow.Day, dateTimeNow.Hour, 0, 0);
                    dateTimeNow = DateTime.Today.AddHours(1);
                    StartDate = new DateTime(dateTimeNow.Year, dateTimeNow.Month, dateTimeNow.Day, 0, 0, 0).AddDays(-7);
                    StatisticsType = StatisticsTypeEnum.LastWeek;
                    SecondDataHourOffset = 336;
                    break;
                case 4:
                    dateTimeNow = dateTimeNow.AddHours(1);
                    EndDate = new DateTime(dateTimeNow.Year, dateTimeNow.Month, dateTimeNow.Day, dateTimeNow.Hour, 0, 0);
                    dateTimeNow = DateTime.Today.AddHours(1);
                    StartDate = new DateTime(dateTimeNow.Year, dateTimeNow.Month, dateTimeNow.Day, 0, 0, 0).AddDays(-7);
                    StatisticsType = StatisticsTypeEnum.LastWeek;
                    SecondDataHourOffset = 744;
                    break;
                case 5:             // Last Month
                    // The end is the next full hour as in the weekly cases. The start is today's
                    // midnight minus one calendar month, and AddMonths clamps the day: on 31 March
                    // it lands on the last day of February. The offset is 1440 hours (60 days).
                    dateTimeNow = DateTime.Now.AddHours(1);
                    EndDate = new DateTime(dateTimeNow.Year, dateTimeNow.Month, dateTimeNow.Day, dateTimeNow.Hour, 0, 0);
                    dateTimeNow = DateTime.Today.AddHours(1);
                    StartDate = new DateTime(dateTimeNow.Year, dateTimeNow.Month, dateTimeNow.Day, 0, 0, 0).AddMonths(-1);
                    StatisticsType = StatisticsTypeEnum.LastMonth;
                    SecondDataHourOffset = 1440;
                    break;
                default:
                    // Reached for an index of -1 or above 5. Both dates become MinValue, which
                    // makes OnPreRender skip BindData.
                    StartDate = DateTime.MinValue;
                    EndDate = DateTime.MinValue;
                    break;
            }
        }

        /// <summary>
        /// ASP.NET raises postback change events before OnPreRender, so the new PolicyGUID reaches
        /// the graphs that BindData builds. The "All policies" item carries Guid.Empty in "D"
        /// format, so choosing it sets PolicyGUID to Guid.Empty.
        /// </summary>
        private void _ddlPolicies_SelectedIndexChanged(object sender, EventArgs e)
        {
            PolicyGUID = new Guid(_ddlPolicies.SelectedValue);
        }

        private void BindData()
        {
            // Supplies the currency symbol and money ratio for the combined list.
            IUsergroup usergroup = EnterpriseCacheManager.GetUsergroups(true).GetUsergroup(UsergroupID);

            // Filled only while empty, so existing items and the current selection are not rebuilt
            // on later calls.
            if (_ddlPolicies.Items.Count == 0)
            {
                List<PolicySettings> policyList = EnterpriseCacheManager.GetPolicyList(UsergroupID, true);

                // With exactly one policy the selector is hidden and PolicyGUID is left unchanged.
                // With zero or several policies the list is shown, with the all-policies entry
                // first and selected.
                if (policyList.Count != 1)
                {
                    _plcPoliciesSelector.Visible = true;
                    _ddlPolicies.Items.Add(new ListItem(CommonPhrases.GetText(LanguageID, CommonPhrases.TextIDAllPolicies), Guid.Empty.ToString("D")));

                    foreach (PolicySettings policySettings in policyList)
                    {
                        _ddlPolicies.Items.Add(
                            new ListItem(policySettings.Name, policySettings.PolicyGuid.ToString("D")));
                    }

                    _ddlPolicies.SelectedIndex = 0;
                }
                else
                {
                    _plcPoliciesSelector.Visible = false;
                }
            }

            _combinedListData = new CombinedListData();
            _combinedListData.Title = StatisticsTextResource.GetText(LanguageID, 36);
            _combinedListData.LanguageID = LanguageID;
            _combinedListData.MoneySavedCurrencySymbol = usergroup.StatisticalCurrencySymbol;
            _combinedListData.MoneySavedRatio = (double)usergroup.StatisticalMoneyRatio;
            _combinedListData.PeriodStatistics = PeriodStatistics;
            _combinedListData.TotalStatistics = TotalStatistics;
            _combinedListData.GlobalCommunityStatistics = GlobalCommunityStatistics;
            _combinedListData.DataBind();
            _combinedListData.ID = "PeriodListData";
            _combinedListData.ShowInformationIcon = true;

            // The list gets a usergroup id only for a specific group, not for Guid.Empty or the
            // global usergroup.
            if (UsergroupID != Guid.Empty &&
               UsergroupID != PluginUsergroupConstants.GLOBAL_USERGROUPID)
            {
                _combinedListData.UsergroupID = UsergroupID;
            }

            // Row one holds the spline graph and the padded stacked column graph. Row two holds
            // the bar-per-filter graph and the padded pie. Below them, an 820 px table puts the
            // combined list in the flexible cell and the gauge in a top-aligned 242 px cell.
            _plcStatisticsData.Add(
                CreateSplineCombinedGraphLast24Hours() +
                CreateStackedColumnCombinedGraphLast24Hours() +
                "<br/><br/>" +
                CreateStackedBarPerFilterGraphLast24Hours() +
                CreatePieGraphLast24Hours() +
                "<br/><br/><table cellpadding=\"0\" cellspacing=\"0\" border=\"0\" style=\"border-width:0px;width:" + 820 + "px;\"><tr><td width=\"100%\">",
                _combinedListData,
                "</td><td valign=\"top\" width=\"" + (StatisticsDashboard.GAUGE_GRAPH_WIDTH + StatisticsDashboard.GRAPH_SPACING) +
                "\">" +
                CreateRangeGaugeGraphLast24Hours() +
                "</td></tr></table>");

            // Adds five tooltips, for the combined list and four graphs; the gauge gets none. The
            // four graphs share one text, while the list's text has |PERIODNAME| replaced by
            // PeriodText.
            if (IncludeToolTip)
            {
                this.Add(CreateToopTipControl(_combinedListData,
                    PeriodText,
                    StatisticsTextResource.GetText(LanguageID, 28).Replace("|PERIODNAME|", PeriodText)));
                this.Add(CreateToopTipControl(ClientID + SplineCombinedGraphID,
                    PeriodText,
                    StatisticsTextResource.GetText(LanguageID, 26)));
                this.Add(CreateToopTipControl(ClientID + StackedColumnCombinedGraphID,
                    PeriodText,
                    StatisticsTextResource.GetText(LanguageID, 26)));
                this.Add(CreateToopTipControl(ClientID + StackedBarPerFilterGraphID,
                    PeriodText,
                    StatisticsTextResource.GetText(LanguageID, 26)));
                this.Add(CreateToopTipControl(ClientID + PieGraphID,
                    PeriodText,
                    StatisticsTextResource.GetText(LanguageID, 26)));
            }
        }

        /// <summary>
        /// Six period entries are added on the first pre-render, in the order of cases 0 to 5 in
        /// SetPeriodDates, so reordering them changes which window each entry selects.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            if (_ddlStatisticsType.Items.Count == 0)
            {
                _ddlStatisticsType.Items.Add(new ListItem(StatisticsTextResource.GetText(LanguageID, 54)));
                _ddlStatisticsType.Items.Add(new ListItem(StatisticsTextResource.GetText(LanguageID, 55)));
                _ddlStatisticsType.Items.Add(new ListItem(StatisticsTextResource.GetText(LanguageID, 56)));
                _ddlStatisticsType.Items.Add(new ListItem(StatisticsTextResource.GetText(LanguageID, 57)));
                _ddlStatisticsType.Items.Add(new ListItem(StatisticsTextResource.GetText(LanguageID, 58)));
                _ddlStatisticsType.Items.Add(new ListItem(StatisticsTextResource.GetText(LanguageID, 59)));
                _ddlStatisticsType.SelectedIndex = 0;
            }

            // Runs on every pre-render so each window is recomputed from the current clock before
            // any graph entry reads the dates.
            SetPeriodDates();

            if (StartDate != DateTime.MinValue &&
               EndDate != DateTime.MinValue &&
               Visible)
            {
                BindData();
            }

            // Reapplies the label texts set in CreateChildControls, so the labels follow the
            // LanguageID in effect at pre-render.
            _litTypeOfStatistics.Text = StatisticsTextResource.GetText(LanguageID, 53) + ":&nbsp;";
            _litPerPolicy.Text = CommonPhrases.GetText(LanguageID, 202) + ":&nbsp;";

            base.OnPreRender(e);
        }
    }
}
