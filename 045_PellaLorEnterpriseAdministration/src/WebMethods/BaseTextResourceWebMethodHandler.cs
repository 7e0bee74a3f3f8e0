/*
 * Serves translated text sections to browsers as JSON under the i18 web method without requiring
 * authentication. Derived handlers fill a dictionary through InitializeTextResourceMap, which the
 * base constructor calls once per handler instance. Each request then looks up an array by the ts
 * request value and the language, and writes it out with a month-long browser cache and an ETag
 * built from the same key.
 */
namespace PellaLor.Enterprise.Administration.WebMethods
{
    #region Namespace using directives

    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Text;
    using System.Web;
    using PellaLor.Common.Net.Http;
    using PellaLor.Common.Web;

    #endregion


    public abstract class BaseTextResourceWebMethodHandler : EnterpriseWebMethodRequestHandler
    {
        private const int BROWSER_CACHE_TIME_SECONDS = (60 * 60 * 24 * 30); //month

        private readonly Dictionary<string, string[]> _textResourceMap;

        protected BaseTextResourceWebMethodHandler()
            : base()
        {
            _textResourceMap = new Dictionary<string, string[]>();
            // The virtual call runs before any derived constructor body, so an override cannot
            // depend on fields set there.
            InitializeTextResourceMap(_textResourceMap);
        }

        public override string[] SupportedWebMethodNames
        {
            get
            {
                return new string[]
                {
                    "i18"
                };
            }
        }

        protected virtual void InitializeTextResourceMap(Dictionary<string, string[]> textResourceMap)
        {
        }

        protected static string BuildKey(int languageID, string sectionName)
        {
            // Invariant culture keeps the number's digits independent of the server culture. For
            // example, language 3 and section Login give 3$Login.
            return languageID.ToString(CultureInfo.InvariantCulture) + "$" + sectionName;
        }

        public override bool RequiresAuthentication
        {
            get
            {
                return false;
            }
        }

        protected override bool SupportsCaching
        {
            get 
            {
                return true;
            }
        }

        private static string GetTextSectionNameKey(EnterpriseWebMethodContext handlerContext)
        {
            // A ts of Login with language 3 gives Login_3, and a request without ts gives
            // _UKNOWN__3.
            return handlerContext.GetRequestValue("ts", "_UKNOWN_") + "_" + handlerContext.LanguageID.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Get the cache values to use when sending the response back to the client.
        /// </summary>
        /// <param name="etag">the etag for "browser caching", by which browsers may cache the result and ask for an update using an "if-none-match: ..." computation</param>
        /// <param name="secondsInCache">The amount of seconds before the results ought to be re-fetched again.</param>
        protected override void GetBrowserCacheValues(EnterpriseWebMethodContext handlerContext, out string etag, out int secondsInCache)
        {
            string textSectionNameKey = GetTextSectionNameKey(handlerContext);
            // The appended 1 and the version text are constant, so the tag changes only with the
            // ts value or the language. Encoding.ASCII first turns any non-ASCII character into a
            // question mark.
            etag = Convert.ToBase64String(Encoding.ASCII.GetBytes(textSectionNameKey + 1 + "5.0.7.6"));
            secondsInCache = BROWSER_CACHE_TIME_SECONDS;
        }

        protected override HttpErrorCodeEnum ProcessRequestCallback(EnterpriseWebMethodContext handlerContext)
        {
            string textSectionNameKey = GetTextSectionNameKey(handlerContext);
            string[] text;
            if (_textResourceMap.TryGetValue(textSectionNameKey, out text))
            {
                ToJSON(handlerContext.Response, text);
                return HttpErrorCodeEnum.OK;
            }
            // A key with no map entry is reported as Internal_Server_Error, not Not_Found.
            return HttpErrorCodeEnum.Internal_Server_Error;
        }

        private static void ToJSON(HttpResponse response, string[] text)
        {
            int len = text.Length;
            StringBuilder builder = new StringBuilder(len * 128);
            builder.Append("{\"text\":[");
            for (int i = 0; i != len; i++)
            {
                if (i != 0)
                {
                    builder.Append(",");
                }
                // Each string is copied between quotes as it is. For example, Login and Password
                // produce {"text":["Login","Password"]}, and an empty array produces {"text":[]}.
                builder.Append("\"").Append(text[i]).Append("\"");
            }
            builder.Append("]}");
            response.BinaryWrite(Encoding.UTF8.GetBytes(builder.ToString()));
        }
    }
}
