using PellaLor.Common.IO.Serialization.QueryString;
using PellaLor.Common.IO.Serialization.Web;
using PellaLor.Common.IO.Serialization.JSON;
using System;

namespace PellaLor.Common.Web.Controls.JSON {
	public class SearchControlRequest : IWebReadableObject, IJSONReadableObject, IJSONReadableObjectWithSurrogate, IQueryStringReadableObject {
		/// <summary>
		/// Int32.MinValue marks a field index that was not sent, which Validate rejects.
		/// </summary>
		private const Int32 INVALID_FIELD_INDEX = Int32.MinValue;
		private const int DEFAULT_WHERE_TYPE = 1;
		/// <summary>
		/// Gets the search term.
		/// </summary>
		/// <value>The search term.</value>
		public String SearchTerm { get { return _searchTerm; } }
		/// <summary>
		/// Gets the index of the field.
		/// </summary>
		/// <value>The index of the field.</value>
		public Int32 FieldIndex { get { return _fieldIndex; } }
		/// <summary>
		/// Gets the type of the where.
		/// </summary>
		/// <value>The type of the where.</value>
		public SearchControlWhereTypeEnum WhereType { get { return _whereType; } }




		#region json serialization
		/// <summary>
		/// contains the term to search for 
		/// </summary>
		private string _searchTerm;

		/// <summary>
		/// contains the field index on which the search takes place
		/// </summary>
		private Int32 _fieldIndex;

		/// <summary>
		/// contains the where type of the search
		/// </summary>
		private SearchControlWhereTypeEnum _whereType;

		/// <summary>
		/// Names here are capitalized and must match the query-string names in
		/// QueryStringDeserialize.
		/// </summary>
		public void JsonDeserialize(JsonReader reader) {
			reader.Deserialize(
				GetCustomAttributes(reader),
				reader.CreateAttributeDeserializer("SearchTerm", v => _searchTerm = v, null, true),
				reader.CreateAttributeDeserializer("FieldIndex", v => _fieldIndex = v, INVALID_FIELD_INDEX, true),
				reader.CreateAttributeDeserializer("WhereType", v => _whereType = (SearchControlWhereTypeEnum)v, DEFAULT_WHERE_TYPE, true)
				);
		}

		/// <summary>
		/// Allows to get attribute deserializers from sub classes
		/// </summary>
		/// <param name="reader">The reader.</param>
		/// <returns>the deserializers added to the base class ones</returns>
		protected virtual JsonAttributeDeserializer[] GetCustomAttributes(JsonReader reader) {
			// Null means a subclass adds no extra attributes.
			return null;
		}
		#endregion
		#region qs serialization



		public void QueryStringDeserialize(PellaLor.Common.IO.Serialization.QueryString.QueryStringReader reader) {
			_searchTerm = reader.ReadString("SearchTerm", null);
			_fieldIndex = reader.ReadInt32("FieldIndex", INVALID_FIELD_INDEX);
			// The integer is cast without range checks; a missing value gives where type 1.
			_whereType = (SearchControlWhereTypeEnum)reader.ReadInt32("WhereType", DEFAULT_WHERE_TYPE);
		}

		/// <summary>
		/// A request is usable only with a non-empty term and a field index that was sent.
		/// </summary>
		public virtual bool Validate() {
			return !(String.IsNullOrEmpty(_searchTerm) || (_fieldIndex == INVALID_FIELD_INDEX));
		}
		#endregion
	}
}
