/*
 * Holds the settings of the activity, core and exception logs and carries them through two
 * formats. SerializeObjectData and DeserializeObjectData use a binary stream matched by position.
 * JsonSerialize and JsonDeserialize use JSON attributes matched by name. Subclasses can add JSON
 * attributes through the two virtual hooks.
 */
using System;
using System.Web;
using System.Runtime.Serialization;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Plugin.v1;

namespace PellaLor.Common.Diagnostics
{
    [Serializable]
    public class DiagnosticsSettings : FastSerializableObject, IDiagnosticsSettings
    {
        public DiagnosticsSettings ()
        {
        }

        /// <summary>
        /// Passes info and context to the base class and sets no fields itself.
        /// </summary>
        protected DiagnosticsSettings (SerializationInfo info, StreamingContext context) :
            base (info, context)
        {
        }

        private ISettings _activityLogSettings = null;
        private ISettings _coreLogSettings = null;
        private ISettings _exceptionLogSettings = null;

        /// <summary>
        /// Writes the fields in a fixed order: activity, core, exception. DeserializeObjectData
        /// reads them back by position, so any change in order or count must be mirrored there.
        /// </summary>
        public override void SerializeObjectData (SerializationWriter writer)
        {
            writer.WriteObject (_activityLogSettings);
            writer.WriteObject (_coreLogSettings);
            writer.WriteObject (_exceptionLogSettings);
        }

        /// <summary>
        /// Each read uses an as cast, so an object that is not of the expected concrete type leaves
        /// the field null instead of throwing.
        /// </summary>
        public override void DeserializeObjectData (SerializationReader reader)
        {
            _activityLogSettings = reader.ReadObject () as ActivityLogSettings;
            _coreLogSettings = reader.ReadObject () as CoreLogSettings;
            _exceptionLogSettings = reader.ReadObject () as ExceptionLogSettings;
        }
        #region Properties
        public ISettings ActivityLogSettings
        {
            get
            {
                return _activityLogSettings;
            }
            set
            {
                _activityLogSettings = value;
            }
        }
        public ISettings CoreLogSettings
        {
            get
            {
                return _coreLogSettings;
            }
            set
            {
                _coreLogSettings = value;
            }
        }
        public ISettings ExceptionLogSettings
        {
            get
            {
                return _exceptionLogSettings;
            }
            set
            {
                _exceptionLogSettings = value;
            }
        }
        #endregion

        #region JSON Serialization support
        /// <summary>
        /// The JSON name Error carries the exception log settings, and JsonDeserialize looks it up
        /// by that same name.
        /// </summary>
        public void JsonSerialize(JsonWriter writer)
        {
            writer.Serialize(
                GetJsonAttributeSerializers(writer),
                writer.CreateAttributeSerializer(@"Activity", _activityLogSettings, true),
                writer.CreateAttributeSerializer (@"Error", _exceptionLogSettings, true),
                writer.CreateAttributeSerializer (@"Core", _coreLogSettings, true)
                );
        }

        public void JsonDeserialize(JsonReader reader)
        {
            reader.Deserialize(
                GetJsonAttributeDeserializers(reader),
                reader.CreateAttributeDeserializer<ActivityLogSettings>(@"Activity", (v) => { _activityLogSettings = v; }, null, true),
                reader.CreateAttributeDeserializer<ExceptionLogSettings>(@"Error", (v) => { _exceptionLogSettings = v; }, null, true),
                reader.CreateAttributeDeserializer<CoreLogSettings>(@"Core", (v) => { _coreLogSettings = v; }, null, true)
                );
        }

        /// <summary>
        /// Returns null here, and an override can supply extra attributes that are passed to the
        /// writer before the three log entries.
        /// </summary>
        protected virtual JsonAttributeSerializer[] GetJsonAttributeSerializers(JsonWriter writer)
        {
            return null;
        }

        /// <summary>
        /// Counterpart of GetJsonAttributeSerializers for reading, and it also returns null here.
        /// </summary>
        protected virtual JsonAttributeDeserializer[] GetJsonAttributeDeserializers(JsonReader reader)
        {
            return null;
        }
        #endregion
    }
}
