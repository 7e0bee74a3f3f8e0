#region References

using System;
using System.Runtime.Serialization;
using PellaLor.Enterprise.Data.Serialization.Data;

#endregion

namespace PellaLor.Enterprise.Data
{
  /// <summary>
  /// The top statistics handed over remoting (the data manager and the administration site): the data set travels as
  /// one byte array, as the other Ex data sets of the line do.
  /// </summary>
  [Serializable]
  public class TopListsEx : TopLists, ISerializable
  {
    #region Constructors

    public TopListsEx()
    {
    }

    protected TopListsEx(SerializationInfo info, StreamingContext context)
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
