namespace PellaLor.Common.IO.Serialization.JSON
{
	/// <summary>
	/// A type that writes itself as JSON and can be written in place of another, declared type
	/// (an interface or a base class). When the declared type is abstract, the writer adds the
	/// name of the written type, so that the reader can create it again; an
	/// <see cref="IJSONSerializationTypeSurrogate"/> may serve such types as well.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public interface IJSONWritableObjectWithSurrogate
	{
		/// <summary>
		/// Writes the instance as one JSON object.
		/// </summary>
		/// <param name="writer">JSON data writer.</param>
		void JsonSerialize(JsonWriter writer);
	}
}
