/*
 * Backs the help and diagnostics administration page, which has three top-level tabs: sending a
 * test spam mail to a mailbox, showing Exchange server version information with recommended
 * updates and release history, and listing Windows update entries. Tab captions, button texts and
 * initial visibility are set only on the first request, while CreateChildControls attaches event
 * handlers and fills static labels on every request. Tab click handlers only switch which
 * placeholders are visible, and OnPreRender then binds data for the visible panel alone. Sending
 * test spam is checked in the send button handler, which either sends directly or shows a message
 * box whose YES result calls the same sending method.
 */
using System;
using System.Text;
using System.Web.UI.WebControls;
using PellaLor.Common.Resources;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Web;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.Web.Controls.Administration.Client;
using PellaLor.Common.Web.Administration.Client;
using PellaLor.Enterprise.Administration;
using PellaLor.Enterprise.Administration.Controls;
using PellaLor.Enterprise.Plugin.v1.Client.Service.MicrosoftUpdateMonitor;
using PellaLor.Enterprise.UserDirectory;
using PellaLor.Exchange.Administration.Controls;
using PellaLor.Exchange.Administration.Resources.Text;
using PellaLor.Exchange.Data;
using PellaLor.Exchange.Platform.Exchange.Server;
using PellaLor.Exchange.Resources.Text;
using PellaLor.Exchange.UserDirectory;
using PellaLor.Enterprise.Platform.MicrosoftUpdate;
using PellaLor.Enterprise.Plugin.v1.Client.Service.MicrosoftUpdateMonitor.Web;
using PellaLor.Common.UserDirectory;
using MenuDefinitionTextResources = PellaLor.Exchange.Resources.Text.MenuDefinitionTextResources;

namespace PellaLor.Exchange.Administration {
    public partial class HelpDiagnostics : ExchangeBasePage {
        #region Members

        /// <summary>
        /// Indexes of the three top-level tabs, matching the order of the AddTab calls in
        /// SFPage_Load; SetVisibleTab compares the selected index against them, so reordering those
        /// calls means changing these values too.
        /// </summary>
        private const int TabID_TestSpamMail = 0;
        private const int TabID_ExchangeDiagnostics = 1;
        private const int TabID_WindowsUpdateEntries = 2;

        /// <summary>
        /// Index of the only tab added to the Exchange diagnostics tab control; only this index
        /// shows the version info placeholder.
        /// </summary>
        private const int TabID_ExchangeVersionInfo = 0;

        /// <summary>
        /// Used both to pick entries from the simple/advanced phrase array and as the tab order of
        /// the release history tab control: 0 shows the plain name list, 1 shows the collapsible
        /// version panels.
        /// </summary>
        private const int TabID_ExchangeVersionInfoReleaseHistory_Simple = 0;
        private const int TabID_ExchangeVersionInfoReleaseHistory_Advanced = 1;

        /// <summary>
        /// Positions in the localized ExchangeVersionInfoHeaders array; CreateChildControls reads
        /// the first three and BuildExchangeInformationContent reads all six, so that resource must
        /// supply at least six entries.
        /// </summary>
        private const int HEADER_NAME = 0;
        private const int HEADER_VERSION = 1;
        private const int HEADER_RELEASE_DATE = 2;
        private const int HEADER_READ_MORE = 3;
        private const int HEADER_DOWNLOAD = 4;
        private const int HEADER_UPDATE_TYPE = 5;

        /// <summary>
        /// Fixed identity of this page, returned by PageGUID.
        /// </summary>
        private static readonly Guid _pageGUID = new Guid("{370B0E81-237A-47AA-9192-7AD67FFAC458}");

        #endregion

        #region Properties
        protected override int HelpID {
            get { return (int)ContentDefinition.HelpDiagnostics; }
        }

        protected override PageAccessListEnum PageAccessList
        {
            get { return PageAccessListEnum.General; }
        }

        public override Guid PageGUID
        {
            get { return _pageGUID; }
        }
        #endregion

        #region Functions
        /// <summary>
        /// Get the title and description of the page
        /// </summary>
        /// <param name="languageID"></param>
        /// <param name="pageTitle"></param>
        /// <param name="pageDescription"></param>
        public override void GetPageInformation(int languageID, out string pageTitle, out string pageDescription) {
            //get the title of the page
            pageTitle = new MenuDefinitionTextResources().GetText(languageID, (int)MenuDefinition.HelpDiagnostics);
            //no description
            pageDescription = string.Empty;
        }

