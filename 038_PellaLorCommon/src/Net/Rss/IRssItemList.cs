using System.Collections.Generic;

namespace PellaLor.Common.Net.Rss
{
	/// <summary>
	/// The items of a news feed, in the order the feed lists them.
	/// </summary>
	public interface IRssItemList : IEnumerable<RssItem>
	{
		/// <summary>Gets the number of items.</summary>
		int Count { get; }

		/// <summary>Gets the item at the given index.</summary>
		RssItem this[int index] { get; }

		/// <summary>Adds an item at the end.</summary>
		void Add(RssItem item);
	}
}
