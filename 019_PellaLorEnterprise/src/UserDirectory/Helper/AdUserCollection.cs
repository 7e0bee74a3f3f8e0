namespace PellaLor.Enterprise.UserDirectory.Helper
{
	using System;
    using System.DirectoryServices;

	using PellaLor.Enterprise.Tools;

	/// <summary>
    /// Represents a collection of AdUser objects
	/// </summary>
	public class AdUserCollection : SortableCollection
	{	

		/// <summary>
		/// Gets the members at the specified indexes.
		/// </summary>
		public AdUser this[int index]
		{
			// The cast throws if a non-AdUser object was placed in the inner list.
			get { return (AdUser)InnerList[index];}
		}


		/// <summary>
		/// Adds an AdUser to the end of the AdUserCollection.
		/// </summary>
		public int Add(AdUser value)
		{
			return base.Add(value);
		}


		/// <summary>
		/// Returns the index of a AdUser in the AdUserCollection.
		/// </summary>
		public int IndexOf(AdUser value)
		{
			return base.IndexOf(value);
		}


		/// <summary>
		///  Returns the index of a AdUser in
		///  the AdUserCollection..
		/// </summary>
		public int IndexOf(string value)
		{
			// A temporary AdUser is built from the name, so the match depends on how the base
			// collection compares items.
			return base.IndexOf(new AdUser(value));
		}


		/// <summary>
		/// Removes the first occurrence of a specific AdUser from the AdUserCollection.
		/// </summary>
		public void Remove(AdUser value)
		{
			base.Remove(value);
		}


		/// <summary>
		/// Returns true if the AdUserCollection contains the specified AdUser.
		/// </summary>
		public bool Contains(AdUser value)
		{
			return base.Contains (value);
		}


		/// <summary>
        /// Returns true if the AdUserCollection contains the specified string.
		/// </summary>
		public bool Contains(string value)
		{
			// Like IndexOf(string), this wraps the string in an AdUser before searching.
			return base.Contains (new AdUser(value));
		}
	}
}
