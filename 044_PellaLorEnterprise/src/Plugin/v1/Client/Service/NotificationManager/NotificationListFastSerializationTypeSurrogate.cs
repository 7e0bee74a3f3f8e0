using System;

using PellaLor.Common.IO.Serialization;

namespace PellaLor.Enterprise.Plugin.v1.Client.Service.NotificationManager
{
    /// <summary>
    /// Surrogate class to be used by the serization writer and reader for NotificationEntry and NotificationList
    /// </summary>
    public sealed class NotificationListFastSerializationTypeSurrogate : IFastSerializationTypeSurrogate
    {
        /// <summary>
        /// Initializes a new instance of the NotificationListFastSerializationTypeSurrogate class
        /// </summary>
        public NotificationListFastSerializationTypeSurrogate()
            : base()
        { }

        /// <summary>
        /// Supports the following types:
        ///     -> NotificationEntry
        ///     -> NotificationList
        /// </summary>
        /// <param name="type">Type of the object being serialized or deserialized</param>
        /// <returns>true if supported, false otherwise</returns>
        public bool SupportsType(Type type)
        {
            // Only these exact types match; derived types are not supported, although both classes
            // are sealed.
            return (type == typeof(NotificationEntry) ||
                    type == typeof(NotificationList));
        }

        /// <summary>
        /// Serializes the object data
        /// </summary>
        /// <param name="writer">The serialization writer</param>
        /// <param name="value">The value being serialized</param>
        public void Serialize(SerializationWriter writer, object value)
        {
            // Exact type comparison is used, so this check must cover the same types that
            // SupportsType accepts.
            if (value.GetType() == typeof(NotificationEntry))
            {
                (value as NotificationEntry).SerializeObjectData(writer);
            }
            else if (value.GetType() == typeof(NotificationList))
            {
                (value as NotificationList).SerializeObjectData(writer);
            }
            else
            {
                // Reached only if the writer passes a value of a type this surrogate did not claim
                // in SupportsType.
                throw new InvalidOperationException(string.Format("{0} does not support Type: {1}", this.GetType().ToString(), value.GetType().ToString()));
            }
        }

        /// <summary>
        /// Deserializes the object data and create a new instance of the object.
        /// </summary>
        /// <param name="reader">The serialization writer</param>
        /// <param name="type">The type of the object being deserialized</param>
        /// <returns>The deserialized object</returns>
        public object Deserialize(SerializationReader reader, Type type)
        {
            if (type == typeof(NotificationEntry))
            {
                // The parameterless constructor is used, and DeserializeObjectData then fills the
                // fields from the stream.
                NotificationEntry obj = new NotificationEntry();
                obj.DeserializeObjectData(reader);
                return obj;
            }
            else if (type == typeof(NotificationList))
            {
                NotificationList obj = new NotificationList();
                obj.DeserializeObjectData(reader);
                return obj;
            }
            else
            {
                // Reached for any type other than the two that SupportsType accepts.
                throw new InvalidOperationException(string.Format("{0} does not support Type: {1}", this.GetType().ToString(), type.ToString()));
            }
        }

        /// <summary>
        ///  Registers the serialization surrogate. i.e. used to generate the translation between object and serialization surrogate-class
        /// </summary>
        public void RegisterSerializationSurrogate()
        {
            SerializationWriter.TypeSurrogates.Add(new NotificationListFastSerializationTypeSurrogate());
        }
    }
}
