using System;
using System.Collections;

namespace PellaLor.Enterprise.UserDirectory.Helper
{
	/// <summary>
	/// Used to provide a sortable base class for collections.
	/// </summary>
	public abstract class SortableCollection : CollectionBase
	{
		/// <summary>
		/// False if the list was modified
		/// </summary>
		protected bool isSorted;

		/// <summary>
		/// Sorts the collection.
		/// </summary>
		public void Sort()
		{
			// ArrayList.Sort uses each item's CompareTo, so every item must be an IComparable of a
			// mutually comparable type or sorting throws.
			InnerList.Sort();
			isSorted = true;
		}
		/// <summary>
		/// Adds <code>value</code> in an unsorted way. Let call Sort to ReSorted it.
		/// </summary>
		/// <param name="value">New value to add</param>
		/// <returns>Index of the new value</returns>
		protected int Add(IComparable value)
		{
			// Any append may break the order, so the next IndexOf or Contains re-sorts before its
			// binary search.
			isSorted = false;
			return this.InnerList.Add(value);
		}
		/// <summary>
		/// If the collection is not sorted then it sorts.
		/// </summary>
		/// <param name="value">The value to find index of</param>
		/// <returns>The index of the searched value.</returns>
		protected int IndexOf(IComparable value)
		{
			// BinarySearch needs a sorted list; the flag avoids re-sorting on every lookup until
			// the next Add.
			if (!isSorted)
			{
				InnerList.Sort();
				isSorted = true;
			}
			return InnerList.BinarySearch(value);
		}

		/// <summary>
		/// Removes the containing <code>value</code>.
		/// </summary>
		/// <param name="value">Value to remove.</param>
		protected void Remove(IComparable value)
		{
			this.InnerList.Remove(value);
		}

		/// <summary>
		/// Searches for an exact compare match with the <code>value</code>
		/// </summary>
		/// <param name="value">The value to search</param>
		/// <returns>true if value found. Else false.</returns>
		protected bool Contains(IComparable value)
		{
			if (!isSorted)
			{
				InnerList.Sort();
				isSorted = true;
			}
			// BinarySearch returns a negative complement when the item is absent, so any index
			// from 0 up means found.
			return (InnerList.BinarySearch(value) > -1);
		}
	}
}
