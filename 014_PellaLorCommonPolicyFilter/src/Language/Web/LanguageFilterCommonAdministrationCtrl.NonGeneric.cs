/*
 * Builds the shared administration panel of the language filter. It offers a choice between two
 * mode radio buttons and a grid of checkboxes, one for each supported language that has a flag
 * image, sorted by translated name. The control works through an
 * ILanguageFilterCommonAdministrationHost, which supplies the display LanguageID and the
 * LanguageFilterSettings instance used both to initialize and to read back. CreateChildControls
 * must run before OnInitializePluginControl and the PluginSettings getter, since both walk the
 * checkbox list it builds. Each checkbox's ID is the numeric language ID, which is how checked
 * boxes are turned back into LanguageIDs.
 */
namespace PellaLor.Common.Policy.Filter.Language.Web
{
    using System;
    using System.Collections.Generic;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;
    using PellaLor.Common.Datatypes;
    using PellaLor.Common.Resources;
    using PellaLor.Common.Resources.Text;
    using PellaLor.Common.Web.Controls;
    using PellaLor.Common.Plugin.v1;

    /// <summary>
    /// A web control implementing the administration controls of the language filter plugin.
    /// </summary>
    internal sealed class LanguageFilterCommonAdministrationCtrl : Control, INamingContainer
    {
        #region Constants

        private const int PLUGIN_HEIGHT_IN_PIXELS = 580;

        /// <summary>
        /// Tab indexes that match the AddTab order in CreateChildControls; SetVisibleTab compares
        /// against them.
        /// </summary>
        private const int TabID_Configuration = 0;
        private const int TabID_About = 1;

        #endregion Constants

        #region Controls

        private RadioButton _rdbOnlyTheseLanguages;
        private RadioButton _rdbNotTheseLanguages;
        /// <summary>
        /// Parallel lists filled together in CreateChildControls; index i in each list refers to
        /// the same language, which the layout loop depends on.
        /// </summary>
        private List<CheckBox> _chkLanguages;
        private List<HtmlImage> _imgLanguages;
        private List<LiteralControl> _litLanguages;

        private TabCtrl _tabCtrl;
        private Control _plcConfiguration;
        private Control _plcAbout;

        #endregion Controls

        private Type _settingsType;
        /// <summary>
        /// Settings and the display language come from this host; the control keeps no settings of
        /// its own.
        /// </summary>
        private readonly ILanguageFilterCommonAdministrationHost _host;

        internal LanguageFilterCommonAdministrationCtrl(ILanguageFilterCommonAdministrationHost host, Type settingsType)
        {
            _host = host;
            _settingsType = settingsType;
        }

        internal void SetControlAdministrationStatus(bool administrationAllowed)
        {
            // we need to explicetly call EnsureChildControls() because this callback can come
            // before the control is rendered.
            this.EnsureChildControls();

            _rdbNotTheseLanguages.Enabled = administrationAllowed;
            _rdbOnlyTheseLanguages.Enabled = administrationAllowed;

            // Each language checkbox follows the permission; the list exists once
            // EnsureChildControls has run.
            for (int i = 0, l = _chkLanguages.Count; i != l; ++i )
            {
                _chkLanguages[i].Enabled = administrationAllowed;
            }
        }

        /// <summary>
        /// Gets the plugin settings made in the administration. If the administartion rights
        /// are not allowed, an exception is thrown.
        /// </summary>
        /// <value>The plugin settings.</value>
        public ISettings PluginSettings
        {
            get
            {
                // Modifies and returns the host's settings instance; the mode changes only when
                // one of the radio buttons is checked.
                LanguageFilterSettings settings = _host.CommonAdministrationPluginSettings as LanguageFilterSettings;

                if (_rdbOnlyTheseLanguages.Checked)
                    settings.FilterState = LanguageFilterSettings.OnlyTheseLanguages;
                else if (_rdbNotTheseLanguages.Checked)
                    settings.FilterState = LanguageFilterSettings.NotTheseLanguages;

                // Rebuilds the ID list from scratch, so unchecking a language drops it. Each
                // checked box contributes its ID parsed as uint, in grid order. For example,
                // checked boxes with IDs "7" and "12" give {7, 12}.
                List<uint> languageIDs = new List<uint>();
                foreach (CheckBox chkBox in _chkLanguages)
                {
                    if (chkBox.Checked)
                    {
                        languageIDs.Add(Convert.ToUInt32(chkBox.ID));
                    }
                }
                settings.LanguageIDs = languageIDs.ToArray();

                return settings;
            }
            set
            {
                // The setter writes to the host's PluginSettings, while the getter reads
                // CommonAdministrationPluginSettings.
                _host.PluginSettings = value;
            }
        }

