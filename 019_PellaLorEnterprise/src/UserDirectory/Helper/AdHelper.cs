/*
 * Runs an LDAP search from a given path and exposes the resulting collection through Count, an
 * indexer and an enumerator. PopulateSearchResults searches the whole subtree, follows all
 * referrals, and first disposes any earlier results.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.DirectoryServices;

namespace PellaLor.Enterprise.UserDirectory.Helper
{
    public class AdHelper : IDisposable, IEnumerable
    {
        private string ldapPath = string.Empty;
        private SearchResultCollection results;
       
        public AdHelper(string ldapPath)
        {
            this.ldapPath = ldapPath;
        }

        public string LDAPPath
        {
            get { return ldapPath; }
        }

        public void PopulateSearchResults(string filter)
        {
            // Releases the previous result collection before replacing it.
            Dispose();

            using(DirectoryEntry entry = new DirectoryEntry(ldapPath))
            using(DirectorySearcher eventLogSearcher = new DirectorySearcher(entry))
            {
                eventLogSearcher.ReferralChasing = ReferralChasingOption.All;
                eventLogSearcher.SearchScope = SearchScope.Subtree;
                eventLogSearcher.Filter = filter;
                results = eventLogSearcher.FindAll();   
            }
        }

        public void Dispose()
        {
            if (results != null)
            {
                results.Dispose();
                results = null;
            }
        }

        /// <summary>
        /// Before any search or after Dispose, Count is 0 and the indexer returns null.
        /// </summary>
        public int Count
        {
            get
            {
                if (results != null)
                    return results.Count;
                return 0;
            }
        }

        public SearchResult this[int index]
        {
            get
            {
                if (results != null)
                    return results[index];
                return null;
            }
        }

        public IEnumerator GetEnumerator()
        {
            if (results != null)
                return results.GetEnumerator();
            return null;
        }

    }
}
