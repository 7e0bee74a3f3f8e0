/*
 * Presents a modal dialog where an administrator edits the company name, contact name and contact
 * e-mail stored on the global usergroup. BuildPage creates the three text boxes, the error literal
 * and the Save and Cancel buttons. OnInitializeDialog fills the boxes from the cached usergroup.
 * The Save handler checks the input in a fixed order, then writes it back through the
 * administration interface and clears the usergroup cache. SetPageAdministrationState disables
 * Save when administration is not allowed, so the dialog can still be opened and closed. Labels
 * come from a localized text section and fall back to the built-in English strings.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

using PellaLor.Common;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.Web.Controls.Administration.Client;

using PellaLor.SMTP.Resources.Text;
using PellaLor.Common.Resources.Text;

namespace PellaLor.SMTP.Administration.Controls.ModalDialog
{
	public sealed class ModalDialogEditRegistrationsDetails : SecureModalDialog, ISMTPTextSection
	{
		#region Text

		/// <summary>
		/// Fixed dialog width set in the constructor; the text boxes inside stretch to 100% of it.
		/// </summary>
		private const int DEFAULT_WIDTH_IN_PIXELS = 600;

		/// <summary>
		/// Resource section read by GetText; the ID constants below index both this section and the
		/// fallback TEXT array, so their values must stay in step with the array order.
		/// </summary>
		private const string TEXT_SECTION = "SMTPModalDialogEditRegistrationsDetails";

		private const int TextIDChangeRegDetails = 0;
		private const int TextIDCompany = 1;
		private const int TextIDContact = 2;
		private const int TextIDEmail = 3;
		private const int TextIDInstallationId = 4;
		private const int TextIDPleaseEnterTheNameOfTheCompany = 5;
		private const int TextIDPleaseEnterTheContactPersonName = 6;
		private const int TextIdPleaseEnterAValidEmailAddress = 7;

		/// <summary>
		/// English fallbacks, one per text ID in index order; for example TextIDEmail = 3 selects
		/// "Email". A new string is appended here together with a matching constant.
		/// </summary>
		private static readonly string[] TEXT = new string[]{
			"Change Registration Details",
			"Company",
			"Contact",
			"Email",
			"Installation ID",
			"Please enter the name of the company",
			"Please enter the contact person name",
			"Please enter a valid e-mail address"
		};

		#endregion Text

		#region Constants

		public const string CMD_UPDATE = "UPDATE";
		public const string CMD_CANCEL = "CANCEL";

		#endregion Constants

		#region Controls

		/// <summary>
		/// Rendered inside the inner table above the fields; it starts empty and receives red
		/// markup from WriteErrorMessage only when validation fails.
		/// </summary>
		private LiteralControl _errorMessage;
		private PellaLor.Common.Web.Controls.ExTextBox _txtCompany;
		private PellaLor.Common.Web.Controls.ExTextBox _txtContact;
		private PellaLor.Common.Web.Controls.ExTextBox _txtEmail;
		private PellaLor.Common.Web.Controls.ExImageButton _btnSave;
		private PellaLor.Common.Web.Controls.ExImageButton _btnCancel;

		#endregion Controls

		#region Constructor

		public ModalDialogEditRegistrationsDetails()
		{
			Width = Unit.Pixel(DEFAULT_WIDTH_IN_PIXELS);
		}

		#endregion Constructor

		#region Methods

		private string GetText(int textID)
		{
			// TEXT[textID] is evaluated before the lookup, so an ID outside 0 to 7 throws
			// IndexOutOfRangeException even when a localized string exists.
			return TextResource.GetText(LanguageID, TEXT_SECTION, textID, TEXT[textID]);
		}

		protected override void CreateChildControls()
		{
			// Title is assigned before the base call because BuildPage copies Title into the
			// header markup, and it needs the localized heading at that point.
			Title = GetText(TextIDChangeRegDetails);

			base.CreateChildControls();

			ChildControlsCreated = true;
		}

		protected override void BuildPage()
		{
			// Controls are created fresh on each build, and the error literal starts empty, so no
			// message shows until a save fails.
			_errorMessage = new LiteralControl("");

			_txtCompany = new ExTextBox();
			_txtCompany.ID = "_txtCompany";
			_txtCompany.Width = new Unit("100%");
			// The watermark reuses the same text that Save shows as the error for an empty company
			// field.
			_txtCompany.WaterMarkText = GetText(TextIDPleaseEnterTheNameOfTheCompany);

			_txtContact = new ExTextBox();
			_txtContact.ID = "_txtContact";
			_txtContact.Width = new Unit("100%");
			_txtContact.WaterMarkText = GetText(TextIDPleaseEnterTheContactPersonName);

			_txtEmail = new ExTextBox();
			_txtEmail.ID = "_txtEmail";
			_txtEmail.Width = new Unit("100%");
			_txtEmail.WaterMarkText = GetText(TextIdPleaseEnterAValidEmailAddress);

			_btnSave = new ExImageButton();
			_btnSave.ID = "_btnSave";
			// Both button captions come from the shared phrase list rather than from this dialog's
			// text section.
			_btnSave.Text = CommonPhrases.GetText(LanguageID, 0);
			_btnSave.Click +=new EventHandler(_btnSave_Click);

			_btnCancel = new ExImageButton();
			_btnCancel.ID = "_btnCancel";
			_btnCancel.Text = CommonPhrases.GetText(LanguageID, 1);
			_btnCancel.Click +=new EventHandler(_btnCancel_Click);
			
			Controls.Add(new LiteralControl("<table cellpadding=\"0\" cellspacing=\"0\" style=\"border-width:0px;width:100%;\">"));
			// Title
			Controls.Add(new LiteralControl("<tr><td class=\"WorkSpaceHeaderTxt\" style=\"padding:0px 4px;\">" + Title + "</td></tr>"));
			Controls.Add(new LiteralControl("<tr><td height=\"9\" style=\"height:9px;background-image:url('/images/hdot.gif');background-repeat:repeat-x;\"><img height=\"9\" src=\"/images/tdot.gif\" style=\"border-width:0px;\"/></td></tr>"));
			// Errors	
			Controls.Add(new LiteralControl("<tr><td>"));
			// Inner table holding the error literal and the three label and field rows; it is
			// closed, together with its enclosing cell, after the field rows.
			Controls.Add(new LiteralControl("<table cellpadding=\"4\" cellspacing=\"4\" style=\"border-width:0px;width:100%;\">"));
			Controls.Add(_errorMessage);

			// Registration details
			Controls.Add(new LiteralControl("<tr><td style=\"white-space:nowrap;width:" + 110 + "px;\">" + GetText(TextIDCompany) + ": </td><td colspan=\"3\">"));
			Controls.Add(_txtCompany);

			Controls.Add(new LiteralControl("<tr><td style=\"white-space:nowrap;width:" + 110 + "px;\">" + GetText(TextIDContact) + ": </td><td colspan=\"3\">"));
			Controls.Add(_txtContact);

			Controls.Add(new LiteralControl("<tr><td style=\"white-space:nowrap;width:" + 110 + "px;\">" + GetText(TextIDEmail) + ": </td><td colspan=\"3\">"));
			Controls.Add(_txtEmail);

			Controls.Add(new LiteralControl("</td><td style=\"width:1px;\">"));

			Controls.Add(new LiteralControl("</td></tr>"));
			Controls.Add(new LiteralControl("</table></td></tr>"));

			// Buttons
			RightBottomCell.Controls.Add(_btnSave);
			// A non-breaking space separates the two buttons in the dialog's bottom-right cell,
			// which lies outside the HTML table built here.
			RightBottomCell.Controls.Add(new LiteralControl("&nbsp;"));
			RightBottomCell.Controls.Add(_btnCancel);

			Controls.Add(new LiteralControl("</table>"));
		}

		private void _btnSave_Click(object sender, EventArgs e)
		{
			// Checks run in the order company, contact, e-mail and stop at the first failure, so
			// only one message shows at a time, and nothing is saved unless all three pass.
			if(_txtCompany.IsEmpty == true)
			{
				WriteErrorMessage(GetText(TextIDPleaseEnterTheNameOfTheCompany));
			}
			else if(_txtContact.IsEmpty == true)
			{
				WriteErrorMessage(GetText(TextIDPleaseEnterTheContactPersonName));
			}
			else if(_txtEmail.IsEmpty == true || MailStrategy.ValidateEmail(_txtEmail.Text.Trim()) == false)
			{
				// The e-mail is rejected both when the box is empty and when
				// MailStrategy.ValidateEmail refuses the trimmed text.
				WriteErrorMessage(GetText(TextIdPleaseEnterAValidEmailAddress));
			}
			// OK, let's save the data
			else
			{
				// Values are trimmed before saving, so leading and trailing spaces never reach the
				// usergroup.
				string company = _txtCompany.Text.Trim();
				string name = _txtContact.Text.Trim();
				string email = _txtEmail.Text.Trim();
				
				// The global usergroup is taken from the cache, changed in place, and then sent to
				// the server through the administration interface.
				IUsergroup ug = CacheManager.GetUsergroups(true).GetUsergroup(PluginUsergroupConstants.GLOBAL_USERGROUPID);
				ug.CompanyName = company;
				ug.CompanyContactFullName = name;
				ug.CompanyContactEmail = email;

				((ClientAdministrationInterface)SMTPAdministrationFactory.Current).UpdateUsergroup(ug);
				// Clearing the cache after the update makes the next GetUsergroups call, including
				// the one in OnInitializeDialog, load the usergroup again.
				CacheManager.ClearUsergroups();
				Close();
			}
		}

		private void _btnCancel_Click(object sender, EventArgs e)
		{
			// Closes without touching the usergroup; the next OnInitializeDialog refills the boxes
			// from the cache.
			Close();
		}

		/// <summary>
		/// Re-writes the error control
		/// </summary>
		/// <param name="msg">Error message</param>
		private void WriteErrorMessage(string msg)
		{
			// Each call replaces the previous message, so only the latest validation failure is
			// shown.
			_errorMessage.Text = "<font color=\"#ff0000\">" + msg + "</font>";
			_errorMessage.Visible = true;
		}

		/// <summary>
		/// Sets the individual data values inside the modal dialog
		/// </summary>
		protected override void OnInitializeDialog()
		{
			// Get the updated info
			IUsergroup ug = CacheManager.GetUsergroups(true).GetUsergroup(PluginUsergroupConstants.GLOBAL_USERGROUPID);
			
			// Administration data
			_txtCompany.Text = ug.CompanyName;
			_txtContact.Text = ug.CompanyContactFullName;
			_txtEmail.Text = ug.CompanyContactEmail;
		}

		/// <summary>
		/// Sets the administration mode.
		/// Enables the save button only in administration mode.
		/// </summary>
		/// <param name="adminAllowed">Boolean specifying if the current state is in administration mode</param>
		protected override void SetPageAdministrationState(bool adminAllowed)
		{
			base.SetPageAdministrationState(adminAllowed);

			// Only Save follows the admin flag; Cancel stays enabled, so a user without admin
			// rights can view and close the dialog but cannot submit it.
			_btnSave.Enabled = adminAllowed;
		}

		#endregion
	}
}
