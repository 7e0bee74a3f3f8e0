namespace PellaLor.Enterprise.Administration.HttpModules {
    using System;
    using System.Web;

    /// <summary>
    /// Provides the handling of the securing the HTTP response headers
    /// </summary>
    public sealed class EnterpriseSecureHttpHeadersHttpModule : IHttpModule {
        /// <summary>
        /// Disposes of the resources (other than memory) used by the module that implements <see cref="System.Web.IHttpModule" />.
        /// </summary>
        public void Dispose() {
            // Nothing to dispose
        }

        /// <summary>
        /// Initializes the specified application.
        /// </summary>
        /// <param name="context">The context.</param>
        public void Init(HttpApplication context) {
            context.EndRequest += Application_EndRequest;
        }

        /// <summary>
        /// Applications the end request.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        public static void Application_EndRequest(Object sender, EventArgs e) {
            HttpApplication application = sender as HttpApplication;
            if (application != null) {
                HttpContext context = application.Context;
                if (context != null) {
                    HttpResponse response = context.Response;
                    // Added at end of request; a header already added earlier with the same name
                    // is not replaced but sent a second time.
                    response.AddHeader("X-Frame-Options", "SAMEORIGIN");
                    response.AddHeader("X-XSS-Protection", "1;mode=block");
                    response.AddHeader("X-Content-Type-Options", "nosniff");
                }
            }
        }
    }
}
