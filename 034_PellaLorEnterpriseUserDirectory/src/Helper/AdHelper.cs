using System;
using System.Collections;
using System.DirectoryServices;

namespace PellaLor.Enterprise.UserDirectory.Helper
{
	/// <summary>
	/// Provides helper method for querying Active Directory objects.
	/// </summary>
	public class AdHelper : IDisposable, IEnumerable
	{
		#region Fields

		/// <summary>
		/// Holds unmanaged search resources and stays null until a search is run. Dispose releases
		/// them and resets the field to null.
		/// </summary>
		private SearchResultCollection results = null;
		private string ldapPath = string.Empty;

		#endregion	

		/// <summary>
		/// Returns the LDAP path which was passed in at the constructor.
		/// </summary>
		public string LDAPPath
		{
			get
			{
				return ldapPath;
			}
		}

		/// <summary>
		/// Returns a specific search result.
		/// ArgumentOutOfRange if SearchResults contains no search results.
		/// </summary>
		public SearchResult this[int index]
		{
            get
            {
                if (results != null)
                {
                    return results[index];
                }
                return null;
            }
		}

		/// <summary>
		/// Returns the search result count.
		/// </summary>
		public int Count
		{
			get
			{
                if (results != null)
                {
                    return results.Count;
                }
                return 0;
			}
		}

		/// <summary>
		/// Public constructor.
		/// </summary>
		/// <param name="ldapPath">The LDAP path to be used for and Active Directory ogject searches.</param>
		public AdHelper(string ldapPath)
		{
			this.ldapPath = ldapPath;
		}
		/// <summary>
		/// Populates SearchResults with the search result collection that meets the filter passed in.
		/// </summary>
		/// <param name="filter">Object category to filter on. Value can be user or group.</param>
		public void PopulateSearchResults(string filter)
		{
			// Frees any previous results first, so a helper can be reused for several searches
			// without leaking.
			Dispose();
			using (DirectoryEntry entry = new DirectoryEntry(ldapPath))
			{
				using (DirectorySearcher searcher = new DirectorySearcher(entry))
				{
					// Follows all referrals and searches the whole subtree below ldapPath, so
					// matches can come from outside the starting container.
					searcher.ReferralChasing = ReferralChasingOption.All;
					searcher.SearchScope = SearchScope.Subtree;
					searcher.Filter = filter;
					results = searcher.FindAll();
				}
			}
		}

		/// <summary>
		/// Cleanup clean up the this object.
		/// </summary>
		public void Dispose()
		{
            if (results != null)
            {
                results.Dispose();
                results = null;
            }
		}

		#region IEnumerable Members

		/// <summary>
		/// Returns null before any search. A foreach over the helper then throws, so call
		/// PopulateSearchResults first.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			if (results != null)
			{
				return results.GetEnumerator();
			}
			return null;
		}

		#endregion
	}
}
