/*
 * Lists hosted user groups in up to seven columns: a hidden ID, a green or red state image, name,
 * domains, user count, a button that opens a configuration dialog, and a suspend or revive button.
 * Each column is gated by one of seven column-state slots. Row templates read the suspended field:
 * 0 means active, and any other value hides the configure button, shows a suspended label instead
 * of a count and flips the state button. Dialog results and button clicks become the grid's update
 * and delete commands, carrying parsed form data or a user group ID for the page to handle.
 */
using System;
using System.Data;
using System.Collections.Specialized;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using PellaLor.Enterprise.Tools;
using PellaLor.Enterprise.Web.Controls;


namespace PellaLor.Enterprise.Administration.Controls.Data {
	public class DataGridHostedUserGroups : DataGrid {
		private static readonly string TEXT_SECTION = "SEMDataGridHostedUserGroups";

		/// <summary>
		/// Entries 0 to 4 are header texts. Entry 5 is the label shown in the user count cell for
		/// suspended groups.
		/// </summary>
		private static readonly string[] TEXT = new string[] {
																 "Name",
																 "Domains",
																 "User count",
																 "Configure Solution",
																 "State",
																 "Suspended"
															 };

		/// <summary>
		/// Created only when the configuration column is visible, so it stays null if that slot is
		/// HIDDEN.
		/// </summary>
		protected DialogConfigureUserGroup _dlgConfigureUserGroup = null;
		protected DialogMessageBox _dlgMsgBox = null;


		
		
		/// <summary>
		/// Seven slots, one for each column block in CreateColumns, in order.
		/// </summary>
		public DataGridHostedUserGroups():base(new ColumnState[7]) {			
		}