        protected override void SFPage_Load(object sender, EventArgs e)
        {
            // Both flags are cleared on every request, postbacks included, because this assignment
            // sits outside the first-request block.
            this.CheckForExchangeVersionUpdate = false;
            this.CheckForWindowsUpdateEntries = false;

            //get the title of the help page
            MenuDefinitionTextResources textMenuDefinitions = new MenuDefinitionTextResources();

            //set the title
            _ctrlContentTitle.Initialize(textMenuDefinitions.GetText(this.LanguageID, (int)MenuDefinition.AdministrationGeneric) + " :: " + textMenuDefinitions.GetText(this.LanguageID, (int)MenuDefinition.HelpDiagnostics), this.HelpID, this.LanguageID);

            // This block is skipped on postback, so after the first request the tab contents and
            // placeholder visibility change only through the click handlers.
            if (!this.Page.IsPostBack) {

                //Test spam
                //Init tabs
                this._tabCtrl.AddTab(ExchangeHelpDiagnosticsTextResources.GetText(this.LanguageID, (int)ExchangeHelpDiagnosticsTextEntries.TestSpamMailHeader));
                //Exchange diagnostics
                this._tabCtrl.AddTab(ExchangeHelpDiagnosticsTextResources.GetText(this.LanguageID, (int)ExchangeHelpDiagnosticsTextEntries.ExchangeInformationInstalledHeader));
                //Windows update
                this._tabCtrl.AddTab(WindowsUpdateMonitorServiceTextResource.GetText(this.LanguageID, (int)WindowsUpdateMonitorServiceTextResourceEntries.WindowsUpdateHeader));

                //Exchange diagnostics tabs
                this._tabCtrlExchangeDiagnostics.AddTab(ExchangeHelpDiagnosticsTextResources.GetText(this.LanguageID, (int)ExchangeHelpDiagnosticsTextEntries.TabSpecificInstalledVersionInformationHeader));
                //Exchange version news tabs
                this._tabCtrlExchangeDiagnosticsVersionInfoReleaseHistory.AddTab(CommonPhrases.GetMultipleEntryText(this.LanguageID, (int)AdditionalMultipleEntries.NewsPanelTabValues_SimpleAdvanced)[TabID_ExchangeVersionInfoReleaseHistory_Simple]);
                // The same multi-entry phrase is fetched for each tab and indexed with the release
                // history constants, so the tab added first is the Simple tab (0) and the second
                // the Advanced tab (1).
                this._tabCtrlExchangeDiagnosticsVersionInfoReleaseHistory.AddTab(CommonPhrases.GetMultipleEntryText(this.LanguageID, (int)AdditionalMultipleEntries.NewsPanelTabValues_SimpleAdvanced)[TabID_ExchangeVersionInfoReleaseHistory_Advanced]);
                
                this._btnTestSpamMailChooseExistingUser.Text = ExchangeHelpDiagnosticsTextResources.GetText(this.LanguageID, (int)ExchangeHelpDiagnosticsTextEntries.TextTestSpamMailReceiverChooseExistingUserButton);
                this._btnTestSpamMailSendTestSpam.Text = ExchangeHelpDiagnosticsTextResources.GetText(this.LanguageID, (int)ExchangeHelpDiagnosticsTextEntries.TextTestSpamMailReceiverSendTestSpamButton);

                this._autocompleteUsergroupSelector.LanguageID = this.LanguageID;
                this._autocompleteUsergroupSelector.UsergroupID = this.UsergroupID;

                // The usergroup selector is shown only to a solution administrator, and only when
                // the cached usergroup list does not hold exactly 2 entries.
                this._autocompleteUsergroupSelector.Visible = (EnterpriseSecurityManager.IsSolutionAdministrator && EnterpriseCacheManager.GetUsergroups(true).Count != 2);

                // Applies the initial selected index of each tab control so placeholder visibility
                // matches it on first render; when the top-level index is the Exchange diagnostics
                // tab, SetVisibleTab also resets the release history sub-tab before the next call
                // sets it again.
                SetVisibleTab(this._tabCtrl.SelectedIndex);
                SetVisibleExchangeDiagnosticsTab(this._tabCtrlExchangeDiagnostics.SelectedIndex);
                SetVisibleExchangeDiagnosticsReleaseHistoryTab(this._tabCtrlExchangeDiagnosticsVersionInfoReleaseHistory.SelectedIndex);
            }
        }

