using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Reflection;

namespace PellaLor.Common.Web.Controls.Data
{
	/// <summary>
	/// DataGrid web control
	/// </summary>
	public abstract class DataGrid : System.Web.UI.WebControls.DataGrid
	{
		protected int _languageID = 2057;
		protected Guid _usergroupID = PluginUsergroupConstants.DEFAULT_USERGROUPID;
		protected bool _administrationState = true;

		protected string _backgroundCSSClass = "workspace";

		protected bool _columnsCreated = false;
		protected ColumnState[] _columnStates = null;
		private int _step = 1;

		private const int MAX_SORTABLE_COLUMNS_NUMBER = 4;

		private readonly Dictionary<string, Controls.SortableColumn> _sortableColumnsDictionary = new Dictionary<string, Controls.SortableColumn>(MAX_SORTABLE_COLUMNS_NUMBER);

		private DataPager _dataPager = null;

		/// <summary>
		/// State of a column
		/// </summary>
		public enum ColumnState
		{
			ENABLED = 0,
			DISABLED = 1,
			HIDDEN = 2,
			INVISIBLE = 3,

			// The names the SMTP edition's grids give the states: a column shown and usable (its first, fixed
			// column among them), one shown but not usable, and one left out of the grid.
			Enabled = ENABLED,
			Visible = ENABLED,
			Fixed = ENABLED,
			Disabled = DISABLED,
			Disable = DISABLED,
			Hidden = HIDDEN,
			Deleted = HIDDEN,
			CS_Removed = HIDDEN,
			Excluded = HIDDEN,
			Inactive = HIDDEN,
			NoAccess = HIDDEN,
			Hide = HIDDEN,
			Invisible = INVISIBLE,
			// the name the SMTP edition's mailboxes page gives a column left out with its header
			InvisibleRemoveHeader = HIDDEN
		}

		#region Public Methods
		/// <summary>
		/// DataGrid constructor
		/// </summary>
		protected DataGrid()
		{
			// The parameterless constructor always throws, so every derived grid has to pass its
			// default column states to the other constructor.
			throw new Exception("Please use DataGrid(ColumnState[] defaultColumnStates) constructor");
		}

        /// <summary>
        /// DataGrid constructor
        /// </summary>
        /// <param name="defaultColumnStates"></param>
		protected DataGrid(ColumnState[] defaultColumnStates)
		{
			// This array is the default used on the first request. On postbacks,
			// InitializeComponent replaces it with the copy kept in ViewState.
			_columnStates = defaultColumnStates;
		}

        /// <summary>
        /// Gets or sets administration state
        /// </summary>
		public bool AdministrationState
		{
			get
			{
				return _administrationState;
			}
			set
			{
				_administrationState = value;
			}
		}

        /// <summary>
        /// Gets or sets css class of background
        /// </summary>
		public string BackgroundCSSClass
		{
			get
			{
				return _backgroundCSSClass;
			}
			set
			{
				_backgroundCSSClass = value;
			}
		}

        /// <summary>
        /// Gets or sets id of the user group
        /// </summary>
		public Guid UsergroupID
		{
			set
			{
				_usergroupID = value;
			}
			get
			{
				return _usergroupID;
			}
		}

        /// <summary>
        /// Gets or sets id of the language
        /// </summary>
		public int LanguageID
		{
			set
			{
				_languageID = value;
            }
			get
			{
				return _languageID;
			}
		}

        /// <summary>
        /// Gets or sets identifiers of the columns
        /// </summary>
		public ColumnState[] ColumnStates
		{
			get
			{
				// A value found in ViewState always wins over the field, so states restored on a
				// postback replace the constructor defaults.
				object cs = ViewState["ColumnStates"];
				if (cs != null)
				{
					_columnStates = cs as ColumnState[];
				}
				return _columnStates;
			}
			set
			{
				_columnStates = value;
				// The whole array is kept in ViewState so the column states survive postbacks.
				// Callers that change an element directly must assign the array again to persist
				// it.
				ViewState["ColumnStates"] = _columnStates;
			}
		}

		/// <summary>
		/// Creates the columns of the grid
		/// </summary>
		public abstract void CreateColumns();

		/// <summary>
		/// gets a ColumnState
		/// </summary>
		/// <param name="idx">Column index</param>
		/// <returns>ColumnState</returns>
		public ColumnState GetColumnState(int idx)
		{
			return this.ColumnStates[idx];
		}

