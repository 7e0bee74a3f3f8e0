/*
 * Offers a page size, a sort field and a sort direction in three dropdowns, with an update button.
 * The constructor restores the last choices from a cookie named after the page's file name. OnInit
 * loads localized labels. OnPreRender fills the lists on the first request and selects the
 * restored values. Render lays the children out in a table. A click raises OnListSorterChanged
 * with the current selections and writes them back to the cookie. The PageSize, SortField and
 * SortDirection getters prefer the live dropdown selection and otherwise fall back to the cookie
 * values or the defaults.
 */
using System;
using System.Web;
using System.Data.SqlClient;
using System.Web.UI;
using System.Web.UI.WebControls;
using PellaLor.Enterprise.Web.Controls;
using PellaLor.Enterprise.Web.Text;

namespace PellaLor.Enterprise.Administration.Controls
{
	public class ListSorter : WebControl
	{
		ExImageButton btnUpdate;
		DropDownList ddlFields;
		DropDownList ddlCount;
		DropDownList ddlDir;
		int _langID = TextResourceBase.DEFAULT_LANGUAGE;

		/// <summary>
		/// Passed as is to GetCurrentLanguage in OnInit, so -1 applies unless a caller sets
		/// UserGroupID first.
		/// </summary>
		int _userGroupID = -1;

		// fields
		string[] _sortFields;

		// text
		internal static readonly string TEXT_SECTION = "ListSorter";
		/// <summary>
		/// Slot 0 is null so that indexes 1 to 5 line up with the text IDs passed to GetText.
		/// </summary>
		internal static readonly string[] TEXT = new string[] {
																 null,
                                                                 "Sort direction",
                                                                 "Sort by",
                                                                 "Page entry count",
                                                                 "Sort list",
                                                                 "Update"
															 };
		private string _sortDirectoryTxt = "Sort direction";
		private string _sortByTxt = "Sort by";
		private string _pageEntryCountTxt = "Page entry count";
		private string _updateButtonTxt = "Update";
		private string _title = "Sort list";

		// selected values
		private string _selectedSortField = "";
		private int _selectedPageCount = 20;
		private string _selectedSortDirection = "DESC";


