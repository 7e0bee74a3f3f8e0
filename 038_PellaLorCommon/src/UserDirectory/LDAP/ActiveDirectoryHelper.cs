/*
 * Wraps System.DirectoryServices for Active Directory: it finds a directory server's naming
 * contexts and trust list, runs LDAP searches across them, creates a service account, manages
 * group membership and checks logon credentials. DetectActiveDirectoryServer fills an
 * ActiveDirectoryContextInformation, and the context-based searches, group methods and credential
 * checks all take that object, so detection has to succeed before they are used. Context searches
 * walk the context's TrustedDomains in list order, bind a search root for each through
 * GetSearchRoot and hand it to the DirectorySearcher-based overloads. The class holds no state of
 * its own. Most failures are logged or swallowed and come back as null, false, an empty array or
 * an error code.
 */
namespace PellaLor.Common.UserDirectory.LDAP
{
    using System;
    using System.Collections.Generic;
    using System.DirectoryServices;
    using System.Text;

    using PellaLor.Common.Datatypes;
    using PellaLor.Common.Diagnostics;
    using PellaLor.Common.Interop.Win32;

    /// <summary>
    /// Provides several static methods to search Active Directory
    /// </summary>
    internal static class ActiveDirectoryHelper
    {
        #region --> Const

        /// <summary>
        /// Bit values of a group object's groupType attribute, for callers that build or test group
        /// types.
        /// </summary>
        public const long ADS_GROUP_TYPE_GLOBAL_GROUP = 0x00000002;
        public const long ADS_GROUP_TYPE_DOMAIN_LOCAL_GROUP = 0x00000004;
        public const long ADS_GROUP_TYPE_LOCAL_GROUP = 0x00000004;
        public const long ADS_GROUP_TYPE_UNIVERSAL_GROUP = 0x00000008; // Universal groups only
        /// <summary>
        /// Declared as a long, so concatenating it into LDAPQUERY_SEARCH_ALL_SECURITY_GROUPS writes
        /// the decimal 2147483648 into the filter.
        /// </summary>
        public const long ADS_GROUP_TYPE_SECURITY_ENABLED = 0x80000000; // Mask

        private const string LDAPQUERY_SEARCH_USER = "(&(objectCategory=person)(objectClass=user)(|(userPrincipalName={0}@{1})(sAMaccountName={0})))"; // args(logonname, domain)
        /// <summary>
        /// Matches a group by its name attribute. GetGroup and AddUserToGroup fill in the escaped
        /// group name.
        /// </summary>
        private const string LDAPQUERY_SEARCH_GROUP = "(&(objectCategory=group)(name={0}))"; // args(groupname)
        /// <summary>
        /// Used during detection under the forest root naming context to list the trustedDomain
        /// objects.
        /// </summary>
        private const string LDAPQUERY_SEARCH_TRUSTED_DOMAINS = "(objectClass=trustedDomain)";
        private const string LDAPQUERY_SEARCH_IS_USER = "(|(objectCategory=person)(objectClass=user))";
        private const string LDAPQUERY_SEARCH_IS_PUBLIC_FOLDER = "(objectCategory=publicFolder)";

        /// <summary>
        /// Concatenating a long happens at run time, so this is static readonly rather than const;
        /// the resulting filter compares groupType with 2147483648 through the matching rule that
        /// the OID names.
        /// </summary>
        public static readonly string LDAPQUERY_SEARCH_ALL_SECURITY_GROUPS = "(&(objectCategory=group)(groupType:1.2.840.113556.1.4.804:=" + ADS_GROUP_TYPE_SECURITY_ENABLED + "))";

        public const string LDAPQUERY_SEARCH_ALL_GROUPS = "(objectCategory=group)";

        public const string LDAPQUERY_SEARCH_ALL_EXCHANGE_DYNAMIC_DISTRIBUTION_LISTS = "(objectCategory=msexchdynamicdistributionlist)";
        /// <summary>
        /// Groups or dynamic distribution lists that carry a mailnickname value.
        /// </summary>
        public const string LDAPQUERY_SEARCH_ALL_DISTRIBUTION_GROUPS = "(&(|(objectCategory=group)(objectCategory=msexchdynamicdistributionlist))(mailnickname=*))";
        /// <summary>
        /// The argument must be a distinguished name, since memberOf values are distinguished
        /// names; the OID selects the matching rule applied to memberOf.
        /// </summary>
        public const string LDAPQUERY_SEARCH_ALL_GROUPMEMBERS = "(memberof:1.2.840.113556.1.4.1941:={0})";

        /// <summary>
        /// Matches any object with a mailnickname value, whatever its category.
        /// </summary>
        public const string LDAPQUERY_SEARCH_MAILBOXES = "(mailnickname=*)"; // Used for Mailbox-discorvery which means to find all Public Stores and Private Mailstores
        /// <summary>
        /// The argument must equal the object's msExchHomeServerName value as stored.
        /// </summary>
        public const string LDAPQUERY_SEARCH_IS_LOCAL = "(msExchHomeServerName={0})";

        public const string LDAPQUERY_SEARCH_ORGANIZATIONAL_UNITS = "(ou=*)";

        /// <summary>
        /// The argument is the bare address; the filter supplies the smtp: prefix that
        /// proxyAddresses values carry.
        /// </summary>
        public const string LDAPQUERY_SEARCH_SINGLE_MAILBOX_FROM_SMTPADDRESS = "(proxyAddresses=smtp:{0})"; // Used for Mailbox-discorvery which means to find all Public Stores and Private Mailstores
        /// <summary>
        /// objectGUID is compared as binary, so the argument should be the escaped byte form from
        /// ConvertGuidToSearchableGuid. The filter matches a user-like object or a public folder
        /// with that GUID.
        /// </summary>
        public const string LDAPQUERY_SEARCH_SINGLE_MAILBOX_FROM_OBJECTGUID = "(&(|(&(|(objectCategory=person)(objectClass=user)))(objectCategory=publicFolder))(objectGUID={0}))";

        /// <summary>
        /// Matches mail-enabled public folders on any server, plus mail-enabled users whose
        /// msExchHomeServerName equals the argument.
        /// </summary>
        public const string LDAPQUERY_SEARCH_LOCAL_MAILBOXES = "(&(mailnickname=*)(|(objectCategory=publicFolder)(&(|(objectCategory=person)(objectClass=user))(msExchHomeServerName={0}))))";
        #endregion


        #region --> DirectoryEntry

