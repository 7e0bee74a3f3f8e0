/*
 * Lets an administrator tick users from a usergroup across a paged grid and assign them all to one
 * policy. Ticked users are kept in ViewState as page/GUID pairs, so choices made on other pages
 * survive postbacks. Before a page change and before saving, the current page's ticks are saved
 * into that list. OnPreRender re-binds the grid only when DoDataBind was set during the request,
 * and then restores the ticks for the page being shown. Saving sets the PolicyGUID of every chosen
 * user and writes the user list back through CacheManager.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.Web.Controls.Data;
using PellaLor.SMTP.Resources.Text;
using PellaLor.SMTP.Administration.Controls.Data;
using PellaLor.SMTP.UserDirectory;
using System.Text;
using PellaLor.Common.Datatypes;
using System.Collections.Generic;
using PellaLor.Common.Plugin.v1.UserDirectory;

namespace PellaLor.SMTP.Administration.Controls.ModalDialog
{
	public class ModalDialogChangeMultipleUsersPolicy : SecureModalDialog, ISMTPTextSection, ITextSection
	{
		private const int DEFAULT_WIDTH_IN_PIXELS = 600;
		private const int DEFAULT_HEIGHT_IN_PIXELS = 500;
		private const int DEFAULT_PAGESIZE = 10;

		/// <summary>
		/// Passed to Close when Save finishes, whether or not any user was chosen.
		/// </summary>
		internal const string MODALDIALOG_UPDATE_USER_LIST = "UPDATEUSERLIST";

		#region text resource

		private const string TEXT_SECTION = "SMTPModalDialogModalDialogChangeMultipleUsersPolicy";

		private const int TextIDChangeMultipleUsersPolicy = 0;

		/// <summary>
		/// textID indexes this array, so the only valid ID is 0 (TextIDChangeMultipleUsersPolicy).
		/// </summary>
		private static readonly string[] TEXT = 
			{
				"Import Users to this Policy"
			};

		private string GetText(int textID)
		{
			return TextResource.GetText(
				this.LanguageID, 
				TEXT_SECTION, 
				textID, 
				TEXT[textID]);
		}

		#endregion

		public ModalDialogChangeMultipleUsersPolicy()
		{
			this.Width = Unit.Pixel(DEFAULT_WIDTH_IN_PIXELS);
			this.Height = Unit.Pixel(DEFAULT_HEIGHT_IN_PIXELS);
		}

		#region state

		/// <summary>
		/// Backed by a plain field rather than ViewState, so it starts false on each new instance.
		/// Only OnInitializeDialog and a pager command set it.
		/// </summary>
		private bool DoDataBind
		{
			get
			{
				return _doDataBind;
			}

			set
			{
				_doDataBind = value;
			}
		}

		/// <summary>
		/// Stored in ViewState as the Guid's 16 bytes. Reads return Guid.Empty if nothing has been
		/// stored yet.
		/// </summary>
		public Guid PolicyGUID
		{
			get
			{
				byte[] guid = ViewState["PolicyGUID"] as byte[];
				if (guid == null)
				{
					return Guid.Empty;
				}
				return new Guid(guid);
			}

			set
			{
				ViewState["PolicyGUID"] = value.ToByteArray();
			}
		}		

		/// <summary>
		/// Serialized as "page:guid" entries joined by ';'. For example, (0, A) and (2, B) become
		/// "0:A;2:B". The separators are safe because Guid.ToString() writes hex digits and hyphens
		/// only. Each read builds a new list, so changes only persist when the list is assigned
		/// back.
		/// </summary>
		private List<IPair<int, Guid>> ChooseUserList
		{
			get
			{
				List<IPair<int, Guid>> chooseUserList;
				string entriesOfUser;
				string[] entriesOfSite;
				int i;

				chooseUserList = new List<IPair<int, Guid>>();
				string chooseUserListString = ViewState["ChooseUserList"] as string;
				if (chooseUserListString != null)
				{
					entriesOfSite = chooseUserListString.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
					for (i = 0; i < entriesOfSite.Length; i++)
					{
						entriesOfUser = entriesOfSite[i];
						string[] parts = entriesOfUser.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
						// Entries that do not split into exactly two parts are skipped.
						if (parts.Length == 2)
						{
							chooseUserList.Add(new Pair<int, Guid>(Convert.ToInt32(parts[0]), new Guid(parts[1])));
						}
					}
				}
				return chooseUserList;
			}

			set
			{
				StringBuilder chooseUserList;

				chooseUserList = new StringBuilder(1024);
				foreach (IPair<int, Guid> entry in value)
				{
					if (chooseUserList.Length != 0)
					{
						chooseUserList.Append(';');
					}
					chooseUserList.Append(Convert.ToString(entry.First));
					chooseUserList.Append(':');
					chooseUserList.Append(entry.Second.ToString());
				}
				ViewState["ChooseUserList"] = chooseUserList.ToString();
			}
		}

		#endregion

		#region overrides

		protected override void CreateChildControls()
		{
			// BuildPage writes Title into the caption markup, so Title must be set before
			// BuildPage runs.
			Title = GetText(TextIDChangeMultipleUsersPolicy);
			base.CreateChildControls();
			ChildControlsCreated = true;
		}

		protected override void BuildPage()
		{
			_errorMessage = new LiteralControl(String.Empty);

			_dgMultipleMailBoxes = new DataGridChangeMultipleUsersPolicy();
			_dgMultipleMailBoxes.ID = "_dgMultipleMailBoxes";
			// The grid gets the PolicyGUID value held at the moment BuildPage runs.
			_dgMultipleMailBoxes.PolicyGUID = this.PolicyGUID;

			_pagerMailboxes = new DataPager();
			_pagerMailboxes.ID = "_pagerMailboxes";
			_pagerMailboxes.PageInfoText = CommonPhrases.GetText(
				this.LanguageID,
				59);
			_pagerMailboxes.Command += new CommandEventHandler(this.PagerMailboxes_PageChanged);

			_btnSave = new ExImageButton();
			_btnSave.ID = "_btnSave";
			_btnSave.Text = CommonPhrases.GetText(
				this.LanguageID,
				0);
			_btnSave.Click += new EventHandler(this._btnSave_Click);

			_btnCancel = new ExImageButton();
			_btnCancel.ID = "_btnCancel";
			_btnCancel.Text = CommonPhrases.GetText(
				this.LanguageID,
				1);
			_btnCancel.Click += new EventHandler(this._btnCancel_Click);

			// Panel table
			this.Controls.Add(new LiteralControl(
					"<table cellpadding=\"0\" cellspacing=\"0\" style=\"border-width:0px;width:100%;\">"));
			// Panel caption ----------------------------------------------------------------------------------------
			this.Controls.Add(new LiteralControl(
					"<tr><td class=\"WorkSpaceHeaderTxt\" style=\"padding:0px 4px;\">" + Title + "</td></tr>"));
			// Dots line
			this.Controls.Add(new LiteralControl(
					"<tr><td height=\"9\" style=\"height:9px;background-image:url('/images/hdot.gif');background-repeat:repeat-x;\">" +
						"<img height=\"9\" src=\"/images/tdot.gif\" style=\"border-width:0px;\"/></td></tr>"));
			// Panel content
			this.Controls.Add(new LiteralControl(
					"<tr><td><table cellpadding=\"4\" cellspacing=\"4\" style=\"border-width:0px;width:100%;\">"));
			// The literal fragments open and close table rows in pairs. Adding or removing a
			// control means keeping the tags around it balanced.
			this.Controls.Add(new LiteralControl("<tr><td>"));
			this.Controls.Add(_errorMessage);
			this.Controls.Add(new LiteralControl("</td></tr><tr><td>"));
			this.Controls.Add(_dgMultipleMailBoxes);
			this.Controls.Add(new LiteralControl("</td></tr><tr><td nowrap>"));
			this.Controls.Add(_pagerMailboxes);
			this.Controls.Add(new LiteralControl("</td></tr></table></td></tr>"));
			// Panel buttons
			this.RightBottomCell.Controls.Add(_btnSave);
			this.RightBottomCell.Controls.Add(new LiteralControl("&nbsp;"));
			this.RightBottomCell.Controls.Add(_btnCancel);
			// This closes the outer table opened above. The buttons are added to RightBottomCell
			// instead of this table.
			this.Controls.Add(new LiteralControl("</table>"));
		}

		private void _btnCancel_Click(object sender, EventArgs e)
		{
			Close();
		}

		private void _btnSave_Click(object sender, EventArgs e)
		{
			// The ticks on the visible page exist only in the grid until this merge, so they would
			// be lost without it.
			UpdateChooseUserCheckboxList();
			List<Guid> uniqueIDList = this.CreateUniqueIDList();
			if (uniqueIDList.Count != 0)
			{
				// Users are looked up by unique ID, updated in place, and then the whole list is
				// written back to the cache.
				PluginUserList userList = new PluginUserList(CacheManager.GetUserList(true).GetUniqueIDUsers(uniqueIDList));
				foreach (ISMTPUser user in userList)
				{
					user.PolicyGUID = this.PolicyGUID;
				}
				CacheManager.SetUserList(userList, true);
			}
			Close(MODALDIALOG_UPDATE_USER_LIST);
		}
		
		private List<Guid> CreateUniqueIDList()
		{
			List<Guid> uniqueIDList = new List<Guid>();
			List<IPair<int, Guid>> chooseUserPairs = ChooseUserList;
			foreach (IPair<int, Guid> chooseUserPair in chooseUserPairs)
			{
				uniqueIDList.Add(chooseUserPair.Second);
			}
			return uniqueIDList;
		}

		protected override void SetPageAdministrationState(bool adminAllowed)
		{
			base.SetPageAdministrationState(adminAllowed);
			// This depends on BuildPage having created _btnSave.
			_btnSave.Enabled = adminAllowed;
		}

		/// <summary>
		/// Replaces the stored entries for the visible page with the grid's current ticks. Entries
		/// for other pages stay untouched. For example, with stored {(0,A),(1,B)} on page 1 with C
		/// ticked, the result is {(0,A),(1,C)}.
		/// </summary>
		private void UpdateChooseUserCheckboxList()
		{
			int currentPageIndex = _dgMultipleMailBoxes.CurrentPageIndex;
			
			List<IPair<int, Guid>> chooseUserPairs = ChooseUserList;
			foreach (IPair<int, Guid> chooseUserCheckBoxValue in new IterationIsolate<IPair<int, Guid>>(chooseUserPairs))
			{
				if (chooseUserCheckBoxValue.First == currentPageIndex)
				{
					chooseUserPairs.Remove(chooseUserCheckBoxValue);
				}
			}			
			foreach (string chooseUser in _dgMultipleMailBoxes.ChooseUserEnabled)
			{
				chooseUserPairs.Add(new Pair<int, Guid>(currentPageIndex, new Guid(chooseUser)));
			}
			// The assignment is required because the getter returned a fresh list.
			ChooseUserList = chooseUserPairs;
		}

		private void PagerMailboxes_PageChanged(object sender, CommandEventArgs e)
		{
			// The ticks must be saved before CurrentPageIndex changes; otherwise they would be
			// stored under the new page.
			UpdateChooseUserCheckboxList();
			int pageIndex;
			// The pager's argument is 1-based and the grid's index is 0-based. Argument "3" gives
			// grid page 2, and the pager shows 3.
			pageIndex = Convert.ToInt32(e.CommandArgument) - 1;
			_dgMultipleMailBoxes.CurrentPageIndex = pageIndex;
			_pagerMailboxes.CurrentIndex = pageIndex + 1;
			DoDataBind = true;
		}

		protected override void OnInitializeDialog()
		{
			DoDataBind = true;
		}

		private void BindData()
		{
			// Paging is set up only while the page size differs from 10, which in practice is the
			// first bind. CurrentPageIndex is also reset to 0 then.
			if (_dgMultipleMailBoxes.PageSize != DEFAULT_PAGESIZE)
			{
				_dgMultipleMailBoxes.AllowPaging = true;
				_dgMultipleMailBoxes.PagerStyle.PageButtonCount = DEFAULT_PAGESIZE;
				_dgMultipleMailBoxes.PageSize = DEFAULT_PAGESIZE;
				_dgMultipleMailBoxes.CurrentPageIndex = 0;
			}

			// Rebinding on every pass loads the usergroup's users from the cache before the page
			// count is copied to the pager.
			_dgMultipleMailBoxes.DataSource = CacheManager.GetUserList(true).GetUsergroupUsers(this.UsergroupID);
			_dgMultipleMailBoxes.DataBind();
			_pagerMailboxes.PageCount = _dgMultipleMailBoxes.PageCount;

			List<string> chooseUserCheckBoxValueList = new List<string>();
			foreach (IPair<int, Guid> chooseUserCheckBoxValue in ChooseUserList)
			{
				// Only ticks recorded for the page now displayed are handed back to the grid.
				if (chooseUserCheckBoxValue.First == _dgMultipleMailBoxes.CurrentPageIndex)
				{
					chooseUserCheckBoxValueList.Add(chooseUserCheckBoxValue.Second.ToString());
				}
			}
			// If the page has no stored ticks, ChooseUserEnabled is left as the grid already had
			// it.
			if (chooseUserCheckBoxValueList.Count != 0)
			{
				_dgMultipleMailBoxes.ChooseUserEnabled = chooseUserCheckBoxValueList;
			}
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			// Binding happens here, after the postback handlers have run, so a page change is
			// already reflected.
			if (DoDataBind)
			{
				BindData();
			}
		}

		#endregion

		#region controls

		private bool _doDataBind = false;

		private DataPager _pagerMailboxes;

		private LiteralControl _errorMessage;

		private DataGridChangeMultipleUsersPolicy _dgMultipleMailBoxes;

		private ExImageButton _btnSave;
		private ExImageButton _btnCancel;

		#endregion
	}
}
