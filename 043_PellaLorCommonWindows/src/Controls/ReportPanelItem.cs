/*
 * A collapsible report entry drawn as a custom control: a status icon, a bold title, a toggle icon
 * at the top right, and, when expanded, a list of coloured text lines, some of them clickable
 * links, plus an optional progress bar. Adding text, changing the title or toggling collapse calls
 * CalculateSize, which lays out each line and resizes the control to its parent's width. OnPaint
 * draws from the positions stored on each line and records the toggle icon's rectangle. The mouse
 * handlers hit-test that rectangle and the link rectangles gathered during layout.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Windows.Forms.Design;

using PellaLor.Common.Datatypes;
using PellaLor.Common.Resources;

namespace PellaLor.Common.Windows.Controls
{
	public sealed class ReportPanelItem : Control, ICloneable
	{
		#region Enumerations
		public enum ItemStatusEnum : byte
		{
			Information = 0,
			Success = 1,
			Warning = 2,
			Failure = 3,
			Working = 4,
			// the name under which the system diagnostics gives it
			Error = Failure
		}
		public enum ItemTextStatusEnum : byte
		{
			Normal = 0,
			Warning = 2,
			Error = 3,
			// the names under which the connectivity test's report gives them
			Default = Normal,
			/// <summary>
			/// Both aliases share values with existing members: Normal paints black (or blue for
			/// links), Warning paints orange, and any other value paints red.
			/// </summary>
			Result_Success = Normal,
			Result_Warning = Warning
		}
		public enum ItemTextTypeEnum : byte
		{
			Header,
			Message,
			// the names under which the reports of the diagnostics tools give them: a heading line, a line under it
			Default = Header,
			/// <summary>
			/// Header lines paint in the bold header font and Message lines in the regular text
			/// font, unless the line is a link.
			/// </summary>
			NewLine = Header,
			Description = Message,
			Tab = Message
		}
		public enum ItemCollapseStatusEnum : byte
		{
			Expanded = 0,
			Collapsed = 1
		}
		#endregion

		#region Internal Classes
		/// <summary>
		/// One text line of the item. Its text, colour status, type and click delegate are fixed at
		/// creation, while its layout fields stay mutable.
		/// </summary>
		private sealed class ReportPanelItemLine
		{
			internal readonly string Line;
			internal readonly ItemTextStatusEnum Status;
			internal readonly ItemTextTypeEnum Type;
			internal readonly MethodInvoker LinkClicked;

			// position in item
			internal int X;
			internal int Y;
			internal int Height;
			internal int Width;

			internal ReportPanelItemLine(string line, ItemTextStatusEnum status, ItemTextTypeEnum type, MethodInvoker linkClicked)
			{
				this.Line = line;
				this.Status = status;
				this.Type = type;
				this.LinkClicked = linkClicked;
				this.Height = 0;
				this.Width	= 0;
				this.X = 0;
				this.Y = 0;
			}

			internal bool IsLink
			{
				get { return (this.LinkClicked != null); }
			}
		}
		#endregion

		#region Variables & Events

		private const int DEFAULT_ROW_SPACE = 5;

		#region OnControlResize Event
		EventHandler _controlResize;
		/// <summary>
		/// Lock-free add and remove: each pass reads the current delegate, builds the combined one
		/// and swaps it in only if the field still holds what was read. It retries if another
		/// thread changed it in between.
		/// </summary>
		public event EventHandler OnControlResize {
			add {
				EventHandler prev;
				EventHandler orig;
				do {
					orig = _controlResize;
					prev = orig;
					EventHandler updated = (EventHandler)Delegate.Combine(prev,value);
					orig = System.Threading.Interlocked.CompareExchange<EventHandler>(ref _controlResize, updated, prev);
				}while (orig != prev);
			}
			remove {
				EventHandler prev;
				EventHandler orig;
				do {
					orig = _controlResize;
					prev = orig;
					EventHandler updated = (EventHandler)Delegate.Remove(prev, value);
					orig = System.Threading.Interlocked.CompareExchange<EventHandler>(ref _controlResize, updated, prev);
				}while (orig != prev);
			}
		}
		#endregion

		private string _title 	 = string.Empty;
		private List<ReportPanelItemLine> _text = new List<ReportPanelItemLine>();
		private ItemStatusEnum _status;
		private Image _statusImage;
		private Image _toggleImage;
		private ItemCollapseStatusEnum _collapseStatus = ItemCollapseStatusEnum.Expanded;
		private Rectangle _toggleImageRect            = new Rectangle(0,0,0,0);
		/// <summary>
		/// Hit-test rectangles for link lines. These are rebuilt only during an expanded layout, so
		/// they remain as they were while the item is collapsed.
		/// </summary>
		private readonly List<Pair<Rectangle, ReportPanelItemLine>> _linkRectList = new List<Pair<Rectangle, ReportPanelItemLine>>(0);
		private Font _titleFont;
		private readonly Font _headerFont;
		private Font _textFont;
		private Font _linkFont;
		private SolidBrush _brush;
		private SolidBrush _warningBrush;
		private SolidBrush _errorBrush;
		private SolidBrush _linkBrush;
		private Pen _pen;
		private ExProgressBar _progressBar = null;
		private bool _showProgressBar = false;
		#endregion

		#region Constructors
		/// <summary>
		/// Shared by the public constructor and Clone. It creates the drawing resources and the
		/// hidden progress bar, but loads no images.
		/// </summary>
		private ReportPanelItem()
		{
			_titleFont   = new Font("Arial",10,FontStyle.Bold);
			_headerFont  = new Font("Arial", 8, FontStyle.Bold);
			_textFont    = new Font("Arial", 8, FontStyle.Regular);
			_linkFont    = new Font("Arial", 8, FontStyle.Underline);
			_brush       = new SolidBrush(Color.Black);
			_errorBrush  = new SolidBrush(Color.Red);
			_linkBrush   = new SolidBrush(Color.Blue);
			_pen 				 = new Pen(_brush);
			_pen.DashStyle = DashStyle.Dot;
			_warningBrush = new SolidBrush(Color.Orange);
			this.InitializeControls();
		}

		public ReportPanelItem(ItemStatusEnum status, string title) : this()
		{
			_title = title;
			_status= status;
			this.SetItemStatus();
		}

		~ReportPanelItem()
		{
			this.Dispose(false);
		}
		#endregion

		#region Private Members
		private void InitializeControls()
		{
			_progressBar = new ExProgressBar();
			_progressBar.Size = new Size(100,20);
			_progressBar.Visible = false;
			_progressBar.Position = 0;
			this.Controls.Add(_progressBar);
		}

		/// <summary>
		/// Releases the previous status icon and loads the one for the current status. Information
		/// and Working show the progress bar and the other statuses hide it, so calling this
		/// overrides any earlier ShowProgressBar value. It then reloads the toggle icon.
		/// </summary>
		private void SetItemStatus()
		{
			if (_statusImage != null)
			{
				_statusImage.Dispose();
				_statusImage = null;
			}

			string imageName = null;
			switch (_status)
			{
				case ItemStatusEnum.Information:
					imageName = @"PellaLor.Common.Windows.Resources.Windows.Images.informationicon.gif";
					_showProgressBar = true;
					break;
				case ItemStatusEnum.Success:
					imageName = @"PellaLor.Common.Windows.Resources.Windows.Images.checkicon.gif";
					_showProgressBar = false;
					break;
				case ItemStatusEnum.Warning:
					imageName = @"PellaLor.Common.Windows.Resources.Windows.Images.warningIcon.gif";
					_showProgressBar = false;
					break;
				case ItemStatusEnum.Failure:
					imageName = @"PellaLor.Common.Windows.Resources.Windows.Images.stopicon.gif";
					_showProgressBar = false;
					break;
				case ItemStatusEnum.Working:
					imageName = @"PellaLor.Common.Windows.Resources.Windows.Images.gearsicon.gif";
					_showProgressBar = true;
					break;
			}

			LoadImage(imageName, ref _statusImage);
			SetToggleImage();
		}

		private void SetToggleImage()
		{
			string imageName;
			if (_collapseStatus == ItemCollapseStatusEnum.Collapsed)
			{
				imageName = @"PellaLor.Common.Windows.Resources.Windows.Images.toggleOut.gif";
			}
			else
			{
				imageName = @"PellaLor.Common.Windows.Resources.Windows.Images.toggleIn.gif";
			}

			LoadImage(imageName, ref _toggleImage);
		}

		/// <summary>
		/// The caller's image reference receives the bitmap loaded from the resource assembly, with
		/// the name as given.
		/// </summary>
		private static void LoadImage(string filename, ref Image image)
		{
			image = ResourceExtractor.LoadBitmap(filename, ResourcePathDefinitions.ResourceAssembly);

			// Create Bitmap with same color depth as the current screen
			Graphics graphics = System.Drawing.Graphics.FromHwnd(IntPtr.Zero);
			Bitmap realBitmap = new System.Drawing.Bitmap(image.Width, image.Height, graphics);
			graphics.Dispose();
			// Copy current bitmap to new Bitmap
			graphics = Graphics.FromImage(realBitmap);
			// Draw image using copy
			graphics.DrawImage(image, 0, 0, realBitmap.Width, realBitmap.Height);
			graphics.Dispose();
			realBitmap.Dispose();
			realBitmap = null;
		}

		public bool CalculateSize()
		{
			return this.CalculateSize(true);
		}

		/// <summary>
		/// Needs a parent and a loaded status image, since it reads Parent.Width and _statusImage.
		/// Lines are indented by the icon width plus 10, and each line's width comes from the
		/// control's width before this call resizes it. Example: title height 16 gives 16 + 5 = 21.
		/// A 13-pixel line sits at Y = 21 and adds 18, reaching 39. The progress bar adds 30 (69),
		/// then the height is raised to at least the icon height, and 10 is added (79). Returns
		/// true only if the size changed.
		/// </summary>
		internal bool CalculateSize(bool doResize)
		{
			// Backup
			Size backup = Size;

		   // Calculate the rectangles required
			Graphics g = CreateGraphics();

			SizeF totalSize = g.MeasureString(_title,_titleFont);
			if (_collapseStatus == ItemCollapseStatusEnum.Expanded)
			{
				totalSize.Height += DEFAULT_ROW_SPACE;
				using (StringFormat stringFormat = new StringFormat())
				{
					// Cleared only here, so a collapsed layout keeps the previous link rectangles.
					_linkRectList.Clear();

					stringFormat.Trimming = StringTrimming.EllipsisWord;
					for(int i=0,last=_text.Count;i!=last;i++)
					{
						ReportPanelItemLine item = _text[i];
						item.X = _statusImage.Width + 10;
						item.Y = (int)totalSize.Height;
						item.Width = Size.Width - (_statusImage.Width + 10) - DEFAULT_ROW_SPACE;

						SizeF tempSize = g.MeasureString(item.Line,_textFont, item.Width, stringFormat);

						item.Height = (int)tempSize.Height;
						totalSize.Height += tempSize.Height + DEFAULT_ROW_SPACE;

						if (item.IsLink)
						{
							_linkRectList.Add(
								new Pair<Rectangle,ReportPanelItemLine>(
									new Rectangle(item.X, item.Y, item.Width , item.Height), item)
							);
						}
					}
					if (_showProgressBar)
					{
						// 10 pixels space + 20 height
						totalSize.Height += 30;
					}
				}
			}

			if (totalSize.Height < _statusImage.Height)
			{
				totalSize.Height = _statusImage.Height;
			}
			g.Dispose();
			{
				int useWidth = Parent.Width;
				// The parent's outer and client widths differ when it has a border or scroll bar,
				// so 20 pixels are taken off to fit inside.
				if (useWidth != Parent.ClientRectangle.Width)
				{
					useWidth -= 20;
				}
				totalSize.Height += 10;
				if (Width  != useWidth
					|| Height != (int)totalSize.Height
				)
				{
					Size = new Size(useWidth, (int)totalSize.Height);
					if (_controlResize  != null)
					{
						// CalculateSize(false) resizes the control without raising
						// OnControlResize.
						if (doResize)
						{
							_controlResize(this,EventArgs.Empty);
						}
					}
					return true;
				}
				return false;
			}
		}
		#endregion

		#region Overrides
		protected override void OnPaint(PaintEventArgs pe)
		{
			base.OnPaint (pe);

			Graphics g = pe.Graphics;
			g.Clear(Color.White);

			if (_toggleImage != null  && _statusImage != null)
			{
				g.DrawRectangle(_pen,0,0,Width-1,Height-1);

				// Recomputed on every paint, and the mouse handlers hit-test against it. Until the
				// first paint the rectangle is empty, so no click hits the toggle.
				_toggleImageRect = new Rectangle(Width - DEFAULT_ROW_SPACE  - _toggleImage.Width,5,_toggleImage.Width,_toggleImage.Height);
				g.DrawImage(_toggleImage,_toggleImageRect.X,_toggleImageRect.Y,_toggleImageRect.Width,_toggleImageRect.Height);
				g.DrawImage(_statusImage,DEFAULT_ROW_SPACE,DEFAULT_ROW_SPACE,_statusImage.Width,_statusImage.Height);
				g.DrawString(_title,_titleFont,_brush,_statusImage.Width + (DEFAULT_ROW_SPACE*2),DEFAULT_ROW_SPACE+0f);

				int yposition=0;
				if (_collapseStatus == ItemCollapseStatusEnum.Expanded)
				{
					yposition = (int)(10+ g.MeasureString(_title,_titleFont).Height);
					using(StringFormat stringFormat = new StringFormat())
					{
						stringFormat.Trimming = StringTrimming.EllipsisWord;
						foreach(ReportPanelItemLine item in _text)
						{
							// The font follows link status first, then type. The brush follows the
							// text status, with Normal links drawn in blue.
							g.DrawString(item.Line,
								 item.IsLink ? _linkFont : item.Type == ItemTextTypeEnum.Message ? _textFont : _headerFont,
								 item.Status == ItemTextStatusEnum.Normal 
									? item.IsLink
											? _linkBrush
											: _brush
									: item.Status == ItemTextStatusEnum.Warning
											? _warningBrush
											: _errorBrush
								,(RectangleF)new Rectangle(item.X,item.Y,item.Width,item.Height),stringFormat);
							yposition += item.Height + DEFAULT_ROW_SPACE;
						}
					}
					if (_showProgressBar)
					{
						// Sits 25 pixels above the bottom edge, inside the 30 pixels CalculateSize
						// reserves for it, and 10 pixels from the right edge.
						_progressBar.Location = new Point(Width - _progressBar.Width - (DEFAULT_ROW_SPACE*2),Height - 25);
						_progressBar.Visible = true;
					}
					else
					{
						_progressBar.Visible = false;
					}
				}
			}

			g.Dispose();
		}

		protected override void OnMouseMove (MouseEventArgs e)
		{
			 base.OnMouseMove (e);
			bool isCursor=false;
			if (_toggleImageRect.Contains(e.Location))
			{
				Cursor.Current = Cursors.Hand;
				isCursor=true;
			}
			else if (_collapseStatus == ItemCollapseStatusEnum.Expanded)
			{
				// Links are tested only while expanded, because the stale rectangles kept while
				// collapsed would otherwise still turn the cursor into a hand.
				for(int i=0,last=_linkRectList.Count;i!=last;i++)
				{
					Pair<Rectangle, ReportPanelItemLine> item = _linkRectList[i];

					if (item.First.Contains(e.Location))
					{
						  Cursor.Current = Cursors.Hand;
						  isCursor=true;
						  break;
					}
				}
			}

			if (!isCursor)
			{
				Cursor.Current = Cursors.Arrow;
			}
		}

		protected override void OnMouseClick (MouseEventArgs e)
		{
			 base.OnMouseClick (e);
			if (_toggleImageRect.Contains(e.Location))
			{
				// Flipping the state, reloading the toggle icon and re-laying out must come before
				// Refresh, so the repaint uses the new size and line positions. CalculateSize may
				// also raise OnControlResize.
				_collapseStatus = (_collapseStatus == ItemCollapseStatusEnum.Collapsed) ? ItemCollapseStatusEnum.Expanded : ItemCollapseStatusEnum.Collapsed;
				SetToggleImage();
				CalculateSize();
				Refresh();
			}
			else if (_collapseStatus == ItemCollapseStatusEnum.Expanded)
			{
				for(int i=0,last=_linkRectList.Count;i!=last;i++)
				{
					Pair<Rectangle, ReportPanelItemLine> item = _linkRectList[i];
					if (item.First.Contains(e.Location))
					{
						// Only the first link whose rectangle contains the point is invoked.
						item.Second.LinkClicked();
						return;
					}
				}
			}
		}

		public void SetProgressBar(int from, int to)
		{
			_progressBar.StartProgress(from,to);
		}

		#endregion

		#region Properties
		public Rectangle ToggleImagePos {
			get { return _toggleImageRect; }
		}
		public bool Collapse
		{
			get { return _collapseStatus == ItemCollapseStatusEnum.Collapsed; }
			set
			{
				_collapseStatus = value ? ItemCollapseStatusEnum.Collapsed : ItemCollapseStatusEnum.Expanded;
				// SetItemStatus reloads both icons so the toggle icon matches the new state, but
				// it also resets the progress bar flag from the status.
				SetItemStatus();
				CalculateSize();
				Refresh();
			}
		}
		public string Title
		{
			get { return _title; }
		}
		public ItemStatusEnum Status
		{
			get { return _status; }
			set
			{
				_status = value;
				SetItemStatus();
			}
		}
		public bool ShowProgressBar
		{
			get { return
				_showProgressBar; }
			set
			{
				// Only the flag changes here. The reserved 30 pixels follow it at the next
				// CalculateSize, while Invalidate and Update repaint at once so OnPaint can show
				// or hide the bar.
				_showProgressBar = value;
				if (_showProgressBar == false)
				{
					_progressBar.StopProgress();
				}
				Invalidate();
				Update();
			}
		}

		#endregion

		#region Public Members
		public void AddText(string text)
		{
			AddText(text, ItemTextStatusEnum.Normal, ItemTextTypeEnum.Message, null);
		}
		public void AddText(ItemTextStatusEnum status, ItemTextTypeEnum type, string text)
		{
			AddText(text,status, type, null);
		}
		public void AddText(string text, ItemTextStatusEnum status, ItemTextTypeEnum type)
		{
			AddText(text, status, type, null);
		}

		/// <summary>
		/// Adds a line, or, when overwriteTitle is set, makes the text the item's title.
		/// </summary>
		public void AddText(ItemTextStatusEnum status, ItemTextTypeEnum type, string text, bool overwriteTitle)
		{
			// In this case status and type are ignored and no line is added.
			if (overwriteTitle)
			{
				_title = text;
				CalculateSize();
			}
			else
			{
				AddText(text, status, type, null);
			}
		}

		/// <summary>
		/// Every overload ends here. Each added line triggers a full layout, so the item must
		/// already have a parent.
		/// </summary>
		public void AddText(string text, ItemTextStatusEnum status, ItemTextTypeEnum type, MethodInvoker linkClicked)
		{
			_text.Add(new ReportPanelItemLine(text,status,type,linkClicked));
			CalculateSize();
		}
		#endregion

		#region Destructor
		protected override void Dispose(bool disposing)
		{
			base.Dispose (disposing);
			// Each field is set to null after disposal, so a repeated call skips what was already
			// released.
			if (_progressBar != null)
			{
				_progressBar.Dispose();
				_progressBar = null;
			}
			if (_pen != null)
			{
				_pen.Dispose();
				_pen = null;
			}
			if (_linkFont!= null)
			{
				_linkFont.Dispose();
				_linkFont  = null;
			}
			if (_textFont!= null)
			{
				_textFont.Dispose();
				_textFont = null;
			}
			if (_titleFont!= null)
			{
				_titleFont.Dispose();
				_titleFont = null;
			}
			if (_brush!= null)
			{
				_brush.Dispose();
				_brush = null;
			}
			if (_warningBrush != null)
			{
				_warningBrush.Dispose();
				_warningBrush = null;
			}
			if (_errorBrush != null)
			{
				_errorBrush.Dispose();
				_errorBrush = null;
			}
			if (_linkBrush != null)
			{
				_linkBrush.Dispose();
				_linkBrush = null;
			}
		}
		#endregion

		public object Clone()
		{
			// The new list holds the same line objects as this item, so the layouts of both items
			// write to shared X, Y, Width and Height values.
			ReportPanelItem cloned = new ReportPanelItem();
			cloned._title = _title;
			cloned._text  = new List<ReportPanelItemLine>(this._text);
			cloned._collapseStatus  = this._collapseStatus;
			// Set last through the property so SetItemStatus loads the icons, with the toggle icon
			// matching the collapse state copied just before.
			cloned.Status  = this.Status;
			return cloned;
		}
	}
}
