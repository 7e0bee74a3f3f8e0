/*
 * Base for a modal dialog shown when a usergroup that still has mailboxes is deleted. The user
 * either moves those mailboxes to another group or, where the subclass supports it and the user
 * directory is Active Directory, deletes them. BuildPage creates the controls and HTML layout, and
 * OnInitializeDialog fills the list of target groups. Each deleting button handler finishes by
 * removing the group through the static DeleteUsergroup and closing with RESULT_DELETE_CONFIRMED.
 * Subclasses decide through SupportDeleteMailboxes whether the delete-mailboxes option exists, and
 * supply OnDeleteMailboxes to remove the mailboxes.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using PellaLor.Common;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Threading;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.Web;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.Web.Controls.Administration;
using PellaLor.Common.Web.Controls.Administration.Client;
using PellaLor.Common.Web.Administration.Client;
using PellaLor.Enterprise.Resources.Text;
using PellaLor.Enterprise.UserDirectory;

namespace PellaLor.Enterprise.Administration.Controls.ModalDialog
{
  public abstract class EnterpriseModalDialogDeleteUsergroup : SecureModalDialog,
    IEnterpriseTextSection
  {
    private const int DEFAULT_WIDTH_IN_PIXELS = 600;
    /// <summary>
    /// Integer arithmetic: 600 * 8 / 15 = 4800 / 15 = 320 pixels.
    /// </summary>
    private const int DEFAULT_HEIGHT_IN_PIXELS = DEFAULT_WIDTH_IN_PIXELS * 8 / 15;

    /// <summary>
    /// The close result passed by both deleting handlers; cancelling closes without it.
    /// </summary>
    public const string RESULT_DELETE_CONFIRMED = "DELETE";

    #region Text Section
    private const string TEXT_SECTION = "EnterpriseModalDialogDeleteUsergroup";
    private const int TextIDDeleteUsergroup = 0;
    private const int TextIDDescription = 1;
    private const int TextIDDeleteMailboxes = 2;
    private const int TextIDDeleteMailboxesInformation = 3;

    /// <summary>
    /// Entries are indexed by the TextID constants above, so their order must match. Each entry is
    /// passed to TextResource.GetText together with the section name and its ID.
    /// </summary>
    private static readonly string[] TEXT= new string[]
    {
      // 0 - TextIDDeleteUsergroup
      "Delete usergroup",
  
      // 1 - TextIDDescription
      "One or more mailboxes are configured to belong to the usergroup |USERGROUPNAME|.|BR|Please select another usergroup the mailboxes should belong to instead.",

      // 2 - TextIDDeleteMailboxes
      "Delete mailboxes",

      // 3 - TextIDDeleteMailboxesInformation
      "Or delete all mailboxes in this usergroup (|BOLD|WARNING: Cannot be undone|/BOLD|)"
    };
    #endregion

    private TabCtrl _tabCtrl;
    private ExImageButton _btnConfirmDelete;
    private ExImageButton _btnCancelDelete;
    private ExImageButton _btnDeleteMailboxes;
    private SortableListBox _lstUsergroups;
    private Control _plcDeleteMailboxes;

    protected abstract bool SupportDeleteMailboxes { get; }


    /// <summary>
    /// For the description, Format inserts the HTML-encoded name of the group being deleted, opened
    /// in bold italic, followed by the closing tags and two line breaks. For the warning it inserts
    /// red bold tags and appends two line breaks. Other IDs return the resource text unchanged.
    /// </summary>
    private string GetText(int textID)
    {
      string text = TextResource.GetText(LanguageID, TEXT_SECTION, textID, TEXT[textID]);

      if(textID == TextIDDescription)
      {
        text = string.Format(
          text,
          "<b><i>" + Functions.HtmlEncode(EnterpriseCacheManager.GetUsergroups(true).GetUsergroup(UsergroupID).Name),
          "</i></b><br/><br/>");
      }
      else if(textID == TextIDDeleteMailboxesInformation)
      {
        text = string.Format(
          text,
          "<font color=\"red\"><b>",
          "</b></font>") + "<br/><br/>";
      }

      return text;
    }

    protected EnterpriseModalDialogDeleteUsergroup()
    {
      base.Width = Unit.Pixel(DEFAULT_WIDTH_IN_PIXELS);
      base.Height = Unit.Pixel(DEFAULT_HEIGHT_IN_PIXELS);
    }

    protected override void CreateChildControls()
    {
      Title = GetText(TextIDDeleteUsergroup);

      base.CreateChildControls();
    }

    protected override void BuildPage()
    {
      _tabCtrl = new TabCtrl();
      _tabCtrl.ID = "_tabCtrl";
      _tabCtrl.AddTab(CommonPhrases.GetText(LanguageID, CommonPhrases.PhraseID.General));

      // When unsupported, the button and its placeholder stay null, and every later use checks for
      // null first.
      if(SupportDeleteMailboxes)
      {
        _btnDeleteMailboxes = new ExImageButton();
        _btnDeleteMailboxes.ID = "_btnDeleteMailboxes";
        _btnDeleteMailboxes.Text = GetText(TextIDDeleteMailboxes);
        _btnDeleteMailboxes.Click += new EventHandler(_btnDeleteMailboxes_Click);
      }
      else
      {
        _btnDeleteMailboxes = null;
      }

      _btnConfirmDelete = new ExImageButton();
      _btnConfirmDelete.ID = "_btnConfirmDelete";
      _btnConfirmDelete.Text = GetText(TextIDDeleteUsergroup);
      _btnConfirmDelete.Click += new EventHandler(_btnConfirmDelete_Click);

      _btnCancelDelete = new ExImageButton();
      _btnCancelDelete.ID = "_btnCancelDelete";
      _btnCancelDelete.Text = CommonPhrases.GetText(LanguageID, CommonPhrases.PhraseID.Cancel);
      _btnCancelDelete.Click += new EventHandler(_btnCancelDelete_Click);

      _lstUsergroups = new SortableListBox();
      _lstUsergroups.ID = "_lstUsergroups";
      _lstUsergroups.Width = Unit.Percentage(100);

      if(!ReferenceEquals(_btnDeleteMailboxes, null))
      {
        _plcDeleteMailboxes = new Control();
        _plcDeleteMailboxes.ID = "_plcDeleteMailboxes";
        _plcDeleteMailboxes.Controls.Add(new LiteralControl("<tr><td>" + GetText(TextIDDeleteMailboxesInformation)));
        _plcDeleteMailboxes.Controls.Add(_btnDeleteMailboxes);
        _plcDeleteMailboxes.Controls.Add(new LiteralControl("</td></tr>"));
      }
      else
      {
        _plcDeleteMailboxes = null;
      }

      // This opening table tag is closed by the last Controls.Add, after the buttons have been put
      // into RightBottomCell.
      Controls.Add(new LiteralControl("<table cellpadding=\"0\" cellspacing=\"0\" style=\"width:100%;border-width:0px;\">"));
      Controls.Add(new LiteralControl("<tr><td class=\"WorkSpaceHeaderTxt\" style=\"padding:0px 4px 4px 4px;\">" + Title + "</td></tr><tr><td style=\"padding:0px 4px;\">"));
      Controls.Add(_tabCtrl);
      Controls.Add(new LiteralControl("</td></tr><tr><td height=\"9\" style=\"height:9px;background-image:url('/img/hdot.gif');background-repeat:repeat-x;\"><img height=\"9\" src=\"/img/tdot.gif\" style=\"border-width:0px;\"/></td></tr>"));
      Controls.Add(new LiteralControl("<tr><td>"));
      Controls.Add(new LiteralControl("<table cellpadding=\"4\" cellspacing=\"4\" style=\"border-width:0px;width:100%;\"><tr><td>" + GetText(TextIDDescription) + "<br/></td></tr><tr><td>"));
      Controls.Add(_lstUsergroups);
      Controls.Add(new LiteralControl("</td></tr>"));

      if(!ReferenceEquals(_plcDeleteMailboxes, null))
        Controls.Add(_plcDeleteMailboxes);

      Controls.Add(new LiteralControl("</table>"));
      Controls.Add(new LiteralControl("</td></tr>"));
      
      RightBottomCell.Controls.Add(_btnConfirmDelete);
      RightBottomCell.Controls.Add(new LiteralControl("&nbsp;"));
      RightBottomCell.Controls.Add(_btnCancelDelete);

      Controls.Add(new LiteralControl("</table>"));
    }

    /// <summary>
    /// The subclass removes the mailboxes before the group itself is deleted; then the dialog
    /// closes with the confirmed result.
    /// </summary>
    void _btnDeleteMailboxes_Click(object sender, EventArgs e)
    {
      OnDeleteMailboxes();
      DeleteUsergroup(UsergroupID);
      Close(RESULT_DELETE_CONFIRMED);
    }

    protected abstract void OnDeleteMailboxes();

    void _btnCancelDelete_Click(object sender, EventArgs e)
    {
      Close();
    }

    void _btnConfirmDelete_Click(object sender, EventArgs e)
    {
      // The selected value is the target group's Guid string, as written by Convert.ToString in
      // OnInitializeDialog.
      Guid usergroupGuid = new Guid(_lstUsergroups.SelectedValue);
      PluginUserList userList = EnterpriseCacheManager.GetUserList(true).GetUsergroupUsers(UsergroupID);

      // Moved users get the default policy of the target group in place of their previous policy.
      Guid defaultPolicyID = EnterpriseCacheManager.GetPolicyList(true).GetDefaultPolicy(usergroupGuid).PolicyGuid;

      foreach(IEnterpriseUser user in userList)
      {
        user.UsergroupID = usergroupGuid;
        user.PolicyGUID = defaultPolicyID;
      }

      // Users are saved with their new group before the old group is deleted.
      EnterpriseCacheManager.SetUserList(userList, true);
      DeleteUsergroup(UsergroupID);
      Close(RESULT_DELETE_CONFIRMED);
    }

    protected override void OnInitializeDialog()
    {
      ListItem item;
      foreach(IUsergroup usergroup in EnterpriseCacheManager.GetUsergroups(true))
      {
        // The group being deleted and the global group are never offered as targets; the default
        // group is preselected when listed.
        if((usergroup.UsergroupID != UsergroupID) && (usergroup.UsergroupID != PluginUsergroupConstants.GLOBAL_USERGROUPID))
        {
          item = new ListItem(usergroup.Name, Convert.ToString(usergroup.UsergroupID));
          if(usergroup.UsergroupID == PluginUsergroupConstants.DEFAULT_USERGROUPID)
            item.Selected = true;
          _lstUsergroups.Items.Add(item);
        }

        _lstUsergroups.Sort();
      }

      UserDirectoryTypeEnum adType = EnterpriseCacheManager.GetInstallationDetails(true).UserDirectoryType;

      // The delete-mailboxes section shows only for an Active Directory user directory, even when
      // the subclass supports it.
      if(!ReferenceEquals(_plcDeleteMailboxes, null))
        _plcDeleteMailboxes.Visible = adType == UserDirectoryTypeEnum.Active_Directory;

      _tabCtrl.SelectedIndex = 0;
    }

    /// <summary>
    /// Deletes through the current admin interaction, then fires EVT_USERGROUP_DELETE on the
    /// solution event pool.
    /// </summary>
    public static void DeleteUsergroup(Guid usergroupID)
    {
      (ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current as IEnterpriseAdminInteraction).DeleteUsergroup(usergroupID);
      SolutionEventPool.Current.FireEvent("EVT_USERGROUP_DELETE");
    }
  }
}
