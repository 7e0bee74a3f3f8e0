using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using PellaLor.Common.Data;
using PellaLor.Common.IO.Serialization;

namespace PellaLor.Common.UserDirectory
{
  /// <summary>
  /// A list of usergroups, kept in the order they were added and found by their ID
  /// </summary>
  [Serializable]
  public sealed class UsergroupList : Settings, IUsergroupList
  {
    #region Private variables
    private List<IUsergroup> _usergroups = new List<IUsergroup>();
    #endregion

    #region Constructors
    /// <summary>
    /// Constructor
    /// </summary>
    public UsergroupList()
    {
    }

    /// <summary>
    /// FastSerializableObject binary serialization constructor
    /// </summary>
    private UsergroupList(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
    }
    #endregion

    #region Public methods
    /// <summary>
    /// Get the number of user groups in the list
    /// </summary>
    public int Count
    {
      get { return _usergroups.Count; }
    }

    /// <summary>
    /// Gets a IUserGroup object based on its ID
    /// </summary>
    /// <param name="usergroupID">The ID of the IUserGroup</param>
    /// <returns>The IUserGroup object or null if not found</returns>
    public IUsergroup GetUsergroup(Guid usergroupID)
    {
      foreach (IUsergroup current in _usergroups)
      {
        if (current.UsergroupID == usergroupID)
          return current;
      }
      return null;
    }

    /// <summary>
    /// Adds a usergroup to the list
    /// </summary>
    /// <param name="usergroup">The usergroup</param>
    public void Add(IUsergroup usergroup)
    {
      if (usergroup == null)
        throw new ArgumentNullException("usergroup");
      _usergroups.Add(usergroup);
    }

    /// <summary>
    /// Removes the usergroup with the given ID from the list
    /// </summary>
    /// <param name="usergroupID">The ID of the usergroup</param>
    /// <returns>True if a usergroup was removed</returns>
    public bool Remove(Guid usergroupID)
    {
      return _usergroups.RemoveAll(delegate(IUsergroup current) { return current.UsergroupID == usergroupID; }) > 0;
    }
    #endregion

    #region IEnumerable<IUsergroup> Members
    /// <summary>
    /// Returns an enumerator over the usergroups
    /// </summary>
    public IEnumerator<IUsergroup> GetEnumerator()
    {
      return _usergroups.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return _usergroups.GetEnumerator();
    }
    #endregion

    #region Serialization
    /// <summary>
    /// Implementation of IFastSerializableObject
    /// </summary>
    public override void SerializeObjectDataCallback(SerializationWriter writer)
    {
      writer.Write(_usergroups.Count);
      foreach (IUsergroup current in _usergroups)
        writer.WriteObject(current);
    }

    /// <summary>
    /// Implementation of IFastSerializableObject
    /// </summary>
    public override void DeserializeObjectDataCallback(SerializationReaderProxy reader, uint version)
    {
      _usergroups = new List<IUsergroup>();
      switch (version)
      {
        case 1:
          {
            int count = reader.ReadInt32(0);
            for (int i = 0; i < count; i++)
            {
              IUsergroup current = reader.ReadObject(null) as IUsergroup;
              if (current != null)
                _usergroups.Add(current);
            }
            break;
          }
      }
    }

    /// <summary>
    /// Implementation of IFastSerializableObject
    /// </summary>
    public override uint Version { get { return 1; } }
    #endregion
  }
}