        #region Overrides

        // The standard event handler for creating which child-controls are needed
        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            int i = 0;

            _rdbOnlyTheseLanguages = new RadioButton();
            _rdbOnlyTheseLanguages.ID = "_rdbOnlyTheseLanguages";
            _rdbOnlyTheseLanguages.GroupName = "FilterTypeGroup";
            _rdbOnlyTheseLanguages.Text = LanguageFilterTextResource.GetText(_host.LanguageID, LanguageFilterTextResource.TextID_Radio_OnlyTheseLanguages);

            _rdbNotTheseLanguages = new RadioButton();
            _rdbNotTheseLanguages.ID = "_rdbNotTheseLanguages";
            _rdbNotTheseLanguages.GroupName = "FilterTypeGroup";
            _rdbNotTheseLanguages.Text = LanguageFilterTextResource.GetText(_host.LanguageID, LanguageFilterTextResource.TextID_Radio_NotTheseLanguages);

            _chkLanguages = new List<CheckBox>();
            _imgLanguages = new List<HtmlImage>();
            _litLanguages = new List<LiteralControl>();

            // Without settings no language list is known, so the grid is rendered empty.
            LanguageFilterSettings settings = this._host.CommonAdministrationPluginSettings as LanguageFilterSettings;
            if (settings != null)
            {
                List<Triplet<int, string, string>> languages = new List<Triplet<int, string, string>>(settings.SupportedLanguages.Length);
                // Languages without a flag resource are skipped, so they get no checkbox and can
                // neither be selected nor shown as selected.
                for (i = 0; i != settings.SupportedLanguages.Length; ++i)
                {
                    int id = settings.SupportedLanguages[i];
                    string fileName = ResourcePathDefinitions.GetFlagResource(id);
                    if (fileName != null)
                    {
                        languages.Add(
                            new Triplet<int, string, string>(id, fileName, TextResource.GetLanguageNameTranslated(_host.LanguageID, (TextResource.LCIDEnum)id)));
                    }
                }

                // Sorted by translated name with invariant-culture comparison, so the grid order
                // depends on the display language.
                languages.Sort(delegate(Triplet<int, string, string> t1, Triplet<int, string, string> t2)
                    {
                        return String.Compare(t1.Third, t2.Third, StringComparison.InvariantCulture);
                    }
                );

                foreach (Triplet<int, string, string> t in languages)
                {
                    CheckBox chkLanguage = new CheckBox();
                    // The numeric language ID doubles as the control ID. PluginSettings parses it
                    // and OnInitializePluginControl compares against it to map boxes back to
                    // languages.
                    chkLanguage.ID = Convert.ToString(t.First);
                    _chkLanguages.Add(chkLanguage);

                    HtmlImage img = new HtmlImage();
                    img.ID = "_imgLanguage_" + t.First;
                    // The flag path is encoded before it is used as the image source. The alt text
                    // is the translated name, which is reused for the visible label below.
                    img.Src = ASPNetHelper.XHTML_UrlEncode("/Resources/Common/web/img/Flags/" + t.Second);
                    img.Alt = t.Third;
                    img.Border = 0;
                    img.Style["margin"] = "2px";
                    _imgLanguages.Add(img);

                    _litLanguages.Add(new LiteralControl("&nbsp;" + img.Alt));
                }
            }

            _tabCtrl = new TabCtrl();
            _tabCtrl.ID = "_tabCtrl";
            _tabCtrl.AddTab(CommonPhrases.GetText(_host.LanguageID, CommonPhrases.TextID_Tab_Configuration));
            _tabCtrl.AddTab(CommonPhrases.GetText(_host.LanguageID, CommonPhrases.TextID_Tab_About));
            _tabCtrl.Click += _tabCtrl_Click;

            _plcConfiguration = new Control();
            _plcAbout = new Control();
            // View state is off for the About panel, whose literal is rebuilt on every
            // CreateChildControls call.
            _plcAbout.EnableViewState = false;

            _plcConfiguration.Controls.Add(new LiteralControl("<tr><td style=\"vertical-align:top;padding-top:15px;\"><b>" + LanguageFilterTextResource.GetText(_host.LanguageID, LanguageFilterTextResource.TextID_Section_Mode) + "</b><br/><br/>"));
            _plcConfiguration.Controls.Add(_rdbOnlyTheseLanguages);
            _plcConfiguration.Controls.Add(new LiteralControl("<br/>"));
            _plcConfiguration.Controls.Add(_rdbNotTheseLanguages);

