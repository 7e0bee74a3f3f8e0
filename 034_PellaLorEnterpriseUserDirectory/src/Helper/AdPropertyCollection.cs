/*
 * Typed list of AdProperty items kept by key; lookups sort the list first and match keys ignoring
 * case, so indexes follow sorted order.
 */
using System;

namespace PellaLor.Enterprise.UserDirectory.Helper
{
	/// <summary>
	/// Summary description for AdPropertyCollection.
	/// </summary>
	public class AdPropertyCollection : SortableCollection
	{
		public AdProperty this[int index]
		{
			get
			{
				return ((AdProperty)InnerList[index]);
			}
		}

		public int Add(AdProperty value)
		{
			return base.Add(value);
		}

		public int IndexOf(AdProperty value)
		{
			return base.IndexOf(value);
		}

		public int IndexOf(string value)
		{
			// Only the key matters to CompareTo, so the placeholder's empty value never affects
			// the match.
			return IndexOf(new AdProperty(value, string.Empty));
		}

		public void Remove(AdProperty value)
		{
			base.Remove(value);
		}

		public bool Contains(AdProperty value)
		{
			return base.Contains(value);
		}

		public bool Contains(string value)
		{
			return Contains(new AdProperty(value, string.Empty));
		}
	}
}
