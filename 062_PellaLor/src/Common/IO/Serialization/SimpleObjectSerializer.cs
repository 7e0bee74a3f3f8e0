using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace PellaLor.Common.IO.Serialization
{
	/// <summary>
	/// Turns a simple serializable object into bytes and back (binary serialization of the object and what it holds), so
	/// that it can be kept where only plain values are kept, such as the properties of a mail in the transport service.
	/// </summary>
	public static class SimpleObjectSerializer
	{
		public static byte[] Serialize(this ISimpleSerializableObject value)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				new BinaryFormatter().Serialize(stream, value);
				return stream.ToArray();
			}
		}

		/// <summary>The object of the bytes; null for no bytes.</summary>
		public static T Deserialize<T>(byte[] data) where T : class, ISimpleSerializableObject
		{
			if (data == null || data.Length == 0)
				return null;
			using (MemoryStream stream = new MemoryStream(data))
			{
				return (T)new BinaryFormatter().Deserialize(stream);
			}
		}
	}
}
