using System.Globalization;
using System.IO;

namespace PellaLor.Common.IO.Serialization.JSON.fastJSON
{
	/// <summary>
	/// Writes plain objects (public properties and fields) as JSON text, for data that does not
	/// write itself through <see cref="IJSONWritableObject"/>.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public static class JSON
	{
		/// <summary>
		/// Returns the object as JSON text.
		/// </summary>
		/// <param name="obj">Object to write.</param>
		/// <param name="param">Settings; null for the defaults.</param>
		public static string ToJSON(object obj, JSONParameters param)
		{
			bool serializeNullValues = param == null || param.SerializeNullValues;
			using (StringWriter text = new StringWriter(CultureInfo.InvariantCulture))
			{
				JsonWriter writer = new JsonWriter(text, true, 0, JsonSerializationFlagsEnum.NONE, JSONSerializationOptions.None, serializeNullValues);
				writer.WriteValue(obj, typeof(object), false);
				return text.ToString();
			}
		}
	}
}
