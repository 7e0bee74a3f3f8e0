/*
 * Shows a paged grid of users and folders from a cached user list, with a checkbox on each row. It
 * keeps the ticked IDs in view state across pages and returns them joined by ';' when the choose
 * button is clicked. OnInit builds the grid and buttons. Load then reads the directory settings
 * and binds on the first request only. A page change or a save first merges the posted checkboxes
 * into UserIDs, then rebinds or closes. Which rows are listed depends on the directory settings,
 * OnlyShowScannedEmails and UserGroupID, all turned into one DataTable filter.
 */
namespace PellaLor.Enterprise.Administration.Controls
{
	using System;
	using System.Collections.Specialized;
	using System.ComponentModel;
	using System.Data;
	using System.Drawing;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;

	using PellaLor.Enterprise;
	using PellaLor.Enterprise.Data;
	using PellaLor.Enterprise.Web;
	using PellaLor.Enterprise.Web.Controls;
	using PellaLor.Enterprise.Web.Text;

	public class DialogChooseMultipleUsersPage : DialogSecurePage
	{
		const string TEXT_SECTION = "DialogChooseUserPage";

		/// <summary>
		/// Reads view state first, then the "userGroupID" query value, then falls back to -1, which
		/// means no group filter in BuildSearchString.
		/// </summary>
		public int UserGroupID
		{
			get
			{
				if (ViewState["userGroupID"] != null)
				{
					return Convert.ToInt32(ViewState["userGroupID"]);
				}

				object querystring = SecureQueryString["userGroupID"];

				if (querystring != null)
				{
					// Stores the query value in view state so that later reads and postbacks
					// return it without going back to the query string.
					UserGroupID = Convert.ToInt32( querystring );
					return Convert.ToInt32(querystring);
				}
				return -1;
			}

			set
			{
				ViewState["userGroupID"] = value;
			}
		}

		/// <summary>
		/// Before any set, each read parses a fresh collection from "userids", splitting on ';' and
		/// skipping empty entries, so "a;;b;" gives {a, b}. Changes to the returned collection only
		/// persist once it is assigned back, as UpdateListData does.
		/// </summary>
		public StringCollection UserIDs
		{
			get
			{
				if (ViewState["UserIDs"] != null)
				{
					return (StringCollection)ViewState["UserIDs"];
				}

				object querystring = SecureQueryString["userids"];

				if (querystring != null)
				{
					StringCollection ids = new StringCollection();
					foreach( string id in Convert.ToString( querystring ).Split( ';' ) )
					{
						if( id.Length != 0 )
						{
							ids.Add( id );
						}
					}
					return ids;
				}
				return new StringCollection();
			}

			set
			{
				ViewState["UserIDs"] = value;
			}
		}

		/// <summary>
		/// Only the exact query value "1" turns this on; the query result is not copied into view
		/// state.
		/// </summary>
		public bool OnlyShowScannedEmails
		{
			get
			{
				if (ViewState["OnlyScanned"] != null)
				{
					return Convert.ToBoolean(ViewState["OnlyScanned"]);
				}

				object querystring = SecureQueryString["OnlyScanned"];

				if (querystring != null)
				{
					return Convert.ToString(querystring) == "1";
				}
				return false;
			}

			set
			{
				ViewState["OnlyScanned"] = value;
			}
		}

		/// <summary>
		/// Any exception here disables both buttons through SetPageAdministrationState(false).
		/// </summary>
		protected override void SFPage_Load(object sender, System.EventArgs e)
		{
			try
			{
				InitializeUserDirectorySettings();

				_currentUserIDs = UserIDs;

				if (!IsPostBack)
				{
					BindData();
				}
			}
			catch (Exception)
			{
				SetPageAdministrationState(false);
			}
		}


		/// <summary>
		/// Default header texts; their positions match the indexes 0 and 1 passed to GetText in
		/// CreateDataGrid.
		/// </summary>
		private static readonly string[] TEXT = new string[]
			{
				"Username",
				"Full name"
			};

		protected override void GetLanguageText()
		{
			base.GetLanguageText( TEXT, TEXT_SECTION );
		}

		protected override void SetPageAdministrationState(bool adminAllowed)
		{
			_btnSave.Enabled = adminAllowed;
			_btnCancel.Enabled = adminAllowed;
		}


