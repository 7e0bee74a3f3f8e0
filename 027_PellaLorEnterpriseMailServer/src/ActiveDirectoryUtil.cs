/*
 * Looks up the domain's default naming context from the LDAP rootDSE entry on first use, keeps it
 * in a static field, turns it into a dotted domain name, and runs subtree LDAP searches.
 * LocalDomainName reads DefaultNamingContext, so reading either property can trigger the directory
 * lookup.
 */
using System;
using System.DirectoryServices;

namespace PellaLor.Enterprise.MailServer
{
	/// <summary>
	/// Summary description for ActiveDirectoryUtil.
	/// </summary>
	public sealed class ActiveDirectoryUtil
	{
		private static string mDefaultNamingContext = String.Empty;

		public static string LocalDomainName {
			get {
				// Lowercases, splits on commas, joins with dots, then strips "dc=":
				// "DC=corp,DC=example,DC=com" becomes "corp.example.com".
				return String.Join(".", DefaultNamingContext.ToLower().Split(',')).Replace("dc=", "");
			}
		}

		public static string DefaultNamingContext {
			get {
				// The cache counts as unset while it equals the empty string, so a directory that
				// returns an empty value is queried again on every read.
				if ( String.Empty == ActiveDirectoryUtil.mDefaultNamingContext ) {
					using ( DirectoryEntry entry = new DirectoryEntry("LDAP://rootDSE") ) {
						ActiveDirectoryUtil.mDefaultNamingContext = entry.Properties["defaultNamingContext"].Value.ToString();
						entry.Close();
					}
				}
				return ActiveDirectoryUtil.mDefaultNamingContext;
			}
		}

		public static SearchResultCollection SelectObjects(string fromLDAPPath, string LDAPFilter) {
			return SelectADObjects(fromLDAPPath, LDAPFilter, new string[0]);
		}

		public static SearchResultCollection SelectADObjects(string fromLDAPPath, string LDAPFilter, string[] propertiesToLoad) {
			SearchResultCollection result;
			// A null or empty property list uses the two-argument searcher, so the scope has to be
			// set afterwards; otherwise the scope goes into the constructor with the properties.
			if ( propertiesToLoad == null || propertiesToLoad.Length == 0 ) {
				using ( DirectoryEntry rootEntry = new DirectoryEntry(fromLDAPPath) )
				using (
					DirectorySearcher searcher = new DirectorySearcher(
					rootEntry,
					LDAPFilter
				)
				) {
					searcher.CacheResults = true;
					searcher.SearchScope = SearchScope.Subtree;
					result = searcher.FindAll();
				}
			}
			else {
				using ( DirectoryEntry rootEntry = new DirectoryEntry(fromLDAPPath) )
				using (
					DirectorySearcher searcher = new DirectorySearcher(
						rootEntry,
						LDAPFilter,
						propertiesToLoad,
						SearchScope.Subtree
					)
				) {
					searcher.CacheResults = true;
					result = searcher.FindAll();
				}
			}

			return result;
		}

		private ActiveDirectoryUtil() {}
	}
}
