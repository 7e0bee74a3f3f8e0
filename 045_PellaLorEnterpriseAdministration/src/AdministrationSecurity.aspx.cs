/*
 * Runs the Security tab of the administration pages. On the first request it fills two list boxes
 * with Active Directory groups, split by whether each group has administration access, and fills
 * the account credential form. It keeps the group table, the set of locked groups and a public key
 * in ViewState; on postbacks they are restored from there. The click handlers rely on SFPage_Load
 * having restored them first: they move groups between the lists and write the result back. Groups
 * flagged AllwaysAllow are locked and cannot be moved out of the allowed list. Whether controls
 * are enabled depends on GetSecurityCheckStatus and the flag given to SetPageAdministrationState.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Collections;
using System.Text;
using PellaLor.Enterprise.Administration.Controls;
using PellaLor.Enterprise.Data;
using PellaLor.Enterprise.Tools;
using PellaLor.Enterprise.Web.Controls;
using PellaLor.Enterprise.Web.Text;

namespace PellaLor.Enterprise.Administration
{
	public class AdministrationSecurity : BasePage
	{
		/// <summary>
		/// Page access category that CheckPageAccessList assigns before the base class check runs.
		/// </summary>
		private const DataInterface.PageAccessList PAGEACCESSLIST = DataInterface.PageAccessList.Security;
		private const string TEXT_SECTION = "AdministrationSecurity";
		/// <summary>
		/// Default texts, indexed by the resource id passed to the GetText calls. Slot 0 is null,
		/// so ids 1 to 19 map straight to array indexes.
		/// </summary>
		private readonly string[] TEXT = new string[]{null,
														 "* For security reasons this field is intentionally left blank",
														 "The automatic update process requires that the credentials of the PellaLor user account created / set in the initial installation process be entered. For maximum security, strong encryption is used throughout the solution. The credentials are encrypted client-side and stored encrypted in an internally.",
														 "Password:",
														 "Username:",
														 "PellaLor user account",
														 "Edit configuration security settings",
														 "Administration - Security",
														 "Active Directory user groups:",
														 "Groups allowed to change settings:",
														 "Save settings",
														 "Save credentials",
														 "Domain:",
														 "Changing these settings might initiate an automatic restart of the PellaLor service",
														 "The group \"|groupname|\" has been locked for removal, and can't be moved<br/>",
														 "Advanced",
														 "Security",
														 "Data storage",
														 "Statistics",
														 "Default language"};
        #region Controls
		protected Label _lblStaticPellaLorUserAccountPasswordInfo;
		protected Label _lblStaticPellaLorUserAccountDomain;
		protected Label _lblStaticPellaLorUserAccountInfo;
		protected Label _lblStaticPellaLorUserAccountSubject;
		protected Label _lblStaticEditConfigurationSubject;
		protected Label _lblStaticWorkSpaceHeader;
		protected Label _lblStaticUserGroups;
		protected Label _lblStaticGroupsAllowed;
		protected SortableListBox _lstGroupListAll;
		protected SortableListBox _lstGroupListChosen;
		protected ExImageButton _btnMoveAdd;
		protected ExImageButton _btnMoveRemove;
		protected ExImageButton _btnSaveChanges;
		protected ExImageButton _btnPellaLorUserAccountSave;
		protected Label _lblErrorMsg;
		protected Content MasterContent;
		protected ContentContainer SFContainer;
		protected TextBox _txtPellaLorUserAccountPassword;
		protected Label _lblStaticPellaLorUserAccountUsername;
		protected Label _lblStaticPellaLorUserAccountPassword;
		protected TextBox _txtPellaLorUserAccountUsername;
		protected DropDownList _ddlPellaLorUserAccountDomain;
		protected Label _lblStaticPellaLorUserAccountInformation;
        protected TabCtrl _tabCtrl;
        #endregion

		/// <summary>
		/// Group table read from DataInterface on first load and restored from ViewState on
		/// postback. btnSaveChanges_Click edits its rows in place and writes it back.
		/// </summary>
		protected ADGroupList _groups = new ADGroupList();
		/// <summary>
		/// Keys are the UIDs of groups flagged AllwaysAllow. Only ContainsKey is ever checked, so
		/// the stored value does not matter.
		/// </summary>
		protected Hashtable _lockedGroups = new Hashtable();
		/// <summary>
		/// Key pair parts passed to the client script EncryptAndSendCredentials. Elements 0 and 1
		/// must both exist when the OnClick string is built.
		/// </summary>
		protected string[] _publicKey = null;

		protected override void SFPage_Load(object sender, EventArgs e)
		{
			_helpID = 19;
			try
			{
				if (!Page.IsPostBack)
				{
                    // Five tabs are built. Only the third, Security, has no target URL because it
                    // is this page. The zero-based SelectedIndex of 2 highlights it.
                    _tabCtrl.AddTab(TextResourceBase.GetText(LanguageID, TEXT_SECTION, 15, TEXT[15]), "AdministrationAdvanced.aspx");
                    _tabCtrl.AddTab(TextResourceBase.GetText(LanguageID, TEXT_SECTION, 19, TEXT[19]), "AdministrationAdvanced.aspx?tab=1");
                    _tabCtrl.AddTab(TextResourceBase.GetText(LanguageID, TEXT_SECTION, 16, TEXT[16]));
                    _tabCtrl.AddTab(TextResourceBase.GetText(LanguageID, TEXT_SECTION, 17, TEXT[17]), "AdministrationStorage.aspx");
                    _tabCtrl.AddTab(TextResourceBase.GetText(LanguageID, TEXT_SECTION, 18, TEXT[18]), "AdministrationAdvanced.aspx?tab=4");
                    _tabCtrl.SelectedIndex = 2;

					TextResource.GetText(ref _lblStaticPellaLorUserAccountPasswordInfo, LanguageID, TEXT_SECTION, 1, TEXT[1]);
					TextResource.GetText(ref _lblStaticPellaLorUserAccountInfo, LanguageID, TEXT_SECTION, 2, TEXT[2]);
					TextResource.GetText(ref _lblStaticPellaLorUserAccountPassword, LanguageID, TEXT_SECTION, 3, TEXT[3]);
					TextResource.GetText(ref _lblStaticPellaLorUserAccountUsername, LanguageID, TEXT_SECTION, 4, TEXT[4]);
					TextResource.GetText(ref _lblStaticPellaLorUserAccountSubject, LanguageID, TEXT_SECTION, 5, TEXT[5]);
					TextResource.GetText(ref _lblStaticEditConfigurationSubject, LanguageID, TEXT_SECTION, 6, TEXT[6]);
					TextResource.GetText(ref _lblStaticWorkSpaceHeader, LanguageID, TEXT_SECTION, 7, TEXT[7]);
					TextResource.GetText(ref _lblStaticUserGroups, LanguageID, TEXT_SECTION, 8, TEXT[8]);
					TextResource.GetText(ref _lblStaticGroupsAllowed, LanguageID, TEXT_SECTION, 9, TEXT[9]);
					TextResource.GetText(ref _btnSaveChanges, LanguageID, TEXT_SECTION, 10, TEXT[10]);
					TextResource.GetText(ref _btnPellaLorUserAccountSave, LanguageID, TEXT_SECTION, 11, TEXT[11]);
					TextResource.GetText(ref _lblStaticPellaLorUserAccountDomain, LanguageID, TEXT_SECTION, 12, TEXT[12]);
					TextResource.GetText(ref _lblStaticPellaLorUserAccountInformation, LanguageID, TEXT_SECTION, 13, TEXT[13]);

					// When the security check fails, the group lists and their buttons are
					// disabled below. The credential controls are left to
					// SetPageAdministrationState.
					bool adminAllowed = GetSecurityCheckStatus(false);

					_lstGroupListAll.BorderWidth = Unit.Pixel(1);
					_lstGroupListAll.Height = Unit.Pixel(200);
					_lstGroupListAll.Width = Unit.Pixel(200);
					_lstGroupListAll.SelectionMode = ListSelectionMode.Multiple;

                    _lstGroupListChosen.BorderWidth = Unit.Pixel(1);
					_lstGroupListChosen.Height = Unit.Pixel(200);
					_lstGroupListChosen.Width = Unit.Pixel(200);
					_lstGroupListChosen.SelectionMode = ListSelectionMode.Multiple;

					if (!adminAllowed)
					{
                        _lstGroupListChosen.Enabled = false;
                        _lstGroupListAll.Enabled = false;
						_btnMoveAdd.Enabled=false;
						_btnMoveRemove.Enabled=false;
						_btnSaveChanges.Enabled=false;
					}

					try
					{
						// Each group goes into exactly one list: the allowed list if
						// AdministrationAccess is set, otherwise the available list. The
						// AllwaysAllow flag is checked separately.
						_groups = DataInterface.GetActiveDirectoryGroups( false );
						// Display list
						foreach (ADGroupList.GroupRow _group in _groups.Group.Rows)
						{
							ListItem ls = new ListItem(_group.Name, _group.UID);
							if(_group.AdministrationAccess)
							{
								_lstGroupListChosen.Items.Add(ls);
							}
							else
							{
								_lstGroupListAll.Items.Add(ls);
							}
							if(_group.AllwaysAllow)
							{
								// locking this group
								_lockedGroups.Add(_group.UID,bool.TrueString);
							}
						}
						// save locked until postback;
						ViewState["LockedGroups"] = _lockedGroups;
						// The whole table is stored in ViewState, so a later save can update it
						// without reading the groups again.
						ViewState["ADGroups"] = _groups;

						_publicKey = AdminInterfaceFactory.Current.GetPublicKey();
						ViewState["PublicKey"] = _publicKey;

						// Only row 0 of table 0 is read, with columns 0, 1 and 2 as username,
						// password and domain. If the table is empty, the lookup throws and the
						// catch below handles it.
						DataSet cSet = AdminInterfaceFactory.Current.GetUserAccountInfo( null );
						DataRow cRow = cSet.Tables[0].Rows[0];
						string username = cRow[0].ToString();
						string password = cRow[1].ToString();
						// The domain is upper-cased to match the upper-cased entries built below,
						// so the stored domain is preselected whatever its case.
						string domain = cRow[2].ToString().ToUpper();

						_txtPellaLorUserAccountUsername.Text = username;

						string[] domains = AdminInterfaceFactory.Current.GetDomains();
						foreach (string aDomain in domains)
						{
							ListItem item = new ListItem(aDomain.ToUpper());
							if(item.Text == domain)
							{
								item.Selected = true;
							}
							_ddlPellaLorUserAccountDomain.Items.Add( item );
						}
						ResetAdministrationAllowedStatus();
					}
					catch (Exception ex)
					{
						// On failure the controls are disabled and the method returns early. This
						// skips list sorting and the OnClick wiring further down, and so avoids
						// using a _publicKey that may still be null.
						AppendErrorMessage( ex );
						SetPageAdministrationState(false);
						return;
					}
					ResizeListBoxes();
				}
				else
				{
					// These restores must happen before the click handlers run, because the
					// handlers read _groups and _lockedGroups directly.
					if (ViewState["LockedGroups"] != null)
					{
						// restore locked information
						_lockedGroups = (Hashtable)ViewState["LockedGroups"];
					}
					if (ViewState["ADGroups"] != null)
					{
						// restore locked information
						_groups = (ADGroupList)ViewState["ADGroups"];
					}
	
					if (ViewState["PublicKey"] != null)
					{
						// restore locked information
						_publicKey = (string[])ViewState["PublicKey"];
					}
					
					// Clears any message from an earlier request, so the label shows only messages
					// from this postback.
					_lblErrorMsg.Text = "";
				}
				
				// The client-side call gets the UniqueIDs of the three credential fields and both
				// key parts. If _publicKey is null or holds fewer than two parts, indexing throws
				// and the outer catch disables the page.
				_btnPellaLorUserAccountSave.OnClick = "EncryptAndSendCredentials('" + _txtPellaLorUserAccountUsername.UniqueID + "','" +
					_txtPellaLorUserAccountPassword.UniqueID + "','" + _ddlPellaLorUserAccountDomain.UniqueID + "','" + _publicKey[0] + "','" +
					_publicKey[1] + "');";

				SetPageAdministrationState();
			}
			catch (Exception ex)
			{
				AppendErrorMessage( ex );
				SetPageAdministrationState(false);
			}
		}
		
		protected override void GetLanguageText()
		{
			GetLanguageText( TEXT, TEXT_SECTION );
		}

		protected override bool CheckPageAccessList()
		{
			// Sets the category before delegating, so the base check tests the Security access
			// list.
			PageAccessList = PAGEACCESSLIST;
			return base.CheckPageAccessList();
		}

		/// <summary>
		/// The group buttons are enabled only when the security check passes and adminAllowed is
		/// true. The credential fields and their save button follow adminAllowed alone.
		/// </summary>
		protected override void SetPageAdministrationState( bool adminAllowed )
		{
			// Check security
			if (GetSecurityCheckStatus(false))
			{
				_btnSaveChanges.Enabled = adminAllowed;
				_btnMoveAdd.Enabled = adminAllowed;
				_btnMoveRemove.Enabled = adminAllowed;
			}
			else
			{
				_btnSaveChanges.Enabled = false;
				_btnMoveAdd.Enabled = false;
				_btnMoveRemove.Enabled = false;
			}
			
			_btnPellaLorUserAccountSave.Enabled = adminAllowed;
			_txtPellaLorUserAccountPassword.Enabled = adminAllowed;
			_txtPellaLorUserAccountUsername.Enabled = adminAllowed;
			_ddlPellaLorUserAccountDomain.Enabled = adminAllowed;
		}
		
		/// <summary>
		/// Sorts both lists after every change. Any list left empty gets its width reset to 200
		/// pixels.
		/// </summary>
		private void ResizeListBoxes()
		{
			_lstGroupListAll.SortListBox();
			_lstGroupListChosen.SortListBox();
			if(_lstGroupListAll.Items.Count == 0)
			{
				_lstGroupListAll.Width = Unit.Pixel(200);
			}
			if(_lstGroupListChosen.Items.Count == 0)
			{
				_lstGroupListChosen.Width = Unit.Pixel(200);
			}
		}

		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this._btnMoveAdd.Click += new EventHandler(this.btnMoveAdd_Click);
			this._btnMoveRemove.Click += new EventHandler(this.btnMoveRemove_Click);
			this._btnSaveChanges.Click += new EventHandler(this.btnSaveChanges_Click);
			this.Load += new EventHandler(this.Page_Load);
		}

		/// <summary>
		/// For each item in each list, the matching row in _groups is found with a UID filter.
		/// AdministrationAccess is set from the list the item sits in, and AllwaysAllow from
		/// _lockedGroups. Items with no matching row are skipped. The edited _groups is then
		/// written back through SetActiveDirectoryGroups.
		/// </summary>
		private void btnSaveChanges_Click(object sender, EventArgs e)
		{
			if (sender == _btnSaveChanges)
			{
				try
				{
					ADGroupList updated = new ADGroupList();
					updated.Group.BeginLoadData();
					DataView tempView = new DataView( _groups.Group );
					foreach (ListItem chosenItem in _lstGroupListChosen.Items)
					{
						// Single quotes are doubled so a UID cannot break the filter expression;
						// for example, O'Neil becomes UID='O''Neil'.
						tempView.RowFilter = string.Format("UID='{0}'", chosenItem.Value.Replace("'", "''"));
						if (tempView.Count!=0)
						{
							DataRowView tempRow = tempView[0];
							tempRow.BeginEdit();
							tempRow["AdministrationAccess"] = true;
							tempRow["AllwaysAllow"] = _lockedGroups.ContainsKey(chosenItem.Value)?true:false;
							tempRow.EndEdit();
						}
					}
					foreach (ListItem chosenItem in _lstGroupListAll.Items)
					{
						tempView.RowFilter = string.Format("UID='{0}'", chosenItem.Value.Replace("'", "''"));
                        if (tempView.Count != 0)
						{
							DataRowView tempRow = tempView[0];
							tempRow.BeginEdit();
							tempRow["AdministrationAccess"] = false;
							tempRow["AllwaysAllow"] = _lockedGroups.ContainsKey(chosenItem.Value)?true:false;
							tempRow.EndEdit();
						}
					}
					updated.Group.EndLoadData();
					updated.Group.AcceptChanges();
					DataInterface.SetActiveDirectoryGroups( ref _groups );

					ResetAdministrationAllowedStatus();
					SetPageAdministrationState();
				}
				catch (Exception ex)
				{
					// Save errors are written straight into the response in red and do not go to
					// _lblErrorMsg.
					Response.Write("<font color=\"red\">" + ex.Message + "</font>");
				}
			}
		}
		/// <summary>
		/// Moves every selected group from the available list to the allowed list.
		/// </summary>
		private void btnMoveAdd_Click(object sender, EventArgs e)
		{
			if (sender == _btnMoveAdd)
			{
				int count = 0;
				// The index advances only when the current item stays. Removing an item shifts the
				// next one into the same index. For example, with A selected and B not: at index 0
				// A moves, B drops to index 0, is checked and kept, and count becomes 1, which
				// ends the loop.
				while (count != _lstGroupListAll.Items.Count)
				{
					ListItem tempItem = _lstGroupListAll.Items[count];
					if (tempItem.Selected)
					{
						_lstGroupListAll.Items.Remove(tempItem);
						// Selection is cleared before the add, so moved items arrive unselected in
						// the target list.
						tempItem.Selected = false;
						_lstGroupListChosen.Items.Add(tempItem);                       
					}
					else
					{
						count++;
					}
				}
				ResizeListBoxes();
			}
		}
		/// <summary>
		/// Moves selected groups back to the available list. Locked groups stay where they are, and
		/// each one adds the locked-group message.
		/// </summary>
		private void btnMoveRemove_Click(object sender, EventArgs e)
		{
			StringBuilder message = new StringBuilder();

				if (sender == _btnMoveRemove)
				{
					int count = 0;
					while (count != _lstGroupListChosen.Items.Count)
					{
						ListItem tempItem = _lstGroupListChosen.Items[count];
						if (tempItem.Selected)
						{
							if (!_lockedGroups.ContainsKey(tempItem.Value))
							{
                                _lstGroupListChosen.Items.Remove(tempItem);
								tempItem.Selected = false;
                                _lstGroupListAll.Items.Add(tempItem);
							}
							else
							{
								TextResourceBase.GetText( LanguageID, TEXT_SECTION, 14, TEXT[14]);
								message.AppendFormat(TextResourceBase.GetText( LanguageID, TEXT_SECTION, 14, TEXT[14]),tempItem.Text);
								// The locked item stays in place, so the index must advance here
								// too or the loop would never end.
								count++;
							}
						}
						else
						{
							count++;
						}
					}
					ResizeListBoxes();
					if(message.Length != 0)
					{
						// Collected lock messages are shown in red in the error label once all
						// selected items have been handled.
						_lblErrorMsg.Text = string.Format("<font color=\"red\">{0}</font>",message.ToString());
					}
				}
		}
		private void _btnPellaLorUserAccountSave_Click(object sender, EventArgs e)
		{
		}
	}
}
