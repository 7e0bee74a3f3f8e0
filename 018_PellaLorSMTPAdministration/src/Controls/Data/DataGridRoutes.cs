/*
 * Abstract base for grids of routing entries, holding the cell templates its subclasses place in
 * their columns. Each template adds one control to the cell in InstantiateIn and fills it from the
 * row on DataBinding. The control's NamingContainer is the DataGridItem, whose DataItem is taken
 * as a RoutingEntry. The address and status templates read only the first entry of AddressList, so
 * every bound entry needs at least one address. Route names and addresses are HTML-encoded before
 * output.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using PellaLor.Common;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.Web.Controls.Data;

using PellaLor.SMTP.Net;
using PellaLor.SMTP.Administration.Resources.Text;

using DataGrid = PellaLor.Common.Web.Controls.Data.DataGrid;

namespace PellaLor.SMTP.Administration.Controls.Data
{
	/// <summary>
	/// Base data grid for routing entries.
	/// </summary>
	public abstract class DataGridRoutes : DataGrid
	{
		/// <summary>
		/// Private, so every subclass has to supply column states through the protected
		/// constructor.
		/// </summary>
		private DataGridRoutes()
		{
		}

		protected DataGridRoutes(ColumnState[] columnStates)
			: base(columnStates)
		{
		}

		/// <summary>
		/// Shows the first address and its port, and keeps the parent grid only to look up its
		/// LanguageID.
		/// </summary>
		protected class CTemplateAddress : CDataGridTemplate
		{
			public CTemplateAddress(DataGrid parentDataGrid)
				: base(parentDataGrid)
			{
			}

			#region implemention of ITemplate interface
			public override void InstantiateIn(System.Web.UI.Control container)
			{
				Literal Literal = new Literal();
				Literal.DataBinding += new EventHandler(OnDataBinding);
				container.Controls.Add(Literal);
			}

			private void OnDataBinding(object sender, System.EventArgs e)
			{
				Literal literal = (Literal)sender;
				DataGridItem container = (DataGridItem)literal.NamingContainer;
				RoutingEntry routeEntry = container.DataItem as RoutingEntry;


				string address = routeEntry.AddressList[0].Address;
				if ( address == "0.0.0.0" )
					literal.Text = ConfigureRouteTextResource.GetText(ParentDataGrid.LanguageID, ConfigureRouteTextResource.TextIDAllNetworkInterfaces) + " : " + routeEntry.AddressList[0].Port;
				else
					literal.Text = Functions.HtmlEncode(address) + " : " + routeEntry.AddressList[0].Port;
			}
			#endregion
		}


		protected class CTemplateRouteStatus : CDataGridTemplate
		{
			public CTemplateRouteStatus()
			{
			}

			#region implemention of ITemplate interface
			public override void InstantiateIn(System.Web.UI.Control container)
			{
				Image image = new Image();
				image.Style["margin"] = "4px";
				image.Style["vertical-align"] = "-2px";
				image.ImageAlign = ImageAlign.AbsBottom;
				image.DataBinding += new EventHandler(OnDataBinding);
				container.Controls.Add(image);
			}

			private void OnDataBinding(object sender, System.EventArgs e)
			{
				Image image = (Image)sender;
				DataGridItem container = (DataGridItem)image.NamingContainer;
				RoutingEntry routeEntry = container.DataItem as RoutingEntry;
				// Unknown, Online and Offline each pick an image, and any other state leaves
				// ImageUrl unset.
				switch ( routeEntry.AddressList[0].State )
				{
					case RoutingStateEnum.Unknown: image.ImageUrl = "/images/greybullet.gif"; break;
					case RoutingStateEnum.Online: image.ImageUrl = "/images/greenpulse.gif"; break;
					case RoutingStateEnum.Offline: image.ImageUrl = "/images/redpulse.gif"; break;
				}
			}
			#endregion
		}


		/// <summary>
		/// Every row's button shares the text and click handler given to this constructor.
		/// </summary>
		protected class CTemplateRouteButton : CDataGridTemplate
		{
			public CTemplateRouteButton(string text, EventHandler evtHandler)
			{
				_text = text;
				_evtHandler = evtHandler;
			}

			#region implemention of ITemplate interface
			public override void InstantiateIn(System.Web.UI.Control container)
			{
				ExImageButton ctrl = new ExImageButton();
				ctrl.Text = _text;
				// The handler is attached each time the template is instantiated, so every row's
				// button raises _evtHandler when clicked.
				ctrl.Click += _evtHandler;
				ctrl.DataBinding += new EventHandler(OnDataBinding);
				container.Controls.Add(ctrl);
			}

			private void OnDataBinding(object sender, System.EventArgs e)
			{
				ExImageButton ctrl = (sender as ExImageButton);
				DataGridItem container = (DataGridItem)ctrl.NamingContainer;
				RoutingEntry routeEntry = container.DataItem as RoutingEntry;
				// The UniqueID as text is what lets the shared click handler tell which route's
				// button was clicked.
				ctrl.CommandArgument = routeEntry.UniqueID.ToString();
			}
			#endregion

			private string		_text;
			private EventHandler _evtHandler;
		}


		/// <summary>
		/// Renders a raw checkbox per row whose value is the route's UniqueID, checked when the
		/// route is Enabled. All rows share _ctrlName as the input name, so a form post returns the
		/// UniqueIDs of only the checked boxes under that one name.
		/// </summary>
		protected class CTemplateRouteEnabled : CDataGridTemplate
		{
			public CTemplateRouteEnabled(string ctrlName, string fieldName)
			{
				_ctrlName = string.Empty;
				_fieldName = string.Empty;
				_ctrlName = ctrlName;
				_fieldName = fieldName;
			}

			#region implemention of ITemplate interface
			public override void InstantiateIn(System.Web.UI.Control container)
			{
				LiteralControl ctrl = new LiteralControl();
				ctrl.DataBinding += new EventHandler(OnDataBinding);
				container.Controls.Add(ctrl);
			}


			public void OnDataBinding(object sender, System.EventArgs e)
			{
				LiteralControl ctrl = (LiteralControl)sender;
				DataGridItem container = (DataGridItem)ctrl.NamingContainer;
				RoutingEntry routingEntry = container.DataItem as RoutingEntry;
				ctrl.Text =
					"<input type=\"checkbox\" value=\"" + routingEntry.UniqueID + "\"" +
					(routingEntry.Enabled ? " checked=\"checked\"" : "") +
					" name=\"" + _ctrlName + "\"" +
					"/>";
			}
			#endregion

			private string _ctrlName;
			private string _fieldName;
		}


		/// <summary>
		/// Implements ITemplate directly, with no parent grid, and shows the HTML-encoded route
		/// name.
		/// </summary>
		protected class CTemplateRouteName : ITemplate
		{
			public CTemplateRouteName()
			{
			}

			#region implemention of ITemplate interface
			public void InstantiateIn(System.Web.UI.Control container)
			{
				Literal lbl = new Literal();
				lbl.DataBinding += new EventHandler(lbl_DataBinding);
				container.Controls.Add(lbl);
			}

			private void lbl_DataBinding(object sender, System.EventArgs e)
			{
				Literal name = (sender as Literal);
				DataGridItem container = name.NamingContainer as DataGridItem;
				RoutingEntry routeEntry = container.DataItem as RoutingEntry;
				name.Text = Functions.HtmlEncode(routeEntry.Name);
			}
			#endregion
		}
	}
}
