/*
 * A modal dialog for editing the catch-all domains of one mailbox. Its whole state is the
 * ExtendedSMTPFilteringCatchAllMailboxInfo in view state, which must be set before
 * OnInitializeDialog runs. That method looks up the user by the info's id, fills the read-only
 * labels and binds the domain repeater, or closes if no Exchange user is found. Adding and
 * deleting domains edit the info's DomainList, store the info back and rebind the repeater. Save
 * closes with MODALDIALOG_SAVE_CATCHALL only while at least one domain remains. An add is refused
 * for empty input, duplicates, invalid wildcard domains, or domains that another mailbox of the
 * parent already lists.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Web.Controls;
using PellaLor.Enterprise.Administration.Controls;
using PellaLor.Enterprise.Administration.Controls.Data;
using PellaLor.Enterprise.Administration.Resources.Text;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Net.Mail;
using PellaLor.Exchange.Plugin.v1.Client.Service.ExtendedSMTPFilteringService.Web.Controls.Data;
using PellaLor.Exchange.UserDirectory;

namespace PellaLor.Exchange.Plugin.v1.Client.Service.ExtendedSMTPFilteringService.Web.Controls.ModalDialogs
{
  /// <summary>
  /// 
  /// </summary>
  internal sealed class ModalDialogCatchAllConfigureMailbox : SecureModalDialog
  {
    private const int DEFAULT_WIDTH_IN_PIXELS = 500;
    private const int DEFAULT_HEIGHT_IN_PIXELS = 500;

    /// <summary>
    /// The modal dialog result should be: save
    /// </summary>
    internal const string MODALDIALOG_SAVE_CATCHALL = "CATCHALL_SAVE";

    /// <summary>
    /// 
    /// </summary>
    private Literal _litUsername;
    /// <summary>
    /// 
    /// </summary>
    private Literal _litFullname;
    /// <summary>
    /// 
    /// </summary>
    private Literal _litEmailAddresses;
    /// <summary>
    /// 
    /// </summary>
    private CheckBox _chkPellaLorEnabled;
    /// <summary>
    /// 
    /// </summary>
    private CheckBox _chkVIRUSfighterEnabled;
    /// <summary>
    /// 
    /// </summary>
    private RepeaterCatchAllDomains _repCatchAllDomains;
    /// <summary>
    /// New text box for a domain
    /// </summary>
    private ExTextBox _txtNewDomain;
    /// <summary>
    /// 
    /// </summary>
    private ExImageButton _btnAdd;
    /// <summary>
    /// 
    /// </summary>
    private ExImageButton _btnSave;
    /// <summary>
    /// 
    /// </summary>
    private ExImageButton _btnCancel;
    /// <summary>
    /// 
    /// </summary>
    private ModalDialogMessageBox _dlgErrorMessageBox;

    /// <summary>
    /// 
    /// </summary>
    private readonly ExtendedSMTPFilteringAdministration _parent;

    /// <summary>
    /// 
    /// </summary>
    internal ModalDialogCatchAllConfigureMailbox(ExtendedSMTPFilteringAdministration parent)
    {
      // The parent supplies the list of all catch-all mailboxes, which ValidateDomain checks for
      // domains held by other mailboxes.
      _parent = parent;
      Width = Unit.Pixel(DEFAULT_WIDTH_IN_PIXELS);
      Height = Unit.Pixel(DEFAULT_HEIGHT_IN_PIXELS);
    }

    /// <summary>
    /// 
    /// </summary>
    internal ExtendedSMTPFilteringCatchAllMailboxInfo CatchAllMailboxInfo
    {
      // Kept in view state so that edits survive postbacks. The getter returns null if nothing, or
      // an object of another type, is stored under this key.
      get { return (ViewState["CatchAllMailboxInfo"] as ExtendedSMTPFilteringCatchAllMailboxInfo); }
      set { ViewState["CatchAllMailboxInfo"] = value; }
    }

    /// <summary>
    /// 
    /// </summary>
    protected override void CreateChildControls()
    {
      // BuildPage copies Title into the header markup as a string, so the title must be set before
      // that markup is built.
      Title = ExtendedSMTPFilteringTextResource.GetText(LanguageID, 18 /*Catch-all settings*/);
      base.CreateChildControls();
      ChildControlsCreated = true;
    }

    protected override void BuildPage()
    {
      _litUsername = new Literal();
      _litUsername.ID = "_litUsername";

      _litFullname = new Literal();
      _litFullname.ID = "_litFullname";

      _litEmailAddresses = new Literal();
      _litEmailAddresses.ID = "_litEmailAddresses";

      _repCatchAllDomains = new RepeaterCatchAllDomains();
      _repCatchAllDomains.ID = "_repCatchAllDomains";
      _repCatchAllDomains.Language = LanguageID;
      _repCatchAllDomains.DeleteDomain += new RepeaterCatchAllDomains.DeleteDomainDelegate(_repCatchAllDomains_DeleteDomain);

      _chkPellaLorEnabled = new CheckBox();
      _chkPellaLorEnabled.ID = "_chkPellaLorEnabled";
      _chkPellaLorEnabled.Enabled = false;

      _chkVIRUSfighterEnabled = new CheckBox();
      _chkVIRUSfighterEnabled.ID = "_chkVIRUSfighterEnabled";
      _chkVIRUSfighterEnabled.Enabled = false;

      _txtNewDomain = new ExTextBox();
      _txtNewDomain.ID = "_txtNewDomain";
      _txtNewDomain.WaterMarkText = ExtendedSMTPFilteringTextResource.GetText(LanguageID, 19 /*Example: *@mydomain.com*/);
      _txtNewDomain.Width = Unit.Pixel(300);

      _btnAdd = new ExImageButton();
      _btnAdd.ID = "_btnAdd";
      _btnAdd.Text = PellaLor.Common.Resources.Text.CommonPhrases.GetText(LanguageID, 3 /*Add*/);
      _btnAdd.ImageAlign = ImageAlign.Bottom;
      _btnAdd.Click += new EventHandler(_btnAdd_Click);

      _btnSave = new ExImageButton();
      _btnSave.ID = "_btnSave";
      _btnSave.Text = PellaLor.Common.Resources.Text.CommonPhrases.GetText(LanguageID, 0 /*Save*/);
      _btnSave.Click += new EventHandler(_btnSave_Click);

      _btnCancel = new ExImageButton();
      _btnCancel.ID = "_btnCancel";
      _btnCancel.Text = PellaLor.Common.Resources.Text.CommonPhrases.GetText(LanguageID, 1 /*Cancel*/);
      _btnCancel.Click += new EventHandler(_btnCancel_Click);

      _dlgErrorMessageBox = new ModalDialogMessageBox();
      _dlgErrorMessageBox.LanguageID = LanguageID;
      _dlgErrorMessageBox.ButtonType = ModalDialogMessageBox.ButtonTypeEnum.OK;
      _dlgErrorMessageBox.MessageBoxType = ModalDialogMessageBox.MessageBoxTypeEnum.Error;
      _dlgErrorMessageBox.Visible = false;

      Controls.Add(@"<table cellpadding=""0"" cellspacing=""0"" style=""border-width:0px;width:100%;""><tr><td class=""WorkSpaceHeaderTxt"" style=""padding:0px 4px;"">" + Title + @"</td></tr><tr><td height=""9"" style=""height:9px;background-image:url('/img/hdot.gif');background-repeat:repeat-x;""><img height=""9"" src=""/img/tdot.gif"" style=""border-width:0px;""/></td></tr><tr><td><table cellpadding=""4"" cellspacing=""4"" style=""border-width:0px;width:100%;""><tr><td>" + CommonPhrases.GetText(LanguageID, 178 /*Username*/) + @":</td><td>");
      Controls.Add(_litUsername);
      Controls.Add(@"</td></tr><tr><td>" + CommonPhrases.GetText(LanguageID, 197 /*Full name*/) + @":</td><td>");
      Controls.Add(_litFullname);
      Controls.Add(@"</td></tr><tr><td>" + DataGridMailboxesTextResources.GetText(LanguageID, 1 /*Email*/) + @":</td><td>");
      Controls.Add(_litEmailAddresses);
      Controls.Add(@"</td></tr><tr><td valign=""top"">" + ExtendedSMTPFilteringTextResource.GetText(LanguageID, 17 /*Domain-masked email addresses*/) + @":</td><td>");
      Controls.Add(_repCatchAllDomains);
      Controls.Add(@"</td></tr><tr><td colspan=""2""><br/><br/>");
      Controls.Add(_txtNewDomain);
      Controls.Add(@"&nbsp;");
      Controls.Add(_btnAdd);
      Controls.Add(@"</td></tr></table></td></tr>");
      // Save and Cancel go into the base dialog's bottom-right cell rather than into the main
      // table.
      RightBottomCell.Controls.Add(_btnSave);
      RightBottomCell.Controls.Add(new LiteralControl("&nbsp;"));
      RightBottomCell.Controls.Add(_btnCancel);
      Controls.Add(@"</table>");

      // The error box is added hidden; Save and Add make it visible when validation fails.
      Controls.Add(_dlgErrorMessageBox);
    }

    private void _repCatchAllDomains_DeleteDomain(string domain)
    {
      ExtendedSMTPFilteringCatchAllMailboxInfo catchAllMailboxInfo = CatchAllMailboxInfo;
      // The list is edited on the object taken from view state and then assigned back. The
      // assignment marks the entry as changed, so the shorter list is saved with the page.
      catchAllMailboxInfo.DomainList.Remove(domain);
      CatchAllMailboxInfo = catchAllMailboxInfo;

      // Rebinding shows the list without the removed domain.
      _repCatchAllDomains.DataSource = catchAllMailboxInfo.DomainList;
      _repCatchAllDomains.DataBind();
    }

    private void _btnCancel_Click(object sender, EventArgs e)
    {
      // Closing without a result means MODALDIALOG_SAVE_CATCHALL is not reported.
      Close();
    }

    private void _btnSave_Click(object sender, EventArgs e)
    {
      // An empty list is refused: the error box is shown and the method returns before Close, so
      // the dialog stays open.
      if (CatchAllMailboxInfo.DomainList.Count == 0)
      {
        _dlgErrorMessageBox.Message = ExtendedSMTPFilteringTextResource.GetText(LanguageID, 21 /*You should specify at least one domain!*/);
        _dlgErrorMessageBox.Visible = true;
        _dlgErrorMessageBox.InitializeDialog = true;
        return;
      }
      Close(MODALDIALOG_SAVE_CATCHALL);
    }

    private void _btnAdd_Click(object sender, EventArgs e)
    {
      // Empty input skips validation and goes straight to the error message at the end of the
      // method.
      if (!_txtNewDomain.IsEmpty)
      {
        // Input is trimmed and lower-cased, so ' *@MyDomain.COM ' is stored and compared as
        // '*@mydomain.com'.
        string domain = _txtNewDomain.Text.Trim().ToLowerInvariant();
        ExtendedSMTPFilteringCatchAllMailboxInfo catchAllMailboxInfo = CatchAllMailboxInfo;
        if (ValidateDomain(domain, catchAllMailboxInfo))
        {
          catchAllMailboxInfo.DomainList.Add(domain);
          // Reassigning the property marks the view state entry as changed, so the added domain is
          // saved with the page.
          CatchAllMailboxInfo = catchAllMailboxInfo;

          _repCatchAllDomains.DataSource = catchAllMailboxInfo.DomainList;
          _repCatchAllDomains.DataBind();

          // The text box is cleared only on success; on failure the entered text stays for
          // correction.
          _txtNewDomain.Text = string.Empty;
          return;
        }
      }
      // Reached for empty input or for a domain that fails ValidateDomain.
      _dlgErrorMessageBox.Message = ExtendedSMTPFilteringTextResource.GetText(LanguageID, 20 /*Incorrect value in domain field!*/);
      _dlgErrorMessageBox.Visible = true;
      _dlgErrorMessageBox.InitializeDialog = true;
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="domain"></param>
    /// <param name="mailboxInfo"></param>
    /// <returns></returns>
    private bool ValidateDomain(string domain, ExtendedSMTPFilteringCatchAllMailboxInfo mailboxInfo)
    {
      // A domain passes only if this mailbox does not list it yet and
      // MailStrategy.ValidateWildcardDomain accepts it.
      if ((!mailboxInfo.DomainList.Contains(domain)) &&
          (MailStrategy.ValidateWildcardDomain(domain)))
      {
        foreach (ExtendedSMTPFilteringCatchAllMailboxInfo info in _parent.CatchAllMailboxes)
        {
          // Entries for the same user are skipped, so only domains held by other mailboxes block
          // the add. If another mailbox already lists '*@example.com', adding it here returns
          // false.
          if (info.UniqueUserID != mailboxInfo.UniqueUserID &&
              info.DomainList.Contains(domain, false))
          {
            return (false);
          }
        }
        return (true);
      }
      return (false);
    }

    protected override void OnInitializeDialog()
    {
      ExtendedSMTPFilteringCatchAllMailboxInfo catchAllMailboxInfo = CatchAllMailboxInfo;
      // The user is looked up by the stored UniqueUserID. The 'as' cast gives null when the result
      // is not an IExchangeUser.
      IExchangeUser user = EnterpriseCacheManager.GetUserList(true).GetUser(catchAllMailboxInfo.UniqueUserID) as IExchangeUser;
      if (user != null)
      {
        _litUsername.Text = user.Username;
        _litFullname.Text = user.Name;
        // The addresses are formatted by the same helper the mailbox grid uses.
        _litEmailAddresses.Text = DataGridMailboxesBase.CTemplateMailboxAddresses.FormatEmailAddresses(user);

        _repCatchAllDomains.DataSource = catchAllMailboxInfo.DomainList;
        _repCatchAllDomains.DataBind();
      }
      else
      {
        // Without a matching user the dialog closes at once and shows nothing.
        Close();
      }
    }
  }
}
