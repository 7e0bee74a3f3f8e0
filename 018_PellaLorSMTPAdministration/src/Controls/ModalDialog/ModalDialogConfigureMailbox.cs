/*
 * Runs a modal dialog that creates a new mailbox user or edits an existing one. The dialog has a
 * details form, a statistics graph, a link to the user's quarantine and a help panel. Create mode
 * and the user ID come from ViewState first and otherwise from the secure query string, and are
 * then cached in ViewState for later postbacks. OnInitializeDialog sets a flag so that OnPreRender
 * loads the form from the cached user only on the opening request. Client script encrypts a
 * changed password into a hidden field, and the save handler decrypts it. The save handler
 * validates the form, writes the user into the cached user list and closes with a "SAVE:" or
 * "DELETE:" result.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Web.UI;
using System.Web.UI.WebControls;
using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.Web.Security;
using PellaLor.SMTP.Data.Schemas;
using PellaLor.SMTP.Resources.Text;
using PellaLor.SMTP.UserDirectory;

namespace PellaLor.SMTP.Administration.Controls.ModalDialog
{
    /// <summary>Modal dialog to configure and create mailbox users</summary>
    public sealed class ModalDialogConfigureMailbox : SecureModalDialog, ISMTPTextSection, IGuideProvider
    {
        /// <summary>
        /// Starting size. CreateChildControls later replaces the height with 610 pixels.
        /// </summary>
        private const int DEFAULT_WIDTH_IN_PIXELS = 600;
        private const int DEFAULT_HEIGHT_IN_PIXELS = 550;

        /// <summary>
        /// These indices follow the order of the AddTab calls in BuildPage: details 0, statistics
        /// 1, quarantine 2, help 3. SetTabSelection and TabVisibleState depend on that order, so a
        /// new tab must be added in the matching position.
        /// </summary>
        private const int TabIDConfiguration = 0;
        private const int TabIDStatistics = 1;
        private const int TabIDQuarantine = 2;
        private const int TabIDHelp = 3;

        private const string RADIOGROUP_LANGUAGES = "RDBLANGUAGEGROUP";
        /// <summary>
        /// The four security radio buttons share this GroupName, so the browser lets only one of
        /// them be checked at a time.
        /// </summary>
        private const string RADIOGROUP_SECURITY = "RDBSECURITYGROUP";
        /// <summary>
        /// ViewState key for the usergroup chosen for the edited or new user. It survives postbacks
        /// as a 16-byte Guid array and takes precedence in UserUsergroupID.
        /// </summary>
        private const string VIEWSTATE_KEY_USERUSERGROUPID = @"UGRPID";

        /// <summary>
        /// Section name passed to TextResource.GetText. Together with the numeric IDs below it
        /// picks the localized string, and the TEXT array supplies the fallback.
        /// </summary>
        private const string TEXT_SECTION = @"SMTPModalDialogConfigureMailbox";

        /// <summary>
        /// Each ID is a direct index into TEXT, so an ID and its array position must stay aligned.
        /// A new string needs both a new constant and an entry appended at the matching index.
        /// </summary>
        private const int TextIDCreateNewMailbox = 0;
        private const int TextIDConfigureMailbox = 1;
        private const int TextIDUser = 2;
        private const int TextIDUsername = 3;
        private const int TextIDFullName = 4;
        private const int TextIDEmailAddresses = 5;
        private const int TextIDSpamFiltering = 6;
        private const int TextIDVirusFiltering = 7;
        private const int TextIDPassword = 8;
        private const int TextIDPolicy = 9;
        private const int TextIDPasswordHasBeenHiddenForMaximumSecurity = 10;
        private const int TextIDPleaseEnterAUniqueUsername = 11;
        private const int TextIDThisUsernameIsAlreadyInUser = 12;
        private const int TextIDNewEmailAddress = 13;
        private const int TextIDNotAValidEmailAddress = 14;
        private const int TextIDPleaseEnterAPassword = 15;
        private const int TextIDDefaultLanguage = 16;
        private const int TextIDStatistics = 17;
        private const int TextIDUserDetails = 18;
        private const int TextIDNormalUser = 19;
        private const int TextIDUsergroupAdministrator = 20;
        private const int TextIDSolutionAdministrator = 21;
        private const int TextIDSecurity = 22;
        private const int TextIDQuarantine = 23;
        private const int TextIDNonInteractiveUser = 24;
        private const int TextIDChangeUsergroup = 25;
        private const int TextIDSetAsPrimaryEmail = 26;
        private const int TextIDHelpDescription = 27;
        private const int TextIDHelpDescriptionExtended = 28;
        private const int TextIDPleaseEnterAtLeast1EmailAddress = 29;
        private const int TextIDTheEmailAddressIsAlreadyAssignedToAnotherUser = 30;
        private const int TextIDTheEmailAddressIsAlreadyAssignedToThisUser = 31;
        private const int TextIDThisUsergroupDoesNotAllowThisDomainName = 32;
        private const int TextIDPleaseSelectAPolicy = 33;

        /// <summary>
        /// Identifies the basic tour in both GuideList and EmitGuideCommands. The two places must
        /// use the same value for the tour to start.
        /// </summary>
        private static readonly Guid GUIDE_BASIC_TOUR = new Guid("{E4CBA5E4-38BF-4eb1-9062-CBA2143B950F}");

        /// <summary>
        /// English fallback strings indexed by the TextID constants. The inline numbers show the
        /// index each entry must keep.
        /// </summary>
        private static readonly string[] TEXT = new string[]{
               /* 00 */ @"Create new mailbox",
               /* 01 */ @"Configure mailbox",
               /* 02 */ @"User",
               /* 03 */ @"Username",
               /* 04 */ @"Full name",
               /* 05 */ @"E-mail addresses",
               /* 06 */ @"SPAM filtering",
               /* 07 */ @"VIRUS filtering",
               /* 08 */ @"Password",
               /* 09 */ @"Policy",
               /* 10 */ @"Password has been hidden for maximum security",
               /* 11 */ @"Please enter a unique username.",
               /* 12 */ @"This username is already in use.",
               /* 13 */ @"New e-mail address",
               /* 14 */ @"Not a valid e-mail address.",
               /* 15 */ @"Please enter a password",
               /* 16 */ @"Default language",
               /* 17 */ @"Statistics",
               /* 18 */ @"Mailbox details",
               /* 19 */ @"Normal user",
               /* 20 */ @"Usergroup Administrator",
               /* 21 */ @"Solution Administrator",
               /* 22 */ @"Security",
               /* 23 */ @"Quarantine",
               /* 24 */ @"Non-Interactive User",
               /* 25 */ @"Change usergroup",
               /* 26 */ @"Set as primary e-mail",
               /* 27 */ @"|SOLUTION NAME| uses known mailboxes to determine whether or not a given e-mail should be filtered and by which criterias it should be filtered.|BR|A mailbox consists of a number of fields which defines the user - for example the user's username, password and e-mail addresses.|BR|Each mailbox can be assigned one or more e-mail addresses. One of these will automatically be assigned as a Primary E-mail Address (indicated by a green box icon). The Primary E-mail Address is used by |SOLUTION NAME| when sending system generated e-mails, for example Quarantine E-mail Status, Daily/Weekly/Monthly Statistics E-mail etc.|BR|In addition to the above, the mailbox also contains various configuration properties:|BR||ITALIC|SPAM filtering|/ITALIC|: Should the mailbox be filtered for spam|BR||ITALIC|VIRUS filtering|/ITALIC|: Should the mailbox be filtered for viruses|BR||ITALIC|Policy|/ITALIC|: Which policy should be applied to inbound e-mails (filter settings etc.)|BR||ITALIC|Default language|/ITALIC|: Which language should |SOLUTION NAME| use in system messages to the user|BR||ITALIC|Security|/ITALIC|: Which security context is the user bound by (only available to Administrators)",
               /* 28 */ @"In addition to configuring mailbox details, the following tabs are available which relates to the mailbox:|BR||ITALIC|Statistics|/ITALIC|: Statistics for the e-mail processing done by |SOLUTION NAME| for the mailbox|BR||ITALIC|Quarantine|/ITALIC|: Quarantine list for the mailbox (i.e. e-mails that have been blocked by |SOLUTION NAME|)",
               /* 29 */ @"Please enter at least 1 e-mail address",
               /* 30 */ @"The e-mail address |EMAILADDRESS| is already assigned to another user",
               /* 31 */ @"The e-mail address |EMAILADDRESS| is already assigned to this user",
               /* 32 */ @"This usergroup does not allow this domain name",
               /* 33 */ @"Please select a policy"
                                                };

        /// <summary>
        /// User being edited. UserRow fills it lazily. In edit mode the save handler replaces it
        /// with the matching instance from the usergroup list, and in create mode with a newly
        /// built object.
        /// </summary>
        private ISMTPUser _user;
        /// <summary>
        /// Loaded lazily and only in create mode, where its DefaultUserState seeds the filter
        /// checkboxes.
        /// </summary>
        private IUsergroup _usergroup;
        private ExImageButton _btnSaveChanges;
        private ExImageButton _btnCancel;
        private ExImageButton _btnDelete;
        private ExImageButton _btnChangeUsergroup;
        private TextBox _txtUsername;
        private TextBox _txtName;
        private ExImageButton _btnRemoveEmailAddress;
        private ExTextBox _txtPassword;
        /// <summary>
        /// Receives the password that client script encrypts with the server's public key. The
        /// visible _txtPassword is blanked on every render, so plaintext is never sent back to the
        /// browser.
        /// </summary>
        private System.Web.UI.HtmlControls.HtmlInputHidden _hidPassword;
        private CheckBox _chkSPAMfilter;
        private CheckBox _chkVIRUSfilter;
        private SortableDropDownList _ddlPolicies;
        private LiteralControl _errorUserMessage;
        private TextBox _txtNewEmailAddress;
        private ExImageButton _btnAddEmailAddress;
        private LanguageSelector _lngSelector;
        private TabCtrl _tabCtrl;
        private Control _plcConfiguration;
        private Control _plcStatistics;
        private Control _plcHelp;
        /// <summary>
        /// Position 0 is non-interactive, 1 normal user, 2 usergroup admin and 3 solution admin.
        /// BindData and btnSaveChanges_Click translate between SecurityTypeEnum and these
        /// positions.
        /// </summary>
        private RadioButton[] _rdbSecurity;
        private Control _plcSecurity;
        private ModalDialogChangeUsergroup _dlgChangeUsergroup;
        private Control _plcChangeUsergroup;
        /// <summary>
        /// Holds the primary address separately from the secondary addresses. The handlers below
        /// keep exactly one primary whenever any address exists.
        /// </summary>
        private MailboxEmailAddressListBox _lstSMTPAddresses;
        private ExImageButton _btnMakePrimarySMTPAddress;
        private ExImageButton _btnGoToPolicy;

        private string GetText(int textID)
        {
            // Looks up the localized text for the ID in this dialog's section. The TEXT entry at
            // the same index is the default.
            string text = TextResource.GetText(LanguageID, TEXT_SECTION, textID, TEXT[textID]);

            // For the two help texts, any positional placeholders in the localized text are filled
            // with the product name, paragraph breaks and bold-italic open and close tags, in a
            // fixed order. Text without placeholders comes back unchanged, so the pipe-delimited
            // markers in the fallback stay as written.
            if (textID == TextIDHelpDescription)
            {
                text = string.Format(text, 
                    @"PellaLor Mail Gateway",
                    @"<br/><br/>",
                    @"<br/><br/>",
                    @"PellaLor Mail Gateway",
                    @"<br/><br/>",
                    @"<br/><br/>",
                    @"<i><b>",
                    @"</b></i>",
                    @"<br/><br/>",
                    @"<i><b>",
                    @"</b></i>",
                    @"<br/><br/>",
                    @"<i><b>",
                    @"</b></i>",
                    @"<br/><br/>",
                    @"<i><b>",
                    @"</b></i>",
                    @"PellaLor Mail Gateway",
                    @"<br/><br/>",
                    @"<i><b>",
                    @"</b></i>");
            }
            else if (textID == TextIDHelpDescriptionExtended)
            {
                text = string.Format(text, 
                    @"<br/><br/>",
                    @"<i><b>",
                    @"</b></i>",
                    @"PellaLor Mail Gateway",
                    @"<br/><br/>",
                    @"<i><b>",
                    @"</b></i>",
                    @"PellaLor Mail Gateway");
            }

            return text;
        }

        #region Constructor

        /// <summary>Constructor used by webserver to create a control object</summary>
        public ModalDialogConfigureMailbox()
        {
            // Default size applied at construction. CreateChildControls overrides the height
            // later.
            Width = Unit.Pixel(DEFAULT_WIDTH_IN_PIXELS);
            Height = Unit.Pixel(DEFAULT_HEIGHT_IN_PIXELS);
        }

        #endregion

        #region Properties

        /// <summary>
        /// True only in edit mode when the viewer is either the edited user or a usergroup or
        /// solution admin. OnInitializeDialog uses it to show or hide the statistics and quarantine
        /// tabs.
        /// </summary>
        private bool ShowUserSpecificPlaceHolders
        {
            get
            {
                SecurityTypeEnum securityType = SMTPSecurityManager.GetUserSecurityType();

                // Example: a normal user opening someone else's mailbox gets false, while a
                // usergroup admin opening any existing mailbox gets true.
                return !CreateNew && (UniqueUserID == SMTPSecurityManager.GetUserUniqueID() || securityType == SecurityTypeEnum.UsergroupAdmin || securityType == SecurityTypeEnum.SolutionAdmin);
            }
        }

        /// <summary>
        /// Plain field, so it resets to false on every request. OnInitializeDialog sets it, which
        /// makes OnPreRender reload the form from stored data only on the opening request and keeps
        /// posted values on later postbacks.
        /// </summary>
        private bool _doDataBind;
        private bool DoDataBind
        {
            get { return _doDataBind; }
            set { _doDataBind = value; }
        }

        /// <summary>Is control in create new mailbox mode</summary>
        public bool CreateNew
        {
            get
            {
                // ViewState wins once set. On the first access the query string value is parsed
                // and written back through the setter, so later postbacks keep the mode without
                // the query string.
                object obj = ViewState["createNew"];
                if (obj != null)
                    return Convert.ToBoolean(obj);

                // A value other than "true" or "false" (in any case) makes Convert.ToBoolean throw
                // a FormatException. With neither source present, the dialog is in edit mode.
                string strCreateNew = SecureQueryString["createNew"];
                if (strCreateNew != null)
                {
                    obj = strCreateNew;

                    CreateNew = Convert.ToBoolean(obj);
                    return Convert.ToBoolean(obj);
                }

                return false;
            }
            set
            {
                ViewState["createNew"] = value;
            }
        }

        /// <summary>User unique ID or Guid.Empty if not assigned yet</summary>
        public Guid UniqueUserID
        {
            get
            {
                Guid userID = Guid.Empty;

                // Same pattern as CreateNew: ViewState stores the Guid as 16 bytes, and the query
                // string value is copied into it on first read. A malformed query string value
                // makes the Guid constructor throw. Guid.Empty means no user is known.
                byte[] bytes = ViewState["uniqueUserID"] as byte[];
                if (bytes != null)
                    userID = new Guid(bytes);
                else if (!string.IsNullOrEmpty(SecureQueryString["uniqueUserID"]))
                {
                    userID = new Guid(SecureQueryString["uniqueUserID"]);
                    UniqueUserID = userID;
                }

                return userID;
            }
            set
            {
                ViewState["uniqueUserID"] = value.ToByteArray();
            }
        }

        private ISMTPUser UserRow
        {
            get
            {
                // Looked up once per request from the cached user list, and only when editing a
                // known ID. The as-cast yields null if the cached user doesn't implement
                // ISMTPUser, and callers dereference the result without a check.
                if (_user == null && !CreateNew && UniqueUserID != Guid.Empty)
                    _user = CacheManager.GetUserList().GetUser(UniqueUserID) as ISMTPUser;

                return _user;
            }
        }

        private IUsergroup Usergroup
        {
            get
            {
                // Stays null in edit mode, so every read of Usergroup must be guarded by
                // CreateNew, as in BuildPage.
                if (_usergroup == null && CreateNew && UsergroupID != Guid.Empty)
                    _usergroup = CacheManager.GetUsergroups().GetUsergroup(UsergroupID);

                return _usergroup;
            }
        }

        /// <summary>
        /// The usergroup which the user belongs to (user and creation)
        /// </summary>
        private Guid UserUsergroupID
        {
            get
            {
                // Precedence is the ViewState value first, then the edited user's stored group,
                // then the dialog's own UsergroupID. BindData and the change-usergroup dialog
                // write the ViewState value.
                byte[] bytes = ViewState[VIEWSTATE_KEY_USERUSERGROUPID] as byte[];
                if (bytes != null)
                    return new Guid(bytes);

                ISMTPUser row = UserRow;
                if (row != null)
                    return row.UsergroupID;

                return UsergroupID;
            }
            set
            {
                ViewState[VIEWSTATE_KEY_USERUSERGROUPID] = value.ToByteArray();
            }
        }

        #endregion

        #region Control tree

        /// <summary>Called to initialize child controls</summary>
        protected override void CreateChildControls()
        {
            // Create mode uses a fixed title. Edit mode appends the HTML-encoded username, which
            // requires UserRow to resolve, or _user.Username throws.
            if (CreateNew)
                Title = GetText(TextIDCreateNewMailbox);
            else
            {
                _user = UserRow;
                Title = string.Format(@"{0} :: {1}", GetText(TextIDConfigureMailbox), Functions.HtmlEncode(_user.Username));
            }

            // Fixed height for the tabbed layout, replacing the constructor default.
            Height = Unit.Pixel(610);
            base.CreateChildControls();

            // Marks the tree as built, so the EnsureChildControls call in OnPreRender doesn't
            // build it again.
            ChildControlsCreated = true;
        }

        /// <summary>Build page</summary>
        protected override void BuildPage()
        {
            // Stays empty until a validation failure writes a red HTML table row into it. Its
            // position as the first child of the configuration table makes the error appear above
            // the fields.
            _errorUserMessage = new LiteralControl(string.Empty);

            _tabCtrl = new TabCtrl();
            _tabCtrl.ID = @"_tabCtrl";
            // Tabs must be added in the order of the TabID constants.
            _tabCtrl.AddTab(GetText(TextIDUserDetails));
            _tabCtrl.AddTab(GetText(TextIDStatistics));
            // The quarantine tab carries its own target URL, and SetTabSelection also redirects to
            // the same page when index 2 is selected.
            _tabCtrl.AddTab(GetText(TextIDQuarantine), @"Quarantine/Browse.aspx?u=" + UniqueUserID.ToString());
            _tabCtrl.AddTab(CommonPhrases.GetText(LanguageID, 31));
            _tabCtrl.Click += new TabCtrl.TabCtrlEventHandler(_tabCtrl_Click);

            _plcConfiguration = new Control();
            _plcConfiguration.ID = @"_plcConfiguration";

            _plcStatistics = new Control();
            _plcStatistics.ID = @"_plcStatistics";

            _plcHelp = new Control();
            _plcHelp.ID = @"_plcHelp";

            _dlgChangeUsergroup = new ModalDialogChangeUsergroup();
            _dlgChangeUsergroup.ID = @"_dlgChangeUsergroup";
            // Handles the chosen usergroup once the nested dialog closes.
            _dlgChangeUsergroup.OnModalDialogClose += new ModalDialogResultEventHandler(_dlgChangeUsergroup_OnModalDialogClose);

            _btnChangeUsergroup = new ExImageButton();
            _btnChangeUsergroup.ID = @"_btnChangeUsergroup";
            _btnChangeUsergroup.Text = GetText(TextIDChangeUsergroup);
            _btnChangeUsergroup.Click += new EventHandler(_btnChangeUsergroup_Click);

            _plcChangeUsergroup = new Control();
            _plcChangeUsergroup.ID = @"_plcChangeUsergroup";
            _plcChangeUsergroup.Controls.Add(_btnChangeUsergroup);
            _plcChangeUsergroup.Controls.Add(new LiteralControl(@"&nbsp;"));

            _btnSaveChanges = new ExImageButton();
            _btnSaveChanges.ID = @"_btnSaveChanges";
            _btnSaveChanges.Text = CommonPhrases.GetText(LanguageID, 0);
            _btnSaveChanges.Click += new EventHandler(btnSaveChanges_Click);

            _btnCancel = new ExImageButton();
            _btnCancel.ID = @"_btnCancel";
            _btnCancel.Text = CommonPhrases.GetText(LanguageID, 1);
            _btnCancel.Click += new EventHandler(btnCancel_Click);

            // The delete button exists only in edit mode, so every later use of _btnDelete checks
            // it for null or CreateNew.
            if (!CreateNew)
            {
                _btnDelete = new ExImageButton();
                _btnDelete.ID = @"_btnDelete";
                _btnDelete.Text = CommonPhrases.GetText(LanguageID, 2);
                _btnDelete.Click += new EventHandler(btnDelete_Click);
            }

            _txtName = new TextBox();
            _txtName.ID = @"_txtName";
            _txtName.Width = new Unit(@"100%");

            _txtUsername = new TextBox();
            _txtUsername.ID = @"_txtUsername";
            _txtUsername.Width = new Unit(@"100%");

            _txtPassword = new ExTextBox();
            _txtPassword.ID = @"_txtPassword";
            _txtPassword.Width = new Unit(@"100%");
            // The save handler compares the submitted text with this watermark and treats a match
            // as "password unchanged".
            _txtPassword.WaterMarkText = GetText(TextIDPasswordHasBeenHiddenForMaximumSecurity);

            _hidPassword = new System.Web.UI.HtmlControls.HtmlInputHidden();
            _hidPassword.ID = @"_hidPassword";
            // Sets an explicit name alongside the ID for this hidden field.
            _hidPassword.Name = @"_hidPassword";

            _lstSMTPAddresses = new MailboxEmailAddressListBox();
            _lstSMTPAddresses.ID = @"_lstSMTPAddresses";
            // Multiple selection lets Remove delete several addresses in one click. "Set as
            // primary" uses only the first selected address.
            _lstSMTPAddresses.SelectionMode = ListSelectionMode.Multiple;
            _lstSMTPAddresses.Width = new Unit(200);
            _lstSMTPAddresses.Height = new Unit(75);

            _btnMakePrimarySMTPAddress = new ExImageButton();
            _btnMakePrimarySMTPAddress.ID = @"_btnMakePrimarySMTPAddress";
            _btnMakePrimarySMTPAddress.Text = GetText(TextIDSetAsPrimaryEmail);
            _btnMakePrimarySMTPAddress.Click += new EventHandler(btnMakePrimarySMTPAddress_Click);

            _txtNewEmailAddress = new TextBox();
            _txtNewEmailAddress.ID = @"_txtNewEmailAddress";
            _txtNewEmailAddress.Width = new Unit(200);

            _btnAddEmailAddress = new ExImageButton();
            _btnAddEmailAddress.ID = @"_btnAddEmailAddress";
            _btnAddEmailAddress.Text = CommonPhrases.GetText(LanguageID, 3);
            _btnAddEmailAddress.Click += new EventHandler(btnAddEmailAddress_Click);

            _btnRemoveEmailAddress = new ExImageButton();
            _btnRemoveEmailAddress.ID = @"_btnRemove";
            _btnRemoveEmailAddress.Text = CommonPhrases.GetText(LanguageID, 4);
            _btnRemoveEmailAddress.Click += new EventHandler(btnRemove_Click);

            _btnGoToPolicy = new ExImageButton();
            _btnGoToPolicy.ID = @"_btnGoToPolicy";
            _btnGoToPolicy.Text = CommonPhrases.GetText(LanguageID, TextIDThisUsernameIsAlreadyInUser);
            _btnGoToPolicy.Click += new EventHandler(_btnGoToPolicy_Click);

            //-- build selection controls
            _ddlPolicies = new SortableDropDownList();
            _ddlPolicies.ID = @"_ddlPolicies";
            _ddlPolicies.Width = new Unit(200);

            _chkSPAMfilter = new CheckBox();
            _chkSPAMfilter.ID = @"_chkSPAMfilter";
            // Create mode reads the SpamFilter bit from the usergroup's default user state, and
            // edit mode reads it from the user's own state. Example: a default state of
            // SpamFilter|VirusFilter makes the box checked.
            _chkSPAMfilter.Checked = CreateNew
                ? ((Usergroup.DefaultUserState & UserStateEnum.SpamFilter) == UserStateEnum.SpamFilter)
                : ((_user.UserState & UserStateEnum.SpamFilter) == UserStateEnum.SpamFilter);

            // Virus filtering counts as available only when the installation row holds a non-null,
            // non-empty value in this version column.
            object virusfighterVersionObj = ((InstallationDetails.InstallationDataTable)CacheManager.GetInstallationDetails().Installation).Rows[0]["VIRUSfighterVersion"];
            bool virusfighterEnabled = !Convert.IsDBNull(virusfighterVersionObj) && Convert.ToString(virusfighterVersionObj).Length > 0;

            _chkVIRUSfilter = new CheckBox();
            _chkVIRUSfilter.ID = @"_chkVIRUSfilter";
            _chkVIRUSfilter.Enabled = virusfighterEnabled;
            // The leading Enabled test forces the box to unchecked when virus filtering is
            // unavailable, whatever the stored state is.
            _chkVIRUSfilter.Checked = _chkVIRUSfilter.Enabled && (CreateNew
                ? ((Usergroup.DefaultUserState & UserStateEnum.VirusFilter) == UserStateEnum.VirusFilter)
                : ((_user.UserState & UserStateEnum.VirusFilter) == UserStateEnum.VirusFilter));

            _lngSelector = new LanguageSelector();
            _lngSelector.ID = @"_lngSelector";

            //-- build security placeholders
            _rdbSecurity = new RadioButton[4];
            // The array order fixes the mapping to SecurityTypeEnum used when binding and saving.
            _rdbSecurity[0] = new RadioButton();
            _rdbSecurity[0].ID = @"_rdbSecurityNonInteractive";
            _rdbSecurity[0].GroupName = RADIOGROUP_SECURITY;
            _rdbSecurity[0].Text = GetText(TextIDNonInteractiveUser);
            _rdbSecurity[1] = new RadioButton();
            _rdbSecurity[1].ID = @"_rdbSecurityNormal";
            _rdbSecurity[1].GroupName = RADIOGROUP_SECURITY;
            _rdbSecurity[1].Text = GetText(TextIDNormalUser);
            _rdbSecurity[2] = new RadioButton();
            _rdbSecurity[2].ID = @"_rdbSecurityUsergroupAdministrator";
            _rdbSecurity[2].GroupName = RADIOGROUP_SECURITY;
            _rdbSecurity[2].Text = GetText(TextIDUsergroupAdministrator);
            _rdbSecurity[3] = new RadioButton();
            _rdbSecurity[3].ID = @"_rdbSecuritySolutionAdministrator";
            _rdbSecurity[3].GroupName = RADIOGROUP_SECURITY;
            _rdbSecurity[3].Text = GetText(TextIDSolutionAdministrator);

            // The security row lives in its own container so that BindData can hide the whole row
            // from viewers who aren't admins.
            _plcSecurity = new Control();
            _plcSecurity.ID = @"_plcSecurity";
            _plcSecurity.Controls.Add(new LiteralControl(@"<tr><td style=""white-space:nowrap;vertical-align:top;"">"));
            _plcSecurity.Controls.Add(new LiteralControl(GetText(TextIDSecurity)));
            _plcSecurity.Controls.Add(new LiteralControl(@":</td><td style=""width:100%;"" colspan=""2"">"));
            _plcSecurity.Controls.Add(_rdbSecurity[0]);
            _plcSecurity.Controls.Add(new LiteralControl(@"<br/>"));
            _plcSecurity.Controls.Add(_rdbSecurity[1]);
            _plcSecurity.Controls.Add(new LiteralControl(@"<br/>"));
            _plcSecurity.Controls.Add(_rdbSecurity[2]);
            _plcSecurity.Controls.Add(new LiteralControl(@"<br/>"));
            _plcSecurity.Controls.Add(_rdbSecurity[3]);
            _plcSecurity.Controls.Add(new LiteralControl(@"</td></tr>"));

            // The outer table holds the header row with the title, the tab strip, a dotted
            // separator image and then the content cell that contains the panels.
            Controls.Add(new LiteralControl(@"<table cellpadding=""0"" cellspacing=""0"" style=""width:100%;border-width:0px;"">"));
            Controls.Add(new LiteralControl(@"<tr><td class=""WorkSpaceHeaderTxt"" style=""padding:4px;"">" + Title + @"</td></tr><tr><td>"));
            Controls.Add(_tabCtrl);
            Controls.Add(new LiteralControl(@"</td></tr><tr><td height=""9"" style=""height:9px;background-image:url('/images/hdot.gif');background-repeat:repeat-x;""><img height=""9"" src=""/images/tdot.gif"" style=""border-width:0px;""/></td></tr>"));
            Controls.Add(new LiteralControl(@"<tr><td>"));
            _plcConfiguration.Controls.Add(new LiteralControl(@"<table cellpadding=""4"" cellspacing=""4"" style=""border-width:0px;width:100%;"">"));
            _plcConfiguration.Controls.Add(_errorUserMessage);
            _plcConfiguration.Controls.Add(new LiteralControl(@"<tr><td nowrap>"));
            _plcConfiguration.Controls.Add(new LiteralControl(GetText(TextIDFullName)));
            _plcConfiguration.Controls.Add(new LiteralControl(@":</td><td width=""100%"" colspan=""2"">"));
            _plcConfiguration.Controls.Add(_txtName);
            _plcConfiguration.Controls.Add(new LiteralControl(@"</td></tr>"));
            _plcConfiguration.Controls.Add(new LiteralControl(@"<tr><td nowrap>"));
            _plcConfiguration.Controls.Add(new LiteralControl(GetText(TextIDUsername)));
            _plcConfiguration.Controls.Add(new LiteralControl(@":</td><td width=""100%"" colspan=""2"">"));
            _plcConfiguration.Controls.Add(_txtUsername);
            _plcConfiguration.Controls.Add(new LiteralControl(@"</td></tr>"));

            // The password row is added only for the database user directory. For other directory
            // types the save handler skips password handling.
            if ((UserDirectoryTypeEnum)((InstallationDetails.InstallationDataTable)CacheManager.GetInstallationDetails().Installation).Rows[0]["UserDirectoryType"] == UserDirectoryTypeEnum.Database)
            {
                _plcConfiguration.Controls.Add(new LiteralControl(@"<tr><td nowrap>"));
                _plcConfiguration.Controls.Add(new LiteralControl(GetText(TextIDPassword)));
                _plcConfiguration.Controls.Add(new LiteralControl(@":</td><td width=""100%"" colspan=""2"">"));
                _plcConfiguration.Controls.Add(_txtPassword);
                _plcConfiguration.Controls.Add(_hidPassword);
                _plcConfiguration.Controls.Add(new LiteralControl(@"</td></tr>"));
            }

            _plcConfiguration.Controls.Add(new LiteralControl(@"<tr><td nowrap valign=""top"">"));
            _plcConfiguration.Controls.Add(new LiteralControl(GetText(TextIDEmailAddresses)));

            // With the database directory the address list comes with remove and set-as-primary
            // buttons. Otherwise the list spans both columns and has no editing buttons.
            if ((UserDirectoryTypeEnum)((InstallationDetails.InstallationDataTable)CacheManager.GetInstallationDetails().Installation).Rows[0]["UserDirectoryType"] == UserDirectoryTypeEnum.Database)
            {
                _plcConfiguration.Controls.Add(new LiteralControl(@":</td><td>"));
                _plcConfiguration.Controls.Add(_lstSMTPAddresses);
                _plcConfiguration.Controls.Add(new LiteralControl(@"</td><td width=""100%"">"));
                _plcConfiguration.Controls.Add(_btnRemoveEmailAddress);
                _plcConfiguration.Controls.Add(new LiteralControl(@"<br/>"));
                _plcConfiguration.Controls.Add(_btnMakePrimarySMTPAddress);
            }
            else
            {
                _plcConfiguration.Controls.Add(new LiteralControl(@":</td><td colspan=""2"">"));
                _plcConfiguration.Controls.Add(_lstSMTPAddresses);
            }

            _plcConfiguration.Controls.Add(new LiteralControl(@"</td></tr>"));

            // The row for entering a new address exists only for the database directory.
            if ((UserDirectoryTypeEnum)((InstallationDetails.InstallationDataTable)CacheManager.GetInstallationDetails().Installation).Rows[0]["UserDirectoryType"] == UserDirectoryTypeEnum.Database)
            {
                _plcConfiguration.Controls.Add(new LiteralControl(@"<tr><td nowrap>"));
                _plcConfiguration.Controls.Add(new LiteralControl(GetText(TextIDNewEmailAddress)));
                _plcConfiguration.Controls.Add(new LiteralControl(@":</td><td>"));
                _plcConfiguration.Controls.Add(_txtNewEmailAddress);
                _plcConfiguration.Controls.Add(new LiteralControl(@"</td><td width=""100%"">"));
                _plcConfiguration.Controls.Add(_btnAddEmailAddress);
                _plcConfiguration.Controls.Add(new LiteralControl(@"</td></tr>"));
            }

            _plcConfiguration.Controls.Add(new LiteralControl(@"<tr><td nowrap valign=""top"">"));
            // Each filter label is preceded by an icon image.
            _plcConfiguration.Controls.Add(new LiteralControl(@"<img src=""images/pellaloricon.gif"" style=""border-width:0px;"" align=""absbottom"" alt=''/>&nbsp;"));
            _plcConfiguration.Controls.Add(new LiteralControl(GetText(TextIDSpamFiltering)));
            _plcConfiguration.Controls.Add(new LiteralControl(@":</td><td width=""100%"" colspan=""2"">"));
            _plcConfiguration.Controls.Add(_chkSPAMfilter);
            _plcConfiguration.Controls.Add(new LiteralControl(@"</td></tr>"));
            _plcConfiguration.Controls.Add(new LiteralControl(@"<tr><td nowrap valign=""top"">"));
            _plcConfiguration.Controls.Add(new LiteralControl(@"<img src=""images/virusfightericon.gif"" style=""border-width:0px;"" align=""absbottom"" alt=''/>&nbsp;"));
            _plcConfiguration.Controls.Add(new LiteralControl(GetText(TextIDVirusFiltering)));
            _plcConfiguration.Controls.Add(new LiteralControl(@":</td><td width=""100%"" colspan=""2"">"));
            _plcConfiguration.Controls.Add(_chkVIRUSfilter);
            _plcConfiguration.Controls.Add(new LiteralControl(@"</td></tr><tr><td style=""white-space:nowrap;vertical-align:top;"">"));
            _plcConfiguration.Controls.Add(new LiteralControl(GetText(TextIDPolicy)));
            _plcConfiguration.Controls.Add(new LiteralControl(@":</td><td>"));
            _plcConfiguration.Controls.Add(_ddlPolicies);
            _plcConfiguration.Controls.Add(new LiteralControl(@"</td><td width=""100%"">"));
            _plcConfiguration.Controls.Add(_btnGoToPolicy);
            _plcConfiguration.Controls.Add(new LiteralControl(@"</td></tr><tr><td style=""white-space:nowrap;vertical-align:top;"">"));
            _plcConfiguration.Controls.Add(new LiteralControl(GetText(TextIDDefaultLanguage)));
            _plcConfiguration.Controls.Add(new LiteralControl(@":</td><td style=""width:100%;"" colspan=""2"">"));
            _plcConfiguration.Controls.Add(_lngSelector);
            _plcConfiguration.Controls.Add(new LiteralControl(@"</td></tr>"));

            _plcConfiguration.Controls.Add(_plcSecurity);

            _plcConfiguration.Controls.Add(new LiteralControl(@"</table>"));

            //-- statistics display
            DateTime today = DateTime.Today;

            DateTime timeEnd = today.AddHours(1);
            timeEnd = new DateTime(timeEnd.Year, timeEnd.Month, timeEnd.Day, timeEnd.Hour, 0, 0);

            DateTime timeStart = new DateTime(timeEnd.Year, timeEnd.Month, timeEnd.Day, 0, 0, 0);
            timeStart = timeStart.AddMonths(-1);

            // Both bounds go to the graph handler as UTC file-time numbers, together with the
            // usergroup ID and the user ID.
            string qs = @"s=" + Conversion.ToFileTimeUtc(timeStart) + @"&e=" + Conversion.ToFileTimeUtc(timeEnd) + @"&u=" + UsergroupID + @"&uid=" + UniqueUserID.ToString();
            // The image is served by the graph handler with the query string above plus the
            // language. Its element ID is derived from ClientID, so each dialog instance gets a
            // distinct ID.
            _plcStatistics.Controls.Add(new LiteralControl(@"<div style=""text-align:center;""><img src=""PellaLor.axd?sfh=GraphImage&" + qs + @"&langID=" + LanguageID + @""" alt=""" + PellaLor.Common.Web.Controls.Resources.Text.StatisticsTextResource.GetText(LanguageID, 2) + @""" id=""" + ClientID + @"GraphImg"" style=""width:450px;height:300px;""/></div>"));

            // Only edit mode adds the extended paragraph about the statistics and quarantine tabs,
            // since a user being created has neither.
            _plcHelp.Controls.Add(new LiteralControl(@"<div style=""padding:4px;""><b>" + (CreateNew ? GetText(TextIDCreateNewMailbox) : GetText(TextIDConfigureMailbox)) + @"</b><br/><br/>" + GetText(TextIDHelpDescription) + (CreateNew ? @"" : @"<br/><br/>" + GetText(TextIDHelpDescriptionExtended)) + @"</div>"));

            // All three panels are always in the tree, and SetTabSelection toggles their
            // visibility.
            Controls.Add(_plcConfiguration);
            Controls.Add(_plcStatistics);
            Controls.Add(_plcHelp);
            Controls.Add(_dlgChangeUsergroup);

            Controls.Add(new LiteralControl(@"</td></tr>"));

            // Change-usergroup and delete go in the left footer cell only in edit mode. Save and
            // cancel always go on the right.
            if (!CreateNew)
            {
                LeftBottomCell.Controls.Add(_plcChangeUsergroup);
                LeftBottomCell.Controls.Add(_btnDelete);
            }

            RightBottomCell.Controls.Add(_btnSaveChanges);
            RightBottomCell.Controls.Add(new LiteralControl(@"&nbsp;"));
            RightBottomCell.Controls.Add(_btnCancel);

            Controls.Add(new LiteralControl(@"</table>"));
        }

        #endregion

        /// <summary>
        /// Called after BuildPage is finished. Can be used to add controls to page that needs controls from BuildPage
        /// </summary>
        protected override void PostBuildPage()
        {
            //-- inject javascript that encrypts the plaintext password (not possible to do clientside via ASP.NET button event for some reason)
            if ((UserDirectoryTypeEnum)((InstallationDetails.InstallationDataTable)CacheManager.GetInstallationDetails().Installation).Rows[0]["UserDirectoryType"] == UserDirectoryTypeEnum.Database)
            {
                // Any key except Tab (code 9) sets the client flag passwordChanged, so tabbing
                // through the field doesn't trigger encryption on the next postback.
                _txtPassword.Attributes.Add(@"onkeydown", @"javascript:if(event.which || event.keyCode){if(event.which==9 || event.keyCode==9){}else{passwordChanged=true;}}");
                    //see below passwordChanged variable

                _btnSaveChanges.OnClickScript = @"EncryptPasswordField('SaveChangesPost()');";
                //see below function
                _btnRemoveEmailAddress.OnClickScript = @"EncryptPasswordField('RemovePost()');";
                //see below function
                _btnAddEmailAddress.OnClickScript = @"EncryptPasswordField('AddEmailAddressPost()');";
                //see below function

                if (!ASPNetHelper.IsClientScriptBlockRegistered(Page, @"EncryptPost"))
                {
                    // EncryptPasswordField runs only if the password changed. It shows a wait
                    // dialog, encrypts the visible field into the hidden field with the public key
                    // fetched from the Ajax handler, clears the flag and then calls the given
                    // postback function. Otherwise it calls that function directly. Each *Post
                    // function shows the wait dialog on its button and then raises that button's
                    // server Click.
                    string script = @"<script type=""text/javascript"">
<!--
function EncryptPasswordField(postBackFunction){if(passwordChanged){SfCJS.ToggleWaitDialog(true,'" + CommonPhrases.GetText(LanguageID, 8) + @"');SfCJS.EncryptTextField('" + _txtPassword.ClientID + @"','" + _hidPassword.ClientID + @"','PellaLor.axd?sfh=Ajax&func=publickey',postBackFunction);passwordChanged=false;} else eval(postBackFunction);}function SaveChangesPost(){SfCJS.OnButtonClickWaitDialog('" + _btnSaveChanges.ClientID + @"');" + ASPNetHelper.GetPostBackEventReference(Page, _btnSaveChanges) + @"}function RemovePost(){SfCJS.OnButtonClickWaitDialog('" + _btnRemoveEmailAddress.ClientID + @"');" + ASPNetHelper.GetPostBackEventReference(Page, _btnRemoveEmailAddress) + @"}function AddEmailAddressPost(){SfCJS.OnButtonClickWaitDialog('" + _btnAddEmailAddress.ClientID + @"');" + ASPNetHelper.GetPostBackEventReference(Page, _btnAddEmailAddress) + @"}var passwordChanged = false;
// -->
</script>";
                    // Registered under one key, so a page holding several instances emits the
                    // script only once.
                    ASPNetHelper.RegisterClientScriptBlock(Page, @"EncryptPost", script);
                }

                //-- Bind enter key and add button
                ASPNetHelper.RegisterDefaultButton(_txtNewEmailAddress, _btnAddEmailAddress.ClientID);
            }

            //-- setup tabbing
            uint index = 0;

            // Tab indexes are assigned with pre-increment, so the first index is 1. Example: with
            // the database directory, name through the add button take 1 to 5 and the spam box
            // gets 6. Otherwise the spam box gets 1.
            if ((UserDirectoryTypeEnum)((InstallationDetails.InstallationDataTable)CacheManager.GetInstallationDetails().Installation).Rows[0]["UserDirectoryType"] == UserDirectoryTypeEnum.Database)
            {
                ASPNetHelper.SetControlTabIndex(_txtName, ++index);
                ASPNetHelper.SetControlTabIndex(_txtUsername, ++index);
                ASPNetHelper.SetControlTabIndex(_txtPassword, ++index);
                ASPNetHelper.SetControlTabIndex(_txtNewEmailAddress, ++index);
                ASPNetHelper.SetControlTabIndex(_btnAddEmailAddress, ++index);
            }

            ASPNetHelper.SetControlTabIndex(_chkSPAMfilter, ++index);
            ASPNetHelper.SetControlTabIndex(_chkVIRUSfilter, ++index);

            ASPNetHelper.SetControlTabIndex(_ddlPolicies, ++index);

            ASPNetHelper.SetControlTabIndex(_rdbSecurity[0], ++index);
            ASPNetHelper.SetControlTabIndex(_rdbSecurity[1], ++index);
            ASPNetHelper.SetControlTabIndex(_rdbSecurity[2], ++index);
            ASPNetHelper.SetControlTabIndex(_rdbSecurity[3], ++index);

            ASPNetHelper.SetControlTabIndex(_btnSaveChanges, ++index);
            ASPNetHelper.SetControlTabIndex(_btnCancel, ++index);

            // Runs after every control has been built, so the enabling logic finds the controls it
            // toggles.
            SetPageAdministrationState();
        }

        private void _btnGoToPolicy_Click(object sender, EventArgs e)
        {
            //-- ONLY possible to programmatically setup text to display in status bar if request is received BEFORE data is sent to browser
            Page.Response.Buffer = true;
            // Buffering is switched on so the redirect can still be issued. Passing false leaves
            // the current request running instead of ending the response at once.
            Page.Response.Redirect(@"Policies.aspx?policyGUID=" + _ddlPolicies.SelectedValue, false);
        }

        private void btnMakePrimarySMTPAddress_Click(object sender, EventArgs e)
        {
            // A click on a button that is disabled for the current viewer ends the session through
            // Logout instead of acting. The same check opens each of the handlers below.
            if (!_btnMakePrimarySMTPAddress.Enabled)
            {
                SMTPSecurityManager.Logout();
                return;
            }

            // Only the first selected address is used.
            string[] selections = _lstSMTPAddresses.Selections;
            if (selections.Length == 0)
                return;

            string currentPrimarySMTPAddress = _lstSMTPAddresses.PrimarySMTPAddress;
            // If there is no primary yet, or the selection already is the primary, it is simply
            // set. Otherwise the roles swap. Example: with primary a, secondaries b and c, and c
            // selected, c is removed from the list, set as primary, and a is appended to the
            // secondaries.
            if (currentPrimarySMTPAddress == null || currentPrimarySMTPAddress == selections[0])
            {
                //-- just make sure this is the primary SMTP address
                _lstSMTPAddresses.PrimarySMTPAddress = selections[0];
            }
            else
            {
                //-- remove it, and add to secondary list
                _lstSMTPAddresses.Remove(selections[0]);

                //-- add special one
                _lstSMTPAddresses.PrimarySMTPAddress = selections[0];

                //-- add to secondary now the prior primary SMTPAddress
                List<string> newSecondaryList = new List<string>(_lstSMTPAddresses.SecondarySMTPAddress);
                newSecondaryList.Add(currentPrimarySMTPAddress);
                _lstSMTPAddresses.SecondarySMTPAddress = newSecondaryList.ToArray();
            }
        }

        private void _dlgChangeUsergroup_OnModalDialogClose(object sender, ModalDialogResultEventArgs e)
        {
            // A null result means the nested dialog closed without a choice, and nothing changes.
            if (e.Result != null)
            {
                Guid newUsergroupID = new Guid(e.Result);

                // The new group goes into ViewState for the save handler. In edit mode it is also
                // written onto the cached user row right away, because BuildPolicySelector reads
                // the group from that row when not creating.
                UserUsergroupID = newUsergroupID;

                if (!CreateNew)
                    UserRow.UsergroupID = newUsergroupID;

                // Rebuilds the policy list for the new group, since policies are per usergroup.
                BuildPolicySelector();
            }
        }

        private void _btnChangeUsergroup_Click(object sender, EventArgs e)
        {
            if (!_btnChangeUsergroup.Enabled)
            {
                SMTPSecurityManager.Logout();
                return;
            }

            // Hands the current group and the user's ID to the nested dialog. The button only
            // exists in edit mode, where _user was set in CreateChildControls.
            _dlgChangeUsergroup.UsergroupID = UserUsergroupID;
            _dlgChangeUsergroup.UniqueUserID = _user.UniqueID;

            // Making the nested dialog visible and flagging initialization lets it render and run
            // its own setup on this request.
            _dlgChangeUsergroup.Visible = _dlgChangeUsergroup.InitializeDialog = true;
        }

        private void _tabCtrl_Click(object sender, TabCtrl.TabCtrlEventArgs e)
        {
            SetTabSelection(_tabCtrl.SelectedIndex);
        }

        private void SetTabSelection(int idx)
        {
            // The quarantine tab has no panel of its own. Selecting it hides configuration and
            // statistics and redirects to the quarantine page for this user.
            _tabCtrl.SelectedIndex = idx;
            _plcConfiguration.Visible = (idx == TabIDConfiguration);
            _plcStatistics.Visible = (idx == TabIDStatistics);

            if (idx == TabIDQuarantine)
            {
                //-- ONLY possible to programmatically setup text to display in status bar if request is received BEFORE data is sent to browser
                Page.Response.Buffer = true;
                Page.Response.Redirect(@"Quarantine/Browse.aspx?u=" + UniqueUserID.ToString(), false);
            }

            // Help is shown only for its own tab index.
            _plcHelp.Visible = idx == TabIDHelp;
        }

        #region Events

        private void btnRemove_Click(object sender, EventArgs e)
        {
            if (!_btnRemoveEmailAddress.Enabled)
            {
                SMTPSecurityManager.Logout();
                return;
            }

            // Removes every selected address.
            foreach (string address in _lstSMTPAddresses.Selections)
                _lstSMTPAddresses.Remove(address);

            // If the primary was among those removed, the first remaining secondary is promoted.
            // Example: with primary a and secondaries b and c, removing a leaves b as primary and
            // c as secondary. If nothing is left, the primary stays null.
            if (_lstSMTPAddresses.PrimarySMTPAddress == null)
            {
                string[] arr = _lstSMTPAddresses.SecondarySMTPAddress;
                if (arr.Length > 0)
                {
                    _lstSMTPAddresses.Remove(arr[0]);
                    _lstSMTPAddresses.PrimarySMTPAddress = arr[0];
                }
            }
        }

        private void btnAddEmailAddress_Click(object sender, EventArgs e)
        {
            if (!_btnAddEmailAddress.Enabled)
            {
                SMTPSecurityManager.Logout();
                return;
            }

            // Addresses are stored trimmed and lower-cased. An empty entry only clears the box.
            string newEmailAddress = _txtNewEmailAddress.Text.Trim().ToLower();

            if (newEmailAddress.Length > 0)
            {
                string errorUserMessage = null;

                // Checks run in order: valid syntax, then whether the domain is one of the
                // usergroup's TopDomains, then whether the address is already on this user.
                // UserUsergroupID is used so that a pending usergroup change applies.
                if (!MailStrategy.ValidateEmail(newEmailAddress))
                    errorUserMessage = GetText(TextIDNotAValidEmailAddress);
                else if (!CacheManager.GetUsergroups().GetUsergroup(UserUsergroupID).TopDomains.Contains(MailStrategy.SplitEmailAddress(newEmailAddress).Domain))
                    errorUserMessage = GetText(TextIDThisUsergroupDoesNotAllowThisDomainName);
                else
                {
                    // The box is cleared before the duplicate check, so a duplicate entry also
                    // disappears while its error is shown.
                    _txtNewEmailAddress.Text = string.Empty;

                    // The first address added always becomes the primary. Later ones are appended
                    // as secondaries.
                    if (_lstSMTPAddresses.PrimarySMTPAddress == null)
                        _lstSMTPAddresses.PrimarySMTPAddress = newEmailAddress;
                    else
                    {
                        // The comparison ignores case under the current culture, against the
                        // primary first and then each secondary.
                        if (string.Compare(_lstSMTPAddresses.PrimarySMTPAddress, newEmailAddress, true, CultureInfo.CurrentCulture) == 0)
                            errorUserMessage = string.Format(GetText(TextIDTheEmailAddressIsAlreadyAssignedToThisUser), newEmailAddress);

                        if (string.IsNullOrEmpty(errorUserMessage))
                        {
                            foreach (string secondarySMTPAddress in _lstSMTPAddresses.SecondarySMTPAddress)
                            {
                                if (string.Compare(secondarySMTPAddress, newEmailAddress, true, CultureInfo.CurrentCulture) == 0)
                                {
                                    errorUserMessage = string.Format(GetText(TextIDTheEmailAddressIsAlreadyAssignedToThisUser), newEmailAddress);
                                    break;
                                }
                            }
                        }

                        if (string.IsNullOrEmpty(errorUserMessage))
                        {
                            List<string> newSecondaryList = new List<string>(_lstSMTPAddresses.SecondarySMTPAddress);
                            newSecondaryList.Add(newEmailAddress);
                            _lstSMTPAddresses.SecondarySMTPAddress = newSecondaryList.ToArray();
                        }
                    }
                }

                // An error appears as a red row spanning all three columns at the top of the form.
                if (!string.IsNullOrEmpty(errorUserMessage))
                    _errorUserMessage.Text = string.Format(@"<tr><td colspan=""3"" width=""100%"" align=""center""><font color=""red"">{0}</font></td></tr>", errorUserMessage);
            }
            else
                _txtNewEmailAddress.Text = string.Empty;

            // Focus returns to the entry box whatever the outcome, so the next address can be
            // typed directly.
            ASPNetHelper.FocusControl(_txtNewEmailAddress);
        }

        /// <summary>
        /// Delete user
        /// </summary>
        private void btnDelete_Click(object sender, EventArgs e)
        {
            // Disabled-button guard, the same as in the other handlers.
            if (!_btnDelete.Enabled)
            {
                SMTPSecurityManager.Logout();
                return;
            }

            //-- delete row
            PluginUserList userList = new PluginUserList(new IPluginUser[]{CacheManager.GetUserList().GetUser(UniqueUserID)});
            // The user is taken from a one-entry list built around the cached user and marked
            // Deleted rather than removed. That list is then handed to SetUserList, and the dialog
            // closes with "DELETE:" plus the ID.
            ISMTPUser user = userList.GetUser(UniqueUserID) as ISMTPUser;
            user.UserType = UserTypeEnum.Deleted;

            //-- update stored list
            CacheManager.SetUserList(userList);

            //-- close dialog
            Close(@"DELETE:" + UniqueUserID);
        }

        /// <summary>
        /// Cancel
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Closes without a result, discarding every unsaved change made in the form.
            Close();
        }

        /// <summary>
        /// Save changes
        /// </summary>
        private void btnSaveChanges_Click(object sender, EventArgs e)
        {
            if (!_btnSaveChanges.Enabled)
            {
                SMTPSecurityManager.Logout();
                return;
            }

            // Leading and trailing spaces are dropped from the name and username before validation
            // and storage.
            string fullName = _txtName.Text.Trim();
            string username = _txtUsername.Text.Trim();
            string password = string.Empty;
            // The directory type read from the installation row decides whether password and
            // address fields are handled.
            UserDirectoryTypeEnum userDirectoryType = (UserDirectoryTypeEnum)((InstallationDetails.InstallationDataTable)CacheManager.GetInstallationDetails().Installation).Rows[0]["UserDirectoryType"];

            if (userDirectoryType == UserDirectoryTypeEnum.Database)
            {
                // The hidden field holds the password encrypted by the client script. It is
                // decrypted here and trimmed, and the visible box is then blanked.
                password = EncryptionProvider.Current.AsymmetricDecryptString(_hidPassword.Value).Trim();
                _txtPassword.Text = string.Empty;
                // Empty or watermark text means "unchanged". Edit mode keeps the stored password
                // as it is, and create mode keeps it empty, which fails the password check below.
                // Any other value goes through SMTPDatabaseUserDirectory.EncryptPassword before
                // being stored.
                if (password.Length == 0 || password == _txtPassword.WaterMarkText)
                    password = CreateNew ? @"" : ((DatabaseDirectoryUser)_user).Password;
                else
                    password = SMTPDatabaseUserDirectory.EncryptPassword(password);
            }

            string errorUserMessage = null;

            // Users of the target usergroup, which may be a newly chosen one. The duplicate checks
            // and the final save both use this list.
            PluginUserList userList = CacheManager.GetUserList(false).GetUsergroupUsers(UserUsergroupID);

            // A blank full name falls back to the username and is written back into the box.
            if (fullName.Length == 0)
                fullName = _txtName.Text = username;

            // Create mode checks addresses against every address in the list. The second list
            // leaves out the edited user's own addresses, so keeping an existing address doesn't
            // count as a clash.
            List<string> allPrimarySMTPAddresses = userList.GetAllSMTPAddresses();
            List<string> allInUsergroupPrimarySMTPAddresses = userList.GetAllSMTPAddressesExceptUniqueID(UniqueUserID);

            // The first failing check decides the message: username empty, username taken,
            // password missing, no primary address, primary address taken, placeholder policy,
            // then a secondary address taken.
            if (username.Length == 0)
            {
                errorUserMessage = GetText(TextIDPleaseEnterAUniqueUsername);
                ASPNetHelper.FocusControl(_txtUsername);
            }
            else if ((CreateNew && userList.Find(delegate(IPluginUser u) { return u.UsergroupID.Equals(UsergroupID) && Functions.StringCompareIgnoreCase(u.Username, username); }) != null) || userList.Find(delegate(IPluginUser u) { return !u.UniqueID.Equals(UniqueUserID) && Functions.StringCompareIgnoreCase(u.Username, username); }) != null)
            {
                // Reached when, in create mode, a user of the same group already has the name
                // (ignoring case), or when any other user ID in the list has it.
                errorUserMessage = @"" + GetText(TextIDThisUsernameIsAlreadyInUser) + @" " + GetText(TextIDPleaseEnterAUniqueUsername);
                ASPNetHelper.FocusControl(_txtUsername);
            }
            else if (userDirectoryType == UserDirectoryTypeEnum.Database && password.Length == 0)
            {
                errorUserMessage = GetText(TextIDPleaseEnterAPassword);
                ASPNetHelper.FocusControl(_txtPassword);
            }
            else if (string.IsNullOrEmpty(_lstSMTPAddresses.PrimarySMTPAddress))
            {
                errorUserMessage = GetText(TextIDPleaseEnterAtLeast1EmailAddress);
                ASPNetHelper.FocusControl(_txtNewEmailAddress);
            }
            else if ((CreateNew && allPrimarySMTPAddresses.Contains(_lstSMTPAddresses.PrimarySMTPAddress)) || allInUsergroupPrimarySMTPAddresses.Contains(_lstSMTPAddresses.PrimarySMTPAddress))
                errorUserMessage = string.Format(GetText(TextIDTheEmailAddressIsAlreadyAssignedToAnotherUser), _lstSMTPAddresses.PrimarySMTPAddress);
            else if (new Guid(_ddlPolicies.SelectedValue).Equals(PluginUsergroupConstants.GLOBAL_USERGROUPID))
                errorUserMessage = GetText(TextIDPleaseSelectAPolicy);
            else
            {
                // Because && binds tighter than ||, each secondary fails if it appears anywhere in
                // the list in create mode, or among the other users' addresses in either mode.
                foreach (string secondarySMTPAddress in _lstSMTPAddresses.SecondarySMTPAddress)
                {
                    if (CreateNew && allPrimarySMTPAddresses.Contains(secondarySMTPAddress) || allInUsergroupPrimarySMTPAddresses.Contains(secondarySMTPAddress))
                    {
                        errorUserMessage = string.Format(GetText(TextIDTheEmailAddressIsAlreadyAssignedToAnotherUser), secondarySMTPAddress);
                        break;
                    }
                }
            }

            // On failure the message is shown and nothing is written to the cache.
            if (!string.IsNullOrEmpty(errorUserMessage))
            {
                _errorUserMessage.Text = string.Format(@"<tr><td colspan=""3"" width=""100%"" align=""center""><font color=""red"">{0}</font></td></tr>", errorUserMessage);
                return;
            }

            //-- build required stuff to create row
            SecurityTypeEnum securityType = SecurityTypeEnum.User;

            // Maps the checked radio button to a level. If none is checked, the level stays User.
            if (_rdbSecurity[0].Checked)
                securityType = SecurityTypeEnum.NonInteractiveUser;
            else if (_rdbSecurity[1].Checked)
                securityType = SecurityTypeEnum.User;
            else if (_rdbSecurity[2].Checked)
                securityType = SecurityTypeEnum.UsergroupAdmin;
            else if (_rdbSecurity[3].Checked)
                securityType = SecurityTypeEnum.SolutionAdmin;

            //-- security type may only be changed within the rights of the current user
            SecurityTypeEnum currentUserSecurityType = SMTPSecurityManager.GetUserSecurityType();
            // The level is then limited by the viewer's own rights. A viewer below usergroup admin
            // can't change it at all. A usergroup admin can neither grant solution admin nor
            // change an existing solution admin. Example: a usergroup admin selecting solution
            // admin for a normal user keeps User.
            SecurityTypeEnum existingSecurityType = CreateNew ? SecurityTypeEnum.User : UserRow.SecurityType;

            if (currentUserSecurityType != SecurityTypeEnum.UsergroupAdmin && currentUserSecurityType != SecurityTypeEnum.SolutionAdmin)
                securityType = existingSecurityType;
            else if (currentUserSecurityType == SecurityTypeEnum.UsergroupAdmin && (securityType == SecurityTypeEnum.SolutionAdmin || existingSecurityType == SecurityTypeEnum.SolutionAdmin))
                securityType = existingSecurityType;

            // Filter flags are rebuilt from the checkboxes. A disabled, unchecked virus box
            // therefore clears the VirusFilter bit.
            UserStateEnum userState = UserStateEnum.None;
            if (_chkSPAMfilter.Checked) userState |= UserStateEnum.SpamFilter;
            if (_chkVIRUSfilter.Checked) userState |= UserStateEnum.VirusFilter;

            //-- merge into DB
            if (CreateNew)
            {
                // A new user is always built as a DatabaseDirectoryUser with a fresh ID, a
                // lower-cased username and UserTypeEnum.User. Policy, language and the limited
                // security level come from the form.
                _user = new DatabaseDirectoryUser(
                        Guid.NewGuid(),
                        username.ToLower(),
                        fullName,
                        password,
                        _lstSMTPAddresses.PrimarySMTPAddress,
                        _lstSMTPAddresses.SecondarySMTPAddress,
                        UserUsergroupID,
                        userState,
                        UserTypeEnum.User,
                        new Guid(_ddlPolicies.SelectedValue),
                        Guid.Empty,
                        _lngSelector.LanguageID,
                        securityType);
            }
            else
            {
                // Switches _user to the instance with the same ID in the usergroup list, so edits
                // land on the object that gets saved. If none matches, the cached row is used.
                Guid uniqueID = _user.UniqueID;
                foreach (ISMTPUser u in userList)
                    if (u.UniqueID == uniqueID)
                    {
                        _user = u;

                        break;
                    }

                // Applies any usergroup change stored in ViewState.
                _user.UsergroupID = UserUsergroupID;

                // For the database directory every field is written. For Active Directory only
                // filter state, policy, language and security level are written, since the name,
                // username and addresses aren't edited in that mode.
                if (userDirectoryType == UserDirectoryTypeEnum.Database)
                {
                    DatabaseDirectoryUser rowEx = _user as DatabaseDirectoryUser;

                    rowEx.Name = fullName;
                    rowEx.Username = username.ToLower();
                    rowEx.Password = password;
                    rowEx.PrimarySMTPAddress = _lstSMTPAddresses.PrimarySMTPAddress;
                    rowEx.SecondarySMTPAddresses = _lstSMTPAddresses.SecondarySMTPAddress;
                    rowEx.UserState = userState;
                    rowEx.PolicyGUID = new Guid(_ddlPolicies.SelectedValue);
                    rowEx.LanguageID = _lngSelector.LanguageID;
                    rowEx.SecurityType = securityType;
                }
                else if (userDirectoryType == UserDirectoryTypeEnum.ActiveDirectory)
                {
                    ActiveDirectoryUser rowEx = _user as ActiveDirectoryUser;

                    rowEx.UserState = userState;
                    rowEx.PolicyGUID = new Guid(_ddlPolicies.SelectedValue);
                    rowEx.LanguageID = _lngSelector.LanguageID;
                    rowEx.SecurityType = securityType;
                }
            }

            // Create mode always appends the user. Edit mode appends only when the user isn't
            // already in the list and its group differs from the dialog's UsergroupID, as after a
            // move to another group.
            if (CreateNew)
                userList.Add(_user);
            else if (!userList.Contains(_user) && _user.UsergroupID != UsergroupID)
                userList.Add(_user);

            //-- update stored list
            CacheManager.SetUserList(userList);

            //-- close dialog
            Close(@"SAVE:" + _user.UniqueID);
        }

        #endregion

        // Enable/Disable controls
        protected override void SetPageAdministrationState(bool adminAllowed)
        {
            // Do not disable when we are logged in as not administrator but it is our own uniqueid 
            bool IsUserIDofCurrent = UniqueUserID != Guid.Empty && UniqueUserID == SMTPSecurityManager.GetUserUniqueID();

            // Keep save button enabled as not administrator to change the current user

            base.SetPageAdministrationState(adminAllowed);

            // Viewers who aren't admins can still save, and change the password, on their own
            // mailbox. Every other field and button follows adminAllowed.
            if (_btnSaveChanges != null)
                _btnSaveChanges.Enabled = (adminAllowed ? true : IsUserIDofCurrent);
            
            // Null checks cover calls made before BuildPage has created the control, and the
            // delete button exists only in edit mode.
            if (_btnDelete != null)
                _btnDelete.Enabled = adminAllowed; // follow everything else

            // Name and username are AND-ed with their current state, so disabling them for other
            // directory types in OnInitializeDialog isn't undone here.
            if (_txtName != null)
                _txtName.Enabled = _txtName.Enabled && adminAllowed;

            if (_txtNewEmailAddress != null)
                _txtNewEmailAddress.Enabled = adminAllowed;

            if (_txtPassword != null)
                _txtPassword.Enabled = (adminAllowed ? true : IsUserIDofCurrent);

            if (_txtUsername != null)
                _txtUsername.Enabled = _txtUsername.Enabled && adminAllowed;

            if (_btnAddEmailAddress != null)
                _btnAddEmailAddress.Enabled = adminAllowed;

            if (_btnChangeUsergroup != null)
                _btnChangeUsergroup.Enabled = adminAllowed;

            if (_btnMakePrimarySMTPAddress != null)
                _btnMakePrimarySMTPAddress.Enabled = adminAllowed;

            if (_btnRemoveEmailAddress != null)
                _btnRemoveEmailAddress.Enabled = adminAllowed;

            if (_chkSPAMfilter != null)
                _chkSPAMfilter.Enabled = adminAllowed;
            
            if (_chkVIRUSfilter != null)
                _chkVIRUSfilter.Enabled = adminAllowed;

            if (_ddlPolicies != null)
                _ddlPolicies.Enabled = adminAllowed;
        }


        #region Events

        protected override void OnInitializeDialog()
        {
            // Runs when the dialog is opened. It requests a data bind, selects the details tab and
            // hides the nested change-usergroup dialog.
            DoDataBind = true;
            SetTabSelection(TabIDConfiguration);

            UserDirectoryTypeEnum userDirectoryType = (UserDirectoryTypeEnum)((InstallationDetails.InstallationDataTable)CacheManager.GetInstallationDetails().Installation).Rows[0]["UserDirectoryType"];

            _dlgChangeUsergroup.LanguageID = LanguageID;
            _dlgChangeUsergroup.Visible = _dlgChangeUsergroup.InitializeDialog = false;

            // The go-to-policy button is hidden in create mode, since there is no saved user whose
            // policy could be opened.
            _btnGoToPolicy.Visible = !CreateNew;

            // Name and username can be edited only with the database directory. With other
            // directories they are locked and deleting is hidden.
            if (userDirectoryType == UserDirectoryTypeEnum.Database)
            {
                _txtName.Enabled = true;
                _txtUsername.Enabled = true;

                ASPNetHelper.FocusControl(_txtName);
            }
            else
            {
                _txtName.Enabled = false;
                _txtUsername.Enabled = false;

                if (_btnDelete != null)
                    _btnDelete.Visible = false;
            }

            // The statistics and quarantine tabs appear only for an existing user seen by that
            // user or by an admin.
            if (ShowUserSpecificPlaceHolders)
            {
                _tabCtrl.TabVisibleState(TabIDStatistics, true);
                _tabCtrl.TabVisibleState(TabIDQuarantine, true);
            }
            else
            {
                _tabCtrl.TabVisibleState(TabIDStatistics, false);
                _tabCtrl.TabVisibleState(TabIDQuarantine, false);
            }

            // Fills the policy list on opening. Later postbacks keep its items, apart from the
            // rebuild after a usergroup change.
            BuildPolicySelector();
        }

        /// <summary>Pre-render  control</summary>
        protected override void OnPreRender(EventArgs e)
        {
            // Makes sure the controls exist before the data bind below touches them.
            EnsureChildControls();

            base.OnPreRender(e);

            // Binding happens only on the opening request, so later postbacks keep what the user
            // has entered.
            if (DoDataBind)
                BindData();

            //-- clear password
            _txtPassword.Text = string.Empty;

            // Sorts the policy items for display after they have been filled.
            if (_ddlPolicies != null)
                _ddlPolicies.Sort();
        }

        // set form elements to display actual data
        private void BindData()
        {
            // Clears every field first, so create mode starts blank and edit mode shows only
            // stored values.
            _lstSMTPAddresses.PrimarySMTPAddress = null;
            _lstSMTPAddresses.SecondarySMTPAddress = null;

            _txtName.Text = string.Empty;
            _txtUsername.Text = string.Empty;

            SecurityTypeEnum securityType = SecurityTypeEnum.User;

            if (!CreateNew)
            {
                _user = UserRow;

                _txtName.Text = _user.Name;
                _txtUsername.Text = _user.Username;

                _lstSMTPAddresses.PrimarySMTPAddress = _user.PrimarySMTPAddress;
                _lstSMTPAddresses.SecondarySMTPAddress = _user.SecondarySMTPAddresses;

                securityType = _user.SecurityType;

                //-- select correct security radio button
                _rdbSecurity[0].Checked = _rdbSecurity[1].Checked = _rdbSecurity[2].Checked = _rdbSecurity[3].Checked = false;
                // An OperatingSystem user is shown under the non-interactive button, and saving it
                // through this dialog changes its level to NonInteractiveUser.
                if (securityType == SecurityTypeEnum.NonInteractiveUser || securityType == SecurityTypeEnum.OperatingSystem)
                    _rdbSecurity[0].Checked = true;
                else if (securityType == SecurityTypeEnum.User)
                    _rdbSecurity[1].Checked = true;
                else if (securityType == SecurityTypeEnum.UsergroupAdmin)
                    _rdbSecurity[2].Checked = true;
                else if (securityType == SecurityTypeEnum.SolutionAdmin)
                    _rdbSecurity[3].Checked = true;

                // Records the user's group in ViewState, so later postbacks and the save handler
                // use it.
                UserUsergroupID = _user.UsergroupID;
                _lngSelector.LanguageID = _user.LanguageID;
            }
            else
            {
                // Create mode places a new user from the global group into the default usergroup
                // and takes the language default from that group.
                UserUsergroupID = UsergroupID == PluginUsergroupConstants.GLOBAL_USERGROUPID ? PluginUsergroupConstants.DEFAULT_USERGROUPID : UsergroupID;
                _lngSelector.LanguageID = CacheManager.GetUsergroups().GetUsergroup(UserUsergroupID).DefaultLanguageID;

                //-- select correct security radio button
                _rdbSecurity[0].Checked = _rdbSecurity[2].Checked = _rdbSecurity[3].Checked = false;
                _rdbSecurity[1].Checked = true;
            }

            //-- enable/disable security buttons
            SecurityTypeEnum userSecurityType = SMTPSecurityManager.GetUserSecurityType();
            // Normal and non-interactive viewers see neither the security row nor the
            // change-usergroup button. A usergroup admin sees the row without the solution-admin
            // option. If the edited user is a solution admin, all four buttons are disabled and
            // that option stays visible, so the level is shown but can't be changed.
            if (userSecurityType == SecurityTypeEnum.NonInteractiveUser || userSecurityType == SecurityTypeEnum.OperatingSystem || userSecurityType == SecurityTypeEnum.User)
            {
                _plcSecurity.Visible = false;
                _plcChangeUsergroup.Visible = false;
            }
            else if (userSecurityType == SecurityTypeEnum.UsergroupAdmin)
            {
                _plcSecurity.Visible = true;
                _rdbSecurity[3].Visible = false;
                _plcChangeUsergroup.Visible = false;

                if (securityType == SecurityTypeEnum.SolutionAdmin)
                {
                    _rdbSecurity[0].Enabled = _rdbSecurity[1].Enabled = _rdbSecurity[2].Enabled = _rdbSecurity[3].Enabled = false;
                    _rdbSecurity[3].Visible = true;
                }
            }
            else if (userSecurityType == SecurityTypeEnum.SolutionAdmin)
            {
                _plcSecurity.Visible = true;
                // Solution admins can move an existing user to another group unless exactly two
                // usergroups exist in the cache.
                _plcChangeUsergroup.Visible = !CreateNew && CacheManager.GetUsergroups().Count != 2;
            }
        }

        private void BuildPolicySelector()
        {
            // Rebuilt from scratch, so repeated calls don't duplicate items.
            _ddlPolicies.Items.Clear();

            ISMTPUser row = UserRow;
            bool found = false;

            // Lists the group's policies, taking the group from UserUsergroupID in create mode and
            // from the user row otherwise. The default policy is labelled with a common phrase
            // instead of its name.
            foreach (Common.Policy.Settings.PolicySettings policySettings in CacheManager.GetPolicyList().GetUsergroupPolicies(CreateNew ? UserUsergroupID : row.UsergroupID))
            {
                ListItem li = new ListItem(policySettings.IsDefault ? CommonPhrases.GetText(LanguageID, 35) : policySettings.Name, policySettings.PolicyGuid.ToString());

                // Only the first match is selected: the default policy in create mode, or the
                // user's current policy otherwise.
                if (!found)
                    li.Selected = found = CreateNew ? policySettings.IsDefault : policySettings.PolicyGuid == row.PolicyGUID;

                _ddlPolicies.Items.Add(li);
            }

            // If nothing matched, a blank first item carrying GLOBAL_USERGROUPID as its value is
            // selected. The save handler rejects that value with "Please select a policy".
            if (!found)
            {
                _ddlPolicies.Items.Insert(0, new ListItem(String.Empty, Convert.ToString(PluginUsergroupConstants.GLOBAL_USERGROUPID)));
                _ddlPolicies.SelectedIndex = 0;
            }
        }

        #endregion

        #region IGuideProvider Members

        void IGuideProvider.EmitGuideCommands(IGuideManager guideManager, Guid guideGuid)
        {
            // The tour switches to create mode and then scripts the arrow over the main fields
            // with waits and timed messages (in milliseconds). It ends by activating the cancel
            // button and turning off popups on an SMTPBasePage.
            if (guideGuid == GUIDE_BASIC_TOUR)
            {
                CreateNew = true;

                base.EmitGuideCommands(guideManager);
                guideManager.Wait(1000);
                guideManager.Move(guideManager.ArrowID, _txtName.ClientID, 400, 5);
                guideManager.SetVisible(guideManager.ArrowID);
                guideManager.ShowMessage(guideManager.HelpTextID, 
                    @"Here you can fill in basic information about a new mailbox." +
                     @"<br /><br />" + @"Such as Full name, UserName, Password and New e-mail address." +
                     @"<br/><br />" + @"Actually, these information are mandatory for creating a new mailbox.", 10000);

                guideManager.Move(guideManager.ArrowID, _txtUsername.ClientID, 400, 5);
                guideManager.Wait(1000);
                guideManager.Move(guideManager.ArrowID, _txtPassword.ClientID, 400, 5);
                guideManager.Wait(1000);
                guideManager.Move(guideManager.ArrowID, _txtNewEmailAddress.ClientID, 150, 5);
                guideManager.Wait(1000);
                guideManager.Move(guideManager.ArrowID, _chkSPAMfilter.ClientID);
                guideManager.ShowMessage(guideManager.HelpTextID,
                  @"Other information are predefined so you can change them if you wish but it is not necessary.", 10000);

                guideManager.Move(guideManager.ArrowID, _btnCancel.ClientID);
                guideManager.ShowMessage(guideManager.HelpTextID,
                  @"Now I am going to close this dialog and return to the previous page.", 5000);
                guideManager.Activate(_btnCancel, @"1");

                if (Page is SMTPBasePage)
                    (Page as SMTPBasePage).DisablePopUps = true;
            }
        }

        Triplet<Guid, string, string>[] IGuideProvider.GuideList
        {
            get
            {
                // Offers a single guide, the basic tour, with a localized name and start-page
                // text.
                return new Triplet<Guid, string, string>[]{
                    new Triplet<Guid, string, string>(GUIDE_BASIC_TOUR, SMTP.Administration.Resources.Text.IntroductionGuideTextResources.GetText(LanguageID, SMTP.Administration.Resources.Text.IntroductionGuideTextResources.TextIDGuideName), SMTP.Administration.Resources.Text.IntroductionGuideTextResources.GetText(LanguageID, SMTP.Administration.Resources.Text.IntroductionGuideTextResources.TextIDStartPage))
                };
            }
        }

        #endregion
    }
}
