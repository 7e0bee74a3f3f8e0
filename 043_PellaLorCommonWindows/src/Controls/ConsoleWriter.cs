/*
 * Scrollable, owner-drawn console view that keeps lines of text in a sorted dictionary keyed by an
 * ever-increasing line number. Add splits text on newlines, measures and stores each piece under a
 * writer lock and trims the oldest lines past the buffer limit. It then calls InternalRefresh,
 * which sizes the scroll area and, while trailing, scrolls to the bottom. OnPaint draws one
 * screenful of lines, picked from the scroll position or, while trailing, the newest ones, and
 * OnPaintBackground stripes alternate rows. The keyboard, wheel and scroll handlers switch
 * trailing on or off as the view reaches or leaves the end.
 */
using System.Windows.Forms;
using System.Drawing;
using System.Collections.Generic;
using System.Diagnostics;
using System;
using System.Reflection;
using PellaLor.Common.Threading;

namespace PellaLor.Common.Windows.Controls
{
    /// <summary>
    /// Light-weight text editing control, like a console.
    /// </summary>
    public sealed class ConsoleWriter : UserControl
    {
        #region private subclass
        /// <summary>
        /// Holds one stored line and its measured pixel width.
        /// </summary>
        private class LineInfo
        {
            #region private variable declarations
            private String m_strText;
            private float m_nStringWidth;
            #endregion

            #region constructor
            public LineInfo()
            {
                Text = String.Empty;
                StringWidth = 0;
            }
            #endregion

            #region	property of object
            public float StringWidth
            {
                get { return m_nStringWidth; }
                set { m_nStringWidth = value; }
            }
            public String Text
            {
                get { return m_strText; }
                set { m_strText = value; }
            }
            #endregion
        }
        #endregion

        #region private variable declarations
        /// <summary>
        /// Line text by key. Keys start at 0 and rise by one per stored line, and trimming removes
        /// the lowest keys and counts them in LineKeyOffset.
        /// </summary>
        private SortedDictionary<int, LineInfo> m_Lines;
        private int m_nBaseKey;
        /// <summary>
        /// Key that the next added line receives.
        /// </summary>
        private int m_nInputLinePosition;
        private Color m_BandColor;
        private int m_nLineHeight;
        private int m_nLeading;
        /// <summary>
        /// Number of whole lines that fit in the client height, set by OnResize. OnPaint draws this
        /// many keys and paints nothing while it is 0.
        /// </summary>
        private int m_nMinLineCount;
        /// <summary>
        /// Widest stored line in whole pixels. It only grows until Clear or a key wrap resets it,
        /// and trimmed lines still count toward it.
        /// </summary>
        private int m_nWidestLine;
        private StringFormat m_stringFormat;
        /// <summary>
        /// When true, the view follows the newest lines: OnPaint draws the last MinLineCount keys,
        /// and InternalRefresh scrolls to the bottom.
        /// </summary>
        private bool m_bTrailEndOfList;
        /// <summary>
        /// Trimming starts once the line count exceeds this limit; a value of 0 or less disables
        /// it.
        /// </summary>
        private int m_nLineBufferLimit;
        /// <summary>
        /// Lines dropped per trim; 0 or less drops just the excess over LineBufferLimit.
        /// </summary>
        private int m_nAutoRemoveCount;
        /// <summary>
        /// Count of lines removed from the front since the last reset. OnPaint and the band
        /// striping add it to map scroll rows to keys.
        /// </summary>
        private int m_nLineKeyOffset;
        /// <summary>
        /// When true, stripe parity follows the line keys, so the stripes move with the text while
        /// scrolling.
        /// </summary>
        private bool m_bBandTractor;
        #endregion

        #region delegate section
        public delegate void SetValueDelegate(object obj, object val, object[] index);
        public delegate void DAdd(string strValue);
        public delegate void DRefresh();
        public delegate void SetValueDelegate2(object obj, object val);
        #endregion

        #region static methods

