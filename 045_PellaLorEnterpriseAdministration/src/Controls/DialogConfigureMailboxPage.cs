/*
 * Builds a dialog page that shows one mailbox user's details and lets an administrator change spam
 * and virus filtering and the primary mail protocol, or start a mailbox rescan. OnInit calls
 * InitializeComponent. That method gets the user row from view state, or from a cached user list
 * through GetUserdetails, and then builds a tab control, two placeholders and the form controls.
 * Only placeholder 0 gets content. OnPreRender shows the placeholder for the selected tab. Saving
 * reads the posted form fields, writes them into the row, sends a one-row list to
 * DataInterface.SetUserList and closes the dialog.
 */
namespace PellaLor.Enterprise.Administration.Controls
{
    using System;
    using System.Data;
    using System.Web;
    using System.Web.Caching;
    using System.Web.SessionState;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using System.Web.Security;

    using PellaLor.Enterprise.Web;
    using PellaLor.Enterprise.Web.Controls;
    using PellaLor.Enterprise.Web.Text;
    using PellaLor.Enterprise.Data;

    /// <summary>
    /// Summary description for DialogConfigureMailboxPage.
    /// </summary>
    public class DialogConfigureMailboxPage : DialogSecurePage, INamingContainer
    {
        #region Page properties

        /// <summary>
        /// Reads view state first, then the secure query string's "userID". A query-string value is
        /// copied into view state so later postbacks keep it. Returns an empty string when neither
        /// source has a value.
        /// </summary>
        private string UserID
        {
            get
            {
                object val = this.ViewState["UserID"];
                if( val != null )
                {
                    return Convert.ToString(val);
                }
                object tmpVal = SecureQueryString["userID"];
                val = tmpVal;
                if (tmpVal != null)
                {
                    UserID = Convert.ToString(val);
                    return Convert.ToString(val);
                }

                return "";
            }
            set
            {
                ViewState["UserID"] = value;
            }
        }
        /// <summary>
        /// Holds the user row in view state between postbacks. It stays null until GetUserdetails
        /// finds a row, and a successful save sets it back to null.
        /// </summary>
        private PellaLor.Enterprise.Data.UserList.UserRow UserData
        {
            get
            {
                return (PellaLor.Enterprise.Data.UserList.UserRow)ViewState["UserData"];
            }
            set
            {
                ViewState["UserData"] = value;
            }
        }

        #endregion

        private const string TEXT_SECTION = "DialogConfigureMailboxPage";

        //
        // Protected methods
        //
        protected override void GetLanguageText()
        {
            base.GetLanguageText(TEXT, TEXT_SECTION);
        }

        protected override void SetPageAdministrationState(bool adminAllowed)
        {
            // The buttons exist only when InitializeComponent found a user row. Without this
            // check, a page with no row would throw here. Both buttons are created together, so
            // checking one covers both.
            if( _btnSaveConfiguration != null )
            {
                _btnSaveConfiguration.Enabled = adminAllowed;
                _btnStartRescan.Enabled = adminAllowed;
            }
        }

        /// <summary>
        /// Default texts, indexed by the numbers passed to TextResourceBase.GetText next to each
        /// use. Keep the indices aligned when adding or reordering entries.
        /// </summary>
        private static readonly string[] TEXT = new string[] {
            "User details",											// 0
            "Statistics",											// 1
            "Configure mailbox : |username|",						// 2
            "<b>Username:</b>",										// 3
            "<b>Fullname:</b>",                                     // 4
            "<b>Primary email-address:</b>",                        // 5
            "<b>Secondary email-addresses:</b>",                    // 6
            "<b>User type:</b>",                                    // 7
            "<b>SPAM filtering:</b>",                               // 8
            "<b>VIRUS filtering:</b>",                              // 9
            "<b>Primary mail protocol:</b>",                        //10 
            "Save settings", // 11
            "Exchange", // 12
            "POP3", // 13
            "Close", // 14
            "<b>Toolbar</b>", // 15
            "IMAP", // 16
            "Mobile device", // 17
            "Rescan mailbox", // 18
            "<b>Rescan:<b/>", // 19
        };

