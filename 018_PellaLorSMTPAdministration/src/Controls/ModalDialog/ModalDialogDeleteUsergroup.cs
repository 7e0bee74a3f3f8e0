/*
 * Confirms deletion of a usergroup in a modal dialog and decides what happens to the group's
 * mailboxes first. OnInitializeDialog fills a list with the other usergroups, and BuildPage lays
 * out that list, the confirm and cancel buttons and a row with a button that deletes the mailboxes
 * instead, shown only for a local user directory. Confirming moves every user to the chosen group
 * after checking usernames and address domains, while the other button marks the users deleted.
 * Either way the changed user list is stored through CacheManager, DeleteUsergroup removes the
 * group and the dialog closes with RESULT_DELETE_CONFIRMED. A failed check leaves the dialog open
 * and shows an error message box.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using PellaLor.Common.Web;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.Web.Controls.Administration.Client;
using PellaLor.Common.Resources.Text;
using PellaLor.SMTP.Resources.Text;
using PellaLor.SMTP.Administration.Resources.Text;
using PellaLor.SMTP.UserDirectory;
using PellaLor.SMTP.Data.Schemas;
using PellaLor.Common;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Net.Mail;

namespace PellaLor.SMTP.Administration.Controls.ModalDialog
{
	/// <summary>
	/// ModalDialog for confirming deletion of a usergroup
	/// </summary>
	public sealed class ModalDialogDeleteUsergroup : SecureModalDialog, ISMTPTextSection
	{
		/// <summary>
		/// Default dialog size in pixels, applied in the constructor.
		/// </summary>
		private const int DEFAULT_WIDTH_IN_PIXELS = 600;
		private const int DEFAULT_HEIGHT_IN_PIXELS = 320;

		/// <summary>
		/// Result returned when user confirmed deletion
		/// </summary>
		public const string RESULT_DELETE_CONFIRMED = "DELETE";

		// The name of the section as it appears in the database
		private const string TEXT_SECTION = "SMTPModalDialogDeleteUsergroup";


		// These should match the case in the database

		// Delete usergroup
		private const int	TextIDDeleteUsergroup				= 0;
		/// <summary>
		/// Each ID is an index into TEXT, and that entry is passed to TextResource.GetText as the
		/// default text for the ID.
		/// </summary>
		private const int	TextIDDescription					= 1;
		private const int	TextIDDeleteMailboxes				= 2;
		private const int	TextIDDeleteMailboxesInformation	= 3;
		private const int	TextIDCannotMoveDialogTitle			= 4;
		private const int	TextIDCannotMoveDialogDescription	= 5;


		// Cached text array
		private static readonly string[] TEXT = new string[]
		{
			// 0 - 3 - Delete usergroup
			"Delete usergroup",
			"One or more mailboxes are configured to belong to the usergroup |USERGROUPNAME|.|BR|Please select another usergroup the mailboxes should belong to instead.",
			"Delete mailboxes",
			"Or delete all mailboxes in this usergroup (|BOLD|WARNING: Cannot be undone|/BOLD|)",
			// 4 - 5 - Could not move mailboxes
			"Could not move mailboxes",
			"You can not move the mailboxes from this usergroup to the selected usergroup as it already contains one or more mailboxes with the same usernames"
		};

		/// <summary>
		/// Controls created in BuildPage. Event handlers and OnInitializeDialog use them on later
		/// requests.
		/// </summary>
		private TabCtrl					_tabCtrl;
		private ExImageButton			_btnConfirmDelete;
		private ExImageButton			_btnCancelDelete;
		private ExImageButton			_btnDeleteMailboxes;
		private SortableListBox			_lstUsergroups;
		private Control					_plcDeleteMailboxes;
		private ModalDialogMessageBox	_dlgMessageBox;
		
		/// <summary>
		/// Fetches the text for the dialog's LanguageID with the TEXT entry as default, then
		/// post-processes two IDs with string.Format. Every other ID is returned unchanged.
		/// </summary>
		private string GetText(int textID)
		{
			string text = TextResource.GetText(LanguageID, TEXT_SECTION, textID, TEXT[textID]);
			switch (textID)
			{
				case TextIDDescription:
					// Argument 0 is the HTML-encoded name of the usergroup being deleted, opened
					// in bold italic. Argument 1 closes that markup and adds two line breaks. The
					// name is looked up in the cached usergroup list on every call.
					text = string.Format(text, "<b><i>" + Functions.HtmlEncode(CacheManager.GetUsergroups(true).GetUsergroup(UsergroupID).Name), "</i></b><br/><br/>");
					break;

				case TextIDDeleteMailboxesInformation:
					// Arguments 0 and 1 wrap the warning in red bold markup, and two line breaks
					// follow it so the button starts below.
					text = string.Format(text, "<font color=\"red\"><b>", "</b></font>") + "<br/><br/>";
					break;
			}
			return text;
		}

		#region Constructor
		public ModalDialogDeleteUsergroup()
		{
			Width = Unit.Pixel(DEFAULT_WIDTH_IN_PIXELS);
			Height = Unit.Pixel(DEFAULT_HEIGHT_IN_PIXELS);
		}

		#endregion

		/// <summary>
		/// Creates child controls used in the control.
		/// </summary>
		protected override void CreateChildControls()
		{
			// Title is set before the base call because BuildPage copies Title into the header
			// row's literal markup.
			Title = GetText(TextIDDeleteUsergroup);
			base.CreateChildControls();
		}

		/// <summary>
		/// Builds the page to be rendered in the control.
		/// </summary>
		protected override void BuildPage()
		{
			_tabCtrl						= new TabCtrl();
			_tabCtrl.ID						= "_tabCtrl";
			_tabCtrl.AddTab(CommonPhrases.GetText(LanguageID, 2));

			_btnDeleteMailboxes				= new ExImageButton();
			_btnDeleteMailboxes.ID			= "_btnDeleteMailboxes";
			_btnDeleteMailboxes.Text		= GetText(TextIDDeleteMailboxes);
			_btnDeleteMailboxes.Click		+=new EventHandler(_btnDeleteMailboxes_Click);

			_btnConfirmDelete				= new ExImageButton();
			_btnConfirmDelete.ID			= "_btnConfirmDelete";
			_btnConfirmDelete.Text			= GetText(TextIDDeleteUsergroup);
			_btnConfirmDelete.Click			+=new EventHandler(_btnConfirmDelete_Click);
			
			_btnCancelDelete				= new ExImageButton();
			_btnCancelDelete.ID				= "_btnCancelDelete";
			_btnCancelDelete.Text			= CommonPhrases.GetText(LanguageID, 1);
			_btnCancelDelete.Click			+=new EventHandler(_btnCancelDelete_Click);

			_lstUsergroups					= new SortableListBox();
			_lstUsergroups.ID				= "_lstUsergroups";
			_lstUsergroups.Width			= Unit.Percentage(100);

			_dlgMessageBox					= new ModalDialogMessageBox();
			_dlgMessageBox.ID				= "_dlgMessageBox";
			_dlgMessageBox.ButtonType		= ModalDialogMessageBox.ButtonTypeEnum.YesNo;
			_dlgMessageBox.Height			= Unit.Pixel(150);
			_dlgMessageBox.Width			= Unit.Pixel(400);

			// Create controls
			_plcDeleteMailboxes						= new Control();
			_plcDeleteMailboxes.ID					= "_plcDeleteMailboxes";

			// The warning and its button share one table row inside this plain container.
			// OnInitializeDialog can then show or hide the whole row, markup included, with a
			// single Visible flag.
			_plcDeleteMailboxes.Controls.Add(new LiteralControl("<tr><td>" + GetText(TextIDDeleteMailboxesInformation)));
			_plcDeleteMailboxes.Controls.Add(_btnDeleteMailboxes);
			_plcDeleteMailboxes.Controls.Add(new LiteralControl("</td></tr>"));

			// The error message box is added ahead of the table and starts hidden. ShowMessageBox
			// makes it visible.
			Controls.Add(_dlgMessageBox);
			Controls.Add(new LiteralControl("<table cellpadding=\"0\" cellspacing=\"0\" style=\"width:100%;border-width:0px;\">"));
			Controls.Add(new LiteralControl("<tr><td class=\"WorkSpaceHeaderTxt\" style=\"padding:0px 4px 4px 4px;\">" + Title + "</td></tr><tr><td style=\"padding:0px 4px;\">"));
			Controls.Add(_tabCtrl);
			Controls.Add(new LiteralControl("</td></tr><tr><td height=\"9\" style=\"height:9px;background-image:url('/images/hdot.gif');background-repeat:repeat-x;\"><img height=\"9\" src=\"/images/tdot.gif\" style=\"border-width:0px;\"/></td></tr>"));
			Controls.Add(new LiteralControl("<tr><td>"));
			Controls.Add(new LiteralControl("<table cellpadding=\"4\" cellspacing=\"4\" style=\"border-width:0px;width:100%;\"><tr><td>" + GetText(TextIDDescription) + "<br/></td></tr><tr><td>"));
			Controls.Add(_lstUsergroups);
			Controls.Add(new LiteralControl("</td></tr>"));
			Controls.Add(_plcDeleteMailboxes);
			Controls.Add(new LiteralControl("</table>"));
			Controls.Add(new LiteralControl("</td></tr>"));

			// Confirm and cancel sit in the base dialog's RightBottomCell, outside the table built
			// above.
			RightBottomCell.Controls.Add(_btnConfirmDelete);
			RightBottomCell.Controls.Add(new LiteralControl("&nbsp;"));
			RightBottomCell.Controls.Add(_btnCancelDelete);

			Controls.Add(new LiteralControl("</table>"));
		}

		/// <summary>
		/// This path is only reachable when the row is visible, which means a local user directory.
		/// It keeps the users but sets each to Deleted, stores the list, then removes the group.
		/// </summary>
		private void _btnDeleteMailboxes_Click(object sender, EventArgs e)
		{
			// Set all users in the usergroup to deleted
			PluginUserList users		= CacheManager.GetUserList(true).GetUsergroupUsers(UsergroupID);
			foreach (ISMTPUser user in users)
			{
				user.UserType			= UserTypeEnum.Deleted;
			}
			CacheManager.SetUserList(users, true);

			DeleteUsergroup(UsergroupID);
			Close(RESULT_DELETE_CONFIRMED);
		}

		private void _btnCancelDelete_Click(object sender, EventArgs e)
		{
			Close();
		}

		private void _btnConfirmDelete_Click(object sender, EventArgs e)
		{
			// With nothing selected the click does nothing and the dialog stays open.
			if (string.IsNullOrEmpty(_lstUsergroups.SelectedValue))
			{
				return;
			}
			// The value is the Guid string that OnInitializeDialog wrote into the list item.
			Guid newUsergroupID							= new Guid(_lstUsergroups.SelectedValue);
			PluginUserList usersBefore					= CacheManager.GetUserList(true).GetUsergroupUsers(UsergroupID);
			PluginUserList usersCurrent					= CacheManager.GetUserList(true).GetUsergroupUsers(newUsergroupID);
			IUsergroup cachedUsergroup					= CacheManager.GetUsergroups(true).GetUsergroup(newUsergroupID);

			bool fail									= false;
			string message								= string.Empty;

			// Problem if any usernames are the same in both lists
			foreach (ISMTPUser userBefore in usersBefore)
			{
				foreach (ISMTPUser userCurrent in usersCurrent)
				{
					// Usernames are compared ignoring case, so "Ann" in the old group blocks a
					// move into a group that has "ann".
					if (Functions.StringCompareIgnoreCase(userBefore.Username, userCurrent.Username))
					{
						message				= GetText(TextIDCannotMoveDialogDescription);
						fail				= true;
						break;
					}
				}
				if (fail)
				{
					break;
				}

				// The address list, the failure text and singleFail are reset for each user, so a
				// message only ever names one user's addresses.
				List<string> addresses		= new List<string>(8);
				StringBuilder failBuilder	= new StringBuilder(256);
				bool singleFail				= true;

				// Problem if an email address which is the primary or one of the secondary email addresses
				// which are not in accepted domains in the new usergroup
				addresses.Add(userBefore.PrimarySMTPAddress);
				if (userBefore.SecondarySMTPAddresses != null)
				{
					addresses.AddRange(userBefore.SecondarySMTPAddresses);
				}

				foreach (string address in addresses)
				{
					if (! cachedUsergroup.TopDomains.Contains(MailStrategy.SplitEmailAddress(address).Domain))
					{
						if (failBuilder.Length != 0)
						{
							singleFail			= false;
							failBuilder.Append(", ");
						}
						failBuilder.Append(address);
						fail					= true;
					}
				}
				if (fail)
				{
					// Breaking here stops at the first user with a rejected address. The following
					// users are not checked.
					message						= SMTPModalDialogCommonPhrases.GetText(LanguageID, singleFail ? 0 : 1, failBuilder.ToString());
					break;
				}
			}
			
			if (fail)
			{
				ShowMessageBox(message);
			}
			else
			{
				// Move users
				Guid defaultPolicyGUID = CacheManager.GetPolicyList(true).GetDefaultPolicy(newUsergroupID).PolicyGuid;
				// Moved users also get the target group's default policy, read once before the
				// loop.
				foreach (ISMTPUser user in usersBefore)
				{
					user.UsergroupID		= newUsergroupID;
					user.PolicyGUID			= defaultPolicyGUID;
				}
				// The users are stored in their new group before DeleteUsergroup runs, and that
				// call then clears the user cache.
				CacheManager.SetUserList(usersBefore, true);

				DeleteUsergroup(UsergroupID);
				Close(RESULT_DELETE_CONFIRMED);
			}
		}

		/// <summary>
		/// Shows the prepared text as an error box titled with the could-not-move text. Both
		/// failure kinds share this title.
		/// </summary>
		private void ShowMessageBox(string message)
		{
			_dlgMessageBox.LanguageID		= LanguageID;
			_dlgMessageBox.MessageBoxType	= ModalDialogMessageBox.MessageBoxTypeEnum.Error;
			_dlgMessageBox.Title			= GetText(TextIDCannotMoveDialogTitle);
			_dlgMessageBox.Message			= message;
			_dlgMessageBox.Visible			= true;
		}

		/// <summary>
		/// Initializes the controls on the dialog.
		/// </summary>
		protected override void OnInitializeDialog()
		{

			// The list offers every usergroup except the one being deleted and the global
			// usergroup. The default usergroup is preselected, so confirming works without picking
			// one.
			foreach (IUsergroup usergroup in CacheManager.GetUsergroups(true))
			{
				if (usergroup.UsergroupID != UsergroupID && usergroup.UsergroupID != PellaLor.Common.Plugin.v1.UserDirectory.PluginUsergroupConstants.GLOBAL_USERGROUPID)
				{
					ListItem item 					= new ListItem(usergroup.Name, Convert.ToString(usergroup.UsergroupID));
					
					// Select the default usergroup
					if (usergroup.UsergroupID == PellaLor.Common.Plugin.v1.UserDirectory.PluginUsergroupConstants.DEFAULT_USERGROUPID)
					{
						item.Selected				= true;
					}

					_lstUsergroups.Items.Add(item);
				}

				_lstUsergroups.Sort();
			}

			// The directory type is read from the first row of the cached installation table.
			UserDirectoryTypeEnum userDirectoryType	= (UserDirectoryTypeEnum)((InstallationDetails)CacheManager.GetInstallationDetails(true)).Installation.Rows[0]["UserDirectoryType"];
			
			// Only allow deleting mailboxes for local user directory
			_plcDeleteMailboxes.Visible				= (userDirectoryType == UserDirectoryTypeEnum.Local);

			// These reset the dialog for a fresh start: first tab selected and the message box
			// hidden until a check fails.
			_tabCtrl.SelectedIndex					= 0;
			_dlgMessageBox.Visible					= false;
			_dlgMessageBox.InitializeDialog			= true;
		}
		
		/// <summary>
		/// Deletes the specified usergroup and clears all dependent cache lists
		/// </summary>
		/// <param name="usergroupID">The usergroup ID</param>
		internal static void DeleteUsergroup(Guid usergroupID)
		{
			// The group is deleted through the administration factory first. The six cache lists
			// are then cleared so later reads load them again without the group. Both click
			// handlers call this after storing their user changes.
			SMTPAdministrationFactory.Current.DeleteUsergroup(usergroupID);
			CacheManager.ClearUserList();
			CacheManager.ClearDomainList();
			CacheManager.ClearUsergroups();
			CacheManager.ClearPolicyList();
			CacheManager.ClearRoutingList();
			CacheManager.ClearNotificationList();
		}
	}
}
