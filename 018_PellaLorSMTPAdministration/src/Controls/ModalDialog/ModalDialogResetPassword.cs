/*
 * Resets a user's password from a check string supplied outside the dialog, and then sends the
 * user to the login page. A small static text section gives localized strings by ID, with English
 * fallbacks. When the dialog first opens, it closes unless the installation uses
 * PellaLorUserDirectory and SMTPResetPasswordAssistant.SplitCheckString succeeds; otherwise it
 * prefills the user's usergroup name. Saving resolves the usergroup, finds the check string's user
 * ID in that group, and requires both a username match and a checksum match against the check
 * string. It then stores the encrypted new password through CacheManager, remembers the user's
 * unique ID in ViewState and shows a message box. Closing that box triggers the redirect.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using PellaLor.Common;
using PellaLor.Common.Security;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Plugin.v1.Client.Web.Controls;
using PellaLor.SMTP.Security;
using PellaLor.SMTP.UserDirectory;
using PellaLor.SMTP.Data.Schemas;
using PellaLor.SMTP.Resources.Text;

namespace PellaLor.SMTP.Administration.Controls.ModalDialog
{
	/// <summary>
	/// The private constructor means the class is used only through its static GetText.
	/// </summary>
	internal sealed class ModalDialogResetPasswordTextSection : ISMTPTextSection
	{
		private const string TEXT_SECTION					= "SMTPModalDialogResetPassword";
		internal const int TextIDResetPassword				= 0;
		internal const int TextIDNewPassword				= 1;
		internal const int TextIDDescription				= 2;
		internal const int TextIDThePasswordHasSuccessfullyBeenChanged = 3;
		internal const int TextIDUsergroupCouldNotBeFound	= 4;
		internal const int TextIDUserCouldNotBeFound		= 5;
		internal const int TextIDPleaseEnterTheNewPassword	= 6;

		private static readonly string[] TEXT				= {
																"Reset password",
																"New password",
																"Please enter the details supplied in the e-mail in the text fields below to reset the password.",
																"The password has successfully been changed.",
																"Usergroup could not be found",
																"User could not be found",
																"Please enter the new password"
																};
		private ModalDialogResetPasswordTextSection()
		{
		}

		/// <summary>
		/// textID indexes TEXT for the fallback argument. TEXT[textID] is evaluated before the
		/// call, so an ID outside 0..6 throws IndexOutOfRangeException.
		/// </summary>
		internal static string GetText(int languageID, int textID)
		{
			return TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);
		}
	}

	public sealed class ModalDialogResetPassword : SecureModalDialog
	{
		private const int DEFAULT_WIDTH_IN_PIXELS			= 400;
		private const int DEFAULT_HEIGHT_IN_PIXELS			= 360;
		private const int DEFAULT_MESSAGEBOX_HEIGHT_IN_PIXELS	= 150;

		private ExImageButton _btnSaveChanges;
		private ExImageButton _btnCancel;
		private ExSecureTextBox _txtUsergroup;
		private ExSecureTextBox _txtUsername;
		private ExSecureTextBox _txtNewPassword;
		private LiteralControl _errorMessage;
		private ModalDialogMessageBox _dlgMessageBox;
		/// <summary>
		/// A plain container around the usergroup row, so a single Visible setting hides both the
		/// label and the textbox.
		/// </summary>
		private Control _plcUsergroup;



		public ModalDialogResetPassword()
		{
			Width									= Unit.Pixel(DEFAULT_WIDTH_IN_PIXELS);
			Height									= Unit.Pixel(DEFAULT_HEIGHT_IN_PIXELS);
		}

		/// <summary>
		/// Stored in ViewState as the Guid's 16-byte array and read back as Guid.Empty when absent.
		/// It is set on a successful save so that the later postback from closing the message box
		/// still knows which user to log in.
		/// </summary>
		private Guid UniqueUserID
		{
			get
			{
				byte[] uid							= ViewState["UID"] as byte[];
				if (uid == null)
				{
					return Guid.Empty;

				}
				return new Guid(uid);
			}
			set
			{
				ViewState["UID"]					= value.ToByteArray();
			}
		}

		protected override void BuildPage()
		{
			Title									= ModalDialogResetPasswordTextSection.GetText(LanguageID, ModalDialogResetPasswordTextSection.TextIDResetPassword);

			_errorMessage							= new LiteralControl();
			_errorMessage.ID						= "_errorMessage";

			_btnCancel								= new ExImageButton();
			_btnCancel.ID							= "_btnCancel";
			_btnCancel.Text							= CommonPhrases.GetText(LanguageID, 1);
			_btnCancel.Click						+= _btnCancel_Click;

			_btnSaveChanges							= new ExImageButton();
			_btnSaveChanges.ID						= "_btnSaveChanges";
			_btnSaveChanges.Text					= CommonPhrases.GetText(LanguageID, 0);
			_btnSaveChanges.Click					+= _btnSaveChanges_Click;

			_plcUsergroup							= new Control();
			_plcUsergroup.ID						= "_plcUsergroup";

			_txtUsergroup							= new ExSecureTextBox();
			_txtUsergroup.ID						= "_txtUsergroup";
			_txtUsergroup.Width						= Unit.Pixel(250);
			_txtUsergroup.TextMode					= ExSecureTextBox.TextModeEnum.EditBox;

			_txtUsername							= new ExSecureTextBox();
			_txtUsername.ID							= "_txtUsername";
			_txtUsername.Width						= Unit.Pixel(250);
			_txtUsername.TextMode					= ExSecureTextBox.TextModeEnum.EditBox;

			_txtNewPassword							= new ExSecureTextBox();
			_txtNewPassword.ID						= "_txtNewPassword";
			_txtNewPassword.Width					= Unit.Pixel(250);
			_txtNewPassword.TextMode				= ExSecureTextBox.TextModeEnum.Password;


			_dlgMessageBox							= new ModalDialogMessageBox();
			_dlgMessageBox.ID						= "_dlgMessageBox";
			_dlgMessageBox.MessageBoxType			= ModalDialogMessageBox.MessageBoxTypeEnum.Information;
			_dlgMessageBox.ButtonType				= ModalDialogMessageBox.ButtonTypeEnum.Ok;
			// Starts blank. Message is filled in only after a successful password change.
			_dlgMessageBox.Title					= "";
			_dlgMessageBox.Message					= "";
			_dlgMessageBox.Height					= Unit.Pixel(DEFAULT_MESSAGEBOX_HEIGHT_IN_PIXELS);
			_dlgMessageBox.OnModalDialogClose		+= _dlgMessageBox_OnModalDialogClose;

			// Building the page
			Controls.Add(new LiteralControl("<table cellpadding=\"0\" cellspacing=\"0\" style=\"border-width:0px;width:100%;\">"));
			Controls.Add(new LiteralControl("<tr><td class=\"WorkSpaceHeaderTxt\" style=\"padding:0px 4px;\">" + Title + "</td></tr>"));
			Controls.Add(new LiteralControl("<tr><td height=\"9\" style=\"height:9px;background-image:url('/images/hdot.gif');background-repeat:repeat-x;\"><img height=\"9\" src=\"/images/tdot.gif\" style=\"border-width:0px;\"/></td></tr>"));
			Controls.Add(new LiteralControl("<tr><td>"));
			Controls.Add(new LiteralControl("<table cellpadding=\"4\" cellspacing=\"4\" style=\"border-width:0px;width:100%;\">"));
			Controls.Add(_errorMessage);
			Controls.Add(new LiteralControl("<tr><td colspan=\"2\">" + ModalDialogResetPasswordTextSection.GetText(LanguageID, ModalDialogResetPasswordTextSection.TextIDDescription) + "</td></tr>"));
			_plcUsergroup.Controls.Add(new LiteralControl("<tr><td style=\"white-space:nowrap;\">" + CommonPhrases.GetText(LanguageID, 62) + ":</td><td>"));
			_plcUsergroup.Controls.Add(_txtUsergroup);
			_plcUsergroup.Controls.Add(new LiteralControl("</td></tr>"));
			Controls.Add(_plcUsergroup);
			Controls.Add(new LiteralControl("<tr><td style=\"white-space:nowrap;\">" + CommonPhrases.GetText(LanguageID, 178) + ":</td><td>"));
			Controls.Add(_txtUsername);
			Controls.Add(new LiteralControl("</td></tr><tr><td style=\"white-space:nowrap;\">" + ModalDialogResetPasswordTextSection.GetText(LanguageID, ModalDialogResetPasswordTextSection.TextIDNewPassword) + ":</td><td>"));
			Controls.Add(_txtNewPassword);
			Controls.Add(new LiteralControl("</td></tr><tr><td colspan=\"2\" style=\"text-align:right;\">"));
			Controls.Add(_btnSaveChanges);
			Controls.Add(new LiteralControl("&nbsp;"));
			Controls.Add(_btnCancel);
			Controls.Add(new LiteralControl("</td></tr></table></td></tr></table>"));
			Controls.Add(_dlgMessageBox);

			ASPNetHelper.RegisterDefaultButton(_txtUsergroup, _btnSaveChanges);
		}

		protected override void PostBuildPage()
		{
			base.PostBuildPage();
			ASPNetHelper.RegisterDefaultButton(_txtUsergroup, _btnSaveChanges);
			ASPNetHelper.RegisterDefaultButton(_txtUsername, _btnSaveChanges);
			ASPNetHelper.RegisterDefaultButton(_txtNewPassword, _btnSaveChanges);

			_btnCancel.OnClickScript				= _txtNewPassword.GetOnCancelScript(_btnCancel);
		}

		protected override void OnInitializeDialog()
		{
			base.OnInitializeDialog();
			// The usergroup row is shown unless the cache holds exactly two usergroups. The save
			// handler then resolves the group from its own branches for that count.
			_plcUsergroup.Visible					= CacheManager.GetUsergroups(true).Count != 2;
			// Kept hidden until a save succeeds, which makes it visible and initializes it.
			_dlgMessageBox.Visible					= false;

			// Testing the launch string
			try
			{
				// Reads UserDirectoryType from the first row of the installation table. A missing
				// row or a failed cast falls into the catch below and closes the dialog.
				UserDirectoryTypeEnum dirType		= (UserDirectoryTypeEnum)(((InstallationDetails)CacheManager.GetInstallationDetails(true)).Installation.Rows[0]["UserDirectoryType"]);
				if (dirType != UserDirectoryTypeEnum.PellaLorUserDirectory)
				{
					// Closing as this dialog cannot work with any other user directory
					Close();
				}
				else
				{
					Guid userID;
					string checkString;
					int val;
					// A check string that cannot be split closes the dialog before any field is
					// filled.
					if (!SMTPResetPasswordAssistant.SplitCheckString(out val, out userID, out checkString))
					{
						Close();
					}
					else
					{
						// Writing the usergroup name of the user to the textbox
						IUser user							= CacheManager.GetUserList(true).GetUser(userID) as IUser;
						// This only prefills the box. If the user or group is not found, the box
						// stays empty and the dialog remains open, because saving checks
						// everything again.
						if (user != null)
						{
							IUsergroup usergroup			= CacheManager.GetUsergroups(true).GetUsergroup(((IPluginUser)user).UsergroupID);
							if (usergroup != null)
							{
								_txtUsergroup.Text			= usergroup.Name;
							}
						}
					}
				}
			}
			catch
			{
				// No need to handle exceptions, only to prevent a crash
				Close();
			}
		}

		private void _btnSaveChanges_Click(object sender, EventArgs e)
		{
			string usergroup						= _txtUsergroup.Text.Trim();
			string username							= _txtUsername.Text.Trim().ToLower();
			string newPassword						= _txtNewPassword.Text.Trim();
			Guid usergroupID						= Guid.Empty;
			if (!_txtUsergroup.IsEmpty)
			{
				if (_plcUsergroup.Visible)
				{
					// The first group whose name matches, ignoring case, decides the result. If
					// that group's DeleteTime is not MinValue, the ID is reset to Empty and the
					// loop stops, so a later active group with the same name is never reached.
					foreach (IUsergroup grp in CacheManager.GetUsergroups(true))
					{
						if (Functions.StringCompareIgnoreCase(grp.Name, usergroup))
						{
							usergroupID					= ((IPluginUsergroup)grp).UsergroupID;
							if (grp.DeleteTime == DateTime.MinValue)
							{
								break;
							}
							usergroupID					= Guid.Empty;
							break;
						}
					}
				}
				else
				{
					// Everyone usergroup is assumed
					usergroupID							= PluginUsergroupConstants.DEFAULT_USERGROUPID;
				}
			}
			else if (CacheManager.GetUsergroups(true).Count == 2)
			{
				// Everyone usergroup is assumed
				usergroupID								= PluginUsergroupConstants.DEFAULT_USERGROUPID;
			}
			// Checks run in this order: usergroup, username, new password. The first failure
			// writes its message and returns without touching the user.
			if (usergroupID == Guid.Empty)
			{
				SetErrorMessage(ModalDialogResetPasswordTextSection.GetText(LanguageID, ModalDialogResetPasswordTextSection.TextIDUsergroupCouldNotBeFound));
				return;
			}

			if (_txtUsername.IsEmpty)
			{
				SetErrorMessage(ModalDialogResetPasswordTextSection.GetText(LanguageID, ModalDialogResetPasswordTextSection.TextIDUserCouldNotBeFound));
				return;
			}

			if (_txtNewPassword.IsEmpty)
			{
				SetErrorMessage(ModalDialogResetPasswordTextSection.GetText(LanguageID, ModalDialogResetPasswordTextSection.TextIDPleaseEnterTheNewPassword));
				return;
			}
			Guid userIDFromCheckString;
			string checkString;
			int val;
			// The check string is split again on save rather than reusing what OnInitializeDialog
			// parsed.
			if (SMTPResetPasswordAssistant.SplitCheckString(out val, out userIDFromCheckString, out checkString))
			{
				// The lookup is limited to the resolved group, so a check-string user who belongs
				// to a different group comes back null and is reported as not found.
				PluginUserList userList					= CacheManager.GetUserList(true).GetUsergroupUsers(usergroupID);
				IDatabaseDirectoryUser user				= userList.GetUser(userIDFromCheckString) as IDatabaseDirectoryUser;
				if (user != null)
				{
					// Checking data
					string sToBeChecked					= Checksum.GenerateChecksum(user.Username + user.Password);
					// username equals?
					if (!Functions.StringCompareIgnoreCase(user.Username, username) || !(checkString.Equals(sToBeChecked)))
					{
						user							= null;
					}
				}

				if (user != null)
				{
					// The new password is passed through EncryptPassword before being assigned.
					// The modified group list is then handed back to CacheManager.
					user.Password						= SMTPDatabaseUserDirectory.EncryptPassword(newPassword);
					CacheManager.SetUserList(userList, true);
					UniqueUserID						= ((IPluginUser)user).UniqueID;
					_dlgMessageBox.Message				= ModalDialogResetPasswordTextSection.GetText(LanguageID, ModalDialogResetPasswordTextSection.TextIDThePasswordHasSuccessfullyBeenChanged);
					_dlgMessageBox.LanguageID			= LanguageID;
					// The chained assignment sets InitializeDialog to true and then Visible to the
					// same value.
					_dlgMessageBox.Visible				= _dlgMessageBox.InitializeDialog = true;
				}
				else
				{
					SetErrorMessage(ModalDialogResetPasswordTextSection.GetText(LanguageID, ModalDialogResetPasswordTextSection.TextIDUserCouldNotBeFound));
				}
			}
			else
			{
				SetErrorMessage(ModalDialogResetPasswordTextSection.GetText(LanguageID, ModalDialogResetPasswordTextSection.TextIDUserCouldNotBeFound));
			}
		}

		private void SetErrorMessage(string str)
		{
			// Each call replaces the previous message rather than adding to it.
			_errorMessage.Text						= "<span style=\"color:#FF0000;\">" + str + "</span>";
		}

		private void _btnCancel_Click(object sender, EventArgs e)
		{
			Close();
		}

		private void _dlgMessageBox_OnModalDialogClose(object sender, ModalDialogResultEventArgs e)
		{
			// Redirecting the user to the Login page
			Page.Response.Buffer					= true;
			// The redirect URL comes from LoginAssistant for the user ID saved in ViewState when
			// the password was changed.
			Page.Response.Redirect(LoginAssistant.AssistLoginOfUser(UniqueUserID), false);
			Close();
		}
	}
}
