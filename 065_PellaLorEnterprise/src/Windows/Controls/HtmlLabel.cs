namespace PellaLor.Enterprise.Windows.Controls
{
    using System;
    using System.ComponentModel;
    using System.Collections;
    using System.Drawing;
    using System.Drawing.Design;
    using System.Drawing.Text;
    using System.Globalization;
    using System.IO;
    using System.Reflection;
    using System.Resources;
    using System.Text;
    using System.Windows.Forms;
    using System.Windows.Forms.Design;
    using System.Xml;

    /// <summary>
    /// Supports a subset of the HTML 1.0 specification attributes as
    /// implemented by Internet Explorer for the 4.x family of browsers.
    /// </summary>
    public class HtmlLabel : DoubleBufferedControl
    {
        /// <summary>
        /// HtmlNameTable attribute class.
        /// </summary>
        [AttributeUsage(AttributeTargets.Field)]
        internal sealed class TagAttribute : Attribute
        {
            /// <summary>
            /// Holds the tag name.
            /// </summary>
            private string mTag;

            /// <summary>
            /// Constructor of Tag attribute which binds Tag variable.
            /// </summary>
            /// <param name="tag">holds the tag name.</param>
            public TagAttribute(string tag)
            {
                this.mTag = tag;
            }

            /// <summary>
            /// Property for tag.
            /// </summary>
            public string Tag
            {
                get
                {
                    return this.mTag;
                }
            }
        }

        /// <summary>
        /// LinkClicked method delegate for handling link click
        /// event associated with Html labels.
        /// </summary>
        public delegate void HtmlLabelLinkClickedEventHandler(object sender, LinkClickedEventArgs e);

        /// <summary>
        /// Represents the different brushes which may be used
        /// to paint the backdrop of an item of text.
        /// </summary>
        internal enum BrushType
        {
            /// <summary>
            /// Represents the default brush, which is really just a
            /// <b>SolidBrush</b> which whose shade is controlled
            /// by the view's current ForeColor.
            /// </summary>
            Default,

            /// <summary>
            /// A <b>LinearGradientBrush</b>.
            /// </summary>
            LinearGradient,

            /// <summary>
            /// A <b>SolidBrush</b> which offsets the drawing of the item of
            /// text it precedes.
            /// </summary>
            Shadow
        } // BrushType

        /// <summary>
        /// Represents the various ways html source may be manipulated.
        /// </summary>
        internal enum WriteMethod
        {
            /// <summary>
            /// The manipulation involves text replacement.
            /// </summary>
            WriteString,

            /// <summary>
            /// The manipulation involves Html replacement.
            /// </summary>
            WriteHtml,
        } // WriteMethod

        /// <summary>
        /// Represents the various HTML v1 elements supported
        /// by the <b>HtmlLabel</b> class.
        /// </summary>
        internal enum ElementType
        {
            Other,

            /// <summary>
            /// A hypertext link.
            /// </summary>
            [TagAttribute("a")]
            Anchor,

            /// <summary>
            /// Makes enclosed text boldface.
            /// </summary>
            [TagAttribute("b")]
            Bold,

            /// <summary>
            /// Sets the brush settings of the enclosed text.
            /// </summary>
            [TagAttribute("brush")]
            Brush,

            /// <summary>
            /// An inline font change.
            /// </summary>
            [TagAttribute("font")]
            Font,

            /// <summary>
            /// Makes enclosed text italic.
            /// </summary>
            [TagAttribute("i")]
            Italic,

            /// <summary>
            /// An image source directive.
            /// </summary>
            [TagAttribute("img")]
            Image,

            /// <summary>
            /// Makes enclosed text have a single
            /// line drawn through the middle of the letters.
            /// </summary>
            [TagAttribute("s")]
            Strikeout,

            /// <summary>
            /// Makes enclosed text underlined.
            /// </summary>
            [TagAttribute("u")]
            Underline,

            /// <summary>
            /// When encountered, will begin a new line.
            /// </summary>
            [TagAttribute("br")]
            Break,

            /// <summary>
            /// When encountered, will begin a new line.
            /// </summary>
            [TagAttribute("p")]
            Paragraph,
        } // ElementType

        /// <summary>
        /// Represents a link pseudo-element.
        /// </summary>
        private class LinkRegion
        {
            /// <summary>
            /// Holds the link bounds.
            /// </summary>
            private RectangleF mBounds;

            /// <summary>
            /// Holds the link id.
            /// </summary>
            private string mId;

            /// <summary>
            /// Holds the link inner text.
            /// </summary>
            private string mInnerText;

            /// <summary>
            /// Holds the link inner html.
            /// </summary>
            private string mInnerHtml;

            /// <summary>
            /// Constructor to initialize all the class variables.
            /// </summary>
            public LinkRegion()
            {
                this.mBounds = RectangleF.Empty;
                this.mId = string.Empty;
                this.mInnerText = string.Empty;
                this.mInnerHtml = string.Empty;
            }

            /// <summary>
            /// Property for Bounds.
            /// </summary>
            public RectangleF Bounds
            {
                get { return this.mBounds; }
                set { this.mBounds = value; }
            }

            /// <summary>
            /// Property for Id.
            /// </summary>
            public string Id
            {
                get { return this.mId; }
                set { this.mId = value; }
            }

            /// <summary>
            /// Property for InnerText.
            /// </summary>
            public string InnerText
            {
                get { return this.mInnerText; }
                set { this.mInnerText = value; }
            }

            /// <summary>
            /// Property for InnerHtml.
            /// </summary>
            public string InnerHtml
            {
                get { return this.mInnerHtml; }
                set { this.mInnerHtml = value; }
            }
        } // LinkRegion

        /// <summary>
        /// Represents the interesting state members affecting
        /// the rendering of text and images within a <b>HtmlLabel</b>.
        /// </summary>
        private class StackItem
        {
            /// <summary>
            /// Holds the brush type.
            /// </summary>
            private BrushType mBrushType;

            /// <summary>
            /// Holds the color.
            /// </summary>
            private Color mColor;

            /// <summary>
            /// Holds the ending color.
            /// </summary>
            private Color mEndingColor;

            /// <summary>
            /// Holds the font.
            /// </summary>
            private Font mFont;

            /// <summary>
            /// Holds the gradient angle.
            /// </summary>
            private float mGradientAngle;

            /// <summary>
            /// Holds the id.
            /// </summary>
            private string mId;

            /// <summary>
            /// Holds the link information.
            /// </summary>
            private bool mIsLink;

            /// <summary>
            /// Contains the image information.
            /// </summary>
            private bool mIsImage;

            /// <summary>
            /// Holds the offset.
            /// </summary>
            private float mOffset;

            /// <summary>
            /// Holds the shadow color.
            /// </summary>
            private Color mShadowColor;

            /// <summary>
            /// Holds the source.
            /// </summary>
            private string mSource;

            /// <summary>
            /// Holds the starting color.
            /// </summary>
            private Color mStartingColor;

            /// <summary>
            /// Holds the text.
            /// </summary>
            private string mText;

            /// <summary>
            /// Constructor to initialize all the class variables.
            /// </summary>
            /// <param name="font">to set the font.</param>
            /// <param name="color">to set the color.</param>
            public StackItem(Font font, Color color)
            {
                this.mBrushType = BrushType.Default;
                this.mColor = color;
                this.mEndingColor = Color.Empty;
                this.mFont = font;
                this.mId = string.Empty;
                this.mSource = string.Empty;
                this.mStartingColor = Color.Empty;
                this.mText = string.Empty;
            }

            /// <summary>
            /// Property for BrushType.
            /// </summary>
            public BrushType BrushType
            {
                get
                {
                    return this.mBrushType;
                }

                set
                {
                    this.mBrushType = value;
                }
            }

            /// <summary>
            /// Property for Color.
            /// </summary>
            public Color Color
            {
                get
                {
                    return this.mColor;
                }

                set
                {
                    this.mColor = value;
                }
            }

            /// <summary>
            /// Property for EndingColor.
            /// </summary>
            public Color EndingColor
            {
                get
                {
                    return this.mEndingColor;
                }

                set
                {
                    this.mEndingColor = value;
                }
            }

            /// <summary>
            /// Property for GradientAngle.
            /// </summary>
            public float GradientAngle
            {
                get
                {
                    return this.mGradientAngle;
                }

                set
                {
                    this.mGradientAngle = value;
                }
            }

            /// <summary>
            /// Property for Id.
            /// </summary>
            public string Id
            {
                get
                {
                    return this.mId;
                }

                set
                {
                    this.mId = value;
                }
            }

            /// <summary>
            /// Property for IsImage.
            /// </summary>
            public bool IsImage
            {
                get
                {
                    return this.mIsImage;
                }

                set
                {
                    this.mIsImage = value;
                }
            }

            /// <summary>
            /// Property for IsLink.
            /// </summary>
            public bool IsLink
            {
                get
                {
                    return this.mIsLink;
                }

                set
                {
                    this.mIsLink = value;
                }
            }

            /// <summary>
            /// Property for Font
            /// </summary>
            public Font Font
            {
                get
                {
                    return this.mFont;
                }

                set
                {
                    this.mFont = value;
                }
            }

            /// <summary>
            /// Property for Offset.
            /// </summary>
            public float Offset
            {
                get
                {
                    return this.mOffset;
                }

                set
                {
                    this.mOffset = value;
                }
            }

            /// <summary>
            /// Property for ShadowColor.
            /// </summary>
            public Color ShadowColor
            {
                get
                {
                    return this.mShadowColor;
                }

                set
                {
                    this.mShadowColor = value;
                }
            }

            /// <summary>
            /// Property for Source.
            /// </summary>
            public string Source
            {
                get
                {
                    return this.mSource;
                }

                set
                {
                    this.mSource = value;
                }
            }

            /// <summary>
            /// Property for StartingColor.
            /// </summary>
            public Color StartingColor
            {
                get
                {
                    return this.mStartingColor;
                }

                set
                {
                    this.mStartingColor = value;
                }
            }

            /// <summary>
            /// Property for Text.
            /// </summary>
            public string Text
            {
                get
                {
                    return this.mText;
                }

                set
                {
                    this.mText = value;
                }
            }

            /// <summary>
            /// Member functions to clone objects which are pushed
            /// or popped onto the internal rendering stack.
            /// </summary>
            /// <returns>StackItem object.</returns>
            public StackItem Clone()
            {
                // This is a shallow copy, so the Font instance is shared with the parent until a
                // tag replaces it.
                StackItem o = (StackItem)MemberwiseClone();
                o.Source = string.Empty;

                return o;
            }
        } // StackItem

        /// <summary>
        /// Holds the message id for the windows LButtonDown message.
        /// </summary>
        private const int WM_LBUTTONDOWN = 0x0201;

        /// <summary>
        /// Holds the link region details.
        /// </summary>
        private LinkRegion _currentLinkRegion;

        /// <summary>
        /// Holds the solid brush for fore color.
        /// </summary>
        private SolidBrush _foreColorBrush;

        /// <summary>
        /// Holds the link region.
        /// </summary>
        private LinkRegion[] _htmlLinkRegions;

        /// <summary>
        /// Holds the name table for a Html document.
        /// </summary>
        private NameTable _htmlNameTable;

        /// <summary>
        /// Holds the image list object.
        /// </summary>
        private ImageList _imageList;

        /// <summary>
        /// Holds the bitmap images.
        /// </summary>
        private ArrayList _bitmapImages;

        /// <summary>
        /// Occurs when a link has been clicked.
        /// </summary>
        [Category("HtmlLabel")]
        [Description("Occurs when a link has been clicked.")]
        public event HtmlLabelLinkClickedEventHandler LinkClicked;

        /// <summary>
        /// Creates a new instance of the <b>HtmlLabel</b> class.
        /// </summary>
        public HtmlLabel()
            : this(string.Empty)
        {
        } // HtmlLabel

        /// <summary>
        /// Constructor used to initialize all class variables 
        /// and set style.
        /// </summary>
        /// <param name="body">string value.</param>
        public HtmlLabel(string body)
        {
            // The content is not parsed here; it is parsed and drawn on each buffered paint.
            this._html = body;
            this.SetStyle(ControlStyles.SupportsTransparentBackColor, true);
        }

        /// <summary>
        /// Stores the X Padding of the Text
        /// </summary>
        int _paddingX = 0;

        /// <summary>
        /// Stores the Y Padding of the Text
        /// </summary>
        int _paddingY = 0;

        /// <summary>
        /// Holds the border style.
        /// </summary>
        private BorderStyle _borderStyle = BorderStyle.None;

        /// <summary>
        /// X Padding of text
        /// </summary>
        [DefaultValue(typeof(int), "0")]
        [Category("HtmlLabel")]
        [Description("X Padding of text")]
        public int PaddingX
        {
            get
            {
                return this._paddingX;
            }

            set
            {
                this._paddingX = value;
            }
        }

        /// <summary>
        /// Y Padding of text
        /// </summary>
        [Description("Y Padding of text")]
        [DefaultValue(typeof(int), "0")]
        [Category("HtmlLabel")]
        public int PaddingY
        {
            get
            {
                return this._paddingY;
            }

            set
            {
                this._paddingY = value;
            }
        }

        /// <summary>
        /// Text/HTML to be displayed
        /// </summary>
        new public string Text
        {
            get
            {
                return this._html;
            }

            set
            {
                this._html = value;
            }
        }

        protected SolidBrush ForeColorBrush
        {
            get
            {
                return this._foreColorBrush;
            }

            set
            {
                this._foreColorBrush = value;
            }
        }

        private string _html = string.Empty;

        /// <summary>
        /// Holds the imagebasehref of a image.
        /// </summary>
        private string _imageBaseHref = string.Empty;

        /// <summary>
        /// Holds the link color.
        /// </summary>
        private Color _linkColor = Color.Blue;

        /// <summary>
        /// Holds the text rendering hint.
        /// </summary>
        private TextRenderingHint _textRenderingHint = TextRenderingHint.SystemDefault;

        /// <summary>
        /// The color of links
        /// </summary>
        [DefaultValue(typeof(Color), "Blue")]
        [Category("HtmlLabel")]
        [Description("The default color of text marking links.")]
        public Color LinkColor
        {
            get
            {
                return this._linkColor;
            }

            set
            {
                this._linkColor = value;
            }
        }

        /// <summary>
        /// Gets the offsets of the processed <b>HtmlLabel.Html</b> property.
        /// </summary>
        private LinkRegion[] LinkRegions
        {
            get { return this._htmlLinkRegions; }
        }

        /// <summary>
        /// Gets the XML name table to provide atomization of strings.
        /// </summary>
        private NameTable HtmlNameTable
        {
            get
            {
                if (this._htmlNameTable == null)
                {
                    this._htmlNameTable = new NameTable();
                    this._htmlNameTable.Add("a");
                    this._htmlNameTable.Add("b");
                    this._htmlNameTable.Add("brush");

                    this._htmlNameTable.Add("color");

                    this._htmlNameTable.Add("face");
                    this._htmlNameTable.Add("font");

                    this._htmlNameTable.Add("html");

                    this._htmlNameTable.Add("id");
                    this._htmlNameTable.Add("img");

                    this._htmlNameTable.Add("src");
                }

                return this._htmlNameTable;
            }
        }

        /// <summary>
        /// Gets or sets the <b>ImageList</b> object to use for
        /// rendering images.
        /// </summary>
        [Category("HtmlLabel")]
        [Description("The ImageList to use when displaying images in the control.")]
        public ImageList ImageList
        {
            get
            {
                if (this._imageList == null)
                {
                    this._imageList = new ImageList();
                }

                return this._imageList;
            }

            set
            {
                this._imageList = value;
            }
        }

        /// <summary>
        /// Gets or sets the bitmap images array.
        /// </summary>
        public ArrayList BitmapImages
        {
            get
            {
                if (this._bitmapImages == null)
                {
                    this._bitmapImages = new ArrayList();
                }

                return this._bitmapImages;
            }
        }

        /// <summary>
        /// The base path to use when referencing images.
        /// </summary>
        [DefaultValue("")]
        [Category("HtmlLabel")]
        [Description("The base path for images.")]
        [Editor(typeof(FolderNameEditor), typeof(UITypeEditor))]
        public string BaseHref
        {
            get { return this._imageBaseHref; }

            set { this._imageBaseHref = value; }
        }

        /// <summary>
        /// Gets or sets the <b>LinkRegion</b> which contains the coordinates
        /// of the anchor element closest to, but not under the mouse cursor.
        /// A value of null signifies that the cursor hovers over no link.
        /// </summary>
        private LinkRegion CurrentLinkRegion
        {
            get
            {
                return this._currentLinkRegion;
            }

            set
            {
                this._currentLinkRegion = value;
            }
        }

        /// <summary>
        /// Gets the hypertext cursor.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public override Cursor Cursor
        {
            get
            {
                return base.Cursor;
            }
        }

        /// <summary>
        /// Gets or sets the <b>TextRenderingHint</b> member
        /// indicating the quality level of the text rendering.
        /// </summary>
        [DefaultValue(typeof(TextRenderingHint), "SystemDefault")]
        [Category("HtmlLabel")]
        [Description("Specifies the quality of text rendering.")]
        public TextRenderingHint TextRenderingHint
        {
            get
            {
                return this._textRenderingHint;
            }

            set
            {
                this._textRenderingHint = value;
            }
        }

        /// <summary>
        /// Releases the managed resources.
        /// </summary>
        /// <param name="disposing">Whether it is disposing.</param>
        protected override void Dispose(bool disposing)
        {
            if (this.ForeColorBrush != null)
            {
                this.ForeColorBrush.Dispose();
            }

            // The bitmaps added to BitmapImages are disposed along with the control, so callers
            // give up ownership when they add them.
            foreach (Bitmap img in this.BitmapImages)
            {
                img.Dispose();
            }

            this._bitmapImages.Clear();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Raises the <b>LinkClicked</b> event.
        /// </summary>
        /// <param name="e">The <b>LinkClickedEventArgs</b> raised.</param>
        protected void OnLinkClicked(LinkClickedEventArgs e)
        {
            if (this.LinkClicked != null)
                this.LinkClicked(this, e);
        }

        /// <summary>
        /// Raises the <b>MouseLeave</b> event.
        /// </summary>
        /// <param name="e">Event EventArgs.</param>
        protected override void OnMouseLeave(EventArgs e)
        {
            // if the mouse was hovering the cursor, undo it
            Cursor.Current = Cursors.Default;
            base.OnMouseLeave(e);
        }

        /// <summary>
        /// OnMouseMove method to set cursor if it's a link.
        /// This method overrides DoubleBufferedControl.
        /// </summary>
        /// <param name="e">MouseEventArgs value.</param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (this.LinkRegions != null)
            {
                // The cursor is reset on every move, and only a hit on a region sets the hand. The
                // first region that contains the point wins.
                PointF point = new Point(e.X, e.Y);
                Cursor.Current = Cursors.Default;
                this.CurrentLinkRegion = null;

                foreach (LinkRegion r in this.LinkRegions)
                {
                    // if the pointer is inside of a link region,
                    // set the cursor and set the CurrentLinkRegion field 
                    // which will be used in the LButtonDown win proc
                    if (r.Bounds.Contains(point))
                    {
                        Cursor.Current = Cursors.Hand;
                        this.CurrentLinkRegion = r;
                        break;
                    }
                }
            }

            base.OnMouseMove(e);
        }

        /// <summary>
        /// This <b>override</b> simply calls the drawing method and
        /// save the link regions that the method returns.
        /// </summary>
        protected override void OnBufferPaint(Graphics g, out int width, out int height)
        {
            width = this.Width;
            height = this.Height;

            g.Clear(this.BackColor);

            // The brush is created once with the ForeColor of the first paint, and it is not
            // refreshed if ForeColor changes later.
            if (this.ForeColorBrush == null)
            {
                this.ForeColorBrush = new SolidBrush(ForeColor);
            }

            // Link regions are rebuilt on every paint, so hit testing always uses the layout last
            // drawn.
            this.Render(g, this._html, out this._htmlLinkRegions);
        }

        /// <summary>
        /// Main parsing and rendering method.
        /// </summary>
        /// <param name="g">Graphics object.</param>
        /// <param name="html">html string.</param>
        /// <param name="linkRegions">An out parameter.</param>
        private void Render(Graphics g, string html, out LinkRegion[] linkRegions)
        {
            StringBuilder innerHtml = new StringBuilder(html.Length);
            LinkRegion current = null;
            ArrayList offsets = new ArrayList();
            float offsetX = this._paddingX, offsetY = this._paddingY;
            Stack stack = new Stack();
            StackItem stackItem = new StackItem(this.Font, this.ForeColor);
            XmlTextReader xmlReader = null;
            XmlTextWriter xmlWriter = null;

            linkRegions = null;
            stack.Push(stackItem);

            try
            {
                // The source is wrapped in a single root element so that XML parsing accepts text
                // with several top-level nodes. "&nbsp;" is replaced first, because XML has no
                // such entity and would otherwise fail to parse.
                xmlReader = new XmlTextReader(new 
                    StringReader("<html>" + html.Replace("&nbsp;", " ") + 
                    "</html>"), this.HtmlNameTable);
                // A null resolver keeps the reader from resolving any external resources that the
                // markup refers to.
                xmlReader.XmlResolver = null;
                // Whitespace is kept, so spaces between tags count as text and take up width when
                // drawn.
                xmlReader.WhitespaceHandling = WhitespaceHandling.All;

                xmlWriter = new XmlTextWriter(
                    new StringWriter(innerHtml, 
                    CultureInfo.InvariantCulture));

                while (xmlReader.Read())
                {
                    XmlNodeType nodeType = xmlReader.NodeType;

                    switch (nodeType)
                    {
                        case XmlNodeType.Element:
                            
                            ElementType type = RenderElement(xmlReader, xmlWriter, stack, ref offsetX, ref offsetY);

                            switch (type)
                            {
                                case ElementType.Anchor:
                                    current = new LinkRegion();

                                    current.Id = ((StackItem)stack.Peek()).Id;
                                    // The link height comes from stackItem, which is the last text
                                    // item cloned, and not from the anchor's own stack entry. The
                                    // width starts at zero and is set when the closing tag
                                    // arrives.
                                    current.Bounds = new RectangleF(offsetX, offsetY, 0, stackItem.Font.Height);
                                    current.InnerText = string.Empty;
                                    current.InnerHtml = string.Empty;

                                    break;

                                case ElementType.Image:
                                    if (((StackItem)stack.Peek()).IsImage)
                                    {
                                        RenderImage((StackItem)stack.Peek(), g, ref offsetX, ref offsetY);
                                        // This pops the entry pushed by RenderElementImage, which
                                        // only exists when the image had a src attribute.
                                        stack.Pop();
                                    }
                                    break;

                                case ElementType.Break:
                                    offsetX = this._paddingX;
                                    offsetY = offsetY + (stackItem.Font.Height + 1);

                                    break;

                                case ElementType.Paragraph:
                                    offsetX = this._paddingX;
                                    // The paragraph gap is one and a half line heights, cast to
                                    // int. With a line height of 15 this is (15 + 1) * 1.5 = 24
                                    // pixels.
                                    offsetY = offsetY + ((int)((stackItem.Font.Height + 1) * 1.5));
                                    break;
                            }

                            break;

                        case XmlNodeType.Text:
                        case XmlNodeType.SignificantWhitespace:
                            
                            // Each text node renders a clone of the top of the stack. The clone's
                            // font and colour follow every enclosing tag, and its Source is
                            // cleared so that it is never treated as an image.
                            stackItem = ((StackItem)stack.Peek()).Clone();
                            stackItem.Text = xmlReader.Value;

                            if (stackItem.IsLink)
                            {
                                // current is set only by an anchor start tag. Text is marked
                                // IsLink only inside an anchor that has an id, so the link's inner
                                // text is gathered from here.
                                current.InnerText = current.InnerText + xmlReader.Value;
                                xmlWriter.WriteString(xmlReader.Value);
                            }

                            this.RenderString(stackItem, g, ref offsetX, ref offsetY);

                            break;

                        case XmlNodeType.EndElement:

                            ElementType endElementType = RenderEndElement(xmlReader, xmlWriter, stack);

                            switch (endElementType)
                            {
                                case ElementType.Anchor:
                                    // innerHtml holds what was written since the link's start
                                    // tag; it is cleared for the next link.
                                    current.InnerHtml = innerHtml.ToString();
                                    innerHtml.Length = 0;

                                    // The link ends where the text ends, and its width is the
                                    // horizontal distance covered since the start tag. If the link
                                    // text wrapped, the width measures from the old X to the new
                                    // line's X, so it can come out negative.
                                    current.Bounds = new RectangleF(current.Bounds.X, current.Bounds.Y, 
                                        offsetX - current.Bounds.X, current.Bounds.Height);

                                    offsets.Add(current);
                                    break;

                                case ElementType.Paragraph:
                                    offsetX = this._paddingX;
                                    offsetY = offsetY + ((int)((stackItem.Font.Height + 1) * 1.5));
                                    break;
                            }

                            break;
                    } // switch
                } // while
            }
            catch (XmlException parsingException)
            {
                // Bad markup ends parsing at the point of the error. Everything drawn up to that
                // point stays on screen, and the links completed so far are still returned below.
                string m = parsingException.Message;
            }
            finally
            {
                xmlReader.Close();
            }

            // Only anchors whose closing tag was reached are included. An empty array means no
            // clickable regions.
            linkRegions = (LinkRegion[])offsets.ToArray(typeof(LinkRegion));
        }

        /// <summary>
        /// Process an element node in the internal xml document.
        /// </summary>
        /// <param name="xmlReader">An <b>XmlTextReader</b> object.</param>
        /// <param name="xmlWriter">An <b>XmlTextCriter</b> object.</param>
        /// <param name="stack">A stack object.</param>
        /// <param name="offsetX">float value.</param>
        /// <param name="offsetY">float value.</param>
        /// <returns>Returns ElementType.</returns>
        private ElementType RenderElement(XmlTextReader xmlReader,
            XmlTextWriter xmlWriter,
            Stack stack,
            ref float offsetX,
            ref float offsetY)
        {
            bool empty = xmlReader.IsEmptyElement;
            bool copyStartElement = true;
            // The stack holds one entry per open formatting tag. Each start tag pushes a modified
            // clone of the top entry, and the matching end tag pops it, which restores the outer
            // style.
            StackItem stackItem = ((StackItem)stack.Peek()).Clone();
            ElementType elementType = ParseElement(xmlReader.Name);

            switch (elementType)
            {
                case ElementType.Anchor:
                    RenderElementAnchor(xmlReader, stack, stackItem);
                    copyStartElement = false;
                    break;

                case ElementType.Bold:
                    stackItem.Font = new Font(stackItem.Font, stackItem.Font.Style | FontStyle.Bold);
                    stack.Push(stackItem);

                    break;

                case ElementType.Brush:
                    RenderElementBrush(xmlReader, stack, stackItem);
                    copyStartElement = false;
                    break;

                case ElementType.Font:
                    RenderElementFont(xmlReader, xmlWriter, stack, stackItem);
                    copyStartElement = false;
                    break;

                case ElementType.Image:
                    RenderElementImage(xmlReader, xmlWriter, stack, stackItem);
                    copyStartElement = false;
                    break;

                case ElementType.Italic:
                    stackItem.Font = new Font(stackItem.Font, stackItem.Font.Style | FontStyle.Italic);
                    stack.Push(stackItem);

                    break;

                case ElementType.Strikeout:
                    stackItem.Font = new Font(stackItem.Font, stackItem.Font.Style | FontStyle.Strikeout);
                    stack.Push(stackItem);

                    break;

                case ElementType.Underline:
                    stackItem.Font = new Font(stackItem.Font, stackItem.Font.Style | FontStyle.Underline);
                    stack.Push(stackItem);

                    break;
            }

            // Inside a link, every tag is echoed to the writer so that the link's InnerHtml keeps
            // its markup. Anchor, brush, font and image tags write their own start tags, or none
            // at all.
            if (copyStartElement && stackItem.IsLink)
            {
                // write out the same html
                xmlWriter.WriteStartElement(xmlReader.Name);

                if (xmlReader.HasAttributes && xmlReader.MoveToFirstAttribute())
                {
                    do
                    {
                        xmlWriter.WriteAttributeString(xmlReader.Name, xmlReader.Value);
                    } while (xmlReader.MoveToNextAttribute());
                }
            }

            if (stackItem.IsLink)
            {
                // A self-closing tag never produces an EndElement node, so it is closed here to
                // keep the written markup balanced.
                if (empty)
                {
                    xmlWriter.WriteEndElement();
                }
            }

            return elementType;
        }

        /// <summary>
        /// Handles an anchor element start tag.
        /// </summary>
        /// <param name="xmlReader">An <b>XmlTextReader</b> object.</param>
        /// <param name="stack">A stack object.</param>
        /// <param name="stackItem">A Stackitem object.</param>
        private void RenderElementAnchor(XmlTextReader xmlReader, Stack stack, StackItem stackItem)
        {
            // A link inside a link is rejected, because each region can carry only one id. The
            // exception is not an XmlException, so Render's catch does not handle it.
            if (((StackItem)stack.Peek()).IsLink)
            {
                // can only be 1 id for a region
                ResourceManager resourceManager = new ResourceManager(typeof(HtmlLabel));
                throw new ArgumentException(resourceManager.GetString("NestedAnchorError"));
            }

            if (xmlReader.HasAttributes && xmlReader.MoveToFirstAttribute())
            {
                do
                {
                    {
                        string str;

                        if ((str = xmlReader.Name.ToLower(CultureInfo.InvariantCulture)) != null)
                        {
                            // IsInterned returns null for a string that is not in the intern pool.
                            // The comparisons below still work because they compare string values.
                            str = string.IsInterned(str);
                            string str1 = str;

                            if (str1 == "id")
                            {
                                // An anchor with no id, or with an id that is not plain text, is
                                // drawn as normal text and is never clickable.
                                if (xmlReader.ReadAttributeValue() && xmlReader.NodeType == XmlNodeType.Text)
                                {
                                    stackItem.Color = this.LinkColor;
                                    stackItem.Font = new Font(stackItem.Font, stackItem.Font.Style | FontStyle.Underline);
                                    stackItem.Id = xmlReader.Value;

                                    stackItem.IsLink = true;
                                }
                            }
                        }
                    }
                } while (xmlReader.MoveToNextAttribute());
            }

            stack.Push(stackItem);
        }

        private void RenderElementBrush(XmlTextReader xmlReader, Stack stack, StackItem stackItem)
        {
            if (xmlReader.HasAttributes && xmlReader.MoveToFirstAttribute())
            {
                do
                {
                    {
                        string str;

                        if ((str = xmlReader.Name.ToLower(CultureInfo.InvariantCulture)) != null)
                        {
                            str = string.IsInterned(str);
                            string str1 = str;

                            if (str1 == "type")
                            {
                                if (xmlReader.ReadAttributeValue())
                                {
                                    // Case-insensitive parse of the brush type. An unknown name
                                    // throws ArgumentException, which Render does not catch.
                                    stackItem.BrushType = (BrushType)Enum.Parse(typeof(BrushType), xmlReader.Value, true);
                                }

                            }
                            else if (str1 == "shadowcolor")
                            {
                                if (xmlReader.ReadAttributeValue())
                                {
                                    stackItem.ShadowColor = this.ParseColor(xmlReader.Value);
                                }

                            }
                            else if (str1 == "startingcolor")
                            {
                                if (xmlReader.ReadAttributeValue())
                                {
                                    stackItem.StartingColor = this.ParseColor(xmlReader.Value);
                                }

                            }
                            else if (str1 == "endingcolor")
                            {
                                if (xmlReader.ReadAttributeValue())
                                {
                                    stackItem.EndingColor = this.ParseColor(xmlReader.Value);
                                }
                            }
                            else if (str1 == "gradientangle")
                            {
                                if (xmlReader.ReadAttributeValue())
                                {
                                    try
                                    {
                                        stackItem.GradientAngle = float.Parse(xmlReader.Value, CultureInfo.InvariantCulture);
                                    }
                                    catch (FormatException)
                                    {
                                        // An unparsable angle falls back to zero, as does an
                                        // unparsable offset below. Overflow is not caught.
                                        stackItem.GradientAngle = 0;
                                    }
                                }
                            }
                            else
                            {
                                if (str1 == "offset")
                                {
                                    if (xmlReader.ReadAttributeValue())
                                    {
                                        try
                                        {
                                            stackItem.Offset = float.Parse(xmlReader.Value, CultureInfo.InvariantCulture);
                                        }
                                        catch (FormatException)
                                        {
                                            stackItem.Offset = 0;
                                        }
                                    }
                                }
                            }
                        }
                    }
                } while (xmlReader.MoveToNextAttribute());
            }


            // The entry is pushed even when there are no attributes, so that the matching end tag
            // pops the right entry.
            stack.Push(stackItem);
        }

        private void RenderElementFont(XmlTextReader xmlReader, XmlTextWriter xmlWriter, Stack stack, StackItem stackItem)
        {
            if (stackItem.IsLink)
            {
                xmlWriter.WriteStartElement(xmlReader.Name);
            }

            if (xmlReader.HasAttributes && xmlReader.MoveToFirstAttribute())
            {
                do
                {
                    if (stackItem.IsLink)
                    {
                        xmlWriter.WriteAttributeString(xmlReader.Name, xmlReader.Value);
                    }

                    {
                        string str;

                        if ((str = xmlReader.Name.ToLower(CultureInfo.InvariantCulture)) != null)
                        {
                            str = string.IsInterned(str);
                            string str1 = str;

                            if (str1 == "face")
                            {
                                if (xmlReader.ReadAttributeValue())
                                {
                                    if (xmlReader.NodeType == XmlNodeType.Text)
                                    {
                                        // Only the face changes; the size and style are carried
                                        // over from the enclosing text.
                                        stackItem.Font = new Font(xmlReader.Value, stackItem.Font.Size, stackItem.Font.Style);
                                    }
                                }

                            }
                            else
                            {
                                if (str1 == "color")
                                {
                                    if (xmlReader.ReadAttributeValue() && xmlReader.NodeType == XmlNodeType.Text)
                                    {
                                        stackItem.Color = this.ParseColor(xmlReader.Value);
                                    }
                                }
                            }
                        }
                    }
                } while (xmlReader.MoveToNextAttribute());
            }

            stack.Push(stackItem);
        }

        private static void RenderElementImage(XmlTextReader xmlReader, XmlTextWriter xmlWriter, Stack stack, StackItem stackItem)
        {
            if (stackItem.IsLink)
            {
                // write out the same html
                xmlWriter.WriteStartElement(xmlReader.Name);
            }

            if (xmlReader.HasAttributes && xmlReader.MoveToFirstAttribute())
            {
                do
                {
                    if (stackItem.IsLink)
                    {
                        xmlWriter.WriteAttributeString(xmlReader.Name, xmlReader.Value);
                    }

                    {
                        string str;

                        if ((str = xmlReader.Name.ToLower(CultureInfo.InvariantCulture)) != null)
                        {
                            str = string.IsInterned(str);
                            string str1 = str;

                            if (str1 == "src")
                            {
                                if (xmlReader.ReadAttributeValue())
                                {
                                    if (xmlReader.NodeType == XmlNodeType.Text)
                                    {
                                        stackItem.Source = xmlReader.Value;
                                        stackItem.IsImage = true;

                                        // An image is pushed only when src is plain text. Render
                                        // draws and pops only such an entry, so an img without a
                                        // usable src draws nothing.
                                        stack.Push(stackItem);
                                    }
                                }
                            }
                        }
                    }
                } while (xmlReader.MoveToNextAttribute());
            }
        }

        /// <summary>
        /// Processing and rendering of end element tags
        /// </summary>
        /// <param name="xmlReader">XML reader</param>
        /// <param name="xmlWriter">XML writer</param>
        /// <param name="stack">Stack</param>
        /// <returns>ElementType received.</returns>
        private static ElementType RenderEndElement(XmlTextReader xmlReader, XmlTextWriter xmlWriter, Stack stack)
        {
            ElementType elementType = ParseElement(xmlReader.Name);

            switch (elementType)
            {
                case ElementType.Anchor:
                case ElementType.Bold:
                case ElementType.Brush:
                case ElementType.Font:
                case ElementType.Italic:
                case ElementType.Strikeout:
                case ElementType.Underline:
                    stack.Pop();
                    break;
            }

            // This is checked after the pop, so closing a tag inside a link writes an end element,
            // while closing the anchor itself does not. That matches the start tags, because the
            // anchor start tag is never written.
            if (((StackItem)stack.Peek()).IsLink)
            {
                xmlWriter.WriteEndElement();
            }

            return elementType;
        }

        private void RenderImage(StackItem stackItem, Graphics g, ref float offsetX, ref float offsetY)
        {
            float width;
            Image img = null;
            bool dispose = true;

            try
            {
                // A source starting with '#' is an index into ImageList and one starting with '$'
                // is an index into BitmapImages. Any other source is a file path joined directly
                // to BaseHref. An empty source throws IndexOutOfRangeException, which is not
                // caught.
                if (stackItem.Source[0] == '#')
                {
                    img = this.ImageList.Images[int.Parse(stackItem.Source.Remove(0, 1), 
                        CultureInfo.InvariantCulture)];
                }
                else if (stackItem.Source[0] == '$')
                {
                    img = (Bitmap)this.BitmapImages[int.Parse(stackItem.Source.Remove(0, 1), 
                        CultureInfo.InvariantCulture)];
                    // Bitmaps in BitmapImages are owned by the list and disposed in Dispose, so
                    // they must not be disposed after drawing.
                    dispose = false;
                }
                else
                {
                    img = new Bitmap(this.BaseHref + stackItem.Source);
                }

                // Images taller than the control are scaled to the control's height, keeping their
                // aspect ratio. For example, 100x200 drawn into a height of 50 gives a width of
                // 100 * 50 / 200 = 25.
                if (img.Height > Height)
                {
                    width = img.Width * ((float)Height / (float)img.Height);
                    g.DrawImage(img, new RectangleF(offsetX, offsetY, width, Height));
                }
                else
                {
                    g.DrawImage(img, new PointF(offsetX, offsetY));
                    width = img.Width;
                }
            }
            catch (ArgumentException e)
            {
                string msg = e.Message;
                width = 0;
            }
            finally
            {
                if (img != null)
                {
                    if (dispose)
                    {
                        img.Dispose();
                    }
                }
            }

            offsetX = offsetX + width;
        }

        private void RenderString(StackItem stackItem, Graphics g, ref float offsetX, ref float offsetY)
        {
            Brush textBrush = null;
            Brush backDropBrush = null;
            BrushType brushType = stackItem.BrushType;

            textBrush = new SolidBrush(stackItem.Color);

            using (StringFormat format = new StringFormat())
            {
                format.Trimming = StringTrimming.Word;
                string s = null;
                int charsFitted = 0;
                int linesFilled = 0, i = 0, length;

                length = stackItem.Text.Length;

                while (i != length)
                {
                    s = stackItem.Text.Substring(i, length - i);
                    // Each pass measures how much of the remaining text fits in one line between
                    // offsetX and the right edge. Trimming by word makes a break fall between
                    // words.
                    SizeF ret = g.MeasureString(s,
                        stackItem.Font,
                        new SizeF(ClientRectangle.Width - offsetX, stackItem.Font.Height),
                        format, out charsFitted, out linesFilled);

                    // Where nothing fits, the text moves to the next line; at the left padding at
                    // least one character is drawn.
                    if (charsFitted == 0)
                    {
                        if (offsetX > this._paddingX)
                        {
                            offsetX = this._paddingX;
                            offsetY = offsetY + (stackItem.Font.Height + 1);
                            continue;
                        }
                        charsFitted = 1;
                    }

                    // When everything fits, s is left as the full remainder, and its measured
                    // width advances offsetX so that the next run continues on the same line.
                    if (i + charsFitted != length)
                    {
                        s = stackItem.Text.Substring(i, charsFitted);
                    }

                    i += charsFitted;

                    g.DrawString(s, stackItem.Font, textBrush, offsetX, offsetY);

                    // Text is left over, so the next part starts on a new line at the left
                    // padding, one line height plus a pixel lower.
                    if (i != length)
                    {
                        // newline, update both offsets
                        offsetX = this._paddingX;
                        offsetY = offsetY + (stackItem.Font.Height + 1);
                    }
                    else
                    {
                        offsetX += ret.Width;
                    }
                }
            }

            textBrush.Dispose();
            textBrush = null;

            if (backDropBrush != null)
            {
                backDropBrush.Dispose();
                backDropBrush = null;
            }
        }

        private void Replace(string id, string s, WriteMethod method)
        {
            bool empty;
            bool replaced = false;
            // The id is matched on an id attribute of any element. The replacement text is written
            // straight after the start tag, and everything inside is skipped until an anchor end
            // tag.
            StringBuilder sb = new StringBuilder(Text.Length + s.Length);
            XmlTextReader xmlReader = new XmlTextReader(new StringReader(
                "<html>" + Text.Replace("&nbsp;", " ") + "</html>"), HtmlNameTable);
            XmlTextWriter xmlWriter = new XmlTextWriter(new StringWriter(sb,
                CultureInfo.InvariantCulture));

            xmlReader.XmlResolver = null;
            xmlReader.WhitespaceHandling = WhitespaceHandling.All;
            xmlWriter.Formatting = Formatting.None;

            while (xmlReader.Read())
            {
                switch (xmlReader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (!replaced)
                        {
                            if (xmlReader.IsEmptyElement)
                            {
                                empty = true;
                            }
                            else
                            {
                                empty = false;
                            }
                            xmlWriter.WriteStartElement(xmlReader.Name);
                            if (xmlReader.MoveToFirstAttribute())
                            {
                                do
                                {
                                    xmlWriter.WriteAttributeString(xmlReader.Name, xmlReader.Value);
                                    // The attribute name is matched without regard to case, but
                                    // the value must match exactly. Only the first element with a
                                    // matching id is replaced until the next anchor end tag.
                                    if (string.Compare(xmlReader.Name, "id", true, CultureInfo.InvariantCulture) == 0 && xmlReader.Value == id)
                                    {
                                        replaced = true;
                                    }
                                } while (xmlReader.MoveToNextAttribute());
                            } // if
                            if (replaced)
                            {
                                if (method == WriteMethod.WriteString)
                                {
                                    xmlWriter.WriteString(s);
                                }
                                else if (method == WriteMethod.WriteHtml)
                                {
                                    xmlWriter.WriteRaw(s);
                                }
                            } // if
                            if (empty)
                            {
                                xmlWriter.WriteEndElement();
                            } // if
                        }
                        break;

                    case XmlNodeType.Text:
                    case XmlNodeType.SignificantWhitespace:
                        if (!replaced)
                        {
                            xmlWriter.WriteString(xmlReader.Value);
                        }
                        break;

                    case XmlNodeType.EndElement:
                        // An anchor end tag ends the skipping, so the end tag of the replaced
                        // element is written, as are all later ones.
                        if (ParseElement(xmlReader.Name) == ElementType.Anchor)
                        {
                            replaced = false;
                        }
                        if (!replaced)
                        {
                            xmlWriter.WriteEndElement();
                        }
                        break;
                } // switch
            } // while
            xmlReader.Close();
            xmlWriter.Close();

            // strip off <html></html> tags ('<html>'.Length = 6 and '<html></html>'.Length = 13)
            _html = sb.ToString(6, sb.Length - 13);
        }

        public void ReplaceInnerHtml(string id, string innerHtml)
        {
            this.Replace(id, innerHtml, WriteMethod.WriteHtml);
        }

        public void ReplaceInnerText(string id, string innerText)
        {
            this.Replace(id, innerText, WriteMethod.WriteString);
        }

        /// <summary>
        /// Parse color method to convert hexadecimal values to color codes.
        /// </summary>
        /// <param name="color">Hexadecimal color value.</param>
        /// <returns>Corresponding color.</returns>
        private Color ParseColor(string color)
        {
            Color c;
            // "#RRGGBB" gives an opaque colour; for example, "#FF8000" is 255, 128, 0. A value
            // that is too short or not hex falls back to ForeColor. An empty string throws
            // IndexOutOfRangeException.
            if (color[0] == '#')
            {
                try
                {
                    c = Color.FromArgb(
                        int.Parse(color.Substring(1, 2), NumberStyles.AllowHexSpecifier, 
                        CultureInfo.InvariantCulture),
                        int.Parse(color.Substring(3, 2), NumberStyles.AllowHexSpecifier, 
                        CultureInfo.InvariantCulture),
                        int.Parse(color.Substring(5, 2), NumberStyles.AllowHexSpecifier, 
                        CultureInfo.InvariantCulture));
                }
                catch (ArgumentOutOfRangeException)
                {
                    c = ForeColor;
                }
                catch (FormatException)
                {
                    c = ForeColor;
                }
            }
            else
            {
                // Names are looked up as known colours. Unknown names fall back to ForeColor.
                c = Color.FromName(color);

                // if it's an invalid color, use the control's
                if (c.IsKnownColor == false)
                {
                    c = ForeColor;
                }
            }

            return c;
        }

        private static ElementType ParseElement(string name)
        {
            ElementType type = ElementType.Other;
            Array enums = Enum.GetValues(typeof(ElementType));

            // Every enum value is scanned without a break, so if two tags had the same name, the
            // last one would win. Names that are not listed map to Other.
            foreach (ElementType t in (ElementType[])enums)
            {
                FieldInfo f = t.GetType().GetField(t.ToString());
                TagAttribute[] attribs = (TagAttribute[])f.GetCustomAttributes(typeof(TagAttribute), false);
                if (attribs.Length > 0)
                {
                    if (String.Compare(attribs[0].Tag, name, true, CultureInfo.InvariantCulture) == 0)
                    {
                        type = t;
                    }
                }
            }

            return type;
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_LBUTTONDOWN)
            {
                // A press near the right edge, within a scrollbar's width, is passed on so that a
                // scrollbar can handle it.
                Point appClientCursorPos = PointToClient(new Point(Control.MousePosition.X, Control.MousePosition.Y));
                // User has clicked on the ScrollBar area
                if ((appClientCursorPos.X) >= (Width - SystemInformation.VerticalScrollBarWidth) && (appClientCursorPos.X) <= Width)
                {
                    base.WndProc(ref m);
                }
                else if (CurrentLinkRegion != null)
                {
                    // set the sender and call the event
                    OnLinkClicked(new LinkClickedEventArgs(
                        CurrentLinkRegion.Id,
                        CurrentLinkRegion.InnerText,
                        CurrentLinkRegion.InnerHtml));
                }
            }
            else
            {
                base.WndProc(ref m);
            }
        }

        /// <summary>
        /// Represents the parameters for the <b>LinkClicked</b> event.
        /// </summary>
        public class LinkClickedEventArgs : EventArgs
        {
            /// <summary>
            /// Holds the link id.
            /// </summary>
            private readonly string mId;

            /// <summary>
            /// Holds the inner text.
            /// </summary>
            private readonly string mInnerText;

            /// <summary>
            /// Holds the inner html.
            /// </summary>
            private readonly string mInnerHtml;

            /// <summary>
            /// Constructor to initialize all the class variables.
            /// </summary>
            /// <param name="id">String value.</param>
            /// <param name="innerText">String value.</param>
            /// <param name="innerHtml">String value.</param>
            public LinkClickedEventArgs(string id, string innerText, string innerHtml)
            {
                this.mId = id;
                this.mInnerText = innerText;
                this.mInnerHtml = innerHtml;
            } 

            /// <summary>
            /// Property for Id.
            /// </summary>
            public string Id
            {
                get
                {
                    return this.mId;
                }
            }

            /// <summary>
            /// Property for innerText.
            /// </summary>
            public string InnerText
            {
                get
                {
                    return this.mInnerText;
                }
            }

            /// <summary>
            /// Property for innerHtml.
            /// </summary>
            public string InnerHtml
            {
                get
                {
                    return this.mInnerHtml;
                }
            }
        } // LinkClickedEventArgs
    } // HtmlLabel
} // PellaLor.Enterprise.Windows.Controls
