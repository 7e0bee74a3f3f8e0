namespace PellaLor.Enterprise.Web.Controls
{
  #region PopupAction

  /// <summary>
  /// 0 is RaiseEvents, so it is the value an unset field defaults to.
  /// </summary>
  public enum PopupAction
  {
    RaiseEvents = 0,
    MessageWindow = 1,
    OpenLink = 2,
    // the pop-up that shows itself when the page loads (the licence and warning pop-ups of the enterprise administration's BasePage)
    OnLoad = 3
  }

  #endregion PopupAction

  #region PopupWindow ColorStyle

  /// <summary>
  /// No explicit values are given, so the numbers follow declaration order starting at 0. Inserting
  /// a member shifts every later value.
  /// </summary>
  public enum PopupColorStyle
  {
    Blue,
    Red,
    Green,
    Violet,
    Custom,
    // the warning colours of the pop-ups of the enterprise administration's BasePage
    highlight
  }

  #endregion PopupWindow ColorStyle

  #region Window Docking

  public enum PopupDocking
  {
    BottomLeft,
    BottomRight,
    TopLeft,
    TopRight,
    WindowCenter
  }

  #endregion Window Docking

  #region Window Alignment

  /// <summary>
  /// NonSet is -1, so Left takes 0 and is the default of an unset field rather than NonSet.
  /// </summary>
  public enum PopupWinTextAlign
  {
    NonSet = -1,
    Left,
    Center,
    Right,

  }
    #endregion Window Alignment

}
