/*
 * Builds the admin panel for the language filter, with a Configuration tab and an About tab.
 * CreateChildControls makes one checkbox, flag image and caption for each supported language that
 * has a flag resource, then lays them out three to a row. OnInitializePluginControl copies the
 * stored FilterState and language list onto the controls. The PluginSettings getter reads the
 * controls back into that same settings object. Both therefore depend on CreateChildControls
 * having run first, and on each checkbox ID being the language's LCID as a decimal string.
 */
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Plugin.v1.Client.Web.Controls;
using PellaLor.Common.Resources;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web.Controls;

namespace PellaLor.Common.Policy.Filter.Language.Web
{
    public sealed class LanguageFilterAdministration : MailFilterAdministration
    {
        public LanguageFilterAdministration()
            : base()
        { }

        public LanguageFilterAdministration(ISettings settings)
            : base(settings)
        { }

        #region - Private Member Variables -
        /// <summary>
        /// Radio buttons in one group: "only" maps to FilterState 0 and "not" maps to FilterState
        /// 1.
        /// </summary>
        private RadioButton _rdbOnlyTheseLanguages = null;
        private RadioButton _rdbNotTheseLanguages = null;

        /// <summary>
        /// These three lists run in parallel, so index i in each belongs to the same language.
        /// Entries are added together and only for languages that have a flag resource.
        /// </summary>
        private List<CheckBox> _chkLanguages = null;
        private List<HtmlImage> _imgLanguages = null;
        private List<LiteralControl> _litLanguages = null;

        private TabCtrl _tabCtrl = null;
        private Control _plcConfiguration = null;
        private Control _plcAbout = null;
        #endregion


        #region - Plugin Settings -
        protected override ISettings CreateDefaultSettings()
        {
            return new LanguageFilterSettings();
        }

        /// <summary>
        /// Turns both radio buttons and every language checkbox on or off together, so the child
        /// controls must already exist.
        /// </summary>
        protected override void SetControlAdministrationStatusCallback(bool administrationAllowed)
        {
            _rdbNotTheseLanguages.Enabled = administrationAllowed;
            _rdbOnlyTheseLanguages.Enabled = administrationAllowed;
            for (int i = 0, n = _chkLanguages.Count; i != n; i++)
            {
                _chkLanguages[i].Enabled = administrationAllowed;
            }
        }
        #endregion

        #region - Public Properties -
        public override MailFilterLicenseTypeRequiredEnum LicenseTypeRequired
        {
            get
            {
                return MailFilterLicenseTypeRequiredEnum.Premium;
            }
        }

        /// <summary>
        /// Writes the current control state into the base settings object itself and returns that
        /// object. If neither radio button is checked, FilterState keeps its old value. The
        /// language list is rebuilt from scratch on each read.
        /// </summary>
        public override ISettings PluginSettings
        {
            get
            {
                LanguageFilterSettings lfs = base.PluginSettings as LanguageFilterSettings;
                if (_rdbOnlyTheseLanguages.Checked)
                {
                    lfs.FilterState = 0;
                }
                else if (_rdbNotTheseLanguages.Checked)
                {
                    lfs.FilterState = 1;
                }

                List<uint> InternalLanguageIDs = new List<uint>();
                foreach (CheckBox chkLanguage in _chkLanguages)
                {
                    if (chkLanguage.Checked)
                    {
                        // The checkbox ID holds the LCID, for example "1033", which becomes 1033u
                        // here.
                        InternalLanguageIDs.Add(System.Convert.ToUInt32(chkLanguage.ID));
                    }
                }
                lfs.LanguageIDs = InternalLanguageIDs.ToArray();

                return lfs;
            }
            set
            {
                base.PluginSettings = value;
            }
        }
        #endregion


        #region - ILanguageFilterAdministration interface implementation -
        public override string ModuleDescription
        {
            get
            {
                return LanguageFilterTextResource.GetText(base.LanguageID, 1);
            }
        }

        public override string ModuleFullName
        {
            get
            {
                return LanguageFilterTextResource.GetText(base.LanguageID, 0);
            }
        }

        public override string ModuleShortName
        {
            get
            {
                return base.ModuleFullName;
            }
        }

        public override bool ValidateSettings()
        {
            bool bValid = true;

            return bValid;
        }
        #endregion