		/// <summary>create the colums to add the feature to remove certain columns in future releases.</summary>
		public override void CreateColumns() {

			InitializeColumns();

			// Alternating rows get plain white with no CSS class, so every row looks the same.
			this.AlternatingItemStyle.CssClass = "";
			this.AlternatingItemStyle.BackColor = System.Drawing.Color.FromArgb(255, 255, 255);

			this.CellPadding = 4;
			this.CellSpacing = 1;
			int col = 0;

			// col++ advances for every block, so each slot keeps its column even when earlier
			// columns are hidden.
			if (_columnStates[col++] != ColumnState.HIDDEN) {
				// userGroupID
				BoundColumn boundCol = new BoundColumn();

				// The column is added but not rendered, so the ID is part of the grid's columns
				// without being shown.
				boundCol.Visible = false;
				boundCol.DataField = "userGroupID";

				this.Columns.Add(boundCol);
			}

			if (_columnStates[col++] != ColumnState.HIDDEN) {
				// state
				TemplateColumn tempCol = new TemplateColumn();
				tempCol.ItemStyle.HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Center;
				// Shows the first image when the row's suspended field is 0, and the second image
				// otherwise.
				tempCol.ItemTemplate = new CTemplateStateImage("images/bullet_ball_green.gif", "images/bullet_ball_red.gif");

				this.Columns.Add(tempCol);
			}

			if (_columnStates[col++] != ColumnState.HIDDEN) {
				// name
				BoundColumn boundCol = new BoundColumn();

				boundCol.Visible = true;
				boundCol.DataField = "name";				
				boundCol.HeaderText = Web.Text.TextResourceBase.GetText(_languageID, TEXT_SECTION, 0, TEXT[0]);

				this.Columns.Add(boundCol);
			}

            if (_columnStates[col++] != ColumnState.HIDDEN)
            {
				// domains
				TemplateColumn tempCol = new TemplateColumn();
				tempCol.HeaderText = Web.Text.TextResourceBase.GetText(_languageID, TEXT_SECTION, 1, TEXT[1]);
				tempCol.ItemStyle.HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Left;
				tempCol.ItemTemplate = new CTemplateDomains();

				this.Columns.Add(tempCol);
			}

			if (_columnStates[col++] != ColumnState.HIDDEN) {
				// user count
				TemplateColumn tempCol = new TemplateColumn();

				tempCol.HeaderText = Web.Text.TextResourceBase.GetText(_languageID, TEXT_SECTION, 2, TEXT[2]);
				tempCol.ItemStyle.HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Left;
				// The suspended label (TEXT index 5) is passed in so that suspended groups show it
				// in place of a count.
				tempCol.ItemTemplate = new CTemplateUserCount(
					Web.Text.TextResourceBase.GetText(_languageID, TEXT_SECTION, 5, TEXT[5]));

				this.Columns.Add(tempCol);
			}

			if (_columnStates[col++] != ColumnState.HIDDEN) {
				// solution configuration

				// create dialog
				this._dlgConfigureUserGroup = new DialogConfigureUserGroup();
				this._dlgConfigureUserGroup.ID = "_dlgConfigureUserGroup";
				this._dlgConfigureUserGroup.Resizable = true;
				this._dlgConfigureUserGroup.HandlerNameValue = "DialogConfigureUserGroupPage";
				this._dlgConfigureUserGroup.WindowHeight = Unit.Pixel(400);
				this._dlgConfigureUserGroup.WindowWidth = Unit.Pixel(580);
				this._dlgConfigureUserGroup.UserGroupID = "{USERGROUPID}";
				this._dlgConfigureUserGroup.DialogClosed += new DialogResultEventHandler(_dlgConfigureUserGroup_DialogClosed);

				// table cell column
				TemplateColumn tempCol = new TemplateColumn();

				tempCol.HeaderTemplate = new DataGrid.CImageHeaderTemplateExtended("images/userinfoHeader.gif", "", this._dlgConfigureUserGroup);
				tempCol.HeaderStyle.HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Center;
				tempCol.ItemStyle.HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Center;
				// Row buttons receive the dialog's ID string, so the ID must be set before this
				// line.
				tempCol.ItemTemplate = new CTemplateConfigureUserGroup(this._dlgConfigureUserGroup.ID, 
					Web.Text.TextResourceBase.GetText(_languageID, TEXT_SECTION, 3, TEXT[3]));

				this.Columns.Add(tempCol);
			}

			if (_columnStates[col++] != ColumnState.HIDDEN) {
				// state change
				TemplateColumn tempCol = new TemplateColumn();

				tempCol.HeaderText = Web.Text.TextResourceBase.GetText(_languageID, TEXT_SECTION, 4, TEXT[4]);
				tempCol.HeaderStyle.HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Center;
				tempCol.ItemStyle.HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Center;
				// The button text is the literal "Suspend" or "Revive", and clicks go to
				// _btnStateChangedUserGroup_Click.
				tempCol.ItemTemplate = new CTemplateStateUserGroup("Suspend", "Revive",
					_btnStateChangedUserGroup_Click, 
					true, this);

				this.Columns.Add(tempCol);
			}

			this._columnsCreated = true;
		}

		
		/// <summary>
		/// Reads the dialog result string. "DELETE:&lt;id&gt;" raises a delete command for that ID.
		/// A result starting with SAVE, CREATE or OVERWRITE, followed by a colon and key=value
		/// pairs joined by '&amp;', raises an update command. Its name is the text before the first
		/// colon and its argument is a StringDictionary of the pairs. Results with no colon, or
		/// with any other prefix, are ignored.
		/// </summary>
		public void _dlgConfigureUserGroup_DialogClosed(object sender, DialogResultEventArgs e) {

			if (e.Results.StartsWith("DELETE")) {
				int pos = e.Results.IndexOf(":");

				if (pos != -1) {
					// delete user
					DeleteUserGroup(System.Convert.ToInt32(e.Results.Substring(pos+1)), true);
				}

			} else if (e.Results.StartsWith("SAVE") || e.Results.StartsWith("CREATE") || e.Results.StartsWith("OVERWRITE")) {
				int pos = e.Results.IndexOf(":");

				if (pos != -1) {
					string action = e.Results.Substring(0, pos);
					StringDictionary data = new StringDictionary();

					string[] dummyArray;
					// For "CREATE:a=..&b=.." this loop runs twice and fills keys a and b. Each
					// value is hex text turned into bytes and read as ASCII.
					foreach (string s in e.Results.Substring(pos+1).Split('&')) {
						// splits the posted data
						dummyArray = s.Split('=');
						data[dummyArray[0]] = System.Text.Encoding.ASCII.GetString(CommonFunc.ConvertHexStringToBytes(dummyArray[1]));
					}

					// The item argument is null. Handlers must take the action from the command
					// name and the data from the command argument, not from a grid row.
					this.OnUpdateCommand(new DataGridCommandEventArgs(null, this, 
						new CommandEventArgs(action, data)));
				}
			}
		}

