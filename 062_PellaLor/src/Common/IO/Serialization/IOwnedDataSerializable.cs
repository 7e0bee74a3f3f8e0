/*
 * Writes and reads owned data through SerializationWriter and SerializationReader, with a caller's
 * context object.
 */
using System.Runtime.InteropServices;

namespace PellaLor.Common.IO.Serialization
{
    [ComVisible(false)]
    public interface IOwnedDataSerializable
    {
        void SerializeOwnedData(SerializationWriter writer, object context);
        void DeserializeOwnedData(SerializationReader reader, object context);
    }
}