		#region Web Form Designer generated code
		protected ExImageButton _btnSave = null;
		protected ExImageButton _btnCancel = null;
		private DataGrid _dataGrid = null;
		/// <summary>
		/// These three flags are set by InitializeUserDirectorySettings and stay false when the
		/// matching setting row is absent.
		/// </summary>
		protected bool _includeHiddenUsers = false;
		protected bool _includeHiddenFolders = false;
		protected bool _includeFolders = false;
		protected StringCollection _currentUserIDs = new System.Collections.Specialized.StringCollection();


		/// <summary>
		/// A value of -1 turns paging off in BindData; any other value becomes the grid's page
		/// size.
		/// </summary>
		private int pageSize = 10;
		/// <summary>
		/// Passed as the sort argument to DataTable.Select; an empty string means the rows are
		/// unsorted.
		/// </summary>
		private string sortCmd = "Username ASC";

		/// <summary>
		/// The grid and buttons are created before base.OnInit, so they exist in time to load view
		/// state and receive postback events.
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}

		/// <summary>
		/// The settings DataSet is cached for a five-minute sliding period. Each flag comes from
		/// the first row of table 0 whose Property matches, and is converted from its Value column.
		/// </summary>
		private void InitializeUserDirectorySettings()
		{
			DataSet userDirectorySettings = this.Page.Cache["MAILBOXES_USERDIRECTORYSETTINGS"] as DataSet;
			if (userDirectorySettings == null)
			{
				userDirectorySettings = AdminInterfaceFactory.Current.GetUserDirectorySettings();

				this.Page.Cache.Add("MAILBOXES_USERDIRECTORYSETTINGS",
					userDirectorySettings, null,
					System.Web.Caching.Cache.NoAbsoluteExpiration,
					new System.TimeSpan(0, 5, 0),
					System.Web.Caching.CacheItemPriority.Normal, null);
			}


			if (userDirectorySettings.Tables.Count > 0)
			{
				DataRow[] rows = userDirectorySettings.Tables[0].Select("Property='UsersHidden'");

				if (rows.Length > 0)
				{
					_includeHiddenUsers = Convert.ToBoolean( rows[0]["Value"] );
				}

				rows = userDirectorySettings.Tables[0].Select("Property='Folders'");

				if (rows.Length > 0)
				{
					_includeFolders = Convert.ToBoolean(rows[0]["Value"]);
				}

				rows = userDirectorySettings.Tables[0].Select("Property='FoldersHidden'");

				if (rows.Length > 0)
				{
					_includeHiddenFolders = Convert.ToBoolean(rows[0]["Value"]);
				}
			}
		}

		/// <summary>
		/// Builds a DataTable filter that ORs a UserType=1 clause with a UserType=3 clause and may
		/// add a group clause. For example, with hidden users off, scanned-only off, folders on,
		/// hidden folders off and group 5, the result is "(((IsHidden='False' OR
		/// FilterEnabled='True' OR AntivirusEnabled='True') AND UserType=1) OR (UserType=3 AND
		/// (IsHidden='False' OR FilterEnabled='True' OR AntivirusEnabled='True'))) AND
		/// (UserGroupID=5)".
		/// </summary>
		private string BuildSearchString()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.Append("(");
			if (_includeHiddenUsers)
			{
				if (OnlyShowScannedEmails)
				{
					sb.Append("(UserType=1 AND (FilterEnabled='True' OR AntivirusEnabled='True'))");
				}
				else
				{
					sb.Append("(UserType=1)");
				}
			}
			else
			{
				if (OnlyShowScannedEmails)
				{
					sb.Append("((IsHidden='False' AND (FilterEnabled='True' OR AntivirusEnabled='True')) AND UserType=1)");
				}
				else
				{
					sb.Append("((IsHidden='False' OR FilterEnabled='True' OR AntivirusEnabled='True') AND UserType=1)");
				}
			}