        #region - Control Methods -
        /// <summary>
        /// Builds the language controls from the settings' SupportedLanguages and then builds the
        /// table. If the settings are not a LanguageFilterSettings, no language controls are made
        /// and the grid is empty.
        /// </summary>
        protected override void CreateChildControls()
        {
            // Set the height of this control
            Height = Unit.Pixel(PLUGIN_HEIGHT_IN_PIXELS);

            int i = 0;

            // Create the interfase controls
            _rdbOnlyTheseLanguages = new RadioButton();
            _rdbOnlyTheseLanguages.ID = "_rdbOnlyTheseLanguages";
            _rdbOnlyTheseLanguages.GroupName = "FilterTypeGroup";
            _rdbOnlyTheseLanguages.Text = LanguageFilterTextResource.GetText(base.LanguageID, 2);

            _rdbNotTheseLanguages = new RadioButton();
            _rdbNotTheseLanguages.ID = "_rdbNotTheseLanguages";
            _rdbNotTheseLanguages.GroupName = "FilterTypeGroup";
            _rdbNotTheseLanguages.Text = LanguageFilterTextResource.GetText(base.LanguageID, 3);


            _chkLanguages = new List<CheckBox>();
            _imgLanguages = new List<HtmlImage>();
            _litLanguages = new List<LiteralControl>();

            LanguageFilterSettings lfs = base.PluginSettings as LanguageFilterSettings;
            if (lfs != null)
            {
                for (i = 0; i != lfs.SupportedLanguages.Length; i++)
                {
                    int lcid = (int)lfs.SupportedLanguages[i];
                    string flagResource = ResourcePathDefinitions.GetFlagResource(lcid);
                    // Languages with no flag resource are left out entirely, so the checkbox lists
                    // can be shorter than SupportedLanguages.
                    if (flagResource != null)
                    {
                        CheckBox cb = new CheckBox();
                        // The LCID is used as the ID so that PluginSettings and
                        // OnInitializePluginControl can map a checkbox back to its language.
                        cb.ID = System.Convert.ToString(lcid);
                        _chkLanguages.Add(cb);

                        HtmlImage img = new HtmlImage();
                        // The suffix is the index in SupportedLanguages, so image IDs can skip
                        // numbers where a language was left out.
                        img.ID = "_imgLanguage_" + i;
                        img.Src = ASPNetHelper.XHTML_UrlEncode("/Resources/Common/web/img/Flags/" + flagResource);
                        img.Alt = PellaLor.Common.Resources.Text.TextResource.GetLanguageNameTranslated(
                            base.LanguageID, (PellaLor.Common.Resources.Text.TextResource.LCIDEnum)lcid);
                        img.Border = 0;
                        img.Style["margin"] = "2px";
                        _imgLanguages.Add(img);

                        // The caption reuses the translated language name from the image's alt
                        // text.
                        _litLanguages.Add(new LiteralControl("&nbsp;" + img.Alt));
                    }
                }
            }

            // Tabs
            _tabCtrl = new TabCtrl();
            _tabCtrl.ID = "_tabCtrl";

            // Adding tabs in this order gives Configuration index 0 and About index 1, matching
            // the TabID constants.
            _tabCtrl.AddTab(CommonPhrases.GetText(base.LanguageID, 37));
            _tabCtrl.AddTab(CommonPhrases.GetText(base.LanguageID, 31));
            _tabCtrl.Click += new TabCtrl.TabCtrlEventHandler(_tabCtrl_Click);

            _plcConfiguration = new Control();
            _plcAbout = new Control();


            // because LoadPluginSettings method is executed after Init event we must force loading the view state
            _plcAbout.EnableViewState = false;

            // Render All controls
            _plcConfiguration.Controls.Add(new LiteralControl("<tr><td style=\"vertical-align:top;padding-top:15px;\"><b>" +
                LanguageFilterTextResource.GetText(base.LanguageID, 4) +
                    "</b><br/><br/>"));
            _plcConfiguration.Controls.Add(_rdbOnlyTheseLanguages);
            _plcConfiguration.Controls.Add(new LiteralControl("<br/>"));
            _plcConfiguration.Controls.Add(_rdbNotTheseLanguages);
            _plcConfiguration.Controls.Add(new LiteralControl("<br/><br/>"
                + "<table cellpadding=\"2\" cellspacing=\"5\" style=\"border-width:0px;\">"));

            // Three cells per row: a row opens when i % 3 == 0 and closes when i % 3 == 2 or at
            // the last language. For example, with five languages that all have flags, rows open
            // at 0 and 3 and close after 2 and 4.
            for (i = 0; i != _chkLanguages.Count; i++)
            {
                if (i % 3 == 0)
                {
                    _plcConfiguration.Controls.Add(new LiteralControl("<tr>"));
                }

                _plcConfiguration.Controls.Add(new LiteralControl("<td style=\"white-space:nowrap;\">"));
                _plcConfiguration.Controls.Add(_imgLanguages[i]);
                _plcConfiguration.Controls.Add(_chkLanguages[i]);
                _plcConfiguration.Controls.Add(_litLanguages[i]);
                _plcConfiguration.Controls.Add(new LiteralControl("</td>"));

                if ((i % 3 == 2) || (i + 1 == lfs.SupportedLanguages.Length))
                {
                    _plcConfiguration.Controls.Add(new LiteralControl("</tr>"));
                }
            }
            _plcConfiguration.Controls.Add(new LiteralControl("</table></td></tr>"));

            _plcAbout.Controls.Add(new LiteralControl("<tr><td style=\"vertical-align:top;padding-top:15px;\"><b>" +
                LanguageFilterTextResource.GetText(base.LanguageID, 0) +
                    "</b><br/><br/>" +
                    LanguageFilterTextResource.GetText(base.LanguageID, 5) +
                    "</td></tr>"));

            // The outer table holds the tab strip row, the separator row, and then both panels.
            // Each panel writes its own rows, and SetVisibleTab shows only one of them.
            Controls.Add(new LiteralControl("<table cellspacing=\"0\" cellpadding=\"0\" style=\"width:100%;border-width:0px;\"><tr><td>"));
            Controls.Add(_tabCtrl);
            Controls.Add(new LiteralControl("</td></tr>" +
                "<tr><td colspan=\"2\" style=\"height:9px;background-image:url('/img/hdot.gif');background-repeat:repeat-x;\"><img src=\"/img/tdot.gif\" style=\"border-width:0px;height:9px;\"/></td></tr>"));

            Controls.Add(_plcConfiguration);
            Controls.Add(_plcAbout);

            Controls.Add(new LiteralControl("</table>"));
            base.CreateChildControls();
        }


