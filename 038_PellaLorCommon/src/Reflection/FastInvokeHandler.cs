namespace PellaLor.Common.Reflection
{
  /// <summary>
  /// Specifies the invocation of a method or property getter found by FastInvoke
  /// </summary>
  /// <param name="target">The target instance with the method</param>
  /// <param name="parameters">The parameters to invoke</param>
  /// <returns>The return value of the method, null for a void method</returns>
  public delegate object FastInvokeHandler(object target,
              object[] parameters);

  /// <summary>
  /// Specifies the invocation of a void method
  /// </summary>
  /// <param name="target">The target instance with the method</param>
  /// <param name="parameters">The parameters to invoke</param>
  public delegate void FastInvokeHandlerVoid(object target,
              object[] parameters);

  /// <summary>
  /// Specifies the invocation of a non-void method
  /// </summary>
  /// <typeparam name="TRETVAL">The return value type of the method</typeparam>
  /// <param name="target">The target instance with the method</param>
  /// <param name="parameters">The parameters to invoke</param>
  public delegate TRETVAL FastInvokeHandlerRetval<TRETVAL>(object target,
              object[] parameters);

}
