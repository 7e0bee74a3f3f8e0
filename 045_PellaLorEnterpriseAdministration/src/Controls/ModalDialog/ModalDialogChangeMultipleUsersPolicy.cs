/*
 * Modal dialog that lists the users of one user group in a paged grid and assigns the checked
 * users to the policy stored in PolicyGUID. Checked users are kept across postbacks in ViewState
 * as page-index and user-GUID pairs. Every page change and Save first replaces the pairs stored
 * for the grid's current page with that page's checked users, and BindData restores the checks for
 * the page being shown. Binding runs in OnPreRender only when OnInitializeDialog or a page change
 * has set DoDataBind. Save gives the new policy to the users found for the stored GUIDs and closes
 * with MODALDIALOG_UPDATE_USER_LIST.
 */
namespace PellaLor.Enterprise.Administration.Controls.ModalDialog
{
  using System;
  using System.Text;
  using System.Collections.Generic;
  using System.Web.UI;
  using System.Web.UI.WebControls;
  using PellaLor.Common.Datatypes;
  using PellaLor.Common.Plugin.v1.UserDirectory;
  using PellaLor.Common.Resources.Text;
  using PellaLor.Common.Web.Controls;
  using PellaLor.Common.Web.Controls.Data;
  using DataPager = PellaLor.Common.Web.Controls.Data.DataPager;
  using PellaLor.Enterprise.Administration.Controls.Data;
  using PellaLor.Enterprise.Resources.Text;
  using PellaLor.Enterprise.UserDirectory;

  /// <summary>
  /// ModalDialogChangeMultipleUsersPolicy.
  /// </summary>
  public class ModalDialogChangeMultipleUsersPolicy : SecureModalDialog, IEnterpriseTextSection
  {
    #region Constants
    /// <summary>
    /// Dialog size in pixels, applied in the constructor.
    /// </summary>
    private const int DEFAULT_WIDTH_IN_PIXELS = 600;
    private const int DEFAULT_HEIGHT_IN_PIXELS = 500;
    /// <summary>
    /// Used in BindData both as the grid's rows per page and as its page button count.
    /// </summary>
    private const int DEFAULT_PAGESIZE = 10;
    /// <summary>
    /// Returns 'UPDATEUSERLIST' on Policy selection.
    /// </summary>
    internal const string MODALDIALOG_UPDATE_USER_LIST = "UPDATEUSERLIST";

    /// <summary>
    /// Text section ident.
    /// </summary>
    /// <remarks>
    /// This constant is expected to be shared with Text resource managers/editors.
    /// </remarks>
    private const string TEXT_SECTION = "EnterpriseModalDialogModalDialogChangeMultipleUsersPolicy";

    /// <summary>
    /// 'Import Users to this Policy' title text ID.
    /// </summary>
    private const int TextIDChangeMultipleUsersPolicy = 0;
    #endregion

    #region Text resource
    /// <summary>
    /// Returns the specified text resource value.
    /// </summary>
    /// <param name="textID">Text resource ID.</param>
    /// <returns>Returns the text with the specified ID.</returns>
    private string GetText(int textID)
    {
      // TEXT[textID] is passed as the fallback text, so textID must be a valid index into TEXT.
      // Only index 0 exists.
      return TextResource.GetText(LanguageID, TEXT_SECTION, textID, TEXT[textID]);
    }
    #endregion

    #region Constructors
    /// <summary>
    /// Initializes a new instance of the ModalDialogChangeMultipleUsersPolicy class.
    /// </summary>
    public ModalDialogChangeMultipleUsersPolicy()
    {
      // The dialog opens at 600 by 500 pixels.
      Width = Unit.Pixel(DEFAULT_WIDTH_IN_PIXELS);
      Height = Unit.Pixel(DEFAULT_HEIGHT_IN_PIXELS);
    }
    #endregion
    /// <summary>
    /// Set by OnInitializeDialog and by the pager handler. OnPreRender binds the grid only when
    /// this is true, and it is not reset after binding.
    /// </summary>
    private bool _doDataBind;
    private bool DoDataBind { get { return _doDataBind; } set { _doDataBind = value; } }

