/*
 * Looks up the directory's default naming context once, caches it in a static field, and turns it
 * into a dotted domain name. It also runs subtree LDAP searches from a given path. SelectObjects
 * forwards to SelectADObjects with an empty property list, so every property is loaded.
 */
using System;
using System.DirectoryServices;
using PellaLor.Enterprise.UserDirectory;

namespace PellaLor.Enterprise.MailServer
{
    public sealed class ActiveDirectoryUtil
    {
        /// <summary>
        /// An empty string means the rootDSE has not been read yet; once filled, the value is kept
        /// for the rest of the process.
        /// </summary>
        private static string mDefaultNamingContext = string.Empty;

        private ActiveDirectoryUtil()
        {
        }

        public static string LocalDomainName
        {
            get
            {
                // Lowercasing first lets "dc=" match any casing, e.g. "DC=corp,DC=example,DC=com"
                // becomes "dc=corp.dc=example.dc=com" and then "corp.example.com".
                return String.Join(".", DefaultNamingContext.ToLower().Split(',')).Replace("dc=", "");
            }
        }
        public static string DefaultNamingContext
        {
            get
            {
                // Only the first read contacts the directory; later reads return the cached value.
                if (string.Empty == mDefaultNamingContext)
                {
                    using (DirectoryEntry rootDSE = new DirectoryEntry("LDAP://rootDSE"))
                    {
                        mDefaultNamingContext = rootDSE.Properties["defaultNamingContext"].Value.ToString();
                        rootDSE.Close();
                    }
                }
                return mDefaultNamingContext;
            }
        }

        /// <summary>
        /// Query onbjects from the directory service
        /// </summary>
        /// <param name="fromLDAPPath">path in the directory service to start query from</param>
        /// <param name="LDAPFilter">Query filter to use for query</param>
        /// <returns>Collection of results </returns>
        public static SearchResultCollection SelectObjects(string fromLDAPPath, string LDAPFilter)
        {
            // An empty array sends the search down the branch that loads all properties.
            return SelectADObjects(fromLDAPPath, LDAPFilter, new string[0]);
        }

        public static SearchResultCollection SelectADObjects(string fromLDAPPath, string LDAPFilter, string[] propertiesToLoad)
        {
            // A null and an empty property list are treated the same way.
            if (propertiesToLoad == null || propertiesToLoad.Length == 0)
            {
                // With no property list, the searcher loads all properties. The searcher and the
                // DirectoryEntry passed to it are both disposed here.
                using (DirectoryEntry rootEntry = new DirectoryEntry(fromLDAPPath))
                using (DirectorySearcher retrieveADObjectSearcher =
                   new DirectorySearcher(rootEntry, LDAPFilter))
                {
                    retrieveADObjectSearcher.CacheResults = true;
                    // Subtree scope searches the start entry and everything beneath it, matching
                    // the scope used in the other branch.
                    retrieveADObjectSearcher.SearchScope = SearchScope.Subtree;

                    return retrieveADObjectSearcher.FindAll();
                }
            }
            else
            {
                // Here the property list is passed to the searcher, so only those attributes are
                // loaded for each result.
                DirectoryEntry rootEntry = new DirectoryEntry(fromLDAPPath);
                DirectorySearcher retrieveADObjectSearcher =
                    new DirectorySearcher(rootEntry, LDAPFilter, propertiesToLoad,
                        SearchScope.Subtree);
                try
                {
                    retrieveADObjectSearcher.CacheResults = true;
                    return retrieveADObjectSearcher.FindAll();
                }
                finally
                {
                    if (retrieveADObjectSearcher != null)
                    {
                        ((IDisposable)retrieveADObjectSearcher).Dispose();
                    }
                    rootEntry.Dispose();
                }
            }
        }
    }
}