        /// <summary>
        /// Create child controls
        /// </summary>
        protected override void CreateChildControls()
        {
            // Handlers are attached here, outside any postback check, so they exist on each
            // request and the button, dialog, search and tab events raised by a postback reach
            // their handlers.
            this._tabCtrl.Click += new TabCtrl.TabCtrlEventHandler(_tabCtrl_Click);
            this._litTestSpamMailDescription.Text = ExchangeHelpDiagnosticsTextResources.GetText(this.LanguageID, (int)ExchangeHelpDiagnosticsTextEntries.TextTestSpamMailReceiverDescription);
            this._ctrlTestSpamMailSearchMailbox.UsergroupID = this.UsergroupID;
            this._ctrlTestSpamMailSearchMailbox.LanguageID = this.LanguageID;
            this._ctrlTestSpamMailSearchMailbox.SearchComplete += new BaseSearchControl.OnSearchComplete(_ctrlTestSpamMailSearchMailbox_SearchComplete);
            this._btnTestSpamMailChooseExistingUser.Click += new EventHandler(_btnTestSpamMailChooseExistingUser_Click);
            this._btnTestSpamMailSendTestSpam.Click += new EventHandler(_btnTestSpamMailSendTestSpam_Click);
            this._dlgTestSpamMailChooseMailbox.OnModalDialogClose += new ModalDialogResultEventHandler(_dlgTestSpamMailChooseMailbox_OnModalDialogClose);
            this._dlgSendTestSpamMessage.OnModalDialogClose += new ModalDialogResultEventHandler(_dlgSendTestSpamMessage_OnModalDialogClose);
            this._autocompleteUsergroupSelector.OnSelectionChanged += new BaseUsergroupSelector.OnSelectionChangedDelegate(_autocompleteUsergroupSelector_OnSelectionChanged);
            this._tabCtrlExchangeDiagnostics.Click += new TabCtrl.TabCtrlEventHandler(_tabCtrlExchangeDiagnostics_Click);
            this._lblExchangeReleaseHistory.Text = ExchangeHelpDiagnosticsTextResources.GetText(this.LanguageID, (int)ExchangeHelpDiagnosticsTextEntries.ExchangeReleaseHistoryHeader);
            this._lblPlatformTypeHeader.Text = ExchangeAdministrationAdvancedTextSection.GetText(this.LanguageID, (int)ExchangeAdministrationAdvancedTextSectionEntries.PlatformTypeHeader);
            this._lblRecommendedActionsHeader.Text = ExchangeHelpDiagnosticsTextResources.GetText(this.LanguageID, (int)ExchangeHelpDiagnosticsTextEntries.RecommendedActions);

            // The header literals are filled on every request from the same localized array used
            // later in BuildExchangeInformationContent; only the name, version and release date
            // entries are needed here.
            string[] headers = ExchangeHelpDiagnosticsTextResources.GetMultipleText(this.LanguageID, (int)ExchangeHelpDiagnosticsMultipleTextEntries.ExchangeVersionInfoHeaders);
            this._litExchangeServerTypeNameHeader.Text = headers[HEADER_NAME];
            this._litExchangeServerTypeVersionHeader.Text = headers[HEADER_VERSION];
            this._litExchangeServerTypeReleaseDateHeader.Text = headers[HEADER_RELEASE_DATE];

            this._tabCtrlExchangeDiagnosticsVersionInfoReleaseHistory.Click += new TabCtrl.TabCtrlEventHandler(_tabCtrlExchangeDiagnosticsVersionInfoReleaseHistory_Click);

            // The base implementation runs last, once every handler and label set above is in
            // place.
            base.CreateChildControls();
        }

        /// <summary>
        /// Take the email address of the first user found by the search
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="results"></param>
        private void _ctrlTestSpamMailSearchMailbox_SearchComplete(object sender, PluginUserList results)
        {
            //clear
            this._txtTestSpamMailAddress.Text = string.Empty;

            // With no results the address box stays empty, as it was just cleared.
            if(results != null && results != null)
            {
                // Only the first matching user's primary SMTP address is used; an empty list
                // leaves the box empty.
                PluginUserList users = results;

                //check if there is any item that matches the search condition
                if(users.Count > 0)
                {
                    //set the email
                    this._txtTestSpamMailAddress.Text = users[0].PrimarySMTPAddress;
                }
            }
        }

