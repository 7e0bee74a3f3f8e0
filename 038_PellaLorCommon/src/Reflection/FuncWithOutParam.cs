namespace PellaLor.Common.Reflection
{
  /// <summary>
  /// This is a delegate
  /// </summary>
  public delegate TRETVAL FuncWithOutParam<PARAM1, PARAM2, out TRETVAL>(out PARAM1 p1, out PARAM2 p2);

  /// <summary>
  /// This is a delegate
  /// </summary>
  public delegate TRETVAL FuncWithOutParam<PARAM1, PARAM2, PARAM3, out TRETVAL>(PARAM1 p1, PARAM2 p2, out PARAM3 p3);

  /// <summary>
  /// This is a delegate
  /// </summary>
  public delegate TRETVAL FuncWithOutParam<PARAM1, PARAM2, PARAM3, PARAM4, out TRETVAL>(PARAM1 p1, PARAM2 p2, PARAM3 p3, out PARAM4 p4);

  /// <summary>
  /// This is a delegate
  /// </summary>
  public delegate TRETVAL FuncWithOutParam<PARAM1, PARAM2, PARAM3, PARAM4, PARAM5, out TRETVAL>(PARAM1 p1, PARAM2 p2, PARAM3 p3, PARAM4 p4, out PARAM5 p5);

}
