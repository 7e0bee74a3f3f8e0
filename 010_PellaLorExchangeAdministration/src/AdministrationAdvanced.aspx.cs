/*
 * Drives a tabbed administration web page that shows and edits engine flags, the global default
 * language, the cache, installation details, cluster servers and default security groups. OnInit
 * attaches the button, tab and dialog handlers. The first GET builds both tab strips and the
 * button texts, while CreateChildControls fills the static headings on every request. Click
 * handlers either write settings back through the client administration interaction or set the
 * per-request DoDataBind flag. OnPreRender then binds only the panel that is visible when that
 * flag is set, builds the content title from the selected tab, and registers a block of localized
 * status texts for client-side script.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Text;
using System.ServiceProcess;

using PellaLor.Common;
using PellaLor.Common.License;
using PellaLor.Common.Net.Distributed.Messaging;
using PellaLor.Common.Web;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.Web.Controls.Administration.Client;
using PellaLor.Common.Web.Administration.Client;

using PellaLor.Exchange;
using PellaLor.Exchange.Data;
using PellaLor.Exchange.License;
using PellaLor.Exchange.Platform.Exchange.Server;
using PellaLor.Exchange.UserDirectory.ActiveDirectory;
using PellaLor.Exchange.Administration.Resources.Text;
using PellaLor.Common.Resources.Text;

using PellaLor.Enterprise;
using PellaLor.Enterprise.Data;
using PellaLor.Enterprise.Administration;
using PellaLor.Enterprise.Administration.Controls;
using PellaLor.Enterprise.UserDirectory.ActiveDirectory;

namespace PellaLor.Exchange.Administration
{
	/// <summary>
	/// Postback handlers run before OnPreRender in the ASP.NET page life cycle. A handler therefore
	/// only needs to set DoDataBind, and the binding step in OnPreRender sees the tab, placeholder
	/// and dialog state exactly as the handlers left it.
	/// </summary>
	public class AdministrationAdvanced : EnterpriseBasePage
	{
		#region Class Constants
		/// <summary>
		/// Static and readonly, so every instance of the page reports the same identifier through
		/// PageGUID.
		/// </summary>
		private static readonly Guid _pageGUID = new Guid("{A9E07649-3154-4cde-80FA-40C1848E3BAB}");
		#endregion

		#region Const

        /// <summary>
        /// Main tab indices. They must follow the order of the AddTab calls in SFPage_Load
        /// (Advanced, Installation, Cluster, Security, Data storage), because ShowPage compares the
        /// clicked tab ID with them and TabVisibleState addresses tabs by them.
        /// </summary>
        private const int TabIDAdvanced = 0;
        private const int TabIDInstallation = 1;
        private const int TabIDCluster = 2;
        private const int TabIDSecurity = 3;
        private const int TabIDDataStorage = 4;
		/// <summary>
		/// Indices for the separate plugin tab strip. They reuse the values 0 and 1 without
		/// clashing with the main tab indices, because they are only compared with _tabPlugins
		/// clicks inside ShowPluginTab.
		/// </summary>
		private const int TabIDPluginBasicInformation = 0;
		private const int TabIDPluginDeveloperInformation = 1;
		#endregion
				
		#region Member variables
		private Guid _currentUserGroupID;
		/// <summary>
		/// Starts false on each request, since ASP.NET creates a new page instance per request. Any
		/// handler or tab switch that sets it causes exactly one BindData call in OnPreRender.
		/// </summary>
		private bool _doDataBind = false;
		#endregion

		#region Controls
		/// <summary>
		/// ASP.NET fills these protected fields with the markup controls whose IDs match. Renaming
		/// a field therefore requires the same ID in the page markup.
		/// </summary>
		protected ContentContainer SFContainer;
		protected PellaLor.Common.Web.Controls.Content MasterContent;
		protected ContentTitleControl _ctrlContentTitle;
		protected TabCtrl _tabCtrl;
		/// <summary>
		/// Each _plc control is the panel for one main tab. ShowPage makes at most one of the five
		/// visible, and BindData chooses what to load by checking which one is visible.
		/// </summary>
		protected Control _plcAdvanced;
		protected Label _lblStaticPerformanceSubject;
		protected CheckBox _chkPerformanceCounters;
		protected CheckBox _chkKeepAlive;
		protected ExImageButton _btnSavePerformanceSettings;
		protected Label _lblStaticServiceInfoSubject;
		protected Literal _lblStaticServiceInfo;
		protected Literal _lblServiceStatus;
		protected ExImageButton _btnServiceRestart;
		protected ExImageButton _btnClusterRestart;
		protected Literal _lblStaticRestartManually;
		protected Label _lblStaticCacheSubject;
		protected Literal _lblStaticCacheInfo;
		protected ExImageButton _btnClearCache;
		protected Label _lblStaticDefaultLanguageSubject;
		protected Literal _lblStaticUserGroupDefaultLanguageInfo;
		protected LanguageSelector _ctrlLanguageSelector;
		protected ExImageButton _btnSaveUserGroupDefaultLanguage;
		protected Control _plcInstallation;
		protected Label _lblProductRegistration;
		/// <summary>
		/// LiteralControl renders its Text as is. For that reason BindInstallationData HTML-encodes
		/// the user group company values before placing them in these controls.
		/// </summary>
		protected LiteralControl _lblCompanyHeader;
		protected LiteralControl _lblCompany;
		protected LiteralControl _lblCompanyContactHeader;
		protected LiteralControl _lblCompanyContact;
		protected LiteralControl _lblCompanyEmailHeader;
		protected LiteralControl _lblCompanyEmail;
		protected LiteralControl _lblInstallationIDHeader;
		protected LiteralControl _lblInstallationID;
		protected LiteralControl _lblToolkitUserIDHeader;
		protected LiteralControl _lblToolkitUserID;
		protected PellaLor.Enterprise.Administration.Controls.ModalDialog.ModalDialogEditRegistrationsDetails _dlgModalDialogEditRegistrationsDetails;
		protected ExImageButton _btnEditProductRegistration;
		protected Label _lblInstallationPlatform;
		protected LiteralControl _lblPlatformNameHeader;
		protected LiteralControl _lblPlatformName;
		protected LiteralControl _lblPlatformTypeHeader;
		protected LiteralControl _lblPlatformType;
		protected LiteralControl _lblExchangeVersionHeader;
		protected LiteralControl _lblExchangeVersion;
		protected LiteralControl _lblExchangeNameHeader;
		protected LiteralControl _lblExchangeName;
		protected LiteralControl _lblExchangeIsIntegratedHeader;
		protected LiteralControl _lblExchangeIsIntegrated;
		protected Label _lblVersionInfoDetails;
		protected LiteralControl _lblEngineVersionHeader;
		protected LiteralControl _lblEngineVersion;
		protected LiteralControl _lblCoreVersionHeader;
		protected LiteralControl _lblCoreVersion;
		protected LiteralControl _lblAntivirusEngineVersionHeader;
		protected LiteralControl _lblAntivirusEngineVersion;
		protected LiteralControl _lblAntivirusDefinitionVersionHeader;
		protected LiteralControl _lblAntivirusDefinitionVersion;
		protected LiteralControl _lblAntivirusDefinitionDateHeader;
		protected LiteralControl _lblAntivirusDefinitionDate;
		protected Label _lblPlugins;
		protected TabCtrl _tabPlugins;
		/// <summary>
		/// These placeholders receive raw HTML table fragments built in BindInstallationData.
		/// ShowPluginTab shows one of them, depending on the selected plugin tab.
		/// </summary>
		protected Control _plcPluginInfo;
		protected Control _plcPluginExtendedInfo;
		protected Control _plcCluster;
		protected Label _lblStaticClusterSubject;
		protected Literal _lblStaticClusterSubjectInfo;
		protected Label _lblStaticClusterInstancesSubject;
		/// <summary>
		/// Repeater filled in BindClusterData from the rows of the cached cluster configuration.
		/// </summary>
		protected PellaLor.Enterprise.Administration.Controls.Data.RepeaterGridInstances _repGridInstances;
		protected PellaLor.Enterprise.Administration.Controls.ModalDialog.ModalDialogAddClusterServer _dlgAddClusterServer;
		protected ExImageButton _btnAddClusterServer;
		protected ExImageButton _btnClusterRestartBtnTwo;
		protected Control _plcSecurity;
		protected Label _lblSecurityGroupsSolutionAdministrationHeader;
		protected LiteralControl _lblSecurityGroupsSolutionAdministrationDescription;
		/// <summary>
		/// Each dual list box holds directory groups as items whose Value is the group's ObjectGuid
		/// string. The second list box holds the groups chosen as defaults for that administration
		/// level.
		/// </summary>
		protected DualListbox _lstSecurityGroupsSolutionAdministration;
		protected Label _lblSecurityGroupsUsergroupAdministrationHeader;
		protected DualListbox _lstSecurityGroupsUsergroupAdministration;
		protected ExImageButton _btnSaveSecurityGroups;
		protected Control _plcDataStorage;
		#endregion
		
		#region Properties
		/// <summary>
		/// Wraps _doDataBind. Only OnPreRender reads it, so setting it during event handling defers
		/// binding until after all handlers have run.
		/// </summary>
		private bool DoDataBind
		{
			get { return _doDataBind; }
			set { _doDataBind = value; }
		}
		#endregion

        #region Protected members

        #region BaseControl Members
        /// <summary>
        /// Zero is passed as the help identifier to the content title initialization in
        /// OnPreRender.
        /// </summary>
        protected override int HelpID
        {
            get
            {
                return 0;
            }
        }

        public override Guid PageGUID 
        {
            get 
            {
                return _pageGUID;
            }
        }

        /// <summary>
        /// Returns information about this spcific page.
        /// </summary>
        /// <param name="pageTitle">Returns the page title in this parameter</param>
        /// <param name="pageDescription">Returnas the page description in this paramter</param>
        public override void GetPageInformation(int languageID, out string pageTitle, out string pageDescription)
        {
            // Both texts come from the same localized text section. They are looked up by the
            // language passed in by the caller, not by this page's LanguageID.
            pageTitle = ExchangeAdministrationAdvancedTextSection.GetText(languageID, ExchangeAdministrationAdvancedTextSection.TextIDPageTitle);
            pageDescription = ExchangeAdministrationAdvancedTextSection.GetText(languageID, ExchangeAdministrationAdvancedTextSection.TextIDPageDescription);
        }

        /// <summary>
        /// Defines which page security level we use.
        /// This maybe changed without further warning by the framework.
        /// </summary>
        protected override PageAccessListEnum PageAccessList
        {
            get
            {
                // Reports the solution administration access level to the base page instead of a
                // user group level.
                return PageAccessListEnum.SolutionAdministration;
            }
        }
        #endregion

        /// <summary>
        /// Runs the setup only when the request is not a postback. On postbacks the tabs, button
        /// texts and visibility set here are not assigned again, so they depend on the controls
        /// keeping them across postbacks.
        /// </summary>
        protected override void SFPage_Load(object sender, System.EventArgs e)
		{
            if (!this.Page.IsPostBack)
            {
                #region Page Setup
                this._currentUserGroupID = EnterpriseSecurityManager.GetUserGroupID();
                
                // register tabs
                this._tabCtrl.AddTab(ExchangeAdministrationAdvancedTextSection.GetText(base.LanguageID, TabIDAdvanced));
                this._tabCtrl.AddTab(ExchangeAdministrationAdvancedTextSection.GetText(base.LanguageID, ExchangeAdministrationAdvancedTextSection.TextIDInstallation));
                this._tabCtrl.AddTab(ExchangeAdministrationAdvancedTextSection.GetText(base.LanguageID, ExchangeAdministrationAdvancedTextSection.TextIDCluster));
                this._tabCtrl.AddTab(ExchangeAdministrationAdvancedTextSection.GetText(base.LanguageID, ExchangeAdministrationAdvancedTextSection.TextIDSecurity));
                this._tabCtrl.AddTab(ExchangeAdministrationAdvancedTextSection.GetText(base.LanguageID, ExchangeAdministrationAdvancedTextSection.TextIDDataStorage));

                // hide cluster control (no read-only rights)
                this._tabCtrl.TabVisibleState(TabIDCluster, false);

                // Tabs are addressed by the same index constants whether they are visible or
                // hidden. Here the Security tab is shown and the Data storage tab is hidden.
                this._tabCtrl.TabVisibleState(TabIDSecurity, true);
                this._tabCtrl.TabVisibleState(TabIDDataStorage, false);

                // register plugin information tabs
                this._tabPlugins.AddTab(ExchangeAdministrationAdvancedTextSection.GetText(base.LanguageID, ExchangeAdministrationAdvancedTextSection.TextIDBasicInformation));
                this._tabPlugins.AddTab(ExchangeAdministrationAdvancedTextSection.GetText(base.LanguageID, ExchangeAdministrationAdvancedTextSection.TextIDDeveloperInformation));

                // setup texts
                this._chkPerformanceCounters.Text = ExchangeAdministrationAdvancedTextSection.GetText(base.LanguageID, ExchangeAdministrationAdvancedTextSection.TextIDPublishPerformanceCounters);
                this._chkKeepAlive.Text = ExchangeAdministrationAdvancedTextSection.GetText(base.LanguageID, ExchangeAdministrationAdvancedTextSection.TextIDKeepAdministrationModuleAlive);
                this._btnSavePerformanceSettings.Text = ExchangeAdministrationAdvancedTextSection.GetText(base.LanguageID, ExchangeAdministrationAdvancedTextSection.TextIDSavePerformanceSettings);
                this._btnSaveUserGroupDefaultLanguage.Text = ExchangeAdministrationAdvancedTextSection.GetText(base.LanguageID, ExchangeAdministrationAdvancedTextSection.TextIDSaveDefaultLanguage);
                this._btnServiceRestart.Text = ExchangeAdministrationAdvancedTextSection.GetText(base.LanguageID, ExchangeAdministrationAdvancedTextSection.TextIDRestartPellaLorService);
                this._btnClearCache.Text = ExchangeAdministrationAdvancedTextSection.GetText(base.LanguageID, ExchangeAdministrationAdvancedTextSection.TextIDClearCache);
                this._btnEditProductRegistration.Text = ExchangeAdministrationAdvancedTextSection.GetText(base.LanguageID, ExchangeAdministrationAdvancedTextSection.TextIDEditRegistrationDetails);

                // Chained assignment: Enabled is set to false first and Visible takes the same
                // value. Both cluster buttons on the Cluster panel start hidden and inactive.
                this._btnAddClusterServer.Visible   = this._btnAddClusterServer.Enabled   = false;
                this._btnClusterRestartBtnTwo.Visible = this._btnClusterRestartBtnTwo.Enabled = false;
                this._btnAddClusterServer.Text = ExchangeAdministrationAdvancedTextSection.GetText(base.LanguageID, ExchangeAdministrationAdvancedTextSection.TextIDAddServerToCluster);
                this._btnClusterRestart.Text = ExchangeAdministrationAdvancedTextSection.GetText(base.LanguageID, ExchangeAdministrationAdvancedTextSection.TextIDRestartAllClusterServers);
				// The main cluster restart button is also hidden and disabled, although its Click
				// handler is still attached in InitializeComponent.
				this._btnClusterRestart.Visible   = false;
                this._btnClusterRestart.Enabled   = false;
                // Must come after the assignment of _btnClusterRestart.Text, because the second
                // cluster button copies that text.
                this._btnClusterRestartBtnTwo.Text = _btnClusterRestart.Text;

                // Both calls set DoDataBind, so the first request binds the Advanced panel in
                // OnPreRender, with Basic information preselected on the plugin tab strip.
                this.ShowPage(TabIDAdvanced);
                this.ShowPluginTab(TabIDPluginBasicInformation);

                #endregion               
            }
		}
        #endregion
				
		#region Component Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			// Handlers are attached during Init, early enough for postback events raised later in
			// the life cycle to reach them.
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
            this._tabCtrl.Click                         += this._tabCtrl_Click;
            
            this._btnSavePerformanceSettings.Click      += this.btnSavePerformanceSettings_Click;
            this._btnSaveUserGroupDefaultLanguage.Click += this.btnSaveUserGroupDefaultLanguage_Click;
            this._btnServiceRestart.Click               += this.btnServiceRestart_Click;
            this._btnClusterRestart.Click               += this.btnClusterRestart_Click;
            this._btnClusterRestartBtnTwo.Click         += this.btnClusterRestart_Click;
            this._btnClearCache.Click                   += btnClearCache_Click;
            
            this._btnAddClusterServer.Click                         += this._btnAddClusterServer_Click;
            this._dlgAddClusterServer.OnModalDialogClose            += this.dlgAddClusterServer_OnModalDialogClose;

            this._btnEditProductRegistration.Click += this._btnEditProductRegistration_Click;
            this._dlgModalDialogEditRegistrationsDetails.OnModalDialogClose += this._dlgModalDialogEditRegistrationsDetails_OnModalDialogClose;
            this._btnSaveSecurityGroups.Click += this._btnSaveSecurityGroups_Click;
            this._tabPlugins.Click += this._tabPlugins_Click;
		}
		#endregion

        #region Protected Methods

        /// <summary>
        /// Sets the static headings, captions and list box configuration on every request,
        /// including postbacks, unlike the texts assigned in SFPage_Load. base.CreateChildControls
        /// runs last, after these texts are in place.
        /// </summary>
        protected override void CreateChildControls()
        {
            this._lblStaticServiceInfoSubject.Text = ExchangeAdministrationAdvancedTextSection.GetText(base.LanguageID, ExchangeAdministrationAdvancedTextSection.TextIDServiceHeading);
            this._lblStaticServiceInfo.Text = ExchangeAdministrationAdvancedTextSection.GetText(base.LanguageID, ExchangeAdministrationAdvancedTextSection.TextIDServiceStatus) + ":";
            this._lblStaticRestartManually.Text = ExchangeAdministrationAdvancedTextSection.GetText(base.LanguageID, ExchangeAdministrationAdvancedTextSection.TextIDRestartServiceManuallyDescription);

            // performance
            this._lblStaticPerformanceSubject.Text = ExchangeAdministrationAdvancedTextSection.GetText(base.LanguageID, ExchangeAdministrationAdvancedTextSection.TextIDPerformanceSettings);

            // user group default language
            this._lblStaticDefaultLanguageSubject.Text = ExchangeAdministrationAdvancedTextSection.GetText(base.LanguageID, ExchangeAdministrationAdvancedTextSection.TextIDDefaultLanguage);
            this._lblStaticUserGroupDefaultLanguageInfo.Text = ExchangeAdministrationAdvancedTextSection.GetText(base.LanguageID, ExchangeAdministrationAdvancedTextSection.TextIDDefaultLanguageDescription);

            // msg store
            this._lblStaticCacheSubject.Text = ExchangeAdministrationAdvancedTextSection.GetText(base.LanguageID, ExchangeAdministrationAdvancedTextSection.TextIDCacheSettings);
            this._lblStaticCacheInfo.Text = ExchangeAdministrationAdvancedTextSection.GetText(base.LanguageID, ExchangeAdministrationAdvancedTextSection.TextIDCacheSettingsDescription);

            // cluster configuration
            this._lblStaticClusterSubject.Text = ExchangeAdministrationAdvancedTextSection.GetText(base.LanguageID, ExchangeAdministrationAdvancedTextSection.TextIDClusterConfiguration);
            this._lblStaticClusterSubjectInfo.Text = ExchangeAdministrationAdvancedTextSection.GetText(base.LanguageID, ExchangeAdministrationAdvancedTextSection.TextIDClusterDescription);
            this._lblStaticClusterInstancesSubject.Text = ExchangeAdministrationAdvancedTextSection.GetText(base.LanguageID, ExchangeAdministrationAdvancedTextSection.TextIDClusterServers);

            // installation
            this._lblProductRegistration.Text = ExchangeAdministrationAdvancedTextSection.GetText(base.LanguageID, ExchangeAdministrationAdvancedTextSection.TextIDProductRegistration);
            this._lblCompanyHeader.Text = ExchangeAdministrationAdvancedTextSection.GetText(base.LanguageID, ExchangeAdministrationAdvancedTextSection.TextIDCompanyHeader) + ":";
            this._lblCompanyContactHeader.Text = ExchangeAdministrationAdvancedTextSection.GetText(base.LanguageID, ExchangeAdministrationAdvancedTextSection.TextIDCompanyContact) + ":";
            this._lblCompanyEmailHeader.Text = ExchangeAdministrationAdvancedTextSection.GetText(base.LanguageID, ExchangeAdministrationAdvancedTextSection.TextIDCompanyEmail) + ":";
            this._lblInstallationIDHeader.Text = ExchangeAdministrationAdvancedTextSection.GetText(base.LanguageID, ExchangeAdministrationAdvancedTextSection.TextIDInstallationID) + ":";
            // Takes a numbered common phrase instead of a page text section entry; the security
            // save button text at the end does the same.
            this._lblToolkitUserIDHeader.Text = CommonPhrases.GetText(base.LanguageID, 196) + ":";

            this._lblInstallationPlatform.Text = ExchangeAdministrationAdvancedTextSection.GetText(base.LanguageID, ExchangeAdministrationAdvancedTextSection.TextIDInstallationPlatform);
            this._lblPlatformNameHeader.Text = ExchangeAdministrationAdvancedTextSection.GetText(base.LanguageID, ExchangeAdministrationAdvancedTextSection.TextIDPlatformName) + ":";
            this._lblPlatformTypeHeader.Text = ExchangeAdministrationAdvancedTextSection.GetText(base.LanguageID, ExchangeAdministrationAdvancedTextSection.TextIDPlatformType) + ":";

            this._lblVersionInfoDetails.Text = ExchangeAdministrationAdvancedTextSection.GetText(base.LanguageID, ExchangeAdministrationAdvancedTextSection.TextIDVersionInfo);
            this._lblPlugins.Text = ExchangeAdministrationAdvancedTextSection.GetText(base.LanguageID, ExchangeAdministrationAdvancedTextSection.TextIDPlugins);
            this._lblEngineVersionHeader.Text = ExchangeAdministrationAdvancedTextSection.GetText(base.LanguageID, ExchangeAdministrationAdvancedTextSection.TextIDProductEngineVersion) + ":";
            this._lblCoreVersionHeader.Text = ExchangeAdministrationAdvancedTextSection.GetText(base.LanguageID, ExchangeAdministrationAdvancedTextSection.TextIDProductCoreVersion) + ":";
            this._lblAntivirusEngineVersionHeader.Text = ExchangeAdministrationAdvancedTextSection.GetText(base.LanguageID, ExchangeAdministrationAdvancedTextSection.TextIDAntivirusEngineVersion) + ":";
            this._lblAntivirusDefinitionVersionHeader.Text = ExchangeAdministrationAdvancedTextSection.GetText(base.LanguageID, ExchangeAdministrationAdvancedTextSection.TextIDAntivirusDefinitionVersion) + ":";
            this._lblAntivirusDefinitionDateHeader.Text = ExchangeAdministrationAdvancedTextSection.GetText(base.LanguageID, ExchangeAdministrationAdvancedTextSection.TextIDAntivirusDefinitionDate) + ":";
            this._lblExchangeVersionHeader.Text = ExchangeAdministrationAdvancedTextSection.GetText(base.LanguageID, ExchangeAdministrationAdvancedTextSection.TextIDExchangeServerVersion) + ":";
            this._lblExchangeNameHeader.Text = ExchangeAdministrationAdvancedTextSection.GetText(base.LanguageID, ExchangeAdministrationAdvancedTextSection.TextIDExchangeServerName) + ":";
            this._lblExchangeIsIntegratedHeader.Text = ExchangeAdministrationAdvancedTextSection.GetText(base.LanguageID, ExchangeAdministrationAdvancedTextSection.TextIDExchangeServerIntegrationStatus) + ":";

            this._lblSecurityGroupsSolutionAdministrationHeader.Text = ExchangeAdministrationAdvancedTextSection.GetText(base.LanguageID, ExchangeAdministrationAdvancedTextSection.TextIDSecurityHeader);
            this._lblSecurityGroupsSolutionAdministrationDescription.Text = ExchangeAdministrationAdvancedTextSection.GetText(base.LanguageID, ExchangeAdministrationAdvancedTextSection.TextIDSecurityDescription);
            this._lstSecurityGroupsSolutionAdministration.AddListBoxHeader = ExchangeAdministrationAdvancedTextSection.GetText(base.LanguageID, ExchangeAdministrationAdvancedTextSection.TextIDActiveDirectoryUserGroups);
            this._lstSecurityGroupsSolutionAdministration.RemoveListBoxHeader = ExchangeAdministrationAdvancedTextSection.GetText(base.LanguageID, ExchangeAdministrationAdvancedTextSection.TextIDGroupMembershipsThatDefaultsToSolutionAdministrationSecurity);
            // Both dual list boxes get the same arrow captions and multiple selection, so several
            // groups can be moved with one click.
            this._lstSecurityGroupsSolutionAdministration.RemoveButtonText = @" >> ";
            this._lstSecurityGroupsSolutionAdministration.AddButtonText = @" << ";
            this._lstSecurityGroupsSolutionAdministration.SelectionMode = ListSelectionMode.Multiple;            
            this._lstSecurityGroupsUsergroupAdministration.AddListBoxHeader = ExchangeAdministrationAdvancedTextSection.GetText(base.LanguageID, ExchangeAdministrationAdvancedTextSection.TextIDActiveDirectoryUserGroups);
            this._lstSecurityGroupsUsergroupAdministration.RemoveListBoxHeader = ExchangeAdministrationAdvancedTextSection.GetText(base.LanguageID, ExchangeAdministrationAdvancedTextSection.TextIDGroupMembershipsThatDefaultsToUsergroupAdministrationSecurity);            
            this._lstSecurityGroupsUsergroupAdministration.RemoveButtonText = @" >> ";
            this._lstSecurityGroupsUsergroupAdministration.AddButtonText = @" << ";
            this._lstSecurityGroupsUsergroupAdministration.SelectionMode = ListSelectionMode.Multiple;            
            this._btnSaveSecurityGroups.Text = CommonPhrases.GetText(base.LanguageID, 0);

            base.CreateChildControls();
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// Opens the registration dialog only when the sender is an ExImageButton. A rebind is
        /// requested in every case, so the visible panel is refreshed in OnPreRender.
        /// </summary>
        private void _btnEditProductRegistration_Click(object sender, EventArgs e)
        {
            ExImageButton button = sender as ExImageButton;
            if (button != null)
            {
                this._dlgModalDialogEditRegistrationsDetails.LanguageID = base.LanguageID;
                this._dlgModalDialogEditRegistrationsDetails.SecurityType = base.SecurityType;
                this._dlgModalDialogEditRegistrationsDetails.InitializeDialog = true;
                this._dlgModalDialogEditRegistrationsDetails.Visible = true;
            }

            this.DoDataBind = true;
        }

        /// <summary>
        /// Closing the registration dialog only flags a rebind. The edited registration data is
        /// then read again when the visible panel binds.
        /// </summary>
        private void _dlgModalDialogEditRegistrationsDetails_OnModalDialogClose(object sender, ModalDialogResultEventArgs e)
        {
            this.DoDataBind = true;
        }

        /// <summary>
        /// Same as the registration dialog: the cluster list is reloaded through BindData only when
        /// the Cluster panel is the visible one.
        /// </summary>
        private void dlgAddClusterServer_OnModalDialogClose(object sender, ModalDialogResultEventArgs e)
        {
            this.DoDataBind = true;
        }

        /// <summary>
        /// Unlike the registration button, this handler does not set DoDataBind. The cluster list
        /// is rebound when the dialog closes.
        /// </summary>
        private void _btnAddClusterServer_Click(object sender, EventArgs e)
        {
            ExImageButton button = sender as ExImageButton;
            if (button != null)
            {
                this._dlgAddClusterServer.LanguageID = base.LanguageID;
                this._dlgAddClusterServer.SecurityType = base.SecurityType;
                this._dlgAddClusterServer.InitializeDialog = true;
                this._dlgAddClusterServer.Visible = true;
            }
        }

        /// <summary>
        /// Called when the user has evicted a instance from the cluster.
        /// This function triggers a data rebind.
        /// </summary>
        /// <param name="sender">Caller</param>
        /// <param name="e">Event arguments</param>
        private void repClusterInstances_EvictClusterInstanceClick(object sender, EventArgs e)
        {
            // Only a sender of type ExImageButton sets the rebind flag; any other sender leaves it
            // unchanged.
            if (sender is ExImageButton)
            {
                this.DoDataBind = true;
            }
        }

        /// <summary>
        /// Static because it uses no page state. It clears the enterprise cache without requesting
        /// a rebind, so the current panel is not reloaded by this click.
        /// </summary>
        private static void btnClearCache_Click(object sender, EventArgs e)
        {
            EnterpriseCacheManager.ClearCache();
        }

        /// <summary>
        /// Performs no server-side restart. It registers a startup script that calls a client-side
        /// restart function once the document is ready. btnClusterRestart_Click uses the same key,
        /// so within one request only the first of the two registrations is added.
        /// </summary>
        private void btnServiceRestart_Click(System.Object sender, System.EventArgs e)
        {
            if (!ASPNetHelper.IsClientScriptBlockRegistered(this.Page, "JSRestartService"))
            {
                ASPNetHelper.RegisterStartupScript(this.Page, "JSRestartService", @"<script type=""text/javascript"">
<!--
jQuery(document).ready(function(){PellaLor.SMTP.JavaScript.RestartService();});
// -->
</script>");
            }
        }

        /// <summary>
        /// Same pattern as btnServiceRestart_Click, but the script calls the client-side cluster
        /// restart function. Both cluster restart buttons share this handler.
        /// </summary>
        private void btnClusterRestart_Click(System.Object sender, System.EventArgs e)
        {
            if (!ASPNetHelper.IsClientScriptBlockRegistered(this.Page, "JSRestartService"))
            {
                ASPNetHelper.RegisterStartupScript(this.Page, "JSRestartService", @"<script type=""text/javascript"">
<!--
jQuery(document).ready(function(){PellaLor.SMTP.JavaScript.RestartCluster();});
// -->
</script>");
            }
        }

        /// <summary>
        /// Reads the global user group, replaces only its DefaultLanguageID with the selector's
        /// value, and sends the whole group through UpdateUsergroup. The cached user groups are
        /// cleared afterwards. If UpdateUsergroup throws, the clear is skipped and the exception
        /// propagates.
        /// </summary>
        private void btnSaveUserGroupDefaultLanguage_Click(System.Object sender, System.EventArgs e)
		{
            // The sender check makes the handler do nothing for any control other than the
            // save-language button.
            if (sender == _btnSaveUserGroupDefaultLanguage) 
			{
                PellaLor.Common.UserDirectory.IUsergroupList usergroups = EnterpriseCacheManager.GetUsergroups(true);
                PellaLor.Common.UserDirectory.IUsergroup usergroup      = usergroups.GetUsergroup(PellaLor.Common.Plugin.v1.UserDirectory.PluginUsergroupConstants.GLOBAL_USERGROUPID);
                usergroup.DefaultLanguageID = this._ctrlLanguageSelector.LanguageID;
                ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.UpdateUsergroup(usergroup);
                EnterpriseCacheManager.ClearUsergroups();
			}
		}				

		/// <summary>
		/// Read-modify-write: the current engine settings are fetched, only the keep-alive and
		/// performance-counter flags are replaced from the check boxes, and the whole object is
		/// written back. All other engine settings keep the values just read.
		/// </summary>
		private void btnSavePerformanceSettings_Click(System.Object sender, System.EventArgs e)
		{
			if (sender == this._btnSavePerformanceSettings) 
			{
                ExchangeEngineSettings settings     = ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.GetEngineSettings() as ExchangeEngineSettings;
                settings.AdminKeepAlive             = this._chkKeepAlive.Checked;
				settings.EnablePerformanceCounters  = this._chkPerformanceCounters.Checked;
				ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.SetEngineSettings(settings);
			}
		}

		private void _tabPlugins_Click(object sender, TabCtrl.TabCtrlEventArgs e)
		{
			// TabID goes through Convert.ToInt32, so it must be numeric. The resulting index is
			// matched against the plugin tab constants.
			this.ShowPluginTab(Convert.ToInt32(e.TabID));
		}

        /// <summary>
        /// Saves nothing unless at least one dual list box reports a change. When it saves, both
        /// default lists are rebuilt from the second list box of each control, so the stored
        /// defaults become exactly the groups shown there. The other user directory settings are
        /// written back as they were read.
        /// </summary>
        private void _btnSaveSecurityGroups_Click(object sender, EventArgs e)
        {
            if (this._lstSecurityGroupsSolutionAdministration.Updated || this._lstSecurityGroupsUsergroupAdministration.Updated)
            {
                ExchangeActiveDirectoryUserDirectorySettings settings = ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.GetUserDirectorySettings() as ExchangeActiveDirectoryUserDirectorySettings;

                List<EnterpriseActiveDirectoryGroup> solutionGroups = new List<EnterpriseActiveDirectoryGroup>();
                foreach(ListItem item in this._lstSecurityGroupsSolutionAdministration.ListBoxTwoItems)
                {
                    // BindSecurityData wrote the item values as ObjectGuid.ToString(), so new Guid
                    // parses them back to the same identifier. A value in any other form would
                    // throw FormatException.
                    solutionGroups.Add(new EnterpriseActiveDirectoryGroup(item.Text, new Guid(item.Value)));
                }
                settings.DefaultSolutionAdminGroups = solutionGroups;

                List<EnterpriseActiveDirectoryGroup> usergroupGroups = new List<EnterpriseActiveDirectoryGroup>();
                foreach (ListItem item in this._lstSecurityGroupsUsergroupAdministration.ListBoxTwoItems)
                {
                    usergroupGroups.Add(new EnterpriseActiveDirectoryGroup(item.Text, new Guid(item.Value)));
                }
                settings.DefaultUsergroupAdminGroups = usergroupGroups;
                ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.SetUserDirectorySettings(settings);
            }
        }
		#endregion

        #region Private Methods

        /// <summary>
        /// Selects the plugin tab and shows the matching placeholder; an index other than 0 or 1
        /// hides both. Also requests a rebind, which rebuilds the plugin tables when the
        /// Installation panel is the visible one.
        /// </summary>
        private void ShowPluginTab(int index)
        {
            this._tabPlugins.SelectedIndex = index;
            this._plcPluginInfo.Visible = index == TabIDPluginBasicInformation;
            this._plcPluginExtendedInfo.Visible = index == TabIDPluginDeveloperInformation;
            this.DoDataBind = true;
        }

        private void _tabCtrl_Click(object sender, TabCtrl.TabCtrlEventArgs e)
        {
            // Example: a click on the second main tab gives TabID 1. ShowPage then shows only
            // _plcInstallation, and OnPreRender binds the installation data.
            this.ShowPage(Convert.ToInt32(e.TabID));
        }

        /// <summary>
        /// For an index from 0 to 4 exactly one placeholder becomes visible. Any other value hides
        /// all five, and BindData then loads nothing.
        /// </summary>
        private void ShowPage(int index)
        {
            this._plcAdvanced.Visible = (index == TabIDAdvanced);
            this._plcInstallation.Visible = (index == TabIDInstallation);
            this._plcSecurity.Visible = (index == TabIDSecurity);
            this._plcCluster.Visible = (index == TabIDCluster);
            this._plcDataStorage.Visible = (index == TabIDDataStorage);

            this.DoDataBind = true;
        }

        /// <summary>
        /// Binds the data to the extenedet user interface on demand (if something was updated).
        /// </summary>
        private void BindData()
        {
            // The checks run in the order Advanced, Installation, Cluster, Security, so only the
            // first visible panel is bound, and Data storage has no binder. Any exception from a
            // binder is passed to AppendErrorMessage instead of failing the page.
            try
            { 
                if (this._plcAdvanced.Visible)
                {
                    BindAdvancedData();
                }
                else if (this._plcInstallation.Visible)
                {
                    BindInstallationData();
                }
                else if (this._plcCluster.Visible)
                {
                    BindClusterData();
                }
                else if (this._plcSecurity.Visible)
                {
                    BindSecurityData();
                }
            }
            catch (Exception ex)
            {
                base.AppendErrorMessage(ex);
            }
        }

        /// <summary>
        /// Clears all four list boxes, then walks the directory groups. Each group goes into a
        /// control's second list box when its ObjectGuid is in that control's default list, and
        /// into the first list box otherwise. Example: groups A, B, C with solution defaults {B}
        /// and user group defaults {A, C} give the solution control A, C | B and the user group
        /// control B | A, C. The same ListItem instance is added to both controls.
        /// </summary>
        private void BindSecurityData()
        {
            ExchangeActiveDirectoryUserDirectorySettings settings = ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.GetUserDirectorySettings() as ExchangeActiveDirectoryUserDirectorySettings;

            this._lstSecurityGroupsSolutionAdministration.ListBoxOneItems.Clear();
            this._lstSecurityGroupsSolutionAdministration.ListBoxTwoItems.Clear();

            this._lstSecurityGroupsUsergroupAdministration.ListBoxOneItems.Clear();
            this._lstSecurityGroupsUsergroupAdministration.ListBoxTwoItems.Clear();
            foreach (EnterpriseActiveDirectoryGroup group in settings.ActiveDirectoryGroups)
            {
                ListItem item = new ListItem(group.Name, group.ObjectGuid.ToString());
                // Matching uses List.Exists on ObjectGuid equality, so a default entry is
                // recognized even if its stored name differs from the current group name.
                if (settings.DefaultSolutionAdminGroups.Exists(current => current.ObjectGuid.Equals(group.ObjectGuid))) this._lstSecurityGroupsSolutionAdministration.ListBoxTwoItems.Add(item);
                else this._lstSecurityGroupsSolutionAdministration.ListBoxOneItems.Add(item);

                if (settings.DefaultUsergroupAdminGroups.Exists(current => current.ObjectGuid.Equals(group.ObjectGuid))) this._lstSecurityGroupsUsergroupAdministration.ListBoxTwoItems.Add(item);
                else this._lstSecurityGroupsUsergroupAdministration.ListBoxOneItems.Add(item);
            }
        }

		/// <summary>
		/// Loads the default language of the global user group, the two engine flags, and a
		/// localized status text for the solution's Windows service.
		/// </summary>
		private void BindAdvancedData()
		{
            // language right to the label
            this._ctrlLanguageSelector.LanguageID = EnterpriseCacheManager.GetUsergroups(true).GetUsergroup(PellaLor.Common.Plugin.v1.UserDirectory.PluginUsergroupConstants.GLOBAL_USERGROUPID).DefaultLanguageID;

            // engine information
            ExchangeEngineSettings settings         = ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.GetEngineSettings() as ExchangeEngineSettings;
            // The check boxes show the stored engine flags, which btnSavePerformanceSettings later
            // writes back.
            this._chkKeepAlive.Checked              = settings.AdminKeepAlive;
			this._chkPerformanceCounters.Checked    = settings.EnablePerformanceCounters;
										
			// This fallback phrase is kept only if an exception occurs. The switch covers all
			// seven ServiceControllerStatus values, so any status that is actually read replaces
			// it. For example, Running selects phrase 18.
			int phraseID = 23;
			try
			{
				// The using block disposes the ServiceController. Reading Status for a service
				// that does not exist throws InvalidOperationException, which the empty catch
				// absorbs, leaving the fallback phrase.
				using (ServiceController service = new ServiceController(WhitelabelConfiguration.SolutionServiceName))
				{
					switch ( service.Status )
					{
                        case System.ServiceProcess.ServiceControllerStatus.ContinuePending: phraseID = 63; break;
						case System.ServiceProcess.ServiceControllerStatus.Paused: phraseID = 64; break;
						case System.ServiceProcess.ServiceControllerStatus.PausePending: phraseID = 65; break;
						case System.ServiceProcess.ServiceControllerStatus.Running: phraseID = 18; break;
						case System.ServiceProcess.ServiceControllerStatus.StartPending: phraseID = 66; break;
						case System.ServiceProcess.ServiceControllerStatus.Stopped: phraseID = 19; break;
						case System.ServiceProcess.ServiceControllerStatus.StopPending: phraseID = 67; break;
					}
				}
			}
			catch {}
			this._lblServiceStatus.Text = CommonPhrases.GetText(base.LanguageID, phraseID);
		}

		
		/// <summary>
		/// Fills the Installation panel from the cached global user group, installation details and
		/// license data. It then appends HTML rows describing installed filters, plugin services
		/// and policy actions to both plugin placeholders.
		/// </summary>
		private void BindInstallationData()
		{
            PellaLor.Common.UserDirectory.IUsergroup usergroup      = EnterpriseCacheManager.GetUsergroups(true).GetUsergroup(PellaLor.Common.Plugin.v1.UserDirectory.PluginUsergroupConstants.GLOBAL_USERGROUPID);
            // Company values are HTML-encoded because the target LiteralControls render their text
            // as is.
            this._lblCompany.Text           = Functions.HtmlEncode(usergroup.CompanyName);
            this._lblCompanyContact.Text    = Functions.HtmlEncode(usergroup.CompanyContactFullName);
            this._lblCompanyEmail.Text      = Functions.HtmlEncode(usergroup.CompanyContactEmail);

            // get installation details
            InstallationDetailsEx details = EnterpriseCacheManager.GetInstallationDetails(true) as InstallationDetailsEx;

            // licensing
            this._lblInstallationID.Text        = details.InstallationID;
            this._lblToolkitUserID.Text         = details.ToolkitUserID;

            // System
            this._lblEngineVersion.Text         = details.ProductVersion;
            this._lblCoreVersion.Text           = details.CoreVersion;

            // VIRUSfighter
            if (details.VIRUSfighterAvailable)
            {
                // When the antivirus component is available, its version fields are filled. The
                // definition version and date rows are then shown only if the license check state
                // lacks the IsExpired flag, while the engine version row stays visible either way.
                this._lblAntivirusEngineVersion.Text        = details.VIRUSfighterVersion;
                this._lblAntivirusDefinitionVersion.Text    = details.VIRUSfighterDefinitionVersion;
                // Uses a fixed year-month-day, 24-hour hours:minutes pattern rather than a
                // culture's default date format.
                this._lblAntivirusDefinitionDate.Text       = details.VIRUSfighterDefinitionDate.ToString("yyyy-MM-dd HH:mm");

                LicenseDataList licenseData = EnterpriseCacheManager.GetLicenseData(true);
                LicenseKeyCheckStateEnum checkState;
                uint coneIndex;
                licenseData.HasValidLicense(ExchangeLicenseKeyTypeEnum.VIRUSfighterServer, out checkState, out coneIndex);

                // Bitwise test of the IsExpired flag: header and value are visible only when that
                // bit is clear. Example: a check state with IsExpired set alongside other flags
                // still hides both definition rows.
                this._lblAntivirusDefinitionVersionHeader.Visible = this._lblAntivirusDefinitionVersion.Visible = ((checkState & LicenseKeyCheckStateEnum.IsExpired) != LicenseKeyCheckStateEnum.IsExpired);
                this._lblAntivirusDefinitionDateHeader.Visible = this._lblAntivirusDefinitionDate.Visible = ((checkState & LicenseKeyCheckStateEnum.IsExpired) != LicenseKeyCheckStateEnum.IsExpired);
            }
            else
            {
                // Without the antivirus component, all six antivirus header and value controls are
                // hidden.
                this._lblAntivirusEngineVersionHeader.Visible = false;
                this._lblAntivirusEngineVersion.Visible = false;

                this._lblAntivirusDefinitionVersionHeader.Visible = false;
                this._lblAntivirusDefinitionVersion.Visible = false;

                this._lblAntivirusDefinitionDateHeader.Visible = false;
                this._lblAntivirusDefinitionDate.Visible = false;
            }

            // Platform    
            this._lblPlatformName.Text          = details.PlatformName + " " + (details.Is64Bit ? "64 bit" : "32 bit");
            // The platform name line above appends the bitness; a platform name N on a 64-bit
            // system becomes "N 64 bit". The framework version goes into the platform type field.
            this._lblPlatformType.Text          = details.FrameworkVersion;

            // Exchange Version
            switch (details.ExchangeServerVersion)
            {
                // Enumeration values not listed in this switch leave the version label text
                // unchanged. Unknown uses the same common phrase that BindAdvancedData uses as its
                // service status fallback.
                case ExchangeServerVersionEnum.Exchange2000:
                    this._lblExchangeVersion.Text = @"Exchange 2000";
                    break;

                case ExchangeServerVersionEnum.Exchange2003:
                    this._lblExchangeVersion.Text = @"Exchange 2003";
                    break;

                case ExchangeServerVersionEnum.Exchange2007:
                    this._lblExchangeVersion.Text = @"Exchange 2007";
                    break;

                case ExchangeServerVersionEnum.Exchange2010:
                    this._lblExchangeVersion.Text = @"Exchange 2010";
                    break;

                case ExchangeServerVersionEnum.Exchange2013:
                    this._lblExchangeVersion.Text = @"Exchange 2013";
                    break;

                case ExchangeServerVersionEnum.Unknown:
                    this._lblExchangeVersion.Text = CommonPhrases.GetText(base.LanguageID, 23);
                    break;
            }

            // The integration status reads a multi-entry text: entry 0 for an integrated server,
            // and entry 1 wrapped in a red span otherwise. The text section must therefore provide
            // at least two entries.
            this._lblExchangeName.Text = details.ExchangeServerName;
            if (details.ExchangeServerIsIntegrated)
            {
                this._lblExchangeIsIntegrated.Text = ExchangeAdministrationAdvancedTextSection.GetMultipleEntryText(base.LanguageID, ExchangeAdministrationAdvancedTextSection.TextIDIntegrationStatusText)[0];
            }
            else
            {
                this._lblExchangeIsIntegrated.Text = @"<span style=""color:red;"">" + ExchangeAdministrationAdvancedTextSection.GetMultipleEntryText(base.LanguageID, ExchangeAdministrationAdvancedTextSection.TextIDIntegrationStatusText)[1] + "</span>";
            }

            // Installed Plugins and resulting information
            this._plcPluginInfo.Controls.Add(new LiteralControl(@"<table cellpadding=""0"" cellspacing=""0"" style=""border-width:0px;"">"));
            // Each placeholder gets an opening table tag here and a closing tag at the end,
            // written as separate literal controls in order. Every row must be added between them.
            this._plcPluginExtendedInfo.Controls.Add(new LiteralControl(@"<table cellpadding=""0"" cellspacing=""0"" style=""border-width:0px;"">"));

            // Tracks the PolicyPluginGroupGuid values already shown. Filters and policy actions
            // sharing a group GUID produce a single row, taken from the first one met. Example: a
            // filter with group G in two mail directions plus a policy action with G yield one
            // row, from the filter.
            HashSet<Guid> UniqueIDList = new HashSet<Guid>();
            foreach (PellaLor.Common.Plugin.v1.MailDirectionEnum direction in PellaLor.Common.Plugin.v1.MailDirectionEnumIndexMapper.GetMailDirectionEnumerator())
            {
                foreach (InstallationDetails.FilterInformation item in details.GetFilters(direction))
                {
                    if (!UniqueIDList.Contains(item.PolicyPluginGroupGuid))
                    {
                        // Basic information
                        this._plcPluginInfo.Controls.Add(new LiteralControl(String.Format(@"<tr><td style=""padding-bottom:10px;""><b>{0}</b><br/>{1}<br/>{2}: {3}</td></tr>", item.Name, item.Description, ExchangeAdministrationAdvancedTextSection.GetText(base.LanguageID, ExchangeAdministrationAdvancedTextSection.TextIDVersion), item.Version)));

                        // Extended information
                        this._plcPluginExtendedInfo.Controls.Add(new LiteralControl(String.Format(@"<tr><td style=""padding-bottom:10px;""><b>{0}</b><br/>{1}<br/>{2}: {3}<br/>ModuleGUID: {4}</td></tr>", item.Name, item.Description, ExchangeAdministrationAdvancedTextSection.GetText(base.LanguageID, ExchangeAdministrationAdvancedTextSection.TextIDVersion), item.Version, item.FilterGuid.ToString("D"))));

                        // The extended row differs from the basic one only by the module GUID in D
                        // format (hyphenated, no braces). That row shows FilterGuid, while
                        // deduplication uses the group GUID.
                        UniqueIDList.Add(item.PolicyPluginGroupGuid);
                    }
                }
            }

            // Plugin services are neither checked against nor added to UniqueIDList, so each
            // service adds its own row.
            foreach (InstallationDetails.PluginServiceInformation item in details.PluginServices)
            {
                // Basic information
                this._plcPluginInfo.Controls.Add(new LiteralControl(String.Format(@"<tr><td style=""padding-bottom:10px;""><b>{0}</b><br/>{1}<br/>{2}: {3}</td></tr>", item.Name, item.Description, ExchangeAdministrationAdvancedTextSection.GetText(base.LanguageID, ExchangeAdministrationAdvancedTextSection.TextIDVersion), item.Version)));

                // Extended information
                this._plcPluginExtendedInfo.Controls.Add(new LiteralControl(String.Format(@"<tr><td style=""padding-bottom:10px;""><b>{0}</b><br/>{1}<br/>{2}: {3}<br/>ModuleGUID: {4}</td></tr>", item.Name, item.Description, ExchangeAdministrationAdvancedTextSection.GetText(base.LanguageID, ExchangeAdministrationAdvancedTextSection.TextIDVersion), item.Version, item.PluginGuid.ToString("D"))));
            }

            // Runs after filters and plugin services, so a policy action whose group GUID already
            // appeared with a filter adds no row.
            foreach (PellaLor.Common.Plugin.v1.MailDirectionEnum direction in PellaLor.Common.Plugin.v1.MailDirectionEnumIndexMapper.GetMailDirectionEnumerator())
            {
                foreach (InstallationDetails.PolicyActionInformation item in details.GetPolicyActions(direction))
                {
                    if (!UniqueIDList.Contains(item.PolicyPluginGroupGuid))
                    {
                        // Basic information
                        this._plcPluginInfo.Controls.Add(new LiteralControl(String.Format(@"<tr><td style=""padding-bottom:10px;""><b>{0}</b><br/>{1}<br/>{2}: {3}</td></tr>", item.Name, item.Description, ExchangeAdministrationAdvancedTextSection.GetText(base.LanguageID, ExchangeAdministrationAdvancedTextSection.TextIDVersion), item.Version)));

                        // Extended information
                        this._plcPluginExtendedInfo.Controls.Add(new LiteralControl(String.Format(@"<tr><td style=""padding-bottom:10px;""><b>{0}</b><br/>{1}<br/>{2}: {3}<br/>ModuleGUID: {4}</td></tr>", item.Name, item.Description, ExchangeAdministrationAdvancedTextSection.GetText(base.LanguageID, ExchangeAdministrationAdvancedTextSection.TextIDVersion), item.Version, item.PolicyActionGuid.ToString("D"))));

                        UniqueIDList.Add(item.PolicyPluginGroupGuid);
                    }
                }
            }
            // The closing tags are added even when nothing was listed, which leaves an empty
            // table.
            this._plcPluginInfo.Controls.Add(new LiteralControl(@"</table>"));
            this._plcPluginExtendedInfo.Controls.Add(new LiteralControl(@"</table>"));
        }

        /// <summary>
        /// Binds the repeater directly to the rows of the Client table in the cached cluster server
        /// configuration, one repeater item per row.
        /// </summary>
        private void BindClusterData()
        {
            DistributedServerConfigurationSetting configuration = EnterpriseCacheManager.GetClusterConfiguration(true);
            
            // bind repeater
            this._repGridInstances.DataSource = configuration.ServerConfiguration.Client.Rows;
            this._repGridInstances.DataBind();
        }
        #endregion

        /// <summary>
        /// Overwrite _OnPreRender for parent call and others.
        /// </summary>
        /// <param name="e">Event arguments</param>
        protected override void OnPreRender(System.EventArgs e)
        {
            // The base pre-render runs first, then binding, then the title, then the script
            // registration.
            base.OnPreRender(e);

            // show data only once
            if (this.DoDataBind)
            {
                this.BindData();
            }

			// The title combines the localized administration heading with the selected main tab
			// text; heading H and tab T give "H :: T". SelectedText already reflects a tab click
			// handled earlier in this request.
			this._ctrlContentTitle.Initialize( String.Format("{0} :: {1}", ExchangeAdministrationAdvancedTextSection.GetText(base.LanguageID, ExchangeAdministrationAdvancedTextSection.TextIDAdministration), this._tabCtrl.SelectedText), this.HelpID, base.LanguageID);

			// Builds a JavaScript array of [key, text] pairs, each mapping a fixed English key to
			// a localized common phrase. Several pairs use the same phrase IDs as the service
			// status switch in BindAdvancedData. The output begins [['Restarting service','…'],;
			// 128 is only the builder's initial capacity.
			StringBuilder sb = new StringBuilder(128);
            sb.Append('[');
            sb.Append(@"['Restarting service','" + CommonPhrases.GetText(base.LanguageID, 68) + "'],");
            sb.Append(@"['Continue pending','" + CommonPhrases.GetText(base.LanguageID, 63) + "'],");
            sb.Append(@"['Paused','" + CommonPhrases.GetText(base.LanguageID, 64) + "'],");
            sb.Append(@"['Pause pending','" + CommonPhrases.GetText(base.LanguageID, 65) + "'],");
            sb.Append(@"['Start pending','" + CommonPhrases.GetText(base.LanguageID, 66) + "'],");
            sb.Append(@"['Stop pending','" + CommonPhrases.GetText(base.LanguageID, 67) + "'],");
            sb.Append(@"['Starting','" + CommonPhrases.GetText(base.LanguageID, 20) + "'],");
            sb.Append(@"['Running','" + CommonPhrases.GetText(base.LanguageID, 18) + "'],");
            sb.Append(@"['Stopping','" + CommonPhrases.GetText(base.LanguageID, 21) + "'],");
            sb.Append(@"['Stopped','" + CommonPhrases.GetText(base.LanguageID, 19) + "']");
            sb.Append(']');
			string text = @"<script type=""text/javascript"">
<!--
jQuery(document).ready(function(){PellaLor.Common.JavaScript.AddTextResource(" + sb.ToString() + @");});
// -->
</script>";
			// The block is registered under a fixed key on each pre-render. Once the document is
			// ready, the array is passed to the client-side text resource function.
			ASPNetHelper.RegisterClientScriptBlock(this.Page, "ExchangeAdministrationAdvanced_JS_Resources", text);
        }

		#region Constructor and Destructor
		/// <summary>
		/// Empty constructor; all setup happens in the page life cycle methods above.
		/// </summary>
		public AdministrationAdvanced()
		{
		}
		#endregion
        
    }
}
