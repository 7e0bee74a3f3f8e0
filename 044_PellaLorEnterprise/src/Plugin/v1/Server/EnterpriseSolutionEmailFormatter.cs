/*
 * Builds the branded HTML frame for outgoing solution e-mails and fills it with caller content.
 * Colors and a header icon are read once from the site stylesheet into a nested style object when
 * the formatter is created. A custom logo file is used if present; otherwise an icon glyph is
 * drawn from an icon font into a small JPEG. CreateSolutionEmail makes a multipart mail with the
 * logo attached as a related part and writes the header table. Where no content is given it writes
 * a marker, which a later FormatSolutionHtmlBody call replaces with the real content.
 */
#region Imports

using System;
using System.Drawing;
using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Drawing;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Net.Mail.Mime;
using PellaLor.Common.Parser.Css;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Resources;
using System.IO;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Text;

#endregion

namespace PellaLor.Enterprise.Plugin.v1.Server
{
    /// <summary>
    /// EnterpriseSolutionEmailFormatter
    /// </summary>
    internal sealed class EnterpriseSolutionEmailFormatter : ISolutionEmailFormatter, ISingleton, IDisposable
    {
        #region Types

        /// <summary>
        /// SolutionEmailStyleInformation
        /// </summary>
        private sealed class SolutionEmailStyleInformation : ISolutionEmailStyleInformation
        {
            #region Constants

            /// <summary>
            /// FONT_EMSIZE
            /// </summary>
            private const float FONT_EMSIZE = 30.0f;

            /// <summary>
            /// HEADER_ICON_IMAGE_WIDTH
            /// </summary>
            private const int HEADER_ICON_IMAGE_WIDTH = 56;

            /// <summary>
            /// HEADER_ICON_IMAGE_HEIGHT
            /// </summary>
            private const int HEADER_ICON_IMAGE_HEIGHT = 56;

            #endregion

            #region Fields

            /// <summary>
            /// _backgroundColor
            /// </summary>
            private readonly Color _backgroundColor;

            /// <summary>
            /// _hexBackgroundColor
            /// </summary>
            private readonly string _hexBackgroundColor;

            /// <summary>
            /// _fontColor
            /// </summary>
            private readonly Color _fontColor;

            /// <summary>
            /// _hexFontColor
            /// </summary>
            private readonly string _hexFontColor;

            /// <summary>
            /// _contentBackgroundColor
            /// </summary>
            private readonly Color _contentBackgroundColor;

            /// <summary>
            /// _hexContentBackgroundColor
            /// </summary>
            private readonly string _hexContentBackgroundColor;

            /// <summary>
            /// _headerBackgroundColor
            /// </summary>
            private readonly Color _headerBackgroundColor;

            /// <summary>
            /// _hexHeaderBackgroundColor
            /// </summary>
            private readonly string _hexHeaderBackgroundColor;

            /// <summary>
            /// _headerFontColor
            /// </summary>
            private readonly Color _headerFontColor;

            /// <summary>
            /// _hexHeaderFontColor
            /// </summary>
            private readonly string _hexHeaderFontColor;

            /// <summary>
            /// _headerLogoData
            /// </summary>
            private readonly IASCIIStringBuffer _headerLogoData;

            /// <summary>
            /// _isCustomHeaderLogo
            /// </summary>
            private readonly bool _isCustomHeaderLogo;

            #endregion

            #region Construction

