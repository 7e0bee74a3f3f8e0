using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace PellaLor.Enterprise.Windows.Controls
{
	/// <summary>
	/// The line's progress bar: a bar from <see cref="PositionMin"/> to <see cref="PositionMax"/> with its text in the
	/// middle. <see cref="StartProgress"/> moves it on by itself, one step each <see cref="SleepPeriod"/> milliseconds,
	/// from one position towards another while a step of work runs; <see cref="StopProgress"/> ends that.
	/// </summary>
	public class XpProgressBar : Control
	{
		private int _position;
		private int _positionMin;
		private int _positionMax = 100;
		private int _sleepPeriod = 500;
		private int _progressTo;
		private bool _textShadow = true;
		private Color _colorBackGround = Color.White;
		private Color _colorBarBorder = Color.FromArgb(170, 240, 170);
		private Color _colorBarCenter = Color.FromArgb(10, 150, 10);
		private Color _colorText = Color.Black;
		private Timer _progressTimer;

		public XpProgressBar()
		{
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
		}

		public int Position
		{
			get { return _position; }
			set { _position = Math.Max(_positionMin, Math.Min(_positionMax, value)); Invalidate(); }
		}

		public int PositionMin
		{
			get { return _positionMin; }
			set { _positionMin = value; Invalidate(); }
		}

		public int PositionMax
		{
			get { return _positionMax; }
			set { _positionMax = value; Invalidate(); }
		}

		/// <summary>Gets or sets the milliseconds between two steps of <see cref="StartProgress"/>.</summary>
		public int SleepPeriod
		{
			get { return _sleepPeriod; }
			set { _sleepPeriod = Math.Max(1, value); }
		}

		[DefaultValue(true)]
		public bool TextShadow
		{
			get { return _textShadow; }
			set { _textShadow = value; Invalidate(); }
		}

		public Color ColorBackGround
		{
			get { return _colorBackGround; }
			set { _colorBackGround = value; Invalidate(); }
		}

		public Color ColorBarBorder
		{
			get { return _colorBarBorder; }
			set { _colorBarBorder = value; Invalidate(); }
		}

		public Color ColorBarCenter
		{
			get { return _colorBarCenter; }
			set { _colorBarCenter = value; Invalidate(); }
		}

		public Color ColorText
		{
			get { return _colorText; }
			set { _colorText = value; Invalidate(); }
		}

		/// <summary>Sets the bar to a position and moves it on by itself towards another until <see cref="StopProgress"/>.</summary>
		public void StartProgress(int fromPosition, int toPosition)
		{
			StopProgress();
			Position = fromPosition;
			_progressTo = toPosition;
			_progressTimer = new Timer();
			_progressTimer.Interval = _sleepPeriod;
			_progressTimer.Tick += delegate
			{
				if (_position < _progressTo)
				{
					Position = _position + 1;
				}
			};
			_progressTimer.Start();
		}

		/// <summary>Ends the moving that <see cref="StartProgress"/> began; the bar stands at the position it reached.</summary>
		public void StopProgress()
		{
			if (_progressTimer != null)
			{
				_progressTimer.Dispose();
				_progressTimer = null;
			}
		}

		protected override void OnTextChanged(EventArgs e)
		{
			base.OnTextChanged(e);
			Invalidate();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			Rectangle bounds = new Rectangle(0, 0, Width - 1, Height - 1);
			using (SolidBrush background = new SolidBrush(_colorBackGround))
			{
				g.FillRectangle(background, bounds);
			}
			int range = Math.Max(1, _positionMax - _positionMin);
			int width = (int)((long)(bounds.Width - 2) * (_position - _positionMin) / range);
			if (width > 0)
			{
				Rectangle bar = new Rectangle(1, 1, width, bounds.Height - 1);
				using (LinearGradientBrush brush = new LinearGradientBrush(bar, _colorBarBorder, _colorBarCenter, LinearGradientMode.Vertical))
				{
					ColorBlend blend = new ColorBlend();
					blend.Colors = new Color[] { _colorBarBorder, _colorBarCenter, _colorBarBorder };
					blend.Positions = new float[] { 0f, 0.5f, 1f };
					brush.InterpolationColors = blend;
					g.FillRectangle(brush, bar);
				}
			}
			using (Pen border = new Pen(_colorBarBorder))
			{
				g.DrawRectangle(border, bounds);
			}
			if (!string.IsNullOrEmpty(Text))
			{
				if (_textShadow)
				{
					TextRenderer.DrawText(g, Text, Font, new Rectangle(1, 1, Width, Height), Color.Gray, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
				}
				TextRenderer.DrawText(g, Text, Font, new Rectangle(0, 0, Width, Height), _colorText, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				StopProgress();
			}
			base.Dispose(disposing);
		}
	}
}
