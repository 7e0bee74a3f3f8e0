namespace PellaLor.Common.IO.Serialization.JSON
{
	/// <summary>
	/// A type that fills itself from the JSON object a <see cref="JsonReader"/> stands on.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public interface IJSONReadableObject
	{
		/// <summary>
		/// Reads the attributes of the current JSON object, normally by a single call of
		/// <see cref="JsonReader.Deserialize(JsonAttributeDeserializer[])"/>.
		/// </summary>
		/// <param name="reader">JSON data reader.</param>
		void JsonDeserialize(JsonReader reader);
	}
}
