using System;
using System.Reflection;
using System.Web;
using System.Web.Services.Protocols;

namespace PellaLor.Common.Web.WebServices
{
    /// <summary>
    /// A static factory class to access and create an handlerfactory for PellaLor web services
    /// </summary>
    public static class WebServiceHandlerFactoryManager
    {
        private static readonly IHttpHandlerFactory _handlerFactory = 
            new WebServiceHandlerFactory();

        /// <summary>
        /// Returns an HttpHandler for a websevice.
        /// This a wrapper for the standard factory class for webservices.
        /// </summary>
        /// <param name="context">The HttpContext to use for the web service client</param>
        /// <param name="requestType">GET,PUT and so forth</param>
        /// <param name="url">The url of a webservice to use</param>
        /// <param name="pathTranslated">Translated path of the url so that it maps to an class on the server</param>
        /// <param name="webServiceType">The type of the webservice (derived from webservice class)</param>
        /// <returns>An HttpHandler which can be used to transfer control to the webservice from the aspx page</returns>
        public static IHttpHandler GetHandler(HttpContext context, string requestType, string url, string pathTranslated, Type webServiceType)
        {
            // Calls a non-public method of the framework factory by reflection; if it is not
            // found, methodInformation is null and Invoke throws.
            MethodInfo methodInformation = _handlerFactory.GetType().GetMethod("CoreGetHandler", BindingFlags.NonPublic | BindingFlags.Instance);
            object result = methodInformation.Invoke(_handlerFactory, new object[] { webServiceType, context, context.Request, context.Response });
            // A result that is not an IHttpHandler gives null.
            return result as IHttpHandler;
        }
    }
}
