/*
 * Renders a single table cell holding a spacer image that divides a table's rows or columns. A
 * horizontal divider fixes the width at 9px and a vertical one fixes the height, and a dotted line
 * adds a background image that repeats along the divider. Settings come from the constructors and
 * properties and are read when the child controls are built.
 */
namespace PellaLor.Enterprise.Administration.Controls {
  using System;
  using System.Web.UI;
  using System.Web.UI.HtmlControls;

  public sealed class TableDivider
    : System.Web.UI.Control {

    #region Enums

    public enum TableDividerLineTypeEnum : byte {
      Dotted = (byte)0x00,
      Empty = (byte)0x01
    }

    /// <summary>
    /// Horizontal is zero, so a bit test can never detect it. CreateChildControls therefore checks
    /// Horizontal by equality and Vertical by its bit.
    /// </summary>
    [Flags]
    public enum TableDividerTypeEnum : byte {
      Horizontal = (byte)0x00,
      Vertical = (byte)0x01
    }

    #endregion

    #region Private fields

    TableDividerTypeEnum _type;

    TableDividerLineTypeEnum _line;

    int _colSpan;

    int _rowSpan;

    #endregion

    #region Constructors

    public TableDivider()
      : this(TableDividerTypeEnum.Horizontal, TableDividerLineTypeEnum.Dotted) {
    }

    public TableDivider(TableDividerTypeEnum type)
      : this(type, TableDividerLineTypeEnum.Dotted) {
    }

    public TableDivider(TableDividerTypeEnum type, TableDividerLineTypeEnum line) {
      this._type = type;
      this._line = line;
      // The settings live in plain fields, so nothing relies on view state.
      this.EnableViewState = false;
    }

    #endregion

    #region Properties

    public int ColumnSpan {
      get {
        return this._colSpan;
      }
      set {
        this._colSpan = value;
      }
    }

    public int RowSpan {
      get {
        return this._rowSpan;
      }
      set {
        this._rowSpan = value;
      }
    }

    public TableDividerTypeEnum DividerType {
      get {
        return this._type;
      }
      set {
        this._type = value;
      }
    }

    public TableDividerLineTypeEnum LineType {
      get {
        return this._line;
      }
      set {
        this._line = value;
      }
    }

    #endregion

    #region Methods

    protected override void CreateChildControls() {

      base.CreateChildControls();

      HtmlImage image = new HtmlImage();
      image.Src = "/img/tdot.gif";

      HtmlTableCell cell = new HtmlTableCell();
      // A span of zero leaves the attribute unset.
      if (this.ColumnSpan != 0) {
        cell.ColSpan = this.ColumnSpan;
      }
      if (this.RowSpan != 0) {
        cell.RowSpan = this.RowSpan;
      }

      if (this._type == TableDividerTypeEnum.Horizontal) {
        // Sets the same width on both the image and the cell.
        image.Style["width"] = cell.Style["width"] = "9px";
        if (this._line == TableDividerLineTypeEnum.Dotted) {
          cell.Style["background-image"] = "url('/img/hdot.gif')";
          cell.Style["background-repeat"] = "repeat-x";
        }
      }

      if ((this._type & TableDividerTypeEnum.Vertical) == TableDividerTypeEnum.Vertical) {
        // Sets the same height on both the image and the cell.
        image.Style["height"] = cell.Style["height"] = "9px";
        if (this._line == TableDividerLineTypeEnum.Dotted) {
          cell.Style["background-image"] = "url('/img/vdot.gif')";
          cell.Style["background-repeat"] = "repeat-y";
        }
      }

      this.Controls.Add(cell);
      cell.Controls.Add(image);

      // Marks the children as built so EnsureChildControls does not build them again.
      base.ChildControlsCreated = true;
    }
    #endregion

  }

}
