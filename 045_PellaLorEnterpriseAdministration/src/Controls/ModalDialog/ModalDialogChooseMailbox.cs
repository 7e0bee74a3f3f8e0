/*
 * Shows the users of the current usergroup in a paged grid with a radio button per row, and
 * returns the chosen user's guid as the dialog result when it closes. The choice is copied from
 * the grid into ViewState before each page change and each choose attempt, so a pick made on an
 * earlier page survives paging. Users listed in ExcludeUserIDList are removed before binding.
 * Binding happens in OnPreRender only on requests that set DoDataBind: the first opening, a page
 * change, or a choose click with no selection.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using PellaLor.Enterprise.Resources.Text;
using PellaLor.Common.Web.Controls;

using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web.Controls.Data;
using DataPager = PellaLor.Common.Web.Controls.Data.DataPager;
using System.Collections.Generic;

namespace PellaLor.Enterprise.Administration.Controls.ModalDialog
{
    /// <summary>
    /// A modal dialog control for choosing the mailbox in plugin administration.
    /// </summary>
    public sealed class ModalDialogChooseMailbox : SecureModalDialog, IEnterpriseTextSection
    {
        #region Web controls
        private DataPager _pagerMailboxes = null;
        private Controls.Data.DataGridChooseMailbox _dgMailboxes = null;

        #region Handle choose user

        /// <summary>
        /// The button that allows the user to choose a mailbox from within the modal dialog.
        /// </summary>
        private ExImageButton _btnChooseUser = null;

        #endregion

        #region Cancel

        /// <summary>
        /// The cancel button which allows the user to close the Choose mailbox modal dialog.
        /// </summary>
        private ExImageButton _btnCancel = null;

        #endregion

        #endregion

        #region Constants

        /// <summary>
        /// Dialog size in pixels, applied by the constructor.
        /// </summary>
        private const int DEFAULT_WIDTH_IN_PIXELS = 720;
        private const int DEFAULT_HEIGHT_IN_PIXELS = 455;

        #endregion

        #region Text resources

        /// <summary>
        /// Text lookups use this section with index TextIDChooseMailbox, and the matching TEXT
        /// entry serves as the fallback string.
        /// </summary>
        private const string TEXT_SECTION = "EnterpriseModalDialogSelectMailbox";
        private static readonly string[] TEXT = { "Choose mailbox" };
        private const int TextIDChooseMailbox = 0;

        #endregion

        /// <summary>
        /// Rows per grid page; also used as the pager button count and as the marker that paging
        /// has already been configured.
        /// </summary>
        private const int _pageSize = 10;

        /// <summary>
        /// A plain field rather than ViewState, so it starts false on every request and binding
        /// happens only when something on that request turns it on.
        /// </summary>
        private bool _doDataBind;

        #region Init

        public ModalDialogChooseMailbox()
        {
            base.Width = Unit.Pixel(DEFAULT_WIDTH_IN_PIXELS);
            base.Height = Unit.Pixel(DEFAULT_HEIGHT_IN_PIXELS);
        }

        #endregion

        #region Build page

        /// <summary>
        /// Adds the various controls to the panel, then adds the panel to the dialog box.
        /// </summary>
        protected override void BuildPage()
        {
            #region Dg mailboxes

            _dgMailboxes = new Controls.Data.DataGridChooseMailbox();
            _dgMailboxes.ID = "_dgMailboxes";

            #endregion

            #region Pager

            _pagerMailboxes = new DataPager();
            _pagerMailboxes.ID = "_pagerMailboxes";
            _pagerMailboxes.PageInfoText = Common.Resources.Text.CommonPhrases.GetText(this.LanguageID, Common.Resources.Text.CommonPhrases.IDs.Page);
            // The pager raises Command with the 1-based page number as its argument.
            _pagerMailboxes.Command += new CommandEventHandler(this.PagerMailboxes_PageChanged);

            #endregion

            #region Choose user

            _btnChooseUser = new ExImageButton();
            _btnChooseUser.ID = "_btnChooseUser";
            _btnChooseUser.Text = Common.Resources.Text.TextResource.GetText(this.LanguageID, TEXT_SECTION, TextIDChooseMailbox, TEXT[TextIDChooseMailbox]);
            _btnChooseUser.Click += new EventHandler(this._btnChooseUser_Click);

            #endregion

            #region Cancel

            _btnCancel = new ExImageButton();
            _btnCancel.ID = "_btnCancel";
            _btnCancel.Text = CommonPhrases.GetText(this.LanguageID, CommonPhrases.IDs.Cancel);
            _btnCancel.Click += new EventHandler(this._btnCancel_Click);

            #endregion

            #region Final mount procedure

            // On the first opening the grid has no data yet, so binding is requested for this
            // request's pre-render.
            if (this.InitializeDialog)
            {
                this.DoDataBind = true;
            }

            // The title is set before the header literal below, which embeds its text.
            this.Title = Common.Resources.Text.TextResource.GetText(this.LanguageID, TEXT_SECTION, TextIDChooseMailbox, TEXT[TextIDChooseMailbox]);

            this.Controls.Add(new LiteralControl("<table cellpadding=\"0\" cellspacing=\"0\" style=\"border-width:0px;width:100%;\">"));
            this.Controls.Add(new LiteralControl("<tr><td class=\"WorkSpaceHeaderTxt\" style=\"padding:4px;\">" + this.Title + "</td></tr>"));
            this.Controls.Add(new LiteralControl("<tr><td height=\"9\" style=\"height:9px;background-image:url('/img/hdot.gif');background-repeat:repeat-x;\"><img height=\"9\" src=\"/img/tdot.gif\" style=\"border-width:0px;\"/></td></tr>"));
            this.Controls.Add(new LiteralControl("<tr><td>"));
            this.Controls.Add(new LiteralControl("<table cellpadding=\"4\" cellspacing=\"4\" style=\"border-width:0px;width:100%;\">"));
            this.Controls.Add(new LiteralControl("<tr><td style=\"white-space:nowrap;\">"));
            this.Controls.Add(_dgMailboxes);
            this.Controls.Add(new LiteralControl("</td></tr><tr><td style=\"white-space:nowrap;\">"));
            this.Controls.Add(_pagerMailboxes);
            this.Controls.Add(new LiteralControl("</td></tr>"));
            this.Controls.Add(new LiteralControl("</table></td></tr>"));
            // The buttons go into the dialog's bottom-right cell, not into the table built here.
            this.RightBottomCell.Controls.Add(_btnChooseUser);
            this.RightBottomCell.Controls.Add(new LiteralControl("&nbsp;"));
            this.RightBottomCell.Controls.Add(_btnCancel);
            this.Controls.Add(new LiteralControl("</table>"));

            #endregion
        }

        #endregion

        #region Event handlers

        private void _btnCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void _btnChooseUser_Click(object sender, EventArgs e)
        {
            // Copies the radio choice on the current page into ViewState first, so a mailbox
            // picked on this page counts.
            this.UpdateSelectedMailbox();

            // An empty selection gives the all-zero guid, so the dialog stays open until a
            // mailbox is picked.
            string updatedMailbox = this.SelectedMailbox.ToString();
            if (this.SelectedMailbox != Guid.Empty)
            {
                // The dialog result is the selected user's guid in string form.
                base.Close(updatedMailbox);
                return;
            }

            // Rebinding redraws the grid so the dialog stays usable while it remains open.
            this.DoDataBind = true;
        }

        #endregion

        #region Pager events

        /// <summary>
        /// Handles the event when the page is changed within the data grid list of mailboxes.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Used to determine the index of the current page.</param>
        private void PagerMailboxes_PageChanged(object sender, CommandEventArgs e)
        {
            // Saves the selection on the page being left before the grid moves on.
            this.UpdateSelectedMailbox();
            // The argument is 1-based; for example, page 3 gives grid index 2, while the pager
            // keeps 3 as its current index.
            int i = Convert.ToInt32(e.CommandArgument);
            _dgMailboxes.CurrentPageIndex = i - 1;
            _pagerMailboxes.CurrentIndex = i;
            this.DoDataBind = true;
        }

        #endregion

        #region Properties

        private bool DoDataBind
        {
            get
            {
                return _doDataBind;
            }

            set
            {
                _doDataBind = value;
            }
        }

        /// <summary>
        /// Gets and sets the list of users to exclude.
        /// </summary>
        public List<Guid> ExcludeUserIDList
        {
            set
            {
                // The guid list is kept in ViewState as a byte array through the helper, and the
                // getter decodes it back.
                this.ViewState["ExcludeUserIDList"] = ASPNetHelper.SerializeGuidList(value);
            }

            get
            {
                byte[] serializedGuids = this.ViewState["ExcludeUserIDList"] as byte[];
                return ASPNetHelper.DeserializeGuidList(serializedGuids);
            }
        }

        #endregion

        #region Data bind

        private void BindData()
        {
            #region Configure the page

            // Paging is configured only while the grid's page size is not yet 10, which also puts
            // the grid on its first page; later binds keep the CurrentPageIndex set by the pager.
            if (_dgMailboxes.PageSize != _pageSize)
            {
                _dgMailboxes.AllowPaging = true;
                _dgMailboxes.PagerStyle.PageButtonCount = _pageSize;
                _dgMailboxes.PageSize = _pageSize;
                _dgMailboxes.CurrentPageIndex = 0;
            }

            #endregion

            PluginUserList users = EnterpriseCacheManager.GetUserList(true).GetUsergroupUsers(this.UsergroupID);

            #region Exclude selected users from list

            List<Guid> excludeList = this.ExcludeUserIDList;
            if (excludeList.Count != 0)
            {
                // Users whose UniqueID is in the exclude list are dropped before binding, so they
                // cannot be chosen; an empty list skips this step.
                users.RemoveAll(delegate(IPluginUser user) { return excludeList.Contains(user.UniqueID); });
            }

            #endregion

            _dgMailboxes.DataSource = users;
            _dgMailboxes.DataBind();

            // The grid's page count is known only after DataBind, so the pager is updated
            // afterwards.
            _pagerMailboxes.PageCount = _dgMailboxes.PageCount;

            // Passing the stored choice back to the grid keeps the matching radio button checked
            // after a rebind or page change.
            _dgMailboxes.RadioButtonEnabled = this.SelectedMailbox.ToString();
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            if (this.DoDataBind)
            {
                this.BindData();
            }
        }

        #endregion

        public override void Close(string result)
        {
            // Child controls are cleared before the base close runs.
            this.Controls.Clear();
            base.Close(result);
        }

        #region Selection

        private Guid SelectedMailbox
        {
            get
            {
                // Stored as a string; a missing or unparsable value yields Guid.Empty, since parse
                // errors are swallowed.
                string guid = this.ViewState["SelectedMailbox"] as string;
                Guid selectedMailbox = Guid.Empty;
                if (!string.IsNullOrEmpty(guid))
                {
                    try
                    {
                        selectedMailbox = new Guid(guid);
                    }
                    catch { }
                }
                return selectedMailbox;
            }
            set
            {
                this.ViewState["SelectedMailbox"] = value.ToString();
            }
        }

        private void UpdateSelectedMailbox()
        {
            string rbe = _dgMailboxes.RadioButtonEnabled;
            // An empty or unparsable grid value leaves the earlier selection in place rather than
            // clearing it.
            if (!string.IsNullOrEmpty(rbe))
            {
                try
                {
                    this.SelectedMailbox = new Guid(rbe);
                }
                catch { }
            }
        }

        #endregion
    }
}
