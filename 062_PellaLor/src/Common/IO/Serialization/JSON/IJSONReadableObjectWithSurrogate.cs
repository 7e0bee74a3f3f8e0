namespace PellaLor.Common.IO.Serialization.JSON
{
	/// <summary>
	/// A type that fills itself from JSON and can be read in place of another, declared type
	/// (an interface or a base class), either through the type name the writer added or through
	/// an <see cref="IJSONSerializationTypeSurrogate"/>.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public interface IJSONReadableObjectWithSurrogate
	{
		/// <summary>
		/// Reads the attributes of the current JSON object.
		/// </summary>
		/// <param name="reader">JSON data reader.</param>
		void JsonDeserialize(JsonReader reader);
	}
}
