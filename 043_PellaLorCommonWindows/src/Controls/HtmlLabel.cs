namespace PellaLor.Common.Windows.Controls
{
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Drawing;
    using System.Drawing.Design;
    using System.Drawing.Text;
    using System.Globalization;
    using System.IO;
    using System.Reflection;
    using System.Resources;
    using System.Security.Permissions;
    using System.Text;
    using System.Windows.Forms;
    using System.Windows.Forms.Design;
    using System.Xml;

    /// <summary>
    /// Renders text marked up with a subset of HTML in a Windows Forms application. It can
    /// display images from a Windows Forms ImageList, from the BitmapImages list, or from image
    /// files located relative to a user-specified base path (see BaseHref property).
    /// </summary>
    /// <remarks>
    /// The valid values for the HTML tags (elements) used by this control are DEGENERATE and NOT STANDARD!
    /// This control uses a subset of HTML tags. Some of the behaviors are different on this control than with
    /// HTML.
    /// <para>The following tags are supported and valid.
    /// <list type="table">
    /// <listheader>
    /// <term>Tag Name</term>
    /// <description>Tag Usage Description</description>
    /// </listheader>
    /// <item>
    /// <term>a</term>
    /// <description>
    /// <para>The A element formats text to display as a link. Use this element in conjunction with an
    /// event handler so something happens when the user clicks the link.</para>
    /// <c>&lt;a id="LinkName"&gt;Text to display&lt;/a&gt;</c>
    /// </description>
    /// </item>
    /// <item>
    /// <term>b</term>
    /// <description>
    /// <para>The B tag formats text to bold.</para>
    /// <c>&lt;b&gt;Text to bold&lt;/b&gt;</c>
    /// </description>
    /// </item>
    /// <item>
    /// <term>brush</term>
    /// <description>
    /// <para>The brush element takes a Type attribute (Default, LinearGradient or Shadow) and the
    /// attributes GradientAngle, StartingColor, EndingColor, Offset and ShadowColor. These values
    /// are parsed, but text is always drawn with a solid brush in the current color.</para>
    /// <c>&lt;brush type="Default"&gt;Text to display&lt;/brush&gt;</c>
    /// </description>
    /// </item>
    /// <item>
    /// <term>font</term>
    /// <description>
    /// <para>The font tag modifies the font face style and color characteristics.
    /// The Color attribute can be specified by HTML color name or using a hash
    /// tag specified hexidecimal number. For example the color navy could be specified
    /// by name as "Navy" or by hex as "#000080". The Face attribute must be
    /// a valid font family name such as "Impact" or "Tahoma".</para>
    /// <para>Additional Attributes:</para>
    /// <list type="table">
    /// <listheader>
    /// <term>Attribute</term>
    /// <description>Description</description>
    /// </listheader>
    /// <item>
    /// <term>Color</term>
    /// <description>Specifies the RGB color of the font being drawn. Takes
    /// an HTML name vales or hexidecimal color methods.</description>
    /// </item>
    /// <item>
    /// <term>Face</term>
    /// <description>Specifies the font family (face name) to draw the text in.</description>
    /// </item>
    /// </list>
    /// <code>&lt;font face="Times New Roman" color="#800000"&gt;Blah&lt;/font&gt;</code>
    /// </description>
    /// </item>
    /// <item>
    /// <term>i</term>
    /// <description>
    /// <para>The i tag draws italicized text.</para>
    /// <c>&lt;i&gt;This is italicized.&lt;/i&gt;</c>
    /// </description>
    /// </item>
    /// <item>
    /// <term>img</term>
    /// <description>
    /// <para>The img (image) tag draws inline an image from a file or from a list of images.</para>
    /// <para>Additional Attributes:</para>
    /// <list type="table">
    /// <listheader>
    /// <term>Attribute</term>
    /// <description>Description</description>
    /// </listheader>
    /// <item>
    /// <term>src</term>
    /// <description>Specifies the file path of the image relative to BaseHref. A value beginning
    /// with the hash mark (#) specifies the index in the ImageList, a value beginning with the
    /// dollar sign ($) specifies the index in BitmapImages.</description>
    /// </item>
    /// </list>
    /// <code>&lt;img src="#0"/&gt;</code>
    /// </description>
    /// </item>
    /// <item>
    /// <term>s</term>
    /// <description>
    /// <para>The s (strikeout) tag formats the enclosed text with a strikeout line.</para>
    /// <c>&lt;s&gt;strikeout this&lt;/s&gt;</c>
    /// </description>
    /// </item>
    /// <item>
    /// <term>u</term>
    /// <description>
    /// <para>The u (underline) tag formats the enclosed text with an underline.</para>
    /// <c>&lt;u&gt;underline this&lt;/u&gt;</c>
    /// </description>
    /// </item>
    /// </list>
    /// </para>
    /// </remarks>
    public sealed class HtmlLabel : Control
    {
        /// <summary>
        /// This is the window message value used when testing windows forms messages.
        /// </summary>
        private const int WM_LBUTTONDOWN = 0x201;

        #region Private Instance Variables

        // This stores the string to be drawn into the control with an HTML markup
        private string _html = string.Empty;

        // This value stores the base path for images
        private string _imageBaseHref = string.Empty;

        // This value store the default link color used by the control
        private Color _linkColor = Color.Blue;

        // This value stores the current link which is currently being hovered at
        private LinkRegion _currentLinkRegion = null;

        // This value stores the foreground color
        private SolidBrush _foreColorBrush = null;

        // The LinkRegions of the HtmlLabel control
        private LinkRegion[] _htmlLinkRegions = null;

        // This NameTable stores HTML Tags.
        private NameTable _htmlNameTable = null;

        // ImageList to use for images in html
        private ImageList _imageList;
        private ArrayList _bitmapImages;

        // This value specifies the text rendering hint quality for drawn text.
        private TextRenderingHint _textRenderingHint = TextRenderingHint.SystemDefault;

        // Internal padding for text - X padding
        private int _paddingX = 0;

        // Internal padding for text - Y padding
        private int _paddingY = 0;

        private BorderStyle _borderStyle = BorderStyle.None;

        #endregion

        #region Public Events
        
        /// <summary>
        /// Occurs when a link has been clicked.
        /// </summary>
        [Category("HtmlLabel")]
        [Description("Occurs when a link has been clicked.")]
        public event HtmlLabelLinkClickedEventHandler LinkClicked;
        #endregion

        #region Constructors
        
        /// <summary>
        /// Initializes a new instance of the HtmlLabel control.
        /// </summary>
        public HtmlLabel() : this("")
        {
        }

        /// <summary>
        /// Initializes a new instance of the HtmlLabel control with specified body text.
        /// </summary>
        public HtmlLabel(string body)
        {
            _html = body;

            // Allow a transparent background color.
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// X Padding of text
        /// </summary>
        [Category("HtmlLabel")]
        [DefaultValue(typeof(int), "0")]
        [Description("X Padding of text")]
        public int PaddingX
        {
            get { return _paddingX; }
            set { _paddingX = value; }
        }

        /// <summary>
        /// Y Padding of text
        /// </summary>
        [Category("HtmlLabel")]
        [DefaultValue(typeof(int), "0")]
        [Description("Y Padding of text")]
        public int PaddingY
        {
            get { return _paddingY; }
            set { _paddingY = value; }
        }

        /// <summary>
        /// Gets/Sets the text HTML to display.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1011:ConsiderPassingBaseTypesAsParameters", Justification = "Really should be string.")]
        public string Text
        {
            get
            {
                return _html;
            }

            set
            {
                _html = value;
                Invalidate();

                // This update call is used to force the control to redraw now.
                Update();
            }
        }

        /// <summary>
        /// Gets and sets the ForeColorBrush.
        /// </summary>
        private SolidBrush ForeColorBrush
        {
            get
            {
                return _foreColorBrush;
            }

            set
            {
                _foreColorBrush = value;
            }
        }

        /// <summary>
        /// Gets and sets the default link color.
        /// </summary>
        [Category("HtmlLabel")]
        [Description("The default color of text marking links.")]
        [DefaultValue(typeof(Color), "Blue")]
        public Color LinkColor
        {
            get
            {
                return _linkColor;
            }

            set
            {
                _linkColor = value;
            }
        }

        /// <summary>
        /// Gets the LinkRegions.
        /// </summary>
        private LinkRegion[] LinkRegions
        {
            get
            {
                return _htmlLinkRegions;
            }
        }

        /// <summary>
        /// Gets the HTML NameTable
        /// </summary>
        private NameTable HtmlNameTable
        {
            get
            {
                if (_htmlNameTable == null)
                {
                    _htmlNameTable = new NameTable();

                    _htmlNameTable.Add("a");
                    _htmlNameTable.Add("b");
                    _htmlNameTable.Add("brush");
                    _htmlNameTable.Add("color");
                    _htmlNameTable.Add("face");
                    _htmlNameTable.Add("font");
                    _htmlNameTable.Add("html");
                    _htmlNameTable.Add("id");
                    _htmlNameTable.Add("img");
                    _htmlNameTable.Add("src");
                }

                return _htmlNameTable;
            }
        }

        /// <summary>
        /// Gets and sets the ImageList when rendering ImageList hashtag sources.
        /// </summary>
        [Description("The ImageList to use when displaying images in the control.")]
        [Category("HtmlLabel")]
        public ImageList ImageList
        {
            get
            {
                if (_imageList == null)
                {
                    _imageList = new ImageList();
                }

                return _imageList;
            }

            set
            {
                _imageList = value;
            }
        }

        /// <summary>
        /// Bitmaps added to this list are owned by the control and disposed with it. "$n" in an img
        /// src selects item n. Items must be Bitmap objects, because Dispose and RenderImage cast
        /// them to Bitmap.
        /// </summary>
        public ArrayList BitmapImages
        {
            get
            {
                if (_bitmapImages == null)
                {
                    _bitmapImages = new ArrayList();
                }

                return _bitmapImages;
            }
            
        }

        /// <summary>
        /// Gets and sets the BaseHref used for images when rendering HTML.
        /// </summary>
        [Description("The base path for images.")]
        [Category("HtmlLabel")]
        [DefaultValue("")]
        [Editor(typeof(FolderNameEditor), typeof(UITypeEditor))]
        public string BaseHref
        {
            get
            {
                return _imageBaseHref;
            }

            set
            {
                _imageBaseHref = value;
            }
        }

        /// <summary>
        /// Gets and sets the current LinkRegion.
        /// </summary>
        private LinkRegion CurrentLinkRegion
        {
            get
            {
                return _currentLinkRegion;
            }

            set
            {
                _currentLinkRegion = value;
            }
        }

        /// <summary>
        /// Gets the cursor to show the link
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override Cursor Cursor
        {
            get
            {
                return base.Cursor;
            }
        }
        /// <summary>
        /// Gets/Sets the quality of text rendering.
        /// </summary>
        [Description("Specifies the quality of text rendering.")]
        [DefaultValue(typeof(TextRenderingHint), "SystemDefault")]
        [Category("HtmlLabel")]
        public TextRenderingHint TextRenderingHint
        {
            get
            {
                return _textRenderingHint;
            }

            set
            {
                _textRenderingHint = value;
            }
        }

        #endregion

        #region Public Methods
        /// <summary>
        /// Disposes of the resources, other than memory, used by the Control.
        /// </summary>
        /// <param name="disposing">Typical Dispose parameter to determine if resources being cleaned should be disposed or finalized.</param>
        protected override void Dispose(bool disposing)
        {
            // Dispose of the foregroundbrush
            if (ForeColorBrush != null)
            {
                ForeColorBrush.Dispose();
            }

            // Dispose of all bitmaps in the BitmapList
            foreach(Bitmap bitmap in BitmapImages)
            {
                if (bitmap != null)
                {
                    bitmap.Dispose();
                }
            }

            // Clear the BitmapList
            _bitmapImages.Clear();
            
            base.Dispose(disposing);
        }
        #endregion

        #region Protected (etc) Methods

        /// <summary>
        /// This triggers the LinkClicked event.
        /// </summary>
        /// <param name="e">The EventArgs</param>
        private void OnLinkClicked(LinkClickedEventArgs e)
        {
            if (LinkClicked != null)
            {
                LinkClicked(this, e);
            }        
        }

        /// <summary>
        /// This is called when the mouse leaves the area of the Control. Default method handling is performed.
        /// </summary>
        /// <param name="e">The EventArgs</param>
        protected override void OnMouseLeave(EventArgs e)
        {
            // Change the CurrentCursor back to the normal default value indicating its a normal area.
            Cursor.Current = Cursors.Default;

            base.OnMouseLeave(e);        
        }

        /// <summary>
        /// This method is called when the mouse is moved over the Control.
        /// A calculation is done to determine where the mouse position is
        /// relative in the Control. This is used to indicate a change in
        /// cursors and indicate that a certain area is a link.
        /// </summary>
        /// <param name="e">MouseEventArgs</param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            // The regions are those recorded in the last paint, so a hit test before the first
            // paint finds nothing.
            if (LinkRegions != null)
            {
                PointF mPoint = new Point(e.X, e.Y);

                // Set the current cursor to the normal link state.
                Cursor.Current = Cursors.Default;

                // Set the CurrentLinkRegion to default (no link region).
                CurrentLinkRegion = null;

                // If a linkregion contains the mouse point set what the cursor is and what the current link region is
                foreach (LinkRegion region in LinkRegions)
                {
                    // The first matching region wins if regions overlap.
                    if (region.Bounds.Contains(mPoint))
                    {
                        // Because the mouse is being hovered on a link we change the cursor to the active state, and
                        // set the current link region to the current region being tested.
                        Cursor.Current = Cursors.Hand;
                        CurrentLinkRegion = region;
                        break;
                    }                        
                } 
            }

            base.OnMouseMove(e);
        }
        #endregion

        #region Protected (etc) Event Callbacks

        /// <summary>
        /// The OnPaint method is called during the paint cycle of the Windows Forms control to
        /// allow the control to update its display.
        /// </summary>
        /// <param name="e">The PaintEventArgs of the event.</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            // ensure foregroundbrush is created
            if (ForeColorBrush == null)
            {
                // The brush is created once from the ForeColor at the first paint. Text drawing
                // makes its own brush from each item's color instead.
                ForeColorBrush = new SolidBrush(ForeColor);
            }

            // Render the HTML
            Render(e.Graphics, this._html, out this._htmlLinkRegions);
        }

        /// <summary>
        /// This method is called for automatic rendering of the HTML into the control.
        /// </summary>
        /// <param name="g">The Graphics object.</param>
        /// <param name="html">The string value containing the HTML to render.</param>
        /// <param name="linkRegions">An Array of area regions defining clickable areas within the control.</param>
        private void Render(Graphics g, string html, out LinkRegion[] linkRegions)
        {
            StringBuilder buffer = new StringBuilder(html.Length);
            LinkRegion linkRegion = null;
            ArrayList linkRegionArrayList = new ArrayList();
            float offsetX = _paddingX;
            float offsetY = _paddingY;

            Stack stack = new Stack();
            StackItem stackItem = new StackItem(this.Font, this.ForeColor);

            XmlTextReader xmlReader = null;
            XmlTextWriter xmlWriter = null;

            linkRegions = null;
            stack.Push(stackItem);

            try
            {
                // Create a XML text reader to read the specified HTML.
                xmlReader = new XmlTextReader(new StringReader("<html>" + html.Replace("&nbsp;", " ") + "</html>"), this.HtmlNameTable);
                xmlReader.WhitespaceHandling = WhitespaceHandling.None;
               
                // Create an internal XML text writer for internal processing of elements. Used to create the inner HTML during anchors.
                xmlWriter = new XmlTextWriter(new StringWriter(buffer, CultureInfo.InvariantCulture));

                while (xmlReader.Read())
                {
                    switch (xmlReader.NodeType)
                    {
                        case XmlNodeType.Element:

                            // This is an element. {Bold, Italic, etc}. This controls whether an element to render in the render method or act upon.
                            switch (RenderElement(xmlReader, xmlWriter, stack, ref offsetX, ref offsetY))
                            {
                                case ElementType.Anchor:
                                    // This defines new link region. Create a link region object to be added once the
                                    // anchor string has been measured. We have to reset the link region size as it is
                                    // being drawn at the initial rendering.
                                    linkRegion = new LinkRegion();
                                    // The anchor's own stack item was pushed by RenderElement, so
                                    // Peek returns it and gives the id just read from the tag.
                                    linkRegion.Id = ((StackItem)stack.Peek()).Id;
                                    // The height comes from the local stackItem, which is the last
                                    // text run or the base item, not from the anchor's font. Width
                                    // starts at zero and is filled in when the closing tag is
                                    // reached.
                                    linkRegion.Bounds = new RectangleF(offsetX, offsetY, 0, stackItem.Font.Height);
                                    linkRegion.InnerText = string.Empty;
                                    linkRegion.InnerHtml = string.Empty;
                                    break;

                                case ElementType.Image:
                                    if (((StackItem)stack.Peek()).IsImage)
                                    {
                                        // Draw the image now as stacking an image inline with text is not feasible.
                                        RenderImage((StackItem)stack.Peek(), g, ref offsetX, ref offsetY);

                                        // The Pop can be done immediately as there are no child nodes in images.
                                        stack.Pop();
                                    }
                                    break;

                                case ElementType.Break:
                                    
                                    // This sets the text location to the normal margin and moves to the next line.
                                    offsetX = _paddingX;
                                    // The line advance uses the font of the most recent text run,
                                    // not the font on top of the stack.
                                    offsetY += stackItem.Font.Height + 1;
                                    break;

                                case ElementType.Paragraph:
                                    
                                    // This sets the text location to the normal margin, adds a single break with a specific offset, then adds a break.
                                    offsetX = _paddingX;
                                    // A paragraph advances by one and a half lines, truncated to
                                    // whole pixels; for example, a font height of 13 gives (13 +
                                    // 1) * 1.5 = 21.
                                    offsetY += (int)((stackItem.Font.Height + 1) * 1.5);
                                    break;
                            }

                            break;

                        case XmlNodeType.Text:
                        case XmlNodeType.Whitespace:

                            // This is a block(text) of text to render.
                            // Clone the actual StackItem to preserve the formatting for the internal StackItem being analyzed.
                            stackItem = ((StackItem)stack.Peek()).Clone();
                            stackItem.Text = xmlReader.Value;

                            // Only text inside a link is added to the link's inner text and copied
                            // to the writer, which builds the InnerHtml reported when the link is
                            // clicked.
                            if (stackItem.IsLink == true)
                            {
                                linkRegion.InnerText += xmlReader.Value;
                                xmlWriter.WriteString(xmlReader.Value);
                            }
                            // Render the string
                            RenderString(stackItem, g, ref offsetX, ref offsetY);
                            break;

                        case XmlNodeType.EndElement:

                            // This is the ending element {Bold, Italic, etc}.
                            // The same switch statement as the XmlNodeType.Element case.
                            switch (RenderEndElement(xmlReader, xmlWriter, stack))
                            {
                                case ElementType.Anchor:
                                    linkRegion.InnerHtml = buffer.ToString();
                                    buffer.Length = 0;
                                    // The width is measured from where the anchor started to the
                                    // current pen position, so it is only correct when the link
                                    // text stays on one line. After a wrap, offsetX has gone back
                                    // to the margin and the width can come out small or negative.
                                    linkRegion.Bounds = new RectangleF(linkRegion.Bounds.X, linkRegion.Bounds.Y, offsetX - linkRegion.Bounds.X, linkRegion.Bounds.Height);
                                    linkRegionArrayList.Add(linkRegion);
                                    break;
                                
                                case ElementType.Paragraph:

                                    // This sets the text location to the normal margin, adds a single break with a specific offset, then adds a break.
                                    offsetX = _paddingX;
                                    offsetY += (int)((stackItem.Font.Height + 1) * 1.5);
                                    break;
                                    
                                case ElementType.Break:
                                case ElementType.Bold:
                                case ElementType.Brush:
                                case ElementType.Font:
                                case ElementType.Image:
                                case ElementType.Other:
                                case ElementType.Italic:
                                case ElementType.Strikeout:
                                case ElementType.Underline:
                                    break;
                            }

                            break;

                        case XmlNodeType.Attribute:
                            break;

                        case XmlNodeType.SignificantWhitespace:
                            break;

                        default:
                            break;
                    }
                }
            }
            catch(XmlException xmle)
            {
                string messageText = xmle.Message;
            }
            finally
            {
                // Only the reader is closed here; the writer writes into the in-memory buffer.
                xmlReader.Close();
            }

            linkRegions = (LinkRegion[])linkRegionArrayList.ToArray(typeof(LinkRegion));
        }


        /// <summary>
        /// This method is used by the OnRender to iterate through the nodes in the HTML string and render appropriately.
        /// </summary>
        /// <param name="xmlReader">Reference to the XmlTextReader containing the input HTML value.</param>
        /// <param name="xmlWriter">Reference to the XmlTextWriter used for generating the InnerHTML for LinkRegions.</param>
        /// <param name="stack">Reference to the current Stack of used styles.</param>
        /// <param name="offsetX">The X offset to start the rendering.</param>
        /// <param name="offsetY">The Y offset to start the rendering.</param>
        /// <returns>The current ElementType of the RenderElement being handled.</returns>
        private ElementType RenderElement(XmlTextReader xmlReader, XmlTextWriter xmlWriter, Stack stack, ref float offsetX, ref float offsetY)
        {
            bool isEmptyElement = xmlReader.IsEmptyElement;
            bool writeStartElement = true;
            // The new style is a copy of the current top item, so nested tags inherit and add to
            // the enclosing formatting.
            StackItem stackItem = ((StackItem)stack.Peek()).Clone();
            ElementType elementType = ParseElement(xmlReader.Name);

            switch (elementType)
            {
                case ElementType.Anchor:
                    RenderElementAnchor(xmlReader, stack, stackItem);
                    writeStartElement = false;
                    break;

                case ElementType.Bold:
                    // Each style tag combines its flag with the inherited style, so
                    // <b><i>x</i></b> draws bold italic. This creates a new Font on every element
                    // during every paint.
                    stackItem.Font = new Font(stackItem.Font, stackItem.Font.Style | FontStyle.Bold);
                    stack.Push(stackItem);
                    break;

                case ElementType.Brush:
                    RenderElementBrush(xmlReader, stack, stackItem);
                    writeStartElement = false;
                    break;

                case ElementType.Font:
                    RenderElementFont(xmlReader, xmlWriter, stack, stackItem);
                    writeStartElement = false;
                    break;

                case ElementType.Image:
                    RenderElementImage(xmlReader, xmlWriter, stack, stackItem);
                    writeStartElement = false;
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

            // Elements with their own render method are not written here.
            if (writeStartElement && stackItem.IsLink == true)
            {
                xmlWriter.WriteStartElement(xmlReader.Name);

                if (xmlReader.HasAttributes)
                {
                    if (xmlReader.MoveToFirstAttribute())
                    {
                        do
                        {
                            xmlWriter.WriteAttributeString(xmlReader.Name, xmlReader.Value);
                        } while (xmlReader.MoveToNextAttribute());
                    }
                }
            }

            if (stackItem.IsLink == true)
            {
                // An empty element such as <br/> has no EndElement node, so its end tag has to be
                // written here.
                if (isEmptyElement == true)
                {
                    xmlWriter.WriteEndElement();
                }
            }

            return elementType;
        }


        /// <summary>
        /// Renders an Element type Anchor during render method.
        /// </summary>
        /// <param name="xmlReader">Reference to the XmlTextReader containing the input HTML value.</param>
        /// <param name="stack">Reference to the current Stack of used styles.</param>
        /// <param name="stackItem">Reference to the current StackItem being used during this element method.</param>
        private void RenderElementAnchor(XmlTextReader xmlReader, Stack stack, StackItem stackItem)
        {
            // Anchors cannot be nested. A nested anchor raises an ArgumentException, which is not
            // an XmlException, so it is not caught in Render and leaves OnPaint.
            if (((StackItem)stack.Peek()).IsLink == true)
            {
                ResourceManager rm = new ResourceManager(typeof(HtmlLabel));
                throw new ArgumentException(rm.GetString("NestedAnchorError"));
            }

            if (xmlReader.HasAttributes)
            {
                if (xmlReader.MoveToFirstAttribute())
                {
                    do
                    {
                        switch (xmlReader.Name.ToLower(CultureInfo.InvariantCulture))
                        {
                            case "id":
                                if (xmlReader.ReadAttributeValue() == true)
                                {
                                    if (xmlReader.NodeType == XmlNodeType.Text)
                                    {
                                        // An anchor becomes a link only when it has an id; without
                                        // one it still pushes an item that looks the same as its
                                        // parent.
                                        stackItem.Color = LinkColor;
                                        stackItem.Font = new Font(stackItem.Font, stackItem.Font.Style | FontStyle.Underline);
                                        stackItem.Id = xmlReader.Value;
                                        stackItem.IsLink = true;
                                    }
                                }
                                break;
                        }
                    } while (xmlReader.MoveToNextAttribute());
                }
            }

            stack.Push(stackItem);
        }


        /// <summary>
        /// Renders an Element type Brush during render method.
        /// </summary>
        /// <param name="xmlReader">Reference to the XmlTextReader containing the input HTML value.</param>
        /// <param name="stack">Reference to the current Stack of used styles.</param>
        /// <param name="stackItem">Reference to the current StackItem being used during this element method.</param>
        private void RenderElementBrush(XmlTextReader xmlReader, Stack stack, StackItem stackItem)
        {
            if (xmlReader.HasAttributes)
            {
                if (xmlReader.MoveToFirstAttribute())
                {
                    do
                    {
                        switch (xmlReader.Name.ToLower(CultureInfo.InvariantCulture))
                        {
                            case "type":
                                if (xmlReader.ReadAttributeValue() == true)
                                {
                                    // Enum.Parse ignores case but throws on an unknown type name.
                                    // The gradient angle and offset below fall back to 0 on a parse
                                    // failure.
                                    stackItem.BrushType = (BrushType)System.Enum.Parse(typeof(BrushType), xmlReader.Value, true);
                                }
                                break;

                            case "shadowcolor":
                                if (xmlReader.ReadAttributeValue() == true)
                                {
                                    stackItem.ShadowColor = ParseColor(xmlReader.Value);
                                }
                                break;

                            case "startingcolor":
                                if (xmlReader.ReadAttributeValue() == true)
                                {
                                    stackItem.StartingColor = ParseColor(xmlReader.Value);
                                }
                                break;

                            case "endingcolor":
                                if (xmlReader.ReadAttributeValue() == true)
                                {
                                    stackItem.EndingColor = ParseColor(xmlReader.Value);
                                }
                                break;

                            case "gradientangle":
                                if (xmlReader.ReadAttributeValue() == true)
                                {
                                    try
                                    {
                                        stackItem.GradientAngle = float.Parse(xmlReader.Value, CultureInfo.InvariantCulture);
                                    }
                                    catch (FormatException)
                                    {
                                        stackItem.GradientAngle = 0;
                                    }
                                }
                                break;

                            case "offset":
                                if (xmlReader.ReadAttributeValue() == true)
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
                                break;
                        }
                    }
                    while (xmlReader.MoveToNextAttribute());
                }
            }

            stack.Push(stackItem);
        }


        /// <summary>
        /// Renders an Element type Font during render method.
        /// </summary>
        /// <param name="xmlReader">Reference to the XmlTextReader containing the input HTML value.</param>
        /// <param name="xmlWriter">Reference to the XmlTextWriter used for generating the InnerHTML for LinkRegions.</param>
        /// <param name="stack">Reference to the current Stack of used styles.</param>
        /// <param name="stackItem">Reference to the current StackItem being used during this element method.</param>
        private void RenderElementFont(XmlTextReader xmlReader, XmlTextWriter xmlWriter, Stack stack, StackItem stackItem)
        {
            // Font start tags are written to the inner HTML here because RenderElement skips this
            // element type.
            if (stackItem.IsLink == true)
            {
                xmlWriter.WriteStartElement(xmlReader.Name);
            }

            if (xmlReader.HasAttributes)
            {
                if (xmlReader.MoveToFirstAttribute())
                {
                    do
                    {
                        if (stackItem.IsLink == true)
                        {
                            xmlWriter.WriteAttributeString(xmlReader.Name, xmlReader.Value);
                        }

                        switch (xmlReader.Name.ToLower(CultureInfo.InvariantCulture))
                        {
                            case "face":
                                if (xmlReader.ReadAttributeValue() == true)
                                {
                                    if (xmlReader.NodeType == XmlNodeType.Text)
                                    {
                                        // Only the face changes; size and style are kept from the
                                        // inherited font.
                                        stackItem.Font = new Font(xmlReader.Value, stackItem.Font.Size, stackItem.Font.Style);
                                    }
                                }

                                break;

                            case "color":
                                if (xmlReader.ReadAttributeValue() == true)
                                {
                                    if (xmlReader.NodeType == XmlNodeType.Text)
                                    {
                                        stackItem.Color = ParseColor(xmlReader.Value);
                                    }
                                }

                                break;
                        }
                    } while (xmlReader.MoveToNextAttribute());
                }
            }

            stack.Push(stackItem);
        }


        /// <summary>
        /// Renders an Element type Image during render method.
        /// </summary>
        /// <param name="xmlReader">Reference to the XmlTextReader containing the input HTML value.</param>
        /// <param name="xmlWriter">Reference to the XmlTextWriter used for generating the InnerHTML for LinkRegions.</param>
        /// <param name="stack">Reference to the current Stack of used styles.</param>
        /// <param name="stackItem">Reference to the current StackItem being used during this element method.</param>
        private static void RenderElementImage(XmlTextReader xmlReader, XmlTextWriter xmlWriter, Stack stack, StackItem stackItem)
        {
            if (stackItem.IsLink == true)
            {
                xmlWriter.WriteStartElement(xmlReader.Name);
            }

            if (xmlReader.HasAttributes)
            {
                if (xmlReader.MoveToFirstAttribute())
                {
                    do
                    {
                        if (stackItem.IsLink == true)
                        {
                            xmlWriter.WriteAttributeString(xmlReader.Name, xmlReader.Value);
                        }

                        switch (xmlReader.Name.ToLower(CultureInfo.InvariantCulture))
                        {
                            case "src":
                                if (xmlReader.ReadAttributeValue() == true)
                                {
                                    if (xmlReader.NodeType == XmlNodeType.Text)
                                    {
                                        stackItem.Source = xmlReader.Value;
                                        stackItem.IsImage = true;
                                        // The item is pushed only once a src value is read. An img
                                        // tag without src pushes nothing, and Render then draws
                                        // and pops nothing.
                                        stack.Push(stackItem);
                                    }
                                }
                                break;
                        }
                    } while (xmlReader.MoveToNextAttribute());
                }
            }
        }


        /// <summary>
        /// This is the render handling of an XmlElementEnd.
        /// </summary>
        /// <param name="xmlReader">Reference to the XmlTextReader containing the input HTML value.</param>
        /// <param name="xmlWriter">Reference to the XmlTextWriter used for generating the InnerHTML for LinkRegions.</param>
        /// <param name="stack">Reference to the current Stack of used styles.</param>
        /// <returns>The current ElementType type of the element being handled.</returns>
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
                    // Only elements that pushed a stack item on the way in are popped here. img
                    // pops itself in Render, and br and p never push one. The base item pushed in
                    // Render is never popped, so Peek below always has an item.
                    stack.Pop();
                    break;

                default:
                    break;
            }

            // The end tag is copied to the inner HTML only while still inside a link after the
            // pop. Because of this, the anchor's own closing tag is not written, which matches its
            // start tag never being written.
            if (((StackItem)stack.Peek()).IsLink == true)
            {
                xmlWriter.WriteEndElement();
            }

            return elementType;
        }


        /// <summary>
        /// This method is called to render an image from a StackItem.
        /// </summary>
        /// <param name="stackItem">The item at the top of the stack.</param>
        /// <param name="g">Reference to the Graphics element to render on.</param>
        /// <param name="offsetX">The current offset of drawing in the x plane.</param>
        /// <param name="offsetY">The current offset of drawing in the y plane.</param>
        private void RenderImage(StackItem stackItem, Graphics g, ref float offsetX, ref float offsetY)
        {
            float width;
            Image bitmap = null;
            bool handleShutdown = true;

            try
            {
                // At this point no matter where the image came from it must be converted to System.Drawing.Bitmap
                if (stackItem.Source[0] == '#')
                {
                    // "#n" selects ImageList image n; for example, "#0" is the first image.
                    bitmap = ImageList.Images[int.Parse(stackItem.Source.Remove(0, 1), CultureInfo.InvariantCulture)];
                }
                else if (stackItem.Source[0] == '$')
                {
                    // Images from BitmapImages are owned by the list and disposed with the control.
                    bitmap = (Bitmap)(BitmapImages[int.Parse(stackItem.Source.Remove(0, 1), CultureInfo.InvariantCulture)]);
                    // Bitmaps from BitmapImages belong to the list and are disposed with the
                    // control, so they must not be disposed after drawing.
                    handleShutdown = false;
                }
                else
                {
                    // Revert to file system based Jpeg or Gif
                    bitmap = new System.Drawing.Bitmap(this.BaseHref + stackItem.Source);
                }

                // Check to see if the height of the Bitmap is greater than our control, scale the image
                if (bitmap.Height > this.Height)
                {
                    width = bitmap.Width * ((float)this.Height / bitmap.Height);
                    g.DrawImage(bitmap, new RectangleF(offsetX, offsetY, width , this.Height));
                }
                else
                {
                    g.DrawImage(bitmap, new PointF(offsetX, offsetY));
                    width = bitmap.Width;
                }
            }
            catch (ArgumentException argumentException)
            {
                string messageText = argumentException.Message;
                width = 0;
            }
            finally
            {
                if (bitmap != null)
                {
                    if (handleShutdown == true)
                    {
                        // ImageList.Images hands back its own copy of the image, so disposing it
                        // here does not affect the list. The same applies to file-loaded bitmaps.
                        bitmap.Dispose();
                    }
                }
            }

            // Update the drawing location
            offsetX += width;            
        }


        /// <summary>
        /// This method is called by the control to render text from a StackItem.
        /// </summary>
        /// <param name="stackItem">The item containing the text to render.</param>
        /// <param name="g">Reference to the Graphics element to render on.</param>
        /// <param name="offsetX">The current offset of drawing in the x plane.</param>
        /// <param name="offsetY">The current offset of drawing in the y plane.</param>
        private void RenderString(StackItem stackItem, Graphics g, ref float offsetX, ref float offsetY)
        {
            Brush drawingBrush = null;
            Brush backingBrush = null;

            drawingBrush = new SolidBrush(stackItem.Color);
            
            using (StringFormat stringFormat = new StringFormat())
            {
                stringFormat.Trimming = StringTrimming.Word;

                string textSubstring = null;
                int charactersFilled = 0;
                int linesFilled = 0;
                int index = 0;
                int length = stackItem.Text.Length;

                // If nothing fits, for example when offsetX is already at or past the right edge,
                // drawing moves to the next line, and at the margin at least one character is drawn.
                while(index!=length)
                {
                    textSubstring = stackItem.Text.Substring(index, length-index);
                    // The text is measured in a box one line high and as wide as the space left
                    // after offsetX, so charactersFilled is how much of the text fits on the
                    // current line, broken at a word boundary.
                    SizeF sizeF = g.MeasureString(textSubstring, stackItem.Font, new SizeF(this.ClientRectangle.Width - offsetX, stackItem.Font.Height), stringFormat, out charactersFilled, out linesFilled);
                    if (charactersFilled == 0)
                    {
                        if (offsetX > _paddingX)
                        {
                            offsetX = _paddingX;
                            offsetY += (stackItem.Font.Height + 1);
                            continue;
                        }
                        charactersFilled = 1;
                    }
                    if (index + charactersFilled != length)
                    {
                        textSubstring = stackItem.Text.Substring(index, charactersFilled);
                    }
                    index += charactersFilled;

                    g.DrawString(textSubstring, stackItem.Font, drawingBrush, offsetX, offsetY);

                    if (index != length)
                    {
                        // After a partial line, drawing moves to the left margin of the next line
                        // and continues with the remaining text.
                        offsetX = _paddingX;
                        offsetY += (stackItem.Font.Height + 1);
                    }
                    else
                    {
                        // Only the final piece moves the pen sideways, so the next run continues
                        // on the same line.
                        offsetX += sizeF.Width;
                    }
                }

                // Clean-up
                drawingBrush.Dispose();
                drawingBrush = null;

                if (backingBrush != null)
                {
                    backingBrush.Dispose();
                    backingBrush = null;
                }
            }
        }


        /// <summary>
        /// Replaces a section of html in the internal Text representation with another block of html or text.
        /// </summary>
        /// <param name="id">Where 'id' is the anchor name/id specified in the orginal text.</param>
        /// <param name="s">String to replace the current text with.</param>
        /// <param name="method">Specifies whether the replacement is written as text or as HTML.</param>
        private void Replace(string id, string s, WriteMethod method)
        {
            bool isEmptyElement;
            bool foundTags = false;

            StringBuilder buffer = new StringBuilder(this.Text.Length + s.Length);
            // The text is wrapped in a single root element because an XML reader rejects fragments
            // with more than one top-level node; the same wrapper is stripped again when the
            // result is stored.
            XmlTextReader xmlReader = new XmlTextReader(new StringReader("<html>" + this.Text.Replace("&nbsp;", " ") + "</html>"), this.HtmlNameTable);
            XmlTextWriter xmlWriter = new XmlTextWriter(new StringWriter(buffer, CultureInfo.InvariantCulture));

            xmlReader.WhitespaceHandling = WhitespaceHandling.None;
            xmlWriter.Formatting = Formatting.None;

            while (xmlReader.Read())
            {
                switch (xmlReader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (foundTags == false)
                        {
                            if (xmlReader.IsEmptyElement)
                            {
                                isEmptyElement = true;
                            }
                            else
                            {
                                isEmptyElement = false;
                            }

                            xmlWriter.WriteStartElement(xmlReader.Name);

                            if (xmlReader.MoveToFirstAttribute())
                            {
                                do
                                {
                                    xmlWriter.WriteAttributeString(xmlReader.Name, xmlReader.Value);

                                    // The id is matched case-insensitively on the attribute name
                                    // but exactly on the value. Once it matches, the replacement
                                    // is written straight after the start tag, and everything up
                                    // to the next closing anchor is skipped.
                                    if (string.Compare(xmlReader.Name, "id", true, CultureInfo.InvariantCulture) == 0 && xmlReader.Value == id)
                                    {
                                        foundTags = true;
                                    }
                                } while (xmlReader.MoveToNextAttribute());
                            }

                            if (foundTags == true)
                            {
                                if (method == WriteMethod.WriteString)
                                {
                                    // Write the replacement text (s)
                                    xmlWriter.WriteString(s);
                                }
                                else if (method == WriteMethod.WriteHtml)
                                {
                                    // Write the replacement text (s)
                                    xmlWriter.WriteRaw(s);
                                }
                            }

                            if (isEmptyElement == true)
                            {
                                xmlWriter.WriteEndElement();
                            }
                        }
                        break;

                    case XmlNodeType.Text:
                    case XmlNodeType.Whitespace:
                        if (foundTags == false)
                        {
                            xmlWriter.WriteString(xmlReader.Value);
                        }
                        break;
                        
                    case XmlNodeType.EndElement:
                        // Any closing anchor ends the skipped section, so the replacement only
                        // stays well-formed when the matched element is itself an anchor that
                        // contains no other anchor.
                        if (ElementType.Anchor == ParseElement(xmlReader.Name))
                        {
                            foundTags = false;
                        }

                        // While skipping, end tags are dropped as well as text and start tags, so
                        // the writer's open elements stay balanced with the start tags it actually
                        // wrote.
                        if (foundTags == false)
                        {
                            xmlWriter.WriteEndElement();
                        }

                        break;

                    case XmlNodeType.Attribute:
                        break;

                    case XmlNodeType.SignificantWhitespace:
                        break;

                    default:
                        break;
                }
            }

            xmlReader.Close();
            xmlWriter.Close();

            // The buffer holds the whole rewritten document wrapped in the outer element; skipping
            // 6 characters drops the leading "<html>" and taking Length - 13 drops both that and
            // the trailing "</html>" (6 + 7 = 13). For "<html>x</html>" (length 14) this yields
            // "x". Unlike the Text setter, this assignment does not invalidate the control, so the
            // change shows only on the next paint.
            this._html = buffer.ToString(6, buffer.Length - 13);
        }


        /// <summary>
        /// Replaces the innerHtml of an element specified by id.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="innerHtml"></param>
        [SuppressMessage("Microsoft.Design", "CA1030:UseEventsWhereAppropriate")]
        public void ReplaceInnerHtml(string id, string innerHtml)
        {
            this.Replace(id, innerHtml, WriteMethod.WriteHtml);
        }


        /// <summary>
        /// Replaces the innerText of an element specifed by id.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="innerText"></param>
        [SuppressMessage("Microsoft.Design", "CA1030:UseEventsWhereAppropriate")]
        public void ReplaceInnerText(string id, string innerText)
        {
            this.Replace(id, innerText, WriteMethod.WriteString);
        }

        #endregion Public Methods

        #region Private (etc) Methods

        /// <summary>
        /// Parses a color into parts from the HTML forms.
        /// </summary>
        /// <param name="color">The color information in HTML format.</param>
        /// <returns>The System.Drawing.Color object that represents the color.</returns>
        private Color ParseColor(string color)
        {
            Color result;

            // The "#RRGGBB" form needs exactly two hex digits for each channel; for example,
            // "#800000" gives red 128, green 0 and blue 0. Shorter strings fall back to ForeColor.
            // An empty string throws on color[0].
            if (color[0] == '#')
            {
                try
                {
                    result = Color.FromArgb
                    (
                        int.Parse(color.Substring(1, 2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture),
                        int.Parse(color.Substring(3, 2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture),
                        int.Parse(color.Substring(5, 2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture)
                    );
                }
                catch(ArgumentOutOfRangeException)
                {
                    result = ForeColor;
                }
                catch(FormatException)
                {
                    result = ForeColor;
                }
            }
            else
            {
                // Names that are not known colors fall back to ForeColor.
                result = Color.FromName(color);

                if (result.IsKnownColor == false)
                {
                    result = ForeColor;
                }
            }

            return result;
        }


        /// <summary>
        /// Parses the Xml element tag passed in and converts it to an element type.
        /// </summary>
        /// <param name="name">The string value of an element text tag. ie. "b"</param>
        /// <returns>Where bold (b) would be the ElementType represenation of "b"</returns>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        private static ElementType ParseElement(string name)
        {
            ElementType type = ElementType.Other;

            // The tag is found by reflecting over the TagAttribute on every enum field, each time
            // it is called, with case ignored. A tag that matches nothing is treated as Other.
            foreach (ElementType current in Enum.GetValues(typeof(ElementType)))
            {
                FieldInfo fieldInfo = current.GetType().GetField(current.ToString());

                TagAttribute[] tagAttributes = (TagAttribute[])fieldInfo.GetCustomAttributes(typeof(TagAttribute), false);

                if (tagAttributes.Length > 0)
                {
                    if (string.Compare(tagAttributes[0].Tag, name, true, CultureInfo.InvariantCulture) == 0)
                    {
                        type = current;
                    }
                }
            }

            return type;
        }
        #endregion

        #region Protected (etc) Event Callbacks

        /// <summary>
        /// This is a windows forms callback method that gets ran when the message loop is processing messages. This allows us to 
        /// receive event type notifications.
        /// </summary>
        /// <param name="m">A System.Windows.Forms.Message object to process.</param>
        [SecurityPermissionAttribute(SecurityAction.LinkDemand, UnmanagedCode = true)]
        protected override void WndProc(ref Message m)
        {
            switch (m.Msg)
            {
                case WM_LBUTTONDOWN:
                    Point mousepos = base.PointToClient(new Point(System.Windows.Forms.Control.MousePosition.X, System.Windows.Forms.Control.MousePosition.Y));
                    // Clicks within a scrollbar's width of the right edge go to the default
                    // handler. Everywhere else the left-button-down message is consumed, so the
                    // base control does not see it; a link fires only when the last mouse move
                    // left a region selected.
                    if (mousepos.X >= base.Width - SystemInformation.VerticalScrollBarWidth && mousepos.X <= base.Width)
                    {
                        base.WndProc(ref m);
                    }
                    else
                    {
                        // CurrentLinkRegion is set by the last mouse move, not by where this
                        // message says the click happened.
                        if (this.CurrentLinkRegion != null)
                            OnLinkClicked(new HtmlLabel.LinkClickedEventArgs(this.CurrentLinkRegion.Id, this.CurrentLinkRegion.InnerText, this.CurrentLinkRegion.InnerHtml));
                    }

                    break;
               
                default:

                    // Default
                    base.WndProc (ref m);
                    break;
            }
        }

        #endregion

        #region Public Delegates

        /// <summary>
        /// Represents a method for the LinkClicked event.
        /// </summary>
        /// <param name="sender">The source object the event is being triggered on.</param>
        /// <param name="e">LinkClickedEventArgs containing event information.</param>
        public delegate void HtmlLabelLinkClickedEventHandler(object sender, LinkClickedEventArgs e);

        #endregion

        #region Internal Enumerations

        /// <summary>
        /// The element types used by this control.
        /// </summary>
        internal enum ElementType
        {
            /// <summary>
            /// Anything Other than link, bold, italic, undeline, img, brush, or strikeout.
            /// </summary>
            Other,

            /// <summary>
            /// Anchor used for creating a link region that can be accessed through the Anchor method.
            /// </summary>
            [TagAttribute("a")] Anchor,

            /// <summary>
            /// Bold font variant style.
            /// </summary>
            [TagAttribute("b")] Bold,

            /// <summary>
            /// Used to indicate different brush modes.
            /// </summary>
            [TagAttribute("brush")] Brush,

            /// <summary>
            /// Used to control the font face color and properties.
            /// </summary>
            [TagAttribute("font")] Font,

            /// <summary>
            /// Italic font variant style.
            /// </summary>
            [TagAttribute("i")] Italic,

            /// <summary>
            /// Used for rendering images in the control.
            /// </summary>
            [TagAttribute("img")] Image,

            /// <summary>
            /// Strikeout font variant style.
            /// </summary>
            [TagAttribute("s")] Strikeout,

            /// <summary>
            /// Underline font variant style.
            /// </summary>
            [TagAttribute("u")] Underline,

            /// <summary>
            /// Break element.
            /// </summary>
            [TagAttribute("br")] Break,

            /// <summary>
            /// Paragraph element.
            /// </summary>
            [TagAttribute("p")] Paragraph,
        }

        /// <summary>
        /// BrushType defines what brush to use.
        /// </summary>
        internal enum BrushType
        {
            /// <summary>
            /// Just a plain old brush.
            /// </summary>
            Default = 0,

            /// <summary>
            /// Linear gradient brush with Angle, StartingColor, and EndingColor properties.
            /// </summary>
            LinearGradient = 1,

            /// <summary>
            /// Shadow brush with Offset and ShadowColor properties.
            /// </summary>
            Shadow = 2
        }

        /// <summary>
        /// Describes how replacement text is written.
        /// </summary>
        internal enum WriteMethod
        {
            /// <summary>
            /// Write text as-is
            /// </summary>
            WriteString = 0,

            /// <summary>
            /// Write text as HTML (so tags will work)
            /// </summary>
            WriteHtml = 1
        }
        #endregion Private Enumerations

        #region Private Nested Classes

        /// <summary>
        /// Representation of a TagAttribute.
        /// </summary>
        [AttributeUsage(AttributeTargets.Field)]
        internal sealed class TagAttribute : Attribute
        {
            #region Private Instance Variables

            /// <summary>
            /// String representation of the ElementType value.
            /// </summary>
            private string mTag;

            #endregion

            #region Constructors

            /// <summary>
            /// Initializes a new instance of TagAttribute.
            /// </summary>
            /// <param name="tag">The string value of an element text tag. ie. "b"</param>
            public TagAttribute(string tag)
            {
                mTag = tag;
            }

            #endregion

            #region Properties

            /// <summary>
            /// Gets the Tag property value.
            /// </summary>
            public string Tag
            {
                get
                {
                    return mTag;
                }
            }

            #endregion
        }
        #endregion Nested Classes

        #region Public Nested Class LinkClickedEventArgs

        /// <summary>
        /// EventArgs used for the LinkClicked event.
        /// </summary>
        public sealed class LinkClickedEventArgs : EventArgs
        {
            #region Private Instance Variables

            /// <summary>
            /// Instance variable storing the ID of the anchor clicked.
            /// </summary>
            private readonly string mId;

            /// <summary>
            /// Inner Text of the Anchor.
            /// </summary>
            private readonly string mInnerText;

            /// <summary>
            /// Inner HTML of the Anchor.
            /// </summary>
            private readonly string mInnerHtml;
            #endregion

            #region Constructors

            /// <summary>
            /// Initializes a new instance of LinkClickedEventArgs.
            /// </summary>
            public LinkClickedEventArgs(string id, string innerText, string innerHtml)
            {
                mId = id;
                mInnerText = innerText;
                mInnerHtml = innerHtml;
            }

            #endregion

            #region Public Properties

            /// <summary>
            /// Gets the Id.
            /// </summary>
            public string Id
            {
                get
                {
                    return mId;
                }
            }

            /// <summary>
            /// Gets the InnerText.
            /// </summary>
            public string InnerText
            {
                get
                {
                    return mInnerText;
                }
            }

            /// <summary>
            /// Gets the InnerHtml.
            /// </summary>
            public string InnerHtml
            {
                get
                {
                    return mInnerHtml;
                }
            }
            #endregion
        }
        #endregion Nested Class LinkClickedEventArgs

        #region Internal Nested Class LinkRegion

        /// <summary>
        /// This nested, private class defines what a link region is.
        /// </summary>
        private class LinkRegion
        {
            #region Private Instance Variables

            /// <summary>
            /// The bounding box outlining the contents of what that region defines.
            /// </summary>
            private RectangleF mBounds;

            /// <summary>
            /// The ID assigned to the region from the original html was parsed from the control.
            /// </summary>
            private string mId;

            /// <summary>
            /// The inner text of this region. This is only populated by region types that support nesting.
            /// </summary>
            private string mInnerText;

            /// <summary>
            /// The inner html of this region. This is only populated by region types that support nesting.
            /// </summary>
            private string mInnerHtml;

            #endregion

            #region Constructors

            /// <summary>
            /// Initializes a new instance of LinkRegion.
            /// </summary>
            public LinkRegion()
            {
                mBounds = System.Drawing.RectangleF.Empty;
                mId = string.Empty;
                mInnerText = string.Empty;
                mInnerHtml = string.Empty;
            }
            #endregion

            #region Properties

            /// <summary>
            /// Gets and sets the Bounds.
            /// </summary>
            public RectangleF Bounds
            {
                get
                {
                    return mBounds;
                }

                set
                {
                    mBounds = value;
                }
            }

            /// <summary>
            /// Gets and sets the ID.
            /// </summary>
            public string Id
            {
                get
                {
                    return mId;
                }

                set
                {
                    mId = value;
                }
            }

            /// <summary>
            /// Gets and sets the Inner Text.
            /// </summary>
            public string InnerText
            {
                get
                {
                    return mInnerText;
                }

                set
                {
                    mInnerText = value;
                }
            }

            /// <summary>
            /// Gets and sets the Inner HTML.
            /// </summary>
            public string InnerHtml
            {
                get
                {
                    return mInnerHtml;
                }

                set
                {
                    mInnerHtml = value;
                }
            }

            #endregion
        }
        #endregion Private Classes

        #region Private Nested Class StackItem

        /// <summary>
        /// This nested, private class represents the current rendering state of the text. Elements on the HTML stack
        /// represent child elements causing the stack to popped and pushed as different elements are processed.
        /// </summary>
        private class StackItem
        {
            #region Private Instance Variables

            /// <summary>
            /// Instance variable storing the BrushType enumeration type.
            /// </summary>
            private BrushType mBrushType;

            /// <summary>
            /// Instance variable storing the main color within the stack item.
            /// </summary>
            private Color mColor;

            /// <summary>
            /// Instance variable storing the ending color within the stack item.
            /// </summary>
            private Color mEndingColor;

            /// <summary>
            /// Instance variable storing the System.Drawing.Font within the stack item.
            /// </summary>
            private Font mFont;

            /// <summary>
            /// Instance variable storing the gradientangle within the stack item.
            /// </summary>
            private float mGradientAngle;

            /// <summary>
            /// Instance variable storing the ID within the stack item.
            /// </summary>
            private string mId;

            /// <summary>
            /// Instance variable indicating if this stackitem represents a link.
            /// </summary>
            private bool mIsLink;

            /// <summary>
            /// Instance variable indicating if this stackitem represents an image.
            /// </summary>
            private bool mIsImage;

            /// <summary>
            /// Instance variable storing the shadow offset within the stack item.
            /// </summary>
            private float mOffset;

            /// <summary>
            /// Instance variable storing the ShadowColor within the stack item.
            /// </summary>
            private Color mShadowColor;

            /// <summary>
            /// Instance variable storing the image Source within the stack item.
            /// </summary>
            private string mSource;

            /// <summary>
            /// Instance variable storing the StartingColor within the stack item.
            /// </summary>
            private Color mStartingColor;

            /// <summary>
            /// Instance variable storing the text to render within the stack item.
            /// </summary>
            private string mText;

            #endregion

            #region Constructors

            /// <summary>
            /// Initializes a new instance of StackItem.
            /// </summary>
            /// <param name="font">The System.Drawing.Font of the stack item.</param>
            /// <param name="color">The System.Drawing.Color of the stack item.</param>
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

            #endregion

            #region Public Properties

            /// <summary>
            /// Gets and sets the BrushType property value.
            /// </summary>
            public BrushType BrushType
            {
                get
                {
                    return mBrushType;
                }

                set
                {
                    mBrushType = value;
                }
            }

            /// <summary>
            /// Gets and sets the Color property value.
            /// </summary>
            public Color Color
            {
                get
                {
                    return mColor;
                }

                set
                {
                    mColor = value;
                }
            }

            /// <summary>
            /// Gets and sets the EndingColor property value.
            /// </summary>
            public Color EndingColor
            {
                get
                {
                    return mEndingColor;
                }

                set
                {
                    mEndingColor = value;
                }
            }

            /// <summary>
            /// Gets and sets the Angle property value.
            /// </summary>
            public float GradientAngle
            {
                get
                {
                    return mGradientAngle;
                }

                set
                {
                    mGradientAngle = value;
                }
            }

            /// <summary>
            /// Gets and sets the Id property value.
            /// </summary>
            public string Id
            {
                get
                {
                    return mId;
                }

                set
                {
                    mId = value;
                }
            }

            /// <summary>
            /// Gets and sets the Image property value.
            /// </summary>
            public bool IsImage
            {
                get
                {
                    return mIsImage;
                }
                set
                {
                    mIsImage = value;
                }
            }

            /// <summary>
            /// Gets and sets the Link property value.
            /// </summary>
            public bool IsLink
            {
                get
                {
                    return mIsLink;
                }

                set
                {
                    mIsLink = value;
                }
            }

            /// <summary>
            /// Gets and sets the Font property value.
            /// </summary>
            public Font Font
            {
                get
                {
                    return mFont;
                }

                set
                {
                    mFont = value;
                }
            }

            /// <summary>
            /// Gets and sets the Offset in shadow rendering.
            /// </summary>
            public float Offset
            {
                get
                {
                    return mOffset;
                }

                set
                {
                    mOffset = value;
                }
            }

            /// <summary>
            /// Gets and sets the ShadowColor property value.
            /// </summary>
            public Color ShadowColor
            {
                get
                {
                    return mShadowColor;
                }

                set
                {
                    mShadowColor = value;
                }
            }

            /// <summary>
            /// Gets and sets the Source property value.
            /// </summary>
            public string Source
            {
                get
                {
                    return mSource;
                }
                set
                {
                    mSource = value;
                }
            }

            /// <summary>
            /// Gets and sets the StartingColor property value.
            /// </summary>
            public Color StartingColor
            {
                get
                {
                    return mStartingColor;
                }

                set
                {
                    mStartingColor = value;
                }
            }

            /// <summary>
            /// Gets and sets the Text property value.
            /// </summary>
            public string Text
            {
                get
                {
                    return mText;
                }

                set
                {
                    mText = value;
                }
            }
            #endregion

            #region Public Methods

            /// <summary>
            /// Clones the current StackItem without its image source.
            /// </summary>
            /// <returns>A new instance of the StackItem.</returns>
            public StackItem Clone()
            {
                // The copy is shallow, so the Font object is shared until a tag assigns a new one.
                // Clearing Source stops a child from being taken for an image it does not contain.
                StackItem stackItem = (StackItem)this.MemberwiseClone();
                stackItem.Source = string.Empty;
                return stackItem;
            }
            #endregion
        }
        #endregion Private Nested Class StackItem
    }
}
