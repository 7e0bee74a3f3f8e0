namespace PellaLor.Common.Windows.Controls
{
    using System;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Windows.Forms;

    /// <summary>
    /// A progress bar drawn as a bar with a gradient from its border colour to its centre colour and the position as
    /// text (ProgressText, "{0}" the percentage). StartProgress moves the bar on its own from one position towards
    /// another while a step runs, StartPingPongProgress moves it back and forth while a step of unknown length runs;
    /// SleepPeriod is the time between two moves.
    /// </summary>
    public class ExProgressBar : Control
    {
        /// <summary>
        /// How the bar moves on its own.
        /// </summary>
        public enum ProgressTypeEnum : byte
        {
            /// <summary>Step by step towards the end of the running step.</summary>
            Step = 0,
            /// <summary>Back and forth.</summary>
            PingPong = 1,
            /// <summary>Back and forth.</summary>
            PingPongProgress = PingPong
        }

        private readonly Timer _timer = new Timer();
        private int _position;
        private int _positionMin;
        private int _positionMax = 100;
        private int _target;
        private int _direction = 1;

        public ExProgressBar()
        {
            this.SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
            this.ColorBackGround = Color.White;
            this.ColorBarBorder = Color.FromArgb(170, 240, 170);
            this.ColorBarCenter = Color.FromArgb(10, 150, 10);
            this.ColorText = Color.Black;
            this.ProgressText = "{0} %";
            this.SleepPeriod = 500;
            _timer.Tick += this.Timer_Tick;
        }

        public Color ColorBackGround { get; set; }
        public Color ColorBarBorder { get; set; }
        public Color ColorBarCenter { get; set; }
        public Color ColorText { get; set; }

        /// <summary>
        /// The text shown on the bar; "{0}" stands for the percentage.
        /// </summary>
        public string ProgressText { get; set; }

        public ProgressTypeEnum ProgressType { get; set; }

        /// <summary>
        /// Milliseconds between two moves of the bar.
        /// </summary>
        public int SleepPeriod { get; set; }

        public int PositionMin
        {
            get { return _positionMin; }
            set { _positionMin = value; this.Invalidate(); }
        }

        public int PositionMax
        {
            get { return _positionMax; }
            set { _positionMax = value; this.Invalidate(); }
        }

        public int Position
        {
            get { return _position; }
            set
            {
                _position = Math.Max(_positionMin, Math.Min(_positionMax, value));
                this.Text = String.Format(this.ProgressText ?? "{0}", this.Percent);
                this.Invalidate();
            }
        }

        private int Percent
        {
            get { return _positionMax > _positionMin ? (int)((_position - _positionMin) * 100L / (_positionMax - _positionMin)) : 0; }
        }

        /// <summary>
        /// Sets the bar to the first position and moves it on its own towards the second.
        /// </summary>
        public void StartProgress(int fromPosition, int toPosition)
        {
            _timer.Stop();
            this.ProgressType = ProgressTypeEnum.Step;
            this.Position = fromPosition;
            _target = toPosition;
            this.StartTimer();
        }

        /// <summary>
        /// Moves the bar back and forth from its position.
        /// </summary>
        public void StartPingPongProgress()
        {
            this.StartPingPongProgress(_position);
        }

        /// <summary>
        /// Moves the bar back and forth from the given position.
        /// </summary>
        public void StartPingPongProgress(int position)
        {
            _timer.Stop();
            this.ProgressType = ProgressTypeEnum.PingPong;
            this.Position = position;
            this.StartTimer();
        }

        /// <summary>
        /// Stops the moves.
        /// </summary>
        public void StopProgress()
        {
            _timer.Stop();
        }

        private void StartTimer()
        {
            _timer.Interval = Math.Max(1, this.SleepPeriod);
            _timer.Start();
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            int step = Math.Max(1, (_positionMax - _positionMin) / 50);
            if (this.ProgressType == ProgressTypeEnum.Step)
            {
                if (_position < _target)
                {
                    this.Position = Math.Min(_target, _position + step);
                }
            }
            else
            {
                if ((_direction > 0 && _position >= _positionMax) || (_direction < 0 && _position <= _positionMin))
                {
                    _direction = -_direction;
                }
                this.Position = _position + _direction * step;
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            Rectangle bounds = new Rectangle(0, 0, this.Width - 1, this.Height - 1);
            using (Brush background = new SolidBrush(this.ColorBackGround))
            {
                g.FillRectangle(background, this.ClientRectangle);
            }

            int width = _positionMax > _positionMin ? (int)((long)(_position - _positionMin) * bounds.Width / (_positionMax - _positionMin)) : 0;
            if (width > 0 && bounds.Height > 0)
            {
                Rectangle bar = new Rectangle(0, 0, width, bounds.Height);
                using (LinearGradientBrush brush = new LinearGradientBrush(bar, this.ColorBarBorder, this.ColorBarCenter, LinearGradientMode.Vertical))
                {
                    brush.SetBlendTriangularShape(0.5f);
                    g.FillRectangle(brush, bar);
                }
            }
            using (Pen border = new Pen(this.ColorBarBorder))
            {
                g.DrawRectangle(border, bounds);
            }
            TextRenderer.DrawText(g, this.Text, this.Font, bounds, this.ColorText, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _timer.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
