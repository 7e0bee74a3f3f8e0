/*
 * HTTP module that, at the end of each request whose response status equals the Found code,
 * replaces the response body with a small HTML page sending the browser to the redirect location.
 * Init subscribes Application_EndRequest; the page offers a meta refresh, a script assignment to
 * window.location and a plain link.
 */
using System;
using System.Web;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Net.Http;
using PellaLor.Common.Platform;

namespace PellaLor.Common.Web.Http
{
    public sealed class SafeRedirectHttpModule : IHttpModule
    {
        #region Construction
        public SafeRedirectHttpModule()
        {
        }
        #endregion


        #region Functionality
        public void Dispose() { }

        public void Init(HttpApplication application)
        {
            application.EndRequest += new EventHandler(Application_EndRequest);
        }

        static void Application_EndRequest(object sender, EventArgs e)
        {
            HttpApplication application = sender as HttpApplication;
            HttpContext context = application.Context;

            if (context.Response.StatusCode == ((ExEnum<int>)HttpErrorCodeEnum.Found).Value)
            {
                string redirectTargetUrl = context.Response.RedirectLocation;
                // The target is encoded twice: attribute encoding for the meta refresh and href,
                // string encoding for the script literal.
                string htmlEncodedUrl = HttpUtility.HtmlAttributeEncode(redirectTargetUrl);
                string scriptEncodedUrl = HttpUtility.JavaScriptStringEncode(redirectTargetUrl);

                // Clearing the buffered content drops any body already written so only this page
                // is sent.
                context.Response.Buffer = true;
                context.Response.ClearContent();
                context.Response.Write(@"<html><head><title>" +
                EnvironmentEx.ProductName + @" - Powered by PellaLor</title><meta http-equiv=""X-UA-Compatible"" content=""IE=7""></meta><meta http-equiv=""Content-Type"" content=""application/xhtml+xml;charset=utf-8""></meta><meta http-equiv=""Content-Scripts-Type"" content=""text/javascript""></meta><meta http-equiv=""Content-Style-Type"" content=""text/css""></meta><meta name=""robots"" content=""NOINDEX, NOFOLLOW""></meta><meta http-equiv=""refresh"" content=""0;url="
                + htmlEncodedUrl + @"""></meta><script language=""javascript"">window.location='" + scriptEncodedUrl + @"';</script></head><body>This page was moved <a href="""
                + htmlEncodedUrl + @""">here</a></body></html>");                
            }
        }
        #endregion
    }
}
