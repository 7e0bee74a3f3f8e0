namespace PellaLor.Common.UserDirectory.LDAP
{
    using System.DirectoryServices;

    /// <summary>
    /// Finds single objects of the directory below a given LDAP path
    /// </summary>
    internal static class ActiveDirectoryObjectSearcher
    {
        private const string LDAPQUERY_SEARCH_USER = "(&(objectCategory=person)(objectClass=user)(sAMAccountName={0}))"; // args(logonname)

        /// <summary>
        /// Returns the user of the given logon name, or null when there is none
        /// </summary>
        /// <param name="logonName">The logon name (sAMAccountName) of the user</param>
        /// <param name="ldapPath">The LDAP path to search below, e.g. LDAP://DC=example,DC=com</param>
        public static ActiveDirectoryUserObject GetUserInfo(string logonName, string ldapPath)
        {
            using (DirectoryEntry searchRoot = new DirectoryEntry(ldapPath))
            {
                SearchResult result = ActiveDirectoryHelper.SearchSingleObject(searchRoot,
                    string.Format(LDAPQUERY_SEARCH_USER, ActiveDirectoryHelper.EscapeLDAPAttribute(logonName)),
                    new string[] { "sAMAccountName", "memberOf" });

                return result == null ? null : new ActiveDirectoryUserObject(result);
            }
        }
    }
}
