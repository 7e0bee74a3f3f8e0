/*
 * Replaces the body of every 302 response with a small HTML page that sends the browser to the
 * Location target through a meta refresh, a script assignment and a plain link. It runs at
 * EndRequest, either as a registered module or through the static handler that
 * EnterpriseUrlRewrite.Init attaches.
 */
using System;
using System.Web;
using PellaLor.Common;
using PellaLor.Common.Net.Http;
using PellaLor.Common.Platform;

namespace PellaLor.Enterprise.Administration.HttpModules
{
    public sealed class EnterpriseSafeRedirectHttpModule : IHttpModule
    {
        public void Dispose()
        { }

        public void Init(HttpApplication application)
        {
            application.EndRequest += Application_EndRequest; 
        }

        public static void Application_EndRequest(object sender, EventArgs e)
        {
            // Assumes sender is an HttpApplication, as it is for EndRequest events.
            var app = sender as HttpApplication;
            var context = app.Context;
            var response = context.Response;

            // Other status codes, including 301, pass through unchanged.
            if (response.StatusCode == HttpErrorCodeEnum.Found.Value)
            {

                //NOTE: This conditional will replace the content of redirect responses with a safe redirect page
                string redirectUrl = response.RedirectLocation;
                // The target is encoded separately for the HTML attributes and for the JavaScript
                // string literal, because each context needs its own escaping.
                string htmlRedirectUrl = HttpUtility.HtmlAttributeEncode(redirectUrl);
                string scriptRedirectUrl = HttpUtility.JavaScriptStringEncode(redirectUrl);

                response.Buffer = true;
                // Turning buffering on and calling ClearContent discards any body already buffered
                // before the page is written.
                response.ClearContent();
                response.Write("<html><head><title>" + EnvironmentEx.ProductName + " - Powered by PellaLor</title><meta http-equiv=\"X-UA-Compatible\" content=\"IE=7\"></meta><meta http-equiv=\"Content-Type\" content=\"application/xhtml+xml;charset=utf-8\"></meta><meta http-equiv=\"Content-Scripts-Type\" content=\"text/javascript\"></meta><meta http-equiv=\"Content-Style-Type\" content=\"text/css\"></meta><meta name=\"robots\" content=\"NOINDEX, NOFOLLOW\"></meta><meta http-equiv=\"refresh\" content=\"0;url=" + htmlRedirectUrl + "\"></meta><script language=\"javascript\">window.location='" + scriptRedirectUrl + "';</script></head><body>This page was moved <a href=\"" + htmlRedirectUrl + "\">here</a></body></html>");
            }
        }
    }
}
