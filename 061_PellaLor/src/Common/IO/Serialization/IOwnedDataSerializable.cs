using System.Runtime.InteropServices;

namespace PellaLor.Common.IO.Serialization
{
	/// <summary>
	/// IOwnedDataSerializable interface, how owned data objects are serialized
	/// </summary>
	[ComVisible(false)]
	public interface IOwnedDataSerializable
	{
		/// <summary>
		/// Serialize owned data to stream
		/// </summary>
		/// <param name="writer">The stream writer to serialize to</param>
		/// <param name="context">What the writer has sent as context object</param>
		void SerializeOwnedData(SerializationWriter writer, object context);

		/// <summary>
		/// Deserialize owned data from stream
		/// </summary>
		/// <param name="reader">The reader to stream to deserialize from</param>
		/// <param name="context">What the reader has sent as context object</param>
		void DeserializeOwnedData(SerializationReader reader, object context);
	}
}