		/// <summary>
		/// sets columnstate
		/// </summary>
		/// <param name="idx">Column index</param>
		/// <param name="state">new columnState</param>
        public void SetColumnState(int idx, ColumnState state)
        {
            // The array is changed in place first and then assigned back through ColumnStates so
            // that the new state is also written to ViewState.
            ColumnStates[idx] = state;
            ColumnStates = _columnStates;
            if (_columnsCreated)
            {
                // The offset of one is needed because CreateColumnsBase inserts the left edge
                // column at index 0. Column state index 0 therefore maps to Columns[1].
                object colObj = Columns[idx + 1];
                if (colObj is TemplateColumn)
                {
                    // The template keeps its own copy of the state so it can render the cell
                    // accordingly. This happens even for INVISIBLE, which the switch below does
                    // not handle.
                    if (((TemplateColumn)colObj).ItemTemplate is CDataGridTemplate)
                    {
                        ((CDataGridTemplate)((TemplateColumn)colObj).ItemTemplate).CurrentColumnState = state;
                    }
                        // INVISIBLE has no case here, so it leaves the column's current Visible
                        // value unchanged.
                        switch (state)
                        {
                            case ColumnState.ENABLED:
                                {
                                    ((TemplateColumn)colObj).Visible = true;
                                    break;
                                }
                            case ColumnState.DISABLED:
                                {
                                    ((TemplateColumn)colObj).Visible = true;
                                    break;
                                }
                            case ColumnState.HIDDEN:
                                {
                                    ((TemplateColumn)colObj).Visible = false;
                                    break;
                                }
                        }
                    }
                }
            }
		#endregion

		#region Protected Methods
		/// <summary>
		/// Page init
		/// </summary>
		/// <param name="e"></param>
		protected override void OnInit(EventArgs e)
		{
			// Columns are built before base.OnInit so they exist when ViewState and postback data
			// for the grid are processed.
			InitializeComponent();
			base.OnInit(e);
		}

		/// <summary>
		/// Initializes columns
		/// </summary>
		protected virtual void InitializeComponent()
		{
			if (!Page.IsPostBack)
			{
				ColumnStates = _columnStates;
			}
			else
			{
				_columnStates = ColumnStates;
			}
			CreateColumnsBase();
        }

		/// <summary>
		/// Derived columns are created first and the two edge columns are wrapped around them. Any
		/// index into Columns is shifted by one because of the left edge column.
		/// </summary>
		private void CreateColumnsBase()
		{
			// Create columns
			CreateColumns();

			// Create header columns
            TemplateColumn tc = new TemplateColumn();
			// The left edge is inserted at position 0 after CreateColumns, so it stays first no
			// matter how many columns the derived grid adds.
			tc.HeaderTemplate = new EndHeader(EndHeader.EndHeaderType.Left);
			tc.Visible = true;
			tc.HeaderStyle.HorizontalAlign = HorizontalAlign.Right;
			tc.HeaderStyle.CssClass = "DataGridHeaderEndStyle";
			tc.HeaderStyle.Width = new Unit("1px");
			tc.HeaderStyle.Wrap = false;
			tc.ItemTemplate = new EmptyColumn();
			tc.ItemStyle.CssClass = "DataGridColumnEndStyle";
			tc.ItemStyle.Width = new Unit("1px");
			// AddAt(0) pushes every column that CreateColumns added one place to the right.
			Columns.AddAt(0, tc);

            tc = new TemplateColumn();
			tc.HeaderTemplate = new EndHeader(EndHeader.EndHeaderType.Right);
			tc.Visible = true;
			tc.HeaderStyle.CssClass = "DataGridHeaderEndStyle";
			tc.HeaderStyle.Width = new Unit("1px");
			tc.HeaderStyle.Wrap = false;
			tc.ItemTemplate = new EmptyColumn();
			tc.ItemStyle.CssClass = "DataGridColumnEndStyle";
			tc.ItemStyle.Width = new Unit("1px");
			// The right edge is appended last, so it always follows the derived columns.
			Columns.Add(tc);
		}