        /// <summary>
        /// Builds a DirectoryEntry based on the given parameters
        /// </summary>
        /// <param name="path">The path to use when building the DirectoryEntry</param>
        /// <param name="server">The address of the server to use when building the DirectoryEntry</param>
        /// <param name="username">The username to use when building the DirectoryEntry</param>
        /// <param name="password">The password to use when building the DirectoryEntry</param>
        /// <returns>A DirectoryEntry object built from the given parameters</returns>

        public static DirectoryEntry BuildDirectoryEntry(string path, string server, string username, string password, string domain)
        {
            StringBuilder stringbuilder = new StringBuilder(128);
            stringbuilder.Append("LDAP://");

            if (!string.IsNullOrEmpty(server))
            {
                stringbuilder.Append(server);
                stringbuilder.Append('/');
            }

            stringbuilder.Append(path);

            // Credentials are used only when both name and password are non-empty. Otherwise the
            // entry binds as the current security context, so a password given without a name is
            // ignored.
            if (!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password))
            {
                if (!string.IsNullOrEmpty(domain))
                {
                    // Builds the down-level form: domain CORP and name svc become CORP\svc.
                    username = domain + @"\" + username;
                }
                return new DirectoryEntry(stringbuilder.ToString(), username, password);
            }
            else
            {
                return new DirectoryEntry(stringbuilder.ToString());
            }
        }

        #endregion


        #region --> Detection

        /// <summary>
        /// Detects the Active Directory server and returns specific information in active directory context information
        /// </summary>
        /// <param name="server">The associated local server</param>
        /// <param name="username">The username to use when authenticating</param>
        /// <param name="password">The password to use when authenticating</param>
        /// <param name="domain">The domain of the user to authenticate as</param>
        /// <param name="activeDirectoryInfo">The active directory context information</param>
        /// <returns>true upon success else false</returns>

        public static bool DetectActiveDirectoryServer(string server, string username, string password, string domain, bool autoDiscoverTrustedDomains, out ActiveDirectoryContextInformation activeDirectoryInfo)
        {
            // Makes up to 10 attempts, and every failed attempt but the last sleeps 30 seconds. An
            // unreachable server therefore holds the caller for about 270 seconds of sleep, plus
            // bind time, before false comes back.
            for (int i = 10; i > 0; i--)
            {
                // Each attempt starts from a fresh context, so partial values such as
                // trusted-domain entries from a failed attempt do not carry into the next.
                activeDirectoryInfo = new ActiveDirectoryContextInformation();

                DirectoryEntry directoryEntry = null;

                try
                {
                    // Mono's directory client reads the root DSE at the empty name (it takes "rootDSE" for a malformed DN)
                    directoryEntry = BuildDirectoryEntry(Environment.OSVersion.Platform == PlatformID.Unix ? string.Empty : "rootDSE", server, username, password, domain);
                    // Fetches just these three attributes in one round trip, and this is where the
                    // bind happens: bad credentials or an unreachable server throw here and go to
                    // the retry path. A missing attribute leaves Value null, and the ToString
                    // below then throws and is treated like any other failure.
                    directoryEntry.RefreshCache(new string[] { "defaultNamingContext", "configurationNamingContext", "rootDomainNamingContext" });
                    // Stored as given, possibly empty. GetSearchRoot leaves an empty server out of
                    // the paths it builds.
                    activeDirectoryInfo.Server = server;

                    activeDirectoryInfo.DefaultNamingContext = directoryEntry.Properties["defaultNamingContext"].Value.ToString().Trim();
                    activeDirectoryInfo.DefaultConfigurationContext = directoryEntry.Properties["configurationNamingContext"].Value.ToString().Trim();
                    activeDirectoryInfo.RootNamingContext = directoryEntry.Properties["rootDomainNamingContext"].Value.ToString().Trim();

                    // Turns the naming context into a DNS name. "DC=Corp,DC=Example,DC=com"
                    // lowercases to "dc=corp,dc=example,dc=com", joins as
                    // "dc=corp.dc=example.dc=com" and drops "dc=" to give "corp.example.com".
                    // AddUserToGroup uses this value as the UPN suffix in LDAPQUERY_SEARCH_USER.
                    activeDirectoryInfo.LocalDomain = string.Join(".", activeDirectoryInfo.DefaultNamingContext.ToLowerInvariant().Split(','))
                        .Replace("dc=", "");

                    // The rootDSE entry is released before trust discovery reuses the variable, so
                    // the finally block has only the search root left to close.
                    directoryEntry.Close();
                    directoryEntry.Dispose();
                    directoryEntry = null;

                    if (autoDiscoverTrustedDomains)
                    {
                        // GetSearchRoot passes no credentials, so the trust search binds as the
                        // current security context, not with the name and password used for
                        // rootDSE.
                        directoryEntry = GetSearchRoot(activeDirectoryInfo, activeDirectoryInfo.RootNamingContext);
                        // The forest root goes in first, with a display name built from its DN:
                        // "DC=corp,DC=example,DC=com" becomes "corp.example.com", and its AdsPath
                        // is the lowercased DN. Context searches walk the list in order, so the
                        // root domain is searched before the trusted ones.
                        activeDirectoryInfo.TrustedDomains.Add(new ActiveDirectoryUnitInformation(activeDirectoryInfo.RootNamingContext.ToLowerInvariant(),
                            activeDirectoryInfo.RootNamingContext.Replace("DC=", string.Empty).Replace(",", "."), new string[] { "top", "domain", "domainDNS" }));

                        // SearchObjects logs and returns an empty array on failure, so a failed
                        // trust search leaves the root domain as the only entry and detection
                        // still succeeds.
                        SearchResult[] results = SearchObjects(directoryEntry, LDAPQUERY_SEARCH_TRUSTED_DOMAINS, new string[] { "name", "ADsPath", "objectClass" });

                        for (int z = 0; z < results.Length; z++)
                        {
                            SearchResult sr = results[z];
                            ResultPropertyCollection properties = sr.Properties;
                            string name = ResultPropertyHelper.GetString(properties, "name");
                            string adsPath = ResultPropertyHelper.GetString(properties, "ADsPath");
                            string[] objectClassCollection = ResultPropertyHelper.GetStringArray(properties, "objectClass");

                            // Entries lacking a name, a path or any objectClass value are skipped.
                            if (!string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(adsPath) && objectClassCollection != null && objectClassCollection.Length > 0)
                            {
                                activeDirectoryInfo.TrustedDomains.Add(new ActiveDirectoryUnitInformation(adsPath.ToLowerInvariant().Replace("ldap://", string.Empty),
                                    name, objectClassCollection));
                            }
                        }
                    }

                    // With discovery off nothing was added above. Unless the list already held
                    // entries, the default naming context becomes the only search scope, so
                    // context searches still have a domain to look in.
                    if (activeDirectoryInfo.TrustedDomains.Count == 0)
                    {
                        activeDirectoryInfo.TrustedDomains.Add(new ActiveDirectoryUnitInformation(activeDirectoryInfo.DefaultNamingContext.ToLowerInvariant(),
                            activeDirectoryInfo.DefaultNamingContext.Replace("DC=", string.Empty).Replace(",", "."), new string[] { "top", "domain", "domainDNS" }));
                    }

                    return true;
                }
                catch (Exception ex)
                {
                    // The out value is cleared on failure, so a caller never receives a
                    // half-filled context.
                    activeDirectoryInfo = null;
                    // i counts down from 10, so i == 1 is the tenth attempt. That failure is
                    // logged as Fatal and returns without sleeping.
                    if (i == 1)
                    {
                        // reached timout to discover. Time to give up
                        ExceptionLog.Publish(ex, ExceptionLevelEnum.Fatal);
                        return false;
                    }
                    else
                    {
                        // Earlier failures are logged at Important only when logging is enabled,
                        // but the 30-second pause is taken either way.
                        if (ExceptionLog.Enabled)
                        {
                            ExceptionLog.Publish(ex, ExceptionLevelEnum.Important);
                        }
                        System.Threading.Thread.Sleep(30000);
                    }
                }
                finally
                {
                    // Runs on success and on failure. It closes whichever entry is still held: the
                    // rootDSE entry when the bind failed, or the trust search root otherwise.
                    if (directoryEntry != null)
                    {
                        directoryEntry.Close();
                        directoryEntry.Dispose();
                        directoryEntry = null;
                    }
                }
            }

            // Not reached in practice, because the last pass of the loop returns on every path; it
            // gives the method a return after the loop.
            activeDirectoryInfo = null;
            return false;
        }