		// **************** events ****************

		public event System.EventHandler ForceUpdate;

		/// <summary>
		/// CommandArgument is "Delete:&lt;id&gt;" or "Revive:&lt;id&gt;", as set by
		/// CTemplateStateUserGroup. For example, "Revive:12" gives userGroupID 12 and a "Revive"
		/// command.
		/// </summary>
		private void _btnStateChangedUserGroup_Click(object sender, System.EventArgs e) {
			ExImageButton btn = (sender as ExImageButton);

			if (btn != null) {
				int sepPos = btn.CommandArgument.IndexOf(":");
				string commandName = btn.CommandArgument.Substring(0, sepPos);
				int userGroupID = System.Convert.ToInt32(btn.CommandArgument.Substring(sepPos+1));
				DeleteUserGroup(userGroupID, commandName == "Delete");
			}
		}

		/// <summary>
		/// Raises the grid's delete command named "Delete" or "Revive", with the ID as the
		/// argument. An ID of -1 raises nothing.
		/// </summary>
		private void DeleteUserGroup(int userGroupID, bool isSuspend) {
			if (userGroupID != -1) {
				this.OnDeleteCommand(new DataGridCommandEventArgs(null, this,
					new CommandEventArgs(isSuspend ? "Delete" : "Revive", userGroupID)));
			}
		}

		// **************** templates ****************

		// *** domain
		private class CTemplateDomains : DataGrid.CDataGridTemplate {
			public CTemplateDomains() {
			}

			public override void InstantiateIn(Control container) {
				LiteralControl cbState = new LiteralControl();

				cbState.DataBinding += new System.EventHandler(OnDataBinding);

				container.Controls.Add(cbState);
			}

			/// <summary>
			/// The cast needs bound items to be DataRow, not DataRowView as the log grids expect.
			/// </summary>
			public void OnDataBinding(Object sender, System.EventArgs e) {
				LiteralControl cbState = (LiteralControl)sender;
				DataGridItem container = (DataGridItem)cbState.NamingContainer;
				DataRow dr = (DataRow)container.DataItem;

				// LiteralControl writes its text unencoded, so semicolons become line breaks:
				// "a.com;b.com" renders as two lines.
				cbState.Text = System.Convert.ToString(dr["domains"]).Replace(";", "<br/>");
			}
		}

		// *** user count
		private class CTemplateUserCount : DataGrid.CDataGridTemplate {
			private string _suspendedText	= "";

			public CTemplateUserCount(string suspendedText) {
				_suspendedText = suspendedText;
			}

			public override void InstantiateIn(Control container) {
				LiteralControl lblCount = new LiteralControl();

				lblCount.DataBinding += new System.EventHandler(OnDataBinding);

				container.Controls.Add(lblCount);
			}

			/// <summary>
			/// Calls DataInterface.GetUserList on every row bind. It then counts the rows of the
			/// first table whose UserGroupID equals this row's userGroupID; for example, three
			/// matching users give "3".
			/// </summary>
			public void OnDataBinding(Object sender, System.EventArgs e) {
				LiteralControl lblCount = (LiteralControl)sender;
				DataGridItem container = (DataGridItem)lblCount.NamingContainer;
				DataSet ds = DataInterface.GetUserList(true);
				DataRow dr = (DataRow)container.DataItem;

				// Active groups (suspended 0) get a count. Any other value shows the suspended
				// label in italics.
				if (System.Convert.ToInt32(dr["suspended"]) == 0) {
					lblCount.Text = ds.Tables[0].Select("UserGroupID=" + System.Convert.ToInt32(dr["userGroupID"])).Length.ToString();
				} else {
					lblCount.Text = "<i>" + _suspendedText + "</i>";
				}
			}
		}

