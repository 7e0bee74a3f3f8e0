namespace PellaLor.Common.Windows.Controls
{
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// The report of a test run: its items (<see cref="ReportPanelItem"/>) one under the other, in the order they were
    /// added, each as wide as the panel and as high as it measures itself; with AutoScrollToBottom the last item is
    /// kept in view.
    /// </summary>
    public class ReportPanel : Panel
    {
        public ReportPanel()
        {
            this.AutoScroll = true;
        }

        /// <summary>
        /// Gets or sets whether the panel scrolls to the last item when an item is added or grows.
        /// </summary>
        public bool AutoScrollToBottom { get; set; }

        /// <summary>
        /// Gets the number of items.
        /// </summary>
        public int Count
        {
            get { return this.Controls.Count; }
        }

        /// <summary>
        /// Adds an item at the bottom.
        /// </summary>
        public ReportPanelItem AddItem(ReportPanelItem item)
        {
            item.OnControlResize += this.Item_Resize;
            this.Controls.Add(item);
            item.CalculateSize(false);
            this.PerformLayout();
            this.ScrollToBottom();
            return item;
        }

        /// <summary>
        /// Gets the item at the index, or null.
        /// </summary>
        public ReportPanelItem GetItem(int index)
        {
            return index >= 0 && index < this.Controls.Count ? this.Controls[index] as ReportPanelItem : null;
        }

        /// <summary>
        /// Removes and disposes every item.
        /// </summary>
        public void Clear()
        {
            while (this.Controls.Count != 0)
            {
                Control item = this.Controls[0];
                this.Controls.RemoveAt(0);
                item.Dispose();
            }
        }

        private void Item_Resize(object sender, EventArgs e)
        {
            this.PerformLayout();
            this.ScrollToBottom();
        }

        private void ScrollToBottom()
        {
            if (this.AutoScrollToBottom && this.Controls.Count != 0)
            {
                this.ScrollControlIntoView(this.Controls[this.Controls.Count - 1]);
            }
        }

        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);

            int top = this.AutoScrollPosition.Y;
            foreach (Control control in this.Controls)
            {
                control.Location = new System.Drawing.Point(0, top);
                top += control.Height;
            }
        }
    }
}
