/*
 * Serves the advanced administration page for global administrators, splitting its content into
 * five tab panels, of which only Advanced and Installation stay selectable. Clicks on the main
 * tabs or the plugin sub-tabs call ShowPage or ShowPluginTab. These toggle panel visibility and
 * raise the per-request DoDataBind flag. OnPreRender then runs BindData, which fills only the
 * first visible panel from cached installation, usergroup, license, engine and cluster data. Save
 * handlers write settings through SMTPAdministrationFactory.Current and usually clear the related
 * cache, while restart buttons only register client scripts. A nested text section supplies this
 * page's captions with built-in English defaults, and OnPreRender also sends localized
 * service-status texts to client script.
 */
using System;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.SessionState;

using PellaLor.Common;
using PellaLor.Common.License;
using PellaLor.Common.Net.Distributed.Messaging;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.Web;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.Web.Controls.Administration.Client;

using PellaLor.Common.Data.Schemas;

using PellaLor.SMTP.Administration.Controls;
using PellaLor.SMTP.Administration.Resources.Text;
using PellaLor.SMTP.Data.Schemas;
using PellaLor.SMTP.License;
using PellaLor.SMTP.Resources.Text;
using PellaLor.SMTP.UserDirectory;

namespace PellaLor.SMTP.Administration
{
    /// <summary>
    /// Page class whose base type supplies LanguageID, SecurityType, AppendErrorMessage and the
    /// page hooks that the members below override or call.
    /// </summary>
    public class AdministrationAdvanced : SMTPBasePage
    {
        #region Constructors

        #endregion


        #region Static variables

        /// <summary>
        /// Runs once per application domain before the type is first used, fixing the GUID that
        /// PageGUID returns for every instance.
        /// </summary>
        static AdministrationAdvanced()
        {
            _pageGUID = new Guid("{A9E07649-3154-4cde-80FA-40C1848E3BAB}");
        }
        #endregion


        #region Constants

        /// <summary>
        /// Tab indices into _tabCtrl that must equal the order of the AddTab calls in SFPage_Load,
        /// because ShowPage compares the clicked TabID against them and TabVisibleState hides tabs
        /// by these positions.
        /// </summary>
        private const int TabIDAdvanced = 0;
        private const int TabIDInstallation = 1;
        private const int TabIDCluster = 2;
        private const int TabIDSecurity = 3;
        private const int TabIDDataStorage = 4;

        /// <summary>
        /// Indices into _tabPlugins matching its two AddTab calls: 0 shows _plcPluginInfo and 1
        /// shows _plcPluginExtendedInfo.
        /// </summary>
        private const int TabIDPluginBasicInformation = 0;
        private const int TabIDPluginDeveloperInformation = 1;

        /// <summary>
        /// Shared GroupName given to both user directory radio buttons in CreateChildControls, so
        /// the browser lets only one of them be checked.
        /// </summary>
        private const string USERDIRECTORY_GROUPNAME = "USRDIRGRPNAME";

