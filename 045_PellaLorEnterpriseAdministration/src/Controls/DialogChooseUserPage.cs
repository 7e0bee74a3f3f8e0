/*
 * Shows a paged grid of users and folders from a cached user list, lets the operator pick one with
 * a radio button, and closes the dialog returning "UID;Username". OnInit builds the grid and both
 * buttons. SFPage_Load reads the directory settings that decide which rows BuildSearchString lets
 * through, and binds only on the first request. The chosen UID survives paging because
 * DataGrid_PageIndexChanged copies the posted radio value into the UserID view-state entry, which
 * the radio template reads to mark its row as checked. The user list and the directory settings
 * are each kept in the ASP.NET cache with a five-minute sliding expiry.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Text;
using System.Data.SqlTypes;
using PellaLor.Enterprise.Data;
using PellaLor.Enterprise.Web;
using PellaLor.Enterprise.Web.Text;
using PellaLor.Enterprise.Web.Controls;


namespace PellaLor.Enterprise.Administration.Controls
{
	/// <summary>
	/// Summary description for DialogChooseUserPage.
	/// </summary>
	public class DialogChooseUserPage : DialogSecurePage
	{
		private const string TEXT_SECTION = "DialogChooseUserPage";
		/// <summary>
		/// Default header texts. The array position is the index passed to TextResourceBase.GetText
		/// in CreateDataGrid, so reordering entries changes which header gets which text.
		/// </summary>
		private static readonly string[] TEXT =
			new string[] { "Username",
                         "Full name"
						 
						 };
		
		protected ExImageButton	_btnSave				= null;
		protected ExImageButton	_btnCancel				= null;

		/// <summary>
		/// Created in CreateDataGrid during OnInit, before load, so it exists when view state and
		/// postback events are restored.
		/// </summary>
		private DataGrid		_dataGrid				= null;
		/// <summary>
		/// Rows per grid page. A value of -1 makes BindData switch paging off.
		/// </summary>
		private int				pageSize				= 10;
		/// <summary>
		/// Sort expression handed to DataTable.Select. An empty string makes BindData select
		/// without sorting.
		/// </summary>
		private string			sortCmd					= @"Username ASC";

        /// <summary>
        /// These three flags start false and are set from the directory settings on each load,
        /// before BuildSearchString reads them.
        /// </summary>
        protected bool      _includeHiddenUsers = false;
        protected bool      _includeHiddenFolders = false;
        protected bool      _includeFolders = false;
        protected String _currentUserID = "";
		/// <summary>
		/// Looks in view state first, then in the secure query string. A value found in the query
		/// string is copied into view state so later postbacks keep it; with neither present the
		/// getter returns -1.
		/// </summary>
		public int UserGroupID
		{
			get
			{
				object obj = ViewState["userGroupID"];
				if(obj != null)
					return Convert.ToInt32(obj);
				obj = base.SecureQueryString["userGroupID"];
				if(obj != null)
				{
					UserGroupID = Convert.ToInt32(obj);
					return Convert.ToInt32(obj);
				}
				return -1;
			}
			set
			{
				ViewState["userGroupID"] = value;
			}
		}	

		/// <summary>
		/// Same lookup as UserGroupID under the keys UserID and userid, defaulting to an empty
		/// string. DataGrid_PageIndexChanged overwrites the view-state entry with the posted
		/// selection, and the radio template compares each row's UID against it.
		/// </summary>
		public string UserID
		{
			get
			{
				object obj = ViewState["UserID"];
				if(obj != null)
					return Convert.ToString(obj);
				obj = SecureQueryString["userid"];
				if(obj != null)
				{
					UserID = Convert.ToString(obj);
					return Convert.ToString(obj);
				}
				return "";
			}
			set
			{
				ViewState["UserID"] = value;
			}
		}

		/// <summary>
		/// Reads view state, then the query string, where only the text 1 means true. Unlike the
		/// two properties above, a query-string value is not copied into view state.
		/// </summary>
		public bool OnlyShowScannedEmails
		{
			get
			{
				object obj = ViewState["OnlyScanned"];
				if(obj != null)
					return Convert.ToBoolean(obj);
				obj = SecureQueryString["OnlyScanned"];
				if(obj != null)
				{
					return (Convert.ToString(obj) == "1");
				}
				return false;
			}
			set
			{
				ViewState["OnlyScanned"] = value;
			}
		}

		#region SFPage overrides

		protected override void SFPage_Load(object sender, System.EventArgs e)
		{
			// An exception while reading the settings or the query string disables both buttons
			// instead of failing the page.
			try
			{
                InitializeUserDirectorySettings();
			    _currentUserID = UserID;
                // Only the first request binds here. Postbacks keep the grid from view state, and
                // a page change rebinds in DataGrid_PageIndexChanged.
                if (!IsPostBack)
					BindData();

			}
			catch(Exception)
			{
				SetPageAdministrationState(false);
			}
		}

		protected override void GetLanguageText()
		{
			base.GetLanguageText(TEXT, TEXT_SECTION);
		}

		protected override void SetPageAdministrationState(bool adminAllowed)
		{
			_btnSave.Enabled = adminAllowed;
			_btnCancel.Enabled = adminAllowed;
		}

		protected override void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}
		#endregion

		/// <summary>
		/// Reads the UsersHidden, Folders and FoldersHidden rows of the first settings table, and
		/// any missing row leaves its flag at false. The settings DataSet is cached with a
		/// five-minute sliding expiry, so requests inside that window share one fetch.
		/// </summary>
		private void InitializeUserDirectorySettings()
		{
			DataSet	dataSet = this.Page.Cache["MAILBOXES_USERDIRECTORYSETTINGS"] as DataSet;
			if(dataSet == null)
			{
				dataSet = AdminInterfaceFactory.Current.GetUserDirectorySettings();
				this.Page.Cache.Add("MAILBOXES_USERDIRECTORYSETTINGS", dataSet, null, 
					System.Web.Caching.Cache.NoAbsoluteExpiration, new TimeSpan(0, 5, 0),
					System.Web.Caching.CacheItemPriority.Normal, null);
			}

			if(dataSet.Tables.Count > 0)
			{
				DataRow[] records = dataSet.Tables[0].Select("Property='UsersHidden'");
				if(records.Length > 0)
				{
					_includeHiddenUsers = Convert.ToBoolean(records[0]["Value"]);
				}
				records = dataSet.Tables[0].Select("Property='Folders'");
				if(records.Length > 0)
				{
					_includeFolders = Convert.ToBoolean(records[0]["Value"]);
				}
				records = dataSet.Tables[0].Select("Property='FoldersHidden'");
				if(records.Length > 0)
				{
					_includeHiddenFolders = Convert.ToBoolean(records[0]["Value"]);
				}
			}
		}

        /// <summary>
        /// Builds a DataTable.Select filter: user rows (UserType=1) OR folder rows (UserType=3),
        /// each narrowed by the hidden and scanned flags, then AND-ed with a UserGroupID term.
        /// Example with all three settings false and OnlyShowScannedEmails false:
        /// (((IsHidden='False' OR FilterEnabled='True' OR AntivirusEnabled='True') AND UserType=1)
        /// OR (UserType=3 AND (FilterEnabled='True' OR AntivirusEnabled='True'))).
        /// </summary>
        private string BuildSearchString()
        {
            StringBuilder sbld = new StringBuilder();
            sbld.Append('(');
            if (_includeHiddenUsers)
            {
                if(OnlyShowScannedEmails)
                {
                    sbld.Append("(UserType=1 AND (FilterEnabled='True' OR AntivirusEnabled='True'))");
                }
                else
                {
                    sbld.Append("(UserType=1)");
                }
            }
            else
            {
                if(OnlyShowScannedEmails)
                {
                    sbld.Append("((IsHidden='False' AND (FilterEnabled='True' OR AntivirusEnabled='True')) AND UserType=1)");
                }
                else
                {
                    sbld.Append("((IsHidden='False' OR FilterEnabled='True' OR AntivirusEnabled='True') AND UserType=1)");
                }
            }
            // The folder term is left open so that a condition can be appended. The closing text
            // below ends both this term and the outer bracket opened first.
            sbld.Append(" OR (UserType=3");
            if (_includeFolders)
            {
                // With hidden folders included and no scan restriction, nothing is appended, so
                // the term is just UserType=3 and every folder row passes.
                if (_includeHiddenFolders)
                {
                    if(OnlyShowScannedEmails)
                    {
                        sbld.Append(" AND (FilterEnabled='True' OR AntivirusEnabled='True')");
                    }
                }
                else
                {
                    if(OnlyShowScannedEmails)
                    {
                        sbld.Append(" AND (IsHidden='False' AND (FilterEnabled='True' OR AntivirusEnabled='True'))");
                    }
                    else
                    {
                        sbld.Append(" AND (IsHidden='False' OR FilterEnabled='True' OR AntivirusEnabled='True')");
                    }
                }
            }
            else
            {
                // When folders are off in the settings, folder rows still appear if filtering or
                // antivirus is enabled on them.
                sbld.Append(" AND (FilterEnabled='True' OR AntivirusEnabled='True')");
            }
            sbld.Append("))");

            if(UserGroupID != Int32.MinValue)
            {
                sbld.AppendFormat(" AND (UserGroupID={0})", UserGroupID);
            }
            return sbld.ToString();
        }


		#region Design code for the page
		/// <summary>
		/// Builds the grid in code with five columns in this order: hidden UID, type icon,
		/// selection radio, Username and Fullname. The two text columns use the encoded bound
		/// column type and prefix a non-breaking space.
		/// </summary>
		private void CreateDataGrid()
		{
			{
				_dataGrid = new DataGrid();
				_dataGrid.ID					= "dgUsers";
				_dataGrid.AutoGenerateColumns	= false;
				_dataGrid.CellPadding			= 0;
				_dataGrid.CellSpacing			= 1;
				_dataGrid.AllowPaging			= true;
				_dataGrid.AllowSorting			= true;
				_dataGrid.GridLines				= GridLines.Horizontal;
				_dataGrid.BorderWidth			= new Unit("0px");
                _dataGrid.Width = new Unit("100%");
                _dataGrid.PagerStyle.Mode				= PagerMode.NumericPages;
				_dataGrid.PagerStyle.Font.Bold			= true; 
				_dataGrid.PagerStyle.Position			= PagerPosition.Bottom; 
				_dataGrid.PagerStyle.HorizontalAlign	= HorizontalAlign.Left;
				_dataGrid.PagerStyle.PageButtonCount	= 10;
				_dataGrid.AlternatingItemStyle.CssClass	= "alt";
				_dataGrid.AlternatingItemStyle.BackColor= Color.FromArgb(218, 214, 191);
				_dataGrid.HeaderStyle.Font.Bold			= true;
				_dataGrid.HeaderStyle.CssClass			= "h";
				_dataGrid.HeaderStyle.BackColor			= Color.FromArgb(153, 204, 255);

				BoundColumn col = null;
				col = new BoundColumn();
				col.Visible = false;
				col.DataField = "UID";
				_dataGrid.Columns.Add(col);

				TemplateColumn tmpCol = null;
                tmpCol = new TemplateColumn();
                tmpCol.ItemStyle.HorizontalAlign = HorizontalAlign.Center;
                tmpCol.ItemTemplate = new CTemplateUserTypeColumn();
                _dataGrid.Columns.Add(tmpCol);

                tmpCol = new TemplateColumn();
                tmpCol.HeaderTemplate = new CImageHeaderTemplate("images/pellaloricon.gif");
                tmpCol.HeaderStyle.HorizontalAlign = HorizontalAlign.Center;
                tmpCol.ItemStyle.HorizontalAlign = HorizontalAlign.Center;
                tmpCol.ItemTemplate = new CTemplateChooseUserColumn();
                _dataGrid.Columns.Add(tmpCol);

				col = new Data.DataGridMailboxes.EncodedBoundColumn();
				col.DataField = "Username";
				col.HeaderText = TextResourceBase.GetText(LanguageID, 
					TEXT_SECTION, 0, TEXT[0]);
				col.DataFormatString = "&nbsp;{0}";
				_dataGrid.Columns.Add(col);

				col = new Data.DataGridMailboxes.EncodedBoundColumn();
				col.DataField = "Fullname";
				col.HeaderText = TextResourceBase.GetText(LanguageID, 
					TEXT_SECTION, 1, TEXT[1]);
				col.DataFormatString = "&nbsp;{0}";
				_dataGrid.Columns.Add(col);

				// Paging rebinds through this handler. Without it, the numeric page links would
				// not change the displayed rows.
				_dataGrid.PageIndexChanged += new DataGridPageChangedEventHandler(DataGrid_PageIndexChanged);
			}
		}

		/// <summary>
		/// Takes the user list from the cache, or fetches it from AdminInterfaceFactory and caches
		/// it with a five-minute sliding expiry. It then filters the User table with
		/// BuildSearchString and binds the matching rows. The DataSource is a DataRow array, which
		/// is why the templates cast each DataItem to a row type. Exceptions are caught here and
		/// leave the grid unbound.
		/// </summary>
		private void BindData()
		{
			try
			{
                UserListEx dataSet = this.Page.Cache["MAILBOXES_USERLIST"] as UserListEx;
                if(dataSet == null)
                {
                    dataSet = AdminInterfaceFactory.Current.GetUserList();
                    this.Page.Cache.Add("MAILBOXES_USERLIST", dataSet, null, 
                        System.Web.Caching.Cache.NoAbsoluteExpiration, new TimeSpan(0, 5, 0),
                        System.Web.Caching.CacheItemPriority.Normal, null);
                }
				if (dataSet == null)
					return;

				if(pageSize != -1)
				{
					// Paging resets to the first page only when the size changes, so a page index
					// set by DataGrid_PageIndexChanged survives the rebind.
					if(_dataGrid.PageSize != pageSize)
					{
						_dataGrid.AllowPaging					= true;
						_dataGrid.PagerStyle.PageButtonCount	= 10;
						_dataGrid.PageSize						= pageSize;
						_dataGrid.CurrentPageIndex				= 0;
					}
				}
				else
				{		
					// A page size of -1 turns paging off by making one page large enough for every
					// row.
					if( _dataGrid.PageSize != 0			&&
						_dataGrid.AllowPaging				)
					{
						_dataGrid.AllowPaging					= false;
						_dataGrid.PageSize						= Int32.MaxValue;
						_dataGrid.CurrentPageIndex				= 0;
					}
				}

				if(sortCmd != "")
				{
                    _dataGrid.DataSource				= dataSet.Tables["User"].Select(BuildSearchString(), sortCmd);
				}
				else
				{
                    _dataGrid.DataSource				= dataSet.Tables["User"].Select(BuildSearchString());
				}
				_dataGrid.DataBind();
			}
			catch(Exception ex)
			{
				string s = ex.Message;
			}
		}

		/// <summary>
		/// Runs from OnInit. It adds the grid, then a right-aligned block holding the choose and
		/// cancel buttons, to the dialog form. Both button captions come from the secure query
		/// string keys btnchoosetxt and btncanceltxt.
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
			_btnSave.Text = base.SecureQueryString["btnchoosetxt"];
			_btnSave.Click += new EventHandler(_btnSave_Click);
			_theForm.Controls.Add(_btnSave);
			_theForm.Controls.Add(new LiteralControl("&nbsp;"));
			_btnCancel = new ExImageButton();
			_btnCancel.ID = "btncancel";
			_btnCancel.Text = base.SecureQueryString["btncanceltxt"];
			_btnCancel.Click += new EventHandler(_btnCancel_Click);
			_theForm.Controls.Add(_btnCancel);
			_theForm.Controls.Add(new LiteralControl("</div>"));
		}
		#endregion

		#region Template definitions

		/// <summary>
		/// Picks an icon from the row: user for UserType 1 and folder for any other type, with grey
		/// appended for hidden rows. A hidden user gives images/usergrey.gif and a visible folder
		/// gives images/folder.gif.
		/// </summary>
		private class CTemplateUserTypeColumn : ITemplate
		{
			public void InstantiateIn(Control container)
			{
				LiteralControl ctlLiteral = new LiteralControl();
				ctlLiteral.DataBinding += new EventHandler(OnDataBinding);
				container.Controls.Add(ctlLiteral);
			}
			public void OnDataBinding(Object sender, EventArgs e)
			{
				LiteralControl Target    = (LiteralControl) sender;
				DataGridItem   Container = (DataGridItem) Target.NamingContainer;
				UserList.UserRow datarow = (UserList.UserRow) Container.DataItem;

				Target.Text = "<img src=\"images/"+
                   ((Convert.ToInt32(datarow["UserType"]) == 1)?"user":"folder" ) +
                                (Convert.ToBoolean(datarow["IsHidden"])?"grey":"")+

				".gif\" border=\"0\" align=\"middle\"/>";
			}
		}

        /// <summary>
        /// Renders one radio input per row, all named rdbUserID so the browser posts only the
        /// checked value. A row is checked when its UID equals the page's UserID, which keeps a
        /// choice marked after paging away and back.
        /// </summary>
        private class CTemplateChooseUserColumn : ITemplate
        {
			public void InstantiateIn(Control container)
			{
				LiteralControl ctlLiteral = new LiteralControl();
				ctlLiteral.DataBinding += new EventHandler(OnDataBinding);
				container.Controls.Add(ctlLiteral);
			}
			public void OnDataBinding(Object sender, EventArgs e)
			{
				LiteralControl Target    = (LiteralControl) sender;
				DataGridItem   Container = (DataGridItem) Target.NamingContainer;
				UserList.UserRow datarow = (UserList.UserRow) Container.DataItem;
                string currentUserID = ((DialogChooseUserPage) Target.Page).UserID;

                Target.Text = @"<input type=""radio"" value=""" + datarow.UID + @""" " + ((datarow.UID == currentUserID)?@"checked":"") + @" name=""rdbUserID""/>";
			}
		}

		/// <summary>
		/// Header template that writes a single image tag for the given source path.
		/// </summary>
		private class CImageHeaderTemplate : ITemplate
		{
			private string			_imgSrc = "";
			
			public CImageHeaderTemplate(string imgSrc)
			{
				_imgSrc = imgSrc;
			}

			public void InstantiateIn(Control container)
			{
				container.Controls.Add(new LiteralControl(String.Format("<img src=\"{0}\" border=\"0\"/>", _imgSrc)));
			}
		}
		#endregion

		#region Event handlers

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender (e);
		}

		/// <summary>
		/// Takes the posted radio value, or the UserID held in view state when none was posted, and
		/// looks up that UID in the User table to get its Username. It then closes the dialog with
		/// UID;Username. Example: UID 42 found with Username ops gives 42;ops, and with nothing
		/// selected the result is just ;.
		/// </summary>
		protected virtual void _btnSave_Click(object sender, EventArgs e)
		{

			string selectedUID = Request.Form["rdbUserID"];
			string selectedDisplayName = "";
			if(selectedUID == null || selectedUID.Length == 0)
			{
				if(ViewState["UserID"] != null)
				{
					selectedUID = Convert.ToString(ViewState["UserID"]);
				}
				else
				{
					selectedUID = "";
				}
			}
			if(selectedUID.Length > 0)
			{
				UserListEx dataSet = this.Page.Cache["MAILBOXES_USERLIST"] as UserListEx;
                // Unlike BindData, this path does not put a freshly fetched list back into the
                // cache.
                if(dataSet == null)
                {
                    dataSet = AdminInterfaceFactory.Current.GetUserList();
                }

				if(dataSet != null)
				{
					// Single quotes are doubled so the UID stays inside the filter's string
					// literal.
					UserList.UserRow[] userRow = dataSet.Tables["User"].Select("UID='" + selectedUID.Replace("'", "''") + "'") as UserList.UserRow[];
					if(userRow.Length > 0)
					{
						selectedDisplayName = userRow[0].Username;
					}
				}
			}
		    // ShouldPostback is switched on only on this path; InitializeComponent sets it off.
		    ShouldPostback = true;
		    Close(selectedUID + ";" + selectedDisplayName);
		}

		private void _btnCancel_Click(object sender, EventArgs e)
		{
			// Cancelling closes with false instead of a UID;Username string.
			Close(false);
		}

		/// <summary>
		/// Stores the current selection before the page changes, because the radio for the chosen
		/// row is not rendered on another page. Putting it in UserID lets both the radio template
		/// and _btnSave_Click find it later.
		/// </summary>
		private void DataGrid_PageIndexChanged(object source, DataGridPageChangedEventArgs e)
		{

			string selectedUID = Request.Form["rdbUserID"];
            if(selectedUID != null && selectedUID.Length > 0)
			{
				_currentUserID = selectedUID;
			    UserID = _currentUserID;
			}
            _dataGrid.CurrentPageIndex = e.NewPageIndex;
		    BindData();
        }
		#endregion
	}
}