        /// <summary>
        /// Sets a property by name on the control's UI thread. The PropertyInfo's SetValue is
        /// wrapped in a delegate and run through Control.Invoke with the control, the value and a
        /// null index. Nothing is set once the control is disposing or disposed.
        /// </summary>
        private static void InvokeSetControlProperty(Control ctrl, string propName, object val)
        {
            if (!ctrl.Disposing &&
                !ctrl.IsDisposed)
            {
                PropertyInfo pi = ctrl.GetType().GetProperty(propName);
                Delegate d = new SetValueDelegate(pi.SetValue);
#pragma warning disable 253
                ctrl.Invoke(d, ctrl, val, null);
#pragma warning restore 253
            }
        }
        #endregion

        /// <summary>
        /// Writer lock taken by Add and Clear around changes to Lines and the position fields.
        /// </summary>
        private readonly IReaderWriterLock SyncObject = new MonitorReaderWriterLock();

        #region constructor
        public ConsoleWriter()
        {
            // establish default font style
            Font = new Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, GraphicsUnit.Point, (Byte)(0));
            AutoScroll = true;
            StringFormat = new StringFormat();
            StringFormat.FormatFlags |= StringFormatFlags.NoWrap;
            StringFormat.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;
            StringFormat.FormatFlags |= StringFormatFlags.DisplayFormatControl;

            BackColor = SystemColors.Window;
            ForeColor = SystemColors.WindowText;
            BandColor = SystemColors.ControlLight;

            Lines = new SortedDictionary<int, LineInfo>();

            InputLinePosition = 0;
            BaseKey = 0;
            Leading = 3;
            WidestLine = 0;
            // With the defaults, up to 1000 lines are kept, and 250 are dropped at a time once
            // that is exceeded.
            LineBufferLimit = 1000;
            AutoRemoveCount = 250;
            LineKeyOffset = 0;
            BandTractor = true;

            // initialise line height (spacing between lines of text)
            LineHeight = Leading + FontHeight;
            // Makes one arrow-button scroll step equal to one text line.
            VerticalScroll.SmallChange = LineHeight;

            // show the end of the list
            TrailEndOfList = true;

            // double-buffer rendering to reduce flicker
            SetStyle(ControlStyles.DoubleBuffer, true);
            // the control paints itself
            SetStyle(ControlStyles.UserPaint, true);
            // ignore WM_ERASEBKGND to reduce flicker
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            // the control can receive focus
            SetStyle(ControlStyles.Selectable, true);
            // repaint when resized
            SetStyle(ControlStyles.ResizeRedraw, true);
        }
        #endregion

        #region private property section
        private int WidestLine
        {
            get { return m_nWidestLine; }
            set { m_nWidestLine = value; }
        }

        private int MinLineCount
        {
            get { return m_nMinLineCount; }
            set { m_nMinLineCount = value; }
        }

        private StringFormat StringFormat
        {
            get { return m_stringFormat; }
            set { m_stringFormat = value; }
        }

        private Int32 Leading
        {
            get { return m_nLeading; }
            set { m_nLeading = value; }
        }

        private Int32 LineHeight
        {
            get { return m_nLineHeight; }
            set { m_nLineHeight = value; }
        }

        private SortedDictionary<int, LineInfo> Lines
        {
            get { return m_Lines; }
            set { m_Lines = value; }
        }

        private int InputLinePosition
        {
            get { return m_nInputLinePosition; }
            set { m_nInputLinePosition = value; }
        }

        private int BaseKey
        {
            get { return m_nBaseKey; }
            set { m_nBaseKey = value; }
        }
        private int LineKeyOffset
        {
            get { return m_nLineKeyOffset; }
            set { m_nLineKeyOffset = value; }
        }
        private bool TrailEndOfList
        {
            get { return m_bTrailEndOfList; }
            set { m_bTrailEndOfList = value; }
        }
        private bool BandTractor
        {
            get { return m_bBandTractor; }
            set { m_bBandTractor = value; }
        }
        #endregion

        #region public property section
        public Color BandColor
        {
            get { return m_BandColor; }
            set { m_BandColor = value; }
        }

        public Int32 LineBufferLimit
        {
            get { return m_nLineBufferLimit; }
            set { m_nLineBufferLimit = value; }
        }
        public Int32 AutoRemoveCount
        {
            get { return m_nAutoRemoveCount; }
            set { m_nAutoRemoveCount = value; }
        }

