/*
 * Base class for settings objects written with the fast serializer: a uint Version comes first,
 * then the payload from SerializeObjectDataCallback. Subclasses either override both callbacks and
 * Version, or implement IAutomateSerialization. In the second case, every instance field that
 * reflection reports for the runtime type is written as a name-to-value dictionary and read back
 * by name.
 */
using System;
using PellaLor.Common.IO;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Plugin.v1;
using System.Reflection;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.InteropServices;

namespace PellaLor.Common.Data
{
    [Serializable]
    [ComVisible(false)]
    public abstract class Settings : FastSerializableObject, ISettings
    {
        public override void SerializeObjectData(SerializationWriter writer)
        {
            writer.Write(Version);
            SerializeObjectDataCallback(writer);
        }

        public virtual void SerializeObjectDataCallback(SerializationWriter writer)
        {
            if (this is IAutomateSerialization)
            {
                Dictionary<string, object> data = new Dictionary<string, object>();

                // Values are keyed by field name, so reading back matches fields by name rather
                // than by position, and fields may be reordered between versions.
                FieldInfo[] fields = this.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);

                for (int i = 0, n = fields.Length; i != n; i++)
                {
                    data.Add(fields[i].Name, fields[i].GetValue(this));
                }

                writer.Write(data);
            }
            else
            {
                throw new NotImplementedException("Class does not inherit from IAutomateSerialization - override SerializeObjectDataCallback(), DeserializeObjectDataCallback() and Version");
            }
        }

        public override void DeserializeObjectData(SerializationReader reader)
        {
            // The version written first is passed to the callback, so an override can read older
            // layouts differently.
            DeserializeObjectDataCallback(new SerializationReaderProxy(reader), reader.ReadUInt32());
        }

        public virtual void DeserializeObjectDataCallback(SerializationReaderProxy reader, uint version)
        {
            if (this is IAutomateSerialization)
            {
                Dictionary<string, FieldInfo> mappings = new Dictionary<string, FieldInfo>();

                FieldInfo[] fieldsDb = this.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);

                for (int i = 0, n = fieldsDb.Length; i != n; i++)
                {
                    mappings.Add(fieldsDb[i].Name, fieldsDb[i]);
                }

                // Names absent from the current class are skipped. Fields not found in the stream
                // keep whatever values they already had.
                Dictionary<string, object> deserialized = reader.ReadDictionary(new Dictionary<string, object>());

                foreach (string key in deserialized.Keys)
                {
                    FieldInfo fieldInfo;

                    if (mappings.TryGetValue(key, out fieldInfo))
                    {
                        // SetValue throws ArgumentException if the stored value's type no longer
                        // fits the field, for example after a field changes from int to long.
                        fieldInfo.SetValue(this, deserialized[key]);
                    }
                }
            }
            else
            {
                throw new NotImplementedException("Class does not inherit from IAutomateSerialization - override SerializeObjectDataCallback(), DeserializeObjectDataCallback() and Version");
            }
        }

        protected Settings() { }

        /// <summary>
        /// Creates the settings from what SerializeObjectData wrote to the reader.
        /// </summary>
        protected Settings(SerializationReader reader)
            : base(reader)
        { }

        protected Settings(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }

        /// <summary>
        /// Defaults to 0. The automatic path ignores the version on read, so overriding it matters
        /// only for classes with their own callbacks.
        /// </summary>
        public virtual uint Version
        {
            get { return 0; }
        }
    }
}
