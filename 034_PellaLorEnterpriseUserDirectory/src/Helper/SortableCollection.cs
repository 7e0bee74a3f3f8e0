/*
 * Base for typed lists that sort lazily: Add marks the list unsorted, and the next IndexOf or
 * Contains sorts it by the items' CompareTo before a binary search.
 */
using System;
using System.Collections;

namespace PellaLor.Enterprise.UserDirectory.Helper
{
	/// <summary>
	/// A SortableCollection.
	/// </summary>
	public abstract class SortableCollection : CollectionBase
	{
		protected bool isSorted = false;

		public void Sort()
		{
			this.InnerList.Sort();
			isSorted = true;
		}

		protected int Add(IComparable value)
		{
			isSorted = false;
			return this.InnerList.Add(value);
		}

		protected int IndexOf(IComparable value)
		{
			if (!isSorted)
			{
				InnerList.Sort();
				isSorted = true;
			}
			// A negative result means no match, and a found index points into the reordered list.
			return InnerList.BinarySearch(value);
		}

		protected void Remove(IComparable value)
		{
			InnerList.Remove(value);
		}

		protected bool Contains(IComparable value)
		{
			if (!isSorted)
			{
				InnerList.Sort();
				isSorted = true;
			}
			return InnerList.BinarySearch(value) > -1;
		}
	}
}
