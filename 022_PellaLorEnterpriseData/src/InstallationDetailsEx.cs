namespace PellaLor.Enterprise.Data
  {
  [ global::System.Serializable()]
  public class InstallationDetailsEx : InstallationDetails, System.Runtime.Serialization.ISerializable
    {
    #region Constructors
    public InstallationDetailsEx()
      {}

    // for serialise and deserialize object through a remoting interface,
    // must implement those methods turn from binary sequence to object,
    // and vice versa
    protected InstallationDetailsEx( System.Runtime.Serialization.SerializationInfo info,
      System.Runtime.Serialization.StreamingContext context )
      {
        // The whole dataset travels as a single byte array under the key "_"; this key must match
        // the one written in GetObjectData.
        byte[] lByteArray = ( byte[] )info.GetValue( "_",typeof ( byte[] ));
        PellaLor.Enterprise.Data.Serialization.Data.AdoNetHelper.DeserializeTypedDataSet( this, lByteArray );
      }

    /// <summary>
    /// Serialises the typed dataset to bytes through AdoNetHelper so the data can be passed intact
    /// over remoting; the matching constructor reverses it.
    /// </summary>
    public void GetObjectData( System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context )
      {
        byte[] lByteArray;
        lByteArray = PellaLor.Enterprise.Data.Serialization.Data.AdoNetHelper.SerializeTypedDataSet( this );

        info.AddValue( "_", lByteArray );
      }
    #endregion
    }
  }