            /// <summary>
            /// SolutionEmailStyleInformation
            /// </summary>
            internal SolutionEmailStyleInformation(Color backgroundColor, Color fontColor, Color contentBackgroundColor, Color headerBackgroundColor, Color headerFontColor, string headerIconCharacter)
            {
                // Each color is stored twice: as a Color for callers that draw, and as a
                // "#"-prefixed hex string that the HTML builders append directly, so the
                // conversion runs once here rather than on every mail.
                _backgroundColor = backgroundColor;
                _hexBackgroundColor = "#" + ColorHelper.ToHex(backgroundColor);
                _fontColor = fontColor;
                _hexFontColor = "#" + ColorHelper.ToHex(fontColor);
                _contentBackgroundColor = contentBackgroundColor;
                _hexContentBackgroundColor = "#" + ColorHelper.ToHex(contentBackgroundColor);
                _headerBackgroundColor = headerBackgroundColor;
                _hexHeaderBackgroundColor = "#" + ColorHelper.ToHex(headerBackgroundColor);
                _headerFontColor = headerFontColor;
                _hexHeaderFontColor = "#" + ColorHelper.ToHex(headerFontColor);

                // The logo is produced during construction, so building the style object reads
                // files and may render a font glyph. The out arguments write straight into the
                // readonly fields, which a constructor is allowed to do.
                CreateHeaderLogoData(headerIconCharacter, headerBackgroundColor, headerFontColor, out _headerLogoData, out _isCustomHeaderLogo);
            }

            #endregion

            #region Properties

            /// <summary>
            /// BackgroundColor
            /// </summary>
            public Color BackgroundColor
            {
                get
                {
                    return _backgroundColor;
                }
            }

            /// <summary>
            /// HexBackgroundColor
            /// </summary>
            public string HexBackgroundColor
            {
                get
                {
                    return _hexBackgroundColor;
                }
            }

            /// <summary>
            /// FontColor
            /// </summary>
            public Color FontColor
            {
                get
                {
                    return _fontColor;
                }
            }

            /// <summary>
            /// HexFontColor
            /// </summary>
            public string HexFontColor
            {
                get
                {
                    return _hexFontColor;
                }
            }

            /// <summary>
            /// ContentBackgroundColor
            /// </summary>
            public Color ContentBackgroundColor
            {
                get
                {
                    return _contentBackgroundColor;
                }
            }

            /// <summary>
            /// HexContentBackgroundColor
            /// </summary>
            public string HexContentBackgroundColor
            {
                get
                {
                    return _hexContentBackgroundColor;
                }
            }

            /// <summary>
            /// HeaderBackgroundColor
            /// </summary>
            public Color HeaderBackgroundColor
            {
                get
                {
                    return _headerBackgroundColor;
                }
            }

            /// <summary>
            /// HexHeaderBackgroundColor
            /// </summary>
            public string HexHeaderBackgroundColor
            {
                get
                {
                    return _hexHeaderBackgroundColor;
                }
            }

            /// <summary>
            /// HeaderFontColor
            /// </summary>
            public Color HeaderFontColor
            {
                get
                {
                    return _headerFontColor;
                }
            }

            /// <summary>
            /// HexHeaderFontColor
            /// </summary>
            public string HexHeaderFontColor
            {
                get
                {
                    return _hexHeaderFontColor;
                }
            }

            /// <summary>
            /// HeaderLogoData
            /// </summary>
            internal IASCIIStringBuffer HeaderLogoData
            {
                get
                {
                    return _headerLogoData;
                }
            }

            /// <summary>
            /// IsCustomHeaderLogo
            /// </summary>
            internal bool IsCustomHeaderLogo
            {
                get
                {
                    return _isCustomHeaderLogo;
                }
            }

            #endregion

            #region Helpers

