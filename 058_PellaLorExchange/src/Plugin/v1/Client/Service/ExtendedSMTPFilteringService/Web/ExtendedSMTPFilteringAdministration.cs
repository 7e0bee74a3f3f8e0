/*
 * Builds a tabbed web administration page for an SMTP filtering plugin, with sections for
 * intelligent routing, wildcard addresses, catch-all mailboxes, honeypot, statistics and help.
 * OnInitializePluginControl copies the stored settings into checkboxes, a slider and ViewState
 * lists, and opens the tab named in the query string. Checkbox, grid and dialog handlers then edit
 * that ViewState across postbacks and raise a per-request bind flag, so OnPreRender rebinds the
 * grid of the visible tab. The save button gathers every section's values into the settings object
 * and stores it. Statistics come from a plugin method call through a graph cache, and the
 * mail-enabled entity list is cached for five minutes under a shared lock.
 */
using System;
using System.Collections.Generic;
using System.Data;
using PellaLor.Exchange.Resources.Text;
using PellaLor.Common;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Web.Controls;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.Web.Controls.Data;
using PellaLor.Enterprise.Administration.Controls;
using PellaLor.Enterprise.Resources.Text;
using ControlCollectionExtensionHelper = PellaLor.Common.Web.Controls.ControlCollectionExtensionHelper;
using DataGridMailboxesBase = PellaLor.Enterprise.Administration.Controls.Data.DataGridMailboxesBase;
using ExchangeMailEnabledEntityList = PellaLor.Exchange.UserDirectory.ExchangeMailEnabledEntityList;
using IExchangeUser = PellaLor.Exchange.UserDirectory.IExchangeUser;
using ExtendedSMTPFilteringCatchAllMailboxDataGrid = PellaLor.Exchange.Plugin.v1.Client.Service.ExtendedSMTPFilteringService.Web.Controls.Data.CatchAllMailboxDataGrid;
using ModalDialogCatchAllConfigureMailbox = PellaLor.Exchange.Plugin.v1.Client.Service.ExtendedSMTPFilteringService.Web.Controls.ModalDialogs.ModalDialogCatchAllConfigureMailbox;
using ModalDialogWildcardAddressConfigureMailbox = PellaLor.Exchange.Plugin.v1.Client.Service.ExtendedSMTPFilteringService.Web.Controls.ModalDialogs.ModalDialogWildcardAddressConfigureMailbox;
using ExtendedSMTPFilteringGraphContext = PellaLor.Exchange.Plugin.v1.Client.Service.ExtendedSMTPFilteringService.Web.Controls.Statistics.ExtendedSMTPFilteringGraphContext;
using ExtendedSMTPFilteringGraphStreamer = PellaLor.Exchange.Plugin.v1.Client.Service.ExtendedSMTPFilteringService.Web.Controls.Statistics.ExtendedSMTPFilteringGraphStreamer;
using PellaLor.Exchange.Plugin.v1.Client.Service.ExtendedSMTPFilteringService.Web.Controls.Data;
using PellaLor.Exchange.Plugin.v1.Client.Service.ExtendedSMTPFilteringService.Data;
using System.Web.UI;
using System.Web.UI.WebControls;
using DataPager = PellaLor.Common.Web.Controls.Data.DataPager;
using PellaLor.Enterprise.Administration.Controls.ModalDialog;
using PellaLor.Exchange.Plugin.v1.Client.Service.ExtendedSMTPFilteringService.Web.Controls;
using PellaLor.Exchange.Plugin.v1.Client.Service.ExtendedSMTPFilteringService.Web.Controls.ModalDialogs;

namespace PellaLor.Exchange.Plugin.v1.Client.Service.ExtendedSMTPFilteringService.Web
{
    /// <summary>
    /// One instance serves one request; every child control is rebuilt in CreateChildControls, and
    /// lists that must outlive the request live in ViewState. GetSettings, SetSettings, LanguageID,
    /// UsergroupID, SecurityType, AdministrationAllowed and PluginMethodInvocation are inherited
    /// members that this class uses without defining them.
    /// </summary>
    public sealed class ExtendedSMTPFilteringAdministration : PluginServiceAdministration
    {
        public ExtendedSMTPFilteringAdministration() : base() {}

        /// <summary>
        /// Passes the given settings to the base and does nothing else; every control is created
        /// later, in CreateChildControls.
        /// </summary>
        public ExtendedSMTPFilteringAdministration(ISettings pluginSettings) : base(pluginSettings) {}

        #region Adminstration Overrides

        /// <summary>
        /// Returns a new ExtendedSMTPFilteringServiceSettings. Each GetSettings() result in this
        /// class is cast with 'as' to that type, so a settings object of any other type reads as
        /// null here.
        /// </summary>
        protected override ISettings CreateDefaultSettings()
        {
            return new ExtendedSMTPFilteringServiceSettings();
        }

        /// <summary>
        /// Built on every read from the current UTC year, so the end of the range follows the
        /// server clock.
        /// </summary>
        public override string Copyright { get { return "(c) PellaLor ApS, 2013-" + DateTime.UtcNow.Year; } }

        /// <summary>
        /// Passes the permission to each section in turn and then to the save button. Each section
        /// callback also ANDs it with its own enable checkbox, so a disabled section keeps its
        /// dependent controls greyed even for users who may administer.
        /// </summary>
        protected override void SetControlAdministrationStatusCallback(bool administrationAllowed)
        {
            IntelligentRouting_SetControlAdministrationStatusCallback(administrationAllowed);
            WildcardAddress_SetControlAdministrationStatusCallback(administrationAllowed);
            CatchAll_SetControlAdministrationStatusCallback(administrationAllowed);
            Honeypot_SetControlAdministrationStatusCallback(administrationAllowed);

            _btnSaveChanges.Enabled = administrationAllowed;
        }

        /// <summary>
        /// Per-request flag held in a plain field rather than ViewState, so it is false at the
        /// start of every postback. Tab switches, grid deletes, dialog saves and the catch-all
        /// pager raise it, and OnPreRender reads it to bind the grid of the visible tab once.
        /// </summary>
        private bool DoBindData
        {
            get
            {
                return _doBindData;
            }
            set
            {
                _doBindData = value;
            }
        }

        public override string ModuleDescription
        {
            get
            {
                // Looked up in the current LanguageID on every read, not cached.
                return ExtendedSMTPFilteringTextResource.GetText(LanguageID, ExtendedSMTPFilteringTextResource.TextIDModuleDescription);
            }
        }

        public override string ModuleFullName
        {
            get
            {
                return ExtendedSMTPFilteringTextResource.GetText(LanguageID, ExtendedSMTPFilteringTextResource.TextIDModuleFullName);
            }
        }

        public override string ModuleShortName
        {
            get
            {
                // Returns the full name, so the short name and the full name are always the same
                // text.
                return ModuleFullName;
            }
        }

        public override bool ValidateSettings()
        {
            // Always returns true whatever the controls hold; the links between related checkboxes
            // are kept by their CheckedChanged handlers, not checked here.
            return true;
        }


        #endregion

        #region Control Creation and Operation

        /// <summary>
        /// Indexes of the top tabs, in the order CreateChildControls adds them. SetVisibleTab
        /// compares the selected index with these, so reordering the AddTab calls requires
        /// renumbering these constants.
        /// </summary>
        public const int TABID_INTELLIGENT_ROUTING = 0;
        public const int TABID_WILDCARD_ADDRESS = 1;
        public const int TABID_CATCHALL = 2;
        public const int TABID_HONEYPOT = 3;
        public const int TABID_STATISTICS = 4;
        public const int TABID_HELP = 5;

        /// <summary>
        /// Page size and page-button count given to the catch-all and statistics grids on their
        /// first bind, which is when their PageSize still differs from this value.
        /// </summary>
        private const int DEFAULT_DATAGRID_PAGE_SIZE = 10;

        /// <summary>
        /// Positions of the three tabs added in Help_CreateChildControls, which picks tab text
        /// entries 0, 2 and 3.
        /// </summary>
        private const int TABID_HELP_INTELLIGENT_ROUTING = 0;
        private const int TABID_HELP_CATCHALL = 1;
        private const int TABID_HELP_HONEYPOT = 2;

        /// <summary>
        /// Time-range tab positions in _tabStatistics; BindStatisticsInternal switches on these to
        /// set the graph's start and end dates.
        /// </summary>
        private const int TABID_STATISTICS_LAST24HOURS = 0;
        private const int TABID_STATISTICS_LASTWEEK = 1;
        private const int TABID_STATISTICS_LASTMONTH = 2;

        /// <summary>
        /// Positions in _tabStatisticsDetails: the per-mailbox overview grid or the
        /// per-recipient-address grid for one chosen entity.
        /// </summary>
        private const int TABID_STATISTICS_OVERVIEW = 0;
        private const int TABID_STATISTICS_DETAILED = 1;

        /// <summary>
        /// Pixel width written both into the graph context and into the style of the img tag that
        /// shows the graph.
        /// </summary>
        private const int DEFAULT_STATISTICS_GRAPH_WIDTH = 690;

        /// <summary>
        /// Creates every control, then writes them out as one HTML table: the tab strip and a
        /// separator row, the six section placeholders, the save row and the closing tag. The
        /// section builders run before the table markup is added, and three of them add their modal
        /// dialogs straight to Controls, so those dialogs come ahead of the table in the control
        /// tree.
        /// </summary>
        protected override void CreateChildControls()
        {
            // The base controls are created first, so they come before this table in Controls.
            base.CreateChildControls();

            _tabCtrl = new TabCtrl();
            _tabCtrl.ID = "_tabCtrl";
            _tabCtrl.Click += new TabCtrl.TabCtrlEventHandler(_tabCtrl_Click);
            // Query-string key that OnInitializePluginControl reads to open a given tab when the
            // control is initialised.
            _tabCtrl.QueryStringIdentifyer = "eSmtpTabID";

            // Entries 0 to 3 name the four settings tabs and entry 4 names the help tab. The
            // statistics tab takes its text from a shared menu resource, which is why entry 4 is
            // used for the sixth tab and not the fifth.
            string[] allTabHeaderText = ExtendedSMTPFilteringTextResource.GetMultipleEntryText(LanguageID, ExtendedSMTPFilteringTextResource.TextIDTabAreas);

            _tabCtrl.AddTab(allTabHeaderText[0]);
            _tabCtrl.AddTab(allTabHeaderText[1]);
            _tabCtrl.AddTab(allTabHeaderText[2]);
            _tabCtrl.AddTab(allTabHeaderText[3]);
            _tabCtrl.AddTab(MenuDefinitionTextResources.GetTextStatic(LanguageID, MenuDefinitionTextResources.TextIDStatistics));
            _tabCtrl.AddTab(allTabHeaderText[4]);

            _btnSaveChanges = new ExImageButton();
            _btnSaveChanges.ID = "_btnSaveChanges";
            _btnSaveChanges.Text = CommonPhrases.GetText(LanguageID, 0);
            _btnSaveChanges.Click += new EventHandler(_btnSaveChanges_Click);

            // A bare Control used as a container, so SetVisibleTab can hide the whole save row on
            // the statistics and help tabs with one Visible flag.
            _plcSaveChanges = new Control();
            _plcSaveChanges.ID = "_plcSaveChanges";

            IntelligentRouting_CreateChildControls();
            WildcardAddress_CreateChildControls();
            CatchAll_CreateChildControls();
            Honeypot_CreateChildControls();
            Statistics_CreateChildControls();
            Help_CreateChildControls();

            // Opens the table that is closed at the end of this method; every section placeholder
            // emits its own tr/td rows inside it.
            ControlCollectionExtensionHelper.Add(Controls,
                                                 "<table cellspacing=\"2\" cellpadding=\"2\" style=\"width:100%;border-width:0px;\">" +
                                                 "<tr><td>", _tabCtrl, "</td></tr>" +
                                                 "<tr>" +
                                                 "<td style=\"height:9px;background-image:url('/img/hdot.gif');background-repeat:repeat-x;\">" +
                                                 "<img src=\"/img/tdot.gif\" style=\"border-width:0px;height:9px;\"/>" +
                                                 "</td>" +
                                                 "</tr>");

            // Added in a fixed order, but only one placeholder is visible at a time, as chosen by
            // SetVisibleTab.
            Controls.Add(_plcIntelligentRouting);
            Controls.Add(_plcWildcardAddress);
            Controls.Add(_plcCatchAll);
            Controls.Add(_plcHoneypot);
            Controls.Add(_plcStatistics);
            Controls.Add(_plcHelp);

            // The save row comes after all section placeholders, so when it is visible it renders
            // below the active section.
            ControlCollectionExtensionHelper.Add(Controls, _plcSaveChanges);

            ControlCollectionExtensionHelper.Add(_plcSaveChanges,
                                                 "<tr><td><br/><br/>", _btnSaveChanges, "</td></tr>");

            ControlCollectionExtensionHelper.Add(Controls,
                                                 "</table>");
        }

        /// <summary>
        /// Takes the stored settings object, overwrites it section by section from the controls and
        /// the ViewState lists, then stores it with SetSettings. Sections on hidden tabs are
        /// written too, because their controls keep their state across postbacks. The section
        /// setters use the cast result without a null check, so GetSettings must return an
        /// ExtendedSMTPFilteringServiceSettings.
        /// </summary>
        void _btnSaveChanges_Click(object sender, EventArgs e)
        {
            ExtendedSMTPFilteringServiceSettings settings = GetSettings() as ExtendedSMTPFilteringServiceSettings;

            IntelligentRouting_SetSettings(settings);
            WildcardAddress_SetSettings(settings);
            CatchAll_SetSettings(settings);
            Honeypot_SetSettings(settings);

            SetSettings(settings);
        }

