using System;
using System.IO;
using System.Runtime.Serialization;

using PellaLor.Common.Data;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.IO.Serialization.JSON;

namespace PellaLor.Enterprise.Plugin.v1.Client.Service.NotificationManager
{
    /// <summary>
    /// Notification entry to store the necessary data to process the notification
    /// </summary>
    [Serializable]
    public sealed class NotificationEntry : Settings,
                                            IJSONSerializableObject
    {
        /// <summary>
        /// Bump this when the binary layout written by SerializeObjectDataCallback changes;
        /// DeserializeObjectDataCallback only reads fields when the stored version equals this
        /// value.
        /// </summary>
        private const uint VERSION = 1;

        /// <summary>
        /// The identifier and e-mail address have no setters, so after construction they change
        /// only through binary or JSON deserialization.
        /// </summary>
        private Guid _uniqueID;
        private string _emailAddress;
        private NotificationTypeEnum _type;
        private Guid _usergroupID;

        /// <summary>
        /// Initializes a new instance of the NotificationEntry class.
        /// Needed for de-serialization.
        /// </summary>
        public NotificationEntry()
            : base()
        { }

        /// <summary>
        /// Initializes a new instance of the NotificationEntry class
        /// </summary>
        /// <param name="uniqueID">Unique message-id param</param>
        /// <param name="emailAddress">Emailaddress of the receiving party</param>
        /// <param name="type">Type of notification</param>
        /// <param name="usergroupID">Usergroup-id of the recepients parent</param>
        public NotificationEntry(Guid uniqueID,
                                 string emailAddress,
                                 NotificationTypeEnum type,
                                 Guid usergroupID)
            : base()
        {
            _uniqueID = uniqueID;
            _emailAddress = emailAddress;
            _type = type;
            _usergroupID = usergroupID;
        }

        /// <summary>
        /// Initializes a new isntance of the NotificationEntry class
        /// </summary>
        /// <param name="reader">Serialization reader object</param>
        public NotificationEntry(SerializationReader reader)
            : base(reader)
        { }

        /// <summary>
        /// Initializes a new isntance of the NotificationEntry class
        /// </summary>
        /// <param name="info">Serialization info</param>
        /// <param name="context">Streaming context</param>
        private NotificationEntry(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }

        /// <summary>
        /// Deserializes the object data
        /// </summary>
        /// <param name="reader">Serialization reader proxy object</param>
        /// <param name="version">Current version of the object</param>
        public override void DeserializeObjectDataCallback(SerializationReaderProxy reader, uint version)
        {
            // A stream written under any other version leaves every field at its default value
            // rather than failing.
            if (version == VERSION)
            {
                // The read order must match the write order in SerializeObjectDataCallback
                // exactly: Guid, string, byte, Guid.
                _uniqueID = reader.ReadGuid(Guid.Empty);
                _emailAddress = reader.ReadString(string.Empty);
                // The type is stored as a single byte, so the enum's values must fit in 0 to 255
                // to round-trip.
                _type = (NotificationTypeEnum)reader.ReadByte((byte)0);
                _usergroupID = reader.ReadGuid(Guid.Empty);
            }
        }

        /// <summary>
        /// Serializes the data into the stream
        /// </summary>
        /// <param name="writer">Serialization writer</param>
        public override void SerializeObjectDataCallback(SerializationWriter writer)
        {
            // The string and byte go through the BinaryWriter overloads, so their encoding comes
            // from BinaryWriter rather than from the SerializationWriter overloads; the reader
            // calls must match that encoding.
            writer.Write(_uniqueID);
            ((BinaryWriter)writer).Write(_emailAddress);
            ((BinaryWriter)writer).Write((byte)_type);
            writer.Write(_usergroupID);
        }

        /// <summary>
        /// Gets the version of this entity object
        /// </summary>
        public override uint Version
        {
            get
            {
                return VERSION;
            }
        }

        /// <summary>
        /// The unique entity notification-id
        /// </summary>
        public Guid UniqueID
        {
            get
            {
                return _uniqueID;
            }
        }

        /// <summary>
        /// The destination emailaddress for the notification message
        /// </summary>
        public string EmailAddress
        {
            get
            {
                return _emailAddress;
            }
        }

        /// <summary>
        /// The type of notification
        /// </summary>
        public NotificationTypeEnum Type
        {
            get
            {
                return _type;
            }

            set
            {
                _type = value;
            }
        }

        /// <summary>
        /// The parent usergroupid of the recipient
        /// </summary>
        public Guid UsergroupID
        {
            get
            {
                return _usergroupID;
            }

            set
            {
                _usergroupID = value;
            }
        }

        /// <summary>
        /// Used to automatically register the serialization surrogate.
        /// DO NOT REMOVE FOR PLUGINS!!!!
        /// </summary>
        public override void RegisterSerializationSurrogate()
        {
            // Registers the surrogate that handles both NotificationEntry and NotificationList, so
            // either type registering it is enough for both.
            SerializationWriter.TypeSurrogates.Add(new NotificationListFastSerializationTypeSurrogate());
        }

        #region IJSONSerializableObject Members

        /// <summary>
        /// Serialize the fields using the streaming API
        /// </summary>
        /// <param name="writer">The object writer that writes to the desired output</param>
        public void JsonSerialize(JsonWriter writer)
        {
            // The type is written as an int under the name "NotificationType", not "Type";
            // JsonDeserialize must use the same names and the same int form.
            writer.Serialize(
                    writer.CreateAttributeSerializer("UniqueID", this._uniqueID, true),
                    writer.CreateAttributeSerializer("EmailAddress", this._emailAddress, true),
                    writer.CreateAttributeSerializer("NotificationType", (int)this._type, true),
                    writer.CreateAttributeSerializer("UsergroupID", this._usergroupID, true));
        }

        /// <summary>
        /// Deserialize the fields using the streaming API
        /// </summary>
        /// <param name="reader">The object reader that reads from the input</param>
        public void JsonDeserialize(JsonReader reader)
        {
            // An attribute missing from the input falls back to the given default: an empty Guid,
            // a null string or type value 0.
            reader.Deserialize(
                    reader.CreateAttributeDeserializer("UniqueID", (v) => { this._uniqueID = v; }, default(Guid), true),
                    reader.CreateAttributeDeserializer("EmailAddress", (v) => { this._emailAddress = v; }, default(string), true),
                    reader.CreateAttributeDeserializer("NotificationType", (v) => { this._type = (NotificationTypeEnum)v; }, default(int), true),
                    reader.CreateAttributeDeserializer("UsergroupID", (v) => { this._usergroupID = v; }, default(Guid), true));
        }

        #endregion
    }
}
