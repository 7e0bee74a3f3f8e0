/*
 * Wraps one value so that it serializes to JSON as an object with a single "Data" attribute.
 */
using PellaLor.Common.IO.Serialization.JSON;

namespace PellaLor.Common.Web.Controls.JSON {
	public sealed class SearchControlResponse<TDATA> : IJSONWritableObject, IJSONWritableObjectWithSurrogate {
		private readonly TDATA _data;

		public SearchControlResponse(TDATA data) {
			_data = data;
		}



		#region IJSONWritableObject Members

		/// <summary>
		/// Only the wrapped value is written: no count, page or other fields.
		/// </summary>
		public void JsonSerialize(JsonWriter writer) {
			writer.Serialize(
				writer.CreateAttributeSerializer("Data", _data)
				);
		}

		#endregion
	}
}