            /// <summary>
            /// CreateHeaderLogoData
            /// </summary>
            private static void CreateHeaderLogoData(string headerIconCharacter, Color headerBackgroundColor, Color headerFontColor, out IASCIIStringBuffer headerLogoData, out bool isCustomHeaderLogo)
            {
                // A JPEG placed at this path overrides the drawn icon. Its bytes are attached
                // unchanged and later labeled image/jpeg, and the product-name cell is left out of
                // the header for it.
                string headerLogoFileName = Path.Combine(Configuration.ResourcesPath, @"Emails\HeaderLogo.jpg");

                if (File.Exists(headerLogoFileName))
                {
                    headerLogoData = new ASCIIStringBuffer(File.ReadAllBytes(headerLogoFileName));
                    isCustomHeaderLogo = true;
                }
                else
                {
                    // These defaults stand if anything below throws. headerLogoData is assigned
                    // only as the last step of the try block, so any failure leaves it null and
                    // the mail is sent without a logo image.
                    headerLogoData = null;
                    isCustomHeaderLogo = false;

                    Bitmap img = null;
                    Graphics gfx = null;
                    Brush brush = null;
                    // All disposables start as null so the finally block can tell which ones were
                    // actually created before a failure.
                    PrivateFontCollection privateFontCollection = null;
                    Font fontName = null;

                    try
                    {
                        privateFontCollection = new PrivateFontCollection();
                        // Loads the icon font from the solution's font-icon resource folder, using
                        // the WOFF extension supplied by ResourcePathDefinitions. The first family
                        // in the collection is taken as the icon face.
                        privateFontCollection.AddFontFile(Path.Combine(Configuration.SolutionFontIconResourcesPath, ("siteicons" + ResourcePathDefinitions.GetFontFileExtension(FontContentTypeEnum.WEBOFF_WOFF))));
                        fontName = new Font(privateFontCollection.Families[0], FONT_EMSIZE);

                        img = new Bitmap(HEADER_ICON_IMAGE_WIDTH, HEADER_ICON_IMAGE_HEIGHT);
                        gfx = Graphics.FromImage(img);
                        gfx.SmoothingMode = SmoothingMode.AntiAlias;
                        // The canvas is filled with the header background so the JPEG, which has
                        // no transparency, blends into the header cell it sits in.
                        gfx.Clear(headerBackgroundColor);

                        brush = new SolidBrush(headerFontColor);

                        // Two spellings of a CSS escape are accepted. For the default @"\e630",
                        // Substring(1) gives "e630", which is parsed as hex and cast to one char.
                        // For the quoted form as written in CSS, "\"\\e630\"" (7 chars),
                        // Substring(2, 4) strips the quote and backslash at the front and the
                        // closing quote, and gives "e630" again. Any other value is drawn as
                        // literal text. An empty string throws here, which leaves the logo null.
                        if (headerIconCharacter[0] == '\\')
                        {
                            headerIconCharacter = (((char)Conversion.ConvertHexToInt32(headerIconCharacter.Substring(1))) + "");
                        }
                        else if (headerIconCharacter.StartsWith("\"\\", StringComparison.InvariantCulture))
                        {
                            headerIconCharacter = (((char)Conversion.ConvertHexToInt32(headerIconCharacter.Substring(2, (headerIconCharacter.Length - 3)))) + "");
                        }

                        // The glyph is centered by subtracting half its measured size from the
                        // canvas center, nudged 1px right and 2px down. For example, a 40×46
                        // measure on the 56×56 canvas gives x = 1 + 28 − 20 = 9 and y = 2 + 28 −
                        // 23 = 7.
                        SizeF stringSize = gfx.MeasureString(headerIconCharacter, fontName);
                        gfx.DrawString(headerIconCharacter, fontName, brush, ((1.0f + (((float)img.Width) / 2.0f)) - (stringSize.Width / 2.0f)), ((2.0f + (((float)img.Height) / 2.0f)) - (stringSize.Height / 2.0f)));

                        // Encoding happens inside the try and before the finally block disposes
                        // the bitmap, so the image must be saved here while it is still alive.
                        headerLogoData = ImageHelper.SaveBitmapToJpegASCIIStringBuffer(img, 95);
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        // Releases the GDI+ objects whether or not rendering succeeded. Each is
                        // checked for null because an early exception can leave later ones
                        // uncreated.
                        if (brush != null)
                        {
                            brush.Dispose();
                            brush = null;
                        }

                        if (gfx != null)
                        {
                            gfx.Dispose();
                            gfx = null;
                        }

                        if (img != null)
                        {
                            img.Dispose();
                            img = null;
                        }

                        if (fontName != null)
                        {
                            fontName.Dispose();
                            fontName = null;
                        }

                        if (privateFontCollection != null)
                        {
                            privateFontCollection.Dispose();
                            privateFontCollection = null;
                        }
                    }
                }
            }

