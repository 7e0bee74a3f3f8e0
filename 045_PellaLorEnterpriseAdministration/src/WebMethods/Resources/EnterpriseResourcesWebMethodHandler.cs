using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using PellaLor.Common;
using PellaLor.Common.Net.Http;
using PellaLor.Common.Resources;
using PellaLor.Common.Web;

namespace PellaLor.Enterprise.Administration.WebMethods.Resources
{
    /// <summary>Web method handler that opens a stream to a resource.</summary>
    internal sealed class EnterpriseResourcesWebMethodHandler : EnterpriseWebMethodRequestHandler
    {
        #region Enum: PolyFillEnum

        /// <summary>
        /// Bit values; the client asks for several polyfills by adding them together. For example,
        /// methods=24 requests IndexOf and JSON.
        /// </summary>
        [Flags]
        private enum PolyFillEnum
        {
            Unknown    =  0,
            None       =  1,
            Base64     =  2,
            StringTrim =  4,
            IndexOf    =  8,
            JSON       = 16,
            SetProperty = 32
        }

        #endregion Enum: PolyFillEnum

        /// <summary>
        /// This value is passed to the base class as the cache time for every method except font;
        /// what a negative time means is up to that base.
        /// </summary>
        private const int BROWSER_CACHE_TIME_SECONDS        = Int32.MinValue;
        /// <summary>
        /// 60*60*24*365 = 31,536,000 seconds, one year, for font files.
        /// </summary>
        private const int FONT_BROWSER_CACHE_TIME_SECONDS   = 60 * 60 * 24 * 365;

        private const string METHOD_CSS                     = "css";
        private const string METHOD_JS                      = "js";
        private const string METHOD_POLYFILL                = "polyfill";
        private const string METHOD_FONT                    = "font";
        private const string METHOD_FONTICONS               = "fonticons";

        /// <summary>Gets the web methods that this request handler supports.</summary>
        public override string[] SupportedWebMethodNames
        {
            get
            {
                return new string[]
                    {
                        METHOD_CSS,
                        METHOD_JS,
                        METHOD_POLYFILL,
                        METHOD_FONT,
                        METHOD_FONTICONS
                    };
            }
        }


        /// <summary>Determined whether a browser is a legacy browser.</summary>
        /// <param name="handlerContext">The handler context.</param>
        /// <param name="majorVersion">The major version of the legacy version, otherwise int.MaxValue.</param>
        /// <returns>True if it is indeed a legacy browser.</returns>
        private static bool IsLegacyBrowser(EnterpriseWebMethodContext handlerContext, out int majorVersion)
        {
            string userAgent = handlerContext.Request.Headers["User-Agent"] ?? String.Empty;
            // Only an "MSIE x.y" token counts, and the version must contain a dot, so a string
            // like "MSIE 8" without a dot is not treated as legacy.
            Match match = Regex.Match(userAgent, @"MSIE ([0-9.]+)", RegexOptions.Compiled);
            if (match.Success)
            {
                string version = match.Groups[1].Value;
                int i = version.IndexOf(".", StringComparison.InvariantCulture);
                if (i != -1 && Int32.TryParse(version.Substring(0, i), out majorVersion))
                {
                    if (majorVersion < 9)
                    {
                        // An MSIE version below 9 with Trident 5 or higher is not legacy, which
                        // lets IE9 in a lower compatibility mode get the current resources.
                        // Without a Trident token it is legacy.
                        match = Regex.Match(userAgent, @"Trident/([0-9.]+)", RegexOptions.Compiled);
                        if (match.Success)
                        {
                            version = match.Groups[1].Value;
                            i = version.IndexOf(".", StringComparison.InvariantCulture);
                            int tridentVersion;
                            if (i != -1 && Int32.TryParse(version.Substring(0, i), out tridentVersion))
                            {
                                // When this returns false, majorVersion holds the parsed MSIE
                                // version, not int.MaxValue.
                                return tridentVersion < 5;
                            }
                        }
                        else
                        {
                            return true;
                        }
                    }
                }
            }

            // In every non-legacy case majorVersion is int.MaxValue, which the "> 8" check in the
            // css method relies on.
            majorVersion = Int32.MaxValue;
            return false;
        }