        /// <summary>
        /// Send the test spam message when the dialog was confirmed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _dlgSendTestSpamMessage_OnModalDialogClose(object sender, ModalDialogResultEventArgs e)
        {
            //check if YES was pressed
            if(e.Result == "YES")
            {
                // Only a result of exactly YES sends; that result follows the YesNo box shown by
                // the send button handler for a user without the Mail_Enabled flag, so confirming
                // it sends anyway. The address is read again from the text box and trimmed at the
                // moment of confirmation.
                PerformSendTestSpam(_txtTestSpamMailAddress.Text.Trim());
            }
        }

        /// <summary>
        /// Perform the operation of sending test spam message
        /// </summary>
        /// <param name="emailAddress"></param>
        private void PerformSendTestSpam(string emailAddress)
        {
            //check if the text box is not empty
            if(!string.IsNullOrEmpty(emailAddress))
            {
                // The user is looked up again in the cached user list; an address that matches no
                // user, or a user that is not an IExchangeUser, makes the method return without
                // sending or showing anything. No Mail_Enabled check happens here, so that check
                // or its confirmation must come first.
                IExchangeUser user = EnterpriseCacheManager.GetUserList(true).GetUserByEmailAddress(emailAddress) as IExchangeUser;

                //check
                if(user != null)
                {
                    //send the test spam message
                    ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.SendTestSpamMail(user.UniqueID);
                    //clear the email address
                    _txtTestSpamMailAddress.Text = string.Empty;
                    //display the message box with Email sent
                    this._dlgSendTestSpamMessage.ButtonType = ModalDialogMessageBox.ButtonTypeEnum.Ok;
                    // The same message box that asks for confirmation is reused, now with a single
                    // Ok button, to report that the mail was sent.
                    this._dlgSendTestSpamMessage.MessageBoxType = ModalDialogMessageBox.MessageBoxTypeEnum.Information;
                    this._dlgSendTestSpamMessage.Width = Unit.Pixel(450);
                    this._dlgSendTestSpamMessage.Height = Unit.Pixel(250);
                    // The localized result text is a format string whose first placeholder
                    // receives the trimmed address the mail was sent to.
                    this._dlgSendTestSpamMessage.Message = string.Format(ExchangeHelpDiagnosticsTextResources.GetText(this.LanguageID, (int)ExchangeHelpDiagnosticsTextEntries.TextTestSpamMailDialogSendResult), emailAddress);
                    this._dlgSendTestSpamMessage.Title = ExchangeHelpDiagnosticsTextResources.GetText(this.LanguageID, (int)ExchangeHelpDiagnosticsTextEntries.TestSpamMailHeader);
                    // InitializeDialog and Visible are both set so the box opens on this response,
                    // as in the send button handler.
                    this._dlgSendTestSpamMessage.InitializeDialog = true;
                    this._dlgSendTestSpamMessage.Visible = true;
                }
            }
        }

        /// <summary>
        /// Change the selected usergroup
        /// </summary>
        /// <param name="usergroupID"></param>
        private void _autocompleteUsergroupSelector_OnSelectionChanged(Guid usergroupID)
        {
            // A new usergroup updates both the page's UsergroupID and the mailbox search's scope,
            // then clears the address box so an address chosen under the previous group does not
            // carry over.
            this.UsergroupID = usergroupID;

            this._ctrlTestSpamMailSearchMailbox.UsergroupID = usergroupID;

            //clear
            this._txtTestSpamMailAddress.Text = string.Empty;
        }


