/*
 * Shows a mailbox's quarantined emails in a paged grid and lets the viewer unlock, delete, view or
 * empty them, or send the mailbox owner a notification list. InitializePluginPageControl reads the
 * target mailbox from the query string, either as a hex "d" value checked against a "sec" token or
 * as plain "m"/"u" values. It then decides which action buttons stay enabled and loads the list
 * through PluginMethodInvocation. The list is kept in the ASP.NET page cache under a key built
 * from the mailbox id, while the mailbox id itself is kept in ViewState so it survives postbacks.
 * Event handlers change server state and the cached list and raise DoDataBind; OnPreRender then
 * binds the grid and pager once, after every postback event has run.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;

using PellaLor.Common;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Web.Controls;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.Web.Controls.Data;
using DataPager = PellaLor.Common.Web.Controls.Data.DataPager;
using PellaLor.Common.Policy.PolicyAction.Quarantine.Data;
using PellaLor.Common.Policy.PolicyAction.Quarantine.Service.Web.Controls.Data;
using PellaLor.Common.Policy.PolicyAction.Quarantine.Service.Web.Controls.ModalDialog;
using PellaLor.Common.Policy.PolicyAction.Quarantine.Service.Security;

namespace PellaLor.Common.Policy.PolicyAction.Quarantine.Service
{
    /// <summary>
    /// Page control for the quarantine module; child controls are built in CreateChildControls, and
    /// InitializePluginPageControl runs only on first initialisation to pick the mailbox and
    /// permissions.
    /// </summary>
    public sealed class QuarantinePluginPageControl : PluginPageControl
    {
        /// <summary>
        /// Fixed identifier returned by ModuleGUID; internal so other types in the assembly can
        /// refer to this page control.
        /// </summary>
        internal static readonly Guid PLUGINPAGECONTROL_MODULEGUID = new Guid("{E68C31CF-8E56-4e58-9464-4B397D69BA66}");

        /// <summary>
        /// Rows per grid page; BindQuarantinedEmailListData applies it the first time it finds the
        /// grid with a different page size, and resets to the first page when it does.
        /// </summary>
        private const int PAGESIZE = 20;

        /// <summary>
        /// Tab indexes, matching the order in which CreateChildControls adds the two tabs;
        /// SetTabSelection shows the list placeholder for 0 and the search placeholder for 1.
        /// </summary>
        private const int TabIDQuarantineList = 0;
        private const int TabIDSearch = 1;

        private QuarantinedEmailDataGrid _dataGrid;
        private DataPager _pager;
        private ExImageButton _btnEmptyQuarantine;
        private ExImageButton _btnUnlockSelected;
        private ExImageButton _btnDeleteSelected;
        private ExImageButton _btnSendQuarantineNotificationList;

        private TabCtrl _tabCtrl;
        private Control _plcQuarantineList;
        private Control _plcSeach;

        private ModalDialogBrowseQuarantinedEmail _dlgBrowseEmail;

        private BaseSearchControl _ctrlMailboxSearch;

        private Literal _lblMailboxName;

        /// <summary>
        /// Raised by every step that changes the list, the page or the dialog; OnPreRender checks
        /// it so the grid binds at most once per request. It is not persisted, so each request
        /// starts with false.
        /// </summary>
        private bool _doDataBind = false;
        private bool DoDataBind
        {
            get { return _doDataBind; }
            set { _doDataBind = value; }
        }

        private LiteralControl _litMessage;

        public QuarantinePluginPageControl()
            : base()
        {
        }

        public override string ModuleDescription
        {
            // not used here BUT IF USED for something then make sure 
            // that caller knows which language to use
            get
            {
                return QuarantinePolicyActionTextResource.GetText(LanguageID,
                    (int)QuarantinePolicyActionTextResource.TextResources.QUARANTINE_PLUGINPAGECONTROL_MODULEDESCRIPTION);
            }
        }

        public override string ModuleFullName
        {
            // not used here BUT IF USED for something then make sure 
            // that caller knows which language to use

            get
            {
                return QuarantinePolicyActionTextResource.GetText(LanguageID,
                    (int)QuarantinePolicyActionTextResource.TextResources.QUARANTINE_PLUGINPAGECONTROL_MODULEFULLNAME);
            }
        }

        public override Guid ModuleGUID
        {
            get
            {
                return PLUGINPAGECONTROL_MODULEGUID;
            }
        }

        public override bool RequiresAuthentication
        {
            get
            {
                // Starts true only when no user is logged in; the two checks below can then clear
                // it.
                bool result = (CurrentUserID == Guid.Empty);
                if (result)
                {
                    // here because we are not autenticated
                    // but if administration=true then authenticate because 
                    // we might come here from user search dropdown 
                    // in administration mode!
                    if (AdministrationAllowed)
                    {
                        result = false;
                    }
                }

                // Reached only for an anonymous request without administration rights. Example:
                // both "d" and "sec" present and ValidateToken returns true, so result becomes
                // false and the page is served without a login.
                if (result)
                {
                    // FIRST: Check if the mail itself is clicked by user.
                    // Note that this will bypass authentication if user has
                    // created protected link using internal policy parameter.

                    // SECOND: If NOT then check if access to quarantine is possible.
                    // It requires policy parameter that provides access to it.
                    string encodedBytesD = Page.Request.QueryString["d"];
                    string encodedBytesSEC = Page.Request.QueryString["sec"];
                    // Both parameters must be non-empty; if either is missing, result stays true
                    // and authentication is required.
                    if (!string.IsNullOrEmpty(encodedBytesD) && !string.IsNullOrEmpty(encodedBytesSEC))
                    {
                        result = (!UnauthenticatedValidator.ValidateToken(encodedBytesSEC,encodedBytesD));
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Stored as its 16-byte form in ViewState so it persists across postbacks. Until something
        /// is stored it falls back to CurrentUserID, which is Guid.Empty for an anonymous request.
        /// </summary>
        private Guid QuarantineUserID
        {
            get
            {
                byte[] data = this.ViewState["QuarantineUserID"] as byte[];
                if (data == null)
                {
                    return CurrentUserID;
                }
                return new Guid(data);
            }
            set
            {
                this.ViewState["QuarantineUserID"] = value.ToByteArray();
            }
        }

        /// <summary>
        /// Reads the list from the page cache under the mailbox id plus "QuarantinedEmailList". On
        /// a miss it fetches the list with GetQuarantinedEmailList_Legacy and caches it through the
        /// setter. With an empty mailbox id it returns null and calls nothing.
        /// </summary>
        private QuarantinedEmailList QuarantinedEmailList
        {
            get
            {
                object val = null;

                Guid mailboxID = QuarantineUserID;

                // Refresh list ONLY if Mailbox is found from search components
                if (mailboxID != Guid.Empty)
                {
                    // read val - if null then request data from Server and Update Cache.
                    val = Page.Cache[mailboxID.ToString() + "QuarantinedEmailList"];

                    if (val == null)
                    {
                        // Ok - not in Cache => get list from background server...
                        val = PluginMethodInvocation(
                            QuarantinePolicyActionService._moduleGuid,
                            "GetQuarantinedEmailList_Legacy",
                            true,
                            new object[] { mailboxID })
                            as QuarantinedEmailList;

                        // Going through the setter caches the fetched list; when the fetch
                        // returned null, the setter only removes the old entry.
                        QuarantinedEmailList = (QuarantinedEmailList)val;
                        // Overrides the setter's DoDataBind = true, so a failed fetch here does
                        // not trigger a bind by itself.
                        DoDataBind = (val != null);
                    }
                }


                if (val == null)
                {
                    return null;
                }
                return val as QuarantinedEmailList;
            }
            // Always removes the old entry first, because Cache.Add does not replace an item that
            // already exists under the same key.
            set
            {
                Guid mailboxID = QuarantineUserID;
                if (mailboxID != Guid.Empty)
                {
                    // remove old Cache
                    Page.Cache.Remove(mailboxID.ToString() + "QuarantinedEmailList");

                    // Insert new or changed version of the list.
                    if (value != null)
                    {
                        // Sliding expiration of ten minutes: each read extends the entry's life,
                        // and an idle entry drops out so the getter refetches it from the server.
                        Page.Cache.Add(
                            mailboxID.ToString() + "QuarantinedEmailList",
                            value,
                            null,
                            System.Web.Caching.Cache.NoAbsoluteExpiration,
                            new TimeSpan(0, 10, 0),
                            System.Web.Caching.CacheItemPriority.Normal,
                            null);

                        // ensure that createChildControl is called at this point
                        // after this (if clicked next or prev button then new List is sent to server)
                        EnsureChildControls();

                        // if remove column from last page then update levels + CurrentPageIndex
                        if (!InitializePluginControl &&
                            (value.Count / _dataGrid.PageSize == _dataGrid.CurrentPageIndex)
                            && (value.Count % _dataGrid.PageSize == 0))
                        {
                            // Example with PageSize 20: 40 items remain and the grid is on index 2
                            // (the third page). Then 40 / 20 == 2 and 40 % 20 == 0, so the index
                            // becomes 1 and the 1-based pager shows 2. With 0 items the index
                            // stays 0 because of Math.Max. This adjustment is skipped while
                            // InitializePluginControl is true.
                            _dataGrid.CurrentPageIndex = Math.Max((value.Count / _dataGrid.PageSize) - 1, 0);
                            _pager.CurrentIndex = _dataGrid.CurrentPageIndex + 1;

                        }
                    }

                    // ensure data is re-binded!
                    DoDataBind = true;
                }
                else
                {
                   // remove old Cache
                   Page.Cache.Remove(mailboxID.ToString() + "QuarantinedEmailList");
                }
            }
        }

        /// <summary>
        /// Intentionally empty: the other members read AdministrationAllowed directly when they
        /// need it.
        /// </summary>
        protected override void SetControlAdministrationStatusCallback(bool administrationAllowed)
        {
        }

        protected override void InitializePluginPageControl()
        {
            // IS THIS QUARANTINE MANAGEMENT?
            String encodedMailIDHex = string.Empty;
            String encodedMailBoxUserID = string.Empty;

            // A "d" value carries both ids as hex: the first 16 bytes are the mail id and the next
            // 16 bytes the mailbox user id. The "sec" token is checked against the whole hex
            // string.
            String encodedDATA = Page.Request.QueryString["d"];
            bool autenticationRequired = false;
           if (!string.IsNullOrEmpty(encodedDATA))
            {
                // validate encodedDATA
                byte[] data = Conversion.ConvertHexToBytes(encodedDATA);
                byte[] rawbytes = new byte[16];

                // The decoded bytes must be at least 32 long; a shorter value makes BlockCopy
                // throw before any access check.
                System.Buffer.BlockCopy(data, 0, rawbytes, 0, 16);
                encodedMailIDHex = (new Guid(rawbytes)).ToString(); // Convert back encoded GUIDs

                System.Buffer.BlockCopy(data, 16, rawbytes, 0, 16);
                encodedMailBoxUserID = (new Guid(rawbytes)).ToString(); // Convert back encoded GUIDs

                string encodedSEC = Page.Request.QueryString["sec"];
                // True only when a "sec" token is present and validates against "d". Below it
                // grants access without a login or administration rights, but in read-only mode.
                autenticationRequired = (!string.IsNullOrEmpty(encodedSEC)
                    && UnauthenticatedValidator.ValidateToken(encodedSEC, encodedDATA));
            }
            else
            {
                // Without "d", the ids come from plain "m" and "u" values that carry no token.
                // Access then depends on administration rights or on the mailbox being the current
                // user's own.
                encodedMailIDHex = Page.Request.QueryString["m"];
                encodedMailBoxUserID = Page.Request.QueryString["u"];
            }

            if (!string.IsNullOrEmpty(encodedMailBoxUserID))
            {
                // new Guid throws on a malformed value. When no user id is given, QuarantineUserID
                // keeps its fallback, the current user.
                QuarantineUserID = new Guid(encodedMailBoxUserID);
            }

            if (QuarantineUserID != Guid.Empty)
            {
                // Access is granted in three ways: an administrator, the owner of the mailbox, or
                // a validated token link.
                if ((this.AdministrationAllowed) || (base.CurrentUserID == QuarantineUserID) || (autenticationRequired))
                {
                    // Yes it is - we can proceed

                    // First: Refresh this control.
                    QuarantinedEmailList = PluginMethodInvocation(
                        QuarantinePolicyActionService._moduleGuid,
                        "GetQuarantinedEmailList_Legacy", true, new object[] { QuarantineUserID }) as QuarantinedEmailList;

                    // Name looked up in the global user group and HTML-encoded before it goes into
                    // the literal, because the literal writes raw markup.
                    string username = (string)ServerInteraction.GetUserName(QuarantineUserID, Plugin.v1.UserDirectory.PluginUsergroupConstants.GLOBAL_USERGROUPID);
                    if (username != null)
                    {
                        this._lblMailboxName.Text = Functions.HtmlEncode(username);
                    }

                    // The mail named in the link is unlocked on first load, also for token
                    // visitors, and a red notice is shown above the tabs.
                    if (!string.IsNullOrEmpty(encodedMailIDHex))
                    {
                        // MailID is set for this ressource,
                        // unlock this mail!
                        UnlockMails(new Guid[] { new Guid(encodedMailIDHex) });
                        this._litMessage.Text = "<font color=\"#ff0000\">"
                            + QuarantinePolicyActionTextResource.GetText(base.LanguageID, QuarantinePolicyActionTextResource.TextResources.QUARANTINE_PLUGINPAGECONTROL_UNLOCKEDINFO)
                            + "</font><br/><br/>";
                    }


                    // Token visitors get the unlock and the notice, but the list is not bound and
                    // every action button is disabled.
                    if (autenticationRequired)
                    {
                        DoDataBind = false;
                        _btnUnlockSelected.Enabled = false;
                        _btnDeleteSelected.Enabled = false;
                        _btnEmptyQuarantine.Enabled = false;
                        _btnSendQuarantineNotificationList.Enabled = false;
                    }
                }
                else
                {
                    // NO - We ARE NOT ALLOWED to perform actions in this control!
                    this._btnDeleteSelected.Enabled = false;
                    this._btnEmptyQuarantine.Enabled = false;
                    this._btnSendQuarantineNotificationList.Enabled = false;
                    this._btnUnlockSelected.Enabled = false;
                }
            }
            else
            {
                //INVALID USER

                // ... This form is not yet initialized.
                // Hide tools and leave rest "open".
                // But hide "Send mail to user" button!
                this._btnDeleteSelected.Enabled = false;
                this._btnEmptyQuarantine.Enabled = false;
                this._btnSendQuarantineNotificationList.Enabled = false;
                this._btnUnlockSelected.Enabled = false;
            }

            // On first load the mail dialog is hidden, the list tab is selected and the search tab
            // is hidden, so only the list tab shows.
            _dlgBrowseEmail.Visible = _dlgBrowseEmail.InitializeDialog = false;
            SetTabSelection(TabIDQuarantineList);
            _tabCtrl.TabVisibleState(TabIDSearch, false);
        }

        /// <summary>
        /// Builds every child control and wires its events. The handlers and the list setter depend
        /// on _dataGrid and _pager existing, which is why the setter calls EnsureChildControls. The
        /// layout is an HTML table assembled from literal fragments, so the order of the
        /// Controls.Add calls is the order of the markup.
        /// </summary>
        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            // The search control is created by key through BaseTypeProvider and is visible only to
            // administrators.
            _ctrlMailboxSearch = BaseTypeProvider.CreateObject("MAILBOX_SEARCHCONTROL") as BaseSearchControl;
            _ctrlMailboxSearch.ID = "_ctrlMailboxSearch";
            _ctrlMailboxSearch.UsergroupID = this.UsergroupID;
            _ctrlMailboxSearch.LanguageID = this.LanguageID;
            _ctrlMailboxSearch.IsCollapsed = true;
            _ctrlMailboxSearch.IsCollapsible = true;
            _ctrlMailboxSearch.Visible = this.AdministrationAllowed;
            // When a search completes, the page switches to the mailbox that was found.
            _ctrlMailboxSearch.SearchComplete += new BaseSearchControl.OnSearchComplete(_ctrlMailboxSearch_SearchComplete);
            // trigger event if so!

            _litMessage = new LiteralControl();
            _litMessage.ID = "_litMessage";

            _lblMailboxName = new Literal();
            _lblMailboxName.ID = "_lblMailboxName";

            _tabCtrl = new TabCtrl();
            _tabCtrl.ID = "_tabCtrl";
            _tabCtrl.AddTab(QuarantinePolicyActionTextResource.GetText(base.LanguageID, QuarantinePolicyActionTextResource.TextResources.QUARANTINE_PLUGINPAGECONTROL_QUARANTINELIST));
            _tabCtrl.AddTab(CommonPhrases.GetText(base.LanguageID, CommonPhrases.CommonPhrasesText.DATABINDING_COMPANYCONTROL_SEARCH));
            _tabCtrl.Click += new TabCtrl.TabCtrlEventHandler(_tabCtrl_Click);

            _dataGrid = new QuarantinedEmailDataGrid();
            _dataGrid.ID = "_dataGrid";
            _dataGrid.LanguageID = base.LanguageID;
            _dataGrid.UnblockMail += new ImageClickEventHandler(_dataGrid_UnblockMail);
            _dataGrid.DeleteMail += new ImageClickEventHandler(_dataGrid_DeleteMail);
            _dataGrid.ViewMail += new ImageClickEventHandler(_dataGrid_ViewMail);

            _pager = new DataPager();
            _pager.ID = "_pager";
            _pager.PageInfoText = CommonPhrases.GetText(base.LanguageID, CommonPhrases.CommonPhrasesText.DATABINDING_COMPANYCONTROL_PAGING);
            _pager.Command += new CommandEventHandler(_pager_Command);

            _btnDeleteSelected = new ExImageButton();
            _btnDeleteSelected.ID = "_btnDeleteSelected";
            _btnDeleteSelected.Text = QuarantinePolicyActionTextResource.GetText(base.LanguageID, QuarantinePolicyActionTextResource.TextResources.QUARANTINE_PLUGINPAGECONTROL_DELETESELECTED);
            _btnDeleteSelected.Click += new EventHandler(_btnDeleteSelected_Click);

            _btnEmptyQuarantine = new ExImageButton();
            _btnEmptyQuarantine.ID = "_btnEmptyQuarantine";
            _btnEmptyQuarantine.Text = QuarantinePolicyActionTextResource.GetText(base.LanguageID, QuarantinePolicyActionTextResource.TextResources.QUARANTINE_PLUGINPAGECONTROL_EMPTYQUARANTINE);
            _btnEmptyQuarantine.Click += new EventHandler(_btnEmptyQuarantine_Click);

            _btnUnlockSelected = new ExImageButton();
            _btnUnlockSelected.ID = "_btnUnlockSelected";
            _btnUnlockSelected.Text = QuarantinePolicyActionTextResource.GetText(base.LanguageID, QuarantinePolicyActionTextResource.TextResources.QUARANTINE_PLUGINPAGECONTROL_UNLOCKSELECTED);
            _btnUnlockSelected.Click += new EventHandler(_btnUnlockSelected_Click);

            _btnSendQuarantineNotificationList = new ExImageButton();
            _btnSendQuarantineNotificationList.ID = "_btnSendQuarantineNotificationList";
            _btnSendQuarantineNotificationList.Text = QuarantinePolicyActionTextResource.GetText(base.LanguageID, QuarantinePolicyActionTextResource.TextResources.QUARANTINE_PLUGINPAGECONTROL_SENDQUARANTINENOTIFICATIONLIST);
            _btnSendQuarantineNotificationList.Click += new EventHandler(_btnSendQuarantineNotificationList_Click);

            _dlgBrowseEmail = new ModalDialogBrowseQuarantinedEmail();
            _dlgBrowseEmail.ID = "_dlgBrowseEmail";
            _dlgBrowseEmail.OnModalDialogClose += new ModalDialogResultEventHandler(_dlgBrowseEmail_OnModalDialogClose);


            _plcSeach = new Control();
            _plcSeach.ID = "_plcSeach";

            _plcQuarantineList = new Control();
            _plcQuarantineList.ID = "_plcQuarantineList";
            // List placeholder layout: the grid and pager fill the top row; unlock, delete and
            // empty sit bottom left, and the notification button sits bottom right.
            _plcQuarantineList.Controls.Add(new LiteralControl("<table cellpadding=\"0\" cellspacing=\"0\" style=\"border-width:0px;width:100%;\"><tr><td colspan=\"2\">"));
            _plcQuarantineList.Controls.Add(_dataGrid);
            _plcQuarantineList.Controls.Add(new LiteralControl("<br/><br/>"));
            _plcQuarantineList.Controls.Add(_pager);
            _plcQuarantineList.Controls.Add(new LiteralControl("<br/><br/></td></tr><tr><td>"));
            _plcQuarantineList.Controls.Add(_btnUnlockSelected);
            _plcQuarantineList.Controls.Add(new LiteralControl("&nbsp;"));
            _plcQuarantineList.Controls.Add(_btnDeleteSelected);
            _plcQuarantineList.Controls.Add(new LiteralControl("&nbsp;"));
            _plcQuarantineList.Controls.Add(_btnEmptyQuarantine);

            _plcQuarantineList.Controls.Add(new LiteralControl("</td><td style=\"text-align:right;\">"));
            _plcQuarantineList.Controls.Add(_btnSendQuarantineNotificationList);
            _plcQuarantineList.Controls.Add(new LiteralControl("</td></tr></table>"));

            this.Controls.Add(new LiteralControl(
                    "<table cellpadding=\"0\" cellspacing=\"0\" style=\"border-width:0px;width:100%;\"><tr>" +
                    "<td class=\"WorkSpaceHeaderTxt\" colspan=\"2\">"));
            // Header text uses ModuleFullName and ModuleDescription, both resolved in the current
            // LanguageID.
            this.Controls.Add(new LiteralControl(
                    ModuleFullName + " :: " + ModuleDescription + "</td>" +
                    "</tr><tr><td style=\"vertical-align:top;padding-top:15px;font-weight:bold;\">"
                    + CommonPhrases.GetText(base.LanguageID, CommonPhrases.CommonPhrasesText.MAILBOX) + ": "));
            this.Controls.Add(_lblMailboxName);

            this.Controls.Add(new LiteralControl("</td><td style=\"padding-top:15px;vertical-align:top;\"><div style=\"float:right;\">"));
            this.Controls.Add(_ctrlMailboxSearch);
            this.Controls.Add(new LiteralControl("</div></td></tr><tr><td colspan=\"2\" style=\"padding-top:25px;\">"));

            this.Controls.Add(_litMessage);
            this.Controls.Add(_tabCtrl);

            this.Controls.Add(new LiteralControl("</td></tr><tr>" +
                "<td colspan=\"2\" style=\"height:9px;background-image:url('/img/hdot.gif');background-repeat:repeat-x;\" colspan=\"2\"><img height=\"9\" src=\"/img/tdot.gif\" style=\"border-width:0px;\" alt=\"\"/></td></tr>" +
                "<tr><td colspan=\"2\">"));

            // Both placeholders are always added; SetTabSelection only switches their visibility.
            // _plcSeach has no children of its own.
            this.Controls.Add(_plcQuarantineList);
            this.Controls.Add(_plcSeach);
            this.Controls.Add(_dlgBrowseEmail);
            this.Controls.Add(new LiteralControl("</td></tr></table>"));
        }



        /// <summary>
        /// Resets the mailbox, the cached list and the paging first, so an empty or null result
        /// leaves the page showing no mailbox, starting from page one.
        /// </summary>
        private void _ctrlMailboxSearch_SearchComplete(object sender, PluginUserList results)
        {
            // set "null" to prevet problems if results is null or result == 0
            QuarantineUserID = Guid.Empty;
            QuarantinedEmailList = null;

            _dataGrid.CurrentPageIndex = 0;
            _pager.CurrentIndex = 1;
            DoDataBind = true;

            if (results != null)
            {
                if (results != null)
                {
                    PluginUserList pl = results;
                    if (pl.Count != 0)
                    {
                        // Only the first matching user is used; any further results are ignored.
                        IPluginUser pu = pl[0];
                        if (pu != null)
                        {
                            // The id is set before the list is assigned, so the setter caches the
                            // list under the new mailbox's key.
                            QuarantineUserID = pu.UniqueID;
                            this._lblMailboxName.Text = Functions.HtmlEncode(pu.Username);

                            // Refresh quarantine list
                            this.QuarantinedEmailList = PluginMethodInvocation(
                            QuarantinePolicyActionService._moduleGuid,
                            "GetQuarantinedEmailList_Legacy", true, new object[] { QuarantineUserID }) as QuarantinedEmailList;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Asks the server to send the quarantine notification, then drops the cached list. The
        /// read in OnPreRender therefore fetches a fresh copy.
        /// </summary>
        private void _btnSendQuarantineNotificationList_Click(object sender, EventArgs e)
        {
            // Send simple 
            PluginMethodInvocation(
                        QuarantinePolicyActionService._moduleGuid,
                        "SendQuarantineMessageToUser", false, new object[] { QuarantineUserID });

            // Refresh quarantine list
            this.QuarantinedEmailList = null;

        }

        /// <summary>
        /// Maps the dialog's "DELETE" and "UNLOCK" results to DeleteMails and UnlockMails for the
        /// mail the dialog was showing. Any other result, or null, only rebinds the grid.
        /// </summary>
        private void _dlgBrowseEmail_OnModalDialogClose(object sender, ModalDialogResultEventArgs e)
        {
            if (e.Result != null)
            {
                if (_dlgBrowseEmail.UniqueMailID != Guid.Empty)
                {
                    if (e.Result == "DELETE")
                    {
                        DeleteMails(new Guid[] { _dlgBrowseEmail.UniqueMailID });
                    }
                    else if (e.Result == "UNLOCK")
                    {
                        UnlockMails(new Guid[] { _dlgBrowseEmail.UniqueMailID });
                    }
                }
            }
            
            DoDataBind = true;
        }

        private void _tabCtrl_Click(object sender, TabCtrl.TabCtrlEventArgs e)
        {
            // Keeps the placeholders' visibility in step with the tab that was clicked.
            SetTabSelection(this._tabCtrl.SelectedIndex);
        }

        /// <summary>
        /// Also used at initialisation to force the list tab.
        /// </summary>
        private void SetTabSelection(int idx)
        {
            this._tabCtrl.SelectedIndex = idx;
            this._plcQuarantineList.Visible = (idx == TabIDQuarantineList);
            this._plcSeach.Visible = (idx == TabIDSearch);
        }

        private void _btnUnlockSelected_Click(object sender, EventArgs e)
        {
            // MailChecked holds the ids of the checked rows; an empty selection makes UnlockMails
            // do nothing.
            UnlockMails(_dataGrid.MailChecked.ToArray());
        }

        /// <summary>
        /// Empties the quarantine on the server, then clears the cached list locally instead of
        /// refetching it, and writes it back through the setter. It then returns to the first page.
        /// </summary>
        private void _btnEmptyQuarantine_Click(object sender, EventArgs e)
        {
            // Clear quarantine list
            PluginMethodInvocation(
                        QuarantinePolicyActionService._moduleGuid,
                        "EmptyQuarantine", false, new object[] { QuarantineUserID });


            // Clear quarantine list
            QuarantinedEmailList qi = QuarantinedEmailList;
            // If nothing was cached, the read above has already fetched the list from the server
            // after it was emptied.
            if (qi != null)
            {
                qi.Clear();
                QuarantinedEmailList = qi;
            }

            // Update cache
            _dataGrid.CurrentPageIndex = 0;
            _pager.CurrentIndex = 1;
            DoDataBind = true;
        }

        private void _btnDeleteSelected_Click(object sender, EventArgs e)
        {
            DeleteMails(_dataGrid.MailChecked.ToArray());
        }

        /// <summary>
        /// The row button's CommandArgument holds the mail id as a Guid string. GetMailContent
        /// returns HTML body, plain body and header at indexes 0, 1 and 2. The id is stored on the
        /// dialog so its close handler can act on that mail.
        /// </summary>
        private void _dataGrid_ViewMail(object sender, ImageClickEventArgs e)
        {
            ImageButton ib = sender as ImageButton;
            if (sender != null)
            {
                string emailIDHex = ib.CommandArgument;
                Guid emailID = new Guid(emailIDHex);
                if (emailID != Guid.Empty)
                {
                    string[] mailContentRaw = PluginMethodInvocation(
                        QuarantinePolicyActionService._moduleGuid,
                        "GetMailContent", true, new object[] { emailID }) as string[];
                    if (mailContentRaw != null)
                    {
                        _dlgBrowseEmail.HtmlBody = mailContentRaw[0];
                        _dlgBrowseEmail.PlainBody = mailContentRaw[1];
                        _dlgBrowseEmail.Header = mailContentRaw[2];

                        _dlgBrowseEmail.UsergroupID = this.UsergroupID;
                        _dlgBrowseEmail.LanguageID = this.LanguageID;
                        _dlgBrowseEmail.UniqueMailID = emailID;
                        _dlgBrowseEmail.SecurityType = this.SecurityType;
                        _dlgBrowseEmail.Visible = _dlgBrowseEmail.InitializeDialog = true;
                    }
                    else
                    {
                        // A null reply from GetMailContent ends the request with an exception
                        // instead of opening an empty dialog.
                        throw new Exception("Could not retrieve mail content");
                    }
                }
            }
            DoDataBind = true;
        }

        /// <summary>
        /// Row-level delete: parses the row's Guid and passes it to DeleteMails as a one-element
        /// array.
        /// </summary>
        private void _dataGrid_DeleteMail(object sender, ImageClickEventArgs e)
        {
            ImageButton ib = sender as ImageButton;
            if (sender != null)
            {
                string emailIDHex = ib.CommandArgument;
                Guid emailID = new Guid(emailIDHex);
                if (emailID != Guid.Empty)
                {
                    DeleteMails(new Guid[] { emailID });
                }
            }
        }

        /// <summary>
        /// Row-level unlock: parses the row's Guid and passes it to UnlockMails as a one-element
        /// array.
        /// </summary>
        private void _dataGrid_UnblockMail(object sender, ImageClickEventArgs e)
        {
            ImageButton ib = sender as ImageButton;
            if (sender != null)
            {
                string emailIDHex = ib.CommandArgument;
                Guid emailID = new Guid(emailIDHex);
                if (emailID != Guid.Empty)
                {
                    UnlockMails(new Guid[] { emailID });
                }
            }
        }

        /// <summary>
        /// Unlocks on the server, then removes the ids from the cached list only (informServer
        /// false), so UnlockMails is the only server call. An empty array does nothing.
        /// </summary>
        private void UnlockMails(Guid[] mailIDs)
        {
            if (mailIDs.Length != 0)
            {
                // REMOVE LOCK
                PluginMethodInvocation(
                    QuarantinePolicyActionService._moduleGuid,
                    "UnlockMails", false, new object[] { mailIDs });

                DeleteMailsInternal(mailIDs, false);
            }
        }

        /// <summary>
        /// An empty array does nothing; otherwise the mails are deleted on the server and in the
        /// cached list.
        /// </summary>
        private void DeleteMails(Guid[] mailIDs)
        {
            if (mailIDs.Length != 0)
            {
                // Delete items from this shell
                DeleteMailsInternal(mailIDs, true);
            }
        }

        /// <summary>
        /// When informServer is true it first calls DeleteMails on the server. It then removes each
        /// id from the cached list and writes the list back, which refreshes the cache and flags a
        /// bind.
        /// </summary>
        private void DeleteMailsInternal(Guid[] mailIDs, bool informServer)
        {
            if (informServer)
            {
                // Delete it physically from the Server and hence delete the item from the Shell as well
                PluginMethodInvocation(
                    QuarantinePolicyActionService._moduleGuid,
                    "DeleteMails", false, new object[] { mailIDs });
            }

            QuarantinedEmailList qi = QuarantinedEmailList;
            if (qi != null)
            {
                foreach (Guid g in mailIDs)
                {
                    qi.DeleteMail(g);
                }
                // The setter already moves back from an emptied last page; the same check below
                // then finds the index already changed and leaves it as it is.
                this.QuarantinedEmailList = qi;

                // if remove column from last page then update levels + CurrentPageIndex
                if (!InitializePluginControl &&
                    (qi.Count / _dataGrid.PageSize == _dataGrid.CurrentPageIndex)
                    && (qi.Count % _dataGrid.PageSize == 0))
                {
                    _dataGrid.CurrentPageIndex = Math.Max((qi.Count / _dataGrid.PageSize) - 1, 0);
                    _pager.CurrentIndex = _dataGrid.CurrentPageIndex + 1;

                }
                DoDataBind = true;
            }
        }

        /// <summary>
        /// The pager's CommandArgument is a 1-based page number, while the grid index is 0-based.
        /// Example: page 3 gives CurrentPageIndex 2 and pager index 3.
        /// </summary>
        private void _pager_Command(object sender, CommandEventArgs e)
        {
            int pageNumber = Convert.ToInt32(e.CommandArgument);
            _dataGrid.CurrentPageIndex = pageNumber - 1;
            _pager.CurrentIndex = pageNumber;
            DoDataBind = true;
        }

        private void BindData()
        {
            BindQuarantinedEmailListData();
        }

        /// <summary>
        /// The first time the page size differs from PAGESIZE, this turns on paging with 10 page
        /// buttons and 20 rows per page and returns to page 0. It then binds the list, which the
        /// getter may fetch on a cache miss, and copies the grid's page count to the pager.
        /// </summary>
        private void BindQuarantinedEmailListData()
        {
            if (_dataGrid.PageSize != PAGESIZE)
            {
                // override default number of items per page with user setting
                _dataGrid.AllowPaging = true;
                _dataGrid.PagerStyle.PageButtonCount = 10;
                _dataGrid.PageSize = PAGESIZE;

                _dataGrid.CurrentPageIndex = 0;
            }

            _dataGrid.DataSource = QuarantinedEmailList;
            _dataGrid.DataBind();
            _pager.PageCount = _dataGrid.PageCount;
        }

        /// <summary>
        /// Runs after all postback events, so every change made in one request leads to a single
        /// bind here.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            //HERE DATA-TYPE dependant databinding is done if nece.

            if (DoDataBind)
            {
                BindData();
            }
        }
    }
}