        TabCtrl _tabCtrl = null;
        /// <summary>
        /// One placeholder per tab, indexed by the tab control's SelectedIndex.
        /// </summary>
        PlaceHolder[] _plcHolder = null;
        ExImageButton _btnSaveConfiguration = null;
        ExImageButton _btnCloseConfiguration = null;
        /// <summary>
        /// Row used in this request. It stays null when no user was found, and in that case none of
        /// the controls below are created.
        /// </summary>
        PellaLor.Enterprise.Data.UserList.UserRow _userData = null;

        HtmlInputCheckBox _chkSPAMfilter = null;
        HtmlInputCheckBox _chkVIRUSfilter = null;
        HtmlInputCheckBox _chkToolbar = null;
        HtmlSelect _selectMailboxType = null;
        ExImageButton _btnStartRescan = null;
		
        #region InitializeComponent
        /// <summary>
        /// The controls are built in OnInit so they exist before view state is loaded and postback
        /// events such as button clicks are raised.
        /// </summary>
        override protected void OnInit(EventArgs e)
        {
            base.OnInit( e );

            InitializeComponent();
        }
 		
        /// <summary>
        /// Returns after base initialisation alone when no user row is found. Otherwise it sets the
        /// title, creates the controls and fills them from the row. The virus checkbox is disabled
        /// when the virus filter is not installed. The protocol select and its table row exist only
        /// for adUser rows. The type image name joins "user"/"folder" with "disabled", "grey" or
        /// nothing; for example, a disabled adUser gets images/userdisabled.gif. The tab is added
        /// only on the first request.
        /// </summary>
        protected override void InitializeComponent()
        {
	        ShouldPostback = false;

            _userData = UserData;
            if (_userData == null)
            {
                _userData = GetUserdetails(UserID);
            }

            if(_userData == null)
            {
                base.InitializeComponent();
                return;
            }

            Header = "";
            Title = String.Format(TextResourceBase.GetText(LanguageID, TEXT_SECTION, 2, TEXT[2]), _userData.Username);

	        base.InitializeComponent();
			
            _tabCtrl = new TabCtrl();
            _tabCtrl.ID = "_tabCtrl";
            _tabCtrl.Click += new EventHandler(_tabCtrl_Click);
            _btnSaveConfiguration = new ExImageButton();
            _btnSaveConfiguration.ID = "_btnSaveConfiguration";
            _btnSaveConfiguration.Text = TextResourceBase.GetText(LanguageID, TEXT_SECTION, 11, TEXT[11]);
            _btnSaveConfiguration.Click +=new EventHandler(_btnSaveConfiguration_Click);
            _btnCloseConfiguration = new ExImageButton();
            _btnCloseConfiguration.ID = "_btnCloseConfiguration";
            _btnCloseConfiguration.Text = TextResourceBase.GetText(LanguageID, TEXT_SECTION, 14, TEXT[14]);
            _btnCloseConfiguration.Click +=new EventHandler(_btnCloseConfiguration_Click);
            _chkSPAMfilter = new HtmlInputCheckBox();
            _chkSPAMfilter.ID = "_chkSPAMfilter";
            _chkSPAMfilter.Name = "_chkSPAMfilter";
            _chkVIRUSfilter = new HtmlInputCheckBox();
            _chkVIRUSfilter.ID = "_chkVIRUSfilter";
            _chkVIRUSfilter.Name = "_chkVIRUSfilter";
            _chkVIRUSfilter.Disabled = !DataInterface.VIRUSfighterInstalled();
            _chkToolbar = new HtmlInputCheckBox();
            _chkToolbar.ID = "_chkToolbar";
            _chkToolbar.Name = "_chkToolbar";
            _selectMailboxType = new HtmlSelect();
            _selectMailboxType.ID = "_mailboxType";
            _selectMailboxType.Name = "_mailboxType";
            _selectMailboxType.Visible = _userData.UserType == (long)PellaLor.Enterprise.UserDirectory.USER_TYPE.adUser;
            _btnStartRescan = new ExImageButton();
            _btnStartRescan.ID = "_btnStartRescan";
            _btnStartRescan.Text = TextResourceBase.GetText(LanguageID, TEXT_SECTION, 18, TEXT[18]);
            _btnStartRescan.Click += new EventHandler(_btnStartRescan_Click);


            if (!IsPostBack)
            {
                _tabCtrl.AddTab(TextResourceBase.GetText(LanguageID, TEXT_SECTION, 0, TEXT[0])); // "User details"
            }
            _theForm.Controls.Add(new LiteralControl("<table cellpadding=\"0\" cellspacing=\"0\" border=\"0\" width=\"100%\">"));
            _theForm.Controls.Add(new LiteralControl("<tr><td><br><SPAN class=\"WorkSpaceHeaderTxt\">" + String.Format(TextResourceBase.GetText(LanguageID, TEXT_SECTION, 2, TEXT[2]), HttpUtility.HtmlEncode(_userData.Username)) + "</span></td><tr>"));

            _theForm.Controls.Add(new LiteralControl("<tr><td><br>"));
            _theForm.Controls.Add(_tabCtrl);
            _theForm.Controls.Add(new LiteralControl("</td></tr>"));

            _theForm.Controls.Add(new LiteralControl("<tr><TD background=\"images/hdot.gif\"><IMG height=\"9\" src=\"images/tdot.gif\" border=\"0\"></TD></tr>"));

            _theForm.Controls.Add(new LiteralControl("<tr><td>"));
            _plcHolder = new PlaceHolder[2];
            for (int i=0; i<_plcHolder.Length; i++)
            {
                _plcHolder[i] = new PlaceHolder();
                _plcHolder[i].ID = "_plcHolder" + i;
                _plcHolder[i].Visible = false;
                _theForm.Controls.Add(_plcHolder[i]);
            }

            _chkSPAMfilter.Checked = _userData.FilterEnabled;
            _chkVIRUSfilter.Checked = _userData.AntivirusEnabled;
            _chkToolbar.Checked = _userData.ToolbarEnabled;

            _plcHolder[0].Controls.Add(new LiteralControl("<table cellpadding=\"4\" cellspacing=\"4\" border=\"0\" width=\"100%\">"));
            _plcHolder[0].Controls.Add(new LiteralControl("<tr><td nowrap>"));
            _plcHolder[0].Controls.Add(new LiteralControl(TextResourceBase.GetText(LanguageID, TEXT_SECTION, 7, TEXT[7])));
            _plcHolder[0].Controls.Add(new LiteralControl("</td><td width=\"100%\">"));
            _plcHolder[0].Controls.Add(new LiteralControl(
                string.Format("<img src=\"images/{0}{1}.gif\" border=\"0\"/>",
                (_userData.UserType == (long)PellaLor.Enterprise.UserDirectory.USER_TYPE.adUser?"user":"folder"),
                (_userData.AccountDisabled?"disabled":(_userData.HideFromAddressList?"grey":""))
                )
            ));
            _plcHolder[0].Controls.Add(new LiteralControl("</td></tr>"));
            _plcHolder[0].Controls.Add(new LiteralControl("<tr><td nowrap>"));
            _plcHolder[0].Controls.Add(new LiteralControl(TextResourceBase.GetText(LanguageID, TEXT_SECTION, 3, TEXT[3])));
            _plcHolder[0].Controls.Add(new LiteralControl("</td><td width=\"100%\">"));
            _plcHolder[0].Controls.Add(new LiteralControl(HttpUtility.HtmlEncode(_userData.Username)));
            _plcHolder[0].Controls.Add(new LiteralControl("</td></tr>"));
            _plcHolder[0].Controls.Add(new LiteralControl("<tr><td nowrap>"));
            _plcHolder[0].Controls.Add(new LiteralControl(TextResourceBase.GetText(LanguageID, TEXT_SECTION, 4, TEXT[4])));
            _plcHolder[0].Controls.Add(new LiteralControl("</td><td width=\"100%\">"));
            _plcHolder[0].Controls.Add(new LiteralControl(HttpUtility.HtmlEncode(_userData.Fullname)));
            _plcHolder[0].Controls.Add(new LiteralControl("</td></tr>"));

            _plcHolder[0].Controls.Add(new LiteralControl("<tr><td nowrap>"));
            _plcHolder[0].Controls.Add(new LiteralControl(TextResourceBase.GetText(LanguageID, TEXT_SECTION, 5, TEXT[5])));
            _plcHolder[0].Controls.Add(new LiteralControl("</td><td width=\"100%\">"));
            _plcHolder[0].Controls.Add(new LiteralControl(HttpUtility.HtmlEncode(_userData.Email)));
            _plcHolder[0].Controls.Add(new LiteralControl("</td></tr>"));
            _plcHolder[0].Controls.Add(new LiteralControl("<tr><td nowrap valign=\"top\">"));
            _plcHolder[0].Controls.Add(new LiteralControl(TextResourceBase.GetText(LanguageID, TEXT_SECTION, 6, TEXT[6])));
            _plcHolder[0].Controls.Add(new LiteralControl("</td><td width=\"100%\">"));
            _plcHolder[0].Controls.Add(new LiteralControl(EncodeAddressList(_userData.SMTPAddresses)));
            _plcHolder[0].Controls.Add(new LiteralControl("</td></tr>"));
            _plcHolder[0].Controls.Add(new LiteralControl("<tr><td nowrap>"));

            _plcHolder[0].Controls.Add(new LiteralControl("<img src=\"images/pellaloricon.gif\" border=\"0\" align=\"absbottom\"/>&nbsp;" + TextResourceBase.GetText(LanguageID, TEXT_SECTION, 8, TEXT[8])));
            _plcHolder[0].Controls.Add(new LiteralControl("</td><td width=\"100%\">"));
            _plcHolder[0].Controls.Add(_chkSPAMfilter);
            _plcHolder[0].Controls.Add(new LiteralControl("</td></tr>"));

            _plcHolder[0].Controls.Add(new LiteralControl("<tr><td nowrap>"));
            _plcHolder[0].Controls.Add(new LiteralControl("<img src=\"images/virusfightericon.gif\" border=\"0\" align=\"absbottom\"/>&nbsp;" + TextResourceBase.GetText(LanguageID, TEXT_SECTION, 9, TEXT[9])));
            _plcHolder[0].Controls.Add(new LiteralControl("</td><td width=\"100%\">"));
            _plcHolder[0].Controls.Add(_chkVIRUSfilter);
            _plcHolder[0].Controls.Add(new LiteralControl("</td></tr>"));

            if (_selectMailboxType.Visible)
            {                
                _plcHolder[0].Controls.Add(new LiteralControl("<tr><td nowrap>"));

                _plcHolder[0].Controls.Add(new LiteralControl("<img src=\"images/mailboxicon.gif\" border=\"0\" align=\"absbottom\"/>&nbsp;" + TextResourceBase.GetText(LanguageID, TEXT_SECTION, 10, TEXT[10])));
                _plcHolder[0].Controls.Add(new LiteralControl("</td><td width=\"100%\">"));
                _plcHolder[0].Controls.Add(_selectMailboxType);

                // 0 - Exchange, 1 - POP3, 2 - IMAP, 3 - Mobile device
                AddMailboxType(ref _selectMailboxType,0,TextResourceBase.GetText(LanguageID, TEXT_SECTION, 12, TEXT[12]),_userData.MailboxType == 0);
                AddMailboxType(ref _selectMailboxType,1,TextResourceBase.GetText(LanguageID, TEXT_SECTION, 13, TEXT[13]),_userData.MailboxType == 1);
                AddMailboxType(ref _selectMailboxType,2,TextResourceBase.GetText(LanguageID, TEXT_SECTION, 16, TEXT[16]),_userData.MailboxType == 2);
                AddMailboxType(ref _selectMailboxType,3,TextResourceBase.GetText(LanguageID, TEXT_SECTION, 17, TEXT[17]),_userData.MailboxType == 3);

                _plcHolder[0].Controls.Add(new LiteralControl("</td></tr>"));
            }
            _plcHolder[0].Controls.Add(new LiteralControl("<tr><td nowrap>"));
            _plcHolder[0].Controls.Add(new LiteralControl( TextResourceBase.GetText(LanguageID, TEXT_SECTION, 19, TEXT[19])));
            _plcHolder[0].Controls.Add(new LiteralControl("</td><td width=\"100%\">"));
            _plcHolder[0].Controls.Add(_btnStartRescan);
            _plcHolder[0].Controls.Add(new LiteralControl("</td></tr>"));
            _plcHolder[0].Controls.Add(new LiteralControl("<tr><td colspan=\"2\"><div align=\"right\">"));
            _plcHolder[0].Controls.Add(_btnSaveConfiguration);
            _plcHolder[0].Controls.Add(new LiteralControl("&nbsp;"));
            _plcHolder[0].Controls.Add(_btnCloseConfiguration);
            _plcHolder[0].Controls.Add(new LiteralControl("</div></td></tr>"));
            _plcHolder[0].Controls.Add(new LiteralControl("</table>"));

            _theForm.Controls.Add(new LiteralControl("</td></tr>"));
            _theForm.Controls.Add(new LiteralControl("</table>"));
        }


