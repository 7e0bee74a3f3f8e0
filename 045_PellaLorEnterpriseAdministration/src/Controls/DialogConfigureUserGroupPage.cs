/*
 * A dialog page for creating or editing a user group, labelled "solution" in its texts: it holds a
 * name, a list of domains and a paged grid of the group's users. InitializeComponent loads the
 * group row and its users unless a new group is being created, builds both tab panels, and fills
 * the domain list on the first request. The add and remove buttons change only the list box;
 * saving checks the name and domains against the other groups, then closes the dialog with a
 * "CREATE:", "SAVE:" or "DELETE:" result string. A group whose userGroupID is -1 is shown
 * read-only.
 */
using System;
using System.Data;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using PellaLor.Enterprise.Data;
using PellaLor.Enterprise.Tools;
using PellaLor.Enterprise.Web.Controls;
using PellaLor.Enterprise.Administration.Controls.Data;


namespace PellaLor.Enterprise.Administration.Controls
{
	public class DialogConfigureUserGroupPage : DialogSecurePage, INamingContainer
	{
		#region DATA
			/// <summary>
			/// Each index is passed to GetText both as the resource key within TEXT_SECTION and as
			/// the fallback string, so entries must keep their positions.
			/// </summary>
			private static readonly string[] TEXT = {
														"Configure solution : |solutionname|",
														"Configure",
														"Users",
														"Name:",
														"Domains:",
														"Remove selected",
														"New domain",
														"Add",
														"Not a valid domain",
														"Save settings",
														"Close",
														"Delete solution",
														"[New solution]",
														"Please enter a name",
														"Name already exists",
														"Please add 1 or more domains",
														"The domain |domainname| is already added to the solution |solutionname|",
														"Overwrite solution"
													};
			private const string TEXT_SECTION = "SEMDialogConfigureUserGroupPage";


			/// <summary>
			/// Stays null when CreateNewUserGroup is true; _userData then stays null too, and the
			/// users grid is never bound.
			/// </summary>
			private UserGroupList.UserGroupRow _userGroupData = null;
			private UserList.UserRow[] _userData = null;
			
			private TabCtrl _tabCtrl = null;
			private PlaceHolder[] _plcHolder = null;
			private TextBox _txtName = null;
			private ListBox	_lstDomains = null;
			private ExImageButton _btnRemoveDomain = null;
			private TextBox _txtAddDomain = null;
			private ExImageButton _btnAddDomain = null;
			private Label _lblAddDomainErrorMsg = null;
			private Label _lblNameErrorMsg = null;
			private Label _lblDomainErrorMsg = null;
			private ExImageButton _btnSaveConfiguration = null;
			private ExImageButton _btnCloseConfiguration = null;
			private DataGridMailboxes _dgMailboxes = null;
			private ExImageButton _btnDeleteUserGroup = null;
			private ExImageButton _btnOverwriteUserGroup = null;

			/// <summary>
			/// Rows per page in the users grid; paging is switched on only when the grid's own
			/// PageSize differs from this.
			/// </summary>
			private int pageSize = 10;
		#endregion


		#region PROPERTIES
			/// <summary>
			/// Reads ViewState first, then the secure query string, and copies a query-string value
			/// into ViewState so later postbacks keep it; returns "" when neither source has a
			/// value.
			/// </summary>
			public string UserGroupID
			{
				get
				{
					object objectValue;
					objectValue = ViewState["userGroupID"];
					if (objectValue != null)
					{
						return System.Convert.ToString(objectValue);
					}
					objectValue = SecureQueryString["userGroupID"];
					if (objectValue != null)
					{
						UserGroupID = System.Convert.ToString(objectValue);
						return System.Convert.ToString(objectValue);
					}
					return "";
				}
				set 
				{ 
					ViewState["userGroupID"] = value;
				}
			}

			/// <summary>
			/// Resolved the same way as UserGroupID, defaulting to false when neither ViewState nor
			/// the query string has it.
			/// </summary>
			public bool CreateNewUserGroup
			{
				get
				{
					object objectValue;
					objectValue = ViewState["CreateNewUserGroup"];
					if (objectValue != null)
					{
						return System.Convert.ToBoolean(objectValue);
					}
					objectValue = SecureQueryString["CreateNewUserGroup"];
					if (objectValue != null)
					{
						CreateNewUserGroup = System.Convert.ToBoolean(objectValue);
						return System.Convert.ToBoolean(objectValue);
					}
					return false;
				}
				set 
				{ 
					ViewState["CreateNewUserGroup"] = value;
				}
			}
		#endregion