        #endregion

        #region public method section
        /// <summary>
        /// Add a string to the writer.
        /// </summary>
        /// <param name="text">
        /// A String to be added.
        /// </param>
        public void Add(string text)
        {
            if (!String.IsNullOrEmpty(text))
            {
                // Splits on \n only, so a trailing newline adds an empty line: "a\nb\n" gives the
                // three lines "a", "b" and "". Any \r stays in the stored text.
                String[] strText = text.Split('\n');

                Int32 numLinesToAdd = strText.GetLength(0);
                String strWork = String.Empty;

                for (Int32 i = 0; i < numLinesToAdd; ++i)
                {
                    strWork = strText[i];

                    // Each line takes and releases the writer lock on its own rather than holding
                    // it for the whole text.
                    try
                    {
                        // Lock for writing.
                        SyncObject.AcquireWriterLock();

                        // store this line of text
                        float newWidth = StringWidth(strWork);
                        LineInfo info = new LineInfo();
                        info.Text = strWork;
                        info.StringWidth = newWidth;
                        // Keys come from InputLinePosition. If storing throws, the exception is
                        // swallowed and finally still advances the position, leaving that key
                        // empty.
                        Lines.Add(InputLinePosition, info);

                        // update widest line if needed
                        if (newWidth > WidestLine)
                            WidestLine = Convert.ToInt32(Math.Ceiling(newWidth));
                    }
                    catch
                    { }
                    finally
                    {
                        // When the position reaches Int32.MaxValue, the whole buffer is reset
                        // instead of incremented, which also discards the line just stored under
                        // that key.
                        if (InputLinePosition < Int32.MaxValue)
                            ++InputLinePosition;
                        else
                        {
                            InputLinePosition = 0;
                            BaseKey = 0;
                            LineKeyOffset = 0;
                            WidestLine = 0;
                            Lines.Clear();
                        }

                        // Unlock
                        SyncObject.ReleaseWriterLock();
                    }
                }

                // Trim example with the defaults: at 1001 lines the 250 lowest keys go, leaving
                // 751. With AutoRemoveCount at 0, only the one excess line goes.
                if (Lines.Count > LineBufferLimit && LineBufferLimit > 0)
                {
                    try
                    {
                        // Lock for writing.
                        SyncObject.AcquireWriterLock();

                        Int32 numberToRemove = 0;
                        if (AutoRemoveCount > 0)
                            numberToRemove = AutoRemoveCount;
                        else
                            numberToRemove = Lines.Count - LineBufferLimit;
                        List<Int32> keysToRemove = new List<Int32>();

                        // SortedDictionary enumerates keys in ascending order, so the keys
                        // collected here are the oldest lines.
                        foreach (Int32 idx in Lines.Keys)
                        {
                            keysToRemove.Add(idx);
                            if (keysToRemove.Count >= numberToRemove)
                                break;
                        }

                        foreach (Int32 idx in keysToRemove)
                        {
                            Lines.Remove(idx);
                            // Each removed line shifts the paint mapping by one key.
                            ++LineKeyOffset;
                        }
                    }
                    catch
                    { }
                    finally
                    {
                        // Unlock
                        SyncObject.ReleaseWriterLock();
                    }
                }

                // Show it
                InternalRefresh();

                // give the control a chance to breathe
                System.Windows.Forms.Application.DoEvents();
            }
        }

        /// <summary>
        /// Resets the buffer, the key counters and the widest line inside a writer-type
        /// ReaderWriterLockManager on SyncObject, then refreshes after that using block ends.
        /// </summary>
        public void Clear()
        {
            using (ReaderWriterLockManager lockManager = new ReaderWriterLockManager(this.SyncObject, ReaderWriterLockTypeEnum.Writer))
            {
                // Lock for writing.
                try
                {
                    InputLinePosition = 0;
                    LineKeyOffset = 0;
                    BaseKey = 0;
                    WidestLine = 0;
                    Lines.Clear();
                }
                catch
                { }
            }
            InternalRefresh();
        }
        #endregion

