using System;
using System.Drawing;
using System.Windows.Forms;
using PellaLor.Common.Resources.Text;

namespace PellaLor.Common.Plugin.v1.Client.Toolbar.Outlook
{
    /// <summary>
    /// Base of the controls in which the Outlook toolbar lets a user edit his own settings of a
    /// mail filter (the type that <see cref="IMailFilterUserSettingsOutlookToolbar.OutlookAdministration"/>
    /// names). It holds the settings being edited, whether the user changed them, and the toolbar
    /// environment whose language the control shows its texts in.
    /// </summary>
    public abstract class MailFilterOutlookAdministration : UserControl, IMailFilterUserSettingsOutlookAdministration
    {
        private IMailFilterUserSettingsOutlookToolbar _filterSettings;
        private OutlookToolbarEnvironment _toolbarEnvironment;
        private bool _dataChanged;

        protected MailFilterOutlookAdministration(IMailFilterUserSettingsOutlookToolbar settings)
        {
            _filterSettings = settings;
            this.ToolbarEnvironment = new OutlookToolbarEnvironment((int)TextResource.LCIDEnum.English_United_Kingdom);
        }

        /// <summary>
        /// The environment of the toolbar that shows the control; the control follows its language.
        /// </summary>
        public OutlookToolbarEnvironment ToolbarEnvironment
        {
            get { return _toolbarEnvironment; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                if (_toolbarEnvironment != null)
                {
                    _toolbarEnvironment.LanguageIDChanged -= this.ToolbarEnvironmentLanguageIDChanged;
                }
                _toolbarEnvironment = value;
                _toolbarEnvironment.LanguageIDChanged += this.ToolbarEnvironmentLanguageIDChanged;
            }
        }

        /// <summary>
        /// The settings being edited.
        /// </summary>
        public virtual IMailFilterUserSettingsOutlookToolbar FilterSettings
        {
            get { return _filterSettings; }
            set { _filterSettings = value; }
        }

        /// <summary>
        /// True once the user changed the settings in the control.
        /// </summary>
        public bool DataChanged
        {
            get { return _dataChanged; }
            set { _dataChanged = value; }
        }

        public abstract string ModuleFullName { get; }

        public abstract string ModuleDescription { get; }

        public abstract Size OutlookAdministrationPreferredSize { get; }

        /// <summary>
        /// Called when the toolbar's language changed: the control shows its texts in the new one.
        /// </summary>
        protected virtual void OnLanguageIDChanged(int newLanguageID)
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && _toolbarEnvironment != null)
            {
                _toolbarEnvironment.LanguageIDChanged -= this.ToolbarEnvironmentLanguageIDChanged;
            }
            base.Dispose(disposing);
        }

        private void ToolbarEnvironmentLanguageIDChanged(object sender, EventArgs e)
        {
            this.OnLanguageIDChanged(_toolbarEnvironment.LanguageID);
        }
    }
}
