using System;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.Web.Controls.Data;
using PellaLor.Exchange.Policy.PolicyAction.MoveToFolder.Controls.Data;
using PellaLor.Exchange.Policy.PolicyAction.MoveToFolder.Web;

namespace PellaLor.Exchange.Policy.PolicyAction.MoveToFolder.Controls.ModalDialog
{
    /// <summary>
    /// Dialog to choose the user to redelegate in the action move to the folder.
    /// </summary>
    public sealed class ModalDialogChooseRedelegateUser
        : Common.Web.Controls.ModalDialog
    {
        private bool _doDataBind;

        private readonly MoveToFolderPolicyActionAdminstration _parent;

        private DataGridChooseRedelegateUsers _dgChooseRedelegateUsers;
        private DataPager _pagerUsers;
        private ExImageButton _btnSaveChanges;
        private ExImageButton _btnCancelChanges;

        private const int DEFAULT_WIDTH_PIXELS = 620;
        private const int DEFAULT_HEIGHT_PIXELS = 415;
        private const int DEFAULT_PAGE_SIZE = 10;

        public ModalDialogChooseRedelegateUser(
            MoveToFolderPolicyActionAdminstration parent)
        {
            Width = System.Web.UI.WebControls.Unit.Pixel(DEFAULT_WIDTH_PIXELS);
            Height = System.Web.UI.WebControls.Unit.Pixel(DEFAULT_HEIGHT_PIXELS);

            this._parent = parent;
        }

        /// <summary>
        /// Gets or sets whether a data bind need to be done when a case is posted.
        /// False if no data bind need to be done.
        /// True if a data bidn need to be done.
        /// </summary>
        private bool DoDataBind
        {
            get { return _doDataBind; }
            set { _doDataBind = value; }
        }

        private PluginUserList GetRedelegateUsers()
        {
            // A null list is passed on as is, and the grid is then bound to null.
            PluginUserList users = _parent.PluginUserList;

            if (users != null)
            {
                // The parent's list is copied before groups are removed, so the parent still holds
                // every entry, groups included.
                users = new PluginUserList(users); // Create a copy to avoid changes in the copied list.

                // Walking backwards keeps the indexes of entries not yet visited valid while
                // RemoveAt shifts the later ones down.
                for (int i = users.Count - 1; i >= 0; i--)
                {
                    IPluginUser user = users[i];
                    if (user.UserType == UserTypeEnum.Group)
                    { // Don't want to display proups here.
                        users.RemoveAt(i);
                    }
                }
            }

            return users;
        }

        /// <summary>
        /// Creates the child controls needed to represent this modal dialog window.
        /// </summary>
        protected override void CreateChildControls()
        {
            Title = MoveToFolderPolicyActionTextResource.GetText(this.LanguageID, TextIdentifier.ModalDialogChooseRedelegateUserTitle);

            base.CreateChildControls();

            // The flag is set here so the child controls built through the base call are not built
            // a second time.
            ChildControlsCreated = true;
        }

        /// <summary>
        /// Create and adds all controls to the dialog.
        /// </summary>
        protected override void BuildPage()
        {
            this._dgChooseRedelegateUsers = new DataGridChooseRedelegateUsers();
            this._dgChooseRedelegateUsers.ID = "_dgChooseRedelegateUsers";
            this._dgChooseRedelegateUsers.LanguageID = LanguageID;

            this._pagerUsers = new DataPager();
            this._pagerUsers.ID = "_pagerUsers";
            this._pagerUsers.PageInfoText = Common.Resources.Text.CommonPhrases.GetText(LanguageID, Common.Resources.Text.CommonPhrasesIdentifier.DataPager_PageInfoLabel);
            this._pagerUsers.Command += new System.Web.UI.WebControls.CommandEventHandler(_pagerUsers_Command);

            this._btnSaveChanges = new ExImageButton();
            this._btnSaveChanges.ID = "_btnSaveChanges";
            this._btnSaveChanges.Text = Common.Resources.Text.CommonPhrases.GetText(LanguageID, Common.Resources.Text.CommonPhrasesIdentifier.Button_Save);
            this._btnSaveChanges.Click += new EventHandler(_btnSaveChanges_Click);

            this._btnCancelChanges = new ExImageButton();
            this._btnCancelChanges.ID = "_btnCancelChanges";
            this._btnCancelChanges.Text = Common.Resources.Text.CommonPhrases.GetText(LanguageID, Common.Resources.Text.CommonPhrasesIdentifier.Button_Cancel);
            this._btnCancelChanges.Click += new EventHandler(_btnCancelChanges_Click);

            Controls.Add(new System.Web.UI.LiteralControl("<table cellpadding=\"4\" cellspacing=\"4\" style=\"border-width:0px;width:100%;\"><tr><td>"));
            Controls.Add(_dgChooseRedelegateUsers);
            Controls.Add(new System.Web.UI.LiteralControl("<br/>"));
            Controls.Add(_pagerUsers);
            Controls.Add(new System.Web.UI.LiteralControl("</td></tr><tr><td><div align=\"right\">"));
            Controls.Add(this._btnSaveChanges);
            Controls.Add(new System.Web.UI.LiteralControl("&nbsp;"));
            Controls.Add(this._btnCancelChanges);
            Controls.Add(new System.Web.UI.LiteralControl("</td></tr></table>"));
        }

        /// <summary>
        /// Initializes the content of the dialog with the required data.
        /// </summary>
        protected override void OnInitializeDialog()
        { // Forcing a bind.
            // Opening the dialog must fill the grid, so the bind is requested here and done in
            // OnPreRender.
            DoDataBind = true;
        }

        /// <summary>
        /// Sets a specified page to be the current page.
        /// </summary>
        private void _pagerUsers_Command(object sender, System.Web.UI.WebControls.CommandEventArgs e)
        {
            int currentPage = Convert.ToInt32(e.CommandArgument);

            // The pager is 1-based while the grid's CurrentPageIndex is 0-based, so page 3 on the
            // pager selects grid index 2; the pager keeps the 1-based number.
            this._dgChooseRedelegateUsers.CurrentPageIndex = currentPage - 1;
            this._pagerUsers.CurrentIndex = currentPage;

            // The new page index takes effect only after a rebind, done in OnPreRender.
            DoDataBind = true;
        }

        /// <summary>
        /// Cancels the changes an closes the dialog.
        /// 'Changes' isn't done yet, this happens in the save method.
        /// </summary>
        private void _btnCancelChanges_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Saves the changes and closes the dialog.
        /// </summary>
        private void _btnSaveChanges_Click(object sender, EventArgs e)
        {
            Guid userID = this._dgChooseRedelegateUsers.ChosenUserID;
            // Guid.Empty means no user was picked; the dialog then closes with an empty string
            // instead of the Guid text.
            if (userID != Guid.Empty)
            {
                // The chosen user goes back to the caller as the Guid's string form.
                this.Close(userID.ToString());
            }
            else
            {
                this.Close("");
            }
        }

        /// <summary>
        /// Sets data bind if needed.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            // BindData runs after the base PreRender and after the postback events, so a page
            // change made in a Command handler is already set when the grid binds.
            base.OnPreRender(e);

            // Binding happens only when the dialog is opened or the page changes, so postbacks
            // such as Save keep the grid as it was and the chosen user is not lost to a rebind.
            if (DoDataBind)
            {
                BindData();
            }
        }

        /// <summary>
        /// Binds the relevant policy data to the dialog.
        /// </summary>
        private void BindData()
        {
            // A PageSize other than ten means the grid has not yet been set up for this dialog, so
            // paging is switched on and the index reset to the first page once; later binds keep
            // the page chosen through the pager.
            if (this._dgChooseRedelegateUsers.PageSize != DEFAULT_PAGE_SIZE)
            { // Sets the default settings for this data grid.
                this._dgChooseRedelegateUsers.AllowPaging = true;
                // The same constant also caps the number of page buttons the grid's own pager
                // shows at ten.
                this._dgChooseRedelegateUsers.PagerStyle.PageButtonCount = DEFAULT_PAGE_SIZE;
                this._dgChooseRedelegateUsers.PageSize = DEFAULT_PAGE_SIZE;
                this._dgChooseRedelegateUsers.CurrentPageIndex = 0;
            }

            this._dgChooseRedelegateUsers.DataSource = this.GetRedelegateUsers();
            this._dgChooseRedelegateUsers.DataBind();

            // PageCount is only known after DataBind, so the pager must be updated after the bind,
            // not before it.
            this._pagerUsers.PageCount = this._dgChooseRedelegateUsers.PageCount;
        }
    }
}
