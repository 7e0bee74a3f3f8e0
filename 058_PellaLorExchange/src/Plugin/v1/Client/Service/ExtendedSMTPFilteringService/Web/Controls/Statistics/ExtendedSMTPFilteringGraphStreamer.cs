using System;
using System.Web;
using System.Web.Caching;

using PellaLor.Common.Net.Http;
using PellaLor.Exchange.Plugin.v1.Client.Service.ExtendedSMTPFilteringService.Data;

namespace PellaLor.Exchange.Plugin.v1.Client.Service.
    ExtendedSMTPFilteringService.Web.Controls.Statistics
{
	/// <summary>
	/// Serves the extended SMTP filtering statistics graph that a graph context's URL names
	/// (ExtendedSMTPFilteringGraphContext.BuildGraphUrl): the statistics the administration control put
	/// into the cache under the context's cache id, drawn by ExtendedSMTPFilteringGraphBitmap.
	/// </summary>
	public sealed class ExtendedSMTPFilteringGraphStreamer : IHttpHandler
	{
		/// <summary>
		/// Cache expiration in seconds, of the statistics and of the image in the browser.
		/// </summary>
		private const int DEFAULT_CACHE_EXPIRATION_SECONDS = 300;

		/// <summary>
		/// Fetches the statistics of a context when the cache holds none.
		/// </summary>
		internal delegate ExtendedSMTPFilteringServiceStatisticList GetStatisticsDelegate(ExtendedSMTPFilteringGraphContext graphContext);

		/// <summary>
		/// The statistics cached under the context's cache id; on a miss they are fetched through
		/// getStatistics and cached.
		/// </summary>
		internal static ExtendedSMTPFilteringServiceStatisticList GetStatisticsFromCache(ExtendedSMTPFilteringGraphContext graphContext, GetStatisticsDelegate getStatistics)
		{
			ExtendedSMTPFilteringServiceStatisticList stats = HttpRuntime.Cache[graphContext.CacheID] as ExtendedSMTPFilteringServiceStatisticList;
			if (stats == null)
			{
				stats = getStatistics(graphContext);
				if (stats != null)
				{
					AddStatisticsToCache(graphContext, stats);
				}
			}
			return stats;
		}

		/// <summary>
		/// Puts the statistics into the cache under the context's cache id.
		/// </summary>
		internal static void AddStatisticsToCache(ExtendedSMTPFilteringGraphContext graphContext, ExtendedSMTPFilteringServiceStatisticList stats)
		{
			HttpRuntime.Cache.Insert(graphContext.CacheID, stats, null, DateTime.Now.AddSeconds(DEFAULT_CACHE_EXPIRATION_SECONDS), Cache.NoSlidingExpiration);
		}

		public void ProcessRequest(HttpContext context)
		{
			ExtendedSMTPFilteringGraphContext graphContext = ExtendedSMTPFilteringGraphContext.Create(context);
			string eTag = graphContext.ETag;

			if (HttpStrategy.UseBrowserCachedResource(context.Request, eTag, DEFAULT_CACHE_EXPIRATION_SECONDS))
			{
				context.Response.StatusCode = 304;  // Not modified
			}
			else
			{
				// Only the statistics the administration cached are drawn: on a miss the response has no image
				ExtendedSMTPFilteringServiceStatisticList stats = HttpRuntime.Cache[graphContext.CacheID] as ExtendedSMTPFilteringServiceStatisticList;
				if (stats != null)
				{
					context.Response.Cache.SetExpires(DateTime.Now.AddSeconds(DEFAULT_CACHE_EXPIRATION_SECONDS));
					context.Response.Cache.SetCacheability(HttpCacheability.Public);
					context.Response.Cache.SetValidUntilExpires(true);
					context.Response.Cache.SetETag(eTag);
					context.Response.ContentType = ExtendedSMTPFilteringGraphBitmap.ImageContentType;
					ExtendedSMTPFilteringGraphBitmap.CreateGraph(stats, graphContext, context.Response.OutputStream);
				}
				else
				{
					context.Response.StatusCode = 404;
				}
			}

			context.ApplicationInstance.CompleteRequest();
		}

		public bool IsReusable
		{
			get { return true; }
		}
	}
}
