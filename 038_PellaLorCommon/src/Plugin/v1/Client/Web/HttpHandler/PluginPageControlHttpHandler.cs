using System;
using System.Web;
using PellaLor.Common.IO;
using PellaLor.Common.Plugin.v1.Client.Web.Controls;

namespace PellaLor.Common.Plugin.v1.Client.Web.HttpHandler
{
    /// <summary>
    /// The plug-in pages of the administration's page container ("PluginPageContainer.aspx?pc=&lt;module GUID&gt;"): the
    /// page control that the request names by its module GUID, found among the page controls in the plug-in paths.
    /// </summary>
    public sealed class PluginPageControlHttpHandler : IHttpHandler
    {
        /// <summary>
        /// Creates the page control that the current request's query names (PluginPageControl.MODULE_GUID_PARAMETER);
        /// null where the request names none or no plug-in holds it.
        /// </summary>
        public static PluginPageControl CreatePluginPageControl()
        {
            string moduleGuid = HttpContext.Current == null ? null : HttpContext.Current.Request.QueryString[PluginPageControl.MODULE_GUID_PARAMETER];
            Guid moduleGUID;
            if (String.IsNullOrEmpty(moduleGuid) || !Guid.TryParse(moduleGuid, out moduleGUID))
            {
                return null;
            }
            foreach (AssemblyInspector.AssemblyInformation assemblyInformation in AssemblyInspector.PerformSearch(Configuration.PluginPaths, new[] { typeof(PluginPageControl) }, "*.dll", false))
            {
                foreach (String typeName in assemblyInformation.TypeNames)
                {
                    PluginPageControl pluginPageControl = AssemblyInspector.CreateInstance(typeName, assemblyInformation.Filename, new object[0]) as PluginPageControl;
                    if (pluginPageControl != null && pluginPageControl.ModuleGUID == moduleGUID)
                    {
                        return pluginPageControl;
                    }
                }
            }
            return null;
        }

        private readonly string _pluginPageContainerUrl;

        /// <summary>
        /// The handler of the plug-in page requests that an administration's handler factory serves
        /// ("Pluginv1PluginPageControlHandler"): it sends them to its page container, which shows the page control.
        /// </summary>
        public PluginPageControlHttpHandler(string pluginPageContainerUrl)
        {
            _pluginPageContainerUrl = pluginPageContainerUrl;
        }

        /// <summary>
        /// Redirects to the page container with the module GUID of the page control that the (encrypted or plain) query names.
        /// </summary>
        public void ProcessRequest(HttpContext context)
        {
            string moduleGuid = PellaLor.Common.Security.Cryptography.DecryptUrl(context.Request.QueryString)[PluginPageControl.MODULE_GUID_PARAMETER];
            if (String.IsNullOrEmpty(moduleGuid))
            {
                throw new HttpException(404, "No plug-in page is named in the request.");
            }
            context.Response.Redirect(_pluginPageContainerUrl + "?" + PluginPageControl.MODULE_GUID_PARAMETER + "=" + HttpUtility.UrlEncode(moduleGuid), false);
            context.ApplicationInstance.CompleteRequest();
        }

        public bool IsReusable
        {
            get { return true; }
        }
    }
}
