using System;
using System.Collections.Generic;

namespace PellaLor.Common.IO.Serialization.JSON
{
	/// <summary>
	/// The reading methods of <see cref="JsonReader"/> in static form, and the reading of a set
	/// of attributes through the reader that created them.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public static class JsonReaderExtensions
	{
		/// <summary>
		/// Reads the attributes from the current JSON object; see <see cref="JsonReader.Deserialize(JsonAttributeDeserializer[])"/>.
		/// </summary>
		public static void Deserialize(this JsonReader reader, params JsonAttributeDeserializer[] attributes)
		{
			reader.Deserialize(attributes);
		}

		/// <summary>
		/// Reads a first group of attributes (or null) and then the others from the current JSON
		/// object; see <see cref="JsonReader.Deserialize(JsonAttributeDeserializer[], JsonAttributeDeserializer[])"/>.
		/// </summary>
		public static void Deserialize(this JsonReader reader, JsonAttributeDeserializer[] firstAttributes, params JsonAttributeDeserializer[] attributes)
		{
			reader.Deserialize(firstAttributes, attributes);
		}

		/// <summary>
		/// Reads the attributes through the reader that created them. Null entries are skipped.
		/// </summary>
		/// <param name="attributes">The attributes.</param>
		public static void Deserialize(this JsonAttributeDeserializer[] attributes)
		{
			if (attributes == null)
			{
				return;
			}

			foreach (JsonAttributeDeserializer attribute in attributes)
			{
				if (attribute != null)
				{
					attribute.Reader.Deserialize(attributes);
					return;
				}
			}
		}

		/// <summary>
		/// Creates an attribute of type T; see <see cref="JsonReader.CreateAttributeDeserializer{T}(string, Action{T}, T, bool, bool, bool)"/>.
		/// </summary>
		public static JsonAttributeDeserializer CreateAttributeDeserializer<T>(this JsonReader reader, string name, Action<T> setter, T defaultValue = default(T),
			bool deserializeDefault = true, bool nothrow = false, bool allowedToBeNull = false)
		{
			return reader.CreateAttributeDeserializer(name, setter, defaultValue, deserializeDefault, nothrow, allowedToBeNull);
		}

		/// <summary>
		/// Creates an attribute that holds a JSON array of T, read as an array. The reader's own
		/// methods take the list form, so a setter that fits both binds to the list.
		/// </summary>
		public static JsonAttributeDeserializer CreateAttributeDeserializer<T>(this JsonReader reader, string name, Action<T[]> setter, T[] defaultValue = null,
			bool deserializeDefault = true, bool nothrow = false, bool allowedToBeNull = false)
		{
			return reader.CreateArrayAttributeDeserializer(name, setter, defaultValue, deserializeDefault, nothrow, allowedToBeNull);
		}

		/// <summary>
		/// Creates an attribute of type T whose default value is given as an integer; see
		/// <see cref="JsonReader.CreateAttributeDeserializer{T}(string, Action{T}, int, bool, bool, bool)"/>.
		/// </summary>
		public static JsonAttributeDeserializer CreateAttributeDeserializer<T>(this JsonReader reader, string name, Action<T> setter, int defaultValue,
			bool deserializeDefault = true, bool nothrow = false, bool allowedToBeNull = false)
		{
			return reader.CreateAttributeDeserializer(name, setter, defaultValue, deserializeDefault, nothrow, allowedToBeNull);
		}

		/// <summary>
		/// Creates an attribute that holds a JSON array of T, read as a list.
		/// </summary>
		public static JsonAttributeDeserializer CreateAttributeDeserializer<T>(this JsonReader reader, string name, Action<List<T>> setter, List<T> defaultValue = null,
			bool deserializeDefault = true, bool nothrow = false, bool allowedToBeNull = false)
		{
			return reader.CreateAttributeDeserializer(name, setter, defaultValue, deserializeDefault, nothrow, allowedToBeNull);
		}

		/// <summary>
		/// Creates a string attribute.
		/// </summary>
		public static JsonAttributeDeserializer CreateAttributeDeserializer(this JsonReader reader, string name, Action<string> setter, string defaultValue = null,
			bool deserializeDefault = true, bool nothrow = false, bool allowedToBeNull = false)
		{
			return reader.CreateAttributeDeserializer(name, setter, defaultValue, deserializeDefault, nothrow, allowedToBeNull);
		}
	}
}
