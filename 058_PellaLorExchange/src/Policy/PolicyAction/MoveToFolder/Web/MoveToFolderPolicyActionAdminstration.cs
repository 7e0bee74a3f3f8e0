/*
 * Builds and runs a tabbed web form for editing the settings of a move-to-folder policy action.
 * There is one tab each for mailboxes, shared (public) folders and contacts, plus a help tab.
 * CreateChildControls builds every control and the HTML table layout. OnInitializePluginControl
 * then fills the controls from the stored MoveToFolderPolicyActionSettings, and the PluginSettings
 * getter copies them back into that same object once ValidateSettings has accepted folder names
 * and retention days. Postback handlers keep dependent controls in step: folder-type radios lock,
 * unlock or hide the name field, and redelegation checkboxes open one shared user-choice dialog.
 * ChooseRedelegateUserChanged stores the chosen user per tab in ViewState, and a missing, unknown
 * or AllDomainUsers user disables the junk-email choice, falling back to the PellaLor folder.
 */
using PellaLor.Exchange.Policy.PolicyAction.MoveToFolder.Controls.ModalDialog;
using PellaLor.Common;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Web.Controls;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.Web;
using PellaLor.Common.Web.Controls;

using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace PellaLor.Exchange.Policy.PolicyAction.MoveToFolder.Web
{
    /// <summary>
    /// Sealed administration control for the move-to-folder action. LanguageID, UsergroupID,
    /// AdministrationAllowed and the stored settings used throughout are inherited members, not
    /// declared here.
    /// </summary>
    public sealed class MoveToFolderPolicyActionAdminstration : PolicyActionAdministration
    {
        /// <summary>
        /// Every folder-type radio on all three tabs (nine in total) is given this same group name
        /// in CreateChildControls.
        /// </summary>
        private const string RADIOBUTTON_GROUP = "RDBFOLDERTYPEGROUP";

        /// <summary>
        /// PluginUserList loaded by ServerInteraction
        /// </summary>
        internal PluginUserList PluginUserList
        {
            get
            {
                // The user list is cached in ViewState under "UserList", so it travels with the
                // page and is fetched from the server only once per form, not on every postback.
                // Anything stored in ViewState must be serializable by ASP.NET, so PluginUserList
                // has to be.
                PluginUserList list = this.ViewState["UserList"] as PluginUserList;
                if (list == null)
                {
                    // If the server returns null, nothing useful is cached, and the next read of
                    // this property asks the server again.
                    list = ServerInteraction.GetPluginUserList(UsergroupID);
                    this.ViewState["UserList"] = list;
                }
                return list;
            }
        }

        /// <summary>
        /// Gets and sets the id of the user user to whom to mails is redelegated when moved into PellaLor folder or JunkEmail folder.
        /// </summary>
        private Guid MailboxRedelegateUserID
        {
            get
            {
                // The GUID is kept as its 16-byte array form. A missing entry means no user has
                // been chosen yet and reads as Guid.Empty, which the checkbox handlers use to
                // decide whether to open the choose dialog at once.
                byte[] guidData = this.ViewState["MailboxRedelegateUserID"] as byte[];
                if (guidData == null)
                    return Guid.Empty;
                else
                    return new Guid(guidData);
            }
            set
            {
                // Every write stores an array, even for Guid.Empty. After the first write the
                // getter therefore never takes the missing-key branch again.
                this.ViewState["MailboxRedelegateUserID"] = value.ToByteArray();
            }
        }
        /// <summary>
        /// Gets and sets the user type of the user user to whom to mails is redelegated when moved into PellaLor folder or JunkEmail folder.
        /// </summary>
        private UserTypeEnum MailboxRedelegateUserType
        {
            get
            {
                // A missing entry reads as NotSpecified. ChooseRedelegateUserChanged treats
                // NotSpecified the same as AllDomainUsers when it decides whether the junk-email
                // radio may stay enabled.
                object o = this.ViewState["MailboxRedelegateUserType"];
                if (o == null)
                    return UserTypeEnum.NotSpecified;
                else
                    return (UserTypeEnum)Convert.ToByte(o);
            }
            set
            {
                // Stored as a byte, and the getter converts it back with Convert.ToByte. The enum
                // therefore round-trips only for values that fit in a byte.
                this.ViewState["MailboxRedelegateUserType"] = (byte)value;
            }
        }

        /// <summary>
        /// Gets and sets the id of the user user to whom to mails is redelegated when moved into PellaLor folder or JunkEmail folder.
        /// </summary>
        private Guid PublicFolderRedelegateUserID
        {
            get
            {
                // Same storage scheme as the mailbox user, but under its own ViewState key, so
                // each tab keeps its own redelegation user independently of the others.
                byte[] guidData = this.ViewState["PublicFolderRedelegateUserID"] as byte[];
                if (guidData == null)
                    return Guid.Empty;
                else
                    return new Guid(guidData);
            }
            set
            {
                this.ViewState["PublicFolderRedelegateUserID"] = value.ToByteArray();
            }
        }
        /// <summary>
        /// Gets and sets the user type of the user user to whom to mails is redelegated when moved into PellaLor folder or JunkEmail folder.
        /// </summary>
        private UserTypeEnum PublicFolderRedelegateUserType
        {
            get
            {
                // Missing entry reads as NotSpecified, which makes ChooseRedelegateUserChanged and
                // SetControlAdministrationStatusCallback refuse the shared-folder junk-email
                // choice.
                object o = this.ViewState["PublicFolderRedelegateUserType"];
                if (o == null)
                    return UserTypeEnum.NotSpecified;
                else
                    return (UserTypeEnum)Convert.ToByte(o);
            }
            set
            {
                this.ViewState["PublicFolderRedelegateUserType"] = (byte)value;
            }
        }

        /// <summary>
        /// Gets and sets the id of the user user to whom to mails is redelegated when moved into PellaLor folder or JunkEmail folder.
        /// </summary>
        private Guid ContactRedelegateUserID
        {
            get
            {
                // Contact-tab copy of the same GUID-as-bytes ViewState storage. It is cleared when
                // the contact redelegation box is unchecked.
                byte[] guidData = this.ViewState["ContactRedelegateUserID"] as byte[];
                if (guidData == null)
                    return Guid.Empty;
                else
                    return new Guid(guidData);
            }
            set
            {
                this.ViewState["ContactRedelegateUserID"] = value.ToByteArray();
            }
        }

        /// <summary>
        /// Type of the contact redelegation user, kept as a byte in ViewState. It gates the contact
        /// junk-email radio the same way the mailbox and shared-folder types gate theirs.
        /// </summary>
        private UserTypeEnum ContactRedelegateUserType
        {
            get
            {
                object o = this.ViewState["ContactRedelegateUserType"];
                if (o == null)
                    return UserTypeEnum.NotSpecified;
                else
                    return (UserTypeEnum)Convert.ToByte(o);
            }
            set
            {
                this.ViewState["ContactRedelegateUserType"] = (byte)value;
            }
        }

        #region Controls

        /// <summary>
        /// One dialog serves all three tabs. Its result is routed by whichever tab is selected when
        /// it closes, not by the button that opened it.
        /// </summary>
        private ModalDialogChooseRedelegateUser _dlgChooseRedelegateUser;
        /// <summary>
        /// Information box shown by ShowNoPublicFolderInfoMessage whenever a junk-email selection
        /// on any tab is forced back to the PellaLor folder.
        /// </summary>
        private ModalDialogMessageBox _dlgNoPublicFolder;

        // Mailbox tab
        private ExTextBox _txtMailboxFolderName;

        /// <summary>
        /// Discover PellaLor folder.
        /// </summary>
        private RadioButton _rdbMailboxPellaLorFolder;

        /// <summary>
        /// Junk email folder
        /// </summary>
        private RadioButton _rdbMailboxJunkEmailFolder;

        /// <summary>
        /// Selecting this radio is the only case in which the mailbox folder-name box is editable
        /// and checked by ValidateSettings.
        /// </summary>
        private RadioButton _rdbMailboxCustomFolder;

        /// <summary>
        /// Saved as MailboxMarkAsRead. Unlike the contact version it is never disabled by a
        /// redelegation checkbox.
        /// </summary>
        private CheckBox _chkMailboxMarkAsRead;

        /// <summary>
        /// Wraps only the mailbox folder-name text box, so hiding it for the junk-email choice
        /// hides the field while the intro text stays visible.
        /// </summary>
        private Control _plcMailboxFolderName;

        /// <summary>
        /// Retention checkbox, days box and postfix sit on one line. The days box is enabled only
        /// while the checkbox is ticked.
        /// </summary>
        private CheckBox _chkMailboxRetentionEnabled;
        private ExTextBox _txtMailboxRetentionDays;
        private LiteralControl _lblMailboxRetentionPostFix;

        /// <summary>
        /// Opens the shared choose-user dialog. It is enabled only while the mailbox redelegation
        /// checkbox is ticked.
        /// </summary>
        private ExImageButton _btnMailboxChooseRedelegateUser;
        private CheckBox _chkMailboxRedelegateUser;
        private CheckBox _chkMailboxRedelegateUserAddHeader;
        /// <summary>
        /// Shows the chosen user's name, or the italic not-redelegated text when no valid user is
        /// set.
        /// </summary>
        private Label _lblMailboxRedelegateUsername;

        // Public folders
        private ExTextBox _txtPublicFolderFolderName;

        /// <summary>
        /// Discover PellaLor folder.
        /// </summary>
        private RadioButton _rdbPublicFolderPellaLorFolder;

        /// <summary>
        /// Junk email folder
        /// </summary>
        private RadioButton _rdbPublicFolderJunkEmailFolder;

        /// <summary>
        /// Custom choice for shared folders; only then is the shared-folder name box editable and
        /// validated.
        /// </summary>
        private RadioButton _rdbPublicFolderCustomFolder;

        private CheckBox _chkPublicFolderMarkAsRead;

        /// <summary>
        /// Unlike the mailbox wrapper, this one also contains the folder-name intro text, so the
        /// junk-email choice hides both.
        /// </summary>
        private Control _plcPublicFolderFolderName;

        private CheckBox _chkPublicFolderRetentionEnabled;
        private ExTextBox _txtPublicFolderRetentionDays;
        private LiteralControl _lblPublicFolderRetentionPostFix;

        /// <summary>
        /// Shared-folder redelegation controls. The junk-email radio on this tab also depends on
        /// _chkPublicFolderRedelegateUser being ticked.
        /// </summary>
        private ExImageButton _btnPublicFolderChooseRedelegateUser;
        private CheckBox _chkPublicFolderRedelegateUser;
        private CheckBox _chkPublicFolderRedelegateUserAddHeader;
        private Label _lblPublicFolderRedelegateUsername;

        // Contact folder
        private ExTextBox _txtContactFolderName;

        /// <summary>
        /// Contact folder-type radios. All three are enabled only while contact redelegation is
        /// ticked.
        /// </summary>
        private RadioButton _rdbContactPellaLorFolder;
        private RadioButton _rdbContactJunkEmailFolder;
        private RadioButton _rdbContactCustomFolder;

        /// <summary>
        /// Contact mark-as-read lives in _plcContactPostProcessing and is hidden together with the
        /// folder-type block.
        /// </summary>
        private CheckBox _chkContactMarkAsRead;
        private Control _plcContactFolderName;

        /// <summary>
        /// Contact redelegation controls. Unticking the checkbox clears the contact user and hides
        /// the folder-type and post-processing blocks.
        /// </summary>
        private ExImageButton _btnContactChooseRedelegateUser;
        private CheckBox _chkContactRedelegateUser;
        private CheckBox _chkContactRedelegateUserAddHeader;
        private Label _lblContactRedelegateUsername;

        /// <summary>
        /// Both wrappers are shown only while contact redelegation is ticked, so without a
        /// redelegation user the tab shows just the intro and the redelegation options.
        /// </summary>
        private Control _plcContactFolderType;
        private Control _plcContactPostProcessing;

        /// <summary>
        /// Contact-specific help text, hidden together with the contact tab when the settings
        /// report that contacts cannot be filtered.
        /// </summary>
        private Literal _litHelpContancts;

        // Uncatched errors
        private LiteralControl _litErrorMsg;

        // Panels
        private Control _plcMailboxSettings;
        /// <summary>
        /// One panel per tab. SetVisibleTab shows exactly one of them, and each emits its own table
        /// rows into the outer table.
        /// </summary>
        private Control _plcPublicFolderSettings;
        private Control _plcContactSettings;
        private Control _plcHelp;

        /// <summary>
        /// The tab order added in CreateChildControls must match FolderLocationTabIdx, because
        /// SelectedIndex is compared against those values.
        /// </summary>
        private TabCtrl _tabCtrl;

        #endregion

        #region Constructor

        /// <summary>
        /// Parameterless constructor. Settings are then provided later through the base class.
        /// </summary>
        public MoveToFolderPolicyActionAdminstration()
            : base()
        {
        }

        /// <summary>
        /// Passes existing settings to the base class. CreateDefaultSettings is used only when none
        /// are loaded.
        /// </summary>
        public MoveToFolderPolicyActionAdminstration(ISettings settings)
            : base(settings)
        {
        }

        #endregion

        #region Overridden BasePluginAdministration members
        /// <summary>
        /// Enables or disables every editable control according to administrationAllowed, while
        /// still respecting the dependencies between controls. Disabled administration always
        /// leaves the controls it touches locked; allowed administration enables only what the
        /// current checkbox and user state permit.
        /// </summary>
        protected override void SetControlAdministrationStatusCallback(bool administrationAllowed)
        {
            // Folder-name boxes are only ever switched off here, never on. A box locked by
            // _rdbFolderType_CheckedChanged for the PellaLor or junk-email choice therefore stays
            // locked when administration is allowed.
            if (_txtMailboxFolderName.Enabled)
                _txtMailboxFolderName.Enabled = administrationAllowed;

            _rdbMailboxPellaLorFolder.Enabled = administrationAllowed;
            _rdbMailboxCustomFolder.Enabled = administrationAllowed;
            // On the mailbox tab, junk email is refused here only for an AllDomainUsers user. The
            // shared-folder line below also requires its redelegation box to be ticked.
            _rdbMailboxJunkEmailFolder.Enabled = administrationAllowed && (MailboxRedelegateUserType != UserTypeEnum.AllDomainUsers);

            _chkMailboxMarkAsRead.Enabled = administrationAllowed;

            _chkMailboxRedelegateUser.Enabled = administrationAllowed;
            // The choose button and add-header box follow the redelegation checkbox: disabled
            // whenever it is unticked, whatever administrationAllowed is.
            _btnMailboxChooseRedelegateUser.Enabled = _chkMailboxRedelegateUser.Checked ? administrationAllowed : false;
            _chkMailboxRedelegateUserAddHeader.Enabled = _chkMailboxRedelegateUser.Checked ? administrationAllowed : false;

            _chkMailboxRetentionEnabled.Enabled = administrationAllowed;
            // Example: administration allowed but retention unticked leaves the days box disabled,
            // so no stale value can be edited.
            _txtMailboxRetentionDays.Enabled = administrationAllowed && _chkMailboxRetentionEnabled.Checked;

            // Same one-way rule as the mailbox name box: only ever disabled, never re-enabled
            // here.
            if (_txtPublicFolderFolderName.Enabled)
                _txtPublicFolderFolderName.Enabled = administrationAllowed;

            _rdbPublicFolderPellaLorFolder.Enabled = administrationAllowed;
            // Shared-folder junk email needs three things: administration allowed, redelegation
            // ticked, and a user type other than AllDomainUsers.
            _rdbPublicFolderJunkEmailFolder.Enabled = administrationAllowed && _chkPublicFolderRedelegateUser.Checked && (PublicFolderRedelegateUserType != UserTypeEnum.AllDomainUsers);
            _rdbPublicFolderCustomFolder.Enabled = administrationAllowed;

            _chkPublicFolderRedelegateUser.Enabled = administrationAllowed;
            _btnPublicFolderChooseRedelegateUser.Enabled = _chkPublicFolderRedelegateUser.Checked ? administrationAllowed : false;
            _chkPublicFolderRedelegateUserAddHeader.Enabled = _chkPublicFolderRedelegateUser.Checked ? administrationAllowed : false;

            _chkPublicFolderRetentionEnabled.Enabled = administrationAllowed;
            _txtPublicFolderRetentionDays.Enabled = administrationAllowed && _chkPublicFolderRetentionEnabled.Checked;

            // On the contact tab every dependent control follows the contact redelegation checkbox
            // when administration is allowed, and is forced off otherwise.
            if (administrationAllowed)
            {
                // When redelegation is unticked these radios are disabled even though
                // administration is allowed, matching the hidden folder-type block.
                _rdbContactPellaLorFolder.Enabled = _chkContactRedelegateUser.Checked;
                _rdbContactJunkEmailFolder.Enabled = _chkContactRedelegateUser.Checked && (ContactRedelegateUserType != UserTypeEnum.AllDomainUsers);
                _rdbContactCustomFolder.Enabled = _chkContactRedelegateUser.Checked;

                _chkContactMarkAsRead.Enabled = _chkContactRedelegateUser.Checked;

                _btnContactChooseRedelegateUser.Enabled = _chkContactRedelegateUser.Checked;
                _chkContactRedelegateUserAddHeader.Enabled = _chkContactRedelegateUser.Checked;
            }
            else
            {
                // The contact name box is switched off only in this branch. When administration is
                // allowed its state is left to _rdbFolderType_CheckedChanged.
                _txtContactFolderName.Enabled = false;

                _rdbContactPellaLorFolder.Enabled = false;
                _rdbContactJunkEmailFolder.Enabled = false;
                _rdbContactCustomFolder.Enabled = false;

                _chkContactRedelegateUser.Enabled = false;
                _btnContactChooseRedelegateUser.Enabled = false;
                _chkContactRedelegateUserAddHeader.Enabled = false;
            }
        }

        /// <summary>
        /// Create default settings. This method is called when no settings is loaded.
        /// </summary>
        /// <returns>New created default settings</returns>
        protected override ISettings CreateDefaultSettings()
        {
            // Fresh settings object, used when nothing has been loaded. Its field values come from
            // MoveToFolderPolicyActionSettings itself.
            return new MoveToFolderPolicyActionSettings();
        }

        /// <summary>
        /// The getter writes the current control values into the settings object held by the base
        /// class and returns that same object, so reading it updates the stored settings.
        /// </summary>
        public override ISettings PluginSettings
        {
            get
            {
                // The as-cast yields the base settings object only when it is a
                // MoveToFolderPolicyActionSettings, which CreateDefaultSettings guarantees for
                // defaults.
                MoveToFolderPolicyActionSettings settings = base.PluginSettings as MoveToFolderPolicyActionSettings;
                // If none of the three radios is checked, the stored folder type is left as it
                // was.
                if (_rdbMailboxPellaLorFolder.Checked)
                    settings.MailboxMoveToFolderType = FolderTypeEnum.PellaLorFolder;
                else if (_rdbMailboxJunkEmailFolder.Checked)
                    settings.MailboxMoveToFolderType = FolderTypeEnum.JunkEmail;
                else if (_rdbMailboxCustomFolder.Checked)
                    settings.MailboxMoveToFolderType = FolderTypeEnum.Custom;
                // An unticked redelegation box saves Guid.Empty even if a user ID is still held in
                // ViewState. OnInitializePluginControl reads Guid.Empty back as unticked.
                settings.MailboxRedelegateToOtherUserUniqueID = _chkMailboxRedelegateUser.Checked ? MailboxRedelegateUserID : Guid.Empty;
                settings.MailboxRelegateToOtherUserAddHeader = _chkMailboxRedelegateUserAddHeader.Checked;
                // Saved trimmed. For the PellaLor choice the box holds "PellaLor", set by
                // _rdbFolderType_CheckedChanged.
                settings.MailboxMoveToFolderName = _txtMailboxFolderName.Text.Trim();
                settings.MailboxMarkAsRead = _chkMailboxMarkAsRead.Checked;
                settings.MailboxRetentionEnabled = _chkMailboxRetentionEnabled.Checked;
                // Days are written only while retention is ticked, so a disabled retention keeps
                // its previous day count in the object. Convert.ToInt32 throws on non-numeric
                // text, and ValidateSettings rejects such text first.
                if (settings.MailboxRetentionEnabled)
                    settings.MailboxRententionDays = Convert.ToInt32(_txtMailboxRetentionDays.Text);

                // Same three-way mapping for the shared-folder tab; no checked radio leaves the
                // stored type unchanged.
                if (_rdbPublicFolderPellaLorFolder.Checked)
                    settings.PublicFolderMoveToFolderType = FolderTypeEnum.PellaLorFolder;
                else if (_rdbPublicFolderJunkEmailFolder.Checked)
                    settings.PublicFolderMoveToFolderType = FolderTypeEnum.JunkEmail;
                else if (_rdbPublicFolderCustomFolder.Checked)
                    settings.PublicFolderMoveToFolderType = FolderTypeEnum.Custom;
                settings.PublicFolderRedelegateToOtherUserUniqueID = _chkPublicFolderRedelegateUser.Checked ? PublicFolderRedelegateUserID : Guid.Empty;
                settings.PublicFolderRelegateToOtherUserAddHeader = _chkPublicFolderRedelegateUserAddHeader.Checked;
                settings.PublicFolderMoveToFolderName = _txtPublicFolderFolderName.Text.Trim();
                settings.PublicFolderMarkAsRead = _chkPublicFolderMarkAsRead.Checked;
                settings.PublicFolderRetentionEnabled = _chkPublicFolderRetentionEnabled.Checked;
                if (settings.PublicFolderRetentionEnabled)
                    settings.PublicFolderRententionDays = Convert.ToInt32(_txtPublicFolderRetentionDays.Text);

                // Contact folder type, saved even when contact redelegation is off and the block
                // is hidden.
                if (_rdbContactPellaLorFolder.Checked)
                    settings.ContactMoveToFolderType = FolderTypeEnum.PellaLorFolder;
                else if (_rdbContactJunkEmailFolder.Checked)
                    settings.ContactMoveToFolderType = FolderTypeEnum.JunkEmail;
                else if (_rdbContactCustomFolder.Checked)
                    settings.ContactMoveToFolderType = FolderTypeEnum.Custom;

                settings.ContactMoveToFolderName = _txtContactFolderName.Text.Trim();
                settings.ContactMarkAsRead = _chkContactMarkAsRead.Checked;
                // The contact tab has no retention settings. Only the folder, mark-as-read and
                // redelegation values are saved.
                settings.ContactRedelegateToOtherUserUniqueID = _chkContactRedelegateUser.Checked ? ContactRedelegateUserID : Guid.Empty;
                settings.ContactRelegateToOtherUserAddHeader = _chkContactRedelegateUserAddHeader.Checked;

                return settings;
            }
            set
            {
                // The setter just hands the object to the base class. Controls are filled from it
                // later by OnInitializePluginControl.
                base.PluginSettings = value;
            }
        }
        #endregion

        #region Overridden ModuleInfo members

        /// <summary>
        /// Localized description looked up by the base LanguageID.
        /// </summary>
        public override string ModuleDescription
        {
            get
            {
                return MoveToFolderPolicyActionTextResource.GetText(base.LanguageID, (int)MoveToFolderPolicyActionTextResource.Index.PolicyActionDescription);
            }
        }

        /// <summary>
        /// Localized action name for the same language.
        /// </summary>
        public override string ModuleFullName
        {
            get
            {
                return MoveToFolderPolicyActionTextResource.GetText(base.LanguageID, (int)MoveToFolderPolicyActionTextResource.Index.PolicyActionName);
            }
        }

        /// <summary>
        /// The short name is the same text as the full name.
        /// </summary>
        public override string ModuleShortName
        {
            get
            {
                return this.ModuleFullName;
            }
        }
        #endregion

        /// <summary>
        /// Creates every control, wires each postback handler, then assembles the layout. The
        /// dialogs go first, then an outer table holding the error row, the tab row and the four
        /// tab panels. All text comes from the resource tables in the current LanguageID.
        /// </summary>
        protected override void CreateChildControls()
        {
            _litErrorMsg = new LiteralControl();
            _litErrorMsg.ID = "_litErrorMsg";

            _tabCtrl = new TabCtrl();
            _tabCtrl.ID = "_tabCtrl";
            // GetMultipleEntryText returns several entries for one index. Entries 0, 1 and 2
            // become the mailbox, shared-folder and contact tabs, in the order
            // FolderLocationTabIdx expects.
            _tabCtrl.AddTab(MoveToFolderPolicyActionTextResource.GetMultipleEntryText(LanguageID, (int)MoveToFolderPolicyActionTextResource.Index.Folder_Locations_TitleAlternative)[0]);
            _tabCtrl.AddTab(MoveToFolderPolicyActionTextResource.GetMultipleEntryText(LanguageID, (int)MoveToFolderPolicyActionTextResource.Index.Folder_Locations_TitleAlternative)[1]);
            _tabCtrl.AddTab(MoveToFolderPolicyActionTextResource.GetMultipleEntryText(LanguageID, (int)MoveToFolderPolicyActionTextResource.Index.Folder_Locations_TitleAlternative)[2]);
            // The fourth tab, index 3 (Help), takes its title from the common phrases rather than
            // this action's resources.
            _tabCtrl.AddTab(PellaLor.Common.Resources.Text.CommonPhrases.GetText(base.LanguageID, (int)PellaLor.Common.Resources.Text.CommonPhrases.Index.Help_TabTitle));
            // Clicking a tab only switches the visible panel through SetVisibleTab. No settings
            // are read or written.
            _tabCtrl.Click += new TabCtrl.TabCtrlEventHandler(_tabCtrl_Click);

            _dlgChooseRedelegateUser = new ModalDialogChooseRedelegateUser(this);
            _dlgChooseRedelegateUser.ID = "_dlgChooseRedelegateUser";
            // Hidden until _btnChooseRedelegateUser_Click shows it. Its close event feeds
            // ChooseRedelegateUserChanged.
            _dlgChooseRedelegateUser.Visible = false;
            _dlgChooseRedelegateUser.OnModalDialogClose += new ModalDialogResultEventHandler(_dlgChooseRedelegateUser_OnModalDialogClose);

            _rdbMailboxPellaLorFolder = new RadioButton();
            _rdbMailboxPellaLorFolder.ID = "_rdbMailboxPellaLorFolder";
            _rdbMailboxPellaLorFolder.GroupName = RADIOBUTTON_GROUP;
            _rdbMailboxPellaLorFolder.Text = MoveToFolderPolicyActionTextResource.GetText(LanguageID, (int)MoveToFolderPolicyActionTextResource.Index.Folder_Type_DiscoverFolder);
            // AutoPostBack makes every radio change post back at once, so
            // _rdbFolderType_CheckedChanged can lock, unlock or hide the name field on the server.
            _rdbMailboxPellaLorFolder.AutoPostBack = true;
            _rdbMailboxPellaLorFolder.CheckedChanged += new EventHandler(_rdbFolderType_CheckedChanged);

            _rdbMailboxJunkEmailFolder = new RadioButton();
            _rdbMailboxJunkEmailFolder.ID = "_rdbMailboxJunkEmailFolder";
            _rdbMailboxJunkEmailFolder.GroupName = RADIOBUTTON_GROUP;
            _rdbMailboxJunkEmailFolder.Text = MoveToFolderPolicyActionTextResource.GetText(LanguageID, (int)MoveToFolderPolicyActionTextResource.Index.Folder_Type_JunkEmail);
            _rdbMailboxJunkEmailFolder.AutoPostBack = true;
            _rdbMailboxJunkEmailFolder.CheckedChanged += new EventHandler(_rdbFolderType_CheckedChanged);

            _rdbMailboxCustomFolder = new RadioButton();
            _rdbMailboxCustomFolder.ID = "_rdbMailboxCustomFolder";
            _rdbMailboxCustomFolder.GroupName = RADIOBUTTON_GROUP;
            _rdbMailboxCustomFolder.Text = MoveToFolderPolicyActionTextResource.GetText(LanguageID, (int)MoveToFolderPolicyActionTextResource.Index.Folder_Type_Other);
            _rdbMailboxCustomFolder.AutoPostBack = true;
            _rdbMailboxCustomFolder.CheckedChanged += new EventHandler(_rdbFolderType_CheckedChanged);

            // Folder-name box. Editable only for the custom choice; forced to "PellaLor" for the
            // PellaLor choice.
            _txtMailboxFolderName = new ExTextBox();
            _txtMailboxFolderName.ID = "_txtMailboxFolderName";

            _chkMailboxMarkAsRead = new CheckBox();
            _chkMailboxMarkAsRead.ID = "_chkMailboxMarkAsRead";
            _chkMailboxMarkAsRead.Text = MoveToFolderPolicyActionTextResource.GetText(LanguageID, (int)MoveToFolderPolicyActionTextResource.Index.MarkAsRead);

            // Wrapper whose Visible flag hides or shows the name box as one unit.
            _plcMailboxFolderName = new Control();
            _plcMailboxFolderName.ID = "_plcMailboxFolderName";
            _plcMailboxFolderName.EnableViewState = true;

            // The retention text holds a checkbox label and a trailing postfix separated by '|'.
            // Example: "Keep for|days" gives checkbox text "Keep for" and postfix "days". The text
            // must contain a '|'; with none, IndexOf returns -1 and Substring throws.
            string txtRetentionDays = MoveToFolderPolicyActionTextResource.GetText(LanguageID, (int)MoveToFolderPolicyActionTextResource.Index.RetentionEnabled);
            int splitIdxRetentionDays = txtRetentionDays.IndexOf('|');

            _chkMailboxRetentionEnabled = new CheckBox();
            _chkMailboxRetentionEnabled.ID = "_chkMailboxRetentionEnabled";
            _chkMailboxRetentionEnabled.Text = txtRetentionDays.Substring(0, splitIdxRetentionDays);
            _chkMailboxRetentionEnabled.CheckedChanged += new EventHandler(_chkRetentionEnabled_CheckedChanged);
            // Posts back so _chkRetentionEnabled_CheckedChanged can enable or disable the days box
            // at once.
            _chkMailboxRetentionEnabled.AutoPostBack = true;

            _lblMailboxRetentionPostFix = new LiteralControl();
            _lblMailboxRetentionPostFix.ID = "_lblMailboxRetentionPostFix";
            // A '|' as the last character gives an empty postfix, so only the checkbox text and
            // the days box are shown.
            _lblMailboxRetentionPostFix.Text = (splitIdxRetentionDays == (txtRetentionDays.Length - 1)) ? "" : txtRetentionDays.Substring(splitIdxRetentionDays + 1);

            _txtMailboxRetentionDays = new ExTextBox();
            _txtMailboxRetentionDays.ID = "_txtMailboxRetentionDays";

            _btnMailboxChooseRedelegateUser = new ExImageButton();
            _btnMailboxChooseRedelegateUser.ID = "_btnMailboxChooseRedelegateUser";
            _btnMailboxChooseRedelegateUser.Text = MoveToFolderPolicyActionTextResource.GetText(LanguageID, (int)MoveToFolderPolicyActionTextResource.Index.ChooseRedelegateUser);
            // All three choose buttons share one click handler, which simply opens the shared
            // dialog.
            _btnMailboxChooseRedelegateUser.Click += new EventHandler(_btnChooseRedelegateUser_Click);

            _chkMailboxRedelegateUser = new CheckBox();
            _chkMailboxRedelegateUser.ID = "_chkMailboxRedelegateUser";
            // Posts back on change. Ticking with no stored user opens the dialog straight away.
            _chkMailboxRedelegateUser.AutoPostBack = true;
            _chkMailboxRedelegateUser.CheckedChanged += new EventHandler(_chkMailboxRedelegateUser_CheckedChanged);
            _chkMailboxRedelegateUser.Text = MoveToFolderPolicyActionTextResource.GetText(LanguageID, (int)MoveToFolderPolicyActionTextResource.Index.RedelegateTo);

            _chkMailboxRedelegateUserAddHeader = new CheckBox();
            _chkMailboxRedelegateUserAddHeader.ID = "_chkMailboxRedelegateUserAddHeader";
            _chkMailboxRedelegateUserAddHeader.Text = MoveToFolderPolicyActionTextResource.GetText(LanguageID, (int)MoveToFolderPolicyActionTextResource.Index.RedelegateTo_AddHeader);

            _lblMailboxRedelegateUsername = new Label();
            _lblMailboxRedelegateUsername.ID = "_lblMailboxRedelegateUsername";

            // Public folders
            _rdbPublicFolderPellaLorFolder = new RadioButton();
            _rdbPublicFolderPellaLorFolder.ID = "_rdbPublicFolderPellaLorFolder";
            _rdbPublicFolderPellaLorFolder.GroupName = RADIOBUTTON_GROUP;
            _rdbPublicFolderPellaLorFolder.Text = MoveToFolderPolicyActionTextResource.GetText(LanguageID, (int)MoveToFolderPolicyActionTextResource.Index.Folder_Type_DiscoverFolder);
            _rdbPublicFolderPellaLorFolder.AutoPostBack = true;
            _rdbPublicFolderPellaLorFolder.CheckedChanged += new EventHandler(_rdbFolderType_CheckedChanged);

            _rdbPublicFolderJunkEmailFolder = new RadioButton();
            _rdbPublicFolderJunkEmailFolder.ID = "_rdbPublicFolderJunkEmailFolder";
            _rdbPublicFolderJunkEmailFolder.GroupName = RADIOBUTTON_GROUP;
            _rdbPublicFolderJunkEmailFolder.Text = MoveToFolderPolicyActionTextResource.GetText(LanguageID, (int)MoveToFolderPolicyActionTextResource.Index.Folder_Type_JunkEmail);
            _rdbPublicFolderJunkEmailFolder.AutoPostBack = true;
            _rdbPublicFolderJunkEmailFolder.CheckedChanged += new EventHandler(_rdbFolderType_CheckedChanged);

            _rdbPublicFolderCustomFolder = new RadioButton();
            _rdbPublicFolderCustomFolder.ID = "_rdbPublicFolderCustomFolder";
            _rdbPublicFolderCustomFolder.GroupName = RADIOBUTTON_GROUP;
            _rdbPublicFolderCustomFolder.Text = MoveToFolderPolicyActionTextResource.GetText(LanguageID, (int)MoveToFolderPolicyActionTextResource.Index.Folder_Type_Other);
            _rdbPublicFolderCustomFolder.AutoPostBack = true;
            _rdbPublicFolderCustomFolder.CheckedChanged += new EventHandler(_rdbFolderType_CheckedChanged);

            _txtPublicFolderFolderName = new ExTextBox();
            _txtPublicFolderFolderName.ID = "_txtPublicFolderFolderName";

            _chkPublicFolderMarkAsRead = new CheckBox();
            _chkPublicFolderMarkAsRead.ID = "_chkPublicFolderMarkAsRead";
            _chkPublicFolderMarkAsRead.Text = MoveToFolderPolicyActionTextResource.GetText(LanguageID, (int)MoveToFolderPolicyActionTextResource.Index.MarkAsRead);

            _plcPublicFolderFolderName = new Control();
            _plcPublicFolderFolderName.ID = "_plcPublicFolderFolderName";
            _plcPublicFolderFolderName.EnableViewState = true;

            // The same resource text is fetched and split again for the shared-folder retention
            // line, with the same '|' rule.
            txtRetentionDays = MoveToFolderPolicyActionTextResource.GetText(LanguageID, (int)MoveToFolderPolicyActionTextResource.Index.RetentionEnabled);
            splitIdxRetentionDays = txtRetentionDays.IndexOf('|');

            _chkPublicFolderRetentionEnabled = new CheckBox();
            _chkPublicFolderRetentionEnabled.ID = "_chkPublicFolderRetentionEnabled";
            _chkPublicFolderRetentionEnabled.Text = txtRetentionDays.Substring(0, splitIdxRetentionDays);
            _chkPublicFolderRetentionEnabled.CheckedChanged += new EventHandler(_chkRetentionEnabled_CheckedChanged);
            _chkPublicFolderRetentionEnabled.AutoPostBack = true;

            _lblPublicFolderRetentionPostFix = new LiteralControl();
            _lblPublicFolderRetentionPostFix.ID = "_lblPublicFolderRetentionPostFix";
            _lblPublicFolderRetentionPostFix.Text = (splitIdxRetentionDays == (txtRetentionDays.Length - 1)) ? "" : txtRetentionDays.Substring(splitIdxRetentionDays + 1);

            _txtPublicFolderRetentionDays = new ExTextBox();
            _txtPublicFolderRetentionDays.ID = "_txtPublicFolderRetentionDays";

            _btnPublicFolderChooseRedelegateUser = new ExImageButton();
            _btnPublicFolderChooseRedelegateUser.ID = "_btnPublicFolderChooseRedelegateUser";
            _btnPublicFolderChooseRedelegateUser.Text = MoveToFolderPolicyActionTextResource.GetText(LanguageID, (int)MoveToFolderPolicyActionTextResource.Index.ChooseRedelegateUser);
            _btnPublicFolderChooseRedelegateUser.Click += new EventHandler(_btnChooseRedelegateUser_Click);

            _chkPublicFolderRedelegateUser = new CheckBox();
            _chkPublicFolderRedelegateUser.ID = "_chkPublicFolderRedelegateUser";
            _chkPublicFolderRedelegateUser.AutoPostBack = true;
            // Its handler differs from the mailbox one: unticking goes through
            // ChooseRedelegateUserChanged with Guid.Empty.
            _chkPublicFolderRedelegateUser.CheckedChanged += new EventHandler(_chkPublicFolderRedelegateUser_CheckedChanged);
            _chkPublicFolderRedelegateUser.Text = MoveToFolderPolicyActionTextResource.GetText(LanguageID, (int)MoveToFolderPolicyActionTextResource.Index.RedelegateTo);

            _chkPublicFolderRedelegateUserAddHeader = new CheckBox();
            _chkPublicFolderRedelegateUserAddHeader.ID = "_chkPublicFolderRedelegateUserAddHeader";
            _chkPublicFolderRedelegateUserAddHeader.Text = MoveToFolderPolicyActionTextResource.GetText(LanguageID, (int)MoveToFolderPolicyActionTextResource.Index.RedelegateTo_AddHeader);

            _lblPublicFolderRedelegateUsername = new Label();
            _lblPublicFolderRedelegateUsername.ID = "_lblPublicFolderRedelegateUsername";

            // Contacts
            _plcContactFolderType = new Control();
            // Contact wrappers are hidden by OnInitializePluginControl and
            // _chkContactRedelegateUser_CheckedChanged whenever contact redelegation is off.
            _plcContactFolderType.ID = "_plcContactFolderType";
            _plcContactFolderType.EnableViewState = true;

            _plcContactPostProcessing = new Control();
            _plcContactPostProcessing.ID = "_plcContactPostProcessing";
            _plcContactPostProcessing.EnableViewState = true;

            _rdbContactPellaLorFolder = new RadioButton();
            _rdbContactPellaLorFolder.ID = "_rdbContactPellaLorFolder";
            // Contact radios get the same group name and the same shared folder-type handler as
            // the other two tabs.
            _rdbContactPellaLorFolder.GroupName = RADIOBUTTON_GROUP;
            _rdbContactPellaLorFolder.Text = MoveToFolderPolicyActionTextResource.GetText(LanguageID, (int)MoveToFolderPolicyActionTextResource.Index.Folder_Type_DiscoverFolder);
            _rdbContactPellaLorFolder.AutoPostBack = true;
            _rdbContactPellaLorFolder.CheckedChanged += new EventHandler(_rdbFolderType_CheckedChanged);

            _rdbContactJunkEmailFolder = new RadioButton();
            _rdbContactJunkEmailFolder.ID = "_rdbContactJunkEmailFolder";
            _rdbContactJunkEmailFolder.GroupName = RADIOBUTTON_GROUP;
            _rdbContactJunkEmailFolder.Text = MoveToFolderPolicyActionTextResource.GetText(LanguageID, (int)MoveToFolderPolicyActionTextResource.Index.Folder_Type_JunkEmail);
            _rdbContactJunkEmailFolder.AutoPostBack = true;
            _rdbContactJunkEmailFolder.CheckedChanged += new EventHandler(_rdbFolderType_CheckedChanged);

            _rdbContactCustomFolder = new RadioButton();
            _rdbContactCustomFolder.ID = "_rdbContactCustomFolder";
            _rdbContactCustomFolder.GroupName = RADIOBUTTON_GROUP;
            _rdbContactCustomFolder.Text = MoveToFolderPolicyActionTextResource.GetText(LanguageID, (int)MoveToFolderPolicyActionTextResource.Index.Folder_Type_Other);
            _rdbContactCustomFolder.AutoPostBack = true;
            _rdbContactCustomFolder.CheckedChanged += new EventHandler(_rdbFolderType_CheckedChanged);

            _txtContactFolderName = new ExTextBox();
            _txtContactFolderName.ID = "_txtContactFolderName";

            _chkContactMarkAsRead = new CheckBox();
            _chkContactMarkAsRead.ID = "_chkContactMarkAsRead";
            _chkContactMarkAsRead.Text = MoveToFolderPolicyActionTextResource.GetText(LanguageID, (int)MoveToFolderPolicyActionTextResource.Index.MarkAsRead);

            _plcContactFolderName = new Control();
            _plcContactFolderName.ID = "_plcContactFolderName";
            _plcContactFolderName.EnableViewState = true;

            _btnContactChooseRedelegateUser = new ExImageButton();
            _btnContactChooseRedelegateUser.ID = "_btnContactChooseRedelegateUser";
            _btnContactChooseRedelegateUser.Text = MoveToFolderPolicyActionTextResource.GetText(LanguageID, (int)MoveToFolderPolicyActionTextResource.Index.ChooseRedelegateUser);
            _btnContactChooseRedelegateUser.Click += new EventHandler(_btnChooseRedelegateUser_Click);

            _chkContactRedelegateUser = new CheckBox();
            _chkContactRedelegateUser.ID = "_chkContactRedelegateUser";
            _chkContactRedelegateUser.AutoPostBack = true;
            // The contact handler also toggles the folder-type and post-processing blocks and the
            // contact radios.
            _chkContactRedelegateUser.CheckedChanged += new EventHandler(_chkContactRedelegateUser_CheckedChanged);
            _chkContactRedelegateUser.Text = MoveToFolderPolicyActionTextResource.GetText(LanguageID, (int)MoveToFolderPolicyActionTextResource.Index.RedelegateTo);

            _chkContactRedelegateUserAddHeader = new CheckBox();
            _chkContactRedelegateUserAddHeader.ID = "_chkContactRedelegateUserAddHeader";
            _chkContactRedelegateUserAddHeader.Text = MoveToFolderPolicyActionTextResource.GetText(LanguageID, (int)MoveToFolderPolicyActionTextResource.Index.RedelegateTo_AddHeader);

            _lblContactRedelegateUsername = new Label();
            _lblContactRedelegateUsername.ID = "_lblContactRedelegateUsername";

            // Help
            _litHelpContancts = new Literal();
            _litHelpContancts.ID = "_litHelpContancts";
            // Appended to the general help text in the help panel; OnInitializePluginControl hides
            // it when contacts are not supported.
            _litHelpContancts.Text = MoveToFolderPolicyActionTextResource.GetText(LanguageID, (int)MoveToFolderPolicyActionTextResource.Index.Folder_Locations_Help_Contacts);

            // Info box shown by ShowNoPublicFolderInfoMessage when a junk-email choice is replaced
            // by the PellaLor folder.
            _dlgNoPublicFolder = new ModalDialogMessageBox();
            // Fixed-size OK-only information dialog, hidden until ShowNoPublicFolderInfoMessage.
            _dlgNoPublicFolder.ID = "_dlgNoPublicFolder";
            _dlgNoPublicFolder.ButtonType = ModalDialogMessageBox.ButtonTypeEnum.OK;
            _dlgNoPublicFolder.MessageBoxType = ModalDialogMessageBox.MessageBoxTypeEnum.Information;
            _dlgNoPublicFolder.Width = Unit.Pixel(450);
            _dlgNoPublicFolder.Height = Unit.Pixel(100);
            _dlgNoPublicFolder.Message = MoveToFolderPolicyActionTextResource.GetText(LanguageID, (int)MoveToFolderPolicyActionTextResource.Index.Info_NoSharedFolder);
            _dlgNoPublicFolder.Visible = false;

            // The panel wrappers keep ViewState enabled, so their Visible state and children's
            // state survive postbacks.
            _plcMailboxSettings = new Control();
            _plcMailboxSettings.ID = "_plcMailboxSettings";
            _plcMailboxSettings.EnableViewState = true;

            _plcPublicFolderSettings = new Control();
            _plcPublicFolderSettings.ID = "_plcPublicFolderSettings";
            _plcPublicFolderSettings.EnableViewState = true;

            _plcContactSettings = new Control();
            _plcContactSettings.ID = "_plcContactSettings";
            _plcContactSettings.EnableViewState = true;

            _plcHelp = new Control();
            _plcHelp.ID = "_plcHelp";
            _plcHelp.EnableViewState = true;

            // Order matters: the dialogs are added before the opening table markup, so they render
            // outside the table. _litErrorMsg is added right after the table opens, so an error
            // row appears above the tabs.
            Controls.Add(_dlgChooseRedelegateUser);
            Controls.Add(_dlgNoPublicFolder);
            Controls.Add(new LiteralControl(@"<table cellspacing=""2"" cellpadding=""2"" style=""width:100%;border-width:0px;"">"));
            Controls.Add(_litErrorMsg);
            Controls.Add(new LiteralControl("<tr><td>"));
            Controls.Add(_tabCtrl);
            Controls.Add(new LiteralControl("</td></tr>"));
            // Mailbox settings panel
            Controls.Add(_plcMailboxSettings);
            // Public folder settings panel
            Controls.Add(_plcPublicFolderSettings);
            // Contact settings panel
            Controls.Add(_plcContactSettings);
            // Help panel
            Controls.Add(_plcHelp);
            // All four panels sit between the table open and close tags, so each panel's markup
            // must be whole table rows.
            Controls.Add(new LiteralControl("</table>"));

            // Mailbox
            _plcMailboxSettings.Controls.Add(new LiteralControl("<tr><td>" + MoveToFolderPolicyActionTextResource.GetText(LanguageID, (int)MoveToFolderPolicyActionTextResource.Index.Folder_Exchange_Intro) + "<br/><br/></td></tr>"));
            // Mailbox layout: a bordered cell with the three radios and the name field, then a
            // cell with redelegation options, then one with mark-as-read and retention.
            _plcMailboxSettings.Controls.Add(new LiteralControl(
                @"<tr><td style=""vertical-align:top;white-space:nowrap;border-style:dotted;border-width:1px;"">" + MoveToFolderPolicyActionTextResource.GetText(LanguageID, (int)MoveToFolderPolicyActionTextResource.Index.Folder_Type_Intro) + ":<br/>"));
            _plcMailboxSettings.Controls.Add(_rdbMailboxPellaLorFolder);
            _plcMailboxSettings.Controls.Add(new LiteralControl("<br/>"));
            _plcMailboxSettings.Controls.Add(_rdbMailboxJunkEmailFolder);
            _plcMailboxSettings.Controls.Add(new LiteralControl("<br/>"));
            _plcMailboxSettings.Controls.Add(_rdbMailboxCustomFolder);
            _plcMailboxSettings.Controls.Add(new LiteralControl("<br/><br/>" + MoveToFolderPolicyActionTextResource.GetText(LanguageID, (int)MoveToFolderPolicyActionTextResource.Index.Folder_Name_Intro) + "<br/>"));

            // The name box goes into its wrapper before the wrapper joins the panel. Only the box
            // hides for junk email; the intro text above it stays.
            _plcMailboxFolderName.Controls.Add(_txtMailboxFolderName);
            _plcMailboxSettings.Controls.Add(_plcMailboxFolderName);

            // Opens a nested table, so the choose button and the username label can sit side by
            // side in two cells.
            _plcMailboxSettings.Controls.Add(new LiteralControl(@"</td></tr><tr><td style=""height:10px;"">&nbsp;</td></tr><tr><td style=""vertical-align:top;white-space:nowrap;border-style:dotted;border-width:1px;""><table cellpadding=""2"" cellspacing=""2"" style=""border-width:0px;""><tr><td colspan=""2"">"
                + MoveToFolderPolicyActionTextResource.GetText(LanguageID, (int)MoveToFolderPolicyActionTextResource.Index.Folder_Options) + ":<br/>"));
            _plcMailboxSettings.Controls.Add(_chkMailboxRedelegateUser);
            _plcMailboxSettings.Controls.Add(new LiteralControl(@"</td></tr><tr><td style=""vertical-align:top;white-space:nowrap;"">"));
            _plcMailboxSettings.Controls.Add(_btnMailboxChooseRedelegateUser);
            _plcMailboxSettings.Controls.Add(new LiteralControl(@"</td><td style=""vertical-align:top;white-space:nowrap;margin-left:5px;"">"));
            _plcMailboxSettings.Controls.Add(_lblMailboxRedelegateUsername);
            _plcMailboxSettings.Controls.Add(new LiteralControl(@"</td></tr><tr><td style=""vertical-align:top;white-space:nowrap;"" colspan=""2"">"));
            _plcMailboxSettings.Controls.Add(_chkMailboxRedelegateUserAddHeader);
            _plcMailboxSettings.Controls.Add(new LiteralControl(@"</td></tr></table></td></tr><tr><td style=""height:10px;"">&nbsp;</td></tr><tr><td style=""vertical-align:top;white-space:nowrap;border-style:dotted;border-width:1px;"">"));
            _plcMailboxSettings.Controls.Add(_chkMailboxMarkAsRead);
            _plcMailboxSettings.Controls.Add(new LiteralControl(@"<br/>"));
            _plcMailboxSettings.Controls.Add(_chkMailboxRetentionEnabled);
            _plcMailboxSettings.Controls.Add(_txtMailboxRetentionDays);
            _plcMailboxSettings.Controls.Add(_lblMailboxRetentionPostFix);
            _plcMailboxSettings.Controls.Add(new LiteralControl(@"</td></tr>"));

            // Public folders
            _plcPublicFolderSettings.Controls.Add(new LiteralControl("<tr><td>" + MoveToFolderPolicyActionTextResource.GetText(LanguageID, (int)MoveToFolderPolicyActionTextResource.Index.Folder_Exchange_Intro) + "<br/><br/></td></tr>"));
            _plcPublicFolderSettings.Controls.Add(new LiteralControl(
                @"<tr><td style=""vertical-align:top;white-space:nowrap;border-style:dotted;border-width:1px;"">" + MoveToFolderPolicyActionTextResource.GetText(LanguageID, (int)MoveToFolderPolicyActionTextResource.Index.Folder_Type_Intro) + ":<br/>"));
            _plcPublicFolderSettings.Controls.Add(_rdbPublicFolderPellaLorFolder);
            _plcPublicFolderSettings.Controls.Add(new LiteralControl("<br/>"));
            _plcPublicFolderSettings.Controls.Add(_rdbPublicFolderJunkEmailFolder);
            _plcPublicFolderSettings.Controls.Add(new LiteralControl("<br/>"));
            _plcPublicFolderSettings.Controls.Add(_rdbPublicFolderCustomFolder);

            // On this tab the intro text goes inside the wrapper, so it hides together with the
            // box for the junk-email choice.
            _plcPublicFolderFolderName.Controls.Add(new LiteralControl("<br/><br/>" + MoveToFolderPolicyActionTextResource.GetText(LanguageID, (int)MoveToFolderPolicyActionTextResource.Index.Folder_Name_Intro) + "<br/>"));
            _plcPublicFolderFolderName.Controls.Add(_txtPublicFolderFolderName);
            _plcPublicFolderSettings.Controls.Add(_plcPublicFolderFolderName);

            _plcPublicFolderSettings.Controls.Add(new LiteralControl(@"</td></tr><tr><td style=""height:10px;"">&nbsp;</td><tr><td style=""vertical-align:top;white-space:nowrap;border-style:dotted;border-width:1px;""><table cellpadding=""2"" cellspacing=""2"" style=""border-width:0px;""><tr><td colspan=""2"">"
                + MoveToFolderPolicyActionTextResource.GetText(LanguageID, (int)MoveToFolderPolicyActionTextResource.Index.Folder_Options) + ":<br/>"));
            _plcPublicFolderSettings.Controls.Add(_chkPublicFolderRedelegateUser);
            _plcPublicFolderSettings.Controls.Add(new LiteralControl(@"</td></tr><tr><td style=""vertical-align:top;white-space:nowrap;"">"));
            _plcPublicFolderSettings.Controls.Add(_btnPublicFolderChooseRedelegateUser);
            _plcPublicFolderSettings.Controls.Add(new LiteralControl(@"</td><td style=""vertical-align:top;white-space:nowrap;margin-left:5px;"">"));
            _plcPublicFolderSettings.Controls.Add(_lblPublicFolderRedelegateUsername);
            _plcPublicFolderSettings.Controls.Add(new LiteralControl(@"</td></tr><tr><td style=""vertical-align:top;white-space:nowrap;"" colspan=""2"">"));
            _plcPublicFolderSettings.Controls.Add(_chkPublicFolderRedelegateUserAddHeader);
            _plcPublicFolderSettings.Controls.Add(new LiteralControl(@"</td></tr></table></td></tr><tr><td style=""height:10px;"">&nbsp;</td><tr><td style=""vertical-align:top;white-space:nowrap;border-style:dotted;border-width:1px;"">"));
            _plcPublicFolderSettings.Controls.Add(_chkPublicFolderMarkAsRead);
            _plcPublicFolderSettings.Controls.Add(new LiteralControl(@"<br/>"));
            _plcPublicFolderSettings.Controls.Add(_chkPublicFolderRetentionEnabled);
            _plcPublicFolderSettings.Controls.Add(_txtPublicFolderRetentionDays);
            _plcPublicFolderSettings.Controls.Add(_lblPublicFolderRetentionPostFix);
            _plcPublicFolderSettings.Controls.Add(new LiteralControl(@"</td></tr>"));

            // Contact
            // Contact intro
            _plcContactSettings.Controls.Add(new LiteralControl("<tr><td style=\"vertical-align:top;\">" + MoveToFolderPolicyActionTextResource.GetText(LanguageID, (int)MoveToFolderPolicyActionTextResource.Index.Folder_Locations_Contact_Intro) + "</td></tr>"));
            // The whole contact folder-type block is built inside _plcContactFolderType so it can
            // be hidden in one step.
            _plcContactFolderType.Controls.Add(new LiteralControl(
                @"<tr><td style=""height:10px;"">&nbsp;</td></tr><tr><td style=""vertical-align:top;white-space:nowrap;border-style:dotted;border-width:1px;"">" + MoveToFolderPolicyActionTextResource.GetText(LanguageID, (int)MoveToFolderPolicyActionTextResource.Index.Folder_Type_Intro) + ":<br/>"));
            _plcContactFolderType.Controls.Add(_rdbContactPellaLorFolder);
            _plcContactFolderType.Controls.Add(new LiteralControl("<br/>"));
            _plcContactFolderType.Controls.Add(_rdbContactJunkEmailFolder);
            _plcContactFolderType.Controls.Add(new LiteralControl("<br/>"));
            _plcContactFolderType.Controls.Add(_rdbContactCustomFolder);

            _plcContactFolderType.Controls.Add(new LiteralControl("<br/><br/>" + MoveToFolderPolicyActionTextResource.GetText(LanguageID, (int)MoveToFolderPolicyActionTextResource.Index.Folder_Name_Intro) + "<br/>"));

            // As on the mailbox tab, only the contact name box sits in its wrapper.
            _plcContactFolderName.Controls.Add(_txtContactFolderName);
            _plcContactFolderType.Controls.Add(_plcContactFolderName);

            // The intro row stays outside the wrapper, so it is always visible on the contact tab.
            _plcContactSettings.Controls.Add(_plcContactFolderType);

            _plcContactSettings.Controls.Add(new LiteralControl(@"</td></tr><tr><td style=""height:10px;"">&nbsp;</td></tr><tr><td style=""vertical-align:top;white-space:nowrap;border-style:dotted;border-width:1px;""><table cellpadding=""2"" cellspacing=""2"" style=""border-width:0px;""><tr><td colspan=""2"">"
                + MoveToFolderPolicyActionTextResource.GetText(LanguageID, (int)MoveToFolderPolicyActionTextResource.Index.Folder_Options) + ":<br/>"));
            _plcContactSettings.Controls.Add(_chkContactRedelegateUser);
            _plcContactSettings.Controls.Add(new LiteralControl(@"</td></tr><tr><td style=""vertical-align:top;white-space:nowrap;"">"));
            _plcContactSettings.Controls.Add(_btnContactChooseRedelegateUser);
            _plcContactSettings.Controls.Add(new LiteralControl(@"</td><td style=""vertical-align:top;white-space:nowrap;margin-left:5px;"">"));
            _plcContactSettings.Controls.Add(_lblContactRedelegateUsername);
            _plcContactSettings.Controls.Add(new LiteralControl(@"</td></tr><tr><td style=""vertical-align:top;white-space:nowrap;"" colspan=""2"">"));
            _plcContactSettings.Controls.Add(_chkContactRedelegateUserAddHeader);
            _plcContactSettings.Controls.Add(new LiteralControl(@"</td></tr></table></td></tr><tr><td style=""height:10px;"">&nbsp;</td></tr><tr><td style=""vertical-align:top;white-space:nowrap;border-style:dotted;border-width:1px;"">"));

            // Mark-as-read and the cell's closing tags sit in the post-processing wrapper, so
            // hiding it removes the option together with its markup.
            _plcContactPostProcessing.Controls.Add(_chkContactMarkAsRead);
            _plcContactPostProcessing.Controls.Add(new LiteralControl(@"</td></tr>"));
            _plcContactSettings.Controls.Add(_plcContactPostProcessing);

            // The help row is opened and closed around the contact help literal, so hiding that
            // literal leaves the general help intact.
            _plcHelp.Controls.Add(new LiteralControl("<tr><td style=\"vertical-align:top;\">" + MoveToFolderPolicyActionTextResource.GetText(LanguageID, (int)MoveToFolderPolicyActionTextResource.Index.Folder_Locations_Help)));
            _plcHelp.Controls.Add(_litHelpContancts);
            _plcHelp.Controls.Add(new LiteralControl("</td></tr>"));

            // Base processing runs only after all children exist, so the base class can use them.
            base.CreateChildControls();
        }

        /// <summary>
        /// When the box is checked and no user is stored yet, the choose dialog opens at once.
        /// Unchecking goes through ChooseRedelegateUserChanged, which clears the user and leaves
        /// the junk radio disabled; if junk was selected, it switches to the PellaLor folder.
        /// </summary>
        private void _chkPublicFolderRedelegateUser_CheckedChanged(object sender, EventArgs e)
        {
            if (_chkPublicFolderRedelegateUser.Checked)
            {
                // Enabled is set to AdministrationAllowed rather than true, so a read-only user
                // still sees the controls locked after ticking.
                _btnPublicFolderChooseRedelegateUser.Enabled = AdministrationAllowed;
                _chkPublicFolderRedelegateUserAddHeader.Enabled = AdministrationAllowed;
                // Called directly with a null sender, which opens the dialog. Its result goes to
                // the selected tab, which is this tab because the box is on it.
                if (PublicFolderRedelegateUserID == Guid.Empty)
                    _btnChooseRedelegateUser_Click(null, EventArgs.Empty);
            }
            else
            {
                // Clearing through ChooseRedelegateUserChanged resets the ID, type and label, and
                // disables the junk radio because the type becomes NotSpecified.
                _btnPublicFolderChooseRedelegateUser.Enabled = false;
                _chkPublicFolderRedelegateUserAddHeader.Enabled = false;
                this.ChooseRedelegateUserChanged((int)FolderLocationTabIdx.PublicFolders, Guid.Empty);
            }
        }

        /// <summary>
        /// Enables the mailbox redelegation controls when ticked, and clears the mailbox user when
        /// unticked.
        /// </summary>
        private void _chkMailboxRedelegateUser_CheckedChanged(object sender, EventArgs e)
        {
            if (_chkMailboxRedelegateUser.Checked)
            {
                _btnMailboxChooseRedelegateUser.Enabled = AdministrationAllowed;
                _chkMailboxRedelegateUserAddHeader.Enabled = AdministrationAllowed;
                // No stored mailbox user yet, so the choose dialog opens at once. An existing user
                // is kept and only the controls are re-enabled.
                if (MailboxRedelegateUserID == Guid.Empty)
                    _btnChooseRedelegateUser_Click(null, EventArgs.Empty);
            }
            else
            {
                // Clears the mailbox user inline rather than through ChooseRedelegateUserChanged.
                // As a result the junk radio is re-enabled when administration is allowed, and an
                // existing junk selection is kept.
                _btnMailboxChooseRedelegateUser.Enabled = false;
                _chkMailboxRedelegateUserAddHeader.Enabled = false;

                _rdbMailboxJunkEmailFolder.Enabled = AdministrationAllowed;

                // Guid.Empty and NotSpecified here match what the PluginSettings getter saves for
                // an unticked box.
                MailboxRedelegateUserID = Guid.Empty;
                MailboxRedelegateUserType = UserTypeEnum.NotSpecified;
                _lblMailboxRedelegateUsername.Text = string.Format("<i>{0}</i>", MoveToFolderPolicyActionTextResource.GetText(LanguageID, (int)MoveToFolderPolicyActionTextResource.Index.Folder_NotRedelegate));
            }
        }

        /// <summary>
        /// Shows or hides the contact folder-type block, and enables or disables every contact
        /// option, according to contact redelegation. Unticking also clears the stored contact
        /// user.
        /// </summary>
        private void _chkContactRedelegateUser_CheckedChanged(object sender, EventArgs e)
        {
            if (_chkContactRedelegateUser.Checked)
            {
                _btnContactChooseRedelegateUser.Enabled = AdministrationAllowed;
                _chkContactRedelegateUserAddHeader.Enabled = AdministrationAllowed;
                _chkContactMarkAsRead.Enabled = AdministrationAllowed;

                _rdbContactPellaLorFolder.Enabled = AdministrationAllowed;
                // The contact type read here is the one already in ViewState. A newly chosen user
                // updates this radio again in ChooseRedelegateUserChanged.
                _rdbContactJunkEmailFolder.Enabled = AdministrationAllowed && (ContactRedelegateUserType != UserTypeEnum.AllDomainUsers);
                _rdbContactCustomFolder.Enabled = AdministrationAllowed;

                // Both contact blocks become visible before the dialog may open, so the folder
                // choices are on screen when a user is picked.
                _plcContactFolderType.Visible = true;
                _plcContactPostProcessing.Visible = true;

                // No contact user stored yet, so the shared dialog opens at once.
                if (ContactRedelegateUserID == Guid.Empty)
                    _btnChooseRedelegateUser_Click(null, EventArgs.Empty);
            }
            else
            {
                _btnContactChooseRedelegateUser.Enabled = false;
                _chkContactRedelegateUserAddHeader.Enabled = false;
                _chkContactMarkAsRead.Enabled = false;

                _rdbContactPellaLorFolder.Enabled = false;
                _rdbContactJunkEmailFolder.Enabled = false;
                _rdbContactCustomFolder.Enabled = false;

                // Clears the user inline, like the mailbox handler; the label shows the
                // not-redelegated text.
                this.ContactRedelegateUserID = Guid.Empty;
                this.ContactRedelegateUserType = UserTypeEnum.NotSpecified;
                _lblContactRedelegateUsername.Text = string.Format("<i>{0}</i>", MoveToFolderPolicyActionTextResource.GetText(LanguageID, (int)MoveToFolderPolicyActionTextResource.Index.Folder_NotRedelegate));

                _plcContactFolderType.Visible = false;
                _plcContactPostProcessing.Visible = false;
            }
        }

        /// <summary>
        /// Shared by all three choose buttons and called directly by the checkbox handlers. It only
        /// prepares and shows the dialog; the sender is ignored.
        /// </summary>
        private void _btnChooseRedelegateUser_Click(object sender, EventArgs e)
        {
            // Current user group and language are passed on each opening, so the dialog lists
            // users of this group in this language.
            _dlgChooseRedelegateUser.UsergroupID = UsergroupID;
            _dlgChooseRedelegateUser.LanguageID = LanguageID;
            _dlgChooseRedelegateUser.Visible = true;
            _dlgChooseRedelegateUser.InitializeDialog = true;
        }

        /// <summary>
        /// Looks up a user in the cached PluginUserList. Returns null when no list is available;
        /// otherwise it returns whatever GetUser gives for the ID.
        /// </summary>
        private IPluginUser GetRedelegationUser(Guid redelegateUserID)
        {
            PluginUserList pul = this.PluginUserList;
            if (pul != null)
                return pul.GetUser(redelegateUserID);
            else
                return null;
        }

        /// <summary>
        /// Handles the shared dialog closing. A null or empty result changes nothing, so the
        /// previous user and label stay.
        /// </summary>
        private void _dlgChooseRedelegateUser_OnModalDialogClose(object sender, ModalDialogResultEventArgs e)
        {
            // Update redelegate user label
            if (!string.IsNullOrEmpty(e.Result))
            {
                // The result must be GUID text; new Guid throws FormatException for any other
                // string.
                Guid redelegateUserID = new Guid(e.Result);

                // Routed by the currently selected tab, since the dialog does not record which tab
                // opened it.
                this.ChooseRedelegateUserChanged(_tabCtrl.SelectedIndex, redelegateUserID);
            }
        }

        /// <summary>
        /// Central place that applies a redelegation user to one tab. It stores the ID and type in
        /// ViewState, sets the label, and enables or refuses junk email, falling back to the
        /// PellaLor folder if junk was selected. Called from the dialog, from the shared-folder
        /// checkbox and from OnInitializePluginControl.
        /// </summary>
        private void ChooseRedelegateUserChanged(int tabIndex, Guid redelegateUserID)
        {
            // Defaults describe no user: type NotSpecified and the italic not-redelegated label
            // text.
            UserTypeEnum redelegateUserType = UserTypeEnum.NotSpecified;
            string redelegateUsername = string.Format("<i>{0}</i>", MoveToFolderPolicyActionTextResource.GetText(LanguageID, (int)MoveToFolderPolicyActionTextResource.Index.Folder_NotRedelegate));

            // Example: an ID found with type AllDomainUsers keeps its ID and username, yet still
            // ends with junk email disabled below. An ID not found becomes Guid.Empty with type
            // NotSpecified.
            if (redelegateUserID != Guid.Empty)
            {
                IPluginUser user = GetRedelegationUser(redelegateUserID);
                if (user != null)
                {
                    redelegateUsername = user.Username;
                    redelegateUserType = user.UserType;
                }
                else
                {
                    // An unknown ID is dropped, so ViewState holds Guid.Empty and the settings
                    // will save no user for this tab.
                    redelegateUserID = Guid.Empty;
                }
            }

            // Only indexes 0 to 2 match. A call with the help index (3) stores nothing and changes
            // no control.
            if (tabIndex == (int)MoveToFolderPolicyActionAdminstration.FolderLocationTabIdx.Mailboxes)
            {
                this.MailboxRedelegateUserID = redelegateUserID;
                this.MailboxRedelegateUserType = redelegateUserType;
                _lblMailboxRedelegateUsername.Text = redelegateUsername;

                // The junk email folder is refused both for AllDomainUsers and for no user at all.
                // If it was selected, the choice falls back to the PellaLor folder, the
                // folder-name field is refreshed and the info dialog is shown. The radio is
                // disabled either way, so it cannot be picked again until a real user is chosen.
                if ((redelegateUserType == UserTypeEnum.AllDomainUsers) || (redelegateUserType == UserTypeEnum.NotSpecified))
                {
                    if (_rdbMailboxJunkEmailFolder.Checked)
                    {
                        // We cannot use an Junk email folder with test users or "no user" choosen. In this case we change to PellaLor folder.
                        _rdbMailboxJunkEmailFolder.Checked = false;
                        _rdbMailboxPellaLorFolder.Checked = true;
                        this._rdbFolderType_CheckedChanged(null, EventArgs.Empty);
                        ShowNoPublicFolderInfoMessage();
                    }
                    _rdbMailboxJunkEmailFolder.Enabled = false;
                }
                else
                {
                    _rdbMailboxJunkEmailFolder.Enabled = AdministrationAllowed;
                }
            }
            else if (tabIndex == (int)MoveToFolderPolicyActionAdminstration.FolderLocationTabIdx.PublicFolders)
            {
                // Shared-folder tab: same storage and label update as the mailbox branch.
                this.PublicFolderRedelegateUserID = redelegateUserID;
                this.PublicFolderRedelegateUserType = redelegateUserType;
                _lblPublicFolderRedelegateUsername.Text = redelegateUsername;

                if ((redelegateUserType == UserTypeEnum.AllDomainUsers) || (redelegateUserType == UserTypeEnum.NotSpecified))
                {
                    // Disabled before the checked test here, while the mailbox and contact
                    // branches disable afterwards; the end state is the same.
                    _rdbPublicFolderJunkEmailFolder.Enabled = false;
                    if (_rdbPublicFolderJunkEmailFolder.Checked)
                    {
                        // We cannot use an Junk email folder with test users or "no user" choosen. In this case we change to PellaLor folder.
                        _rdbPublicFolderJunkEmailFolder.Checked = false;
                        _rdbPublicFolderPellaLorFolder.Checked = true;
                        // Refreshes all three name fields, so the shared-folder box now shows
                        // "PellaLor", locked.
                        this._rdbFolderType_CheckedChanged(null, EventArgs.Empty);
                        ShowNoPublicFolderInfoMessage();
                    }
                }
                else
                {
                    _rdbPublicFolderJunkEmailFolder.Enabled = AdministrationAllowed;
                }
            }
            else if (tabIndex == (int)MoveToFolderPolicyActionAdminstration.FolderLocationTabIdx.ContactFolders)
            {
                // Contact tab: stores the user and label like the other branches.
                this.ContactRedelegateUserID = redelegateUserID;
                this.ContactRedelegateUserType = redelegateUserType;
                _lblContactRedelegateUsername.Text = redelegateUsername;

                // The same refusal rule applies to contacts: no user or AllDomainUsers disables
                // junk email and moves a junk choice to the PellaLor folder.
                if ((redelegateUserType == UserTypeEnum.AllDomainUsers) || (redelegateUserType == UserTypeEnum.NotSpecified))
                {
                    if (_rdbContactJunkEmailFolder.Checked)
                    {
                        //We cannot use an Junk email folder with test users or "no user" choosen. In this case we change to PellaLor folder.
                        _rdbContactJunkEmailFolder.Checked = false;
                        _rdbContactPellaLorFolder.Checked = true;
                        this._rdbFolderType_CheckedChanged(null, EventArgs.Empty);
                        ShowNoPublicFolderInfoMessage();
                    }
                    _rdbContactJunkEmailFolder.Enabled = false;
                }
                else
                {
                    // A real user of another type re-enables contact junk email, still subject to
                    // AdministrationAllowed.
                    _rdbContactJunkEmailFolder.Enabled = AdministrationAllowed;
                }
            }
        }

        /// <summary>
        /// Shows the information dialog. It is used by every tab's junk-email fallback, not only
        /// the shared-folder one.
        /// </summary>
        private void ShowNoPublicFolderInfoMessage()
        {
            // Both flags are set on each call, so the box appears again each time a fallback
            // happens.
            _dlgNoPublicFolder.InitializeDialog = true;
            _dlgNoPublicFolder.Visible = true;
        }

        /// <summary>
        /// Shared by both retention checkboxes. Each days box is recomputed from its own checkbox,
        /// whichever one fired, and the contact tab has no retention.
        /// </summary>
        private void _chkRetentionEnabled_CheckedChanged(object sender, EventArgs e)
        {
            _txtMailboxRetentionDays.Enabled = _chkMailboxRetentionEnabled.Checked;
            _txtPublicFolderRetentionDays.Enabled = _chkPublicFolderRetentionEnabled.Checked;
        }

        private void _tabCtrl_Click(object sender, TabCtrl.TabCtrlEventArgs e)
        {
            // Shows the panel matching the clicked tab's index.
            this.SetVisibleTab(_tabCtrl.SelectedIndex);
        }

        /// <summary>
        /// Shows exactly one of the four panels for indexes 0 to 3 and hides all four for any other
        /// value.
        /// </summary>
        private void SetVisibleTab(int idx)
        {
            _plcMailboxSettings.Visible = (idx == (int)FolderLocationTabIdx.Mailboxes);
            _plcPublicFolderSettings.Visible = (idx == (int)FolderLocationTabIdx.PublicFolders);
            _plcContactSettings.Visible = (idx == (int)FolderLocationTabIdx.ContactFolders);
            _plcHelp.Visible = (idx == (int)FolderLocationTabIdx.Help);
        }

        /// <summary>
        /// Refreshes the folder-name field on all three tabs, whichever radio fired. The PellaLor
        /// choice forces the name "PellaLor" and locks it. Junk email hides the name. Custom
        /// unlocks it for editing.
        /// </summary>
        private void _rdbFolderType_CheckedChanged(object sender, EventArgs e)
        {
            // Each tab is handled on its own; a tab with no checked radio keeps its name field
            // unchanged.
            if (_rdbMailboxPellaLorFolder.Checked)
            {
                // Overwrites any custom name. Switching back to the custom radio later starts from
                // "PellaLor" in the box.
                _txtMailboxFolderName.Text = "PellaLor";
                _txtMailboxFolderName.Enabled = false;
                _plcMailboxFolderName.Visible = true;
            }
            else if (_rdbMailboxJunkEmailFolder.Checked)
            {
                // Junk email keeps whatever text is in the box but hides it. The getter still
                // saves that text as the folder name.
                _txtMailboxFolderName.Enabled = false;
                _plcMailboxFolderName.Visible = false;
            }
            else if (_rdbMailboxCustomFolder.Checked)
            {
                _txtMailboxFolderName.Enabled = true;
                _plcMailboxFolderName.Visible = true;
            }

            // Shared-folder field, same three cases.
            if (_rdbPublicFolderPellaLorFolder.Checked)
            {
                _txtPublicFolderFolderName.Text = "PellaLor";
                _txtPublicFolderFolderName.Enabled = false;
                _plcPublicFolderFolderName.Visible = true;
            }
            else if (_rdbPublicFolderJunkEmailFolder.Checked)
            {
                _txtPublicFolderFolderName.Enabled = false;
                _plcPublicFolderFolderName.Visible = false;
            }
            else if (_rdbPublicFolderCustomFolder.Checked)
            {
                _txtPublicFolderFolderName.Enabled = true;
                _plcPublicFolderFolderName.Visible = true;
            }

            // Contact field, same three cases, applied even while the contact block is hidden.
            if (_rdbContactPellaLorFolder.Checked)
            {
                _txtContactFolderName.Text = "PellaLor";
                _txtContactFolderName.Enabled = false;
                _plcContactFolderName.Visible = true;
            }
            else if (_rdbContactJunkEmailFolder.Checked)
            {
                _txtContactFolderName.Enabled = false;
                _plcContactFolderName.Visible = false;
            }
            else if (_rdbContactCustomFolder.Checked)
            {
                _txtContactFolderName.Enabled = true;
                _plcContactFolderName.Visible = true;
            }
        }

        /// <summary>
        /// Fills the controls from stored settings. Defaults are set first, so a null settings
        /// object still leaves a usable PellaLor-folder state.
        /// </summary>
        protected override void OnInitializePluginControl()
        {
            // Defaults cover only the mailbox tab. The other tabs' controls keep their freshly
            // created state when settings are null.
            _txtMailboxFolderName.Text = "PellaLor";
            _rdbMailboxPellaLorFolder.Checked = true;
            _chkMailboxMarkAsRead.Checked = false;

            // The as-cast gives null for a missing or foreign settings object, in which case only
            // the defaults and the first tab are applied.
            MoveToFolderPolicyActionSettings settings = base.PluginSettings as MoveToFolderPolicyActionSettings;

            if (settings != null)
            {
                // Each stored type sets all three radios explicitly, so none of the earlier states
                // carries over. An unrecognised type leaves the default PellaLor radio checked.
                if (settings.MailboxMoveToFolderType == FolderTypeEnum.PellaLorFolder)
                {
                    _rdbMailboxPellaLorFolder.Checked = true;
                    _rdbMailboxJunkEmailFolder.Checked = false;
                    _rdbMailboxCustomFolder.Checked = false;
                }
                else if (settings.MailboxMoveToFolderType == FolderTypeEnum.JunkEmail)
                {
                    _rdbMailboxPellaLorFolder.Checked = false;
                    _rdbMailboxJunkEmailFolder.Checked = true;
                    _rdbMailboxCustomFolder.Checked = false;
                }
                else if (settings.MailboxMoveToFolderType == FolderTypeEnum.Custom)
                {
                    _rdbMailboxPellaLorFolder.Checked = false;
                    _rdbMailboxJunkEmailFolder.Checked = false;
                    _rdbMailboxCustomFolder.Checked = true;
                }
                // The stored name replaces the "PellaLor" default. _rdbFolderType_CheckedChanged
                // near the end restores "PellaLor" when the PellaLor radio is checked.
                _txtMailboxFolderName.Text = settings.MailboxMoveToFolderName;
                _chkMailboxMarkAsRead.Checked = settings.MailboxMarkAsRead;
                _chkMailboxRetentionEnabled.Checked = settings.MailboxRetentionEnabled;
                // Written even when retention is off, so the last stored day count reappears if
                // retention is ticked again.
                _txtMailboxRetentionDays.Text = Convert.ToString(settings.MailboxRententionDays);
                // The box is ticked exactly when a non-empty user ID was saved, mirroring the
                // getter, which saves Guid.Empty for an unticked box.
                _chkMailboxRedelegateUser.Checked = (settings.MailboxRedelegateToOtherUserUniqueID != Guid.Empty);
                _chkMailboxRedelegateUserAddHeader.Checked = settings.MailboxRelegateToOtherUserAddHeader;
                // ChooseRedelegateUserChanged runs after the radios are set, so a stored
                // junk-email choice without a valid user is replaced by the PellaLor folder here.
                if (_chkMailboxRedelegateUser.Checked)
                {
                    _btnMailboxChooseRedelegateUser.Enabled = AdministrationAllowed;
                    _chkMailboxRedelegateUserAddHeader.Enabled = AdministrationAllowed;
                    // A stored ID missing from the user list is cleared here, but the checkbox
                    // stays ticked; the label then shows the not-redelegated text.
                    this.ChooseRedelegateUserChanged((int)FolderLocationTabIdx.Mailboxes, settings.MailboxRedelegateToOtherUserUniqueID);
                }
                else
                {
                    // Without redelegation the mailbox junk radio is left as it is;
                    // SetControlAdministrationStatusCallback applies its own rule.
                    _btnMailboxChooseRedelegateUser.Enabled = false;
                    _chkMailboxRedelegateUserAddHeader.Enabled = false;
                }

                // Set before the radios, because a stored shared-folder junk choice is kept only
                // when redelegation is ticked.
                _chkPublicFolderRedelegateUser.Checked = (settings.PublicFolderRedelegateToOtherUserUniqueID != Guid.Empty);
                if (settings.PublicFolderMoveToFolderType == FolderTypeEnum.PellaLorFolder)
                {
                    _rdbPublicFolderPellaLorFolder.Checked = true;
                    _rdbPublicFolderJunkEmailFolder.Checked = false;
                    _rdbPublicFolderCustomFolder.Checked = false;
                }
                else if (settings.PublicFolderMoveToFolderType == FolderTypeEnum.JunkEmail)
                {
                    // Without redelegation, a stored junk-email choice for shared folders is shown
                    // as the PellaLor folder instead.
                    if (_chkPublicFolderRedelegateUser.Checked)
                    {
                        _rdbPublicFolderPellaLorFolder.Checked = false;
                        _rdbPublicFolderJunkEmailFolder.Checked = true;
                        _rdbPublicFolderCustomFolder.Checked = false;
                    }
                    else
                    {
                        _rdbPublicFolderPellaLorFolder.Checked = true;
                        _rdbPublicFolderJunkEmailFolder.Checked = false;
                        _rdbPublicFolderCustomFolder.Checked = false;

                        _txtPublicFolderFolderName.Text = "PellaLor";
                    }
                }
                else if (settings.PublicFolderMoveToFolderType == FolderTypeEnum.Custom)
                {
                    _rdbPublicFolderPellaLorFolder.Checked = false;
                    _rdbPublicFolderJunkEmailFolder.Checked = false;
                    _rdbPublicFolderCustomFolder.Checked = true;
                }
                // The stored name is written after the radio choice, so it replaces the "PellaLor"
                // text set in the fallback above. The later _rdbFolderType_CheckedChanged call
                // puts "PellaLor" back.
                _txtPublicFolderFolderName.Text = settings.PublicFolderMoveToFolderName;
                _chkPublicFolderMarkAsRead.Checked = settings.PublicFolderMarkAsRead;
                _chkPublicFolderRetentionEnabled.Checked = settings.PublicFolderRetentionEnabled;
                _txtPublicFolderRetentionDays.Text = Convert.ToString(settings.PublicFolderRententionDays);
                _chkPublicFolderRedelegateUserAddHeader.Checked = settings.PublicFolderRelegateToOtherUserAddHeader;
                if (_chkPublicFolderRedelegateUser.Checked)
                {
                    _btnPublicFolderChooseRedelegateUser.Enabled = AdministrationAllowed;
                    _chkPublicFolderRedelegateUserAddHeader.Enabled = AdministrationAllowed;
                    // Validates the stored shared-folder user. An unknown or AllDomainUsers user
                    // also forces a junk choice back to the PellaLor folder and shows the info
                    // box.
                    this.ChooseRedelegateUserChanged((int)FolderLocationTabIdx.PublicFolders, settings.PublicFolderRedelegateToOtherUserUniqueID);
                }
                else
                {
                    _btnPublicFolderChooseRedelegateUser.Enabled = false;
                    _chkPublicFolderRedelegateUserAddHeader.Enabled = false;
                    // Without redelegation, shared-folder junk email cannot be chosen.
                    _rdbPublicFolderJunkEmailFolder.Enabled = false;
                }

                // Contact radios are set without the shared-folder fallback. Any junk-email check
                // comes from the ChooseRedelegateUserChanged call below when redelegation is
                // ticked.
                if (settings.ContactMoveToFolderType == FolderTypeEnum.PellaLorFolder)
                {
                    _rdbContactPellaLorFolder.Checked = true;
                    _rdbContactJunkEmailFolder.Checked = false;
                    _rdbContactCustomFolder.Checked = false;
                }
                else if (settings.ContactMoveToFolderType == FolderTypeEnum.JunkEmail)
                {
                    _rdbContactPellaLorFolder.Checked = false;
                    _rdbContactJunkEmailFolder.Checked = true;
                    _rdbContactCustomFolder.Checked = false;
                }
                else if (settings.ContactMoveToFolderType == FolderTypeEnum.Custom)
                {
                    _rdbContactPellaLorFolder.Checked = false;
                    _rdbContactJunkEmailFolder.Checked = false;
                    _rdbContactCustomFolder.Checked = true;
                }
                _txtContactFolderName.Text = settings.ContactMoveToFolderName;
                _chkContactMarkAsRead.Checked = settings.ContactMarkAsRead;
                // Same rule as the other tabs: ticked only for a non-empty stored contact user.
                _chkContactRedelegateUser.Checked = (settings.ContactRedelegateToOtherUserUniqueID != Guid.Empty);
                _chkContactRedelegateUserAddHeader.Checked = settings.ContactRelegateToOtherUserAddHeader;
                if (_chkContactRedelegateUser.Checked)
                {
                    _btnContactChooseRedelegateUser.Enabled = AdministrationAllowed;
                    _chkContactRedelegateUserAddHeader.Enabled = AdministrationAllowed;

                    _rdbContactPellaLorFolder.Enabled = AdministrationAllowed;
                    // The type read here is whatever ViewState already holds, NotSpecified on
                    // first load. The ChooseRedelegateUserChanged call below sets the final junk
                    // state from the real user.
                    _rdbContactJunkEmailFolder.Enabled = AdministrationAllowed && (ContactRedelegateUserType != UserTypeEnum.AllDomainUsers);
                    _rdbContactCustomFolder.Enabled = AdministrationAllowed;
                    _chkContactMarkAsRead.Enabled = AdministrationAllowed;

                    // Contact blocks are shown only with redelegation, matching
                    // _chkContactRedelegateUser_CheckedChanged.
                    _plcContactFolderType.Visible = true;
                    _plcContactPostProcessing.Visible = true;

                    // May replace a stored contact junk choice with the PellaLor folder if the
                    // user is unknown or AllDomainUsers.
                    this.ChooseRedelegateUserChanged((int)FolderLocationTabIdx.ContactFolders, settings.ContactRedelegateToOtherUserUniqueID);
                }
                else
                {
                    _btnContactChooseRedelegateUser.Enabled = false;
                    _chkContactRedelegateUserAddHeader.Enabled = false;

                    _rdbContactPellaLorFolder.Enabled = false;
                    _rdbContactJunkEmailFolder.Enabled = false;
                    _rdbContactCustomFolder.Enabled = false;
                    _chkContactMarkAsRead.Enabled = false;

                    // Without contact redelegation the folder-type and mark-as-read blocks are
                    // hidden entirely.
                    _plcContactFolderType.Visible = false;
                    _plcContactPostProcessing.Visible = false;
                }

                // Runs after all radios and names are set, so each name field ends in the state
                // its radio demands.
                this._rdbFolderType_CheckedChanged(null, EventArgs.Empty);
                // Enables each days box to match its retention checkbox as just loaded.
                this._chkRetentionEnabled_CheckedChanged(null, EventArgs.Empty);

                // When the settings report that contacts cannot be filtered, the contact tab and
                // the contact help text are both hidden.
                if (!settings.SupportFilteringOfContacts)
                {
                    _tabCtrl.TabVisibleState((int)FolderLocationTabIdx.ContactFolders, false);
                    _litHelpContancts.Visible = false;
                }
                else
                {
                    _litHelpContancts.Visible = true;
                }
            }
            // Every load starts with the mailbox panel shown, whatever tab was active before.
            SetVisibleTab(0);
        }

        /// <summary>
        /// Checks the values the PluginSettings getter will read. On the first failure it prints an
        /// error, shows the offending tab's panel and returns false, so later checks are skipped
        /// and only one error appears at a time.
        /// </summary>
        public override bool ValidateSettings()
        {
            // A folder name is checked only for the custom choice. The PellaLor and junk-email
            // choices need no user-typed name.
            if (_rdbMailboxCustomFolder.Checked)
            {
                // Fails for an empty box or one holding only whitespace; for example "   " trims
                // to length 0.
                if (_txtMailboxFolderName.IsEmpty || !ValidateFolderName(_txtMailboxFolderName.Text))
                {
                    this.PrintErrorMessage(MoveToFolderPolicyActionTextResource.GetText(LanguageID, (int)MoveToFolderPolicyActionTextResource.Index.Error_InvalidFolder));
                    // Shows the panel with the bad field, so the error and the field are on screen
                    // together.
                    this.SetVisibleTab((int)FolderLocationTabIdx.Mailboxes);
                    return false;
                }
            }

            if (_rdbPublicFolderCustomFolder.Checked)
            {
                if (_txtPublicFolderFolderName.IsEmpty || !ValidateFolderName(_txtPublicFolderFolderName.Text))
                {
                    this.PrintErrorMessage(MoveToFolderPolicyActionTextResource.GetText(LanguageID, (int)MoveToFolderPolicyActionTextResource.Index.Error_InvalidFolder));
                    this.SetVisibleTab((int)FolderLocationTabIdx.PublicFolders);
                    return false;
                }
            }

            if (_rdbContactCustomFolder.Checked)
            {
                if (_txtContactFolderName.IsEmpty || !ValidateFolderName(_txtContactFolderName.Text))
                {
                    this.PrintErrorMessage(MoveToFolderPolicyActionTextResource.GetText(LanguageID, (int)MoveToFolderPolicyActionTextResource.Index.Error_InvalidFolder));
                    this.SetVisibleTab((int)FolderLocationTabIdx.ContactFolders);
                    return false;
                }
            }

            // Example: "30" passes; "0", "-5", "" and "3.5" fail, because TryParse rejects them or
            // the value is below 1.
            int iRetentionDays = 0;
            if (_chkMailboxRetentionEnabled.Checked)
            {
                if (!Int32.TryParse(_txtMailboxRetentionDays.Text, out iRetentionDays) || (iRetentionDays < 1))
                {
                    this.PrintErrorMessage(MoveToFolderPolicyActionTextResource.GetText(LanguageID, (int)MoveToFolderPolicyActionTextResource.Index.Error_InvalidRetentionDays));
                    this.SetVisibleTab((int)FolderLocationTabIdx.Mailboxes);
                    return false;
                }
            }

            // Shared-folder retention uses the same rule. The contact tab has no retention to
            // check.
            if (_chkPublicFolderRetentionEnabled.Checked)
            {
                if (!Int32.TryParse(_txtPublicFolderRetentionDays.Text, out iRetentionDays) || (iRetentionDays < 1))
                {
                    this.PrintErrorMessage(MoveToFolderPolicyActionTextResource.GetText(LanguageID, (int)MoveToFolderPolicyActionTextResource.Index.Error_InvalidRetentionDays));
                    this.SetVisibleTab((int)FolderLocationTabIdx.PublicFolders);
                    return false;
                }
            }

            // Returning true lets the getter's Convert.ToInt32 run only on text that parsed to 1
            // or more.
            return true;
        }

        /// <summary>
        /// A name is valid when it contains at least one non-whitespace character. No other
        /// characters or lengths are checked here.
        /// </summary>
        private static bool ValidateFolderName(string folderName)
        {
            folderName = folderName.Trim();
            return (folderName.Length != 0);
        }

        private void PrintErrorMessage(string msg)
        {
            // Wrapped as a table row because _litErrorMsg sits directly inside the outer table,
            // above the tab row. The message text is inserted as given.
            _litErrorMsg.Text = "<tr><td colspan=\"2\" style=\"color:red;\">" + msg + "</td></tr>";
        }

        /// <summary>
        /// The values are tab positions and must follow the AddTab order in CreateChildControls.
        /// SetVisibleTab and ChooseRedelegateUserChanged compare indexes against them.
        /// </summary>
        enum FolderLocationTabIdx { Mailboxes = 0, PublicFolders = 1, ContactFolders = 2, Help = 3 };

        /// <summary>
        /// Same numbering as FolderLocationTabIdx, kept as plain integer constants.
        /// </summary>
        private const int TabID_Mailboxes = 0;
        private const int TabID_PublicFolders = 1;
        private const int TabID_Contacts = 2;
        private const int TabID_Help = 3;
    }
}
