using System;
using System.Collections.Specialized;
using PellaLor.Common.IO.Serialization.JSON;

namespace PellaLor.Common.Web.Controls.JSON {
	/// <summary>
	/// JSON data package for a html control
	/// </summary>
	public sealed class HtmlControlData : IJSONWritableObject, IJSONWritableObjectWithSurrogate {
		private readonly String _html;
		private readonly NameValueCollection _i18;

		/// <summary>
		/// Initializes a new instance of the <see cref="HtmlControlData"/> class.
		/// </summary>
		/// <param name="html">The html.</param>
		/// <param name="i18">The i18.</param>
		public HtmlControlData(String html, NameValueCollection i18) {
			_html = html;
			_i18 = i18;
		}

		/// <summary>
		/// Gets the html.
		/// </summary>
		/// <value>The html.</value>
		public String Html {
			get {
				return _html;
			}
		}


		/// <summary>
		/// The key "i18" must match what the client script reads; a null collection is still
		/// written as the attribute.
		/// </summary>
		public void JsonSerialize(JsonWriter writer) {
			writer.Serialize(
				writer.CreateAttributeSerializer("Html", _html),
				writer.CreateAttributeSerializer("i18", _i18)
				);
		}
	}
}
