/*
 * Streams a statistics graph as a JPEG for a period given as UTC file times, optionally for one
 * user, and for a user group. ProcessRequest parses the query, resolves the language, builds an
 * ETag from the period, user, language and group, and returns 304 when the browser copy can be
 * reused. Otherwise it sets five-minute public caching, and CreateGraph records a cached
 * last-modified time and draws the graph under a type-wide lock. Any exception writes the message
 * and stack trace into the response body.
 */
using System;
using System.Web;
using System.Web.Caching;
using System.Drawing;
using System.Resources;

using PellaLor.Enterprise.Data;
using PellaLor.Enterprise.Web.Text;
using PellaLor.Enterprise.Web.Controls;
using PellaLor.Enterprise.Web.Controls.Statistics;
using PellaLor.Enterprise.Administration.Controls.Statistics;

namespace PellaLor.Enterprise.Administration.Controls
{
	/// <summary>
	/// Summary description for GraphImageStreamer.
	/// </summary>
	public class GraphImageStreamer : IHttpHandler
	{
		#region IHttpHandler Members
		/// <summary>
		/// Set on every request. Because IsReusable is true, one shared instance has this value
		/// overwritten by each request in turn.
		/// </summary>
		private int _langID = TextResourceBase.DEFAULT_LANGUAGE; 
		private const string TEXT_SECTION = "Graph";
		private const bool CACHE_GRAPH_IMAGE = true;

		public void ProcessRequest(HttpContext context)
		{
			try
			{
				// pStart and pEnd are 64-bit file times. A missing value converts to 0.
				DateTime start = DataFunctions.FromFileTimeUtc(System.Convert.ToInt64(context.Request.QueryString["pStart"]));
				DateTime end = DataFunctions.FromFileTimeUtc(System.Convert.ToInt64(context.Request.QueryString["pEnd"]));
				string uid = context.Request.QueryString["UID"];
				string id = context.Request.QueryString["id"];
				string title = context.Request.QueryString["title"];
				string userGroupID = context.Request.QueryString["usergroupid"];
				// A missing group becomes -1, and that value is passed on to the language lookup
				// and the statistics calls.
				if(userGroupID == null) userGroupID = "-1";
				_langID = DataFunctions.GetCurrentLanguage(context, Convert.ToInt32(userGroupID));

                // Example: with no uid, language 1 and group -1, the tag is
                // GRAPH<start>:<end>:LNG1UGP-1 in quotes.
                string etag = string.Format("\"GRAPH{0}:{1}:{2}LNG{3}UGP{4}\"",
                    DataFunctions.ToFileTimeUtc(start), 
                    DataFunctions.ToFileTimeUtc(end), 
                    uid == null ? "" : uid,
                    this._langID,
                    userGroupID
                    );

                if (ASPNetHelper.UseBrowserCachedResource(context, etag, 150))
				{
                    context.Response.StatusCode = 304;
                    context.ApplicationInstance.CompleteRequest();
					return;
				}

				context.Response.Cache.SetExpires(DateTime.Now.AddSeconds(300));
				context.Response.Cache.SetCacheability(HttpCacheability.Public);
				context.Response.Cache.SetETag(etag);
			

				// The type-wide lock draws one graph at a time across all requests.
				lock (typeof(GraphImageStreamer))
				{
					CreateGraph(start, end, uid, id, title, Convert.ToInt32(userGroupID), context);
				}
				context.ApplicationInstance.CompleteRequest();
			}
			catch(Exception exc)
			{
				context.Response.Write(exc.Message + "  " + exc.StackTrace);
			}
		}

		#endregion

		private void CreateGraph(DateTime start, DateTime end, string uid, string statCacheID, string title, int userGroupID, HttpContext context)
		{
            // Built from the same fields as the ETag but without colons. It keys both the byte
            // cache entry and the LastModified entry.
            string key = string.Format("GRAPH{0}{1}{2}LNG{3}UGP{4}", DataFunctions.ToFileTimeUtc(start), DataFunctions.ToFileTimeUtc(end), 
                uid == null ? "" : uid, this._langID, userGroupID);
			context.Response.ContentType = "image/jpeg";

			DateTime lastMod = DateTime.MinValue;
			//set last modfied
			object dt = HttpContext.Current.Cache[key + "LastModified"];
			// On the first request, or after five idle minutes, the current time is stored with a
			// five-minute sliding expiry. This keeps Last-Modified stable while the graph keeps
			// being requested.
			if (dt == null)
			{
				lastMod = DateTime.Now;
				DataInterface.ClearCache(key + "LastModified");					  //remove old cached object first
				HttpContext.Current.Cache.Add(key + "LastModified",lastMod, null, Cache.NoAbsoluteExpiration, new TimeSpan(0,0,5,0) , CacheItemPriority.Normal, null );
			}
			else
			{
				lastMod = Convert.ToDateTime(dt);
			}			
			context.Response.Cache.SetLastModified(lastMod);

			// Bytes already in the cache under key are written as they are. Otherwise the graph is
			// drawn.
			byte[] data = HttpContext.Current.Cache[key] as byte[];
			if ( data == null) 
			{
				// The id parameter names a cache entry that holds statistics. When that entry is
				// absent, user statistics are fetched if uid is given, and global statistics for
				// the group otherwise.
				PeriodicalStatisticsEx statistics = context.Cache[statCacheID] as PeriodicalStatisticsEx;	

				if (statistics == null)
				{
					if (uid != null)
						statistics = AdminInterfaceFactory.Current.GetUserPeriodStatistics(uid, start, end);
					else
						statistics = AdminInterfaceFactory.Current.GetGlobalPeriodStatistics(start, end, userGroupID);
				}
				
				Bitmap bitmapImage= null;
				// The title is URL-decoded only here, before it is passed to the graph.
				if (title != null)
                    bitmapImage = GraphBitmap.CreateGraph(statistics, start, end, context.Server.UrlDecode(title), this._langID, userGroupID);
				else
                    bitmapImage = GraphBitmap.CreateGraph(statistics, start, end, this._langID, userGroupID);
				
				bitmapImage.Save(context.Response.OutputStream, System.Drawing.Imaging.ImageFormat.Jpeg);
				bitmapImage.Dispose();
			} else {
				context.Response.OutputStream.Write(data, 0, data.Length);
			}
		}

		public bool IsReusable
		{
			get{ return true; }
		}
	}
}
