/*
 * Tab page whose caption is a file name and whose tool tip is the full path; reading Text adds one
 * leading space and three trailing spaces.
 */
namespace PellaLor.Common.Windows.Applications.LogViewer.Tabs
{
    using System.Windows.Forms;

    internal sealed class TabPageEx : TabPage
    {
        public TabPageEx(string text) : base(text)
        {
            // For C:\Logs\app.log the caption becomes app.log.
            int lastIndexOf = text.LastIndexOf('\\');
            if (lastIndexOf > 0)
            {
                base.Text = text.Substring(lastIndexOf + 1);
            }
            else
            {
                base.Text = text;
            }
            base.ToolTipText = text;
        }

        public TabPageEx()
        {
        }

        public override string Text
        {
            get
            {
                return " " + base.Text + "   ";
            }

            set
            {
                base.Text = value;
            }
        }
    }
}