		/// <summary>
		/// Initializes DataGrid properties
		/// </summary>
		protected void InitializeColumns()
		{
            // The language is resolved from the page and the user group, and it replaces the
            // default set in the field initializer.
            _languageID = ASPNetHelper.GetCurrentLanguage(Page, _usergroupID);

			AutoGenerateColumns = false;

			// Set style properties
			CellPadding = 0;
			CellSpacing = 0;

			AllowPaging = true;
			AllowSorting = true;

			// This value is overwritten below with GridLines.None, which is the setting that
			// applies.
			GridLines = GridLines.Horizontal;
			BorderWidth = new Unit("0px");
			Width = new Unit("100%");

			ItemStyle.CssClass = "DataGridNormalRow";
			AlternatingItemStyle.CssClass = "DataGridAlternateRow";
			HeaderStyle.CssClass = "DataGridHeaderStyle";

			PagerStyle.Mode = PagerMode.NumericPages;
			PagerStyle.Font.Bold=true;
			PagerStyle.Position = PagerPosition.Bottom;
			PagerStyle.HorizontalAlign = HorizontalAlign.Left;
			PagerStyle.PageButtonCount = 10;
			// The built-in pager is hidden. Paging is shown through the separate DataPager when
			// one is assigned.
			PagerStyle.Visible = false;

			// This assignment comes last and overrides the Horizontal setting above.
			this.GridLines = GridLines.None;

			// Clear columns collection before adding
			Columns.Clear();
		}

	    protected override void OnPreRender(EventArgs e)
		{
            // The sort image is set before base.OnPreRender so that it is in place before the
            // controls render.
            SetSortImageVisible();
            base.OnPreRender(e);

            // The header background script is registered only once per page under the key
            // "DataGridHeaderInit", even if several grids are shown. A grid that is not visible
            // does not register it.
            if (Visible && (!ASPNetHelper.IsClientScriptBlockRegistered(Page, "DataGridHeaderInit")))
            {
                string initScript = "<script type=\"text/javascript\">" + "\n"
                                    + "<!--" + "\n"
                                    + "jQuery(document).ready(function(){jQuery('.DataGridHeaderStyle').css('background-image','url(\"" + Configuration.WebResourcesPath +
                                    "Web/Images/datagridheaderbackground.gif\")');});" + "\n"
                                    + "// -->" + "\n"
                                    + "</script>";
                ASPNetHelper.RegisterClientScriptBlock(Page, "DataGridHeaderInit", initScript);
            }
		}

		public override void DataBind()
		{
			IList dataSource = DataSource as IList;
			try
			{
				// When no sort column has been chosen yet, the first entry in the dictionary
				// marked as the default is used. The chosen name is then stored in ViewState
				// through the property setter.
				if (string.IsNullOrEmpty(SortByColumnName))
				{
					foreach (KeyValuePair<string, Controls.SortableColumn> pair in SortableColumnsDictionary)
					{
                        if (pair.Value.DefaultSortColumn)
                        {
                            SortByColumnName = pair.Key;
                            break;
                        }
					}
				}

				// Sorting happens only for a non-empty IList with a sort column name. Other data
				// sources are bound in their original order.
				if (dataSource != null && dataSource.Count > 0 && !string.IsNullOrEmpty(SortByColumnName))
				{
                    // The property getter is built from the runtime type of the first element, so
                    // every element is expected to expose that same property.
                    object first = dataSource[0];
					Type type = first.GetType();

					// negative step means descending
					// positive - ascending
                    FastInvokeHandler fiHandler = FastInvoke.GetGetPropertyInfo(type, SortByColumnName);
					if (fiHandler != null)
					{
						// The list is sorted in place, so the caller's data source object is
						// reordered as well.
						QuickSortNonRecursive(dataSource, fiHandler, SortOrderAscending, Step);
					}
				}
			}
			catch (Exception)
			{
			}
			base.DataBind();
		}