        /// <summary>
        /// Holds this page's text section key, text IDs and built-in English strings, and turns a
        /// text ID into a localized, formatted string.
        /// </summary>
        private sealed class SMTPAdministrationAdvancedTextSection :
            PellaLor.SMTP.Resources.Text.ISMTPTextSection, PellaLor.Common.Resources.Text.ITextSection
        {
            #region ITextSection Members

            /// <summary>
            /// Section key under which TextResource looks up this page's texts; GetTextResources
            /// hands the same key to the base page.
            /// </summary>
            internal const string TEXT_SECTION = "SMTPAdministrationAdvanced";

            #endregion


            #region TextID members

            /// <summary>
            /// Each ID is the array position of its default string in TEXT, so a new text needs
            /// both a constant and a string at the same index; otherwise GetText gets the wrong
            /// default or throws.
            /// </summary>
            internal const int TextIDAdvanced = 0;
            internal const int TextIDDefaultLanguage = 1;
            internal const int TextIDSecurity = 2;
            internal const int TextIDDataStorage = 3;
            internal const int TextIDStatistics = 4;
            internal const int TextIDPerformanceSettings = 5;
            internal const int TextIDPublishPerformanceCounters = 6;
            internal const int TextIDKeepAdministrationModuleAlive = 7;
            internal const int TextIDSavePerformanceSettings = 8;
            internal const int TextIDDefaultLanguageDescription = 9;
            internal const int TextIDSaveDefaultLanguage = 10;
            internal const int TextIDServiceHeading = 11;
            internal const int TextIDServiceStatus = 12;
            internal const int TextIDRestartPellaLorService = 13;
            internal const int TextIDCluster = 14;
            internal const int TextIDRestartServiceManuallyDescription = 15;
            internal const int TextIDCacheSettings = 16;
            internal const int TextIDCacheSettingsDescription = 17;
            internal const int TextIDClearCache = 18;
            internal const int TextIDUserDirectory = 19;
            internal const int TextIDUserDirectoryDescription = 20;
            internal const int TextIDClusterConfiguration = 21;
            internal const int TextIDClusterDescription = 22;
            internal const int TextIDClusterServers = 23;
            internal const int TextIDAddServerToCluster = 24;
            internal const int TextIDRestartAllClusterServers = 25;
            internal const int TextIDAdministration = 26;
            internal const int TextIDPageTitle = 27;
            internal const int TextIDPageDescription = 28;
            internal const int TextIDInstallation = 29;
            internal const int TextIDProductRegistration = 30;
            internal const int TextIDCompanyHeader = 31;
            internal const int TextIDCompanyContact = 32;
            internal const int TextIDCompanyEmail = 33;
            internal const int TextIDInstallationID = 34;
            internal const int TextIDEditRegistrationDetails = 35;
            internal const int TextIDInstallationPlatform = 36;
            internal const int TextIDPlatformName = 37;
            internal const int TextIDPlatformType = 38;
            internal const int TextIDVersionInfo = 39;
            internal const int TextIDPlugins = 40;
            internal const int TextIDProductEngineVersion = 41;
            internal const int TextIDProductCoreVersion = 42;
            internal const int TextIDAntivirusEngineVersion = 43;
            internal const int TextIDAntivirusDefinitionVersion = 44;
            internal const int TextIDAntivirusDefinitionDate = 45;
            internal const int TextIDVersion = 46;
            internal const int TextIDBasicInformation = 47;
            internal const int TextIDDeveloperInformation = 48;
            internal const int TextIDDatabaseDirectory = 49;
            internal const int TextIDSaveUserDirectorySettings = 50;
            internal const int TextIDChangeUserDirectoryType = 51;
            internal const int TextIDChangeUserDirectoryTypeWarningDescription = 52;
            internal const int TextIDLocalTimeZone = 53;
            internal const int TextIDSelectTimeZone = 54;
            internal const int TextIDSaveTimeZone = 55;

            #endregion


            #region TEXT

            /// <summary>
            /// Default strings indexed by the TextID constants, with the commented numbers kept in
            /// step with those constants.
            /// </summary>
            internal static readonly string[] TEXT = new string[] {
        /*  0 */ "Advanced",
        /*  1 */ "Default language",
        /*  2 */ "Security",
        /*  3 */ "Data storage",
        /*  4 */ "Statistics",
        /*  5 */ "Performance settings",
        /*  6 */ "Publish performance counters",
        /*  7 */ "Keep Administration Module alive",
        /*  8 */ "Save performance settings",
        /*  9 */ "|SOLUTIONNAME| gives feedback on various subjects (processing result, notifications etc.). This feedback is available in the following languages:",
        /* 10 */ "Save default language",
        /* 11 */ "PellaLor service",
        /* 12 */ "Service status",
        /* 13 */ "Restart PellaLor service",
        /* 14 */ "Grid configuration",
        /* 15 */ "|STRONG|How to perform manual restart of the |SERVICENAME| service|/STRONG|On the server go to:|BR|Start > Control Panel > Administrative Tools > Services|BR|In the services console find the service named \"|SERVICENAME|\", right click and select restart.",
        /* 16 */ "Cache settings",
        /* 17 */ "To speed up execution of |SOLUTIONNAME| the system uses various caching mechanisms. In special cases this can lead to periodically outdated information in the administation interface - which can be manually updated by clearing the cache if needed.",
        /* 18 */ "Clear cache",
        /* 19 */ "User directory",
        /* 20 */ "|SOLUTIONNAME| maintains a database of users and their filter state.|BR|Depending on the configuration, users can either be managed manually or be retrieved from ActiveDirectory.",
        /* 21 */ "Grid configuration",
        /* 22 */ "|SOLUTIONNAME| can be configured to work as a grid network system, with multiple instances running on different machines and thereby either distribute the overall processing load or just share configuration and other types of data.|BR|A typical |SOLUTIONNAME| grid is installed in a Network Load Balancing environment, with a |SOLUTIONNAME| instance running on each machine and thus works as a typical cluster system. |SOLUTIONNAME| can however also work in a true distributed environment with instances installed on different physical locations. The general rule is that as long as the different |SOLUTIONNAME| instances can communicate with each other a |SOLUTIONNAME| grid can be established.|BR|A |SOLUTIONNAME| Grid works by letting the different instances talk to each other, and seamlessly distribute any changes to the configuration etc. to the other instances in real time. One server must be designated as the grid coordination node, and will in addition to this work as a storage and processor of a subset of data. Per default at least 2 grid instance will always exist (the current machine working as both grid instance and coordinator).",
        /* 23 */ "Grid servers",
        /* 24 */ "Add server to grid",
        /* 25 */ "Restart all grid servers",
        /* 26 */ "Administration",
        /* 27 */ "Advanced administration",
        /* 28 */ "Detailed system configuration of |SOLUTIONNAME|",
        /* 29 */ "Installation",
        /* 30 */ "Product registration",
        /* 31 */ "Company",
        /* 32 */ "Contact",
        /* 33 */ "Email",
        /* 34 */ "Installation ID",
        /* 35 */ "Edit registration details",
        /* 36 */ "Installation platform",
        /* 37 */ "Platform name",
        /* 38 */ "Platform type",
        /* 39 */ "Version details",
        /* 40 */ "Plugins",
        /* 41 */ "Product engine version",
        /* 42 */ "Product core version",
        /* 43 */ "Antivirus engine version",
        /* 44 */ "Antivirus definition version",
        /* 45 */ "Antivirus definition date",
        /* 46 */ "Version",
        /* 47 */ "Basic information",
        /* 48 */ "Developer information",
        /* 49 */ "Database directory",
        /* 50 */ "Save user directory settings",
        /* 51 */ "Change user directory type?",
        /* 52 */ "Are you sure you want to change the user directory type?|BR|WARNING: All existing user data will be lost.",
        /* 53 */ "Local time zone",
        /* 54 */ "Select time zone",
        /* 55 */ "Save time zone"
            };

            #endregion

            /// <summary>
            /// Looks the text up by language, section and ID with the built-in string passed along.
            /// For six description IDs it then runs string.Format with fixed arguments; every other
            /// ID is returned as looked up. A textID outside 0 to 55 throws
            /// IndexOutOfRangeException while TEXT[textID] is evaluated, before any lookup happens.
            /// </summary>
            internal static string GetText(int languageID, int textID)
            {
                string text = TextResource.GetText(
                    languageID,
                    TEXT_SECTION,
                    textID,
                    TEXT[textID]);

                // Each argument fills the {n} placeholder at its position. The grid description
                // takes nine values, {0} to {8}: {1} and {7} receive double line breaks and the
                // rest receive the product name.
                if (textID == TextIDClusterDescription)
                {
                    text = string.Format(text, "PellaLor Mail Gateway", "<br/><br/>",
                        "PellaLor Mail Gateway", "PellaLor Mail Gateway",
                        "PellaLor Mail Gateway", "PellaLor Mail Gateway",
                        "PellaLor Mail Gateway", "<br/><br/>", "PellaLor Mail Gateway");
                }
                else if (textID == TextIDCacheSettingsDescription)
                {
                    // A single argument, so only {0} is filled, with the product name.
                    text = string.Format(text, "PellaLor Mail Gateway");
                }
                else if (textID == TextIDDefaultLanguageDescription)
                {
                    // Same single-argument form as the cache description: {0} becomes the product
                    // name.
                    text = string.Format(text, "PellaLor Mail Gateway");
                }
                else if (textID == TextIDRestartServiceManuallyDescription)
                {
                    // Six arguments: {0} and {2} open and close bold text around the product name
                    // in {1}, with {2} also breaking the line; {3} and {4} add breaks and {5}
                    // repeats the name.
                    text = string.Format(text, "<b>", "PellaLor Mail Gateway", "</b><br/>", "<br/>", "<br/><br/>", "PellaLor Mail Gateway");
                }
                else if (textID == TextIDUserDirectoryDescription)
                {
                    // {0} receives the product name and {1} a single line break.
                    text = string.Format(text, "PellaLor Mail Gateway", "<br/>");
                }
                else if (textID == TextIDChangeUserDirectoryTypeWarningDescription)
                {
                    // {0} becomes a double break between the question and the warning.
                    text = string.Format(text, "<br/><br/>");
                }
                return text;
            }
        }

        #endregion

        protected PellaLor.Common.Web.Controls.ContentContainer SFContainer;
        protected PellaLor.Common.Web.Controls.Content MasterContent;
        protected PellaLor.SMTP.Administration.Controls.ContentTitleControl _ctrlContentTitle;
        #region TabCtrl controls

        /// <summary>
        /// Top-level tab strip: its Click event drives ShowPage, and its SelectedText forms the
        /// second half of the content title in OnPreRender.
        /// </summary>
        protected TabCtrl _tabCtrl;

        #region Advanced
        /// <summary>
        /// Panel for the Advanced tab, shown by ShowPage for index 0; BindData checks its Visible
        /// flag before any other panel's.
        /// </summary>
        protected Control _plcAdvanced;
        protected Label _lblStaticUserDirectorySubject;
        protected Literal _lblStaticUserDirectoryInfo;
        protected RadioButton _rdbDatabaseUserDirectory;
        protected RadioButton _rdbActiveDirectoryUserDirectory;
        /// <summary>
        /// Confirmation dialog opened by the user directory save button; the directory type changes
        /// only in its close handler, and only when the result is YES.
        /// </summary>
        protected ModalDialogMessageBox _dlgSaveUserDirectoryTypeWarning;
        protected ExImageButton _btnSaveUserDirectoryType;
        protected Label _lblStaticServiceInfoSubject;
        protected Literal _lblStaticServiceInfo;
        /// <summary>
        /// Receives the localized service status that BindAdvancedData works out from the service
        /// controller.
        /// </summary>
        protected Literal _lblServiceStatus;
        protected ExImageButton _btnServiceRestart;
        /// <summary>
        /// Hidden and disabled on first load, and wired to the same cluster restart handler as
        /// _btnClusterRestartBtnTwo.
        /// </summary>
        protected ExImageButton _btnClusterRestart;
        protected Literal _lblStaticRestartManually;
        protected Label _lblStaticPerformanceSubject;
        protected CheckBox _chkPerformanceCounters;
        protected CheckBox _chkKeepAlive;
        protected PellaLor.SMTP.Administration.Controls.ModalDialog.ModalDialogConfigureProcessorScheduling _dlgModalDialogConfigureProcessorScheduling;
        protected ExImageButton _btnConfigureApplicationProfile;
        protected ExImageButton _btnSavePerformanceSettings;
        protected Label _lblStaticDefaultLanguageSubject;
        protected Literal _lblStaticUserGroupDefaultLanguageInfo;
        protected LanguageSelector _ctrlLanguageSelector;
        protected ExImageButton _btnSaveUserGroupDefaultLanguage;
        protected Label _lblStaticCacheSubject;
        protected Literal _lblStaticCacheInfo;
        protected ExImageButton _btnClearCache;
        protected Control _plcTimeZone;
        protected Label _lblStaticTimeZoneSubject;
        protected Literal _lblStaticTimeZoneLanguageInfo;
        /// <summary>
        /// Its items are rebuilt on each Advanced bind with the time zone enum's integer as the
        /// value, which _btnSaveTimeZone_Click converts back.
        /// </summary>
        protected DropDownList _ddlInstallationTimeZone;
        protected ExImageButton _btnSaveTimeZone;
        #endregion

