/*
 * A single-select list box of user groups ("solutions"), showing each group's name with its ID as
 * the item value, sorted by the list's own sort. The list is built and filled during OnInit, so it
 * exists before Load and view state restore. Because it posts back automatically, a changed
 * selection raises OnSolutionChanged with the chosen group ID when the postback targets this
 * control.
 */
namespace PellaLor.Enterprise.Administration.Controls
{
	using System;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Runtime.CompilerServices;
	using PellaLor.Enterprise.Web.Controls;
	using PellaLor.Enterprise.Web.Text;

	/// <summary>
	///		List box for choosing a solution (user group).
	/// </summary>
	public class SolutionSelector : WebControl
	{
		new internal static readonly string TEXT_SECTION = "SEMSolutionSelector";
		new internal static readonly string[] TEXT =	//* TEXT_START *
			{
			};		//* TEXT_END *

		protected SortableListBox _lstSolutions = null;

		public SolutionSelector()
		{
		}

		protected void SolutionSelector_Load(object sender, System.EventArgs e)
		{
		}

		protected void BindData()
		{
			try
			{

				// Any exception while loading the groups is swallowed, which leaves the list empty
				// instead of failing the page.
				PellaLor.Enterprise.Data.UserGroupListEx ugl = DataInterface.GetUserGroups(true)  as PellaLor.Enterprise.Data.UserGroupListEx;

				if(null != ugl)	// the user groups are the solutions
				{
					foreach(PellaLor.Enterprise.Data.UserGroupList.UserGroupRow dr in ugl.UserGroup.Rows)
					{
						_lstSolutions.Items.Add(new ListItem(dr.name, Convert.ToString(dr.userGroupID)));
					}
					_lstSolutions.SortListBox();
				}
			}
			catch(Exception)
			{
			}
		}

		protected override void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}

		protected void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.SolutionSelector_Load);

			// make the table
			Table t = new Table();
			this._lstSolutions = new SortableListBox();
			this._lstSolutions.ID = this.ID + "_lstSolutions";
			this._lstSolutions.SelectionMode = ListSelectionMode.Single;
			this._lstSolutions.Width = new Unit(100);
			this._lstSolutions.Height = new Unit(200);
			this._lstSolutions.EnableViewState = true;
			this._lstSolutions.SelectedIndexChanged +=new EventHandler(_lstSolutions_SelectedIndexChanged);
			this._lstSolutions.AutoPostBack = true;
			t.CellPadding = 2;
			t.CellSpacing = 2;
			t.BorderWidth = 0;

			// make the first cell
			TableRow tr = new TableRow();
			TableCell tc = new TableCell();
			tc.Controls.Add(_lstSolutions);
			tr.Cells.Add(tc);

			// stick the rows in the table
			t.Rows.Add(tr);

			// and the tables to the control
			this.Controls.Add(t);

			this.BindData();
		}


		#region Public members

		/// <summary>
		/// SelectedUserGroupID gets or sets the user group ID of the selected solution, int.MinValue when none is selected.
		/// </summary>
		public int SelectedUserGroupID
		{
			get
			{
				// The value is parsed back from the item's string value, which BindData filled
				// from userGroupID.
				return this._lstSolutions.SelectedIndex != -1 ? Convert.ToInt32(this._lstSolutions.SelectedValue) : int.MinValue;
			}
			set 
			{
				int i = 0;
				string s = Convert.ToString(value);
				// The loop does not stop at a match, so the last item with the same value wins,
				// and a value with no matching item leaves the current selection unchanged.
				foreach(ListItem li in this._lstSolutions.Items)
				{
					if(li.Value == s)
					{
						this._lstSolutions.SelectedIndex = i;
					}
					++i;
				}
			}
		
		}


		#endregion

		#region Event handling

		public delegate void SolutionSelectorEventHandler(object sender, SolutionSelectorEventArgs e);

		public event SolutionSelectorEventHandler OnSolutionChanged;

		#endregion

		public class SolutionSelectorEventArgs : EventArgs
		{
			private int _userGroupID = -1;
			
			public SolutionSelectorEventArgs(int userGroupID)
			{
				_userGroupID = userGroupID;
			}

			public int UserGroupID
			{
				get{return this._userGroupID;}
			}
		}

		#region Event MakeSelection

		private void _lstSolutions_SelectedIndexChanged(object sender, EventArgs e)
		{
			if(OnSolutionChanged != null && Page.IsPostBack)
			{
				// check which is the button
				string targetID = Page.Request.Params.Get("__EVENTTARGET");
				// The list's change event can fire on any postback that carries a new selection,
				// so the event is raised only when the posting control's ID contains this
				// control's ID.
				if(targetID != null && targetID != String.Empty && targetID.IndexOf(this.ID) != -1)
				{
					OnSolutionChanged(sender, new SolutionSelectorEventArgs(Convert.ToInt32(this._lstSolutions.SelectedValue)));
				}
			}
		}

		#endregion
	}
}
