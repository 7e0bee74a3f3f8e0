using System;

namespace PellaLor.Common.IO.Serialization.JSON
{
	/// <summary>
	/// One attribute of a JSON object to be read: its name and what is done with its value.
	/// Created by the CreateAttributeDeserializer methods of <see cref="JsonReader"/> and read by
	/// <see cref="JsonReader.Deserialize(JsonAttributeDeserializer[])"/>.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public sealed class JsonAttributeDeserializer
	{
		private readonly JsonReader _reader;
		private readonly string _name;
		private readonly Action<JsonReader, bool, object> _read;

		/// <summary>
		/// Initializes an attribute.
		/// </summary>
		/// <param name="reader">The reader that created the attribute.</param>
		/// <param name="name">Attribute name.</param>
		/// <param name="read">Called with the reader, whether the attribute is there, and its
		/// JSON value.</param>
		internal JsonAttributeDeserializer(JsonReader reader, string name, Action<JsonReader, bool, object> read)
		{
			if (name == null)
			{
				throw new ArgumentNullException("name");
			}

			_reader = reader;
			_name = name;
			_read = read;
		}

		/// <summary>
		/// The reader that created the attribute.
		/// </summary>
		internal JsonReader Reader
		{
			get { return _reader; }
		}

		/// <summary>
		/// The attribute name.
		/// </summary>
		internal string Name
		{
			get { return _name; }
		}

		/// <summary>
		/// Reads the attribute from the object the reader stands on.
		/// </summary>
		internal void Deserialize(JsonReader reader)
		{
			object value;
			bool found = reader.TryGetAttribute(_name, out value);
			_read(reader, found, value);
		}
	}
}
