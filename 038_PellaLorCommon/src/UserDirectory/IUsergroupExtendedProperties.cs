/*
 * Holds a usergroup's extra descriptive data: its postal location, an approximate email count and
 * its creation time. The data is settings that serialize in both binary and JSON form, and
 * IUsergroup.ExtendedProperties exposes it.
 */
using System;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Plugin.v1;

namespace PellaLor.Common.UserDirectory
{
  public interface IUsergroupExtendedProperties : ISettings,
    IFastSerializableObject,
    IJSONSerializableObjectWithSurrogate
  {
    string City { get; set; }
    string Address { get; set; }
    string Country { get; set; }
    UInt32 ApproxEmailCount { get; set; }
    string ZipCode { get; set; }
    string State { get; set; }
    DateTime UsergroupCreated { get; set; }
  }
}
