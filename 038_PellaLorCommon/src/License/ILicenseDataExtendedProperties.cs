using System;

namespace PellaLor.Common.License
{
  /// <summary>
  /// The properties of a licence record that the licence management keeps for itself: the user
  /// group and customer the record belongs to, and the failed logins to the licence system.
  /// </summary>
  internal interface ILicenseDataExtendedProperties
  {
    Guid UsergroupID { get; set; }

    string CustomerID { get; set; }

    uint FailedLoginCount { get; set; }
  }
}
