using System;
using System.Web;
using System.Web.Caching;

namespace PellaLor.Common.Plugin.v1.Client.Web.Controls
{
    /// <summary>
    /// The web cache that the administration sites and the plug-ins' web parts share (uploaded files between
    /// the upload and its use, cached lists of the service): entries of the ASP.NET application cache that
    /// expire at the given time.
    /// </summary>
    public static class PluginCacheManager
    {
        /// <summary>
        /// Keeps data until the given time; an entry of the same key is replaced.
        /// </summary>
        /// <param name="cacheKey">The key of the entry.</param>
        /// <param name="data">The data to keep.</param>
        /// <param name="timeout">The time the entry expires.</param>
        public static void AddToCache(string cacheKey, object data, DateTime timeout)
        {
            HttpRuntime.Cache.Insert(cacheKey, data, null, timeout, Cache.NoSlidingExpiration);
        }

        /// <summary>
        /// Gets the data of a key, or null when there is none or it expired.
        /// </summary>
        /// <param name="cacheKey">The key of the entry.</param>
        public static object GetFromCache(string cacheKey)
        {
            return HttpRuntime.Cache.Get(cacheKey);
        }

        /// <summary>
        /// Removes the entry of a key.
        /// </summary>
        /// <param name="cacheKey">The key of the entry.</param>
        public static void ClearCacheKey(string cacheKey)
        {
            HttpRuntime.Cache.Remove(cacheKey);
        }
    }
}
