/*
 * Makes the typed dataset serializable by packing its whole contents into a single byte array
 * stored under the key "_". GetObjectData writes that array, and the private deserialization
 * constructor reads it back into a freshly built instance. Both sides must use the same key and
 * the same AdoNetHelper pair, or a round trip fails.
 */
using PellaLor.Common.Data.Schemas;
using PellaLor.Common.IO.Serialization;

namespace PellaLor.SMTP.Data.Schemas
{
  /// <summary>
  /// A class that extends the PellaLor.SMTP.Data.Schemas.InstallationDetails class and provices enhanced interoperabilty facilities such as cross AppDomain serialization via .NET Remoting and local and cross AppDomain communication using .NET Remoting. 
  /// </summary>
  [System.Serializable]
  public sealed class InstallationDetailsEx : InstallationDetails,
    System.Runtime.Serialization.ISerializable
  {
    #region Constructors
    /// <summary>
    /// Constructor.
    /// </summary>
    public InstallationDetailsEx()
    {
    }
    /// <summary>
    /// Deserialization constructor.
    /// </summary>
    /// <param name="info">Serialuzation information.</param>
    /// <param name="context">Streaming context.</param>
    private InstallationDetailsEx(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
    {
      // Loads the blob written by GetObjectData into this new instance; if the stream has no "_"
      // entry, GetValue throws a SerializationException.
      AdoNetHelper.DeserializeTypedDataSet(this, (byte[])info.GetValue("_", typeof(byte[])));
    }
    #endregion

    #region ISerializable Members
    /// <summary>
    /// Returns an PellaLor.SMTP.Data.Schemas.InstallationDetailsEx with the extended information for serialization.
    /// </summary>
    /// <param name="info">A System.Runtime.Serialization.SerializationInfo that holds the serialized object data about the exception being thrown.</param>
    /// <param name="context">A System.Runtime.Serialization.StreamingContext that contains contextual information about the source or destination.</param>
    public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
    {
      // Only this one entry is written, so everything the receiving side restores has to come from
      // this array.
      info.AddValue("_", AdoNetHelper.SerializeTypedDataSet(this));
    }
    #endregion
  }
}
