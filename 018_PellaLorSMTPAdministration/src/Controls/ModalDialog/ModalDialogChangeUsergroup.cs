/*
 * Shows a modal dialog for moving one user, identified by UniqueUserID, into another usergroup.
 * OnInitializeDialog fills a sorted list with every usergroup except the global one and preselects
 * the dialog's current UsergroupID. On save, the chosen group is checked against cached data in
 * two ways: no user already in it may share the username, and each e-mail address of the user must
 * belong to one of the group's top domains. If a check fails, an error message box is shown and
 * the dialog stays open. Otherwise the dialog closes with the chosen usergroup ID as its result.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace PellaLor.SMTP.Administration.Controls.ModalDialog
{
	public sealed class ModalDialogChangeUsergroup: PellaLor.Common.Web.Controls.ModalDialog, PellaLor.SMTP.Resources.Text.ISMTPTextSection
	{
		private const int DEFAULT_WIDTH_IN_PIXELS = 500;
		private const int DEFAULT_HEIGHT_IN_PIXELS = 400;

		/// <summary>
		/// Built-in fallback phrases, indexed by the TextID constants below, so the order of the
		/// entries must match those constants.
		/// </summary>
		private static readonly string[] TEXT = new string[]
		{
			"Change usergroup",
			"New usergroup",
			"|SOLUTION NAME| uses a concept named |ITALIC|Usergroups|/ITALIC| to separate different groups of users from each other.|BR|A " +
				"|ITALIC|Usergroup|/ITALIC| is a individual collection of users, policies, statistics and other types of settings - and can be used to" +
				" split |SOLUTION NAME| up into separate sub-solutions totally separate from each other.|BR||SOLUTION NAME| handles all the" +
				" security automatically, thus a member of one |ITALIC|Usergroup|/ITALIC| will be unable to access data from another |ITALIC|Usergroup|/ITALIC|.|BR|" +
				"This concept can for example be used by organisations to separate different organisational units or by Internet Service Providers" +
				" (ISP) in a hosted environment.",
			"You can not move this user to the selected usergroup as it already contains a user with the same username",
			"Could not move user",
		};

		/// <summary>
		/// Section name under which the localized versions of these phrases are looked up.
		/// </summary>
		private const string TEXT_SECTION = "SMTPModalDialogChangeUsergroup";

		#region Text IDs

		private const int TextIDChangeUsergroup = 0;
		private const int TextIDNewUsergroup = 1;
		private const int TextIDDescription = 2;
		private const int TextIDCannotMoveDialogDescription = 3;
		private const int TextIDCannotMoveDialogTitle = 4;

		#endregion

		private PellaLor.Common.Web.Controls.TabCtrl _tabCtrl;
		private PellaLor.Common.Web.Controls.ExImageButton _btnSaveChanges;
		private PellaLor.Common.Web.Controls.ExImageButton _btnCancel;
		private PellaLor.Common.Web.Controls.SortableListBox _lstUsergroups;
		private PellaLor.Common.Web.Controls.ModalDialogMessageBox _dlgMessageBox;

		/// <summary>
		/// Gets phrases used by the dialog
		/// </summary>
		/// <param name="textID">Id of the phrase</param>
		private string GetText(int textID)
		{
			// Looks up the localized phrase for the current language and falls back to the TEXT
			// entry at the same index. An index outside TEXT throws before any lookup happens,
			// because the fallback is read first.
			string result = PellaLor.Common.Resources.Text.TextResource.GetText(this.LanguageID, TEXT_SECTION, textID, TEXT[textID]);

			// Apply sectionwide product naming to the description text
			if (textID == TextIDDescription)
			{
				// The fourteen arguments fill the {n} placeholders of the returned phrase in
				// order, using the product name and HTML italic and paragraph-break tags. Text
				// without placeholders passes through unchanged, while a placeholder index above
				// 13 makes string.Format throw.
				result = string.Format(result,
					"PellaLor Mail Gateway", "<i>", "</i>", "<br/><br/>",
					"<i>", "</i>",
					"PellaLor Mail Gateway", "<br/><br/>",
					"PellaLor Mail Gateway", "<i>", "</i>", "<i>", "</i>", "<br/><br/>");
			}

			return result;
		}

		public ModalDialogChangeUsergroup(): base()
		{
			this.Width = Unit.Pixel(DEFAULT_WIDTH_IN_PIXELS);
			this.Height = Unit.Pixel(DEFAULT_HEIGHT_IN_PIXELS);
		}

		/// <summary>
		/// Kept in ViewState as the Guid's 16-byte array so it survives postbacks; reads as
		/// Guid.Empty until a value has been set.
		/// </summary>
		public System.Guid UniqueUserID
		{
			get
			{
				System.Guid result = System.Guid.Empty;

				byte[] resultArray = this.ViewState["ChangeUsergroupUniqueUserID"] as byte[];

				if (resultArray != null)
				{
					result = new System.Guid(resultArray);
				}

				return result;
			}
			set
			{
				this.ViewState["ChangeUsergroupUniqueUserID"] = value.ToByteArray();
			}
		}

		protected override void CreateChildControls()
		{
			// Title is set before the base call because BuildPage writes base.Title into the
			// header row.
			this.Title = GetText(TextIDChangeUsergroup);

			base.CreateChildControls ();
		}

		protected override void BuildPage()
		{
			this._tabCtrl = new PellaLor.Common.Web.Controls.TabCtrl();
			this._tabCtrl.ID = "_tabCtrl";
			this._tabCtrl.AddTab(PellaLor.Common.Resources.Text.CommonPhrases.GetText(this.LanguageID, (int) PellaLor.Common.Resources.Text.CommonTextEnum.InformationGlobalAdministration));

			this._btnSaveChanges = new PellaLor.Common.Web.Controls.ExImageButton();
			this._btnSaveChanges.ID = "_btnSaveChanges";
			this._btnSaveChanges.Text = PellaLor.Common.Resources.Text.CommonPhrases.GetText(this.LanguageID, (int) PellaLor.Common.Resources.Text.CommonTextEnum.ButtonSaveChangesText);
			this._btnSaveChanges.Click += new EventHandler(this._btnSaveChanges_Click);

			this._dlgMessageBox = new PellaLor.Common.Web.Controls.ModalDialogMessageBox();
			this._dlgMessageBox.ID = "_dlgMessageBox";
			this._dlgMessageBox.ButtonType = PellaLor.Common.Web.Controls.ModalDialogMessageBox.ButtonTypeEnum.OkayButton;
			this._dlgMessageBox.Height = Unit.Pixel(150);
			this._dlgMessageBox.Width = Unit.Pixel(DEFAULT_WIDTH_IN_PIXELS);

			this._btnCancel = new PellaLor.Common.Web.Controls.ExImageButton();
			this._btnCancel.ID = "_btnCancel";
			this._btnCancel.Text = PellaLor.Common.Resources.Text.CommonPhrases.GetText(this.LanguageID, (int) PellaLor.Common.Resources.Text.CommonTextEnum.ButtonCancelCaption);
			this._btnCancel.Click += new EventHandler(this._btnCancel_Click);

			this._lstUsergroups = new PellaLor.Common.Web.Controls.SortableListBox();
			this._lstUsergroups.ID = "_lstUsergroups";
			this._lstUsergroups.Style["width"] = "100%";

			this.Controls.Add(this._dlgMessageBox);
			this.Controls.Add(new LiteralControl("<table cellpadding=\"0\" cellspacing=\"0\" style=\"width:100%;border-width:0px;\">"));

			this.Controls.Add(new LiteralControl("<tr><td class=\"WorkSpaceHeaderTxt\" style=\"padding:4px;\">" + base.Title + "</td></tr><tr><td style=\"padding:0px 4px;\">"));
			this.Controls.Add(this._tabCtrl);
			this.Controls.Add(new LiteralControl("</td></tr><tr><td height=\"9\" style=\"height:9px;background-image:url('/images/hdot.gif');background-repeat:repeat-x;\"><img height=\"9\" src=\"/images/tdot.gif\" style=\"border-width:0px;\"/></td></tr>"));
			this.Controls.Add(new LiteralControl("<tr><td>"));

			this.Controls.Add(new LiteralControl("<table cellpadding=\"4\" cellspacing=\"4\" style=\"border-width:0px;width:100%;\"><tr><td colspan=\"2\">" + GetText(TextIDDescription) + "<br/><br/></td></tr><tr><td style=\"white-space:nowrap;vertical-align:top;\">" + GetText(TextIDNewUsergroup) + ":</td><td style=\"width:100%;\">"));
			this.Controls.Add(this._lstUsergroups);
			this.Controls.Add(new LiteralControl("</td></tr></table>"));
			
			this.Controls.Add(new LiteralControl("</td></tr>"));

			// Save and Cancel go into the base dialog's RightBottomCell rather than into the main
			// layout table.
			this.RightBottomCell.Controls.Add(this._btnSaveChanges);
			this.RightBottomCell.Controls.Add(new LiteralControl("&nbsp;"));
			this.RightBottomCell.Controls.Add(this._btnCancel);

			this.Controls.Add(new LiteralControl("</table>"));
		}

		protected override void OnInitializeDialog()
		{
			ListItem item;

			// The global usergroup is skipped, so it can never be chosen as a destination. Item
			// values are the usergroup Guids converted to strings, which _btnSaveChanges_Click
			// parses back.
			foreach(PellaLor.Common.UserDirectory.IUsergroup usergroup in CacheManager.GetUsergroups(true))
			{
				if (usergroup.UsergroupID != PellaLor.Common.Plugin.v1.UserDirectory.PluginUsergroupConstants.GLOBAL_USERGROUPID)
				{
					item = new ListItem(usergroup.Name, Convert.ToString(usergroup.UsergroupID));

					if (usergroup.UsergroupID == this.UsergroupID)
					{
						item.Selected = true;
					}

					this._lstUsergroups.Items.Add(item);
				}
			}

			// Sorting happens once all items are in, and the preselected item keeps its Selected
			// flag.
			this._lstUsergroups.Sort();

			this._tabCtrl.SelectedIndex = 0;
			this._dlgMessageBox.Visible = false;
			this._dlgMessageBox.InitializeDialog = true;
		}

		// event handler starts
		private void _btnCancel_Click(object sender, EventArgs e)
		{
			this.Close();
		}
		// event handler ends

		// event handler starts
		private void _btnSaveChanges_Click(object sender, EventArgs e)
		{
			// When nothing is selected, the handler returns without a message and the dialog stays
			// open.
			ListItem selectedItem = this._lstUsergroups.SelectedItem;

			if (selectedItem != null)
			{
				System.Guid usergroupID = System.Guid.Empty;

				// Item values come from Convert.ToString of a Guid in OnInitializeDialog, so they
				// parse back to the same Guid.
				usergroupID = new System.Guid(selectedItem.Value);

				if (usergroupID != Guid.Empty)
				{
					PellaLor.Common.Plugin.v1.UserDirectory.IPluginUser user = CacheManager.GetUserList(true).GetUser(this.UniqueUserID);
					PellaLor.Common.Plugin.v1.UserDirectory.PluginUserList usergroupUsers = CacheManager.GetUserList(true).GetUsergroupUsers(usergroupID);
					PellaLor.Common.UserDirectory.IUsergroup usergroup = CacheManager.GetUsergroups(true).GetUsergroup(usergroupID);

					bool error = false;
					bool onlySecons = true;

					// If either the user or the destination's user list is missing, the handler
					// returns without closing the dialog or showing a message.
					if(user != null && usergroupUsers != null)
					{
						// Checking if a user with the provided username already exists in the destination usergroup
						foreach (PellaLor.Common.Plugin.v1.UserDirectory.IPluginUser user1 in usergroupUsers)
						{
							// Usernames are compared without regard to case, so for example
							// "Admin" and "ADMIN" count as the same user and block the move.
							if (PellaLor.Common.Functions.StringCompareIgnoreCase(user.Username, user1.Username))
							{
								error = true;
								break;
							}
						}

						if (error)
						{
							this.ShowMessageBox(this.GetText(TextIDCannotMoveDialogDescription));
							return;
						}

						// Check whether the E-mail address of the current user is present in the selected usergroup
						{
							// Collects every address, primary and secondary, whose domain is not
							// among the destination usergroup's TopDomains, joined with ", ".
							StringBuilder domainNotExistsAddresses = new StringBuilder(256);
							List<string> emails = new List<string>(8);

							emails.Add(user.PrimarySMTPAddress);

							if(user.SecondarySMTPAddresses != null && user.SecondarySMTPAddresses.Length != 0)
							{
								emails.AddRange(user.SecondarySMTPAddresses);
							}

							foreach(string email in emails)
							{
								string domain = PellaLor.Common.Net.Mail.MailStrategy.SplitEmailAddress(email).Domain;
										
								if (!usergroup.TopDomains.Contains(domain))
								{
									if (domainNotExistsAddresses.Length != 0)
									{
										domainNotExistsAddresses.Append(", ");
										onlySecons = false;
									}
									domainNotExistsAddresses.Append(email);
								}
							}

							if(domainNotExistsAddresses.Length != 0)
							{
								this.ShowMessageBox(PellaLor.SMTP.Administration.Resources.Text.SMTPModalDialogCommonPhrases.GetText(this.LanguageID, onlySecons ? PellaLor.SMTP.Administration.Resources.Text.SMTPModalDialogCommonPhrasesGroups.ModalDialogChangeUsergroup_Domain_Not_Present : PellaLor.SMTP.Administration.Resources.Text.SMTPModalDialogCommonPhrasesGroups.ModalDialogChangeUsergroup_Domain_Not_Present_Plural, domainNotExistsAddresses.ToString()));
								return;
							}

							// Both checks passed, so the selected usergroup ID string becomes the
							// dialog result for the opener to act on.
							this.Close(selectedItem.Value);
						}
					}
				}
			}
		}
		// event handler ends

		private void ShowMessageBox(string message)
		{
			// Every message shown through here is an error with the same could-not-move title;
			// only the body text differs.
			this._dlgMessageBox.LanguageID = this.LanguageID;
			this._dlgMessageBox.MessageBoxType = PellaLor.Common.Web.Controls.ModalDialogMessageBox.MessageBoxTypeEnum.Error;
			this._dlgMessageBox.Title = this.GetText(TextIDCannotMoveDialogTitle);
			this._dlgMessageBox.Message  = message;
			this._dlgMessageBox.Visible = true;
		}
	}
}