        /// <summary>
        /// Returns a search root at the domain's default naming context, on the context's server
        /// when one is set.
        /// </summary>
        public static DirectoryEntry GetDefaultSearchRoot(ActiveDirectoryContextInformation contextInfo)
        {
            return GetSearchRoot(contextInfo, contextInfo.DefaultNamingContext);
        }

        /// <summary>
        /// The entry of the given path (a distinguished name) on the server the context was detected at: the server the
        /// settings name, or the domain's own when they name none
        /// </summary>
        public static DirectoryEntry GetSearchRoot(ActiveDirectoryContextInformation contextInfo, string path)
        {
            return new DirectoryEntry(string.IsNullOrEmpty(contextInfo.Server) ? "LDAP://" + path : "LDAP://" + contextInfo.Server + "/" + path);
        }
        #endregion


        #region --> Search

        /// <summary>
        /// Seaches for a single object at the given context that lives within any of the trusted domains
        /// </summary>
        /// <param name="contextInfo">The context holding the trusted domains to search in</param>
        /// <param name="LDAPQuery">The LDAP query to search by</param>
        /// <returns>The object found based on the LDAP query</returns>

        public static SearchResult SearchSingleObject(ActiveDirectoryContextInformation contextInfo, string LDAPQuery)
        {
            // Passes no property list, so the searcher loads its default set of properties.
            return SearchSingleObject(contextInfo, LDAPQuery, null);
        }

        /// <summary>
        /// Seaches for a single object at the given context that lives within any of the trusted domains
        /// </summary>
        /// <param name="contextInfo">The context holding the trusted domains to search in</param>
        /// <param name="LDAPQuery">The LDAP query to search by</param>
        /// <param name="properties">The properties to include in the search result</param>
        /// <returns>The first object found based on the LDAP query</returns>

        public static SearchResult SearchSingleObject(ActiveDirectoryContextInformation contextInfo, string LDAPQuery, string[] properties)
        {
            DirectoryEntry searchRoot = null;

            try
            {
                SearchResult searchResult;

                // Trusted domains are tried in list order and the first hit wins. With detection's
                // ordering, the forest root answers before any trusted domain.
                foreach (ActiveDirectoryUnitInformation adUnitInfo in contextInfo.TrustedDomains)
                {
                    searchRoot = GetSearchRoot(contextInfo, adUnitInfo.AdsPath);

                    searchResult = SearchSingleObject(searchRoot, LDAPQuery, properties);

                    // FindOne returns null when nothing below that root matches, and the loop then
                    // moves to the next domain.
                    if (searchResult != null)
                    {
                        return searchResult;
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                // An exception, such as a domain that cannot be bound, stops the walk over the
                // remaining domains and comes back as null, which callers cannot tell apart from
                // "not found".
                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(ex, ExceptionLevelEnum.Important);
                }
                return null;
            }
            finally
            {
                if (searchRoot != null)
                {
                    searchRoot.Close();
                    searchRoot.Dispose();
                    searchRoot = null;
                }
            }
        }

        /// <summary>
        /// Seaches for a single object below the given root
        /// </summary>
        /// <param name="searchRoot">The root to start searching from</param>
        /// <param name="LDAPQuery">The LDAP query to search by</param>
        /// <param name="properties">The properties to include in the search result</param>
        /// <returns>The first object found based on the LDAP query</returns>

        public static SearchResult SearchSingleObject(DirectoryEntry searchRoot, string LDAPQuery, string[] properties)
        {
            // Caches results in memory by default, unlike SearchObjects.
            return SearchSingleObject(searchRoot, LDAPQuery, properties, true);
        }

        /// <summary>
        /// Seaches for a single object below the given root
        /// </summary>
        /// <param name="searchRoot">The root to start searching from</param>
        /// <param name="LDAPQuery">The LDAP query to search by</param>
        /// <param name="properties">The properties to include in the search result</param>
        /// <param name="cacheResult">A value indicating whether or not to cache the result in memory</param>
        /// <returns>The first object found based on the LDAP query</returns>

        public static SearchResult SearchSingleObject(DirectoryEntry searchRoot, string LDAPQuery, string[] properties, bool cacheResult)
        {
            // The default Subtree scope covers the root and everything below it.
            return SearchSingleObject(searchRoot, LDAPQuery, properties, cacheResult, SearchScope.Subtree);
        }

        /// <summary>
        /// Seaches for a single object below the given root
        /// </summary>
        /// <param name="searchRoot">The root to start searching from</param>
        /// <param name="LDAPQuery">The LDAP query to search by</param>
        /// <param name="properties">The properties to include in the search result</param>
        /// <param name="cacheResult">A value indicating whether or not to cache the result in memory</param>
        /// <returns>The first object found based on the LDAP query</returns>

        public static SearchResult SearchSingleObject(DirectoryEntry searchRoot, string LDAPQuery, string[] properties, bool cacheResult, SearchScope searchScope)
        {
            using (DirectorySearcher directorySearcher = new DirectorySearcher(searchRoot))
            {
                directorySearcher.Filter = LDAPQuery;

                // A null list leaves PropertiesToLoad empty, and the searcher then returns its
                // default properties.
                if (properties != null)
                {
                    directorySearcher.PropertiesToLoad.AddRange(properties);
                }

                directorySearcher.CacheResults = cacheResult;
                directorySearcher.SearchScope = searchScope;

                // Returns the first match, or null. Bind and search exceptions reach the caller
                // here, unlike SearchObjects; the using block disposes the searcher once FindOne
                // has returned.
                return directorySearcher.FindOne();
            }
        }

        public static SearchResult[] SearchObjects(DirectoryEntry searchRoot, string LDAPQuery, string[] properties)
        {
            // Results are not cached in memory by default.
            return SearchObjects(searchRoot, LDAPQuery, properties, false);
        }

        public static SearchResult[] SearchObjects(DirectoryEntry searchRoot, string LDAPQuery, string[] properties, bool cacheResult)
        {
            return SearchObjects(searchRoot, LDAPQuery, properties, cacheResult, SearchScope.Subtree);
        }

        public static SearchResult[] SearchObjects(DirectoryEntry searchRoot, string LDAPQuery, string[] properties, bool cacheResult, SearchScope searchScope)
        {
            DirectorySearcher directorySearcher = null;
            SearchResultCollection searchResultCollection = null;

            try
            {
                directorySearcher = new DirectorySearcher(searchRoot);
                directorySearcher.Filter = LDAPQuery;
                // A null properties array makes AddRange throw ArgumentNullException, and the
                // catch below turns that into an empty result.
                directorySearcher.PropertiesToLoad.AddRange(properties);
                directorySearcher.CacheResults = cacheResult;
                directorySearcher.SearchScope = searchScope;

                // Important to set this as
                directorySearcher.PageSize = 1000;

                // Setting PageSize makes the search paged, so results beyond the server's
                // per-query size limit are still returned; without it FindAll stops at that limit.
                searchResultCollection = directorySearcher.FindAll();

                // The results are copied out into an array before the collection is disposed in
                // the finally block.
                SearchResult[] searchResultArray = new SearchResult[searchResultCollection.Count];
                searchResultCollection.CopyTo(searchResultArray, 0);

                return searchResultArray;
            }
            catch (Exception ex)
            {
                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(ex, ExceptionLevelEnum.Important);
                }
                // Failures are logged when logging is enabled and come back as an empty array, so
                // "no matches" and "search failed" look the same to callers.
                return new SearchResult[0];
            }
            finally
            {
                if (searchResultCollection != null)
                {
                    searchResultCollection.Dispose();
                    searchResultCollection = null;
                }

                if (directorySearcher != null)
                {
                    directorySearcher.Dispose();
                    directorySearcher = null;
                }
            }
        }

