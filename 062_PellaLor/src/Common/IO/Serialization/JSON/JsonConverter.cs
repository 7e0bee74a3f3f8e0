using System;

namespace PellaLor.Common.IO.Serialization.JSON
{
	/// <summary>
	/// Writes and reads values of certain types in place of the <see cref="JsonWriter"/>'s and
	/// <see cref="JsonReader"/>'s own rules. The converters in force are those of
	/// <see cref="JSONSerializerConfiguration"/>.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public abstract class JsonConverter
	{
		/// <summary>
		/// Determines if the converter writes and reads values of the given type.
		/// </summary>
		/// <param name="objectType">Type under consideration.</param>
		/// <returns>True if the type is supported, otherwise false.</returns>
		public abstract bool CanConvert(Type objectType);

		/// <summary>
		/// Creates a value of the given type from the JSON object the reader stands on.
		/// </summary>
		/// <param name="reader">JSON data reader.</param>
		/// <param name="objectType">Type to create.</param>
		/// <returns>The new value.</returns>
		public abstract object ReadJson(JsonReader reader, Type objectType);

		/// <summary>
		/// Writes the value.
		/// </summary>
		/// <param name="writer">JSON data writer.</param>
		/// <param name="value">Value to write, never null.</param>
		public abstract void WriteJson(JsonWriter writer, object value);
	}
}
