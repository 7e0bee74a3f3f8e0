using System;

namespace PellaLor.Enterprise.UserDirectory.Helper
{
	/// <summary>
	/// Encapsulates a collection of <see cref="AdGroup"/>.
	/// </summary>
	public class AdGroupCollection : SortableCollection
	{
		/// <summary>
		/// Returns the <see cref="AdGroup"/> at the indicated <code>index</code>.
		/// </summary>
		/// <param name="index">Index of the <see cref="AdGroup"/> we need.</param>
		/// <returns>Result of the collection.</returns>
		public AdGroup this[int index]
		{
			get
			{
				// Indexes refer to the current order, which changes after a lookup re-sorts the
				// list following an Add.
				return ((AdGroup) InnerList[index]);
			}
		}

		/// <summary>
		/// Adds the specified AdGroup.
		/// </summary>
		/// <param name="value">New AdGroup object.</param>
		/// <returns>Inserted item's index.</returns>
		public int Add(AdGroup value)
		{
			// Duplicates are not rejected; two groups with the same domain and name can both be
			// stored.
			return base.Add(value);
		}

		/// <summary>
		/// Returns the index if the searched ad group.
		/// </summary>
		/// <param name="value">Searched object</param>
		/// <returns>Index of it or -1 if does not found.</returns>
		public int IndexOf(AdGroup value)
		{
			// Lookup matches by case-insensitive domain and name, not by reference, and may
			// reorder the list first.
			return base.IndexOf(value);
		}
		/// <summary>
		/// Returns the index if the searched ad group.
		/// </summary>
		/// <param name="value">Searched object</param>
		/// <returns>Index of it or -1 if does not found.</returns>
		public int IndexOf(string value)
		{
			// The string is parsed as a distinguished name, so "CN=Admins,DC=corp,DC=local"
			// matches the group stored with domain "local" and name "Admins".
			return base.IndexOf(new AdGroup(value));
		}

		/// <summary>
		/// Removes the specified AdGroup.
		/// </summary>
		/// <param name="value">AdGroup to remove</param>
		public void Remove(AdGroup value)
		{
			// Removal keeps the order, so the sorted flag stays valid.
			base.Remove(value);
		}

		/// <summary>
		/// Checks if the collection contains the sepcified object or not.
		/// </summary>
		/// <param name="value">The AdGroup to check for.</param>
		/// <returns><code>true</code> if there exists an object like 
		/// the specified <code>AdGroup</code>.</returns>
		public bool Contains(AdGroup value)
		{
			return base.Contains(value);
		}
		/// <summary>
		/// Checks if the collection contains the sepcified object or not.
		/// </summary>
		/// <param name="value">The AdGroup to check for.</param>
		/// <returns><code>true</code> if there exists an object like 
		/// the specified <code>AdGroup</code>.</returns>
		public bool Contains(string value)
		{
			// Matches any stored group whose domain and name equal those parsed from the string,
			// ignoring case.
			return base.Contains(new AdGroup(value));
		}
	}
}
