/*
 * A read-only window that shows EML text set through the write-only Eml property.
 */
using System.Windows.Forms;

namespace PellaLor.MailGateway.Windows.Applications.DecodeQueue
{
    public partial class EmlViewForm : Form
    {
        public EmlViewForm()
        {
            InitializeComponent();
        }

        internal string Eml
        {
            set { _txtEML.Text = value; }
        }
    }
}