        /// <summary>
        /// With no matching settings, "not these languages" stays checked as the default. With
        /// settings, both radio buttons are cleared first, so a FilterState other than 0 or 1
        /// leaves neither selected. Stored language IDs that have no checkbox are ignored, and
        /// boxes are only ever set to checked here, never cleared.
        /// </summary>
        protected override void OnInitializePluginControl()
        {
            _rdbNotTheseLanguages.Checked = true;

            // visible settings
            SetVisibleTab(TabID_Configuration);

            LanguageFilterSettings lfs = base.PluginSettings as LanguageFilterSettings;
            if (lfs != null)
            {
                _rdbOnlyTheseLanguages.Checked = false;
                _rdbNotTheseLanguages.Checked = false;
                switch (lfs.FilterState)
                {
                    case 0:
                        _rdbOnlyTheseLanguages.Checked = true;
                        break;
                    case 1:
                        _rdbNotTheseLanguages.Checked = true;
                        break;
                }

                foreach (uint languageID in lfs.LanguageIDs)
                {
                    int _intLanguageID = (int)languageID;
                    foreach (CheckBox chkLanguage in _chkLanguages)
                    {
                        if (chkLanguage.ID == System.Convert.ToString(_intLanguageID))
                        {
                            chkLanguage.Checked = true;
                        }
                    }
                }
            }
        }
        #endregion

        #region - TabCtrl handlers
        const int TabID_Configuration = 0;
        const int TabID_About = 1;

        private void _tabCtrl_Click(object sender, TabCtrl.TabCtrlEventArgs e)
        {
            SetVisibleTab(_tabCtrl.SelectedIndex);
        }

        /// <summary>
        /// Selects the tab and shows only the panel that matches it; any other index hides both
        /// panels.
        /// </summary>
        private void SetVisibleTab(int idx)
        {
            _tabCtrl.SelectedIndex = idx;

            _plcConfiguration.Visible = (idx == TabID_Configuration);
            _plcAbout.Visible = (idx == TabID_About);
        }
        #endregion

        #region - Constants -
        private const int PLUGIN_HEIGHT_IN_PIXELS = 580;
        #endregion
    }
}
