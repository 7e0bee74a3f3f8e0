namespace PellaLor.Common.Windows.Controls
{
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Windows.Forms;

    /// <summary>
    /// A push button drawn with a glass look: its back colour as a vertical gradient with a light
    /// shine over the upper half, a rounded border and the text centred; pressed and hot states
    /// darken and lighten it.
    /// </summary>
    public class GlassButton : Button
    {
        private bool _hot;
        private bool _pressed;

        public GlassButton()
        {
            this.SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
        }

        protected override void OnMouseEnter(System.EventArgs e)
        {
            _hot = true;
            this.Invalidate();
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(System.EventArgs e)
        {
            _hot = false;
            _pressed = false;
            this.Invalidate();
            base.OnMouseLeave(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            _pressed = e.Button == MouseButtons.Left;
            this.Invalidate();
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            _pressed = false;
            this.Invalidate();
            base.OnMouseUp(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            Rectangle bounds = new Rectangle(0, 0, this.Width - 1, this.Height - 1);

            using (Brush parentBrush = new SolidBrush(this.Parent != null ? this.Parent.BackColor : SystemColors.Control))
            {
                g.FillRectangle(parentBrush, this.ClientRectangle);
            }
            if (bounds.Width <= 0 || bounds.Height <= 0)
            {
                return;
            }

            Color baseColor = !this.Enabled ? SystemColors.Control : _pressed ? ControlPaint.Dark(this.BackColor, 0.1f) : _hot ? ControlPaint.Light(this.BackColor, 0.3f) : this.BackColor;
            using (GraphicsPath path = RoundedRectangle(bounds, 4))
            {
                using (LinearGradientBrush brush = new LinearGradientBrush(bounds, ControlPaint.Light(baseColor, 0.5f), baseColor, LinearGradientMode.Vertical))
                {
                    g.FillPath(brush, path);
                }
                Rectangle shine = new Rectangle(bounds.X + 1, bounds.Y + 1, bounds.Width - 2, bounds.Height / 2);
                if (shine.Width > 0 && shine.Height > 0)
                {
                    using (Brush shineBrush = new SolidBrush(Color.FromArgb(_pressed ? 40 : 90, Color.White)))
                    {
                        g.FillRectangle(shineBrush, shine);
                    }
                }
                using (Pen border = new Pen(ControlPaint.Dark(baseColor, 0.2f)))
                {
                    g.DrawPath(border, path);
                }
            }

            TextRenderer.DrawText(g, this.Text, this.Font, bounds, this.Enabled ? this.ForeColor : SystemColors.GrayText,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
            if (this.Focused && this.ShowFocusCues)
            {
                ControlPaint.DrawFocusRectangle(g, Rectangle.Inflate(bounds, -3, -3));
            }
        }

        private static GraphicsPath RoundedRectangle(Rectangle bounds, int radius)
        {
            int diameter = radius * 2;
            GraphicsPath path = new GraphicsPath();
            path.AddArc(bounds.X, bounds.Y, diameter, diameter, 180, 90);
            path.AddArc(bounds.Right - diameter, bounds.Y, diameter, diameter, 270, 90);
            path.AddArc(bounds.Right - diameter, bounds.Bottom - diameter, diameter, diameter, 0, 90);
            path.AddArc(bounds.X, bounds.Bottom - diameter, diameter, diameter, 90, 90);
            path.CloseFigure();
            return path;
        }
    }
}
