namespace PellaLor.Common.Windows.Controls
{
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Windows.Forms;

    /// <summary>
    /// A panel with a gradient background (GradientStart to GradientEnd), a border and, when Caption is set, a caption
    /// bar (CaptionHeight high, CaptionBeginColor to CaptionEndColor) with its icon and CaptionText.
    /// </summary>
    public class XPPanel : Panel
    {
        /// <summary>
        /// The look of the border.
        /// </summary>
        public enum BorderStyleEnum : byte
        {
            Single = 0,
            Flat = 1,
            System = 2,
            OfficeXP = 3,
            VisualStudio = 4,
            XPBlocks = 5,
            ThickRoundCornered = 6
        }

        public XPPanel()
        {
            this.SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
            this.BackgroundGradiant = true;
            this.GradientStart = Color.Gainsboro;
            this.GradientEnd = Color.DarkGray;
            this.GradientDirection = LinearGradientMode.Vertical;
            this.Border = true;
            this.BorderColor = SystemColors.ActiveCaption;
            this.BorderWidth = 1;
            this.CaptionHeight = 24;
            this.CaptionBeginColor = Color.FromArgb(255, 225, 155);
            this.CaptionEndColor = Color.FromArgb(255, 165, 78);
            this.CaptionGradientDirection = LinearGradientMode.Vertical;
            this.CaptionTextColor = Color.Black;
            this.CaptionTextAlignment = StringAlignment.Near;
            this.CaptionText = string.Empty;
        }

        public bool BackgroundGradiant { get; set; }
        public Color GradientStart { get; set; }
        public Color GradientEnd { get; set; }
        public LinearGradientMode GradientDirection { get; set; }
        public bool Border { get; set; }
        public Color BorderColor { get; set; }
        public int BorderWidth { get; set; }
        public BorderStyleEnum Style { get; set; }
        public bool Caption { get; set; }
        public int CaptionHeight { get; set; }
        public Color CaptionBeginColor { get; set; }
        public Color CaptionEndColor { get; set; }
        public LinearGradientMode CaptionGradientDirection { get; set; }
        public string CaptionText { get; set; }
        public StringAlignment CaptionTextAlignment { get; set; }
        public Color CaptionTextColor { get; set; }
        public bool IconVisible { get; set; }
        public Icon PanelIcon { get; set; }
        public bool TextAntialias { get; set; }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            Rectangle bounds = this.ClientRectangle;
            if (bounds.Width <= 0 || bounds.Height <= 0)
            {
                return;
            }

            if (this.BackgroundGradiant)
            {
                using (LinearGradientBrush brush = new LinearGradientBrush(bounds, this.GradientStart, this.GradientEnd, this.GradientDirection))
                {
                    g.FillRectangle(brush, bounds);
                }
            }
            else
            {
                using (Brush brush = new SolidBrush(this.BackColor))
                {
                    g.FillRectangle(brush, bounds);
                }
            }
            if (this.BackgroundImage != null)
            {
                g.DrawImage(this.BackgroundImage, 0, 0);
            }

            if (this.Caption && this.CaptionHeight > 0)
            {
                Rectangle caption = new Rectangle(0, 0, bounds.Width, this.CaptionHeight);
                using (LinearGradientBrush brush = new LinearGradientBrush(caption, this.CaptionBeginColor, this.CaptionEndColor, this.CaptionGradientDirection))
                {
                    g.FillRectangle(brush, caption);
                }
                int textLeft = 4;
                if (this.IconVisible && this.PanelIcon != null)
                {
                    g.DrawIcon(this.PanelIcon, 4, (this.CaptionHeight - this.PanelIcon.Height) / 2);
                    textLeft += this.PanelIcon.Width + 4;
                }
                g.TextRenderingHint = this.TextAntialias ? System.Drawing.Text.TextRenderingHint.AntiAlias : System.Drawing.Text.TextRenderingHint.SystemDefault;
                using (Brush textBrush = new SolidBrush(this.CaptionTextColor))
                using (StringFormat format = new StringFormat())
                {
                    format.Alignment = this.CaptionTextAlignment;
                    format.LineAlignment = StringAlignment.Center;
                    g.DrawString(this.CaptionText ?? string.Empty, this.Font, textBrush, new RectangleF(textLeft, 0, bounds.Width - textLeft - 4, this.CaptionHeight), format);
                }
            }

            if (this.Border && this.BorderWidth > 0)
            {
                using (Pen pen = new Pen(this.BorderColor, this.BorderWidth))
                {
                    g.DrawRectangle(pen, this.BorderWidth / 2, this.BorderWidth / 2, bounds.Width - this.BorderWidth, bounds.Height - this.BorderWidth);
                }
            }
        }
    }
}
