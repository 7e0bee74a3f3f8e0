/*
 * Sends the browser elsewhere through a registered client script that shows a wait message after
 * half a second and changes location after one second. With neither an "admin" nor a "login" query
 * value it goes to the front page; otherwise it goes to the security login page with that value as
 * its type. Either way the master page menu, if found, gets the normal access list.
 */
using System;
using PellaLor.Enterprise.Administration.Controls;
using PellaLor.Enterprise.Web.Controls;

namespace PellaLor.Enterprise.Administration
{
	public class _Default : System.Web.UI.Page
	{
		protected Content MasterContent;
		protected ContentContainer SFContainer;

		private void Page_Load(object sender, System.EventArgs e)
		{
			// When both are present, "admin" is used; the null case is taken only when neither is
			// present.
			switch (this.Page.Request.QueryString["admin"] ?? this.Page.Request.QueryString["login"])
			{
				case null:
					// The key check stops a second registration of the script and menu settings
					// for the same page.
					if (!ASPNetHelper.IsClientScriptBlockRegistered(this.Page, "SFDefault_Redirect"))
					{
						ASPNetHelper.RegisterClientScriptBlock(this.Page, "SFDefault_Redirect", "<script language='javascript' type='text/javascript'><!-- \nsetTimeout(\"toggleWait(true, 'Loading....');\", 500);setTimeout(\"window.location='/frontpage.aspx'\", 1000);\n//-->\n</script>\n");

						XPMenuPanel menu = (XPMenuPanel)ASPNetHelper.GetControlOnMasterPage("_xpMenuPanel", this.Page);
						if (menu != null)
						{
							menu.UserAccessList = DataInterface.PageAccessList.Normal;
						}
					}
					break;
				default:
					if (!ASPNetHelper.IsClientScriptBlockRegistered(this.Page, "SFSecurityLogin_Redirect"))
					{
						// For "?login=2", Convert.ToInt32 gives type=2; a non-numeric value such
						// as "abc" throws FormatException.
						string script = "<script language='javascript' type='text/javascript'><!-- \nsetTimeout(\"toggleWait(true, 'Please wait....');\", 500);" +
							"setTimeout(\"window.location='/SecurityLogin.aspx?type=" + Convert.ToInt32(this.Page.Request.QueryString["admin"] ?? this.Page.Request.QueryString["login"]) +
							"'\", 1000);\n//-->\n</script>\n";

						ASPNetHelper.RegisterClientScriptBlock(this.Page, "SFSecurityLogin_Redirect", script);

						XPMenuPanel menu = (XPMenuPanel)ASPNetHelper.GetControlOnMasterPage("_xpMenuPanel", this.Page);

						if (menu != null)
						{
							// Navigation is turned off only on this login path, never on the front
							// page path.
							menu.DisableNavigation = true;
							menu.UserAccessList = DataInterface.PageAccessList.Normal;
						}
					}
					break;
			}
		}

		#region Web Form Designer generated code
		protected override void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}

		private void InitializeComponent()
		{
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
