/*
 * Renders a menu top bar image of any requested width and streams it as JPEG. Three static end cap
 * and center bitmaps are loaded once from embedded resources and shared by all requests. Every
 * full response gets a one-day public cache and an ETag, and requests the browser already holds
 * are answered with 304.
 */
using System;
using System.Drawing;
using System.Resources;
using System.Web;

using PellaLor.Enterprise.Resources;
using PellaLor.Enterprise.Web.Controls;


namespace PellaLor.Enterprise.Administration.Controls
{
	/// <summary>
	/// Summary description for MenuImageStreamer.
	/// </summary>
	public class MenuImageStreamer : IHttpHandler
	{
		private static Bitmap _imgMenuTopLeft = null;
		private static Bitmap _imgMenuTopRight = null;
		private static Bitmap _imgMenuTopCenter = null;

		/// <summary>
		/// Generated once per application domain, so a restart gives new tags and clients fetch
		/// every menu image again.
		/// </summary>
		private static string _etag = Guid.NewGuid().ToString("D");
		private static DateTime _lastModified = DateTime.Now.AddDays(-30);

		// The widest image a JPEG can hold, in pixels: a wider menu image could never be sent.
		private const int MAX_JPEG_WIDTH = 65500;

		#region IHttpHandler Members

		public void ProcessRequest(HttpContext context)
		{
			// Joins the process GUID with the raw top and width values, e.g. "guid:1:200", so the
			// browser caches each width separately.
			string etag = "\"" + _etag + ":" + 
						(context.Request.QueryString["top"] != null ? context.Request.QueryString["top"]:"") + ":" 
						+ (context.Request.QueryString["width"] != null ? context.Request.QueryString["width"]:"") 
						+ "\"";

			// 86400 seconds is one day, the same as the Expires header set below.
			if (ASPNetHelper.UseBrowserCachedResource(context, etag, 86400))
			{
				context.Response.StatusCode = 304;
                context.ApplicationInstance.CompleteRequest();
				return;
			}

			context.Response.Cache.SetExpires(DateTime.Now.AddDays(1));
			context.Response.Cache.SetCacheability(HttpCacheability.Public);
			context.Response.Cache.SetValidUntilExpires(true);
			context.Response.Cache.SetLastModified(_lastModified);
			context.Response.Cache.SetETag(etag);

		
			if(_imgMenuTopLeft == null  || _imgMenuTopRight == null  || _imgMenuTopCenter == null )
			{
				LoadResources();
			}
		
			// Lets only one request at a time draw from the shared static bitmaps.
			lock(typeof(MenuImageStreamer))
			{
			
				// Without both parameters nothing is drawn and the body stays empty; a non-numeric
				// width makes Convert.ToInt32 throw.
				if (context.Request.QueryString["top"] != null &&
					context.Request.QueryString["width"] != null)
				{
					CreateMenuTop(Convert.ToInt32(context.Request.QueryString["width"]), context);
					context.ApplicationInstance.CompleteRequest();
				}
			}
		}

		private void CreateMenuTop(int width, HttpContext context)
		{		
			if (width > MAX_JPEG_WIDTH)
				throw new ArgumentOutOfRangeException("width");

			Bitmap imgNew = new Bitmap(width, 26, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
			Graphics imgGraphic = Graphics.FromImage(imgNew);
			SolidBrush imgBackground = new SolidBrush(Color.FromArgb(199, 198, 203));
			
			imgGraphic.FillRectangle(imgBackground, 0, 0, width, 25);
			imgBackground.Dispose();
			imgBackground = null;

			imgGraphic.DrawImage(_imgMenuTopLeft, 0, 0, _imgMenuTopLeft.Width, 25);
			int pos = _imgMenuTopLeft.Width;

			// Columns between the two caps: width 200 with a 10 px left and 12 px right cap gives
			// 178 one-pixel strips at x 10 to 187, and the right cap at 188.
			int trima = width - _imgMenuTopLeft.Width - _imgMenuTopRight.Width;

			for(int i = 0; i < trima; i++)
			{
				imgGraphic.DrawImageUnscaled(_imgMenuTopCenter, pos, 0, 1, 25);
				pos++;
			}

			imgGraphic.DrawImage(_imgMenuTopRight, width - _imgMenuTopRight.Width, 0, _imgMenuTopRight.Width, 25);

			imgGraphic.Dispose();
			imgGraphic = null;

			context.Response.ContentType = "image/jpeg";
			imgNew.Save(context.Response.OutputStream, System.Drawing.Imaging.ImageFormat.Jpeg);
			imgNew.Dispose();
		}
		
		#endregion

		private void LoadResources()
		{
			try
			{
				// Any load failure is swallowed, leaving unloaded fields null so a later request
				// tries again.
				lock(typeof(ButtonImageStreamer))
				{
					if( _imgMenuTopLeft==null || _imgMenuTopRight==null  || _imgMenuTopCenter==null )
					{
						_imgMenuTopLeft	= ResourceExtractor.LoadBitmap("PellaLor.Enterprise.Resources.Administration.Images.MenuTopLeft.bmp");
						_imgMenuTopRight = ResourceExtractor.LoadBitmap("PellaLor.Enterprise.Resources.Administration.Images.MenuTopRight.bmp");
						_imgMenuTopCenter = ResourceExtractor.LoadBitmap("PellaLor.Enterprise.Resources.Administration.Images.MenuTopCenter.bmp");
					}
				}
			}
			catch(Exception)
			{
			}

		}

		/// <summary>
		/// Reusable because the handler keeps no per-request instance state.
		/// </summary>
		public bool IsReusable
		{
			get {return true;}
		}
	}
}
