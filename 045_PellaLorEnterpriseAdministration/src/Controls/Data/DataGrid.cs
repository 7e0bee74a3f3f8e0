/*
 * Abstract base for administration grids. Subclasses pass default per-column states and implement
 * CreateColumns, building columns from the nested template classes. InitializeComponent, called
 * from OnInit, chooses between the defaults and the ColumnStates value before columns are created,
 * and that value is kept in ViewState. NextCtrlID hands out sequential suffixes for control IDs
 * created inside templates, and DataBind resets it so each binding numbers from zero. The
 * templates read the parent grid's NextCtrlID and AdministrationState while they instantiate
 * controls and bind data.
 */
using System;
using System.Data;
using System.Drawing;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using PellaLor.Enterprise.Web.Controls;
using PellaLor.Enterprise.Web.Text;

namespace PellaLor.Enterprise.Administration.Controls.Data {
	public abstract class DataGrid : System.Web.UI.WebControls.DataGrid {

		#region CONSTRUCTORS
		/// <summary>
		/// The public parameterless constructor always throws, so a grid can only be built by a
		/// subclass through the protected constructor that supplies default states.
		/// </summary>
		public DataGrid() { throw new Exception("Please use DataGrid(ColumnState[] defaultColumnStates) constructor"); }
		protected DataGrid(ColumnState[] defaultColumnStates) { _columnStates = defaultColumnStates; }
		#endregion CONSTRUCTORS

		#region Getters & Setters
		public bool AdministrationState { get { return _administrationState; } set { _administrationState = value; } }
		/// <summary>
		/// Post-increment returns the current value and then advances it, so consecutive calls give
		/// 0, 1, 2 until DataBind resets the counter.
		/// </summary>
		public int NextCtrlID { get { return _ctrlIDCounter++; } }

		/// <summary>
		/// User group identifier
		/// </summary>
		public int UserGroupID  {
			get { return _userGroupID; }
			set { _userGroupID = value; }
		}

		public int LanguageID {
			get { return _languageID; }
			set { _languageID = value; }
		}
        
		/// <summary>
		/// The getter prefers a ViewState copy when one exists and refreshes the field from it. The
		/// setter writes both the field and ViewState so they stay in step.
		/// </summary>
		public ColumnState[] ColumnStates {
			get {
				object colStates = ViewState["ColumnStates"];
				if(colStates != null)
					_columnStates = colStates as ColumnState[];
				return _columnStates;
			}
			set {
				_columnStates = value;
				ViewState["ColumnStates"] = _columnStates;
			}
		}

		/// <summary>
		/// An idx outside the ColumnStates array throws.
		/// </summary>
		public ColumnState GetColumnState(int idx) { return ColumnStates[idx]; }

		/// <summary>
		/// Writes the new state back through the ColumnStates setter so ViewState holds it. The
		/// column is updated only when _columnsCreated is set and the column at idx is a
		/// TemplateColumn whose item template is a CDataGridTemplate. Only HIDDEN hides the column,
		/// ENABLED and DISABLED show it, and INVISIBLE leaves visibility as it was.
		/// </summary>
		public void SetColumnState(int idx, ColumnState state) {
			_columnStates[idx] = state;
			ColumnStates = _columnStates;
			if(_columnsCreated) {
				object col = this.Columns[idx];
				if(col is TemplateColumn && ((TemplateColumn)col).ItemTemplate is CDataGridTemplate) {
					((CDataGridTemplate)((TemplateColumn)col).ItemTemplate).CurrentColumnState = state;
					switch(state) {
						case ColumnState.ENABLED: ((TemplateColumn)col).Visible = true; break;
						case ColumnState.DISABLED: ((TemplateColumn)col).Visible = true; break;
						case ColumnState.HIDDEN: ((TemplateColumn)col).Visible = false; break;
					}
				}
			}
		}
		#endregion Getters & Setters

		public abstract void CreateColumns();

		#region Implementing Methods
		 /// <summary>
		 /// InitializeComponent runs before the base OnInit raises Init, so states and columns are
		 /// already set up when Init handlers see the grid.
		 /// </summary>
		 protected override void OnInit(EventArgs e) { InitializeComponent(); base.OnInit(e);  }

		/// <summary>
		/// On first load the defaults are stored into ViewState. On postback the field is read back
		/// through ColumnStates, which keeps the current field if ViewState holds nothing. Columns
		/// are created only after this.
		/// </summary>
		protected virtual  void InitializeComponent() {
			if(!this.Page.IsPostBack)   ColumnStates = _columnStates;
			else                        _columnStates = ColumnStates;
			CreateColumns();
		}

