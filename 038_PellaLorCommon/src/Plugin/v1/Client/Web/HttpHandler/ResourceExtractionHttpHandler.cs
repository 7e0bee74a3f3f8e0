using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Web;
using PellaLor.Common.Net.Http;
using PellaLor.Common.Web.Controls;

namespace PellaLor.Common.Plugin.v1.Client.Web.HttpHandler
{
    /// <summary>
    /// Streams a resource embedded in an assembly (scripts, style sheets, images of the web controls) through
    /// the PellaLor.axd handler factory; the URL names the resource, its content type and the assembly.
    /// </summary>
    public class ResourceExtractionHttpHandler : IHttpHandler
    {
        /// <summary>
        /// Browsers keep a resource a day; the tag holds the product version, so a new build is fetched again.
        /// </summary>
        private const int CACHE_EXPIRATION_SECONDS = 86400;

        private const string RESOURCE_PARAMETER = "r";
        private const string CONTENT_TYPE_PARAMETER = "ct";
        private const string ASSEMBLY_PARAMETER = "a";

        /// <summary>
        /// Returns the URL under which the handler streams the given embedded resource of the assembly.
        /// </summary>
        /// <param name="resourceName">The full manifest name of the resource.</param>
        /// <param name="contentType">The MIME type the response carries.</param>
        /// <param name="resourceAssembly">The assembly that embeds the resource.</param>
        public static string BuildResourceUrl(string resourceName, string contentType, Assembly resourceAssembly)
        {
            if (String.IsNullOrEmpty(resourceName))
                throw new ArgumentNullException("resourceName");
            if (resourceAssembly == null)
                throw new ArgumentNullException("resourceAssembly");

            return DynamicHttpHandlerFactory.BuildHandlerUrl(typeof(ResourceExtractionHttpHandler))
                + "&" + RESOURCE_PARAMETER + "=" + HttpUtility.UrlEncode(resourceName)
                + "&" + CONTENT_TYPE_PARAMETER + "=" + HttpUtility.UrlEncode(contentType ?? "application/octet-stream")
                + "&" + ASSEMBLY_PARAMETER + "=" + HttpUtility.UrlEncode(resourceAssembly.GetName().Name);
        }

        /// <summary>
        /// Returns the URL under which the handler streams the given embedded resource of the assembly that
        /// holds the owner (a plug-in's administration control or its grid's template, and their images).
        /// </summary>
        public static string BuildResourceUrl(object owner, string resourceName, string contentType)
        {
            return BuildResourceUrl(resourceName, contentType, owner.GetType().Assembly);
        }

        /// <inherit />
        public bool IsReusable
        {
            get { return true; }
        }

        /// <summary>
        /// Writes the resource; only assemblies already loaded into the application are searched, and a
        /// resource or assembly that is not there gives 404.
        /// </summary>
        public void ProcessRequest(HttpContext context)
        {
            string resourceName = context.Request.QueryString[RESOURCE_PARAMETER];
            string contentType = context.Request.QueryString[CONTENT_TYPE_PARAMETER];
            string assemblyName = context.Request.QueryString[ASSEMBLY_PARAMETER];

            Assembly assembly = FindLoadedAssembly(assemblyName);
            if (assembly == null || String.IsNullOrEmpty(resourceName))
            {
                context.Response.StatusCode = 404;
                return;
            }

            string etag = ASPNetHelper.GenerateEtag(assembly.GetName().Name, resourceName);
            if (HttpStrategy.UseBrowserCachedResource(context.Request, etag, CACHE_EXPIRATION_SECONDS))
            {
                context.Response.StatusCode = 304;
                return;
            }

            using (Stream stream = assembly.GetManifestResourceStream(resourceName))
            {
                if (stream == null)
                {
                    context.Response.StatusCode = 404;
                    return;
                }

                context.Response.ContentType = String.IsNullOrEmpty(contentType) ? "application/octet-stream" : contentType;
                context.Response.Cache.SetCacheability(HttpCacheability.Public);
                context.Response.Cache.SetETag(etag);
                context.Response.Cache.SetExpires(DateTime.Now.AddSeconds(CACHE_EXPIRATION_SECONDS));
                context.Response.AppendHeader("Content-Length", stream.Length.ToString(CultureInfo.InvariantCulture));

                byte[] buffer = new byte[8192];
                int read;
                while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                    context.Response.OutputStream.Write(buffer, 0, read);
            }
        }

        private static Assembly FindLoadedAssembly(string assemblyName)
        {
            if (String.IsNullOrEmpty(assemblyName))
                return null;

            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (String.Equals(assembly.GetName().Name, assemblyName, StringComparison.OrdinalIgnoreCase))
                    return assembly;
            }
            return null;
        }
    }
}