		/// <summary>
		/// Sorts dataset before the grid is bound.
		/// </summary>
		/// <param name="dataSource"><c>IList</c> of objects to be sorted.</param>
		/// <param name="fiHandler">Handle that is used for getting values of properties of objects in <c>dataSource</c></param>
		/// <param name="sortOrderAscending">If <c>true</c> the order of sort is ascending.</param>
		/// <param name="step">to make sorting faster.</param>
		/// <exception cref="InvalidOperationException">When underlying data elements doesn't implement <c>IComparable</c> interface</exception>
		private void QuickSortNonRecursive(IList dataSource, FastInvokeHandler fiHandler, bool sortOrderAscending, int step)
		{
			// set is a stack of ranges to be sorted
			Stack<Pair<int, int>> set = new Stack<Pair<int, int>>();
			// init the set with the data we've got in the beggining
			set.Push(new Pair<int, int>(0, dataSource.Count - step));

			// Ranges are processed with an explicit stack instead of recursion, so the depth of
			// the data does not grow the call stack. A range with begPoint >= endPoint holds at
			// most one element and is dropped.
			while (set.Count != 0)
			{
				Pair<int, int> pair = set.Pop();

				// Both bounds are inclusive indexes. With Count 5 and step 1, the first range is
				// 0..4.
				int begPoint = (int)pair.First;
				int endPoint = (int)pair.Second;
				if (begPoint < endPoint)
				{
					// After partitioning, the element at pivotPoint is in its final place, so it
					// is left out of both sub-ranges.
					int pivotPoint = QuickSortGetPivotPoint(dataSource, begPoint, endPoint, fiHandler, sortOrderAscending, step);

					// first push is a left part of an array (less than pivote)
					set.Push(new Pair<int, int>(begPoint, pivotPoint - step));

					// second push is a right part of an array (more than pivote)
					set.Push(new Pair<int, int>(pivotPoint + step, endPoint));
				}
			}
		}

		/// <summary>
		/// Magical get pivot point
		/// </summary>
		/// <param name="dataSource"></param>
		/// <param name="begPoint"></param>
		/// <param name="endPoint"></param>
		/// <param name="fiHandler"></param>
		/// <param name="sortOrderAscending"></param>
		/// <param name="step"></param>
		/// <exception cref="InvalidOperationException">When underlying data elements doesn't implement <c>IComparable</c> interface</exception>
		private int QuickSortGetPivotPoint(IList dataSource, int begPoint, int endPoint, FastInvokeHandler fiHandler, bool sortOrderAscending, int step)
		{
			// The first element of the range is the pivot. j scans right for an element that
			// belongs after it, and k scans left for an element that belongs before or at it.
			int i = begPoint;
			int j = begPoint + step;
			int k = endPoint;

			// The pivot value is re-read after each swap. The pivot element itself stays at index
			// i throughout the loop.
			IComparable pivote = fiHandler.Invoke(dataSource[i], null) as IComparable;

			// Elements whose value cannot be read as IComparable compare as equal, so they can
			// stay on either side of the pivot.
			while ( (j < endPoint) && CompareIComparable(pivote, fiHandler.Invoke(dataSource[j], null) as IComparable, sortOrderAscending) >= 0)
			{
				j += step;
			}

			while ( (k > begPoint) && (CompareIComparable(pivote, fiHandler.Invoke(dataSource[k], null) as IComparable, sortOrderAscending) <= 0))
			{
				k -= step;
			}

			// j and k stop on out-of-order elements, and swapping them keeps smaller values on the
			// left and larger ones on the right in the current sort direction.
			while (j < k)
			{
				AlternateLines(dataSource, j, k);

				pivote = fiHandler.Invoke(dataSource[i], null) as IComparable;
				while ( (j < endPoint) && (CompareIComparable(pivote, fiHandler.Invoke(dataSource[j], null) as IComparable, sortOrderAscending) >= 0) )
				{
					j += step;
				}

				while ( (k > begPoint) && (CompareIComparable(pivote, fiHandler.Invoke(dataSource[k], null) as IComparable, sortOrderAscending) <= 0))
				{
					k -= step;
				}
			}

			// Moving the pivot into position k places it between the two partitions. When k is
			// already i, the pivot is in place and no swap is needed.
			if (i != k)
			{
				AlternateLines(dataSource, k, i);
			}

			// magical k is our pivote
			return k;
		}

		/// <summary>
		/// Call back function for sorting single column.
		/// </summary>
		/// <param name="columnName">Name of the column.</param>
		protected void OnSortColumnImageClick(string columnName)
		{
			// Clicking the current sort column reverses the direction. Clicking a different column
			// always starts ascending.
			if (SortByColumnName == columnName)
			{
				SortOrderAscending = !SortOrderAscending;
			}
			else
			{
				SortOrderAscending = true;
			}

			SortByColumnName = columnName;
			// Both the grid page index and the pager are reset, so the newly sorted data is shown
			// from its first page.
			CurrentPageIndex = 0;
            if (DataPager != null)
            {
                DataPager.CurrentIndex = 1;                
            }
			if (OnSortColumnClick != null)
			{
				OnSortColumnClick(this, new EventArgs());
			}
        }