        void _tabCtrl_Click(object sender, TabCtrl.TabCtrlEventArgs e)
        {
            // e.Index is the index of the clicked tab, matching the TABID_* constants.
            SetVisibleTab(e.Index);
        }

        /// <summary>
        /// Marks the tab selected and shows the one placeholder whose constant equals tabID. An
        /// index outside 0 to 5 hides all six placeholders, and the save row is hidden only for
        /// TABID_STATISTICS and TABID_HELP; for example index 2 shows the catch-all section and the
        /// save row, while index 4 shows statistics with no save row.
        /// </summary>
        private void SetVisibleTab(int tabID)
        {
            _tabCtrl.SelectedIndex = tabID;

            _plcIntelligentRouting.Visible = tabID == TABID_INTELLIGENT_ROUTING;
            _plcWildcardAddress.Visible = tabID == TABID_WILDCARD_ADDRESS;
            _plcCatchAll.Visible = tabID == TABID_CATCHALL;
            _plcHoneypot.Visible = tabID == TABID_HONEYPOT;
            _plcStatistics.Visible = tabID == TABID_STATISTICS;
            _plcHelp.Visible = tabID == TABID_HELP;

            _plcSaveChanges.Visible = !(tabID == TABID_STATISTICS) && !(tabID == TABID_HELP);

            // Raised on every tab change so OnPreRender binds the grid of the newly shown tab;
            // without it OnPreRender skips binding for the wildcard, catch-all and statistics
            // tabs.
            DoBindData = true;
        }

        /// <summary>
        /// Copies the stored settings into the controls and ViewState, then opens the requested
        /// tab. Each stored user-state flag is applied by checking its box and calling the shared
        /// user-type handler as if the box had been clicked, so the same exclusions between those
        /// boxes apply to loaded values, and a later check can undo what an earlier one set. With
        /// no settings object only the tab selection runs.
        /// </summary>
        protected override void OnInitializePluginControl()
        {
            ExtendedSMTPFilteringServiceSettings settings = GetSettings() as ExtendedSMTPFilteringServiceSettings;

            if (settings != null)
            {
                // The heuristics enum is stored on the slider as its int value and cast back to
                // the enum in IntelligentRouting_SetSettings.
                _sliderIntelligentRoutingHeuristics.Value = (int)settings.IntelligentRoutingHeuristicsLevel;
                _chkIntelligentRoutingEnabled.Checked = settings.IntelligentRoutingEnabled;
                _chkIntelligentRoutingGreylistingEnabled.Checked = settings.IntelligentRoutingGreyListingEnabled;

                // Starts disabled; only the only-marked branch of the user-type handler below
                // turns it on again, when that state was stored.
                _btnIntelligentRoutingMarkRoutingEnabledMailboxes.Enabled = false;
                // Encodes the GUID list into ViewState as packed 16-byte blocks; see
                // IntelligentRoutingMailboxIDs.
                IntelligentRoutingMailboxIDs = settings.IntelligentRoutingMailboxIDs;

                // (states & flag) == flag is true when every bit of the flag is set, so AllUsers
                // is matched even when stored together with other states.
                if ((settings.IntelligentRoutingUserStates & ExtendedSMTPFilteringIntelligentRoutingUserStateEnum
                                                                 .AllUsers) ==
                    ExtendedSMTPFilteringIntelligentRoutingUserStateEnum.AllUsers)
                {
                    _chkIntelligentRoutingFilteringNotRequired.Checked = true;
                    _chkIntelligentRoutingFilteringUserType_CheckChanged(_chkIntelligentRoutingFilteringNotRequired,
                                                                         EventArgs.Empty);
                }
                // Compared with == rather than masked, so this box is checked only when
                // OnlyMarkedMailboxes is the sole stored state. Saving with that box checked
                // writes it alone, because its handler clears the four other user-state boxes.
                if (settings.IntelligentRoutingUserStates ==
                    ExtendedSMTPFilteringIntelligentRoutingUserStateEnum.OnlyMarkedMailboxes)
                {
                    _chkIntelligentRoutingOnlyMarkedMailboxes.Checked = true;
                    _chkIntelligentRoutingFilteringUserType_CheckChanged(_chkIntelligentRoutingOnlyMarkedMailboxes,
                                                                         EventArgs.Empty);
                }
                // Example: stored AllUsers | FilterEnabled. The AllUsers step checks not-required
                // and clears the filter-enabled box; this step checks that box again, and the
                // handler then clears not-required, so the later flag wins.
                if ((settings.IntelligentRoutingUserStates & ExtendedSMTPFilteringIntelligentRoutingUserStateEnum
                                                                 .FilterEnabled) ==
                    ExtendedSMTPFilteringIntelligentRoutingUserStateEnum.FilterEnabled)
                {
                    _chkIntelligentRoutingPellaLorEnabled.Checked = true;
                    _chkIntelligentRoutingFilteringUserType_CheckChanged(_chkIntelligentRoutingPellaLorEnabled,
                                                                         EventArgs.Empty);
                }
                if ((settings.IntelligentRoutingUserStates & ExtendedSMTPFilteringIntelligentRoutingUserStateEnum
                                                                 .AntivirusEnabled) ==
                    ExtendedSMTPFilteringIntelligentRoutingUserStateEnum.AntivirusEnabled)
                {
                    _chkIntelligentRoutingVIRUSfighterEnabled.Checked = true;
                    _chkIntelligentRoutingFilteringUserType_CheckChanged(_chkIntelligentRoutingVIRUSfighterEnabled,
                                                                         EventArgs.Empty);
                }
                // Checked last, so the groups branch of the handler runs after all others; if only
                // this box is checked, the handler sets not-required on again.
                if ((settings.IntelligentRoutingUserStates & ExtendedSMTPFilteringIntelligentRoutingUserStateEnum
                                                                 .EmailEnabledGroups) ==
                    ExtendedSMTPFilteringIntelligentRoutingUserStateEnum.EmailEnabledGroups)
                {
                    _chkIntelligentRoutingEmailEnabledGroups.Checked = true;
                    _chkIntelligentRoutingFilteringUserType_CheckChanged(_chkIntelligentRoutingEmailEnabledGroups,
                                                                         EventArgs.Empty);
                }

                _chkWildcardAddressEnabled.Checked = settings.WildcardAddressEnabled;
                _chkWildcardAddressGreylistingEnabled.Checked = settings.WildcardAddressGreyListingEnabled;
                // The stored list object goes straight into ViewState; it is read and edited there
                // until the save button writes it back.
                WildcardAddresses = settings.WildcardAddressInfoList;

                _chkCatchAllEnabled.Checked = settings.CatchAllEnabled;
                _chkCatchAllGreylistingEnabled.Checked = settings.CatchAllGreyListingEnabled;
                // Same pattern as the wildcard list: the catch-all list lives in ViewState until
                // saved.
                CatchAllMailboxes = settings.CatchAllMailboxes;

                _chkHoneypotEnabled.Checked = settings.HoneypotEnabled;
                _chkHoneypotSuppressNDR.Checked = settings.HoneypotSuppressNDR;
                // Called directly because assigning Checked from code raises no CheckedChanged
                // event; this sets the suppress-NDR box's enabled state from the loaded value.
                _chkHoneypotEnabled_CheckedChanged(_chkHoneypotEnabled, EventArgs.Empty);

                // Runs after every checkbox holds its loaded value, since the per-section enabled
                // states depend on those values.
                SetControlAdministrationStatus();
            }

            int tabID;

            // A missing or non-numeric query value falls back to the first tab; any number, even
            // one outside 0 to 5, is passed to SetVisibleTab unchanged.
            if (int.TryParse(Page.Request.QueryString[_tabCtrl.QueryStringIdentifyer], out tabID))
            {
                SetVisibleTab(tabID);
            }
            else
            {
                SetVisibleTab(TABID_INTELLIGENT_ROUTING);
            }

            // The help strip always opens on its routing page, whichever top tab is shown.
            Help_SetVisibleTab(TABID_HELP_INTELLIGENT_ROUTING);
        }

        /// <summary>
        /// Runs after postback event handlers, so flags they raised in this request are seen here.
        /// The routing tab is handled whenever visible because its level labels are rebuilt every
        /// render; the catch-all, wildcard and statistics tabs bind only when DoBindData was
        /// raised. Honeypot and help have nothing to bind.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            if (_plcIntelligentRouting.Visible)
            {
                IntelligentRouting_OnPreRender();
            }
            else if (DoBindData)
            {
                if (_plcCatchAll.Visible)
                {
                    BindCatchAllMailboxes();
                }
                else if (_plcWildcardAddress.Visible)
                {
                    BindWildcardAddresses();
                }
                else if (_plcStatistics.Visible)
                {
                    // BindStatistics resets the statistics tabs, so it runs only on tab entry; the
                    // statistics pager and tab handlers call BindStatisticsInternal directly and
                    // keep their choices.
                    BindStatistics();
                }
            }
        }

        #region Wildcard Address

        /// <summary>
        /// Wildcard entries being edited, kept in ViewState so changes survive postbacks until
        /// saved. ViewState must be able to serialize the list type. Reads null when no list was
        /// loaded.
        /// </summary>
        internal ExtendedSMTPFilteringWildcardAddressInfoList WildcardAddresses
        {
            get
            {
                return ViewState["wildcardAddresses"] as ExtendedSMTPFilteringWildcardAddressInfoList;
            }
            set
            {
                ViewState["wildcardAddresses"] = value;
            }
        }

        /// <summary>
        /// The add button needs both the permission and the enable box. For users without rights
        /// the remove and configure columns are hidden; no branch here sets them back to shown.
        /// </summary>
        private void WildcardAddress_SetControlAdministrationStatusCallback(bool administrationAllowed)
        {
            _btnWildcardAddressAddMailbox.Enabled = administrationAllowed && _chkWildcardAddressEnabled.Checked;

            if (!administrationAllowed)
            {
                _dgWildcardAddressMailboxes.SetColumnState(DataGridMailboxesBase.ColumnTypeEnum.Remove,
                                                           ExDataGrid.ColumnState.Hidden);
                _dgWildcardAddressMailboxes.SetColumnState(DataGridMailboxesBase.ColumnTypeEnum.ConfigureExtensions,
                                                           ExDataGrid.ColumnState.Hidden);
            }

            _chkWildcardAddressEnabled.Enabled = administrationAllowed;
            _chkWildcardAddressGreylistingEnabled.Enabled = administrationAllowed &&
                                                            _chkWildcardAddressEnabled.Checked;
        }

        /// <summary>
        /// Builds the wildcard section: enable and greylisting boxes, the entry grid, an add button
        /// and two dialogs. The chooser dialog picks a user and hands its ID to the configure
        /// dialog, whose save result updates the ViewState list.
        /// </summary>
        private void WildcardAddress_CreateChildControls()
        {
            _plcWildcardAddress = new Control();
            _plcWildcardAddress.ID = "_plcWildcardAddress";

            _chkWildcardAddressEnabled = new CheckBox();
            _chkWildcardAddressEnabled.ID = "_chkWildcardAddressEnabled";
            // Posting back on toggle lets the handler update the greylisting box and add button at
            // once; the greylisting box itself only reaches the server with the next postback.
            _chkWildcardAddressEnabled.AutoPostBack = true;
            _chkWildcardAddressEnabled.CheckedChanged += _chkWildcardAddressEnabled_CheckedChanged;

            _chkWildcardAddressGreylistingEnabled = new CheckBox();
            _chkWildcardAddressGreylistingEnabled.ID = "_chkWildcardAddressGreylistingEnabled";

            _dgWildcardAddressMailboxes = new WildcardAddressDataGrid();
            _dgWildcardAddressMailboxes.ID = "_dgWildcardAddressMailboxes";
            // The grid raises these with the row's user GUID; both handlers look the entry up by
            // UniqueUserID.
            _dgWildcardAddressMailboxes.ConfigureWildcardAddress += _dgWildcardAddressMailboxes_ConfigureWildcardAddressMailbox;
            _dgWildcardAddressMailboxes.DeleteWildcardAddress += _dgWildcardAddressMailboxes_DeleteWildcardAddressMailbox;

            _btnWildcardAddressAddMailbox = new ExImageButton();
            _btnWildcardAddressAddMailbox.ID = "_btnWildcardAddressChooseExistingMailbox";
            _btnWildcardAddressAddMailbox.Text = ExtendedSMTPFilteringTextResource.GetText(LanguageID, int.MaxValue - 1);
            _btnWildcardAddressAddMailbox.Click += _btnWildcardAddressAddMailbox_Click;

            _dlgWildcardAddressChooseMailbox = new ModalDialogChooseMailbox();
            _dlgWildcardAddressChooseMailbox.ID = "_dlgWildcardAddressChooseMailbox";
            _dlgWildcardAddressChooseMailbox.OnModalDialogClose += _dlgWildcardAddressChooseMailbox_OnModalDialogClose;
            // Both dialogs start hidden and are opened by setting Visible and InitializeDialog in
            // the handlers below.
            _dlgWildcardAddressChooseMailbox.Visible = false;

            // The configure dialog is given this administration control at construction.
            _dlgConfigureWildcardAddressMailbox = new ModalDialogWildcardAddressConfigureMailbox(this);
            _dlgConfigureWildcardAddressMailbox.ID = "_dlgConfigureWildcardAddressMailbox";
            _dlgConfigureWildcardAddressMailbox.OnModalDialogClose +=
                _dlgConfigureWildcardAddressMailbox_OnModalDialogClose;
            _dlgConfigureWildcardAddressMailbox.Visible = false;

            ControlCollectionExtensionHelper.Add(_plcWildcardAddress.Controls,
                                                 "<tr><td>" + ExtendedSMTPFilteringTextResource.GetText(LanguageID, ExtendedSMTPFilteringTextResource.TextIDWildcardAddressHeader) + "<br/><br/></td></tr>");

            ControlCollectionExtensionHelper.Add(_plcWildcardAddress.Controls,
                                                 "<tr><td>" +
                                                 ExtendedSMTPFilteringTextResource.GetText(LanguageID, int.MaxValue - 2) + ":&nbsp;", _chkWildcardAddressEnabled,
                                                 "<br/><br/></td></tr>");

            ControlCollectionExtensionHelper.Add(_plcWildcardAddress.Controls,
                                                "<tr><td>" + ExtendedSMTPFilteringTextResource.GetText(LanguageID, ExtendedSMTPFilteringTextResource.TextIDGreylistingHeader) + ":&nbsp;", _chkWildcardAddressGreylistingEnabled,
                                                "<br/><br/></td></tr>");

            ControlCollectionExtensionHelper.Add(_plcWildcardAddress.Controls,
                                                 "<tr><td>" +
                                                 ExtendedSMTPFilteringTextResource.GetText(LanguageID, int.MaxValue) + ":<br/>" +
                                                 "</td><tr>" +
                                                 "<tr><td>", _dgWildcardAddressMailboxes, "</td></tr>");

            ControlCollectionExtensionHelper.Add(_plcWildcardAddress.Controls,
                                                 "<tr><td>" +
                                                 "<br/><br/>",
                                                 _btnWildcardAddressAddMailbox,
                                                 "</td></tr>");

            // Dialogs go into the outer Controls collection rather than the section placeholder,
            // so hiding the section does not hide an open dialog.
            Controls.Add(_dlgWildcardAddressChooseMailbox);
            Controls.Add(_dlgConfigureWildcardAddressMailbox);
        }

