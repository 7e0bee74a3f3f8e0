using System;
using PellaLor.Common.Net.Distributed;
using PellaLor.Common.Threading;

namespace PellaLor.Common.UserDirectory
{
  /// <summary>
  /// Handles the access and queries to the usergroups.
  /// <para>
  /// Usergroups are automatically removed after a certain amount
  /// of time. This is controlled by the deletion time of the usergroup
  /// and is restored if a policy uses the usergroup. Thus the user must
  /// be enlisted atleast one time every 30 days to ensure that the usergroup
  /// isn't deleted.
  /// </para>
  /// </summary>
  public interface IUsergroupDirectory : IClusterAwareObject, IDisposable
  {
    /// <summary>
    /// Returns the synchronization object. This
    /// is a normal reader-writer lock which must
    /// be used to access the IUsergroupList object.
    /// </summary>
    IReaderWriterLock SyncObject { get; }

    /// <summary>
    /// Get the list of all usergroups
    /// </summary>
    IUsergroupList Usergroups { get; }

    /// <summary>
    /// Add a new IUsergroup to the directory
    /// </summary>
    /// <param name="usergroup">The IUsergroup to add</param>
    /// <returns>The GUID for the new usergroup</returns>
    Guid Add(IUsergroup usergroup);

    /// <summary>
    /// Removes a given usergroup from the directory
    /// </summary>
    /// <param name="usergroupID">The ID of the usergroup to rmeove</param>
    void Remove(Guid usergroupID);

    /// <summary>
    /// Validates that the specified usergroup name is not already used.
    /// </summary>
    /// <param name="usergroupName">The usergroup name</param>
    /// <returns>True if the usergroup name is valid, otherwise false.</returns>
    bool ValidateUsergroupName(String usergroupName);
  }
}
