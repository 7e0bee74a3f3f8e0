/*
 * Provides the administration page for the greylisting mail filter, with one tab for the delay
 * settings and a weekly office-hours grid and a second tab with help text. CreateChildControls
 * builds all controls, OnInitializePluginControl fills them from the stored
 * GreylistingFilterSettings, and the PluginSettings getter reads them back, copying values into
 * the settings object only when both minute fields pass validation. Validation failures appear
 * through the _errorMsg literal at the top of the configuration tab. SetVisibleTab keeps the tab
 * control's selection and the visibility of the two content containers in step.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

using PellaLor.Common;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Plugin.v1.Client.Web.Controls;
using PellaLor.Common.Web.Controls;
// the settings of the greylisting filter are those of the enterprise line (the enterprise bootstrapper maps this edition's older serialized type to them)
using GreylistingFilterSettings = PellaLor.Enterprise.Policy.Filter.Greylisting.GreylistingFilterSettings;

namespace PellaLor.Exchange.Policy.Filter.Greylisting.Web
{
    public sealed class GreylistingFilterAdministration : MailFilterAdministration
    {
        #region Constants
        private const int LISTBOX_WIDTH_IN_PIXELS    = 200;
        /// <summary>
        /// Applied as the control's height in CreateChildControls.
        /// </summary>
        private const int PLUGIN_HEIGHT_IN_PIXELS    = 580;

        /// <summary>
        /// These indexes follow the order of the AddTab calls: configuration is added first, help
        /// second.
        /// </summary>
        private const int TabID_Configuration = 0;
        private const int TabID_Help          = 1;
        #endregion Constants

        #region Variables
        /// <summary>
        /// Bound to settings.AcceptSenderMinutes; accepted only as a whole number of zero or more.
        /// </summary>
        private ExTextBox           _txtAcceptSenderMinutes;
        /// <summary>
        /// Bound to settings.AcceptSenderMinutesOfficeHours and placed above
        /// _txtAcceptSenderMinutes in the options table.
        /// </summary>
        private ExTextBox           _txtAcceptSenderMinutesOfficeHours;
        /// <summary>
        /// Weekly grid whose selected cells are read back as settings.OfficeHours.
        /// </summary>
        private TimeSelectionControl _timeCtrl;

        /// <summary>
        /// The two containers each render one row of the outer layout table; only the one for the
        /// selected tab is visible.
        /// </summary>
        private TabCtrl _tabCtrl;
        private Control _plcConfiguration;
        private Control _plcHelp;

        /// <summary>
        /// Added first to the configuration container, so PrintErrorMessage output appears above
        /// the options.
        /// </summary>
        private LiteralControl _errorMsg;
        #endregion Variables

        #region Constructors
        /// <summary>
        /// The parameterless constructor, required by the .NET Framework.
        /// </summary>
        public GreylistingFilterAdministration()
        {
        }
        public GreylistingFilterAdministration(ISettings settings) : base(settings)
        {
        }
        #endregion Constructors

        /// ************************************************************************************
        /// <summary>
        /// Creates a new default plug-in settings object
        /// </summary>
        /// <returns>A new default plug-in setting object</returns>
        /// ************************************************************************************
        protected override ISettings CreateDefaultSettings()
        {
            return new GreylistingFilterSettings();
        }

        /// <summary>
        /// Turns the three inputs on or off together; the tab control is left alone, so the help
        /// tab stays reachable.
        /// </summary>
        protected override void SetControlAdministrationStatusCallback(bool administrationAllowed)
        {
            _txtAcceptSenderMinutes.Enabled              = administrationAllowed;
            _txtAcceptSenderMinutesOfficeHours.Enabled   = administrationAllowed;
            _timeCtrl.Enabled                            = administrationAllowed;
        }

        public override MailFilterLicenseTypeRequiredEnum LicenseTypeRequired
        {
            get
            {
                return MailFilterLicenseTypeRequiredEnum.Secure;
            }
        }

        public override string ModuleDescription
        {
            get
            {
                return GreylistingFilterTextResource.GetText(LanguageID, GreylistingFilterTextResource.TextID.ModuleDescription);
            }
        }

        public override string ModuleFullName
        {
            get
            {
                return GreylistingFilterTextResource.GetText(LanguageID, GreylistingFilterTextResource.TextID.ModuleFullName);
            }
        }

        public override string ModuleShortName
        {
            get
            {
                // The short name is the same resource text as the full name.
                return ModuleFullName;
            }
        }

        public override ISettings PluginSettings
        {
            get
            {
                // Builds the text boxes and time control if they do not exist yet, so their values
                // can be read below.
                EnsureChildControls();

                GreylistingFilterSettings settings = base.PluginSettings as GreylistingFilterSettings;

                int     acceptSenderMinutes                  = 0;
                int     acceptSenderMinutesOfficeHours       = 0;
                bool[,] officeHours                          = null;
                // Values reach the settings object only if both minute fields pass; otherwise the
                // base settings come back unchanged and the error message has been set.
                if (ValidateSettings(out acceptSenderMinutes,
                                     out acceptSenderMinutesOfficeHours,
                                     out officeHours))
                {
                    settings.OfficeHours                 = officeHours;
                    settings.AcceptSenderMinutes         = acceptSenderMinutes;
                    settings.AcceptSenderMinutesOfficeHours = acceptSenderMinutesOfficeHours;
                }

                return settings;
            }
            set
            {
                base.PluginSettings = value;
            }
        }

        /// ************************************************************************************
        /// <summary>
        /// The method is implemented to define the style of the page.
        /// </summary>
        /// ************************************************************************************
        protected override void CreateChildControls()
        {
            // The base builds its own controls first; the controls below are appended after them.
            base.CreateChildControls();

            Height = Unit.Pixel(PLUGIN_HEIGHT_IN_PIXELS);

            _errorMsg          = new LiteralControl();
            _errorMsg.ID       = "_errorMsg";
            _txtAcceptSenderMinutes                      = new ExTextBox();
            _txtAcceptSenderMinutes.ID                   = "_txtAcceptSenderMinutes";
            _txtAcceptSenderMinutesOfficeHours           = new ExTextBox();
            _txtAcceptSenderMinutesOfficeHours.ID        = "_txtAcceptSenderMinutesOfficeHours";
            _timeCtrl                                    = new TimeSelectionControl(TimeSelectionControl.ViewTypeEnum.Weekly);
            _timeCtrl.ID                                 = "_timeCtrl";

            _tabCtrl         = new TabCtrl();
            _tabCtrl.ID      = "_tabCtrl";
            // The tab order sets the indexes: configuration at 0 and help at 1, matching
            // TabID_Configuration and TabID_Help.
            _tabCtrl.AddTab(PellaLor.Common.Resources.Text.CommonPhrases.GetText(LanguageID, PellaLor.Common.Resources.Text.CommonPhrases.TextID.TabConfiguration));
            _tabCtrl.AddTab(PellaLor.Common.Resources.Text.CommonPhrases.GetText(LanguageID, PellaLor.Common.Resources.Text.CommonPhrases.TextID.Help));
            _tabCtrl.Click  += _tabCtrl_Click;

            _plcConfiguration       = new Control();
            _plcConfiguration.Controls.Add(_errorMsg);

            // Opens the configuration row and cell; the literal added after _timeCtrl closes them,
            // so the inner options table and the time grid sit in one cell.
            _plcConfiguration.Controls.Add(new LiteralControl(@"<tr><td style=""vertical-align:top;padding-top:15px;""><b>" + GreylistingFilterTextResource.GetText(LanguageID, GreylistingFilterTextResource.TextID.ConfigurationTitle) + "</b><br/>" + GreylistingFilterTextResource.GetText(LanguageID, GreylistingFilterTextResource.TextID.ConfigurationDescription) + "<br/><br/>"));

            // Main configuration options
            _plcConfiguration.Controls.Add(new LiteralControl(@"<table cellpadding=""0"" cellspacing=""4"" style=""border-width:0px;"">"));
            _plcConfiguration.Controls.Add(new LiteralControl(@"<tr><td style=""white-space:nowrap;vertical-align:top;"" colspan=""2""><b>" + GreylistingFilterTextResource.GetText(LanguageID, GreylistingFilterTextResource.TextID.FilterOptions) + "</b></td></tr>"));

            // The office-hours field is placed before the general one in the options table.
            _plcConfiguration.Controls.Add(new LiteralControl("<tr><td style=\"white-space:nowrap;vertical-align:top;\">" + GreylistingFilterTextResource.GetText(LanguageID, GreylistingFilterTextResource.TextID.AcceptSenderMinutesOfficeHours) + ":</td><td style=\"width:100%;\">"));
            _plcConfiguration.Controls.Add(_txtAcceptSenderMinutesOfficeHours);
            _plcConfiguration.Controls.Add(new LiteralControl("</td></tr><tr><td style=\"white-space:nowrap;vertical-align:top;\">" + GreylistingFilterTextResource.GetText(LanguageID, GreylistingFilterTextResource.TextID.AcceptSenderMinutes) + ":</td><td style=\"width:100%;\">"));
            _plcConfiguration.Controls.Add(_txtAcceptSenderMinutes);
            _plcConfiguration.Controls.Add(new LiteralControl("</td></tr></table>"));

            _plcConfiguration.Controls.Add(new LiteralControl("<br/>" + GreylistingFilterTextResource.GetText(LanguageID, GreylistingFilterTextResource.TextID.SelectOfficeHours) + ":<br/>"));
            _plcConfiguration.Controls.Add(_timeCtrl);
            _plcConfiguration.Controls.Add(new LiteralControl("</td></tr>"));

            _plcHelp                = new Control();
            // The help tab is a single row built from resource texts and repeats the configuration
            // description.
            _plcHelp.Controls.Add(new LiteralControl("<tr><td><b>" + GreylistingFilterTextResource.GetText(LanguageID, GreylistingFilterTextResource.TextID.ModuleFullName) + "</b><br/><br/>" + GreylistingFilterTextResource.GetText(LanguageID, GreylistingFilterTextResource.TextID.ConfigurationDescription) + "<br/><br/>" + GreylistingFilterTextResource.GetText(LanguageID, GreylistingFilterTextResource.TextID.ModuleDescriptionHelp) + "<br/><br/><b>" + GreylistingFilterTextResource.GetText(LanguageID, GreylistingFilterTextResource.TextID.FilterOptions) + "</b><br/>" + GreylistingFilterTextResource.GetText(LanguageID, GreylistingFilterTextResource.TextID.FilterOptionsHelp) + "</td></tr>"));

            // Outer table: a row holding the tab control, a separator row, then the rows of both
            // containers.
            Controls.Add(new LiteralControl(@"<table cellspacing=""0"" cellpadding=""0"" style=""width:100%;border-width:0px;""><tr><td>"));
            Controls.Add(_tabCtrl);
            Controls.Add(new LiteralControl(@"</td></tr><tr><td colspan=""2"" style=""height:9px;background-image:url('/img/hdot.gif');background-repeat:repeat-x;""><img src=""/img/tdot.gif"" style=""border-width:0px;height:9px;""/></td></tr>"));

            Controls.Add(_plcConfiguration);
            // Both containers are always added; SetVisibleTab decides which one renders.
            Controls.Add(_plcHelp);

            Controls.Add(new LiteralControl("</table>"));
        }

        private void _tabCtrl_Click(object sender, TabCtrl.TabCtrlEventArgs e)
        {
            // Reads the index the tab control now holds and applies the matching visibility.
            SetVisibleTab(_tabCtrl.SelectedIndex);
        }

        /// <summary>
        /// Any index other than 0 or 1 hides both containers.
        /// </summary>
        private void SetVisibleTab(int idx)
        {
            _tabCtrl.SelectedIndex = idx;

            _plcConfiguration.Visible   = idx == TabID_Configuration;
            _plcHelp.Visible            = idx == TabID_Help;
        }

        protected override void OnInitializePluginControl()
        {
            // Without greylisting settings the fields keep their current text, but the
            // configuration tab is still shown below.
            GreylistingFilterSettings settings = base.PluginSettings as GreylistingFilterSettings;
            if (settings != null)
            {
                _txtAcceptSenderMinutes.Text                  = Convert.ToString(settings.AcceptSenderMinutes);
                _txtAcceptSenderMinutesOfficeHours.Text       = Convert.ToString(settings.AcceptSenderMinutesOfficeHours);

                // x counts the stored cells in row-major order, and
                // ConvertSZArrayIndexToMDAArrayIndex turns it into a cell of the control's grid
                // using the control's column count, so the stored array's shape need not match the
                // grid's. For a 2 by 3 stored array, x runs 0 to 5 over (0,0), (0,1), (0,2),
                // (1,0), (1,1), (1,2).
                int     x           = 0;
                int     row;
                int     col;
                // A fresh array sized to the control, so any grid cell not reached by the loop
                // stays false.
                bool[,] v           = new bool[_timeCtrl.Rows, _timeCtrl.Columns];

                bool[,] officeHours = settings.OfficeHours;
                int     maxIdx0     = officeHours.GetUpperBound(0);
                int     maxIdx1     = officeHours.GetUpperBound(1);
                for (int i = officeHours.GetLowerBound(0); i <= maxIdx0; i++)
                {
                    for (int j = officeHours.GetLowerBound(1); j <= maxIdx1; j++)
                    {
                        bool isOfficeTime = officeHours[i, j];
                        Conversion.ConvertSZArrayIndexToMDAArrayIndex(x, _timeCtrl.Columns, out row, out col);
                        v [row, col]    = isOfficeTime;

                        x++;
                    }
                }

                _timeCtrl.Selections                     = v;
            }

            // The configuration tab is shown first each time the control is initialized.
            SetVisibleTab(TabID_Configuration);
        }

        /// <summary>
        /// Checks the fields only; the parsed values are discarded and nothing is written to the
        /// settings.
        /// </summary>
        public override bool ValidateSettings()
        {
            int         acceptSenderMinutes = 0;
            int         acceptSenderMinutesOfficeHours = 0;
            bool[,]     officeHours         = null;
            return ValidateSettings(out acceptSenderMinutes,
                                    out acceptSenderMinutesOfficeHours,
                                    out officeHours);
        }

        private bool ValidateSettings(out int acceptSenderMinutes,
                                      out int acceptSenderMinutesOfficeHours,
                                      out bool[,] officeHours)
        {
            bool            validated = true;
            officeHours               = null;
            // These defaults survive only when a field is empty, since TryParse is then skipped;
            // text such as abc makes TryParse set the value to 0, and -5 parses but fails the sign
            // check. Validation fails in each of these cases, and callers ignore the values then.
            acceptSenderMinutes       = 20;
            acceptSenderMinutesOfficeHours = 10;

            // The text is trimmed before parsing, so " 15 " gives 15; zero is accepted, and
            // numbers outside the int range fail to parse.
            if (_txtAcceptSenderMinutes.IsEmpty ||
                !int.TryParse(_txtAcceptSenderMinutes.Text.Trim(), out acceptSenderMinutes) ||
                acceptSenderMinutes < 0)
            {
                validated = false;
            }
            
            // Checked independently of the first field, so both are always evaluated and a single
            // message covers either failure.
            if (_txtAcceptSenderMinutesOfficeHours.IsEmpty ||
                !int.TryParse(_txtAcceptSenderMinutesOfficeHours.Text.Trim(), out acceptSenderMinutesOfficeHours) ||
                acceptSenderMinutesOfficeHours < 0)
            {
                validated = false;
            }

            // The time grid is not validated and is returned whatever the text boxes held.
            officeHours = _timeCtrl.Selections;

            if (!validated)
            {
                PrintErrorMessage(GreylistingFilterTextResource.GetText(LanguageID, GreylistingFilterTextResource.TextID.InvalidSettings));
            }

            return validated;
        }
        /// <summary>
        /// Wrapped as a red table row because _errorMsg sits among the rows of the configuration
        /// container.
        /// </summary>
        private void PrintErrorMessage(string errorMessage)
        {
            _errorMsg.Text = "<tr><td style=\"color:red;\">" + errorMessage + "</td></tr>";
        }
    }
}
