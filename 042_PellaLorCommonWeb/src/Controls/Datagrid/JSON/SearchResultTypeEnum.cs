namespace PellaLor.Common.Web.Controls.Datagrid.JSON
{
	/// <summary>
	/// Sets how search results are combined with the grid contents.
	/// </summary>
	public enum SearchResultTypeEnum
	{
		NoSearch,

		OnlySearchResult,

		IncludeSearchResult,

		NavigateToFirstSearchResult
	}
}