        /// <summary>Processes a HTTP request.</summary>
        /// <param name="handlerContext">Object for accessing this webmethod handler context.</param>
        /// <returns>The response code to return.</returns>
        protected override HttpErrorCodeEnum ProcessRequestCallback(EnterpriseWebMethodContext handlerContext)
        {
            switch (handlerContext.ContextName)
            {
                case METHOD_CSS:
                    handlerContext.ContentType = "text/css";
                    int majorVersion;
                    // Legacy CSS is served only for MSIE 8 and below, and the IE7 sheet is added
                    // only below 8.
                    if (!IsLegacyBrowser(handlerContext, out majorVersion) || majorVersion > 8)
                    {
                        // Supports latest CSS
                        return StreamResource(handlerContext, Path.Combine(CssPath, "site.latest.css"));
                    }
                    else
                    {
                        // Supports legacy CSS
                        StringBuilder css = new StringBuilder();
                        
                        css.Append(File.ReadAllText(Path.Combine(CssPath, "site.legacy.css")));
                        if (majorVersion < 8)
                        {
                            css.Append(File.ReadAllText(Path.Combine(CommonWebResourcesScriptPath, @"css\site_bootstrap_ie7.css")));
                        }

                        // The legacy CSS files are joined in memory and written out rather than
                        // streamed from one file.
                        handlerContext.Response.Write(css.ToString());
                        return HttpErrorCodeEnum.OK;
                    }

                case METHOD_JS:
                    handlerContext.ContentType = "text/javascript";
                    int browserMajorVersion;
                    // This checks only whether the browser is legacy, not which version, so every
                    // legacy MSIE gets the same script.
                    return StreamResource(handlerContext, Path.Combine(JavaScriptPath, IsLegacyBrowser(handlerContext, out browserMajorVersion) ? "site.legacy.js": "site.latest.js"));

                case METHOD_POLYFILL:
                    handlerContext.ContentType = "text/javascript";
                    return BuildPolyfills(handlerContext);

                case METHOD_FONT:
                    FontTypeEnum fontType;
                    FontContentTypeEnum fontContentType;
                    GetFontRequestValues(handlerContext, out fontType, out fontContentType);
                    handlerContext.ContentType = HttpContentTypes.GetFontContentType(fontContentType);
                    // The font type and content type come straight from the query values t and c
                    // and are not checked here.
                    return StreamResource(handlerContext, Configuration.GetFontPath(fontType, fontContentType));

                case METHOD_FONTICONS:
                    FontTypeEnum solutionIconsFontType;
                    FontContentTypeEnum solutionIconsFontContentType;
                    GetFontRequestValues(handlerContext, out solutionIconsFontType, out solutionIconsFontContentType);
                    handlerContext.ContentType = HttpContentTypes.GetFontContentType(solutionIconsFontContentType);
                    return StreamResource(handlerContext, Path.Combine(Configuration.SolutionFontIconResourcesPath,
                                                                       "siteicons" + ResourcePathDefinitions.GetFontFileExtension(solutionIconsFontContentType)));
            }

            return HttpErrorCodeEnum.Not_Found;
        }

        /// <summary>Gets font arguments from the request.</summary>
        /// <param name="handlerContext">The handler context.</param>
        /// <param name="fontType">The font type.</param>
        /// <param name="fontContentType">The content type of the font file.</param>
        private static void GetFontRequestValues(EnterpriseWebMethodContext handlerContext, out FontTypeEnum fontType, out FontContentTypeEnum fontContentType)
        {
            // When the value is missing, the font type becomes Unknown and the content type
            // becomes Eot.
            fontType        = (FontTypeEnum)        handlerContext.GetRequestValue("t", (int) FontTypeEnum.Unknown);
            fontContentType = (FontContentTypeEnum) handlerContext.GetRequestValue("c", (int) FontContentTypeEnum.Eot);
        }

        /// <summary>Gets arguments from the request.</summary>
        /// <param name="handlerContext">The handle context.</param>
        /// <param name="polyFillValue">The polyfill value.</param>
        /// <param name="ieVersion">The IE version.</param>
        private static void GetRequestValues(EnterpriseWebMethodContext handlerContext, out PolyFillEnum polyFillValue, out int ieVersion)
        {
            // When methods is missing it becomes Unknown (0), and ieVersion becomes int.MaxValue,
            // so no polyfill is added and an empty script is returned.
            polyFillValue = (PolyFillEnum) handlerContext.GetRequestValue("methods", (int) PolyFillEnum.Unknown);
            ieVersion     = handlerContext.GetRequestValue("ieVersion", Int32.MaxValue);
        }

        /// <summary>Gets the path to common web resource scripts.</summary>
        private static string CommonWebResourcesScriptPath
        {
            get { return Path.Combine(Configuration.ResourcesPath, @"..\..\common\web\scripts"); }
        }

        /// <summary>Gets the path to polyfills script files on disk.</summary>
        private static string PolyfillsScriptPath
        {
            get { return Path.Combine(CommonWebResourcesScriptPath, @"javascript\polyfills"); }
        }

        /// <summary>Gets the path to the java script directory.</summary>
        private static string JavaScriptPath
        {
            get { return Path.Combine(Configuration.ResourcesPath, @"web\scripts\javascript"); }
        }

        /// <summary>Gets the path to the CSS directory.</summary>
        private static string CssPath
        {
            get { return Path.Combine(Configuration.ResourcesPath, @"web\scripts\css"); }
        }

