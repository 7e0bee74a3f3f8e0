/*
 * Builds the administration panel for the community spam filter as an ASP.NET control with a
 * Configuration tab and an About tab, and converts between its controls and a
 * CommunityFilterSettings object. CreateChildControls creates the radio buttons, text boxes and
 * HTML table layout. OnInitializePluginControl then reads the stored settings from the base class,
 * checks the matching radio buttons and fills the text boxes. Clicking a threshold radio button
 * posts back to _rdbScore_CheckedChanged, which copies the preset value into the custom text box
 * and switches whether it can be edited. Reading PluginSettings works the other way: it normalizes
 * both text boxes in place and writes threshold, size mode and maximum size into the base class's
 * settings instance.
 */
namespace PellaLor.Common.Policy.Filter.Community.Web
{
    using System;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using PellaLor.Common.Plugin.v1.Client.Filter;
    using PellaLor.Common.Plugin.v1.Client.Web.Controls;
    using PellaLor.Common.Plugin.v1;
    using PellaLor.Common.Resources.Text;
    using PellaLor.Common.Web.Controls;

    public sealed class CommunityFilterAdministration : MailFilterAdministration
    {
        #region Constants

        private const int PLUGIN_HEIGHT_IN_PIXELS = 580;

        /// <summary>
        /// Tab indexes; they must match the order of the AddTab calls in CreateChildControls,
        /// because SetVisibleTab compares the selected index against them.
        /// </summary>
        private const int TabID_Configuration = 0;
        private const int TabID_About = 1;

        #endregion

        #region Controls

        /// <summary>
        /// One radio group, FilterThresholdGroup, with six preset thresholds plus _rdbCustom. The
        /// custom value lives in _txtCustom, and its caption is split around the text box by
        /// _lblCustomStart and _lblCustomEnd.
        /// </summary>
        private RadioButton _rdbDisable;
        private RadioButton _rdbVeryLow;
        private RadioButton _rdbLow;
        private RadioButton _rdbMedium;
        private RadioButton _rdbHigh;
        private RadioButton _rdbVeryHigh;
        private RadioButton _rdbCustom;
        private TextBox _txtCustom;
        private Label _lblCustomStart;
        private Label _lblCustomEnd;

        /// <summary>
        /// Second radio group, FilterMailSizeGroup; _txtMaxMailSize holds the size limit that goes
        /// with _rdbProcessOnlyBelowSize.
        /// </summary>
        private RadioButton _rdbProcessAllMails;
        private RadioButton _rdbProcessOnlyBelowSize;
        private TextBox _txtMaxMailSize;

        /// <summary>
        /// _plcConfiguration and _plcAbout are bare Control containers, one per tab; SetVisibleTab
        /// shows one and hides the other.
        /// </summary>
        private TabCtrl _tabCtrl;
        private Control _plcConfiguration;
        private Control _plcAbout;

        #endregion

        public CommunityFilterAdministration()
        {
        }

        public CommunityFilterAdministration(ISettings settings)
            : base(settings)
        {
        }

        /// <summary>
        /// Called when the base class need a new, dafault instance of the plugin settings.
        /// </summary>
        protected override ISettings CreateDefaultSettings()
        {
            // The PluginSettings getter and OnInitializePluginControl both cast
            // base.PluginSettings to this type.
            return new CommunityFilterSettings();
        }

        /// <summary>
        /// Gets a value indicating what kind of license covers the plugin. See <see cref="MailFilterLicenseTypeRequiredEnum"/>.
        /// </summary>
        /// <value>
        /// The value indicating what kind of license covers the plugin.
        /// </value>
        public override MailFilterLicenseTypeRequiredEnum LicenseTypeRequired
        {
            get
            {
                return MailFilterLicenseTypeRequiredEnum.CommunityPremiumLicense;
            }
        }

