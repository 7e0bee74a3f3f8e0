/*
 * Shows the mails that a move-to-folder policy action has held for one user and lets the viewer
 * open, unblock, delete or empty them. On first load the user and policy come from the query
 * string and are kept in view state as GUID byte arrays. The mail list is fetched through
 * PolicyActionMethodInvocation on the inbound action's module and cached in Page.Cache for five
 * sliding minutes under a per-user key. Each event handler first calls the remote action, then
 * trims or clears the cached list and sets DoDataBind, so OnPreRender rebinds the grid and pager
 * once, after every event of the request has run. CreateChildControls must have built the controls
 * before anything reads the grid or pager.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using DataPager = PellaLor.Common.Web.Controls.Data.DataPager;
using System.Web.Caching;

using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.Web.Controls.Data;
using PellaLor.Common.Plugin.v1.Client.Web.Controls;

using PellaLor.Exchange.Platform.Exchange.Server.Operations;
using PellaLor.Exchange.Policy.PolicyAction.MoveToFolder.Web.Controls.Data;
// the action of the module GUID that the page control calls, rather than the older copy that shares it
using MoveToFolderPolicyAction = PellaLor.Exchange.Policy.PolicyAction.MoveToFolder.Inbound.MoveToFolderPolicyAction;

namespace PellaLor.Exchange.Policy.PolicyAction.MoveToFolder.Web
{
    public sealed class MoveToFolderPluginPageControl : PluginPageControl
    {
        #region Members

        /// <summary>
        /// Rows per grid page. BindMoveToFolderEmailListData applies it only when the grid's page
        /// size differs, and that also resets the grid to the first page.
        /// </summary>
        private const int PAGESIZE = 20;
        /// <summary>
        /// Returned by ModuleGUID to identify this page control. The remote calls address a
        /// different GUID, MoveToFolderPolicyAction.MODULEGUID.
        /// </summary>
        internal static readonly Guid PLUGINPAGECONTROL_MODULEGUID = new Guid("{0F1245E7-6BAD-44C4-94F5-A650B18698F9}");

        /// <summary>
        /// Index of the only tab added in CreateChildControls; SetTabSelection shows the mail panel
        /// only when this index is selected.
        /// </summary>
        private const int TabIDMailItemPrimitives = 0;

        private MoveToFolderMailItemPrimitiveDataGrid _dataGrid;
        private DataPager _pager;
        private ExImageButton _btnEmptyMoveToFolder;
        private ExImageButton _btnUnblockSelected;
        private ExImageButton _btnDeleteSelected;
        private TabCtrl _tabCtrl;
        /// <summary>
        /// Plain container for the grid, pager and the three buttons, so SetTabSelection can show
        /// or hide them together.
        /// </summary>
        private Control _plcMailItemPrimitives;

        private Controls.ModalDialog.ModalDialogBrowseEmail _dlgBrowseEmail;

        private Literal _lblMailboxName;
        private LiteralControl _litMessage;

        /// <summary>
        /// Not kept in view state, so it starts false on every request; any step that changes the
        /// list or the page sets it, and OnPreRender reads it to bind at most once.
        /// </summary>
        private bool _doDataBind;

        #endregion

        
        public MoveToFolderPluginPageControl()
        { 
        }

        #region __Events

        #endregion

        #region Properties

        private bool DoDataBind
        {
            get { return _doDataBind; }
            set { _doDataBind = value; }
        }

        public override bool RequiresAuthentication
        {
            get
            {
                // Authentication is required only when there is no current user and administration
                // is not allowed, so an administrator without a user ID still passes.
                bool requiresAuthentication = (CurrentUserID == Guid.Empty);
                if (requiresAuthentication && AdministrationAllowed)
                {
                    requiresAuthentication = false;
                }
                return requiresAuthentication;
            }
        }

        public override string ModuleDescription
        {
            get
            {
                return MoveToFolderPolicyActionTextResource.GetText(LanguageID, MoveToFolderPolicyActionTextResource.TextIDBlockedContentAdministration);
            }
        }

        public override string ModuleFullName
        {
            get
            {
                return MoveToFolderPolicyActionTextResource.GetText(LanguageID, MoveToFolderPolicyActionTextResource.TextIDModuleFullName);
            }
        }

        public override Guid ModuleGUID
        {
            get
            {
                return PLUGINPAGECONTROL_MODULEGUID;
            }
        }

        /// <summary>
        /// Held as the 16 bytes from ToByteArray and rebuilt with new Guid; when nothing is stored
        /// it yields Guid.Empty, which stops InitializePluginPageControl from loading any mail.
        /// </summary>
        private Guid PolicyGUID
        {
            get
            {
                object viewStateObject = ViewState["PolicyGUID"];

                byte[] guidBytes = viewStateObject as byte[];
                if (guidBytes == null)
                {
                    return Guid.Empty;
                }
                else
                {
                    return new Guid(guidBytes);
                }
            }
            set
            {
                ViewState["PolicyGUID"] = value.ToByteArray();
            }
        }

        /// <summary>
        /// Falls back to CurrentUserID when nothing is stored, so a request without "u" shows the
        /// viewer's own mails. Guid.Empty is stored when a non-administrator asks for another user,
        /// and that turns off the cache and the list.
        /// </summary>
        private Guid MoveToFolderUserID
        {
            get
            {
                object viewStateObject = ViewState["MoveToFolderUserID"];

                byte[] guidBytes = viewStateObject as byte[];
                if (guidBytes == null)
                {
                    return CurrentUserID;
                }
                else
                {
                    return new Guid(guidBytes);
                }
            }
            set
            {
                ViewState["MoveToFolderUserID"] = value.ToByteArray();
            }
        }

        /// <summary>
        /// Never returns null: an empty user ID or a failed fetch gives an empty list. The list
        /// returned is the cached object itself, so changing it changes the cache until the setter
        /// stores it again.
        /// </summary>
        private MailItemPrimitiveList MailItemPrimitives
        {
            get
            {
                MailItemPrimitiveList mailItemPrimitives = null;
                Guid moveToFolderUserID = MoveToFolderUserID;
                if (moveToFolderUserID != Guid.Empty)
                {
                    mailItemPrimitives = Page.Cache[CacheKey] as MailItemPrimitiveList;
                    // A miss happens on a request after the five-minute sliding expiry or after a
                    // removal; the list is then fetched again from the action.
                    if (mailItemPrimitives == null)
                    {
                        mailItemPrimitives = PolicyActionMethodInvocation(
                            PolicyGUID,
                            MoveToFolderPolicyAction.MODULEGUID,
                            "GetMoveToFolderMailList", new object[] { moveToFolderUserID }) as MailItemPrimitiveList;
                        // Storing through the setter also sets DoDataBind to true; the next line
                        // turns it back to false when the fetch returned null, so nothing is bound
                        // then.
                        MailItemPrimitives = mailItemPrimitives;
                        DoDataBind = (mailItemPrimitives != null);
                    }
                }
                return mailItemPrimitives ?? new MailItemPrimitiveList(0);
            }
            // Always removes the old entry first, so null simply clears the cache; DoDataBind is
            // set even in that case.
            set
            {
                Guid moveToFolderUserID = MoveToFolderUserID;
                if (moveToFolderUserID != Guid.Empty)
                {
                    Page.Cache.Remove(CacheKey);
                    if (value != null)
                    {
                        Page.Cache.Add(CacheKey, value,
                            null,
                            Cache.NoAbsoluteExpiration,
                            new TimeSpan(0, 5, 0),
                            CacheItemPriority.Normal,
                            null);
                        // The grid and pager must exist before their page indices are read below.
                        EnsureChildControls();
                        // On postbacks, if the list now ends exactly where the current page
                        // starts, step back one page. Example: page size 20, index 2 (the third
                        // page) and 40 items: 40/20 == 2 and 40%20 == 0, so the index becomes 1
                        // and the 1-based pager shows 2. With 0 items on index 0, Math.Max keeps
                        // it at 0.
                        if (!InitializePluginControl)
                        {
                            if (value.Count / _dataGrid.PageSize == _dataGrid.CurrentPageIndex
                                && value.Count % _dataGrid.PageSize == 0)
                            {
                                _dataGrid.CurrentPageIndex = Math.Max((value.Count / _dataGrid.PageSize) - 1, 0);
                                _pager.CurrentIndex = _dataGrid.CurrentPageIndex + 1;
                            }
                        }
                    }
                    DoDataBind = true;
                }
            }
        }

        private string CacheKey
        {
            get
            {
                // The key depends only on the user ID, not on PolicyGUID.
                return MoveToFolderUserID.ToString() + "MoveToFolderPrimitives";
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Left empty; this page does nothing when the administration status is reported.
        /// </summary>
        protected override void SetControlAdministrationStatusCallback(bool administrationAllowed)
        {
        }

        /// <summary>
        /// Reads "u" (user) and "p" (policy) from the query string; new Guid throws FormatException
        /// on a value that is not a GUID. A non-administrator asking for another user's ID gets
        /// Guid.Empty stored.
        /// </summary>
        protected override void InitializePluginPageControl()
        {
            string uid = Page.Request.QueryString["u"];
            string pid = Page.Request.QueryString["p"];
            if (!string.IsNullOrEmpty(uid))
            {
                Guid requestedUserID = new Guid(uid);
                MoveToFolderUserID = (AdministrationAllowed || CurrentUserID == requestedUserID) ? requestedUserID : Guid.Empty;
            }

            if (!string.IsNullOrEmpty(pid))
            {
                PolicyGUID = new Guid(pid);
            }

            // Both IDs are needed. The list is fetched directly here rather than through the
            // getter, and storing it replaces any cached entry left from an earlier visit.
            if (MoveToFolderUserID != Guid.Empty && PolicyGUID != Guid.Empty)
            {
                if (AdministrationAllowed || CurrentUserID == MoveToFolderUserID)
                {
                    MailItemPrimitives = PolicyActionMethodInvocation(
                        PolicyGUID,
                        MoveToFolderPolicyAction.MODULEGUID,
                        "GetMoveToFolderMailList", new object[] { MoveToFolderUserID }) as MailItemPrimitiveList;

                    // The name is looked up in the global user group and HTML-encoded before it
                    // goes into the literal.
                    string userName = ServerInteraction.GetUserName(MoveToFolderUserID, Common.Plugin.v1.UserDirectory.PluginUsergroupConstants.GLOBAL_USERGROUPID);
                    if (!string.IsNullOrEmpty(userName))
                    {
                        _lblMailboxName.Text = Common.Functions.HtmlEncode(userName);
                    }
                }
            }
            // The dialog stays hidden on first load; only _dataGrid_ViewMail makes it visible.
            _dlgBrowseEmail.Visible = _dlgBrowseEmail.InitializeDialog = false;
            SetTabSelection(TabIDMailItemPrimitives);
        }

        /// <summary>
        /// Controls keep the same IDs on every request so that view state and postback events reach
        /// them. The layout is built from raw HTML fragments around the controls, so the order of
        /// the Add calls must keep the table tags balanced.
        /// </summary>
        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            _litMessage = new LiteralControl();
            _litMessage.ID = "_litMessage";

            _lblMailboxName = new Literal();
            _lblMailboxName.ID = "_lblMailboxName";

            _tabCtrl = new TabCtrl();
            _tabCtrl.ID = "_tabCtrl";

            _tabCtrl.AddTab(MoveToFolderPolicyActionTextResource.GetText(LanguageID, MoveToFolderPolicyActionTextResource.TextIDBlockedContent));
            _tabCtrl.Click += new TabCtrl.TabCtrlEventHandler(_tabCtrl_Click);

            _dataGrid = new MoveToFolderMailItemPrimitiveDataGrid();
            _dataGrid.ID = "_dataGrid";
            _dataGrid.LanguageID = LanguageID;
            _dataGrid.UnblockMail += new ImageClickEventHandler(_dataGrid_UnblockMail);
            _dataGrid.DeleteMail += new ImageClickEventHandler(_dataGrid_DeleteMail);
            _dataGrid.ViewMail += new ImageClickEventHandler(_dataGrid_ViewMail);

            _pager = new DataPager();
            _pager.ID = "_pager";
            _pager.PageInfoText = CommonPhrases.GetText(LanguageID, 59);
            _pager.Command += new CommandEventHandler(_pager_Command);

            _btnDeleteSelected = new ExImageButton();
            _btnDeleteSelected.ID = "_btnDeleteSelected";
            _btnDeleteSelected.Text = MoveToFolderPolicyActionTextResource.GetText(LanguageID, MoveToFolderPolicyActionTextResource.TextIDDeleteSelectedEmails);
            _btnDeleteSelected.Click += new EventHandler(_btnDeleteSelected_Click);

            _btnEmptyMoveToFolder = new ExImageButton();
            _btnEmptyMoveToFolder.ID = "_btnEmptyQuarantine";
            _btnEmptyMoveToFolder.Text = MoveToFolderPolicyActionTextResource.GetText(LanguageID, MoveToFolderPolicyActionTextResource.TextIDEmptyFolder);
            _btnEmptyMoveToFolder.Click += new EventHandler(_btnEmptyMoveToFolder_Click);

            _btnUnblockSelected = new ExImageButton();
            _btnUnblockSelected.ID = "_btnUnblockSelected";
            _btnUnblockSelected.Text = MoveToFolderPolicyActionTextResource.GetText(LanguageID, MoveToFolderPolicyActionTextResource.TextIDUnblockSelectedEmails);
            _btnUnblockSelected.Click += new EventHandler(_btnUnblockSelected_Click);

            _dlgBrowseEmail = new Controls.ModalDialog.ModalDialogBrowseEmail();
            _dlgBrowseEmail.ID = "_dlgBrowseEmail";
            _dlgBrowseEmail.OnModalDialogClose += new ModalDialogResultEventHandler(_dlgBrowseEmail_OnModalDialogClose);

            _plcMailItemPrimitives = new Control();
            _plcMailItemPrimitives.ID = "_plcMailItemPrimitives";
            // Panel layout: the grid and pager share the first row, and the three buttons sit side
            // by side in the second.
            _plcMailItemPrimitives.Controls.Add(new LiteralControl("<table cellpadding=\"0\" cellspacing=\"0\" style=\"border-width:0px;width:100%;\">" +
                "<tr><td colspan=\"2\">"));
            _plcMailItemPrimitives.Controls.Add(_dataGrid);
            _plcMailItemPrimitives.Controls.Add(new LiteralControl("<br/><br/>"));
            _plcMailItemPrimitives.Controls.Add(_pager);
            _plcMailItemPrimitives.Controls.Add(new LiteralControl("<br/><br/></td></tr><tr><td>"));
            _plcMailItemPrimitives.Controls.Add(_btnUnblockSelected);
            _plcMailItemPrimitives.Controls.Add(new LiteralControl("&nbsp;"));
            _plcMailItemPrimitives.Controls.Add(_btnDeleteSelected);
            _plcMailItemPrimitives.Controls.Add(new LiteralControl("&nbsp;"));
            _plcMailItemPrimitives.Controls.Add(_btnEmptyMoveToFolder);
            _plcMailItemPrimitives.Controls.Add(new LiteralControl("</td></tr></table>"));

            Controls.Add(new LiteralControl("<table cellpadding=\"0\" cellspacing=\"0\" style=\"border-width:0px;width:100%;\"><tr><td class=\"WorkSpaceHeaderTxt\">"));
            // Header line with the module's full name and description, then a bold common phrase
            // followed by the mailbox name literal.
            Controls.Add(new LiteralControl(this.ModuleFullName + " :: " + this.ModuleDescription + "</td></tr><tr><td>"
                + "<br/><span style=\"font-weight:bold;\">" + CommonPhrases.GetText(LanguageID, 69) + ": "));
            Controls.Add(_lblMailboxName);
            Controls.Add(new LiteralControl("</span><br/><br/><br/>"));
            Controls.Add(_litMessage);
            Controls.Add(_tabCtrl);
            Controls.Add(new LiteralControl("</td></tr><tr><td style=\"height:9px;background-image:url('/images/hdot.gif');background-repeat:repeat-x;\" colspan=\"2\"><img height=\"9\" src=\"/images/tdot.gif\" style=\"border-width:0px;\" alt=\"\"/></td></tr><tr><td>"));            
            Controls.Add(_plcMailItemPrimitives);
            Controls.Add(_dlgBrowseEmail);
            Controls.Add(new LiteralControl("</td></tr></table>"));
        }

        /// <summary>
        /// The dialog reports "DELETE" or "UNLOCK" as its result and keeps the identifier of the
        /// mail it showed; any other result, or no identifier, only rebinds.
        /// </summary>
        private void _dlgBrowseEmail_OnModalDialogClose(object sender, ModalDialogResultEventArgs e)
        {
            if (e.Result != null && !string.IsNullOrEmpty(_dlgBrowseEmail.UniqueMailIdentifier))
            {
                if (e.Result == "DELETE")
                {
                    DeleteMails(new string[] { _dlgBrowseEmail.UniqueMailIdentifier });
                }
                else if (e.Result == "UNLOCK")
                {
                    UnblockMails(new string[] { _dlgBrowseEmail.UniqueMailIdentifier });
                }
            }
            DoDataBind = true;
        }

        private void _btnUnblockSelected_Click(object sender, EventArgs e)
        {
            // MailChecked gives the identifiers of the ticked rows; an empty selection is ignored
            // by UnblockMails.
            UnblockMails(_dataGrid.MailChecked.ToArray());
        }

        /// <summary>
        /// Clears the folder remotely, then clears the cached list in place and stores it back, so
        /// the cache holds an empty list rather than nothing. It then forces the first page.
        /// </summary>
        private void _btnEmptyMoveToFolder_Click(object sender, EventArgs e)
        {
            PolicyActionMethodInvocation(PolicyGUID, MoveToFolderPolicyAction.MODULEGUID, "EmptyMoveToFolder", new object[] { MoveToFolderUserID });
            MailItemPrimitiveList mailList = MailItemPrimitives;
            mailList.Clear();
            MailItemPrimitives = mailList;
            _dataGrid.CurrentPageIndex = 0;
            _pager.CurrentIndex = 1;
            DoDataBind = true;
        }

        private void _btnDeleteSelected_Click(object sender, EventArgs e)
        {
            DeleteMails(_dataGrid.MailChecked.ToArray());
        }

        /// <summary>
        /// Pager arguments are 1-based page numbers and grid indices are 0-based, so page 3 sets
        /// CurrentPageIndex to 2.
        /// </summary>
        private void _pager_Command(object sender, CommandEventArgs e)
        {
            int newPageIndex = Convert.ToInt32(e.CommandArgument);
            _dataGrid.CurrentPageIndex = newPageIndex - 1;
            _pager.CurrentIndex = newPageIndex;
            DoDataBind = true;
        }

        /// <summary>
        /// Fetches the mail named by the button's CommandArgument and fills the dialog with its
        /// bodies and header. The dialog keeps the identifier for the close handler, and an
        /// exception is thrown when no content comes back.
        /// </summary>
        private void _dataGrid_ViewMail(object sender, ImageClickEventArgs e)
        {
            ImageButton btn = sender as ImageButton;
            if (sender != null)
            {
                string identifier = btn.CommandArgument;
                if (!string.IsNullOrEmpty(identifier))
                {
                    MailItemPrimitiveContent mailPrimitives = PolicyActionMethodInvocation(
                        PolicyGUID,
                        MoveToFolderPolicyAction.MODULEGUID,
                        "GetMailContent", 
                        new object[] { identifier, MoveToFolderUserID }) as MailItemPrimitiveContent;
                    if (mailPrimitives != null)
                    {
                        _dlgBrowseEmail.HtmlBody = mailPrimitives.HtmlBody;
                        _dlgBrowseEmail.PlainBody = mailPrimitives.PlainBody;
                        _dlgBrowseEmail.Header = mailPrimitives.Header;
                        _dlgBrowseEmail.UsergroupID = UsergroupID;
                        _dlgBrowseEmail.LanguageID = LanguageID;                        
                        _dlgBrowseEmail.UniqueMailIdentifier = identifier;
                        _dlgBrowseEmail.SecurityType = SecurityType;
                        _dlgBrowseEmail.Visible = _dlgBrowseEmail.InitializeDialog = true;
                    }
                    else
                    {
                        throw new Exception("Could not retrieve mail content");
                    }
                }
            }
            DoDataBind = true;
        }

        private void _dataGrid_DeleteMail(object sender, ImageClickEventArgs e)
        {
            // Row buttons carry the mail identifier in CommandArgument.
            ImageButton btn = sender as ImageButton;
            if (sender != null)
            {
                string identifier = btn.CommandArgument;
                if (!string.IsNullOrEmpty(identifier))
                {
                    DeleteMails(new string[] { identifier });
                }
            }
        }

        private void _dataGrid_UnblockMail(object sender, ImageClickEventArgs e)
        {
            // Row buttons carry the mail identifier in CommandArgument.
            ImageButton btn = sender as ImageButton;
            if (sender != null)
            {
                string identifier = btn.CommandArgument;
                if (!string.IsNullOrEmpty(identifier))
                {
                    UnblockMails(new string[] { identifier });
                }
            }
        }

        private void _tabCtrl_Click(object sender, TabCtrl.TabCtrlEventArgs e)
        {
            SetTabSelection(_tabCtrl.SelectedIndex);
        }

        /// <summary>
        /// Only TabIDMailItemPrimitives shows the mail panel; any other index hides it.
        /// </summary>
        private void SetTabSelection(int idx)
        {
            _tabCtrl.SelectedIndex = idx;
            _plcMailItemPrimitives.Visible = (idx == TabIDMailItemPrimitives);
        }

        /// <summary>
        /// Asks the action to release the mails, then removes them only from the cached list.
        /// informServer is false, so DeleteEmails is not called for them.
        /// </summary>
        private void UnblockMails(string[] mailIdentifiers)
        {
            if (mailIdentifiers.Length > 0)
            {
                PolicyActionMethodInvocation(
                    PolicyGUID,
                    MoveToFolderPolicyAction.MODULEGUID,
                    "UnlockEmails", new object[] { mailIdentifiers, MoveToFolderUserID });
                DeleteMailsInternal(mailIdentifiers, false);
            }
        }

        private void DeleteMails(string[] mailIdentifiers)
        {
            if (mailIdentifiers.Length > 0)
            {
                DeleteMailsInternal(mailIdentifiers, true);
            }
        }

        /// <summary>
        /// Copies the cached list without the given identifiers, comparing each item with every
        /// identifier. When the cached list is already empty, nothing is stored and DoDataBind is
        /// not set here.
        /// </summary>
        private void DeleteMailsInternal(string[] mailIdenfiers, bool informServer)
        {
            if (informServer)
            {
                PolicyActionMethodInvocation(
                    PolicyGUID,
                    MoveToFolderPolicyAction.MODULEGUID,
                    "DeleteEmails", new object[] { mailIdenfiers, MoveToFolderUserID });
            }

            MailItemPrimitiveList mailList = MailItemPrimitives;
            if (mailList.Count > 0)
            {
                // The new list is pre-sized to the current count, the most it can hold.
                MailItemPrimitiveList newMailList = new MailItemPrimitiveList(mailList.Count);
                bool newItem;
                foreach (MailItemPrimitive qmip in mailList)
                {
                    newItem = true;
                    foreach (string ident in mailIdenfiers)
                    {
                        if (qmip.Identifier == ident)
                        {
                            newItem = false;
                            break;
                        }
                    }
                    if (newItem)
                    {
                        newMailList.Add(qmip);
                    }
                }
                MailItemPrimitives = newMailList;

                
                // Same rule as the setter: when the remaining items end exactly at the current
                // page's start, step back one page, never below index 0.
                if (!InitializePluginControl)
                {
                    if (newMailList.Count / _dataGrid.PageSize == _dataGrid.CurrentPageIndex
                        && newMailList.Count % _dataGrid.PageSize == 0)
                    {
                        _dataGrid.CurrentPageIndex = Math.Max((newMailList.Count / _dataGrid.PageSize) - 1, 0);
                        _pager.CurrentIndex = _dataGrid.CurrentPageIndex + 1;
                    }
                }
                DoDataBind = true;
            }
        }

        private void BindData()
        {
            BindMoveToFolderEmailListData();
        }

        /// <summary>
        /// When the grid's page size is not yet PAGESIZE, paging is set up with ten page buttons
        /// and the grid is sent to the first page. The pager's page count is copied from the grid
        /// after binding.
        /// </summary>
        private void BindMoveToFolderEmailListData()
        {
            if (_dataGrid.PageSize != PAGESIZE)
            {
                _dataGrid.AllowPaging = true;
                _dataGrid.PagerStyle.PageButtonCount = 10;
                _dataGrid.PageSize = PAGESIZE;
                _dataGrid.CurrentPageIndex = 0;
            }
            _dataGrid.DataSource = MailItemPrimitives;
            _dataGrid.DataBind();
            _pager.PageCount = _dataGrid.PageCount;
        }

        /// <summary>
        /// Binding in PreRender comes after all postback events, so one bind shows every change
        /// made during the request.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            if (DoDataBind)
            {
                BindData();
            }
        }

        #endregion
    }
}
