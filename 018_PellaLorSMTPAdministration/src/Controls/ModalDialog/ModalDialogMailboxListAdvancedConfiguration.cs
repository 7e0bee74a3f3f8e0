/*
 * Provides an administration dialog for bulk mailbox work on the current user group: importing
 * addresses from a file, deleting chosen mailboxes, and merging mailboxes. BuildPage creates three
 * hidden child dialogs and the buttons that open them. Each button click copies the language, user
 * group and security type into its child dialog, asks that dialog to initialize, and makes it
 * visible. The import and choose dialogs report back through close events. Their handlers build a
 * separate list holding only the affected users and pass it to CacheManager.SetUserList. No close
 * handler is attached to the merge dialog here.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;

using PellaLor.Common;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Policy.Settings;
using PellaLor.Common.Security;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.Web.Controls;
using PellaLor.SMTP.UserDirectory;

namespace PellaLor.SMTP.Administration.Controls.ModalDialog
{
    /// <summary>
    /// Relies on inherited members for its context and layout: LanguageID, UsergroupID,
    /// SecurityType, Title, RightBottomCell, Close and the administration-state hook.
    /// </summary>
    public sealed class ModalDialogMailboxListAdvancedConfiguration : SecureModalDialog
    {
        #region Field members
        const int DEFAULT_WIDTH_IN_PIXELS = 400;
        const int DEFAULT_HEIGHT_IN_PIXELS = 300;
        /// <summary>
        /// The child dialogs and buttons below are created only in BuildPage. Every handler and
        /// SetPageAdministrationState dereferences them, so BuildPage must have run first.
        /// </summary>
        private ModalDialogMergeMultipleMailboxes _dlgMergeMultipleMailboxes;
        private ModalDialogImportFile _dlgImportFile;
        private ModalDialogChooseMultipleMailboxes _dlgChooseMultipleMailboxes;
        private ExImageButton _btnMergeMultipleMailboxes;
        private ExImageButton _btnImportMailboxes;
        private ExImageButton _btnClose;
        private ExImageButton _btnDeleteMailboxes;
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the ModalDialogMailboxListAdvancedConfiguration class.
        /// </summary>
        public ModalDialogMailboxListAdvancedConfiguration()
        {
            // The dialog is fixed at 400 by 300 pixels from the constants unless a caller changes
            // Width or Height afterwards.
            this.Width = Unit.Pixel(DEFAULT_WIDTH_IN_PIXELS);
            this.Height = Unit.Pixel(DEFAULT_HEIGHT_IN_PIXELS);
        }
        #endregion

        #region BuildPage
        protected override void BuildPage()
        {
            // The title joins a common phrase and the mailboxes text with " :: ". It must be set
            // here, before the header row below embeds this.Title into its literal markup.
            this.Title = Common.Resources.Text.CommonPhrases.GetText(this.LanguageID, 175) + " :: " + Administration.Resources.Text.MailboxesTextResources.GetText(this.LanguageID, Administration.Resources.Text.MailboxesTextResources.TextIDMailboxes);

            // All three child dialogs start hidden. Only the matching button click handler makes
            // one visible.
            this._dlgMergeMultipleMailboxes = new ModalDialogMergeMultipleMailboxes();
            this._dlgMergeMultipleMailboxes.ID = "_dlgMergeMultipleMailboxes";
            this._dlgMergeMultipleMailboxes.LanguageID = this.LanguageID;
            this._dlgMergeMultipleMailboxes.Visible = false;
            this._dlgImportFile = new ModalDialogImportFile();
            this._dlgImportFile.ID = "_dlgImportFile";
            // The import and chooser dialogs get close handlers because those handlers are where
            // users are actually created or flagged for deletion.
            this._dlgImportFile.OnModalDialogClose += new ModalDialogResultEventHandler(_dlgImportFile_OnModalDialogClose);
            this._dlgImportFile.LanguageID = this.LanguageID;
            this._dlgImportFile.Visible = false;

            // The overwrite option is hidden, which matches the import handler: it skips addresses
            // that already exist and never overwrites them.
            this._dlgImportFile.ShowImportOverwriteSettings = false;

            // The chooser serves the delete operation. Its title is set to the delete text each
            // time the delete button is clicked.
            this._dlgChooseMultipleMailboxes = new ModalDialogChooseMultipleMailboxes();
            this._dlgChooseMultipleMailboxes.ID = "_dlgChooseMultipleMailboxes";
            this._dlgChooseMultipleMailboxes.OnModalDialogClose += new ModalDialogResultEventHandler(_dlgChooseMultipleMailboxes_OnModalDialogClose);
            this._dlgChooseMultipleMailboxes.LanguageID = this.LanguageID;
            this._dlgChooseMultipleMailboxes.Visible = false;

            
            // Each button takes its caption from the language-specific resources and gets its own
            // click handler.
            this._btnMergeMultipleMailboxes = new ExImageButton();
            this._btnMergeMultipleMailboxes.ID = "_btnMergeMultipleMailboxes";
            this._btnMergeMultipleMailboxes.Text = Administration.Resources.Text.MailboxesTextResources.GetText(this.LanguageID, Administration.Resources.Text.MailboxesTextResources.TextIDMergeMultipleMailboxes);
            this._btnMergeMultipleMailboxes.Click += new EventHandler(_btnMergeMultipleMailboxes_Click);

            this._btnImportMailboxes = new ExImageButton();
            this._btnImportMailboxes.ID = "_btnImportMailboxes";
            this._btnImportMailboxes.Text = Administration.Resources.Text.MailboxesTextResources.GetText(this.LanguageID, Administration.Resources.Text.MailboxesTextResources.TextIDImportMailboxes);
            this._btnImportMailboxes.Click += new EventHandler(_btnImportMailboxes_Click);

            this._btnDeleteMailboxes = new ExImageButton();
            this._btnDeleteMailboxes.ID = "_btnDeleteMailboxes";
            this._btnDeleteMailboxes.Text = Administration.Resources.Text.MailboxesTextResources.GetText(this.LanguageID, Administration.Resources.Text.MailboxesTextResources.TextIDDeleteMailboxes);
            this._btnDeleteMailboxes.Click += new EventHandler(_btnDeleteMailboxes_Click);

            this._btnClose = new ExImageButton();
            this._btnClose.ID = "_btnClose";
            this._btnClose.Text = Common.Resources.Text.CommonPhrases.GetText(this.LanguageID, 13);
            this._btnClose.Click += new EventHandler(_btnClose_Click);

            // The layout is a header row with the title, a dotted separator row, and then a nested
            // table. Each row of the nested table holds one operation's button followed by its
            // hidden dialog, so an opened dialog renders beside its button.
            this.Controls.Add(new LiteralControl("<table cellpadding=\"0\" cellspacing=\"0\" style=\"border-width:0px;width:100%;\">"));
            this.Controls.Add(new LiteralControl("<tr><td class=\"WorkSpaceHeaderTxt\" style=\"padding:0px 4px;\">" + this.Title + "</td></tr>"));
            this.Controls.Add(new LiteralControl("<tr><td height=\"9\" style=\"height:9px;background-image:url('/images/hdot.gif');background-repeat:repeat-x;\"><img height=\"9\" src=\"/images/tdot.gif\" style=\"border-width:0px;\"/></td></tr>"));
            this.Controls.Add(new LiteralControl("<tr><td>"));
            this.Controls.Add(new LiteralControl("<table cellpadding=\"4\" cellspacing=\"4\" style=\"border-width:0px;width:100%;\"><tr><td>"));
            this.Controls.Add(this._btnImportMailboxes);
            this.Controls.Add(this._dlgImportFile);
            this.Controls.Add(new LiteralControl("</td></tr><tr><td>"));
            this.Controls.Add(this._btnDeleteMailboxes);
            this.Controls.Add(this._dlgChooseMultipleMailboxes);
            this.Controls.Add(new LiteralControl("</td></tr><tr><td>"));
            this.Controls.Add(this._btnMergeMultipleMailboxes);
            this.Controls.Add(this._dlgMergeMultipleMailboxes);
            this.Controls.Add(new LiteralControl("</td></tr></table></tr></td>"));
            // Close goes into the inherited bottom-right cell, not into the body table, keeping it
            // apart from the three operations.
            this.RightBottomCell.Controls.Add(this._btnClose);
            this.Controls.Add(new LiteralControl("</table>"));
        }
        #endregion

        #region PageProperties
        /// <summary>
        /// The handler acts only when the chooser closes with "SAVE". Selected IDs that are missing
        /// from the user list, or whose user is not an ISMTPUser, are skipped silently.
        /// </summary>
        private void _dlgChooseMultipleMailboxes_OnModalDialogClose(object sender, ModalDialogResultEventArgs e)
        {
            if (e.Result == "SAVE")
            {
                PluginUserList userList = CacheManager.GetUserList(false);
                PluginUserList userListForSaving = new PluginUserList();

                ISMTPUser ismtCUser;

                foreach (Guid selectedID in this._dlgChooseMultipleMailboxes.SelectedUsers)
                {
                    ismtCUser = userList.GetUser(selectedID) as ISMTPUser;

                    if (ismtCUser != null)
                    {
                        // The delete flag is set on the object returned by Clone, not on the
                        // instance obtained from userList. Only these flagged objects are
                        // collected for saving.
                        ismtCUser = ismtCUser.Clone() as ISMTPUser;
                        ismtCUser.SetDeleteFlag();
                        userListForSaving.Add(ismtCUser);
                    }
                }

                // If no selected ID resolved to a user, for example because every selection is
                // unknown, nothing is saved.
                if (userListForSaving.Count > 0)
                {
                    // Only save the IUsers we want to delete
                    CacheManager.SetUserList(userListForSaving, true);
                }
            }
        }
        /// <summary>
        /// Current context is copied on every click, so the chooser always uses the group and
        /// security type in effect now. InitializeDialog is set before the chooser is shown.
        /// </summary>
        private void _btnDeleteMailboxes_Click(object sender, EventArgs e)
        {
            this._dlgChooseMultipleMailboxes.Title = Administration.Resources.Text.MailboxesTextResources.GetText(this.LanguageID, Administration.Resources.Text.MailboxesTextResources.TextIDDeleteMailboxes);

            this._dlgChooseMultipleMailboxes.LanguageID = this.LanguageID;
            this._dlgChooseMultipleMailboxes.UsergroupID = this.UsergroupID;
            this._dlgChooseMultipleMailboxes.SecurityType = this.SecurityType;

            this._dlgChooseMultipleMailboxes.InitializeDialog = true;
            this._dlgChooseMultipleMailboxes.Visible = true;
        }
        /// <summary>
        /// Closes this dialog without touching any of the child dialogs.
        /// </summary>
        private void _btnClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// The base state is applied first, then each button is enabled individually. For example,
        /// an administrator in the global group gets only Delete enabled, while a non-administrator
        /// gets all three disabled.
        /// </summary>
        protected override void SetPageAdministrationState(bool adminAllowed)
        {
            base.SetPageAdministrationState(adminAllowed);

            // Import and merge stay disabled for the global user group even for administrators,
            // since both need a concrete group. Delete only needs administration rights.
            this._btnDeleteMailboxes.Enabled = adminAllowed;

            this._btnImportMailboxes.Enabled = adminAllowed
                && this.UsergroupID != PluginUsergroupConstants.GLOBAL_USERGROUPID;

            this._btnMergeMultipleMailboxes.Enabled = adminAllowed
                && this.UsergroupID != PluginUsergroupConstants.GLOBAL_USERGROUPID; 
        }
        /// <summary>
        /// Import happens only when the dialog returns "RESULT" and the UserDirectoryType in the
        /// first installation row is ADO. Any other outcome or directory type does nothing. The
        /// code reads Rows[0], so at least one installation row is expected.
        /// </summary>
        private void _dlgImportFile_OnModalDialogClose(object sender, ModalDialogResultEventArgs e)
        {
            if (e.Result == "RESULT" && ((UserDirectoryTypeEnum)CacheManager.GetInstallationDetails(true).Installation.Rows[0]["UserDirectoryType"]) == UserDirectoryTypeEnum.ADO)
            {
                // load the usergroup
                IUsergroup group = CacheManager.GetUsergroups(true).GetUsergroup(this.UsergroupID);

                // load the existing users
                List<string> list = CacheManager.GetUserList(false).GetAllSMTPAddresses();

                // get the default policy GUID
                Guid policyGuid = Guid.Empty;
                // The first policy of the group marked default is used. If none is marked,
                // policyGuid stays Guid.Empty and the check below abandons the import.
                foreach (PolicySettings pol in CacheManager.GetPolicyList(true).GetUsergroupPolicies(this.UsergroupID))
                {
                    if (pol.IsDefault)
                    {
                        policyGuid = pol.PolicyGuid;
                        break;
                    }
                }

                // All four inputs are required. If any is missing, not a single user is created
                // and no message is given.
                if (group != null && list != null && policyGuid != Guid.Empty && this._dlgImportFile.ImportedLines != null)
                {
                    PluginUserList users = new PluginUserList();

                    ISMTPUser ismtCUser = null;

                    // The group's default state and language are read once and applied to every
                    // imported user.
                    UserStateEnum userState = group.DefaultUserState;
                    int languageId = group.DefaultLanguageID;

                    foreach (string str in this._dlgImportFile.ImportedLines)
                    {

                        string emailAddress = str.Trim().ToLower();

                        if (MailStrategy.ValidateEmail(emailAddress))
                        {
                            // Conversion happens only after validation succeeds. The domain and
                            // duplicate checks both use the converted address, and an address is
                            // kept only if its domain is one of the group's TopDomains.
                            emailAddress = MailStrategy.ConvertToEmailAddress(emailAddress);

                            // check the domain belongs to the usergroup
                            if (group.TopDomains.Contains(MailStrategy.SplitEmailAddress(emailAddress).Domain))
                            {
                                // check the email address is new
                                if (list.FindIndex(delegate(string s) { return Functions.StringCompareIgnoreCase(emailAddress, s); }) == -1)
                                {
                                    // Each new user gets a fresh Guid, "[Imported address]" as
                                    // both of its first two strings, a generated password and no
                                    // extra addresses. It is a Normal user in this group with the
                                    // default policy, Guid.Empty in the following Guid, and
                                    // SecurityType None.
                                    ismtCUser = new DatabaseDirectoryUser(
                                        Guid.NewGuid(),
                                        String.Concat("[Imported ", emailAddress, "]"),
                                        String.Concat("[Imported ", emailAddress, "]"),
                                        Password.GeneratePassword(),
                                        emailAddress,
                                        (string[])null,
                                        this.UsergroupID, userState,
                                        Common.UserDirectory.UserTypeEnum.Normal,
                                        policyGuid,
                                        Guid.Empty,
                                        languageId,
                                        Common.Plugin.v1.UserDirectory.SecurityTypeEnum.None);

                                    users.Add(ismtCUser);

                                    list.Add(emailAddress);
                                }
                            }
                        }
                    }

                    // Only the newly created users are saved, and only if there is at least one.
                    if (users.Count > 0)
                    {
                        // Save the imported users
                        CacheManager.SetUserList(users, true);
                    }
                }
                
            }
        }
		#endregion

        #region Event handlers
        /// <summary>
        /// Copies the current context into the import dialog, then shows it and requests
        /// initialization.
        /// </summary>
        private void _btnImportMailboxes_Click(object sender, EventArgs e)
        {
            this._dlgImportFile.LanguageID = this.LanguageID;
            this._dlgImportFile.UsergroupID = this.UsergroupID;
            this._dlgImportFile.SecurityType = this.SecurityType;

            this._dlgImportFile.Visible = true;
            this._dlgImportFile.InitializeDialog = true;
        }

        /// <summary>
        /// Copies the current context into the merge dialog, requests initialization and shows it.
        /// </summary>
        private void _btnMergeMultipleMailboxes_Click(object sender, EventArgs e)
        {
            this._dlgMergeMultipleMailboxes.LanguageID = this.LanguageID;
            this._dlgMergeMultipleMailboxes.UsergroupID = this.UsergroupID;
            this._dlgMergeMultipleMailboxes.SecurityType = this.SecurityType;

            this._dlgMergeMultipleMailboxes.InitializeDialog = true;
            this._dlgMergeMultipleMailboxes.Visible = true;
        }
        #endregion
    }
}