        #region Installation
        /// <summary>
        /// Panel for the Installation tab; BindInstallationData fills its labels and plugin tables
        /// when it is the visible panel.
        /// </summary>
        protected Control _plcInstallation;
        protected Label _lblProductRegistration;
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
        protected PellaLor.SMTP.Administration.Controls.ModalDialog.ModalDialogEditRegistrationsDetails _dlgModalDialogEditRegistrationsDetails;
        protected ExImageButton _btnEditProductRegistration;
        protected Label _lblInstallationPlatform;
        protected LiteralControl _lblPlatformNameHeader;
        protected LiteralControl _lblPlatformName;
        protected LiteralControl _lblPlatformTypeHeader;
        protected LiteralControl _lblPlatformType;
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
        /// <summary>
        /// Plugin sub-tab strip; ShowPluginTab shows one of the two placeholders below, and
        /// BindInstallationData writes an HTML table into each.
        /// </summary>
        protected TabCtrl _tabPlugins;
        protected Control _plcPluginInfo;
        protected Control _plcPluginExtendedInfo;
        #endregion

        #region Cluster
        protected Control _plcCluster;
        protected Label _lblStaticClusterSubject;
        protected Literal _lblStaticClusterSubjectInfo;
        protected Label _lblStaticClusterInstancesSubject;
        /// <summary>
        /// Repeater bound by BindClusterData to the client rows of the cluster configuration.
        /// </summary>
        protected PellaLor.SMTP.Administration.Controls.Data.RepeaterGridInstances _repGridInstances;
        protected PellaLor.SMTP.Administration.Controls.ModalDialog.ModalDialogAddClusterServer _dlgAddClusterServer;
        protected ExImageButton _btnAddClusterServer;
        protected ExImageButton _btnClusterRestartBtnTwo;
        #endregion

        #region Security
        protected Control _plcSecurity;
        #endregion

        #region Data storage
        protected Control _plcDataStorage;
        #endregion

        #endregion


        #region Persist variables

        /// <summary>
        /// Assigned only on the first, non-postback request; as an ordinary field of a page
        /// instance, it does not carry over to postbacks.
        /// </summary>
        private Guid _currentUserGroupID;

        #endregion


        #region Control variables

        /// <summary>
        /// Per-request flag, false on each new page instance. Handlers, ShowPage and ShowPluginTab
        /// set it so that OnPreRender rebinds the visible panel; a request that leaves it false
        /// renders without reloading data.
        /// </summary>
        private bool _doDataBind;

        #endregion


        #region Static

        private static readonly Guid _pageGUID;
        private bool DoDataBind
        {
            get { return _doDataBind; }
            set { _doDataBind = value; }
        }
        #endregion


        #region ISFPage Members

        /// <summary>
        /// Zero is the help ID passed to the content title in OnPreRender.
        /// </summary>
        protected override int HelpID
        {
            get { return 0; } //no help for this page
        }

        public override Guid PageGUID
        {
            get { return _pageGUID; }
        }

        /// <summary>
        /// Both values come from this page's text section in the requested language.
        /// </summary>
        public override void GetPageInformation(int languageID, out string pageTitle, out string pageDescription)
        {
            pageTitle = SMTPAdministrationAdvancedTextSection.GetText(languageID, SMTPAdministrationAdvancedTextSection.TextIDPageTitle);
            pageDescription =
                SMTPAdministrationAdvancedTextSection.GetText(languageID, SMTPAdministrationAdvancedTextSection.TextIDPageDescription);
        }

        #endregion


        #region IResourceProvider Members

