using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Web;

namespace PellaLor.Common.Web.Controls
{
	/// <summary>
	/// Streams the image of a text button ("PellaLor.axd?sfh=ExImageButton&amp;txt=...", see <see cref="ExFileUpload"/>):
	/// a button face sized to its text, drawn enabled, highlighted ("mouseOver") or disabled ("disabled").
	/// The newer form of the enterprise administration's ButtonImageStreamer: the faces are drawn, not read from bitmaps.
	/// </summary>
	public sealed class ExImageButtonHttpHandler : IHttpHandler
	{
		/// <summary>Name of the handler used in the Url.</summary>
		public const string HANDLER_NAME = "ExImageButton";

		/// <summary>Seconds the browser may keep a button image.</summary>
		private const int CACHE_EXPIRATION_SECONDS = 3600;

		/// <summary>Height of a button in pixels.</summary>
		internal const int BUTTON_HEIGHT = 21;

		/// <summary>Space left and right of the text in pixels.</summary>
		internal const int BUTTON_PADDING = 10;

		private static readonly DateTime _lastModified = DateTime.Now.AddDays(-10);

		#region IHttpHandler Members

		/// <summary>Returns true: the handler keeps no state of a request.</summary>
		public bool IsReusable
		{
			get { return true; }
		}

		/// <summary>
		/// Writes the button of the "txt" query parameter as a JPEG, or answers 304 when the browser's copy still matches.
		/// Writes nothing when there is no text.
		/// </summary>
		/// <param name="context">HttpContext in which the Request and Response are stored.</param>
		public void ProcessRequest(HttpContext context)
		{
			string text = context.Request.QueryString["txt"];
			bool disabled = IsSet(context.Request.QueryString["disabled"]);
			bool mouseOver = IsSet(context.Request.QueryString["mouseOver"]);

			string etag = ASPNetHelper.GenerateEtag(false, new string[] { text, disabled ? "1" : "0", mouseOver ? "1" : "0" });
			if (PellaLor.Common.Net.Http.HttpStrategy.UseBrowserCachedResource(context.Request, etag, CACHE_EXPIRATION_SECONDS))
			{
				context.Response.StatusCode = 304;
				return;
			}

			if (text == null)
				return;

			context.Response.Cache.SetExpires(DateTime.Now.AddSeconds(CACHE_EXPIRATION_SECONDS));
			context.Response.Cache.SetCacheability(HttpCacheability.Public);
			context.Response.Cache.SetLastModified(_lastModified);
			context.Response.Cache.SetETag(etag);

			context.Response.ContentType = "image/jpeg";
			WriteButton(text, disabled, mouseOver, context.Response.OutputStream);
			if (context.ApplicationInstance != null)
				context.ApplicationInstance.CompleteRequest();
		}

		#endregion

		/// <summary>
		/// Draws the button of <paramref name="text"/> as a JPEG into <paramref name="output"/>: as wide as the text plus
		/// <see cref="BUTTON_PADDING"/> on each side, <see cref="BUTTON_HEIGHT"/> high; blue with white text, a lighter blue
		/// when highlighted, grey with grey text when disabled.
		/// </summary>
		internal static void WriteButton(string text, bool disabled, bool mouseOver, Stream output)
		{
			Color face = disabled ? Color.FromArgb(0xDD, 0xDD, 0xDD) : (mouseOver ? Color.FromArgb(0x4A, 0x8C, 0xD6) : Color.FromArgb(0x1F, 0x5F, 0xA8));
			Color textColor = disabled ? Color.Gray : Color.White;

			using (Font fnt = new Font(FontFamily.GenericSansSerif, 8.25f, FontStyle.Bold, GraphicsUnit.Point))
			{
				int textWidth;
				int textHeight;
				using (Bitmap measure = new Bitmap(1, 1))
				using (Graphics g = Graphics.FromImage(measure))
				{
					SizeF size = g.MeasureString(text, fnt);
					textWidth = (int)Math.Ceiling(size.Width);
					textHeight = (int)Math.Ceiling(size.Height);
				}

				using (Bitmap button = new Bitmap(textWidth + 2 * BUTTON_PADDING, BUTTON_HEIGHT, PixelFormat.Format24bppRgb))
				using (Graphics g = Graphics.FromImage(button))
				using (SolidBrush background = new SolidBrush(Color.White))
				using (SolidBrush faceBrush = new SolidBrush(face))
				using (SolidBrush textBrush = new SolidBrush(textColor))
				using (Pen border = new Pen(Color.FromArgb(face.R * 2 / 3, face.G * 2 / 3, face.B * 2 / 3)))
				{
					g.FillRectangle(background, 0, 0, button.Width, button.Height);
					g.FillRectangle(faceBrush, 0, 0, button.Width - 1, button.Height - 1);
					g.DrawRectangle(border, 0, 0, button.Width - 1, button.Height - 1);
					g.DrawString(text, fnt, textBrush, new PointF(BUTTON_PADDING, (BUTTON_HEIGHT - textHeight) / 2f));
					button.Save(output, ImageFormat.Jpeg);
				}
			}
		}

		/// <summary>A flag of the query string: "1" or "true" (any case).</summary>
		private static bool IsSet(string value)
		{
			return value != null && (value == "1" || String.Equals(value, "true", StringComparison.OrdinalIgnoreCase));
		}
	}
}
