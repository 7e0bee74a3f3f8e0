/*
 * Builds an ASP.NET editor for a language filter's settings: two radio buttons choose whether the
 * checked languages are the only ones allowed or the ones blocked, and a grid shows a flag, a
 * checkbox and a localized name for each supported language. CreateChildControls builds every
 * control from the host's settings. OnInitializePluginControl then copies the stored filter state
 * and language IDs into those controls. The PluginSettings getter writes the controls' state back
 * into the host's settings object through reflection. A tab control switches between the
 * configuration placeholder and a static about placeholder. Only SetControlAdministrationStatus
 * calls EnsureChildControls itself; the getter and OnInitializePluginControl expect the children
 * to exist already.
 */
#region Using
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Reflection;
using System.Reflection;
using PellaLor.Common.Resources;
using PellaLor.Common.Resources.Text;

using System.Collections.Generic;

#endregion

namespace PellaLor.Common.Policy.Filter.Language.Web
{
    /// <summary>
    /// The Language Filter Plugin common administration control.
    /// </summary>
    /// <typeparam name="TSETTINGS">The settings type to hold.</typeparam>
    internal sealed class LanguageFilterCommonAdministrationCtrl<TSETTINGS> : Control, INamingContainer
        where TSETTINGS : PellaLor.Common.Plugin.v1.ISettings
    {
        #region Data members

        private const int PLUGIN_HEIGHT_IN_PIXELS = 580;
        private RadioButton _rdbOnlyTheseLanguages;
        private RadioButton _rdbNotTheseLanguages;
        /// <summary>
        /// These three lists run in parallel: index i in each refers to the same language, because
        /// all three are filled together in sorted order and the layout loop reads them by one
        /// shared index.
        /// </summary>
        private List<CheckBox> _chkLanguages;
        private List<HtmlImage> _imgLanguages;
        private List<LiteralControl> _litLanguages;

        private TabCtrl _tabCtrl;

        /// <summary>
        /// These values match the order of the AddTab calls in CreateChildControls, so they double
        /// as tab indexes.
        /// </summary>
        private const int TabID_Configuration = 0;
        private const int TabID_About = 1;

        private Control _plcConfiguration;
        private Control _plcAbout;

        /// <summary>
        /// The host supplies the settings object and the UI language ID, and it receives any
        /// settings assigned through the PluginSettings setter.
        /// </summary>
        private readonly ILanguageFilterCommonAdministrationHost<TSETTINGS> _host;

        /// <summary>
        /// FilterState and LanguageIDs are looked up by name on this type, so the runtime settings
        /// type must expose both properties.
        /// </summary>
        private readonly Type _settingsType;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="LanguageFilterCommonAdministrationCtrl&lt;TSETTINGS&gt;"/> class.
        /// </summary>
        /// <param name="host">
        /// The host of the administration host.
        /// </param>
        /// <param name="settingsType">
        /// The actual type of settings to store.
        /// </param>
        internal LanguageFilterCommonAdministrationCtrl(ILanguageFilterCommonAdministrationHost<TSETTINGS> host, Type settingsType)
        {
            this._host = host;
            this._settingsType = settingsType;
        }

        /// <summary>
        /// Only the radio buttons and checkboxes are toggled; the tabs stay usable.
        /// EnsureChildControls lets this run before the controls would otherwise be created.
        /// </summary>
        internal void SetControlAdministrationStatus(bool administrationAllowed)
        {
            this.EnsureChildControls();

            this._rdbNotTheseLanguages.Enabled = administrationAllowed;
            this._rdbOnlyTheseLanguages.Enabled = administrationAllowed;

            for (int index = 0, count = this._chkLanguages.Count; index != count; ++index)
            {
                this._chkLanguages[index].Enabled = administrationAllowed;
            }
        }

        #region Properties
        /// <summary>
        /// Gets or sets the PluginSettings to be used in the administration.
        /// </summary>
        public TSETTINGS PluginSettings
        {
            get
            {
                // The object obtained from the host is updated in place and returned; no new
                // settings object is built.
                TSETTINGS result = _host.CommonAdministrationPluginSettings;

                PropertyInfo propertyInfo;

                // FilterState 0 means allow only the checked languages and 1 means block them. If
                // neither radio button is checked, FilterState keeps its previous value.
                if (this._rdbOnlyTheseLanguages.Checked)
                {
                    propertyInfo = _settingsType.GetPropertyInfo("FilterState");
                    propertyInfo.SetValue(result, (byte)0);
                }
                else if (this._rdbNotTheseLanguages.Checked)
                {
                    propertyInfo = _settingsType.GetPropertyInfo("FilterState");
                    propertyInfo.SetValue(result, (byte)1);
                }

                // Each checkbox ID is the decimal LCID, so ID "1033" converts back to 1033u. The
                // array follows the sorted display order, and it is empty when nothing is checked.
                List<uint> lcidArray = new List<uint>();
                foreach (CheckBox check in _chkLanguages)
                {
                    if (check.Checked)
                        lcidArray.Add(Convert.ToUInt32(check.ID));
                }

                propertyInfo = _settingsType.GetPropertyInfo("LanguageIDs");
                propertyInfo.SetValue(result, lcidArray.ToArray());

                return result;
            }
            set
            {
                this._host.PluginSettings = value;
            }
        }

        #endregion

        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            int i;

            // Create the radio buttons
            _rdbOnlyTheseLanguages = new RadioButton();
            _rdbOnlyTheseLanguages.ID = "_rdbOnlyTheseLanguages";
            _rdbOnlyTheseLanguages.GroupName = "FilterTypeGroup";
            _rdbOnlyTheseLanguages.Text = LanguageFilterTextResource.GetText(_host.LanguageID, 2);

            _rdbNotTheseLanguages = new RadioButton();
            _rdbNotTheseLanguages.ID = "_rdbNotTheseLanguages";
            _rdbNotTheseLanguages.GroupName = "FilterTypeGroup";
            _rdbNotTheseLanguages.Text = LanguageFilterTextResource.GetText(_host.LanguageID, 3);

            // Create the CheckBoxes and Images
            _chkLanguages = new List<CheckBox>();
            _imgLanguages = new List<HtmlImage>();
            _litLanguages = new List<LiteralControl>();

            // If the host's settings are not a LanguageFilterSettings, no language controls are
            // created and the language table renders empty.
            LanguageFilterSettings settings = _host.CommonAdministrationPluginSettings as LanguageFilterSettings;
            if (settings != null)
            {
                // This list will be sorted according to localized language names at the end of the following for-loop.
                List<Triplet<int, string, string>> list = new List<Triplet<int, string, string>>(settings.SupportedLanguages.Length);
                for (i = 0; i != settings.SupportedLanguages.Length; ++i)
                {
                    // The first element of the triplet is the language ID, the second is the flag resource,
                    // the third is the localized language.
                    int lcid = settings.SupportedLanguages[i];
                    string gifResource = ResourcePathDefinitions.GetFlagResource(lcid);
                    // Languages that have no flag resource get no checkbox. They cannot be
                    // selected here, and a save through the getter leaves them out of LanguageIDs.
                    if (gifResource != null)
                    {
                        list.Add(new Triplet<int, string, string>(lcid, gifResource, TextResource.GetLanguageNameTranslated(_host.LanguageID, (TextResource.LCIDEnum)lcid)));
                    }
                }

                // Sort the flags according to the localized language name.
                list.Sort((t1, t2) => string.Compare(t1.Third, t2.Third, StringComparison.CurrentCulture));

                CheckBox chk;
                HtmlImage img;

                // Process the flags in sorted order.
                foreach (Triplet<int, string, string> language in list)
                {
                    chk = new CheckBox();
                    // The numeric ID lets the getter and OnInitializePluginControl map each
                    // checkbox back to its language.
                    chk.ID = Convert.ToString(language.First);
                    _chkLanguages.Add(chk);

                    img = new HtmlImage();
                    img.ID = "_imgLanguage_" + language.First;
                    img.Src = ASPNetHelper.XHTML_UrlEncode("/Resources/Common/web/img/Flags/" + language.Second);

                    img.Alt = language.Third;
                    img.Border = 0;
                    img.Style["margin"] = "2px";

                    _imgLanguages.Add(img);
                    // The visible label reuses the localized name stored in Alt, after a
                    // non-breaking space.
                    _litLanguages.Add(new LiteralControl("&nbsp;" + img.Alt));
                }
            }

            // Tabbed control related items.
            _tabCtrl = new TabCtrl();
            _tabCtrl.ID = "_tabCtrl";
            _tabCtrl.AddTab(CommonPhrases.GetText(_host.LanguageID, 37));
            _tabCtrl.AddTab(CommonPhrases.GetText(_host.LanguageID, 31));
            _tabCtrl.Click += new TabCtrl.TabCtrlEventHandler(this._tabCtrl_Click);

            // Tab content placeholders
            _plcConfiguration = new Control();

            _plcAbout = new Control();
            // The about text is rebuilt the same way on every request, so it needs no view state.
            _plcAbout.EnableViewState = false;

            // Create the configuration tab controls!
            _plcConfiguration.Controls.Add(new LiteralControl("<tr><td style=\"vertical-align:top;padding-top:15px;\"><b>" + LanguageFilterTextResource.GetText(_host.LanguageID, 4) + "</b><br/><br/>"));
            _plcConfiguration.Controls.Add(_rdbOnlyTheseLanguages);
            _plcConfiguration.Controls.Add(new LiteralControl("<br/>"));
            _plcConfiguration.Controls.Add(_rdbNotTheseLanguages);
            _plcConfiguration.Controls.Add(new LiteralControl("<br/><br/><table cellpadding=\"2\" cellspacing=\"5\" style=\"border-width:0px;\">"));
            // Cells are laid out three per row. With 7 languages, a row opens at i = 0, 3 and 6
            // and closes at i = 2, 5 and 6, where 6 is the last index. With no languages the table
            // has no rows.
            for (i = 0; i != _chkLanguages.Count; ++i)
            {
                if (i % 3 == 0) _plcConfiguration.Controls.Add(new LiteralControl("<tr>"));

                _plcConfiguration.Controls.Add(new LiteralControl("<td style=\"white-space:nowrap;\">"));
                _plcConfiguration.Controls.Add(_imgLanguages[i]);
                _plcConfiguration.Controls.Add(_chkLanguages[i]);
                _plcConfiguration.Controls.Add(_litLanguages[i]);
                _plcConfiguration.Controls.Add(new LiteralControl("</td>"));

                if (i % 3 == 2 || i + 1 == _chkLanguages.Count)
                {
                    _plcConfiguration.Controls.Add(new LiteralControl("</tr>"));
                }
            }
            _plcConfiguration.Controls.Add(new LiteralControl("</table></td></tr>"));

            // Create the about tab controls!
            _plcAbout.Controls.Add(new LiteralControl("<tr><td style=\"vertical-align:top;padding-top:15px;\"><b>" + LanguageFilterTextResource.GetText(_host.LanguageID, 0) + "</b><br/><br/>" + string.Format(LanguageFilterTextResource.GetText(_host.LanguageID, 5), LanguageFilterTextResource.GetText(_host.LanguageID, 0), "<br/><br/>", "\"" + LanguageFilterTextResource.GetText(_host.LanguageID, 2) + "\"", "<br/><br/>", "\"" + LanguageFilterTextResource.GetText(_host.LanguageID, 3) + "\"") + "</td></tr>"));

            // The visible controls of the User Interface
            Controls.Add(new LiteralControl("<table cellspacing=\"0\" cellpadding=\"0\" style=\"width:100%;border-width:0px;\"><tr><td>"));
            Controls.Add(_tabCtrl);
            Controls.Add(new LiteralControl("</td></tr><tr><td colspan=\"2\" style=\"height:9px;background-image:url('/img/hdot.gif');background-repeat:repeat-x;\"><img src=\"/img/tdot.gif\" style=\"border-width:0px;height:9px;\"/></td></tr>"));
            // Both placeholders are always in the tree; SetVisibleTab hides the one that is not
            // selected.
            Controls.Add(_plcConfiguration);
            Controls.Add(_plcAbout);
            Controls.Add(new LiteralControl("</table>"));
        }

