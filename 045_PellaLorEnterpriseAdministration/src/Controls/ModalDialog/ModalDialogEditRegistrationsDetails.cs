/*
 * Modal dialog for editing the registration company, contact name and contact email.
 * OnInitializeDialog fills the three boxes from the global usergroup. Save checks the fields in
 * order and then copies the new values to every usergroup that still carries the global group's
 * old values. Each changed group is sent through the admin interaction, the usergroup cache is
 * cleared, and the dialog closes. Cancel closes without changes, and Save is disabled when
 * administration is not allowed.
 */
using System;
using System.Text.RegularExpressions;
using System.Web.UI;
using System.Web.UI.WebControls;

using PellaLor.Common.Web.Controls;
using PellaLor.Common.Web.Controls.Administration;
using PellaLor.Common.Web.Controls.Administration.Client;
using PellaLor.Common.Web.Administration.Client;
using PellaLor.Common.Datatypes;
using PellaLor.Common.UserDirectory;

using PellaLor.Common.Resources.Text;
using PellaLor.Enterprise.Resources.Text;

namespace PellaLor.Enterprise.Administration.Controls.ModalDialog {
  /// <summary>
  /// Edit Registration Details Dialog
  /// </summary>
  public sealed class ModalDialogEditRegistrationsDetails : SecureModalDialog, IEnterpriseTextSection, ITextSection {
    private const int DEFAULT_WIDTH_IN_PIXELS = 600;

    #region text
    // full text section name
    private const string TEXT_SECTION = "EnterpriseModalDialogEditRegistrationsDetails";
    // text id's (identifiers)
    private const int TextIDChangeRegDetails = 0;
    private const int TextIDCompany = 1;
    private const int TextIDContact = 2;
    private const int TextIDEmail = 3;
    private const int TextIDInstallationId = 4;
    private const int TextIDPleaseEnterTheNameOfTheCompany = 5;
    private const int TextIDPleaseEnterTheContactPersonName = 6;
    private const int TextIdPleaseEnterAValidEmailAddress = 7;

    /// <summary>
    /// Fallback texts indexed by the TextID constants above; an index must match its constant, and
    /// a new ID without an entry here would throw in GetText.
    /// </summary>
    private static readonly string[] TEXT = new string[] { 
      "Change Registration Details", "Company", "Contact", "Email", 
      "Installation ID", 
      "Please enter the name of the company", "Please enter the contact person name", "Please enter a valid e-mail address"

    };
    #endregion text

    public const string CMD_UPDATE = "UPDATE";
    public const string CMD_CANCEL = "CANCEL";

    /// <summary>
    /// Starts empty in the inner table, above the fields, and is filled only by WriteErrorMessage.
    /// </summary>
    private LiteralControl _errorMessage;
    private ExTextBox _txtCompany;
    private ExTextBox _txtContact;
    private ExTextBox _txtEmail;

    private ExImageButton _btnSave;
    private ExImageButton _btnCancel;

    /// <summary>
    /// Looks up the text by ID in TEXT_SECTION for the dialog's language and passes the TEXT entry
    /// as the default.
    /// </summary>
    private string GetText(int textID) {
      return Common.Resources.Text.TextResource.GetText(this.LanguageID, TEXT_SECTION, textID, TEXT[textID]);
    }

    #region constructors
    public ModalDialogEditRegistrationsDetails() {
      // fixed width for this control
      this.Width = Unit.Pixel(DEFAULT_WIDTH_IN_PIXELS);
    }
    #endregion

    #region ASP.Net mechanism overrides
    protected override void CreateChildControls() {
      // Set before the base builds the controls; BuildPage copies this.Title into the header
      // markup as plain text, so a later change to Title would not show there.
      this.Title = GetText(TextIDChangeRegDetails);
      base.CreateChildControls();
      this.ChildControlsCreated = true;
    }