		public ListSorter()
		{
			btnUpdate = new ExImageButton();
			btnUpdate.ID = "btnUpdate";
			this.Controls.Add(btnUpdate);

			ddlFields = new DropDownList();
			this.Controls.Add(ddlFields);

			ddlCount = new DropDownList();
			this.Controls.Add(ddlCount);

			ddlDir = new DropDownList();

			this.Controls.Add(ddlDir);

			//
			// load selected values from cookies
			string strPageName = HttpContext.Current.Request.Url.AbsolutePath;
			// Keeps only the lower-cased file name, so "/admin/Users.aspx" becomes "users.aspx".
			// With no slash, LastIndexOf gives -1 and the whole path is kept.
			strPageName = strPageName.Substring(strPageName.LastIndexOf("/") + 1).ToLower();

			// Without the cookie the defaults stay: 20 entries, an empty sort field and "DESC".
			if (HttpContext.Current.Request.Cookies[strPageName] != null) 
			{
				string strTmp = HttpContext.Current.Request.Cookies[strPageName].Value;
				string[] arrTmp = strTmp.Split('|');

				// Split always returns at least one element, so this check always passes.
				if (arrTmp.Length > 0) 
				{
					try 
					{
						// The value of the assignment is arrTmp[0], and that is what gets
						// converted. A non-numeric entry throws, is swallowed, and 20 remains.
						_selectedPageCount = Convert.ToInt32(ddlCount.SelectedValue = arrTmp[0]);
					} 
					catch 
					{
					}
				}

				if (arrTmp.Length > 1) 
				{
					try 
					{
						_selectedSortField = ddlFields.SelectedValue = arrTmp[1];
					} 
					catch {}
				}

				if (arrTmp.Length > 2) 
				{
					try 
					{
						_selectedSortDirection = ddlDir.SelectedValue = arrTmp[2];
					} 
					catch {}
				}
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

		public int LanguageID
		{
			get
			{
				return _langID;
			}
			set
			{
				_langID = value;
			}
		} 

		public string UpdateButtonText
		{
			get
			{
				return _updateButtonTxt;
			}
			set
			{
				_updateButtonTxt = value;
			}
		}

		public string Title
		{
			get
			{
				return _title;
			}
			set
			{
				_title = value;
			}
		}

		/// <summary>
		/// Comma-separated entries, each either "value" or "value|label", for example "Name|Full
		/// name,Date".
		/// </summary>
		public string SortFields
		{
			get
			{
				return string.Join(",", _sortFields);
			}
			set
			{
				_sortFields = value.Split(',');
			}
		}

		#region action events
		/// <summary>
		/// A result of -1 comes from the "All" entry.
		/// </summary>
		public int PageSize
		{
			get
			{
				if (ddlCount != null && ddlCount.SelectedValue != "")
                    return Convert.ToInt32(ddlCount.SelectedValue);
				return _selectedPageCount;
			}
		}

		public string SortField
		{
			get
			{
				if (ddlFields != null && ddlFields.SelectedValue != "")
					return ddlFields.SelectedValue;

				// No dropdown choice and no cookie value: take the value part of the first
				// configured entry, so "Name|Full name,Date" gives "Name".
				if (_selectedSortField == "") 
				{
					if (_sortFields.Length > 0) 
					{
						if (_sortFields[0].IndexOf("|") > -1)
							return _sortFields[0].Split('|')[0];

						return _sortFields[0];
					}

					return "";
				}

				return _selectedSortField;
			}
		}

		public string SortDirection
		{
			get
			{
				if (ddlDir != null && ddlDir.SelectedValue != "") 
				{
					return ddlDir.SelectedValue;
				}

				return _selectedSortDirection;
			}
		}
		#endregion

		protected override void OnInit(EventArgs e)
		{
			base.OnInit (e);

			// The handler is attached in OnInit, which comes before postback events are
			// dispatched, so the button's click can reach it.
			btnUpdate.Click += new EventHandler(btnUpdate_Click);

			// get current language
			_langID = PellaLor.Enterprise.Administration.DataFunctions.GetCurrentLanguage(
                                                   Page, _userGroupID);

			// load from database
			TextResource.GetText(ref _sortDirectoryTxt, _langID, 
                                 TEXT_SECTION, 1, TEXT[1]);
			TextResource.GetText(ref _sortByTxt, _langID, 
                                 TEXT_SECTION, 2, TEXT[2]);
			TextResource.GetText(ref _pageEntryCountTxt, _langID, 
                                 TEXT_SECTION, 3, TEXT[3]);
			TextResource.GetText(ref _title, _langID, 
                                 TEXT_SECTION, 4, TEXT[4]);
			// The button control itself is passed for entry 5, not the UpdateButtonText field.
			TextResource.GetText(ref btnUpdate, _langID, 
                                 TEXT_SECTION, 5, TEXT[5]);

		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender (e);

			// The items are added only on the first request. On postbacks the lists keep their
			// items through view state.
			if (!Page.IsPostBack) 
			{
				// initialize dropdown lists
				ddlCount.Items.Add(new ListItem("10", "10"));
				ddlCount.Items.Add(new ListItem("20", "20"));
				ddlCount.Items.Add(new ListItem("30", "30"));
				ddlCount.Items.Add(new ListItem("40", "40"));
				ddlCount.Items.Add(new ListItem("50", "50"));
				// The value -1 reaches PageSize and the event as the page count for "All".
				ddlCount.Items.Add(new ListItem("All", "-1"));

				// initialize fields list
				foreach (string strField in _sortFields) 
				{
					if ("" != strField.Trim()) 
					{
						if (strField.IndexOf("|") > -1) 
						{
							// The label becomes the display text and the value part becomes the
							// item value. This branch does not trim, unlike the else branch.
							ddlFields.Items.Add(new ListItem(strField.Split('|')[1], strField.Split('|')[0]));
						} 
						else 
						{
							ddlFields.Items.Add(new ListItem(strField.Trim(), strField.Trim()));
						}
					}
				}

				// default value
				if (_selectedSortField == "")
					_selectedSortField = ddlFields.Items.Count > 0 ? ddlFields.Items[0].Value : "";

				ddlDir.Items.Add(new ListItem("Ascending", "ASC"));
				ddlDir.Items.Add(new ListItem("Descending", "DESC"));

				// set selected  values
				try 
				{
					ddlCount.SelectedValue = _selectedPageCount.ToString();
					ddlFields.SelectedValue = _selectedSortField;
					ddlDir.SelectedValue = _selectedSortDirection;
				} 
				catch {}


			}
		}

		/// <summary>
		/// The children are rendered explicitly inside table cells. base.Render is not called, so
		/// the control's own outer tag is not written.
		/// </summary>
		protected override void Render(HtmlTextWriter writer)
		{
			writer.Write("<table border=\"0\" cellspacing=\"0\" cellpadding=\"1\" width=\"100%\">");
			writer.Write("<tr><td colspan=\"2\"><span class=\"WorkSpaceSubjectTxt\">{0}</span><br/>&nbsp;</td></tr>", _title);

			writer.Write("<tr><td nowrap=\"true\">" + _pageEntryCountTxt + ":</td><td width=\"60%\">");
			ddlCount.RenderControl(writer);
			writer.Write("</td></tr><tr><td>{0}:</td><td width=\"60%\">", _sortByTxt);
			ddlFields.RenderControl(writer);
			writer.Write("</td></tr><tr><td>{0}:</td><td width=\"60%\">", _sortDirectoryTxt);
			ddlDir.RenderControl(writer);
			writer.Write("</td></tr><tr><td>&nbsp;</td><td valign=\"bottom\" height=\"25\" align=\"left\">");
			btnUpdate.RenderControl(writer);
			writer.Write("</td></tr></table>");
		}

		/// <summary>
		/// The event is raised before the cookie is written, and the handler receives the page
		/// count already converted to an int.
		/// </summary>
		private void btnUpdate_Click(object sender, EventArgs e)
		{
			// release event
			if (OnListSorterChanged != null) 
			{
				OnListSorterChanged(this, Convert.ToInt32(ddlCount.SelectedValue), ddlFields.SelectedValue, ddlDir.SelectedValue);
			}

			// save current settings in cookie
			// set cookies
			string strPageName = this.Page.Request.Url.AbsolutePath;
			strPageName = strPageName.Substring(strPageName.LastIndexOf("/") + 1).ToLower();

			// The name is derived the same way as in the constructor, so the next request to this
			// page reads back a value such as "30|Name|ASC".
			HttpCookie cookie = new HttpCookie(strPageName, 
											   ddlCount.SelectedValue + "|" + ddlFields.SelectedValue + "|" + ddlDir.SelectedValue);
			// DateTime.MaxValue makes the cookie persistent instead of ending with the browser
			// session.
			cookie.Expires = DateTime.MaxValue;

			Page.Response.Cookies.Add(cookie);
		}
		/// <summary>
		/// Listeners receive the sender, the page count, the sort field and the sort direction.
		/// </summary>
		public event ListSorterChanged OnListSorterChanged;
	}
}