        /// <summary>Builds and returns appropriate polyfills.</summary>
        /// <param name="handlerContext">Handler context.</param>
        /// <returns>The HTTP return code.</returns>
        private static HttpErrorCodeEnum BuildPolyfills(EnterpriseWebMethodContext handlerContext)
        {
            PolyFillEnum polyFillValue;
            int ieVersion;
            GetRequestValues(handlerContext, out polyFillValue, out ieVersion);

            string path = PolyfillsScriptPath;
            StringBuilder sb = new StringBuilder();

            // Conditional Comment Code cannot be conditionally included and as such, it we should just include if it is IE6,7,8
            // Other browsers would simply ignore this code.
            if (ieVersion >= 6 && ieVersion <= 8)
            {
                sb.Append(File.ReadAllText(Path.Combine(path, "respond.js")));
                sb.Append(File.ReadAllText(Path.Combine(path, "html5shiv.js")));
            }
            // The files are added in this fixed order, whatever order the bits were set in.
            if ((polyFillValue & PolyFillEnum.StringTrim) == PolyFillEnum.StringTrim)
            {
                sb.Append(File.ReadAllText(Path.Combine(path, "stringtrim.js")));
            }
            if ((polyFillValue & PolyFillEnum.IndexOf) == PolyFillEnum.IndexOf)
            {
                sb.Append(File.ReadAllText(Path.Combine(path, "indexof.js")));
            }
            if ((polyFillValue & PolyFillEnum.Base64) == PolyFillEnum.Base64)
            {
                sb.Append(File.ReadAllText(Path.Combine(path, "base64.js")));
            }
            if ((polyFillValue & PolyFillEnum.JSON) == PolyFillEnum.JSON)
            {
                sb.Append(File.ReadAllText(Path.Combine(path, "json2.js")));
            }
            if ((polyFillValue & PolyFillEnum.SetProperty) == PolyFillEnum.SetProperty)
            {
                sb.Append(File.ReadAllText(Path.Combine(path, "setproperty.js")));
            }

            handlerContext.Response.Write(sb.ToString());
            return HttpErrorCodeEnum.OK;
        }

        /// <summary>Streams a resource to the client.</summary>
        /// <param name="handlerContext">Handler context.</param>
        /// <param name="path">Path where the resource are located on the file system.</param>
        /// <returns>The HTTP return code.</returns>
        private static HttpErrorCodeEnum StreamResource(EnterpriseWebMethodContext handlerContext, string path)
        {
            handlerContext.Response.WriteFile(path);
            return HttpErrorCodeEnum.OK;
        }

        /// <summary>Gets a value indicating whether this web methods requires the user to be authenticated.</summary>
        public override bool RequiresAuthentication
        {
            // These resources are served without signing in, so the login page can load them.
            get { return false; }
        }

        /// <summary>Gets a value indicating whether this handler support mechanisms for caching results in the client browser.</summary>
        protected override bool SupportsCaching
        {
            get { return true; }
        }

        /// <summary>Gets browser cache values (the ETag and number of seconds to keep the resource cached in the client browser).</summary>
        /// <param name="handlerContext">The request context.</param>
        /// <param name="etag">Data unique for each resource. An implementation should based the ETag on content-language, credentials of the users and member visibility of the resource.</param>
        /// <param name="secondsInCache">Number of seconds to keep in the web browser cache.</param>
        /// <param name="cacheability">Specifies how the resource is cached by proxies.</param>
        protected override void GetBrowserCacheValues(EnterpriseWebMethodContext handlerContext, out string etag, out int secondsInCache, out HttpCacheability cacheability)
        {
            // Public lets proxies as well as browsers cache the responses.
            cacheability = HttpCacheability.Public;
            switch (handlerContext.ContextName)
            {
                case METHOD_FONT:
                    FontTypeEnum fontType;
                    FontContentTypeEnum fontContentType;
                    GetFontRequestValues(handlerContext, out fontType, out fontContentType);
                    // The font ETag uses only the font type and content type, and the fonticons
                    // method reaches the default branch, not this one.
                    etag = new EtagBuilder((int) fontType).Append((int) fontContentType).ToString();
                    secondsInCache = FONT_BROWSER_CACHE_TIME_SECONDS;
                    break;

                default:
                    PolyFillEnum polyFillValue;
                    int ieVersion;
                    GetRequestValues(handlerContext, out polyFillValue, out ieVersion);
                    // The ETag covers the method name, the polyfill bits, ieVersion and the legacy
                    // browser version that the css and js output depends on.
                    int majorVersion;
                    int browserVersion = IsLegacyBrowser(handlerContext, out majorVersion) ? majorVersion : Int32.MaxValue;
                    etag = new EtagBuilder((int)polyFillValue).Append(handlerContext.ContextName).Append(ieVersion).Append(browserVersion).ToString();
                    if (handlerContext.ContextName == METHOD_CSS || handlerContext.ContextName == METHOD_JS)
                    {
                        // The output varies by User-Agent, so shared proxies must not cache it.
                        cacheability = HttpCacheability.Private;
                    }
                    secondsInCache = BROWSER_CACHE_TIME_SECONDS;
                    break;
            }
        }
    }
}
