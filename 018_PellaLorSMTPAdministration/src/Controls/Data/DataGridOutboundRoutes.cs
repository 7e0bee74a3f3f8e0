/*
 * Builds the columns of a data grid that lists outbound routing entries, with each row bound to a
 * RoutingEntry. CreateColumns walks the inherited column-state array in a fixed order, one slot
 * per column, and adds every column whose state is not Hidden. Cell content comes from template
 * classes whose DataBinding handlers read the row's RoutingEntry while the grid is being bound.
 * The configure, check and delete columns share one button template, and clicks on those buttons
 * reach the page through private handlers that raise the public events.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Text;

using PellaLor.Common;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.Web.Controls.Data;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.Resources.Text;
using PellaLor.SMTP.Net;
using PellaLor.SMTP.Administration.Resources.Text;
using DataGrid = PellaLor.Common.Web.Controls.Data.DataGrid;
using SortableColumn = PellaLor.Common.Web.Controls.SortableColumn;

namespace PellaLor.SMTP.Administration.Controls.Data
{
	/// <summary>
	/// Defines the outbound column layout; the column states, language ID, sort dictionary and sort
	/// handler used below are inherited.
	/// </summary>
	public sealed class DataGridOutboundRoutes : DataGridRoutes
	{
		/// <summary>
		/// The grid as the pages' markup creates it: every one of its 8 columns shown.
		/// </summary>
		public DataGridOutboundRoutes()
			: base(new ColumnState[] { ColumnState.ENABLED, ColumnState.ENABLED, ColumnState.ENABLED, ColumnState.ENABLED, ColumnState.ENABLED, ColumnState.ENABLED, ColumnState.ENABLED, ColumnState.ENABLED })
		{
		}

        #region Properties
        /// <summary>
        /// Each event is raised with the clicked ExImageButton as sender and the click's own event
        /// arguments, and only when a handler is attached.
        /// </summary>
        public event EventHandler ConfigureRoute;
        public event EventHandler DeleteRoute;
		public event EventHandler CheckRoute;


        #endregion Properties
		#region Event handling
		public override void CreateColumns()
		{
			base.InitializeColumns();
			// Setup the color of the odd rows
			this.AlternatingItemStyle.CssClass = "DataGridNormalRow";

			// colNum is post-incremented in every test, hidden or not, so each slot of
			// _columnStates always governs the same column: 0 unique ID, 1 status, 2 name, 3
			// address, 4 domains, 5 configure, 6 check, 7 delete. Reordering these blocks would
			// change which state controls which column.
			int colNum = 0;
			if (_columnStates[colNum++] != ColumnState.Hidden)
			{
				BoundColumn uniqueIDColumn = new BoundColumn();
				// Even when its state is enabled, this column is added to Columns but never
				// rendered.
				uniqueIDColumn.Visible = false;
				uniqueIDColumn.DataField = "uniqueID";
				uniqueIDColumn.HeaderText = "UniqueID";
				Columns.Add(uniqueIDColumn);
			}
			if (_columnStates[colNum++] != ColumnState.Hidden)
			{
				TemplateColumn routeStatusColumn = new TemplateColumn();
				routeStatusColumn.HeaderText = ConfigureRouteTextResource.GetText(_languageID, (int)ConfigureRouteTextResource.IDs.StatusColumn);
				routeStatusColumn.ItemStyle.Width = Unit.Pixel(30);
				routeStatusColumn.ItemStyle.HorizontalAlign = HorizontalAlign.Center;
				routeStatusColumn.ItemStyle.VerticalAlign = VerticalAlign.Top;
				routeStatusColumn.ItemTemplate = new CTemplateRouteStatus();
				Columns.Add(routeStatusColumn);
			}
			if (_columnStates[colNum++] != ColumnState.Hidden)
			{
				// Sorts on the "Name" key, sends header-image clicks to the inherited
				// OnSortColumnImageClick, and is flagged below as the grid's default sort column.
				SortableColumn routeNameColumn = new SortableColumn(ConfigureRouteTextResource.GetText(_languageID, (int)ConfigureRouteTextResource.IDs.RouteNameColumn), "Name", new DataGrid.SortColumnEventHandler(OnSortColumnImageClick), SortableColumnsDictionary, LanguageID);
				routeNameColumn.DefaultSortColumn = true;
				routeNameColumn.ItemStyle.HorizontalAlign = HorizontalAlign.Left;
				routeNameColumn.ItemStyle.VerticalAlign = VerticalAlign.Top;
				routeNameColumn.Visible = true;
				routeNameColumn.ItemTemplate = new CTemplateRouteName();
				Columns.Add(routeNameColumn);
			}
			if (_columnStates[colNum++] != ColumnState.Hidden)
			{
				TemplateColumn routeDomainColumn = new TemplateColumn();
				routeDomainColumn.HeaderText = ConfigureRouteTextResource.GetText(_languageID, (int)ConfigureRouteTextResource.IDs.IP_or_domainNameColumn);
				// With wrapping off, an address stays on one line however narrow the grid gets.
				routeDomainColumn.ItemStyle.Wrap = false;
				routeDomainColumn.ItemStyle.HorizontalAlign = HorizontalAlign.Left;
				routeDomainColumn.ItemStyle.VerticalAlign = VerticalAlign.Top;
				routeDomainColumn.ItemTemplate = new CTemplateAddress(this);
				Columns.Add(routeDomainColumn);
			}
			if (_columnStates[colNum++] != ColumnState.Hidden)
			{
				TemplateColumn routeDomainsColumn = new TemplateColumn();
				routeDomainsColumn.ItemStyle.HorizontalAlign = HorizontalAlign.Left;
				routeDomainsColumn.ItemStyle.VerticalAlign = VerticalAlign.Top;
				routeDomainsColumn.ItemStyle.Width = Unit.Pixel(250);
				routeDomainsColumn.HeaderText = ConfigureRouteTextResource.GetText(_languageID, (int)ConfigureRouteTextResource.IDs.MessageDomainsColumn);
				routeDomainsColumn.ItemTemplate = new CTemplateRouteDomains();
				Columns.Add(routeDomainsColumn);
			}
			if (_columnStates[colNum++] != ColumnState.Hidden)
			{
				TemplateColumn routeConfigureColumn = new TemplateColumn();
				routeConfigureColumn.HeaderText = CommonPhrases.GetText(_languageID, (int)CommonPhrases.IDs.Configure);
				routeConfigureColumn.ItemStyle.HorizontalAlign = HorizontalAlign.Left;
				routeConfigureColumn.ItemStyle.VerticalAlign = VerticalAlign.Top;
                // One CTemplateRouteButton class serves the configure, check and delete columns;
                // each instance gets the localized header text and the handler its row buttons'
                // clicks should go to.
                routeConfigureColumn.ItemTemplate = new CTemplateRouteButton(routeConfigureColumn.HeaderText, new EventHandler(OnConfigureRouteClick));
				Columns.Add(routeConfigureColumn);
			}
            if (_columnStates[colNum++] != ColumnState.Hidden)
            {
                TemplateColumn routeCheckColumn = new TemplateColumn();
                routeCheckColumn.HeaderText = ConfigureRouteTextResource.GetText(_languageID, (int)ConfigureRouteTextResource.IDs.Check);
                routeCheckColumn.ItemStyle.HorizontalAlign = HorizontalAlign.Left;
                routeCheckColumn.ItemStyle.VerticalAlign = VerticalAlign.Top;
                routeCheckColumn.ItemTemplate = new CTemplateRouteButton(routeCheckColumn.HeaderText, new EventHandler(OnCheckRouteClick));
                Columns.Add(routeCheckColumn);
            }
            if (_columnStates[colNum++] != ColumnState.Hidden)
            {
                TemplateColumn routeDeleteColumn = new TemplateColumn();
                routeDeleteColumn.HeaderText = CommonPhrases.GetText(_languageID, (int)CommonPhrases.IDs.Delete);
                routeDeleteColumn.ItemStyle.HorizontalAlign = HorizontalAlign.Left;
                routeDeleteColumn.ItemStyle.VerticalAlign = VerticalAlign.Top;
                routeDeleteColumn.ItemTemplate = new CTemplateRouteButton(routeDeleteColumn.HeaderText, new EventHandler(OnDeleteRouteClick));
                Columns.Add(routeDeleteColumn);
            }
            // Set only after every enabled column has been added.
            _columnsCreated = true;
		}

        /// <summary>
        /// Forwards the click only when the sender is an ExImageButton and a handler is attached,
        /// so a null event is never invoked; the check and delete handlers follow the same rule.
        /// </summary>
        private void OnConfigureRouteClick(object sender, EventArgs e)
        {
            ExImageButton button = sender as ExImageButton;
            if (button != null && ConfigureRoute != null)
                ConfigureRoute(sender, e);
        }

        private void OnCheckRouteClick(object sender, EventArgs e)
        {
            ExImageButton button = sender as ExImageButton;
            if (button != null && CheckRoute != null)
                CheckRoute(sender, e);
        }

        private void OnDeleteRouteClick(object sender, EventArgs e)
        {
            ExImageButton button = sender as ExImageButton;
            if (button != null && DeleteRoute != null)
                DeleteRoute(sender, e);
        }
		#endregion Event handling

        #region Template classes
        /// <summary>
        /// Renders an entry's domains one per line, and collapses a long multi-domain list into a
        /// clickable summary that shows only the first domain.
        /// </summary>
        class CTemplateRouteDomains : DataGrid.CDataGridTemplate
        {
            public override void InstantiateIn(Control container)
            {
                Literal lit = new Literal();
                lit.DataBinding += new EventHandler(OnDataBinding);
                container.Controls.Add(lit);
            }

            private void OnDataBinding(Object sender, EventArgs e)
            {
                Literal lit = sender as Literal;
                // The literal's naming container is the grid row, whose DataItem holds the row's
                // RoutingEntry during data binding.
                DataGridItem item = (DataGridItem)lit.NamingContainer;
                RoutingEntry dataItem = (RoutingEntry)item.DataItem;
                StringBuilder htmlBuilder = new StringBuilder(512);
                foreach (string domain in dataItem.Domains)
                {
                    if (htmlBuilder.Length > 0)
                        htmlBuilder.Append("<br/>");
                    // Each domain is HTML-encoded before joining, so every "<br/>" in the text is
                    // a separator added here, and IndexOf below finds the end of the first domain.
                    htmlBuilder.Append(Functions.HtmlEncode(domain));
                }
                string text = htmlBuilder.ToString();
                int pos = text.IndexOf("<br/>");
                
                // Collapses only when the text has a separator (two or more domains) and is at
                // least 20 characters long, counting encoded characters and the 5-character
                // separators. Example: "a.com" and "b.com" give "a.com<br/>b.com", 15 characters,
                // shown as is; "example.com" and "example.org" give 27 characters, so the summary
                // reads "example.com [...]".
                if (text.Length >= 20 && pos != -1)
                {
                    string shortDomains = text.Substring(0, pos) + " [...]";
                    // Emits two divs whose ids end with the entry's UniqueID, so each row toggles
                    // its own pair. The collapsed summary starts visible and the full list starts
                    // hidden, and a click on either div calls SfCJS.CollapseExpandItems with both
                    // ids. The expanded list puts a tdot image after each line break.
                    lit.Text = string.Format("<div id=\"{0}\" onclick=\"javascript:SfCJS.CollapseExpandItems('{0}','{1}');\" style=\"display: block; visibility: visible; cursor: hand;\"><img src=\"/images/toggleOut.gif\" style=\"border-width:0px;\"/>&nbsp;{2}</div><div id=\"{1}\" onclick=\"javascript:SfCJS.CollapseExpandItems('{0}','{1}');\" style=\"display: none; visibility: hidden; cursor: hand;\"><img src=\"/images/toggleIn.gif\" style=\"border-width:0px;\"/>&nbsp;{3}</div>",
                        new object[]{
                            "routeDomainCollapsed" + dataItem.UniqueID,
                            "routeDomainExpanded" + dataItem.UniqueID,
                            shortDomains,
                            text.Replace("<br/>", "<br/><img src=\"/images/tdot.gif\" width=\"9\"/>&nbsp;")});
                }
                else
                {
                    // A single domain or a short list is written without toggle markup, and an
                    // empty domain list leaves the cell empty.
                    lit.Text = text;
                }
            }
        }
        /// <summary>
        /// Shows the route name, followed by the owning usergroup's name in bold italics when the
        /// entry belongs to a group.
        /// </summary>
        sealed class CTemplateRouteName : ITemplate
        {
            public void InstantiateIn(Control container)
            {
                Literal lit = new Literal();
                lit.DataBinding += new EventHandler(lit_DataBinding);
                container.Controls.Add(lit);
            }

            private void lit_DataBinding(object sender, EventArgs e)
            {
                Literal lit = sender as Literal;
                DataGridItem item = (DataGridItem)lit.NamingContainer;
                RoutingEntry dataItem = (RoutingEntry)item.DataItem;
                lit.Text = Functions.HtmlEncode(dataItem.Name);
                // Guid.Empty means no owning group. A non-empty ID that the usergroup cache cannot
                // resolve leaves only the route name, and both names are HTML-encoded.
                if (dataItem.UsergroupID != Guid.Empty)
                {
                    IUsergroup ug = CacheManager.GetUsergroups(true).GetUsergroup(dataItem.UsergroupID);
                    if (ug != null)
                        lit.Text = lit.Text + " (<i><b>" + Functions.HtmlEncode(ug.Name) + "</b></i>)";
                }
            }
        }
        #endregion Template classes
	}
}
