/*
 * A server control that renders one table cell acting as a horizontal or vertical divider.
 * CreateChildControls builds the cell, fixes its thickness at 9px in the divider's direction and,
 * for the dotted line type, tiles a dot image along that direction behind a spacer image. Type and
 * line come from the constructors or properties and are read only when child controls are created,
 * with view state switched off.
 */
namespace PellaLor.SMTP.Web.Controls
{
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;


    /// <summary>
    /// Summary description for TableDivider.
    /// </summary>
    public sealed class TableDivider
        : Control
    {
        #region TableDividerTypeEnum enum
        /// <summary>
        /// Horizontal is zero, so CreateChildControls tests it by equality and tests Vertical by
        /// its bit.
        /// </summary>
        public enum TableDividerTypeEnum
            : byte
        {
            Horizontal      = 0,
            Vertical        = 1
        }

        /// <summary>
        /// Dotted draws a repeated dot background; Empty leaves the cell with only the spacer
        /// image.
        /// </summary>
        public enum TableDividerLineTypeEnum
            : byte
        {
            Dotted          = 0,
            Empty           = 1,
            // The name the statistics page gives the line the divider draws
            Solid           = Dotted
        }
        #endregion

        #region Private Fields
        private TableDividerTypeEnum            _type;
        private TableDividerLineTypeEnum        _line;
        /// <summary>
        /// Zero, the default, means the cell gets no colspan; _rowSpan works the same way.
        /// </summary>
        private int                             _colSpan;
        private int                             _rowSpan;
        #endregion
        #region Public Properties
        #region public int ColumnSpan {get; set;}
        public int ColumnSpan
        {
            get { return _colSpan; }
            set { _colSpan = value; }
        }
        #endregion

        #region public int RowSpan {get; set;}
        public int RowSpan
        {
            get { return _rowSpan; }
            set { _rowSpan = value; }
        }
        #endregion

        #region public TableDividerTypeEnum DividerType {get; set;}
        public TableDividerTypeEnum DividerType
        {
            get { return _type; }
            set { _type = value; }
        }
        #endregion

        #region public TableDividerLineTypeEnum LineType {get; set;}
        public TableDividerLineTypeEnum LineType
        {
            get { return _line; }
            set { _line = value; }
        }
        #endregion
        #endregion

        #region Public Constructors
        #region public TableDivider()
        /// <summary>
        /// Defaults to a horizontal dotted divider.
        /// </summary>
        public TableDivider()
            : this(TableDividerTypeEnum.Horizontal, TableDividerLineTypeEnum.Dotted)
        {
        }
        #endregion

        #region public TableDivider(TableDividerTypeEnum type)
        public TableDivider(TableDividerTypeEnum type)
            : this(type, TableDividerLineTypeEnum.Dotted)
        {
        }
        #endregion

        #region public TableDivider(TableDividerTypeEnum type, TableDividerLineTypeEnum line)
        public TableDivider(TableDividerTypeEnum type, TableDividerLineTypeEnum line)
        {
            _type = type;
            _line = line;

            // No view state is saved for this control or its children.
            EnableViewState = false;
        }
        #endregion
        #endregion

        #region Protected Methods
        #region protected override void CreateChildControls()
        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            HtmlImage                   imgDot      = new HtmlImage();
            imgDot.Src = "/images/tdot.gif";

            HtmlTableCell               dotCell     = new HtmlTableCell();
            // A span of 0 leaves the attribute unset, so the cell spans one column or row.
            if (ColumnSpan != 0)
            {
                dotCell.ColSpan                         = ColumnSpan;
            }
            if (RowSpan != 0)
            {
                dotCell.RowSpan                         = RowSpan;
            }
            // Horizontal: the cell and image are 9px wide and the dot image repeats along x; the
            // vertical branch does the same with height and y.
            if (_type == TableDividerTypeEnum.Horizontal)
            {
                imgDot.Style["width"]                   =
                    dotCell.Style["width"]              = "9px";
                if (_line == TableDividerLineTypeEnum.Dotted)
                {
                    dotCell.Style["background-image"]   = "url('/images/hdot.gif')";
                    dotCell.Style["background-repeat"]  = "repeat-x";
                }
            }
            else if ((_type & TableDividerTypeEnum.Vertical) == TableDividerTypeEnum.Vertical)
            {
                imgDot.Style["height"]                  =
                    dotCell.Style["height"]             = "9px";
                if (_line == TableDividerLineTypeEnum.Dotted)
                {
                    dotCell.Style["background-image"]   = "url('/images/vdot.gif')";
                    dotCell.Style["background-repeat"]  = "repeat-y";
                }
            }

            Controls.Add(dotCell);
            dotCell.Controls.Add(imgDot);

            // Marks the children as built so CreateChildControls is not run again, which would add
            // a second cell.
            ChildControlsCreated = true;
        }
        #endregion
        #endregion
    }
}
