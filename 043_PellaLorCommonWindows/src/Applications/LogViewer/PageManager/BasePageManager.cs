namespace PellaLor.Common.Windows.Applications.LogViewer.PageManager
{
    using System.Windows.Forms;

    /// <summary>
    /// The pages of the log viewer: one text box per open log file, by the index of its tab.
    /// </summary>
    internal abstract class BasePageManager
    {
        /// <summary>
        /// Gets the text box of the page added last.
        /// </summary>
        public abstract TextBox LastTextBox { get; }

        /// <summary>
        /// Opens the log file as a page; returns its index, or -1 when the file does not exist.
        /// </summary>
        public abstract int AddPage(string filePath);

        /// <summary>
        /// Closes the page of the index.
        /// </summary>
        public abstract void RemovePage(int index);

        /// <summary>
        /// Shows what is new in the log file of the page.
        /// </summary>
        public abstract void RefreshPage(int index);

        /// <summary>
        /// Scrolls the text box to its last line.
        /// </summary>
        protected static void ScrollToEnd(TextBox textBox)
        {
            textBox.SelectionStart = textBox.TextLength;
            textBox.SelectionLength = 0;
            textBox.ScrollToCaret();
        }
    }
}
