/*
 * Creates an ASP.NET web service handler for a given type by calling the framework factory's
 * non-public CoreGetHandler through reflection, passing the type, context, request and response;
 * exceptions from that method arrive wrapped in TargetInvocationException.
 */
using System;
using System.Reflection;
using System.Web;
using System.Web.Services.Protocols;

namespace PellaLor.Common.Web.Controls.WebServices {
    public static class WebServiceHandlerFactoryManager {
        private static readonly IHttpHandlerFactory _handlerFactory = new System.Web.Services.Protocols.WebServiceHandlerFactory();

        public static IHttpHandler GetHandler(HttpContext context, string requestType, string url, string pathTranslated, Type webServiceType) {

            return (_handlerFactory.GetType().GetMethod("CoreGetHandler", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(
                _handlerFactory, new object[] { 
                    webServiceType,
                    context,
                    context.Request,
                    context.Response
                }) as IHttpHandler);
        }
    }
}
