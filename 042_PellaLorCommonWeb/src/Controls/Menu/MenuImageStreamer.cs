using System;
using System.Drawing.Imaging;
using System.Drawing;
using System.Web;
using System.IO;
using PellaLor.Common;
using PellaLor.Common.Net.Http;
using PellaLor.Common.IO;
using PellaLor.Common.Threading;

namespace PellaLor.Common.Web.Controls.Menu
{
	/// <summary>
	/// Support class
	/// </summary>
	public sealed class MenuImageStreamer : IHttpHandler
	{
		/// <summary>Holds the name of this handler.</summary>
		public const string HANDLER_NAME = "MenuDraw";

		/// <summary>
		/// Default number of seconds before the cached resource expires.
		/// </summary>
		private const int DEFAULT_CACHE_EXPIRATION_SECONDS = 648000;

		/// <summary>
		/// The widest image a JPEG can hold, in pixels: a wider menu image could never be sent.
		/// </summary>
		private const int MAX_JPEG_WIDTH = 65500;

		private static Bitmap _imgMenuTopLeft = null;
		private static Bitmap _imgMenuTopRight = null;
		private static Bitmap _imgMenuTopCenter = null;
		private static Bitmap _imgMenuBottomLeft = null;
		private static Bitmap _imgMenuBottomRight = null;
		private static Bitmap _imgMenuBottomCenter = null;
		private static Bitmap _imgMenuBodyLeft = null;
		private static Bitmap _imgMenuBodyRight = null;
		private static Bitmap _imgMenuBodyCenter = null;

		private static readonly string _etag = Guid.NewGuid().ToString("D");

		/// <summary>
		/// Synchronizes the loading of the menu images.
		/// </summary>
		private static readonly SpinReaderWriterLock SyncObject = new SpinReaderWriterLock();

		/// <summary>
		/// Class constructor
		/// </summary>
		public MenuImageStreamer()
		{

		}

		/// <summary>
		/// Processes the request
		/// </summary>
		/// <param name="context"></param>
		public void ProcessRequest(HttpContext context)
		{
			string ETag = "\"" + _etag + ":" + (context.Request.QueryString["body"] != null ? "body" :string.Empty) + (context.Request.QueryString["top"] != null ? "top" : string.Empty) + (context.Request.QueryString["bottom"] != null ? "bottom" : string.Empty) + ":" + (context.Request.QueryString["width"] != null ? context.Request.QueryString["width"] : string.Empty) + "\"";

			if (HttpStrategy.UseBrowserCachedResource(context.Request, ETag, DEFAULT_CACHE_EXPIRATION_SECONDS))
			{
				context.Response.StatusCode = 304;
				context.ApplicationInstance.CompleteRequest();
				return;
			}

			//Enable page and images to be cached
			context.Response.Cache.SetExpires(DateTime.Now.AddSeconds(DEFAULT_CACHE_EXPIRATION_SECONDS));
			context.Response.Cache.SetCacheability(HttpCacheability.Public);
			context.Response.Cache.SetValidUntilExpires(true);
			context.Response.Cache.SetLastModified(DateTime.Now);
			context.Response.Cache.SetETag(ETag);

			if (_imgMenuTopLeft == null || _imgMenuTopRight == null || _imgMenuTopCenter == null || _imgMenuBottomLeft == null || _imgMenuBottomRight == null || _imgMenuBottomCenter == null || _imgMenuBodyLeft == null || _imgMenuBodyRight == null || _imgMenuBodyCenter == null) {
				LoadResources(context);
			}

			lock (typeof(MenuImageStreamer)) {
				if (context.Request.QueryString["top"] != null && context.Request.QueryString["width"] != null) {
					CreateMenuResource(Convert.ToInt32(context.Request.QueryString["width"]), _imgMenuTopLeft, _imgMenuTopCenter, _imgMenuTopRight, context);
					context.ApplicationInstance.CompleteRequest();
				}
				else if (context.Request.QueryString["bottom"] != null && context.Request.QueryString["width"] != null) {
					CreateMenuResource(Convert.ToInt32(context.Request.QueryString["width"]), _imgMenuBottomLeft, _imgMenuBottomCenter, _imgMenuBottomRight, context);
					context.ApplicationInstance.CompleteRequest();
				}
				else if (context.Request.QueryString["body"] != null && context.Request.QueryString["width"] != null) {
					CreateMenuResource(Convert.ToInt32(context.Request.QueryString["width"]), _imgMenuBodyLeft, _imgMenuBodyCenter, _imgMenuBodyRight, context);
					context.ApplicationInstance.CompleteRequest();
				}
			}
		}

