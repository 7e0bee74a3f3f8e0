using System;

namespace PellaLor.Common.IO.Serialization
{
    using System.Runtime.InteropServices;
    /// <summary>
    /// Defines methods that enable serialization of specific types in a
    /// custom fashion.
    /// </summary>
    [ComVisible(false)]
    public interface IFastSerializationTypeSurrogate
    {
        /// <summary>
        /// Determines if the current surrogate support serialization
        /// of the type requested.
        /// </summary>
        /// <param name="type">Type under consideration.</param>
        /// <returns>True if type is supported otherwise false.</returns>
        bool SupportsType(Type type);

        /// <summary>
        /// Serialization of value instance of specific type.
        /// </summary>
        /// <param name="writer"> Writer, for serialization.</param>
        /// <param name="value"> Object to serialize.</param>
        void Serialize(SerializationWriter writer, object value);

        /// <summary>
        /// Deserialization of value instance of specific type.
        /// </summary>
        /// <param name="reader">Reader, for deserialization.</param>
        /// <param name="type"> Type of object.</param>
        object Deserialize(SerializationReader reader, Type type);
    }
}
