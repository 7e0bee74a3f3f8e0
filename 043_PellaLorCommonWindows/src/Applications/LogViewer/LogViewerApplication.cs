namespace PellaLor.Common.Windows.Applications.LogViewer
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Windows.Forms;
    using PellaLor.Common.Windows.Applications.LogViewer.PageManager;
    using PellaLor.Common.Windows.Applications.LogViewer.Tabs;

    /// <summary>
    /// The log viewer that the log settings tools start ("startapplication LogViewer PellaLor.Common.Windows.dll"): a
    /// tab per log file, the files of its arguments or else the newest log of each folder of the product's log path,
    /// each showing the end of its file and following it while it grows. A double click on a tab closes it.
    /// </summary>
    internal sealed class LogViewerApplication : WindowsApplicationEntryPoint
    {
        private const string APPLICATION_NAME = "LogViewer";
        private const int REFRESH_INTERVAL_MILLISECONDS = 1000;

        private readonly BasePageManager _pageManager = new TimerPageManager();
        private readonly TabControl _tabControl = new TabControl();
        private readonly Timer _timer = new Timer();

        public LogViewerApplication() : base(APPLICATION_NAME, ApplicationTypeEnum.GUI)
        {
            this.Text = "Log viewer :: " + WhitelabelConfiguration.ProductName;
            this.Size = new System.Drawing.Size(900, 600);
            this.StartPosition = FormStartPosition.CenterScreen;

            _tabControl.Dock = DockStyle.Fill;
            _tabControl.ShowToolTips = true;
            _tabControl.SelectedIndexChanged += delegate { this.RefreshSelectedPage(); };
            _tabControl.MouseDoubleClick += this.TabControl_MouseDoubleClick;
            this.Controls.Add(_tabControl);

            _timer.Interval = REFRESH_INTERVAL_MILLISECONDS;
            _timer.Tick += delegate { this.RefreshSelectedPage(); };
        }

        public override int Execute(string[] args)
        {
            foreach (string filePath in args.Length != 0 ? args : GetNewestLogFiles(Configuration.LogPath))
            {
                this.OpenLog(filePath);
            }
            this.RefreshSelectedPage();
            _timer.Start();

            return base.Execute(args);
        }

        /// <summary>
        /// The newest file of the log path and of each folder below it.
        /// </summary>
        private static IEnumerable<string> GetNewestLogFiles(string logPath)
        {
            List<string> files = new List<string>();
            if (Directory.Exists(logPath))
            {
                List<string> folders = new List<string>(Directory.GetDirectories(logPath, "*", SearchOption.AllDirectories));
                folders.Insert(0, logPath);
                foreach (string folder in folders)
                {
                    FileInfo newest = null;
                    foreach (FileInfo file in new DirectoryInfo(folder).GetFiles())
                    {
                        if (newest == null || file.LastWriteTimeUtc > newest.LastWriteTimeUtc)
                        {
                            newest = file;
                        }
                    }
                    if (newest != null)
                    {
                        files.Add(newest.FullName);
                    }
                }
            }
            return files;
        }

        private void OpenLog(string filePath)
        {
            if (_pageManager.AddPage(filePath) >= 0)
            {
                TabPageEx tabPage = new TabPageEx(filePath.Replace('/', '\\'));
                tabPage.Controls.Add(_pageManager.LastTextBox);
                _tabControl.TabPages.Add(tabPage);
            }
        }

        private void RefreshSelectedPage()
        {
            if (_tabControl.SelectedIndex >= 0)
            {
                _pageManager.RefreshPage(_tabControl.SelectedIndex);
            }
        }

        private void TabControl_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            for (int index = 0; index < _tabControl.TabCount; index++)
            {
                if (_tabControl.GetTabRect(index).Contains(e.Location))
                {
                    _pageManager.RemovePage(index);
                    _tabControl.TabPages.RemoveAt(index);
                    break;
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
    }
}
