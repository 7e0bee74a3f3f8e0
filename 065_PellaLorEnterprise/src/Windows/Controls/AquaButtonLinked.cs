using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace PellaLor.Enterprise.Windows.Controls
{
	/// <summary>
	/// The rounded push button of the line's wizards: its label in the middle of a glossy face, which pulses while
	/// <see cref="Pulse"/> is set (the button the user should press next). Its images would come from the resources under
	/// <see cref="ResourcePath"/>; the face is drawn when they are not there.
	/// </summary>
	public class AquaButtonLinked : Button
	{
		private bool _pulse;
		private bool _sizeToLabel = true;
		private string _resourcePath;
		private int _pulseStep;
		private Timer _pulseTimer;

		public AquaButtonLinked()
		{
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.SupportsTransparentBackColor, true);
			BackColor = Color.Transparent;
		}

		/// <summary>Gets or sets whether the face pulses to draw the user's attention.</summary>
		[DefaultValue(false)]
		public bool Pulse
		{
			get { return _pulse; }
			set
			{
				_pulse = value;
				if (_pulse && _pulseTimer == null)
				{
					_pulseTimer = new Timer();
					_pulseTimer.Interval = 100;
					_pulseTimer.Tick += delegate { _pulseStep = (_pulseStep + 1) % 20; Invalidate(); };
					_pulseTimer.Start();
				}
				else if (!_pulse && _pulseTimer != null)
				{
					_pulseTimer.Dispose();
					_pulseTimer = null;
					_pulseStep = 0;
				}
				Invalidate();
			}
		}

		/// <summary>Gets or sets whether the button takes the width of its label.</summary>
		[DefaultValue(true)]
		public bool SizeToLabel
		{
			get { return _sizeToLabel; }
			set { _sizeToLabel = value; FitLabel(); }
		}

		/// <summary>Gets or sets the resource prefix of the button's images.</summary>
		public string ResourcePath
		{
			get { return _resourcePath; }
			set { _resourcePath = value; }
		}

		protected override void OnTextChanged(EventArgs e)
		{
			base.OnTextChanged(e);
			FitLabel();
		}

		private void FitLabel()
		{
			if (_sizeToLabel && Text != null)
			{
				Width = TextRenderer.MeasureText(Text, Font).Width + 24;
			}
		}

		protected override void OnPaint(PaintEventArgs pevent)
		{
			Graphics g = pevent.Graphics;
			g.SmoothingMode = SmoothingMode.AntiAlias;
			if (Parent != null)
			{
				g.Clear(Parent.BackColor);
			}
			Rectangle face = new Rectangle(1, 1, Width - 3, Height - 3);
			int glow = _pulse ? Math.Abs(10 - _pulseStep) * 6 : 0;
			Color top = Enabled ? Color.FromArgb(Math.Min(255, 170 + glow), Math.Min(255, 200 + glow), 255) : Color.Gainsboro;
			Color bottom = Enabled ? Color.FromArgb(40, 100, 200) : Color.DarkGray;
			using (GraphicsPath path = RoundedRectangle(face, Height / 2))
			using (LinearGradientBrush brush = new LinearGradientBrush(face, top, bottom, LinearGradientMode.Vertical))
			using (Pen pen = new Pen(Focused ? Color.Navy : Color.SteelBlue))
			{
				g.FillPath(brush, path);
				g.DrawPath(pen, path);
			}
			TextRenderer.DrawText(g, Text, Font, face, Enabled ? Color.White : Color.Gray, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
		}

		private static GraphicsPath RoundedRectangle(Rectangle r, int radius)
		{
			int d = Math.Max(2, Math.Min(radius * 2, Math.Min(r.Width, r.Height)));
			GraphicsPath path = new GraphicsPath();
			path.AddArc(r.X, r.Y, d, d, 180, 90);
			path.AddArc(r.Right - d, r.Y, d, d, 270, 90);
			path.AddArc(r.Right - d, r.Bottom - d, d, d, 0, 90);
			path.AddArc(r.X, r.Bottom - d, d, d, 90, 90);
			path.CloseFigure();
			return path;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && _pulseTimer != null)
			{
				_pulseTimer.Dispose();
				_pulseTimer = null;
			}
			base.Dispose(disposing);
		}
	}
}