        /// <summary>
        /// Handle test spam button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _btnTestSpamMailSendTestSpam_Click(object sender, EventArgs e)
        {
            // Checks the receiver before sending: an empty address or one with no matching
            // Exchange user gives an OkCancel error box, a user without the Mail_Enabled flag
            // gives a YesNo box, and only a user with that flag is sent to straight away.
            string emailAddress = _txtTestSpamMailAddress.Text.Trim();

            IExchangeUser user = null;

            //check if the text box is not empty
            if(!string.IsNullOrEmpty(emailAddress))
            {
                // For an empty address the lookup is skipped, so user stays null and the
                // no-receiver message is chosen below.
                user = EnterpriseCacheManager.GetUserList(true).GetUserByEmailAddress(emailAddress) as IExchangeUser;
            }

            // Ok is the default button set, but it is only used if a message is set; each error
            // branch below replaces it.
            ModalDialogMessageBox.ButtonTypeEnum buttonTypeEnum = ModalDialogMessageBox.ButtonTypeEnum.Ok;

            string message = null;

            //check if no user was found for the email address
            if(user == null)
            {
                message = ExchangeHelpDiagnosticsTextResources.GetText(this.LanguageID, (int)ExchangeHelpDiagnosticsTextEntries.ErrorTextTestSpamMailMessageNoReceiver);
                buttonTypeEnum = ModalDialogMessageBox.ButtonTypeEnum.OkCancel;
            }
            else if((user.UserState & UserStateEnum.Mail_Enabled) == 0)
            {
                // UserState is a set of flags; a masked result of 0 means the Mail_Enabled bit is
                // clear, whatever other bits are set. The YesNo buttons let the administrator
                // confirm sending anyway through _dlgSendTestSpamMessage_OnModalDialogClose.
                message = ExchangeHelpDiagnosticsTextResources.GetText(this.LanguageID, (int)ExchangeHelpDiagnosticsTextEntries.ErrorTextTestSpamMailMessageUserNotMailbox);
                buttonTypeEnum = ModalDialogMessageBox.ButtonTypeEnum.YesNo;
            }

            if(message != null)
            {
                //display the message box
                this._dlgSendTestSpamMessage.ButtonType = buttonTypeEnum;
                this._dlgSendTestSpamMessage.MessageBoxType = ModalDialogMessageBox.MessageBoxTypeEnum.Information;
                this._dlgSendTestSpamMessage.Width = Unit.Pixel(450);
                this._dlgSendTestSpamMessage.Height = Unit.Pixel(250);
                this._dlgSendTestSpamMessage.Message = message;
                this._dlgSendTestSpamMessage.Title = ExchangeHelpDiagnosticsTextResources.GetText(this.LanguageID, (int)ExchangeHelpDiagnosticsTextEntries.TestSpamMailHeader);
                this._dlgSendTestSpamMessage.InitializeDialog = true;
                this._dlgSendTestSpamMessage.Visible = true;
                // Returning here means no mail is sent on this request; for the YesNo case sending
                // waits for the dialog's YES result on a later postback.
                return;
            }

            //perform the test spam action
            PerformSendTestSpam(emailAddress);
        }

        /// <summary>
        /// Show form for selecting an user as a receiver
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _btnTestSpamMailChooseExistingUser_Click(object sender, EventArgs e)
        {
            this._dlgTestSpamMailChooseMailbox.LanguageID = this.LanguageID;
            // The chooser dialog is scoped to the usergroup read from the selector control rather
            // than the page's UsergroupID property.
            this._dlgTestSpamMailChooseMailbox.UsergroupID = _autocompleteUsergroupSelector.UsergroupID;
            this._dlgTestSpamMailChooseMailbox.SecurityType = this.SecurityType;
            // The chained assignment sets InitializeDialog to true and then Visible to the same
            // value, opening the dialog.
            this._dlgTestSpamMailChooseMailbox.Visible = this._dlgTestSpamMailChooseMailbox.InitializeDialog = true;
        }

        /// <summary>
        /// Select a user as a test spam receiver
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _dlgTestSpamMailChooseMailbox_OnModalDialogClose(object sender, ModalDialogResultEventArgs e)
        {
            // A null event or null result leaves the address box unchanged.
            if ((e != null) && (e.Result != null)) {

                // e.Result is parsed as a GUID string identifying a user; new Guid throws a
                // FormatException if the text is not a valid GUID.
                IEnterpriseUser user = EnterpriseCacheManager.GetUserList(true).GetUser(new Guid(e.Result)) as IEnterpriseUser;

                // A user who is missing or has no primary SMTP address leaves any text already in
                // the box in place.
                if(user != null && !string.IsNullOrEmpty(user.PrimarySMTPAddress)) {
                    this._txtTestSpamMailAddress.Text = user.PrimarySMTPAddress;
                }
            }
        }

        /// <summary>
        /// Change the tab
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void _tabCtrlExchangeDiagnosticsVersionInfoReleaseHistory_Click(object sender, TabCtrl.TabCtrlEventArgs e)
        {
            // The clicked index goes straight to the shared setter, which also updates the tab
            // control's selection.
            SetVisibleExchangeDiagnosticsReleaseHistoryTab(e.Index);
        }

