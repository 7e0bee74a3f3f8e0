using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace PellaLor.Enterprise.Windows.Controls
{
	/// <summary>
	/// The line's page panel: a gradient (or image) background, an optional border and a caption bar across its top with
	/// its own gradient, text and icon. The caption's height is kept free of the panel's docked controls.
	/// </summary>
	public class XPPanel : Panel
	{
		public enum BorderStyleEnum
		{
			None,
			Single
		}

		private bool _backgroundGradiant = true;
		private bool _border = true;
		private Color _borderColor = SystemColors.ActiveCaption;
		private int _borderWidth = 1;
		private bool _caption = true;
		private Color _captionBeginColor = Color.White;
		private Color _captionEndColor = SystemColors.ActiveCaption;
		private LinearGradientMode _captionGradientDirection = LinearGradientMode.Vertical;
		private int _captionHeight = 24;
		private string _captionText = "";
		private StringAlignment _captionTextAlignment = StringAlignment.Near;
		private Color _captionTextColor = Color.Black;
		private LinearGradientMode _gradientDirection = LinearGradientMode.ForwardDiagonal;
		private Color _gradientStart = Color.White;
		private Color _gradientEnd = Color.LightSteelBlue;
		private bool _iconVisible;
		private Image _panelIcon;
		private BorderStyleEnum _style = BorderStyleEnum.Single;
		private bool _textAntialias = true;

		public XPPanel()
		{
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
			UpdatePadding();
		}

		public bool BackgroundGradiant { get { return _backgroundGradiant; } set { _backgroundGradiant = value; Invalidate(); } }
		public bool Border { get { return _border; } set { _border = value; Invalidate(); } }
		public Color BorderColor { get { return _borderColor; } set { _borderColor = value; Invalidate(); } }
		public int BorderWidth { get { return _borderWidth; } set { _borderWidth = value; Invalidate(); } }
		public bool Caption { get { return _caption; } set { _caption = value; UpdatePadding(); Invalidate(); } }
		public Color CaptionBeginColor { get { return _captionBeginColor; } set { _captionBeginColor = value; Invalidate(); } }
		public Color CaptionEndColor { get { return _captionEndColor; } set { _captionEndColor = value; Invalidate(); } }
		public LinearGradientMode CaptionGradientDirection { get { return _captionGradientDirection; } set { _captionGradientDirection = value; Invalidate(); } }
		public int CaptionHeight { get { return _captionHeight; } set { _captionHeight = value; UpdatePadding(); Invalidate(); } }
		public string CaptionText { get { return _captionText; } set { _captionText = value; Invalidate(); } }
		public StringAlignment CaptionTextAlignment { get { return _captionTextAlignment; } set { _captionTextAlignment = value; Invalidate(); } }
		public Color CaptionTextColor { get { return _captionTextColor; } set { _captionTextColor = value; Invalidate(); } }
		public LinearGradientMode GradientDirection { get { return _gradientDirection; } set { _gradientDirection = value; Invalidate(); } }
		public Color GradientStart { get { return _gradientStart; } set { _gradientStart = value; Invalidate(); } }
		public Color GradientEnd { get { return _gradientEnd; } set { _gradientEnd = value; Invalidate(); } }
		public bool IconVisible { get { return _iconVisible; } set { _iconVisible = value; Invalidate(); } }
		public Image PanelIcon { get { return _panelIcon; } set { _panelIcon = value; Invalidate(); } }
		public BorderStyleEnum Style { get { return _style; } set { _style = value; Invalidate(); } }
		public bool TextAntialias { get { return _textAntialias; } set { _textAntialias = value; Invalidate(); } }

		private void UpdatePadding()
		{
			Padding = new Padding(Padding.Left, _caption ? _captionHeight : 0, Padding.Right, Padding.Bottom);
		}

		protected override void OnPaintBackground(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			Rectangle bounds = ClientRectangle;
			if (bounds.Width <= 0 || bounds.Height <= 0)
			{
				return;
			}
			if (BackgroundImage != null)
			{
				g.DrawImage(BackgroundImage, bounds);
			}
			else if (_backgroundGradiant)
			{
				using (LinearGradientBrush brush = new LinearGradientBrush(bounds, _gradientStart, _gradientEnd, _gradientDirection))
				{
					g.FillRectangle(brush, bounds);
				}
			}
			else
			{
				using (SolidBrush brush = new SolidBrush(BackColor))
				{
					g.FillRectangle(brush, bounds);
				}
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			if (_caption && _captionHeight > 0 && Width > 0)
			{
				Rectangle caption = new Rectangle(0, 0, Width, _captionHeight);
				using (LinearGradientBrush brush = new LinearGradientBrush(caption, _captionBeginColor, _captionEndColor, _captionGradientDirection))
				{
					g.FillRectangle(brush, caption);
				}
				int x = 4;
				if (_iconVisible && _panelIcon != null)
				{
					g.DrawImage(_panelIcon, x, (_captionHeight - _panelIcon.Height) / 2);
					x += _panelIcon.Width + 4;
				}
				g.TextRenderingHint = _textAntialias ? System.Drawing.Text.TextRenderingHint.AntiAlias : System.Drawing.Text.TextRenderingHint.SystemDefault;
				using (StringFormat format = new StringFormat())
				using (SolidBrush text = new SolidBrush(_captionTextColor))
				{
					format.Alignment = _captionTextAlignment;
					format.LineAlignment = StringAlignment.Center;
					g.DrawString(_captionText, Font, text, new RectangleF(x, 0, Width - x - 4, _captionHeight), format);
				}
			}
			if (_border && _style == BorderStyleEnum.Single && _borderWidth > 0)
			{
				using (Pen pen = new Pen(_borderColor, _borderWidth))
				{
					g.DrawRectangle(pen, 0, 0, Width - _borderWidth, Height - _borderWidth);
				}
			}
			base.OnPaint(e);
		}
	}
}
