/*
 * Declares fixed numeric choices for dialog buttons, dialog icons and handling of dynamic
 * controls, plus two event delegate signatures whose argument types are declared elsewhere; the
 * dynamic-control delegate alone carries the Serializable attribute.
 */
using System;

namespace PellaLor.Enterprise.Web.Controls
{
  #region Enums

  public enum DialogMessageBoxButtons
  {
    OK = 0,
    OKCancel = 1,
    RetryCancel = 2,
    YesNo = 3,
    YesNoCancel = 4
  }

  public enum DialogMessageBoxIcon
  {
    None = 0,
    Exclamation = 1,
    Information = 2,
    Question = 3,
    Stop = 4
  }

  public enum HandleDynamicControls
  {
    DontPersist = 0,
    Persist = 1,
    ThrowException = 2
  }

  #endregion

  #region Event delegates
  public delegate void DialogResultEventHandler(object sender, DialogResultEventArgs e);

  [Serializable]
  public delegate void DynamicControlEventHandler(object sender, DynamicControlEventArgs e);
  #endregion
}