        /// <summary>
        /// Writes the ViewState list object itself; when no list was ever loaded this stores null.
        /// </summary>
        private void WildcardAddress_SetSettings(ExtendedSMTPFilteringServiceSettings settings)
        {
            settings.WildcardAddressEnabled = _chkWildcardAddressEnabled.Checked;
            settings.WildcardAddressGreyListingEnabled = _chkWildcardAddressGreylistingEnabled.Checked;
            settings.WildcardAddressInfoList = WildcardAddresses;
        }

        /// <summary>
        /// ANDing with AdministrationAllowed means toggling the box never enables the greylisting
        /// box or add button for a user without administration rights.
        /// </summary>
        void _chkWildcardAddressEnabled_CheckedChanged(object sender, EventArgs e)
        {
            bool enabledState = _chkWildcardAddressEnabled.Checked && AdministrationAllowed;
            _chkWildcardAddressGreylistingEnabled.Enabled = enabledState;
            _btnWildcardAddressAddMailbox.Enabled = enabledState;
        }

        /// <summary>
        /// Removes the first entry whose UniqueUserID matches. An ID not in the list changes
        /// nothing and skips rebinding; otherwise the list is written back to ViewState and the
        /// grid rebinds in OnPreRender.
        /// </summary>
        void _dgWildcardAddressMailboxes_DeleteWildcardAddressMailbox(Guid uniqueUserID)
        {
            ExtendedSMTPFilteringWildcardAddressInfoList mailboxes = WildcardAddresses;
            int index = mailboxes.FindIndex(delegate(ExtendedSMTPFilteringWildcardAddressInfo mailboxInfo)
                                                {
                                                    return mailboxInfo.UniqueUserID.Equals(uniqueUserID);
                                                });
            if (index != -1)
            {
                mailboxes.RemoveAt(index);
                WildcardAddresses = mailboxes;
                DoBindData = true;
            }
        }

        void _dgWildcardAddressMailboxes_ConfigureWildcardAddressMailbox(Guid uniqueUserID)
        {
            ShowConfigureWildcardAddressMailbox(uniqueUserID);
        }

        /// <summary>
        /// Only the WILDCARDADDRESS_SAVE result changes anything. An entry for the same user gets
        /// only its WildcardEmailAddresses replaced; otherwise the dialog's object is appended.
        /// Example: the list holds users A and B; a save for B replaces B's addresses and the count
        /// stays 2, while a save for a new user C makes the count 3.
        /// </summary>
        void _dlgConfigureWildcardAddressMailbox_OnModalDialogClose(object sender, ModalDialogResultEventArgs e)
        {
            if (e != null && e.Result == "WILDCARDADDRESS_SAVE")
            {
                ExtendedSMTPFilteringWildcardAddressInfo wildcardAddressInfo =
                    _dlgConfigureWildcardAddressMailbox.WildcardAddressInfo;
                ExtendedSMTPFilteringWildcardAddressInfoList wildcardAddresses = WildcardAddresses;
                bool foundRecord = false;
                foreach (ExtendedSMTPFilteringWildcardAddressInfo existingWildcardAddressInfo in wildcardAddresses)
                {
                    if (existingWildcardAddressInfo.UniqueUserID.Equals(wildcardAddressInfo.UniqueUserID))
                    {
                        foundRecord = true;
                        existingWildcardAddressInfo.WildcardEmailAddresses =
                            wildcardAddressInfo.WildcardEmailAddresses;
                        break;
                    }
                }

                if (!foundRecord)
                {
                    wildcardAddresses.Add(wildcardAddressInfo);
                }

                DoBindData = true;
            }
        }

        /// <summary>
        /// Looks the user up in the enterprise user list; a user that is missing, not an
        /// IExchangeUser, or without a primary SMTP address gets no dialog and no message. An
        /// existing entry object is handed to the dialog itself; a new user gets a fresh entry that
        /// joins the list only when the dialog closes with a save.
        /// </summary>
        private void ShowConfigureWildcardAddressMailbox(Guid uniqueUserID)
        {
            IExchangeUser user =
                EnterpriseCacheManager.GetUserList(true).GetUser(uniqueUserID) as IExchangeUser;
            if (user != null && !string.IsNullOrEmpty(user.PrimarySMTPAddress))
            {
                ExtendedSMTPFilteringWildcardAddressInfo wildcardAddressInfo = null;
                foreach (ExtendedSMTPFilteringWildcardAddressInfo addressInfo in WildcardAddresses)
                {
                    if (addressInfo.UniqueUserID.Equals(uniqueUserID))
                    {
                        wildcardAddressInfo = addressInfo;
                        break;
                    }
                }

                if (wildcardAddressInfo == null)
                {
                    wildcardAddressInfo = new ExtendedSMTPFilteringWildcardAddressInfo();
                    // The new entry takes the ID from the user object, which equals uniqueUserID
                    // since the lookup used it.
                    wildcardAddressInfo.UniqueUserID = user.UniqueID;
                }

                _dlgConfigureWildcardAddressMailbox.WildcardAddressInfo = wildcardAddressInfo;
                _dlgConfigureWildcardAddressMailbox.LanguageID = LanguageID;
                _dlgConfigureWildcardAddressMailbox.SecurityType = SecurityType;
                _dlgConfigureWildcardAddressMailbox.UsergroupID = UsergroupID;

                _dlgConfigureWildcardAddressMailbox.Visible = true;

                // Force dialog to show
                _dlgConfigureWildcardAddressMailbox.InitializeDialog = true;
            }
        }

        /// <summary>
        /// The chooser's result is parsed as a GUID string and goes straight into the configure
        /// dialog, so choosing a user and configuring it form one flow. Any non-null result is
        /// parsed; new Guid throws on text that is not a GUID.
        /// </summary>
        void _dlgWildcardAddressChooseMailbox_OnModalDialogClose(object sender, ModalDialogResultEventArgs e)
        {
            if (e != null && e.Result != null)
            {
                ShowConfigureWildcardAddressMailbox(new Guid(e.Result));
            }
        }

        /// <summary>
        /// Collects the user IDs already in the list so the chooser leaves them out, which keeps
        /// one entry per user. An empty list passes null rather than an empty list; Count is read
        /// directly, so the ViewState list must have been loaded.
        /// </summary>
        void _btnWildcardAddressAddMailbox_Click(object sender, EventArgs e)
        {
            ExtendedSMTPFilteringWildcardAddressInfoList existingWildcardAddresses = WildcardAddresses;
            List<Guid> existingUserIDs = null;
            int itemCount = existingWildcardAddresses.Count;
            if (itemCount != 0)
            {
                existingUserIDs = new List<Guid>(itemCount);
                foreach (ExtendedSMTPFilteringWildcardAddressInfo wildcardAddressInfo in
                    existingWildcardAddresses)
                {
                    existingUserIDs.Add(wildcardAddressInfo.UniqueUserID);
                }
            }

            _dlgWildcardAddressChooseMailbox.ExcludeUserIDList = existingUserIDs;
            _dlgWildcardAddressChooseMailbox.LanguageID = LanguageID;
            _dlgWildcardAddressChooseMailbox.UsergroupID = UsergroupID;
            _dlgWildcardAddressChooseMailbox.SecurityType = SecurityType;

            // The chained assignment sets InitializeDialog to true and then Visible to the same
            // value.
            _dlgWildcardAddressChooseMailbox.Visible = _dlgWildcardAddressChooseMailbox.InitializeDialog = true;
        }

        /// <summary>
        /// Builds the grid source from the stored entries and the users of the current user group,
        /// then binds; unlike the catch-all grid this one gets no paging settings.
        /// </summary>
        private void BindWildcardAddresses()
        {
            ExtendedSMTPFilteringWildcardAddressInfoList wildcardAddresses = WildcardAddresses;
            WildcardAddressInfoList source =
                new WildcardAddressInfoList(wildcardAddresses,
                                            PellaLor.Enterprise.Administration.Controls.EnterpriseCacheManager
                                                .GetUserList(true).GetUsergroupUsers(UsergroupID));
            _dgWildcardAddressMailboxes.DataSource = source;
            _dgWildcardAddressMailboxes.DataBind();
        }

        #endregion

        #region Help

        /// <summary>
        /// Builds the help section: its own tab strip over three static text panels. It reuses the
        /// main tab text array and picks entries 0, 2 and 3, so the help tabs carry the routing,
        /// catch-all and honeypot headings in the order the TABID_HELP_* constants expect.
        /// </summary>
        private void Help_CreateChildControls()
        {
            _plcHelp = new Control();
            _plcHelp.ID = "_plcHelp";

            _tabHelpCtrl = new TabCtrl();
            _tabHelpCtrl.ID = "_tabHelpCtrl";
            // Has its own query-string key, separate from the main strip's, so the two selections
            // do not collide.
            _tabHelpCtrl.QueryStringIdentifyer = "eSmtpHelpTabID";
            _tabHelpCtrl.Click += new TabCtrl.TabCtrlEventHandler(_tabHelpCtrl_Click);

            string[] allTabHeaderText = ExtendedSMTPFilteringTextResource.GetMultipleEntryText(LanguageID, ExtendedSMTPFilteringTextResource.TextIDTabAreas);

            _tabHelpCtrl.AddTab(allTabHeaderText[0]);
            _tabHelpCtrl.AddTab(allTabHeaderText[2]);
            _tabHelpCtrl.AddTab(allTabHeaderText[3]);

            _plcHelpIntelligentRouting = new Control();
            _plcHelpIntelligentRouting.ID = "_plcHelpIntelligentRouting";

            _plcHelpCatchAll = new Control();
            _plcHelpCatchAll.ID = "_plcHelpCatchAll";

            _plcHelpHoneypot = new Control();
            _plcHelpHoneypot.ID = "_plcHelpHoneypot";

            ControlCollectionExtensionHelper.Add(_plcHelp,
                                                 "<tr>" +
                                                 "<td><b>" + CommonPhrases.GetText(LanguageID, 31) + "</b></td>" +
                                                 "</tr>" +
                                                 "<tr><td>", _tabHelpCtrl, "</td></tr>" +
                                                 "<tr>" +
                                                 "<td style=\"height:9px;background-image:url('/img/hdot.gif');background-repeat:repeat-x;\">" +
                                                 "<img src=\"/img/tdot.gif\" style=\"border-width:0px;height:9px;\"/>" +
                                                 "</td>" +
                                                 "</tr>");

            ControlCollectionExtensionHelper.Add(_plcHelpIntelligentRouting,
                                                 "<tr><td>" + ExtendedSMTPFilteringTextResource.GetText(LanguageID, ExtendedSMTPFilteringTextResource.TextIDIntelligentRoutingHelp) +
                                                 "</td></tr>");

            ControlCollectionExtensionHelper.Add(_plcHelpCatchAll,
                                                 "<tr><td>" + ExtendedSMTPFilteringTextResource.GetText(LanguageID, ExtendedSMTPFilteringTextResource.TextIDCatchAllHelp) +
                                                 "</td></tr>");

            ControlCollectionExtensionHelper.Add(_plcHelpHoneypot,
                                                 "<tr><td>" + ExtendedSMTPFilteringTextResource.GetText(LanguageID, ExtendedSMTPFilteringTextResource.TextIDHoneypotHelp) +
                                                 "</td></tr>");


            // All three panels stay in the tree; Help_SetVisibleTab decides which one renders.
            _plcHelp.Controls.Add(_plcHelpIntelligentRouting);
            _plcHelp.Controls.Add(_plcHelpCatchAll);
            _plcHelp.Controls.Add(_plcHelpHoneypot);
        }

        void _tabHelpCtrl_Click(object sender, TabCtrl.TabCtrlEventArgs e)
        {
            // Shows the panel matching the help strip's SelectedIndex.
            Help_SetVisibleTab(_tabHelpCtrl.SelectedIndex);
        }

