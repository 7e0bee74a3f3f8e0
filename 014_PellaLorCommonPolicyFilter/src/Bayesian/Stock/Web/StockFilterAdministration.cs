/*
 * Builds the admin panel for the stock Bayesian filter, which holds a single About tab and no
 * editable settings. CreateChildControls builds the tab strip and a hidden-or-shown About panel
 * inside one HTML table. OnInitializePluginControl and tab clicks both go through SetVisibleTab,
 * which keeps the selected tab and the panel's visibility in step. The tab strip and panel fields
 * are only set once child controls exist, so SetVisibleTab must not run before
 * CreateChildControls. Validation always succeeds, because there is nothing for the user to enter.
 */
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Plugin.v1.Client.Web.Controls;
using PellaLor.Common.Resources;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.Resources.Text;

namespace PellaLor.Common.Policy.Filter.Bayesian.Stock.Web
{
    public sealed class StockFilterAdministration : MailFilterAdministration
    {
        public StockFilterAdministration()
            : base()
        { }

        public StockFilterAdministration(ISettings settings)
            : base(settings)
        { }

        #region - Private Member Variables -

        private TabCtrl _tabCtrl = null;
        private Control _plcAbout = null;
        #endregion


        #region - Plugin Settings -
        /// <summary>
        /// The base class calls this for the settings object to use when none is supplied; here
        /// that is a fresh StockFilterSettings.
        /// </summary>
        protected override ISettings CreateDefaultSettings()
        {
            return new StockFilterSettings();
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
        /// The getter hands back the base settings only when they are a StockFilterSettings; the
        /// "as" cast gives null for any other settings type.
        /// </summary>
        public override ISettings PluginSettings
        {
            get
            {
                return base.PluginSettings as StockFilterSettings;
            }
            set
            {
                base.PluginSettings = value;
            }
        }
        #endregion

        /// <summary>
        /// The panel has no input controls, so there is nothing to enable or disable when
        /// administration rights change.
        /// </summary>
        protected override void SetControlAdministrationStatusCallback(bool administrationAllowed)
        {
            
        }

        #region - ILanguageFilterAdministration interface implementation -
        public override string ModuleDescription
        {
            get
            {
                return StockFilterTextResource.GetText(base.LanguageID, 1);
            }
        }

        public override string ModuleFullName
        {
            get
            {
                return StockFilterTextResource.GetText(base.LanguageID, 0);
            }
        }

        /// <summary>
        /// Calling base.ModuleFullName runs the base class's implementation, not the override
        /// above, so the short name does not come from resource text 0.
        /// </summary>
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
        /// The table is built in order: tab strip row, dotted separator row, then the About panel's
        /// own row, and the closing tag comes last. The About panel writes its own tr/td tags, so
        /// it must sit directly inside this table.
        /// </summary>
        protected override void CreateChildControls()
        {
            // Set the height of this control
            Height = Unit.Pixel(PLUGIN_HEIGHT_IN_PIXELS);

            // Tabs
            _tabCtrl = new TabCtrl();
            _tabCtrl.ID = "_tabCtrl";            

            // Adding this tab first gives it index 0, which is what TabID_About expects.
            _tabCtrl.AddTab(CommonPhrases.GetText(base.LanguageID, 31));
                        
            _tabCtrl.Click += new TabCtrl.TabCtrlEventHandler(_tabCtrl_Click);

            _plcAbout = new Control();


            // because LoadPluginSettings method is executed after Init event we must force loading the view state
            _plcAbout.EnableViewState = false;

            // Render All controls            
            _plcAbout.Controls.Add(new LiteralControl("<tr><td style=\"vertical-align:top;padding-top:15px;\"><b>" +
                    StockFilterTextResource.GetText(base.LanguageID, 0) +
                        "</b><br/><br/>" +
                        StockFilterTextResource.GetText(base.LanguageID, 2) +
                        "</td></tr>"));

            Controls.Add(new LiteralControl("<table cellspacing=\"0\" cellpadding=\"0\" style=\"width:100%;border-width:0px;\"><tr><td>"));
            Controls.Add(_tabCtrl);
                Controls.Add(new LiteralControl("</td></tr>" +
                    "<tr><td colspan=\"2\" style=\"height:9px;background-image:url('/img/hdot.gif');background-repeat:repeat-x;\"><img src=\"/img/tdot.gif\" style=\"border-width:0px;height:9px;\"/></td></tr>"));
            
            Controls.Add(_plcAbout);

            Controls.Add(new LiteralControl("</table>"));
            // The base class's child controls are created only after this panel's layout has been
            // added.
            base.CreateChildControls();
        }


        protected override void OnInitializePluginControl()
        {
            // visible settings
            SetVisibleTab(TabID_About);        
        }
        #endregion

        #region - TabCtrl handlers
        /// <summary>
        /// Must match the position of the About tab added in CreateChildControls.
        /// </summary>
        const int TabID_About = 0;

        private void _tabCtrl_Click(object sender, TabCtrl.TabCtrlEventArgs e)
        {
            SetVisibleTab(_tabCtrl.SelectedIndex);
        }

        /// <summary>
        /// Keeps the tab strip's selection and the panel's visibility consistent; any index other
        /// than 0 hides the About panel.
        /// </summary>
        private void SetVisibleTab(int idx)
        {
            _tabCtrl.SelectedIndex = idx;

            _plcAbout.Visible = (idx == TabID_About);
        }
        #endregion

        #region - Constants -
        private const int PLUGIN_HEIGHT_IN_PIXELS = 580;
        #endregion
    }
}
