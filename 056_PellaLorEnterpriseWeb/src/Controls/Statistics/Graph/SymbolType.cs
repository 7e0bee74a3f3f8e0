/*
 * Fixed numeric codes for point symbol shapes, with Empty as the highest value, 8.
 */
using System;

namespace PellaLor.Enterprise.Web.Controls.Statistics.Graph
{
  #region SymbolType Enum

  public enum SymbolType
  {
    Square = 0,
    Diamond = 1,
    Triangle = 2,
    Circle = 3,
    XCross = 4,
    Plus = 5,
    Star = 6,
    TriangleDown = 7,
    Empty = 8
  }

  #endregion SymbolType Enum

}