    protected override void BuildPage() {
      _errorMessage = new LiteralControl("");

      _txtCompany = new ExTextBox();
      _txtCompany.ID = "_txtCompany";
      _txtCompany.Width = new Unit("100%");
      // The watermarks reuse the same texts as the validation messages for each field.
      _txtCompany.WaterMarkText = GetText(TextIDPleaseEnterTheNameOfTheCompany);

      _txtContact = new ExTextBox();
      _txtContact.ID = "_txtContact";
      _txtContact.Width = new Unit("100%");
      _txtContact.WaterMarkText = GetText(TextIDPleaseEnterTheContactPersonName);

      _txtEmail = new ExTextBox();
      _txtEmail.ID = "_txtEmail";
      _txtEmail.Width = new Unit("100%");
      _txtEmail.WaterMarkText = GetText(TextIdPleaseEnterAValidEmailAddress);

      // Save button
      _btnSave = new ExImageButton();
      _btnSave.ID = "_btnSave";
      _btnSave.Text = CommonPhrases.GetText(this.LanguageID, CommonPhrases.Save);
      _btnSave.Click += new EventHandler(_btnSave_Click);

      // Cancel button
      _btnCancel = new ExImageButton();
      _btnCancel.ID = "_btnCancel";
      _btnCancel.Text = CommonPhrases.GetText(this.LanguageID, CommonPhrases.Cancel);
      _btnCancel.Click += new EventHandler(_btnCancel_Click);

      this.Controls.Add(new LiteralControl(
        "<table cellpadding=\"0\" cellspacing=\"0\" style=\"border-width:0px;width:100%;\">"
      )); // open outer table
      // Workspace header
      this.Controls.Add(new LiteralControl(
        "<tr><td class=\"WorkSpaceHeaderTxt\" style=\"padding:0px 4px;\">" + this.Title + "</td></tr>"
      ));
      // Separator row: a 9px tiled background image under the header.
      this.Controls.Add(new LiteralControl(
        "<tr><td height=\"9\" style=\"height:9px;background-image:url('/img/hdot.gif');background-repeat:repeat-x;\"><img height=\"9\" src=\"/img/tdot.gif\" style=\"border-width:0px;\"/></td></tr>"
      ));

      this.Controls.Add(new LiteralControl("<tr><td>")); // open property pane
      this.Controls.Add(new LiteralControl(
        "<table cellpadding=\"4\" cellspacing=\"4\" style=\"border-width:0px;width:100%;\">"
      )); // open inner table

      this.Controls.Add(_errorMessage);

      // Each field row has a label cell fixed at 110px and an input cell spanning three columns.
      this.Controls.Add(new LiteralControl(
        "<tr><td style=\"white-space:nowrap;width:" + 110 + "px;\">" + GetText(TextIDCompany) + ": </td><td colspan=\"3\">"
      ));
      this.Controls.Add(_txtCompany);

      this.Controls.Add(new LiteralControl(
        "<tr><td style=\"white-space:nowrap;width:" + 110 + "px;\">" + GetText(TextIDContact) + ": </td><td colspan=\"3\">"
      ));
      this.Controls.Add(_txtContact);
      this.Controls.Add(new LiteralControl(
        "<tr><td style=\"white-space:nowrap;width:" + 110 + "px;\">" + GetText(TextIDEmail) + ": </td><td colspan=\"3\">"
      ));
      this.Controls.Add(_txtEmail);

      this.Controls.Add(new LiteralControl(
        "</td><td style=\"width:1px;\">"
      )); // close colspan cell

      this.Controls.Add(new LiteralControl(
        "</td></tr>"
      )); // close table row

      this.Controls.Add(new LiteralControl(
        "</table></td></tr>"
      )); // close inner table and table cell

      // Bottom buttons
      this.RightBottomCell.Controls.Add(_btnSave);
      // Non-breaking space to separate Save and Cancel in the bottom cell.
      this.RightBottomCell.Controls.Add(new LiteralControl("&nbsp;"));
      this.RightBottomCell.Controls.Add(_btnCancel);

      // Close outer table
      this.Controls.Add(new LiteralControl("</table>"));
    }

