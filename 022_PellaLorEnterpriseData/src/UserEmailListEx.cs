#region References

using System;
using System.Runtime.Serialization;
using PellaLor.Enterprise.Data.Serialization.Data;

#endregion

namespace PellaLor.Enterprise.Data
{
  /// <summary>
  /// The mails of a mailbox's PellaLor folder handed over remoting (the mail server connector and the administration
  /// site): the data set travels as one byte array, as the other Ex data sets of the line do.
  /// </summary>
  [Serializable]
  public class UserEmailListEx : UserEmailList, ISerializable
  {
    #region Constructors

    public UserEmailListEx()
    {
    }

    protected UserEmailListEx(SerializationInfo info, StreamingContext context)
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
