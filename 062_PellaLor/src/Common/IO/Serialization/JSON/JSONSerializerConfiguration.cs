using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using PellaLor.Common.IO.Serialization.JSON.Converters;

namespace PellaLor.Common.IO.Serialization.JSON
{
	/// <summary>
	/// Writes values as JSON text and reads them back: the entry points for web responses,
	/// requests and script variables. JSON goes to and comes from streams as UTF-8.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public static class JSONSerializerConfiguration
	{
		/// <summary>
		/// The converters the writer and the reader consult before their own rules.
		/// </summary>
		private static readonly JsonConverter[] _converters = new JsonConverter[] { new JSONSerializationTypeSurrogateConverter() };

		/// <summary>
		/// UTF-8 without a byte order mark, which JSON.parse does not accept.
		/// </summary>
		private static readonly Encoding _encoding = new UTF8Encoding(false);

		#region Serialize

		/// <summary>
		/// Writes the value as JSON to the stream; the stream stays open.
		/// </summary>
		/// <param name="obj">Value to write.</param>
		/// <param name="stream">Target stream.</param>
		/// <param name="webSerialization">True for JSON that goes to the browser of a web site.</param>
		/// <param name="languageID">Language of the request answered.</param>
		public static void Serialize<T>(T obj, Stream stream, bool webSerialization, int languageID)
		{
			Serialize(delegate(JsonWriter writer) { writer.WriteValue(obj, typeof(T), false); }, stream, webSerialization, languageID);
		}

		/// <summary>
		/// Writes the JSON that the callback writes to the stream; the stream stays open.
		/// </summary>
		/// <param name="serializerFunc">Writes one JSON value.</param>
		/// <param name="stream">Target stream.</param>
		/// <param name="webSerialization">True for JSON that goes to the browser of a web site.</param>
		/// <param name="languageID">Language of the request answered.</param>
		public static void Serialize(JsonSerializerFunc serializerFunc, Stream stream, bool webSerialization, int languageID)
		{
			StreamWriter streamWriter = new StreamWriter(stream, _encoding);
			Write(streamWriter, serializerFunc, webSerialization, languageID, JsonSerializationFlagsEnum.NONE, JSONSerializationOptions.None);
			streamWriter.Flush();
		}

		/// <summary>
		/// Returns the value as JSON text.
		/// </summary>
		/// <param name="obj">Value to write.</param>
		/// <param name="webSerialization">True for JSON that goes to the browser of a web site.</param>
		/// <param name="languageID">Language of the request answered.</param>
		public static string Serialize<T>(T obj, bool webSerialization, int languageID)
		{
			return Serialize(obj, webSerialization, languageID, JsonSerializationFlagsEnum.NONE, JSONSerializationOptions.None);
		}

		/// <summary>
		/// Returns the value as JSON text, written with the given flags.
		/// </summary>
		/// <param name="obj">Value to write.</param>
		/// <param name="webSerialization">True for JSON that goes to the browser of a web site.</param>
		/// <param name="flags">What the writer writes beyond its own rules.</param>
		public static string Serialize<T>(T obj, bool webSerialization, JsonSerializationFlagsEnum flags)
		{
			return Serialize(obj, webSerialization, 0, flags, JSONSerializationOptions.None);
		}

		/// <summary>
		/// Returns the value as JSON text, written with the given options.
		/// </summary>
		/// <param name="obj">Value to write.</param>
		/// <param name="webSerialization">True for JSON that goes to the browser of a web site.</param>
		/// <param name="options">Shape of the written JSON.</param>
		public static string Serialize<T>(T obj, bool webSerialization, JSONSerializationOptions options)
		{
			return Serialize(obj, webSerialization, 0, JsonSerializationFlagsEnum.NONE, options);
		}

		#endregion

		#region Deserialize

		/// <summary>
		/// Reads a new value of type T from the JSON text in the stream (UTF-8).
		/// </summary>
		/// <param name="stream">Source stream; read to its end and left open.</param>
		/// <param name="webSerialization">True for JSON that comes from the browser of a web site.</param>
		public static T Deserialize<T>(Stream stream, bool webSerialization)
		{
			return Deserialize<T>(ReadText(stream), webSerialization);
		}

		/// <summary>
		/// Reads a new value of type T from the JSON text.
		/// </summary>
		/// <param name="json">JSON text.</param>
		/// <param name="webSerialization">True for JSON that comes from the browser of a web site.</param>
		public static T Deserialize<T>(string json, bool webSerialization)
		{
			JsonReader reader = new JsonReader(json, webSerialization);
			return (T)reader.ConvertValue(reader.Current, typeof(T));
		}

		/// <summary>
		/// Fills an existing object from the JSON object in the stream (UTF-8).
		/// </summary>
		/// <param name="obj">Object to fill.</param>
		/// <param name="stream">Source stream; read to its end and left open.</param>
		/// <param name="webSerialization">True for JSON that comes from the browser of a web site.</param>
		public static void Deserialize<T>(T obj, Stream stream, bool webSerialization) where T : IJSONReadableObject
		{
			obj.JsonDeserialize(new JsonReader(ReadText(stream), webSerialization));
		}

		#endregion

		#region Internal methods

		/// <summary>
		/// The first converter that serves the type, or null.
		/// </summary>
		internal static JsonConverter FindConverter(Type type)
		{
			foreach (JsonConverter converter in _converters)
			{
				if (converter.CanConvert(type))
				{
					return converter;
				}
			}
			return null;
		}

		#endregion

		#region Private methods

		private static string Serialize<T>(T obj, bool webSerialization, int languageID, JsonSerializationFlagsEnum flags, JSONSerializationOptions options)
		{
			using (StringWriter text = new StringWriter(System.Globalization.CultureInfo.InvariantCulture))
			{
				Write(text, delegate(JsonWriter writer) { writer.WriteValue(obj, typeof(T), false); }, webSerialization, languageID, flags, options);
				return text.ToString();
			}
		}

		private static void Write(TextWriter text, JsonSerializerFunc serializerFunc, bool webSerialization, int languageID, JsonSerializationFlagsEnum flags, JSONSerializationOptions options)
		{
			JsonWriter writer = new JsonWriter(text, webSerialization, languageID, flags, options, true);
			writer.WriteNested(delegate { serializerFunc(writer); });
		}

		private static string ReadText(Stream stream)
		{
			// The reader is not disposed, so the stream stays open for its owner.
			StreamReader reader = new StreamReader(stream, _encoding, true);
			return reader.ReadToEnd();
		}

		#endregion
	}
}
