using System;

namespace PellaLor.Common.License
{
  /// <summary>
  /// What one login to the licence server is for: its kind and the usergroup it logs in (Guid.Empty for all)
  /// </summary>
  public interface ILoginContext
  {
    LoginTypeEnum LoginType { get; set; }

    Guid UsergroupID { get; set; }
  }
}
