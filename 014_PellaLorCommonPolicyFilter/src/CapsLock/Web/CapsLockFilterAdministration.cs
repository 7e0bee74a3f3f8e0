/*
 * Builds the administration panel for a caps-lock mail filter as an ASP.NET control with a
 * Settings tab and an About tab. CreateChildControls creates a word-count text box and a 1 to 100
 * percentage slider inside table-row markup, and InitializeComponent then copies a stored
 * CapsLockFilterSettings into them and shows the Settings tab. On the way back, ValidateSettings
 * checks the word-count text and the PluginSettings getter writes both control values into the
 * settings object. Tab clicks and initialisation both go through SetVisibleTab, which shows one
 * panel at a time.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Plugin.v1.Client.Web.Controls;
using PellaLor.Common.Web.Controls;
using PellaLor.Common;
using PellaLor.Common.Resources.Text;

namespace PellaLor.Common.Policy.Filter.CapsLock.Web
{
    /// <summary>
    /// Expects the base settings to be a CapsLockFilterSettings: CreateDefaultSettings supplies
    /// one, and both InitializeComponent and the PluginSettings getter cast to that type.
    /// </summary>
    public sealed class CapsLockFilterAdministration : MailFilterAdministration
    {
        //================================================================================
        #region | Constants |

        private const int TabID_Configuration = 0;
        /// <summary>
        /// Tab indexes follow the order in which CreateChildControls adds the tabs, with Settings
        /// first and About second.
        /// </summary>
        private const int TabID_About = 1;
        #endregion

        //================================================================================
        #region | Variables |

        private TextBox _txtMinimumWordCount;
        private ExSlider _sliderMinimumPercentage;
        /// <summary>
        /// Read-only echo of the slider value. PluginSettings reads the slider itself rather than
        /// this box, and a disabled input is not submitted with the form.
        /// </summary>
        private TextBox _txtSliderValue;

        private TabCtrl _tabCtrl;
        /// <summary>
        /// Placeholders for the two tab bodies. SetVisibleTab switches their Visible flags instead
        /// of rebuilding them.
        /// </summary>
        private Control _plcConfiguration, _plcAbout;
        #endregion

        public CapsLockFilterAdministration()
        {
        }

        public CapsLockFilterAdministration(ISettings settings)
            : base(settings)
        {
        }
        #region | Properties |

        public override MailFilterLicenseTypeRequiredEnum LicenseTypeRequired
        {
            get { return MailFilterLicenseTypeRequiredEnum.RelatedToOutboundDomains; }
        }

        public override string ModuleDescription
        {
            get { return CapsLockFilterTextResource.GetText(LanguageID, CapsLockFilterTextResource.Phrase.TheCapsLockFilterDetectsUnwantedCapsLockTextInInboundMail); }
        }

        public override string ModuleFullName
        {
            get { return CapsLockFilterTextResource.GetText(LanguageID, CapsLockFilterTextResource.Phrase.TheCapsLockFilter); }
        }

        public override string ModuleShortName
        {
            get { return ModuleFullName; }
        }

        public override ISettings PluginSettings
        {
            get
            {
                // The child controls must exist before their values are read, so they are built
                // here if the page has not done so yet.
                EnsureChildControls();
                
                // Writes into the object held by the base class and returns that same object, so
                // the caller gets the stored settings updated with the form values.
                CapsLockFilterSettings _buf = base.PluginSettings as CapsLockFilterSettings;

                // Convert.ToUInt32 throws on text such as "abc" or "-1". ValidateSettings runs the
                // same parse with TryParse, so callers can check the text first.
                _buf.MinimumNumberOfWords = Convert.ToUInt32(_txtMinimumWordCount.Text);
                // The slider range is 1 to 100 in steps of 1, as set in CreateChildControls.
                _buf.MinimumPercentage = _sliderMinimumPercentage.Value;

                return _buf;
            }
            set { base.PluginSettings = value; }
        }

        protected override ISettings CreateDefaultSettings()
        {
            return new CapsLockFilterSettings();
        }
        #endregion

        #region | Internal and protected methods |

        /// <summary>
        /// Touches the fields directly, so CreateChildControls must already have run. The read-only
        /// percentage box stays disabled either way.
        /// </summary>
        protected override void SetControlAdministrationStatusCallback(bool administrationAllowed)
        {
            _txtMinimumWordCount.Enabled = administrationAllowed;
            _sliderMinimumPercentage.Enabled = administrationAllowed;
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            // Create administration controls
            _tabCtrl = new TabCtrl();
            _tabCtrl.ID = "_tabCtrl";
            // Settings is added first so that its index matches TabID_Configuration, and About is
            // added second to match TabID_About.
            _tabCtrl.AddTab(CommonPhrases.GetText(LanguageID, CommonPhrases.CommonPhras.Settings));
            _tabCtrl.AddTab(CommonPhrases.GetText(LanguageID, CommonPhrases.CommonPhras.About));
            _tabCtrl.Click += new TabCtrl.TabCtrlEventHandler(_tabCtrl_Click);

            _txtMinimumWordCount = new TextBox();
            _txtMinimumWordCount.ID = "_txtMinimumWordCount";

            _txtSliderValue = new TextBox();
            _txtSliderValue.ID = "_txtSliderValue";
            _txtSliderValue.Enabled = false;
            _txtSliderValue.Width = Unit.Pixel(50);

            _sliderMinimumPercentage = new ExSlider();
            _sliderMinimumPercentage.ID = "_sliderMinimumPercentage";
            _sliderMinimumPercentage.Min = 1;
            _sliderMinimumPercentage.Max = 100;
            _sliderMinimumPercentage.Step = 1;
            _sliderMinimumPercentage.Width = Unit.Percentage(100);
            _sliderMinimumPercentage.UpdateTextBoxOnSlideControl = _txtSliderValue;

            _plcConfiguration = new Control();
            // Each placeholder emits whole table rows because both sit inside the outer table
            // opened in the Render section below. The slider and its value box go in a nested
            // three-column table under the 0/50/100 % scale labels.
            _plcConfiguration.Controls.Add(new LiteralControl(
                "<tr><td colspan=\"2\" style=\"padding-bottom:15px;\">" + CapsLockFilterTextResource.GetText(LanguageID, CapsLockFilterTextResource.Phrase.TheCapsLockFilter_Description) + "</td></tr>"));
            _plcConfiguration.Controls.Add(new LiteralControl(
                "<tr><td style=\"white-space:nowrap;vertical-align:top;padding-bottom:25px;\" colspan=\"2\">" + CapsLockFilterTextResource.GetText(LanguageID, CapsLockFilterTextResource.Phrase.MinimumPercentage) + ":<br/>" +
                "<table cellpadding=\"0\" cellspacing=\"0\" style=\"width:100%;border-width:0px;padding-top:5px;\">" +
                "<tr><td style=\"text-align:left;width:33%;\">0 %</td><td style=\"text-align:center;width:34%;\">50 %</td><td style=\"text-align:right;width:33%;\">100 %</td></tr>" +
                "<tr><td colspan=\"3\">"));
            _plcConfiguration.Controls.Add(_sliderMinimumPercentage);
            _plcConfiguration.Controls.Add(new LiteralControl("</td></tr><tr><td colspan=\"3\" style=\"text-align:right;\">"));
            _plcConfiguration.Controls.Add(_txtSliderValue);
            _plcConfiguration.Controls.Add(new LiteralControl(" %</td></tr></table></td></tr>"));
            _plcConfiguration.Controls.Add(new LiteralControl(
                "<tr><td style=\"white-space:nowrap;vertical-align:top;\">" + CapsLockFilterTextResource.GetText(LanguageID, CapsLockFilterTextResource.Phrase.MinimumWordCount) + ":</td><td style=\"width:100%;vertical-align:top;padding-left:15px;\">"));
            _plcConfiguration.Controls.Add(_txtMinimumWordCount);
            _plcConfiguration.Controls.Add(new LiteralControl("</td></tr>"));

            _plcAbout = new Control();
            // The About text is rebuilt from resources on every request, so it needs no view
            // state.
            _plcAbout.EnableViewState = false;
            _plcAbout.Controls.Add(new LiteralControl(
                "<tr><td><b>" + ModuleFullName + "</b><br/>" + CapsLockFilterTextResource.GetText(LanguageID, CapsLockFilterTextResource.Phrase.TheCapsLockFilter_Help) + "</td></tr>"));

            // Render controls
            Controls.Add(new LiteralControl("<table cellspacing=\"0\" cellpadding=\"0\" style=\"width:100%;border-width:0px;\"><tr><td>"));
            Controls.Add(_tabCtrl);
            Controls.Add(new LiteralControl("</td></tr><tr><td colspan=\"2\" style=\"height:9px;background-image:url('/img/hdot.gif');background-repeat:repeat-x;\"><img src=\"/img/tdot.gif\" style=\"border-width:0px;height:9px;\"/></td></tr>"));
            // Both placeholders are always added, and the visibility set by SetVisibleTab decides
            // which one renders.
            Controls.Add(_plcConfiguration);
            Controls.Add(_plcAbout);
            Controls.Add(new LiteralControl("</table>"));
        }
        #endregion

        #region | Help methods |
        
        /// <summary>
        /// Loads the stored settings into the controls. When base.PluginSettings is null the
        /// controls keep their defaults, for example an empty word-count box, which
        /// ValidateSettings then rejects. It always ends on the Settings tab.
        /// </summary>
        protected override void InitializeComponent()
        {
            EnsureChildControls();

            if (base.PluginSettings != null)
            {
                CapsLockFilterSettings _settings = base.PluginSettings as CapsLockFilterSettings;

                _txtMinimumWordCount.Text = Conversion.ToStringLookup(_settings.MinimumNumberOfWords);
                _sliderMinimumPercentage.Value = _settings.MinimumPercentage;
                _txtSliderValue.Text = Conversion.ToStringLookup(_settings.MinimumPercentage);
            }

            SetVisibleTab(TabID_Configuration);
        }

        private void _tabCtrl_Click(object sender, TabCtrl.TabCtrlEventArgs e)
        {
            // SelectedIndex already holds the clicked tab, and passing it through SetVisibleTab
            // brings the panels in line with it.
            SetVisibleTab(_tabCtrl.SelectedIndex);
        }

        private void SetVisibleTab(int idx)
        {
            _tabCtrl.SelectedIndex = idx;
            
            // Index 0 shows only the settings panel and 1 shows only the About panel. Any other
            // value hides both.
            _plcConfiguration.Visible = (idx == TabID_Configuration);
            _plcAbout.Visible = (idx == TabID_About);            
        }

        public override bool ValidateSettings()
        {
            string _txt = _txtMinimumWordCount.Text.Trim();
            uint _bufNumber;
            // Accepts any text that parses as an unsigned 32-bit integer after trimming. For
            // example, "12" passes, while "", "-1" and "4294967296" fail.
            return uint.TryParse(_txt, out _bufNumber);
        }
        #endregion
    }
}
