/*
 * Typed list of AdUser items, looked up by domain\name ignoring case through AdObject.CompareTo.
 */
using System;

namespace PellaLor.Enterprise.UserDirectory.Helper
{
	public class AdUserCollection : SortableCollection
	{
		public AdUser this[int index]
		{
			get
			{
				return ((AdUser) InnerList[index]);
			}
		}

		public int Add(AdUser value)
		{
			return base.Add(value);
		}

		public int IndexOf(AdUser value)
		{
			return base.IndexOf(value);
		}

		public int IndexOf(string value)
		{
			// The string is parsed as a distinguished name, so CN=Jane
			// Doe,OU=Staff,DC=corp,DC=local becomes corp\Jane Doe.
			return base.IndexOf(new AdUser(value));
		}

		public void Remove(AdUser value)
		{
			base.Remove(value);
		}

		public bool Contains(AdUser value)
		{
			return base.Contains(value);
		}

		public bool Contains(string value)
		{
			return base.Contains(new AdUser(value));
		}
	}
}