	    private void SetSortImageVisible()
	    {
            // The name is empty when no sort has been chosen. In that case no dictionary entry
            // matches, and no sort image is set.
            if (SortableColumnsDictionary.ContainsKey(SortByColumnName))
            {
                Controls.SortableColumn sc = SortableColumnsDictionary[SortByColumnName];
                if (sc != null)
                {
                    sc.SetSortImage(SortOrderAscending);
                }
            }
	    }

		/// <summary>
		/// Gets the value of a property of an object
		/// </summary>
		/// <param name="pinfo">Property info</param>
		/// <param name="dataObject">Object to read from</param>
		/// <returns>Property value</returns>
		protected virtual object GetPropertyValue(PropertyInfo pinfo, object dataObject)
		{
			return pinfo.GetValue(dataObject, null);
		}

		/// <summary>
		/// Compares two values with respect to the sort order. Null values are considered equal.
		/// </summary>
		/// <param name="i1">First value</param>
		/// <param name="i2">Second value</param>
		/// <param name="sortOrderAscending">If <c>true</c> the order of sort is ascending.</param>
		/// <returns>Comparison result</returns>
		protected virtual int CompareIComparable(IComparable i1, IComparable i2, bool sortOrderAscending)
		{
			// A null on either side returns 0, so nulls never move relative to the pivot. In
			// descending order, nulls are still treated as equal.
			if (i1 == null || i2 == null)
			{
				return 0;
			}
			if (!sortOrderAscending)
			{
				// Negating the result reverses the order. For example, a CompareTo result of -1
				// becomes 1, so the larger value sorts first.
				return i1.CompareTo(i2) * -1;
			}
			return i1.CompareTo(i2);
		}

		/// <summary>
		/// Swaps two elements of a list
		/// </summary>
		/// <param name="list">List</param>
		/// <param name="n">First index</param>
		/// <param name="m">Second index</param>
		protected virtual void AlternateLines(IList list, int n, int m)
		{
			object temp = list[n];
			list[n] = list[m];
			list[m] = temp;
		}

		public delegate void SortColumnEventHandler(string columnName);
		public event EventHandler OnSortColumnClick;
		#endregion

		#region Accessor methods

		/// <summary>
		/// Gets or sets the name of the column by which sorting is performed
		/// <b>Note:</b> to change sorting behaviour override <see cref="CompareIComparable"/> method
		/// </summary>
		protected string SortByColumnName
		{
			get
			{
				// When ViewState holds no value, this returns an empty string, which means that no
				// sort column is chosen.
				object sortCol = ViewState["SortByColumnName"];
				if (sortCol != null)
				{
					return Convert.ToString(sortCol);
				}
				else
				{
					return string.Empty;
				}
			}
			set
			{
				ViewState["SortByColumnName"] = value;
			}
		}

		/// <summary>
		/// Gets or sets the ordering state of currently sorted column.
		/// </summary>
		protected bool SortOrderAscending
		{
			get
			{
				// When no direction is stored in ViewState, the sort defaults to ascending.
				object ascending = ViewState["SortOrderAscending"];
				if (ascending == null)
				{
					return true;
				}
				else
				{
					return Convert.ToBoolean(ascending);
				}
			}
			set
			{
				ViewState["SortOrderAscending"] = value;
			}
		}

        /// <summary>
        /// Gets or sets DataPager
        /// </summary>
        public DataPager DataPager
		{
			get { return _dataPager; }
			set { _dataPager = value; }
        }

		 /// <summary>
		  /// Contains sorted columns dictionary
		  /// </summary>
		protected Dictionary<string, Controls.SortableColumn> SortableColumnsDictionary
		{
			get { return _sortableColumnsDictionary; }
		}

		/// <summary>
		/// Gets or sets DataGrid sorting direction step
		/// </summary>
		protected int Step
		{
			get { return _step; }
			set { _step = value; }
		}
		#endregion