        /// <summary>
        /// Gets the plugin settings made in the administration. If the administartion rights
        /// are not allowed, an exception is thrown.
        /// </summary>
        /// <value>The plugin settings.</value>
        public override ISettings PluginSettings
        {
            get
            {
                // The base class's instance is modified in place and returned. The steps below
                // also rewrite the text boxes, so the page then shows the normalized values. When
                // a preset radio button is checked, its constant replaces whatever was typed in
                // _txtCustom; the typed value survives only when _rdbCustom is checked.
                var communitySettings = base.PluginSettings as CommunityFilterSettings;

                // handling custom range overrides
                if (_rdbDisable.Checked)
                    _txtCustom.Text = Convert.ToString(CommunityFilterSettings.Threshold_Disable, 10);
                else if (_rdbVeryLow.Checked)
                    _txtCustom.Text = Convert.ToString(CommunityFilterSettings.Threshold_VeryLow, 10);
                else if (_rdbLow.Checked)
                    _txtCustom.Text = Convert.ToString(CommunityFilterSettings.Threshold_Low, 10);
                else if (_rdbMedium.Checked)
                    _txtCustom.Text = Convert.ToString(CommunityFilterSettings.Threshold_Medium, 10);
                else if (_rdbHigh.Checked)
                    _txtCustom.Text = Convert.ToString(CommunityFilterSettings.Threshold_High, 10);
                else if (_rdbVeryHigh.Checked)
                    _txtCustom.Text = Convert.ToString(CommunityFilterSettings.Threshold_VeryHigh, 10);
                
                // Clamps to 0..100 and falls back to the literal 51 for text that doesn't parse.
                // For example, "150" becomes "100" and "-5" becomes "0". "abc" or an empty box
                // throws FormatException, and "99999999999" throws OverflowException; both become
                // "51".
                try // the textbox's value must be contained by byte
                {
                    int customThreshold = Convert.ToInt32(_txtCustom.Text);

                    if (customThreshold < 0)
                        _txtCustom.Text = "0";
                    else if (customThreshold > 100)
                        _txtCustom.Text = "100";
                }
                catch(Exception)
                {
                    // Houston, we have a problem
                    _txtCustom.Text = Convert.ToString(51, 10);
                }

                // Cannot throw here, because the text now always holds an integer from 0 to 100.
                communitySettings.FilterThreshold = Convert.ToByte(_txtCustom.Text);

                // If neither size radio button is checked, MailSizeSetting keeps the value the
                // settings instance already had.
                if (_rdbProcessAllMails.Checked)
                    communitySettings.MailSizeSetting = CommunityFilterSettings.ProcessAllMails;
                else if (_rdbProcessOnlyBelowSize.Checked)
                    communitySettings.MailSizeSetting = CommunityFilterSettings.ProcessOnlyMailsBelowSize;

                try // the textbox's value must be uint (maximum 4,294,967,295)
                {
                    // Only a parse check; the result is discarded. Negative numbers, values above
                    // the uint range and non-numeric text throw and reset the box to
                    // Max_Size_Default, so the conversion below receives valid text.
                    Convert.ToUInt32(_txtMaxMailSize.Text);
                }
                catch (Exception)
                {
                    // Houston, we have a problem
                    _txtMaxMailSize.Text = Convert.ToString(CommunityFilterSettings.Max_Size_Default, 10);
                }

                communitySettings.MaxMailSize = Convert.ToUInt32(_txtMaxMailSize.Text);

                return communitySettings;
            }
            set
            {
                // The controls are not touched here; OnInitializePluginControl is what copies
                // stored settings into them.
                base.PluginSettings = value;
            }
        }

        protected override void SetControlAdministrationStatusCallback(bool administrationAllowed)
        {
            // Enables or disables every input control. _lblCustomStart and _lblCustomEnd are left
            // alone, so their state still follows _rdbScore_CheckedChanged.
            _rdbCustom.Enabled = administrationAllowed;
            _rdbDisable.Enabled = administrationAllowed;
            _rdbHigh.Enabled = administrationAllowed;
            _rdbLow.Enabled = administrationAllowed;
            _rdbMedium.Enabled = administrationAllowed;
            _rdbVeryHigh.Enabled = administrationAllowed;
            _rdbVeryLow.Enabled = administrationAllowed;
            _txtCustom.Enabled = administrationAllowed;

            _rdbProcessAllMails.Enabled = administrationAllowed;
            _rdbProcessOnlyBelowSize.Enabled = administrationAllowed;
            _txtMaxMailSize.Enabled = administrationAllowed;
        }

