using System;
using System.DirectoryServices;

namespace PellaLor.Exchange.Platform.Exchange.Sink {
   /// <summary>
   /// Active directory utilities for event sink usage.
   /// </summary>
   internal static class EventSinkActiveDirectoryUtil {
      #region Local members
      /// <summary>
      /// Default naming context value, cached.
      /// </summary>
      private static string mDefaultNamingContext = string.Empty;
      #endregion Local members

      #region Internal properties
      /// <summary>
      /// Internal property returning local domain name; e-g "app.local"
      /// </summary>
      internal static string LocalDomainName {
         get {
            // Example: "DC=app,DC=local" becomes "dc=app,dc=local". Splitting and joining with "."
            // gives "dc=app.dc=local", and removing "dc=" gives "app.local". Parts other than dc=
            // are left as they are.
            string[] ldapStringParts = DefaultNamingContext.ToLowerInvariant().Split(new char[] { ',' });
            string localDomainName = string.Join(".", ldapStringParts);
            return localDomainName.Replace("dc=", string.Empty);
         }
      }

      /// <summary>
      /// Retrieve and cache the default naming context
      /// </summary>
      internal static string DefaultNamingContext {
         get {
            // An empty string means not yet read. The value is fetched from rootDSE once and
            // reused afterwards.
            if (mDefaultNamingContext == string.Empty) {
               using (DirectoryEntry rootDSEEntry = new DirectoryEntry("LDAP://rootDSE")) {
                  // If the attribute is missing, Value is null and ToString throws. The cache
                  // stays empty, so the next read tries again.
                  mDefaultNamingContext = rootDSEEntry.Properties["defaultNamingContext"].Value.ToString();
                  rootDSEEntry.Close();
               }
            }

            return mDefaultNamingContext;
         }
      }
      #endregion Internal Properties

      #region Internal methods
      /// <summary>
      /// Select Active Directory objects defined by valid filter
      /// </summary>
      /// <param name="fromLDAPPath">LDAP path to search from</param>
      /// <param name="LDAPFilter">LDAP filter to define objects to be retrieved</param>
      /// <returns>Collection of directory entries</returns>
      internal static SearchResultCollection SelectObjects(string fromLDAPPath, string LDAPFilter) {
         // An empty property list takes the branch that loads the default property set.
         return SelectADObjects(fromLDAPPath, LDAPFilter, new string[0]);
      }

      /// <summary>
      /// Select Active directory objects defined by valid filter
      /// </summary>
      /// <param name="fromLDAPPath">LDAP path to search from</param>
      /// <param name="LDAPFilter">LDAP filter to define objects to be retrieved</param>
      /// <param name="propertiesToLoad">Properties of AD object to load</param>
      /// <returns>Collection of directory entries</returns>
      internal static SearchResultCollection SelectADObjects(string fromLDAPPath, string LDAPFilter, string[] propertiesToLoad) {
         if (propertiesToLoad == null || propertiesToLoad.Length == 0) {
            // With no properties to load, the searcher returns all properties of each object. The
            // scope is set to subtree to match the other branch.
            using (DirectoryEntry rootEntry = new DirectoryEntry(fromLDAPPath))
            using (DirectorySearcher searcher = new DirectorySearcher(rootEntry, LDAPFilter)) {
               searcher.CacheResults = true;
               searcher.SearchScope = SearchScope.Subtree;

               // The returned SearchResultCollection is disposable and belongs to the caller, who
               // has to dispose it.
               return searcher.FindAll();
            }
         } else {
            using (DirectoryEntry rootEntry = new DirectoryEntry(fromLDAPPath))
            using (DirectorySearcher searcher = new DirectorySearcher(rootEntry, LDAPFilter, propertiesToLoad, SearchScope.Subtree)) {
               searcher.CacheResults = true;

               return searcher.FindAll();
            }
         }
      }
      #endregion Internal methods
   }
}
