using System;

namespace PellaLor.Common.IO.Serialization.JSON
{
	/// <summary>
	/// Writes and creates the objects of given types, typically interfaces whose implementing
	/// class the JSON does not name. A surrogate is found by the
	/// <see cref="Converters.JSONSerializationTypeSurrogateConverter"/> when it is needed, and
	/// needs a public parameterless constructor.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public interface IJSONSerializationTypeSurrogate
	{
		/// <summary>
		/// Determines if the surrogate writes and creates objects of the given type.
		/// </summary>
		/// <param name="objectType">Type under consideration.</param>
		/// <returns>True if the type is supported, otherwise false.</returns>
		bool CanConvert(Type objectType);

		/// <summary>
		/// Creates an object from the JSON object the reader stands on.
		/// </summary>
		/// <param name="reader">JSON data reader.</param>
		/// <returns>The new object.</returns>
		object JsonDeserialize(JsonReader reader);

		/// <summary>
		/// Writes the value as one JSON object.
		/// </summary>
		/// <param name="writer">JSON data writer.</param>
		/// <param name="value">Object to write.</param>
		void JsonSerialize(JsonWriter writer, object value);
	}
}
