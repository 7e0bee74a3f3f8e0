using System.IO;

namespace PellaLor.Common.IO.Serialization
{
	/// <summary>
	/// Reads back an object that ObjectSerializer wrote, from a reader or from its bytes.
	/// A DataSet that ObjectSerializer wrapped is returned as the DataSet again.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public static class ObjectDeserializer
	{
		/// <summary>
		/// Reads the next object from the reader.
		/// </summary>
		/// <param name="reader">The reader positioned at an object written by ObjectSerializer.SerializeObject.</param>
		/// <returns>The object, or null if null was written.</returns>
		public static object DeserializeObject(SerializationReader reader)
		{
			object data = reader.ReadObject();

			WrappedDataSet wrappedDataSet = data as WrappedDataSet;
			if (wrappedDataSet != null)
			{
				return wrappedDataSet.DataSet;
			}

			return data;
		}

		/// <summary>
		/// Reads an object from the bytes returned by ObjectSerializer.SerializeObjectToBytes.
		/// </summary>
		/// <param name="data">The serialized bytes.</param>
		public static object DeserializeObject(byte[] data)
		{
			return DeserializeObject(data, data.Length);
		}

		/// <summary>
		/// Reads an object from the first length bytes of the buffer.
		/// </summary>
		/// <param name="buffer">The buffer holding the serialized bytes.</param>
		/// <param name="length">The number of serialized bytes at the start of the buffer.</param>
		public static object DeserializeObject(byte[] buffer, int length)
		{
			using (SerializationReader reader = new SerializationReader(new MemoryStream(buffer, 0, length, false)))
			{
				return DeserializeObject(reader);
			}
		}
	}
}