            /// <summary>
            /// InitializeStyleInformation
            /// </summary>
            internal static SolutionEmailStyleInformation InitializeStyleInformation()
            {
                // Every color and the icon value come from one stylesheet, each with a literal
                // fallback. The style object is therefore a snapshot taken when the formatter is
                // constructed: later stylesheet edits are not seen by an existing instance.
                StylesheetValueReader stylesheetValueReader = new StylesheetValueReader(Path.Combine(Configuration.ResourcesPath, @"web\scripts\css\site.legacy.css"));

                Color backgroundColor = stylesheetValueReader.GetColorFromStyleSheet("body", "background-color", Color.FromArgb(240, 240, 240));
                Color fontColor = stylesheetValueReader.GetColorFromStyleSheet("body", "color", Color.FromArgb(240, 240, 240));
                Color contentBackgroundColor = stylesheetValueReader.GetColorFromStyleSheet(".site-content-panel", "background-color", Color.FromArgb(255, 255, 255));
                Color headerbackgroundColor = stylesheetValueReader.GetColorFromStyleSheet(".menu", "background-color", Color.FromArgb(240, 240, 240));
                Color headerFontColor = stylesheetValueReader.GetColorFromStyleSheet(".menu", "color", Color.FromArgb(240, 240, 240));
                // Reads the content property of the icon's :before rule, which holds the escaped
                // glyph code that CreateHeaderLogoData converts.
                string headerIconCharacter = stylesheetValueReader.GetValueFromStyleSheet(".site-icon-sfaim:before", "content", @"\e630");

                return new SolutionEmailStyleInformation(backgroundColor, fontColor, contentBackgroundColor, headerbackgroundColor, headerFontColor, headerIconCharacter);
            }

            #endregion 
        }

        #endregion

        #region Fields

        /// <summary>
        /// BODY_CONTENT_MARKER
        /// </summary>
        private const string BODY_CONTENT_MARKER = "|CONTENT|";

        /// <summary>
        /// _styleInformation
        /// </summary>
        private readonly SolutionEmailStyleInformation _styleInformation = SolutionEmailStyleInformation.InitializeStyleInformation();

        #endregion 

        #region Construction

        /// <summary>
        /// EnterpriseSolutionEmailFormatter
        /// </summary>
        public EnterpriseSolutionEmailFormatter()
        {
            // Registers the instance with the singleton disposer. Together with DisposeStrategy,
            // this lets that disposer decide when to call Dispose.
            SingletonDisposer.Current.Register(this);
        }

        #endregion

        #region ISingleton Members

        /// <summary>
        /// DisposeStrategy
        /// </summary>
        public SingletonDisposeStrategyEnum DisposeStrategy
        {
            get
            {
                // Tells the singleton disposer to dispose this instance only when it is held by
                // the singleton container.
                return SingletonDisposeStrategyEnum.DISPOSE_IF_SINGLETON_CONTAINS_IT;
            }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
        }

        #endregion

        #region ISolutionEmailFormatter Members

        /// <summary>
        /// StyleInformation
        /// </summary>
        public ISolutionEmailStyleInformation StyleInformation
        {
            get
            {
                return _styleInformation;
            }
        }

        /// <summary>
        /// AddTransparentGifAttachment
        /// </summary>
        public string AddTransparentGifAttachment(IPluginMail mail)
        {
            // A fixed GIF image, rebuilt as a new array on every call and attached under the name
            // tdot.gif.
            byte[] transparentGifData = new byte[] {
                0x47, 0x49, 0x46, 0x38, 0x39, 0x61, 0x01, 0x00, 0x01, 0x00, 0x80, 0x00, 0x00, 0xFF, 0xFF, 0xFF, 0x00, 0x00,
                0x00, 0x21, 0xF9, 0x04, 0x01, 0x00, 0x00, 0x00, 0x00, 0x2C, 0x00, 0x00, 0x00, 0x00, 0x01, 0x00, 0x01, 0x00,
                0x00, 0x02, 0x02, 0x44, 0x01, 0x00, 0x3B
            };

            // The returned string is the reference that markup in the mail uses to point at this
            // embedded part, just as the header logo reference is used in an img src.
            return mail.AddRelatedBodyPart(transparentGifData, "tdot.gif", "image/gif");
        }

