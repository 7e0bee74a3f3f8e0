using System;
using System.Runtime;
using System.Runtime.Serialization;

using PellaLor.Common.Data;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Service;

namespace PellaLor.Enterprise.Plugin.v1.Client.Service.NotificationManager
{
    /// <summary>
    /// Settings specific for the notification manager
    /// </summary>
    [Serializable]
    internal sealed class NotificationManagerSettings : Settings,
                                                        IAutomateSerialization,
                                                        IPluginServiceSettings,
                                                        IJSONSerializableObject
    {
        /// <summary>
        /// Together these give a default daily send time of 00:05:00. DEFAULT_SECOND has no
        /// matching field, so only the hour and minute are stored.
        /// </summary>
        public const int DEFAULT_HOUR = 0;
        public const int DEFAULT_MINUTE = 5;
        public const int DEFAULT_SECOND = 0;

        /// <summary>
        /// Hour to process notifications
        /// </summary>
        public int SendHour = NotificationManagerSettings.DEFAULT_HOUR;

        /// <summary>
        /// Minute to process notifications
        /// </summary>
        public int SendMinute = NotificationManagerSettings.DEFAULT_MINUTE;

        /// <summary>
        /// Initializes a new instance of the NotificationManagerSettings class
        /// Needed for serialization.
        /// </summary>
        public NotificationManagerSettings()
            : base()
        { }

        /// <summary>
        /// Initializes a new instance of the NotificationManagerSettings class
        /// Used for cloning the object.
        /// </summary>
        /// <param name="clone">Clone target</param>
        private NotificationManagerSettings(NotificationManagerSettings clone)
        {
            // Only the hour and minute are copied; anything held by the base Settings class is
            // left at its default in the clone.
            this.SendHour = clone.SendHour;
            this.SendMinute = clone.SendMinute;
        }

        /// <summary>
        /// Deserialization constructor.
        /// </summary>
        /// <param name="info">Serialization info</param>
        /// <param name="context">Streaming context</param>
        public NotificationManagerSettings(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }

        /// <summary>
        /// Serialize the fields using the streaming API
        /// </summary>
        /// <param name="writer">The object writer that writes to the desired output</param>
        public void JsonSerialize(JsonWriter writer)
        {
            writer.Serialize(
                writer.CreateAttributeSerializer("SendHour", this.SendHour, true),
                writer.CreateAttributeSerializer("SendMinute", this.SendMinute, true));
        }

        /// <summary>
        /// Deserialize the fields using the streaming API
        /// </summary>
        /// <param name="reader">The object reader that reads from the input</param>
        public void JsonDeserialize(JsonReader reader)
        {
            // An attribute missing from the JSON input falls back to 0 for the hour and 5 for the
            // minute.
            reader.Deserialize(
                reader.CreateAttributeDeserializer("SendHour", (v) => { this.SendHour = v; }, NotificationManagerSettings.DEFAULT_HOUR, true),
                reader.CreateAttributeDeserializer("SendMinute", (v) => { this.SendMinute = v; }, NotificationManagerSettings.DEFAULT_MINUTE, true));
        }

        #region IPluginServiceSettings Members

        /// <summary>
        /// Clones the service interface settings to give a non-reference clone.
        /// </summary>
        /// <returns>Clone of current class.</returns>
        public IPluginServiceSettings Clone()
        {
            return new NotificationManagerSettings(this);
        }

        #endregion

        #region ISettings Members

        /// <summary>
        /// Ensures a settings object contains  a valid combination of settings
        /// </summary>
        /// <returns>Boolean indicating whether the settings has been placed in a valid state.</returns>
        public bool Validate()
        {
            // Always succeeds, so out-of-range hours or minutes are never rejected here.
            return true;
        }

        #endregion
    }
}