        #region Abstract overrides

        /// <summary>
        /// Gets the description for the filter plugin.
        /// </summary>
        /// <value>The description for the filter plugin.</value>
        public override string ModuleDescription
        {
            get
            {
                // Both names are looked up in the resource table for the current LanguageID;
                // ModuleShortName reuses the full name.
                return CommunityFilterTextResource.GetText(LanguageID, CommunityFilterTextResource.TextID_Description);
            }
        }

        /// <summary>
        /// Gets the full name of the filter plugin.
        /// </summary>
        /// <value>The full name of the filter plugin.</value>
        public override string ModuleFullName
        {
            get
            {
                return CommunityFilterTextResource.GetText(LanguageID, CommunityFilterTextResource.TextID_FullName);
            }
        }

        /// <summary>
        /// Gets the short name of the filter plugin.
        /// </summary>
        /// <value>The short name of the filter plugin.</value>
        public override string ModuleShortName
        {
            get
            {
                return ModuleFullName;
            }
        }

        /// <summary>
        /// Validates the configured settings for the plugin. If the settings are not
        /// valid, an explanation must be setup by the <see cref="ValidateSettingsMessage"/> method.
        /// </summary>
        /// <returns><b>true</b> if the configuration settings are valid, otherwise <b>false</b>.</returns>
        public override bool ValidateSettings()
        {
            // Always accepts. Invalid input is not rejected here; the PluginSettings getter
            // corrects it by clamping or resetting the text boxes.
            return true;
        }