        private void SetVisibleExchangeDiagnosticsReleaseHistoryTab(int index)
        {
            // Exactly one of the simple literal and the advanced panel is visible for index 0 or
            // 1; any other index hides both.
            _tabCtrlExchangeDiagnosticsVersionInfoReleaseHistory.SelectedIndex = index;
            //visible:simple - advanced
            _litExchangeVersionsSimple.Visible = (index == TabID_ExchangeVersionInfoReleaseHistory_Simple);
            _pnlExchangeVersions.Visible = (index == TabID_ExchangeVersionInfoReleaseHistory_Advanced);
        }

        /// <summary>
        /// Change the exchange diagnostics tab
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void _tabCtrlExchangeDiagnostics_Click(object sender, TabCtrl.TabCtrlEventArgs e)
        {
            // The clicked index is passed on unchanged; only index 0 shows content in this tab
            // control.
            SetVisibleExchangeDiagnosticsTab(e.Index);
        }

        /// <summary>
        /// Set the visibility of the exchange diagnostics tab
        /// </summary>
        /// <param name="index"></param>
        private void SetVisibleExchangeDiagnosticsTab(int index)
        {
            //change the index
            this._tabCtrlExchangeDiagnostics.SelectedIndex = index;
            // Any index other than 0 hides the version info placeholder, and OnPreRender then
            // skips binding it.
            this._plcExchangeDiagnosticsVersionInfo.Visible = (index == TabID_ExchangeVersionInfo);
        }

        /// <summary>
        /// Handle the tab click event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void _tabCtrl_Click(object sender, TabCtrl.TabCtrlEventArgs e)
        {
            // Switching the top-level tab always clears the test spam address, whichever tab is
            // chosen.
            this._txtTestSpamMailAddress.Text = string.Empty;

            //change the tab index
            SetVisibleTab(e.Index);
        }

        /// <summary>
        /// Set the visibility of the tab
        /// </summary>
        /// <param name="index"></param>
        private void SetVisibleTab(int index)
        {
            //set the new index for the tab
            this._tabCtrl.SelectedIndex = index;

            // Exactly one placeholder is visible for indexes 0 to 2; any other index hides all
            // three.
            this._plcTestSpamMail.Visible = (index == TabID_TestSpamMail);
            this._plcExchangeDiagnostics.Visible = (index == TabID_ExchangeDiagnostics);
            this._plcWindowsUpdate.Visible = (index == TabID_WindowsUpdateEntries);

            //if the change is of exchange diagnostics than reset the sub-tab
            if(index == TabID_ExchangeDiagnostics)
            {
                // Each time the Exchange diagnostics tab is entered the release history view goes
                // back to Simple, so the advanced panel starts hidden.
                SetVisibleExchangeDiagnosticsReleaseHistoryTab(TabID_ExchangeVersionInfoReleaseHistory_Simple);
            }
        }

        /// <summary>
        /// Bind the content of the visible tab before rendering
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPreRender(EventArgs e)
        {
            // Binding happens in PreRender, after the click handlers have set visibility, so only
            // the panel actually shown queries the caches; the test spam tab needs no binding
            // here.
            if(_plcExchangeDiagnostics.Visible)
            {
                if(_plcExchangeDiagnosticsVersionInfo.Visible)
                {
                    BindExchangeDiagnosticsVersionInfo();
                }
            }
            else if(_plcWindowsUpdate.Visible)
            {
                BindWindowsUpdateEntries();
            }

            base.OnPreRender(e);
        }

