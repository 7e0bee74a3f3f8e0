using System.Runtime.Serialization;
using System.Runtime.InteropServices;

namespace PellaLor.Common.IO.Serialization
{
	/// <summary>
	/// Interface describing that object (Type) will be serialized using PellaLor fast serialization
	/// instead of .NET serialization
	/// </summary>
	[ComVisible(false)]
	public interface IFastSerializableObject : ISerializable
	{
		/// <summary>
		/// The SerializerObjectData method is called by the SerializationWriter.WriteFastSerializableObject method 
		/// to serializer to a stream
		/// </summary>
		/// <param name="writer">The writer to use to serialize the object</param>
		void SerializeObjectData(SerializationWriter writer);

		/// <summary>
		/// The DeserializeObjectData method is called by the SerializationReader.ReadFastSerializableObject to 
		/// deserialize an object stored in a stream
		/// </summary>
		/// <param name="reader">The reader to use to deserialize the object</param>
		void DeserializeObjectData(SerializationReader reader);
	}
}
