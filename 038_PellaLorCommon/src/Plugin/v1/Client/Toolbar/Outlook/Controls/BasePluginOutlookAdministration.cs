using System;
using System.Windows.Forms;
using PellaLor.Common.Resources.Text;

namespace PellaLor.Common.Plugin.v1.Client.Toolbar.Outlook.Controls
{
    /// <summary>
    /// Base of the controls of the Outlook toolbar's administration: a filter's administration
    /// (<see cref="MailFilterOutlookAdministration"/>) and the controls it is built from (e.g. the
    /// language filter's flag check boxes). Each follows the language of its toolbar environment,
    /// and hands a change of language on to the administration controls nested in it.
    /// </summary>
    public class BasePluginOutlookAdministration : UserControl
    {
        private OutlookToolbarEnvironment _toolbarEnvironment;

        public BasePluginOutlookAdministration()
        {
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
        /// Called when the toolbar's language changed: the control shows its texts in the new one.
        /// The administration controls nested in this one are switched to the new language too.
        /// </summary>
        protected virtual void OnLanguageIDChanged(int newLanguageID)
        {
            ChangeNestedLanguage(this.Controls, newLanguageID);
        }

        private static void ChangeNestedLanguage(Control.ControlCollection controls, int newLanguageID)
        {
            foreach (Control control in controls)
            {
                BasePluginOutlookAdministration nested = control as BasePluginOutlookAdministration;
                if (nested != null)
                {
                    // Raises the nested control's own change, which goes on to its nested controls.
                    nested.ToolbarEnvironment.LanguageID = newLanguageID;
                }
                else
                {
                    ChangeNestedLanguage(control.Controls, newLanguageID);
                }
            }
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
