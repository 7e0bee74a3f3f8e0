/*
 * Shows one collapsible report entry: a status icon, a bold header, a toggle icon and, when
 * expanded, wrapped text lines and clickable links. Changing the status, the collapse state or the
 * text reloads icons through SetItemStatus and re-measures through CalculateSize. CalculateSize
 * lays out each line's rectangle and sizes the control to its parent's width, raising
 * OnControlResize on a real change so ReportPanel can restack its items. OnBufferPaint draws at
 * those stored rectangles and records where the toggle icon sits. The mouse handlers hit-test
 * against both. CalculateSize reads Parent and _statusImage, so the item must be added to a parent
 * before it is measured.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using PellaLor.Enterprise.Resources;

namespace PellaLor.Enterprise.Windows.Controls
{
	public class ReportPanelItem : DoubleBufferedControl
	{
		/// <summary>
		/// Each value selects the icon file SetItemStatus loads; a value outside these five leaves
		/// the image name null.
		/// </summary>
		public enum ItemStatus
		{
			Information = 0,
			Success = 1,
			Warning = 2,
			Failure = 3,
			Working = 4
		}

		/// <summary>
		/// Error lines are drawn with the red brush; Normal lines use black unless they are links,
		/// which are always blue.
		/// </summary>
		public enum ItemTextStatus
		{
			Normal = 0,
			Error = 1
		}
		
		private System.ComponentModel.Container components = null;
		private string _resourcePath;
		protected bool _isCollapsed;
		protected ItemStatus _status;
		protected string _header;
		protected ArrayList _text;
		protected Image _statusImage;
		protected Image _toggleImage;
		/// <summary>
		/// Written only during painting, so until the first paint it is the empty rectangle at the
		/// origin.
		/// </summary>
		protected Rectangle _toggleImagePos;
		protected Point ptMousePosition = new Point(0,0);
		/// <summary>
		/// Pending press state: set on a left press over the toggle icon, or over a link via
		/// _currentLink, and consumed by OnMouseUp.
		/// </summary>
		protected bool _collapsePressed = false;
		protected ReportPanelText _currentLink = null;

		protected Font headerFont = new Font("verdana", 10, FontStyle.Bold);
		protected Font textFont = new Font("verdana", 8, FontStyle.Regular);
		protected Font linkFont = new Font("verdana", 8, FontStyle.Underline);
		
		protected SolidBrush brush = new SolidBrush(Color.Black);
		protected SolidBrush errorBrush = new SolidBrush( Color.Red );
		protected SolidBrush linkBrush = new SolidBrush(Color.Blue);

		protected Pen pen = new Pen(Color.White, 1);

		/// <summary>
		/// One text line or link; CalculateSize writes its rectangle, and the same rectangle is
		/// used for drawing and for mouse hit tests.
		/// </summary>
		protected class ReportPanelText
		{
			public ItemTextStatus _status;
			public string _text;
			public int _x;
			public int _y;
			public int _height;
			public int _width;
			public bool _isLink;
			public EventHandler OnClick;
			public string _value;

			public ReportPanelText(ItemTextStatus status, string text, string value, EventHandler evtHandler)
			{
				_status = status;
				_text = text;
				_height = 0;
				_width  = 0;
				_x = 0;
				_y = 0;
				// An entry counts as a link exactly when it has a handler; on click the handler
				// receives _value as its sender.
				_isLink = evtHandler != null;
				if (_isLink) OnClick += evtHandler;
				_value = value;
			}
		}

		/// <summary>
		/// An item with its status icon and header, its icons loaded from the resources under the given prefix; it is
		/// sized by CalculateSize once its panel holds it.
		/// </summary>
		public ReportPanelItem(string resourcePath, ItemStatus status, string header)
		{
			InitializeComponent();
			_resourcePath = resourcePath;
			_status = status;
			_header = header;
			_text = new ArrayList();
			SetItemStatus();
		}

		/// <summary>
		/// ReportPanel subscribes RecalculateLocations here to restack items below one whose size
		/// changed.
		/// </summary>
		public event EventHandler OnControlResize;
		
		public bool Collapsed
		{
			get{ return _isCollapsed; }
			// Swaps the toggle icon and re-measures. The event is then raised again here, so a
			// size change notifies listeners twice: once from CalculateSize and once here.
			set 
			{
				_isCollapsed = value;
				SetItemStatus();
				CalculateSize();
				OnControlResize(this, EventArgs.Empty);
			}
		}

		public string Header
		{
			get { return _header; }
			// Neither re-measures nor repaints; a new header shows only after the next
			// CalculateSize and paint.
			set { _header = value; }
		}

		public ItemStatus Status
		{
			get { return _status; }
			// Reloads the icon and re-measures; Invalidate plus Update repaint at once rather than
			// waiting for the message loop.
			set
			{
				_status = value;
				SetItemStatus();
				CalculateSize();				
				Invalidate();
				Update();
			}
		}

		public void AddText(string text)
		{
			AddText( ItemTextStatus.Normal, text );
		}

		public void AddText(ItemTextStatus status, string text)
		{
			AddItemText(status, text, null, null);
		}

		public void AddLink(string text, string value, EventHandler evtHandler)
		{
			AddItemText(ItemTextStatus.Normal, text, value, evtHandler );
		}

		/// <summary>
		/// Every added line re-measures the item, so a growing item restacks the panel once per
		/// line.
		/// </summary>
		private void AddItemText(ItemTextStatus status, string text, string value, EventHandler evtHandler)
		{
			_text.Add( new ReportPanelText(status, text, value, evtHandler) );
			CalculateSize();
		}

		protected override void Dispose(bool disposing)
		{
			// Clean up any resources being used.
			if (disposing)
			{
				pen.Dispose();
				linkFont.Dispose();
				textFont.Dispose();
				headerFont.Dispose();

				brush.Dispose();
				errorBrush.Dispose();
				linkBrush.Dispose();

				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
	
		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown (e);

			// The toggle icon is tested first, so it wins where it overlaps text. The search stops
			// at the first line containing the point, so a press on plain text arms nothing.
			if (e.Button == MouseButtons.Left)
			{
				if (TestMouseRegion(e, _toggleImagePos.X, _toggleImagePos.X + _toggleImagePos.Width,
					_toggleImagePos.Y, _toggleImagePos.Y + _toggleImagePos.Height)
				)
				{
						_collapsePressed = true;
						ptMousePosition.X = e.X;
						ptMousePosition.Y = e.Y;
				}
				else if (!_isCollapsed)
				{
					ReportPanelText text;
					foreach ( object obj in _text )
					{
						text = (ReportPanelText)obj;
						if (TestMouseRegion(e, text._x, text._x+text._width,
							text._y, text._y+text._height)
							)
						{
							if (text._isLink)
							{
								_currentLink = text;
								ptMousePosition.X = e.X;
								ptMousePosition.Y = e.Y;								
							}
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Both bounds are inclusive: a 16-pixel-wide icon at X=100 accepts X from 100 through 116.
		/// </summary>
		protected bool TestMouseRegion(MouseEventArgs e, int x1, int x2, int y1, int y2)
		{
			return 
				(e.X >= x1) && (e.X <= x2) &&
				(e.Y >= y1) && (e.Y <= y2);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			bool isInSensitiveArea = false;
			if ( TestMouseRegion(e, _toggleImagePos.X, _toggleImagePos.X + _toggleImagePos.Width,
				_toggleImagePos.Y, _toggleImagePos.Y + _toggleImagePos.Height) )
			{
				isInSensitiveArea = true;
			}
			else if (!_isCollapsed)
			{
				ReportPanelText text;
				foreach ( object obj in _text )
				{
					text = (ReportPanelText)obj;
					if (TestMouseRegion(e, text._x, text._x+text._width,
						text._y, text._y+text._height)
						)
					{
						isInSensitiveArea = text._isLink;
						break;
					}
				}
			}

			// Shows the hand cursor over the toggle icon, or over a link when the item is
			// expanded, using the same hit order as OnMouseDown.
			Cursor = isInSensitiveArea ? Cursors.Hand : Cursors.Default;

			base.OnMouseMove (e);

			if (_collapsePressed || _currentLink != null)
			{
				if ( (e.Button & MouseButtons.Left) != 0)
				{
					ptMousePosition.X = e.X;
					ptMousePosition.Y = e.Y;
				}
			}
		}
		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp (e);
			// The release point is not re-tested, so an armed toggle or link fires wherever the
			// button comes up.
			if ( _collapsePressed )
			{
				Collapsed = !Collapsed;
				_collapsePressed = false;
			}
			else if ( _currentLink != null )
			{
				_currentLink.OnClick( _currentLink._value, EventArgs.Empty );
				_currentLink = null;
			}
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.Size = new System.Drawing.Size(1, 1);
		}


		/// <summary>
		/// Disposes the old status icon before loading the new one. The toggle icon is toggleOut
		/// while collapsed and toggleIn while expanded.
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
				case ItemStatus.Information:
					imageName = "informationicon.gif";
					break;
				case ItemStatus.Success:
					imageName = "checkicon.gif";
					break;
				case ItemStatus.Warning:
					imageName = "warningicon.gif";
					break;
				case ItemStatus.Failure:
					imageName = "stopicon.gif";
					break;
				case ItemStatus.Working:
					imageName = "gearsicon.gif";
					break;
			}

            LoadImage(imageName, ref _statusImage);

			if (_isCollapsed)
			{
				imageName = "toggleOut.gif";
			}
			else
			{
				imageName = "toggleIn.gif";
			}

			LoadImage(imageName, ref _toggleImage);
		}
        
		/// <summary>
		/// Assigns the loaded resource to the referenced field; this is how SetItemStatus replaces
		/// both icons.
		/// </summary>
		private void LoadImage( string filename, ref Image image )
		{
			image = LoadImage(filename);

            Graphics gr = Graphics.FromHwnd(IntPtr.Zero);
            Bitmap bitmap = new Bitmap(image.Width,image.Height,gr);
            gr.Dispose();
            gr = Graphics.FromImage(bitmap);
			gr.DrawImage(image, 0,0, bitmap.Width, bitmap.Height);
            gr.Dispose();
		}

		/// <summary>
		/// The default source is the assembly that contains this class; overriding the two-argument
		/// form lets subclasses load from elsewhere.
		/// </summary>
		protected virtual Bitmap LoadImage(string filename)
		{
			return LoadImage(filename, System.Reflection.Assembly.GetExecutingAssembly());
		}

		protected virtual Bitmap LoadImage(string filename, System.Reflection.Assembly assembly)
		{
			// Resource names are the path prefix plus the file name, e.g.
			// "PellaLor.Enterprise.Windows.Resources." + "checkicon.gif".
			return ResourceExtractor.LoadBitmap(_resourcePath + filename, assembly);
		}

		/// <summary>
		/// Paints the item into the buffer: the status icon at the left, the header beside it, the toggle icon at the
		/// right and, unless collapsed, the text lines and links at the places CalculateSize gave them.
		/// </summary>
		protected override void OnBufferPaint(Graphics g, out int width, out int height)
		{
			// The buffer is the whole control. The status icon sits at the origin, the toggle icon
			// 5 pixels from the right edge, and the header 10 pixels right of the status icon.
			width = Width;
			height = Height;
			g.Clear(BackColor);
			if (_statusImage != null)
			{
				g.DrawImage(_statusImage, 0, 0, _statusImage.Width, _statusImage.Height);
			}
			if (_toggleImage != null)
			{
				_toggleImagePos = new Rectangle(Width - _toggleImage.Width - 5, 0, _toggleImage.Width, _toggleImage.Height);
				g.DrawImage(_toggleImage, _toggleImagePos);
			}
			int x = (_statusImage != null ? _statusImage.Width : 0) + 10;
			g.DrawString(_header, headerFont, brush, x, 0);
			if (!_isCollapsed)
			{
				foreach (ReportPanelText text in _text)
				{
					Font font = text._isLink ? linkFont : textFont;
					Brush textBrush = text._isLink ? linkBrush : (text._status == ItemTextStatus.Error ? errorBrush : brush);
					g.DrawString(text._text, font, textBrush, new RectangleF(text._x, text._y, text._width, text._height));
				}
			}
		}

		internal bool CalculateSize()
		{
			return CalculateSize(true);
		}

		/// <summary>
		/// Worked case for an expanded item with a 32-pixel icon, a 300-wide control and a header
		/// 16 high: the first line gets x=42, y=21 and width 253. If it measures 26 high, the
		/// height becomes 16+5+26+5=52. That is kept because it is above 32, then 10 is added,
		/// giving 62. The method returns true only when the size changed.
		/// </summary>
		internal bool CalculateSize(bool doResize)
		{
			Size size = Size;
			Graphics gr = CreateGraphics();

			SizeF stringSize = gr.MeasureString(_header, headerFont);
			if (!_isCollapsed)
			{
				stringSize.Height += 5;
				using (StringFormat sf = new StringFormat())
				{
					sf.Trimming = StringTrimming.Word;

					foreach ( ReportPanelText text in _text )
					{
						text._x = _statusImage.Width + 10;
						text._y = (int)stringSize.Height;
						// Uses the width the control has on entry, not the parent width assigned
						// further down.
						text._width = size.Width - (_statusImage.Width + 10) - 5;
						SizeF size2 = gr.MeasureString(text._text, textFont, text._width, sf);
						text._height = (int)size2.Height;
						stringSize.Height += size2.Height + 5;
					}
				}
			}

			if (stringSize.Height < _statusImage.Height)
			{
				stringSize.Height = _statusImage.Height;
			}
			gr.Dispose();
			int  parentWidth = Parent.Width;
			// When the parent's outer and client widths differ, 25 more pixels are taken off the
			// item width.
			if (parentWidth != Parent.ClientRectangle.Width)
			{
				parentWidth -= 25;
			}
			stringSize.Height += 10;

			if (size.Width != parentWidth || size.Height != (int)stringSize.Height)
			{
				Size= new Size(parentWidth, (int)stringSize.Height);
				if (OnControlResize != null)
				{
					// RecalculateLocations passes false for items whose width it left unchanged,
					// so their re-measure does not raise the event back into it.
					if (doResize) OnControlResize(this, EventArgs.Empty);
				}
				return true;
			}
			return false;
		}
	}
}