        /// <summary>
        /// Gives the base page this section's key and its default strings.
        /// </summary>
        protected override void GetTextResources(out string textSection, out string[] textList)
        {
            textSection = SMTPAdministrationAdvancedTextSection.TEXT_SECTION;
            textList = SMTPAdministrationAdvancedTextSection.TEXT;
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// Limits the page to the global administrators access level.
        /// </summary>
        protected override PageAccessListEnum PageAccessList
        {
            get { return PageAccessListEnum.PageAccessGlobalAdministrators; }
        }

        /// <summary>
        /// Does its setup only on the first request: builds both tab strips, sets button captions
        /// and hides the cluster buttons. It then opens the Advanced tab and the basic plugin view,
        /// and both calls set DoDataBind so that OnPreRender fills the Advanced panel.
        /// </summary>
        protected override void SFPage_Load(object sender, System.EventArgs e)
        {
            if (!Page.IsPostBack)
            {
                _currentUserGroupID = SMTPSecurityManager.GetUserGroupID();

                //Initialize tabs
                _tabCtrl.AddTab(SMTPAdministrationAdvancedTextSection.GetText(LanguageID, SMTPAdministrationAdvancedTextSection.TextIDAdvanced));
                // AddTab order fixes each tab's index, so these five calls must follow the order
                // of the TabID constants.
                _tabCtrl.AddTab(SMTPAdministrationAdvancedTextSection.GetText(LanguageID, SMTPAdministrationAdvancedTextSection.TextIDInstallation));
                _tabCtrl.AddTab(SMTPAdministrationAdvancedTextSection.GetText(LanguageID, SMTPAdministrationAdvancedTextSection.TextIDCluster));
                _tabCtrl.AddTab(SMTPAdministrationAdvancedTextSection.GetText(LanguageID, SMTPAdministrationAdvancedTextSection.TextIDSecurity));
                _tabCtrl.AddTab(SMTPAdministrationAdvancedTextSection.GetText(LanguageID, SMTPAdministrationAdvancedTextSection.TextIDDataStorage));

                //Disable none functional tabs
                _tabCtrl.TabVisibleState(TabIDCluster, false);
                // Positions 2, 3 and 4 are hidden, which leaves only Advanced and Installation
                // selectable.
                _tabCtrl.TabVisibleState(TabIDSecurity, false);
                _tabCtrl.TabVisibleState(TabIDDataStorage, false);

                //Initialize plugin tabs
                _tabPlugins.AddTab(SMTPAdministrationAdvancedTextSection.GetText(LanguageID, SMTPAdministrationAdvancedTextSection.TextIDBasicInformation)); //BasicInformationTab
                _tabPlugins.AddTab(SMTPAdministrationAdvancedTextSection.GetText(LanguageID, SMTPAdministrationAdvancedTextSection.TextIDDeveloperInformation)); //ExtendedInformationTab

                //Initialize controls
                _chkPerformanceCounters.Text = SMTPAdministrationAdvancedTextSection.GetText(LanguageID, SMTPAdministrationAdvancedTextSection.TextIDPublishPerformanceCounters);
                _chkKeepAlive.Text = SMTPAdministrationAdvancedTextSection.GetText(LanguageID, SMTPAdministrationAdvancedTextSection.TextIDKeepAdministrationModuleAlive);
                _btnSavePerformanceSettings.Text = SMTPAdministrationAdvancedTextSection.GetText(LanguageID, SMTPAdministrationAdvancedTextSection.TextIDSavePerformanceSettings);
                _btnSaveUserGroupDefaultLanguage.Text = SMTPAdministrationAdvancedTextSection.GetText(LanguageID, SMTPAdministrationAdvancedTextSection.TextIDSaveDefaultLanguage);
                _btnServiceRestart.Text = SMTPAdministrationAdvancedTextSection.GetText(LanguageID, SMTPAdministrationAdvancedTextSection.TextIDRestartPellaLorService);
                _btnClearCache.Text = SMTPAdministrationAdvancedTextSection.GetText(LanguageID, SMTPAdministrationAdvancedTextSection.TextIDClearCache);
                _btnEditProductRegistration.Text = SMTPAdministrationAdvancedTextSection.GetText(LanguageID, SMTPAdministrationAdvancedTextSection.TextIDEditRegistrationDetails);
                // Both cluster buttons are made invisible and disabled before their captions are
                // set, so the captions only matter if the buttons are shown again.
                _btnAddClusterServer.Visible = _btnAddClusterServer.Enabled = false;
                _btnClusterRestartBtnTwo.Visible = _btnClusterRestartBtnTwo.Enabled = false;
                _btnAddClusterServer.Text = SMTPAdministrationAdvancedTextSection.GetText(LanguageID, SMTPAdministrationAdvancedTextSection.TextIDAddServerToCluster);
                _btnClusterRestart.Text = SMTPAdministrationAdvancedTextSection.GetText(LanguageID, SMTPAdministrationAdvancedTextSection.TextIDRestartAllClusterServers);
                _btnClusterRestart.Visible = false;
                _btnClusterRestart.Enabled = false;
                // The second restart button copies the localized caption of the first.
                _btnClusterRestartBtnTwo.Text = _btnClusterRestart.Text;

                // This caption comes from the scheduling dialog's own text resources; the button
                // itself is hidden in InitializeComponent on every request.
                _btnConfigureApplicationProfile.Text = ConfigureProcessorSchedulingTextResources.GetText(LanguageID, 0);

                // ShowPage(0) makes _plcAdvanced the only visible panel, so the first bind loads
                // Advanced data.
                ShowPage(TabIDAdvanced);

                // Showing page for basic information of plugin
                ShowPluginTab(TabIDPluginBasicInformation);
            }
        }

        /// <summary>
        /// Attaches handlers before base.OnInit so they are in place when postback and click events
        /// are raised later in the request.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        /// Wires tab, button and dialog events on every request, with both cluster restart buttons
        /// sharing btnClusterRestart_Click. The application profile button is hidden here on every
        /// request, after its handler is attached.
        /// </summary>
        private void InitializeComponent()
        {
            this._tabCtrl.Click += new TabCtrl.TabCtrlEventHandler(_tabCtrl_Click);
            this._btnSavePerformanceSettings.Click += new EventHandler(btnSavePerformanceSettings_Click);
            this._btnSaveUserGroupDefaultLanguage.Click += new EventHandler(btnSaveUserGroupDefaultLanguage_Click);
            this._btnServiceRestart.Click += new EventHandler(btnServiceRestart_Click);
            this._btnClusterRestart.Click += new EventHandler(btnClusterRestart_Click);
            this._btnClusterRestartBtnTwo.Click += new EventHandler(btnClusterRestart_Click);
            this._btnClearCache.Click += new EventHandler(btnClearCache_Click);
            this._btnAddClusterServer.Click += new EventHandler(_btnAddClusterServer_Click);
            this._dlgAddClusterServer.OnModalDialogClose += new ModalDialogResultEventHandler(dlgAddClusterServer_OnModalDialogClose);
            this._btnEditProductRegistration.Click += new EventHandler(_btnEditProductRegistration_Click);
            this._dlgModalDialogEditRegistrationsDetails.OnModalDialogClose +=
                new ModalDialogResultEventHandler(_dlgModalDialogEditRegistrationsDetails_OnModalDialogClose);
            this._btnConfigureApplicationProfile.Click += new EventHandler(_btnConfigureApplicationProfile_Click);
            this._btnSaveTimeZone.Click += new EventHandler(_btnSaveTimeZone_Click);
            this._btnConfigureApplicationProfile.Visible = false;
            _dlgModalDialogConfigureProcessorScheduling.OnModalDialogClose +=
                new ModalDialogResultEventHandler(_dlgModalDialogConfigureProcessorScheduling_OnModalDialogClose);
            this._tabPlugins.Click += new TabCtrl.TabCtrlEventHandler(_tabPlugins_Click);
        }

        /// <summary>
        /// Saves the selected time zone on the global usergroup. Nothing is written when the
        /// selected value equals the stored type; after a write, the usergroup cache is cleared so
        /// later reads pick up the change.
        /// </summary>
        private void _btnSaveTimeZone_Click(object sender, EventArgs e)
        {
            if (sender == _btnSaveTimeZone)
            {
                IUsergroup globalUsergroup = CacheManager.GetUsergroups(true).GetUsergroup(PluginUsergroupConstants.GLOBAL_USERGROUPID);
                // The item value is the enum's integer written as text by BindAdvancedData, so
                // Convert.ToInt32 followed by the cast restores the same enum member.
                TimeZoneTypeEnum selectedTimeZone = (TimeZoneTypeEnum)Convert.ToInt32(_ddlInstallationTimeZone.SelectedItem.Value);
                if (globalUsergroup.TimeZoneType != selectedTimeZone)
                {
                    globalUsergroup.TimeZoneType = selectedTimeZone;
                    SMTPAdministrationFactory.Current.UpdateUsergroup(globalUsergroup);
                    CacheManager.ClearUsergroups();
                }
            }
        }

        /// <summary>
        /// Hands the page's language and security type to the scheduling dialog, then sets
        /// InitializeDialog before making the dialog visible.
        /// </summary>
        private void _btnConfigureApplicationProfile_Click(object sender, EventArgs e)
        {
            ExImageButton button = sender as ExImageButton;

            if (button != null)
            {
                _dlgModalDialogConfigureProcessorScheduling.LanguageID = LanguageID;
                _dlgModalDialogConfigureProcessorScheduling.SecurityType = SecurityType;

                _dlgModalDialogConfigureProcessorScheduling.InitializeDialog = true;
                _dlgModalDialogConfigureProcessorScheduling.Visible = true;
            }
        }

        private void _dlgModalDialogConfigureProcessorScheduling_OnModalDialogClose(object sender, ModalDialogResultEventArgs e)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Sets the static captions of every panel on each request, postback or not, so they are
        /// rebuilt in the current language every time. It also attaches the user directory save and
        /// warning-dialog handlers, then calls the base implementation last.
        /// </summary>
        protected override void CreateChildControls()
        {
            #region Advanced text

            // User directory
            _lblStaticUserDirectorySubject.Text = SMTPAdministrationAdvancedTextSection.GetText(LanguageID, SMTPAdministrationAdvancedTextSection.TextIDUserDirectory);
            _lblStaticUserDirectoryInfo.Text = SMTPAdministrationAdvancedTextSection.GetText(LanguageID, SMTPAdministrationAdvancedTextSection.TextIDUserDirectoryDescription);

            //Service
            _lblStaticServiceInfoSubject.Text = SMTPAdministrationAdvancedTextSection.GetText(LanguageID, SMTPAdministrationAdvancedTextSection.TextIDServiceHeading);
            // A colon is appended after localization, so a looked-up text of "Service status"
            // renders as "Service status:".
            _lblStaticServiceInfo.Text = SMTPAdministrationAdvancedTextSection.GetText(LanguageID, SMTPAdministrationAdvancedTextSection.TextIDServiceStatus) + ":";
            _lblStaticRestartManually.Text = SMTPAdministrationAdvancedTextSection.GetText(LanguageID, SMTPAdministrationAdvancedTextSection.TextIDRestartServiceManuallyDescription);

            //Performance settings
            _lblStaticPerformanceSubject.Text = SMTPAdministrationAdvancedTextSection.GetText(LanguageID, SMTPAdministrationAdvancedTextSection.TextIDPerformanceSettings);

            //Default language
            _lblStaticDefaultLanguageSubject.Text = SMTPAdministrationAdvancedTextSection.GetText(LanguageID, SMTPAdministrationAdvancedTextSection.TextIDDefaultLanguage);
            _lblStaticUserGroupDefaultLanguageInfo.Text = SMTPAdministrationAdvancedTextSection.GetText(LanguageID, SMTPAdministrationAdvancedTextSection.TextIDDefaultLanguageDescription);

            //Cache settings
            _lblStaticCacheSubject.Text = SMTPAdministrationAdvancedTextSection.GetText(LanguageID, SMTPAdministrationAdvancedTextSection.TextIDCacheSettings);
            _lblStaticCacheInfo.Text = SMTPAdministrationAdvancedTextSection.GetText(LanguageID, SMTPAdministrationAdvancedTextSection.TextIDCacheSettingsDescription);

            #endregion

            #region Cluster text

            _lblStaticClusterSubject.Text = SMTPAdministrationAdvancedTextSection.GetText(LanguageID, SMTPAdministrationAdvancedTextSection.TextIDClusterConfiguration);
            _lblStaticClusterSubjectInfo.Text = SMTPAdministrationAdvancedTextSection.GetText(LanguageID, SMTPAdministrationAdvancedTextSection.TextIDClusterDescription);
            _lblStaticClusterInstancesSubject.Text = SMTPAdministrationAdvancedTextSection.GetText(LanguageID, SMTPAdministrationAdvancedTextSection.TextIDClusterServers);

            #endregion

            #region Installation text

            _lblProductRegistration.Text = SMTPAdministrationAdvancedTextSection.GetText(LanguageID, SMTPAdministrationAdvancedTextSection.TextIDProductRegistration);
            _lblCompanyHeader.Text = SMTPAdministrationAdvancedTextSection.GetText(LanguageID, SMTPAdministrationAdvancedTextSection.TextIDCompanyHeader) + ":";
            _lblCompanyContactHeader.Text = SMTPAdministrationAdvancedTextSection.GetText(LanguageID, SMTPAdministrationAdvancedTextSection.TextIDCompanyContact) + ":";
            _lblCompanyEmailHeader.Text = SMTPAdministrationAdvancedTextSection.GetText(LanguageID, SMTPAdministrationAdvancedTextSection.TextIDCompanyEmail) + ":";
            _lblInstallationIDHeader.Text = SMTPAdministrationAdvancedTextSection.GetText(LanguageID, SMTPAdministrationAdvancedTextSection.TextIDInstallationID) + ":";
            // This header comes from the shared CommonPhrases list instead of this page's section.
            _lblToolkitUserIDHeader.Text = CommonPhrases.GetText(LanguageID, 196) + ":";

            _lblInstallationPlatform.Text = SMTPAdministrationAdvancedTextSection.GetText(LanguageID, SMTPAdministrationAdvancedTextSection.TextIDInstallationPlatform);
            _lblPlatformNameHeader.Text = SMTPAdministrationAdvancedTextSection.GetText(LanguageID, SMTPAdministrationAdvancedTextSection.TextIDPlatformName) + ":";
            _lblPlatformTypeHeader.Text = SMTPAdministrationAdvancedTextSection.GetText(LanguageID, SMTPAdministrationAdvancedTextSection.TextIDPlatformType) + ":";
            _lblVersionInfoDetails.Text = SMTPAdministrationAdvancedTextSection.GetText(LanguageID, SMTPAdministrationAdvancedTextSection.TextIDVersionInfo);
            _lblPlugins.Text = SMTPAdministrationAdvancedTextSection.GetText(LanguageID, SMTPAdministrationAdvancedTextSection.TextIDPlugins);
            _lblEngineVersionHeader.Text = SMTPAdministrationAdvancedTextSection.GetText(LanguageID, SMTPAdministrationAdvancedTextSection.TextIDProductEngineVersion) + ":";
            _lblCoreVersionHeader.Text = SMTPAdministrationAdvancedTextSection.GetText(LanguageID, SMTPAdministrationAdvancedTextSection.TextIDProductCoreVersion) + ":";
            _lblAntivirusEngineVersionHeader.Text = SMTPAdministrationAdvancedTextSection.GetText(LanguageID, SMTPAdministrationAdvancedTextSection.TextIDAntivirusEngineVersion) + ":";
            _lblAntivirusDefinitionVersionHeader.Text = SMTPAdministrationAdvancedTextSection.GetText(LanguageID, SMTPAdministrationAdvancedTextSection.TextIDAntivirusDefinitionVersion) + ":";
            _lblAntivirusDefinitionDateHeader.Text = SMTPAdministrationAdvancedTextSection.GetText(LanguageID, SMTPAdministrationAdvancedTextSection.TextIDAntivirusDefinitionDate) + ":";

            _lblStaticTimeZoneSubject.Text = SMTPAdministrationAdvancedTextSection.GetText(LanguageID, SMTPAdministrationAdvancedTextSection.TextIDLocalTimeZone) + ":";
            _lblStaticTimeZoneLanguageInfo.Text = SMTPAdministrationAdvancedTextSection.GetText(LanguageID, SMTPAdministrationAdvancedTextSection.TextIDSelectTimeZone) + ":";
            #endregion

            #region Security

            // Both radios share USERDIRECTORY_GROUPNAME; BindAdvancedData sets their Checked
            // state, and the warning dialog's close handler reads it back.
            _rdbActiveDirectoryUserDirectory.Text = CommonPhrases.GetText(LanguageID, 75);
            _rdbActiveDirectoryUserDirectory.GroupName = USERDIRECTORY_GROUPNAME;
            _rdbDatabaseUserDirectory.Text = SMTPAdministrationAdvancedTextSection.GetText(LanguageID, SMTPAdministrationAdvancedTextSection.TextIDDatabaseDirectory);
            _rdbDatabaseUserDirectory.GroupName = USERDIRECTORY_GROUPNAME;

            _btnSaveUserDirectoryType.Text = SMTPAdministrationAdvancedTextSection.GetText(
                LanguageID, SMTPAdministrationAdvancedTextSection.TextIDSaveUserDirectorySettings);

            // These two handlers are attached here, not in InitializeComponent with the other
            // events.
            this._btnSaveUserDirectoryType.Click += new EventHandler(_btnSaveUserDirectoryType_Click);
            this._dlgSaveUserDirectoryTypeWarning.OnModalDialogClose += new ModalDialogResultEventHandler(_dlgSaveUserDirectoryTypeWarning_OnModalDialogClose);

            #endregion

            #region Data storage

            // The save button sits on the Advanced panel next to the time zone list, but its
            // caption is set in this region.
            this._btnSaveTimeZone.Text = SMTPAdministrationAdvancedTextSection.GetText(LanguageID, SMTPAdministrationAdvancedTextSection.TextIDSaveTimeZone);

            #endregion

            base.CreateChildControls();
        }

        /// <summary>
        /// Opens the registration dialog with the page's language and security type, and requests a
        /// rebind in every case so the visible panel is reloaded in OnPreRender.
        /// </summary>
        private void _btnEditProductRegistration_Click(object sender, EventArgs e)
        {
            ExImageButton button = sender as ExImageButton;
            if (button != null)
            {
                _dlgModalDialogEditRegistrationsDetails.LanguageID = LanguageID;
                _dlgModalDialogEditRegistrationsDetails.SecurityType = SecurityType;

                _dlgModalDialogEditRegistrationsDetails.InitializeDialog = true;
                _dlgModalDialogEditRegistrationsDetails.Visible = true;
            }
            this.DoDataBind = true;
        }

        /// <summary>
        /// Rebinds after the dialog closes, so edited registration details appear when the
        /// Installation panel is visible.
        /// </summary>
        private void _dlgModalDialogEditRegistrationsDetails_OnModalDialogClose(object sender, ModalDialogResultEventArgs e)
        {
            this.DoDataBind = true;
        }

        /// <summary>
        /// Rebinds so the grid instance repeater reflects the dialog's outcome when the cluster
        /// panel is visible.
        /// </summary>
        private void dlgAddClusterServer_OnModalDialogClose(object sender, ModalDialogResultEventArgs e)
        {
            this.DoDataBind = true;
        }

        /// <summary>
        /// Opens the add-server dialog with the page's language and security type; no rebind is
        /// requested until the dialog closes.
        /// </summary>
        private void _btnAddClusterServer_Click(object sender, EventArgs e)
        {
            ExImageButton button = sender as ExImageButton;
            if (button != null)
            {
                _dlgAddClusterServer.LanguageID = LanguageID;
                _dlgAddClusterServer.SecurityType = SecurityType;

                _dlgAddClusterServer.InitializeDialog = true;
                _dlgAddClusterServer.Visible = true;
            }
        }

        private void repClusterInstances_EvictClusterInstanceClick(object sender, EventArgs e)
        {
            if (sender is ExImageButton)
            {
                this.DoDataBind = true;
            }
        }

        /// <summary>
        /// Clears the cache manager's data without setting DoDataBind, so no panel is reloaded in
        /// this request.
        /// </summary>
        private void btnClearCache_Click(object sender, EventArgs e)
        {
            // Clear the cache
            CacheManager.ClearCache();
        }

        /// <summary>
        /// Does not stop the service on the server: it registers a startup script that calls the
        /// client-side RestartService function once the document is ready. The key check keeps the
        /// script from being registered twice in one request.
        /// </summary>
        private void btnServiceRestart_Click(object sender, EventArgs e)
        {

            if (!ASPNetHelper.IsClientScriptBlockRegistered(Page, "JSRestartService"))
            {
                ASPNetHelper.RegisterStartupScript(Page, "JSRestartService", @"<script type=""text/javascript"">
<!--
jQuery(document).ready(function(){PellaLor.SMTP.JavaScript.RestartService();});
// -->
</script>");
            }

        }

        /// <summary>
        /// Registers the client-side RestartCluster call under the same key as the service restart,
        /// so nothing is added in a request that has already registered that key.
        /// </summary>
        private void btnClusterRestart_Click(object sender, EventArgs e)
        {

            if (!ASPNetHelper.IsClientScriptBlockRegistered(Page, "JSRestartService"))
            {
                ASPNetHelper.RegisterStartupScript(Page, "JSRestartService", @"<script type=""text/javascript"">
<!--
jQuery(document).ready(function(){PellaLor.SMTP.JavaScript.RestartCluster();});
// -->
</script>");
            }

        }

        /// <summary>
        /// Only opens the confirmation dialog with a localized title and warning; the actual type
        /// change happens in _dlgSaveUserDirectoryTypeWarning_OnModalDialogClose.
        /// </summary>
        private void _btnSaveUserDirectoryType_Click(object sender, EventArgs e)
        {
            if (sender == _btnSaveUserDirectoryType)
            {
                _dlgSaveUserDirectoryTypeWarning.Title = SMTPAdministrationAdvancedTextSection.GetText(LanguageID, SMTPAdministrationAdvancedTextSection.TextIDChangeUserDirectoryType);
                _dlgSaveUserDirectoryTypeWarning.Message = SMTPAdministrationAdvancedTextSection.GetText(LanguageID, SMTPAdministrationAdvancedTextSection.TextIDChangeUserDirectoryTypeWarningDescription);
                _dlgSaveUserDirectoryTypeWarning.LanguageID = LanguageID;
                _dlgSaveUserDirectoryTypeWarning.Visible = _dlgSaveUserDirectoryTypeWarning.InitializeDialog = true;
            }
        }

        /// <summary>
        /// Applies the radio selection only when the result is YES and the selection differs from
        /// the stored type. Example: with Database stored and the ActiveDirectory radio checked, it
        /// calls SetUserDirectoryType(ActiveDirectory) and registers the restart script. With
        /// Database checked, nothing is written and no restart is scheduled.
        /// </summary>
        private void _dlgSaveUserDirectoryTypeWarning_OnModalDialogClose(object sender, ModalDialogResultEventArgs e)
        {
            if (e.Result == "YES")
            {
                bool restartService = false;

                // The stored type is read from the UserDirectoryType column of the first
                // installation row and cast to the enum.
                InstallationDetailsEx installationDetails = CacheManager.GetInstallationDetails(true);
                UserDirectoryTypeEnum currentUserDirectoryType =
                    (UserDirectoryTypeEnum)installationDetails.Installation[0]["UserDirectoryType"];

                if (_rdbActiveDirectoryUserDirectory.Checked && currentUserDirectoryType != UserDirectoryTypeEnum.ActiveDirectory)
                {
                    SMTPAdministrationFactory.Current.SetUserDirectoryType(UserDirectoryTypeEnum.ActiveDirectory);
                    restartService = true;
                }
                else if (_rdbDatabaseUserDirectory.Checked && currentUserDirectoryType != UserDirectoryTypeEnum.Database)
                {
                    SMTPAdministrationFactory.Current.SetUserDirectoryType(UserDirectoryTypeEnum.Database);
                    restartService = true;
                }

                // Calls the restart handler directly with the restart button as sender, so the
                // same client script runs as when that button is clicked.
                if (restartService)
                {
                    // Restart SFService
                    btnServiceRestart_Click(this._btnServiceRestart, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Writes the language selector's value as the global usergroup's default language, saves
        /// the usergroup and clears the usergroup cache so the next read reloads it.
        /// </summary>
        private void btnSaveUserGroupDefaultLanguage_Click(object sender, EventArgs e)
        {
            if (sender == _btnSaveUserGroupDefaultLanguage)
            {
                IUsergroupList usergroupList = CacheManager.GetUsergroups(true);
                IUsergroup userGroupItem = usergroupList.GetUsergroup(PluginUsergroupConstants.GLOBAL_USERGROUPID);
                userGroupItem.DefaultLanguageID = this._ctrlLanguageSelector.LanguageID;
                SMTPAdministrationFactory.Current.UpdateUsergroup(userGroupItem);
                CacheManager.ClearUsergroups();
            }
        }

        /// <summary>
        /// Reads the whole engine settings object, overwrites only the keep-alive and
        /// performance-counter flags from the check boxes, and writes the object back, so every
        /// other engine setting keeps its stored value.
        /// </summary>
        private void btnSavePerformanceSettings_Click(object sender, EventArgs e)
        {
            if (sender == _btnSavePerformanceSettings)
            {
                EngineSettings engineSettings = SMTPAdministrationFactory.Current.GetEngineSettings() as EngineSettings;
                engineSettings.AdminKeepAlive = _chkKeepAlive.Checked;
                engineSettings.EnablePerformanceCounters = _chkPerformanceCounters.Checked;
                SMTPAdministrationFactory.Current.SetEngineSettings(engineSettings);
            }
        }

        /// <summary>
        /// Converts the clicked plugin tab's ID to an int and shows that sub-tab.
        /// </summary>
        private void _tabPlugins_Click(object sender, TabCtrl.TabCtrlEventArgs e)
        {
            ShowPluginTab(Convert.ToInt32(e.TabID));
        }

        /// <summary>
        /// Selects the plugin sub-tab and shows the matching placeholder; an index other than 0 or
        /// 1 hides both. Example: index 1 hides _plcPluginInfo and shows _plcPluginExtendedInfo. It
        /// requests a rebind because only BindInstallationData adds the placeholders' table rows.
        /// </summary>
        private void ShowPluginTab(int index)
        {
            // Adding styling and classes
            _tabPlugins.SelectedIndex = index;

            // Hiding controls
            _plcPluginInfo.Visible = index == TabIDPluginBasicInformation;
            _plcPluginExtendedInfo.Visible = index == TabIDPluginDeveloperInformation;

            DoDataBind = true;
        }

        /// <summary>
        /// The clicked tab's ID is converted to int and used as a panel index.
        /// </summary>
        private void _tabCtrl_Click(object sender, TabCtrl.TabCtrlEventArgs e)
        {
            ShowPage(Convert.ToInt32(e.TabID));
        }

        /// <summary>
        /// Shows at most one of the five panels by comparing the index with each TabID constant,
        /// then requests a rebind. Example: index 1 shows only _plcInstallation, so BindData loads
        /// installation data.
        /// </summary>
        private void ShowPage(int index)
        {
            // Hiding controls
            _plcAdvanced.Visible = index == TabIDAdvanced;
            _plcInstallation.Visible = index == TabIDInstallation;
            _plcSecurity.Visible = index == TabIDSecurity;
            _plcCluster.Visible = index == TabIDCluster;
            _plcDataStorage.Visible = index == TabIDDataStorage;

            DoDataBind = true;
        }

        /// <summary>
        /// Binds only the first visible panel, checked in the order Advanced, Installation,
        /// Cluster; the Security and Data storage panels have no binding. Any exception goes to
        /// AppendErrorMessage, so the page still renders.
        /// </summary>
        private void BindData()
        {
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
            }
            catch (Exception ex)
            {
                AppendErrorMessage(ex);
            }
        }

        /// <summary>
        /// Loads the Advanced panel: directory type radios, default language, engine flags, service
        /// status text and the time zone list.
        /// </summary>
        private void BindAdvancedData()
        {
            InstallationDetailsEx installationDetails = CacheManager.GetInstallationDetails(true);
            UserDirectoryTypeEnum currentUserDirectoryType =
                (UserDirectoryTypeEnum)installationDetails.Installation[0]["UserDirectoryType"];

            // One radio is checked when the stored type is Database or ActiveDirectory; any other
            // value leaves both unchecked.
            _rdbDatabaseUserDirectory.Checked = currentUserDirectoryType == UserDirectoryTypeEnum.Database;
            _rdbActiveDirectoryUserDirectory.Checked = currentUserDirectoryType == UserDirectoryTypeEnum.ActiveDirectory;

            // The selector shows the global usergroup's default language, the same value that
            // btnSaveUserGroupDefaultLanguage_Click writes.
            _ctrlLanguageSelector.LanguageID =
                CacheManager.GetUsergroups(true).GetUsergroup(PluginUsergroupConstants.GLOBAL_USERGROUPID).DefaultLanguageID;

            EngineSettings engineSettings = SMTPAdministrationFactory.Current.GetEngineSettings() as EngineSettings;

            _chkKeepAlive.Checked = engineSettings.AdminKeepAlive;
            _chkPerformanceCounters.Checked = engineSettings.EnablePerformanceCounters;

            // Phrase ID kept when the status cannot be read. The switch below covers all seven
            // ServiceControllerStatus values, and its IDs 18, 19 and 63 to 67 are the same ones
            // paired with status names in OnPreRender's client text array.
            int marshalServiceStatusTextID = 23;
            try
            {
                // ServiceController queries the local Windows service by name, and the using block
                // releases its handle. Any exception, such as one for a missing service, is
                // swallowed and leaves the fallback ID.
                using (System.ServiceProcess.ServiceController sc = new System.ServiceProcess.ServiceController("SFSMTP"))
                {

                    switch (sc.Status)
                    {
                        case System.ServiceProcess.ServiceControllerStatus.ContinuePending:
                            marshalServiceStatusTextID = 63;
                            break;
                        case System.ServiceProcess.ServiceControllerStatus.Paused:
                            marshalServiceStatusTextID = 64;
                            break;
                        case System.ServiceProcess.ServiceControllerStatus.PausePending:
                            marshalServiceStatusTextID = 65;
                            break;
                        case System.ServiceProcess.ServiceControllerStatus.Running:
                            marshalServiceStatusTextID = 18;
                            break;
                        case System.ServiceProcess.ServiceControllerStatus.StartPending:
                            marshalServiceStatusTextID = 66;
                            break;
                        case System.ServiceProcess.ServiceControllerStatus.Stopped:
                            marshalServiceStatusTextID = 19;
                            break;
                        case System.ServiceProcess.ServiceControllerStatus.StopPending:
                            marshalServiceStatusTextID = 67;
                            break;
                    }
                }
            }
            catch { }
            _lblServiceStatus.Text = CommonPhrases.GetText(LanguageID, marshalServiceStatusTextID);

            // The list is cleared before refilling, so repeated binds do not duplicate items.
            TimeZoneEx.TimeZoneExList timeZoneExList = TimeZoneEx.GetTimeZones();
            this._ddlInstallationTimeZone.Items.Clear();
            IUsergroup globalUsergroup = CacheManager.GetUsergroups(true).GetUsergroup(PluginUsergroupConstants.GLOBAL_USERGROUPID);
            foreach (TimeZoneEx timeZoneItem in timeZoneExList)
            {
                // Each item's text is localized, and its value is the enum's integer as text; the
                // item whose type equals the global usergroup's is selected.
                ListItem timeZoneSelectListItem = new ListItem(timeZoneItem.GetText(LanguageID), ((int)timeZoneItem.TimeZoneType).ToString());
                if (timeZoneItem.TimeZoneType == globalUsergroup.TimeZoneType)
                {
                    timeZoneSelectListItem.Selected = true;
                }
                this._ddlInstallationTimeZone.Items.Add(timeZoneSelectListItem);
            }
        }

        /// <summary>
        /// Fills the Installation panel from the global usergroup, the first installation row and
        /// the license data, then writes plugin HTML tables into both plugin placeholders.
        /// </summary>
        private void BindInstallationData()
        {
            IUsergroup usergroup = CacheManager.GetUsergroups(true).GetUsergroup(PluginUsergroupConstants.GLOBAL_USERGROUPID);

            // Company values are HTML-encoded because LiteralControl writes its Text without
            // encoding.
            _lblCompany.Text = Functions.HtmlEncode(usergroup.CompanyName);
            _lblCompanyContact.Text = Functions.HtmlEncode(usergroup.CompanyContactFullName);
            _lblCompanyEmail.Text = Functions.HtmlEncode(usergroup.CompanyContactEmail);

            InstallationDetailsEx installationDetails = CacheManager.GetInstallationDetails(true);
            _lblInstallationID.Text = installationDetails.Installation[0].InstallationID;
            _lblToolkitUserID.Text = installationDetails.Installation[0].ToolkitUserID;
            _lblEngineVersion.Text = installationDetails.Installation[0].ProductVersion;
            _lblCoreVersion.Text = installationDetails.Installation[0].CoreVersion;
            _lblAntivirusEngineVersion.Text = installationDetails.Installation[0].VIRUSfighterVersion;
            _lblAntivirusDefinitionVersion.Text = installationDetails.Installation[0].VIRUSfighterDefinitionVersion;
            // The definition date is formatted year first, with 24-hour time to the minute.
            _lblAntivirusDefinitionDate.Text = installationDetails.Installation[0].VIRUSfighterDefinitionDate.ToString("yyyy-MM-dd HH:mm");

            LicenseDataList licens = CacheManager.GetLicenseData(true);

            LicenseKeyCheckStateEnum license;
            uint seats;
            // Only the license check state is used afterwards; the seat count output is not read.
            licens.HasValidLicense(SMTPLicenseKeyTypeEnum.VIRUSfighterServer, out license, out seats);
            // The four antivirus definition labels are shown only when the Missing flag is clear.
            // Example: a state that contains Missing masks to Missing and hides them; a state
            // without it masks to zero and shows them.
            _lblAntivirusDefinitionVersionHeader.Visible =
            _lblAntivirusDefinitionVersion.Visible =
            _lblAntivirusDefinitionDateHeader.Visible =
            _lblAntivirusDefinitionDate.Visible = (license & LicenseKeyCheckStateEnum.Missing) != LicenseKeyCheckStateEnum.Missing;

            // Appends the bitness: Is64Bit true gives the platform name followed by " 64 bit".
            _lblPlatformName.Text = installationDetails.Installation[0].PlatformName + " " + (installationDetails.Installation[0].Is64Bit ? "64 bit" : "32 bit");
            _lblPlatformType.Text = installationDetails.Installation[0].FrameworkVersion;

            // Each placeholder receives an opening table tag, one row per module and a closing
            // tag, each as its own literal control; these controls exist only for the request in
            // which this method runs.
            _plcPluginInfo.Controls.Add(new LiteralControl("<table cellpadding=\"0\" cellspacing=\"0\" style=\"border-width:0px;\">"));
            _plcPluginExtendedInfo.Controls.Add(new LiteralControl("<table cellpadding=\"0\" cellspacing=\"0\" style=\"border-width:0px;\">"));

            // Filters flagged FilterHide are left out of both tables. The extended row also shows
            // the module GUID in "D" format, which is 32 hex digits in hyphenated groups without
            // braces.
            foreach (InstallationDetails.FiltersRow currentFilter in installationDetails.Filters.Rows)
            {
                if (!currentFilter.FilterHide)
                {
                    _plcPluginInfo.Controls.Add(new LiteralControl(
                        string.Format("<tr><td style=\"padding-bottom:10px;\"><b>{0}</b><br/>{1}<br/>{2}: {3}</td></tr>"
                        , currentFilter.FilterName, currentFilter.FilterDescription, SMTPAdministrationAdvancedTextSection.GetText(LanguageID, SMTPAdministrationAdvancedTextSection.TextIDVersion), currentFilter.FilterVersion)));

                    _plcPluginExtendedInfo.Controls.Add(new LiteralControl(
                        string.Format("<tr><td style=\"padding-bottom:10px;\"><b>{0}</b><br/>{1}<br/>{2}: {3}<br/>ModuleGUID: {4}</td></tr>",
                        currentFilter.FilterName,
                        currentFilter.FilterDescription,
                        SMTPAdministrationAdvancedTextSection.GetText(LanguageID, SMTPAdministrationAdvancedTextSection.TextIDVersion),
                        currentFilter.FilterVersion,
                        currentFilter.FilterGUID.ToString("D"))));

                }
            }

            // Plugin service rows follow the filters with the same row layout, using
            // PluginModuleGUID in the extended view.
            foreach (InstallationDetails.PluginServiceRow currentFilter in installationDetails.PluginService.Rows)
            {
                _plcPluginInfo.Controls.Add(new LiteralControl(
                    string.Format("<tr><td style=\"padding-bottom:10px;\"><b>{0}</b><br/>{1}<br/>{2}: {3}</td></tr>"
                    , currentFilter.PluginName, currentFilter.PluginDescription, SMTPAdministrationAdvancedTextSection.GetText(LanguageID, SMTPAdministrationAdvancedTextSection.TextIDVersion), currentFilter.PluginVersion)));

                _plcPluginExtendedInfo.Controls.Add(new LiteralControl(
                    string.Format("<tr><td style=\"padding-bottom:10px;\"><b>{0}</b><br/>{1}<br/>{2}: {3}<br/>ModuleGUID: {4}</td></tr>"
                    , currentFilter.PluginName, currentFilter.PluginDescription, SMTPAdministrationAdvancedTextSection.GetText(LanguageID, SMTPAdministrationAdvancedTextSection.TextIDVersion), currentFilter.PluginVersion, currentFilter.PluginModuleGUID.ToString("D"))));
            }

            // Mail sink plugin rows come last, in the same layout.
            foreach (InstallationDetails.PluginMailSinkRow currentFilter in installationDetails.PluginMailSink.Rows)
            {
                _plcPluginInfo.Controls.Add(new LiteralControl(
                    string.Format("<tr><td style=\"padding-bottom:10px;\"><b>{0}</b><br/>{1}<br/>{2}: {3}</td></tr>"
                    , currentFilter.PluginName, currentFilter.PluginDescription, SMTPAdministrationAdvancedTextSection.GetText(LanguageID, SMTPAdministrationAdvancedTextSection.TextIDVersion), currentFilter.PluginVersion)));

                _plcPluginExtendedInfo.Controls.Add(new LiteralControl(
                    string.Format("<tr><td style=\"padding-bottom:10px;\"><b>{0}</b><br/>{1}<br/>{2}: {3}<br/>ModuleGUID: {4}</td></tr>"
                    , currentFilter.PluginName, currentFilter.PluginDescription, SMTPAdministrationAdvancedTextSection.GetText(LanguageID, SMTPAdministrationAdvancedTextSection.TextIDVersion), currentFilter.PluginVersion, currentFilter.PluginModuleGUID.ToString("D"))));
            }

            // The closing tags match the openings added before the loops, so both tables stay
            // balanced even when every row set is empty.
            _plcPluginInfo.Controls.Add(new LiteralControl("</table>"));
            _plcPluginExtendedInfo.Controls.Add(new LiteralControl("</table>"));
        }

        /// <summary>
        /// Binds the grid instance repeater to the client rows of the cached cluster configuration.
        /// </summary>
        private void BindClusterData()
        {
            DistributedServerConfigurationSetting clusterConfiguration = CacheManager.GetClusterConfiguration(true);
            _repGridInstances.DataSource = clusterConfiguration.ServerConfiguration.Client.Rows;
            _repGridInstances.DataBind();
        }

        /// <summary>
        /// Runs after postback events have been raised, so binding here sees the changes made by
        /// click and dialog handlers that set DoDataBind; base pre-render runs first.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            if (DoDataBind)
            {
                BindData();
            }

            // The title joins the Administration caption and the selected tab's text, e.g.
            // "Administration :: Installation".
            _ctrlContentTitle.Initialize(string.Format("{0} :: {1}",
                SMTPAdministrationAdvancedTextSection.GetText(LanguageID, SMTPAdministrationAdvancedTextSection.TextIDAdministration),
                _tabCtrl.SelectedText), HelpID, LanguageID);

            // Builds a JavaScript array of [English key, localized text] pairs, such as
            // ['Running', text of phrase 18], which is passed to AddTextResource once the document
            // is ready.
            StringBuilder bldr = new StringBuilder(128);
            bldr.Append("[");
            bldr.Append("['Restarting service','" + CommonPhrases.GetText(LanguageID, 68) + "'],");
            bldr.Append("['Continue pending','" + CommonPhrases.GetText(LanguageID, 63) + "'],");
            bldr.Append("['Paused','" + CommonPhrases.GetText(LanguageID, 64) + "'],");
            bldr.Append("['Pause pending','" + CommonPhrases.GetText(LanguageID, 65) + "'],");
            bldr.Append("['Start pending','" + CommonPhrases.GetText(LanguageID, 66) + "'],");
            bldr.Append("['Stop pending','" + CommonPhrases.GetText(LanguageID, 67) + "'],");
            bldr.Append("['Starting','" + CommonPhrases.GetText(LanguageID, 20) + "'],");
            bldr.Append("['Running','" + CommonPhrases.GetText(LanguageID, 18) + "'],");
            bldr.Append("['Stopping','" + CommonPhrases.GetText(LanguageID, 21) + "'],");
            bldr.Append("['Stopped','" + CommonPhrases.GetText(LanguageID, 19) + "']");
            bldr.Append("]");

            string textResourceString = @"<script type=""text/javascript"">
<!--
jQuery(document).ready(function(){PellaLor.Common.JavaScript.AddTextResource(" + bldr.ToString() + @");});
// -->
</script>";
            // Registered under a fixed key, so one copy of the resource script is emitted per
            // page.
            ASPNetHelper.RegisterClientScriptBlock(this.Page, "SMTPAdministrationAdvanced_JS_Resources", textResourceString);

        }


        #endregion
    }
}