		// *** configure columns
		private class CTemplateConfigureUserGroup : DataGrid.CDataGridTemplate {
			/// <summary>
			/// The ID of the dialog the button opens, and the button's alternate text.
			/// </summary>
			protected string _dialogToOpen = "";
			protected string _alt = "";

			public CTemplateConfigureUserGroup(string dialogToOpen) {
				_dialogToOpen = dialogToOpen;
			}

			public CTemplateConfigureUserGroup(string dialogToOpen, string alt) {
				_dialogToOpen = dialogToOpen;
				_alt = alt;
			}

			public override void InstantiateIn(Control container) {
				DialogConfigureUserGroupOpenButton img = new DialogConfigureUserGroupOpenButton();
				img.DialogToOpen = _dialogToOpen;
				img.DataBinding += new System.EventHandler(OnDataBinding);

				container.Controls.Add(img);
			}

			public virtual void OnDataBinding(Object sender, System.EventArgs e) {
				DialogConfigureUserGroupOpenButton img = (DialogConfigureUserGroupOpenButton)sender;
				DataGridItem container = (DataGridItem)img.NamingContainer;
				DataRow dr = (DataRow)container.DataItem;

				img.UserGroupID = System.Convert.ToString(dr["userGroupID"]);
				img.Alt = _alt;
				// Only active groups (suspended 0) show the configure button.
				img.Visible = (System.Convert.ToInt32(dr["suspended"]) == 0);
			}
		}

		private class CTemplateStateUserGroup : DataGrid.CTemplateExImageButton {
			private string _suspendText	= "";
			private string _reviveText	= "";

			public CTemplateStateUserGroup(string suspendText, string reviveText, System.EventHandler evtHandler, bool enabled, DataGrid parentDataGrid):base(suspendText, evtHandler, enabled, parentDataGrid) {
				this._suspendText = suspendText;
				this._reviveText = reviveText;
			}

			public override void OnDataBinding(Object sender, System.EventArgs e) {
				ExImageButton img = (ExImageButton)sender;
				DataGridItem container = (DataGridItem)img.NamingContainer;
				DataRow dr = (DataRow)container.DataItem;
				// True when the suspended field is 0. Such rows get the "Delete" command and the
				// suspend text; all other rows get "Revive" and the revive text.
				bool suspended = (System.Convert.ToInt32(dr["suspended"]) == 0);

				img.CommandArgument = (suspended ? "Delete" : "Revive") + ":" + this.GetCommandArgument(ref dr);
				img.Text = suspended ? this._suspendText : this._reviveText;
				// Rows whose userGroupID is -1 hide the button, which matches DeleteUserGroup
				// ignoring -1.
				if (this.GetCommandArgument(ref dr) == "-1") {
					img.Visible = false;
				}
			}

			/// <summary>
			/// Supplies the userGroupID that follows the colon in the command argument.
			/// </summary>
			protected override string GetCommandArgument(ref DataRow dr) {
				return System.Convert.ToString(dr["userGroupID"]);
			}
		}

		private class CTemplateStateImage : DataGrid.CTemplateImage {
			private string _enabledImgUrl	= null;
			private string _disabledImgUrl	= null;

			public CTemplateStateImage(string enabledImgUrl, string disabledImgUrl):base(enabledImgUrl) {
				this._enabledImgUrl = enabledImgUrl;
				this._disabledImgUrl = disabledImgUrl;
				this.CtrlID = "_imgState";
			}

			/// <summary>
			/// Picks the image URL from the suspended field: 0 selects the enabled image, and any
			/// other value selects the disabled one.
			/// </summary>
			public override void OnDataBinding(Object sender, System.EventArgs e) {
				ImageButton img = (ImageButton)sender;
				DataGridItem container = (DataGridItem)img.NamingContainer;
				DataRow dr = (DataRow)container.DataItem;
				bool enabled = (System.Convert.ToInt32(dr["suspended"]) == 0);

				img.ImageUrl = enabled ? this._enabledImgUrl : this._disabledImgUrl;
			}

			protected override string GetCommandArgument(ref DataRow dr) {
				return System.Convert.ToString(dr["suspended"]);
			}
		}
	}
}