		#region Inner classes

		/// <summary>
		/// Represents End header
		/// </summary>
		private class EndHeader: ITemplate
		{
			/// <summary>
			/// Types for header
			/// </summary>
			internal enum EndHeaderType: byte {
				Left = 0,
				Right = 1
			}

			private readonly EndHeaderType _type;

			/// <summary>
			/// Constructor
			/// </summary>
			/// <param name="type">Type of header</param>
			public EndHeader(EndHeaderType type)
			{
				_type = type;
			}

			/// <summary>
			/// Instantiates header template into container
			/// </summary>
			/// <param name="container">Container</param>
			public void InstantiateIn(Control container)
			{
                // The left and right variants differ only in the image used for the header edge.
                LiteralControl lc = new LiteralControl();
				if (_type == EndHeaderType.Left)
				{
					lc.Text = "<img src=\"" + Configuration.WebResourcesPath + "Web/Images/datagridheaderleft.gif\"/>";
				}
				else
				{
					lc.Text = "<img src=\"" + Configuration.WebResourcesPath + "Web/Images/datagridheaderright.gif\"/>";
				}

				container.Controls.Add(lc);
			}
		}

		/// <summary>
		/// Represents Under header
		/// </summary>
		private class EmptyColumn: ITemplate
		{
			/// <summary>
			/// Constructor
			/// </summary>
			public EmptyColumn(){}

            /// <summary>
            /// Instantiates header template into container
            /// </summary>
            /// <param name="container">Container</param>
            public void InstantiateIn(Control container)
			{}
		}

		/// <summary>
		/// Represents datagrid template base
		/// </summary>
		protected abstract class CDataGridTemplate: ITemplate
		{
			private ColumnState _columnState;
			private string _ctrlID;
			private DataGrid _dgParent;

			/// <summary>
			/// Constructor
			/// </summary>
			protected CDataGridTemplate() {}

            /// <summary>
            /// Constructor
            /// </summary>
            protected CDataGridTemplate(DataGrid parentDataGrid)
			{
				_dgParent = parentDataGrid;
			}

            public DataGrid ParentDataGrid
			{
				get
				{
					return _dgParent;
				}
				set
				{
					_dgParent = value;
				}
			}

            /// <summary>
            /// Gets current column state
            /// </summary>
			public ColumnState CurrentColumnState
			{
				get
				{
					return _columnState;
				}
				set
				{
					_columnState = value;
				}
			}

			/// <summary>
			/// Gets or sets ControlID
			/// </summary>
			public string CtrlID
			{
				get
				{
					return _ctrlID;
				}
				set
				{
					_ctrlID = value;
				}
			}

			/// <summary>
			/// Ensures correct representation of the html in string.
			/// </summary>
			/// <param name="str">string to process</param>
			/// <returns></returns>
			protected string FormatStringForHTML(string str)
			{
				return HttpUtility.HtmlEncode(str);
			}

			/// <summary>
			/// Instantiates template
			/// </summary>
			/// <param name="container">Container to instantiate template in.</param>
			public abstract void InstantiateIn(Control container);
		}

		/// <summary>
		/// Represents control header template.
		/// </summary>
		protected class CControlHeaderTemplate : ITemplate
		{
			private readonly string _text;
			private readonly Control _ctrl;

			/// <summary>
			/// Constructor
			/// </summary>
			/// <param name="text">Text</param>
			public CControlHeaderTemplate(string text): this(text, null) {}

			/// <summary>
			/// Constructor
			/// </summary>
			/// <param name="ctrl">Control</param>
			public CControlHeaderTemplate(Control ctrl): this(null, ctrl) {}

			/// <summary>
			/// Constructor
			/// </summary>
			/// <param name="ctrl">Control</param>
			/// <param name="text">Text</param>
            public CControlHeaderTemplate(string text, Control ctrl)
			{
				_text = text;
				_ctrl = ctrl;
			}

            /// <summary>
            /// Gets text of panel
            /// </summary>
            public string Text
            {
                get { return _text; }
            }

            /// <summary>
            /// Gets control of panel
            /// </summary>
            public Control Control
            {
                get { return _ctrl; }
            }

