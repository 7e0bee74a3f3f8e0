namespace PellaLor.Common.IO.Serialization.JSON
{
	/// <summary>
	/// Writes a JSON value through the given writer, for output that is built step by step
	/// rather than by one object.
	/// </summary>
	/// <param name="writer">JSON data writer.</param>
	public delegate void JsonSerializerFunc(JsonWriter writer);
}
