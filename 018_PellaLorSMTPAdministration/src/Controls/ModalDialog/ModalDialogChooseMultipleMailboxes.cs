/*
 * Lets the user tick mailboxes of a usergroup across the pages of a grid, and keeps the ticks in
 * view state as page-index and user-ID pairs. BuildPage creates the grid, a pager and the save and
 * cancel buttons. OnInitializeDialog and each page change set a flag so that OnPreRender binds the
 * grid after the postback events have run. Before each page change and on save, the ticks of the
 * shown page replace that page's stored entries, and binding pushes the stored entries for the
 * shown page back into the grid. SelectedUsers reduces the stored pairs to user IDs.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Resources;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;

using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Web;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.Web.Controls.Data;
using PellaLor.SMTP.Administration.Controls.Data;

#endregion

namespace PellaLor.SMTP.Administration.Controls.ModalDialog
{
    /// <summary>
    /// Represents a client side modal dialog showing a window where the specified user can chose multiple users.
    /// </summary>
    public sealed class ModalDialogChooseMultipleMailboxes : PellaLor.Common.Web.Controls.SecureModalDialog
    {
        #region Constants

        private const int DEFAULT_WIDTH_IN_PIXELS = 600;
        private const int DEFAULT_HEIGHT_IN_PIXELS = 500;
        /// <summary>
        /// BindData uses this both as the grid's page size and as the number of page buttons.
        /// </summary>
        private const int DEFAULT_PAGESIZE = 10;

        /// <summary>
        /// Result passed to Close when the user saves; cancel closes with no result.
        /// </summary>
        public const string MODALDIALOG_RESULT_SAVECHANGES = "SAVE";

        #endregion Constants

        #region Local fields

        private DataGridMergeMultipleMailboxes _dgMailboxes;
        private DataPager _pagerMailboxes;
        /// <summary>
        /// Not kept in view state, so it starts false on every request and only triggers binding in
        /// requests that set it.
        /// </summary>
        private bool _doDataBind = false;

        private ExImageButton _btnSaveChanges;
        private ExImageButton _btnCancelChanges;

        #endregion Local fields

        #region Constructor

        /// <summary>
        /// Constructor of this type.
        /// </summary>
        public ModalDialogChooseMultipleMailboxes()
        {
            Width = Unit.Pixel(DEFAULT_WIDTH_IN_PIXELS);
            Height = Unit.Pixel(DEFAULT_HEIGHT_IN_PIXELS);
        }

        #endregion Constructor

        #region Private properties

        private bool DoDataBind
        {
            get { return _doDataBind; }
            set { _doDataBind = value; }
        }
        #endregion Private properties

        #region Properties

        /// <summary>
        /// Gets or sets the list with users that can be monitored.
        /// </summary>
        private List<IPair<int, Guid>> ChooseUserList
        {
            get 
            {
                List<IPair<int, Guid>> chooseUserList = new List<IPair<int, Guid>>();

                // The stored text has the form "page:guid;page:guid", so "0:A;2:B" parses into the
                // pairs (0, A) and (2, B). A missing key gives an empty list.
                string rawdata = ViewState["ChooseUserList"] as string;
                if (rawdata == null)
                {
                    return chooseUserList;
                }

                string[] rawlist = rawdata.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < rawlist.Length; i++)
                {
                    string rawel = (string)rawlist.GetValue(i);
                    string[] elements = rawel.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
                    // Pieces that do not split into exactly two parts are skipped. A bad number or
                    // GUID text throws from Convert.ToInt32 or the Guid constructor.
                    if (elements.Length == 2)
                    {
                        chooseUserList.Add(new Pair<int, Guid>(Convert.ToInt32(elements[0]), new Guid(elements[1])));
                    }
                }

                return chooseUserList;
            }

            set
            {
                // An empty list stores an empty string, and the getter turns that back into an
                // empty list because RemoveEmptyEntries drops everything.
                StringBuilder sb = new StringBuilder(1024);
                foreach (IPair<int, Guid> chooseUser in value)
                {
                    if (sb.Length != 0)
                    {
                        sb.Append(';');
                    }

                    sb.Append(Convert.ToString(chooseUser.First));
                    sb.Append(':');
                    sb.Append(chooseUser.Second.ToString());
                }

                ViewState["ChooseUserList"] = sb.ToString();
            }
        }

        /// <summary>
        /// Gets all users that are selected/enabled to be monitored.
        /// </summary>
        public List<Guid> SelectedUsers
        {
            get 
            {
                List<Guid> selection = new List<Guid>();
                // Each read parses view state again. The page index of each pair is dropped here.
                foreach (IPair<int, Guid> chooseUser in ChooseUserList)
                {
                    selection.Add(chooseUser.Second);
                }

                return selection;
            }
        }

        #endregion Properties

        #region Protected methods

        protected override void BuildPage()
        {
            _dgMailboxes = new DataGridMergeMultipleMailboxes();
            _dgMailboxes.ID = "_dgMailboxes";
            _dgMailboxes.LanguageID = LanguageID;

            _pagerMailboxes = new DataPager();
            _pagerMailboxes.ID = "_pagerMailboxes";
            _pagerMailboxes.PageInfoText = PellaLor.Common.Resources.Text.CommonPhrases.GetText(this.LanguageID, 59);
            _pagerMailboxes.Command += new CommandEventHandler(this.PagerMailboxes_PageChanged);

            _btnSaveChanges = new ExImageButton();
            _btnSaveChanges.ID = "_btnSaveChanges";
            _btnSaveChanges.Text = PellaLor.Common.Resources.Text.CommonPhrases.GetText(this.LanguageID, 0);
            _btnSaveChanges.Click += new EventHandler(this._btnSaveChanges_Click);

            _btnCancelChanges = new ExImageButton();
            _btnCancelChanges.ID = "_btnCancelChanges";
            _btnCancelChanges.Text = PellaLor.Common.Resources.Text.CommonPhrases.GetText(this.LanguageID, 1);
            _btnCancelChanges.Click += new EventHandler(this._btnCancelChanges_Click);

            Controls.Add(new LiteralControl("<table cellpadding=\"0\" cellspacing=\"0\" style=\"border-width:0px;width:100%;\">"));

            Controls.Add(new LiteralControl("<tr><td class=\"WorkSpaceHeaderTxt\" style=\"padding:0px 4px;\">" + Title + "</td></tr>"));
            Controls.Add(new LiteralControl("<tr><td height=\"9\" style=\"height:9px;background-image:url('/images/hdot.gif');background-repeat:repeat-x;\"><img height=\"9\" src=\"/images/tdot.gif\" style=\"border-width:0px;\"/></td></tr>"));

            Controls.Add(new LiteralControl("<tr><td><table cellpadding=\"4\" cellspacing=\"4\" style=\"border-width:0px;width:100%;\">"));

            Controls.Add(new LiteralControl("<tr><td>"));
            Controls.Add(_dgMailboxes);
            Controls.Add(new LiteralControl("</td></tr>"));

            Controls.Add(new LiteralControl("<tr><td style=\"white-space:nowrap;\">"));
            Controls.Add(_pagerMailboxes);
            Controls.Add(new LiteralControl("</td></tr>"));

            Controls.Add(new LiteralControl("</table></td></tr>"));

            Controls.Add(new LiteralControl("</table>"));

            // The buttons go into the base dialog's bottom-right cell rather than into the body
            // table.
            RightBottomCell.Controls.Add(_btnSaveChanges);
            RightBottomCell.Controls.Add(new LiteralControl("&nbsp;"));
            RightBottomCell.Controls.Add(_btnCancelChanges);
        }

        /// <summary>
        /// Dont save changes and close the dialog.
        /// </summary>
        private void _btnCancelChanges_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Save the changes and close the dialog.
        /// </summary>
        private void _btnSaveChanges_Click(object sender, EventArgs e)
        {
            // The shown page's ticks are stored here, because otherwise they are only stored when
            // the page changes.
            UpdateChooseUserCheckboxList();

            Close(MODALDIALOG_RESULT_SAVECHANGES);
        }

        protected override void OnInitializeDialog()
        {
            // Requests a bind in OnPreRender when the dialog is opened.
            DoDataBind = true;
        }

        #endregion Protected methods

        #region Private methods

        /// <summary>
        /// Bind the data. Should be the last thing to do.
        /// </summary>
        private void BindData()
        {
            // Paging is set up, and the grid returned to the first page, only while the page size
            // differs from DEFAULT_PAGESIZE. Once the two match, later binds keep the current page
            // index.
            if (_dgMailboxes.PageSize != DEFAULT_PAGESIZE)
            {
                _dgMailboxes.AllowPaging = true;
                _dgMailboxes.PagerStyle.PageButtonCount = DEFAULT_PAGESIZE;
                _dgMailboxes.PageSize = DEFAULT_PAGESIZE;
                _dgMailboxes.CurrentPageIndex = 0;
            }

            //Bind read only data grid for users
            _dgMailboxes.DataSource = CacheManager.GetUserList(true).GetUsergroupUsers(this.UsergroupID);
            // The data binding sets the grid's PageCount, so the pager count is copied only after
            // it.
            _dgMailboxes.DataBind();

            //Show any pager value needed
            _pagerMailboxes.PageCount = _dgMailboxes.PageCount;

            //Update check boxes in current page
            List<string> chooseList = new List<string>();
            foreach (IPair<int, Guid> chooseUser in ChooseUserList)
            {
                // Only entries stored for the shown page are applied; entries for other pages stay
                // in view state.
                if (chooseUser.First == _dgMailboxes.CurrentPageIndex)
                {
                    chooseList.Add(chooseUser.Second.ToString());
                }
            }

            // With nothing stored for this page, ChooseUserEnabled is left as the grid has it.
            if (chooseList.Count != 0)
            {
                _dgMailboxes.ChooseUserEnabled = chooseList;
            }
        }

        /// <summary>
        /// Change page in gridview.
        /// </summary>
        private void PagerMailboxes_PageChanged(object sender, CommandEventArgs e)
        {
            //Update check boxes for current view
            UpdateChooseUserCheckboxList();

            //Change grid view page
            int newPageIndex = Convert.ToInt32(e.CommandArgument) - 1;
            // The pager is one-based and the grid is zero-based. A CommandArgument of "3" gives
            // grid index 2 and pager index 3.
            _dgMailboxes.CurrentPageIndex = newPageIndex;
            _pagerMailboxes.CurrentIndex = newPageIndex + 1;

            // Take this order in that order!!! Otherwise it wont work.
            DoDataBind = true;
        }

        /// <summary>
        /// Replaces the stored entries for the shown page with the grid's ticked user IDs and
        /// leaves the entries of other pages unchanged.
        /// </summary>
        private void UpdateChooseUserCheckboxList()
        {
            int page = _dgMailboxes.CurrentPageIndex;

            List<IPair<int, Guid>> chooseUserList = this.ChooseUserList;

            //Remove all choosen users in current page to insert new choose users in current page
            foreach (IPair<int, Guid> chooseUser in new IterationIsolate<IPair<int, Guid>>(chooseUserList))
            {
                if (chooseUser.First == page)
                {
                    // The removal changes chooseUserList itself, while the loop runs over the
                    // IterationIsolate wrapper.
                    chooseUserList.Remove(chooseUser);
                }
            }

            // Each ticked ID is stored with the shown page. Ticking A and B on page 1 adds (1, A)
            // and (1, B).
            foreach (string userID in _dgMailboxes.ChooseUserEnabled)
            {
                chooseUserList.Add(new Pair<int, Guid>(page, new Guid(userID)));
            }

            // The getter returns a freshly parsed list, so changes persist only through this
            // assignment.
            this.ChooseUserList = chooseUserList;
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            // Binding happens here, after the click and command handlers, so it sees the page
            // index they set.
            if (DoDataBind)
            {
                //bind grid view
                BindData();
            }
        }

        #endregion Private methods
    }
}
