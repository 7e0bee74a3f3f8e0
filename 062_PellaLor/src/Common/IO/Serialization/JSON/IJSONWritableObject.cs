namespace PellaLor.Common.IO.Serialization.JSON
{
	/// <summary>
	/// A type that writes itself as one JSON object through a <see cref="JsonWriter"/>.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public interface IJSONWritableObject
	{
		/// <summary>
		/// Writes the instance as one JSON object, normally by a single call of
		/// <see cref="JsonWriter.Serialize(JsonAttributeSerializer[])"/>.
		/// </summary>
		/// <param name="writer">JSON data writer.</param>
		void JsonSerialize(JsonWriter writer);
	}
}
