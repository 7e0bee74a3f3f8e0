namespace PellaLor.Common.Net.Rss
{
	/// <summary>
	/// One item of a news feed, as the latest news pages show it.
	/// </summary>
	public interface IRssItem
	{
		/// <summary>Gets the category of the item; empty when it has none.</summary>
		string Category { get; }

		/// <summary>
		/// Gets the item as HTML: its title (linked when it has a link), date and description.
		/// </summary>
		string GetHtmlOutput();
	}
}