		public DialogConfigureUserGroupPage()
		{
		}


		#region OVERRIDES
			protected override void GetLanguageText()
			{
				base.GetLanguageText(TEXT, TEXT_SECTION);
			}

			/// <summary>
			/// The add and remove buttons follow adminAllowed only when a group is loaded or being
			/// created and it is not the -1 group; in every other case they are disabled.
			/// </summary>
			protected override void SetPageAdministrationState(bool adminAllowed)
			{
				if (_userGroupData != null || CreateNewUserGroup) {
					_btnRemoveDomain.Enabled = _userGroupData != null && _userGroupData.userGroupID == -1 ? false : adminAllowed;
					_btnAddDomain.Enabled = _userGroupData != null && _userGroupData.userGroupID == -1 ? false : adminAllowed;
				}
				else {
					_btnRemoveDomain.Enabled = false;
					_btnAddDomain.Enabled = false;
				}
			}

			protected override void OnInit(EventArgs e)
			{
				InitializeComponent();
				base.OnInit(e);
			}

			/// <summary>
			/// Every placeholder is built hidden, so the panel of the selected tab must be made
			/// visible here on each request.
			/// </summary>
			protected override void OnPreRender(EventArgs e)
			{
				base.OnPreRender (e);
				if (_userGroupData != null || CreateNewUserGroup) {
					_plcHolder[_tabCtrl.SelectedIndex].Visible = true;
				}
				base.SetPageAdministrationState();
			}
		#endregion


