namespace PellaLor.Common.Windows.Controls
{
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// A group box in the look of Outlook's option pages: its icon (or image) and text at the top, a line in LineColor
    /// beside the text, and the grouped controls below; with IsTransparent (and the transparent back colour that the
    /// designers set with it) its parent's background shows through.
    /// </summary>
    public class OutlookGroupBox : Panel
    {
        private Icon _icon;

        public OutlookGroupBox()
        {
            this.SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint | ControlStyles.SupportsTransparentBackColor, true);
            this.LineColor = SystemColors.Highlight;
        }

        public OutlookGroupBox(IContainer container) : this()
        {
            if (container != null)
            {
                container.Add(this);
            }
        }

        [Browsable(true)]
        public override string Text
        {
            get { return base.Text; }
            set { base.Text = value; this.Invalidate(); }
        }

        public Icon Icon
        {
            get { return _icon; }
            set { _icon = value; this.Invalidate(); }
        }

        public Image Image { get; set; }
        public Color LineColor { get; set; }
        public bool IsTransparent { get; set; }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            Size textSize = TextRenderer.MeasureText(g, this.Text, this.Font);
            int textTop = 2;
            TextRenderer.DrawText(g, this.Text, this.Font, new Point(0, textTop), this.ForeColor);
            using (Pen pen = new Pen(this.LineColor))
            {
                int lineY = textTop + textSize.Height / 2;
                g.DrawLine(pen, textSize.Width + 4, lineY, this.Width - 1, lineY);
            }

            int imageTop = textTop + textSize.Height + 4;
            if (_icon != null)
            {
                g.DrawIcon(_icon, 4, imageTop);
            }
            else if (this.Image != null)
            {
                g.DrawImage(this.Image, 4, imageTop);
            }
            base.OnPaint(e);
        }
    }
}
