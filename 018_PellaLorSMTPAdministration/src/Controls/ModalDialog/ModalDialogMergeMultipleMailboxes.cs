/*
 * A two-step modal dialog merges several mailboxes of a user group into one. In the first step,
 * the group's users appear in a paged grid with checkboxes. Next saves the checked IDs and moves
 * on once at least two are picked. In the second step, only the picked users appear with radio
 * buttons; Merge marks the chosen user as the primary mailbox and the rest as merged, writes the
 * list back through CacheManager and closes the dialog. Selections are kept in ViewState across
 * paging and postbacks, and each event that changes the view raises DoDataBind so that OnPreRender
 * rebinds the visible grid once.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.Web.Controls.Data;
using PellaLor.SMTP.Administration.Controls.Data;
using PellaLor.SMTP.Resources.Text;
using PellaLor.SMTP.UserDirectory;

namespace PellaLor.SMTP.Administration.Controls.ModalDialog
{
    /// <summary>
    /// The constructor fixes the size, BuildPage creates and lays out every control, and
    /// OnInitializeDialog shows the first step; after that, button and pager events drive the flow.
    /// </summary>
    public sealed class ModalDialogMergeMultipleMailboxes : SecureModalDialog
    {
        /// <summary>
        /// Tab indices follow the order of the AddTab calls in BuildPage: the first tab added is 0
        /// and the second is 1.
        /// </summary>
        private const int TAB_ID_ALL_MAILBOXES = 0;
        private const int TAB_ID_SELECT_MERGE_TO_MAILBOX = 1;
        private const int DEFAULT_WIDTH_IN_PIXELS = 600;
        private const int DEFAULT_HEIGHT_IN_PIXELS = 520;
        /// <summary>
        /// Used both as the rows per page and as the pager button count for both grids.
        /// </summary>
        private const int DEFAULT_PAGESIZE = 10;
        private const int RADIOBUTTON_COLUMN_POSITION = 2;

        /// <summary>
        /// This is a plain field, not kept in ViewState, so it is false on each new instance and
        /// only the current request's handlers can raise it before OnPreRender reads it.
        /// </summary>
        private bool _doDataBind;

        private ExImageButton _btnMerge;
        private ExImageButton _btnCancel;
        private ExImageButton _btnNext;
        private ExImageButton _btnBack;
        private DataGridMergeMultipleMailboxes _dgAllMailboxes;
        private DataGridChooseMailbox _dgMergeToMailbox;
        private LiteralControl _errorMessage;
        private DataPager _pagerMailboxes;
        private DataPager _pagerMergeTo;
        private TabCtrl _tabCtrl;
        /// <summary>
        /// This holder and _plcSelectResultingMailbox sit in the same table cell; SetVisibleTab
        /// keeps exactly one of them visible.
        /// </summary>
        private Control _plcAllMailboxes;
        private Control _plcSelectResultingMailbox;

        public ModalDialogMergeMultipleMailboxes()
        {
            Width = Unit.Pixel(DEFAULT_WIDTH_IN_PIXELS);
            Height = Unit.Pixel(DEFAULT_HEIGHT_IN_PIXELS);
        }

        protected override void BuildPage()
        {
            Title = ModalDialogMergeMultipleMailboxesTextSection.GetText(LanguageID, ModalDialogMergeMultipleMailboxesTextSection.TextIDMergeMailboxes);

            _errorMessage = new LiteralControl(string.Empty);
            
            _dgAllMailboxes = new DataGridMergeMultipleMailboxes();
            _dgAllMailboxes.ID = "_dgAllMailboxes";

            _dgMergeToMailbox = new DataGridChooseMailbox();
            _dgMergeToMailbox.ID = "_dgMergeToMailbox";

            _pagerMailboxes = new DataPager();
            _pagerMailboxes.ID = "_pagerMailboxes";
            _pagerMailboxes.PageInfoText = CommonPhrases.GetText(LanguageID, 59);
            _pagerMailboxes.Command += PagerMailboxes_PageChanged;

            _pagerMergeTo = new DataPager();
            _pagerMergeTo.ID = "_pagerMergeTo";
            _pagerMergeTo.PageInfoText = CommonPhrases.GetText(LanguageID, 59);
            _pagerMergeTo.Command += _pagerMergeTo_Command;

            _btnMerge = new ExImageButton();
            _btnMerge.ID = "_btnMerge";
            _btnMerge.Text = ModalDialogMergeMultipleMailboxesTextSection.GetText(LanguageID, ModalDialogMergeMultipleMailboxesTextSection.TextIDMerge);
            // Merge and Back belong to the second step, so they start hidden until SetVisibleTab
            // switches to it.
            _btnMerge.Visible = false;
            _btnMerge.Click += _btnMerge_Click;

            _btnCancel = new ExImageButton();
            _btnCancel.ID = "_btnCancel";
            _btnCancel.Text = CommonPhrases.GetText(LanguageID, 1);
            _btnCancel.Click += _btnCancel_Click;

            _btnBack = new ExImageButton();
            _btnBack.ID = "_btnBack";
            _btnBack.Text = CommonPhrases.GetText(LanguageID, 168);
            _btnBack.Visible = false;
            _btnBack.Click += _btnBack_Click;

            _btnNext = new ExImageButton();
            _btnNext.ID = "_btnNext";
            _btnNext.Text = CommonPhrases.GetText(LanguageID, 11);
            _btnNext.Click += _btnNext_Click;
            
            _tabCtrl = new TabCtrl();
            _tabCtrl.ID = "_tabCtrl";
            _tabCtrl.AddTab(ModalDialogMergeMultipleMailboxesTextSection.GetText(LanguageID, ModalDialogMergeMultipleMailboxesTextSection.TextIDMailboxes));
            _tabCtrl.AddTab(ModalDialogMergeMultipleMailboxesTextSection.GetText(LanguageID, ModalDialogMergeMultipleMailboxesTextSection.TextIDMerging));
            // Both tabs are disabled, and SelectedIndex is assigned only in SetVisibleTab, so the
            // step changes only through Next, Back and dialog initialization.
            _tabCtrl.TabEnabledState(TAB_ID_ALL_MAILBOXES, false);
            _tabCtrl.TabEnabledState(TAB_ID_SELECT_MERGE_TO_MAILBOX, false);

            _plcAllMailboxes = new Control();
            _plcSelectResultingMailbox = new Control();

            // The opening markup of the table is split around the grid and pager, and the closing
            // literals finish it.
            _plcAllMailboxes.Controls.Add(new LiteralControl(
                "<table cellpadding=\"0\" cellspacing=\"0\" style=\"border-width:0px;width:100%;\"><tr><td style=\"padding-bottom:10px;\">" +
                ModalDialogMergeMultipleMailboxesTextSection.GetText(LanguageID, ModalDialogMergeMultipleMailboxesTextSection.TextIDMailboxesTabDescription) +
                "</td></tr><tr><td>"));
            _plcAllMailboxes.Controls.Add(_dgAllMailboxes);
            _plcAllMailboxes.Controls.Add(new LiteralControl("</td></tr><tr><td><br/>"));
            _plcAllMailboxes.Controls.Add(_pagerMailboxes);
            _plcAllMailboxes.Controls.Add(new LiteralControl("</td></tr></table>"));

            _plcSelectResultingMailbox.Controls.Add(new LiteralControl(
                "<table cellpadding=\"0\" cellspacing=\"0\" style=\"border-width:0px;width:100%;\"><tr><td style=\"padding-bottom:10px;\">" +
                ModalDialogMergeMultipleMailboxesTextSection.GetText(LanguageID, ModalDialogMergeMultipleMailboxesTextSection.TextIDPrimaryMailboxTabDescription) +
                "</td></tr><tr><td>"));
            _plcSelectResultingMailbox.Controls.Add(_dgMergeToMailbox);
            _plcSelectResultingMailbox.Controls.Add(new LiteralControl("</td></tr><tr><td><br/>"));
            _plcSelectResultingMailbox.Controls.Add(_pagerMergeTo);
            _plcSelectResultingMailbox.Controls.Add(new LiteralControl("</td></tr></table>"));

            // The outer table opened here is closed only by the last literal in this method, after
            // the buttons go into RightBottomCell.
            Controls.Add(new LiteralControl("<table cellpadding=\"0\" cellspacing=\"0\" style=\"border-width:0px;width:100%;\">"));
            Controls.Add(new LiteralControl("<tr><td class=\"WorkSpaceHeaderTxt\" style=\"padding:0px 4px;\">" + Title + "</td></tr>"));
            Controls.Add(new LiteralControl("<tr><td height=\"9\" style=\"height:9px;background-image:url('/images/hdot.gif');background-repeat:repeat-x;\"><img height=\"9\" src=\"/images/tdot.gif\" style=\"border-width:0px;\"/></td></tr>"));
            Controls.Add(new LiteralControl("<tr><td><table cellpadding=\"4\" cellspacing=\"4\" style=\"border-width:0px;width:100%;\">"));
            Controls.Add(new LiteralControl("<tr><td>"));
            Controls.Add(_errorMessage);
            Controls.Add(new LiteralControl("</td></tr><tr><td>"));
            Controls.Add(_tabCtrl);
            Controls.Add(new LiteralControl("</td></tr><tr><td nowrap>"));
            Controls.Add(_plcAllMailboxes);
            Controls.Add(_plcSelectResultingMailbox);
            Controls.Add(new LiteralControl("</td></tr></table></td></tr>"));

            RightBottomCell.Controls.Add(_btnBack);
            RightBottomCell.Controls.Add(new LiteralControl("&nbsp;"));
            RightBottomCell.Controls.Add(_btnNext);
            RightBottomCell.Controls.Add(new LiteralControl("&nbsp;"));
            RightBottomCell.Controls.Add(_btnMerge);
            RightBottomCell.Controls.Add(new LiteralControl("&nbsp;"));
            RightBottomCell.Controls.Add(_btnCancel);
            Controls.Add(new LiteralControl("</table>"));
        }

        private void _btnNext_Click(Object sender, EventArgs e)
        {
            // Next does anything only while the first step is shown.
            if (_tabCtrl.SelectedIndex == TAB_ID_ALL_MAILBOXES)
            {
                // The checks on the visible page must be saved first, or boxes ticked since the
                // last page change would be left out of the count.
                UpdateChooseUserCheckboxList();
                // The count covers every page; for example, one mailbox checked on page 0 and one
                // on page 2 gives 2, which passes.
                if (ChooseUserList.Count < 2)
                {
                    // The step stays on the first tab and no rebind is requested.
                    SetErrorMessage("Not enough mailboxes selected, please select at least 2 mailboxes.");
                    return;
                }

                DoDataBind = true;
                SetVisibleTab(TAB_ID_SELECT_MERGE_TO_MAILBOX);
            }
        }

        /// <summary>
        /// ChooseUserList is kept in ViewState, so BindData restores the earlier checks for the
        /// current page.
        /// </summary>
        private void _btnBack_Click(Object sender, EventArgs e)
        {
            SetVisibleTab(TAB_ID_ALL_MAILBOXES);
        }

        /// <summary>
        /// For idx 1, the first holder and Next are hidden and the second holder, Back and Merge
        /// are shown; the rebind flag is raised so the newly visible grid is filled.
        /// </summary>
        private void SetVisibleTab(int idx)
        {
            _tabCtrl.SelectedIndex = idx;
            _plcAllMailboxes.Visible = _btnNext.Visible = (idx == TAB_ID_ALL_MAILBOXES);
            _plcSelectResultingMailbox.Visible = _btnBack.Visible = _btnMerge.Visible = (idx == TAB_ID_SELECT_MERGE_TO_MAILBOX);
            DoDataBind = true;
        }

        private bool DoDataBind
        {
            get { return _doDataBind; }
            set { _doDataBind = value; }
        }

        /// <summary>
        /// ViewState holds a string such as "0:&lt;guid&gt;;2:&lt;guid&gt;", one page-index and
        /// user-ID pair per checked mailbox. Each get builds a new list, so changes to it persist
        /// only when it is assigned back.
        /// </summary>
        private List<IPair<int, Guid>> ChooseUserList
        {
            get
            {
                List<IPair<int, Guid>> temp = new List<IPair<int, Guid>>();
                string st = ViewState["ChooseUserList"] as string;
                if (st != null)
                {
                    string[] listPairs = st.Split(new char[] {';'}, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string listPair in listPairs)
                    {
                        string[] temp2 = listPair.Split(new char[] {':'}, StringSplitOptions.RemoveEmptyEntries);
                        // Parts that do not split into exactly two fields are skipped, but a
                        // non-numeric page or malformed GUID makes Convert.ToInt32 or the Guid
                        // constructor throw, and nothing here catches it.
                        if (temp2.Length == 2)
                        {
                            temp.Add(new Pair<int, Guid>(Convert.ToInt32(temp2[0]), new Guid(temp2[1])));
                        }
                    }
                }
                return temp;
            }

            set
            {
                // An empty list stores an empty string, which the getter reads back as an empty
                // list.
                StringBuilder sb = new StringBuilder(1024);
                foreach (IPair<int,Guid> temp in value)
                {
                    if (sb.Length != 0)
                    {
                        sb.Append(';');
                    }
                    sb.Append(Convert.ToString(temp.First));
                    sb.Append(':');
                    sb.Append(temp.Second.ToString());
                }
                ViewState["ChooseUserList"] = sb.ToString();
            }
        }

        /// <summary>
        /// Returns Guid.Empty when nothing is stored or the stored text does not parse as a GUID.
        /// </summary>
        private Guid SelectedMailbox
        {
            get
            {
                string temp = ViewState["SelectedMailbox"] as string;
                Guid result = Guid.Empty;
                if(!string.IsNullOrEmpty(temp))
                {
                    try
                    {
                        result = new Guid(temp);
                    }
                    catch{}
                }
                return result;
            }

            set
            {
                ViewState["SelectedMailbox"] = value.ToString();
            }
        }

        /// <summary>
        /// The checks of the page being left are saved before the index changes, so they are not
        /// lost.
        /// </summary>
        private void PagerMailboxes_PageChanged(Object sender, CommandEventArgs e)
        {
            UpdateChooseUserCheckboxList();
            // CommandArgument is 1-based: an argument of "3" gives grid page index 2 and pager
            // index 3.
            int pageIndex = Convert.ToInt32(e.CommandArgument) - 1;
            _dgAllMailboxes.CurrentPageIndex = pageIndex;
            _pagerMailboxes.CurrentIndex = pageIndex + 1;
            this.DoDataBind = true;
        }

        private void _btnMerge_Click(object sender, EventArgs e)
        {
            if (_tabCtrl.SelectedIndex == TAB_ID_SELECT_MERGE_TO_MAILBOX)
            {
                // The radio choice from this postback is saved before it is checked.
                UpdateSelectedMailbox();
                Guid mm = SelectedMailbox;
                // The choice is rejected unless it is one of the mailboxes checked in the first
                // step, so the primary mailbox is always part of the merged set.
                if (mm == Guid.Empty || !GenerateSelectCommand().Contains(mm))
                {
                    SetErrorMessage("No mailbox selected, please select 1 mailbox.");
                    return;
                }

                List<Guid> usIDs = GenerateSelectCommand();

                // Loads from the cached user list only the users whose IDs were checked.
                PluginUserList lstUserList = CacheManager.GetUserList(true).GetUniqueIDUsers(usIDs);
                foreach (ISMTPUser user in lstUserList)
                {
                    // The chosen mailbox is among the checked users, so exactly one loaded user
                    // becomes the primary mailbox.
                    if (user.UniqueID == mm)
                    {
                        user.UserType = PellaLor.Common.UserDirectory.UserTypeEnum.ePrimaryMailbox;
                    }
                    else
                    {
                        user.UserType = PellaLor.Common.UserDirectory.UserTypeEnum.eMergedMailbox;
                    }
                }
                // The changed users are written back through CacheManager before the dialog closes
                // with the argument "DELETE".
                CacheManager.SetUserList(lstUserList, true);
                Close("DELETE");
            }
        }

        private void _btnCancel_Click(Object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Starts the dialog on the first step, which also raises the rebind flag.
        /// </summary>
        protected override void OnInitializeDialog()
        {
            SetVisibleTab(TAB_ID_ALL_MAILBOXES);
        }

        /// <summary>
        /// Binding runs here, after the postback event handlers, so the grid reflects the final tab
        /// and page chosen during the request.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            if (DoDataBind)
            {
                BindData();
            }
        }

        private void BindData()
        {
            if (_tabCtrl.SelectedIndex == TAB_ID_ALL_MAILBOXES)
            {
                // PageSize differs from 10 until it is first set here, so paging is set up and the
                // page is reset to 0 only on the first bind; later binds keep the page the pager
                // chose.
                if (_dgAllMailboxes.PageSize != DEFAULT_PAGESIZE)
                {
                    _dgAllMailboxes.AllowPaging = true;
                    _dgAllMailboxes.PagerStyle.PageButtonCount = DEFAULT_PAGESIZE;
                    _dgAllMailboxes.PageSize = DEFAULT_PAGESIZE;
                    _dgAllMailboxes.CurrentPageIndex = 0;
                }

                // The data source is every user in the dialog's UsergroupID group, and the pager
                // takes its page count from the bound grid.
                _dgAllMailboxes.DataSource = CacheManager.GetUserList(true).GetUsergroupUsers(UsergroupID);
                _dgAllMailboxes.DataBind();
                _pagerMailboxes.PageCount = _dgAllMailboxes.PageCount;

                // Only pairs saved under the current page index are turned back into checked
                // boxes, because the grid shows only that page.
                List<string> temp = new List<string>();
                foreach (IPair<int, Guid> temp2 in ChooseUserList)
                {
                    if (temp2.First == _dgAllMailboxes.CurrentPageIndex)
                    {
                        temp.Add(temp2.Second.ToString());
                    }
                }
                // When the page has no saved checks, ChooseUserEnabled is not assigned.
                if (temp.Count != 0)
                {
                    _dgAllMailboxes.ChooseUserEnabled = temp;
                }
            }
            else if (_tabCtrl.SelectedIndex == TAB_ID_SELECT_MERGE_TO_MAILBOX)
            {
                if (_dgMergeToMailbox.PageSize != DEFAULT_PAGESIZE)
                {
                    _dgMergeToMailbox.AllowPaging = true;
                    _dgMergeToMailbox.PagerStyle.PageButtonCount = DEFAULT_PAGESIZE;
                    _dgMergeToMailbox.PageSize = DEFAULT_PAGESIZE;
                    _dgMergeToMailbox.CurrentPageIndex = 0;
                }

                // The second step lists only the users checked in the first step.
                List<System.Guid> usIDs = GenerateSelectCommand();

                _dgMergeToMailbox.DataSource = CacheManager.GetUserList(true).GetUniqueIDUsers(usIDs);
                _dgMergeToMailbox.DataBind();
                _pagerMergeTo.PageCount = _dgMergeToMailbox.PageCount;

                // The stored choice is restored; with nothing chosen, this is the string form of
                // Guid.Empty.
                _dgMergeToMailbox.RadioButtonEnabled = SelectedMailbox.ToString();
                // Columns 3 and 4 of the choose grid are hidden in this step.
                _dgMergeToMailbox.SetColumnState(3, PellaLor.Common.Web.Controls.Data.DataGrid.ColumnState.Hide);
                _dgMergeToMailbox.SetColumnState(4, PellaLor.Common.Web.Controls.Data.DataGrid.ColumnState.Hide);
            }
        }

        /// <summary>
        /// Flattens the stored pairs into their user IDs, in stored order, and drops the page
        /// indices.
        /// </summary>
        private List<System.Guid> GenerateSelectCommand()
        {
            List<IPair<int, Guid>> chooseUsers = ChooseUserList;
            List<Guid> usIDs = new List<Guid>();
            foreach (IPair<int, System.Guid> users in chooseUsers)
            {
                usIDs.Add(users.Second);
            }
            return usIDs;
        }

        /// <summary>
        /// Replaces the saved checks for the current page with the grid's current ones. For
        /// example, with saved pairs "0:A;1:B" on page 1 and boxes C and D ticked, the result is
        /// "0:A;1:C;1:D".
        /// </summary>
        private void UpdateChooseUserCheckboxList()
        {
            int currPage = _dgAllMailboxes.CurrentPageIndex;
            List<IPair<int, Guid>> temp = ChooseUserList;
            // Items are removed from temp while looping over the IterationIsolate wrapper rather
            // than over temp itself, since a List<T> enumerator throws once the list is modified.
            foreach (IPair<int, Guid> temp2 in new IterationIsolate<IPair<int,Guid>>(temp))
            {
                if (temp2.First == currPage)
                {
                    temp.Remove(temp2);
                }
            }
            foreach (string strGuid in _dgAllMailboxes.ChooseUserEnabled)
            {
                // Each checked value is parsed as a GUID; a malformed value throws here.
                temp.Add(new Pair<int, Guid>(currPage, new Guid(strGuid)));
            }
            ChooseUserList = temp;
        }

        /// <summary>
        /// An empty or unparsable radio value leaves the previously saved SelectedMailbox
        /// unchanged.
        /// </summary>
        private void UpdateSelectedMailbox()
        {
            string temp = _dgMergeToMailbox.RadioButtonEnabled;
            if (!string.IsNullOrEmpty(temp))
            {
                try
                {
                    SelectedMailbox = new Guid(temp);
                }
                catch{}
            }
        }

        /// <summary>
        /// The radio choice is saved before paging, because the grid is rebound for the new page.
        /// </summary>
        private void _pagerMergeTo_Command(object sender, CommandEventArgs e)
        {
            UpdateSelectedMailbox();
            int pageIndex = Convert.ToInt32(e.CommandArgument) - 1;
            _dgMergeToMailbox.CurrentPageIndex = pageIndex;
            _pagerMergeTo.CurrentIndex = pageIndex + 1;
            this.DoDataBind = true;
        }

        /// <summary>
        /// Text is appended, so two calls in one request show two error rows.
        /// </summary>
        private void SetErrorMessage(string txt)
        {
            _errorMessage.Text += "<tr><td><div style=\"color:#ff0000;\">" + txt + "</div></td></tr>";
        }

        /// <summary>
        /// Supplies this dialog's texts through TextResource under a section name of its own.
        /// </summary>
        private sealed class ModalDialogMergeMultipleMailboxesTextSection : ISMTPTextSection
        {
            private const string TEXT_SECTION = "SMTPModalDialogMergeMultipleMailboxes";

            internal const int TextIDMergeMailboxes = 0;
            internal const int TextIDMerge = 1;
            internal const int TextIDMailboxes = 2;
            internal const int TextIDMerging = 3;
            internal const int TextIDMailboxesTabDescription = 4;
            internal const int TextIDPrimaryMailboxTabDescription = 5;

            /// <summary>
            /// Default English texts, indexed by the TextID constants above.
            /// </summary>
            private static readonly string[] TEXT =
                {
                    "Merge multiple mailboxes", //0
                    "Merge mailboxes", // 1
                    "1. Mailboxes", //2
                    "2. Primary mailbox", //3
                    "Select which mailboxes that needs to be merged followed by a click on the \"Next\" button.", //4
                    "Choose which mailbox that is the primary mailbox (used for login and e-mail notifications).", //5
                };

            private ModalDialogMergeMultipleMailboxesTextSection()
            {
            }

            internal static string GetText(int languageID, int textID)
            {
                // The default from TEXT is passed along with the section name and ID; a textID
                // outside 0 to 5 throws IndexOutOfRangeException on the array access before the
                // call.
                return TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);
            }
        }
    }
}
