namespace PellaLor.Common.Threading
{
  /// <summary>
  /// A callback without arguments, as the older callers of <see cref="TaskTimer.TaskItem"/> give it.
  /// </summary>
  public delegate void NoParamDelegate();
}
