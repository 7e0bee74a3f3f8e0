/*
 * A composite web control that lets an administrator filter a user list by one configured column,
 * using an equals, starts-with, ends-with or contains match. It can also open a choose-user dialog
 * that runs an exact username search when it closes. The constructor creates the child controls
 * and OnInit localizes the labels and hooks the search button. OnPreRender fills the lists on
 * first load and sets the dialog's user group scope, and Render lays the controls out in a
 * hand-written table. DoSearch builds a DataTable filter expression against the cached or freshly
 * fetched user list and copies the matching rows into a cloned dataset. It stores that table in
 * the page cache under a per-user key with a five-minute sliding expiry and raises SearchComplete
 * with the row count and the table.
 */
namespace PellaLor.Enterprise.Administration.Controls
{
	using System;
	using System.Text;
	using System.Data;
	using System.Data.SqlClient;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.HtmlControls;
	using System.Web.UI.WebControls;
	using System.Runtime.CompilerServices;

	using PellaLor.Enterprise.Web.Controls;
	using PellaLor.Enterprise.Web.Text;
	using PellaLor.Enterprise.Administration.Exchange;
	using PellaLor.Enterprise.Data;

	/// <summary>
	///		Search control for mailboxes.
	/// </summary>
	public class Searcher : WebControl
	{
		new internal static readonly string TEXT_SECTION = "Searcher" ;
		/// <summary>
		/// Index 0 is null so each text's number matches its array index; OnInit, OnPreRender and
		/// DoSearch pass the entry at the same index along with that number to the text lookup.
		/// </summary>
		new internal static readonly string[] TEXT =	//* TEXT_START *
		{
			null																							
			, "Search for a mailbox" // 1
			, "Search in field:" // 2
			, "Where field:" // 3
			, "Search for:" // 4
			, "Search" // 5
			, "Choose user" // 6
			, "Equals" // 7
			, "Starts With" // 8
			, "Ends With" // 9
			, "Contains" // 10
		};		//* TEXT_END *

		protected DropDownList ddlFields;
		protected DropDownList ddlMethod;
		protected TextBox txtWord;
		protected ExImageButton btnSearch;
		protected DialogChooseUserBox _dlgChooseUser;
		protected DialogOpenButton _btnOpenChooseUser;
		private string _title = "Search for a mailbox";
		private string _searchInField = "Search in field:";
		private string _whereField = "Where field:";
		private string _searchFor = "Search for:";
		private bool _onlyScanned = false;
		/// <summary>
		/// OnInit overwrites this with the language resolved from the page and UserGroupID, so a
		/// value set earlier through LanguageID does not survive initialization.
		/// </summary>
		private int _langID =TextResourceBase.DEFAULT_LANGUAGE;
		private int _userGroupID = -1;
		/// <summary>
		/// Each entry is either a column name, or "column|label" where the part before the bar is
		/// the list value and the filter column, and the part after it is the shown text.
		/// </summary>
		private string[] searchFields = new string[0];
	
		protected bool _showTitle = true;
		private bool _showDialogChooseUser = true;
		
		public Searcher()
		{
			ddlFields = new DropDownList();
			Controls.Add(ddlFields);
			ddlMethod = new DropDownList();
			Controls.Add(ddlMethod);

			txtWord = new TextBox();
			txtWord.ID = "txtWord";
			Controls.Add(txtWord);

			btnSearch = new ExImageButton();
			btnSearch.ID = "btnSearch";
			Controls.Add(btnSearch);

			this._dlgChooseUser = new PellaLor.Enterprise.Administration.Controls.DialogChooseUserBox();
			this._dlgChooseUser.ID = "_dlgChooseUser";
			this._dlgChooseUser.OnlyShowScannedEmails = _onlyScanned;
			this._dlgChooseUser.Resizable = true;

			this._dlgChooseUser.HandlerNameValue = "DialogChooseUserPage";
			this._dlgChooseUser.WindowHeight = new System.Web.UI.WebControls.Unit(400);
			this._dlgChooseUser.WindowWidth = new System.Web.UI.WebControls.Unit(580);
			this._dlgChooseUser.DialogClosed += new PellaLor.Enterprise.Web.Controls.DialogResultEventHandler(this.DlgChooseUser_DialogClosed);
			
			Controls.Add(_dlgChooseUser);
			
			this._btnOpenChooseUser = new PellaLor.Enterprise.Web.Controls.DialogOpenButton();
			_btnOpenChooseUser.ID = "_btnChooseUser";
			_btnOpenChooseUser.DialogToOpen = _dlgChooseUser.ID;
			Controls.Add(_btnOpenChooseUser);
			
			PellaLor.Enterprise.Web.Controls.ASPNetHelper.RegisterDefaultButton(this.txtWord, this.btnSearch.ID);
			
		}
		//
		// property show scanned emails
		public bool OnlyShowScannedEmails
		{
			set
			{
				this._onlyScanned = value;
				// The dialog keeps its own copy of the flag, so it is pushed to the dialog on
				// every set; the constructor does the same with the initial false.
				this._dlgChooseUser.OnlyShowScannedEmails = _onlyScanned;
			}
			get
			{
				return this._onlyScanned;
			}
		}
		//
		// property Administration allowed
		protected bool _administrationAllowed = true;
		public bool AdministrationAlloweed
		{	get{return _administrationAllowed;}
			set{_administrationAllowed = value;}
		}
		//
		// property if shows the Choose User Dialog
		public bool ShowDialogChooseUser
		{
			get
			{
				return _showDialogChooseUser;
			}
			set
			{
				_showDialogChooseUser = value;
			}
		}