		/// <summary>
		/// Resolves the language for _userGroupID, applies fixed layout, paging and style settings,
		/// and empties Columns so a subclass can add its own columns from scratch.
		/// </summary>
		protected void InitializeColumns() {
			_languageID = DataFunctions.GetCurrentLanguage(this.Page, _userGroupID);

			this.AutoGenerateColumns = false;
			this.CellPadding = 0;
			this.CellSpacing = 1;
			this.AllowPaging = true;
			this.AllowSorting = true;
			this.GridLines = System.Web.UI.WebControls.GridLines.Horizontal;
			this.BorderWidth = new Unit("0px");
			this.Width = new Unit("100%");
			this.AlternatingItemStyle.CssClass = "alt";
			this.AlternatingItemStyle.BackColor = Color.FromArgb(218, 214, 191);
			this.HeaderStyle.Font.Bold = true;
			this.HeaderStyle.CssClass = "h";
			this.HeaderStyle.BackColor = Color.FromArgb(153, 204, 255);
			this.PagerStyle.Mode = PagerMode.NumericPages;
			this.PagerStyle.Font.Bold = true;
			this.PagerStyle.Position = PagerPosition.Bottom;
			this.PagerStyle.HorizontalAlign = HorizontalAlign.Left;
			// The numeric pager shows at most 10 page links at a time.
			this.PagerStyle.PageButtonCount = 10;
			this.Columns.Clear();
		}

		/// <summary>
		/// Resetting the counter makes template IDs restart on every bind, for example
		/// _btnExImageButton0, _btnExImageButton1 and so on.
		/// </summary>
		public override void DataBind() {
			_ctrlIDCounter = 0;
			base.DataBind();
		}
		#endregion Implementing Methods

		protected int _languageID = TextResourceBase.DEFAULT_LANGUAGE;
		protected int _userGroupID = -1;
		protected bool _columnsCreated = false;
		protected ColumnState[] _columnStates = null;
		protected int _ctrlIDCounter = 0;
		protected bool _administrationState = true;

		#region CONSTANTS, VARIABLES, DATA MEMBERS, EVENTS & DELEGATES
		/// <summary>
		/// Values are indexed per column in the same order as Columns, which is how SetColumnState
		/// matches them.
		/// </summary>
		public enum ColumnState { ENABLED, DISABLED, HIDDEN, INVISIBLE }
		#endregion CONSTANTS, VARIABLES, DATA MEMBERS, EVENTS & DELEGATES

		#region NESTED
		/// <summary>
		/// Base for per-cell templates. It keeps the parent grid, the column's current state, and
		/// an optional CtrlID prefix that subclasses use in place of a default when naming the
		/// controls they create.
		/// </summary>
		protected abstract class CDataGridTemplate: ITemplate {
			public CDataGridTemplate() { }
			public CDataGridTemplate(DataGrid parentDataGrid) { _dgParent = parentDataGrid; }
			#region Getters & Setters
			public DataGrid ParentDataGrid { get { return _dgParent; } set { _dgParent = value; } }
			public ColumnState CurrentColumnState { get { return _columnState;  } set { _columnState = value; } }
			public string CtrlID { get { return _ctrlID; } set { _ctrlID = value; } }
			#endregion Getters & Setters
			
			#region Implementing Methods
			public abstract void InstantiateIn(Control container);
			#endregion Implementing Methods

			#region VARIABLES
			private ColumnState _columnState = ColumnState.ENABLED;
			private string _ctrlID = null;
				
			private DataGrid _dgParent = null;
			#endregion VARIABLES

			/// <summary>
			/// FormatStringForHTML
			/// </summary>
			/// <param name="str">string (not null)</param>
			/// <returns>string</returns>
			protected string FormatStringForHTML(string str) { return HttpUtility.HtmlEncode(str); }
		}

		protected class CImageHeaderTemplate: ITemplate {
			public CImageHeaderTemplate(string imgSrc) { _imgSrc = imgSrc; }
			public CImageHeaderTemplate(string imgSrc, string alt) { _imgSrc = imgSrc; _alt = alt; }

			#region Implementing Methods
			public virtual void InstantiateIn(Control container) {
				// The alt attribute is written only when _alt is non-empty. For example, ("x.gif",
				// "Edit") renders <img src="x.gif" border="0" alt="Edit"/>.
				container.Controls.Add(new LiteralControl(string.Format("<img src=\"{0}\" border=\"0\"{1}/>", _imgSrc, (_alt != "") ? " alt=\"" + _alt + "\"": "")));
			}
			#endregion Implementing Methods