        /// <summary>
        /// Splits on ';', HTML-encodes each part and joins the parts with "&lt;br/&gt;". For
        /// example, "a@x;b@y" becomes "a@x&lt;br/&gt;b@y", and a trailing ';' leaves a trailing
        /// "&lt;br/&gt;".
        /// </summary>
        private static string EncodeAddressList(string addresses)
        {
            string[] parts = addresses.Split(';');
            for (int i = 0; i < parts.Length; i++)
            {
                parts[i] = HttpUtility.HtmlEncode(parts[i]);
            }
            return String.Join("<br/>", parts);
        }

        /// <summary>
        /// The option value is the decimal text of id, which is the value the save handler reads
        /// back from the "_mailboxType" form field.
        /// </summary>
        protected void AddMailboxType(ref HtmlSelect selectMailboxType, int id ,string text, bool selected)
        {
            ListItem itm = new ListItem(text,Convert.ToString(id));
            itm.Selected = selected;
            selectMailboxType.Items.Add(itm);
        }

        #endregion

        protected override void OnPreRender(System.EventArgs e)
        {
            base.OnPreRender (e);

            // _plcHolder is only created when a row exists, so this guard avoids indexing a null
            // array.
            if (_userData != null)
            {
                _plcHolder[_tabCtrl.SelectedIndex].Visible = true;
            }

            // Administrator settings
            SetPageAdministrationState();
        }