        /// <summary>
        /// Search for objects in all trusted domains
        /// </summary>
        /// <param name="contextInfo">The context holding the trusted domains to search in</param>
        /// <param name="LDAPQuery">LDAP query for the object</param>
        /// <param name="properties">Parameters to load</param>
        /// <returns>The search results, or an empty array on error</returns>

        public static SearchResult[] SearchObjects(ActiveDirectoryContextInformation contextInfo, string LDAPQuery, string[] properties)
        {
            DirectoryEntry searchRoot = null;

            try
            {
                // Results are appended domain by domain in TrustedDomains order. A domain whose
                // search fails adds nothing, because the inner SearchObjects returns an empty
                // array instead of throwing.
                List<SearchResult> searchResultList = new List<SearchResult>();

                foreach (ActiveDirectoryUnitInformation adUnitInfo in contextInfo.TrustedDomains)
                {
                    searchRoot = GetSearchRoot(contextInfo, adUnitInfo.AdsPath);
                    // The inner call logs its own search failures, so an exception that reaches
                    // this catch comes from building or binding the search root.
                    searchResultList.AddRange(SearchObjects(searchRoot, LDAPQuery, properties));
                }

                return searchResultList.ToArray();
            }
            catch (Exception ex)
            {
                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(ex, ExceptionLevelEnum.Important);
                }
                return new SearchResult[0];
            }
            finally
            {
                if (searchRoot != null)
                {
                    searchRoot.Close();
                    searchRoot.Dispose();
                    searchRoot = null;
                }
            }
        }

        /// <summary>
        /// Escapes special characters in an LDAP query
        /// </summary>
        /// <param name="attribute">The value to escape (might contain ldap injection like syntax)</param>
        /// <returns>A sanitized attribute</returns>

        public static string EscapeLDAPAttribute(string attribute)
        {
            // Escape sequences * ( ) \ / ,
            string[] unsafeChars = { @"*", @"(", @")", @"\\", @"/", @"\," };
            string[] safeChars = { @"\2a", @"\28", @"\29", @"\5c", @"\2f", @"," };

            // Pairs are built index by index, so unsafeChars[i] maps to safeChars[i]; the two
            // arrays must stay the same length and aligned. Targets such as \2a, \28, \29, \5c and
            // \2f are the hex escapes that LDAP filter syntax uses.
            int arrayLength = unsafeChars.Length;
            List<IPair<string, string>> pairs = new List<IPair<string, string>>(arrayLength);

            for (int i = 0; i != arrayLength; i++)
            {
                pairs.Add(new Pair<string, string>(unsafeChars[i], safeChars[i]));
            }

            // The result is placed inside filters such as LDAPQUERY_SEARCH_GROUP,
            // LDAPQUERY_SEARCH_USER and the searches in ValidateUserCredentials.
            return Functions.Replace(attribute, pairs.ToArray());
        }

        /// <summary>
        /// This escapes each pair.  You cannot use a straight byte-for-byte representation of the Guid. 
        /// The formatting string to use for each pair is "\xy", where xy represents the ASCII hexadecimal 
        /// representation of the two-digit hex-decimal. Hence, the \ must be escaped as \5c. For example, 
        /// 00111001-1010-1101-1001-00000111010011 would be represented as "\39\10\DA\92\07\4E". 
        /// Also note that the bytes are taken in the order given by Guid.ToByteArray(), which is the
        /// binary order in which AD stores the objectGUID.
        /// </summary>
        /// <param name="guid"></param>
        /// <returns></returns>

        public static string ConvertGuidToSearchableGuid(Guid guid)
        {
            // ToByteArray yields 16 bytes, which BitConverter.ToString writes as "39-10-DA-...";
            // removing the dashes leaves 32 hex digits.
            string guidAsString = BitConverter.ToString(guid.ToByteArray()).Replace("-", string.Empty);
            // A capacity of 64 covers the 48 characters produced: 16 escapes of three characters
            // each.
            StringBuilder sb = new StringBuilder(guidAsString.Length * 2);

            // Steps two digits at a time. The 32 digits give 16 passes, and each pass writes a
            // backslash and one byte, so "39" becomes "\39".
            for (int i = 0, l = guidAsString.Length; i != l; i += 2)
            {
                sb.AppendFormat(@"\{0}{1}", guidAsString[i], guidAsString[i + 1]);
            }

            return sb.ToString();
        }

        #endregion


        #region --> Domain Lists

        /// <summary>
        /// Gathers domain names from three sources in order: WinNT provider children, AD domain
        /// objects, then domain trusts. It keeps the first spelling seen of each name and skips
        /// later ones that differ only in case. Each source fails silently, so the list holds
        /// whatever the reachable sources gave, possibly nothing.
        /// </summary>
        public static List<string> GetDomainList()
        {
            // Lowercased shadow of domains, used for the case-insensitive duplicate check. Both
            // lists are appended together and must stay in step.
            List<string> lowerCaseDomains = new List<string>();
            List<string> domains = new List<string>();

            //Support local domains
            DirectoryEntry localRoot = null;
            try
            {
                localRoot = new DirectoryEntry("WinNT:");
                // The children of the WinNT: root are the domains and workgroups the provider
                // sees; each child is disposed after its name is read.
                foreach (DirectoryEntry localChild in localRoot.Children)
                {
                    domains.Add(localChild.Name);
                    lowerCaseDomains.Add(localChild.Name.ToLowerInvariant());
                    localChild.Dispose();
                }
            }
            catch
            {
                // do nothing
            }
            finally
            {
                if (localRoot != null)
                {
                    localRoot.Dispose();
                    localRoot = null;
                }
            }

            DirectoryEntry root = null;
            DirectorySearcher searcher = null;
            SearchResultCollection collection = null;

            try
            {
                root = new DirectoryEntry("LDAP://ROOTDSE");
                // The searcher gets only a filter and no root, so it searches from its default
                // root.
                searcher = new DirectorySearcher("objectCategory=Domain");

                collection = searcher.FindAll();
                //Support AD
                foreach (SearchResult current in collection)
                {
                    // Every value of name is checked against the lowercase list before it is
                    // added.
                    foreach (string domain in ResultPropertyHelper.GetStringArray(current.Properties, "name"))
                    {
                        if (!lowerCaseDomains.Contains(domain.ToLowerInvariant()))
                        {
                            domains.Add(domain);
                            lowerCaseDomains.Add(domain.ToLowerInvariant());
                        }
                    }
                }
            }
            catch
            {
                //do nothing
            }
            finally
            {
                if (collection != null)
                {
                    collection.Dispose();
                    collection = null;
                }

                if (searcher != null)
                {
                    searcher.Dispose();
                    searcher = null;
                }

                if (root != null)
                {
                    root.Dispose();
                    root = null;
                }
            }

            DomainTrusts trusts = null;

            try
            {
                //Support Domain Trusts also
                trusts = new DomainTrusts();

                // Get root domains first
                for (int i = 0, l = System.Convert.ToInt32(trusts.Count); i != l; i++)
                {
                    // Both the DNS name and the NetBIOS name of each trust are offered, for
                    // example "corp.example.com" and "CORP". Callers may therefore receive two
                    // spellings of one domain.
                    string trustedDomain = trusts.DnsDomainName(i);
                    if (!lowerCaseDomains.Contains(trustedDomain.ToLowerInvariant()))
                    {
                        domains.Add(trustedDomain);
                        lowerCaseDomains.Add(trustedDomain.ToLowerInvariant());
                    }

                    trustedDomain = trusts.NetbiosDomainName(i);
                    if (!lowerCaseDomains.Contains(trustedDomain.ToLowerInvariant()))
                    {
                        domains.Add(trustedDomain);
                        lowerCaseDomains.Add(trustedDomain.ToLowerInvariant());
                    }
                }
            }
            catch
            {
                // do nothing
            }
            finally
            {
                if (trusts != null)
                {
                    trusts.Dispose();
                    trusts = null;
                }
            }
            // The list order follows the source order above.
            return domains;
        }
        #endregion


        #region --> CreateUser

        /// <summary>
        /// Results of the account and group operations. The distinct values show which stage
        /// failed.
        /// </summary>
        public enum UserAccountErrorEnum : int
        {
            Success = 0,
            UserCreateFailed = 1,
            PasswordFailed = 2,
            UnknownError = 3,
            UserUnknown = 4,
            GroupUnknown = 5,
            GroupMembershipFailed = 6,
            UserNotMember = 7,
            // the names the Exchange edition gives the success of the account operations
            UserAccountErrorOk = Success,
            NoError = Success
        }

        // Create PellaLor Service Scanner Account
        public static UserAccountErrorEnum CreateUserAccount(string username, string password, string domain, ActiveDirectoryContextInformation contextInfo)
        {
            // status is moved forward before each stage (UserCreateFailed, then PasswordFailed,
            // then Success). When an exception jumps to the catch, the value left behind names the
            // stage that failed.
            UserAccountErrorEnum status = UserAccountErrorEnum.UnknownError;

            DirectoryEntry rootDSE = null;
            DirectoryEntry usersContainer = null;
            DirectoryEntry user = null;

            try
            {
                status = UserAccountErrorEnum.UserCreateFailed;

                //Determine domain
                rootDSE = new DirectoryEntry("LDAP://" + domain + "/rootDSE");
                // Reads defaultNamingContext from the named domain's rootDSE. No credentials are
                // given, so this binds as the current security context.
                string defaultNamingContext = PropertyHelper.GetString(rootDSE.Properties, "defaultNamingContext");

                // Builds the UPN suffix from the DC parts. "DC=corp,DC=example,DC=com" gives
                // "@corp.example.com": the first DC part gets an @ and later ones a dot.
                StringBuilder s = new StringBuilder(64);
                foreach (string dcelement in defaultNamingContext.Split(','))
                {
                    if (Functions.StringStartsWith(dcelement, "DC=", true))
                    {
                        s.Append(s.Length == 0 ? '@' : '.');
                        s.Append(dcelement.Substring(3));
                    }
                }

                // Bind to the users container.
                usersContainer = new DirectoryEntry("LDAP://CN=Users," + defaultNamingContext);
                // Creates the account in the CN=Users container directly under the naming context,
                // with its CN equal to the logon name.
                user = usersContainer.Children.Add("CN=" + username, "user");
                user.Properties["sAMAccountName"].Add(username);
                user.Properties["userPrincipalName"].Add(username + s.ToString());
                user.Properties["displayName"].Add("PellaLor Service Account");
                user.Properties["sn"].Add("Service Account");
                user.Properties["givenName"].Add("PellaLor");
                // The object has to exist in the directory before SetPassword can be invoked on
                // it, so it is committed first.
                user.CommitChanges();
                status = UserAccountErrorEnum.PasswordFailed;

                // Set the password, then enable the account with a password that never expires
                user.Invoke("SetPassword", new object[] { password });
                // A password refused by domain policy throws here and leaves status at
                // PasswordFailed.
                user.CommitChanges();

                // Example: a read value of 546 (0x222) becomes (546 | 0x200 | 0x10000) & ~0x2 =
                // 66080 (0x10220).
                int val = PropertyHelper.GetInt32(user.Properties, "userAccountControl");

                // ADS_UF_NORMAL_ACCOUNT | ADS_UF_DONT_EXPIRE_PASSWD, without ADS_UF_ACCOUNTDISABLE
                user.Properties["userAccountControl"].Value = ((val | 0x0200 | 0x00010000) & ~0x0002);
                user.CommitChanges();
                // Reached only after all three commits have succeeded.
                status = UserAccountErrorEnum.Success;
            }
            catch
            {
                //Try to remove the added entry due to error
                if (usersContainer != null)
                {
                    DirectoryEntry result = null;
                    try
                    {
                        // Removes whatever user object named CN=username it finds in the Users
                        // container, so a partly created account, such as one whose password was
                        // refused, is not left behind. Failures of this cleanup are ignored, and
                        // the stage status is kept.
                        result = usersContainer.Children.Find("cn=" + username, "user");
                        if (result != null)
                        {
                            result.DeleteTree();
                        }
                    }
                    catch
                    {
                        // do nothing
                    }
                    finally
                    {
                        if (result != null)
                        {
                            result.Close();
                            result.Dispose();
                            result = null;
                        }
                    }
                }
            }
            finally
            {
                // Releases the entries in reverse order of creation.
                if (user != null)
                {
                    user.Close();
                    user.Dispose();
                    user = null;
                }

                if (usersContainer != null)
                {
                    usersContainer.Close();
                    usersContainer.Dispose();
                    usersContainer = null;
                }

                if (rootDSE != null)
                {
                    rootDSE.Close();
                    rootDSE.Dispose();
                    rootDSE = null;
                }
            }
            return status;
        }
        #endregion


        #region --> Active Directory Groups

        public static UserAccountErrorEnum IsUserInGroup(string logonName, string groupName, ActiveDirectoryContextInformation contextInfo)
        {
            // Returns UserUnknown when the user cannot be found, Success when one of the user's
            // groups has a Name equal to groupName, and UserNotMember otherwise.
            UserAccountErrorEnum status = UserAccountErrorEnum.UnknownError;

            ActiveDirectoryGroupObjectCollection groups = GetUserGroups(logonName, contextInfo);

            if (groups != null)
            {
                status = UserAccountErrorEnum.UserNotMember;
                foreach (ActiveDirectoryGroupObject group in groups)
                {
                    // string.Equals compares ordinally and case-sensitively, so "Admins" does not
                    // match "admins".
                    if (groupName.Equals(group.Name))
                    {
                        status = UserAccountErrorEnum.Success;
                        break;
                    }
                }
            }
            else
            {
                status = UserAccountErrorEnum.UserUnknown;
            }

            return status;
        }

        public static ActiveDirectoryGroupObjectCollection GetUserGroups(string logonName, ActiveDirectoryContextInformation contextInfo)
        {
            // Looks up the user only under the default naming context, on the context's server
            // when one is set; trusted domains are not consulted. Returns null when no user is
            // found.
            ActiveDirectoryUserObject user = ActiveDirectoryObjectSearcher.GetUserInfo(logonName, "LDAP://" + (string.IsNullOrEmpty(contextInfo.Server) ? string.Empty : contextInfo.Server + "/") + contextInfo.DefaultNamingContext);

            if (user == null)
            {
                return null;
            }
            else
            {
                return user.MemberOf;
            }
        }

        public static ActiveDirectoryGroupObject GetGroup(string groupName, ActiveDirectoryContextInformation contextInfo)
        {
            ActiveDirectoryGroupObject ret = null;
            try
            {
                // Returns the first group with that name across the trusted domains, in list
                // order; any exception yields null.
                SearchResult result = SearchSingleObject(contextInfo, string.Format(LDAPQUERY_SEARCH_GROUP, EscapeLDAPAttribute(groupName)));

                if (result != null)
                {
                    ret = new ActiveDirectoryGroupObject(result);
                }
            }
            catch
            {
                ret = null;
            }
            return ret;
        }

        public static UserAccountErrorEnum AddUserToGroup(string logonName, string groupName, ActiveDirectoryContextInformation contextInfo)
        {
            UserAccountErrorEnum status = UserAccountErrorEnum.UnknownError;
            DirectoryEntry groupEntry = null;

            try
            {
                // If the user is already a member, the method returns Success without writing
                // anything. UserUnknown or UserNotMember from this check are overwritten by the
                // outcomes below.
                status = IsUserInGroup(logonName, groupName, contextInfo);

                if (status != UserAccountErrorEnum.Success)
                {
                    // Finds the user across the trusted domains by sAMAccountName or by
                    // name@LocalDomain.
                    SearchResult searchResultUser = SearchSingleObject(contextInfo, string.Format(LDAPQUERY_SEARCH_USER, EscapeLDAPAttribute(logonName), contextInfo.LocalDomain));

                    if (searchResultUser != null)
                    {
                        SearchResult searchResultGroup = SearchSingleObject(contextInfo, string.Format(LDAPQUERY_SEARCH_GROUP, EscapeLDAPAttribute(groupName)));

                        if (searchResultGroup != null)
                        {
                            // The group entry comes from the search result, so it binds as the
                            // current security context.
                            groupEntry = searchResultGroup.GetDirectoryEntry();
                            groupEntry.Properties["member"].Add(searchResultUser.Path.Replace("LDAP://", string.Empty));
                            groupEntry.CommitChanges();
                            status = UserAccountErrorEnum.Success;
                        }
                        else
                        {
                            status = UserAccountErrorEnum.GroupUnknown;
                        }
                    }
                    else
                    {
                        status = UserAccountErrorEnum.UserUnknown;
                    }
                }
            }
            catch
            {
                // Any exception, including a refused CommitChanges, becomes UnknownError.
                status = UserAccountErrorEnum.UnknownError;
            }
            finally
            {
                if (groupEntry != null)
                {
                    groupEntry.Dispose();
                    groupEntry = null;
                }
            }
            return status;
        }
        #endregion


        #region --> Check User Credentials

        public enum UserValidationTypeEnum : int
        {
            ValidateAgainstActiveDirectory = 0,
            ValidateAgainstActiveDirectoryWithDomain = 1,
            ValidateAgainstWinAPI = 2,
            ValidateBySearchAndThenValidateAgainstActiveDirectory = 3,
            ValidateBySearchAndThenValidateAgainstActiveDirectoryWithDomain = 4, // Will also make a Domain\User attempt

            // The names the Active Directory user directory gives the logon methods it tries: a bind with the name as given,
            // a Windows (NTLM) logon, a bind within the user's domain, and a search by user principal name before the bind.
            Direct = ValidateAgainstActiveDirectory,
            NTLM = ValidateAgainstWinAPI,
            Kerberos = ValidateAgainstActiveDirectoryWithDomain,
            UserPrincipalName = ValidateBySearchAndThenValidateAgainstActiveDirectory,
            // The names the Exchange edition's server directory gives the two ways it validates its service account: as
            // an object of its domain, and by an LDAP search before the bind
            DomainObject = ValidateAgainstActiveDirectoryWithDomain,
            LDAPQuery = ValidateBySearchAndThenValidateAgainstActiveDirectory,
            // The names the Exchange edition's integration manager gives the two ways it validates the service account it is
            // given: a bind with the name and password as given, and one with the name within its domain
            OnlyNameAndPassword = ValidateAgainstActiveDirectory,
            FullyQualifiedUsernameAndDomainAndPassword = ValidateAgainstActiveDirectoryWithDomain
        }

        public static bool DoesUserExists(string logonName, ActiveDirectoryContextInformation contextInfo)
        {
            // Uses the same lookup as GetUserGroups: the default naming context on the context's
            // server, without the trusted domains.
            ActiveDirectoryUserObject user = ActiveDirectoryObjectSearcher.GetUserInfo(logonName, "LDAP://" + (string.IsNullOrEmpty(contextInfo.Server) ? string.Empty : contextInfo.Server + "/") + contextInfo.DefaultNamingContext);

            return !(user == null);
        }

        /// <summary>
        /// True means the credentials were accepted. For the directory-based types uniqueUserID
        /// then holds the account's objectGUID, while the WinAPI type leaves it at Guid.Empty.
        /// Failures of any kind return false.
        /// </summary>
        public static bool ValidateUserCredentials(string username, string domain, string password, UserValidationTypeEnum type, ActiveDirectoryContextInformation contextInfo, out Guid uniqueUserID)
        {
            uniqueUserID = Guid.Empty;

            switch (type)
            {
                case UserValidationTypeEnum.ValidateAgainstActiveDirectory:
                case UserValidationTypeEnum.ValidateAgainstActiveDirectoryWithDomain:
                    {
                        // Only the WithDomain type with a domain given binds to that domain's
                        // rootDSE; otherwise the serverless rootDSE is used.
                        string adsPath = type == UserValidationTypeEnum.ValidateAgainstActiveDirectoryWithDomain && !string.IsNullOrEmpty(domain) ? "LDAP://" + domain + "/rootDSE" : "LDAP://rootDSE";

                        DirectoryEntry directoryEntry = null;
                        SearchResult searchResult = null;

                        try
                        {
                            directoryEntry = string.IsNullOrEmpty(domain) ? new DirectoryEntry(adsPath, username, password) : new DirectoryEntry(adsPath, domain + "\\" + username, password);

                            // Reading Properties forces the deferred bind with these credentials.
                            // A rejected logon throws, and the catch turns it into false.
                            if (directoryEntry.Properties["defaultNamingContext"] != null)
                            {
                                directoryEntry.Close();
                                directoryEntry.Dispose();
                                directoryEntry = null;

                                // the account is looked up in the domain given, else in the context's own
                                directoryEntry = string.IsNullOrEmpty(domain) ? GetDefaultSearchRoot(contextInfo) : new DirectoryEntry("LDAP://" + domain);

                                // Looks up the GUID by sAMAccountName, through a search root with
                                // no credentials. A username in UPN form can pass the bind yet
                                // find no match here, and the method then returns false.
                                searchResult = ActiveDirectoryHelper.SearchSingleObject(directoryEntry, "(sAMAccountName=" + EscapeLDAPAttribute(username) + ")", new string[] { "objectGuid" });

                                if (searchResult != null)
                                {
                                    // Success requires both the bind and the lookup to succeed.
                                    uniqueUserID = ResultPropertyHelper.GetObjectGuid(searchResult.Properties, "objectGuid");
                                    return true; // Success
                                }
                            }
                        }
                        catch
                        {
                            // Do nothing
                        }
                        finally
                        {
                            searchResult = null;

                            if (directoryEntry != null)
                            {
                                directoryEntry.Close();
                                directoryEntry.Dispose();
                                directoryEntry = null;
                            }
                        }
                    }
                    break;
                case UserValidationTypeEnum.ValidateAgainstWinAPI:
                    {
                        try
                        {
                            System.IntPtr userHandle = System.IntPtr.Zero;

                            // A network logon checks the credentials without starting an
                            // interactive session; LogonUserW returns 1 on success.
                            bool success = Win32Kernel.LogonUserW(username, domain, password, Win32Kernel.LOGON32_LOGON_NETWORK, Win32Kernel.LOGON32_PROVIDER_DEFAULT, ref userHandle) == 1;

                            if (success)
                            {
                                // The token is needed only as proof of success, so it is closed at
                                // once.
                                Win32Kernel.CloseHandle(userHandle);
                            }

                            // uniqueUserID stays Guid.Empty on this path.
                            return success;
                        }
                        catch
                        {
                            // Do nothing
                        }
                    }
                    break;
                case UserValidationTypeEnum.ValidateBySearchAndThenValidateAgainstActiveDirectory:
                case UserValidationTypeEnum.ValidateBySearchAndThenValidateAgainstActiveDirectoryWithDomain:
                    {
                        SearchResultList resultList = null;

                        try
                        {
                            string escapedUsername = EscapeLDAPAttribute(username);
                            string ldapQuery = "(|(userPrincipalName=" + escapedUsername + ")(name=" + escapedUsername + ")(sAMAccountName=" + escapedUsername + "))";

                            string[] properties = new string[] { "sAMAccountName", "userPrincipalName", "name" };
                            System.DirectoryServices.ResultPropertyCollection props;
                            string credentialValue;

                            // A failed search falls through to false, and so does a search that
                            // succeeded with no results.
                            if (TrySearchObjectsEx(contextInfo, ldapQuery, properties, out resultList))
                            {
                                foreach (SearchResult sr in resultList)
                                {
                                    props = sr.Properties;

                                    // Each result is tried with its sAMAccountName, then its name,
                                    // then its UPN. Each value is tried first with the plain bind
                                    // and, for the WithDomain type with a domain given, also with
                                    // the domain bind. The first attempt that yields a non-empty
                                    // GUID ends the method.
                                    credentialValue = ResultPropertyHelper.GetString(props, "sAMAccountName");

                                    // These calls use only the bind-based types, so the recursion
                                    // stops one level down.
                                    if (ValidateUserCredentials(credentialValue, domain, password, UserValidationTypeEnum.ValidateAgainstActiveDirectory, contextInfo, out uniqueUserID) &&
                                        uniqueUserID != Guid.Empty)
                                    {
                                        return true;
                                    }

                                    if (type == UserValidationTypeEnum.ValidateBySearchAndThenValidateAgainstActiveDirectoryWithDomain &&
                                        !string.IsNullOrEmpty(domain) &&
                                        ValidateUserCredentials(credentialValue, domain, password, UserValidationTypeEnum.ValidateAgainstActiveDirectoryWithDomain, contextInfo, out uniqueUserID) &&
                                        uniqueUserID != Guid.Empty)
                                    {
                                        return true;
                                    }

                                    credentialValue = ResultPropertyHelper.GetString(props, "name");

                                    if (ValidateUserCredentials(credentialValue, domain, password, UserValidationTypeEnum.ValidateAgainstActiveDirectory, contextInfo, out uniqueUserID) &&
                                        uniqueUserID != Guid.Empty)
                                    {
                                        return true;
                                    }

                                    if (type == UserValidationTypeEnum.ValidateBySearchAndThenValidateAgainstActiveDirectoryWithDomain &&
                                        !string.IsNullOrEmpty(domain) &&
                                        ValidateUserCredentials(credentialValue, domain, password, UserValidationTypeEnum.ValidateAgainstActiveDirectoryWithDomain, contextInfo, out uniqueUserID) &&
                                        uniqueUserID != Guid.Empty)
                                    {
                                        return true;
                                    }

                                    credentialValue = ResultPropertyHelper.GetString(props, "userPrincipalName");

                                    if (ValidateUserCredentials(credentialValue, domain, password, UserValidationTypeEnum.ValidateAgainstActiveDirectory, contextInfo, out uniqueUserID) &&
                                        uniqueUserID != Guid.Empty)
                                    {
                                        return true;
                                    }

                                    if (type == UserValidationTypeEnum.ValidateBySearchAndThenValidateAgainstActiveDirectoryWithDomain &&
                                        !string.IsNullOrEmpty(domain) &&
                                        ValidateUserCredentials(credentialValue, domain, password, UserValidationTypeEnum.ValidateAgainstActiveDirectoryWithDomain, contextInfo, out uniqueUserID) &&
                                        uniqueUserID != Guid.Empty)
                                    {
                                        return true;
                                    }
                                }
                            }
                        }
                        catch
                        {
                            // Do not log since this is by intention and can create verbose-logs if a user rank badly
                        }
                        finally
                        {
                            // The list is disposed whatever the outcome, because it holds live
                            // search collections.
                            if (resultList != null)
                            {
                                resultList.Dispose();
                                resultList = null;
                            }
                        }
                    }
                    break;
            }

            // Reached when no attempt succeeded, or the type matched no case.
            return false;
        }
        #endregion

        #region --> Advanced search

        /// <summary>
        /// The search of every trusted domain of the context, as the SMTP edition's Active Directory directory asks for it:
        /// the results, or null when the search failed.
        /// </summary>
        public static SearchResultList SearchObjectsEx(ActiveDirectoryContextInformation contextInfo, string LDAPQuery, string[] properties)
        {
            SearchResultList resultList;
            // Null here means an exception in TrySearchObjectsEx. Domains whose own search failed
            // are simply missing from a non-null list.
            return TrySearchObjectsEx(contextInfo, LDAPQuery, properties, out resultList) ? resultList : null;
        }

        public static bool TrySearchObjectsEx(ActiveDirectoryContextInformation contextInfo, string LDAPQuery, string[] properties, out SearchResultList resultList)
        {
            DirectoryEntry searchRoot = null;
            // The caller owns the list and must dispose it, because it holds live
            // SearchResultCollection objects.
            resultList = new SearchResultList();

            try
            {
                foreach (ActiveDirectoryUnitInformation adUnitInfo in contextInfo.TrustedDomains)
                {
                    searchRoot = GetSearchRoot(contextInfo, adUnitInfo.AdsPath);

                    // Runs an uncached, paged Subtree search below this domain's root.
                    SearchResultCollection searchResult = SearchObjectsEx(searchRoot, LDAPQuery, properties, false, SearchScope.Subtree);

                    // A domain whose search failed returns null and is skipped. The method still
                    // reports true even when every domain failed.
                    if (searchResult != null)
                    {
                        resultList.Add(searchResult);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(ex, ExceptionLevelEnum.Important);
                }
                // On an exception the collections gathered so far are released, and the out value
                // becomes null.
                resultList.Dispose();
                resultList = null;

                return false;
            }
            finally
            {
                if (searchRoot != null)
                {
                    searchRoot.Close();
                    searchRoot.Dispose();
                    searchRoot = null;
                }
            }
        }

        /// <summary>
        /// Returns the live collection from FindAll, which the caller must dispose. Any failure
        /// gives null without logging, unlike SearchObjects.
        /// </summary>
        public static SearchResultCollection SearchObjectsEx(DirectoryEntry searchRoot, string LDAPQuery, string[] properties, bool cacheResult, SearchScope searchScope)
        {
            DirectorySearcher directorySearcher = null;

            try
            {
                directorySearcher = new DirectorySearcher(searchRoot);
                directorySearcher.Filter = LDAPQuery;
                // A null properties array throws here, and the catch turns that into null.
                directorySearcher.PropertiesToLoad.AddRange(properties);
                directorySearcher.CacheResults = cacheResult;
                directorySearcher.SearchScope = searchScope;

                // Important to set this as
                directorySearcher.PageSize = 1000;

                // Paging at 1000 results per page lets FindAll return more than the server's size
                // limit.
                return directorySearcher.FindAll();
            }
            catch
            {
                return null;
            }
            finally
            {
                if (directorySearcher != null)
                {
                    directorySearcher.Dispose();
                    directorySearcher = null;
                }
            }
        }

        #endregion
    }
}
