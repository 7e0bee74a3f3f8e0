/*
 * Serves the video guide list from the cached installation details as JSON for the single method
 * videoguides, without authentication. Unlike the other handlers here it enables caching, and
 * GetBrowserCacheValues marks responses publicly cacheable for 7200 seconds.
 */
using System.Web;

using PellaLor.Common.Net.Http;
using PellaLor.Common.Web;
using PellaLor.Enterprise.Administration.Controls;

namespace PellaLor.Enterprise.Administration.WebMethods.VideoGuides
{
    internal sealed class EnterpriseVideoGuidesWebMethodHandler : EnterpriseWebMethodRequestHandler
    {
        #region constants
        private const string METHOD_GET_VIDEOGUIDES = "videoguides";

        private const int BROWSER_CACHE_TIME_SECONDS = 7200;
        #endregion

        #region methods

        #region override

        public override string[] SupportedWebMethodNames { get { return new string[] {   METHOD_GET_VIDEOGUIDES}; } }

        public override bool RequiresAuthentication { get { return false; } }

        protected override bool SupportsCaching { get { return true; } }
        #endregion override

        #region helper methods

        /// <summary>
        /// Reads installation details through the cache manager and writes their VideoGuideList as
        /// the JSON body.
        /// </summary>
        private static HttpErrorCodeEnum GetVideoGuides(EnterpriseWebMethodContext handlerContext)
        {
            var installationDetails = EnterpriseCacheManager.GetInstallationDetails(true);

            return JSONHelper.OutputJSON(handlerContext, installationDetails.VideoGuideList);
        }
        #endregion helper methods

        #region override
        /// <summary>
        /// Public cacheability lets shared caches as well as the browser keep the response.
        /// </summary>
        protected override void GetBrowserCacheValues(EnterpriseWebMethodContext handlerContext, out string etag, out int secondsInCache, out HttpCacheability cacheability)
        {
            cacheability = HttpCacheability.Public;

            // 2 hours
            secondsInCache = BROWSER_CACHE_TIME_SECONDS;

            // Built from an EtagBuilder to which nothing is added here.
            etag = new EtagBuilder().ToString();
        }

        /// <summary>
        /// Any name other than videoguides gets Not_Found.
        /// </summary>
        protected override HttpErrorCodeEnum ProcessRequestCallback(EnterpriseWebMethodContext handlerContext)
        {
            switch (handlerContext.ContextName)
            {
                case METHOD_GET_VIDEOGUIDES: return GetVideoGuides(handlerContext);
            }

            return HttpErrorCodeEnum.Not_Found;
        }
        #endregion override

        #endregion methods
    }
}