        /// <summary>
        /// Runs after the child controls exist, because it uses the radio buttons and checkboxes
        /// without creating them.
        /// </summary>
        internal void OnInitializePluginControl()
        {
            // Default: Block the selected languages.
            _rdbNotTheseLanguages.Checked = true;

            // Show the configuration tab
            this.SetVisibleTab(TabID_Configuration);

            LanguageFilterSettings settings = _host.CommonAdministrationPluginSettings as LanguageFilterSettings;
            // Without LanguageFilterSettings, the blocking default stays selected. Otherwise both
            // buttons are cleared first, so a FilterState other than 0 or 1 leaves neither button
            // checked.
            if (settings != null)
            {
                this._rdbOnlyTheseLanguages.Checked = false;
                this._rdbNotTheseLanguages.Checked = false;
                switch (settings.FilterState)
                {
                    case 0:
                        this._rdbOnlyTheseLanguages.Checked = true;
                        break;
                    case 1:
                        this._rdbNotTheseLanguages.Checked = true;
                        break;
                    default:
                        break;
                }

                int lcid;

                // Each stored LCID is matched against every checkbox by its ID string. IDs with no
                // checkbox, such as languages without a flag, are skipped. Boxes that are already
                // checked are never cleared here.
                foreach (uint lcidCode in settings.LanguageIDs)
                {
                    lcid = (int)lcidCode;

                    foreach (CheckBox chk in this._chkLanguages)
                    {
                        if (chk.ID == Convert.ToString(lcid))
                        {
                            chk.Checked = true;
                        }
                    }
                }
            }
        }

        private void _tabCtrl_Click(object sender, PellaLor.Common.Web.Controls.TabCtrl.TabCtrlEventArgs e)
        {
            // The tab control has already updated SelectedIndex, so only the placeholder
            // visibility needs to follow it.
            SetVisibleTab(this._tabCtrl.SelectedIndex);
        }

        private void SetVisibleTab(int idx)
        {
            // The index is set here too, so a call from code, such as the one in
            // OnInitializePluginControl, keeps the highlighted tab in step with the visible
            // content.
            this._tabCtrl.SelectedIndex = idx;
            this._plcConfiguration.Visible = idx == TabID_Configuration;
            this._plcAbout.Visible = idx == TabID_About;
        }
    }
}
