namespace PellaLor.Common.Reflection
{
  /// <summary>
  /// This is a delegate
  /// </summary>
  public delegate void ActionWithOutParam<PARAM1, PARAM2, PARAM3, PARAM4>(PARAM1 p1, PARAM2 p2, 
    out PARAM3 p3, out PARAM4 p4);
}
