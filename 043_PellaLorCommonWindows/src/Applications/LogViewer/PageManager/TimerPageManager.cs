/*
 * Keeps the open log pages in a list, where a page's position in the list is the index callers use
 * to refresh or remove it. AddPage and RemovePage change the list while holding _syncObj.
 * RefreshPage reloads a page's text from its file and then scrolls that text box to its end.
 * LastTextBox gives the text box of the page added most recently, or null when no page is open.
 */
namespace PellaLor.Common.Windows.Applications.LogViewer.PageManager
{
    using System.Collections.Generic;
    using System.IO;
    using System.Windows.Forms;

    internal sealed class TimerPageManager : BasePageManager
    {
        private const int ESTIMATED_MAX_OPENED_FILE_NUMBER = 8;
        private readonly object _syncObj = new object();

        private readonly List<PageData> _pageList = new List<PageData>(ESTIMATED_MAX_OPENED_FILE_NUMBER);

        public TimerPageManager()
        {
        }

        public override TextBox LastTextBox
        {
            get
            {
                TextBox lastTextBox = null;
                if (_pageList != null && _pageList.Count != 0)
                {
                    lastTextBox = _pageList[_pageList.Count - 1].TextBox;
                }
                return lastTextBox;
            }
        }

        /// <summary>
        /// Returns the new page's index, or -1 without adding a page when no file exists at
        /// filePath.
        /// </summary>
        public override int AddPage(string filePath)
        {
            int index;
            lock (_syncObj)
            {
                if (File.Exists(filePath) == true)
                {
                    _pageList.Add(new PageData(filePath));
                    index = _pageList.Count - 1;
                }
                else index = -1;
            }
            return index;
        }

        public override void RemovePage(int index)
        {
            lock (_syncObj)
            {
                // Every page after the removed one moves down one index, so indexes stored by
                // callers must be adjusted; an index out of range throws.
                _pageList.RemoveAt(index);
            }
        }

        public override void RefreshPage(int index)
        {
            // Loads the text first, so the scroll afterwards reaches the end of the newly loaded
            // content.
            FillRichTextBox(index);
            ScrollDownSelectedTab(index); //SCROLL DOWN TO MAKE LAST ROW VISIBLE
        }

        private void ScrollDownSelectedTab(int index)
        {
            //SCROLL DOWN TO MAKE LAST ROW VISIBLE
            if (_pageList != null && _pageList.Count != 0 && _pageList[index] != null)
            {
                ScrollToEnd(_pageList[index].TextBox);
            }
        }

        private void FillRichTextBox(int index)
        {
            // An index at or past the end of the list is ignored.
            if (_pageList.Count > index)
            {
                PageData pageData = _pageList[index];
                if (pageData != null)
                {
                    pageData.UpdateRTB();
                }
            }
        }
    }
}