        // The standard event handler for creating which child-controls are needed
        protected override void CreateChildControls()
        {
            // Applies the fixed pixel height before the children are built.
            Height = Unit.Pixel(PLUGIN_HEIGHT_IN_PIXELS);

            // Each preset radio button posts back when clicked and shares
            // _rdbScore_CheckedChanged, which updates the custom text box on the server. All seven
            // share the GroupName FilterThresholdGroup, so only one can be checked at a time.
            _rdbDisable = new RadioButton();
            _rdbDisable.ID = "_rdbDisable";
            _rdbDisable.GroupName = "FilterThresholdGroup";
            _rdbDisable.Text = CommunityFilterTextResource.GetText(LanguageID, CommunityFilterTextResource.TextID_Radio_Disable);
            _rdbDisable.AutoPostBack = true;
            _rdbDisable.CheckedChanged += _rdbScore_CheckedChanged;

            _rdbVeryLow = new RadioButton();
            _rdbVeryLow.ID = "_rdbVeryLow";
            _rdbVeryLow.GroupName = "FilterThresholdGroup";
            _rdbVeryLow.Text = CommunityFilterTextResource.GetText(LanguageID, CommunityFilterTextResource.TextID_Radio_VeryLow);
            _rdbVeryLow.AutoPostBack = true;
            _rdbVeryLow.CheckedChanged += _rdbScore_CheckedChanged;

            _rdbLow = new RadioButton();
            _rdbLow.ID = "_rdbLow";
            _rdbLow.GroupName = "FilterThresholdGroup";
            _rdbLow.Text = CommunityFilterTextResource.GetText(LanguageID, CommunityFilterTextResource.TextID_Radio_Low);
            _rdbLow.AutoPostBack = true;
            _rdbLow.CheckedChanged += _rdbScore_CheckedChanged;

            _rdbMedium = new RadioButton();
            _rdbMedium.ID = "_rdbMedium";
            _rdbMedium.GroupName = "FilterThresholdGroup";
            _rdbMedium.Text = CommunityFilterTextResource.GetText(LanguageID, CommunityFilterTextResource.TextID_Radio_Medium);
            _rdbMedium.AutoPostBack = true;
            _rdbMedium.CheckedChanged += _rdbScore_CheckedChanged;

            _rdbHigh = new RadioButton();
            _rdbHigh.ID = "_rdbHigh";
            _rdbHigh.GroupName = "FilterThresholdGroup";
            _rdbHigh.Text = CommunityFilterTextResource.GetText(LanguageID, CommunityFilterTextResource.TextID_Radio_High);
            _rdbHigh.AutoPostBack = true;
            _rdbHigh.CheckedChanged += _rdbScore_CheckedChanged;

            _rdbVeryHigh = new RadioButton();
            _rdbVeryHigh.ID = "_rdbVeryHigh";
            _rdbVeryHigh.GroupName = "FilterThresholdGroup";
            _rdbVeryHigh.Text = CommunityFilterTextResource.GetText(LanguageID, CommunityFilterTextResource.TextID_Radio_VeryHigh);
            _rdbVeryHigh.AutoPostBack = true;
            _rdbVeryHigh.CheckedChanged += _rdbScore_CheckedChanged;

            // _rdbCustom gets no Text of its own; its caption is rendered by the two labels placed
            // around _txtCustom.
            _rdbCustom = new RadioButton();
            _rdbCustom.ID = "_rdbCustom";
            _rdbCustom.GroupName = "FilterThresholdGroup";
            _rdbCustom.AutoPostBack = true;
            _rdbCustom.CheckedChanged += _rdbScore_CheckedChanged;

            _txtCustom = new TextBox();
            _txtCustom.ID = "_txtCustom";
            // Initial text only; OnInitializePluginControl overwrites it, either from the stored
            // settings or with its own defaults.
            _txtCustom.Text = Convert.ToString(49, 10);
            _txtCustom.Width = Unit.Pixel(40);

            string threshold = CommunityFilterTextResource.GetText(LanguageID, CommunityFilterTextResource.TextID_Radio_Custom);
            // The custom caption resource holds a {0} placeholder where the text box goes, and the
            // text is cut at that point. The resource must contain {0}: otherwise IndexOf returns
            // -1 and Substring(0, -1) throws ArgumentOutOfRangeException.
            int textIntoParts = threshold.IndexOf("{0}", StringComparison.InvariantCulture); //where to divide the text - start and end

            _lblCustomStart = new Label();
            _lblCustomStart.ID = "_lblCustomStart";
            // For a caption "Custom {0} points", the start label becomes "Custom &nbsp;".
            _lblCustomStart.Text = threshold.Substring(0, textIntoParts) + "&nbsp;";

            _lblCustomEnd = new Label();
            _lblCustomEnd.ID = "_lblCustomEnd";
            // The 3 skipped characters are the {0} itself. In the same example the end label gets
            // "&nbsp; points"; if {0} ends the string, the end label stays empty.
            if ((textIntoParts + 3) < threshold.Length)
                _lblCustomEnd.Text = "&nbsp;" + threshold.Substring(textIntoParts + 3);

            // The size-mode radio buttons do not post back; their state is only read by the
            // PluginSettings getter.
            _rdbProcessAllMails = new RadioButton();
            _rdbProcessAllMails.ID = "_rdbProcessAllMails";
            _rdbProcessAllMails.GroupName = "FilterMailSizeGroup";
            _rdbProcessAllMails.Text = CommunityFilterTextResource.GetText(LanguageID, CommunityFilterTextResource.TextID_Radio_ProcessAllMails);

            // Same {0} split as the custom threshold caption. The text before the placeholder
            // becomes the radio button's Text, and the tail is added as a literal after
            // _txtMaxMailSize further down.
            string setSize = CommunityFilterTextResource.GetText(LanguageID, CommunityFilterTextResource.TextID_Radio_ProcessOnlyMails);
            int sizeIntoParts = setSize.IndexOf("{0}", StringComparison.InvariantCulture);

            _rdbProcessOnlyBelowSize = new RadioButton();
            _rdbProcessOnlyBelowSize.ID = "_rdbProcessOnlyBelowSize";
            _rdbProcessOnlyBelowSize.GroupName = "FilterMailSizeGroup";
            _rdbProcessOnlyBelowSize.Text = setSize.Substring(0, sizeIntoParts);

            _txtMaxMailSize = new TextBox();
            _txtMaxMailSize.ID = "_txtMaxMailSize";
            _txtMaxMailSize.Text = Convert.ToString(CommunityFilterSettings.Max_Size_Default, 10);
            _txtMaxMailSize.Width = Unit.Pixel(40);

            // Tabs are added Configuration first, then About, so their indexes equal
            // TabID_Configuration and TabID_About; clicks go to _tabCtrl_Click.
            _tabCtrl = new TabCtrl();
            _tabCtrl.ID = "_tabCtrl";
            _tabCtrl.AddTab(CommonPhrases.GetText(LanguageID, CommonPhrases.TextID_Tab_Configuration));
            _tabCtrl.AddTab(CommonPhrases.GetText(LanguageID, CommonPhrases.TextID_Tab_About));
            _tabCtrl.Click += _tabCtrl_Click;

            // Plain Control containers add no markup of their own, so each panel emits its own
            // table row, and hiding a panel through Visible drops its whole row from the output.
            _plcConfiguration = new Control();
            _plcAbout = new Control();

            // The section heading resource receives "<b>" and "</b><br/>" as format arguments {0}
            // and {1}.
            _plcConfiguration.Controls.Add(new LiteralControl("<tr><td style=\"vertical-align:top;padding-top:15px;\">"
                + String.Format(CommunityFilterTextResource.GetText(LanguageID, CommunityFilterTextResource.TextID_Section_Spam), "<b>", "</b><br/>")
                + "<br/>"));
            // Nested table arranging the presets: disable on its own row, very low and low side by
            // side, medium alone, and high and very high side by side. The custom option with its
            // labels and text box follows on a non-wrapping row.
            _plcConfiguration.Controls.Add(new LiteralControl("<table cellpadding=\"0\" cellspacing=\"4\" style=\"border-width:0px;\"><tr><td colspan=\"2\">"));
            _plcConfiguration.Controls.Add(_rdbDisable);
            _plcConfiguration.Controls.Add(new LiteralControl("</td></tr><tr><td>"));
            _plcConfiguration.Controls.Add(_rdbVeryLow);
            _plcConfiguration.Controls.Add(new LiteralControl("</td><td>"));
            _plcConfiguration.Controls.Add(_rdbLow);
            _plcConfiguration.Controls.Add(new LiteralControl("</td></tr><tr><td colspan=\"2\">"));
            _plcConfiguration.Controls.Add(_rdbMedium);
            _plcConfiguration.Controls.Add(new LiteralControl("</td></tr><tr><td>"));
            _plcConfiguration.Controls.Add(_rdbHigh);
            _plcConfiguration.Controls.Add(new LiteralControl("</td><td>"));
            _plcConfiguration.Controls.Add(_rdbVeryHigh);
            _plcConfiguration.Controls.Add(new LiteralControl("</td></tr><tr><td colspan=\"2\" style=\"white-space:nowrap;\"><br/>"));
            _plcConfiguration.Controls.Add(_rdbCustom);
            _plcConfiguration.Controls.Add(_lblCustomStart);
            _plcConfiguration.Controls.Add(_txtCustom);
            _plcConfiguration.Controls.Add(_lblCustomEnd);
            _plcConfiguration.Controls.Add(new LiteralControl("</td></tr></table><br/><br/>"
                + String.Format(CommunityFilterTextResource.GetText(LanguageID, CommunityFilterTextResource.TextID_Section_FilterMailSize), "<b>", "</b><br/>")
                + "<br/>"));
            _plcConfiguration.Controls.Add(_rdbProcessAllMails);
            _plcConfiguration.Controls.Add(new LiteralControl("<br/>"));
            _plcConfiguration.Controls.Add(_rdbProcessOnlyBelowSize);
            _plcConfiguration.Controls.Add(new LiteralControl("&nbsp;"));
            _plcConfiguration.Controls.Add(_txtMaxMailSize);

            // Same bounds check as for _lblCustomEnd: the tail literal is added only when text
            // follows the {0} placeholder.
            if ((sizeIntoParts + 3) < setSize.Length)
                _plcConfiguration.Controls.Add(new LiteralControl(setSize.Substring(sizeIntoParts + 3)));

            _plcConfiguration.Controls.Add(new LiteralControl("</td></tr>"));

            // View state is off for the About panel; its literal is rebuilt from resources on
            // every CreateChildControls call.
            _plcAbout.EnableViewState = false;
            // The about resource is formatted with the full name as {0} and HTML fragments as {1}
            // through {6}.
            _plcAbout.Controls.Add(new LiteralControl("<tr><td style=\"vertical-align:top;padding-top:15px;\"><b>" + CommunityFilterTextResource.GetText(LanguageID, CommunityFilterTextResource.TextID_FullName) + "</b><br/><br/>" +
                String.Format(CommunityFilterTextResource.GetText(LanguageID, CommunityFilterTextResource.TextID_AboutText),
                CommunityFilterTextResource.GetText(LanguageID, CommunityFilterTextResource.TextID_FullName), "<br/><br/><b>",
                "</b><br/>", "<br/><br/>", "<br/><br/><b>", "</b><br/>") +
                "</td></tr>"));

            // Outer table: the tab strip row, a 9-pixel separator row drawn with images, then the
            // row of whichever panel is visible.
            Controls.Add(new LiteralControl("<table cellspacing=\"0\" cellpadding=\"0\" style=\"width:100%;border-width:0px;\"><tr><td>"));
            Controls.Add(_tabCtrl);
            Controls.Add(new LiteralControl("</td></tr><tr><td colspan=\"2\" style=\"height:9px;background-image:url('/img/hdot.gif');background-repeat:repeat-x;\"><img src=\"/img/tdot.gif\" style=\"border-width:0px;height:9px;\"/></td></tr>"));
            Controls.Add(_plcConfiguration);
            Controls.Add(_plcAbout);

            Controls.Add(new LiteralControl("</table>"));

            base.CreateChildControls();
        }

