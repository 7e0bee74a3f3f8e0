using System;
using System.Runtime.Serialization;

namespace PellaLor.Common.IO.Serialization
{
    /// <summary>
    /// Is allowed to be used as a base class.
    /// IMPORTANT CONSTRAINT: Do not inherit from this class if the interitor class store type references, unless the inheritor also inherit from SerializableCollectionObjectBase class!
    /// </summary>
    [Serializable]
    public abstract class FastSerializableObject : IFastSerializableObject, ISerializable
    {

        /// <summary>
        /// To be implemented in the inheriting classes to serialize all private and public variables belong to class.
        /// </summary>
        /// <param name="writer"></param>
        public abstract void SerializeObjectData(SerializationWriter writer);
        /// <summary>
        /// To be implemented in the inheriting classes to deserialize all private and public variables belong to class.
        /// </summary>
        /// <param name="reader"></param>
        public abstract void DeserializeObjectData(SerializationReader reader);


        /// <summary>
        /// In case of inheritance of this class the empty constructor should be implemented!
        /// </summary>
        protected FastSerializableObject()
        {
        }

        /// <summary>
        /// Deserialization constructor used by ISerializable formatters. It reads the single byte
        /// array stored under "_" by GetObjectData and hands it to DeserializeObjectData, so both
        /// sides must keep using the same key.
        /// </summary>
        protected FastSerializableObject(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            SerializationReader reader = null;
            try
            {
                // If the "_" entry is not a byte array, the cast yields null and the reader is
                // built from null.
                reader = new SerializationReader(info.GetValue("_", typeof(byte[])) as byte[]);
                DeserializeObjectData(reader);
            }
            finally
            {
                // The reader is closed even when DeserializeObjectData throws, so a partly read
                // object never keeps the reader open.
                if (reader != null)
                {
                    reader.Close();
                    reader = null;
                }
            }
        }


        #region ISerializable Members

        /// <summary>
        /// This method is for compatibility with any other serialization method that uses ISerializable interface.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // All fields are packed into one byte array, so a formatter sees a single opaque value
            // rather than one entry per field.
            using (SerializationWriter writer = new SerializationWriter(1024))
            {
                SerializeObjectData(writer);
                info.AddValue("_", writer.ToArray());
            }
        }

        #endregion

    }
}