            _plcConfiguration.Controls.Add(new LiteralControl("<br/><br/><table cellpadding=\"2\" cellspacing=\"5\" style=\"border-width:0px;\">"));
            // Three languages per table row: a <tr> opens when i % 3 is 0 and closes when i % 3 is
            // 2 or at the last item. With 7 languages the rows hold items 0-2, 3-5 and 6 alone;
            // with none, the table stays empty.
            for (i = 0; i != _chkLanguages.Count; ++i )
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

                if ((i % 3 == 2) || (i + 1 == _chkLanguages.Count))
                {
                    _plcConfiguration.Controls.Add(new LiteralControl("</tr>"));
                }
            }
            _plcConfiguration.Controls.Add(new LiteralControl("</table></td></tr>"));

            // The description resource is formatted with the full name, line breaks and the two
            // mode captions in quotes.
            _plcAbout.Controls.Add(new LiteralControl("<tr><td style=\"vertical-align:top;padding-top:15px;\"><b>" + LanguageFilterTextResource.GetText(_host.LanguageID, LanguageFilterTextResource.TextID_FullName) + "</b><br/><br/>" +
                String.Format(LanguageFilterTextResource.GetText(_host.LanguageID, LanguageFilterTextResource.TextID_Description), LanguageFilterTextResource.GetText(_host.LanguageID, LanguageFilterTextResource.TextID_FullName), "<br/><br/>", String.Concat("\"", LanguageFilterTextResource.GetText(_host.LanguageID, LanguageFilterTextResource.TextID_Radio_OnlyTheseLanguages), "\""), "<br/><br/>", String.Concat("\"", LanguageFilterTextResource.GetText(_host.LanguageID, LanguageFilterTextResource.TextID_Radio_NotTheseLanguages), "\"")) +
                "</td></tr>"));

            // Outer table: the tab strip row, a 9-pixel separator row, then the row of whichever
            // panel is visible.
            this.Controls.Add(new LiteralControl("<table cellspacing=\"0\" cellpadding=\"0\" style=\"width:100%;border-width:0px;\"><tr><td>"));
            this.Controls.Add(_tabCtrl);
            this.Controls.Add(new LiteralControl("</td></tr><tr><td colspan=\"2\" style=\"height:9px;background-image:url('/img/hdot.gif');background-repeat:repeat-x;\"><img src=\"/img/tdot.gif\" style=\"border-width:0px;height:9px;\"/></td></tr>"));
            this.Controls.Add(_plcConfiguration);
            this.Controls.Add(_plcAbout);

            this.Controls.Add(new LiteralControl("</table>"));
        }

        #endregion Overrides

        #region Overridable callback methods

        /// <summary>
        /// Called when initializing the plugin administration control.
        /// </summary>
        internal void OnInitializePluginControl()
        {
            // Not-these-languages is the fallback mode when no settings are available; with
            // settings it is reset below.
            this._rdbNotTheseLanguages.Checked = true;
            this.SetVisibleTab(TabID_Configuration);

            LanguageFilterSettings settings = this._host.CommonAdministrationPluginSettings as LanguageFilterSettings;
            if (settings != null)
            {
                // Both buttons are cleared first, so a FilterState matching neither constant
                // leaves no mode selected.
                this._rdbOnlyTheseLanguages.Checked = false;
                this._rdbNotTheseLanguages.Checked = false;
                switch(settings.FilterState)
                {
                    case LanguageFilterSettings.OnlyTheseLanguages:
                        this._rdbOnlyTheseLanguages.Checked = true;
                        break;

                    case LanguageFilterSettings.NotTheseLanguages:
                        this._rdbNotTheseLanguages.Checked = true;
                        break;
                }

                // Only sets boxes to checked and never clears them. Stored IDs with no matching
                // checkbox, such as languages without a flag, are ignored. Each uint is cast to
                // int and formatted so it compares equal to the ID string set in
                // CreateChildControls.
                foreach (uint languageID in settings.LanguageIDs)
                {
                    int id = (int)languageID;
                    foreach (var chkLanguage in this._chkLanguages)
                    {
                        if (chkLanguage.ID == Convert.ToString(id))
                        {
                            chkLanguage.Checked = true;
                        }
                    }
                }
            }
        }

        #endregion

        private void _tabCtrl_Click(object sender, TabCtrl.TabCtrlEventArgs e)
        {
            this.SetVisibleTab(_tabCtrl.SelectedIndex);
        }

        /// <summary>
        /// Any index other than TabID_Configuration or TabID_About hides both panels.
        /// </summary>
        private void SetVisibleTab(int idx)
        {
            _tabCtrl.SelectedIndex = idx;

            _plcConfiguration.Visible = idx == TabID_Configuration;
            _plcAbout.Visible = idx == TabID_About;
        }
    }
}