		/// <summary>
		/// Runs from OnInit before base.OnInit, so all controls exist and handlers are wired before
		/// view state and postback events are processed. The group row is looked up with a
		/// DataTable filter on UserGroupID. The "Users" tab is added only when editing. The domain
		/// list is filled from the semicolon-separated domains column only on the first request,
		/// because on postbacks the list box keeps the user's edits. For the -1 group the name
		/// appears as encoded text instead of a text box.
		/// </summary>
		protected override void InitializeComponent()
		{
			ShouldPostback = false;
			if (CreateNewUserGroup == false && _userGroupData == null) {
				_userGroupData = DataInterface.GetUserGroups(true).UserGroup.Select("userGroupID=" + UserGroupID)[0];
				if (_userGroupData != null && _userData == null) {
					_userData = DataInterface.GetUserList(true).User.Select("userGroupID=" + UserGroupID);
				}
			}
			string groupname = _userGroupData != null ? _userGroupData.name : Enterprise.Web.Text.TextResourceBase.GetText(LanguageID, TEXT_SECTION, 12, TEXT[12]);
			Header = "";
			Title = String.Format(Enterprise.Web.Text.TextResourceBase.GetText(LanguageID, TEXT_SECTION, 0, TEXT[0]), groupname);

			base.InitializeComponent();

			_txtName = new TextBox();
			_txtName.ID = "_txtName";
			_txtName.Enabled = _userGroupData == null || _userGroupData.userGroupID != -1;
			_txtName.Text = _userGroupData == null ? "" : _userGroupData.name;
			_lblNameErrorMsg = new Label();
			_lblNameErrorMsg.ID = "_lblNameErrorMsg";
			_lblNameErrorMsg.Visible = false;

			
			_lstDomains = new ListBox();
			_lstDomains.ID = "_lstDomains";
			_lstDomains.BorderWidth = 1;
			_lstDomains.Height = 200;
			_lstDomains.Width = 200;
			_lstDomains.SelectionMode = ListSelectionMode.Multiple;
			_lstDomains.Enabled = _userGroupData == null || _userGroupData.userGroupID != -1;
			_lblDomainErrorMsg = new Label();
			_lblDomainErrorMsg.ID = "_lblDomainErrorMsg";
			_lblDomainErrorMsg.Visible = false;

			_btnRemoveDomain = new ExImageButton();
			_btnRemoveDomain.ID = "_btnRemoveDomain";
			_btnRemoveDomain.Text = Enterprise.Web.Text.TextResourceBase.GetText(LanguageID, TEXT_SECTION, 5, TEXT[5]);
			_btnRemoveDomain.Click += new System.EventHandler(this._btnRemoveDomain_Click);
			_btnRemoveDomain.ImageAlign = ImageAlign.AbsMiddle;
			_btnRemoveDomain.Enabled = _userGroupData == null || _userGroupData.userGroupID != -1;

			_txtAddDomain = new TextBox();
			_txtAddDomain.ID = "_txtAddDomain";

			_btnAddDomain = new ExImageButton();
			_btnAddDomain.ID = "_btnAddDomain";
			_btnAddDomain.Enabled = _userGroupData == null || _userGroupData.userGroupID != -1;
			_btnAddDomain.Text = Enterprise.Web.Text.TextResourceBase.GetText(LanguageID, TEXT_SECTION, 7, TEXT[7]);
			_btnAddDomain.Click += new System.EventHandler(this._btnAddDomain_Click);
			_btnAddDomain.ImageAlign = ImageAlign.AbsBottom;
			ASPNetHelper.RegisterDefaultButton(_txtAddDomain, _btnAddDomain.ID);
			
			_lblAddDomainErrorMsg = new Label();
			_lblAddDomainErrorMsg.ID = "_lblRegistrationErrorMsg";
			_lblAddDomainErrorMsg.Visible = false;

			_btnSaveConfiguration = new ExImageButton();
			_btnSaveConfiguration.ID = "_btnSaveConfiguration";
			_btnSaveConfiguration.Text = Enterprise.Web.Text.TextResourceBase.GetText(LanguageID, TEXT_SECTION, 9, TEXT[9]);
			_btnSaveConfiguration.Click += new System.EventHandler(this._btnSaveConfiguration_Click);
			_btnSaveConfiguration.Enabled = _userGroupData == null || _userGroupData.userGroupID != -1;

			_btnCloseConfiguration = new ExImageButton();
			_btnCloseConfiguration.ID = "_btnCloseConfiguration";
			_btnCloseConfiguration.Text = Enterprise.Web.Text.TextResourceBase.GetText(LanguageID, TEXT_SECTION, 10, TEXT[10]);
			_btnCloseConfiguration.Click += new System.EventHandler(this._btnCloseConfiguration_Click);

			_btnDeleteUserGroup = new ExImageButton();
			_btnDeleteUserGroup.ID = "_btnDeleteUserGroup";
			_btnDeleteUserGroup.Text = Enterprise.Web.Text.TextResourceBase.GetText(LanguageID, TEXT_SECTION, 11, TEXT[11]);
			_btnDeleteUserGroup.Click += new System.EventHandler(this._btnDeleteUserGroup_Click);
			_btnDeleteUserGroup.Enabled = _userGroupData != null && _userGroupData.userGroupID != -1; 
			_btnDeleteUserGroup.Visible = !CreateNewUserGroup;

			_btnOverwriteUserGroup = new ExImageButton();
			_btnOverwriteUserGroup.ID = "_btnOverwriteUserGroup";
			_btnOverwriteUserGroup.Text = Enterprise.Web.Text.TextResourceBase.GetText(LanguageID, TEXT_SECTION, 17, TEXT[17]);
			_btnOverwriteUserGroup.Visible = false;
			_btnOverwriteUserGroup.Click += new System.EventHandler(this._btnSaveConfiguration_Click);

			_dgMailboxes = new DataGridMailboxes();
			_dgMailboxes.SetColumnState(2, PellaLor.Enterprise.Administration.Controls.Data.DataGrid.ColumnState.DISABLED);
			_dgMailboxes.SetColumnState(3, PellaLor.Enterprise.Administration.Controls.Data.DataGrid.ColumnState.DISABLED);
			_dgMailboxes.SetColumnState(7, PellaLor.Enterprise.Administration.Controls.Data.DataGrid.ColumnState.HIDDEN);
			_dgMailboxes.CreateColumns();
			_dgMailboxes.PageIndexChanged += new System.Web.UI.WebControls.DataGridPageChangedEventHandler(this.dgMailboxes_PageIndexChanged);
				
			if (_dgMailboxes.PageSize != this.pageSize) {
				_dgMailboxes.AllowPaging = true;	
				_dgMailboxes.PagerStyle.PageButtonCount = 10;
				_dgMailboxes.PageSize = this.pageSize;
				_dgMailboxes.CurrentPageIndex = 0;
			}
			DataBindDataGridMailboxes();


			_tabCtrl = new TabCtrl();
			_tabCtrl.ID = "_tabCtrl";
			_tabCtrl.Click += new System.EventHandler(_tabCtrl_Click);
			if (this.Page.IsPostBack == false) {
				_tabCtrl.AddTab(Enterprise.Web.Text.TextResourceBase.GetText(LanguageID, TEXT_SECTION, 1, TEXT[1]));
				if (CreateNewUserGroup == false) {
					_tabCtrl.AddTab(Enterprise.Web.Text.TextResourceBase.GetText(LanguageID, TEXT_SECTION, 2, TEXT[2]));
				}
			}

			// build GUI

			_theForm.Controls.Add(new LiteralControl("<table cellpadding=\"0\" cellspacing=\"0\" border=\"0\" width=\"100%\">"));
			_theForm.Controls.Add(new LiteralControl("<tr><td><br><SPAN class=\"WorkSpaceHeaderTxt\">" + String.Format(Enterprise.Web.Text.TextResourceBase.GetText(LanguageID, TEXT_SECTION, 0, TEXT[0]), HttpUtility.HtmlEncode(groupname)) + "</span></td><tr>"));
			_theForm.Controls.Add(new LiteralControl("<tr><td><br>"));
			_theForm.Controls.Add(_tabCtrl);
			_theForm.Controls.Add(new LiteralControl("</td></tr>"));
			_theForm.Controls.Add(new LiteralControl("<tr><TD background=\"images/hdot.gif\"><IMG height=\"9\" src=\"images/tdot.gif\" border=\"0\"></TD></tr>"));
			_theForm.Controls.Add(new LiteralControl("<tr><td>"));
			_plcHolder = new PlaceHolder[2];
			for (int i=0; i<_plcHolder.Length; i++) {
				_plcHolder[i] = new PlaceHolder();
				_plcHolder[i].ID = "_plcHolder" + i;
				_plcHolder[i].Visible = false;
				_theForm.Controls.Add(_plcHolder[i]);
			}

			//	Solution Settings
			_plcHolder[0].Controls.Add(new LiteralControl("<table cellpadding=\"4\" cellspacing=\"4\" border=\"0\" width=\"100%\">"));
			_plcHolder[0].Controls.Add(new LiteralControl("<tr><td nowrap>"));
			_plcHolder[0].Controls.Add(new LiteralControl(Enterprise.Web.Text.TextResourceBase.GetText(LanguageID, TEXT_SECTION, 3, TEXT[3])));
			_plcHolder[0].Controls.Add(new LiteralControl("</td><td width=\"100%\">"));
			if (_userGroupData != null && _userGroupData.userGroupID == -1) {
				_plcHolder[0].Controls.Add(new LiteralControl(HttpUtility.HtmlEncode(_userGroupData.name)));
			}
			else {
				_plcHolder[0].Controls.Add(_txtName);
				_plcHolder[0].Controls.Add(_lblNameErrorMsg);
			}
			_plcHolder[0].Controls.Add(new LiteralControl("</td></tr>"));
			_plcHolder[0].Controls.Add(new LiteralControl("<tr><td nowrap valign=\"top\">"));
			_plcHolder[0].Controls.Add(new LiteralControl(Enterprise.Web.Text.TextResourceBase.GetText(LanguageID, TEXT_SECTION, 4, TEXT[4])));
			_plcHolder[0].Controls.Add(new LiteralControl("</td><td width=\"100%\" valign=\"middle\">"));
			_plcHolder[0].Controls.Add(_lstDomains);
			_plcHolder[0].Controls.Add(new LiteralControl("&nbsp;&nbsp;"));
			_plcHolder[0].Controls.Add(_btnRemoveDomain);
			_plcHolder[0].Controls.Add(_lblDomainErrorMsg);
			_plcHolder[0].Controls.Add(new LiteralControl("<br/>"));
			_plcHolder[0].Controls.Add(_btnOverwriteUserGroup);
			_plcHolder[0].Controls.Add(new LiteralControl("</td></tr>"));
			_plcHolder[0].Controls.Add(new LiteralControl("<tr><td nowrap>"));
			_plcHolder[0].Controls.Add(new LiteralControl(Enterprise.Web.Text.TextResourceBase.GetText(LanguageID, TEXT_SECTION, 6, TEXT[6])));
			_plcHolder[0].Controls.Add(new LiteralControl("</td><td width=\"100%\">"));
			_plcHolder[0].Controls.Add(_txtAddDomain);
			_plcHolder[0].Controls.Add(new LiteralControl("&nbsp;&nbsp;"));
			_plcHolder[0].Controls.Add(_btnAddDomain);
			_plcHolder[0].Controls.Add(_lblAddDomainErrorMsg);
			_plcHolder[0].Controls.Add(new LiteralControl("</td></tr>"));
			_plcHolder[0].Controls.Add(new LiteralControl("<tr><td colspan=\"2\"><table cellpadding=\"0\" cellspacing=\"0\" border=\"0\" width=\"100%\"><tr><td>"));
			_plcHolder[0].Controls.Add(_btnDeleteUserGroup);
			_plcHolder[0].Controls.Add(new LiteralControl("</td><td align=\"right\">"));
			_plcHolder[0].Controls.Add(_btnSaveConfiguration);
			_plcHolder[0].Controls.Add(new LiteralControl("&nbsp;"));
			_plcHolder[0].Controls.Add(_btnCloseConfiguration);
			_plcHolder[0].Controls.Add(new LiteralControl("</td></tr></table></td></tr>"));
			_plcHolder[0].Controls.Add(new LiteralControl("</table>"));
			//	Mailboxes in solution
			_plcHolder[1].Controls.Add(_dgMailboxes);

			_theForm.Controls.Add(new LiteralControl("</td></tr>"));
			_theForm.Controls.Add(new LiteralControl("</table>"));

			SetPageAdministrationState();

			// fill ListBox with UserGroup
			if (Page.IsPostBack == false && _userGroupData != null) {
				foreach(string domain in _userGroupData.domains.Split(';')) {
					_lstDomains.Items.Add(domain);
				}
			}
		}