        /// <summary>
        /// Selects the tab and shows the one panel whose constant equals tabID; an index outside 0
        /// to 2 hides all three.
        /// </summary>
        private void Help_SetVisibleTab(int tabID)
        {
            _tabHelpCtrl.SelectedIndex = tabID;

            _plcHelpIntelligentRouting.Visible = tabID == TABID_HELP_INTELLIGENT_ROUTING;
            _plcHelpCatchAll.Visible = tabID == TABID_HELP_CATCHALL;
            _plcHelpHoneypot.Visible = tabID == TABID_HELP_HONEYPOT;
        }

        #endregion

        #region Statistics

        /// <summary>
        /// GUID of the entity shown in the detailed statistics, kept in ViewState as the 16-byte
        /// array from ToByteArray and rebuilt with the byte-array constructor. No stored value
        /// reads as Guid.Empty, which is also what BindStatistics and the overview tab click reset
        /// it to.
        /// </summary>
        private Guid UniqueMailEnabledEntityID
        {
            get
            {
                byte[] b = ViewState["UniqueMailEnabledEntityID"] as byte[];
                if (b == null)
                {
                    return Guid.Empty;
                }
                else
                {
                    return new Guid(b);
                }
            }
            set
            {
                ViewState["UniqueMailEnabledEntityID"] = value.ToByteArray();
            }
        }

        /// <summary>
        /// Builds the statistics section: a time-range strip, an overview/detailed strip, a mailbox
        /// caption, the graph image and two grid-and-pager pairs. The per-mailbox grid raises a
        /// drill-down event that fills the per-recipient grid; every tab click and page change
        /// rebinds through BindStatisticsInternal.
        /// </summary>
        private void Statistics_CreateChildControls()
        {
            _plcStatistics = new Control();
            _plcStatistics.ID = "_plcStatistics";

            _plcStatisticsMailboxes = new Control();
            _plcStatisticsMailboxes.ID = "_plcStatisticsMailboxes";

            _plcStatisticsDetailed = new Control();
            _plcStatisticsDetailed.ID = "_plcStatisticsDetailed";

            // The constructor argument sets what the grid lists: per mailbox here, per original
            // recipient address for _dgStatisticsDetailed.
            _dgStatisticsMailboxes = new StatisticsMailboxDataGrid(StatisticsMailboxDataGrid.StatisticsTypeEnum.Mailboxes);
            _dgStatisticsMailboxes.ID = "_dgStatisticsMailboxes";
            _dgStatisticsMailboxes.OnStatisticsMailboxEvent += _dgStatisticsMailboxes_OnStatisticsMailboxEvent;

            _pagerStatisticsMailboxes = new DataPager();
            _pagerStatisticsMailboxes.ID = "_pagerStatisticsMailboxes";
            _pagerStatisticsMailboxes.PageInfoText = CommonPhrases.GetText(LanguageID, 59);
            // Both pagers share one handler, which tells them apart by sender.
            _pagerStatisticsMailboxes.Command += _pagerStatistics_Command;

            _dgStatisticsDetailed = new StatisticsMailboxDataGrid(StatisticsMailboxDataGrid.StatisticsTypeEnum.OriginalRecipientAddresses);
            _dgStatisticsDetailed.ID = "_dgStatisticsDetailed";

            _pagerStatisticsDetailed = new DataPager();
            _pagerStatisticsDetailed.ID = "_pagerStatisticsDetailed";
            _pagerStatisticsDetailed.PageInfoText = CommonPhrases.GetText(LanguageID, 59);
            _pagerStatisticsDetailed.Command += _pagerStatistics_Command;

            _tabStatistics = new TabCtrl();
            _tabStatistics.ID = "_tabStatistics";
            _tabStatistics.QueryStringIdentifyer = "TabIDStatistics";
            _tabStatistics.AddTab(StatisticsTextResource.GetText(LanguageID, 37));
            _tabStatistics.AddTab(StatisticsTextResource.GetText(LanguageID, 1));
            _tabStatistics.AddTab(StatisticsTextResource.GetText(LanguageID, 2));
            _tabStatistics.Click += _tabStatistics_Click;

            _tabStatisticsDetails = new TabCtrl();
            _tabStatisticsDetails.ID = "_tabStatisticsDetails";
            _tabStatisticsDetails.QueryStringIdentifyer = "TabIDStatisticsDetails";
            _tabStatisticsDetails.AddTab(StatisticsTextResource.GetText(LanguageID, 38));
            _tabStatisticsDetails.AddTab(StatisticsTextResource.GetText(LanguageID, 30));
            _tabStatisticsDetails.Click += new TabCtrl.TabCtrlEventHandler(_tabStatisticsDetails_Click);

            // Holds a raw img tag written in BindStatisticsInternal, so the graph is fetched by
            // the browser as a separate request.
            _lblStatisticsSplineGraphImage = new Literal();
            _lblStatisticsSplineGraphImage.ID = "_lblStatisticsSplineGraphImage";

            _lblStatisticsDetailedMailbox = new Literal();
            _lblStatisticsDetailedMailbox.ID = "_lblStatisticsDetailedMailbox";

            _plcStatisticsDetailedMailbox = new Control();
            _plcStatisticsDetailedMailbox.ID = "_plcStatisticsDetailedMailbox";

            // Layout order: range strip, detail strip, mailbox caption, graph, then the two grid
            // panels, of which BindStatisticsInternal shows one.
            ControlCollectionExtensionHelper.Add(_plcStatistics,
                                                 "<tr><td>", _tabStatistics, "</td></tr>" +
                                                 "<tr>" +
                                                 "<td style=\"height:9px;background-image:url('/img/hdot.gif');background-repeat:repeat-x;\">" +
                                                 "<img src=\"/img/tdot.gif\" style=\"border-width:0px;height:9px;\"/>" +
                                                 "</td>" +
                                                 "</tr>");

            ControlCollectionExtensionHelper.Add(_plcStatistics,
                                                 "<tr><td>", _tabStatisticsDetails, "</td></tr>" +
                                                 "<tr>" +
                                                 "<td style=\"height:9px;background-image:url('/img/hdot.gif');background-repeat:repeat-x;\">" +
                                                 "<img src=\"/img/tdot.gif\" style=\"border-width:0px;height:9px;\"/>" +
                                                 "</td>" +
                                                 "</tr>");
            // Mailbox caption
            ControlCollectionExtensionHelper.Add(_plcStatisticsDetailedMailbox,
                                                 "<tr><td>" +
                                                 "<b>" + CommonPhrases.GetText(LanguageID, 69) +
                                                 ":</b>&nbsp", _lblStatisticsDetailedMailbox, "</td></tr>");

            ControlCollectionExtensionHelper.Add(_plcStatistics, _plcStatisticsDetailedMailbox);
            ControlCollectionExtensionHelper.Add(_plcStatistics, "<tr><td>",
                                                 _lblStatisticsSplineGraphImage,
                                                 "</tr></td>");

            ControlCollectionExtensionHelper.Add(_plcStatisticsMailboxes,
                                                 "<tr><td>", _dgStatisticsMailboxes, "</td></tr>" +
                                                 "<tr><td style=\"white-space:nowrap;\">");
            ControlCollectionExtensionHelper.Add(_plcStatisticsMailboxes, _pagerStatisticsMailboxes, "</td></tr>");

            ControlCollectionExtensionHelper.Add(_plcStatisticsDetailed,
                                                 "<tr><td>", _dgStatisticsDetailed, "</td></tr>" +
                                                 "<tr><td style=\"white-space:nowrap;\">");
            ControlCollectionExtensionHelper.Add(_plcStatisticsDetailed, _pagerStatisticsDetailed, "</td></tr>");

            ControlCollectionExtensionHelper.Add(_plcStatistics, _plcStatisticsMailboxes);
            ControlCollectionExtensionHelper.Add(_plcStatistics, _plcStatisticsDetailed);
        }

        /// <summary>
        /// Maps the sending pager to its grid; a sender that is neither pager is ignored. The
        /// pager's argument is a 1-based page number and the grid's CurrentPageIndex is 0-based: an
        /// argument of "3" sets page index 2 and pager index 3. Convert.ToInt32 throws on a
        /// non-numeric argument.
        /// </summary>
        void _pagerStatistics_Command(object sender, CommandEventArgs e)
        {
            DataPager pager = null;
            StatisticsMailboxDataGrid datagrid = null;
            if (sender == _pagerStatisticsMailboxes)
            {
                pager = _pagerStatisticsMailboxes;
                datagrid = _dgStatisticsMailboxes;
            }
            else if (sender == _pagerStatisticsDetailed)
            {
                pager = _pagerStatisticsDetailed;
                datagrid = _dgStatisticsDetailed;
            }

            if (pager != null)
            {
                int newIndex = Convert.ToInt32(e.CommandArgument);
                datagrid.CurrentPageIndex = newIndex - 1;
                pager.CurrentIndex = newIndex;
                // Binding here directly keeps the chosen range and detail tabs; raising DoBindData
                // instead would make OnPreRender call BindStatistics, which resets both.
                BindStatisticsInternal();
            }
        }

        /// <summary>
        /// Choosing the overview clears the chosen entity, so the detailed view has no entity until
        /// a mailbox row is picked again.
        /// </summary>
        void _tabStatisticsDetails_Click(object sender, TabCtrl.TabCtrlEventArgs e)
        {
            if (_tabStatisticsDetails.SelectedIndex == 0) // Overview - Mailboxes
            {
                UniqueMailEnabledEntityID = Guid.Empty;
            }
            BindStatisticsInternal();
        }

        void _tabStatistics_Click(object sender, TabCtrl.TabCtrlEventArgs e)
        {
            // Only the date range changes; the detail tab and chosen entity stay as they were.
            BindStatisticsInternal();
        }

        /// <summary>
        /// A mailbox row picks the entity, switches the detail strip to the detailed tab by code
        /// and starts that grid at its first page before rebinding.
        /// </summary>
        void _dgStatisticsMailboxes_OnStatisticsMailboxEvent(Guid uniqueMailEnabledEntryID)
        {
            UniqueMailEnabledEntityID = uniqueMailEnabledEntryID;
            _tabStatisticsDetails.SelectedIndex = TABID_STATISTICS_DETAILED;
            _dgStatisticsDetailed.CurrentPageIndex = 0;
            BindStatisticsInternal();
        }

        /// <summary>
        /// Full reset used when the statistics tab is entered: last 24 hours, overview, detailed
        /// tab disabled and no entity chosen.
        /// </summary>
        private void BindStatistics()
        {
            _tabStatistics.SelectedIndex = TABID_STATISTICS_LAST24HOURS;
            _tabStatisticsDetails.SelectedIndex = TABID_STATISTICS_OVERVIEW;
            _tabStatisticsDetails.TabEnabledState(TABID_STATISTICS_DETAILED, false);
            UniqueMailEnabledEntityID = Guid.Empty;
            BindStatisticsInternal();
        }

        /// <summary>
        /// Builds the graph context from the selected range, gets statistics through the graph
        /// cache, writes the graph image tag and binds the grid chosen by the detail strip. The
        /// delegate given to GetStatisticsFromCache calls the plugin's GetStatistics method with
        /// the context; when it runs is up to the cache.
        /// </summary>
        private void BindStatisticsInternal()
        {
            ExtendedSMTPFilteringGraphContext graphContext = new ExtendedSMTPFilteringGraphContext();

            graphContext.LanguageID = LanguageID;
            graphContext.UsergroupID = UsergroupID;
            graphContext.TimeZone = TimeZone;
            graphContext.UniqueMailEnabledEntityID = UniqueMailEnabledEntityID;
            graphContext.Width = DEFAULT_STATISTICS_GRAPH_WIDTH;

            // Has no default branch: an index outside 0 to 2 leaves StartDate, EndDate and Title
            // as the new context holds them.
            switch (_tabStatistics.SelectedIndex)
            {
                case TABID_STATISTICS_LAST24HOURS:
                    {
                        DateTime now = DateTime.Now;
                        // Truncates now to the hour and goes back 23 hours: at 14:37 EndDate is
                        // 14:00 today and StartDate 15:00 yesterday.
                        graphContext.EndDate = new DateTime(now.Year, now.Month, now.Day, now.Hour, 0, 0);
                        graphContext.StartDate = graphContext.EndDate.AddHours(-23);

                        graphContext.Title =
                            StatisticsTextResource.GetText(LanguageID, 37);
                        break;
                    }
                case TABID_STATISTICS_LASTWEEK:
                    {
                        // EndDate is the start of the following hour: at 14:37 it is 15:00, and at
                        // 23:37 it is midnight of the next day. StartDate is midnight seven days
                        // before today, since Today.AddHours(1) keeps today's date and the hour is
                        // then set to zero.
                        DateTime now = DateTime.Now.AddHours(1); // Following hour
                        graphContext.EndDate = new DateTime(now.Year, now.Month, now.Day, now.Hour, 0, 0);
                        now = DateTime.Today.AddHours(1);
                        graphContext.StartDate = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0).AddDays(-7);

                        graphContext.Title = string.Format(StatisticsTextResource.GetText(LanguageID, 3),
                                                           graphContext.StartDate.ToShortDateString(),
                                                           graphContext.EndDate.ToShortDateString());
                        break;
                    }
                case TABID_STATISTICS_LASTMONTH:
                    {
                        DateTime now = DateTime.Now.AddHours(1); // Following hour
                        graphContext.EndDate = new DateTime(now.Year, now.Month, now.Day, now.Hour, 0, 0);
                        // Same end as the week view; the start is midnight one month before today,
                        // and AddMonths moves to the last day of a shorter month when the day does
                        // not exist there.
                        now = DateTime.Today.AddHours(1);
                        graphContext.StartDate =
                            new DateTime(now.Year, now.Month, now.Day, 0, 0, 0).AddMonths(-1);

                        graphContext.Title = string.Format(StatisticsTextResource.GetText(LanguageID, 3),
                                                           graphContext.StartDate.ToShortDateString(),
                                                           graphContext.EndDate.ToShortDateString());
                        break;
                    }
            }