    // on Cancel Button click
    private void _btnCancel_Click(object sender, EventArgs e) {
      this.Close();
    }

    // on Save Button click
    private void _btnSave_Click(object sender, EventArgs e) {
      // Checks run in the order company, contact, email; the first failure shows its message and
      // returns, so nothing is saved.
      if (_txtCompany.IsEmpty) {
        WriteErrorMessage(GetText(TextIDPleaseEnterTheNameOfTheCompany));
        return;
      }
      if (_txtContact.IsEmpty) {
        WriteErrorMessage(GetText(TextIDPleaseEnterTheContactPersonName));
        return;
      }
      Regex emailRegex = new Regex("^(?:\\w(?:[\\.\\-\\w]*\\w)?)@(?:\\w(?:[\\.\\-\\w]*\\w)?)\\.(?:[a-z]{2}|aero|biz|cat|com|coop|edu|gov|info|int|jobs|mil|mobi|museum|name|net|org|travel)$", RegexOptions.IgnoreCase);
      if (_txtEmail.IsEmpty || !emailRegex.Match(_txtEmail.Text.Trim()).Success) {
        WriteErrorMessage(GetText(TextIdPleaseEnterAValidEmailAddress));
        return;
      }
      string company = _txtCompany.Text.Trim();
      string contact = _txtContact.Text.Trim();
      string email = _txtEmail.Text.Trim();
      IUsergroupList list = EnterpriseCacheManager.GetUsergroups(true);
      IUsergroup root = list.GetUsergroup(Common.Plugin.v1.UserDirectory.PluginUsergroupConstants.GLOBAL_USERGROUPID);
      // Captured before the loop, so every comparison uses the values from before the edit, even
      // after matching groups have been changed.
      string oldCompany = root.CompanyName;
      string oldContact = root.CompanyContactFullName;
      string oldEmail = root.CompanyContactEmail;
      // Only groups whose company, contact and email all equal the old values are changed. A group
      // with the same company and contact but a different email keeps its own data.
      foreach (IUsergroup ug in list)
      {
        if (ug.CompanyName == oldCompany
          && ug.CompanyContactFullName == oldContact
          && ug.CompanyContactEmail == oldEmail)
        {
          ug.CompanyName = company;
          ug.CompanyContactFullName = contact;
          ug.CompanyContactEmail = email;
          ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.UpdateUsergroup(ug);
        }
      }
      // Drops the cached usergroups after the updates have been sent.
      EnterpriseCacheManager.ClearUsergroups();
      this.Close();
    }

    // displays an visibale error message.
    private void WriteErrorMessage(string msg)
    {
      // The message is placed into the red markup as is; every message passed here comes from
      // GetText.
      _errorMessage.Text = "<font color=\"#ff0000\">" + msg + "</font>";
      _errorMessage.Visible = true;
    }
    #endregion

    // called once on every show of this modal dialog
    protected override void OnInitializeDialog() {
      // Runs on each show, so the boxes are refilled from the global usergroup and unsaved edits
      // from an earlier show are discarded.
      IUsergroup ug = EnterpriseCacheManager.GetUsergroups(true).GetUsergroup(
        Common.Plugin.v1.UserDirectory.PluginUsergroupConstants.GLOBAL_USERGROUPID);
      _txtCompany.Text = ug.CompanyName;
      _txtContact.Text = ug.CompanyContactFullName;
      _txtEmail.Text = ug.CompanyContactEmail;
    }

    protected override void SetPageAdministrationState(bool adminAllowed) {
      base.SetPageAdministrationState(adminAllowed);
      // Only Save depends on the admin state; Cancel stays enabled.
      _btnSave.Enabled = adminAllowed;
    }
  }
}
