/*
 * Renders a button image as a JPEG from the text, disabled and mouse-over values in the query
 * string. ProcessRequest builds an ETag from those values and answers 304 when the browser copy
 * can be reused. Otherwise it sets one-hour public caching headers, loads the nine shared edge and
 * center bitmaps once, and, under a type-wide lock, picks one of three wrappers. Each wrapper
 * creates its own font and brush, passes its bitmap set to CreateButton, and disposes them
 * afterwards. CreateButton draws the left edge, a one-pixel center strip repeated once per pixel
 * of text width, and the right edge, then copies the used width into a tight bitmap and streams it
 * out.
 */
using System;
using System.Drawing;
using System.Resources;
using System.Web;

using PellaLor.Enterprise.Resources;
using PellaLor.Enterprise.Web.Text;
using PellaLor.Enterprise.Web.Controls;

namespace PellaLor.Enterprise.Administration.Controls
{
	/// <summary>
	/// Summary description for ButtonImageStreamer.
	/// </summary>
	public class ButtonImageStreamer : IHttpHandler
	{
		/// <summary>
		/// Edge and center pieces for the enabled look, shared by all instances and filled only by
		/// LoadResources. All nine bitmap fields must be non-null before any drawing starts.
		/// </summary>
		private static Bitmap _imgEnabledLeft = null;
		private static Bitmap _imgEnabledRight = null;
		private static Bitmap _imgEnabledCenter = null;

		/// <summary>
		/// Pieces for the mouse-over look, used when mouseOver is true and disabled is false.
		/// </summary>
		private static Bitmap _imgEnabledHighLightLeft = null;
		private static Bitmap _imgEnabledHighLightRight = null;
		private static Bitmap _imgEnabledHighLightCenter = null;
		
		/// <summary>
		/// Pieces for the disabled look, which takes precedence over mouseOver.
		/// </summary>
		private static Bitmap _imgDisabledLeft = null;
		private static Bitmap _imgDisabledRight = null;
		private static Bitmap _imgDisabledCenter = null;

		/// <summary>
		/// Fixed when the type loads to ten days earlier, so every response reports the same
		/// Last-Modified value for the life of the process.
		/// </summary>
		private static DateTime _lastModified = DateTime.Now.AddDays(-10);

		#region IHttpHandler Members

		public void ProcessRequest(HttpContext context)
		{
			// When txt is absent, the cache headers are still set below, but no image is written.
			string text = context.Request.QueryString["txt"];
			if (text != null)
				text=context.Server.UrlDecode(context.Request.QueryString["txt"]);

			bool disabled = false;
			// Convert.ToBoolean accepts only true or false text, in any case. Any other value
			// throws FormatException, and this method does not catch it.
			if (context.Request.QueryString["disabled"] != null)
				disabled=System.Convert.ToBoolean(context.Request.QueryString["disabled"]);

			bool mouseOver = false;
			if (context.Request.QueryString["mouseOver"] != null)
				mouseOver=System.Convert.ToBoolean(context.Request.QueryString["mouseOver"]);

			// Example: with no text and neither flag set, the tag is "\"0:00\"". The text
			// contributes only through its GetHashCode value.
			string etag = "\"" + (text != null ? text.GetHashCode() : 0) + ":" + (disabled ? "1":"0") + (mouseOver ? "1":"0") + "\"";

			// The same 3600 that SetExpires uses as seconds below is passed to the helper here.
			if (ASPNetHelper.UseBrowserCachedResource(context, etag, 3600))
			{
				context.Response.StatusCode = 304;
				return;
			}

			context.Response.Cache.SetExpires(DateTime.Now.AddSeconds(3600));
			context.Response.Cache.SetCacheability(HttpCacheability.Public);
			context.Response.Cache.SetLastModified(_lastModified);
			context.Response.Cache.SetETag(etag);

		
			// This check runs outside the lock, so requests made after the first load skip
			// locking. LoadResources checks again inside its own lock.
			if(_imgEnabledLeft==null || _imgEnabledRight==null || _imgEnabledCenter==null
				|| _imgDisabledLeft == null || _imgDisabledRight == null || _imgDisabledCenter == null
				|| _imgEnabledHighLightLeft==null || _imgEnabledHighLightRight==null || _imgEnabledHighLightCenter==null )
			{
				LoadResources();
			}
		
			// The type-wide lock lets only one request at a time draw from the shared static
			// bitmaps.
			lock(typeof(ButtonImageStreamer))
			{
				if (text != null)
				{
					// Disabled wins over mouseOver. With neither flag set, the normal enabled look
					// is used.
					if (disabled)
						CreateDisabledButton(text, context);
					else
						if (mouseOver)
						CreateMouseOverButton(text, context);
					else
						CreateEnabledButton(text, context);
				    

					// CompleteRequest skips the remaining pipeline events once the image has been
					// written.
					context.ApplicationInstance.CompleteRequest();
				}
			}
		}

