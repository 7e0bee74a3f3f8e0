using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using PellaLor.Common;
using PellaLor.Common.Plugin;
using PellaLor.Common.Plugin.v1;
using PellaLor.Enterprise.Resources.Text;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web;
using PellaLor.Common.Web.Controls;
using PellaLor.Enterprise.Administration.Controls;
using PellaLor.Enterprise.Administration.Controls.Data;
using PellaLor.Common.Web.Controls.Administration.Client;
using PellaLor.Common.Web.Administration.Client; // (the factory of the interaction)
using PellaLor.Enterprise.Data;
using PellaLor.Common.Net.Http;
using PellaLor.Common.Policy;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Plugin.v1.UserDirectory;

namespace PellaLor.Enterprise.Administration
{
    /// <summary>
    /// Shows information and configuration possibilities for plugins.
    /// </summary>
    public class Plugins : Controls.EnterpriseBasePage, IEnterpriseTextSection
    {
        #region Constants

        /// <summary>
        /// Query string search parameter for plugin guid.
        /// </summary>
        public const string PARAMETER_PLUGINGUID = "pguid";

        /// <summary>
        /// Number of plugin types.
        /// </summary>
        private const int NUMBER_OF_PLUGINTYPES = 4;

        #region Tab Selection

        /// <summary>
        /// Tab ID for services.
        /// </summary>
        private const int TabIDServices = 0;

        /// <summary>
        /// Tab ID for mail processors.
        /// </summary>
        private const int TabIDMailProcessors = 1;

        /// <summary>
        /// Tab ID for mail filters.
        /// </summary>
        private const int TabIDMailFilters = 2;

        /// <summary>
        /// Tab ID for policy actions.
        /// </summary>
        private const int TabIDPolicyActions = 3;

        /// <summary>
        /// Tab ID for all plugins.
        /// </summary>
        private const int TabIDAllPlugins = 4;

        /// <summary>
        /// Tab ID for help.
        /// </summary>
        private const int TabIDHelp = 5;

        #endregion
        #region Text

        /// <summary>
        /// Text section name.
        /// </summary>
        private const string TEXT_SECTION = @"EnterprisePlugins";

        /// <summary>
        /// Text ID for plugins.
        /// </summary>
        private const int TextIDPlugins = 0;

        /// <summary>
        /// Text ID for services.
        /// </summary>
        private const int TextIDServices = 1;

        /// <summary>
        /// Text ID for mail processors.
        /// </summary>
        private const int TextIDMailProcessors = 2;

        /// <summary>
        /// Text ID for e-mail filters.
        /// </summary>
        private const int TextIDEmailFilters = 3;

        /// <summary>
        /// Text ID for policy actions.
        /// </summary>
        private const int TextIDPolicyActions = 4;

        /// <summary>
        /// Text ID for all plugins.
        /// </summary>
        private const int TextIDAllPlugins = 5;

        /// <summary>
        /// Text ID for page title.
        /// </summary>
        private const int TextIDPageTitle = 0;

        /// <summary>
        /// Text ID for page description.
        /// </summary>
        private const int TextIDPageDescription = 6;

        /// <summary>
        /// Text ID for help description.
        /// </summary>
        private const int TextIDHelpDescription = 7;

        /// <summary>
        /// Text ID for help header.
        /// </summary>
        private const int TextIDHelpHeader = 8;