        /// <summary>
        /// Fills the current version row, the recommended update panels and both release history
        /// views from cached installation details; if those details are null or not an
        /// InstallationDetailsEx nothing on the tab is filled.
        /// </summary>
        private void BindExchangeDiagnosticsVersionInfo()
        {
            InstallationDetailsEx details = EnterpriseCacheManager.GetInstallationDetails(true) as InstallationDetailsEx;

            if (details != null)
            {
                ExchangeServerVersionInfo current = details.CurrentExchangeServerVersionInfo;
                ExchangeServerVersionInfo[] updates = details.UpdateExchangeServerVersionInfoList;

                // The headers are fetched again because BuildExchangeInformationContent needs all
                // six entries, including the read more, download and update type labels.
                string[] headers = ExchangeHelpDiagnosticsTextResources.GetMultipleText(this.LanguageID, (int)ExchangeHelpDiagnosticsMultipleTextEntries.ExchangeVersionInfoHeaders);

                if (current != null)
                {
                    this._litExchangeServerTypeName.Text = current.Name;
                    this._litExchangeServerTypeVersion.Text = current.Version;
                    // The release date is written in a fixed yyyy-MM-dd format, regardless of the
                    // page's language.
                    this._litExchangeServerTypeReleaseDate.Text = current.ReleaseDate.ToString("yyyy-MM-dd");
                }

                // The recommended actions panel starts hidden and is shown only when there is at
                // least one update; a null or empty update list instead shows the up-to-date text.
                this._pnlExchangeRecommendedActions.Visible = false;

                if (updates == null || updates.Length == 0)
                {
                    this._litRecommendedActions.Text = ExchangeHelpDiagnosticsTextResources.GetText(this.LanguageID, (int)ExchangeHelpDiagnosticsTextEntries.RecommendedActions_UpToDate);
                }
                else
                {
                    this._pnlExchangeRecommendedActions.Visible = true;
                    this._litRecommendedActions.Text = ExchangeHelpDiagnosticsTextResources.GetText(this.LanguageID, (int)ExchangeHelpDiagnosticsTextEntries.RecommendedActions_Updates) + "<br/><br/>";

                    for (int i = 0; i != updates.Length; i++)
                    {
                        // Each update panel is titled from a format string given its 1-based
                        // position and the total, for example 2 and 3 for the second of three
                        // updates.
                        string seriesName = string.Format(ExchangeHelpDiagnosticsTextResources.GetText(this.LanguageID, (int)ExchangeHelpDiagnosticsTextEntries.UpdateSeriesTab), i + 1, updates.Length);
                        string seriesContent = ExchangeHelpDiagnosticsTextResources.GetText(this.LanguageID, (int)ExchangeHelpDiagnosticsTextEntries.UpdateSeriesTab_Update) + "<br/>" + BuildExchangeInformationContent(updates[i], headers);

                        // The true argument opens every recommended update panel at once.
                        this._pnlExchangeRecommendedActions.AddHTMLContent(seriesName, seriesContent, true);
                    }
                }

                // Collects the text for the Simple literal: one Name (Version) entry per known
                // version with blank lines between, for example two versions give A (1), two line
                // breaks, then B (2).
                StringBuilder advanced = new StringBuilder(2048);

                // Known versions come from the cached Exchange server version list, filtered by
                // GetSpecificExchangeServerVersions for the installed server version.
                foreach (ExchangeServerVersionInfo info in ExchangeServerVersionInfoManager.GetSpecificExchangeServerVersions(details.ExchangeServerVersion, ExchangeCacheManager.GetExchangeServerVersionList(true)))
                {
                    // A version's advanced panel starts open when its Version string equals the
                    // current version's or that of any available update; the loop condition stops
                    // at the first match.
                    bool expand = (current != null && info.Version == current.Version);

                    if (!expand && updates != null)
                    {
                        for (int i = 0; i != updates.Length && !expand; i++)
                        {
                            expand = info.Version == updates[i].Version;
                        }
                    }

                    this._pnlExchangeVersions.AddHTMLContent(info.Name, BuildExchangeInformationContent(info, headers), expand);

                    // The separator is added only before the second and later entries, so the text
                    // never starts with line breaks.
                    if (advanced.Length != 0)
                        advanced.Append("<br/><br/>");

                    advanced.Append(info.Name);
                    advanced.Append(" (");
                    advanced.Append(info.Version);
                    advanced.Append(")");
                }

                this._litExchangeVersionsSimple.Text = advanced.ToString();
            }
        }

