/*
 * Builds the web administration page for the linger filter settings. These are two minute values,
 * one for office hours and one outside them, plus an office-hours grid chosen in a time selection
 * control. CreateChildControls lays out a configuration tab and a help tab inside an HTML table,
 * and OnInitializePluginControl fills the controls from stored settings. The PluginSettings getter
 * and ValidateSettings parse the text boxes back. Stored settings are overwritten only when both
 * minute values are valid, and a failed validation writes an error row into the configuration tab.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Plugin.v1.Client.Web.Controls;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.Resources.Text;

namespace PellaLor.Common.Policy.Filter.Linger.Web
{
	public sealed class LingerFilterAdministration : MailFilterAdministration
	{
		private const int LISTBOX_WIDTH_IN_PIXELS = 200;
        private const int PLUGIN_HEIGHT_IN_PIXELS = 580;

        /// <summary>
        /// These indexes must match the order of the AddTab calls in CreateChildControls, with
        /// Configuration first and Help second.
        /// </summary>
        private const int TabID_Configuration = 0;
        private const int TabID_Help = 1;

        #region Declarations

        /// <summary>
        /// The control fields stay null until CreateChildControls runs, so every member that
        /// touches them needs the child controls created first.
        /// </summary>
        private ExTextBox _txtAcceptSenderMinutes = null;
        private ExTextBox _txtAcceptSenderMinutesOfficeHours = null;

        private TimeSelectionControl _timeCtrl = null;

        private TabCtrl _tabCtrl = null;
        private Control _plcConfiguration = null;
        private Control _plcHelp = null;

        private LiteralControl _errorMsg = null;

        #endregion

        public LingerFilterAdministration()
            :
            base()
        {
            // Empty
        }

        public LingerFilterAdministration(ISettings settings)
            : base(settings)
        {
            // Empty
        }

        protected override ISettings CreateDefaultSettings()
        {
            return new LingerFilterSettings();
        }

        /// <summary>
        /// Uses the child controls directly, so it relies on CreateChildControls having already
        /// run.
        /// </summary>
        protected override void SetControlAdministrationStatusCallback(bool administrationAllowed)
        {
            _txtAcceptSenderMinutes.Enabled = administrationAllowed;
            _txtAcceptSenderMinutesOfficeHours.Enabled = administrationAllowed;

            _timeCtrl.Enabled = administrationAllowed;
        }

		public override MailFilterLicenseTypeRequiredEnum LicenseTypeRequired
		{
			get { return MailFilterLicenseTypeRequiredEnum.NameLicensePersonal; }
		}

		public override string ModuleDescription
		{
			get { return LingerFilterTextResource.GetText(LanguageID, LingerFilterTextResource.Key_LingerDesc); }
		}

		public override string ModuleFullName
		{
            get { return LingerFilterTextResource.GetText(LanguageID, LingerFilterTextResource.Key_Linger); }
		}

		public override string ModuleShortName
		{
			get { return ModuleFullName; }
		}

        public override ISettings PluginSettings
        {
            get
            {
                //Make sure the the plugin has been initialized
                EnsureChildControls();

                LingerFilterSettings settings = base.PluginSettings as LingerFilterSettings;

                bool[,] officeHours ;

                int acceptSenderMinutes, acceptSenderMinutesOfficeHours;

                // When validation fails, the stored settings are returned unchanged and the error
                // row is shown; only valid input replaces all three values together.
                if (ValidateSettings(out acceptSenderMinutes, out acceptSenderMinutesOfficeHours, out officeHours))
                {
                    settings.OfficeHours = officeHours;
                    settings.AcceptSenderMinutes = acceptSenderMinutes;
                    settings.AcceptSenderMinutesOfficeHours = acceptSenderMinutesOfficeHours;
                }

                return settings;
            }
            set
            {
                base.PluginSettings = value;
            }
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            Height = Unit.Pixel(PLUGIN_HEIGHT_IN_PIXELS);
			
            // The error literal is added first to the configuration placeholder, so the table row
            // written by PrintErrorMessage appears above the input fields.
            _errorMsg = new LiteralControl();
            _errorMsg.ID = "_errorMsg";

            // Create the controls

            _txtAcceptSenderMinutes = new ExTextBox();
            _txtAcceptSenderMinutes.ID = "_txtAcceptSenderMinutes";

            _txtAcceptSenderMinutesOfficeHours = new ExTextBox();
            _txtAcceptSenderMinutesOfficeHours.ID = "_txtAcceptSenderMinutesOfficeHours";

            _timeCtrl = new TimeSelectionControl(TimeSelectionControl.ViewTypeEnum.Bitmap);
            _timeCtrl.ID = "_timeCtrl";

            _tabCtrl = new TabCtrl();
            _tabCtrl.ID = "_tabCtrl";
            _tabCtrl.AddTab(CommonPhrases.GetText(LanguageID, CommonPhrases.Key_Configuration));
            _tabCtrl.AddTab(CommonPhrases.GetText(LanguageID, CommonPhrases.Key_Help));
            // Clicking a tab shows only the matching placeholder through SetVisibleTab.
            _tabCtrl.Click += new TabCtrl.TabCtrlEventHandler(_tabCtrl_Click);

            _plcConfiguration = new Control();
            _plcConfiguration.Controls.Add(_errorMsg);
            // The row and cell opened here are closed by the literal added after the time control,
            // so the inner table, the labels and the controls all render inside one cell.
            _plcConfiguration.Controls.Add(new LiteralControl(
                                                         "<tr>" +
                                                         "<td " +
                                                         "style=\"vertical-align:top;padding-top:15px;\">" +
                                                         "<b>"+LingerFilterTextResource.GetText(LanguageID, LingerFilterTextResource.Key_AcceptSenderMinutesDesc) + "</b><br/>"+
                                                         LingerFilterTextResource.GetText(LanguageID, LingerFilterTextResource.Key_AcceptSenderDesc) + "<br/><br/>" 
                                                     )
                                                );

            _plcConfiguration.Controls.Add(new LiteralControl("<table cellpadding=\"0\" cellspacing=\"4\" style=\"border-width:0px;\">"));
            _plcConfiguration.Controls.Add(new LiteralControl("<tr><td style=\"white-space:nowrap;vertical-align:top;\" colspan=\"2\"><b>" + LingerFilterTextResource.GetText(LanguageID, LingerFilterTextResource.Key_OfficeHours) + "</b></td></tr>"));
            _plcConfiguration.Controls.Add(new LiteralControl("<tr><td style=\"white-space:nowrap;vertical-align:top;\">" + LingerFilterTextResource.GetText(LanguageID, LingerFilterTextResource.Key_AcceptSenderMinutesOfficeHours) + ":</td><td style=\"width:100%;\">"));
            _plcConfiguration.Controls.Add(_txtAcceptSenderMinutesOfficeHours);

            _plcConfiguration.Controls.Add(new LiteralControl("</td></tr><tr><td style=\"white-space:nowrap;vertical-align:top;\">" + LingerFilterTextResource.GetText(LanguageID, LingerFilterTextResource.Key_AcceptSenderMinutesNonOfficeHours) + ":</td><td style=\"width:100%;\">"));
            _plcConfiguration.Controls.Add(_txtAcceptSenderMinutes);
            _plcConfiguration.Controls.Add(new LiteralControl("</td></tr></table>"));

            _plcConfiguration.Controls.Add(new LiteralControl("<br/>" + LingerFilterTextResource.GetText(LanguageID, LingerFilterTextResource.Key_SelectOfficeHours) + ":<br/>"));
            _plcConfiguration.Controls.Add(_timeCtrl);
            _plcConfiguration.Controls.Add(new LiteralControl("</td></tr>"));            

            // The help tab is a single table row built from localized strings, with no input
            // controls.
            _plcHelp = new Control();
            _plcHelp.Controls.Add(new LiteralControl(
                                                    "<tr>" +
                                                    "<td>" +
                                                    "<b>" + LingerFilterTextResource.GetText(LanguageID, LingerFilterTextResource.Key_Linger) + "</b><br/><br/>" +
                                                    LingerFilterTextResource.GetText(LanguageID, LingerFilterTextResource.Key_AcceptSenderDesc) + "<br/><br/>" +
                                                    LingerFilterTextResource.GetText(LanguageID, LingerFilterTextResource.Key_SettingsDependsOnSolution) + "<br/><br/>" +
                                                    "<b>" + LingerFilterTextResource.GetText(LanguageID, LingerFilterTextResource.Key_OfficeHours) + "</b><br/>" +
                                                    LingerFilterTextResource.GetText(LanguageID, LingerFilterTextResource.Key_OfficeHoursDesc) +
                                                    "</td>" +
                                                    "</tr>"
                                                 )
                                           );

            // Generate HTML 

            Controls.Add(new LiteralControl("<table cellspacing=\"0\" cellpadding=\"0\" style=\"width:100%;border-width:0px;\"><tr><td>"));

            Controls.Add(_tabCtrl);

            Controls.Add(new LiteralControl("</td></tr>" +
                                            "<tr><td colspan=\"2\" style=\"height:9px;background-image:url('/images/hdot.gif');background-repeat:repeat-x;\"><img src=\"/images/tdot.gif\" style=\"border-width:0px;height:9px;\"/></td></tr>"));   

            // Both placeholders are always added, and SetVisibleTab hides the one not selected, so
            // only one tab's content renders.
            Controls.Add(_plcConfiguration);            
            Controls.Add(_plcHelp);

            Controls.Add(new LiteralControl("</table>"));
        }

        private void _tabCtrl_Click(object sender, TabCtrl.TabCtrlEventArgs e)
        {
            SetVisibleTab(_tabCtrl.SelectedIndex);
        }

        /// <summary>
        /// Any index other than 0 or 1 hides both placeholders.
        /// </summary>
        private void SetVisibleTab(int idx)
        {
            _tabCtrl.SelectedIndex = idx;

            _plcConfiguration.Visible = (idx == TabID_Configuration);            
            _plcHelp.Visible = (idx == TabID_Help);
        }

        /// <summary>
        /// Reads settings already stored on the base. When they are not LingerFilterSettings the
        /// controls keep their empty values, but the configuration tab is still selected.
        /// </summary>
        protected override void OnInitializePluginControl()
        {
            // Initialize the controls with stored values
            LingerFilterSettings settings = base.PluginSettings as LingerFilterSettings;

            if (settings != null)
            {
                _txtAcceptSenderMinutes.Text = Convert.ToString(settings.AcceptSenderMinutes);
                _txtAcceptSenderMinutesOfficeHours.Text = Convert.ToString(settings.AcceptSenderMinutesOfficeHours);

                // The grid is sized from the control's rows and columns rather than from the
                // stored array.
                bool[,] officeHours = new bool[_timeCtrl.Rows, _timeCtrl.Columns];

                int arrayIndex = 0;

                // Each stored flag is placed by a running flat index, which
                // ConvertSZArrayIndexToMDAArrayIndex turns into a row and column using the
                // control's column count.
                foreach (bool isOfficeHour in settings.OfficeHours)
                {
                    int row, col;

                    Conversion.ConvertSZArrayIndexToMDAArrayIndex(arrayIndex,
                                                                          _timeCtrl.Columns,
                                                                          out row, out col);

                    officeHours[row, col] = isOfficeHour;
                    arrayIndex++;
                }

                _timeCtrl.Selections = officeHours;
            }

            SetVisibleTab(TabID_Configuration);
        }

        public override bool ValidateSettings()
        {
            int acceptSenderMinutes, acceptSenderMinutesOfficeHours;

            bool[,] officeHours;

            return ValidateSettings(out acceptSenderMinutes, out acceptSenderMinutesOfficeHours, out officeHours);
        }

        /// <summary>
        /// Both text boxes must hold a non-negative integer after trimming, and an empty box fails
        /// before parsing. For example "15 " gives 15 and passes, while "-1" or "abc" fails.
        /// </summary>
        private bool ValidateSettings(out int acceptSenderMinutes, out int acceptSenderMinutesOfficeHours, out bool [,] officeHours )
        {
            bool valid = true;

            officeHours = null;

            // These defaults survive only when a box is empty, because a failed int.TryParse sets
            // its out value to 0. Both boxes are checked even after the first one fails.
            acceptSenderMinutes = 20;
            acceptSenderMinutesOfficeHours = 10;

            if(_txtAcceptSenderMinutes.IsEmpty || !int.TryParse(_txtAcceptSenderMinutes.Text.Trim(), out acceptSenderMinutes) || acceptSenderMinutes < 0)
            {
                valid = false;
            }

            if (_txtAcceptSenderMinutesOfficeHours.IsEmpty || !int.TryParse(_txtAcceptSenderMinutesOfficeHours.Text.Trim(), out acceptSenderMinutesOfficeHours) || acceptSenderMinutesOfficeHours < 0)
            {
                valid = false;
            }

            // The grid selection is read whatever the minute values are, and it is not checked.
            officeHours = _timeCtrl.Selections;

            if (!valid)
            {
                PrintErrorMessage(LingerFilterTextResource.GetText(LanguageID, LingerFilterTextResource.Key_SettingsError));
            }

            return valid;
        }

        /// <summary>
        /// Replaces any earlier message, so only the latest error is shown.
        /// </summary>
        private void PrintErrorMessage(string errorMessage)
        {
            _errorMsg.Text =
                "<tr>" +
                "<td style=\"color:red;\">" +
                errorMessage +
                "</td>" +
                "</tr>";
        }
    }
}
