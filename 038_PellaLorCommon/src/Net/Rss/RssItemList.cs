using System;
using System.Collections;
using System.Collections.Generic;

namespace PellaLor.Common.Net.Rss
{
	/// <summary>
	/// A list of news feed items.
	/// </summary>
	[Serializable]
	public sealed class RssItemList : IRssItemList
	{
		private readonly List<RssItem> _items = new List<RssItem>();

		/// <summary>Gets the number of items.</summary>
		public int Count
		{
			get { return _items.Count; }
		}

		/// <summary>Gets the item at the given index.</summary>
		public RssItem this[int index]
		{
			get { return _items[index]; }
		}

		/// <summary>Adds an item at the end.</summary>
		public void Add(RssItem item)
		{
			_items.Add(item);
		}

		public IEnumerator<RssItem> GetEnumerator()
		{
			return _items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return _items.GetEnumerator();
		}
	}
}