        // This EventHandler is used to enable / disable the custom filtering textbox
        private void _rdbScore_CheckedChanged(object sender, EventArgs e)
        {
            // RadioButton derives from CheckBox, so the cast succeeds for every button wired to
            // this handler. The sender is then compared by reference to find which one fired.
            // OnInitializePluginControl also calls this directly to sync the text box with a
            // stored preset.
            var radioButton = sender as CheckBox;

            // Disable greys out the custom text box and both caption labels. Every other preset
            // re-enables them and writes its constant into _txtCustom, so the box shows the
            // threshold in effect.
            if (radioButton == _rdbDisable)
            {
                _txtCustom.Enabled = false;
                _lblCustomStart.Enabled = false;
                _lblCustomEnd.Enabled = false;
                _txtCustom.Text = Convert.ToString(CommunityFilterSettings.Threshold_Disable, 10);
            }
            else if (radioButton == _rdbVeryLow)
            {
                _txtCustom.Enabled = true;
                _lblCustomStart.Enabled = true;
                _lblCustomEnd.Enabled = true;
                _txtCustom.Text = Convert.ToString(CommunityFilterSettings.Threshold_VeryLow, 10);
            }
            else if (radioButton == _rdbLow)
            {
                _txtCustom.Enabled = true;
                _lblCustomStart.Enabled = true;
                _lblCustomEnd.Enabled = true;
                _txtCustom.Text = Convert.ToString(CommunityFilterSettings.Threshold_Low, 10);
            }
            else if (radioButton == _rdbMedium)
            {
                _txtCustom.Enabled = true;
                _lblCustomStart.Enabled = true;
                _lblCustomEnd.Enabled = true;
                _txtCustom.Text = Convert.ToString(CommunityFilterSettings.Threshold_Medium, 10);
            }
            else if (radioButton == _rdbHigh)
            {
                _txtCustom.Enabled = true;
                _lblCustomStart.Enabled = true;
                _lblCustomEnd.Enabled = true;
                _txtCustom.Text = Convert.ToString(CommunityFilterSettings.Threshold_High, 10);
            }
            else if (radioButton == _rdbVeryHigh)
            {
                _txtCustom.Enabled = true;
                _lblCustomStart.Enabled = true;
                _lblCustomEnd.Enabled = true;
                _txtCustom.Text = Convert.ToString(CommunityFilterSettings.Threshold_VeryHigh, 10);
            }
            else if (radioButton == _rdbCustom)
            {
                // Choosing custom only enables editing and keeps the current number, so the preset
                // value last shown becomes the starting point.
                _txtCustom.Enabled = true;
                _lblCustomStart.Enabled = true;
                _lblCustomEnd.Enabled = true;
            }

            // Reapplies panel visibility for the currently selected tab after the postback.
            SetVisibleTab(_tabCtrl.SelectedIndex);
        }

