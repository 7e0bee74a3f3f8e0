namespace PellaLor.Common.UserDirectory.LDAP
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.DirectoryServices;

    /// <summary>
    /// The results of one search run through several domains: the SearchResultCollection of each
    /// domain, enumerated as one list of SearchResult and disposed together
    /// </summary>
    public sealed class SearchResultList : IEnumerable<SearchResult>, IDisposable
    {
        private readonly List<SearchResultCollection> _collections = new List<SearchResultCollection>();

        public void Add(SearchResultCollection collection)
        {
            _collections.Add(collection);
        }

        public IEnumerator<SearchResult> GetEnumerator()
        {
            foreach (SearchResultCollection collection in _collections)
            {
                foreach (SearchResult result in collection)
                {
                    yield return result;
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Dispose()
        {
            foreach (SearchResultCollection collection in _collections)
            {
                collection.Dispose();
            }
            _collections.Clear();
        }
    }
}
