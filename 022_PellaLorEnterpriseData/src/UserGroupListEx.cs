#region References

using System;
using System.Runtime.Serialization;
using PellaLor.Enterprise.Data.Serialization.Data;

#endregion

namespace PellaLor.Enterprise.Data
{
  /// <summary>
  /// The user groups handed over remoting (the engine, the user group directory and the administration): the data set
  /// travels as one byte array, as the other Ex data sets of the line do.
  /// </summary>
  [Serializable]
  public class UserGroupListEx : UserGroupList, ISerializable
  {
    #region Constructors

    public UserGroupListEx()
    {
    }

    protected UserGroupListEx(SerializationInfo info, StreamingContext context)
    {
      AdoNetHelper.DeserializeTypedDataSet(this, (byte[]) info.GetValue("_", typeof (byte[])));
    }

    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      info.AddValue("_", AdoNetHelper.SerializeTypedDataSet(this));
    }

    #endregion
  }
}