        #region Private methods
        /// <summary>
        /// Returns the row from view state if present. Otherwise it searches the cached list,
        /// loading and caching it first when it is missing. The first row matching UID is stored in
        /// view state. Any exception yields null.
        /// </summary>
        private PellaLor.Enterprise.Data.UserList.UserRow GetUserdetails(string userID)
        {
            PellaLor.Enterprise.Data.UserList.UserRow userData = null;
            try
            {
                userData = UserData;
                if (userData == null)
                {
                    // Try to retrieve the mailbox details from Cache
                    PellaLor.Enterprise.Data.UserListEx userList = Page.Cache["MAILBOXES_USERLIST"] as PellaLor.Enterprise.Data.UserListEx;
                    if (userList == null)
                    {
                        userList = AdminInterfaceFactory.Current.GetUserList();
                        // Sliding expiration: the list stays cached as long as it is read at least
                        // once every five minutes.
                        Page.Cache.Add("MAILBOXES_USERLIST", userList, null, System.Web.Caching.Cache.NoAbsoluteExpiration, new TimeSpan(0, 5, 0), CacheItemPriority.Default, null);
                    }
                    if (userList != null)
                    {
                        // Single quotes are doubled for the Select filter, so O'Neil becomes
                        // UID='O''Neil'.
                        PellaLor.Enterprise.Data.UserList.UserRow[] userDataRows = (PellaLor.Enterprise.Data.UserList.UserRow[])userList.Tables[0].Select("UID='" + userID.Replace("'", "''") + "'");
                        if (userDataRows != null && userDataRows.Length > 0)
                        {
                            userData = userDataRows[0];
                            UserData = userData;
                        }
                    }
                }
            }
            catch
            {
                userData = null;
            }
            return userData;
        }

