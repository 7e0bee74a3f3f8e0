namespace PellaLor.Common.Windows.Controls
{
    using System;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Windows.Forms;

    /// <summary>
    /// Shows that work is going on: a ring of circles in CircleColor, one of them highlighted in turn while the indicator
    /// runs (Start), at rest after Stop (the Exchange integration manager shows it while it integrates).
    /// </summary>
    public class BusyIndicator : Control
    {
        private const int CIRCLE_COUNT = 8;

        private readonly Timer _timer = new Timer();
        private int _highlighted;

        public BusyIndicator()
        {
            this.SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint | ControlStyles.SupportsTransparentBackColor, true);
            this.BackColor = Color.Transparent;
            this.CircleColor = SystemColors.ActiveCaption;
            _timer.Interval = 100;
            _timer.Tick += this.Timer_Tick;
        }

        public Color CircleColor { get; set; }

        /// <summary>
        /// Whether the indicator runs.
        /// </summary>
        public bool IsRunning
        {
            get { return _timer.Enabled; }
        }

        public void Start()
        {
            _timer.Start();
        }

        public void Stop()
        {
            _timer.Stop();
            this.Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            int size = Math.Min(this.Width, this.Height);
            float circle = size / 5f;
            float radius = (size - circle) / 2f;
            for (int index = 0; index != CIRCLE_COUNT; index++)
            {
                double angle = 2 * Math.PI * index / CIRCLE_COUNT;
                int alpha = !this.IsRunning ? 80 : 255 - ((index - _highlighted + CIRCLE_COUNT) % CIRCLE_COUNT) * 175 / CIRCLE_COUNT;
                using (SolidBrush brush = new SolidBrush(Color.FromArgb(alpha, this.CircleColor)))
                {
                    e.Graphics.FillEllipse(brush, (float)(size / 2f + radius * Math.Cos(angle) - circle / 2f), (float)(size / 2f + radius * Math.Sin(angle) - circle / 2f), circle, circle);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _timer.Dispose();
            }
            base.Dispose(disposing);
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            _highlighted = (_highlighted + 1) % CIRCLE_COUNT;
            this.Invalidate();
        }
    }
}
