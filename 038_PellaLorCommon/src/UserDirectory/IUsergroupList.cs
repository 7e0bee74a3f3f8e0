using System;
using System.Collections.Generic;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Plugin.v1;

namespace PellaLor.Common.UserDirectory
{
  /// <summary>
  /// A list of IUserGroups
  /// </summary>
  public interface IUsergroupList : ISettings,
    IFastSerializableObject,
    IEnumerable<IUsergroup>
  {
    /// <summary>
    /// Get the number of user groups in the list
    /// </summary>
    int Count { get; }


    /// <summary>
    /// Gets a IUserGroup object based on its ID
    /// </summary>
    /// <param name="usergroupID">The ID of the IUserGroup</param>
    /// <returns>The IUserGroup object or null if not found</returns>
    IUsergroup GetUsergroup(Guid usergroupID);
  }
}