		#region EVENT HANDLERS
	
			/// <summary>
			/// Hides both panels, shows the chosen one, and returns the users grid to its first
			/// page.
			/// </summary>
			private void _tabCtrl_Click(object sender, EventArgs e)
			{
				for (int i=0; i<_plcHolder.Length; i++) {
					_plcHolder[i].Visible = false;
				}
				_plcHolder[_tabCtrl.SelectedIndex].Visible = true;
				_dgMailboxes.CurrentPageIndex = 0;
			}


			/// <summary>
			/// Selected items are collected first and removed afterwards, because removing inside
			/// the index loop would shift the later items and skip some of them.
			/// </summary>
			private void _btnRemoveDomain_Click(object sender, EventArgs e)
			{
				ArrayList itemsToRemove = new ArrayList();
				int itemsCount = _lstDomains.Items.Count;
				for (int i=0; i<itemsCount; i++) {
					if (_lstDomains.Items[i].Selected) {
						itemsToRemove.Add(_lstDomains.Items[i]);
					}
				}
				foreach(ListItem item in itemsToRemove) {
					_lstDomains.Items.Remove(item);
				}
			}


			/// <summary>
			/// The trimmed text is added only when DataFunctions.ValidateDomain accepts it; the
			/// list is not checked for an existing entry, so the same domain can be added twice.
			/// </summary>
			private void _btnAddDomain_Click(object sender, EventArgs e)
			{
				_lblNameErrorMsg.Visible = false;
				_lblDomainErrorMsg.Visible = false;
				_lblAddDomainErrorMsg.Visible = false;

				string domain = _txtAddDomain.Text.Trim();
				if (DataFunctions.ValidateDomain(domain) == true) {
					_lstDomains.Items.Add(domain);
					_txtAddDomain.Text = "";
					_lblAddDomainErrorMsg.Visible = false;
				}
				else {						
					_lblAddDomainErrorMsg.Text = string.Format("<br/><font color=\"red\">{0}</font>", Enterprise.Web.Text.TextResourceBase.GetText(LanguageID, TEXT_SECTION, 8, TEXT[8]));
					_lblAddDomainErrorMsg.Visible = true;
				}
			}