		public int UserGroupID
		{
			get
			{
				return _userGroupID;
			}
			set
			{
				_userGroupID = value;
			}
		}
		//
		// property language id
		public int LanguageID
		{
			set
			{
				_langID = value;
			}
			get
			{
				return _langID;
			}
		}
		//
		// property title
		public string Title
		{
			set
			{
				_title = value;
			}
			get
			{
				return _title;
			}
		}
		//
		// search fields property
		public string SearchFields
		{
			set
			{
				// Splits on commas only, so "Username|User name,Email" gives two entries;
				// OnPreRender turns them into items with value "Username", text "User name" and
				// value "Email", text "Email".
				searchFields = value.Split(',');
			}
			get
			{
				return string.Join(",",searchFields);
			}
		}
		//
		// last results property
		public System.Data.DataTable LastResults
		{
			get
			{
				// Reads the table that DoSearch cached for the current user; it returns null once
				// the sliding expiry has removed it or if nothing was cached.
				return Page.Cache[GetLastResultsKey()] as System.Data.DataTable;
			}
			set
			{
				Page.Cache[GetLastResultsKey()] = value;
			}
		}
		//
		// cache key of the last results for the current user
		private string GetLastResultsKey()
		{
			// Requests without a user, or with an empty identity name, all share the bare prefix
			// as their key.
			return "SEARCHER_LASTRESULTS_" + (Page.User != null ? Page.User.Identity.Name : "");
		}
		//
		// show title property
		public bool ShowTitle
		{
			set
			{
				_showTitle = value;
			}
			get
			{
				return _showTitle;
			}
		}
		//
		// search string
		public string SearchText
		{
			get
			{
				return txtWord.Text;
			}
			set
			{
				txtWord.Text = value;
			}
		}
		//
		// the user's access list for administration
		protected DataInterface.PageAccessList _userAccessList = DataInterface.PageAccessList.ServerAdministration;
		public DataInterface.PageAccessList UserAccessList
		{	
			get{return _userAccessList;}
			set{_userAccessList = value;}
		}

		public event OnSearchComplete SearchComplete;

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);

			btnSearch.Click +=new EventHandler(btnSearch_Click);
			// UserGroupID must already be set by this point for it to influence which language is
			// chosen.
			this._langID = DataFunctions.GetCurrentLanguage(this.Page, UserGroupID);

			this._btnOpenChooseUser.Text = TextResourceBase.GetText(_langID, TEXT_SECTION, 6, TEXT[6]);
			this._dlgChooseUser.Title = TextResourceBase.GetText(_langID, TEXT_SECTION, 6, TEXT[6]);
			this._dlgChooseUser.LanguageID = this._langID;

