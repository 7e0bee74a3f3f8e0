using System;
using System.Collections.Generic;
using System.Web;
using PellaLor.Common.IO;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Net.Http;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Web.Administration;
using PellaLor.Common.Web.Plugins;
using PellaLor.Common.Web.Plugins.JSON;
using PellaLor.Common.Web.Plugins.PolicyActions;
using PellaLor.Common.Web.WebMethods.Security;
using PellaLor.Common.Web.WebMethods.Utility;
using PellaLor.Common.Web.WebMethods.Utility.JSON;

namespace PellaLor.Common.Web.WebMethods
{
    /// <summary>
    /// Overruling implementation to be used in web contexts to process web methods.
    /// </summary>
    /// <typeparam name="TREQUESTCONTEXT">The type of the request handler context.</typeparam>
    /// <typeparam name="TADMININTERACTION">The type of the administrator interaction object.</typeparam>
    public abstract class WebMethodManager<TREQUESTCONTEXT, TADMININTERACTION>
        where TREQUESTCONTEXT : RequestHandlerContext
        where TADMININTERACTION : IAdminInteraction
    {
        /// <summary>
        /// Contains key value pairs of supported web method names and their handlers.
        /// </summary>
        private readonly Dictionary<string, WebMethodRequestHandler<TREQUESTCONTEXT>> _webMethodHandlerMap;

        /// <summary>
        /// Initializes a new instance of the <see cref="WebMethodManager{TREQUESTCONTEXT, TADMININTERACTION}"/> class.
        /// </summary>
        protected WebMethodManager()
        {
            // The map must exist before the first handler is added, because
            // AddWebMethodRequestHandler writes into it.
            _webMethodHandlerMap = new Dictionary<string, WebMethodRequestHandler<TREQUESTCONTEXT>>();

            // add the security handler for built in access control access
            AddWebMethodRequestHandler(new SecurityWebMethodHandler<TREQUESTCONTEXT>());

            foreach (AssemblyInspector.AssemblyInformation foundAssembly in AssemblyInspector.PerformSearch(
                Configuration.PluginPaths,
                new[]
                    {
                        typeof(IPluginWebMethodHandler),
                        typeof(IUtilityWebMethodHandler)
                    },
                "*.dll", false))
            {
                foreach (string typeName in foundAssembly.TypeNames)
                {
                    object instance;
                    try
                    {
                        // Plug-in handlers are first created with both type parameters; if that
                        // throws, the type is retried as a utility handler with only the request
                        // context parameter.
                        instance = AssemblyInspector.CreateGenericInstance<TREQUESTCONTEXT, TADMININTERACTION>(typeName, foundAssembly.Filename);

                        if (instance is PluginWebMethodHandler<TREQUESTCONTEXT, TADMININTERACTION>)
                        {
                            AddWebMethodRequestHandler(instance as PluginWebMethodHandler<TREQUESTCONTEXT, TADMININTERACTION>);
                        }
                    }
                    catch (Exception)
                    {
                        // This call is outside the inner try, so a failure here propagates out of
                        // the constructor.
                        instance = AssemblyInspector.CreateGenericInstance<TREQUESTCONTEXT>(typeName, foundAssembly.Filename);
                        try
                        {
                            if (instance is IUtilityWebMethodHandler)
                            {
                                AddWebMethodRequestHandler(instance as UtilityWebMethodHandler<TREQUESTCONTEXT>);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }

            // These static hooks are set after all handlers are registered and are shared by every
            // instance for this pair of type arguments; a later manager overwrites them.
            PluginWebMethodHandler<TREQUESTCONTEXT, TADMININTERACTION>.InitializeInteraction(GetAdminInteraction, GetUserList);
            PolicyActionWebMethodHandler<TREQUESTCONTEXT, TADMININTERACTION>.SetPolicyAccessAllowed(GetPolicyAccessAllowed);
        }

        /// <summary>
        /// Adds a webmethod request handler to the list of registrants.
        /// </summary>
        /// <param name="handler">The handler to register.</param>
        protected void AddWebMethodRequestHandler(WebMethodRequestHandler<TREQUESTCONTEXT> handler)
        {
            foreach (string webMethodName in handler.SupportedWebMethodNames)
            {
                // Keys are stored in lower case, so lookups must use lower-case context names.
                string checkedWebMethodName = webMethodName.ToLowerInvariant();

                IPluginWebMethodHandler pluginWebMethodHandler = handler as IPluginWebMethodHandler;
                if (pluginWebMethodHandler != null)
                {
                    foreach (Guid guid in pluginWebMethodHandler.ModuleGuids)
                    {
                        // Plug-in methods are keyed by the lower-case hex of each module GUID
                        // followed by the method name, so one method name can live in several
                        // modules. Dictionary.Add throws on a duplicate key, which aborts
                        // construction.
                        _webMethodHandlerMap.Add(Conversion.ConvertToHexString(guid.ToByteArray()).ToLowerInvariant() + checkedWebMethodName, handler);
                    }
                }
                else
                {
                    _webMethodHandlerMap.Add(checkedWebMethodName, handler);
                }
            }
        }

        /// <summary>
        /// Gets an AdminInteraction object to use in processing requests.
        /// </summary>
        /// <returns>An AdminInteraction object of which the target type depends on what the overriding type uses.</returns>
        protected abstract TADMININTERACTION GetAdminInteraction();
        
        /// <summary>
        /// Gets an administrator UserList object to use in processing requests.
        /// </summary>
        /// <returns>The plugin user list.</returns>
        protected abstract PluginUserList GetUserList();

        /// <summary>
        /// Gets the policy context enabled/security status.
        /// </summary>
        /// <param name="handlerContext">The executing handler context.</param>
        /// <param name="requestData">The policy request data.</param>
        /// <param name="isUserFilter">A value indicating whether the filter used is a user filter.</param>
        /// <param name="administrationAllowed">
        /// A value indicating whether some sort of administration is allowed.
        /// This value should be valid only if the return value is <c>true</c>, but this is not enforced
        /// and no exceptions are thrown if the value if <c>false</c> then this parameter cannot be <c>false</c> too.</param>
        /// <returns>
        /// A value indicating whether the policy access request is allowed.
        /// </returns>
        protected abstract bool GetPolicyAccessAllowed(TREQUESTCONTEXT handlerContext, PolicyPluginMethodCallRequestData requestData, bool isUserFilter, out bool administrationAllowed);

        /// <summary>
        /// Gets the text resource handler to use which is called version independent.
        /// </summary>
        /// <returns>The request handler to use.</returns>
        protected abstract WebMethodRequestHandler<TREQUESTCONTEXT> GetTextResourceHandler();

        /// <summary>
        /// Gets the request handler context to use when processing.
        /// </summary>
        /// <param name="context">The context to extract the request from.</param>
        /// <returns>The request handler context.</returns>
        protected abstract TREQUESTCONTEXT GetRequestHandlerContext(HttpContext context);

        /// <summary>
        /// Processes a web method request from a web context.
        /// </summary>
        /// <param name="context">Contains context information to the current request.</param>
        /// <returns>
        /// A value indicating whether this manager should handle the request at all.
        /// </returns>
        public bool ProcessRequest(HttpContext context)
        {
            string httpMethod = context.Request.HttpMethod;
            switch (httpMethod)
            {
                case "GET":
                case "POST":
                case "PUT":
                case "DELETE":
                    break;
                default:
                    // we only serve requests with a valid HTTP method
                    return false;
            }

            TREQUESTCONTEXT handlerContext = GetRequestHandlerContext(context);

            WebMethodRequestHandler<TREQUESTCONTEXT> handler;

            // Returning false tells the caller this manager does not handle the request; any
            // request past this point always gets a response and true.
            if (handlerContext.ContextName == null || !_webMethodHandlerMap.TryGetValue(handlerContext.ContextName, out handler))
            {
                return false;
            }

            JSONException jsonException = null;
            if (handler.RequiresAuthentication)
            {
                if (!handlerContext.IsAuthenticated)
                {
                    jsonException = new JSONException("Authentication required", HttpErrorCodeEnum.Unauthorized, false);
                }
                else if (handler.RequiredSecurityType > handlerContext.UserSecurityType)
                {
                    jsonException = new JSONException("Security context not allowed to perform this action", HttpErrorCodeEnum.Unauthorized, false);
                }
            }

            if (jsonException == null)
            {
                try
                {
                    handler.ProcessRequest(handlerContext).Assign(context);
                }
                catch (JSONException exception)
                {
                    jsonException = exception;
                }
                catch (Exception exception)
                {
                    // Non-JSON exceptions are wrapped so the client always receives a JSON error
                    // body with an internal server error code.
                    jsonException = new JSONException("An unknown error occurred", exception, HttpErrorCodeEnum.Internal_Server_Error);
                }
            }

            if (jsonException != null)
            {
                // The error status is set before the content type and body are written.
                jsonException.ErrorCode.Assign(context);
                handlerContext.Response.ContentType = "application/json";
                handlerContext.WriteContent(jsonException.ToJSON());
            }

            return true;
        }
    }
}