			private void DataBindDataGridMailboxes()
			{
				if (_userData != null) {
					_dgMailboxes.DataSource = _userData;
					_dgMailboxes.DataBind();
				}
			}


			/// <summary>
			/// Needed because the grid is bound only in InitializeComponent; the new page index
			/// must be set and the data bound again.
			/// </summary>
			private void dgMailboxes_PageIndexChanged(object source, DataGridPageChangedEventArgs e) 
			{
				_dgMailboxes.CurrentPageIndex = e.NewPageIndex;
				DataBindDataGridMailboxes(); 
			}



			private void _btnCloseConfiguration_Click(object sender, EventArgs e)
			{
				Close(false);
			}


			/// <summary>
			/// Shared by the save and overwrite buttons and told apart by sender. The checks run in
			/// order and stop at the first failure: empty name, a name already used by a group that
			/// is neither deleted nor suspended (excluding this group when editing), an empty
			/// domain list, then domains used by any other non-deleted group. Single quotes are
			/// doubled so the name is a valid DataTable filter literal.
			/// </summary>
			private void _btnSaveConfiguration_Click(object sender, EventArgs e)
			{
				if (sender == _btnSaveConfiguration) {
					bool abort = false;
					_lblNameErrorMsg.Visible = false;
					_lblDomainErrorMsg.Visible = false;
					_lblAddDomainErrorMsg.Visible = false;	

					UserGroupList userGroups = DataInterface.GetUserGroups(true);
					
					//	Check name
					if (_txtName.Text.Trim().Length == 0) {						
						_lblNameErrorMsg.Text = string.Format("<br/><font color=\"red\">{0}</font>", Enterprise.Web.Text.TextResourceBase.GetText(LanguageID, TEXT_SECTION, 13, TEXT[13]));
						_lblNameErrorMsg.Visible = true;
						abort = true;
					}
					if (!abort && ((CreateNewUserGroup == true && userGroups.UserGroup.Select("deleted=0 AND suspended=0 AND name='" + _txtName.Text.Trim().Replace("'", "''") + "'").Length > 0) ||
							(CreateNewUserGroup == false && userGroups.UserGroup.Select("userGroupID<>" + _userGroupData.userGroupID + " AND deleted=0 AND suspended=0 AND name='" + _txtName.Text.Trim().Replace("'", "''") + "'").Length > 0))) {
						_lblNameErrorMsg.Text = string.Format("<br/><font color=\"red\">{0}</font>", Enterprise.Web.Text.TextResourceBase.GetText(LanguageID, TEXT_SECTION, 14, TEXT[14]));
						_lblNameErrorMsg.Visible = true;
						abort = true;
					}

					//	Check domains
					if (!abort && _lstDomains.Items.Count == 0) {
						_lblDomainErrorMsg.Text = string.Format("<br/><font color=\"red\">{0}</font>", Enterprise.Web.Text.TextResourceBase.GetText(LanguageID, TEXT_SECTION, 15, TEXT[15]));
						_lblDomainErrorMsg.Visible = true;
						abort = true;
					}
					// Once the overwrite button is shown, the domain clash check is skipped, so
					// pressing save a second time goes ahead with the save.
					if (!abort && !_btnOverwriteUserGroup.Visible) {
						int errorscount = 0;
						foreach(UserGroupList.UserGroupRow element in (userGroups.UserGroup as UserGroupList.UserGroupDataTable).Rows)
						{
							if ((CreateNewUserGroup == true) ||
								(CreateNewUserGroup == false &&	element.userGroupID != _userGroupData.userGroupID)) {
								if (element.deleted == 0) {
									string[] domains = element.domains.Split(';');
									int itemsCount = _lstDomains.Items.Count;
									// Setting abort ends the scan of this group's domains, but the
									// outer loop goes on to the other groups, so errorscount
									// counts at most one clash per group.
									for (int i = 0; i != itemsCount && !abort; i++ ) {
										foreach(string domain in domains) {
											// Only the list item is lower-cased; stored domains
											// are compared exactly as they are saved.
											if (_lstDomains.Items[i].Text.ToLower() == domain) {
												_lblDomainErrorMsg.Text = "<br/><font color=\"red\">" + string.Format(Enterprise.Web.Text.TextResourceBase.GetText(LanguageID, TEXT_SECTION, 16, TEXT[16]), HttpUtility.HtmlEncode(domain), HttpUtility.HtmlEncode(element.name)) + "</font>";
												_lblDomainErrorMsg.Visible = true;
												if (element.suspended == 1) {
													_btnOverwriteUserGroup.Visible = true;
													_btnOverwriteUserGroup.CommandArgument = System.Convert.ToString(element.userGroupID);
												}
												abort = true;
												errorscount++;
												break;
											}
										}
									}
								}
							}
						}
						// Overwriting is offered only when exactly one group clashes. With clashes
						// in two groups, errorscount is 2 and the button is hidden again, even if
						// one of them is suspended.
						if (abort && errorscount != 1) {
							_btnOverwriteUserGroup.Visible = false;
						}
					}
					if (!abort) {
						ShouldPostback = true;
						// For example, "CREATE:name=…&domains=…" for a new group, or
						// "SAVE:userGroupID=…&name=…&domains=…" for an existing one.
						Close((CreateNewUserGroup ? "CREATE" : "SAVE") + ":" + SerializeUserGroupSettings());
					}
				}
				else if (sender == _btnOverwriteUserGroup) {
					ShouldPostback = true;
					// Saves the current name and domains under the suspended group's ID, which was
					// stored in CommandArgument when that clash was found.
					Close("SAVE:" + SerializeUserGroupSettings(System.Convert.ToInt32(_btnOverwriteUserGroup.CommandArgument)));
				}
			}