        /// <summary>
        /// Text strings.
        /// </summary>
        private static readonly string[] TEXT = new string[]{
                                                                @"Plugins",
                                                                @"Services",
                                                                @"Mail processors",
                                                                @"E-mail filters",
                                                                @"Policy Actions",
                                                                @"All plugins",
                                                                "Configure, install or remove plugins used by |SOLUTION NAME|",
                                                                @"|SOLUTION NAME| is capable of being extended to suit almost every kind of e-mail processing need." + 
                                                                @"|BR||SOLUTION NAME| is not just a e-mail filter, it is an application server capable of running custom plugins - either developed by yourself, or by a third party developer." +
                                                                @"|BR||NUMBER OF PLUGINTYPES| types of plugins exists for use in |SOLUTION NAME|:" + 
                                                                @"|BR||EMAIL FILTERS|: An e-mail filter is a plugin capable of analysing an e-mail and determining whether or not the e-mail is safe to deliver or not. Examples of e-mail filters in |SOLUTION NAME| is the Community Filter or the Antivirus Filter." +
                                                                @"|BR||POLICY ACTIONS|: A policy action is a plugin capable of applying an action based on whether the e-mail is safe or not. An example is the Quarantine Policy Action that stores unsafe e-mails in quarantine and blocks the delivery." +
                                                                @"|BR||SERVICES|: A plugin service is a self-contained component that does not have anything particular to do with the actual filtering of e-mails. Instead it is used to provide added services to |SOLUTION NAME|. An example of this is the POP3 Connector - which downloads e-mails from external e-mail servers and delivers them for scanning by |SOLUTION NAME|." +
                                                                @"|BR||MAIL PROCESSORS|: A mail processor is a component that is run either just before or just after an e-mail is being scanned by |SOLUTION NAME|. An example of the use for this is the E-mail Storage Copy plugin, that saves a copy of all safe e-mails in a database." +
                                                                @"|BR|More information" + 
                                                                @"|BR|To read more indepth information of the plugin capabilities of |SOLUTION NAME| or development of dedicated plugins - please refer to the |HELPURL|help system|/HELPURL|.",
                                                                @"|SOLUTION NAME| plugin system"
                                                            };

        #endregion

        #endregion
        #region Variables

        /// <summary>
        /// GUID of this page.
        /// </summary>
        private static readonly Guid _pageGUID = new Guid("{7DAF310A-000B-4bbb-8FD3-B3E88DBE4614}");

        /// <summary>
        /// Should data be bound.
        /// </summary>
        private bool _doDataBind;

        #region Page Controls

        /// <summary>
        /// Main container.
        /// </summary>
        protected ContentContainer SFContainer;

        /// <summary>
        /// Main content container.
        /// </summary>
        protected Content MasterContent;

        /// <summary>
        /// Content title.
        /// </summary>
        protected Controls.ContentTitleControl _ctrlContentTitle;

        /// <summary>
        /// Tab pages.
        /// </summary>
        protected TabCtrl _tabCtrl;

        /// <summary>
        /// Usergroup selector.
        /// </summary>
        protected Controls.AutocompleteUsergroupSelector _autocompleteUsergroupSelector;

        /// <summary>
        /// Plugin services control.
        /// </summary>
        protected System.Web.UI.Control _plcPluginServices;

        /// <summary>
        /// Configure service dialog.
        /// </summary>
        protected PellaLor.Enterprise.Administration.Controls.ModalDialog.ModalDialogConfigurePluginService _dlgConfigurePluginService;

        /// <summary>
        /// Services repeater.
        /// </summary>
        protected RepeaterPluginServices _repPluginServices;

        /// <summary>
        /// Plugin mail processors control.
        /// </summary>
        protected System.Web.UI.Control _plcPluginMailProcessors;

        /// <summary>
        /// Plugin mail filters control.
        /// </summary>
        protected System.Web.UI.Control _plcPluginMailFilters;

        /// <summary>
        /// Plugin policy actions control.
        /// </summary>
        protected System.Web.UI.Control _plcPluginPolicyActions;

        /// <summary>
        /// Plugin help control.
        /// </summary>
        protected System.Web.UI.Control _plcPluginHelp;

        /// <summary>
        /// Label with help description.
        /// </summary>
        protected LiteralControl _lblHelpDescription;

        #endregion

        #endregion
        #region Constructors

        #endregion
        #region Methods

