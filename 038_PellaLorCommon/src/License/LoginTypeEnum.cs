namespace PellaLor.Common.License
{
  /// <summary>
  /// The kind of a login to the licence server: the login of the solution, or the full login that reads the licences of
  /// every usergroup (the hosted editions)
  /// </summary>
  public enum LoginTypeEnum : byte
  {
    SimpleLogin = 0,
    FullLogin = 1
  }
}
