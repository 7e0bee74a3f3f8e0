using System;
using PellaLor.Common.Datatypes;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Net.Http;

namespace PellaLor.Common.Web.Controls.Datagrid.JSON {

	/// <summary>
	/// contains all the data received with the request for the selection datagrid
	/// </summary>
	public class DataGridDataRequest : IJSONReadableObject, IJSONReadableObjectWithSurrogate {
		/// <summary>
		/// defines the size of the returned datarange which means return all the data
		/// </summary>
		public const int PAGE_SIZE_ALL = -1;

		/// <summary>
		/// The default page number
		/// </summary>
		private const int DEFAULT_PAGE_NUMBER = 1;

		/// <summary>
		/// The default page size
		/// </summary>
		private const int DEFAULT_PAGE_SIZE = 20;

		/// <summary>
		/// The default sort column index.
		/// </summary>
		private const int DEFAULT_SORT_COLUMN_INDEX = 0;

		/// <summary>
		/// The default sorting direction
		/// </summary>
		private const SortDirectionEnum DEFAULT_SORT_DIRECTION = SortDirectionEnum.Ascending;

		/// <summary>
		/// The default force refresh
		/// </summary>
		private const Boolean DEFAULT_FORCE_REFRESH = false;

		/// <summary>
		/// The default search term value
		/// </summary>
		private static readonly String DEFAULT_SEARCH_TERM = null;

		/// <summary>
		/// The default search field index value
		/// </summary>
		public const Int32 DEFAULT_SEARCH_FIELD_INDEX = Int32.MinValue;

		/// <summary>
		/// The default search field index value
		/// </summary>
		public const Int32 DEFAULT_SEARCH_FIELD_TYPE = Int32.MinValue;

		/// <summary>
		/// The default search result type value
		/// </summary>
		public const SearchResultTypeEnum DEFAULT_SEARCH_RESULT_TYPE = SearchResultTypeEnum.NoSearch;

		/// <summary>
		/// contains the requested page number
		/// </summary>
		private Int32 _pageNumber;

		/// <summary>
		/// contains the size of the page to return
		/// </summary>
		private Int32 _pageSize;

		/// <summary>
		/// contains the index of the column for sorting
		/// </summary>
		private Int32 _sortColumnIndex;

		/// <summary>
		/// contains sorting order for the return data
		/// </summary>
		private SortDirectionEnum _sortDirection;

		/// <summary>
		/// GUID of the policy
		/// </summary>
		private System.Guid _policyGuid;

		/// <summary>
		/// contains the flag to force the refresh of data
		/// </summary>
		private Boolean _forceRefresh;

		/// <summary>
		/// contains the searched term
		/// </summary>
		private String _searchTerm;

		/// <summary>
		/// contains the field index on which the search operation start
		/// </summary>
		private Int32 _searchFieldIndex = DEFAULT_SEARCH_FIELD_INDEX;

		/// <summary>
		/// contains the select field type of the search operation
		/// </summary>
		private Int32 _searchFieldType = DEFAULT_SEARCH_FIELD_TYPE;

		/// <summary>
		/// contains the result type of the search
		/// </summary>
		private SearchResultTypeEnum _searchResultType;

		/// <summary>
		/// Gets the force refresh, data should be refreshed or not
		/// </summary>
		/// <value>The force refresh, data should be refreshed or not</value>
		public Boolean ForceRefresh {
			get { return _forceRefresh; }
		}

		/// <summary>
		/// Gets the page number, which should be shown
		/// </summary>
		/// <value>The page number, which should be shown</value>
		public Int32 PageNumber {
			get { return _pageNumber; }
		}

		/// <summary>
		/// Gets the size of the page
		/// </summary>
		/// <value>The size of the page</value>
		public Int32 PageSize {
			get { return _pageSize; }
		}

		/// <summary>
		/// Gets the column index for sorting
		/// </summary>
		/// <value>The column index for sorting</value>
		public Int32 SortColumnIndex {
			get { return _sortColumnIndex; }
		}

		/// <summary>
		/// Gets the sorting direction
		/// </summary>
		/// <value>The sorting direction</value>
		public SortDirectionEnum SortDirection {
			get { return _sortDirection; }
		}

		/// <summary>
		/// Gets the unique identifier of the policy GUID
		/// </summary>
		/// <value>policy GUID</value>
		public Guid PolicyGuid {
			get { return _policyGuid; }
		}

		/// <summary>
		/// Gets the search term string
		/// </summary>
		/// <value>The search term</value>
		public string SearchTerm {
			get { return _searchTerm; }
		}

		/// <summary>
		/// Gets the field index in which the search operation start
		/// </summary>
		/// <value>The field index</value>
		public int SearchFieldIndex {
			get { return _searchFieldIndex; }
		}

		/// <summary>
		/// Gets the search field type value
		/// </summary>
		/// <value>The value which defines the selected filed type</value>
		public int SearchFieldType {
			get { return _searchFieldType; }
		}

		/// <summary>
		/// Gets the result type of the search operation
		/// </summary>
		/// <value>The search result value</value>
		public SearchResultTypeEnum SearchResultType {
			get { return _searchResultType; }
		}

