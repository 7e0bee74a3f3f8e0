using System;
using System.Web;

namespace PellaLor.Common.Web.Controls
{
  /// <summary>Load an image data inserted in <see cref="ExTinyMCE"/> control.</summary>
  public sealed class ExTinyMCEImageStreamerHttpHandler : IHttpHandler
  {
    /// <summary>Name of the handler used in the Url.</summary>
    public const string HANDLER_NAME = "ExTinyMCEImage";

    /// <summary>
    /// Also sets the editor's cache lifetime, which adds 10 seconds to it.
    /// </summary>
    internal const int DEFAULT_CACHE_EXPIRATION_SECONDS = 1200;

    #region IHttpHandler Members

    /// <summary>Returns true for True-Statement.</summary>
    public bool IsReusable
    {
      get { return (true); }
    }

    /// <summary>
    /// Streams a cached image identified by the "id" query parameter.
    /// Checks Etag headers if recieved. The Etag is generated from the image id.
    /// </summary>
    /// <param name="context">HttpContext in witch the Request and Response is stored.</param>
    public void ProcessRequest(HttpContext context)
    {
      string idString = context.Request.QueryString["id"];
      // The ETag depends only on the id; a new upload always gets a new GUID, so the cached bytes
      // for an id do not change.
      string strETag = ASPNetHelper.GenerateEtag(false, new string[] { idString });

      if (PellaLor.Common.Net.Http.HttpStrategy.UseBrowserCachedResource(context.Request, strETag, DEFAULT_CACHE_EXPIRATION_SECONDS))
      {
        // Ends the response with no body when the browser's copy still matches.
        context.Response.StatusCode = 304;
        return;
      }
      
      context.Response.StatusCode = 200;

      context.Response.Cache.SetExpires(DateTime.Now.AddSeconds(DEFAULT_CACHE_EXPIRATION_SECONDS));
      context.Response.Cache.SetCacheability(HttpCacheability.Public);
      context.Response.Cache.SetLastModified(DateTime.Now);
      context.Response.Cache.SetETag(strETag);

      // pair is null if the id is missing or its cache entry has expired; a not-found response is returned then.
      PellaLor.Common.Datatypes.Pair<byte[], string> pair = PellaLor.Common.Plugin.v1.Client.Web.Controls.PluginCacheManager.GetFromCache(idString) as PellaLor.Common.Datatypes.Pair<byte[], string>;
      if (pair == null)
      {
        context.Response.Cache.SetCacheability(HttpCacheability.NoCache);
        context.Response.StatusCode = 404;
        return;
      }

      context.Response.ContentType = pair.Second;

      context.Response.BinaryWrite(pair.First);

      // Skips the rest of the pipeline once the image has been written.
      context.ApplicationInstance.CompleteRequest();
    }

    #endregion
  }
}
