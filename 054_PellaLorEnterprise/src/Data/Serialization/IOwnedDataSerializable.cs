namespace PellaLor.Enterprise.Data.Serialization
{
	/// <summary>
	/// The see owned data serializable interface. Provides methods for converting
	/// native objects to serialized memory streams and back again.
	/// </summary>
	public interface IOwnedDataSerializable
	{
		/// <summary>
		/// DeserializeOwnedData must read values in the same order SerializeOwnedData wrote them,
		/// or every later field is misread.
		/// </summary>
		void SerializeOwnedData(SerializationWriter writer, object context);
		void DeserializeOwnedData(SerializationReader reader, object context);
	}
}
