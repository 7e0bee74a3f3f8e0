using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace PellaLor.Enterprise.Administration.Controls
{
	/// <summary>
	/// The navigation panel of the older site's master page (_xpMenuPanel): it holds the menu's links (MenuLinkCtrl)
	/// that the master page places in it. The pages tell it who is signed in (UserAccessList) and may disable the navigation
	/// (the start page while no administrator is signed in: the links show as plain text). Its expanded or collapsed state is
	/// kept per session through the Ajax handler (ExpandCollapseXPMenuPanel).
	/// </summary>
	public class XPMenuPanel : Panel
	{
		private const string CACHEKEY_COLLAPSED = "XPMenuPanel_Collapsed_";

		public DataInterface.PageAccessList UserAccessList
		{
			get
			{
				object value = ViewState["UserAccessList"];
				return value != null ? (DataInterface.PageAccessList)value : DataInterface.PageAccessList.Normal;
			}
			set { ViewState["UserAccessList"] = value; }
		}

		public bool DisableNavigation
		{
			get
			{
				object value = ViewState["DisableNavigation"];
				return value != null && (bool)value;
			}
			set { ViewState["DisableNavigation"] = value; }
		}

		/// <summary>
		/// Keeps whether the panel id is collapsed (cmd "collapse") or expanded (any other cmd) for the session sesid.
		/// </summary>
		public static void ExpandCollapseXPMenuPanel(string id, string cmd, string sesid, HttpContext context)
		{
			context.Cache[CACHEKEY_COLLAPSED + sesid + "_" + id] = cmd == "collapse";
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			object collapsed = Context.Cache[CACHEKEY_COLLAPSED + Context.Session.SessionID + "_" + ClientID];
			if (collapsed != null && (bool)collapsed)
				Style["display"] = "none";
			if (DisableNavigation)
			{
				foreach (Control control in Controls)
				{
					HyperLink link = control as HyperLink;
					if (link != null)
						link.Enabled = false;
				}
			}
		}
	}
}