    private DataPager _pagerMailboxes;
    private LiteralControl _errorMessage;
    private DataGridChangeMultipleUsersPolicy _dgMultipleMailBoxes;
    private ExImageButton _btnSave;
    private ExImageButton _btnCancel;

    /// <summary>
    /// PolicyGUID.
    /// </summary>
    /// <value>PolicyGUID.</value>
    public Guid PolicyGUID
    {
      get
      {
        // Stored as the Guid's 16-byte array. A missing or non-byte[] ViewState entry gives
        // Guid.Empty.
        byte[] result = ViewState["PolicyGUID"] as byte[];

        if (result == null)
        {
          // We do not really expect this result to nether be set 
          // nor converted correctly.
          return Guid.Empty;
        }

        return new Guid(result);
      }
      set
      {
        ViewState["PolicyGUID"] = value.ToByteArray();
      }
    }

    /// <summary>
    /// ChooseUserList
    /// </summary>
    /// <value>ChooseUserList.</value>
    private List<IPair<int, Guid>> ChooseUserList
    {
      // Returns a new list parsed from ViewState on each read. Callers must write a changed list
      // back through the setter, as UpdateChooseUserCheckboxList does.
      get
      {
        List<IPair<int, Guid>> result = new List<IPair<int, Guid>>();

        // The stored form is "page:guid" entries joined by ';'. For example, user A checked on
        // page 0 and user B on page 2 is stored as "0:A;2:B", with each GUID in its default
        // ToString form.
        if (ViewState["ChooseUserList"] is string)
        {
          string[] views = ((string)ViewState["ChooseUserList"]).Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
          foreach (string view in views)
          {
            string[] states = view.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
            // Entries that do not split into exactly two parts are skipped. A malformed number or
            // GUID in a two-part entry still throws from Convert.ToInt32 or the Guid constructor.
            if (states.Length == 2)
            {
              result.Add(new Pair<int, Guid>(Convert.ToInt32(states[0]), new Guid(states[1])));
            }
          }
        }
        return result;
      }
      set
      {
        StringBuilder s = new StringBuilder(1024);
        foreach (IPair<int, Guid> view in value)
        {
          // A ';' goes before every entry except the first, so the string has no leading or
          // trailing separator. An empty list stores an empty string.
          if (s.Length != 0)
          {
            s.Append(';');
          }
          s.Append(Convert.ToString(view.First));
          s.Append(':');
          s.Append(view.Second.ToString());
        }
        ViewState["ChooseUserList"] = s.ToString();
      }
    }
    #region Control Events

    /// <summary>
    /// Event raised when the control have been loaded and inserted in the page rendering tree.
    /// </summary>
    protected override void CreateChildControls()
    {
      // Title is assigned before the base call. BuildPage writes Title into the header row as it
      // stands when BuildPage runs.
      Title = GetText(TextIDChangeMultipleUsersPolicy);

      base.CreateChildControls();
      ChildControlsCreated = true;
    }

