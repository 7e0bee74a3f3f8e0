using System;
using System.Drawing;
using System.Windows.Forms;
using PellaLor.Common.Windows.Applications.DatabaseConversion;
using PellaLor.Common.Windows.Controls;

namespace PellaLor.Exchange.Windows.Applications.SolutionConfiguration.ExchangeIntegrationManager
{
    /// <summary>
    /// The integration manager's database configuration dialog: the common database conversion control over the edition's
    /// store (the data manager the integration manager's bootstrapper made), with Ok, Cancel and Apply as the Mail
    /// Gateway's database conversion has them.
    /// </summary>
    internal sealed class ExchangeDatabaseConversionForm : Form
    {
        private readonly UCDatabaseConversion _uiDatabaseConversion = new UCDatabaseConversion();
        private readonly GlassButton _btnOk = new GlassButton();
        private readonly GlassButton _btnCancel = new GlassButton();
        private readonly GlassButton _btnApply = new GlassButton();

        internal ExchangeDatabaseConversionForm()
        {
            this.SuspendLayout();
            _uiDatabaseConversion.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            _uiDatabaseConversion.Location = new Point(0, 0);
            _uiDatabaseConversion.Name = "_uiDatabaseConversion";
            _uiDatabaseConversion.Size = new Size(580, 310);
            _uiDatabaseConversion.ConfigurationChanged += delegate(object sender, EventArgs e) { _btnApply.Enabled = true; };
            AddButton(_btnOk, "_btnOk", "Ok", 344, delegate(object sender, EventArgs e) { if (_uiDatabaseConversion.PerformConversion()) this.Close(); });
            AddButton(_btnCancel, "_btnCancel", "Cancel", 425, delegate(object sender, EventArgs e) { this.Close(); });
            AddButton(_btnApply, "_btnApply", "Apply", 506, delegate(object sender, EventArgs e) { if (_uiDatabaseConversion.PerformConversion()) _btnApply.Enabled = false; });
            _btnApply.Enabled = false;
            this.Controls.Add(_uiDatabaseConversion);
            this.ClientSize = new Size(584, 362);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Database configuration";
            this.ResumeLayout(false);
        }

        private void AddButton(GlassButton button, string name, string text, int left, EventHandler click)
        {
            button.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            button.Location = new Point(left, 331);
            button.Name = name;
            button.Size = new Size(75, 23);
            button.Text = text;
            button.Click += click;
            this.Controls.Add(button);
        }
    }
}