        #region private method section
        /// <summary>
        /// Recomputes the scrollable size from the stored lines. Only when that size changed does
        /// it apply the new size and, while trailing, scroll to the bottom; it always ends with a
        /// repaint. Property sets go through InvokeSetControlProperty when this is called off the
        /// UI thread.
        /// </summary>
        private void InternalRefresh()
        {
            if (!Disposing &&
                !IsDisposed)
            {
                // Calculate the visible list height and width.
                Int32 nListWidth = WidestLine;
                // Integer division happens before scaling: a widest line of 250 px gives 2 * 150 =
                // 300 px of scroll width, while anything under 100 px gives 0 and leaves the
                // client width to decide.
                Int32 nListWidth2 = (nListWidth / 100) * 150;
                // The height is at least one screen: with 10 lines of 16 px, MinLineCount 6 and a
                // 300 px client, this is max(160, 96, 300) = 300.
                Int32 nListHeight = Math.Max(Math.Max(Lines.Count * LineHeight, MinLineCount * LineHeight), ClientRectangle.Height);

                // Determine the maximum horizontal scroll value.
                Int32 HorizontalScrollWidth = Math.Max(ClientRectangle.Width, nListWidth2);

                // With an unchanged size, neither the extent nor the scroll position is touched,
                // so trailing only re-scrolls when the extent changes.
                if (AutoScrollMinSize.Height != nListHeight ||
                    AutoScrollMinSize.Width != HorizontalScrollWidth)
                {
                    // Set the horizontal extent.
                    if (InvokeRequired)
                        InvokeSetControlProperty(this, "AutoScrollMinSize", new Size(HorizontalScrollWidth, nListHeight));
                    else
                        AutoScrollMinSize = new Size(HorizontalScrollWidth, nListHeight);

                    if (TrailEndOfList)
                    {
                        // The setter takes positive coordinates while the getter returns negative
                        // ones, hence Math.Abs. DisplayRectangle.Height minus ClientSize.Height is
                        // the bottom-most position.
                        if (InvokeRequired)
                            InvokeSetControlProperty(this, "AutoScrollPosition", new Point(Math.Abs(AutoScrollPosition.X), (this.DisplayRectangle.Height - ClientSize.Height)));
                        else
                            AutoScrollPosition = new Point(Math.Abs(AutoScrollPosition.X), (this.DisplayRectangle.Height - ClientSize.Height));
                    }
                }
                // force repaint
                Refresh();
            }
        }

        /// <summary>
        /// Marshals base.Refresh onto the UI thread through Invoke when called from another thread,
        /// which lets InternalRefresh run off that thread.
        /// </summary>
        public override void Refresh()
        {
            if (InvokeRequired)
            {
                DRefresh d = new DRefresh(base.Refresh);
                Invoke(d);
            }
            else
                base.Refresh();
        }

        /// <summary>
        /// Calculate the width of a line of text.
        /// </summary>
        /// <param name="strItem">
        /// the line of text to be measured.
        /// </param>
        private float StringWidth(string strItem)
        {
            // Returns 0 when the control is disposing or disposed, or when measuring fails, in
            // which case the failure is written to the console.
            float result = 0;
            if (!Disposing &&
                !IsDisposed)
            {
                Graphics g = null;
                try
                {
                    // A Graphics is created and disposed on every call.
                    g = CreateGraphics();
                    result = g.MeasureString(strItem, Font).Width;
                }
                catch (Exception ex)
                {
                    StackFrame sf = new StackFrame(true);
                    Console.WriteLine("\nException: {0}, \n\t{1}, \n\t{2}, \n\t{3}\n", GetType().ToString(), sf.GetMethod().ToString(), sf.GetFileLineNumber(), ex.Message);
                }
                finally
                {
                    if (g != null)
                        g.Dispose();
                }
            }
            return result;
        }

