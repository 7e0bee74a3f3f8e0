using System.Collections.Generic;

namespace PellaLor.Common.IO.Serialization.JSON
{
	/// <summary>
	/// The writing methods of <see cref="JsonWriter"/> in static form, and the writing of a set
	/// of attributes through the writer that created them.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public static class JsonWriterExtensions
	{
		/// <summary>
		/// Writes the attributes as one JSON object; see <see cref="JsonWriter.Serialize(JsonAttributeSerializer[])"/>.
		/// </summary>
		public static void Serialize(this JsonWriter writer, params JsonAttributeSerializer[] attributes)
		{
			writer.Serialize(attributes);
		}

		/// <summary>
		/// Writes a first group of attributes (or null) and then the others as one JSON object;
		/// see <see cref="JsonWriter.Serialize(JsonAttributeSerializer[], JsonAttributeSerializer[])"/>.
		/// </summary>
		public static void Serialize(this JsonWriter writer, JsonAttributeSerializer[] firstAttributes, params JsonAttributeSerializer[] attributes)
		{
			writer.Serialize(firstAttributes, attributes);
		}

		/// <summary>
		/// Writes the attributes as one JSON object through the writer that created them. When
		/// every entry is null, nothing is written.
		/// </summary>
		/// <param name="attributes">The attributes, in the order they are written.</param>
		public static void Serialize(this JsonAttributeSerializer[] attributes)
		{
			if (attributes == null)
			{
				return;
			}

			foreach (JsonAttributeSerializer attribute in attributes)
			{
				if (attribute != null)
				{
					attribute.Writer.Serialize((IEnumerable<JsonAttributeSerializer>)attributes);
					return;
				}
			}
		}

		/// <summary>
		/// Creates an attribute to be written; see <see cref="JsonWriter.CreateAttributeSerializer{T}"/>.
		/// </summary>
		public static JsonAttributeSerializer CreateAttributeSerializer<T>(this JsonWriter writer, string name, T value,
			bool serialize = true, bool serializeDefault = true, bool quote = false, bool nothrow = false, bool ignoreEmpty = false)
		{
			return writer.CreateAttributeSerializer(name, value, serialize, serializeDefault, quote, nothrow, ignoreEmpty);
		}
	}
}
