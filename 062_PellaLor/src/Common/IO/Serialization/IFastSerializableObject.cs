using System.Runtime.Serialization;
using System.Runtime.InteropServices;

namespace PellaLor.Common.IO.Serialization
{
    /// <summary>
    /// Defines a contract for a serializable object.
    /// </summary>
    [ComVisible(false)]
    public interface IFastSerializableObject : ISerializable
    {
        /// <summary>
        /// Must write fields in the same order and with the same types that DeserializeObjectData
        /// reads.
        /// </summary>
        void SerializeObjectData(SerializationWriter writer);

        void DeserializeObjectData(SerializationReader reader);
    }
}
