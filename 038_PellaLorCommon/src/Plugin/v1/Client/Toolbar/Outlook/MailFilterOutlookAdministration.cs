using System;
using System.Drawing;
using PellaLor.Common.Plugin.v1.Client.Toolbar.Outlook.Controls;

namespace PellaLor.Common.Plugin.v1.Client.Toolbar.Outlook
{
    /// <summary>
    /// Base of the controls in which the Outlook toolbar lets a user edit his own settings of a
    /// mail filter (the type that <see cref="IMailFilterUserSettingsOutlookToolbar.OutlookAdministration"/>
    /// names). It holds the settings being edited, whether the user changed them, and the toolbar
    /// environment whose language the control shows its texts in.
    /// </summary>
    public abstract class MailFilterOutlookAdministration : BasePluginOutlookAdministration, IMailFilterUserSettingsOutlookAdministration
    {
        private IMailFilterUserSettingsOutlookToolbar _filterSettings;
        private bool _dataChanged;

        protected MailFilterOutlookAdministration(IMailFilterUserSettingsOutlookToolbar settings)
        {
            _filterSettings = settings;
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

        /// <summary>
        /// The size the toolbar gives the administration; the size it was designed with unless the
        /// filter asks for another.
        /// </summary>
        public virtual Size OutlookAdministrationPreferredSize
        {
            get { return this.Size; }
        }
    }
}
