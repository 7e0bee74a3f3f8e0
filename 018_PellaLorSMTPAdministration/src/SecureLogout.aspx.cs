/*
 * Logs the user out as soon as the page initializes. It turns off response caching, abandons the
 * session and signs out of forms authentication when that login mode is active. It also expires
 * the SFUsergroupID cookie, then redirects to the site root.
 */
using System;
using System.Security.Principal;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.Web.Controls;

namespace PellaLor.SMTP.Administration
{
	/// <summary>
	/// Simple Page that handles Logout Functionality.
	/// </summary>
	public class SecureLogout : System.Web.UI.Page
    {
        protected PellaLor.Common.Web.Controls.ContentContainer SFContainer;
        protected PellaLor.Common.Web.Controls.Content MasterContent;

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            // Keeps the browser from caching this response.
            Response.Cache.SetCacheability(HttpCacheability.NoCache);

            Session.Abandon();

            if (SecurePage.IsFormsLogin)
            {
				FormsAuthentication.SignOut();
            }

            object cookieUsergroupID = this.Page.Request.Cookies["SFUsergroupID"];

            // Safeguard - should not be NULL
            if (cookieUsergroupID != null)
            {
                (cookieUsergroupID as HttpCookie).Expires = DateTime.Now.AddDays(-1);
                // Sending the cookie back with an expiry one day in the past makes the browser
                // drop the stored usergroup ID.
                this.Page.Response.Cookies.Add( cookieUsergroupID as HttpCookie );
            }

            // Redirect to the login page
            Response.Buffer = true;
            // Passing false lets the redirect go through without ending the response by throwing,
            // and buffering lets the redirect header still be sent.
            Response.Redirect ("/", false);
        }
	}
}