			/// <summary>
			/// Closes with "DELETE:" followed by the resolved UserGroupID and no confirmation step.
			/// </summary>
			private void _btnDeleteUserGroup_Click(object sender, EventArgs e)
			{
				if (sender == _btnDeleteUserGroup) {
					ShouldPostback = true;
					Close("DELETE:" + UserGroupID);
				}
			}


			/// <summary>
			/// Loops through all displayed user groupsettings and packs them into a string
			/// </summary>
			private string SerializeUserGroupSettings()
			{
				// int.MinValue marks "no ID", so a new group's result string has no userGroupID
				// field.
				if (CreateNewUserGroup == false && _userGroupData != null)
					return SerializeUserGroupSettings(_userGroupData.userGroupID);
				else
					return SerializeUserGroupSettings(int.MinValue);
			}

			/// <summary>
			/// Each value is turned into ASCII bytes and then into a hex string, so the '&amp;' and
			/// '=' separators cannot appear inside a value. Characters outside ASCII become '?'.
			/// Domains are trimmed and joined with ';', so the items "a.com" and "b.org" give
			/// "a.com;b.org" before encoding.
			/// </summary>
			private string SerializeUserGroupSettings(long userGroupID)
			{
				System.Text.StringBuilder settingsString = new System.Text.StringBuilder();

				if (userGroupID != int.MinValue) {
					settingsString.Append("userGroupID=");
					settingsString.Append(CommonFunc.ConvertBytesToHexString(Encoding.ASCII.GetBytes(System.Convert.ToString(userGroupID))));
					settingsString.Append("&");
				}
				settingsString.Append("name=");
				settingsString.Append(CommonFunc.ConvertBytesToHexString(Encoding.ASCII.GetBytes(_txtName.Text.Trim())));

				settingsString.Append("&domains=");
				System.Text.StringBuilder domains = new System.Text.StringBuilder("");
				int itemsCount = _lstDomains.Items.Count;
				for (int i=0; i<itemsCount; i++) {
					if (i != 0)
						domains.Append(';');
					domains.Append(_lstDomains.Items[i].Text.Trim());
				}
				settingsString.Append(CommonFunc.ConvertBytesToHexString(Encoding.ASCII.GetBytes(domains.ToString())));
				return settingsString.ToString();
			}
		#endregion
	}
}