		private static void CreateMenuResource(int width, Bitmap left, Bitmap center, Bitmap right, HttpContext context) {
			if (width > MAX_JPEG_WIDTH)
				throw new ArgumentOutOfRangeException("width");

			Bitmap bmp = new Bitmap(width, center.Height, PixelFormat.Format24bppRgb);
			Graphics g = Graphics.FromImage(bmp);
			SolidBrush brush = new SolidBrush(Color.FromArgb(199, 198, 203));
			g.FillRectangle(brush, 0, 0, width, 25);
			brush.Dispose();
			brush = null;

			g.DrawImageUnscaled(left, 0, 0, left.Width, left.Height);

			int counter = left.Width;

			for (int i = 0; i < width - left.Width - right.Width; i++)
			{
				g.DrawImageUnscaled(center, counter, 0, 1, center.Height);
				counter++;
			}

			g.DrawImageUnscaled(right, width - right.Width, 0, right.Width, right.Height);

			g.Dispose();
			g = null;

			context.Response.ContentType = "image/jpeg";
			bmp.Save(context.Response.OutputStream, ImageFormat.Jpeg);

			bmp.Dispose();
			bmp = null;
		}

		private static Bitmap LoadBitmap(string path) {
			byte[] b = null;
			FileHelper.FileLoad(path, out b, false);
			MemoryStream ms = new MemoryStream(b);
			return new Bitmap(ms);
		}

		private static void LoadResources(HttpContext context) {
			try
			{
				using(new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.UpgradableReaderLock))
				{
					if(_imgMenuTopLeft == null || _imgMenuTopRight == null || _imgMenuTopCenter == null)
					{
						string assemblyPath = ASPNetHelper.PhysicalWebResourcePath;

						_imgMenuTopLeft = LoadBitmap(Path.Combine(assemblyPath, "Web\\Menu\\MenuTopLeft.bmp"));
						_imgMenuTopRight = LoadBitmap(Path.Combine(assemblyPath, "Web\\Menu\\MenuTopRight.bmp"));
						_imgMenuTopCenter = LoadBitmap(Path.Combine(assemblyPath, "Web\\Menu\\MenuTopCenter.bmp"));

						_imgMenuBottomLeft = LoadBitmap(Path.Combine(assemblyPath, "Web\\Menu\\MenuBottomLeft.bmp"));
						_imgMenuBottomRight = LoadBitmap(Path.Combine(assemblyPath, "Web\\Menu\\MenuBottomRight.bmp"));
						_imgMenuBottomCenter = LoadBitmap(Path.Combine(assemblyPath, "Web\\Menu\\MenuBottomCenter.bmp"));

						_imgMenuBodyLeft = LoadBitmap(Path.Combine(assemblyPath, "Web\\Menu\\MenuBodyLeft.bmp"));
						_imgMenuBodyRight = LoadBitmap(Path.Combine(assemblyPath, "Web\\Menu\\MenuBodyRight.bmp"));
						_imgMenuBodyCenter = LoadBitmap(Path.Combine(assemblyPath, "Web\\Menu\\MenuBodyCenter.bmp"));					
					}
				}
			}
			catch(Exception)
			{

			}
		}

		/// <summary>
		/// Gets a value indicating whether the handler can be reused.
		/// </summary>
		public bool IsReusable
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Builds a URL to this handler that retrieves the top menu image of the given width.
		/// </summary>
		/// <param name="width"></param>
		/// <returns></returns>
		public static string BuildMenuTopHandlerUrl(int width)
		{
			return String.Format("PellaLor.axd?sfh={0}&ver=5.2.1.6&top=1&width={1}", HANDLER_NAME, width);
		}

		/// <summary>
		/// Builds a URL to this handler that retrieves the bottom menu image of the given width.
		/// </summary>
		/// <param name="width"></param>
		/// <returns></returns>
		public static string BuildMenuBottomHandlerUrl(int width)
		{
			return String.Format("PellaLor.axd?sfh={0}&ver=5.2.1.6&bottom=1&width={1}", HANDLER_NAME, width);
		}

		/// <summary>
		/// Builds a URL to this handler that retrieves the body menu image of the given width.
		/// </summary>
		/// <param name="width"></param>
		/// <returns></returns>
		public static string BuildMenuBodyHandlerUrl(int width)
		{
			return String.Format("PellaLor.axd?sfh={0}&ver=5.2.1.6&body=1&width={1}", HANDLER_NAME, width);
		}
	}
}