		#endregion
	
		/// <summary>
		/// Uses white bold 8.25pt Verdana on the enabled pieces. The font and brush belong to this
		/// method and are disposed after CreateButton returns.
		/// </summary>
		private void CreateEnabledButton(string txt, HttpContext context)
		{
			Font fnt = new Font("Verdana", 8.25f, System.Drawing.FontStyle.Bold, GraphicsUnit.Point, ((System.Byte)(0)));
			SolidBrush fntBrush = new SolidBrush(Color.White);

			CreateButton(txt, ref _imgEnabledLeft, ref _imgEnabledCenter, ref _imgEnabledRight, ref fnt, ref fntBrush, ref context);

			fntBrush.Dispose();
			fnt.Dispose();

		}

		/// <summary>
		/// Same font and white brush as the enabled button, but drawn on the highlight pieces.
		/// </summary>
		private void CreateMouseOverButton(string txt, HttpContext context)
		{
			Font fnt = new Font("Verdana", 8.25f, System.Drawing.FontStyle.Bold, GraphicsUnit.Point, ((System.Byte)(0)));
			SolidBrush fntBrush = new SolidBrush(Color.White);

			CreateButton(txt, ref _imgEnabledHighLightLeft, ref _imgEnabledHighLightCenter, ref _imgEnabledHighLightRight, ref fnt, ref fntBrush, ref context);

			fntBrush.Dispose();
			fnt.Dispose();

		}

		/// <summary>
		/// Uses a gray brush on the gray pieces. The font and brush are disposed after drawing.
		/// </summary>
		private void CreateDisabledButton(string txt, HttpContext context)
		{
			Font fnt = new Font("Verdana", 8.25f, System.Drawing.FontStyle.Bold, GraphicsUnit.Point, ((System.Byte)(0)));
			SolidBrush fntBrush = new SolidBrush(Color.Gray);

			CreateButton(txt, ref _imgDisabledLeft, ref _imgDisabledCenter, ref _imgDisabledRight, ref fnt, ref fntBrush, ref context);

			fntBrush.Dispose();
			fnt.Dispose();

		}