        /// <summary>
        /// Gets specific text.
        /// </summary>
        /// <param name="textID">Text ID.</param>
        /// <returns>Text.</returns>
        private string GetText(int textID)
        {
            // Falls back to the built-in English text in TEXT; textID must be within TEXT's
            // bounds, otherwise the lookup throws.
            string tmpReturn = TextResource.GetText(LanguageID, TEXT_SECTION, textID, TEXT[textID]);

            // Replace variables
            if (textID == TextIDHelpHeader)
            {
                // TextIDHelpHeader is 8, so TEXT[8] is the help header text that the product name
                // is formatted into.
                tmpReturn = string.Format(tmpReturn, WhitelabelConfiguration.ProductName);
            }
            else if (textID == TextIDHelpDescription)
            {
                // The number and order of these arguments must match the placeholders in the
                // localized help text, which has 23 of them ({0}–{22}); the help header is placed
                // in front in bold.
                tmpReturn = string.Format(@"<b>{0}</b><br/><br/>",
                                            GetText(TextIDHelpHeader)) +
                            string.Format(tmpReturn,
                                            WhitelabelConfiguration.ProductName,
                                            @"<br/><br/>",
                                            WhitelabelConfiguration.ProductName,
                                            @"<br/><br/>",
                                            NUMBER_OF_PLUGINTYPES,
                                            WhitelabelConfiguration.ProductName,
                                            @"<br/><br/><br/>",
                                            @"<b><i>" + GetText(TextIDEmailFilters) + @"</i></b>",
                                            WhitelabelConfiguration.ProductName,
                                            @"<br/><br/>",
                                            @"<b><i>" + GetText(TextIDPolicyActions) + @"</i></b>",
                                            @"<br/><br/>",
                                            @"<b><i>"+GetText(TextIDServices)+@"</i></b>",
                                            WhitelabelConfiguration.ProductName,
                                            WhitelabelConfiguration.ProductName,
                                            @"<br/><br/>",
                                            @"<b><i>" + GetText(TextIDMailProcessors) + @"</i></b>",
                                            WhitelabelConfiguration.ProductName,
                                            @"<br/><br/><br/><br/><br/><b>",
                                             @"</b><br/>",
                                             WhitelabelConfiguration.ProductName,
                                             @"<a href=""" + _ctrlContentTitle.HelpUrl + @""" target=""" + _ctrlContentTitle.Target + @""">",                                             
                                             @"</a>"
                                             );
            }

            return tmpReturn;
        }
        #endregion
        #region Properties

        /// <summary>
        /// ID used for help in the page.
        /// </summary>
        protected override int HelpID
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// Should data be bound.
        /// </summary>
        private bool DoDataBind
        {
            get
            {
                return _doDataBind;
            }
            set
            {
                _doDataBind = value;
            }
        }

        /// <summary>
        /// GUID of this page.
        /// </summary>
        public override Guid PageGUID
        {
            get
            {
                return _pageGUID;
            }
        }

        /// <summary>
        /// Gets page information.
        /// </summary>
        /// <param name="languageID">ID for language of page.</param>
        /// <param name="pageTitle">Page title.</param>
        /// <param name="pageDescription">Page description.</param>
        public override void GetPageInformation(int languageID, out string pageTitle, out string pageDescription)
        {
            pageTitle = TextResource.GetText(languageID, TEXT_SECTION, TextIDPageTitle, TEXT[TextIDPageTitle]);
            pageDescription = string.Format(TextResource.GetText(languageID, TEXT_SECTION, TextIDPageDescription, TEXT[TextIDPageDescription]), WhitelabelConfiguration.ProductName);
        }

        /// <summary>
        /// Gets a list that contains page access types that can access this page.
        /// </summary>
        protected override PageAccessListEnum PageAccessList
        {
            get
            {
                return PageAccessListEnum.AdministratorOnly;
            }
        }

        #endregion
        #region Events

        #region Page

        /// <summary>
        /// Call execution of LOAD PAGE code.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event arguments.</param>
        protected override void SFPage_Load(object sender, EventArgs e)
        {
            // The tabs and the initial selection are set up only on the first request; after that
            // the tab control keeps them across postbacks.
            if (!Page.IsPostBack)
            {
                // Get up to date information
                EnterpriseCacheManager.ClearInstallationDetails();

                // Add language strings
                _tabCtrl.AddTab(GetText(TextIDServices));
                // Tabs must be added in the same order as the TabID constants (Services 0 … Help
                // 5), because ShowPage and TabVisibleState work by index.
                _tabCtrl.AddTab(GetText(TextIDMailProcessors));
                _tabCtrl.AddTab(GetText(TextIDEmailFilters));
                _tabCtrl.AddTab(GetText(TextIDPolicyActions));
                _tabCtrl.AddTab(GetText(TextIDAllPlugins));
                _tabCtrl.AddTab(CommonPhrases.GetText(LanguageID, (int)CommonPhrases.CommonPhrasesEnum.Help));

                // Hide unused tabs
                _tabCtrl.TabVisibleState(TabIDMailProcessors, false);
                // Only the Services tab is left visible, because only the service list has a
                // binding implementation.
                _tabCtrl.TabVisibleState(TabIDMailFilters, false);
                _tabCtrl.TabVisibleState(TabIDPolicyActions, false);
                _tabCtrl.TabVisibleState(TabIDHelp, false);
                _tabCtrl.TabVisibleState(TabIDAllPlugins, false);

                // Show first page
                ShowPage(TabIDServices);

                // Settings are copied onto the controls before PreRender, where binding takes
                // place.
                _repPluginServices.LanguageID = LanguageID;

                // Discover usergroup
                _autocompleteUsergroupSelector.UsergroupID = UsergroupID;
                _autocompleteUsergroupSelector.LanguageID = LanguageID;

                // Should plugin configuration be shown
                QueryString query = new QueryString(this);
                if (query.HasParameter(PARAMETER_PLUGINGUID))
                {
                    // Opens the configuration dialog directly when the URL names a plugin; a GUID
                    // that is not well formed throws here.
                    ConfigurePlugin(new Guid(query[PARAMETER_PLUGINGUID]));
                }
            }
            // Update page state
            SetPageAdministrationState();

            // Disable popups
            DisablePopUps = true; 
        }

        /// <summary>
        /// Sets state of page based on current administration state.
        /// </summary>
        /// <param name="adminAllowed">When true administration is allowed.</param>
        protected override void SetPageAdministrationState(bool adminAllowed)
        {
            base.SetPageAdministrationState(adminAllowed);
            _repPluginServices.AdministrationState = adminAllowed;
        }

        #region Web Form Designer generated code

        /// <summary>
        /// Initialize event handlers.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected override void OnInit(EventArgs e)
        {
            InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this._tabCtrl.Click+=new TabCtrl.TabCtrlEventHandler(_tabCtrl_Click);
            this._repPluginServices.PluginToggleServiceStateClick += new EventHandler(_repPluginServices_PluginToggleServiceStateClick);
            this._repPluginServices.PluginConfigureClick += new EventHandler(_repPluginServices_PluginConfigureClick);
            this._autocompleteUsergroupSelector.OnSelectionChanged += new BaseUsergroupSelector.OnSelectionChangedDelegate(_autocompleteUsergroupSelector_OnSelectionChanged);
        }

        /// <summary>
        /// A change of group only marks the page for rebinding; the data is reloaded during
        /// PreRender.
        /// </summary>
        private void _autocompleteUsergroupSelector_OnSelectionChanged(Guid usergroupID)
        {
            UsergroupID = usergroupID;
            DoDataBind = true;
        }

        /// <summary>
        /// Create controls of page.
        /// </summary>
        protected override void CreateChildControls()
        {
            base.CreateChildControls();
        }

        #endregion

        #endregion

        #region Tabs

        /// <summary>
        /// Called when a section command is being actived.
        /// </summary>
        /// <param name="sender">Object that fired the event.</param>
        /// <param name="e">Event arguments.</param>
        private void _repPluginServices_PluginConfigureClick(object sender, EventArgs e)
        {
            // When event is sent, sender has to be a ImageButton
            ExImageButton btn = sender as ExImageButton;
            if (btn != null)
            {
                // Show plugin dialog
                ConfigurePlugin(new Guid(btn.CommandArgument));
            }
        }

        /// <summary>
        /// Allows configuration of a plugin.
        /// </summary>
        /// <param name="pluginServiceGUID">GUID of plugin service to configure.</param>
        private void ConfigurePlugin(Guid pluginServiceGUID)
        {
            _dlgConfigurePluginService.UsergroupID = UsergroupID;
            _dlgConfigurePluginService.LanguageID = LanguageID;
            _dlgConfigurePluginService.PluginServiceGUID = pluginServiceGUID;
            _dlgConfigurePluginService.SecurityType = SecurityType;
            _dlgConfigurePluginService.Visible = true;
            _dlgConfigurePluginService.InitializeDialog = true;
        }

        /// <summary>
        /// Called when a section command is being actived.
        /// </summary>
        /// <param name="sender">Object that fired the event.</param>
        /// <param name="e">Event arguments.</param>
        private void _repPluginServices_PluginToggleServiceStateClick(object sender, EventArgs e)
        {
            // When event is sent, sender has to be a ImageButton
            ExImageButton btn = sender as ExImageButton;
            if (btn != null)
            {
                string args = btn.CommandArgument;
                int index = args.IndexOf(@":", StringComparison.InvariantCulture);
                // CommandArgument must look like "guid:COMMAND"; without a colon, IndexOf returns
                // -1 and Substring throws.
                Guid pluginGUID = new Guid(args.Substring(0, index));
                string command = args.Substring(index + 1);
                // Any command other than START or STOP just refreshes the list.
                if (command == @"START")
                {
                    // Control which service is to be started
					ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.StartPluginService(pluginGUID);
                }
                else if (command == @"STOP")
                {
                    // Control which service is to be stopped
                    ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.StopPluginService(pluginGUID);
                }
                // Cached installation details are cleared so the rebind shows the new service
                // state.
                EnterpriseCacheManager.ClearInstallationDetails();

                // Refresh grid
                DoDataBind = true;
            }
        }

        /// <summary>
        /// Called when a section is being actived.
        /// </summary>
        /// <param name="sender">Object that fired the event.</param>
        /// <param name="e">Event arguments.</param>
        private void _tabCtrl_Click(object sender, TabCtrl.TabCtrlEventArgs e)
        {
            // Show selected page
            ShowPage(Convert.ToInt32(e.TabID));
        }

        /// <summary>
        /// Show specific page.
        /// </summary>
        /// <param name="index">Index of pages tab controller.</param>
        private void ShowPage(int index)
        {
            _tabCtrl.SelectedIndex = index;
            // The All plugins tab shows both the services and the mail processors panels.
            _plcPluginServices.Visible = (index == TabIDServices || index == TabIDAllPlugins);
            _plcPluginMailProcessors.Visible = (index == TabIDMailProcessors || index == TabIDAllPlugins);
            _plcPluginMailFilters.Visible = (index == TabIDMailFilters);
            _plcPluginPolicyActions.Visible = (index == TabIDPolicyActions);
            _plcPluginHelp.Visible = (index == TabIDHelp);
            // Every tab change triggers a rebind in PreRender, so BindData sees the final panel
            // visibility.
            DoDataBind = true;
        }
        #endregion
        #region Data

        /// <summary>
        /// Binds data to controls.
        /// </summary>
        private void BindData()
        {
            // Determine which data to bind
            if (_plcPluginServices.Visible)
            {
                BindPluginServiceData();
            }
            if (_plcPluginMailProcessors.Visible)
            {
                BindPluginMailProcessorData();
            }
            if (_plcPluginMailFilters.Visible)
            {
                BindPluginMailFilterData();
            }
            if (_plcPluginPolicyActions.Visible)
            {
                BindPluginPolicyActionData();
            }
        }

        /// <summary>
        /// Bind appropriate data.
        /// </summary>
        private void BindPluginServiceData()
        {
            InstallationDetails installedDetails = EnterpriseCacheManager.GetInstallationDetails(true);
            
            // Prepare plugins
            SecurityTypeEnum tmpSecurityType = SecurityType;
            // Only services that have an admin type are listed, and only if every bit of the
            // current security type is in VisibleTo.
            _repPluginServices.DataSource = installedDetails.PluginServices.FindAll(delegate(InstallationDetails.PluginServiceInformation p) { return p.AdminTypeName != null && ((p.VisibleTo & tmpSecurityType) == tmpSecurityType); });

            _repPluginServices.DataBind();
        }

        /// <summary>
        /// Binds proper data.
        /// </summary>
        private void BindPluginMailProcessorData()
        {
        }

        /// <summary>
        /// Bind appropriate data.
        /// </summary>
        private void BindPluginMailFilterData()
        {
        }

        /// <summary>
        /// Bind appropriate data.
        /// </summary>
        private void BindPluginPolicyActionData()
        {
        }

        #endregion
        #region Rendering

        /// <summary>
        /// Handle updating UI object after events.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            // Binding happens here rather than inside the event handlers, so it runs once after
            // all postback events have been handled.
            if (DoDataBind)
            {
                BindData();
            }

            // Hide usergroup selector if solution administrator and only one usergroup
            _autocompleteUsergroupSelector.Visible = ((EnterpriseSecurityManager.IsSolutionAdministrator) && (EnterpriseCacheManager.GetUsergroups(true).Count != 2));

            // Update content title
            _ctrlContentTitle.Initialize(string.Format(@"{0} :: {1}", GetText(TextIDPageTitle), _tabCtrl.SelectedText), HelpID, LanguageID);

            // Update helptext
            if (_plcPluginHelp.Visible)
            {
                // Built only while the help panel is visible, because the help link URL depends on
                // the content title that was initialized just above.
                _lblHelpDescription.Text = GetText(TextIDHelpDescription);
            }

        }

        #endregion

        #endregion

    }
}
