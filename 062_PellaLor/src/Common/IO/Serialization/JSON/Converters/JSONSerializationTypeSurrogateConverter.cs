using System.Collections.Generic;

namespace PellaLor.Common.IO.Serialization.JSON.Converters
{
	/// <summary>
	/// JSONSerializationTypeSurrogateConverter
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public sealed class JSONSerializationTypeSurrogateConverter : JsonConverter
	{
		/// <summary>
		/// Static and shared, so registrations apply to every converter instance in the process.
		/// </summary>
		internal static List<IJSONSerializationTypeSurrogate> TypeSurrogates = new List<IJSONSerializationTypeSurrogate>();
	}
}