		/// <summary>
		/// Every parameter is passed by ref but never reassigned, so the callers' references are
		/// left unchanged.
		/// </summary>
		private void CreateButton(string txt, 
					ref Bitmap imgLeft, 
					ref Bitmap imgCenter, 
					ref Bitmap imgRight,
					ref Font fnt,
					ref SolidBrush fntBrush,
					ref HttpContext context)
		{

	
			//Create a brush for a color to overlay the button
			SolidBrush imgBackground = new SolidBrush(Color.White);
			
			//Create a Bitmap to hold the new button
			Bitmap imgTemp = new Bitmap(500, 25, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
			//Get a graphics object for the new image at 500px wide
			Graphics imgGraphic = Graphics.FromImage(imgTemp);
		
			//Measure the string
			SizeF fntSize = imgGraphic.MeasureString(txt, fnt);
			// Both values are truncated to whole pixels, and the center strip count equals
			// fntWidth.
			int fntWidth = (int)fntSize.Width;
			int fntHeight = (int)fntSize.Height;
			int buttonWidth = 0;
		
			//Set the background to white
			imgGraphic.FillRectangle(imgBackground, 0, 0, 500, 100);
		
			// Pieces are drawn at their natural size along y = 0, and buttonWidth tracks the next
			// x position.
			imgGraphic.DrawImageUnscaled(imgLeft, buttonWidth, 0, imgLeft.Width, imgLeft.Height);
			buttonWidth = buttonWidth + imgLeft.Width;
			//Stretch the center section of the button
			for(int i = 0; i < fntWidth; i++)
			{
				// Each pass copies a one-pixel-wide column of the center image. Example: text 60
				// pixels wide with 5-pixel edges gives 5 + 60 + 5 = 70 pixels.
				imgGraphic.DrawImageUnscaled(imgCenter, buttonWidth, 0, 1, imgCenter.Height);
				buttonWidth++;
			}

			// After the right edge is drawn, the text is placed one pixel left of the first center
			// column. It is vertically centered on the left piece's height, then moved down one
			// pixel.
			imgGraphic.DrawImageUnscaled(imgRight, buttonWidth, 0, imgRight.Width, imgRight.Height);
		
			//Draw the actual string
			imgGraphic.DrawString(txt, fnt, fntBrush, new PointF(imgLeft.Width - 1, (imgLeft.Height / 2) - (fntHeight / 2) + 1));
			
			//Add the width of the right section
			buttonWidth = buttonWidth + imgRight.Width;

			imgGraphic.Dispose();
			imgGraphic = null;

			//Create a new Bitmap at the correct width
			Bitmap imgNew = new Bitmap(buttonWidth, imgCenter.Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
			// The scratch bitmap is 500 by 25. Only buttonWidth by the center piece's height is
			// copied, which crops the unused right side.
			imgGraphic = Graphics.FromImage(imgNew);
			//Draw the button on this new Bitmap;
			imgGraphic.DrawImageUnscaled(imgTemp, 0, 0, buttonWidth, imgCenter.Height);
			
			imgGraphic.Dispose();
			imgGraphic = null;

			//Dispose
			imgBackground.Dispose();
			imgTemp.Dispose();
			// The content type is set just before the JPEG bytes are written to the response
			// stream.
			context.Response.ContentType = "image/jpeg";
			imgNew.Save(context.Response.OutputStream, System.Drawing.Imaging.ImageFormat.Jpeg);
			imgNew.Dispose();
		}
		
		/// <summary>
		/// Loads all nine bitmaps from embedded resources under the type lock, checking for nulls
		/// again so that concurrent first requests load them once. Any exception is swallowed,
		/// which can leave fields null, and the next request tries again.
		/// </summary>
		private void LoadResources()
		{
			try
			{
				lock(typeof(ButtonImageStreamer))
				{
					if( _imgEnabledLeft==null || _imgEnabledRight==null || _imgEnabledCenter==null
						|| _imgDisabledLeft == null || _imgDisabledRight == null || _imgDisabledCenter == null
						|| _imgEnabledHighLightLeft==null  || _imgEnabledHighLightRight==null  || _imgEnabledHighLightCenter==null )
					{
						_imgEnabledLeft = ResourceExtractor.LoadBitmap("PellaLor.Enterprise.Resources.Administration.Images.bluebutton_left.jpg");
						_imgEnabledCenter = ResourceExtractor.LoadBitmap("PellaLor.Enterprise.Resources.Administration.Images.bluebutton_center.jpg");
						_imgEnabledRight = ResourceExtractor.LoadBitmap("PellaLor.Enterprise.Resources.Administration.Images.bluebutton_right.jpg");

						_imgEnabledHighLightLeft = ResourceExtractor.LoadBitmap("PellaLor.Enterprise.Resources.Administration.Images.bluebutton_highlight_left.jpg");
						_imgEnabledHighLightCenter = ResourceExtractor.LoadBitmap("PellaLor.Enterprise.Resources.Administration.Images.bluebutton_highlight_center.jpg");
						_imgEnabledHighLightRight = ResourceExtractor.LoadBitmap("PellaLor.Enterprise.Resources.Administration.Images.bluebutton_highlight_right.jpg");

						_imgDisabledLeft = ResourceExtractor.LoadBitmap("PellaLor.Enterprise.Resources.Administration.Images.graybutton_left.jpg");
						_imgDisabledCenter = ResourceExtractor.LoadBitmap("PellaLor.Enterprise.Resources.Administration.Images.graybutton_center.jpg");
						_imgDisabledRight  = ResourceExtractor.LoadBitmap("PellaLor.Enterprise.Resources.Administration.Images.graybutton_right.jpg");
					}
				}
			}
			catch(Exception)
			{
			}

		}

		/// <summary>
		/// True lets ASP.NET reuse one instance. The class has no instance fields, and all of its
		/// state is static.
		/// </summary>
		public bool IsReusable
		{
			get {return true;}
		}
	}
}