        /// <summary>
        /// Builds a borderless two-column HTML table of labelled rows: name, version and release
        /// date, then read more and download links only when their URLs are non-empty, and finally
        /// the update type, which reads Optional when RequiredUpdate is null or empty and Required
        /// otherwise. Each link shows its own URL as the link text and opens in a new window.
        /// </summary>
        private string BuildExchangeInformationContent(ExchangeServerVersionInfo current, string[] headers)
        {
            StringBuilder content = new StringBuilder(4096);

            content.Append("<table cellpadding=\"2\" cellspacing=\"0\" border=\"0\" style=\"border-width:0px;\"><tr><td style=\"width:1px;white-space:nowrap;font-weight:bold;\">");
            content.Append(headers[HEADER_NAME]);
            content.Append(":</td><td>");
            content.Append(current.Name);
            content.Append("</td></tr><tr><td style=\"width:1px;white-space:nowrap;font-weight:bold;\">");
            content.Append(headers[HEADER_VERSION]);
            content.Append(":</td><td>");
            content.Append(current.Version);
            content.Append("</td></tr><tr><td style=\"width:1px;white-space:nowrap;font-weight:bold;\">");
            content.Append(headers[HEADER_RELEASE_DATE]);
            content.Append(":</td><td>");
            content.Append(current.ReleaseDate.ToString("yyyy-MM-dd"));
            content.Append("</td></tr>");

            if (!string.IsNullOrEmpty(current.KnowledgeBaseArticleUrl))
            {
                content.Append("<tr><td style=\"width:1px;white-space:nowrap;font-weight:bold;\">");
                content.Append(headers[HEADER_READ_MORE]);
                content.Append(":</td><td><a href=\"");
                content.Append(current.KnowledgeBaseArticleUrl);
                content.Append("\" target=\"_blank\">");
                content.Append(current.KnowledgeBaseArticleUrl);
                content.Append("</a></td></tr>");
            }

            if (!string.IsNullOrEmpty(current.DownloadUrl))
            {
                content.Append("<tr><td style=\"width:1px;white-space:nowrap;font-weight:bold;\">");
                content.Append(headers[HEADER_DOWNLOAD]);
                content.Append(":</td><td><a href=\"");
                content.Append(current.DownloadUrl);
                content.Append("\" target=\"_blank\">");
                content.Append(current.DownloadUrl);
                content.Append("</a></td></tr>");
            }

            content.Append("<tr><td style=\"width:1px;white-space:nowrap;font-weight:bold;\">");
            content.Append(headers[HEADER_UPDATE_TYPE]);
            content.Append(":</td><td>");
            content.Append(string.IsNullOrEmpty(current.RequiredUpdate) ? ExchangeHelpDiagnosticsTextResources.GetText(this.LanguageID, (int)ExchangeHelpDiagnosticsTextEntries.Updates_Optional) : ExchangeHelpDiagnosticsTextResources.GetText(this.LanguageID, (int)ExchangeHelpDiagnosticsTextEntries.Updates_Required));
            content.Append("</td></tr>");
            content.Append("</table>");

            return content.ToString();
        }

        /// <summary>
        /// Shows one closed panel per cached Windows update entry, or a no-updates message when the
        /// list is null or empty; the last synchronization time is shown whenever a list exists,
        /// even an empty one.
        /// </summary>
        private void BindWindowsUpdateEntries()
        {
            WindowsUpdateEntryList entries = EnterpriseCacheManager.GetWindowsUpdateEntryList(true, 2057);

            //entries
            if (entries != null && entries.Count != 0)
            {
                this._ctrlWindowsUpdateEntries.Visible = true;

                string[] headers = WindowsUpdateMonitorServiceTextResource.GetMultipleEntryText(LanguageID, (int) WindowsUpdateMonitorServiceMultipleEntryTextResourceEntries.WindowsUpdateEntryHeader);

                // One StringBuilder is handed to every BuildWindowsUpdateInformationContent call
                // in the loop below.
                StringBuilder content = new StringBuilder(2048);

                foreach (WindowsUpdateEntry entry in entries)
                {
                    // The entry title is HTML-encoded before it becomes the panel caption, and the
                    // false argument leaves each panel closed.
                    this._ctrlWindowsUpdateEntries.AddHTMLContent(PellaLor.Common.Functions.HtmlEncode(entry.Title), WindowsUpdateMonitorServiceAdministration.BuildWindowsUpdateInformationContent(entry, content, headers), false);
                }
            }
            else //no entries
            {
                this._ctrlWindowsUpdateEntries.Visible = false;
                this._litWindowsUpdateNoEntries.Visible = true;
                this._litWindowsUpdateNoEntries.Text = WindowsUpdateMonitorServiceTextResource.GetText(this.LanguageID, (int) WindowsUpdateMonitorServiceTextResourceEntries.Information_NoNewUpdates);
            }

            //last synchronization date

            if (entries != null)
            {
                // The list's UTC timestamp is converted to the server's local time zone before
                // formatting as yyyy-MM-dd HH:mm:ss.
                this._lblWindowsUpdate.Text = string.Format(WindowsUpdateMonitorServiceTextResource.GetText(this.LanguageID, (int) WindowsUpdateMonitorServiceTextResourceEntries.Information_LastSynchronization), entries.UTCTimeStamp.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss"));
            }
        }
        #endregion
    }
}