			// The parenthesis opened here is closed by the first ")" appended after the folder
			// branch; the second one closes the outer group.
			sb.Append(" OR (UserType=3");
			if (_includeFolders)
			{
				if (_includeHiddenFolders)
				{
					// When hidden folders are included and scanned-only is off, nothing is
					// appended, so every UserType=3 row matches.
					if (OnlyShowScannedEmails)
					{
						sb.Append(" AND (FilterEnabled='True' OR AntivirusEnabled='True')");
					}
				}
				else
				{
					if (OnlyShowScannedEmails)
					{
						sb.Append(" AND (IsHidden='False' AND (FilterEnabled='True' OR AntivirusEnabled='True'))");
					}
					else
					{
						sb.Append(" AND (IsHidden='False' OR FilterEnabled='True' OR AntivirusEnabled='True')");
					}
				}
			}
			else
			{
				// With folders turned off, folder rows are still listed when they have filtering
				// or antivirus enabled.
				sb.Append(" AND (FilterEnabled='True' OR AntivirusEnabled='True')");
			}

			sb.Append("))");

			if (UserGroupID != -1)
			{
				sb.AppendFormat(" AND (UserGroupID={0})", UserGroupID );
			}
			return sb.ToString();
		}


		/// <summary>
		/// The columns are, in order: a hidden UID column, a type icon, a checkbox, the username
		/// and the full name. DataKeyField lets UpdateListData map each row back to its UID on
		/// postback. Only the page change event is wired here.
		/// </summary>
		private void CreateDataGrid()
		{
			_dataGrid = new DataGrid();
			_dataGrid.ID = "dgUsers";
			_dataGrid.AutoGenerateColumns = false;
			_dataGrid.CellPadding = 0;
			_dataGrid.CellSpacing = 1;
			_dataGrid.AllowPaging = true;
			_dataGrid.AllowSorting = true;							
			_dataGrid.GridLines = GridLines.Horizontal;
			_dataGrid.BorderWidth = new Unit("0px" );
			_dataGrid.Width = new Unit("100%");

			_dataGrid.PagerStyle.Mode = PagerMode.NumericPages;
			_dataGrid.PagerStyle.Font.Bold = true;
			_dataGrid.PagerStyle.Position = PagerPosition.Bottom;
			_dataGrid.PagerStyle.HorizontalAlign  = HorizontalAlign.Left;
			_dataGrid.PagerStyle.PageButtonCount = 10;

			_dataGrid.AlternatingItemStyle.CssClass = "alt";
			_dataGrid.AlternatingItemStyle.BackColor = Color.FromArgb(218,214,191);
			_dataGrid.HeaderStyle.Font.Bold = true;
			_dataGrid.HeaderStyle.CssClass = "h";
			_dataGrid.HeaderStyle.BackColor = Color.FromArgb(153,204,255);

			_dataGrid.DataKeyField = "UID";

			BoundColumn column = new BoundColumn();
			column.Visible = false;
			column.DataField = "UID";
			_dataGrid.Columns.Add( column );

			TemplateColumn templateColumn = new TemplateColumn();
			templateColumn.ItemStyle.HorizontalAlign = HorizontalAlign.Center;
			templateColumn.ItemTemplate = new CTemplateUserTypeColumn();
			_dataGrid.Columns.Add(templateColumn);


			templateColumn = new TemplateColumn();
			templateColumn.HeaderTemplate = new CImageHeaderTemplate("images/pellaloricon.gif");
			templateColumn.HeaderStyle.HorizontalAlign = HorizontalAlign.Center;
			templateColumn.ItemStyle.HorizontalAlign = HorizontalAlign.Center;
			templateColumn.ItemTemplate = new CTemplateCheckboxUserColumn();
			_dataGrid.Columns.Add(templateColumn);

			column = new Data.DataGridMailboxes.EncodedBoundColumn();
			column.DataField = "Username";
			column.HeaderText = TextResourceBase.GetText( LanguageID, TEXT_SECTION, 0, TEXT[0] );
			// Puts a non-breaking space before each value.
			column.DataFormatString = "&nbsp;{0}";
			_dataGrid.Columns.Add(column);

			column = new Data.DataGridMailboxes.EncodedBoundColumn();
			column.DataField = "Fullname";
			column.HeaderText = TextResourceBase.GetText( LanguageID, TEXT_SECTION, 1, TEXT[1] );
			column.DataFormatString = "&nbsp;{0}";
			_dataGrid.Columns.Add(column);

			_dataGrid.PageIndexChanged += new DataGridPageChangedEventHandler(DataGrid_PageIndexChanged);
		}

		/// <summary>
		/// The user list is cached for five minutes under its own key. Rows are filtered by
		/// BuildSearchString and sorted by sortCmd through DataTable.Select. Any exception leaves
		/// the grid unbound.
		/// </summary>
		private void BindData()
		{
			try
			{
				UserListEx userList = this.Page.Cache["MAILBOXES_USERLIST"] as UserListEx;
				if (userList==null)
				{
					userList = AdminInterfaceFactory.Current.GetUserList();

					this.Page.Cache.Add("MAILBOXES_USERLIST",
						userList, null,
						System.Web.Caching.Cache.NoAbsoluteExpiration,
						new System.TimeSpan(0, 5, 0),
						System.Web.Caching.CacheItemPriority.Normal, null);
				}

				if (userList == null)
					return;

				// A DataGrid's page size defaults to 10, so with pageSize at 10 this block is
				// skipped. That means a page index set by DataGrid_PageIndexChanged is not reset
				// to 0.
				if (-1 != pageSize)
				{
					if (_dataGrid.PageSize != pageSize)
					{
						_dataGrid.AllowPaging = true;
						_dataGrid.PagerStyle.PageButtonCount = 10;
						_dataGrid.PageSize = pageSize;
						_dataGrid.CurrentPageIndex = 0;
					}
				}
				else
				{
					// Disables paging and shows every row on one page.
					if (_dataGrid.PageSize != 0 && _dataGrid.AllowPaging)
					{
						_dataGrid.AllowPaging = false;
						_dataGrid.PageSize = int.MaxValue;
						_dataGrid.CurrentPageIndex = 0;
					}
				}

				if( sortCmd != "" )
				{
					_dataGrid.DataSource = userList.Tables["User"].Select( BuildSearchString(), sortCmd );
				}
				else
				{
					_dataGrid.DataSource = userList.Tables["User"].Select( BuildSearchString() );
				}
				_dataGrid.DataBind();
			}
			catch( Exception e1 )
			{
				string error = e1.Message;
			}
		}
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		protected override void InitializeComponent()
		{
			ShouldPostback = false;
			base.InitializeComponent();

			CreateDataGrid();
			_theForm.Controls.Add(_dataGrid);

			_theForm.Controls.Add(new LiteralControl("<br><div align=\"right\">"));
			_btnSave = new ExImageButton();
			_btnSave.ID = "btnchoose";
			_btnSave.Text = SecureQueryString["btnchoosetxt"];
			_btnSave.Click += new System.EventHandler(_btnSave_Click);
			_theForm.Controls.Add(_btnSave);
			_theForm.Controls.Add(new LiteralControl("&nbsp;"));

			_btnCancel = new ExImageButton();
			_btnCancel.ID = "btncancel";
			_btnCancel.Text = SecureQueryString["btncanceltxt"];
			_btnCancel.Click += new System.EventHandler(_btnCancel_Click);
			_theForm.Controls.Add(_btnCancel);
			_theForm.Controls.Add(new LiteralControl("</div>"));
		}

		#endregion

		#region Form Event Handlers

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender (e);
		}

		/// <summary>
		/// Handler for the Save button.
		/// The commands for the Save action goes here.
		/// </summary>
		protected virtual void _btnSave_Click(object sender, System.EventArgs e)
		{
			// Merges the ticks on the visible page first, so they are included in the IDs
			// returned. For example, the IDs {a, b} are returned as "a;b".
			UpdateListData();

			System.Text.StringBuilder returnData = new System.Text.StringBuilder();

			foreach( string UID in UserIDs )
			{
				if( returnData.Length != 0 )
				{
					returnData.Append( ';' );
				}
				returnData.Append( UID );
			}

			ShouldPostback = true;
			Close( returnData.ToString() );
		}

		/// <summary>
		/// Handler for the Cancel button.
		/// The commands for the Cancel action goes here.
		/// </summary>
		private void _btnCancel_Click(object sender, System.EventArgs e)
		{
			// Closes the dialog without returning an ID list.
			Close( false );
		}

		#endregion

		#region Private Functions


		/// <summary>
		/// All checkboxes share the name chkUserID, so the browser posts the checked values joined
		/// by commas. Only rows on the current page are changed: checked IDs are added if absent,
		/// unchecked ones are removed, and IDs from other pages stay. For example, with {a, x}
		/// selected, page rows a and b, and "b" posted, the result is {x, b}.
		/// </summary>
		private void UpdateListData()
		{
			StringCollection users = UserIDs;
			string newUsers = Request.Form["chkUserID"];

			foreach( DataGridItem ite in _dataGrid.Items )
			{
				// On postback the rows and their keys come from view state, because BindData runs
				// only on the first request or after a page change.
				string id = (string)_dataGrid.DataKeys[ite.ItemIndex];
				if( newUsers != null && Array.IndexOf( newUsers.Split( ',' ), id ) != -1 )
				{
					if( !users.Contains( id ) )
					{
						users.Add( id );
					}
				}
				else
				{
					users.Remove( id );
				}
			}

			// Writing the collection back puts it in view state, so later reads no longer parse
			// the query string.
			UserIDs = users;
		}

		/// <summary>
		/// Selections must be captured before the page index changes and the grid is rebound with
		/// other rows.
		/// </summary>
		private void DataGrid_PageIndexChanged(object source, DataGridPageChangedEventArgs e )
		{
			UpdateListData();
			_dataGrid.CurrentPageIndex = e.NewPageIndex;
			BindData();
		}

		#endregion
		#region Template classes

		/// <summary>
		/// Picks the icon from the row: UserType 1 gives "user" and any other type gives "folder",
		/// with "grey" added for hidden rows. For example, a hidden folder shows
		/// images/foldergrey.gif.
		/// </summary>
		private class CTemplateUserTypeColumn : ITemplate
		{
			public void InstantiateIn( Control container )
			{
				LiteralControl label = new LiteralControl();
				label.DataBinding += new EventHandler( OnDataBinding );
				container.Controls.Add( label );
			}

			public void OnDataBinding( object sender, EventArgs e )
			{
				LiteralControl txt = (LiteralControl)sender;
				DataGridItem item = (DataGridItem)txt.NamingContainer;
				UserList.UserRow user = (UserList.UserRow)item.DataItem;
		
				txt.Text = "<img src=\"images/" + 
					( Convert.ToInt32( user["UserType"] ) == 1 ? "user" : "folder" ) + 
					( Convert.ToBoolean( user["IsHidden"])?"grey":"") +
					".gif\" border=\"0\" align=\"middle\"/>";
			}
		}

		/// <summary>
		/// A checkbox is ticked when its UID is in the page's UserIDs, which after a page change
		/// holds the merged selection.
		/// </summary>
		private class CTemplateCheckboxUserColumn : ITemplate
		{
			public CTemplateCheckboxUserColumn()
			{
			}

			public void InstantiateIn(Control container)
			{
				LiteralControl label = new LiteralControl();
				label.DataBinding += new EventHandler(OnDataBinding);
				container.Controls.Add( label );
			}

			public void OnDataBinding(object sender, EventArgs e)
			{
				LiteralControl txt = (LiteralControl)sender;
				DataGridItem item = (DataGridItem)txt.NamingContainer;
				
				UserList.UserRow user = (UserList.UserRow)item.DataItem;
				bool userChecked = ((DialogChooseMultipleUsersPage)txt.Page).UserIDs.Contains( user.UID );

				// Every checkbox uses the same name, which makes the browser post the checked
				// values together for UpdateListData.
				txt.Text = "<input type=\"checkbox\" value=\"" + user.UID + "\" " + ( userChecked?"checked":"" ) + " name=\"chkUserID\" id=\"chkUserID\"/>";
			}
		}


		/// <summary>
		/// Renders a fixed image in the column header.
		/// </summary>
		private class CImageHeaderTemplate : ITemplate
		{
			private string _imgSrc = "";
			public CImageHeaderTemplate( string imgSrc )
			{
				_imgSrc = imgSrc;
			}

			public void InstantiateIn(Control container)
			{
				container.Controls.Add( new LiteralControl( String.Format( "<img src=\"{0}\" border=\"0\"/>", _imgSrc ) ) );
			}
		}

		#endregion

	}
}
