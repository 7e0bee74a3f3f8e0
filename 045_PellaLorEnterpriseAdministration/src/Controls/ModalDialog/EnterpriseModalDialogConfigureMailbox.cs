/*
 * Runs a modal dialog that creates a new mailbox user or edits an existing one, and handles every
 * postback from its buttons. BuildPage assembles all child controls and the tab layout.
 * PostBuildPage sets the keyboard order and the permission-based enabling. OnInitializeDialog
 * prepares tabs and the policy list when the dialog is opened, and OnPreRender calls BindData to
 * load the fields only on that opening request. The address, usergroup and policy buttons edit
 * only the dialog's own controls; btnSaveChanges_Click validates everything, hands the values to
 * the abstract create or update methods, writes the user list back through EnterpriseCacheManager
 * and closes with a "SAVE:" or "DELETE:" result. State that must survive postbacks (create mode,
 * user id, target usergroup, tab flags) is kept in ViewState.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Policy.Settings;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Security;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.Web.Controls;
using PellaLor.Enterprise.Administration.Controls.Data.Statistics;
using PellaLor.Enterprise.Administration.Resources.Text;
using PellaLor.Enterprise.Data.Statistics.Visualization;
using PellaLor.Enterprise.Resources.Text;
using PellaLor.Enterprise.UserDirectory;
using PellaLor.Enterprise.UserDirectory.ActiveDirectory;
using PellaLor.Enterprise.UserDirectory.DatabaseDirectory;


namespace PellaLor.Enterprise.Administration.Controls.ModalDialog
{
    /// <summary>
    /// Abstract dialog base: derived classes supply the move-to-folder policy action id and do the
    /// actual creation or update of user objects, while this class owns the layout, validation and
    /// cache write-back.
    /// </summary>
    public abstract class EnterpriseModalDialogConfigureMailbox : SecureModalDialog, IGuideProvider
    {
        /// <summary>
        /// Identifier of the only guided tour this dialog offers; EmitGuideCommands acts only when
        /// it is handed this value.
        /// </summary>
        private static readonly Guid GUIDE_BASIC_TOUR = new Guid("{E4CBA5E4-38BF-4eb1-9062-CBA2143B950F}");
        /// <summary>
        /// Initial size applied by the constructor; CreateChildControls later replaces the height
        /// with 610 pixels.
        /// </summary>
        private const int DEFAULT_WIDTH_IN_PIXELS = 600;
        private const int DEFAULT_HEIGHT_IN_PIXELS = 550;

        /// <summary>
        /// Lazily loaded by UserRow. The save handler replaces it with the matching instance from
        /// the freshly fetched user list, so the object that is updated is the one written back.
        /// </summary>
        private IEnterpriseUser m_user;
        /// <summary>
        /// Filled only in create mode, by the Usergroup property, to supply default filter states
        /// for a new user.
        /// </summary>
        private IUsergroup m_usergroup;

        /// <summary>
        /// The Enabled flags of these buttons are set by SetPageAdministrationState, and each click
        /// handler checks its own button first and logs the session out if the click arrived for a
        /// button that was disabled.
        /// </summary>
        private ExImageButton _btnSaveChanges;
        private ExImageButton _btnCancel;
        private ExImageButton _btnDelete;
        private ExImageButton _btnChangeUsergroup;

        private TextBox _txtUsername;
        private TextBox _txtName;
        private ExImageButton _btnRemoveEmailAddress;
        /// <summary>
        /// Holds the plain text typed by the user; the save handler hashes it before passing it on,
        /// and treats empty or watermark text as "keep the current password".
        /// </summary>
        private ExSecureTextBox _txtPassword;
        private CheckBox _chkSPAMfilter;
        private CheckBox _chkVIRUSfilter;
        private SortableDropDownList _ddlPolicies;
        /// <summary>
        /// Sits inside the configuration table, so handlers put a complete table row with the red
        /// message into its Text rather than bare text; it starts empty on every request.
        /// </summary>
        private LiteralControl _errorUserMessage;
        private TextBox _txtNewEmailAddress;
        private ExImageButton _btnAddEmailAddress;
        private LanguageSelector _lngSelector;

        /// <summary>
        /// Tab indices equal the TabID constants below only because BuildPage adds the tabs in
        /// exactly that order.
        /// </summary>
        private TabCtrl _tabCtrl;
        private Control _plcConfiguration;
        private Control _plcStatistics;
        private Control _plcHelp;

        /// <summary>
        /// Four buttons in one radio group, in fixed order: 0 non-interactive mailbox, 1 normal
        /// user, 2 usergroup administrator, 3 solution administrator. BindData, the save handler
        /// and PostBuildPage all index them by these positions.
        /// </summary>
        private RadioButton[] _rdbSecurity;
        private const string RADIOGROUP_SECURITY = "RDBSECURITYGROUP";
        /// <summary>
        /// Wraps the whole user-type table row so BindData can hide the row as one unit.
        /// </summary>
        private Control _plcSecurity;

        /// <summary>
        /// These must track the order of the AddTab calls in BuildPage; adding or moving a tab
        /// there requires renumbering here.
        /// </summary>
        private const int TabIDConfiguration = 0;
        private const int TabIDStatistics = 1;
        private const int TabIDQuarantine = 2;
        private const int TabIDMoveToFolder = 3;
        private const int TabIDUserFilterSettings = 4;
        private const int TabIDHelp = 5;

        /// <summary>
        /// Nested dialog whose close result is the chosen usergroup id as a GUID string; it is
        /// hidden until the change-usergroup button opens it.
        /// </summary>
        private ModalDialogChangeUsergroup _dlgChangeUsergroup;
        private Control _plcChangeUsergroup;

        /// <summary>
        /// Holds the primary and secondary addresses across postbacks; the add, remove and
        /// make-primary buttons change only this control, and nothing is stored until Save is
        /// clicked.
        /// </summary>
        private MailboxEmailAddressListBox _lstSMTPAddresses;
        private ExImageButton _btnMakePrimarySMTPAddress;
        private ExImageButton _btnGoToPolicy;

        /// <summary>
        /// ViewState key for the usergroup the user will be saved into, which can differ from the
        /// dialog's UsergroupID after a change through the nested dialog.
        /// </summary>
        private const string VIEWSTATE_KEY_USERUSERGROUPID = "UGRPID";

        #region virtual_properties
        /// <summary>
        /// Returning Guid.Empty turns the move-to-folder tab off entirely, since
        /// ShowMoveToFolderTab then always yields false.
        /// </summary>
        protected abstract Guid MoveToFolderPolicyGuid { get; }
        #endregion

        #region abstract_methods
        /// <summary>
        /// Must return the new user object; the save handler adds it to the full user list and puts
        /// its UniqueID into the close result. Here username comes before name.
        /// </summary>
        protected abstract IEnterpriseDatabaseUser OnCreateNewDatabaseUser(string username, string name, string password, string primarySMTPAddress, string[] secondarySMTPAddress,
            Guid usergroupID, UserStateEnum state, UserTypeEnum userType, Guid policyGUID, Guid userConfigurationPolicyGUID,
            int languageID, SecurityTypeEnum securityType);
        /// <summary>
        /// Receives the instance taken from the list that will be written back. Unlike the create
        /// method, name comes before username in this signature.
        /// </summary>
        protected abstract void OnUpdateExistingDatabaseUser(IEnterpriseDatabaseUser user, string name, string username, string password, string primarySMTPAddress, string[] secondarySMTPAddress,
            UserStateEnum state, Guid policyGUID, int languageID, SecurityTypeEnum securityType, Guid usergroupID);
        /// <summary>
        /// Directory users get no name, username, password or address parameters, matching the
        /// dialog, which leaves those fields read-only for them.
        /// </summary>
        protected abstract void OnUpdateExistingActiveDirectoryUser(IEnterpriseActiveDirectoryUser user, UserStateEnum state,
            Guid policyGUID, int languageID, SecurityTypeEnum securityType, Guid usergroupID);
        #endregion

        #region constructors
        /// <summary>
        /// Only sets the default dialog size; all controls are built later in BuildPage.
        /// </summary>
        protected EnterpriseModalDialogConfigureMailbox()
		{
            this.Width = Unit.Pixel(DEFAULT_WIDTH_IN_PIXELS);
            this.Height = Unit.Pixel(DEFAULT_HEIGHT_IN_PIXELS);
		}
        #endregion

        #region properties
        /// <summary>
        /// True only when editing an existing user and the viewer is either that same user or
        /// allowed to administer; it gates the statistics, quarantine, move-to-folder and
        /// filter-settings tabs.
        /// </summary>
        private bool ShowUserSpecificPlaceHolders
        {
            get { return !((this.CreateNew)) && (this.UniqueUserID.Equals(EnterpriseSecurityManager.GetUserUniqueID()) || EnterpriseSecurityManager.IsAdministrationAllowed); }
        }

        /// <summary>
        /// Backed by a plain field, not ViewState, so it is false on each new request unless
        /// OnInitializeDialog sets it; OnPreRender then reloads the fields only on the request that
        /// opens the dialog and keeps posted values otherwise.
        /// </summary>
        private bool DoDataBind
        {
            get { return this.m_doDataBind; }
            set { this.m_doDataBind = value; }
        }
        private bool m_doDataBind;

        /// <summary>
        /// Decides once whether the user's policy uses the move-to-folder action and caches the
        /// answer in ViewState. It looks up the user's policy in the cached policy list and
        /// searches the inbound accept actions, then the inbound block actions, for an action with
        /// the matching id. Example: the accept list lacks it and the block list holds it at index
        /// 2, so FindIndex gives -1 and then 2, and true is cached.
        /// </summary>
        private bool ShowMoveToFolderTab
        {
            get
            {
                if (ShowUserSpecificPlaceHolders)
                {
                    // Copied into a local so the anonymous predicates below capture a plain value
                    // instead of calling the abstract property for each action.
                    Guid LOCAL_MOVETOFOLDER_POLICY_GUID = this.MoveToFolderPolicyGuid;
                    if (!LOCAL_MOVETOFOLDER_POLICY_GUID.Equals(Guid.Empty))
                    {
                        // Null means the answer has not been computed yet for this dialog
                        // instance's view state.
                        object showMoveToFolderTab = this.ViewState["ShowMoveToFolderTab"];
                        if (showMoveToFolderTab == null)
                        {
                            IEnterpriseUser userRow = this.UserRow;
                            if (userRow != null)
                            {
                                bool hasMoveToFolderAction = false;

                                // A policy id that is not in the cached list gives null here,
                                // which leaves the answer false.
                                PolicySettings po = EnterpriseCacheManager.GetPolicyList(true).GetPolicy(userRow.PolicyGUID);
                                if (po != null)
                                {
                                    hasMoveToFolderAction = po.GetAcceptActionsSettings(MailDirectionEnum.Inbound).FindIndex(delegate(PolicyActionSettings pas)
                                    {
                                        return (pas.PolicyActionGuid == LOCAL_MOVETOFOLDER_POLICY_GUID);
                                    }
                                        ) != -1;
                                    if (!hasMoveToFolderAction)
                                    {
                                        hasMoveToFolderAction = po.GetBlockActionsSettings(MailDirectionEnum.Inbound).FindIndex(delegate(PolicyActionSettings pas)
                                        {
                                            return (pas.PolicyActionGuid == LOCAL_MOVETOFOLDER_POLICY_GUID);
                                        }
                                        ) != -1;
                                    }
                                }

                                // Storing through the setter lets later postbacks skip the policy
                                // lookup; the cached answer stays as it is even if the policy
                                // dropdown is changed afterwards.
                                this.ShowMoveToFolderTab = hasMoveToFolderAction;
                                return hasMoveToFolderAction;
                            }
                            else
                            {
                                // No user found: false is returned without caching, so the next
                                // access tries the lookup again.
                                return false;
                            }
                        }
                        else
                        {
                            return Convert.ToBoolean(showMoveToFolderTab);
                        }
                    }
                }
                return false;
            }
            set
            {
                this.ViewState["ShowMoveToFolderTab"] = value;
            }
        }

        /// <summary>
        /// Same compute-once-then-cache pattern as ShowMoveToFolderTab, but against a fixed action
        /// id and under its own ViewState key, so the two answers are independent.
        /// </summary>
        private bool ShowQuarantineTab
        {
            get
            {
                if (ShowUserSpecificPlaceHolders)
                {
                    object showQuarantineTab = this.ViewState["showQuarantineTab"];
                    if (showQuarantineTab == null)
                    {
                        IEnterpriseUser userRow = this.UserRow;
                        if (userRow != null)
                        {
                            bool hasQuarantineAction = false;

                            // Fixed action identifier that each inbound accept or block action's
                            // PolicyActionGuid is compared against.
                            Guid QUARANTINE_POLICY_GUID = new Guid("724CF6BF-06F9-4398-A31F-493E39B0927F");
                            PolicySettings po = EnterpriseCacheManager.GetPolicyList(true).GetPolicy(userRow.PolicyGUID);
                            if (po != null)
                            {
                                hasQuarantineAction = po.GetAcceptActionsSettings(MailDirectionEnum.Inbound).FindIndex(delegate(PolicyActionSettings pas)
                                {
                                    return (pas.PolicyActionGuid == QUARANTINE_POLICY_GUID);
                                }
                                ) != -1;
                                if (!hasQuarantineAction)
                                {
                                    hasQuarantineAction = po.GetBlockActionsSettings(MailDirectionEnum.Inbound).FindIndex(delegate(PolicyActionSettings pas)
                                      {
                                          return (pas.PolicyActionGuid == QUARANTINE_POLICY_GUID);
                                      }
                                    ) != -1;
                                }
                            }

                            this.ShowQuarantineTab = hasQuarantineAction;
                            return hasQuarantineAction;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return Convert.ToBoolean(showQuarantineTab);
                    }
                }
                return false;
            }
            set
            {
                this.ViewState["showQuarantineTab"] = value;
            }
        }

        /// <summary>
        /// Read from ViewState first; on the first request it falls back to the secure query string
        /// and copies the value into ViewState so later postbacks no longer need the query. Missing
        /// in both places means edit mode. Convert.ToBoolean accepts "true" or "false" in any case
        /// and throws FormatException on other text.
        /// </summary>
        public bool CreateNew
        {
            get
            {
                object createNew = this.ViewState["createNew"];
                if (createNew != null)
                {
                    return Convert.ToBoolean(createNew);
                }
                else
                {
                    // The value from the query string is text, so it goes through the string
                    // overload of Convert.ToBoolean.
                    createNew = this.SecureQueryString["createNew"];
                    if (createNew != null)
                    {
                        this.CreateNew = Convert.ToBoolean(createNew);
                        return Convert.ToBoolean(createNew);
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            set
            {
                this.ViewState["createNew"] = value;
            }
        }

        /// <summary>
        /// Stored in ViewState as the 16-byte array form of the Guid. When only the query string
        /// has it, the Guid string constructor parses it (throwing FormatException on malformed
        /// text) and the setter caches it; absent or empty in both places yields Guid.Empty.
        /// </summary>
        public Guid UniqueUserID
        {
            get
            {
                Guid uniqueUserID = Guid.Empty;
                byte[] bytes = this.ViewState["uniqueUserID"] as byte[];
                if (bytes != null)
                {
                    uniqueUserID = new Guid(bytes);
                }
                else if (!string.IsNullOrEmpty(this.SecureQueryString["uniqueUserID"]))
                {
                    uniqueUserID = new Guid(this.SecureQueryString["uniqueUserID"]);
                    this.UniqueUserID = uniqueUserID;
                }
                return uniqueUserID;
            }
            set
            {
                this.ViewState["uniqueUserID"] = value.ToByteArray();
            }
        }

        /// <summary>
        /// Loads the edited user from the cached user list on first use and keeps it in m_user for
        /// the rest of the request. Yields null in create mode, when the id is empty, or when the
        /// lookup result is not an IEnterpriseUser.
        /// </summary>
        private IEnterpriseUser UserRow
        {
            get
            {
                if ((this.m_user == null) && !this.CreateNew && !this.UniqueUserID.Equals(Guid.Empty))
                {
                    this.m_user = EnterpriseCacheManager.GetUserList(true).GetUser(this.UniqueUserID) as IEnterpriseUser;
                }

                return this.m_user;
            }
        }

        /// <summary>
        /// Only resolved in create mode with a non-empty UsergroupID; BuildPage reads its
        /// DefaultUserState to preset the SPAM and virus checkboxes for a new user.
        /// </summary>
        private IUsergroup Usergroup
        {
            get
            {
                if (this.m_usergroup == null && this.CreateNew && !(this.UsergroupID.Equals(Guid.Empty)))
                {
                    this.m_usergroup = EnterpriseCacheManager.GetUsergroups(true).GetUsergroup(this.UsergroupID);
                }
                return this.m_usergroup;
            }
        }

        /// <summary>
        /// Precedence: a value saved in ViewState, then the edited user's own usergroup, then the
        /// dialog's UsergroupID. BindData and the nested dialog's close handler write it, and
        /// adding an address, building the policy list and saving all read it.
        /// </summary>
        private Guid UserUsergroupID
        {
            get
            {
                byte[] buf = this.ViewState[EnterpriseModalDialogConfigureMailbox.VIEWSTATE_KEY_USERUSERGROUPID] as byte[];
                if (buf != null)
                {
                    return new Guid(buf);
                }
                else
                {
                    IEnterpriseUser userRow = this.UserRow;
                    if (userRow != null)
                    {
                        return userRow.UsergroupID;
                    }
                    else
                    {
                        return this.UsergroupID;
                    }
                }
            }
            set
            {
                this.ViewState[EnterpriseModalDialogConfigureMailbox.VIEWSTATE_KEY_USERUSERGROUPID] = value.ToByteArray();
            }
        }
        #endregion

        #region methods
        /// <summary>
        /// Title is set here, before the base call, because BuildPage copies it into the header row
        /// as literal markup.
        /// </summary>
        protected override void CreateChildControls()
        {
            if (this.CreateNew)
            {
                this.Title = EnterpriseMailboxesTextResources.GetText(this.LanguageID, EnterpriseMailboxesTextResources.AddNewUser);
            }
            else
            {
                // Edit mode requires UserRow to resolve. The username is HTML-encoded because the
                // title is emitted as raw markup in the header cell.
                this.m_user = this.UserRow;
                this.Title = string.Format("{0} :: {1}",
                    EnterpriseMailboxesTextResources.GetText(this.LanguageID, EnterpriseMailboxesTextResources.EditUser),
                    Functions.HtmlEncode(this.m_user.Username)
                    );
            }

            // Replaces the 550-pixel default height from the constructor.
            this.Height = Unit.Pixel(610);

            base.CreateChildControls();
            // Marks the children as built so a later EnsureChildControls, such as the one in
            // OnPreRender, does not build them again.
            ChildControlsCreated = true;
        }

        protected override void BuildPage()
        {
            // Stays empty unless a handler on this request puts an error row into it.
            _errorUserMessage = new LiteralControl("");

            // Tabs are added in the order the TabID constants expect, from configuration at index
            // 0 to help at index 5.
            _tabCtrl = new TabCtrl();
            _tabCtrl.ID = "_tabCtrl";
            _tabCtrl.AddTab(EnterpriseMailboxesTextResources.GetText(this.LanguageID, EnterpriseMailboxesTextResources.TabConfiguration));
            _tabCtrl.AddTab(EnterpriseMailboxesTextResources.GetText(this.LanguageID, EnterpriseMailboxesTextResources.TabStatistics));
            // This tab carries its own link to the quarantine browse page for this user;
            // SetTabSelection also redirects there when index 2 is chosen.
            _tabCtrl.AddTab(EnterpriseMailboxesTextResources.GetText(this.LanguageID, EnterpriseMailboxesTextResources.TabQuarantine), "Quarantine/Browse.aspx?u=" + this.UniqueUserID.ToString());
            _tabCtrl.AddTab(EnterpriseMailboxesTextResources.GetText(this.LanguageID, EnterpriseMailboxesTextResources.TabQuarantine));
            _tabCtrl.AddTab(EnterpriseMailboxesTextResources.GetText(this.LanguageID, EnterpriseMailboxesTextResources.TabUserFilterSettings));
            _tabCtrl.AddTab(CommonPhrases.GetText(this.LanguageID, CommonPhrases.HelpLabel));
            _tabCtrl.Click += new TabCtrl.TabCtrlEventHandler(this._tabCtrl_Click);

            _plcConfiguration = new Control();
            _plcConfiguration.ID = "_plcConfiguration";

            _plcStatistics = new Control();
            _plcStatistics.ID = "_plcStatistics";

            _plcHelp = new Control();
            _plcHelp.ID = "_plcHelp";

            // Added to Controls further down but hidden by OnInitializeDialog; only the
            // change-usergroup button makes it visible and initializes it.
            _dlgChangeUsergroup = new ModalDialogChangeUsergroup();
            _dlgChangeUsergroup.ID = "_dlgChangeUsergroup";
            this._dlgChangeUsergroup.OnModalDialogClose += new ModalDialogResultEventHandler(this._dlgChangeUsergroup_OnModalDialogClose);

            _btnChangeUsergroup = new ExImageButton();
            _btnChangeUsergroup.ID = "_btnChangeUsergroup";
            _btnChangeUsergroup.Text = EnterpriseMailboxesTextResources.GetText(this.LanguageID, EnterpriseMailboxesTextResources.ChangeUsergroupButton);
            _btnChangeUsergroup.Click += new EventHandler(this._btnChangeUsergroup_Click);

            // The button and its spacer share one container so BindData can hide both with a
            // single Visible flag.
            _plcChangeUsergroup = new Control();
            _plcChangeUsergroup.ID = "_plcChangeUsergroup";
            _plcChangeUsergroup.Controls.Add(_btnChangeUsergroup);
            _plcChangeUsergroup.Controls.Add(new LiteralControl("&nbsp;"));

            _btnSaveChanges = new ExImageButton();
            _btnSaveChanges.ID = "_btnSaveChanges";
            _btnSaveChanges.Text = CommonPhrases.GetText(this.LanguageID, CommonPhrases.SaveChangesButton);
            _btnSaveChanges.Click += new EventHandler(btnSaveChanges_Click);

            _btnCancel = new ExImageButton();
            _btnCancel.ID = "_btnCancel";
            _btnCancel.Text = CommonPhrases.GetText(this.LanguageID, CommonPhrases.CancelButton);
            _btnCancel.Click += new EventHandler(btnCancel_Click);

            // The delete button exists only in edit mode, so _btnDelete stays null while creating,
            // and SetPageAdministrationState checks it for null.
            if (!this.CreateNew)
            {
                _btnDelete = new ExImageButton();
                _btnDelete.ID = "_btnDelete";
                _btnDelete.Text = CommonPhrases.GetText(this.LanguageID, CommonPhrases.DeleteButton);
                _btnDelete.Click += new EventHandler(btnDelete_Click);
            }
            
            _txtName = new TextBox();
            _txtName.ID = "_txtName";
            _txtName.Width = new Unit("100%");

            _txtUsername = new TextBox();
            _txtUsername.ID = "_txtUsername";
            _txtUsername.Width = new Unit("100%");

            // Password-mode box; the save handler compares its text with WaterMarkText so that
            // unchanged watermark text is not hashed as a new password.
            this._txtPassword = new ExSecureTextBox();
            this._txtPassword.ID = "_txtPassword";
            this._txtPassword.Width = new Unit("100%");
            this._txtPassword.TextMode = ExSecureTextBox.TextModeEnum.Password;

            this._lstSMTPAddresses = new MailboxEmailAddressListBox();
            this._lstSMTPAddresses.ID = "_lstSMTPAddresses";
            // Multiple selection is allowed: the remove button drops every selected address, while
            // make-primary uses only the first selection.
            this._lstSMTPAddresses.SelectionMode = ListSelectionMode.Multiple;
            this._lstSMTPAddresses.Width = new Unit(200);
            this._lstSMTPAddresses.Height = new Unit(75);

            this._btnMakePrimarySMTPAddress = new ExImageButton();
            this._btnMakePrimarySMTPAddress.ID = "_btnMakePrimarySMTPAddress";
            this._btnMakePrimarySMTPAddress.Text = EnterpriseMailboxesTextResources.GetText(this.LanguageID, EnterpriseMailboxesTextResources.MakePrimaryEmailAddressButton);
            this._btnMakePrimarySMTPAddress.Click += new EventHandler(btnMakePrimarySMTPAddress_Click);

            _txtNewEmailAddress = new TextBox();
            _txtNewEmailAddress.ID = "_txtNewEmailAddress";
            _txtNewEmailAddress.Width = new Unit(200);

            _btnAddEmailAddress = new ExImageButton();
            _btnAddEmailAddress.ID = "_btnAddEmailAddress";
            _btnAddEmailAddress.Text = CommonPhrases.GetText(this.LanguageID, CommonPhrases.AddButton);
            _btnAddEmailAddress.Click += new EventHandler(btnAddEmailAddress_Click);

            _btnRemoveEmailAddress = new ExImageButton();
            _btnRemoveEmailAddress.ID = "_btnRemove";
            _btnRemoveEmailAddress.Text = CommonPhrases.GetText(this.LanguageID, CommonPhrases.RemoveButton);
            _btnRemoveEmailAddress.Click += new EventHandler(btnRemove_Click);

            this._btnGoToPolicy = new ExImageButton();
            this._btnGoToPolicy.ID = "_btnGoToPolicy";
            this._btnGoToPolicy.Text = CommonPhrases.GetText(this.LanguageID, CommonPhrases.GotoPolicyTextLink);
            this._btnGoToPolicy.Click += new EventHandler(this._btnGoToPolicy_Click);

            _ddlPolicies = new SortableDropDownList();
            _ddlPolicies.ID = "_ddlPolicies";
            _ddlPolicies.Width = new Unit(200);

            // New users take the SPAM flag from the usergroup's DefaultUserState, existing users
            // from their own UserState. The mask test checks one bit: for SPAMActive|VIRUSActive,
            // masking with SPAMActive gives SPAMActive, so the box is checked. This needs
            // Usergroup in create mode and m_user in edit mode.
            _chkSPAMfilter = new CheckBox();
            _chkSPAMfilter.ID = "_chkSPAMfilter";
            _chkSPAMfilter.Checked = (this.CreateNew ?
                (this.Usergroup.DefaultUserState & UserStateEnum.SPAMActive) == UserStateEnum.SPAMActive : (this.m_user.UserState & UserStateEnum.SPAMActive) == UserStateEnum.SPAMActive);

            // Same flag test as the SPAM box, for the VIRUSActive bit.
            _chkVIRUSfilter = new CheckBox();
            _chkVIRUSfilter.ID = "_chkVIRUSfilter";
            _chkVIRUSfilter.Checked = (this.CreateNew ?
                (this.Usergroup.DefaultUserState & UserStateEnum.VIRUSActive) == UserStateEnum.VIRUSActive : (this.m_user.UserState & UserStateEnum.VIRUSActive) == UserStateEnum.VIRUSActive);

            _lngSelector = new LanguageSelector();
            _lngSelector.ID = "_lngSelector";

            // Array order is relied on elsewhere: index 0 non-interactive, 1 normal, 2 usergroup
            // administrator, 3 solution administrator.
            _rdbSecurity = new RadioButton[4];

            _rdbSecurity[0] = new RadioButton();
            _rdbSecurity[0].ID = "_rdbSecurityNonInteractive";
            _rdbSecurity[0].GroupName = RADIOGROUP_SECURITY;
            _rdbSecurity[0].Text = EnterpriseMailboxesTextResources.GetText(this.LanguageID, EnterpriseMailboxesTextResources.Mailbox);

            _rdbSecurity[1] = new RadioButton();
            _rdbSecurity[1].ID = "_rdbSecurityNormal";
            _rdbSecurity[1].GroupName = RADIOGROUP_SECURITY;
            _rdbSecurity[1].Text = EnterpriseMailboxesTextResources.GetText(this.LanguageID, EnterpriseMailboxesTextResources.User);

            _rdbSecurity[2] = new RadioButton();
            _rdbSecurity[2].ID = "_rdbSecurityUsergroupAdministrator";
            _rdbSecurity[2].GroupName = RADIOGROUP_SECURITY;
            _rdbSecurity[2].Text = EnterpriseMailboxesTextResources.GetText(this.LanguageID, EnterpriseMailboxesTextResources.UsergroupAdministrator);

            _rdbSecurity[3] = new RadioButton();
            _rdbSecurity[3].ID = "_rdbSecuritySolutionAdministrator";
            _rdbSecurity[3].GroupName = RADIOGROUP_SECURITY;
            _rdbSecurity[3].Text = EnterpriseMailboxesTextResources.GetText(this.LanguageID, EnterpriseMailboxesTextResources.SolutionAdministrator);

            // The security block builds its own complete table row so it fits into the
            // configuration table and disappears as a whole when hidden.
            _plcSecurity = new Control();
            _plcSecurity.ID = "_plcSecurity";
            _plcSecurity.Controls.Add(new LiteralControl("<tr>" +
                "<td style=\"white-space:nowrap;vertical-align:top;\">"));
            _plcSecurity.Controls.Add(new LiteralControl(EnterpriseMailboxesTextResources.GetText(this.LanguageID, EnterpriseMailboxesTextResources.UserType)));
            _plcSecurity.Controls.Add(new LiteralControl(":</td>" +
                "<td style=\"width:100%;\" colspan=\"2\">"));
            _plcSecurity.Controls.Add(_rdbSecurity[0]);
            _plcSecurity.Controls.Add(new LiteralControl("<br/>"));
            _plcSecurity.Controls.Add(_rdbSecurity[1]);
            _plcSecurity.Controls.Add(new LiteralControl("<br/>"));
            _plcSecurity.Controls.Add(_rdbSecurity[2]);
            _plcSecurity.Controls.Add(new LiteralControl("<br/>"));
            _plcSecurity.Controls.Add(_rdbSecurity[3]);
            _plcSecurity.Controls.Add(new LiteralControl("</td>" +
                "</tr>"));

            // Outer layout: a header row with the title, a row with the tab strip, a dotted
            // separator row, then one content cell that holds the three panels and the nested
            // dialog.
            this.Controls.Add(new LiteralControl("<table cellpadding=\"0\" cellspacing=\"0\" style=\"width:100%;border-width:0px;\">"));

            this.Controls.Add(new LiteralControl("<tr><td class=\"WorkSpaceHeaderTxt\" style=\"padding:4px;\">" + this.Title + "</td></tr><tr><td>"));

            this.Controls.Add(this._tabCtrl);

            this.Controls.Add(new LiteralControl("</td></tr><tr><td height=\"9\" style=\"height:9px;background-image:url('/img/hdot.gif');background-repeat:repeat-x;\"><img height=\"9\" src=\"/img/tdot.gif\" style=\"border-width:0px;\"/></td></tr>"));

            this.Controls.Add(new LiteralControl("<tr><td>"));

            this._plcConfiguration.Controls.Add(new LiteralControl("<table cellpadding=\"4\" cellspacing=\"4\" style=\"border-width:0px;width:100%;\">"));
            this._plcConfiguration.Controls.Add(this._errorUserMessage);

            this._plcConfiguration.Controls.Add(new LiteralControl("<tr><td nowrap>"));
            this._plcConfiguration.Controls.Add(new LiteralControl(EnterpriseMailboxesTextResources.GetText(this.LanguageID, EnterpriseMailboxesTextResources.Name)));
            this._plcConfiguration.Controls.Add(new LiteralControl(":</td><td width=\"100%\" colspan=\"2\">"));
            this._plcConfiguration.Controls.Add(_txtName);
            this._plcConfiguration.Controls.Add(new LiteralControl("</td></tr>"));

            this._plcConfiguration.Controls.Add(new LiteralControl("<tr><td nowrap>"));
            this._plcConfiguration.Controls.Add(new LiteralControl(EnterpriseMailboxesTextResources.GetText(this.LanguageID, EnterpriseMailboxesTextResources.Username)));
            this._plcConfiguration.Controls.Add(new LiteralControl(":</td><td width=\"100%\" colspan=\"2\">"));
            this._plcConfiguration.Controls.Add(_txtUsername);
            this._plcConfiguration.Controls.Add(new LiteralControl("</td></tr>"));

            // The password row exists only for a database user directory; other directories get no
            // password field here.
            if (EnterpriseCacheManager.GetInstallationDetails(true).UserDirectoryType == UserDirectoryTypeEnum.Database)
            {
                this._plcConfiguration.Controls.Add(new LiteralControl("<tr><td nowrap>"));
                this._plcConfiguration.Controls.Add(new LiteralControl(EnterpriseMailboxesTextResources.GetText(this.LanguageID, EnterpriseMailboxesTextResources.Password)));
                this._plcConfiguration.Controls.Add(new LiteralControl(":</td><td width=\"100%\" colspan=\"2\">"));
                this._plcConfiguration.Controls.Add(_txtPassword);
                this._plcConfiguration.Controls.Add(new LiteralControl("</td></tr>"));
            }

            this._plcConfiguration.Controls.Add(new LiteralControl("<tr><td nowrap valign=\"top\">"));
            this._plcConfiguration.Controls.Add(new LiteralControl(EnterpriseMailboxesTextResources.GetText(this.LanguageID, EnterpriseMailboxesTextResources.EmailAddress)));

            // With a database directory the address list is paired with remove and make-primary
            // buttons; otherwise the list alone spans both remaining columns.
            if (EnterpriseCacheManager.GetInstallationDetails(true).UserDirectoryType == UserDirectoryTypeEnum.Database)
            {
                this._plcConfiguration.Controls.Add(new LiteralControl(":</td><td>"));
                this._plcConfiguration.Controls.Add(this._lstSMTPAddresses);
                this._plcConfiguration.Controls.Add(new LiteralControl("</td><td width=\"100%\">"));
                this._plcConfiguration.Controls.Add(this._btnRemoveEmailAddress);
                this._plcConfiguration.Controls.Add(new LiteralControl("<br/>"));
                this._plcConfiguration.Controls.Add(this._btnMakePrimarySMTPAddress);
            }
            else
            {
                this._plcConfiguration.Controls.Add(new LiteralControl(":</td><td colspan=\"2\">"));
                this._plcConfiguration.Controls.Add(this._lstSMTPAddresses);
            }

            this._plcConfiguration.Controls.Add(new LiteralControl("</td></tr>"));

            // Adding new addresses is offered only for a database directory.
            if (EnterpriseCacheManager.GetInstallationDetails(true).UserDirectoryType == UserDirectoryTypeEnum.Database)
            {
                this._plcConfiguration.Controls.Add(new LiteralControl("<tr><td nowrap>"));
                this._plcConfiguration.Controls.Add(new LiteralControl(EnterpriseMailboxesTextResources.GetText(this.LanguageID, EnterpriseMailboxesTextResources.NewEmailAddress)));
                this._plcConfiguration.Controls.Add(new LiteralControl(":</td><td>"));
                this._plcConfiguration.Controls.Add(_txtNewEmailAddress);
                this._plcConfiguration.Controls.Add(new LiteralControl("</td><td width=\"100%\">"));
                this._plcConfiguration.Controls.Add(_btnAddEmailAddress);
                this._plcConfiguration.Controls.Add(new LiteralControl("</td></tr>"));
            }

            this._plcConfiguration.Controls.Add(new LiteralControl("<tr><td nowrap valign=\"top\">"));
            this._plcConfiguration.Controls.Add(new LiteralControl("<img src=\"img/pellaloricon.gif\" style=\"border-width:0px;\" align=\"absbottom\" alt=''/>&nbsp;" + EnterpriseMailboxesTextResources.GetText(this.LanguageID, EnterpriseMailboxesTextResources.AntiSpamCheck)));
            this._plcConfiguration.Controls.Add(new LiteralControl(":</td><td width=\"100%\" colspan=\"2\">"));
            this._plcConfiguration.Controls.Add(_chkSPAMfilter);
            this._plcConfiguration.Controls.Add(new LiteralControl("</td></tr>"));

            this._plcConfiguration.Controls.Add(new LiteralControl("<tr><td nowrap valign=\"top\">"));
            this._plcConfiguration.Controls.Add(new LiteralControl("<img src=\"img/virusfightericon.gif\" style=\"border-width:0px;\" align=\"absbottom\" alt=''/>&nbsp;" + EnterpriseMailboxesTextResources.GetText(this.LanguageID, EnterpriseMailboxesTextResources.AntiVirusCheck)));
            this._plcConfiguration.Controls.Add(new LiteralControl(":</td><td width=\"100%\" colspan=\"2\">"));
            this._plcConfiguration.Controls.Add(_chkVIRUSfilter);
            this._plcConfiguration.Controls.Add(new LiteralControl("</td></tr>"));

            // Policy row: dropdown plus a button that jumps to the policy page for the selected
            // policy.
            this._plcConfiguration.Controls.Add(new LiteralControl("<tr>" +
                "<td style=\"white-space:nowrap;vertical-align:top;\">"));
            this._plcConfiguration.Controls.Add(new LiteralControl(EnterpriseMailboxesTextResources.GetText(this.LanguageID, EnterpriseMailboxesTextResources.Policy)));
            this._plcConfiguration.Controls.Add(new LiteralControl(":</td>" +
                "<td>"));
            this._plcConfiguration.Controls.Add(_ddlPolicies);
            this._plcConfiguration.Controls.Add(new LiteralControl("</td>" +
                "<td width=\"100%\">"));
            this._plcConfiguration.Controls.Add(this._btnGoToPolicy);
            this._plcConfiguration.Controls.Add(new LiteralControl("</td>" +
                "</tr>"));

            this._plcConfiguration.Controls.Add(new LiteralControl("<tr>" +
                "<td style=\"white-space:nowrap;vertical-align:top;\">"));
            this._plcConfiguration.Controls.Add(new LiteralControl(EnterpriseMailboxesTextResources.GetText(this.LanguageID, EnterpriseMailboxesTextResources.Language)));
            this._plcConfiguration.Controls.Add(new LiteralControl(":</td>" +
                "<td style=\"width:100%;\" colspan=\"2\">"));
            this._plcConfiguration.Controls.Add(_lngSelector);
            this._plcConfiguration.Controls.Add(new LiteralControl("</td>" +
                "</tr>"));

            // The user-type row is placed inside the configuration table so it follows the
            // language row.
            this._plcConfiguration.Controls.Add(_plcSecurity);

            this._plcConfiguration.Controls.Add(new LiteralControl("</table>"));

            // Statistics graph covering one month up to an hour past midnight today. Example:
            // today at 00:00 gives EndDate 01:00 today and StartDate 00:00 one month earlier,
            // because StartDate is taken from EndDate's date part.
            GraphCacheEntry e = new GraphCacheEntry(this.UsergroupID);
            e.EndDate = DateTime.Today.AddHours(1);
            e.StartDate = e.EndDate.Date.AddMonths(-1);
            e.UniqueUserID = this.UniqueUserID;
            e.UsergroupID = this.UsergroupID;
            e.LanguageID = this.LanguageID;
            e.GraphType = GraphTypeEnum.IncomingMail;
            e.ShowRatio = true;
            // The image id is prefixed with this dialog's ClientID so it does not clash with other
            // controls on the page.
            this._plcStatistics.Controls.Add(new LiteralControl("<div style=\"text-align:center;\"><img src=\"" + GraphImageStreamer.CreateUrl(e) + "\" alt=\"" + StatisticsTextResource.GetText(this.LanguageID, StatisticsTextResource.NoGenericText) + "\" id=\"" + this.ClientID + "GraphImg\" style=\"width:450px;height:300px;\"/></div>"));

            // Help text: a bold add or edit heading with the main help paragraph, plus a second
            // paragraph only when editing.
            this._plcHelp.Controls.Add(new LiteralControl("<div style=\"padding:4px;\">" +
                "<b>" + (CreateNew ? EnterpriseMailboxesTextResources.GetText(this.LanguageID, EnterpriseMailboxesTextResources.AddNewUser) : EnterpriseMailboxesTextResources.GetText(this.LanguageID, EnterpriseMailboxesTextResources.EditUser)) + "</b><br/><br/>" +
                EnterpriseMailboxesTextResources.GetText(this.LanguageID, EnterpriseMailboxesTextResources.EditUserHelp) +
                (CreateNew ? "" :
                "<br/><br/>" +
                EnterpriseMailboxesTextResources.GetText(this.LanguageID, EnterpriseMailboxesTextResources.EditUserHelp2) +
                "</div>")));

            // All three panels are always in the tree; SetTabSelection decides which is visible.
            this.Controls.Add(this._plcConfiguration);
            this.Controls.Add(this._plcStatistics);
            this.Controls.Add(this._plcHelp);
            this.Controls.Add(this._dlgChangeUsergroup);

            this.Controls.Add(new LiteralControl("</td></tr>"));

            // Changing the usergroup and deleting make sense only for an existing user, so these
            // go into the bottom-left cell only in edit mode.
            if (!this.CreateNew)
            {
                this.LeftBottomCell.Controls.Add(this._plcChangeUsergroup);
                this.LeftBottomCell.Controls.Add(this._btnDelete);
            }
            this.RightBottomCell.Controls.Add(this._btnSaveChanges);
            this.RightBottomCell.Controls.Add(new LiteralControl("&nbsp;"));
            this.RightBottomCell.Controls.Add(this._btnCancel);

            this.Controls.Add(new LiteralControl("</table>"));
        }

        /// <summary>
        /// Numbers fields in keyboard order starting at 1. With a database directory the five text
        /// and add controls take 1 to 5 and the SPAM box gets 6; with another directory the SPAM
        /// box gets 1.
        /// </summary>
        protected override void PostBuildPage()
        {
            uint tabIndex = 0;
            if (EnterpriseCacheManager.GetInstallationDetails(true).UserDirectoryType == UserDirectoryTypeEnum.Database)
            {
                ASPNetHelper.SetControlTabIndex(_txtName, ++tabIndex);
                ASPNetHelper.SetControlTabIndex(_txtUsername, ++tabIndex);
                ASPNetHelper.SetControlTabIndex(_txtPassword, ++tabIndex);
                ASPNetHelper.SetControlTabIndex(_txtNewEmailAddress, ++tabIndex);
                ASPNetHelper.SetControlTabIndex(_btnAddEmailAddress, ++tabIndex);
                // Pressing Enter in the new-address box triggers the add button instead of the
                // dialog's default action.
                ASPNetHelper.RegisterDefaultButton(this._txtNewEmailAddress, this._btnAddEmailAddress.ClientID);
            }
            ASPNetHelper.SetControlTabIndex(this._chkSPAMfilter, ++tabIndex);
            ASPNetHelper.SetControlTabIndex(this._chkVIRUSfilter, ++tabIndex);
            ASPNetHelper.SetControlTabIndex(this._ddlPolicies, ++tabIndex);
            ASPNetHelper.SetControlTabIndex(this._rdbSecurity[0], ++tabIndex);
            ASPNetHelper.SetControlTabIndex(this._rdbSecurity[1], ++tabIndex);
            ASPNetHelper.SetControlTabIndex(this._rdbSecurity[2], ++tabIndex);
            ASPNetHelper.SetControlTabIndex(this._rdbSecurity[3], ++tabIndex);
            ASPNetHelper.SetControlTabIndex(_btnSaveChanges, ++tabIndex);
            ASPNetHelper.SetControlTabIndex(_btnCancel, ++tabIndex);

            // Enabling by permission is applied last, after all controls exist.
            SetPageAdministrationState();
        }

        /// <summary>
        /// Buffer is switched on and Redirect is called with endResponse false, so the current
        /// request finishes normally instead of being aborted.
        /// </summary>
        private void _btnGoToPolicy_Click(object sender, EventArgs e)
        {
            this.Page.Response.Buffer = true;
            this.Page.Response.Redirect("Policies.aspx?policyGUID=" + this._ddlPolicies.SelectedValue, false);
        }

        /// <summary>
        /// Makes the first selected address primary. If there is no primary yet, or the selection
        /// already is the primary, it is simply set. Otherwise the selection is removed from the
        /// list, made primary, and the old primary is appended to the secondaries. Example: primary
        /// a@x, secondaries b@x and c@x, select c@x; the result is primary c@x and secondaries b@x
        /// and a@x.
        /// </summary>
        private void btnMakePrimarySMTPAddress_Click(object sender, EventArgs e)
        {
            // A click on a button that was rendered disabled ends the session instead of being
            // acted on.
            if (!this._btnMakePrimarySMTPAddress.Enabled)
            {
                EnterpriseSecurityManager.Logout();
                return;
            }

            string[] selections = this._lstSMTPAddresses.Selections;
            if (selections.Length > 0)
            {
                string primary = this._lstSMTPAddresses.PrimarySMTPAddress;
                if ((primary == null) || (primary == selections[0]))
                {
                    this._lstSMTPAddresses.PrimarySMTPAddress = selections[0];
                }
                else
                {
                    this._lstSMTPAddresses.Remove(selections[0]);
                    this._lstSMTPAddresses.PrimarySMTPAddress = selections[0];

                    List<string> lst = new List<string>(this._lstSMTPAddresses.SecondarySMTPAddress);
                    lst.Add(primary);

                    this._lstSMTPAddresses.SecondarySMTPAddress = lst.ToArray();
                }
            }
        }

        /// <summary>
        /// A null result means the nested dialog was closed without a choice. Otherwise the GUID
        /// string becomes the target usergroup, and the policy list is rebuilt because the
        /// available policies depend on the usergroup.
        /// </summary>
        private void _dlgChangeUsergroup_OnModalDialogClose(object sender, ModalDialogResultEventArgs e)
        {
            if (e.Result != null)
            {
                Guid selectedUsergroup = new Guid(e.Result);
                this.UserUsergroupID = selectedUsergroup;
                this.BuildPolicySelector();
            }
        }

        /// <summary>
        /// Opens the nested dialog preselected with the current target usergroup and asks it to
        /// initialize itself on this request.
        /// </summary>
        private void _btnChangeUsergroup_Click(object sender, EventArgs e)
        {
            if (!this._btnChangeUsergroup.Enabled)
            {
                EnterpriseSecurityManager.Logout();
                return;
            }

            this._dlgChangeUsergroup.UsergroupID = this.UserUsergroupID;
            this._dlgChangeUsergroup.Visible = this._dlgChangeUsergroup.InitializeDialog = true;
        }

        private void _tabCtrl_Click(object sender, TabCtrl.TabCtrlEventArgs e)
        {
            this.SetTabSelection(_tabCtrl.SelectedIndex);
        }

        /// <summary>
        /// Shows the configuration or statistics panel, redirects for the quarantine,
        /// move-to-folder and filter-settings tabs, and shows help for the last tab. On a redirect
        /// neither panel nor help matches the index, so all of them are hidden.
        /// </summary>
        private void SetTabSelection(int idx)
        {
            this._tabCtrl.SelectedIndex = idx;

            this._plcConfiguration.Visible = (idx == TabIDConfiguration);
            this._plcStatistics.Visible = (idx == TabIDStatistics);

            if (idx == TabIDQuarantine)
            {
                this.Page.Response.Buffer = true;
                // Redirect with endResponse false, after turning on buffering, so the rest of this
                // handler and of the request still run.
                this.Page.Response.Redirect("Quarantine/Browse.aspx?u=" + this.UniqueUserID.ToString(), false);
            }

            if (idx == TabIDMoveToFolder)
            {
                this.Page.Response.Buffer = true;
                // The move-to-folder page receives both the user id and the policy currently
                // selected in the dropdown.
                this.Page.Response.Redirect("MoveToFolder/Browse.aspx?u=" + this.UniqueUserID.ToString() + "&p=" + this._ddlPolicies.SelectedValue, false);
            }

            if (idx == TabIDUserFilterSettings)
            {
                this.Page.Response.Buffer = true;
                this.Page.Response.Redirect(this.GetUserFilterSettingsGotoUrl(), false);
            }

            this._plcHelp.Visible = (idx == TabIDHelp);
        }

        /// <summary>
        /// Builds the policy-page link with a fixed tab index, this user's id and the policy
        /// currently selected in the dropdown.
        /// </summary>
        private string GetUserFilterSettingsGotoUrl()
        {
            return "Policies.aspx?tabID=" + 3 + "&puid=" + this.UniqueUserID + "&policyGUID=" + this._ddlPolicies.SelectedValue;
        }

        /// <summary>
        /// Removes every selected address. If that leaves no primary address, the first remaining
        /// secondary is promoted. Example: primary a, secondaries b and c, remove a; b becomes
        /// primary and c stays secondary.
        /// </summary>
        private void btnRemove_Click(object sender, EventArgs e)
        {
            if (!this._btnRemoveEmailAddress.Enabled)
            {
                EnterpriseSecurityManager.Logout();
                return;
            }

            foreach (string li in this._lstSMTPAddresses.Selections)
            {
                this._lstSMTPAddresses.Remove(li);
            }

            if (this._lstSMTPAddresses.PrimarySMTPAddress == null)
            {
                string[] lst = this._lstSMTPAddresses.SecondarySMTPAddress;
                if (lst.Length > 0)
                {
                    this._lstSMTPAddresses.Remove(lst[0]);
                    this._lstSMTPAddresses.PrimarySMTPAddress = lst[0];
                }
            }
        }

        private void btnAddEmailAddress_Click(object sender, EventArgs e)
        {
            if (!this._btnAddEmailAddress.Enabled)
            {
                EnterpriseSecurityManager.Logout();
                return;
            }

            string emailAddress = this._txtNewEmailAddress.Text.Trim().ToLower();
            if (emailAddress.Length > 0)
            {
                string userMessage = null;

                if (!MailStrategy.ValidateEmail(emailAddress))
                {
                    userMessage = EnterpriseMailboxesTextResources.GetText(this.LanguageID, EnterpriseMailboxesTextResources.MalformedEmailAddress);
                }
                else if (!EnterpriseCacheManager.GetUsergroups(true).GetUsergroup(this.UserUsergroupID).TopDomains.Contains(MailStrategy.SplitEmailAddress(emailAddress).Domain))
                {
                    userMessage = EnterpriseMailboxesTextResources.GetText(this.LanguageID, EnterpriseMailboxesTextResources.EmailAddressNotInTopDomain);
                }
                else
                {
                    // The input box is cleared once syntax and domain pass, before the duplicate
                    // checks, so a duplicate entry is cleared as well.
                    this._txtNewEmailAddress.Text = string.Empty;
                    // The first address ever added becomes the primary one.
                    if (this._lstSMTPAddresses.PrimarySMTPAddress == null)
                    {
                        this._lstSMTPAddresses.PrimarySMTPAddress = emailAddress;
                    }
                    else
                    {
                        // Case-insensitive comparison; the new address is already lower-case, but
                        // stored addresses may not be.
                        if (string.Compare(this._lstSMTPAddresses.PrimarySMTPAddress, emailAddress, true, CultureInfo.CurrentCulture) == 0)
                        {
                            userMessage = string.Format(EnterpriseMailboxesTextResources.GetText(this.LanguageID, EnterpriseMailboxesTextResources.EmailAddressAlreadyExists), emailAddress);
                        }

                        if (string.IsNullOrEmpty(userMessage))
                        {
                            // Only reached if the primary did not match, and stops at the first
                            // duplicate found among the secondaries.
                            foreach (string s in this._lstSMTPAddresses.SecondarySMTPAddress)
                            {
                                if (string.Compare(s, emailAddress, true, CultureInfo.CurrentCulture) == 0)
                                {
                                    userMessage = string.Format(EnterpriseMailboxesTextResources.GetText(this.LanguageID, EnterpriseMailboxesTextResources.EmailAddressAlreadyExists), emailAddress);
                                    break;
                                }
                            }
                        }

                        if (string.IsNullOrEmpty(userMessage))
                        {
                            List<string> lst = new List<string>(this._lstSMTPAddresses.SecondarySMTPAddress);
                            lst.Add(emailAddress);
                            this._lstSMTPAddresses.SecondarySMTPAddress = lst.ToArray();
                        }
                    }
                }

                // Any failed check shows one message row above the fields; the list stays
                // unchanged.
                if (!string.IsNullOrEmpty(userMessage))
                {
                    this._errorUserMessage.Text = string.Format("<tr><td colspan=\"3\" width=\"100%\" align=\"center\"><font color=\"red\">{0}</font></td></tr>", userMessage);
                }
            }
            else
            {
                this._txtNewEmailAddress.Text = string.Empty;
            }
            // Focus returns to the address box on every path so the next address can be typed
            // directly.
            ASPNetHelper.FocusControl(this._txtNewEmailAddress);
        }

        /// <summary>
        /// Wraps just the cached user in a one-item PluginUserList, sets its delete flag and hands
        /// that list to SetUserList. The close result "DELETE:" plus the user id tells the opener
        /// what happened.
        /// </summary>
        private void btnDelete_Click(object sender, EventArgs e)
        {
            if (!this._btnDelete.Enabled)
            {
                EnterpriseSecurityManager.Logout();
                return;
            }

            PluginUserList userList = new PluginUserList(new IPluginUser[] { EnterpriseCacheManager.GetUserList(true).GetUser(this.UniqueUserID) });
            IEnterpriseUser user = userList.GetUser(this.UniqueUserID) as IEnterpriseUser;

            user.SetDeleteFlag();
            EnterpriseCacheManager.SetUserList(userList, true);

            this.Close("DELETE:" + this.UniqueUserID);
        }

        /// <summary>
        /// Closes without a result, discarding all edits made in the dialog.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Validates all fields, works out the allowed security type and filter state, creates or
        /// updates the user through the abstract methods, writes the full user list back and closes
        /// with "SAVE:" plus the user id. Only the first failing check is reported, and nothing is
        /// saved when any check fails.
        /// </summary>
        private void btnSaveChanges_Click(object sender, EventArgs e)
        {
            if (!this._btnSaveChanges.Enabled)
            {
                EnterpriseSecurityManager.Logout();
                return;
            }

            string name = this._txtName.Text.Trim();
            string username = this._txtUsername.Text.Trim();
            string password = string.Empty;

            // The password is handled only for a database directory; it stays empty for other
            // directories, and the empty-password check below applies only to databases.
            UserDirectoryTypeEnum udt = EnterpriseCacheManager.GetInstallationDetails(true).UserDirectoryType;
            if (udt == UserDirectoryTypeEnum.Database)
            {
                password = this._txtPassword.Text;
                // Empty or watermark text keeps the stored password when editing; when creating it
                // leaves the password empty, which the empty-password check below rejects.
                if (password.Length == 0 || password == this._txtPassword.WaterMarkText)
                {
                    password = this.CreateNew ? string.Empty : (this.m_user as IEnterpriseDatabaseUser).Password;
                }
                else
                {
                    // A newly typed password is hashed before it reaches the create or update
                    // method.
                    password = Password.HashPassword(password);
                }
            }

            string userMessage = null;

            // This list is the one modified below and written back at the end.
            PluginUserList fullUserList = EnterpriseCacheManager.GetUserList(false);

            // An empty display name falls back to the username and is written back into the box as
            // well.
            if (name.Length == 0)
            {
                name = this._txtName.Text = username;
            }

            // The complete address set is used for collision checks when creating; the set that
            // excludes this user's own addresses is used when editing, so keeping an existing
            // address is not counted as a clash.
            List<string> allSMTPAddresses = fullUserList.GetAllSMTPAddresses();
            List<string> allSMTPAddressesExToUser = fullUserList.GetAllSMTPAddressesExceptUniqueID(this.UniqueUserID);

            // Check order: empty username, duplicate username in the same usergroup when creating,
            // username held by any other user (case-insensitive, any usergroup), empty database
            // password, empty primary address, primary address in use, placeholder policy
            // selected, secondary address in use.
            if (username.Length == 0)
            {
                userMessage = EnterpriseMailboxesTextResources.GetText(this.LanguageID, EnterpriseMailboxesTextResources.UsernameCannotBeEmpty);
                ASPNetHelper.FocusControl(this._txtUsername);
            }
            else if (this.CreateNew && fullUserList.Find(new Predicate<IPluginUser>(delegate(IPluginUser u)
                {
                    return u.UsergroupID.Equals(this.UsergroupID) && Functions.StringCompareIgnoreCase(u.Username, username);
                })) != null)
            {
                userMessage = EnterpriseMailboxesTextResources.GetText(this.LanguageID, EnterpriseMailboxesTextResources.UsernameInUse) + " " + EnterpriseMailboxesTextResources.GetText(this.LanguageID, EnterpriseMailboxesTextResources.UsernameCannotBeEmpty);
                ASPNetHelper.FocusControl(this._txtUsername);
            }
            else if (fullUserList.Find(new Predicate<IPluginUser>(
                delegate(IPluginUser u)
                {
                    return !u.UniqueID.Equals(this.UniqueUserID) && Functions.StringCompareIgnoreCase(u.Username, username);
                })) != null)
            {
                userMessage = EnterpriseMailboxesTextResources.GetText(this.LanguageID, EnterpriseMailboxesTextResources.UsernameInUse) + " " + EnterpriseMailboxesTextResources.GetText(this.LanguageID, EnterpriseMailboxesTextResources.UsernameCannotBeEmpty);
                ASPNetHelper.FocusControl(this._txtUsername);
            }
            else if (udt == UserDirectoryTypeEnum.Database && password.Length == 0)
            {
                userMessage = EnterpriseMailboxesTextResources.GetText(this.LanguageID, EnterpriseMailboxesTextResources.PasswordCannotBeEmpty);
                ASPNetHelper.FocusControl(this._txtPassword);
            }
            else if (string.IsNullOrEmpty(this._lstSMTPAddresses.PrimarySMTPAddress))
            {
                userMessage = EnterpriseMailboxesTextResources.GetText(this.LanguageID, EnterpriseMailboxesTextResources.PrimarySMTPAddressCannotBeEmpty);

                ASPNetHelper.FocusControl(this._txtNewEmailAddress);
            }
            else if ((this.CreateNew && allSMTPAddresses.Contains(this._lstSMTPAddresses.PrimarySMTPAddress)) || allSMTPAddressesExToUser.Contains(this._lstSMTPAddresses.PrimarySMTPAddress))
            {
                userMessage = string.Format(EnterpriseMailboxesTextResources.GetText(this.LanguageID, EnterpriseMailboxesTextResources.EmailAddressInUse), this._lstSMTPAddresses.PrimarySMTPAddress);
            }
            else if (new Guid(_ddlPolicies.SelectedValue).Equals(PluginUsergroupConstants.GLOBAL_USERGROUPID))
            {
                userMessage = EnterpriseMailboxesTextResources.GetText(this.LanguageID, EnterpriseMailboxesTextResources.UserCannotBeAssignedToGlobalUsergroup);
            }
            else
            {
                // Stops at the first secondary address already in use and names it in the message.
                foreach (string s in this._lstSMTPAddresses.SecondarySMTPAddress)
                {
                    // && binds tighter than ||, so this reads as (create mode and in the complete
                    // set) or (in the set excluding this user).
                    if (this.CreateNew && allSMTPAddresses.Contains(s) || allSMTPAddressesExToUser.Contains(s))
                    {
                        userMessage = string.Format(EnterpriseMailboxesTextResources.GetText(this.LanguageID, EnterpriseMailboxesTextResources.EmailAddressInUse), s);
                        break;
                    }
                }
            }

            // Errors are shown as a table row in the configuration panel, and the handler returns
            // before anything is changed.
            if (!string.IsNullOrEmpty(userMessage))
            {
                this._errorUserMessage.Text = string.Format("<tr><td colspan=\"3\" width=\"100%\" align=\"center\"><font color=\"red\">{0}</font></td></tr>", userMessage);
                return;
            }

            // The security type comes from the checked radio button and falls back to Normal when
            // none is checked.
            SecurityTypeEnum securityType = SecurityTypeEnum.Normal;
            if (this._rdbSecurity[0].Checked)
            {
                securityType = SecurityTypeEnum.NonInteractive;
            }
            else if (this._rdbSecurity[1].Checked)
            {
                securityType = SecurityTypeEnum.Normal;
            }
            else if (this._rdbSecurity[2].Checked)
            {
                securityType = SecurityTypeEnum.UsergroupAdministration;
            }
            else if (this._rdbSecurity[3].Checked)
            {
                securityType = SecurityTypeEnum.SolutionAdministration;
            }

            // New users start from Normal; for existing users None is treated as NonInteractive.
            SecurityTypeEnum currentSecurityType = SecurityTypeEnum.Normal;
            if (!this.CreateNew)
            {
                currentSecurityType = (this.m_user.SecurityType == SecurityTypeEnum.None) ? SecurityTypeEnum.NonInteractive : this.m_user.SecurityType;
            }

            // Only administrators may change the type, and a usergroup administrator may neither
            // grant solution administration nor change a user who already has it. Example: a
            // usergroup administrator picks solution administrator for a Normal user, and the type
            // reverts to Normal.
            SecurityTypeEnum editorSecurityType = EnterpriseSecurityManager.GetUserSecurityType();
            if (editorSecurityType != SecurityTypeEnum.SolutionAdministration && editorSecurityType != SecurityTypeEnum.UsergroupAdministration)
            {
                securityType = currentSecurityType;
            }
            else if (editorSecurityType == SecurityTypeEnum.UsergroupAdministration &&
                (securityType == SecurityTypeEnum.SolutionAdministration || currentSecurityType == SecurityTypeEnum.SolutionAdministration))
            {
                securityType = currentSecurityType;
            }

            // State starts from Inactive and gains one flag for each checked filter box.
            UserStateEnum state = UserStateEnum.Inactive;
            if (this._chkSPAMfilter.Checked)
            {
                state |= UserStateEnum.SPAMActive;
            }
            if (this._chkVIRUSfilter.Checked)
            {
                state |= UserStateEnum.VIRUSActive;
            }

            if (this.CreateNew)
            {
                // New users are stored with a lower-case username, UserTypeEnum.Normal, the target
                // usergroup and Guid.Empty as user-configuration policy.
                this.m_user = OnCreateNewDatabaseUser(username.ToLower(), name, password, this._lstSMTPAddresses.PrimarySMTPAddress, this._lstSMTPAddresses.SecondarySMTPAddress,
                    this.UserUsergroupID, state, UserTypeEnum.Normal, new Guid(this._ddlPolicies.SelectedValue), Guid.Empty,
                    this._lngSelector.LanguageID, securityType);
            }
            else
            {
                // Replaces m_user with the matching object from fullUserList so the update changes
                // the instance that is written back; if none matches, the cached instance is used.
                Guid userUniqueID = this.m_user.UniqueID;

                foreach (IEnterpriseUser usr in fullUserList)
                {
                    if (usr.UniqueID == userUniqueID)
                    {
                        this.m_user = usr;
                        break;
                    }
                }

                // The update method is chosen by directory type; the directory users' update
                // leaves name, username, password and addresses untouched.
                if (udt == UserDirectoryTypeEnum.Database)
                {
                    this.OnUpdateExistingDatabaseUser(this.m_user as IEnterpriseDatabaseUser, name, username.ToLower(), password, this._lstSMTPAddresses.PrimarySMTPAddress, this._lstSMTPAddresses.SecondarySMTPAddress, state,
                        new Guid(this._ddlPolicies.SelectedValue), this._lngSelector.LanguageID, securityType, this.UserUsergroupID);
                }
                else if (udt == UserDirectoryTypeEnum.ActiveDirectory)
                {
                    this.OnUpdateExistingActiveDirectoryUser(this.m_user as IEnterpriseActiveDirectoryUser, state, new Guid(this._ddlPolicies.SelectedValue), this._lngSelector.LanguageID, securityType,
                        this.UserUsergroupID);
                }
            }

            // Only a new user has to be added; an edited user is already part of fullUserList.
            if (this.CreateNew)
            {
                fullUserList.Add(m_user);
            }
            EnterpriseCacheManager.SetUserList(fullUserList, true);

            // The opener receives "SAVE:" followed by the saved user's id.
            this.Close("SAVE:" + this.m_user.UniqueID);
        }

        /// <summary>
        /// Enables controls by permission. Save and password stay usable for administrators and for
        /// users editing themselves; everything else needs administration rights. The name and
        /// username boxes are only narrowed when they are already enabled, so boxes that
        /// OnInitializeDialog disabled for directory users stay disabled. Null checks cover
        /// controls that have not been built and the delete button that is absent in create mode.
        /// </summary>
        protected override void SetPageAdministrationState(bool adminAllowed)
        {
            // Editing yourself means a non-empty id equal to the logged-in user's id.
            bool editSelf = ((this.UniqueUserID != Guid.Empty) && (this.UniqueUserID == EnterpriseSecurityManager.GetUserUniqueID()));
            bool virFgt = EnterpriseCacheManager.GetInstallationDetails(true).VIRUSfighterAvailable;

            base.SetPageAdministrationState(adminAllowed);
            if (this._btnSaveChanges != null)
            {
                this._btnSaveChanges.Enabled = adminAllowed || editSelf;
            }
            if (this._btnDelete != null)
            {
                this._btnDelete.Enabled = adminAllowed;
            }

            if (this._txtName != null && this._txtName.Enabled)
            {
                this._txtName.Enabled = adminAllowed;
            }
            if (this._txtNewEmailAddress != null)
            {
                this._txtNewEmailAddress.Enabled = adminAllowed;
            }
            if (this._txtPassword != null)
            {
                this._txtPassword.Enabled = adminAllowed || editSelf;
            }
            if (this._txtUsername != null && this._txtUsername.Enabled)
            {
                this._txtUsername.Enabled = adminAllowed;
            }
            if (this._btnAddEmailAddress != null)
            {
                this._btnAddEmailAddress.Enabled = adminAllowed;
            }
            if (this._btnChangeUsergroup != null)
            {
                this._btnChangeUsergroup.Enabled = adminAllowed;
            }
            if (this._btnMakePrimarySMTPAddress != null)
            {
                this._btnMakePrimarySMTPAddress.Enabled = adminAllowed;
            }
            if (this._btnRemoveEmailAddress != null)
            {
                this._btnRemoveEmailAddress.Enabled = adminAllowed;
            }
            if (this._chkSPAMfilter != null)
            {
                this._chkSPAMfilter.Enabled = adminAllowed;
            }
            if (this._chkVIRUSfilter != null)
            {
                // The virus box is disabled outright when the installation reports no
                // VIRUSfighter, regardless of rights.
                this._chkVIRUSfilter.Enabled = (!virFgt) ? false : adminAllowed;
            }
            if (this._ddlPolicies != null)
            {
                this._ddlPolicies.Enabled = adminAllowed;
            }
        }

        /// <summary>
        /// Prepares the dialog when it is opened: requests the data load in OnPreRender, selects
        /// the configuration tab, hides the nested dialog, sets field editability by directory type
        /// and tab visibility by viewer, then fills the policy list.
        /// </summary>
        protected override void OnInitializeDialog()
        {
            this.DoDataBind = true;

            this.SetTabSelection(EnterpriseModalDialogConfigureMailbox.TabIDConfiguration);
            UserDirectoryTypeEnum ide = EnterpriseCacheManager.GetInstallationDetails(true).UserDirectoryType;

            this._dlgChangeUsergroup.LanguageID = this.LanguageID;
            this._dlgChangeUsergroup.Visible = this._dlgChangeUsergroup.InitializeDialog = false;

            // The go-to-policy button is hidden when creating, since there is no saved user policy
            // to jump to.
            this._btnGoToPolicy.Visible = !this.CreateNew;

            if (ide == UserDirectoryTypeEnum.Database)
            {
                this._txtName.Enabled = true;
                this._txtUsername.Enabled = true;
                ASPNetHelper.FocusControl(this._txtName);
            }
            else
            {
                // ActiveDirectory --> NOT EDIT!
                this._txtName.Enabled = false;
                this._txtUsername.Enabled = false;
                this._btnDelete.Visible = false;
            }

            // User-specific tabs appear only when ShowUserSpecificPlaceHolders allows them; the
            // filter-settings tab also needs SupportUserFilterSettings, and BindData then narrows
            // the quarantine and move-to-folder tabs for existing users.
            if (ShowUserSpecificPlaceHolders)
            {
                this._tabCtrl.TabVisibleState(EnterpriseModalDialogConfigureMailbox.TabIDStatistics, true);
                this._tabCtrl.TabVisibleState(EnterpriseModalDialogConfigureMailbox.TabIDQuarantine, true);
                this._tabCtrl.TabVisibleState(EnterpriseModalDialogConfigureMailbox.TabIDMoveToFolder, true);
                this._tabCtrl.TabVisibleState(EnterpriseModalDialogConfigureMailbox.TabIDUserFilterSettings, WhitelabelConfiguration.SupportUserFilterSettings);
            }
            else
            {
                this._tabCtrl.TabVisibleState(EnterpriseModalDialogConfigureMailbox.TabIDStatistics, false);
                this._tabCtrl.TabVisibleState(EnterpriseModalDialogConfigureMailbox.TabIDQuarantine, false);
                this._tabCtrl.TabVisibleState(EnterpriseModalDialogConfigureMailbox.TabIDMoveToFolder, false);
                this._tabCtrl.TabVisibleState(EnterpriseModalDialogConfigureMailbox.TabIDUserFilterSettings, false);
            }

            this.BuildPolicySelector();
        }

        /// <summary>
        /// EnsureChildControls guarantees the fields exist before BindData touches them. The policy
        /// dropdown is sorted on every render, after BuildPolicySelector may have inserted its
        /// placeholder item.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            this.EnsureChildControls();
            base.OnPreRender(e);

            if (this.DoDataBind)
            {
                this.BindData();
            }

            if (this._ddlPolicies != null)
            {
                this._ddlPolicies.Sort();
            }
        }

        /// <summary>
        /// Clears the address list and text boxes, then fills them from the edited user or from
        /// usergroup defaults, and sets the visibility of the security and usergroup controls
        /// according to the logged-in user's security type.
        /// </summary>
        private void BindData()
        {
            this._lstSMTPAddresses.PrimarySMTPAddress = null;
            this._lstSMTPAddresses.SecondarySMTPAddress = null;
            this._txtName.Text = string.Empty;
            this._txtUsername.Text = string.Empty;

            SecurityTypeEnum mySecurityType = SecurityTypeEnum.None;

            if (!this.CreateNew)
            {
                this.m_user = this.UserRow;

                this._txtName.Text = m_user.Name;
                this._txtUsername.Text = m_user.Username;

                this._lstSMTPAddresses.PrimarySMTPAddress = m_user.PrimarySMTPAddress;
                this._lstSMTPAddresses.SecondarySMTPAddress = m_user.SecondarySMTPAddresses;

                mySecurityType = this.m_user.SecurityType;

                // All four radios are cleared first, so exactly one ends up checked for the known
                // types; None is shown as a non-interactive mailbox.
                this._rdbSecurity[0].Checked = this._rdbSecurity[1].Checked = this._rdbSecurity[2].Checked = this._rdbSecurity[3].Checked = false;
                if (mySecurityType == SecurityTypeEnum.None || mySecurityType == SecurityTypeEnum.NonInteractive)
                {
                    this._rdbSecurity[0].Checked = true;
                }
                else if (mySecurityType == SecurityTypeEnum.Normal)
                {
                    this._rdbSecurity[1].Checked = true;
                }
                else if (mySecurityType == SecurityTypeEnum.UsergroupAdministration)
                {
                    this._rdbSecurity[2].Checked = true;
                }
                else if (mySecurityType == SecurityTypeEnum.SolutionAdministration)
                {
                    this._rdbSecurity[3].Checked = true;
                }

                // Resets the target usergroup to the user's own group, dropping any choice from an
                // earlier nested-dialog change.
                this.UserUsergroupID = this.m_user.UsergroupID;
                this._lngSelector.LanguageID = this.m_user.LanguageID;

                // Quarantine and move-to-folder tabs are shown only when the user's policy
                // contains the matching inbound action.
                this._tabCtrl.TabVisibleState(EnterpriseModalDialogConfigureMailbox.TabIDQuarantine, this.ShowQuarantineTab);
                this._tabCtrl.TabVisibleState(EnterpriseModalDialogConfigureMailbox.TabIDMoveToFolder, this.ShowMoveToFolderTab);
            }
            else
            {
                // New users are never placed in the global usergroup: a global UsergroupID maps to
                // the default group, and the new user's language comes from that group's default.
                this.UserUsergroupID = (this.UsergroupID == PluginUsergroupConstants.GLOBAL_USERGROUPID) ? PluginUsergroupConstants.DEFAULT_USERGROUPID : this.UsergroupID;
                this._lngSelector.LanguageID = EnterpriseCacheManager.GetUsergroups(true).GetUsergroup(this.UserUsergroupID).DefaultLanguageID;

                this._rdbSecurity[0].Checked = this._rdbSecurity[2].Checked = this._rdbSecurity[3].Checked = false;
                this._rdbSecurity[1].Checked = true;
            }

            // Plain users see neither the security row nor the usergroup button. Usergroup
            // administrators see the row without the solution-administrator option, unless the
            // edited user already is one, in which case all radios are shown but disabled.
            // Solution administrators see everything, and the usergroup button when editing and
            // the usergroup count is not 2.
            SecurityTypeEnum adminSecurityType = EnterpriseSecurityManager.GetUserSecurityType();

            if (adminSecurityType == SecurityTypeEnum.None || adminSecurityType == SecurityTypeEnum.NonInteractive || adminSecurityType == SecurityTypeEnum.Normal)
            {
                this._plcSecurity.Visible = false;
                this._plcChangeUsergroup.Visible = false;
            }
            else if (adminSecurityType == SecurityTypeEnum.UsergroupAdministration)
            {
                this._plcSecurity.Visible = true;
                this._rdbSecurity[3].Visible = false;
                this._plcChangeUsergroup.Visible = false;

                if (mySecurityType == SecurityTypeEnum.SolutionAdministration)
                {
                    this._rdbSecurity[0].Enabled = this._rdbSecurity[1].Enabled = this._rdbSecurity[2].Enabled = this._rdbSecurity[3].Enabled = false;
                    this._rdbSecurity[3].Visible = true;
                }
            }
            else if (adminSecurityType == SecurityTypeEnum.SolutionAdministration)
            {
                this._plcSecurity.Visible = true;
                this._plcChangeUsergroup.Visible = !this.CreateNew && (EnterpriseCacheManager.GetUsergroups(true).Count != 2);
            }

            // Directory users whose UserType is not Normal get disabled security radios.
            if (!this.CreateNew && (EnterpriseCacheManager.GetInstallationDetails(true).UserDirectoryType == UserDirectoryTypeEnum.ActiveDirectory) && (((IEnterpriseUser)this.UserRow).UserType != UserTypeEnum.Normal))
            {
                // Auto-updated AD user
                this._rdbSecurity[0].Enabled = this._rdbSecurity[1].Enabled = this._rdbSecurity[2].Enabled = this._rdbSecurity[3].Enabled = false;
            }
        }

        /// <summary>
        /// Lists the policies of the target usergroup, labelling the default policy with common
        /// text. The first match is preselected: the default policy when creating, the user's
        /// current policy when editing. With no match, an empty placeholder holding
        /// GLOBAL_USERGROUPID is inserted at index 0, which the save handler rejects. Example:
        /// after moving a user to another usergroup the old policy is not listed, so the
        /// placeholder forces a new choice.
        /// </summary>
        private void BuildPolicySelector()
        {
            this._ddlPolicies.Items.Clear();

            IEnterpriseUser usr = this.UserRow;
            bool selected = false;

            foreach (PolicySettings ps in EnterpriseCacheManager.GetPolicyList(true).GetUsergroupPolicies(this.UserUsergroupID))
            {
                ListItem li = new ListItem(ps.IsDefault ? CommonPhrases.GetText(this.LanguageID, CommonPhrases.DefaultPolicyTextLink) : ps.Name, ps.PolicyGuid.ToString());
                if (!selected)
                {
                    // In create mode only ps.IsDefault is evaluated, so usr, which is null when
                    // creating, is never dereferenced.
                    li.Selected = selected = this.CreateNew ? ps.IsDefault : ps.PolicyGuid == usr.PolicyGUID;
                }

                this._ddlPolicies.Items.Add(li);
            }

            if (!selected)
            {
                this._ddlPolicies.Items.Insert(0, new ListItem(string.Empty, Convert.ToString(PluginUsergroupConstants.GLOBAL_USERGROUPID)));
                this._ddlPolicies.SelectedIndex = 0;
            }
        }
        #endregion

        #region IGuideProvider members
        /// <summary>
        /// Runs the basic tour in create mode: it emits the base guide commands, then moves the
        /// arrow across name, username, password, new address and SPAM box with timed help
        /// messages, and finally activates Cancel. Pop-ups are disabled on an EnterpriseBasePage.
        /// </summary>
        void IGuideProvider.EmitGuideCommands(IGuideManager guideManager, Guid guideGuid)
        {
            if (guideGuid == GUIDE_BASIC_TOUR)
            {
                this.CreateNew = true;
                this.EmitGuideCommands(guideManager);

                guideManager.Wait(1000);
                guideManager.Move(guideManager.ArrowID, this._txtName.ClientID, 400, 5);
                guideManager.SetVisible(guideManager.ArrowID);
                guideManager.ShowMessage(guideManager.HelpTextID, "Here you can fill in basic information about a new mailbox.<br /><br />Such as Full name, UserName, Password and New e-mail address.<br/><br />Actually, these information are mandatory for creating a new mailbox.", 10000);
                guideManager.Move(guideManager.ArrowID, this._txtUsername.ClientID, 400, 5);
                guideManager.Wait(1000);
                guideManager.Move(guideManager.ArrowID, this._txtPassword.ClientID, 400, 5);
                guideManager.Wait(1000);
                guideManager.Move(guideManager.ArrowID, this._txtNewEmailAddress.ClientID, 150, 5);
                guideManager.Wait(1000);
                guideManager.Move(guideManager.ArrowID, this._chkSPAMfilter.ClientID);
                guideManager.ShowMessage(guideManager.HelpTextID, "Other information are predefined so you can change them if you wish but it is not necessary.", 10000);
                guideManager.Move(guideManager.ArrowID, this._btnCancel.ClientID);
                guideManager.ShowMessage(guideManager.HelpTextID, "Now I am going to close this dialog and return to the previous page.", 5000);
                guideManager.Activate(this._btnCancel, "1");

                if (this.Page is EnterpriseBasePage)
                {
                    ((EnterpriseBasePage)this.Page).DisablePopUps = true;
                }
            }
        }

        /// <summary>
        /// Offers exactly one guide, the basic tour, with its title and description in the dialog's
        /// language.
        /// </summary>
        Triplet<Guid, string, string>[] IGuideProvider.GuideList
        {
            get
            {
                return new Triplet<Guid, string, string>[] {
                    new Triplet<Guid, string, string>(GUIDE_BASIC_TOUR, 
                        IntroductionGuideTextResources.GetText(this.LanguageID, IntroductionGuideTextResources.GuideBasicTour),
                        IntroductionGuideTextResources.GetText(this.LanguageID, IntroductionGuideTextResources.GuideBasicTourHowToMake1))
                    };
            }
        }
        #endregion
    }
}