            // May be null when the plugin call returns nothing; both grid branches check for that.
            ExchangeMailEnabledEntityList mailboxes = GetExchangeMailEnabledEntityList();
            ExtendedSMTPFilteringServiceStatisticList filterStats =
                ExtendedSMTPFilteringGraphStreamer.GetStatisticsFromCache(graphContext,
                                                                     delegate(ExtendedSMTPFilteringGraphContext gc)
                                                                         {
                                                                             return
                                                                                 PluginMethodInvocation(
                                                                                     "GetStatistics",
                                                                                     true, gc) as
                                                                                 ExtendedSMTPFilteringServiceStatisticList;
                                                                         });

            // Only Width is set on the context above; Height is whatever the context supplies.
            // BuildGraphUrl encodes the context so the browser can fetch the graph separately.
            _lblStatisticsSplineGraphImage.Text = "<img src=\"" + graphContext.BuildGraphUrl() + "\" style=\"width:"
                                                  + graphContext.Width + "px;height:"
                                                  + graphContext.Height + "px;\"/>";

            switch (_tabStatisticsDetails.SelectedIndex)
            {
                case TABID_STATISTICS_OVERVIEW:
                    {
                        _plcStatisticsMailboxes.Visible = true;
                        _plcStatisticsDetailed.Visible = false;
                        _plcStatisticsDetailedMailbox.Visible = false;
                        _dgStatisticsDetailed.Visible = false;

                        _dgStatisticsMailboxes.Visible = true;
                        // Paging is set up on the first bind only: once PageSize equals
                        // DEFAULT_DATAGRID_PAGE_SIZE the block is skipped, so later binds keep the
                        // page chosen through the pager.
                        if (_dgStatisticsMailboxes.PageSize != DEFAULT_DATAGRID_PAGE_SIZE)
                        {
                            _dgStatisticsMailboxes.AllowPaging = true;
                            _dgStatisticsMailboxes.PagerStyle.PageButtonCount = DEFAULT_DATAGRID_PAGE_SIZE;
                            _dgStatisticsMailboxes.PageSize = DEFAULT_DATAGRID_PAGE_SIZE;
                            _dgStatisticsMailboxes.CurrentPageIndex = 0;
                        }
                        // Grouping runs on a clone rather than on the list returned by the cache.
                        // With no entity list the grid gets an empty statistics list.
                        _dgStatisticsMailboxes.DataSource = mailboxes != null
                            ? filterStats.Clone().GroupByMailEnabledEntity(mailboxes) : new ExtendedSMTPFilteringServiceStatisticList();
                        _dgStatisticsMailboxes.DataBind();
                        // Read after DataBind, since the grid's page count depends on the bound
                        // rows.
                        _pagerStatisticsMailboxes.PageCount = _dgStatisticsMailboxes.PageCount;
                        
                        break;
                    }
                case TABID_STATISTICS_DETAILED:
                    {
                        _plcStatisticsMailboxes.Visible = false;
                        _plcStatisticsDetailed.Visible = true;
                        _plcStatisticsDetailedMailbox.Visible = true;
                        _dgStatisticsMailboxes.Visible = false;
                        _dgStatisticsDetailed.Visible = true;

                        // With no entity list, or an entity ID not in it, the lookup gives null
                        // and the view falls back to the overview below.
                        IPluginMailEnabledEntity mailEnabledEntity =
                            mailboxes != null ? mailboxes.GetUniqueMailEnabledEntity(UniqueMailEnabledEntityID) : null;
                        if (mailEnabledEntity != null)
                        {
                            _lblStatisticsDetailedMailbox.Text = mailEnabledEntity.Name;
                            if (_dgStatisticsDetailed.PageSize != DEFAULT_DATAGRID_PAGE_SIZE)
                            {
                                _dgStatisticsDetailed.AllowPaging = true;
                                _dgStatisticsDetailed.PagerStyle.PageButtonCount = DEFAULT_DATAGRID_PAGE_SIZE;
                                _dgStatisticsDetailed.PageSize = DEFAULT_DATAGRID_PAGE_SIZE;
                                _dgStatisticsDetailed.CurrentPageIndex = 0;
                            }
                            // Narrows a clone of the statistics to the chosen entity inside the
                            // graph's date range and stores that list in the graph cache under
                            // this context; the grid then groups a further clone by original
                            // recipient address.
                            ExtendedSMTPFilteringServiceStatisticList extFilterStats = new ExtendedSMTPFilteringServiceStatisticList(filterStats.Clone().Select(graphContext.StartDate, graphContext.EndDate, mailEnabledEntity));
                            ExtendedSMTPFilteringGraphStreamer.AddStatisticsToCache(graphContext, extFilterStats);
                            _dgStatisticsDetailed.DataSource =
                                extFilterStats.Clone().GroupByOriginalRecipientAddress(graphContext.StartDate, graphContext.EndDate, mailEnabledEntity);
                            _dgStatisticsDetailed.DataBind();
                            _pagerStatisticsDetailed.PageCount = _dgStatisticsDetailed.PageCount;
                        }
                        else // Cannot be shown, back to overview
                        {
                            // BindStatistics sets the overview tab and calls this method again,
                            // which then takes the overview branch, so the recursion goes one
                            // level deep.
                            BindStatistics();
                        }

                        break;
                    }
            }
        }

        /// <summary>
        /// Double-checked cache read: on a miss the shared static lock is taken and the cache is
        /// read again, so among concurrent requests only the first calls the plugin's
        /// GetMailEnabledEntityList and the rest find the cached list. A null result is not cached,
        /// so the next call tries the plugin again.
        /// </summary>
        private ExchangeMailEnabledEntityList GetExchangeMailEnabledEntityList()
        {
            const string mailEnabledEntityCacheID = "ExchangeMailEnabledEntityList";
            ExchangeMailEnabledEntityList mailboxes =
                PluginCacheManager.GetFromCache(mailEnabledEntityCacheID) as ExchangeMailEnabledEntityList;

            if (mailboxes == null)
            {
                // Collection not cached
                lock (CacheSyncObject)
                {
                    mailboxes =
                        PluginCacheManager.GetFromCache(mailEnabledEntityCacheID) as ExchangeMailEnabledEntityList;
                    if (mailboxes == null)
                    {
                        mailboxes = PluginMethodInvocation("GetMailEnabledEntityList", true) as
                                    ExchangeMailEnabledEntityList;
                        if (mailboxes != null)
                        {
                            // Cached with an expiry five minutes from now, so mailbox changes show
                            // up in the statistics grids within that time.
                            PluginCacheManager.AddToCache(mailEnabledEntityCacheID, mailboxes,
                                                          DateTime.Now.AddMinutes(5));
                        }
                    }
                }
            }

            return mailboxes;
        }


        #endregion

        #region Intelligent Routing

        /// <summary>
        /// Every routing control needs both the permission and the routing enable box. The mark
        /// button also needs the only-marked box, matching the rule in
        /// _chkIntelligentRoutingEnabled_CheckedChanged.
        /// </summary>
        private void IntelligentRouting_SetControlAdministrationStatusCallback(bool administrationAllowed)
        {
            _chkIntelligentRoutingEnabled.Enabled = administrationAllowed;
            _chkIntelligentRoutingGreylistingEnabled.Enabled = administrationAllowed &&
                                                               _chkIntelligentRoutingEnabled.Checked;
            _sliderIntelligentRoutingHeuristics.Enabled = administrationAllowed &&
                                                          _chkIntelligentRoutingEnabled.Checked;
            _chkIntelligentRoutingFilteringNotRequired.Enabled = administrationAllowed &&
                                                                 _chkIntelligentRoutingEnabled.Checked;
            _chkIntelligentRoutingPellaLorEnabled.Enabled = administrationAllowed &&
                                                               _chkIntelligentRoutingEnabled.Checked;
            _chkIntelligentRoutingVIRUSfighterEnabled.Enabled = administrationAllowed &&
                                                                _chkIntelligentRoutingEnabled.Checked;
            _chkIntelligentRoutingEmailEnabledGroups.Enabled = administrationAllowed &&
                                                               _chkIntelligentRoutingEnabled.Checked;
            _chkIntelligentRoutingOnlyMarkedMailboxes.Enabled = administrationAllowed &&
                                                                _chkIntelligentRoutingEnabled.Checked;
            _btnIntelligentRoutingMarkRoutingEnabledMailboxes.Enabled = administrationAllowed &&
                                                                        _chkIntelligentRoutingEnabled.Checked &&
                                                                        _chkIntelligentRoutingOnlyMarkedMailboxes.
                                                                            Checked;
        }

        /// <summary>
        /// Marked mailbox IDs packed into one byte array in ViewState, 16 bytes per GUID in list
        /// order: three IDs give 48 bytes, and reading splits 48 / 16 into three GUIDs. Each read
        /// builds a new list, so changes to a returned list do not reach ViewState until it is
        /// assigned back. No stored value reads as an empty list.
        /// </summary>
        private List<Guid> IntelligentRoutingMailboxIDs
        {
            get
            {
                byte[] buffer = ViewState["mailboxIDs"] as byte[];
                if (buffer != null)
                {
                    // Integer division, so any trailing bytes short of a full GUID are ignored.
                    int length = buffer.Length / 16;
                    List<Guid> guids = new List<Guid>(length);
                    using (System.IO.MemoryStream stream = new System.IO.MemoryStream(buffer))
                    {
                        byte[] guidBuffer = new byte[16];
                        for (int index = 0; index != length; ++index)
                        {
                            stream.Read(guidBuffer, 0, 16);
                            guids.Add(new Guid(guidBuffer));
                        }
                    }
                    return guids;
                }
                else
                {
                    return new List<Guid>(0);
                }
            }
            set
            {
                // The setter reads value.Count directly, so it needs a non-null list; an empty
                // list stores a zero-length array, which reads back as an empty list.
                using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
                {
                    int limit = value.Count;
                    for (int index = 0; index != limit; ++index)
                    {
                        byte[] buffer = value[index].ToByteArray();
                        stream.Write(buffer, 0, buffer.Length);
                    }

                    ViewState["mailboxIDs"] = stream.ToArray();
                }
            }
        }

        /// <summary>
        /// Builds the routing section: enable and greylisting boxes, a heuristics slider with three
        /// clickable level labels, five user-state boxes, a mark-mailboxes button and the chooser
        /// dialog.
        /// </summary>
        private void IntelligentRouting_CreateChildControls()
        {
            _plcIntelligentRouting = new Control();
            _plcIntelligentRouting.ID = "_plcIntelligentRouting";

            _dlgIntelligentRoutingChooseUsers = new ModalDialogIntelligentRoutingChooseUsers();
            _dlgIntelligentRoutingChooseUsers.ID = "_dlgIntelligentRoutingChooseUsers";
            _dlgIntelligentRoutingChooseUsers.OnModalDialogClose +=
                _dlgIntelligentRoutingChooseUsers_OnModalDialogClose;
            _dlgIntelligentRoutingChooseUsers.Visible = false;

            _sliderIntelligentRoutingHeuristics = new ExSlider();
            _sliderIntelligentRoutingHeuristics.ID = "_sliderIntelligentRoutingHeuristics";
            // The slider spans the numeric values of Off to High in steps of Normal's value; its
            // position is cast to and from the heuristics enum on load and save.
            _sliderIntelligentRoutingHeuristics.Min = (int)ExtendedSMTPFilteringHeuristicsEnum.Off;
            _sliderIntelligentRoutingHeuristics.Max = (int)ExtendedSMTPFilteringHeuristicsEnum.High;
            _sliderIntelligentRoutingHeuristics.Step = (int)ExtendedSMTPFilteringHeuristicsEnum.Normal;
            _sliderIntelligentRoutingHeuristics.Width = Unit.Percentage(100.0);

            string[] allSliderTexts =
                ExtendedSMTPFilteringTextResource.GetMultipleEntryText(LanguageID, ExtendedSMTPFilteringTextResource.TextIDHeuristicLevels);
            // Entries 0 to 2 label Off, Normal and High; IntelligentRouting_OnPreRender wraps them
            // in clickable divs when editing is allowed.
            _litIntelligentRoutingHeuristicLevelOff = new LiteralControl(allSliderTexts[0]);
            _litIntelligentRoutingHeuristicLevelNormal = new LiteralControl(allSliderTexts[1]);
            _litIntelligentRoutingHeuristicLevelHigh = new LiteralControl(allSliderTexts[2]);

            _chkIntelligentRoutingEnabled = new CheckBox();
            _chkIntelligentRoutingEnabled.ID = "_chkIntelligentRoutingEnabled";
            _chkIntelligentRoutingEnabled.AutoPostBack = true;
            _chkIntelligentRoutingEnabled.CheckedChanged += _chkIntelligentRoutingEnabled_CheckedChanged;

            _chkIntelligentRoutingGreylistingEnabled = new CheckBox();
            _chkIntelligentRoutingGreylistingEnabled.ID = "_chkIntelligentRoutingGreylistingEnabled";

            // The five user-state boxes post back into one shared handler that keeps their
            // combinations consistent.
            _chkIntelligentRoutingFilteringNotRequired = new CheckBox();
            _chkIntelligentRoutingFilteringNotRequired.ID = "_chkIntelligentRoutingFilteringNotRequired";
            _chkIntelligentRoutingFilteringNotRequired.AutoPostBack = true;
            _chkIntelligentRoutingFilteringNotRequired.CheckedChanged += _chkIntelligentRoutingFilteringUserType_CheckChanged;

            _chkIntelligentRoutingPellaLorEnabled = new CheckBox();
            _chkIntelligentRoutingPellaLorEnabled.ID = "_chkIntelligentRoutingPellaLorEnabled";
            _chkIntelligentRoutingPellaLorEnabled.AutoPostBack = true;
            _chkIntelligentRoutingPellaLorEnabled.CheckedChanged += _chkIntelligentRoutingFilteringUserType_CheckChanged;

            _chkIntelligentRoutingVIRUSfighterEnabled = new CheckBox();
            _chkIntelligentRoutingVIRUSfighterEnabled.ID = "_chkIntelligentRoutingVIRUSfighterEnabled";
            _chkIntelligentRoutingVIRUSfighterEnabled.AutoPostBack = true;
            _chkIntelligentRoutingVIRUSfighterEnabled.CheckedChanged += _chkIntelligentRoutingFilteringUserType_CheckChanged;

            _chkIntelligentRoutingEmailEnabledGroups = new CheckBox();
            _chkIntelligentRoutingEmailEnabledGroups.ID = "_chkIntelligentRoutingEmailEnabledGroups";
            _chkIntelligentRoutingEmailEnabledGroups.AutoPostBack = true;
            _chkIntelligentRoutingEmailEnabledGroups.CheckedChanged += _chkIntelligentRoutingFilteringUserType_CheckChanged;

            _chkIntelligentRoutingOnlyMarkedMailboxes = new CheckBox();
            _chkIntelligentRoutingOnlyMarkedMailboxes.ID = "_chkIntelligentRoutingOnlyMarkedMailboxes";
            _chkIntelligentRoutingOnlyMarkedMailboxes.AutoPostBack = true;
            _chkIntelligentRoutingOnlyMarkedMailboxes.CheckedChanged += _chkIntelligentRoutingFilteringUserType_CheckChanged;

            _btnIntelligentRoutingMarkRoutingEnabledMailboxes = new ExImageButton();
            _btnIntelligentRoutingMarkRoutingEnabledMailboxes.ID = "_btnIntelligentRoutingMarkRoutingEnabledMailboxes";
            _btnIntelligentRoutingMarkRoutingEnabledMailboxes.Click += _btnIntelligentRoutingMarkRoutingEnabledMailboxes_Click;
            _btnIntelligentRoutingMarkRoutingEnabledMailboxes.Text = CommonPhrases.GetText(LanguageID, 70);

            ControlCollectionExtensionHelper.Add(_plcIntelligentRouting.Controls,
                                                 "<tr><td>" + ExtendedSMTPFilteringTextResource.GetText(LanguageID, ExtendedSMTPFilteringTextResource.TextIDIntelligentRoutingHeader) + "<br/><br/></td></tr>");

            ControlCollectionExtensionHelper.Add(_plcIntelligentRouting.Controls,
                                                 "<tr><td>" + ExtendedSMTPFilteringTextResource.GetText(LanguageID, ExtendedSMTPFilteringTextResource.TextIDIntelligentRoutingEnableHeader) + ":&nbsp;",
                                                 _chkIntelligentRoutingEnabled, "<br/><br/></td>" +
                                                 "</tr>");

            ControlCollectionExtensionHelper.Add(_plcIntelligentRouting.Controls,
                                                 "<tr><td>" +
                                                 ExtendedSMTPFilteringTextResource.GetText(LanguageID, ExtendedSMTPFilteringTextResource.TextIDHeuristicsHeader) +
                                                 ":<br/>" +
                                                 "<table cellpadding=\"0\" cellspacing=\"4\" style=\"border-width:0px;width:300px;\"><tr>" +
                                                 "<td style=\"text-align:left;width:33%;\">");

            _plcIntelligentRouting.Controls.Add(_litIntelligentRoutingHeuristicLevelOff);

            ControlCollectionExtensionHelper.Add(_plcIntelligentRouting.Controls,
                                                 "</td><td style=\"text-align:center;width:34%;\">");

            _plcIntelligentRouting.Controls.Add(_litIntelligentRoutingHeuristicLevelNormal);

            ControlCollectionExtensionHelper.Add(_plcIntelligentRouting.Controls,
                                                 "</td><td style=\"text-align:right;width:33%;\">");

            _plcIntelligentRouting.Controls.Add(_litIntelligentRoutingHeuristicLevelHigh);

            ControlCollectionExtensionHelper.Add(_plcIntelligentRouting.Controls,
                                                 "</td></tr><tr><td colspan=\"3\">");

            _plcIntelligentRouting.Controls.Add(_sliderIntelligentRoutingHeuristics);

            ControlCollectionExtensionHelper.Add(_plcIntelligentRouting.Controls,
                                                 "</td></tr></table><br/></td></tr>");

            ControlCollectionExtensionHelper.Add(_plcIntelligentRouting.Controls,
                                                 "<tr><td>" + ExtendedSMTPFilteringTextResource.GetText(LanguageID, ExtendedSMTPFilteringTextResource.TextIDGreylistingHeader) + ":&nbsp;",
                                                 _chkIntelligentRoutingGreylistingEnabled,
                                                 "<br/><br/></td></tr>");

            // The user-state rows use entries 0, 1, 2, 4 and 3 in that order: the groups row takes
            // entry 4 and the only-marked row entry 3, so the on-screen order differs from the
            // resource order.
            string[] userTypeTexts = ExtendedSMTPFilteringTextResource.GetMultipleEntryText(LanguageID, ExtendedSMTPFilteringTextResource.TextIDUserTypes);
            ControlCollectionExtensionHelper.Add(_plcIntelligentRouting.Controls,
                                                 "<tr><td>" + ExtendedSMTPFilteringTextResource.GetText(LanguageID, ExtendedSMTPFilteringTextResource.TextIDRestrictToUserStatesHeader) + ":<br/>" +
                                                 "<table cellpadding=\"2\" cellspacing=\"2\" border=\"0\" style=\"border-width:0px;\">" +
                                                 "<tr><td>" + userTypeTexts[0] + ":</td><td colspan=\"2\">");

            _plcIntelligentRouting.Controls.Add(_chkIntelligentRoutingFilteringNotRequired);

            ControlCollectionExtensionHelper.Add(_plcIntelligentRouting.Controls,
                                                 "</td></tr><tr><td>" + userTypeTexts[1] + ":</td>" +
                                                 "<td>");

            _plcIntelligentRouting.Controls.Add(_chkIntelligentRoutingPellaLorEnabled);

            ControlCollectionExtensionHelper.Add(_plcIntelligentRouting.Controls,
                                                 "</td></tr><tr><td>" + userTypeTexts[2] + ":</td>" +
                                                 "<td>");

            _plcIntelligentRouting.Controls.Add(_chkIntelligentRoutingVIRUSfighterEnabled);

            ControlCollectionExtensionHelper.Add(_plcIntelligentRouting.Controls,
                                                 "</td></tr><tr><td>" + userTypeTexts[4] + ":</td>" +
                                                 "<td>");

            _plcIntelligentRouting.Controls.Add(_chkIntelligentRoutingEmailEnabledGroups);

            ControlCollectionExtensionHelper.Add(_plcIntelligentRouting.Controls,
                                                 "</td></tr><tr><td>" + userTypeTexts[3] + ":</td>" +
                                                 "<td>");

            _plcIntelligentRouting.Controls.Add(_chkIntelligentRoutingOnlyMarkedMailboxes);

            ControlCollectionExtensionHelper.Add(_plcIntelligentRouting.Controls,
                                                 "</td></tr><tr><td>&nbsp;</td><td>");

            _plcIntelligentRouting.Controls.Add(_btnIntelligentRoutingMarkRoutingEnabledMailboxes);

            ControlCollectionExtensionHelper.Add(_plcIntelligentRouting.Controls,
                                                 "</td></tr></table></td></tr>");

            // Added to the outer Controls so the dialog does not depend on the section
            // placeholder's visibility.
            Controls.Add(_dlgIntelligentRoutingChooseUsers);
        }

        /// <summary>
        /// Only the INTELLIGENTROUTINGUPDATEUSERLIST result replaces the stored IDs, which are
        /// re-encoded into ViewState by the setter.
        /// </summary>
        void _dlgIntelligentRoutingChooseUsers_OnModalDialogClose(object sender, ModalDialogResultEventArgs e)
        {
            if (e != null && e.Result == "INTELLIGENTROUTINGUPDATEUSERLIST")
            {
                IntelligentRoutingMailboxIDs = _dlgIntelligentRoutingChooseUsers.SelectedMailboxIDs;
            }
        }

        /// <summary>
        /// Hands the current marked IDs to the dialog so it opens with them selected, then shows
        /// it.
        /// </summary>
        void _btnIntelligentRoutingMarkRoutingEnabledMailboxes_Click(object sender, EventArgs e)
        {
            _dlgIntelligentRoutingChooseUsers.IntelligentRoutingMailboxIDs = IntelligentRoutingMailboxIDs;
            _dlgIntelligentRoutingChooseUsers.LanguageID = LanguageID;
            _dlgIntelligentRoutingChooseUsers.SecurityType = SecurityType;
            _dlgIntelligentRoutingChooseUsers.UsergroupID = UsergroupID;

            _dlgIntelligentRoutingChooseUsers.Visible = true;

            // Force dialog to show
            _dlgIntelligentRoutingChooseUsers.InitializeDialog = true;
        }

        /// <summary>
        /// Keeps the user-state boxes consistent; it runs for clicks and for loaded values, and
        /// recurses with a different sender to reuse a branch. Not-required clears the
        /// filter-enabled, antivirus and only-marked boxes but leaves groups. Only-marked clears
        /// all four others and is the only path that enables the mark button. Any of the remaining
        /// three boxes clears not-required and only-marked.
        /// </summary>
        void _chkIntelligentRoutingFilteringUserType_CheckChanged(object sender, EventArgs e)
        {
            if (sender == _chkIntelligentRoutingFilteringNotRequired)
            {
                if (_chkIntelligentRoutingFilteringNotRequired.Checked)
                {
                    _chkIntelligentRoutingPellaLorEnabled.Checked = false;
                    _chkIntelligentRoutingVIRUSfighterEnabled.Checked = false;
                    _chkIntelligentRoutingOnlyMarkedMailboxes.Checked = false;
                    _btnIntelligentRoutingMarkRoutingEnabledMailboxes.Enabled = false;
                }
                else
                {
                    // Unchecking not-required checks the filter-enabled and antivirus boxes, then
                    // runs their branch, which clears only-marked and disables the mark button.
                    _chkIntelligentRoutingPellaLorEnabled.Checked = true;
                    _chkIntelligentRoutingVIRUSfighterEnabled.Checked = true;

                    _chkIntelligentRoutingFilteringUserType_CheckChanged(
                        _chkIntelligentRoutingPellaLorEnabled, EventArgs.Empty);
                }
            }
            else if (sender == _chkIntelligentRoutingOnlyMarkedMailboxes)
            {
                if (_chkIntelligentRoutingOnlyMarkedMailboxes.Checked)
                {
                    _chkIntelligentRoutingFilteringNotRequired.Checked = false;
                    _chkIntelligentRoutingPellaLorEnabled.Checked = false;
                    _chkIntelligentRoutingVIRUSfighterEnabled.Checked = false;
                    _chkIntelligentRoutingEmailEnabledGroups.Checked = false;
                    // Checked is true on this path, so this enables the mark button.
                    _btnIntelligentRoutingMarkRoutingEnabledMailboxes.Enabled =
                        _chkIntelligentRoutingOnlyMarkedMailboxes.Checked;
                }
                else
                {
                    // Unchecking only-marked falls back to not-required, whose branch clears the
                    // filter-enabled and antivirus boxes.
                    _chkIntelligentRoutingFilteringNotRequired.Checked = true;

                    _chkIntelligentRoutingFilteringUserType_CheckChanged(
                        _chkIntelligentRoutingFilteringNotRequired, EventArgs.Empty);
                }
            }
            else
            {
                // When the filter-enabled, antivirus and groups boxes are all clear, not-required
                // is checked and its branch runs, so at least one user state always stays
                // selected.
                if ((!_chkIntelligentRoutingPellaLorEnabled.Checked) &&
                    (!_chkIntelligentRoutingVIRUSfighterEnabled.Checked) &&
                    (!_chkIntelligentRoutingEmailEnabledGroups.Checked))
                {
                    _chkIntelligentRoutingFilteringNotRequired.Checked = true;

                    _chkIntelligentRoutingFilteringUserType_CheckChanged(
                        _chkIntelligentRoutingFilteringNotRequired, EventArgs.Empty);
                }
                else
                {
                    // Example: with only not-required checked, checking groups first clears
                    // not-required here, then finds the filter-enabled and antivirus boxes clear
                    // and sets not-required again, so saving gives AllUsers | EmailEnabledGroups.
                    _chkIntelligentRoutingFilteringNotRequired.Checked = false;
                    _chkIntelligentRoutingOnlyMarkedMailboxes.Checked = false;
                    _btnIntelligentRoutingMarkRoutingEnabledMailboxes.Enabled = false;

                    // With only the groups box left, "not required" is checked again: the service
                    // takes a group only by the user states chosen beside it.
                    if ((!_chkIntelligentRoutingPellaLorEnabled.Checked) &&
                        (!_chkIntelligentRoutingVIRUSfighterEnabled.Checked) &&
                        (!_chkIntelligentRoutingOnlyMarkedMailboxes.Checked))
                    {
                        _chkIntelligentRoutingFilteringNotRequired.Checked = true;
                    }
                }
            }
        }

        /// <summary>
        /// ANDs with AdministrationAllowed so the box never enables the routing controls for a user
        /// without rights; the mark button additionally needs only-marked.
        /// </summary>
        void _chkIntelligentRoutingEnabled_CheckedChanged(object sender, EventArgs e)
        {
            bool enabledState = _chkIntelligentRoutingEnabled.Checked && AdministrationAllowed;
            _sliderIntelligentRoutingHeuristics.Enabled = enabledState;
            _chkIntelligentRoutingVIRUSfighterEnabled.Enabled = enabledState;
            _chkIntelligentRoutingPellaLorEnabled.Enabled = enabledState;
            _chkIntelligentRoutingOnlyMarkedMailboxes.Enabled = enabledState;
            _chkIntelligentRoutingGreylistingEnabled.Enabled = enabledState;
            _chkIntelligentRoutingFilteringNotRequired.Enabled = enabledState;
            _chkIntelligentRoutingEmailEnabledGroups.Enabled = enabledState;
            _btnIntelligentRoutingMarkRoutingEnabledMailboxes.Enabled = enabledState
                                                                        && _chkIntelligentRoutingOnlyMarkedMailboxes.Checked;
        }

        /// <summary>
        /// Only when editable: each level label becomes a div whose click runs the slider's script
        /// to move to that level. The literals were created from the resource texts in
        /// CreateChildControls for this request, so the wrapping is applied to the plain label
        /// text.
        /// </summary>
        private void IntelligentRouting_OnPreRender()
        {
            if (_chkIntelligentRoutingEnabled.Checked && AdministrationAllowed)
            {
                _litIntelligentRoutingHeuristicLevelOff.Text =
                    "<div style=\"cursor:pointer\" onclick=\"" +
                    _sliderIntelligentRoutingHeuristics.GetChangeValueJavaScript((int)
                                                                                 ExtendedSMTPFilteringHeuristicsEnum.Off) +
                    "\">" + _litIntelligentRoutingHeuristicLevelOff.Text + "</div>";
                _litIntelligentRoutingHeuristicLevelNormal.Text =
                    "<div style=\"cursor:pointer\" onclick=\"" +
                    _sliderIntelligentRoutingHeuristics.GetChangeValueJavaScript((int)
                                                                                 ExtendedSMTPFilteringHeuristicsEnum.Normal) +
                    "\">" + _litIntelligentRoutingHeuristicLevelNormal.Text + "</div>";
                _litIntelligentRoutingHeuristicLevelHigh.Text =
                    "<div style=\"cursor:pointer\" onclick=\"" +
                    _sliderIntelligentRoutingHeuristics.GetChangeValueJavaScript((int)
                                                                                 ExtendedSMTPFilteringHeuristicsEnum.High) +
                    "\">" + _litIntelligentRoutingHeuristicLevelHigh.Text + "</div>";
            }
        }

        /// <summary>
        /// Builds the user-state flags by OR-ing one bit per checked box onto Unknown; for example
        /// not-required and groups checked give AllUsers | EmailEnabledGroups, which
        /// OnInitializePluginControl later decodes bit by bit.
        /// </summary>
        private void IntelligentRouting_SetSettings(ExtendedSMTPFilteringServiceSettings settings)
        {
            settings.IntelligentRoutingEnabled = _chkIntelligentRoutingEnabled.Checked;
            settings.IntelligentRoutingGreyListingEnabled = _chkIntelligentRoutingGreylistingEnabled.Checked;
            settings.IntelligentRoutingHeuristicsLevel =
                (ExtendedSMTPFilteringHeuristicsEnum) _sliderIntelligentRoutingHeuristics.Value;

            ExtendedSMTPFilteringIntelligentRoutingUserStateEnum userStates =
                ExtendedSMTPFilteringIntelligentRoutingUserStateEnum.Unknown;

            if (_chkIntelligentRoutingFilteringNotRequired.Checked)
            {
                userStates |= ExtendedSMTPFilteringIntelligentRoutingUserStateEnum.AllUsers;
            }
            if (_chkIntelligentRoutingPellaLorEnabled.Checked)
            {
                userStates |= ExtendedSMTPFilteringIntelligentRoutingUserStateEnum.FilterEnabled;
            }
            if (_chkIntelligentRoutingVIRUSfighterEnabled.Checked)
            {
                userStates |= ExtendedSMTPFilteringIntelligentRoutingUserStateEnum.AntivirusEnabled;
            }
            if (_chkIntelligentRoutingOnlyMarkedMailboxes.Checked)
            {
                userStates |= ExtendedSMTPFilteringIntelligentRoutingUserStateEnum.OnlyMarkedMailboxes;
            }
            if (_chkIntelligentRoutingEmailEnabledGroups.Checked)
            {
                userStates |= ExtendedSMTPFilteringIntelligentRoutingUserStateEnum.EmailEnabledGroups;
            }
            settings.IntelligentRoutingUserStates = userStates;
            // The marked IDs are saved even when only-marked is unchecked, so they are kept for a
            // later switch back.
            settings.IntelligentRoutingMailboxIDs = IntelligentRoutingMailboxIDs;
        }

        #endregion

        #region Honeypot

        /// <summary>
        /// Suppress-NDR needs both the permission and the honeypot enable box.
        /// </summary>
        private void Honeypot_SetControlAdministrationStatusCallback(bool administrationAllowed)
        {
            _chkHoneypotEnabled.Enabled = administrationAllowed;
            _chkHoneypotSuppressNDR.Enabled = administrationAllowed && _chkHoneypotEnabled.Checked;
        }

        /// <summary>
        /// Builds the honeypot section: the enable box posts back to toggle the suppress-NDR box,
        /// which carries no handler of its own.
        /// </summary>
        private void Honeypot_CreateChildControls()
        {
            _plcHoneypot = new Control();
            _plcHoneypot.ID = "_plcHoneypot";

            _chkHoneypotEnabled = new CheckBox();
            _chkHoneypotEnabled.ID = "_chkHoneypotEnabled";
            _chkHoneypotEnabled.AutoPostBack = true;
            _chkHoneypotEnabled.CheckedChanged += _chkHoneypotEnabled_CheckedChanged;
            
            _chkHoneypotSuppressNDR = new CheckBox();
            _chkHoneypotSuppressNDR.ID = "_chkHoneypotSuppressNDR";

            ControlCollectionExtensionHelper.Add(_plcHoneypot.Controls,
                "<tr><td>" + ExtendedSMTPFilteringTextResource.GetText(LanguageID, ExtendedSMTPFilteringTextResource.TextIDHoneypotHeader) + "<br/><br/></td></tr>");

            ControlCollectionExtensionHelper.Add(_plcHoneypot.Controls,
                "<tr><td>" + ExtendedSMTPFilteringTextResource.GetText(LanguageID, ExtendedSMTPFilteringTextResource.TextIDHoneypotEnableHeader) + ":&nbsp;",
                _chkHoneypotEnabled, "<br/><br/></td>" +
                "</tr>");

            ControlCollectionExtensionHelper.Add(_plcHoneypot.Controls,
                "<tr><td>" + ExtendedSMTPFilteringTextResource.GetText(LanguageID, ExtendedSMTPFilteringTextResource.TextIDSuppressNDREnableHeader) + ":&nbsp;",
                _chkHoneypotSuppressNDR, "<br/><br/></td>" +
                "</tr>");
        }

        /// <summary>
        /// ANDs with AdministrationAllowed so enabling the honeypot never enables the suppress-NDR
        /// box for a user without rights.
        /// </summary>
        void _chkHoneypotEnabled_CheckedChanged(object sender, EventArgs e)
        {
            bool enabledState = _chkHoneypotEnabled.Checked && AdministrationAllowed;
            _chkHoneypotSuppressNDR.Enabled = enabledState;
        }

        /// <summary>
        /// Reads both boxes directly; the suppress-NDR value is saved even while the honeypot is
        /// off.
        /// </summary>
        private void Honeypot_SetSettings(ExtendedSMTPFilteringServiceSettings settings)
        {
            settings.HoneypotEnabled = _chkHoneypotEnabled.Checked;
            settings.HoneypotSuppressNDR = _chkHoneypotSuppressNDR.Checked;
        }

        #endregion

        #region Catch All

        /// <summary>
        /// Catch-all entries being edited, kept in ViewState so changes survive postbacks until
        /// saved; reads null when no list was loaded.
        /// </summary>
        internal ExtendedSMTPFilteringCatchAllMailboxInfoList CatchAllMailboxes
        {
            get
            {
                return ViewState["catchAllMailboxes"] as ExtendedSMTPFilteringCatchAllMailboxInfoList;
            }
            set
            {
                ViewState["catchAllMailboxes"] = value;
            }
        }

        /// <summary>
        /// Same rules as the wildcard section: the add button needs the permission and the enable
        /// box, and for users without rights the remove and configure columns are hidden with no
        /// branch to show them again.
        /// </summary>
        private void CatchAll_SetControlAdministrationStatusCallback(bool administrationAllowed)
        {
            _btnCatchAllAddMailbox.Enabled = administrationAllowed && _chkCatchAllEnabled.Checked;

            if (!administrationAllowed)
            {
                _dgCatchAllMailboxes.SetColumnState(DataGridMailboxesBase.ColumnTypeEnum.Remove,
                                                    ExDataGrid.ColumnState.Hidden);
                _dgCatchAllMailboxes.SetColumnState(DataGridMailboxesBase.ColumnTypeEnum.ConfigureExtensions,
                                                    ExDataGrid.ColumnState.Hidden);
            }

            _chkCatchAllEnabled.Enabled = administrationAllowed;
            _chkCatchAllGreylistingEnabled.Enabled = administrationAllowed &&
                                                     _chkCatchAllEnabled.Checked;
        }

        /// <summary>
        /// Builds the catch-all section; unlike the wildcard section its grid has a pager. The
        /// chooser dialog hands a user ID to the configure dialog, whose save result updates the
        /// ViewState list.
        /// </summary>
        private void CatchAll_CreateChildControls()
        {
            _plcCatchAll = new Control();
            _plcCatchAll.ID = "_plcCatchAll";

            _chkCatchAllEnabled = new CheckBox();
            _chkCatchAllEnabled.ID = "_chkCatchAllEnabled";
            _chkCatchAllEnabled.AutoPostBack = true;
            _chkCatchAllEnabled.CheckedChanged += _chkCatchAllEnabled_CheckedChanged;

            _chkCatchAllGreylistingEnabled = new CheckBox();
            _chkCatchAllGreylistingEnabled.ID = "_chkCatchAllGreylistingEnabled";

            _dgCatchAllMailboxes = new ExtendedSMTPFilteringCatchAllMailboxDataGrid();
            _dgCatchAllMailboxes.ID = "_dgCatchAllMailboxes";
            _dgCatchAllMailboxes.ConfigureCatchAllMailbox += _dgCatchAllMailboxes_ConfigureCatchAllMailbox;
            _dgCatchAllMailboxes.DeleteCatchAllMailbox += _dgCatchAllMailboxes_DeleteCatchAllMailbox;

            _pagerCatchAllMailboxes = new DataPager();
            _pagerCatchAllMailboxes.ID = "_pagerCatchAllMailboxes";
            _pagerCatchAllMailboxes.PageInfoText = CommonPhrases.GetText(LanguageID, 59);
            _pagerCatchAllMailboxes.Command += _pagerCatchAllMailboxes_Command;

            _btnCatchAllAddMailbox = new ExImageButton();
            _btnCatchAllAddMailbox.ID = "_btnCatchAllChooseExistingMailbox";
            _btnCatchAllAddMailbox.Text = ExtendedSMTPFilteringTextResource.GetText(LanguageID, ExtendedSMTPFilteringTextResource.TextIDAddNewCatchAllMailbox);
            _btnCatchAllAddMailbox.Click += _btnCatchAllAddMailbox_Click;

            _dlgCatchAllChooseMailbox = new ModalDialogChooseMailbox();
            _dlgCatchAllChooseMailbox.ID = "_dlgCatchAllChooseMailbox";
            _dlgCatchAllChooseMailbox.OnModalDialogClose += _dlgCatchAllChooseMailbox_OnModalDialogClose;
            _dlgCatchAllChooseMailbox.Visible = false;

            _dlgConfigureCatchAllMailbox = new ModalDialogCatchAllConfigureMailbox(this);
            _dlgConfigureCatchAllMailbox.ID = "_dlgConfigureCatchAllMailbox";
            _dlgConfigureCatchAllMailbox.OnModalDialogClose += _dlgConfigureCatchAllMailbox_OnModalDialogClose;
            _dlgConfigureCatchAllMailbox.Visible = false;

            ControlCollectionExtensionHelper.Add(_plcCatchAll.Controls,
                                                 "<tr><td>" + ExtendedSMTPFilteringTextResource.GetText(LanguageID, ExtendedSMTPFilteringTextResource.TextIDCatchAllHeader) + "<br/><br/></td></tr>");

            ControlCollectionExtensionHelper.Add(_plcCatchAll.Controls,
                                                 "<tr><td>" +
                                                 ExtendedSMTPFilteringTextResource.GetText(LanguageID, ExtendedSMTPFilteringTextResource.TextIDCatchAllEnableHeader) + ":&nbsp;", _chkCatchAllEnabled,
                                                 "<br/><br/></td></tr>");

            ControlCollectionExtensionHelper.Add(_plcCatchAll.Controls,
                                                 "<tr><td>" +
                                                 ExtendedSMTPFilteringTextResource.GetText(LanguageID, ExtendedSMTPFilteringTextResource.TextIDGreylistingHeader) + ":&nbsp;",
                                                 _chkCatchAllGreylistingEnabled,
                                                 "<br/><br/></td></tr>");

            ControlCollectionExtensionHelper.Add(_plcCatchAll.Controls,
                                                 "<tr><td>" +
                                                 ExtendedSMTPFilteringTextResource.GetText(LanguageID, ExtendedSMTPFilteringTextResource.TextIDConfigureCatchAllMailboxes) + ":<br/>" +
                                                 "</td><tr>" +
                                                 "<tr><td>", _dgCatchAllMailboxes, "</td></tr>");

            ControlCollectionExtensionHelper.Add(_plcCatchAll.Controls,
                                                 "<tr><td style=\"white-space:nowrap;\">", _pagerCatchAllMailboxes,
                                                 "</td></tr>");

            ControlCollectionExtensionHelper.Add(_plcCatchAll.Controls,
                                                 "<tr><td>" +
                                                 "<br/><br/>",
                                                 _btnCatchAllAddMailbox,
                                                 "</td></tr>");

            // Dialogs sit in the outer Controls, outside the section placeholder.
            Controls.Add(_dlgCatchAllChooseMailbox);
            Controls.Add(_dlgConfigureCatchAllMailbox);
        }

        /// <summary>
        /// Converts the pager's 1-based page number to the grid's 0-based index: an argument of "2"
        /// sets page index 1. Binding waits for OnPreRender through DoBindData, where the PageSize
        /// check no longer resets the page.
        /// </summary>
        void _pagerCatchAllMailboxes_Command(object sender, CommandEventArgs e)
        {
            int newIndex = Convert.ToInt32(e.CommandArgument);
            _dgCatchAllMailboxes.CurrentPageIndex = newIndex - 1;
            _pagerCatchAllMailboxes.CurrentIndex = newIndex;

            DoBindData = true;
        }

        /// <summary>
        /// Removes the first entry with the matching user ID; an unknown ID changes nothing and
        /// skips rebinding. The list is written back to ViewState after removal.
        /// </summary>
        void _dgCatchAllMailboxes_DeleteCatchAllMailbox(Guid uniqueUserID)
        {
            ExtendedSMTPFilteringCatchAllMailboxInfoList mailboxes = CatchAllMailboxes;
            int index = mailboxes.FindIndex(delegate(ExtendedSMTPFilteringCatchAllMailboxInfo mailboxInfo)
                                                {
                                                    return mailboxInfo.UniqueUserID.Equals(uniqueUserID);
                                                });
            if (index != -1)
            {
                mailboxes.RemoveAt(index);
                CatchAllMailboxes = mailboxes;
                DoBindData = true;
            }
        }

        void _dgCatchAllMailboxes_ConfigureCatchAllMailbox(Guid uniqueUserID)
        {
            ShowConfigureCatchAllMailbox(uniqueUserID);
        }

        /// <summary>
        /// Only CATCHALL_SAVE changes anything. An entry for the same user gets only its DomainList
        /// replaced; otherwise the dialog's object is appended as a new entry.
        /// </summary>
        void _dlgConfigureCatchAllMailbox_OnModalDialogClose(object sender, ModalDialogResultEventArgs e)
        {
            if (e != null && e.Result == "CATCHALL_SAVE")
            {
                ExtendedSMTPFilteringCatchAllMailboxInfo catchAllMailboxInfo =
                    _dlgConfigureCatchAllMailbox.CatchAllMailboxInfo;
                ExtendedSMTPFilteringCatchAllMailboxInfoList mailboxes = CatchAllMailboxes;
                bool foundRecord = false;
                foreach (ExtendedSMTPFilteringCatchAllMailboxInfo existingCatchAllMailboxInfo in mailboxes)
                {
                    if (existingCatchAllMailboxInfo.UniqueUserID.Equals(catchAllMailboxInfo.UniqueUserID))
                    {
                        foundRecord = true;
                        existingCatchAllMailboxInfo.DomainList = catchAllMailboxInfo.DomainList;
                        break;
                    }
                }

                if (!foundRecord)
                {
                    mailboxes.Add(catchAllMailboxInfo);
                }

                DoBindData = true;
            }
        }

        /// <summary>
        /// Opens the configure dialog only for a user found in the enterprise user list with a
        /// primary SMTP address. An existing entry object is handed to the dialog; a new user gets
        /// a fresh entry that is added only when the dialog closes with a save.
        /// </summary>
        private void ShowConfigureCatchAllMailbox(Guid uniqueUserID)
        {
            IExchangeUser user =
                EnterpriseCacheManager.GetUserList(true).GetUser(uniqueUserID) as IExchangeUser;
            if (user != null && !string.IsNullOrEmpty(user.PrimarySMTPAddress))
            {
                ExtendedSMTPFilteringCatchAllMailboxInfo catchAllMailboxInfo = null;
                foreach (ExtendedSMTPFilteringCatchAllMailboxInfo mailboxInfo in CatchAllMailboxes)
                {
                    if (mailboxInfo.UniqueUserID.Equals(uniqueUserID))
                    {
                        catchAllMailboxInfo = mailboxInfo;
                        break;
                    }
                }

                if (catchAllMailboxInfo == null)
                {
                    catchAllMailboxInfo = new ExtendedSMTPFilteringCatchAllMailboxInfo();
                    catchAllMailboxInfo.UniqueUserID = user.UniqueID;
                }

                _dlgConfigureCatchAllMailbox.CatchAllMailboxInfo = catchAllMailboxInfo;
                _dlgConfigureCatchAllMailbox.LanguageID = LanguageID;
                _dlgConfigureCatchAllMailbox.SecurityType = SecurityType;
                _dlgConfigureCatchAllMailbox.UsergroupID = UsergroupID;

                _dlgConfigureCatchAllMailbox.Visible = true;

                // Force dialog to show
                _dlgConfigureCatchAllMailbox.InitializeDialog = true;
            }
        }

        /// <summary>
        /// Any non-null result is parsed as a GUID and opens the configure dialog for that user.
        /// </summary>
        void _dlgCatchAllChooseMailbox_OnModalDialogClose(object sender, ModalDialogResultEventArgs e)
        {
            if (e != null && e.Result != null)
            {
                ShowConfigureCatchAllMailbox(new Guid(e.Result));
            }
        }

        /// <summary>
        /// Passes the users already in the list so the chooser leaves them out; an empty list
        /// passes null. Count is read directly, so the ViewState list must have been loaded.
        /// </summary>
        void _btnCatchAllAddMailbox_Click(object sender, EventArgs e)
        {
            ExtendedSMTPFilteringCatchAllMailboxInfoList existingCatchAllMailboxes = CatchAllMailboxes;
            List<Guid> existingUserIDs = null;
            int itemCount = existingCatchAllMailboxes.Count;
            if (itemCount != 0)
            {
                existingUserIDs = new List<Guid>(itemCount);
                foreach (ExtendedSMTPFilteringCatchAllMailboxInfo catchAllMailboxInfo in existingCatchAllMailboxes)
                {
                    existingUserIDs.Add(catchAllMailboxInfo.UniqueUserID);
                }
            }

            _dlgCatchAllChooseMailbox.ExcludeUserIDList = existingUserIDs;
            _dlgCatchAllChooseMailbox.LanguageID = LanguageID;
            _dlgCatchAllChooseMailbox.UsergroupID = UsergroupID;
            _dlgCatchAllChooseMailbox.SecurityType = SecurityType;

            _dlgCatchAllChooseMailbox.Visible = _dlgCatchAllChooseMailbox.InitializeDialog = true;
        }

        /// <summary>
        /// The greylisting box and add button follow the enable box, but never for a user without
        /// rights.
        /// </summary>
        void _chkCatchAllEnabled_CheckedChanged(object sender, EventArgs e)
        {
            bool enabledState = _chkCatchAllEnabled.Checked && AdministrationAllowed;
            _chkCatchAllGreylistingEnabled.Enabled = enabledState;
            _btnCatchAllAddMailbox.Enabled = enabledState;
        }

        /// <summary>
        /// Builds the grid source from the stored entries and the current user group's users.
        /// Paging is set up on the first bind only; later binds keep the page index set by the
        /// pager.
        /// </summary>
        private void BindCatchAllMailboxes()
        {
            ExtendedSMTPFilteringCatchAllMailboxInfoList catchAllMailboxes = CatchAllMailboxes;
            CatchAllMailboxInfoList source =
                new CatchAllMailboxInfoList(catchAllMailboxes,
                                            PellaLor.Enterprise.Administration.Controls.EnterpriseCacheManager
                                                .GetUserList(true).GetUsergroupUsers(UsergroupID
                                                    ));
            if (_dgCatchAllMailboxes.PageSize != DEFAULT_DATAGRID_PAGE_SIZE)
            {
                _dgCatchAllMailboxes.AllowPaging = true;
                _dgCatchAllMailboxes.PagerStyle.PageButtonCount = DEFAULT_DATAGRID_PAGE_SIZE;
                _dgCatchAllMailboxes.PageSize = DEFAULT_DATAGRID_PAGE_SIZE;
                _dgCatchAllMailboxes.CurrentPageIndex = 0;
            }
            _dgCatchAllMailboxes.DataSource = source;
            _dgCatchAllMailboxes.DataBind();
            // Read after DataBind so the pager shows the page count of the rows just bound.
            _pagerCatchAllMailboxes.PageCount = _dgCatchAllMailboxes.PageCount;
        }

        /// <summary>
        /// Writes the ViewState list object itself; null when no list was loaded.
        /// </summary>
        private void CatchAll_SetSettings(ExtendedSMTPFilteringServiceSettings settings)
        {
            settings.CatchAllEnabled = _chkCatchAllEnabled.Checked;
            settings.CatchAllGreyListingEnabled = _chkCatchAllGreylistingEnabled.Checked;
            settings.CatchAllMailboxes = CatchAllMailboxes;
        }
        #endregion

        #region Controls

        private CheckBox _chkCatchAllEnabled;
        private CheckBox _chkCatchAllGreylistingEnabled;
        /// <summary>
        /// Raises configure and delete events carrying the row's user GUID.
        /// </summary>
        private ExtendedSMTPFilteringCatchAllMailboxDataGrid _dgCatchAllMailboxes;
        private DataPager _pagerCatchAllMailboxes;
        private ExImageButton _btnCatchAllAddMailbox;
        private ModalDialogChooseMailbox _dlgCatchAllChooseMailbox;
        private ModalDialogCatchAllConfigureMailbox _dlgConfigureCatchAllMailbox;

        private TabCtrl _tabCtrl;
        private Control _plcIntelligentRouting;
        private Control _plcCatchAll;
        private Control _plcWildcardAddress;
        private Control _plcHoneypot;
        private Control _plcStatistics;
        private Control _plcHelp;
        private Control _plcSaveChanges;
        private ExImageButton _btnSaveChanges;
        /// <summary>
        /// Backing field for DoBindData; being a plain field it is false at the start of each
        /// request.
        /// </summary>
        private bool _doBindData;

        private CheckBox _chkWildcardAddressEnabled;
        private CheckBox _chkWildcardAddressGreylistingEnabled;
        /// <summary>
        /// Raises configure and delete events carrying the row's user GUID, handled against
        /// WildcardAddresses.
        /// </summary>
        private WildcardAddressDataGrid _dgWildcardAddressMailboxes;
        private ModalDialogChooseMailbox _dlgWildcardAddressChooseMailbox;
        private ModalDialogWildcardAddressConfigureMailbox _dlgConfigureWildcardAddressMailbox;
        private ExImageButton _btnWildcardAddressAddMailbox;

        private TabCtrl _tabHelpCtrl;
        private Control _plcHelpIntelligentRouting;
        private Control _plcHelpCatchAll;
        private Control _plcHelpHoneypot;

        /// <summary>
        /// Per-mailbox statistics grid; its row event drives the drill-down into
        /// _dgStatisticsDetailed.
        /// </summary>
        private StatisticsMailboxDataGrid _dgStatisticsMailboxes;
        private DataPager _pagerStatisticsMailboxes;
        /// <summary>
        /// Per-original-recipient-address grid for the one entity held in
        /// UniqueMailEnabledEntityID.
        /// </summary>
        private StatisticsMailboxDataGrid _dgStatisticsDetailed;
        private DataPager _pagerStatisticsDetailed;
        private Control _plcStatisticsMailboxes;
        private Control _plcStatisticsDetailed;
        private TabCtrl _tabStatistics;
        private TabCtrl _tabStatisticsDetails;
        /// <summary>
        /// Holds the img tag markup for the graph, rewritten on each statistics bind.
        /// </summary>
        private Literal _lblStatisticsSplineGraphImage;
        private Literal _lblStatisticsDetailedMailbox;
        private Control _plcStatisticsDetailedMailbox;

        private CheckBox _chkIntelligentRoutingEnabled;
        private CheckBox _chkIntelligentRoutingGreylistingEnabled;
        /// <summary>
        /// Position stored as the int value of the heuristics enum.
        /// </summary>
        private ExSlider _sliderIntelligentRoutingHeuristics;
        private LiteralControl _litIntelligentRoutingHeuristicLevelOff;
        private LiteralControl _litIntelligentRoutingHeuristicLevelNormal;
        private LiteralControl _litIntelligentRoutingHeuristicLevelHigh;
        private CheckBox _chkIntelligentRoutingFilteringNotRequired;
        private CheckBox _chkIntelligentRoutingPellaLorEnabled;
        private CheckBox _chkIntelligentRoutingVIRUSfighterEnabled;
        private CheckBox _chkIntelligentRoutingEmailEnabledGroups;
        private CheckBox _chkIntelligentRoutingOnlyMarkedMailboxes;
        private ExImageButton _btnIntelligentRoutingMarkRoutingEnabledMailboxes;
        /// <summary>
        /// Edits the marked mailbox IDs, which are kept in ViewState through
        /// IntelligentRoutingMailboxIDs.
        /// </summary>
        private ModalDialogIntelligentRoutingChooseUsers _dlgIntelligentRoutingChooseUsers;

        private CheckBox _chkHoneypotEnabled;
        private CheckBox _chkHoneypotSuppressNDR;

        #endregion

        /// <summary>
        /// Static, so one lock is shared by every instance in the application domain; it guards
        /// only the fill of the mail-enabled entity cache.
        /// </summary>
        private static readonly object CacheSyncObject = new object();
        #endregion
    }
}
