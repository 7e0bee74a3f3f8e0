using PellaLor.Common.Datatypes;
using PellaLor.Common.Net.Http;
using PellaLor.Common.Net.Rss;
using PellaLor.Common.Web;
using PellaLor.Enterprise.Administration.Controls;
using PellaLor.Enterprise.Administration.WebMethods;
using System.Web;

namespace PellaLor.Enterprise.Administration.Pages.Overview.LatestNews
{
  /// <summary>
  /// Web method for latest news
  /// </summary>
  internal sealed class EnterpriseLatestNewsWebMethodHandler : EnterpriseWebMethodRequestHandler
  {
    /// <summary>
    /// Seconds in browser cache. 60 seconds * 60 minutes * 12 hours
    /// </summary>
    private const int SECONDS_IN_CACHE = 43200;

    /// <summary>
    /// Method name
    /// </summary>
    private const string METHOD_GET_LATEST_NEWS = "latestnews";

    /// <summary>
    /// Anonymous endpoint returning the RSS items for the request language, cached by the browser
    /// for 12 hours.
    /// </summary>
    private static HttpErrorCodeEnum GetLatestNews(EnterpriseWebMethodContext handlerContext)
    {
      // The etag depends only on the method name, so every language and every user shares one
      // etag.
      var etag = new BaseRequestHandler<EnterpriseWebMethodContext>.EtagBuilder(METHOD_GET_LATEST_NEWS).ToString();

      // Checked before the cache lookup, so a revalidated request never reads the feed.
      if (handlerContext.UseBrowserCachedResource(etag, SECONDS_IN_CACHE))
        return HttpErrorCodeEnum.Not_Modified;
      
      // Get rss item list and description language
      IPair<IRssItemList, string> cache = EnterpriseCacheManager.GetLatestNews(true, handlerContext.LanguageID);

      // When no feed is cached, No_Content is returned and no caching headers are set.
      if (cache != null)
      {
        // Set caching properties
        handlerContext.SetBrowserCachingProperties(etag, SECONDS_IN_CACHE, HttpCacheability.Public);
        // Only the item list is sent; the description language in Second is not used here.
        return JSONHelper.OutputJSON(handlerContext, cache.First);
      }
      return HttpErrorCodeEnum.No_Content;
    }

    internal EnterpriseLatestNewsWebMethodHandler()
    {
    }

    /// <summary>
    /// Gets a value indicating what method names that are supported by this handler
    /// </summary>
    /// <value>The supported web method names.</value>
    public override string[] SupportedWebMethodNames
    {
      get { return new[] { METHOD_GET_LATEST_NEWS }; }
    }

    /// <summary>
    /// Gets a value if the handler requires an authenticated user
    /// </summary>
    public override bool RequiresAuthentication
    {
      get { return false; }
    }

    /// <summary>
    /// Turned off because this method sets its own etag and cache headers.
    /// </summary>
    protected override bool SupportsCaching
    {
      get { return false;}
    }

    /// <summary>
    /// Process the request
    /// </summary>
    /// <param name="handlerContext">Context</param>
    /// <returns>
    /// An valid http error code enumeration value
    /// </returns>
    protected override HttpErrorCodeEnum ProcessRequestCallback(EnterpriseWebMethodContext handlerContext)
    {
      switch (handlerContext.ContextName)
      {
        case METHOD_GET_LATEST_NEWS:
          return GetLatestNews(handlerContext);
      }
      return HttpErrorCodeEnum.Not_Found;
    }
  }
}
