/*
 * Maps the first URL path segment of a request to a plugin HTTP handler. The constructor scans the
 * plugin paths for ISolutionHttpHandler types, creates each one for the admin interaction type and
 * keys it by its lowercased Url. It then gives the handler base class a delegate that returns the
 * current enterprise admin interaction. ProcessRequest looks up the segment and, on a hit, lets
 * that handler write the response.
 */
using System;
using System.Collections.Generic;
using PellaLor.Common;
using PellaLor.Common.IO;
using PellaLor.Common.Web;
using PellaLor.Common.Web.Administration.Client;
using PellaLor.Common.Web.HttpHandler;

namespace PellaLor.Enterprise.Administration.HttpModules
{
    public abstract class EnterpriseHttpHandlerManager<TADMININTERACTION> where TADMININTERACTION : Common.Web.Administration.IAdminInteraction
    {
        private readonly Dictionary<string, ISolutionHttpHandler> _httpHandlerMap;

        protected EnterpriseHttpHandlerManager()
        {
            _httpHandlerMap = new Dictionary<string, ISolutionHttpHandler>();

            foreach (AssemblyInspector.AssemblyInformation pluginAssemblyInformation in AssemblyInspector.PerformSearch(Configuration.PluginPaths, typeof(ISolutionHttpHandler), "*.dll", false))
            {
                foreach (string typeName in pluginAssemblyInformation.TypeNames)
                {
                    try
                    {
                        // Any failure to create or register a type is swallowed; because Add
                        // throws on a duplicate key inside the try, the first handler registered
                        // for a given Url wins.
                        ISolutionHttpHandler solutionHttpHandler = AssemblyInspector.CreateGenericInstance<TADMININTERACTION>(typeName, pluginAssemblyInformation.Filename) as ISolutionHttpHandler;
                        if (solutionHttpHandler != null)
                        {
                            _httpHandlerMap.Add(solutionHttpHandler.Url.ToLowerInvariant(), solutionHttpHandler);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            SolutionHttpHandlerBase<TADMININTERACTION>.InitializeInteraction(GetAdminInteraction);
        }

        private TADMININTERACTION GetAdminInteraction()
        {
            return
                (TADMININTERACTION) (object) ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current;
        }

        public bool ProcessRequest(System.Web.HttpContext context)
        {
            ISolutionHttpHandler handler;
            string handlerName = DetermineHandlerName(context.Request);
            // Both the key and the name are lowercased, so the lookup ignores case; returning
            // false lets the caller try other routes.
            if (handlerName == null || !_httpHandlerMap.TryGetValue(handlerName, out handler))
            {
                return false;
            }

            //Process the request
            handler.ProcessRequest(context);
            return true;
        }

        private static string DetermineHandlerName(System.Web.HttpRequest request)
        {
            string[] segments = request.Url.Segments;
            // For "/Upload/file.ashx" the segments are "/", "Upload/" and "file.ashx", which gives
            // "upload"; the root "/" alone has one segment and yields null.
            if (segments.Length >= 2 && segments[0] == "/")
            {
               return segments[1].Replace("/", string.Empty).ToLowerInvariant();
            }
            else
            {
                return null;
            }
        }
    }
}
