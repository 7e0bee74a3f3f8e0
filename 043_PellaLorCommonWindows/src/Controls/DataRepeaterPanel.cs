namespace PellaLor.Common.Windows.Controls
{
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// A panel that repeats its child controls one under the other, in the order they were added,
    /// each as wide as the panel; with AutoScroll the list scrolls when it is taller than the panel.
    /// </summary>
    public class DataRepeaterPanel : Panel
    {
        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);

            int top = this.AutoScrollPosition.Y;
            int width = this.ClientSize.Width;
            foreach (Control control in this.Controls)
            {
                control.Bounds = new Rectangle(0, top, width, control.Height);
                top += control.Height;
            }
        }
    }
}
