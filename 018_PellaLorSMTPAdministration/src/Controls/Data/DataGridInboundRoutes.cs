/*
 * Grid of inbound routing entries built on DataGridRoutes. The constructor marks all six column
 * slots enabled. CreateColumns walks those slots in a fixed order and adds a hidden UniqueID
 * column, a status image, the sortable name, the address, and Configure and Delete buttons built
 * from the base class's templates. The two button templates send clicks to private handlers, which
 * re-raise them as the public ConfigureRoute and DeleteRoute events with the clicked button as
 * sender.
 */
using System;
using System.Drawing;
using System.Web.UI;
using System.Web.UI.WebControls;

using PellaLor.Common;
using PellaLor.Common.Web;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.Web.Controls.Data;
using PellaLor.Common.Resources.Text;

using PellaLor.SMTP.Net;
using PellaLor.SMTP.Administration.Resources.Text;
using SortableColumn = PellaLor.Common.Web.Controls.SortableColumn;

namespace PellaLor.SMTP.Administration.Controls.Data
{
	public sealed partial class DataGridInboundRoutes : DataGridRoutes
	{
		/// <summary>
		/// The grid as the pages' markup creates it: every one of its 6 columns shown.
		/// </summary>
		public DataGridInboundRoutes()
			: base(new ColumnState[] { ColumnState.ENABLED, ColumnState.ENABLED, ColumnState.ENABLED, ColumnState.ENABLED, ColumnState.ENABLED, ColumnState.ENABLED })
		{
		}

		public override void CreateColumns()
		{
			InitializeColumns();
			AlternatingItemStyle.CssClass = string.Empty;
			AlternatingItemStyle.BackColor = Color.FromArgb(255, 255, 255);

			int index = 0;
			// index advances whether or not a column is added, so slot n always means the nth
			// block here. For example, Hidden in slot 2 drops only the name column, and the
			// address still reads slot 3.
			if (_columnStates[index++] != ColumnState.Hidden)
			{
				BoundColumn bc = new BoundColumn();
				// Any state other than Hidden keeps the UniqueID field in the grid's columns
				// without rendering it.
				bc.Visible = false;
				bc.DataField = "uniqueID";
				bc.HeaderText = "UniqueID";
				Columns.Add(bc);
			}

			if (_columnStates[index++] != ColumnState.Hidden)
			{
				TemplateColumn tc = new TemplateColumn();
				tc.HeaderText = ConfigureRouteTextResource.GetText(_languageID, ConfigureRouteTextResource.TextIDState);
				tc.ItemStyle.HorizontalAlign = HorizontalAlign.Center;
				tc.ItemStyle.Width = Unit.Pixel(30);
				tc.ItemStyle.VerticalAlign = VerticalAlign.Top;
				tc.ItemTemplate = new CTemplateRouteStatus();
				Columns.Add(tc);
			}

			if (_columnStates[index++] != ColumnState.Hidden)
			{
				// Header clicks go to OnSortColumnImageClick with "Name" as the sort key.
				SortableColumn tc = new SortableColumn(
					ConfigureRouteTextResource.GetText(_languageID, ConfigureRouteTextResource.TextIDName),
					"Name",
					new SortColumnEventHandler(OnSortColumnImageClick),
					SortableColumnsDictionary,
					LanguageID);
				tc.DefaultSortColumn = true;
				tc.HeaderText = ConfigureRouteTextResource.GetText(_languageID, ConfigureRouteTextResource.TextIDName);
				tc.ItemStyle.HorizontalAlign = HorizontalAlign.Left;
				tc.ItemStyle.VerticalAlign = VerticalAlign.Top;
				tc.ItemTemplate = new CTemplateRouteName();
				Columns.Add(tc);
			}

			if (_columnStates[index++] != ColumnState.Hidden)
			{
				TemplateColumn tc = new TemplateColumn();
				tc.HeaderText = ConfigureRouteTextResource.GetText(_languageID, ConfigureRouteTextResource.TextIDAddress);
				tc.ItemStyle.HorizontalAlign = HorizontalAlign.Left;
				tc.ItemStyle.VerticalAlign = VerticalAlign.Top;
				// Passes this grid so the template can read its LanguageID when each row binds.
				tc.ItemTemplate = new CTemplateAddress(this);
				Columns.Add(tc);
			}

			if (_columnStates[index++] != ColumnState.Hidden)
			{
				TemplateColumn tc = new TemplateColumn();
				tc.ItemStyle.HorizontalAlign = HorizontalAlign.Left;
				tc.ItemStyle.VerticalAlign = VerticalAlign.Top;
				tc.HeaderText = CommonPhrases.GetText(_languageID, 61);//"Configure";
				// The header text doubles as the button text, and the template fills each button's
				// CommandArgument with the row's UniqueID.
				tc.ItemTemplate = new CTemplateRouteButton(tc.HeaderText, new EventHandler(OnConfigureRouteClick));
				Columns.Add(tc);
			}

			if (_columnStates[index++] != ColumnState.Hidden)
			{
				TemplateColumn tc = new TemplateColumn();
				tc.HeaderText = CommonPhrases.GetText(_languageID, 2);//"Delete";
				tc.ItemStyle.HorizontalAlign = HorizontalAlign.Center;
				tc.ItemStyle.VerticalAlign = VerticalAlign.Top;
				// Same button template as Configure, wired to the delete handler instead.
				tc.ItemTemplate = new CTemplateRouteButton(tc.HeaderText, new EventHandler(OnDeleteRouteClick));
				Columns.Add(tc);
			}

			_columnsCreated = true;
		}

		/// <summary>
		/// Fires at click on edit field
		/// </summary>
		public event EventHandler ConfigureRoute;
		/// <summary>
		/// Re-raises only when the sender is an ExImageButton and the event has subscribers. The
		/// button itself is passed on, so a subscriber can read its CommandArgument to find the
		/// route.
		/// </summary>
		private void OnConfigureRouteClick(object sender, EventArgs e)
		{
			ExImageButton evtSender = sender as ExImageButton;
			if ( evtSender != null && ConfigureRoute != null )
				ConfigureRoute(sender, e);
		}

		/// <summary>
		/// Fires at click on delete field
		/// </summary>
		public event EventHandler DeleteRoute;
		private void OnDeleteRouteClick(object sender, EventArgs e)
		{
			ExImageButton evtSender = sender as ExImageButton;
			if ( evtSender != null && DeleteRoute != null )
				DeleteRoute(sender, e);
		}
	}
}
