using System;
using System.Configuration;
using System.Web;

namespace PellaLor.Enterprise.Administration.HttpModules.Compress
{
    ///<summary>
    /// Compresses the responses that the console's managers produce (EnterpriseUrlRewrite), with the
    /// "deflate" scheme, for the browsers that accept it.
    ///</summary>
    public static class HttpModule
    {
        /// <summary>
        /// The name of the configuration section that <see cref="SectionHandler"/> reads; without the
        /// section, <see cref="Settings.Default"/> is used.
        /// </summary>
        private const string SECTIONNAME = "httpCompress";

        /// <summary>
        /// The context item that marks the compression as installed or turned off for the request
        /// (RequestHandlerContext.DisableCompression sets it).
        /// </summary>
        private const string ATTEMPTEDINSTALL = "httpcompress.attemptedinstall";

        /// <summary>
        /// Puts a <see cref="DeflateFilter"/> on the response, once, so the content is compressed
        /// when it is sent; the response stays as it is when its handler disabled compression, when
        /// the compression level is None, or when the browser does not accept "deflate".
        /// </summary>
        /// <param name="context">The context of the current request.</param>
        public static void CompressContent(HttpContext context)
        {
            if (context.Items.Contains(ATTEMPTEDINSTALL))
                return;
            context.Items[ATTEMPTEDINSTALL] = string.Empty;

            Settings settings = ConfigurationManager.GetSection(SECTIONNAME) as Settings ?? Settings.Default;
            if (settings.CompressionLevel == CompressionLevels.None)
                return;

            if (!AcceptsDeflate(context.Request.Headers["Accept-Encoding"]))
                return;

            HttpResponse response = context.Response;
            response.Filter = new DeflateFilter(response.Filter, settings.CompressionLevel);
        }

        /// <summary>
        /// Whether an Accept-Encoding header names "deflate" (or "*") without a quality of 0.
        /// </summary>
        private static bool AcceptsDeflate(string acceptEncoding)
        {
            if (string.IsNullOrEmpty(acceptEncoding))
                return false;

            foreach (string entry in acceptEncoding.Split(','))
            {
                string[] parts = entry.Split(';');
                string scheme = parts[0].Trim();
                if (!string.Equals(scheme, "deflate", StringComparison.OrdinalIgnoreCase) && scheme != "*")
                    continue;

                bool refused = false;
                for (int index = 1; index < parts.Length; index++)
                {
                    string parameter = parts[index].Trim();
                    double quality;
                    if (parameter.StartsWith("q=", StringComparison.OrdinalIgnoreCase) && double.TryParse(parameter.Substring(2), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out quality) && quality <= 0)
                        refused = true;
                }

                if (!refused)
                    return true;
            }

            return false;
        }
    }
}