    /// <summary>
    /// Initializes page layout.
    /// </summary>
    protected override void BuildPage()
    {

      // Starts empty and stays above the grid in the layout.
      _errorMessage = new LiteralControl("");

      _dgMultipleMailBoxes = new DataGridChangeMultipleUsersPolicy();
      _dgMultipleMailBoxes.ID = "_dgMultipleMailBoxes";
      // The grid gets the PolicyGUID read from ViewState at build time, so PolicyGUID must be set
      // before the child controls are built.
      _dgMultipleMailBoxes.PolicyGUID = PolicyGUID;
      _dgMultipleMailBoxes.LanguageID = LanguageID;

      _pagerMailboxes = new DataPager();
      _pagerMailboxes.ID = "_pagerMailboxes";
      _pagerMailboxes.PageInfoText = CommonPhrases.GetText(LanguageID, CommonPhrases.PAGE);
      // Paging is handled by the separate DataPager through its Command event, not by the grid's
      // own pager.
      _pagerMailboxes.Command += new CommandEventHandler(PagerMailboxes_PageChanged);

      _btnSave = new ExImageButton();
      _btnSave.ID = "_btnSave";
      _btnSave.Text = CommonPhrases.GetText(LanguageID, CommonPhrases.Save);
      _btnSave.Click += new EventHandler(_btnSave_Click);

      _btnCancel = new ExImageButton();
      _btnCancel.ID = "_btnCancel";
      _btnCancel.Text = CommonPhrases.GetText(LanguageID, CommonPhrases.Cancel);
      _btnCancel.Click += new EventHandler(_btnCancel_Click);

      Controls.Add(new LiteralControl("<table cellpadding=\"0\" cellspacing=\"0\" style=\"border-width:0px;width:100%;\">"));
      // Title is inserted into the header cell's markup as is, without encoding.
      Controls.Add(new LiteralControl("<tr><td class=\"WorkSpaceHeaderTxt\" style=\"padding:0px 4px;\">" + Title + "</td></tr>"));
      Controls.Add(new LiteralControl("<tr><td height=\"9\" style=\"height:9px;background-image:url('/img/hdot.gif');background-repeat:repeat-x;\"><img height=\"9\" src=\"/img/tdot.gif\" style=\"border-width:0px;\"/></td></tr>"));
      Controls.Add(new LiteralControl("<tr><td><table cellpadding=\"4\" cellspacing=\"4\" style=\"border-width:0px;width:100%;\">"));
      Controls.Add(new LiteralControl("<tr><td>"));
      Controls.Add(_errorMessage);
      Controls.Add(new LiteralControl("</td></tr><tr><td>"));
      Controls.Add(_dgMultipleMailBoxes);
      Controls.Add(new LiteralControl("</td></tr><tr><td nowrap>"));
      Controls.Add(_pagerMailboxes);
      Controls.Add(new LiteralControl("</td></tr></table></td></tr>"));

      // Save and Cancel go into the base dialog's RightBottomCell, not into the table built above.
      RightBottomCell.Controls.Add(_btnSave);
      RightBottomCell.Controls.Add(new LiteralControl("&nbsp;"));
      RightBottomCell.Controls.Add(_btnCancel);
      Controls.Add(new LiteralControl("</table>"));
    }

    /// <summary>
    /// Cancel Button Click, closes the dialog.
    /// </summary>
    /// <param name="sender">Sender object.</param>
    /// <param name="e">Event arguments.</param>
    private void _btnCancel_Click(object sender, EventArgs e)
    {
      Close();
    }

    /// <summary>
    /// Save Button Click, Save settings.
    /// </summary>
    /// <param name="sender">Sender object.</param>
    /// <param name="e">Event arguments.</param>
    private void _btnSave_Click(object sender, EventArgs e)
    {
      // Stores the visible page's current checks first. Without this, checks made on the page
      // being saved would be lost.
      UpdateChooseUserCheckboxList();
      List<Guid> guidList = CreateUniqueIDList();
      // With no users checked, nothing is written, but the dialog still closes with
      // MODALDIALOG_UPDATE_USER_LIST.
      if (guidList.Count != 0)
      {
        PluginUserList users = EnterpriseCacheManager.GetUserList(true).GetUniqueIDUsers(guidList);
        foreach (IEnterpriseUser user in users)
        {
          // Only the cached user objects are changed here. The SetUserList call below stores them
          // back.
          user.PolicyGUID = PolicyGUID;
        }
        // Save preferences in the cache
        EnterpriseCacheManager.SetUserList(users, true);
      }
      Close(MODALDIALOG_UPDATE_USER_LIST);
    }

    /// <summary>
    /// CreateUniqueIDList.
    /// </summary>
    private List<Guid> CreateUniqueIDList()
    {
      // One GUID per stored pair, in the order the pairs are kept. No de-duplication is done here.
      List<Guid> result = new List<Guid>();
      List<IPair<int, Guid>> chosenUserList = ChooseUserList;
      foreach (IPair<int, Guid> chosenitem in chosenUserList)
      {
        result.Add(chosenitem.Second);
      }
      return result;
    }

    /// <summary>
    /// Event raised when 'AdministrationAllowed' property has been set.
    /// </summary>
    /// <param name="adminAllowed">Administration is allowed.</param>
    protected override void SetPageAdministrationState(bool adminAllowed)
    {
      base.SetPageAdministrationState(adminAllowed);
      // Only Save depends on administration rights. Cancel stays enabled so the dialog can always
      // be closed.
      _btnSave.Enabled = adminAllowed;
    }

