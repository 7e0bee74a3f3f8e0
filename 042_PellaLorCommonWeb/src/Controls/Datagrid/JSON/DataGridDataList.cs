using System;
using PellaLor.Common.IO.Serialization.JSON;

namespace PellaLor.Common.Web.Controls.Datagrid.JSON {
	/// <summary>
	/// Abstract implementation of grid for JSON expressing the content of the grid (TDATA data) and more
	/// </summary>
	/// <typeparam name="TDATA">Type of data in the grid</typeparam>
	public abstract class DataGridDataList<TDATA> : IJSONWritableObject, IJSONWritableObjectWithSurrogate {

		/// <summary>
		/// Gets the data belonging to the requested page
		/// </summary>
		/// <value>The <see cref="TDATA"/>.</value>
		public TDATA[] Data { get; set; }

		/// <summary>
		/// Gets the total count of data in all pages
		/// </summary>
		/// <value>The total count.</value>
		public Int32 TotalCount { get; set; }

		/// <summary>
		/// Gets the number of the retrieved page
		/// </summary>
		/// <value>The page number.</value>
		public Int32 PageNumber { get; set; }

		/// <summary>
		/// Lets subclasses add their own attributes written alongside Data, TotalCount and
		/// PageNumber.
		/// </summary>
		protected abstract JsonAttributeSerializer[] GetAttributeSerializers(JsonWriter writer);

		/// <summary>
		/// Serializes this instance into the given json writer
		/// </summary>
		/// <param name="writer">json writer</param>
		public void JsonSerialize(JsonWriter writer) {
			// PageNumber is written back so the client can tell which page the answer belongs to.
			writer.Serialize(
				GetAttributeSerializers(writer),
				writer.CreateAttributeSerializer("Data", Data),
				writer.CreateAttributeSerializer("TotalCount", TotalCount),
				writer.CreateAttributeSerializer("PageNumber", PageNumber)
			);
		}
	}

}
