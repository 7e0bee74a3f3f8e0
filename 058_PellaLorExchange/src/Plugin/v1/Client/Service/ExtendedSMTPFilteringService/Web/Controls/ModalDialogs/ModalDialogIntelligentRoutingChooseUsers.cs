/*
 * A modal dialog that lists the users of the dialog's usergroup in a paged grid with a tick box
 * per user and keeps the selection across postbacks. The selection lives in view state in two
 * forms: the list of mailbox IDs the dialog was opened with, and a "page:guid" string of boxes
 * ticked on pages already read. Before a page change or sort, UpdateChooseUserCheckboxList moves
 * the ticks of the page shown into that string and drops those users from the opening list. The
 * handler then sets DoDataBind, and OnPreRender rebinds the grid and restores the ticks of the new
 * page. SelectedMailboxIDs merges both forms, and Save closes with a result the opener can test.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using DataPager = PellaLor.Common.Web.Controls.Data.DataPager;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.Web.Controls.Data;
using PellaLor.Enterprise.Administration.Controls;
using PellaLor.Exchange.Plugin.v1.Client.Service.ExtendedSMTPFilteringService.Web.Controls.Data;

namespace PellaLor.Exchange.Plugin.v1.Client.Service.ExtendedSMTPFilteringService.Web.Controls.ModalDialogs
{
    public sealed class ModalDialogIntelligentRoutingChooseUsers : SecureModalDialog
    {
        /// <summary>
        /// The initial dialog size in pixels, applied in the constructor.
        /// </summary>
        private const int DEFAULT_WIDTH_IN_PIXELS = 800;
        private const int DEFAULT_HEIGHT_IN_PIXELS = 500;
        /// <summary>
        /// Rows per grid page and number of page buttons, both applied by BindData.
        /// </summary>
        private const int DEFAULT_PAGESIZE = 10;

        #region ModalDialogDefineResult

        /// <summary>
        /// The close result used by Save. Cancel closes with no result, so the opener can tell the
        /// two apart.
        /// </summary>
        internal const string MODALDIALOG_UPDATE_USER_LIST = "INTELLIGENTROUTINGUPDATEUSERLIST";

        #endregion

        /// <summary>
        /// Cache of the view-state list. It stays null until the getter first deserializes it.
        /// </summary>
        private List<Guid> _mailboxIDs = null;

        /// <summary>
        /// A plain field, not kept in view state, so it starts false on each request. It is set by
        /// initialization and by the sort and page handlers, and read in OnPreRender.
        /// </summary>
        private bool _doDataBind;

        private DataPager _pagerMailboxes;
        private DataGridIntelligentRoutingChooseUsers _dgMultipleMailboxes;

        private ExImageButton _btnSave;
        private ExImageButton _btnCancel;

        public ModalDialogIntelligentRoutingChooseUsers()
        {
            Width = Unit.Pixel(DEFAULT_WIDTH_IN_PIXELS);
            Height = Unit.Pixel(DEFAULT_HEIGHT_IN_PIXELS);
        }

        private bool DoDataBind
        {
            get { return _doDataBind; }
            set { _doDataBind = value; }
        }

        /// <summary>
        /// The mailbox IDs the dialog was opened with, minus the users whose page has since been
        /// read. The getter reads view state once per request and then hands out the same cached
        /// list. A caller that changes the list must assign it back, as
        /// UpdateChooseUserCheckboxList does, or the change is not saved.
        /// </summary>
        internal List<Guid> IntelligentRoutingMailboxIDs
        {
            get
            {
                if (_mailboxIDs == null)
                {
                    byte[] listData = ViewState["mailboxIDs"] as byte[];

                    _mailboxIDs = ASPNetHelper.DeserializeGuidList(listData);
                }
                return _mailboxIDs;
            }
            set
            {
                ViewState["mailboxIDs"] = ASPNetHelper.SerializeGuidList(value);

                _mailboxIDs = value;
            }
        }

        /// <summary>
        /// Selected users stored in view state as "page:guid" pairs joined by ';', e.g.
        /// "0:&lt;guid&gt;;1:&lt;guid&gt;". The page index lets a page's ticks be restored when
        /// it is shown again.
        /// </summary>
        private List<IPair<int, Guid>> ChooseUserList
        {
            // Builds a new list on each read, so changes only stick when they are assigned back.
            // Entries that do not split into exactly two parts are skipped, and a malformed page
            // number or ID throws.
            get
            {
                List<IPair<int, Guid>> myList = new List<IPair<int, Guid>>();

                string val = ViewState["ChooseUserList"] as string;

                if (val != null)
                {
                    foreach (string element in val.Split(new char[] { ';' }
                        , StringSplitOptions.RemoveEmptyEntries))
                    {
                        string[] pair = element.Split(new char[] { ':' }
                            , StringSplitOptions.RemoveEmptyEntries);
                        if (pair.Length == 2)
                        {
                            myList.Add(new Pair<Int32, Guid>(Convert.ToInt32(pair[0]), new Guid(pair[1])));
                        }
                    }
                }
                return myList;
            }
            set
            {
                // Separators go only between entries. For example, pairs (0,a) and (2,b) give
                // 0:a;2:b, and an empty list stores an empty string.
                System.Text.StringBuilder myBuilder = new System.Text.StringBuilder(1024);

                foreach (IPair<int, Guid> pair in value)
                {
                    if (myBuilder.Length != 0)
                    {
                        myBuilder.Append(';');
                    }
                    myBuilder.Append(Convert.ToString(pair.First));
                    myBuilder.Append(':');
                    myBuilder.Append(pair.Second.ToString());
                }

                ViewState["ChooseUserList"] = myBuilder.ToString();
            }
        }

        /// <summary>
        /// Reading first folds the ticks of the page shown into view state, so boxes ticked since
        /// the last postback are counted; a read therefore changes state. Writing sets only the
        /// opening list and leaves the stored ticks as they are.
        /// </summary>
        internal List<Guid> SelectedMailboxIDs
        {
            get
            {
                UpdateChooseUserCheckboxList();
                return CreateUniqueIDList();
            }
            set
            {
                IntelligentRoutingMailboxIDs = value;
            }
        }

        /// <summary>
        /// _btnSave is created in BuildPage, so this relies on BuildPage having run first.
        /// </summary>
        protected override void SetPageAdministrationState(bool adminAllowed)
        {
            base.SetPageAdministrationState(adminAllowed);

            _btnSave.Enabled = adminAllowed;
        }

        protected override void CreateChildControls()
        {
            // Title is assigned ahead of the base call; BuildPage puts it into the header row.
            Title = ExtendedSMTPFilteringTextResource.GetText(LanguageID, ExtendedSMTPFilteringTextResource.TextIDRestrictIntelligentRoutingToTheFollowingMailboxes);
            base.CreateChildControls();
            ChildControlsCreated = true;
        }

        protected override void BuildPage()
        {
            // Pager setup
            this._pagerMailboxes = new DataPager();
            this._pagerMailboxes.ID = "_pagerMailboxes";
            this._pagerMailboxes.PageInfoText = PellaLor.Common.Resources.Text.CommonPhrases.GetText(LanguageID, 59);
            // Page changes arrive as commands whose argument is the 1-based page number.
            this._pagerMailboxes.Command += new CommandEventHandler(PagerMailboxes_PageChanged);

            // Datagrids setup
            this._dgMultipleMailboxes = new DataGridIntelligentRoutingChooseUsers(this);
            this._dgMultipleMailboxes.ID = "_dgMultipleMailboxes";
            this._dgMultipleMailboxes.LanguageID = this.LanguageID;
            this._dgMultipleMailboxes.OnSortColumnClick += new EventHandler(_dgMultipleMailboxes_OnSortColumnClick);

            this._dgMultipleMailboxes.DataPager = this._pagerMailboxes;

            // Input Buttons setup
            this._btnSave = new ExImageButton();
            this._btnSave.ID = "_btnSave";
            _btnSave.Text = PellaLor.Common.Resources.Text.CommonPhrases.GetText(LanguageID, 0);
            _btnSave.Click += new EventHandler(_btnSave_Click);

            this._btnCancel = new ExImageButton();
            this._btnCancel.ID = "_btnCancel";
            _btnCancel.Text = PellaLor.Common.Resources.Text.CommonPhrases.GetText(LanguageID, 1);
            _btnCancel.Click += new EventHandler(_btnCancel_Click);

            // Add controls to container

            this.Controls.Add(new System.Web.UI.LiteralControl("<table cellpadding=\"0\" cellspacing=\"0\" style=\"border-width:0px;width:100%;\">"));

            this.Controls.Add(new System.Web.UI.LiteralControl("<tr><td class=\"WorkSpaceHeaderTxt\" style=\"padding:0px 4px;\">" + Title + "</td></tr>"));
            this.Controls.Add(new System.Web.UI.LiteralControl("<tr><td height=\"9\" style=\"height:9px;background-image:url('/img/hdot.gif');background-repeat:repeat-x;\"><img height=\"9\" src=\"/img/tdot.gif\" style=\"border-width:0px;\"/></td></tr>"));

            this.Controls.Add(new System.Web.UI.LiteralControl("<tr><td><table cellpadding=\"4\" cellspacing=\"4\" style=\"border-width:0px;width:100%;\">"));

            this.Controls.Add(new System.Web.UI.LiteralControl("<tr><td>"));
            this.Controls.Add(_dgMultipleMailboxes);
            this.Controls.Add(new System.Web.UI.LiteralControl("</td></tr><tr><td nowrap>"));
            this.Controls.Add(_pagerMailboxes);
            this.Controls.Add(new System.Web.UI.LiteralControl("</td></tr></table></td></tr>"));

            // Save and Cancel go into the base dialog's bottom-right cell, separated by a
            // non-breaking space.
            this.RightBottomCell.Controls.Add(_btnSave);
            this.RightBottomCell.Controls.Add(new System.Web.UI.LiteralControl("&nbsp;"));
            this.RightBottomCell.Controls.Add(_btnCancel);

            this.Controls.Add(new System.Web.UI.LiteralControl("</table>"));
        }

        private void _dgMultipleMailboxes_OnSortColumnClick(object sender, EventArgs e)
        {
            // Ticks are read before the sort takes effect, while the grid still shows the old
            // order.
            UpdateChooseUserCheckboxList();

            // Folds every chosen ID into the opening list, which does not depend on page numbers;
            // this matters because a sort moves users between pages.
            SelectedMailboxIDs = CreateUniqueIDList();

            DoDataBind = true;
        }

        private void PagerMailboxes_PageChanged(object sender, CommandEventArgs e)
        {
            // This must run before the page index changes, so the ticks are stored under the page
            // they were made on.
            UpdateChooseUserCheckboxList();

            // The argument is 1-based and the grid index is 0-based. For example, argument 3 gives
            // grid index 2 and pager index 3.
            int selectedPage = Convert.ToInt32(e.CommandArgument) - 1;
            _dgMultipleMailboxes.CurrentPageIndex = selectedPage;
            _pagerMailboxes.CurrentIndex = selectedPage + 1;

            DoDataBind = true;
        }

        private void _btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void _btnSave_Click(object sender, EventArgs e)
        {
            Close(MODALDIALOG_UPDATE_USER_LIST);
        }

        /// <summary>
        /// Flattens the stored pairs into a list of IDs in stored order, followed by the marked
        /// users of the pages not read since the dialog opened or the last sort.
        /// </summary>
        private List<Guid> CreateUniqueIDList()
        {
            List<Guid> myList = new List<Guid>();

            List<IPair<Int32, Guid>> myPairs = ChooseUserList;
            foreach (IPair<Int32, Guid> pair in myPairs)
            {
                myList.Add(pair.Second);
            }
            // Opening IDs already present among the pairs are skipped, so they are not added
            // twice.
            foreach (Guid mailboxID in IntelligentRoutingMailboxIDs)
            {
                if (!myList.Contains(mailboxID))
                {
                    myList.Add(mailboxID);
                }
            }
            return myList;
        }

        /// <summary>
        /// Replaces the entries of the users on the page shown with the boxes ticked on it now, so
        /// unticking a box removes it. Entries are matched by user rather than by page, because a
        /// sort moves users to other pages. The loop runs over a separate copy because the list is
        /// modified while it is walked.
        /// </summary>
        private void UpdateChooseUserCheckboxList()
        {
            //Get current index of the datagrid
            int currentPage = _dgMultipleMailboxes.CurrentPageIndex;
            // The IDs of the users on the page shown, taken before anything is rebound.
            List<Guid> currentPageUserIDs = _dgMultipleMailboxes.UniqueUserIDs;

            // load existing choose users
            List<IPair<int, Guid>> userList = ChooseUserList;

            // remove any chooseusers of the users on the current page
            // because they are going to be updated
            foreach (IPair<int, Guid> pair in new IterationIsolate<IPair<Int32, Guid>>(userList))
            {
                // Example: the stored string is 0:a;0:b, and page 0 shows a, b and c with only c
                // ticked. Here a and b are removed, then c is added below, leaving 0:c.
                if (currentPageUserIDs.Contains(pair.Second))
                {
                    userList.Remove(pair);
                }
            }

            // the users on the current page are marked by their boxes from now on, no longer by
            // the list the dialog was opened with
            List<Guid> mailboxIDs = IntelligentRoutingMailboxIDs;
            // The method group serves as the predicate, removing every opening ID that appears on
            // this page.
            mailboxIDs.RemoveAll(currentPageUserIDs.Contains);
            // Assigned back so that the shortened list is serialized into view state. The cached
            // list alone would not survive the postback.
            IntelligentRoutingMailboxIDs = mailboxIDs;

            // read chooseuser checkboxes from the current page
            foreach (string checkedChooseUser in _dgMultipleMailboxes.ChooseUserEnabled)
            {
                // Each ticked value is parsed as a GUID and tagged with the page it was ticked on;
                // BindData uses that page to restore the tick.
                userList.Add(new Pair<Int32, Guid>(currentPage, new Guid(checkedChooseUser)));
            }

            // save updated chooseuserlist
            ChooseUserList = userList;
        }

        private void BindData()
        {
            // Paging is set up only while the page size differs from 10, which means on the first
            // bind. Later binds keep the current page index instead of going back to 0.
            if (_dgMultipleMailboxes.PageSize != DEFAULT_PAGESIZE)
            {
                _dgMultipleMailboxes.AllowPaging = true;
                _dgMultipleMailboxes.PagerStyle.PageButtonCount = DEFAULT_PAGESIZE;
                _dgMultipleMailboxes.PageSize = DEFAULT_PAGESIZE;
                _dgMultipleMailboxes.CurrentPageIndex = 0;
            }

            // The grid is given every user of the dialog's usergroup and does the paging itself.
            _dgMultipleMailboxes.DataSource = EnterpriseCacheManager.GetUserList(true)
                .GetUsergroupUsers(UsergroupID);
            _dgMultipleMailboxes.DataBind();
            // This is read after DataBind because the grid counts its pages while binding.
            _pagerMailboxes.PageCount = _dgMultipleMailboxes.PageCount;

            List<string> myList = new List<string>();

            foreach (IPair<int, Guid> pair in ChooseUserList)
            {
                // Only pairs stored for the page now shown are ticked again.
                if (pair.First == _dgMultipleMailboxes.CurrentPageIndex)
                {
                    myList.Add(pair.Second.ToString());
                }
            }
            // When no pair is stored for this page, the grid's ticks are left as they are rather
            // than cleared.
            if (myList.Count != 0)
            {
                _dgMultipleMailboxes.ChooseUserEnabled = myList;
            }
        }

        protected override void OnInitializeDialog()
        {
            // Requests the first bind when the dialog opens.
            DoDataBind = true;
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            // Binding waits until PreRender so that the page and sort handlers, which run earlier,
            // have already set the index and stored the ticks.
            if (DoDataBind)
            {
                BindData();
            }
        }
    }
}
