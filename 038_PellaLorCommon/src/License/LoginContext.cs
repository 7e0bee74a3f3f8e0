using System;

namespace PellaLor.Common.License
{
  /// <summary>
  /// A login to the licence server; a new one is a simple login of the whole solution
  /// </summary>
  public sealed class LoginContext : ILoginContext
  {
    public LoginTypeEnum LoginType { get; set; }

    public Guid UsergroupID { get; set; }
  }
}
