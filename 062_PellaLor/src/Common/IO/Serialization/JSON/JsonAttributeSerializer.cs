using System;
using System.IO;

namespace PellaLor.Common.IO.Serialization.JSON
{
	/// <summary>
	/// One attribute of a JSON object to be written: its name and how its value is written.
	/// Created by <see cref="JsonWriter.CreateAttributeSerializer{T}"/> and written by
	/// <see cref="JsonWriter.Serialize(JsonAttributeSerializer[])"/>.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public sealed class JsonAttributeSerializer
	{
		private readonly JsonWriter _writer;
		private readonly string _name;
		private readonly Action<JsonWriter> _writeValue;
		private readonly bool _nothrow;

		internal JsonAttributeSerializer(JsonWriter writer, string name, Action<JsonWriter> writeValue, bool nothrow)
		{
			if (name == null)
			{
				throw new ArgumentNullException("name");
			}

			_writer = writer;
			_name = name;
			_writeValue = writeValue;
			_nothrow = nothrow;
		}

		/// <summary>
		/// The writer that created the attribute.
		/// </summary>
		internal JsonWriter Writer
		{
			get { return _writer; }
		}

		/// <summary>
		/// The attribute name.
		/// </summary>
		internal string Name
		{
			get { return _name; }
		}

		/// <summary>
		/// Writes the attribute into the current object of the writer. With nothrow, a value
		/// whose writing fails is written as null.
		/// </summary>
		internal void Serialize(JsonWriter writer)
		{
			if (!_nothrow)
			{
				writer.WritePropertyName(_name);
				_writeValue(writer);
				return;
			}

			string json;
			try
			{
				// The value is written apart first, so a failure leaves no half-written value.
				using (StringWriter buffer = new StringWriter(System.Globalization.CultureInfo.InvariantCulture))
				{
					JsonWriter bufferWriter = writer.CreateBufferWriter(buffer);
					bufferWriter.WriteNested(delegate { _writeValue(bufferWriter); });
					json = buffer.ToString();
				}
			}
			catch (Exception)
			{
				json = "null";
			}

			writer.WritePropertyName(_name);
			writer.WriteRawValue(json);
		}
	}
}
