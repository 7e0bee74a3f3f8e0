using System;

namespace PellaLor.Common.License
{
  /// <summary>
  /// Holds the extended properties of one licence record; LicenseData writes and reads them with
  /// its own fields.
  /// </summary>
  [Serializable]
  internal sealed class LicenseDataExtendedProperties : ILicenseDataExtendedProperties
  {
    private Guid _usergroupID = Guid.Empty;
    private string _customerID = string.Empty;
    private uint _failedLoginCount = 0;

    public Guid UsergroupID
    {
      get { return _usergroupID; }
      set { _usergroupID = value; }
    }

    public string CustomerID
    {
      get { return _customerID; }
      set { _customerID = value; }
    }

    public uint FailedLoginCount
    {
      get { return _failedLoginCount; }
      set { _failedLoginCount = value; }
    }
  }
}
