using System;
using System.Globalization;
using System.IO;
using System.Web;

using PellaLor.Common.Net.Http;

using ResXStrings = PellaLor.Common.Resources.Text.CommonPhrases;

namespace PellaLor.Common.Web.Controls
{
    /// <summary>
    /// Represents an HTTP handler for the help panel button.
    /// </summary>
    public sealed class HelpPanelButtonHttpHandler : IHttpHandler
    {
        /// <summary>
        /// Name of the HTTP handler.
        /// </summary>
        public const string HANDLER_NAME = "HelpPanelBtn";

        /// <summary>
        /// 30 days × 86400 seconds = 2592000.
        /// </summary>
        private const int DEFAULT_CACHE_EXPIRATION_SECONDS = 2592000; // 30 days

        /// <summary>
        /// Draws the help panel button image and writes it to the response.
        /// </summary>
        private static void CreateHelpButton(HttpContext context, int languageID)
        {
            System.Drawing.Font font = new System.Drawing.Font("Verdana", 12, System.Drawing.FontStyle.Regular,
                System.Drawing.GraphicsUnit.Point);
            System.Drawing.SolidBrush foreBrush = new System.Drawing.SolidBrush(
                System.Drawing.Color.Black);

            // prepare image
            System.Drawing.Bitmap bmp2 = new System.Drawing.Bitmap(15, 200,
                System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            System.Drawing.Graphics g2 = System.Drawing.Graphics.FromImage(bmp2);
            g2.Clear(System.Drawing.Color.White);
            // Origin moved to the horizontal centre and 100 pixels down, then rotated so text runs
            // bottom to top; x then counts upward from that point.
            g2.TranslateTransform(7, 100);
            g2.RotateTransform(-90);
            string text = ResXStrings.GetText(languageID, 31);
            System.Drawing.SizeF textSize = g2.MeasureString(text, font);
            g2.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
            // Drawing at x = 100 - width ends the text at 100 above the origin, the top edge of
            // the 200-pixel image. The text is black on a white background.
            g2.DrawString(text, font, foreBrush, 100 - textSize.Width, -textSize.Height / 2);

            g2.Dispose();
            g2 = null;

            // copy into a bitmap of the needed size
            System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(15, (Int32)textSize.Width,
                System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            g2 = System.Drawing.Graphics.FromImage(bmp);
            g2.DrawImageUnscaled(bmp2, 0, 0);
            g2.Dispose();
            g2 = null;
            bmp2.Dispose();
            bmp2 = null;

            // convert to png
            MemoryStream stream = new MemoryStream();
            bmp.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
            // prepare for response
            context.Response.ContentType = "image/png";
            stream.WriteTo(context.Response.OutputStream);
            stream.Close();
            stream.Dispose();
            stream = null;
            bmp.Dispose();
            bmp = null;
            foreBrush.Dispose();
            foreBrush = null;
            font.Dispose();
            font = null;
        }

        internal static string GetUrl(int languageID)
        {
            // The version value appears in the URL, so changing it gives browsers a new address
            // and bypasses their cached image.
            return "PellaLor.axd?sfh=" + HANDLER_NAME
                + "&ver=5.2.3.7&"
                + "langID=" + languageID.ToString(CultureInfo.InvariantCulture);
        }

        #region IHttpHandler Members

        /// <inherit />
        public bool IsReusable
        {
            // Reusable across requests because ProcessRequest keeps no instance state.
            get { return true; }
        }

        /// <inherit />
        public void ProcessRequest(HttpContext context)
        {
            int languageID = ASPNetHelper.GetQueryStringValue(context, "langID", 2057);

            // Check if the browser have this resource cached (not expired)
            var etag = ASPNetHelper.GenerateEtag(false,
                languageID.ToString(CultureInfo.InvariantCulture));

            if (HttpStrategy.UseBrowserCachedResource(context.Request, etag, DEFAULT_CACHE_EXPIRATION_SECONDS))
            {
                // Sends no body; the browser reuses its copy.
                context.Response.StatusCode = 304;
            }
            else
            {
                // Resource expired or new; output it now!
                context.Response.Cache.SetExpires(DateTime.Now.AddSeconds(DEFAULT_CACHE_EXPIRATION_SECONDS));
                context.Response.Cache.SetCacheability(HttpCacheability.Public);
                // Last modified is the moment of drawing, since the image is generated on each
                // uncached request.
                context.Response.Cache.SetLastModified(DateTime.Now);
                context.Response.Cache.SetETag(etag);
                CreateHelpButton(context, languageID);
            }
        }
        #endregion
    }
}