        #endregion

        #region Overridable callback methods

        /// <summary>
        /// Called when initializing the plugin administration control.
        /// </summary>
        protected override void OnInitializePluginControl()
        {
            // Reads the stored settings directly from the base class, not through the overridden
            // getter, which would read the controls instead.
            var settings = base.PluginSettings as CommunityFilterSettings;

            if (settings != null)
            {
                // A stored threshold equal to one of the six preset constants checks that preset
                // and runs the change handler, so the text box and labels match. For example, a
                // value equal to Threshold_Low checks _rdbLow and puts Threshold_Low into
                // _txtCustom. Any other value selects custom and shows the raw number.
                switch (settings.FilterThreshold)
                {
                    case CommunityFilterSettings.Threshold_Disable:
                        _rdbDisable.Checked = true;
                        _rdbScore_CheckedChanged(_rdbDisable, EventArgs.Empty);
                        break;
                    case CommunityFilterSettings.Threshold_VeryLow:
                        _rdbVeryLow.Checked = true;
                        _rdbScore_CheckedChanged(_rdbVeryLow, EventArgs.Empty);
                        break;
                    case CommunityFilterSettings.Threshold_Low:
                        _rdbLow.Checked = true;
                        _rdbScore_CheckedChanged(_rdbLow, EventArgs.Empty);
                        break;
                    case CommunityFilterSettings.Threshold_Medium:
                        _rdbMedium.Checked = true;
                        _rdbScore_CheckedChanged(_rdbMedium, EventArgs.Empty);
                        break;
                    case CommunityFilterSettings.Threshold_High:
                        _rdbHigh.Checked = true;
                        _rdbScore_CheckedChanged(_rdbHigh, EventArgs.Empty);
                        break;
                    case CommunityFilterSettings.Threshold_VeryHigh:
                        _rdbVeryHigh.Checked = true;
                        _rdbScore_CheckedChanged(_rdbVeryHigh, EventArgs.Empty);
                        break;
                    default:
                        _rdbCustom.Checked = true;
                        // The handler is not called here, so the text box and labels keep their
                        // current enabled state.
                        _txtCustom.Text = Convert.ToString(settings.FilterThreshold, 10);
                        break;
                }

                // A MailSizeSetting that matches neither constant leaves both size radio buttons
                // unchecked.
                switch (settings.MailSizeSetting)
                {
                    case CommunityFilterSettings.ProcessAllMails:
                        _rdbProcessAllMails.Checked = true;
                        break;
                    case CommunityFilterSettings.ProcessOnlyMailsBelowSize:
                        _rdbProcessOnlyBelowSize.Checked = true;
                        break;
                }

                _txtMaxMailSize.Text = Convert.ToString(settings.MaxMailSize, 10);
            }
            else
            {
                // Without stored settings, the controls get defaults: size-limit mode, the medium
                // preset, the literal 49 in the custom box and Max_Size_Default as the size.
                // Because _rdbMedium is checked, the getter later replaces the 49 with
                // Threshold_Medium.
                _rdbProcessOnlyBelowSize.Checked = true;
                _rdbMedium.Checked = true;
                _txtCustom.Text = Convert.ToString(49, 10);
                _txtMaxMailSize.Text = Convert.ToString(CommunityFilterSettings.Max_Size_Default, 10);
            }

            // After initialization the configuration tab is always the one shown.
            this.SetVisibleTab(TabID_Configuration);
        }

        #endregion

        private void _tabCtrl_Click(object sender, TabCtrl.TabCtrlEventArgs e)
        {
            // Shows the panel for the tab the user clicked.
            this.SetVisibleTab(_tabCtrl.SelectedIndex);
        }

        /// <summary>
        /// Keeps the tab strip and the two panels in step; any index other than 0 or 1 hides both
        /// panels.
        /// </summary>
        private void SetVisibleTab(int idx)
        {
            _tabCtrl.SelectedIndex = idx;

            _plcConfiguration.Visible = idx == TabID_Configuration;
            _plcAbout.Visible = idx == TabID_About;
        }
    }
}