		/// <summary>
		/// Create the object TDATAGRIDDATAREQUEST 
		/// </summary>
		/// <typeparam name="TDATAGRIDDATAREQUEST">datagrid to handle</typeparam>
		/// <param name="context">request data context</param>
		/// <returns>new object TDATAGRIDDATAREQUEST</returns>
		public static TDATAGRIDDATAREQUEST Create<TDATAGRIDDATAREQUEST>(RequestHandlerContext context)
			where TDATAGRIDDATAREQUEST : DataGridDataRequest, IJSONReadableObject, new() {

			if (HttpContentTypes.IsContentType(context.ContentType, "application/json")) {
				// JSON bodies go through JsonDeserialize; any other content type is read from
				// request values by WebDeserialize.
				return JSONHelper.FromJSON<TDATAGRIDDATAREQUEST>(context);
			} else {
				TDATAGRIDDATAREQUEST result = new TDATAGRIDDATAREQUEST();
				result.WebDeserialize(context);
				return result;
			}
		}

		/// <summary>
		/// Every missing value falls back to its default, e.g. page 1 of size 20 sorted ascending
		/// on column 0; a pageSize of PAGE_SIZE_ALL (-1) asks for all rows.
		/// </summary>
		protected virtual void WebDeserialize(RequestHandlerContext context) {
			_pageNumber = context.GetRequestValue("pageNumber", DEFAULT_PAGE_NUMBER);
			_pageSize = context.GetRequestValue("pageSize", DEFAULT_PAGE_SIZE);
			_sortColumnIndex = context.GetRequestValue("sortColumnIndex", DEFAULT_SORT_COLUMN_INDEX);
			// The integer is cast to the enum without range checks, so an unknown number passes
			// through as is.
			_sortDirection = (SortDirectionEnum)context.GetRequestValue("sortDirection", (Int32)DEFAULT_SORT_DIRECTION);
			_policyGuid = context.GetRequestValue("policyGuid", Guid.Empty);
			_forceRefresh = context.GetRequestValue("forceRefresh", DEFAULT_FORCE_REFRESH);
			_searchTerm = context.GetRequestValue("searchTerm", DEFAULT_SEARCH_TERM);
			_searchFieldIndex = context.GetRequestValue("searchFieldIndex", DEFAULT_SEARCH_FIELD_INDEX);
			_searchFieldType = context.GetRequestValue("searchFieldType", DEFAULT_SEARCH_FIELD_TYPE);
			// Both search index and type default to Int32.MinValue, which HasSearchTerm treats as
			// not set.
			_searchResultType = (SearchResultTypeEnum)context.GetRequestValue("searchResultType", (Int32)DEFAULT_SEARCH_RESULT_TYPE);
		}

		/// <summary>
		/// Deserializes this instance from the given json reader
		/// </summary>
		/// <param name="reader">json reader</param>
		public void JsonDeserialize(JsonReader reader) {
			// The JSON field names and defaults must match WebDeserialize so both request forms
			// read the same way.
			reader.Deserialize(
				GetAttributeDeserializers(reader),
				reader.CreateAttributeDeserializer("pageNumber", v => _pageNumber = v, DEFAULT_PAGE_NUMBER, true),
				reader.CreateAttributeDeserializer("pageSize", v => _pageSize = v, DEFAULT_PAGE_SIZE, true),
				reader.CreateAttributeDeserializer("sortColumnIndex", v => _sortColumnIndex = v, DEFAULT_SORT_COLUMN_INDEX, true),
				reader.CreateAttributeDeserializer("sortDirection", v => _sortDirection = (SortDirectionEnum)v, (Int32)DEFAULT_SORT_DIRECTION, true),
				reader.CreateAttributeDeserializer("policyGuid", v => _policyGuid = v, Guid.Empty, true),
				reader.CreateAttributeDeserializer("forceRefresh", v => _forceRefresh = v, DEFAULT_FORCE_REFRESH, true),
				reader.CreateAttributeDeserializer("searchTerm", v => _searchTerm = v, DEFAULT_SEARCH_TERM, true),
				reader.CreateAttributeDeserializer("searchFieldIndex", v => _searchFieldIndex = v, DEFAULT_SEARCH_FIELD_INDEX, true),
				reader.CreateAttributeDeserializer("searchFieldType", v => _searchFieldType = v, DEFAULT_SEARCH_FIELD_TYPE, true),
				reader.CreateAttributeDeserializer("searchResultType", v => _searchResultType = (SearchResultTypeEnum)v, (Int32)DEFAULT_SEARCH_RESULT_TYPE, true)
			);
		}

		/// <summary>
		/// Gets the attribute deserializers.
		/// </summary>
		/// <param name="reader">The reader.</param>
		/// <returns></returns>
		protected virtual JsonAttributeDeserializer[] GetAttributeDeserializers(JsonReader reader) {
			// Null means a subclass adds no extra attributes.
			return null;
		}

		/// <summary>
		/// Checks if the object is declared as having a search term.
		/// That means the search term should not be ignored.
		/// </summary>
		public bool HasSearchTerm {
			get {
				// A search applies only when all four search values were sent; any one missing
				// means the term is ignored.
				return _searchResultType != SearchResultTypeEnum.NoSearch &&
				       _searchFieldIndex != int.MinValue &&
				       _searchFieldType != int.MinValue &&
				       !string.IsNullOrEmpty(_searchTerm);
			}
		}
	}
}
