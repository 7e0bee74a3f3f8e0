namespace PellaLor.Common.IO.Serialization
{
	/// <summary>
	/// The marker byte that SerializationWriter.WriteObject puts in front of every value, so that
	/// SerializationReader.ReadObject knows how the value that follows was stored.
	/// The numbers are part of the stored format: add new members at the end only.
	/// </summary>
	internal enum SerializedObjectTypeCode : byte
	{
		Null = 0,
		String = 1,
		Boolean = 2,
		Byte = 3,
		SByte = 4,
		Char = 5,
		Int16 = 6,
		UInt16 = 7,
		Int32 = 8,
		UInt32 = 9,
		Int64 = 10,
		UInt64 = 11,
		Single = 12,
		Double = 13,
		Decimal = 14,
		DateTime = 15,
		TimeSpan = 16,
		Guid = 17,
		/// <summary>
		/// A byte array, stored as its length and its bytes.
		/// </summary>
		ByteArray = 18,
		/// <summary>
		/// An enum value: its type, then its value as the underlying integral type.
		/// </summary>
		Enum = 19,
		/// <summary>
		/// A one-dimensional array: its element type, its length, then every element as an object.
		/// </summary>
		Array = 20,
		/// <summary>
		/// A List&lt;T&gt; or ArrayList: its type, its count, then every item as an object.
		/// </summary>
		List = 21,
		/// <summary>
		/// A Dictionary&lt;K, V&gt; or Hashtable: its type, its count, then every key and value as objects.
		/// </summary>
		Dictionary = 22,
		/// <summary>
		/// A value written by a registered IFastSerializationTypeSurrogate: its type, then the
		/// surrogate's data.
		/// </summary>
		Surrogate = 23,
		/// <summary>
		/// An IFastSerializableObject: its type, then what its SerializeObjectData wrote.
		/// </summary>
		FastSerializable = 24,
		/// <summary>
		/// Any other serializable object, stored as the bytes of the .NET binary formatter.
		/// </summary>
		Formatter = 25
	}
}