        #region overrides
        /// <summary>
        /// When this control is resized, refresh the listbox to recalc the scrollbars and repaint.
        /// </summary>
        protected override void OnResize(System.EventArgs e)
        {
            base.OnResize(e);

            if (ClientRectangle.Width > 0 && ClientRectangle.Height > 0)
            {
                // InternalRefresh runs before MinLineCount is recomputed, so its height uses the
                // previous count.
                InternalRefresh();

                // calc how many lines of text we can fit into our client area, used for auto-paging
                MinLineCount = Convert.ToInt32(Math.Ceiling(Convert.ToDouble(ClientRectangle.Height / LineHeight)));
            }
        }
        /// <summary>
        /// Handle painting of our control.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPaint(PaintEventArgs e)
        {
            // Nothing is drawn until OnResize has set MinLineCount to at least 1.
            if (this.Bounds.Width > 0 && this.Bounds.Height > 0 &&
                this.Visible && MinLineCount > 0)
            {
                SolidBrush brushText = null;
                try
                {
                    Graphics g = e.Graphics;
                    g.SetClip(e.ClipRectangle);


                    // rectangle we will write on as we draw our text
                    RectangleF rect = new RectangleF(0, 0, DisplayRectangle.Width, LineHeight);

                    brushText = new SolidBrush(ForeColor);

                    Int32 numRows = Lines.Count;
                    Int32 ptr = 0;

                    Int32 nPaintHeight = MinLineCount * LineHeight;
                    if (Math.Abs(DisplayRectangle.Y) >= 0 &&
                        numRows > 0)
                    {
                        // When trailing with more lines than fit, the window is the last
                        // MinLineCount keys: InputLinePosition 1000 with MinLineCount 6 draws keys
                        // 994 to 999.
                        if (TrailEndOfList && numRows > MinLineCount)
                            ptr = InputLinePosition - MinLineCount;
                        else
                        {
                            // Otherwise the first key comes from the scroll offset. Pages are
                            // counted in whole-line heights, and the gap between the client height
                            // and that height is subtracted once per page passed. Example: 16 px
                            // lines, 100 px client, MinLineCount 6 and offset 200 give page 2, a
                            // correction of (100 - 96) * 2 = 8 and row (200 - 8) / 16 = 12, to
                            // which BaseKey and LineKeyOffset are added.
                            Int32 nScrollPositionIdx = Convert.ToInt32(Convert.ToDouble(Math.Abs(DisplayRectangle.Y) / nPaintHeight));
                            Int32 nWindowHeightHelper = (ClientRectangle.Height - nPaintHeight) * nScrollPositionIdx;
                            ptr = Convert.ToInt32(Convert.ToDouble((Math.Abs(DisplayRectangle.Y) - (nWindowHeightHelper)) / LineHeight));
                            ptr += BaseKey;
                            ptr += LineKeyOffset;
                        }
                    }

                    // Skip any lines at the front of the items collection  
                    for (Int32 ctr = ptr; ctr < ptr + MinLineCount; ++ctr)
                    {
                        // Missing keys are skipped without moving down, so gaps from trimming or a
                        // failed store leave no blank rows.
                        if (Lines.ContainsKey(ctr))
                        {
                            // AutoScrollPosition.X is zero or negative, which shifts the text left
                            // when scrolled horizontally.
                            rect.X = AutoScrollPosition.X;
                            // Draw the text  
                            g.DrawString(Lines[ctr].Text, Font, brushText, rect, this.StringFormat);
                            // adjust our drawing rect so we can write the next line on the 
                            // next line
                            rect.Y += LineHeight;
                        }
                    }
                }
                catch (Exception)
                {
                    StackFrame sf = new StackFrame(true);
                }
                finally
                {
                    if (brushText != null)
                        brushText.Dispose();
                }
            }
        }
        /// <summary>
        /// Handle painting the window area including our banding rows.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            if (this.Bounds.Width > 0 && this.Bounds.Height > 0 &&
                Visible)
            {
                SolidBrush brushBack = null;
                SolidBrush brushBand = null;
                try
                {
                    Graphics g = e.Graphics;
                    g.SetClip(e.ClipRectangle);

                    // With equal colours a single fill covers the client area; otherwise the rows
                    // are striped.
                    if (BackColor == BandColor)
                    {
                        Rectangle rectangle = new Rectangle(0, 0, ClientRectangle.Width, ClientRectangle.Height);
                        brushBack = new SolidBrush(BackColor);
                        g.FillRectangle(brushBack, rectangle);
                    }
                    else
                    {
                        brushBack = new SolidBrush(BackColor);
                        brushBand = new SolidBrush(BandColor);
                        Rectangle rect = new Rectangle(0, 0, ClientRectangle.Width, LineHeight);
                        Int32 nBandIndex = 0;
                        // Example: 16 px lines, scroll offset 48 and LineKeyOffset 250 give 3 +
                        // 250 = 253, an odd index, so the top row uses BandColor. Without
                        // BandTractor the top row always starts with BackColor.
                        if (BandTractor)
                            nBandIndex = Convert.ToInt32(Math.Floor(Convert.ToDouble(Math.Abs(DisplayRectangle.Y) / LineHeight))) + LineKeyOffset;
                        // The do-while paints at least one row and stops once the next row would
                        // start at or below the client bottom.
                        do
                        {
                            // fill background of this row of text
                            if ((nBandIndex++ % 2) == 0)
                                g.FillRectangle(brushBack, rect);
                            else
                                g.FillRectangle(brushBand, rect);
                            // move rectangle down
                            rect.Y += LineHeight;
                        }
                        while (rect.Y < ClientRectangle.Bottom);
                    }
                }
                catch (Exception ex)
                {
                    StackFrame sf = new StackFrame(true);
                    Console.WriteLine("\nException: {0}, \n\t{1}, \n\t{2}, \n\t{3}\n", this.GetType().ToString(), sf.GetMethod().ToString(), sf.GetFileLineNumber(), ex.Message);
                }
                finally
                {
                    if (brushBack != null)
                        brushBack.Dispose();
                    if (brushBand != null)
                        brushBand.Dispose();
                }
            }
        }
        /// <summary>
        /// Handle most keyboard navigation in the list.
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="keyData"></param>
        /// <returns></returns>
        protected override Boolean ProcessCmdKey(ref Message msg, Keys keyData)
        {
            Boolean result = false;

            // The Home, End and Down tests are bit tests. A combined keyData matches any such
            // branch whose flags it contains, and the earlier branches win, so the order matters.
            if ((keyData & (Keys.Control | Keys.Home)) == (Keys.Control | Keys.Home))
            {
                // Leaves trailing so the view stays at the top. A plain Refresh repaints without
                // resizing the scroll area.
                result = true;
                // Scroll to the home
                TrailEndOfList = false;
                AutoScrollPosition = new Point(0, 0);
                Refresh();
            }
            else if ((keyData & (Keys.Control | Keys.End)) == (Keys.Control | Keys.End))
            {
                result = true;
                // Scroll to the end of the list
                TrailEndOfList = true;
                // Returns to trailing; the bottom scroll position is DisplayRectangle.Height minus
                // ClientRectangle.Height.
                AutoScrollPosition = new Point(Math.Abs(AutoScrollPosition.X), (this.DisplayRectangle.Height - ClientRectangle.Height));
                InternalRefresh();
            }
            else if ((keyData & Keys.KeyCode) == Keys.Up)
            {
                result = true;
                // scroll up one line
                TrailEndOfList = false;
                // Within one line of the top nothing moves, though trailing is still switched off.
                if (Math.Abs(AutoScrollPosition.Y) >= LineHeight)
                {
                    Int32 LinesToScroll = Math.Abs(AutoScrollPosition.Y) - LineHeight;
                    AutoScrollPosition = new Point(Math.Abs(AutoScrollPosition.X), LinesToScroll);
                    InternalRefresh();
                }
            }
            else if ((keyData & Keys.Down) == Keys.Down)
            {
                result = true;
                // scroll down one line
                Int32 LinesToScroll = Math.Abs(AutoScrollPosition.Y) + LineHeight;
                // If one more line would run past the end, it switches to trailing instead of
                // scrolling, which keeps the newest lines in view.
                if ((LinesToScroll + ClientSize.Height) > this.DisplayRectangle.Height)
                    TrailEndOfList = true;
                else
                    AutoScrollPosition = new Point(Math.Abs(AutoScrollPosition.X), LinesToScroll);
                InternalRefresh();
            }
            else if ((keyData & Keys.KeyCode) == Keys.PageUp)
            {
                result = true;
                // scroll up one page
                TrailEndOfList = false;
                // Clamped at 0, so paging up near the top lands on the first line.
                AutoScrollPosition = new Point(Math.Abs(AutoScrollPosition.X), Math.Max(Math.Abs(AutoScrollPosition.Y) - ClientRectangle.Height, 0));
                InternalRefresh();
            }
            else if ((keyData & Keys.KeyCode) == Keys.PageDown)
            {
                result = true;
                // scroll down one page
                Int32 nPaintHeight = MinLineCount * LineHeight;
                // Counts whole pages of MinLineCount lines in the scroll extent; OnResize must
                // have set MinLineCount to at least 1 before this division.
                Int32 nNumbWindowsOnTotalHeight = DisplayRectangle.Height / nPaintHeight;
                Int32 nCurrentWindowShownNr = 0;
                if (Math.Abs(DisplayRectangle.Y) > nPaintHeight)
                {
                    nCurrentWindowShownNr = Convert.ToInt32(Math.Ceiling(Convert.ToDouble(Math.Abs(DisplayRectangle.Y) / nPaintHeight)));
                }
                // On the next-to-last page, paging down switches to trailing. Example: a 960 px
                // extent and 96 px pages give 10 pages, and an offset of 864 is page 9, so
                // trailing starts.
                if (nCurrentWindowShownNr == nNumbWindowsOnTotalHeight - 1)
                {
                    TrailEndOfList = true;
                }
                else
                {
                    Int32 LinesToScroll = Math.Abs(AutoScrollPosition.Y) + ClientRectangle.Height;
                    AutoScrollPosition = new Point(Math.Abs(AutoScrollPosition.X), LinesToScroll);
                }
                InternalRefresh();
            }

            // Keys not handled above fall through to the base handling.
            if (!result)
                result = base.ProcessCmdKey(ref msg, keyData);
            return result;
        }
        /// <summary>
        /// Handle scrolling using the mouse wheel.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            // Wheel up always stops trailing; wheel down resumes it once the offset reaches the
            // bottom.
            if (e.Delta >= 0)
                TrailEndOfList = false;
            else if (Math.Abs(AutoScrollPosition.Y) >= (DisplayRectangle.Height - ClientRectangle.Height))
            {
                TrailEndOfList = true;
            }
            InternalRefresh();
        }

        protected override void OnScroll(ScrollEventArgs se)
        {
            base.OnScroll(se);

            // Horizontal scrolling never changes trailing or triggers a refresh here.
            if (se.ScrollOrientation == ScrollOrientation.HorizontalScroll)
                return;
            // Event types not listed, such as ThumbPosition or EndScroll, leave trailing unchanged
            // and skip the refresh.
            switch (se.Type)
            {
                case ScrollEventType.LargeIncrement:
                    TrailEndOfList = false;
                    InternalRefresh();
                    break;
                case ScrollEventType.LargeDecrement:
                    TrailEndOfList = false;
                    InternalRefresh();
                    break;
                case ScrollEventType.ThumbTrack:
                    TrailEndOfList = false;
                    InternalRefresh();
                    break;
                case ScrollEventType.SmallDecrement:
                    TrailEndOfList = false;
                    InternalRefresh();
                    break;
                case ScrollEventType.SmallIncrement:
                    // A small increment that did not move means the bar is already at the bottom,
                    // so trailing resumes; other small increments keep the current mode.
                    if (se.OldValue == se.NewValue)
                        TrailEndOfList = true;
                    InternalRefresh();
                    break;
            }
        }
        /// <summary>
        /// When font is changed, our item height changes.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnFontChanged(EventArgs e)
        {
            // Recomputed before the base call raises FontChanged, so its handlers see the new
            // height. MinLineCount is only recomputed by the next OnResize.
            LineHeight = Leading + FontHeight;
            VerticalScroll.SmallChange = LineHeight;
            base.OnFontChanged(e);
        }
        #endregion
        #endregion
    }
}