			TextResource.GetText(ref this._title, _langID, TEXT_SECTION, 1, TEXT[1]);
			TextResource.GetText(ref this._searchInField, _langID, TEXT_SECTION, 2, TEXT[2]);
			TextResource.GetText(ref this._whereField, _langID, TEXT_SECTION, 3, TEXT[3]);
			TextResource.GetText(ref this._searchFor, _langID, TEXT_SECTION, 4, TEXT[4]);
			TextResource.GetText(ref this.btnSearch, _langID, TEXT_SECTION, 5, TEXT[5]);
		}
	
		protected override void OnPreRender(EventArgs e)
		{
			// The dialog scope is recomputed on every request, because UserGroupID and
			// UserAccessList may change after init.
			if (DataInterface.IsHostedExchange() && UserAccessList == DataInterface.PageAccessList.HostedAdministration)
			{	// if this is hosted exchange then set the usergroup to return all users
				_dlgChooseUser.UserGroupID = int.MinValue;
			}
			else
			{
				_dlgChooseUser.UserGroupID = this.UserGroupID;
			}
			
			base.OnPreRender(e);

			// Items are added only on first load; on postbacks the lists keep their items through
			// view state, so adding them again would duplicate them.
			if (! Page.IsPostBack)							// only set this up under first load
			{
				foreach(string s in searchFields)
				{
					if (s.IndexOf("|") > -1)
						ddlFields.Items.Add(new ListItem(s.Split('|')[1], s.Split('|')[0]));
					else
						ddlFields.Items.Add(new ListItem(s,s));
				}
	
				ddlMethod.Items.Add(new ListItem(TextResourceBase.GetText(_langID, TEXT_SECTION, 7, TEXT[7]), SearchType.Equals.ToString()));
				ddlMethod.Items.Add(new ListItem(TextResourceBase.GetText(_langID, TEXT_SECTION, 8, TEXT[8]), SearchType.StartsWith.ToString()));
				ddlMethod.Items.Add(new ListItem(TextResourceBase.GetText(_langID, TEXT_SECTION, 9, TEXT[9]), SearchType.EndsWith.ToString()));
				ddlMethod.Items.Add(new ListItem(TextResourceBase.GetText(_langID, TEXT_SECTION, 10, TEXT[10]), SearchType.Contains.ToString()));
				txtWord.MaxLength = 30;
				this._dlgChooseUser.Visible = this._showDialogChooseUser;
				this._btnOpenChooseUser.Visible = this._showDialogChooseUser;

			}
			// Applied on every request, including postbacks, so disabling administration always
			// greys out both the search button and the dialog button.
			this._btnOpenChooseUser.Enabled = _administrationAllowed;
			this.btnSearch.Enabled = _administrationAllowed;
		}
		
		protected override void Render(HtmlTextWriter writer)
		{
			// render the search dialog
			writer.Write("<table border=\"0\" cellspacing=\"0\" cellpadding=\"1\" width=\"100%\">");
			if (_showTitle)
				writer.Write("<tr><td colspan=\"2\"><span class=\"WorkSpaceSubjectTxt\">{0}</span><br/>&nbsp;</td></tr>", _title);
			// With one configured field the field list is not drawn, but as a drop-down it still
			// selects its only item, so DoSearch searches that column.
			if (ddlFields.Items.Count > 1)
			{
				writer.Write("<tr><td nowrap=\"true\">{0}</td><td>", _searchInField);
				ddlFields.RenderControl(writer);
				writer.Write("</td></tr>");
			}
			writer.Write("<tr><td nowrap=\"true\">{0}</td><td>", _whereField);
			ddlMethod.RenderControl(writer);
			writer.Write("</td></tr><tr><td nowrap=\"true\">{0}</td><td>", _searchFor);
			txtWord.RenderControl(writer);
			writer.Write("</td></tr><tr><td>&nbsp;</td><td valign=\"bottom\" height=\"25\" align=\"left\">");
			btnSearch.RenderControl(writer);
			writer.Write("&nbsp;");
			_dlgChooseUser.RenderControl(writer);
			_btnOpenChooseUser.RenderControl(writer);
			writer.Write("</td></tr></table>");
		}

		private void btnSearch_Click(object sender, EventArgs e)
		{
			DoSearch();
		}
		//
		// escapes a value for use inside a quoted filter expression
		private static string EscapeFilterValue(string value, bool forLike)
		{
			// Quotes are doubled for any match type. For LIKE matches the wildcard and bracket
			// characters are wrapped in brackets so they match literally, so "a'b*" becomes
			// "a''b[*]".
			if (null == value)
				return "";
			StringBuilder sb = new StringBuilder(value.Length);
			foreach (char ch in value)
			{
				if (ch == '\'')
					sb.Append("''");
				else if (forLike && (ch == '*' || ch == '%' || ch == '[' || ch == ']'))
					sb.Append('[').Append(ch).Append(']');
				else
					sb.Append(ch);
			}
			return sb.ToString();
		}
		//
		// checks that a field name is one of the configured search fields
		private bool IsSearchField(string name)
		{
			// Only the part before the bar is compared, so a posted value that names a column
			// outside SearchFields never reaches the filter expression.
			foreach (string s in searchFields)
			{
				int pos = s.IndexOf("|");
				string field = pos > -1 ? s.Substring(0, pos) : s;
				if (field == name)
					return true;
			}
			return false;
		}
		public void DoSearch()
		{
			try	// we are optimists here !
			{	// get search values
				string s = TextResourceBase.GetText(_langID, Searcher.TEXT_SECTION, 7, Searcher.TEXT[7]);
				s = TextResourceBase.GetText(_langID, Searcher.TEXT_SECTION, 8, Searcher.TEXT[8]);
				s = TextResourceBase.GetText(_langID, Searcher.TEXT_SECTION, 9, Searcher.TEXT[9]);
				s = TextResourceBase.GetText(_langID, Searcher.TEXT_SECTION, 10, Searcher.TEXT[10]);
				// The match type comes from the posted list value and is parsed
				// case-insensitively; an unknown value throws, and the catch below passes the
				// error on to the caller.
				SearchType searchMethod = 	(SearchType)System.Enum.Parse(typeof(SearchType), ddlMethod.SelectedValue, true);

				// number of matching items
				PellaLor.Enterprise.Data.UserList ul = this.Page.Cache["MAILBOXES_USERLIST"] as PellaLor.Enterprise.Data.UserList;
				// The list is fetched only when the shared cache entry is missing; a list fetched
				// here is not written back to the cache.
				if (null == ul)
					ul = AdminInterfaceFactory.Current.GetUserList();
				string filter = "";
                // In hosted mode, users without hosted administration access are limited to their
                // own user group by a prefix in the filter.
                if (DataInterface.IsHostedExchange() && this._userAccessList != DataInterface.PageAccessList.HostedAdministration)
                {
                    filter += "UserGroupID=" + this._userGroupID;
                }
				string field = ddlFields.SelectedValue;
				if(field != "")
				{
					if (!IsSearchField(field))
						return;
					filter = filter + (filter.Length > 0 ? " AND " : "") + field;
				}
				// Only Equals skips LIKE escaping. Example: group 7, field Username, StartsWith
				// and text "a'b*" give the filter "UserGroupID=7 AND Username LIKE 'a''b[*]%'".
				string word = EscapeFilterValue(txtWord.Text, searchMethod != SearchType.Equals);
				switch(searchMethod)
				{
                    case SearchType.Contains:
                        filter = filter + " LIKE '%" + word + "%'";
                        break;

                    case SearchType.EndsWith:
                        filter = filter + " LIKE '%" + word + "'";
                        break;

                    case SearchType.StartsWith:
                        filter = filter + " LIKE '" + word + "%'";
                        break;

                    case SearchType.Equals:
                        filter = filter + " = '" + word + "'";
                        break;
				}

                DataRow[] rows = ul.User.Select(filter, "");
				// Clone copies the schema only, so the "User" table starts empty and receives
				// value copies of just the matched rows.
				DataSet ds = ul.Clone();
                foreach (DataRow dr in rows)
					ds.Tables["User"].Rows.Add(dr.ItemArray);

				// The old entry is removed first because Cache.Add does not replace an existing
				// item under the same key.
				Page.Cache.Remove(GetLastResultsKey());
				// The entry has no absolute expiry and slides by five minutes, so each access
				// through LastResults keeps it alive.
				Page.Cache.Add(GetLastResultsKey(), ds.Tables["User"], null, System.Web.Caching.Cache.NoAbsoluteExpiration, new TimeSpan(0,5,0), System.Web.Caching.CacheItemPriority.Normal, null);
				if (SearchComplete != null)
					SearchComplete(this, rows.Length, ds.Tables["User"]);
			} 
			catch(Exception)
			{
				throw;
			}
		}

		private void DlgChooseUser_DialogClosed(object sender, PellaLor.Enterprise.Web.Controls.DialogResultEventArgs e)
		{
			// The dialog returns "type;user". Only the text after the first semicolon is used, as
			// an exact Username match, so SearchFields needs an entry whose value is Username for
			// the selection to succeed.
			string output = e.Results;
			int search = 0;
			if(null != output)
			{
				if (output.Length > 0)
				{
					search = output.IndexOf(";");
					if (search != -1)					// parse out the information
					{
						
						string type = output.Substring(0, search);
						string user = output.Substring(search + 1);
						ddlFields.SelectedValue = "Username";
						ddlMethod.SelectedValue = SearchType.Equals.ToString();
						txtWord.Text = user;
						DoSearch();
					}
				}
			}

		}


	}
}