        #endregion

        #region Event handlers
        private void _tabCtrl_Click(object sender, System.EventArgs e)
        {
            // Hides every placeholder before showing the selected one, so only one tab's content
            // is visible.
            for(int i=0; i<_plcHolder.Length; i++)
            {
                _plcHolder[i].Visible = false;
            }
            _plcHolder[_tabCtrl.SelectedIndex].Visible = true;
        }

        private void _btnSaveConfiguration_Click(object sender, System.EventArgs e)
        {
            if(sender == _btnSaveConfiguration)
            {
                // A checkbox is posted only when it is checked, so the presence of the field means
                // true.
                bool filter = !(Request.Form["_chkSPAMfilter"] == null);
                bool antivirus = !(Request.Form["_chkVIRUSfilter"] == null);
                bool toolbar = !(Request.Form["_chkToolbar"] == null);
                _chkSPAMfilter.Checked = filter;
                _chkVIRUSfilter.Checked = antivirus;
                _chkToolbar.Checked = toolbar;
                // Falls back to 0 when the field is absent, for example when the select was not
                // rendered for a non-adUser row.
                int mailboxType = (Request.Form["_mailboxType"] != null ? Convert.ToInt32(Request.Form["_mailboxType"]): 0);
                // Options were added in order 0 to 3, so the value doubles as the index.
                _selectMailboxType.SelectedIndex = mailboxType;

                try
                {
                    _userData = UserData;
                    // try retrieving user details from cache
                    if (_userData == null)
                    {
                        _userData = GetUserdetails(UserID);
                    }
                    if(_userData != null)
                    {
                        _userData.BeginEdit();
                        _userData.FilterEnabled = filter;
                        _userData.AntivirusEnabled = antivirus;
                        _userData.MailboxType = mailboxType;
                        _userData.EndEdit();
                        // Clearing the cached row makes the next load fetch fresh data.
                        UserData = null;
                        PellaLor.Enterprise.Data.UserListEx list = new PellaLor.Enterprise.Data.UserListEx();
                        // Copies the edited row's values into a new single-row list, which is what
                        // SetUserList receives.
                        list.User.Rows.Add(_userData.ItemArray);
                        list.AcceptChanges();
                        DataInterface.SetUserList(list, true, false, true);
                        ShouldPostback = true;
                        Close();
                    }
                }
                catch(Exception ex)
                {
                    ex.GetType();
                }
            }
        }

        private void _btnCloseConfiguration_Click(object sender, System.EventArgs e)
        {
            Close();
        }

        private void _btnStartRescan_Click(object sender, System.EventArgs e)
        {
            // Disabled before the call. Because errors are swallowed, the button stays disabled
            // for this response whether or not the rescan request succeeded.
            _btnStartRescan.Enabled = false;
            try
            {
                PellaLor.Enterprise.Administration.Exchange.IAdminInteraction adminInteraction = AdminInterfaceFactory.Current;
                adminInteraction.MailServerStartRescan( new string[]{UserID}, true );
            }
            catch(Exception ex)
            {
                ex.GetType();
            }
        }
        #endregion
    }
}
