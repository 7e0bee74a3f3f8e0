/*
 * Logs the user out during page init. It turns off response caching, abandons the session, signs
 * out of forms authentication when that login mode is used, expires the SFUsergroupID cookie, then
 * redirects to the site root.
 */
using System;
using System.Web.UI;
using PellaLor.Common.Web.Controls;

namespace PellaLor.Enterprise.Administration
{
    public class SecureLogout : Page
    {
        protected ContentContainer SFContainer;
        protected Content MasterContent;

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            Response.Cache.SetCacheability(System.Web.HttpCacheability.NoCache);
            Session.Abandon();
            if (SecurePage.IsFormsLogin) System.Web.Security.FormsAuthentication.SignOut();

            // Sending the cookie back with yesterday's expiry makes the browser delete it.
            object cookieSFUsergroupID = Page.Request.Cookies["SFUsergroupID"];
            if (cookieSFUsergroupID != null)
            {
                (cookieSFUsergroupID as System.Web.HttpCookie).Expires = DateTime.Now.AddDays(-1);
                Page.Response.Cookies.Add(cookieSFUsergroupID as System.Web.HttpCookie);
            }

            Response.Buffer = true;
            Response.Redirect("/", false);
        }
    }
}