			private string _imgSrc = "";
			private string _alt = "";
		}

		protected class CImageHeaderTemplateExtended: CImageHeaderTemplate {
			public CImageHeaderTemplateExtended(string imgSrc, string alt, Control ctrl): base(imgSrc, alt) { _ctrl = ctrl; }
			#region Implementing Methods
			/// <summary>
			/// The supplied control is added before the image, so it renders first.
			/// </summary>
			public override void InstantiateIn(Control container) {
				container.Controls.Add(_ctrl);
				base.InstantiateIn(container);
			}
			#endregion Implementing Methods
			private Control _ctrl = null;
		}

		protected abstract class CTemplateExImageButton: CDataGridTemplate {			
			public CTemplateExImageButton(string text, EventHandler evtHandler, bool enabled, DataGrid parentDataGrid): base(parentDataGrid) {
				_text = text;
				_enabled = enabled;
				_evtHandler = evtHandler;
			}
			#region Getters & Setters
			protected abstract string GetCommandArgument(ref DataRow dr);
			#endregion Getters & Setters

			#region Implementing Methods
			/// <summary>
			/// The ID is the CtrlID prefix or _btnExImageButton, followed by the grid's next
			/// counter value, which keeps IDs distinct within one binding. With no parent grid, the
			/// prefix is used alone.
			/// </summary>
			public override void InstantiateIn(Control container) {
				ExImageButton btn = new ExImageButton();
				btn.Text = _text;
				if(_evtHandler != null) btn.Click += _evtHandler;
				btn.Enabled = _enabled;
				btn.ID = ((CtrlID != null)? CtrlID: "_btnExImageButton") + ((ParentDataGrid != null) ? Convert.ToString(ParentDataGrid.NextCtrlID): "");
				btn.DataBinding += new EventHandler(OnDataBinding);
				container.Controls.Add(btn);
			}
			/// <summary>
			/// Runs for each row during binding. The button is enabled only when both the template
			/// flag and the grid's AdministrationState are true, and the subclass derives
			/// CommandArgument from the row. The cast requires the grid to be bound to DataRow
			/// items.
			/// </summary>
			public virtual void OnDataBinding(object sender, EventArgs e) {
				ExImageButton btn = (ExImageButton)sender;
				btn.Enabled = _enabled && ParentDataGrid.AdministrationState;
				DataGridItem dgi = (DataGridItem)btn.NamingContainer;
				DataRow dr = (DataRow)dgi.DataItem;
				btn.CommandArgument = GetCommandArgument(ref dr);
			}
			#endregion Implementing Methods

			private string _text = "";
			private bool _enabled = true;
			
			private EventHandler _evtHandler;
		}

		protected abstract class CTemplateImageButton: CDataGridTemplate {
			public CTemplateImageButton(string imgUrl, ImageClickEventHandler evtHandler) { _imgUrl = imgUrl; _evtHandler = evtHandler; }
			
			#region Getters & Setters
			protected abstract string GetCommandArgument(ref DataRow dr);
			#endregion Getters & Setters

			#region Implementing Methods
			/// <summary>
			/// With no CtrlID, the first image after DataBind gets the ID img0.
			/// </summary>
			public override void InstantiateIn(Control container) {
				ImageButton imgBtn = new ImageButton();
				imgBtn.ImageUrl = _imgUrl;
				imgBtn.ID = ((CtrlID != null)? CtrlID: "img") + ((ParentDataGrid != null) ? Convert.ToString(ParentDataGrid.NextCtrlID): "");
				imgBtn.DataBinding += new EventHandler(OnDataBinding);
				if(_evtHandler != null) imgBtn.Click += _evtHandler;
				container.Controls.Add(imgBtn);
			}
			public virtual void OnDataBinding(object sender, EventArgs e) {
				ImageButton img = (ImageButton)sender;
				DataGridItem dgi = (DataGridItem)img.NamingContainer;
				DataRow dr = (DataRow)dgi.DataItem;
				img.CommandArgument = GetCommandArgument(ref dr);
			}
			#endregion Implementing Methods

			protected string _imgUrl = null;
			protected ImageClickEventHandler _evtHandler = null;
		}

		/// <summary>
		/// Passes no click handler, so the image only carries a CommandArgument and raises no Click
		/// through this template.
		/// </summary>
		protected abstract class CTemplateImage: CTemplateImageButton {
			public CTemplateImage(string imgUrl): base(imgUrl, null) { }
		}
		#endregion NESTED
	}
}