        /// <summary>
        /// FormatSolutionHtmlBody
        /// </summary>
        public void FormatSolutionHtmlBody(IPluginMail mail, IASCIIStringBuffer html, bool embedContentInTable = false)
        {
            // Both buffer overloads convert to a string and defer to the string overload, so all
            // placement rules live in one method.
            FormatSolutionHtmlBody(mail, html.ToString(), embedContentInTable);
        }

        /// <summary>
        /// FormatSolutionHtmlBody
        /// </summary>
        public void FormatSolutionHtmlBody(IPluginMail mail, StringBuilder html, bool embedContentInTable = false)
        {
            FormatSolutionHtmlBody(mail, html.ToString(), embedContentInTable);
        }

        /// <summary>
        /// FormatSolutionHtmlBody
        /// </summary>
        public void FormatSolutionHtmlBody(IPluginMail mail, string html, bool embedContentInTable = false)
        {
            // Wrap only if the marker was not already wrapped at creation. Otherwise the content
            // ends up in two nested content tables.
            if (embedContentInTable)
            {
                html = EmbedContentInTable(html);
            }

            // String.Replace swaps every occurrence of the marker. If the mail was created with
            // its own content, the marker is absent and this call changes nothing.
            mail.HtmlBody = mail.HtmlBody.Replace(BODY_CONTENT_MARKER, html);
        }

        /// <summary>
        /// CreateSolutionEmail
        /// </summary>
        public IPluginMail CreateSolutionEmail(bool embedContentInTable = false, string title = null)
        {
            // The cast picks the string overload. A bare null would match both the string and
            // StringBuilder overloads and fail to compile as ambiguous.
            return CreateSolutionEmail((string)null, embedContentInTable, title);
        }

        /// <summary>
        /// CreateSolutionEmail
        /// </summary>
        public IPluginMail CreateSolutionEmail(StringBuilder html, bool embedContentInTable = false, string title = null)
        {
            return CreateSolutionEmail(html.ToString(), embedContentInTable, title);
        }

        /// <summary>
        /// CreateSolutionEmail
        /// </summary>
        public IPluginMail CreateSolutionEmail(string html, bool embedContentInTable = false, string title = null)
        {
            // PluginMail is the concrete mail type when the caller does not choose one.
            return CreateSolutionEmail<PluginMail>(html, embedContentInTable, title);
        }

        /// <summary>
        /// CreateSolutionEmail
        /// </summary>
        public IPluginMail CreateSolutionEmail<TMAIL>(StringBuilder html, bool embedContentInTable = false, string title = null) where TMAIL : PluginMail
        {
            return CreateSolutionEmail<TMAIL>(html.ToString(), embedContentInTable, title);
        }

