/*
 * Typed wrapper over CollectionBase that holds RssItem objects, adding through Add, reading
 * through a get-only indexer and removing by position.
 */
using System;
using System.Collections;

namespace PellaLor.Enterprise.Web.Controls
{
	[Serializable]
	public class RssItems : CollectionBase
	{
		public RssItems() {}

        /// <summary>
        /// This indexer indexes the RSS Items.
        /// </summary>
        public RssItem this[int item]
		{
			get
			{
				return this.getItem(item);
			}
		}
		/// <summary>
		/// This method appends a new RSS Item.
		/// </summary>
		/// <param name="rssItem">The new RSS item.</param>
		public void Add(RssItem rssItem) 
		{
			List.Add(rssItem);

		}
		/// <summary>
		/// This method removes an RSS Item which is located in the Index.
		/// </summary>
		/// <param name="index">The index where the Item is located.</param>
		/// <returns>True of False.</returns>
		public bool Remove(int index) 
		{
			// Out-of-range indexes, such as -1 or Count, return false instead of throwing; a valid
			// one shifts later items down by one.
			if (index > Count - 1 || index < 0) 
			{
				return false;
			}
			List.RemoveAt(index);
			return true;
		}

		/// <summary>
		/// This method returns an RSS Item which is located in the Index.
		/// </summary>
		/// <param name="Index">The index where the Item is located.</param>
		/// <returns>The RSS Item.</returns>
		private RssItem getItem(int Index) 
		{
			// The cast assumes every entry was added as an RssItem; an index outside 0..Count-1
			// throws from the underlying list.
			return (RssItem) List[Index];
		}
	}
}
