namespace PellaLor.Common.Windows.Controls
{
    using System;
    using System.Drawing;
    using System.Threading;
    using System.Windows.Forms;

    /// <summary>
    /// A borderless "please wait" window with a moving progress bar, shown (modal) while its WorkCallback runs on a
    /// thread of its own; the callback closes the window when its work is done.
    /// </summary>
    public class BusyForm : Form
    {
        private readonly Label _lblWait = new Label();
        private readonly ExProgressBar _progressBar = new ExProgressBar();

        public BusyForm()
        {
            this.FormBorderStyle = FormBorderStyle.None;
            this.StartPosition = FormStartPosition.CenterParent;
            this.ShowInTaskbar = false;
            this.BackColor = Color.White;
            this.ClientSize = new Size(300, 80);
            _lblWait.Location = new Point(10, 10);
            _lblWait.Size = new Size(280, 20);
            _lblWait.TextAlign = ContentAlignment.MiddleCenter;
            _progressBar.Location = new Point(10, 40);
            _progressBar.Size = new Size(280, 23);
            _progressBar.ProgressText = string.Empty;
            this.Controls.Add(_lblWait);
            this.Controls.Add(_progressBar);
        }

        /// <summary>
        /// Gets or sets whether a border is drawn around the window.
        /// </summary>
        public bool PaintBorder { get; set; }

        /// <summary>
        /// Gets or sets the text shown above the bar.
        /// </summary>
        public string WaitText
        {
            get { return _lblWait.Text; }
            set { _lblWait.Text = value; }
        }

        /// <summary>
        /// Gets or sets the work that runs, on a thread of its own, once the window is shown.
        /// </summary>
        public Action WorkCallback { get; set; }

        /// <summary>
        /// Starts the bar.
        /// </summary>
        public void Start()
        {
            _progressBar.StartPingPongProgress(0);
        }

        /// <summary>
        /// Stops the bar.
        /// </summary>
        public void Stop()
        {
            _progressBar.StopProgress();
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            Action work = this.WorkCallback;
            if (work != null)
            {
                Thread thread = new Thread(delegate() { work(); });
                thread.IsBackground = true;
                thread.Start();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (this.PaintBorder)
            {
                ControlPaint.DrawBorder(e.Graphics, this.ClientRectangle, SystemColors.ActiveCaption, ButtonBorderStyle.Solid);
            }
        }
    }
}
