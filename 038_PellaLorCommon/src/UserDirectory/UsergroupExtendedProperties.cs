using System;
using System.Runtime.Serialization;
using PellaLor.Common.Data;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.IO.Serialization.JSON;

namespace PellaLor.Common.UserDirectory
{
  /// <summary>
  /// Additional information about a usergroup (postal address, size and creation time)
  /// </summary>
  [Serializable]
  public sealed class UsergroupExtendedProperties : Settings, IUsergroupExtendedProperties
  {
    #region Private variables
    private string _city = String.Empty;
    private string _address = String.Empty;
    private string _country = String.Empty;
    private UInt32 _approxEmailCount = 0;
    private string _zipCode = String.Empty;
    private string _state = String.Empty;
    private DateTime _usergroupCreated = DateTime.MinValue;
    #endregion

    #region Constructors
    /// <summary>
    /// Constructor
    /// </summary>
    public UsergroupExtendedProperties()
    {
    }

    /// <summary>
    /// FastSerializableObject binary serialization constructor
    /// </summary>
    private UsergroupExtendedProperties(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
    }
    #endregion

    #region IUsergroupExtendedProperties Members
    /// <summary>
    /// Gets or sets the city
    /// </summary>
    public string City { get { return _city; } set { _city = value; } }

    /// <summary>
    /// Gets or sets the address
    /// </summary>
    public string Address { get { return _address; } set { _address = value; } }

    /// <summary>
    /// Gets or sets the country
    /// </summary>
    public string Country { get { return _country; } set { _country = value; } }

    /// <summary>
    /// Gets or sets the approximate number of emails of the usergroup
    /// </summary>
    public UInt32 ApproxEmailCount { get { return _approxEmailCount; } set { _approxEmailCount = value; } }

    /// <summary>
    /// Gets or sets the zip code
    /// </summary>
    public string ZipCode { get { return _zipCode; } set { _zipCode = value; } }

    /// <summary>
    /// Gets or sets the state
    /// </summary>
    public string State { get { return _state; } set { _state = value; } }

    /// <summary>
    /// Gets or sets the time the usergroup was created
    /// </summary>
    public DateTime UsergroupCreated { get { return _usergroupCreated; } set { _usergroupCreated = value; } }
    #endregion

    #region Serialization
    /// <summary>
    /// Implementation of IFastSerializableObject
    /// </summary>
    public override void SerializeObjectDataCallback(SerializationWriter writer)
    {
      writer.Write(_city);
      writer.Write(_address);
      writer.Write(_country);
      writer.Write(_approxEmailCount);
      writer.Write(_zipCode);
      writer.Write(_state);
      writer.Write(_usergroupCreated);
    }

    /// <summary>
    /// Implementation of IFastSerializableObject
    /// </summary>
    public override void DeserializeObjectDataCallback(SerializationReaderProxy reader, uint version)
    {
      switch (version)
      {
        case 1:
          {
            _city = reader.ReadString(String.Empty);
            _address = reader.ReadString(String.Empty);
            _country = reader.ReadString(String.Empty);
            _approxEmailCount = reader.ReadUInt32(0);
            _zipCode = reader.ReadString(String.Empty);
            _state = reader.ReadString(String.Empty);
            _usergroupCreated = reader.ReadDateTime(DateTime.MinValue);
            break;
          }
      }
    }

    /// <summary>
    /// Implementation of IFastSerializableObject
    /// </summary>
    public override uint Version { get { return 1; } }

    /// <summary>
    /// Serializes the properties using the specified JSON writer.
    /// </summary>
    public void JsonSerialize(JsonWriter writer)
    {
      writer.Serialize(
        writer.CreateAttributeSerializer("City", _city, true),
        writer.CreateAttributeSerializer("Address", _address, true),
        writer.CreateAttributeSerializer("Country", _country, true),
        writer.CreateAttributeSerializer("ApproxEmailCount", _approxEmailCount, true),
        writer.CreateAttributeSerializer("ZipCode", _zipCode, true),
        writer.CreateAttributeSerializer("State", _state, true),
        writer.CreateAttributeSerializer("UsergroupCreated", _usergroupCreated, true)
      );
    }

    /// <summary>
    /// Deserializes the properties using the specified JSON reader.
    /// </summary>
    public void JsonDeserialize(JsonReader reader)
    {
      reader.Deserialize(
        reader.CreateAttributeDeserializer("City", delegate(string v) { _city = v; }, _city, true),
        reader.CreateAttributeDeserializer("Address", delegate(string v) { _address = v; }, _address, true),
        reader.CreateAttributeDeserializer("Country", delegate(string v) { _country = v; }, _country, true),
        reader.CreateAttributeDeserializer("ApproxEmailCount", delegate(UInt32 v) { _approxEmailCount = v; }, _approxEmailCount, true),
        reader.CreateAttributeDeserializer("ZipCode", delegate(string v) { _zipCode = v; }, _zipCode, true),
        reader.CreateAttributeDeserializer("State", delegate(string v) { _state = v; }, _state, true),
        reader.CreateAttributeDeserializer("UsergroupCreated", delegate(DateTime v) { _usergroupCreated = v; }, _usergroupCreated, true)
      );
    }
    #endregion
  }
}