            /// <summary>
            /// Instantiates template
            /// </summary>
            /// <param name="container">Container</param>
            public virtual void InstantiateIn(Control container)
			{
				// Text and control are both optional. When both are given, the text is rendered
				// before the control.
				if (_text != null)
				{
					container.Controls.Add(new LiteralControl(_text));
				}

				if (_ctrl != null)
				{
					container.Controls.Add(_ctrl);
				}
			}
		}

		/// <summary>
		/// Represents Image header template.
		/// </summary>
		protected class CImageHeaderTemplate: ITemplate
		{
			/// <summary>
			/// When the one-argument constructor is used, the alt attribute is rendered as an empty
			/// string.
			/// </summary>
			private readonly string _imgSrc = string.Empty;
			private readonly string _alt = string.Empty;

			/// <summary>
			/// Constructor
			/// </summary>
			/// <param name="imgSrc">Image source</param>
            public CImageHeaderTemplate(string imgSrc)
            {
                _imgSrc = imgSrc;
            }

            /// <summary>
			/// Constructor
			/// </summary>
			/// <param name="imgSrc">Image source</param>
			/// <param name="alt">Alternative text</param>
			public CImageHeaderTemplate(string imgSrc, string alt)
			{
				_imgSrc = imgSrc;
				_alt = alt;
			}

            /// <summary>
            /// Instantiates template
            /// </summary>
            /// <param name="container"></param>
            public virtual void InstantiateIn(Control container)
			{
				container.Controls.Add(new LiteralControl(string.Format("<img src=\"{0}\" class=\"pngFix\" style=\"border-width:0px;border-style:none;\" alt=\"{1}\"/>", _imgSrc, _alt)));
			}
		}

		/// <summary>
		/// Represents Image header template with inner control.
		/// </summary>
		protected class CImageHeaderTemplateExtended: CImageHeaderTemplate
		{
			private readonly Control _ctrl;

			/// <summary>
			/// Constructor
			/// </summary>
			/// <param name="imgSrc"></param>
			/// <param name="alt"></param>
			/// <param name="ctrl"></param>
			public CImageHeaderTemplateExtended(string imgSrc, string alt, Control ctrl): base(imgSrc, alt)
			{
				_ctrl = ctrl;
			}

            /// <summary>
            /// Instantiates template
            /// </summary>
            /// <param name="container"></param>
            public override void InstantiateIn(Control container)
			{
				// The inner control is added before the image, so it renders to the left of the
				// image.
				container.Controls.Add(_ctrl);
				base.InstantiateIn (container);
			}
		}

		/// <summary>
		/// Represents checkbox template
		/// </summary>
		protected abstract class CCheckboxTemplate : CDataGridTemplate
		{
			private readonly EventHandler _chkChanged;

            protected CCheckboxTemplate() : this(null){}

			protected CCheckboxTemplate(EventHandler checkChanged)
			{
				_chkChanged = checkChanged;
            }

            /// <summary>
            /// Instantiates template
            /// </summary>
            /// <param name="container"></param>
            public override void InstantiateIn(Control container)
			{
				CheckBox ctrlMain = new CheckBox();
				// The derived template fills each checkbox during data binding. The change handler
				// is attached only when one was supplied.
				ctrlMain.DataBinding+=new EventHandler(checkbox_DataBinding);
				if (_chkChanged != null)
				{
					ctrlMain.CheckedChanged+=_chkChanged;
				}
				container.Controls.Add(ctrlMain);
			}

			/// <summary>
			/// Fills the checkboxes.
			/// </summary>
			/// <param name="sender">Emitted event.</param>
			/// <param name="e">Event arguments.</param>
			protected abstract void checkbox_DataBinding(object sender, EventArgs e);
		}

		/// <summary>
		/// Represents template of ImageButton
		/// </summary>
		protected abstract class CTemplateImageButton : CDataGridTemplate
		{
			/// <summary>
			/// Image URL
			/// </summary>
			protected string _imgUrl = null;

			/// <summary>
			/// Event handler
			/// </summary>
			protected ImageClickEventHandler _evtHandler = null;

			/// <summary>
			/// Command argument
			/// </summary>
			/// <param name="dr">data row</param>
			protected abstract string GetCommandArgument(ref DataRow dr);

			/// <summary>
			/// Constructor
			/// </summary>
			/// <param name="imgUrl">Image URL</param>
			/// <param name="evtHandler">Event handler</param>
			protected CTemplateImageButton(string imgUrl, ImageClickEventHandler evtHandler)
			{
				_imgUrl = imgUrl;
				_evtHandler = evtHandler;
			}

