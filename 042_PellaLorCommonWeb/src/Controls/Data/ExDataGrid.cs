/*
 * An abstract Web Forms DataGrid base that builds its columns during OnInit. It keeps each
 * column's state and the current sort column and direction in ViewState, and sorts an IList data
 * source in place just before binding. Derived grids pass default column states to the constructor
 * and add their own columns in CreateColumns. The base then wraps those columns with a left and a
 * right end column, so a derived column's index is one less than its index in Columns. Sorting
 * reads one property of each row through a FastInvoke getter and runs an iterative quicksort whose
 * stride is Step. The nested template classes build header and item cells, several of them reading
 * values from the bound DataGridItem when it data-binds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Reflection;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Reflection;
using PellaLor.Common.UserDirectory;
namespace PellaLor.Common.Web.Controls.Data {

#region DataGrid

    /// <summary>
    /// Abstract base for DataGrids.
    /// Derived grids pass the default column states to the constructor
    /// and create their columns in CreateColumns.
    /// </summary>
    public abstract class ExDataGrid : System.Web.UI.WebControls.DataGrid {
        #region Private Constants

        /// <summary>
        /// Used only as the initial capacity of the sortable column dictionary; the dictionary
        /// still grows if more columns are registered.
        /// </summary>
        private const int MAX_SORTABLE_COLUMNS_NUMBER = 4;

        #endregion

        #region Protected Constants

        /// <summary>
        /// Sort keys that DataBind handles separately: instead of comparing a property of that
        /// name, it reads UserState and compares a single flag bit of it.
        /// </summary>
        protected const string SORTABLE_COLUMN_PELLALOR = "PellaLor";
        protected const string SORTABLE_COLUMN_VIRUSFIGHTER = "VIRUSfighter";

        #endregion

        #region Protected Fields

        /// <summary>
        /// SetColumnState changes the Columns collection only while this is true; otherwise a new
        /// state is only written into ColumnStates.
        /// </summary>
        protected bool _columnsCreated;

        /// <summary>
        /// Overwritten from ASPNetHelper.GetCurrentLanguage when InitializeColumns runs.
        /// </summary>
        protected int _languageID = 2057;
        /// <summary>
        /// Starts as the constructor's default states and is replaced by the ColumnStates getter
        /// whenever ViewState holds an array. It is indexed like the derived grid's columns,
        /// without the leading end column.
        /// </summary>
        protected ColumnState[] _columnStates;

        /// <summary>
        /// Passed to ASPNetHelper.GetCurrentLanguage in InitializeColumns.
        /// </summary>
        protected Guid _usergroupID = PluginUsergroupConstants.DEFAULT_USERGROUPID;
        /// <summary>
        /// Image buttons built by CTemplateExImageButton take their Enabled value from this when
        /// they data-bind, overriding the value given to their template.
        /// </summary>
        protected bool _administrationState = true;

        protected string _backgroundCSSClass = "workspace";

        #endregion

        #region Private Fields

        private DataPager _dataPager;

        #endregion

        #region Public Events

        /// <summary>
        /// Raised by OnSortColumnImageClick after the new sort column and direction are stored and
        /// before the page index is reset.
        /// </summary>
        public event EventHandler OnSortColumnClick;

        #endregion

        #region Public Properties

        public bool AdministrationState {
            get { return _administrationState; }
            set { _administrationState = value; }
        }

        public string BackgroundCSSClass {
            get { return _backgroundCSSClass; }
            set { _backgroundCSSClass = value; }
        }

        public Guid UsergroupID {
            get { return _usergroupID; }
            set { _usergroupID = value; }
        }


        public int LanguageID {
            get { return _languageID; }
            set { _languageID = value; }
        }

        /// <summary>
        /// The getter reloads the field from ViewState whenever something is stored there; if the
        /// stored value is not a ColumnState array, the field becomes null. The setter puts the
        /// same array into ViewState.
        /// </summary>
        public ColumnState[] ColumnStates {
            get {     // If object is nonempty try to retrieve _columnStates from object
                var csValues = ViewState["ColumnStates"];
                if (csValues != null) {
                    _columnStates = csValues as ColumnState[];
                }
                return _columnStates;
            }
            set {
                _columnStates = value;
                ViewState["ColumnStates"] = _columnStates;
            }
        }

        /// <summary>
        /// An empty string when nothing is stored, which DataBind reads as "no sort chosen yet" and
        /// then looks for a default sort column.
        /// </summary>
        protected string SortByColumnName {
            get {
                var sortByColumnName = ViewState["SortByColumnName"] as string;
                return sortByColumnName ?? string.Empty;
            }
            set { ViewState["SortByColumnName"] = value; }
        }

        /// <summary>
        /// A missing ViewState entry counts as ascending, so a grid that has never been sorted
        /// sorts ascending.
        /// </summary>
        protected bool SortOrderAscending {
            get {
                var aobj = ViewState["SortOrderAscending"];
                return aobj == null || Convert.ToBoolean(aobj);
            }
            set { ViewState["SortOrderAscending"] = value; }
        }

        /// <summary>
        /// External pager whose CurrentIndex is set back to 1 when the sort changes; the grid's own
        /// pager row is hidden by InitializeColumns.
        /// </summary>
        public DataPager DataPager {
            get { return _dataPager; }
            set { _dataPager = value; }
        }

        /// <summary>
        /// Keyed by the property name used for sorting. DataBind picks the default sort column from
        /// it, and SetSortImageVisible looks up the sorted column in it.
        /// </summary>
        protected Dictionary<string, SortableColumn> SortableColumnsDictionary {
            get { return _sortableColumnsDictionary; }
        }

        /// <summary>
        /// Stride in list entries between the rows the sort compares. With 1 every entry takes
        /// part; with 2 only entries 0, 2, 4 and so on are compared and swapped.
        /// </summary>
        protected int Step {
            get { return _step; }
            set { _step = value; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The index is the derived grid's column index; an index outside the array throws
        /// IndexOutOfRangeException.
        /// </summary>
        public ColumnState GetColumnState(int idx) {
            return ColumnStates[idx];
        }

        /// <summary>
        /// Writes the state into the array and assigns the array back so ViewState holds it. Once
        /// the columns exist, it also updates the matching TemplateColumn's template state and
        /// visibility.
        /// </summary>
        public void SetColumnState(int idx, ColumnState state) {
            ColumnStates[idx] = state;
            // Assigning the array again stores it in ViewState, so the change is kept across
            // postbacks.
            ColumnStates = _columnStates;

            if (_columnsCreated) {
                object tmplColObj = Columns[idx + 1];        // +1 cause first is ALWAYS empty column 
                if (tmplColObj is TemplateColumn) {
                    if (((TemplateColumn)tmplColObj).ItemTemplate is CDataGridTemplate) {
                        ((CDataGridTemplate)((TemplateColumn)tmplColObj).ItemTemplate).CurrentColumnState = state;
                    }
                    // ENABLED and DISABLED both show the column and HIDDEN hides it. INVISIBLE and
                    // its aliases match no case and leave Visible as it is. Aliases share their
                    // target's value, so ReadOnly, for example, takes the DISABLED branch.
                    switch (state) {
                        case ColumnState.DISABLED:
                        case ColumnState.ENABLED:
                            ((TemplateColumn)tmplColObj).Visible = true;
                            break;
                        case ColumnState.HIDDEN:
                            ((TemplateColumn)tmplColObj).Visible = false;
                            break;
                    }
                }
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Throws so that every derived grid must go through the constructor that takes default
        /// column states.
        /// </summary>
        protected ExDataGrid() {
            throw new Exception("Please use DataGrid(ColumnState[] defaultColumnStates) constructor");
        }

        /// <summary>
        /// The array is held by reference; InitializeComponent writes it into ViewState on the
        /// first request.
        /// </summary>
        protected ExDataGrid(ColumnState[] defaultColumnStates) {
            _columnStates = defaultColumnStates;
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Returns the row's data item as T when it already is one. Otherwise it tries
        /// Convert.ChangeType for IConvertible items, which throws if that conversion is not
        /// supported. It returns null for any other item, including a null data item.
        /// </summary>
        protected static T GetObject<T>(DataGridItem dgi) where T : class {
            object obj = dgi.DataItem;
            if (obj is T) {
                return obj as T;
            }
            if (obj is IConvertible) {
                return Convert.ChangeType(obj, typeof (T), CultureInfo.InvariantCulture) as T;
            }
            return null;
        }

        #endregion

        #region OnInit and CreateColumns etc..
        #region OnInit

        /// <summary>
        /// Columns are created during Init, before ViewState is loaded, so the column collection
        /// matches the one that saved state on the previous request.
        /// </summary>
        protected override void OnInit(EventArgs e) {
            InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        /// On the first request the default states go into ViewState. On a postback the field is
        /// set from the ColumnStates getter, which replaces it only when ViewState already holds an
        /// array.
        /// </summary>
        protected virtual void InitializeComponent() {
            if (!Page.IsPostBack) {
                ColumnStates = _columnStates;
            }
            else {
                _columnStates = ColumnStates;
            }

            CreateColumnsBase();
        }
        #endregion 

        #region CreateColumns

        /// <summary>
        /// Creates the columns of the derived grid and adds the empty end columns.
        /// </summary>
        private void CreateColumnsBase() {
            // Call class specific columns
            CreateColumns();

            #region Add empty columns
            // Add empty column
            TemplateColumn tc = new TemplateColumn();
            // Left end column. It is inserted at index 0 after the derived columns exist, which
            // shifts each derived column up by one; SetColumnState relies on that offset.
            tc.HeaderTemplate = new EndHeader(EndHeader.EndHeaderType.Left);
            tc.Visible = true;
            tc.HeaderStyle.HorizontalAlign = HorizontalAlign.Right;
            tc.HeaderStyle.CssClass = "DataGridHeaderEndStyle";
            tc.HeaderStyle.Width = new Unit("1px");
            tc.HeaderStyle.Wrap = false;
            tc.ItemTemplate = new EmptyColumn();
            tc.ItemStyle.CssClass = "DataGridColumnEndStyle";
            tc.ItemStyle.Width = new Unit("1px");
            Columns.AddAt(0, tc);

            // Add empty column
            tc = new TemplateColumn();
            // Right end column, appended after every derived column.
            tc.HeaderTemplate = new EndHeader(EndHeader.EndHeaderType.Right);
            tc.Visible = true;
            tc.HeaderStyle.CssClass = "DataGridHeaderEndStyle";
            tc.HeaderStyle.Width = new Unit("1px");
            tc.HeaderStyle.Wrap = false;
            tc.ItemTemplate = new EmptyColumn();
            tc.ItemStyle.CssClass = "DataGridColumnEndStyle";
            tc.ItemStyle.Width = new Unit("1px");
            Columns.Add(tc);
            #endregion // Add empty columns
        }

        /// <summary>
        /// Creates the columns of the derived grid.
        /// Called by 'DataGrid.OnInit() -> InitializeComponent() -> CreateColumnsBase() -> CreateColumns()'.
        /// </summary>
        public abstract void CreateColumns();

        /// <summary>
        /// Clears Columns at its end, so any column added before this call is lost. It also fetches
        /// the current language and applies the fixed paging, sorting and style settings.
        /// </summary>
        protected void InitializeColumns() {
            _languageID = ASPNetHelper.GetCurrentLanguage(Page, _usergroupID);

            AutoGenerateColumns = false;
            CellPadding = 0;
            CellSpacing = 0;

            // Paging
            AllowPaging = true;
            AllowSorting = true;

            GridLines = GridLines.Horizontal;
            BorderWidth = new Unit("0px");
            Width = new Unit("100%");

            // Too bad, but we don't have a skinning solution on INBOXfighter, 
            // so we have to use the hardcoded styles at least for this showcase. 
            ItemStyle.CssClass = "DataGridNormalRow";
            AlternatingItemStyle.CssClass = "DataGridAlternateRow";
            // The script registered in OnPreRender finds header cells by this class name to set
            // their background image.
            HeaderStyle.CssClass = "DataGridHeaderStyle";
            PagerStyle.Mode = PagerMode.NumericPages;
            PagerStyle.Font.Bold = true;
            PagerStyle.Position = PagerPosition.Bottom;
            PagerStyle.HorizontalAlign = HorizontalAlign.Left;
            PagerStyle.PageButtonCount = 10;
            // The numeric pager row is configured but not rendered; when a DataPager is set,
            // OnSortColumnImageClick resets it as well.
            PagerStyle.Visible = false;
            // This later assignment replaces the Horizontal set above, so no grid lines are drawn.
            GridLines = GridLines.None;

            // Clear Columns
            Columns.Clear();
        }
        #endregion
        #endregion // Oninit and Createcolumns

        #region OnPreRender/DataBind

        /// <summary>
        /// The sort image is set before base.OnPreRender, so the header shows the direction chosen
        /// during this request.
        /// </summary>
        protected override void OnPreRender(EventArgs e) {
            SetSortImageVisible();
            base.OnPreRender(e);

            // The script block is registered under a fixed key, so several grids on one page
            // register it once; a grid that is not visible registers nothing.
            if (Visible && !ASPNetHelper.IsClientScriptBlockRegistered(Page, "DataGridHeaderInit")) {
                // On document ready, the script sets the solution's header background image on
                // every element with the DataGridHeaderStyle class.
                string dataGridHeaderInitJS =
                    "<script type=\"text/javascript\">\n" +
                    "<!--\n" +
                    "jQuery(document).ready(" +
                        "function()" +
                        "{" +
                            "jQuery('.DataGridHeaderStyle').css('background-image','url(\"" +
                                          ASPNetHelper.GetSolutionWebImage("datagridheaderbackground.gif") + "\")');" +
                        "}" +
                    ");\n" +
                    "// -->\n" +
                    "</script>";

                ASPNetHelper.RegisterClientScriptBlock(Page, "DataGridHeaderInit", dataGridHeaderInitJS);
            }
        }

        /// <summary>
        /// Sorts the data source in place and then binds it. The sort runs only for an IList with
        /// at least one item and a chosen or default sort column; base.DataBind runs whether or not
        /// the sort succeeds.
        /// </summary>
        public override void DataBind() {
            IList ilist = DataSource as IList;
            try {
                // set default sorting if not sorting was specified yet triggered
                // this happens on first visit 
                if (string.IsNullOrEmpty(SortByColumnName)) {
                    // With no sort column yet, the first entry flagged DefaultSortColumn, in the
                    // dictionary's enumeration order, becomes the sort column and is stored in
                    // ViewState.
                    foreach (var kvp in SortableColumnsDictionary) {
                        if (kvp.Value.DefaultSortColumn) {
                            SortByColumnName = kvp.Key;
                            break;
                        }
                    }
                }


                if (!string.IsNullOrEmpty(SortByColumnName) &&
                    ilist != null && ilist.Count > 0) {

                    // The getter is looked up on the first item's runtime type, so every item is
                    // read through that type's property; if no handler comes back, the list is
                    // left unsorted.
                    object item = ilist[0];
                    Type type = item.GetType();

                    FastInvokeHandler fiHandler = null;
                    IComparableDelegate comparableDelegate;

                    //sorting of datagrid rows such as PellaLor and VIRUSfighter have to be done separately for columns UserState
                    // since it has bit fields for values and compareto will not do the job properly
                    if (SortByColumnName == SORTABLE_COLUMN_PELLALOR) {
                        // Compares only whether the PellaLorProtected bit is set. False sorts
                        // before true, so ascending puts unprotected rows first; descending
                        // negates the result.
                        comparableDelegate = delegate(object o1, object o2, bool sortOrderAscending) {
                                                 bool b1 = ((UserStateEnum) o1 & UserStateEnum.PellaLorProtected) ==
                                                           UserStateEnum.PellaLorProtected;
                                                 bool b2 = ((UserStateEnum) o2 & UserStateEnum.PellaLorProtected) ==
                                                           UserStateEnum.PellaLorProtected;
                                                 if (!sortOrderAscending) {
                                                     return b1.CompareTo(b2)*-1;
                                                 }
                                                 return b1.CompareTo(b2);
                                             };
                        fiHandler = FastInvoke.GetGetPropertyInfo(type, "UserState");
                    }
                    else if (SortByColumnName == SORTABLE_COLUMN_VIRUSFIGHTER) {
                        // Same comparison as above, on the VIRUSfighterProtected bit.
                        comparableDelegate = delegate(object o1, object o2, bool sortOrderAscending) {
                                                 bool b1 = ((UserStateEnum) o1 & UserStateEnum.VIRUSfighterProtected) ==
                                                           UserStateEnum.VIRUSfighterProtected;
                                                 bool b2 = ((UserStateEnum) o2 & UserStateEnum.VIRUSfighterProtected) ==
                                                           UserStateEnum.VIRUSfighterProtected;
                                                 if (!sortOrderAscending) {
                                                     return b1.CompareTo(b2)*-1;
                                                 }
                                                 return b1.CompareTo(b2);
                                             };
                        fiHandler = FastInvoke.GetGetPropertyInfo(type, "UserState");
                    }
                    else {
                        // Values that are null or not IComparable compare as equal. Otherwise
                        // CompareTo decides, negated for descending; a CompareTo that throws, for
                        // example on mixed types, ends the sort through the catch below.
                        comparableDelegate = delegate(object o1, object o2, bool sortOrderAscending) {
                                                 if (o1 == null || o2 == null || !(o1 is IComparable) ||
                                                     !(o2 is IComparable)) {
                                                     return 0;
                                                 }

                                                 return sortOrderAscending
                                                            ? (o1 as IComparable).CompareTo(o2)
                                                            : (o1 as IComparable).CompareTo(o2)*-1;
                                             };
                        fiHandler = FastInvoke.GetGetPropertyInfo(type, SortByColumnName);
                    }

                    if (fiHandler != null) {
                        // Uses the direction stored in ViewState and Step as the stride.
                        QuickSortNonRecursive(ilist, fiHandler, comparableDelegate, SortOrderAscending, Step);
                    }
                }
            }
            catch (Exception) {
                // a failed sort leaves the data source in its original order
            }

            base.DataBind();
        }

        #region Sorting specific methods

        /// <summary>
        /// Returns a negative, zero or positive result like CompareTo, already reversed for
        /// descending order. The quicksort therefore always orders by the result as if sorting
        /// ascending.
        /// </summary>
        private delegate int IComparableDelegate(object o1, object o2, bool sortOrderAscending);

        /// <summary>
        /// Handler for a click on a sortable column.
        /// </summary>
        public delegate void SortColumnEventHandler(string columnName);

        /// <summary>
        /// Filled by derived grids through SortableColumnsDictionary; keys use the default string
        /// comparer, so they must match SortByColumnName exactly, including case.
        /// </summary>
        private readonly Dictionary<string, SortableColumn> _sortableColumnsDictionary
            = new Dictionary<string, SortableColumn>(MAX_SORTABLE_COLUMNS_NUMBER);

        /// <summary>
        /// The default stride of 1 compares every entry.
        /// </summary>
        private int _step = 1; // count lines as step

        /// <summary>
        /// Quicksort with an explicit stack of inclusive index ranges instead of recursion, so deep
        /// partitioning does not grow the call stack. Positions lie step apart, from 0 to Count -
        /// step; for example, 6 entries with step 2 sort positions 0, 2 and 4.
        /// </summary>
        private void QuickSortNonRecursive(
            IList dataSource, FastInvokeHandler fiHandler, IComparableDelegate comparableDelegate,
            bool sortOrderAscending, int step) {
            Stack<Pair<int, int>> stack = new Stack<Pair<int, int>>();
            stack.Push(new Pair<int, int>(0, dataSource.Count - step));
            while (stack.Count > 0) {
                Pair<int, int> pair = stack.Pop();
                int begPoint = pair.First;
                int endPoint = pair.Second;
                // Ranges of one position, and the empty ranges pushed beside a pivot that landed
                // at an edge, end here.
                if (begPoint >= endPoint) continue;

                // get metapivot point
                int pivotPoint = QuickSortGetPivotPoint(dataSource, begPoint,
                                                        endPoint, fiHandler,
                                                        comparableDelegate, sortOrderAscending, step);
                // The pivot is already in its final place, so only the positions on either side of
                // it are queued; the right range is pushed last and popped first.
                stack.Push(new Pair<int, int>(begPoint, pivotPoint - step));
                stack.Push(new Pair<int, int>(pivotPoint + step, endPoint));
            }
        }

        /// <summary>
        /// Partitions the range around the value at begPoint and returns the pivot's final
        /// position. For ascending, step 1, values 3,1,4,2 over 0..3: j stops at index 2 and r at
        /// index 3, and they swap to 3,1,2,4. Then j reaches 3 and r stops at 2, and moving the
        /// pivot to r gives 2,1,3,4, returning 2.
        /// </summary>
        private int QuickSortGetPivotPoint(
            IList dataSource, int begPoint, int endPoint, FastInvokeHandler fiHandler,
            IComparableDelegate comparableDelegate, bool sortOrderAscending, int step) {
            int i = begPoint;
            int j = begPoint + step;
            int r = endPoint;
            object p = fiHandler.Invoke(dataSource[i], null);
            // j moves right past entries that sort at or before the pivot, stopping at endPoint
            // without comparing it; r moves left past entries that sort at or after the pivot.
            while (j < endPoint &&
                   comparableDelegate(p, fiHandler.Invoke(dataSource[j], null), sortOrderAscending) >= 0) j += step;
            while (r > begPoint &&
                   comparableDelegate(p, fiHandler.Invoke(dataSource[r], null), sortOrderAscending) <= 0) r -= step;
            // While an out-of-place pair remains, swap it and scan on. These swaps never touch
            // begPoint, so p still holds the pivot's value.
            while (j < r) {
                SwapLines(dataSource, j, r);
                p = fiHandler.Invoke(dataSource[i], null);
                while (j < endPoint &&
                       comparableDelegate(p, fiHandler.Invoke(dataSource[j], null), sortOrderAscending) >= 0) j += step;
                while (r > begPoint &&
                       comparableDelegate(p, fiHandler.Invoke(dataSource[r], null), sortOrderAscending) <= 0) r -= step;
            }
            // Moving the pivot to r leaves every entry that sorts before it on its left and every
            // entry that sorts after it on its right.
            if (i != r) {
                SwapLines(dataSource, r, i);
            }
            return r;
        }

        /// <summary>
        /// Overridable reflection getter; the sort in this class reads values through the
        /// FastInvoke handler, not through this method.
        /// </summary>
        protected virtual object GetPropertyValue(PropertyInfo pinfo, object dataObject) {
            return pinfo.GetValue(dataObject, null);
        }

        /// <summary>
        /// Swaps single list entries; with Step above 1 only the entries at n and m move, unless a
        /// derived grid overrides this.
        /// </summary>
        protected virtual void SwapLines(IList list, int n, int m) {
            object obj = list[n];
            list[n] = list[m];
            list[m] = obj;
        }

        #endregion

        /// <summary>
        /// Clicking the column already sorted flips the direction, and any other column starts
        /// ascending; clicking one column twice gives ascending, then descending. The page returns
        /// to the first because the row order changes, and the new order appears at the next
        /// DataBind.
        /// </summary>
        protected void OnSortColumnImageClick(string columnName) {
            if (SortByColumnName == columnName) {
                SortOrderAscending = !SortOrderAscending;
            }
            else {
                SortOrderAscending = true;
            }
            SortByColumnName = columnName;

            if (OnSortColumnClick != null) {
                OnSortColumnClick(this, new EventArgs());
            }

            //reset paging and gui
            CurrentPageIndex = 0;
            if (DataPager != null) {
                DataPager.CurrentIndex = 1;
            }
        }

        /// <summary>
        /// With no sort column, SortByColumnName is the empty string, which finds no entry unless a
        /// column was registered under that key.
        /// </summary>
        private void SetSortImageVisible() {
            if (SortableColumnsDictionary.ContainsKey(SortByColumnName)) {
                var sc = SortableColumnsDictionary[SortByColumnName];
                if (sc != null) {
                    sc.SetSortImage(SortOrderAscending);
                }
            }
        }

        #endregion // DataGrid overrides

        #region Templates

        #region Generic datagrid templates

        #region EndHeader

        /// <summary>
        /// Header of the left or right end column: a literal image tag for that edge of the header
        /// row.
        /// </summary>
        private sealed class EndHeader : ITemplate {
            internal enum EndHeaderType : byte {
                Left = 0,
                Right = 1
            }

            private readonly EndHeaderType _type;

            public EndHeader(EndHeaderType type) {
                _type = type;
            }

            public void InstantiateIn(Control container) {
                LiteralControl ctrl = new LiteralControl();
                if (_type == EndHeaderType.Left) {
                    ctrl.Text = "<img src=\"" + ASPNetHelper.GetSolutionWebImage("datagridheaderleft.gif\"/>");
                }
                else {
                    ctrl.Text = "<img src=\"" + ASPNetHelper.GetSolutionWebImage("datagridheaderright.gif\"/>");
                }
                container.Controls.Add(ctrl);
            }
        }

        #endregion // EndHeader

        #region EmptyColumn

        /// <summary>
        /// Item template of the end columns; their cells stay empty.
        /// </summary>
        private sealed class EmptyColumn : ITemplate {
            public EmptyColumn() {
            }

            public void InstantiateIn(Control container) {
                // empty on purpose
            }
        }

        #endregion // EmptyColumn

        #region CDataGridTemplate

        /// <summary>
        /// Base for item templates that keep a link to their grid, the state of their column and a
        /// control ID. SetColumnState writes the column state once the columns exist.
        /// </summary>
        public abstract class CDataGridTemplate : ITemplate {
            private ColumnState _columnState;
            private string _ctrlID;
            private ExDataGrid _dgParent;

            #region Constructors

            protected CDataGridTemplate() {
            }

            /// <summary>
            /// Derived templates that read ParentDataGrid during binding, as CTemplateExImageButton
            /// does, need it set through this constructor or the property.
            /// </summary>
            protected CDataGridTemplate(ExDataGrid parentDataGrid) {
                _dgParent = parentDataGrid;
            }

            #endregion

            #region ITemplate Member

            public abstract void InstantiateIn(Control container);
            #endregion

            #region Public Properties

            public ExDataGrid ParentDataGrid {
                get { return _dgParent; }
                set { _dgParent = value; }
            }

            public ColumnState CurrentColumnState {
                get { return _columnState; }
                set { _columnState = value; }
            }

            public string CtrlID {
                get { return _ctrlID; }
                set { _ctrlID = value; }
            }

            #endregion

            #region Protected Methods

            protected string FormatStringForHTML(string str) {
                return HttpUtility.HtmlEncode(str);
            }

            #endregion
        }

        #endregion // CDataGridTemplate

        #region CControlHeaderTemplate

        /// <summary>
        /// Header showing optional literal text followed by an optional control; either one may be
        /// null. The same control instance is added each time the template is instantiated.
        /// </summary>
        protected class CControlHeaderTemplate : ITemplate {
            private readonly Control _ctrl = null;
            private readonly string _text = null;

            public CControlHeaderTemplate(string text) : this(text, null) {
            }

            public CControlHeaderTemplate(Control ctrl) : this(null, ctrl) {
            }

            public CControlHeaderTemplate(string text, Control ctrl) {
                _text = text;
                _ctrl = ctrl;
            }

            public string Text {
                get { return _text; }
            }

            public Control Control {
                get { return _ctrl; }
            }

            #region ITemplate Member

            public virtual void InstantiateIn(Control container) {
                if (_text != null) {
                    container.Controls.Add(new LiteralControl(_text));
                }
                if (_ctrl != null) {
                    container.Controls.Add(_ctrl);
                }
            }
            #endregion
        }

        #endregion // CControlHeaderTemplate
        #endregion // Generic datagrid  templates

        #region Images   

        #region CImageHeaderTemplate

        /// <summary>
        /// Header cell holding one image tag; the alt attribute is written only when the alt text
        /// is non-empty. Both values go into the tag exactly as given.
        /// </summary>
        protected class CImageHeaderTemplate : ITemplate {
            private readonly string _alt = null;

            // Var to hold the resource path to the image
            private readonly string _imgSrc = null;

            // Optional Texthandling
            public CImageHeaderTemplate(string imgSrc)
                : this(imgSrc, string.Empty) {
            }

            public CImageHeaderTemplate(string imgSrc, string alt) {
                _imgSrc = imgSrc;
                _alt = alt;
            }

            public virtual void InstantiateIn(Control container) {
                if (!string.IsNullOrEmpty(_alt)) {
                    container.Controls.Add(new
                                               LiteralControl(string.Format(
                                                   "<img src=\"{0}\" class=\"pngFix\" style=\"border-width:0px;border-style:none;\" alt=\"{1}\"/>",
                                                   _imgSrc, _alt)));
                }
                else {
                    container.Controls.Add(new LiteralControl(string.Format(
                                                                  "<img src=\"{0}\" class=\"pngFix\" style=\"border-width:0px;border-style:none;\"/>",
                                                                  _imgSrc)));
                }
            }
        }

        #endregion // CImageHeaderTemplate

        #region CImageHeaderTemplateExtended

        /// <summary>
        /// Adds the given control ahead of the image.
        /// </summary>
        protected class CImageHeaderTemplateExtended : CImageHeaderTemplate {
            private readonly Control _ctrl;

            public CImageHeaderTemplateExtended(string imgSrc, string alt, Control ctrl)
                : base(imgSrc, alt) {
                _ctrl = ctrl;
            }

            public override void InstantiateIn(Control container) {
                container.Controls.Add(_ctrl);
                base.InstantiateIn(container);
            }
        }
        #endregion // CImageHeaderTemplateExtended

        #endregion // Images

        #region Checkbox

        /// <summary>Template for datagrid checkbox</summary>
        protected abstract class CCheckboxTemplate : CDataGridTemplate {
            #region Protected Methods
            /// <summary>
            /// Optional CheckedChanged handler wired to each checkbox created; null attaches
            /// nothing.
            /// </summary>
            private readonly EventHandler _chkChanged;

            /// <summary>
            /// Derived templates set each checkbox from its row when it data-binds.
            /// </summary>
            protected abstract void checkbox_DataBinding(object sender, EventArgs e);

            #endregion

            #region Constructors

            protected CCheckboxTemplate() : this(null) {
            }

            protected CCheckboxTemplate(EventHandler checkChanged) {
                _chkChanged = checkChanged;
            }

            #endregion

            #region ITemplate Members

            public override void InstantiateIn(Control container) {
                CheckBox chk = new CheckBox();
                chk.DataBinding += checkbox_DataBinding;
                if (_chkChanged != null) {
                    chk.CheckedChanged += _chkChanged;
                }
                container.Controls.Add(chk);
            }

            #endregion
        }

        #endregion // Checkbox

        #region ImageButtons

        #region CTemplateExImageButton

        /// <summary>
        /// Image button template whose CommandArgument comes from the row, which arrives as either
        /// a DataRow or a DataRowView.
        /// </summary>
        protected abstract class CTemplateExImageButton : CDataGridTemplate {
            private readonly bool _enabled = true;
            private readonly EventHandler _evtHandler;
            private readonly string _text = string.Empty;

            protected abstract string GetCommandArgument(ref DataRow dr);

            protected abstract string GetCommandArgument(ref DataRowView dr);


            protected CTemplateExImageButton(string text, EventHandler evtHandler, bool enabled,
                                             ExDataGrid parentDataGrid)
                : base(parentDataGrid) {
                _text = text;
                _enabled = enabled;
                _evtHandler = evtHandler;
            }

            #region ITemplate implementation

            public override void InstantiateIn(Control container) {
                ExImageButton ctrl = new ExImageButton();
                ctrl.Text = _text;
                if (_evtHandler != null) {
                    ctrl.Click += _evtHandler;
                }
                ctrl.Enabled = _enabled;
                ctrl.DataBinding += OnDataBinding;

                container.Controls.Add(ctrl);
            }
            #endregion

            /// <summary>
            /// Enabled is reset from the grid's AdministrationState at every bind, so the
            /// constructor's enabled flag matters only for buttons that never bind. Any data item
            /// that is not a DataRow is cast to DataRowView, so other item types throw
            /// InvalidCastException.
            /// </summary>
            public virtual void OnDataBinding(object sender, EventArgs e) {
                ExImageButton ctrl = (ExImageButton) sender;
                ctrl.Enabled = ParentDataGrid.AdministrationState;

                // The naming container is the grid row, since a table cell is not a naming
                // container.
                DataGridItem dgItem = (DataGridItem) ctrl.NamingContainer;
                if (dgItem.DataItem is DataRow) {
                    DataRow dr = (DataRow) dgItem.DataItem;
                    ctrl.CommandArgument = GetCommandArgument(ref dr);
                }
                else {
                    DataRowView dr = (DataRowView) dgItem.DataItem;
                    ctrl.CommandArgument = GetCommandArgument(ref dr);
                }
            }
        }

        #endregion //CTemplateExImageButton

        #region CTemplateImageButton

        /// <summary>
        /// ImageButton variant that accepts only DataRow items; binding any other item type fails
        /// at the cast in OnDataBinding.
        /// </summary>
        protected abstract class CTemplateImageButton : CDataGridTemplate {
            #region Private members

            protected ImageClickEventHandler _evtHandler;
            protected string _imgUrl;

            #endregion

            protected abstract string GetCommandArgument(ref DataRow dr);

            protected CTemplateImageButton(string imgUrl, ImageClickEventHandler evtHandler) {
                _imgUrl = imgUrl;
                _evtHandler = evtHandler;
            }

            #region ITemplate implementation

            public override void InstantiateIn(Control container) {
                ImageButton ib = new ImageButton();
                ib.ImageUrl = _imgUrl;
                ib.DataBinding += OnDataBinding;
                if (_evtHandler != null) {
                    ib.Click += _evtHandler;
                }
                container.Controls.Add(ib);
            }

            public virtual void OnDataBinding(object sender, EventArgs e) {
                ImageButton ib = (ImageButton) sender;
                DataGridItem dgItem = (DataGridItem) ib.NamingContainer;
                DataRow dr = (DataRow) dgItem.DataItem;
                ib.CommandArgument = GetCommandArgument(ref dr);
            }

            #endregion
        }


        #endregion // CTemplateImageButton

        #region CTemplateImage

        /// <summary>
        /// Same image button with no click handler attached.
        /// </summary>
        protected abstract class CTemplateImage : CTemplateImageButton {
            protected CTemplateImage(string imgUrl)
                : base(imgUrl, null) {
            }
        }

        #endregion // CTemplateImage

        #endregion // ImageButtons

        #region DataBinding Templates

        #region CTemplateDataControlBase

        /// <summary>
        /// Binds a property value of the data item to the provided Control.
        /// Is generic and reflection based.
        /// </summary>
        /// <typeparam name="TClassType">Containing objecttype.</typeparam>
        /// <typeparam name="TPropertyValue">Type of the property that decorates the control.</typeparam>
        /// <typeparam name="TControl">Type of the control that is decorated with the value.</typeparam>
        public abstract class CTemplateDataControlBase<TClassType, TPropertyValue, TControl> : ITemplate
            where TControl : Control, new()
            where TClassType : class {
            #region Private Fields

            private readonly string _propertyValueName = null;

            #endregion

            #region Constructors

            /// <summary>
            /// The only usable constructor; the property name given here is looked up by reflection
            /// at every bind.
            /// </summary>
            protected CTemplateDataControlBase(string propertyValueName) {
                _propertyValueName = propertyValueName;
            }

            private CTemplateDataControlBase() {
            }

            #endregion

            #region Public Methods

            /// <summary>
            /// Creates a new control for each cell and hooks its binding before InitializeControl
            /// runs, then adds it to the cell.
            /// </summary>
            public virtual void InstantiateIn(Control container) {
                TControl ctrl = new TControl();
                ctrl.DataBinding += ctrl_DataBinding;

                InitializeControl(ctrl);

                container.Controls.Add(ctrl);
            }

            #endregion

            #region Protected Methods

            protected virtual void InitializeControl(TControl ctrl) {
            }

            /// <summary>
            /// On binding, fetches the row's object and hands it to CustomDataBinding, which by
            /// default passes the named property's value to SetValue.
            /// </summary>
            private void ctrl_DataBinding(object sender, EventArgs e) {
                TControl ctrl = sender as TControl;
                TClassType data = GetDataObject(ctrl);
                CustomDataBinding(ctrl, data);
            }

            protected abstract void SetValue(TControl ctrl, TPropertyValue value);

            #region DataUpdate
            protected virtual void CustomDataBinding(TControl ctrl, TClassType data) {
                // Overriding this lets a derived template bind from the whole object instead of
                // one property.
                SetValue(ctrl, GetPropertyValue(data));
            }

            /// <summary>
            /// Outside a grid row the cast yields null, and GetObject then throws when it reads
            /// DataItem.
            /// </summary>
            protected TClassType GetDataObject(TControl ctrl) {
                DataGridItem dataGridItem = ctrl.NamingContainer as DataGridItem;
                return GetObject<TClassType>(dataGridItem);
            }

            /// <summary>
            /// Looks up the property on the object's runtime type, including non-public ones. A
            /// missing property or a null object throws NullReferenceException, and a value of
            /// another type fails the cast. For example, CTemplateDataLabel&lt;Foo&gt;("Name")
            /// reads Foo.Name as a string.
            /// </summary>
            protected TPropertyValue GetPropertyValue(TClassType data) {
                PropertyInfo propInfo = data.GetType().GetProperty(_propertyValueName,
                                                                   BindingFlags.FlattenHierarchy
                                                                   | BindingFlags.Instance
                                                                   | BindingFlags.NonPublic
                                                                   | BindingFlags.Public);
                return (TPropertyValue) propInfo.GetValue(data, null);
            }
            #endregion

            #endregion
        }
        #endregion // CTemplateDataControlBase

        #region CTemplateLiteralControl

        /// <summary>
        /// Updates only the text of the provided Control as a literal.
        /// Is generic and reflection based.
        /// </summary>
        /// <typeparam name="TClassType">Containing objecttype.</typeparam>
        protected class CTemplateDataLabel<TClassType> : CTemplateDataControlBase<TClassType,
                                                             string, Literal> where TClassType : class {
            public CTemplateDataLabel(string propertyName) : base(propertyName) {
            }

            protected override void SetValue(Literal ctrl, string value) {
                ctrl.Text = Functions.HtmlEncode(value);
            }
        }

        #endregion // CTemplateLiteralControl

        #region CTemplateDataButton

        /// <summary>
        /// Sets the command argument of the provided button from a property value.
        /// Is generic and reflection based.
        /// </summary>
        /// <typeparam name="TClassType">Containing objecttype.</typeparam>
        public sealed class CTemplateDataButton<TClassType, TPropertyValue> :
            CTemplateDataControlBase<TClassType, TPropertyValue, ExImageButton> where TClassType : class {
            private readonly EventHandler _evtHandler;
            private readonly string _txt = string.Empty;

            public CTemplateDataButton(string txt, EventHandler evtHandler, string propertyValueName)
                : base(propertyValueName) {
                _txt = txt;
                _evtHandler = evtHandler;
            }

            /// <summary>
            /// Runs once for each button created, before it is added to the cell; a null handler
            /// adds nothing to Click.
            /// </summary>
            protected override void InitializeControl(ExImageButton ctrl) {
                ctrl.Text = _txt;
                ctrl.Click += _evtHandler;
            }

            /// <summary>
            /// A null reference value throws here, because ToString is called on it.
            /// </summary>
            protected override void SetValue(ExImageButton ctrl, TPropertyValue value) {
                ctrl.CommandArgument = value.ToString();
            }
        }

        #endregion // CTemplateDataButton

    #endregion  // DataBindingTemplates
        #endregion //Templates

        #region Helper classes

        /// <summary>
        /// Only four distinct values exist, 0 to 3, in the order of the first four members. Every
        /// later member is an alias, so it behaves exactly like its target in comparisons, switches
        /// and ViewState.
        /// </summary>
        public enum ColumnState {
            ENABLED,
            DISABLED,
            HIDDEN,
            INVISIBLE, // don't use the invisible, use the HIDDEN
            /// <summary>The name the enterprise administration's grids give <see cref="HIDDEN"/>.</summary>
            Hidden = HIDDEN,
            /// <summary>The name the older site's product key grid gives a column it leaves out of the grid (<see cref="INVISIBLE"/>).</summary>
            Deactivated = INVISIBLE,
            /// <summary>The name the enterprise administration's user group grid gives a column that is shown unless set <see cref="HIDDEN"/> (<see cref="ENABLED"/>).</summary>
            Optional = ENABLED,
            /// <summary>The names the plug-ins' grids give <see cref="ENABLED"/> and <see cref="DISABLED"/>, a column shown
            /// whose controls may be used or not.</summary>
            Enabled = ENABLED,
            Default = ENABLED,
            Editable = ENABLED,
            Disabled = DISABLED,
            ReadOnly = DISABLED,
            /// <summary>The names the POP3 connector's grids give a column that the grid leaves out (<see cref="INVISIBLE"/>).</summary>
            None = INVISIBLE,
            NonExisting = INVISIBLE,
            /// <summary>The name the enterprise administration's mailbox grids give a column they leave out of the grid (<see cref="INVISIBLE"/>).</summary>
            Removed = INVISIBLE,
            /// <summary>The name the enterprise administration's grid of the mailboxes of a policy change gives a column it leaves to its base, which leaves it out (<see cref="INVISIBLE"/>).</summary>
            Ignore = INVISIBLE,
            /// <summary>The names the Exchange edition's extended SMTP filtering grids give a column shown
            /// (<see cref="ENABLED"/>), one hidden (<see cref="HIDDEN"/>) and one left out of the grid (<see cref="INVISIBLE"/>).</summary>
            Visible = ENABLED,
            AlwaysVisible = ENABLED,
            MandatoryVisible = ENABLED,
            VisibleDefaultVisible = ENABLED,
            Overlay = ENABLED,
            MandatoryHidden = HIDDEN,
            VisibleDefaultHidden = HIDDEN,
            Invisible = INVISIBLE
        }

        #endregion

    }
    #endregion
}