    /// <summary>
    /// UpdateChooseUserCheckboxList.
    /// </summary>
    private void UpdateChooseUserCheckboxList()
    {
      // Get pageindex
      int pageIndex = _dgMultipleMailBoxes.CurrentPageIndex;

      // Replaces the whole current page's entry set. Unchecking a user on this page therefore
      // removes that user's pair, while pairs for other pages are kept.
      List<IPair<int, Guid>> chosenUserList = ChooseUserList;

      // Removing from a List<T> while enumerating the list itself would throw
      // InvalidOperationException. This loop enumerates through IterationIsolate while removing
      // from chosenUserList.
      foreach (IPair<int, Guid> chosenitem in new IterationIsolate<IPair<int, Guid>>(chosenUserList))
      {
        if (chosenitem.First == pageIndex)
        {
          chosenUserList.Remove(chosenitem);
        }
      }

      foreach (string selecteduser in _dgMultipleMailBoxes.ChooseUserEnabled)
      {
        chosenUserList.Add(
          new Pair<int, Guid>(pageIndex, new Guid(selecteduser))
          );
      }
      // Writes the updated list back to ViewState, because the getter returned a fresh copy.
      ChooseUserList = chosenUserList;
    }

    private void PagerMailboxes_PageChanged(object sender, CommandEventArgs e)
    {
      // Saves checks under the old page index before CurrentPageIndex changes below.
      UpdateChooseUserCheckboxList();

      // CommandArgument is a 1-based page number. For example, "3" sets the grid to index 2 and
      // the pager back to 3.
      int pageIndex = Convert.ToInt32(e.CommandArgument) - 1;
      _dgMultipleMailBoxes.CurrentPageIndex = pageIndex;
      _pagerMailboxes.CurrentIndex = ++pageIndex;

      // Defers binding to OnPreRender, so the new page is bound with the index just set.
      DoDataBind = true;
    }

    protected override void OnInitializeDialog()
    {
      DoDataBind = true;
    }

    private void BindData()
    {
      // Applies paging setup only while PageSize is not 10. Once it is 10, this block is skipped
      // and a page index set by the pager is not reset to 0.
      if (_dgMultipleMailBoxes.PageSize != DEFAULT_PAGESIZE)
      {
        _dgMultipleMailBoxes.AllowPaging = true;
        _dgMultipleMailBoxes.PagerStyle.PageButtonCount = DEFAULT_PAGESIZE;
        _dgMultipleMailBoxes.PageSize = DEFAULT_PAGESIZE;
        _dgMultipleMailBoxes.CurrentPageIndex = 0;
      }

      // The grid lists the users of the group given by UsergroupID, taken from the cached user
      // list.
      _dgMultipleMailBoxes.DataSource = EnterpriseCacheManager.GetUserList(true).GetUsergroupUsers(UsergroupID);
      _dgMultipleMailBoxes.DataBind();

      // Set the page count in the pager object
      _pagerMailboxes.PageCount = _dgMultipleMailBoxes.PageCount;

      //Populate ChooseUserList for our current page
      List<string> chosenarray = new List<string>();

      // Collects the GUIDs stored for the page now shown, so its checkboxes reflect earlier
      // choices after a page change.
      foreach (IPair<int, Guid> chosenitem in ChooseUserList)
      {
        if (chosenitem.First == _dgMultipleMailBoxes.CurrentPageIndex)
        {
          chosenarray.Add(chosenitem.Second.ToString());
        }
      }

      // ChooseUserEnabled is only assigned when at least one user on this page was stored as
      // checked.
      if (chosenarray.Count != 0)
      {
        _dgMultipleMailBoxes.ChooseUserEnabled = chosenarray;
      }
    }

    /// <summary>
    /// Event raised just before the control frame is rendered.
    /// </summary>
    /// <param name="e">Event arguments.</param>
    protected override void OnPreRender(EventArgs e)
    {
      // Binding here, after the base PreRender, comes after postback click and command handlers
      // have run, so a page change in the same request is already applied.
      base.OnPreRender(e);

      if (DoDataBind)
      {
        BindData();
      }
    }
    #endregion

    #region Default texts
    /// <summary>
    /// Text resources.
    /// </summary>
    private static readonly string[] TEXT = new string[] { "Import Users to this Policy" };
    #endregion
  }
}