			/// <summary>
			/// Instantiates template
			/// </summary>
			/// <param name="container">Container</param>
			public override void InstantiateIn(Control container)
			{
				ImageButton ib = new ImageButton();
				ib.ImageUrl = _imgUrl;
				ib.DataBinding += new EventHandler(OnDataBinding);
				if (_evtHandler != null)
				{
					ib.Click += _evtHandler;
				}
				container.Controls.Add(ib);
			}

			/// <summary>
			/// OnDataBinding
			/// </summary>
			/// <param name="sender">Sender</param>
			/// <param name="e">Event args</param>
			public virtual void OnDataBinding(object sender, EventArgs e)
			{
				ImageButton ib = (ImageButton)sender;
				// The button's naming container is the grid row, and that row's data item must be
				// a DataRow for this cast to succeed.
				DataGridItem dgi = (DataGridItem)ib.NamingContainer;
                DataRow dr = (DataRow)dgi.DataItem;
                ib.CommandArgument = GetCommandArgument(ref dr);
            }
		}

        /// <summary>
        /// Represents template of ImageButton
        /// </summary>
        protected abstract class CTemplateExImageButton : CDataGridTemplate
        {
            /// <summary>
            /// Visibility
            /// </summary>
            private readonly bool _enabled = true;
            /// <summary>
            /// Event handler
            /// </summary>
            private readonly EventHandler _evtHandler;
            /// <summary>
            /// Text
            /// </summary>
            private readonly string _text = string.Empty;

            /// <summary>
            /// Command argument
            /// </summary>
            /// <param name="dr">data row</param>
            protected abstract string GetCommandArgument(ref DataRow dr);

            /// <summary>
            /// Command argument
            /// </summary>
            /// <param name="dr">data row</param>
            protected abstract string GetCommandArgument(ref DataRowView dr);

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="text">Text</param>
            /// <param name="evtHandler">Event handler</param>
            /// <param name="enabled">Visibility</param>
            /// <param name="parentDataGrid">Parent grid</param>
            protected CTemplateExImageButton(string text, EventHandler evtHandler, bool enabled, DataGrid parentDataGrid)
                : base(parentDataGrid)
            {
                _text = text;
                _enabled = enabled;
                _evtHandler = evtHandler;
            }

            /// <summary>
            /// Instantiates template
            /// </summary>
            /// <param name="container">Container</param>
            public override void InstantiateIn(Control container)
            {
                ExImageButton ib = new ExImageButton();
                ib.Text = _text;
                if (_evtHandler != null)
                {
                    ib.Click += _evtHandler;
                }
                // This value lasts only until data binding, because OnDataBinding overwrites
                // Enabled with the parent grid's AdministrationState.
                ib.Enabled = _enabled;
                ib.DataBinding += new EventHandler(OnDataBinding);
                container.Controls.Add(ib);
            }

            /// <summary>
            /// OnDataBinding
            /// </summary>
            /// <param name="sender">Sender</param>
            /// <param name="e">Event args</param>
            public virtual void OnDataBinding(object sender, EventArgs e)
            {
                ExImageButton ib = (ExImageButton) sender;
                // ParentDataGrid must be set, either through the constructor or the property,
                // before the row is bound.
                ib.Enabled = ParentDataGrid.AdministrationState;
                
                DataGridItem dgi = (DataGridItem) ib.NamingContainer;
                // Any data item that is not a DataRow is assumed to be a DataRowView, which
                // matches rows bound from a DataView or DataTable.
                if (dgi.DataItem is DataRow)
                {
                    DataRow dr = (DataRow)dgi.DataItem;
                    ib.CommandArgument = GetCommandArgument(ref dr);
                }
                else
                {
                    DataRowView dr = (DataRowView)dgi.DataItem;
                    ib.CommandArgument = GetCommandArgument(ref dr);
                }

            }
        }

		/// <summary>
		/// Represents template of image
		/// </summary>
		protected abstract class CTemplateImage: CTemplateImageButton
		{
			/// <summary>
			/// Constructor
			/// </summary>
            protected CTemplateImage(string imgUrl): base(imgUrl, null) {}
		}
		#endregion
	}
}