        /// <summary>
        /// CreateSolutionEmail
        /// </summary>
        public IPluginMail CreateSolutionEmail<TMAIL>(string html = null, bool embedContentInTable = false, string title = null) where TMAIL : PluginMail
        {
            // Stays null when creation fails. Callers of every CreateSolutionEmail overload must
            // be ready for a null return.
            IPluginMail result = null;

            if (embedContentInTable)
            {
                // With no content, the marker itself is wrapped. A later FormatSolutionHtmlBody
                // call then places content inside the content table, and should pass
                // embedContentInTable as false.
                html = EmbedContentInTable((string.IsNullOrEmpty(html) ? BODY_CONTENT_MARKER : html));
            }

            try
            {
                result = (IPluginMail)ObjectContainer.ResolveSingleton<MailFactory>(true).CreateMultipartMail<TMAIL>();
                // Sets the X-Mailer header to the configured product name.
                result.AllHeaders.Add(new MailHeaderItem("X-Mailer", WhitelabelConfiguration.ProductName));

                // The logo is attached as a related MIME part. The returned reference is the value
                // the img tag uses to point at that embedded part.
                // Without logo data (no custom logo file, and the icon could not be drawn) the mail goes without the logo.
                string embeddedHeaderLogoUriReference = (_styleInformation.HeaderLogoData == null) ? null : result.AddRelatedBodyPart(_styleInformation.HeaderLogoData, "headerlogo.jpg", "image/jpeg");

                StringBuilder htmlBuilder = new StringBuilder();
                // Builds the frame as HTML 4.01 Transitional. The page background is written both
                // as the legacy bgcolor attribute and as inline CSS, and every header cell repeats
                // its colors inline rather than relying on a style block. The first cell is width
                // 1 so it shrinks to the logo, and the &nbsp; keeps it from being empty when no
                // image follows.
                htmlBuilder.Append("<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.01 Transitional//EN\" \"http://www.w3.org/TR/html4/loose.dtd\">\r\n<html><head><title>")
                    .Append((string.IsNullOrEmpty(title) ? WhitelabelConfiguration.ProductName : title))
                    .Append("</title><meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\"></head><body topmargin=\"0\" bottommargin=\"0\" marginheight=\"0\" leftmargin=\"0\" rightmargin=\"0\" marginwidth=\"0\" bgcolor=\"")
                    .Append(_styleInformation.HexBackgroundColor)
                    .Append("\" style=\"font-weight:normal;background-color:")
                    .Append(_styleInformation.HexBackgroundColor)
                    .Append(";color:")
                    .Append(_styleInformation.HexFontColor)
                    .Append(";\"><table cellpadding=\"0\" cellspacing=\"0\" border=\"0\" width=\"100%\" style=\"background-color:")
                    .Append(_styleInformation.HexHeaderBackgroundColor)
                    .Append(";color:")
                    .Append(_styleInformation.HexHeaderFontColor)
                    .Append(";\"><tr><td valign=\"middle\" style=\"vertical-align:middle;background-color:")
                    .Append(_styleInformation.HexHeaderBackgroundColor)
                    .Append(";\" width=\"1\">&nbsp;");
                // The img tag is written only when the logo part was attached. With no logo data,
                // the cell holds just the non-breaking space.
                if (embeddedHeaderLogoUriReference != null)
                {
                    htmlBuilder.Append("<img src=\"")
                        .Append(embeddedHeaderLogoUriReference)
                        .Append("\" align=\"middle\"/>");
                }


                // The product name is shown beside the drawn icon, but a custom logo file stands
                // alone. If neither is available, the name still appears after an empty first
                // cell.
                if (!_styleInformation.IsCustomHeaderLogo)
                {
                    htmlBuilder.Append("</td><td valign=\"middle\" style=\"font-family:Verdana;font-size:13px;vertical-align:middle;background-color:")
                        .Append(_styleInformation.HexHeaderBackgroundColor)
                        .Append(";color:")
                        .Append(_styleInformation.HexHeaderFontColor)
                        .Append(";\">")
                        .Append(WhitelabelConfiguration.ProductName);
                }

                // Null or empty content puts BODY_CONTENT_MARKER in the body, which
                // FormatSolutionHtmlBody later replaces.
                htmlBuilder.Append("</td></tr></table><br/>")
                    .Append((string.IsNullOrEmpty(html) ? BODY_CONTENT_MARKER : html))
                    .Append("</body></html>");

                result.HtmlBody = htmlBuilder.ToString();
                // Fixed plain-text alternative. The real content exists only in the HTML part.
                result.TextBody = "The content of this e-mail is only available in HTML format";
            }
            catch (Exception e)
            {
                // Failures are logged only when the exception log is enabled. They are never
                // rethrown.
                if(ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(e, ExceptionLevelEnum.ERROR);
                }

                // A partly built mail is disposed before returning null, so the caller never
                // receives a half-formed message.
                if (result != null)
                {
                    result.Dispose();
                    result = null;
                }
            }

            return result;
        }

        /// <summary>
        /// EmbedContentInTable
        /// </summary>
        public string EmbedContentInTable(string html)
        {
            // Content goes in unescaped, so html must already be valid markup. The table uses the
            // content background with the body font color, and a smaller font than the header's
            // 13px name cell.
            return ("<table cellpadding=\"2\" cellspacing=\"0\" border=\"0\" width=\"100%\" style=\"background-color:" +
                _styleInformation.HexContentBackgroundColor + ";color:" +
                _styleInformation.HexFontColor +
                ";\"><tr><td style=\"font-family:Verdana;font-size:11px;\">" + html + "</td></tr></table>");
        }

        #endregion
    }
}
