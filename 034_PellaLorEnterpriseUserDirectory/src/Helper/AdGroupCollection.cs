using System;

namespace PellaLor.Enterprise.UserDirectory.Helper
{
	/// <summary>
	/// Summary description for AdGroupCollection.
	/// </summary>
	public class AdGroupCollection : SortableCollection
	{
		/// <summary>
		/// Lookups by name work because AdGroup compares on its domain\name pair without regard to
		/// case.
		/// </summary>
		public AdGroup this[int index]
		{
			get
			{
				return ((AdGroup)InnerList[index]);
			}
		}

		public int Add(AdGroup value)
		{
			return base.Add(value);
		}

		public int IndexOf(AdGroup value)
		{
			return base.IndexOf(value);
		}

		/// <summary>
		/// The string is parsed as a distinguished name into domain and name. Both "CN=x,DC=corp"
		/// and "corp\x" forms yield the same comparison key.
		/// </summary>
		public int IndexOf(string value)
		{
			// compare is done by unique name
			return base.IndexOf(new AdGroup(value));
		}

		public void Remove(AdGroup value)
		{
			base.Remove(value);
		}

		public bool Contains(AdGroup value)
		{
			return base.Contains(value);
		}

		public bool Contains(string value)
		{
			// compare is done by unique name
			return base.Contains(new AdGroup(value));
		}
	}
}
