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

		NavigateToFirstSearchResult,

		/// <summary>
		/// The name the enterprise administration's mailboxes web methods give <see cref="OnlySearchResult"/>: the grid holds the matches alone
		/// </summary>
		FilterOutResults = OnlySearchResult,

		/// <summary>
		/// The name the enterprise administration's mailboxes web methods give <see cref="IncludeSearchResult"/>: the grid holds every mailbox
		/// and the matches are handed to it beside
		/// </summary>
		ShowOnlyMatches = IncludeSearchResult,

		/// <summary>
		/// The names the enterprise administration's mailboxes web methods and grid give <see cref="NavigateToFirstSearchResult"/>: every
		/// mailbox, the matches handed beside, and the page that holds the first match
		/// </summary>
		ShowOnlyMatchesHighlightResults = NavigateToFirstSearchResult,
		All = NavigateToFirstSearchResult
	}
}
