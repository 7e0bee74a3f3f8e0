/*
 * HTTP handler factory that maps a request URL to a web service type by name and lets ASP.NET's
 * web service factory build the handler for it. The name-to-type map is fetched once, in the
 * static constructor, from the administration interface over IPC, and all requests share it.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Services;
using PellaLor.Common.Platform.IPC.Client;
using PellaLor.Common.Web.Controls.Administration;
using PellaLor.Common.Web.Controls.Administration.Client;

namespace PellaLor.Common.Web.Controls.WebServices {
    public class WebServiceHandler : IHttpHandlerFactory {
        private const string WEB_SERVICE_QUERY_PARAMETER = "webservice";
        private const string SERVICE_SUFFIX = ".asmx";
        private static readonly Dictionary<string, Type> _webServiceList;

        static WebServiceHandler() {
            IAdminInteraction administration = IPCClientInteractionFactory<IAdminInteraction, IPCAdministrationClientInteractionConfiguration, ClientAdministrationInterface>.Current;
            _webServiceList = administration.GetWebserviceList();
        }

        public virtual IHttpHandler GetHandler(HttpContext context, string requestType, string url, string pathTranslated) {
            try {
                Uri uri = context.Request.Url;
                string webServiceName = GetWebServiceName(uri.Segments);

                if (!string.IsNullOrEmpty(webServiceName)) {
                    // An unregistered name throws KeyNotFoundException, which the catch below
                    // turns into the same "Unknown web service" text; null is then returned.
                    Type serviceType = _webServiceList[webServiceName];
                    return WebServiceHandlerFactoryManager.GetHandler(context, requestType, url, pathTranslated, serviceType);
                }

                context.Response.Write("Unknown web service");
            } catch (Exception) {
                context.Response.Write("Unknown web service");
            }

            return null;
        }

        public void ReleaseHandler(IHttpHandler handler) { }

        protected string GetWebServiceName(string[] segments) {
            string webService = string.Empty;

            if (segments.Length != 0) {
                // Takes the last URL segment. When it lacks .asmx, as with /svc/Mail.asmx/Send,
                // the segment before it is used with its slash removed, and then the final five
                // characters are cut, so "mail.asmx/" becomes "mail".
                webService = segments[segments.Length - 1].Trim().ToLowerInvariant();

                if (!(webService.Contains(SERVICE_SUFFIX))) {
                    webService = segments[segments.Length - 2].Trim().ToLowerInvariant().Replace("/", string.Empty);
                }

                webService = webService.Substring(0, webService.Length - SERVICE_SUFFIX.Length);
            }

            return webService;
        }
    }
}
