/*
 * Keeps an in-memory directory of users read from Active Directory and answers lookups by SMTP
 * address or by object GUID from it. ContextInformation connects to the directory server, and each
 * successful reconnect also rebuilds the organizational unit list and the security group
 * GUID-to-SID map. RetrieveAllUsersInternal runs the mailbox query and hands each result to the
 * subclass through CreateUserFromActiveDirectoryUser. It then refills the shared caches (_users,
 * _userEmails, _userList) and the ignore sets, deletes vanished users from the data store and
 * schedules its next run on TaskTimer. The caches are guarded by _syncObject as a reader/writer
 * lock and count as fresh until _cacheTimeout passes; lookups that miss can query the directory
 * for a single object. Initialize supplies the query and attribute lists that every search uses,
 * and Login validates credentials against the directory before resolving the user through the same
 * GUID lookup.
 */
namespace PellaLor.Enterprise.UserDirectory.ActiveDirectory {
  using PellaLor.Common;
  using PellaLor.Common.Data;
  using PellaLor.Common.Datatypes;
  using PellaLor.Common.Diagnostics;
  using PellaLor.Common.UserDirectory;
  using PellaLor.Common.UserDirectory.LDAP;
  using PellaLor.Common.Plugin.v1.UserDirectory;
  using PellaLor.Common.Security;
  using PellaLor.Common.Threading;
  using PellaLor.Enterprise.Data;
  using System;
  using System.Collections.Generic;
  using System.DirectoryServices;
  using System.Text;

  /// <summary>
  /// Active directory user directory.
  /// </summary>
  internal abstract class EnterpriseActiveDirectoryUserDirectory<TUserType> : EnterpriseBaseUserDirectory<TUserType> where TUserType : IEnterpriseActiveDirectoryUser {
    /// <summary>
    /// Used only by the UseCachedValues setter: setting it to true moves _cacheTimeout this many
    /// seconds past the current local time.
    /// </summary>
    private const int DEFAULT_CACHE_TIMEOUT_SECONDS = 10800; // 3 hours

    /// <summary>
    /// Attributes requested when listing security groups; BuildActiveDirectorySecurityGroupList
    /// reads exactly these three and skips any group lacking one of them.
    /// </summary>
    private static readonly string[] LDAP_SEARCH_SECURITY_GROUP_PROPERTIES = new string[] { "name", "objectGuid", "objectSid" };

    /// <summary>
    /// Null until ContextInformation first detects a server, and reset to null whenever
    /// UseCachedValues is set to false, so the next access reconnects.
    /// </summary>
    private ActiveDirectoryContextInformation _contextInformation = null;
    /// <summary>
    /// Organizational units followed by trusted domains from the last successful
    /// BuildOrganizationalUnits; null until then, and OnSettingsGet hands out copies of it.
    /// </summary>
    private List<ActiveDirectoryUnitInformation> _organizationalUnitList = null;
    /// <summary>
    /// The pending scheduled call to RetrieveAllUsers; it is removed before each retrieval and on
    /// Dispose, and replaced at the end of each retrieval, so this instance keeps at most one
    /// queued.
    /// </summary>
    private TaskItem<Guid, bool> _taskItem = null;
    /// <summary>
    /// DateTime.MinValue marks the cache as stale, so UseCachedValues is false from construction
    /// until the first retrieval completes successfully.
    /// </summary>
    private DateTime _cacheTimeout = DateTime.MinValue;
    /// <summary>
    /// Security groups sorted by name; a rebuild swaps in a new list instead of editing this one,
    /// so a reader never sees it half filled.
    /// </summary>
    private List<EnterpriseActiveDirectoryGroup> _securityGroupList = new List<EnterpriseActiveDirectoryGroup>(0);
    /// <summary>
    /// Group object GUID mapped to the raw SID bytes, read by GetGroupSIDFromObjectGuid; replaced
    /// together with _securityGroupList.
    /// </summary>
    private Dictionary<Guid, byte[]> _groupObjectGuid2ObjectSidMap = new Dictionary<Guid, byte[]>(0);
    /// <summary>
    /// LDAP filter for the full user search; set by Initialize and used by
    /// GetUsersFromActiveDirectory.
    /// </summary>
    private string _ldapSearchMailboxesQuery = null;
    /// <summary>
    /// Attributes requested by every user search, both the full retrieval and the single-object
    /// lookups by address or GUID.
    /// </summary>
    private string[] _ldapSearchMailboxesProperties = null;
    /// <summary>
    /// Attributes requested by the organizational unit search in BuildOrganizationalUnits.
    /// </summary>
    private string[] _ldapSearchOrganizationalUnitProperties = null;
    /// <summary>
    /// Instance field that points at the shared static array, so it must not be modified in place.
    /// </summary>
    private readonly string[] _ldapSearchSecurityGroupProperties;
    /// <summary>
    /// Collection of email addresses that has been tested and proved bad (no username exist) and should not be searched for again.
    /// </summary>
    private readonly HashSet<string> _ignoreEmailAddressSet = new HashSet<string>();
    /// <summary>
    /// Collection of user IDs that has been tested and proved bad (no username exist) and should not be searched for again.
    /// </summary>
    private readonly HashSet<Guid> _ignoreUserIDSet = new HashSet<Guid>();

    /// <summary>
    /// Outcome the subclass reports per search result: NewUser and UpdatedUser cause the user to be
    /// cached and saved, NoChange only cached, and DeletedUser puts the user's ID and addresses on
    /// the ignore sets instead.
    /// </summary>
    protected enum CreateUserResultEnum { NoChange = 0, NewUser = 1, UpdatedUser = 2, DeletedUser = 3 }
    /// <summary>
    /// Callers act on user and createState only when this returns true; the knownUserIDList passed
    /// in is the set of IDs the caller treats as already existing.
    /// </summary>
    protected abstract bool CreateUserFromActiveDirectoryUser(SearchResult searchResult, List<Guid> knownUserIDList, Guid updateUserListBasedOnCriteriaUsergroupID, bool includeUsersInOtherUsergroups, out TUserType user, out CreateUserResultEnum createState);

    /// <summary>
    /// Constructor.
    /// </summary>
    protected EnterpriseActiveDirectoryUserDirectory() {
      // The static array is assigned here rather than at the field so the readonly field is set in
      // the constructor.
      _ldapSearchSecurityGroupProperties = LDAP_SEARCH_SECURITY_GROUP_PROPERTIES;

      // tell others that User Directory has updated
      SolutionEventPool.Current.Publish("USERDIRECTORYUPDATED");
    }

    /// <summary>
    /// Stores the search settings, subscribes to the settings events and then gives the default
    /// usergroup an Active Directory criteria if it has none; reading ContextInformation here
    /// connects to the server and builds the unit and group lists.
    /// </summary>
    protected virtual void Initialize(string ldapSearchMailboxesQuery, string[] ldapSearchMailboxesProperties, string[] ldapSearchOrganizationalUnitProperties) {
      _ldapSearchMailboxesQuery = ldapSearchMailboxesQuery;
      _ldapSearchMailboxesProperties = ldapSearchMailboxesProperties;
      _ldapSearchOrganizationalUnitProperties = ldapSearchOrganizationalUnitProperties;

      SolutionEventPool.Current.Subscribe("ADSETTINGS_UPDATED", OnSettingsUpdated);
      SolutionEventPool.Current.Subscribe("ADSETTINGS_GET", OnSettingsGet);

      // Some usergroup criteria logic is based on contextInformation
      //  If the criteria are nonexisting, then a default criteria based on getting information about the running instance will be applied
      IUsergroup usergroup = ObjectContainer.ResolveSingleton<IUsergroupDirectoryProvider>(true).Current.Usergroups.GetUsergroup(PluginUsergroupConstants.DEFAULT_USERGROUPID);
      // Nothing is changed when the default usergroup does not exist.
      if (usergroup != null) {
        // A criteria of either Active Directory type, old or current, is left as it stands; only
        // some other criteria type is replaced.
        if (!(usergroup.Criteria is Obsolete.EnterpriseActiveDirectoryUsergroupCriteria) && !(usergroup.Criteria is EnterpriseActiveDirectoryUsergroupCriteriaEx)) {
          EnterpriseActiveDirectoryUsergroupCriteriaEx criteria = new EnterpriseActiveDirectoryUsergroupCriteriaEx();
          // The display name is derived from the naming context: "DC=a,DC=b" loses each "DC=" to
          // give "a,b", and the commas become dots, giving "a.b".
          criteria.LDAPCriterias = new ActiveDirectoryUnitInformation[1] { new ActiveDirectoryUnitInformation(ContextInformation.DefaultNamingContext, ContextInformation.DefaultNamingContext.Replace("DC=", String.Empty).Replace(",", "."), new string[] { "top", "domain", "domainDNS" }) };
          criteria.EvaluationType = EnterpriseActiveDirectoryUsergroupCriteriaEx.EvaluationTypeEnum.EndsWith;
          usergroup.Criteria = criteria;
        }
      }
    }

    /// <summary>
    /// Active directory user directory settings.
    /// </summary>
    protected EnterpriseActiveDirectoryUserDirectorySettings UserDirectorySettings { get { return ObjectContainer.ResolveSingleton<IEnterpriseUserDirectorySettingsProvider>(true).Current as EnterpriseActiveDirectoryUserDirectorySettings; } }

    /// <summary>
    /// Active directory context information.
    /// </summary>
    protected ActiveDirectoryContextInformation ContextInformation {
      get {
        // The server is contacted again whenever nothing is cached or the cache has gone stale, so
        // every stale read of this property makes a round trip.
        if (_contextInformation == null || !this.UseCachedValues) {
          ActiveDirectoryContextInformation contextInformation;
          EnterpriseActiveDirectoryUserDirectorySettings settings = this.UserDirectorySettings;
          if (ActiveDirectoryHelper.DetectActiveDirectoryServer(settings.Server, settings.Username, settings.Password, settings.Domain, settings.LookupTrustedDomains, out contextInformation)) {
            _contextInformation = contextInformation;
            // The unit list and the group map are rebuilt only after a successful detection, and
            // against the newly detected context.
            this.BuildOrganizationalUnits(_contextInformation);
            this.BuildActiveDirectorySecurityGroupList(_contextInformation);
          }
          else {
            // On failure the previous _contextInformation is kept and returned, which is null if
            // no detection has succeeded yet.
            ExceptionLog.Publish("Could not retrieve Active Directory Context Information", ExceptionLevelEnum.Critical);
          }
        }
        return _contextInformation;
      }
    }

    /// <summary>
    /// resultList stays null when the search fails; when it succeeds the caller owns the list and
    /// must dispose it.
    /// </summary>
    private bool GetUsersFromActiveDirectory(out SearchResultList resultList) {
      resultList = null;
      if (ActiveDirectoryHelper.TrySearchObjectsEx(this.ContextInformation, _ldapSearchMailboxesQuery, _ldapSearchMailboxesProperties, out resultList)) {
        return true;
      }
      return false;
    }

    /// <summary>
    /// Get user from Active Directory from email address
    /// </summary>
    /// <param name="emailAddr">Email address.</param>
    /// <returns>User from Active Directory.</returns>
    private SearchResult GetSingleUserFromActiveDirectory(string emailAddr) {
      // The address is escaped before being placed after "smtp:" in the filter, so "a*b@x" becomes
      // "(proxyAddresses=smtp:a\2ab@x)" and cannot widen the match.
      return ActiveDirectoryHelper.SearchSingleObject(this.ContextInformation, String.Format("(proxyAddresses=smtp:{0})", EscapeLdapFilterValue(emailAddr)), _ldapSearchMailboxesProperties);
    }

    /// <summary>
    /// Escape a value for use inside an LDAP search filter.
    /// </summary>
    /// <param name="value">Value.</param>
    /// <returns>Escaped value.</returns>
    protected static string EscapeLdapFilterValue(string value) {
      // Null and empty strings are returned unchanged, so a null address still yields a filter
      // with nothing after "smtp:".
      if (String.IsNullOrEmpty(value)) {
        return value;
      }
      // Characters with a meaning in LDAP filters become a backslash and two hex digits, and every
      // other character is copied; for example "a*b(c)" becomes "a\2ab\28c\29".
      StringBuilder sb = new StringBuilder(value.Length);
      foreach (char c in value) {
        switch (c) {
          case '\\': sb.Append("\\5c"); break;
          case '*': sb.Append("\\2a"); break;
          case '(': sb.Append("\\28"); break;
          case ')': sb.Append("\\29"); break;
          case '\0': sb.Append("\\00"); break;
          default: sb.Append(c); break;
        }
      }
      return sb.ToString();
    }

    /// <summary>
    /// Fill data from Active Directory user.
    /// </summary>
    /// <param name="properties">Properties collection from the Active Directory user.</param>
    /// <param name="userType">User type.</param>
    /// <param name="uniqueID">Unique ID.</param>
    /// <param name="adsPath">ADs path.</param>
    /// <param name="username">Username.</param>
    /// <param name="name">Name.</param>
    /// <param name="primarySMTPAddress">Primary SMTP address.</param>
    protected bool CreateUserFromActiveDirectoryUser(ResultPropertyCollection properties, out UserTypeEnum userType, out Guid uniqueID, out string adsPath, out string username, out string name, out string primarySMTPAddress) {
      // The username falls back from sAMAccountName to userPrincipalName to name; it stays null if
      // none of the three is present.
      username = ResultPropertyHelper.GetString(properties, "sAMAccountName");
      if (username == null) {
        username = ResultPropertyHelper.GetString(properties, "userPrincipalName");
      }
      if (username == null) {
        username = ResultPropertyHelper.GetString(properties, "name");
      }

      // set Name
      name = String.Empty;
      //-----------
      string s = ResultPropertyHelper.GetString(properties, "givenName");
      // givenName and sn are joined with a single space only when both are present, so "Ann" and
      // "Lee" give "Ann Lee", sn alone gives "Lee", and neither falls back to the name attribute.
      if (s != null) {
        name += s;
      }
      //-----------
      s = ResultPropertyHelper.GetString(properties, "sn");
      if (s != null) {
        name += (name.Length == 0 ? String.Empty : " ") + s;
      }
      if (name.Length == 0) {
        name = ResultPropertyHelper.GetString(properties, "name");
      }

      // set UserType
      userType = GetUserTypeFromObjectClass(properties);

      // set PrimarySMTPAddress
      primarySMTPAddress = ResultPropertyHelper.GetString(properties, "mail");
      // Lowercased so that cache keys and the ordinal comparisons in ExpandProxyAddresses and
      // ExcludeUser treat addresses case-insensitively.
      if (!String.IsNullOrEmpty(primarySMTPAddress)) {
        primarySMTPAddress = primarySMTPAddress.ToLowerInvariant();
      }

      // set ADsPath
      adsPath = ResultPropertyHelper.GetString(properties, "ADsPath");
      if (!String.IsNullOrEmpty(adsPath)) {
        adsPath = adsPath.ToLowerInvariant();
      }
      
      // GetObjectGuid supplies the key used for every cache and the data store; Guid.Empty here
      // causes ExcludeUser to reject the object.
      uniqueID = ResultPropertyHelper.GetObjectGuid(properties, "objectGuid");

      // Exclude some AD objects
      if (ExcludeUser(properties, userType, username, name, primarySMTPAddress, adsPath, uniqueID)) {
        uniqueID = Guid.Empty;
        return false;
      }
      return true;
    }

    /// <summary>
    /// Expand string containing proxy addresses using the known primary SMTP address.
    /// </summary>
    /// <param name="primarySMTPAddress">Primary SMTP address.</param>
    /// <param name="proxyAddresses">String containing proxy addresses.</param>
    /// <param name="secondarySMTPAddresses">SMTP addresses found in proxy addresses.</param>
    protected static void ExpandProxyAddresses(string primarySMTPAddress, string[] proxyAddresses, out List<string> secondarySMTPAddresses) {
      // The list is always created, so a null proxyAddresses array gives an empty list rather than
      // null.
      secondarySMTPAddresses = new List<string>();
      if (proxyAddresses != null) {
        string address;
        foreach (string proxyAddress in proxyAddresses) {
          // Each entry is lowercased before the prefix test, so "SMTP:" entries and "smtp:"
          // entries are both taken and X500 or other address types are skipped.
          address = proxyAddress.ToLowerInvariant();
          if (address.StartsWith("smtp:", StringComparison.Ordinal)) {
            address = address.Substring(5 /*5 = length of "smtp:"*/);
            // The primary address is filtered out by an exact comparison, which matches only when
            // primarySMTPAddress is already lower case, as CreateUserFromActiveDirectoryUser
            // leaves it. For example, with primary "a@x" and proxies "SMTP:a@x" and "smtp:b@x",
            // the result is just "b@x".
            if (!address.Equals(primarySMTPAddress)) {
              secondarySMTPAddresses.Add(address);
            }
          }
        }
      }
    }

    /// <summary>
    /// Returns true for objects that must not become users: a missing GUID or primary address, some
    /// recipient types, and system-style names, addresses or paths.
    /// </summary>
    protected static bool ExcludeUser(ResultPropertyCollection properties, UserTypeEnum userType, string username, string name, string primarySMTPAddress, string adsPath, Guid uniqueID) {
      // Without a GUID there is no cache key, and without a primary address no address lookup
      // could find the user, so both are rejected first.
      if (uniqueID == Guid.Empty || String.IsNullOrEmpty(primarySMTPAddress)) {
        return true;
      }

      // Safetybelt: Search for known exchange RecipientTypeDetails 
      ExchangeRecipientTypeEnum recipientType;
      // This test runs only when msExchRecipientTypeDetails holds a value defined in
      // ExchangeRecipientTypeEnum; other values fall through to the name checks.
      if (TryGetExchangeRecipientType(properties, out recipientType)) {
        switch (recipientType) {
          case ExchangeRecipientTypeEnum.MicrosoftExchangeMailbox:
          case ExchangeRecipientTypeEnum.ExchangeDiscoverySearchMailbox:
          case ExchangeRecipientTypeEnum.ExchangeHealthMailbox:
            return true;
        }
      }

      // Filter check: Search for special users
      primarySMTPAddress = primarySMTPAddress.ToLowerInvariant();
      if (primarySMTPAddress.StartsWith("systemmailbox{", StringComparison.Ordinal)
        || primarySMTPAddress.StartsWith("healthmailbox", StringComparison.Ordinal)
        || primarySMTPAddress.StartsWith("discoverysearchmailbox{", StringComparison.Ordinal)
        || primarySMTPAddress.StartsWith("federatedemail", StringComparison.Ordinal)
        ) {
        return true;
      }
      // Both strings are lowercased so that the ordinal prefix tests below ignore case.
      username = username.ToLowerInvariant();
      name = name.ToLowerInvariant();
      // This name rule applies only to ordinary directory users and objects whose type could not
      // be determined.
      if (((userType == UserTypeEnum.ActiveDirectoryUser) || (userType == UserTypeEnum.None))
          &&
          (username.StartsWith("systemmailbox{", StringComparison.Ordinal)
          || name.StartsWith("systemmailbox{", StringComparison.Ordinal)
          )) {
        return true;
      }

      // Public folders and unclassified objects are checked against a list of system prefixes on
      // both the display name and the username; "schema-root" alone must match exactly rather than
      // as a prefix.
      if (((userType == UserTypeEnum.PublicFolder) || (userType == UserTypeEnum.None))
          &&
          (name.StartsWith("storeevents{", StringComparison.Ordinal)
          || username.StartsWith("storeevents{", StringComparison.Ordinal)
          || name.StartsWith("owascratchpad{", StringComparison.Ordinal)
          || username.StartsWith("owascratchpad{", StringComparison.Ordinal)
          || name.StartsWith("offline address book - ", StringComparison.Ordinal)
          || username.StartsWith("offline address book - ", StringComparison.Ordinal)
          || name.StartsWith("schedule+ free busy information - ", StringComparison.Ordinal)
          || username.StartsWith("schedule+ free busy information - ", StringComparison.Ordinal)
          || name.Equals("schema-root", StringComparison.Ordinal)
          || username.Equals("schema-root", StringComparison.Ordinal)
          || name.StartsWith("exchangev1", StringComparison.Ordinal)
          || username.StartsWith("exchangev1", StringComparison.Ordinal)
          || name.StartsWith("globalevents", StringComparison.Ordinal)
          || username.StartsWith("globalevents", StringComparison.Ordinal)
          || name.StartsWith("oab version ", StringComparison.Ordinal)
          || username.StartsWith("oab version ", StringComparison.Ordinal)
          || name.StartsWith("pellalor", StringComparison.Ordinal)
          || username.StartsWith("pellalor", StringComparison.Ordinal)
          || name.StartsWith("default", StringComparison.Ordinal)
          || username.StartsWith("default", StringComparison.Ordinal)
          || name.StartsWith("eventconfig_", StringComparison.Ordinal)
          || username.StartsWith("eventconfig_", StringComparison.Ordinal)
          || name.StartsWith("internal", StringComparison.Ordinal)
          || username.StartsWith("internal", StringComparison.Ordinal)
          || name.StartsWith("migration.", StringComparison.Ordinal)
          || username.StartsWith("migration.", StringComparison.Ordinal)
          || name.StartsWith("healthmailbox", StringComparison.Ordinal)
          || username.StartsWith("healthmailbox", StringComparison.Ordinal)
          || name.StartsWith("federatedemail.", StringComparison.Ordinal)
          || username.StartsWith("federatedemail.", StringComparison.Ordinal)
          || name.StartsWith("msexchdiscoverymailbox ", StringComparison.Ordinal)
          || username.StartsWith("msexchdiscoverymailbox ", StringComparison.Ordinal)
          || name.StartsWith("msexchapproval ", StringComparison.Ordinal)
          || username.StartsWith("msexchapproval ", StringComparison.Ordinal)
          || name.StartsWith("msexchdiscovery ", StringComparison.Ordinal)
          || username.StartsWith("msexchdiscovery ", StringComparison.Ordinal)
          )) {
        return true;
      }

      // A null or empty path skips these tests; otherwise the prefixes rely on the path having
      // been lowercased by CreateUserFromActiveDirectoryUser.
      if (!String.IsNullOrEmpty(adsPath)) {
        if (adsPath.StartsWith("ldap://cn=discoverysearchmailbox ", StringComparison.Ordinal)
            || adsPath.StartsWith("ldap://cn=federatedemail.", StringComparison.Ordinal)
            || adsPath.StartsWith("ldap://cn=systemmailbox{", StringComparison.Ordinal)
            || adsPath.StartsWith("ldap://cn=healthmailbox", StringComparison.Ordinal)
            || adsPath.StartsWith("ldap://cn=migration.", StringComparison.Ordinal)
            )
        {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Retrieve assigned ExchangeRecipientTypeDetails for the given properties collection
    /// </summary>
    /// <param name="properties">Properties collection from the Active Directory object.</param>
    /// <param name="recipientType">Exchange recipient type found.</param>
    /// <returns>True if a known recipient type was found.</returns>
    protected static bool TryGetExchangeRecipientType(ResultPropertyCollection properties, out ExchangeRecipientTypeEnum recipientType) {
      ulong result;
      // Three things must hold: the collection is non-null, the attribute reads as an unsigned
      // 64-bit number, and that number is a defined member of the enum. Otherwise recipientType is
      // Unknown and the result is false.
      if ((properties != null) && ResultPropertyHelper.TryGetUInt64(properties, "msExchRecipientTypeDetails", out result) && Enum.IsDefined(typeof(ExchangeRecipientTypeEnum), result)) {
        recipientType = (ExchangeRecipientTypeEnum)result;
        return true;
      }
      recipientType = ExchangeRecipientTypeEnum.Unknown;
      return false;
    }

    protected UserTypeEnum GetUserTypeFromObjectClass(ResultPropertyCollection properties) {
      // Without an objectClass attribute the object is classified as None.
      if (properties["objectClass"] != null) {
        int objectClassCount = ResultPropertyHelper.GetCount(properties, "objectClass");
        // objectClass values are scanned in stored order and the first value containing a known
        // substring decides. For [top, person, organizationalPerson, user], only "user" matches,
        // so the object is classed as a user.
        for (int i = 0; i < objectClassCount; i++) {
          string objectClass = ResultPropertyHelper.GetString(properties, "objectClass", i).ToLowerInvariant();
          if (objectClass.IndexOf("group", StringComparison.Ordinal) != -1) {
            long groupType = ResultPropertyHelper.GetInt64(properties, "groupType");
            // When the top bit of groupType is set the group is classed as SecurityGroup; every
            // other group value gives UniversalDistributionGroup.
            if (((groupType) & 0x80000000) == 0x80000000) {
              return UserTypeEnum.SecurityGroup;
            }
            else {
              return UserTypeEnum.UniversalDistributionGroup;
            }
          }
          else if (objectClass.IndexOf("publicfolder", StringComparison.Ordinal) != -1) {
            return UserTypeEnum.PublicFolder;
          }
          else if (objectClass.IndexOf("user", StringComparison.Ordinal) != -1) {
            // Bit 0x02 of userAccountControl is read as the disabled flag; it only matters when no
            // resource type is recognised below.
            bool disabled = ((ResultPropertyHelper.GetInt32(properties, "userAccountControl") & 0x02) == 0x02);
            string resourceType = ResultPropertyHelper.GetString(properties, "msExchResourceMetaData");
            // The resource metadata is checked before the disabled flag, so a room or equipment
            // account is returned as Room or Equipment even when disabled. Any other metadata
            // value falls through to the user types.
            if (resourceType != null) {
              if (Functions.StringCompareIgnoreCase(resourceType, "ResourceType:Room")) {
                return UserTypeEnum.Room;
              }
              else if (Functions.StringCompareIgnoreCase(resourceType, "ResourceType:Equipment")) {
                return UserTypeEnum.Equipment;
              }
              else if (Functions.StringCompareIgnoreCase(resourceType, "ResourceType:Linked")) {
                return UserTypeEnum.UnknownResource;
              }
            }
            if (!disabled) {
              return UserTypeEnum.ActiveDirectoryUser;
            }
            else {
              return UserTypeEnum.DisabledActiveDirectoryUser;
            }
          }
          else if (objectClass.IndexOf("contact", StringComparison.Ordinal) != -1) {
            return UserTypeEnum.Contact;
          }
          else if (objectClass.IndexOf("msexchdynamicdistributionlist", StringComparison.Ordinal) != -1) {
            // Dynamic distribution lists are mapped to SecurityGroup as well.
            return UserTypeEnum.SecurityGroup;
          }
        }
      }
      return UserTypeEnum.None;
    }

    /// <summary>
    /// Returns the ID of the first usergroup, in list order, whose criteria of the current type
    /// accepts the path and type; criteria of other types are never consulted, and Guid.Empty means
    /// no group matched.
    /// </summary>
    protected Guid DetermineUsergroupFromActiveDirectoryPath(string adsPath, UserTypeEnum userType) {
      IUsergroupDirectory directory = ObjectContainer.ResolveSingleton<IUsergroupDirectoryProvider>(true).Current;
      IUsergroupList usergroupList = directory.Usergroups;

      foreach (IUsergroup group in usergroupList) {
        EnterpriseActiveDirectoryUsergroupCriteriaEx criteria = group.Criteria as EnterpriseActiveDirectoryUsergroupCriteriaEx;
        if ((criteria != null) && criteria.Evaluate(adsPath, userType)) {
          return group.UsergroupID;
        }
      }

      return Guid.Empty;
    }

    /// <summary>
    /// Gets or sets whether cached Active Directory users will be used and updated if passed timeout.
    /// </summary>
    protected bool UseCachedValues {
      get {
        // Compared against local time, matching the setter; once the timeout passes every caller
        // sees stale data until a retrieval sets it again.
        return _cacheTimeout > DateTime.Now;
      }
      set {
        // Both branches run under the writer lock so the caches and the timeout change together.
        using (ReaderWriterLockManager lockManager = new ReaderWriterLockManager(_syncObject, ReaderWriterLockTypeEnum.Writer)) {
          if (value) {
            _cacheTimeout = DateTime.Now.AddSeconds(DEFAULT_CACHE_TIMEOUT_SECONDS);
          }
          else {
            // Marking the cache stale also drops the context and all three user caches; the ignore
            // sets are left untouched.
            _cacheTimeout = DateTime.MinValue;
            _contextInformation = null;
            _userEmails.Clear();
            _userList.Clear();
            _users.Clear();
          }
        }
      }
    }

    protected virtual void AddUserToCache(TUserType user) {
      Guid uniqueID = user.UniqueID;
      // Users without a GUID are never cached, since the GUID is the key in _users.
      if (uniqueID != Guid.Empty) {
        using (ReaderWriterLockManager lockManager = new ReaderWriterLockManager(_syncObject, ReaderWriterLockTypeEnum.Writer)) {
          this.AddUserToCacheInternal(user, uniqueID);
        }
      }
    }

    protected void AddUserToCacheInternal(TUserType user, Guid uniqueID) {
      if (uniqueID != Guid.Empty) {
        // Remove this user from cache (if exists) so that it can return to the cache "another" alias is exsisting in the cache so that only one user will be "known"
        this.RemoveFromCacheInternal(uniqueID);

        // Removing the old entry first drops aliases the new version no longer has, and the
        // re-added entries map every primary and secondary address to the GUID.
        _users[uniqueID] = user;
        _userEmails[user.PrimarySMTPAddress] = uniqueID;
        foreach (string smtpAddr in user.SecondarySMTPAddresses) {
          _userEmails[smtpAddr] = uniqueID;
        }
        _userList.Add(user);
      }
    }

    protected void RemoveFromCache(Guid uniqueUserID) {
      if (uniqueUserID != Guid.Empty) {
        using (ReaderWriterLockManager lockManager = new ReaderWriterLockManager(_syncObject, ReaderWriterLockTypeEnum.Writer)) {
          this.RemoveFromCacheInternal(uniqueUserID);
        }
      }
    }

    /// <summary>
    /// A GUID that is not cached is a no-op.
    /// </summary>
    protected void RemoveFromCacheInternal(Guid uniqueUserID) {
      TUserType oldUser;
      if (_users.TryGetValue(uniqueUserID, out oldUser)) {
        this.RemoveFromCacheInternal(oldUser, uniqueUserID);
      }
    }

    /// <summary>
    /// Every index must be cleared: address keys, the GUID entry and the list entry. Otherwise
    /// lookups would find a user who is no longer in AllUsers.
    /// </summary>
    protected void RemoveFromCacheInternal(TUserType oldUser, Guid uniqueUserID) {
      foreach (string alias in oldUser.SecondarySMTPAddresses) {
        _userEmails.Remove(alias);
      }
      _userEmails.Remove(oldUser.PrimarySMTPAddress);
      _users.Remove(uniqueUserID);
      _userList.Remove(oldUser);
    }

    /// <summary>
    /// Holds the writer lock for the whole retrieval so no lookup reads half-filled caches. The
    /// update event is fired after the lock is released, and it fires even when the retrieval
    /// failed, because the internal method catches its own exceptions.
    /// </summary>
    protected virtual void RetrieveAllUsers(Guid updateUserListBasedOnCriteriaUsergroupID, bool includeUsersInOtherUsergroups) {
      try {
        _syncObject.AcquireWriterLock();
        this.RetrieveAllUsersInternal(updateUserListBasedOnCriteriaUsergroupID, includeUsersInOtherUsergroups);
        this.UpdateAspNetMaxHttpCollectionKeys();
      }
      finally {
        _syncObject.ReleaseWriterLock();
      }
      SolutionEventPool.Current.FireEvent("USERDIRECTORYUPDATED");
    }

    /// <summary>
    /// Caller must hold the writer lock. The method snapshots and clears the caches, rebuilds them
    /// from the directory and deletes missing users from the store. On any exception it restores
    /// the snapshot, and in every case it reschedules itself and logs a summary.
    /// </summary>
    protected void RetrieveAllUsersInternal(Guid updateUserListBasedOnCriteriaUsergroupID, bool includeUsersInOtherUsergroups) {
      Dictionary<Guid, TUserType> oldUsers = null;
      PluginUserList oldUserList = null;
      Dictionary<string, Guid> oldUserEmails = null;
      HashSet<string> oldIgnoreEmailAddresses = null;
      HashSet<Guid> oldIgnoreUserIDs = null;
      SearchResultList searchResultList = null;
      int allUsersCount = 0;
      uint enabledEFUsers = 0;
      uint enabledAVUsers = 0;
      int updatedUsers = 0;
      int deletedUsers = 0;

      try {
        // Cancel current scheduling
        if (_taskItem != null && TaskTimer.Current != null) {
          TaskTimer.Current.RemoveTaskItem(ref _taskItem, true);
        }

        if (ActivityLog.Enabled) {
          ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup, ActivityStatusEnum.LDAPLookup, "Active Directory user lookup running");
        }
        bool userDeleted = false;
        // Copies are taken before the caches are cleared so the catch block can put the previous
        // state back if the directory cannot be read.
        oldUsers = new Dictionary<Guid, TUserType>(_users);
        oldUserList = new PluginUserList(_userList);
        oldUserEmails = new Dictionary<string, Guid>(_userEmails);
        oldIgnoreEmailAddresses = new HashSet<string>(_ignoreEmailAddressSet);
        oldIgnoreUserIDs = new HashSet<Guid>(_ignoreUserIDSet);
        _users.Clear();
        _userList.Clear();
        _userEmails.Clear();
        _ignoreEmailAddressSet.Clear();
        _ignoreUserIDSet.Clear();

        ClusterAwareDataList<TUserType> createOrUpdateUsers = new ClusterAwareDataList<TUserType>(USERLIST_CLUSTEROBJECTKEY);
        // IDs already in the data store; the subclass uses them to decide new versus updated, and
        // the post-processing uses them to find deletions.
        List<Guid> knownUserIDs = EnterpriseDataManager.Current.GetAllUserUniqueIDs();

        // Turning a failed search into an exception sends control to the catch block, which
        // restores the old caches instead of leaving them empty.
        if (!this.GetUsersFromActiveDirectory(out searchResultList)) {
          throw new Exception("Failed to communicate with Active Directory");
        }

        TUserType user;
        CreateUserResultEnum createUserResult;
        foreach (SearchResult searchResult in searchResultList) {
          // On shutdown the method returns at once, leaving the caches partly refilled; the
          // finally block still disposes the results but skips rescheduling.
          if (!Configuration.ShutdownFlag) {
            if (this.CreateUserFromActiveDirectoryUser(searchResult, knownUserIDs, updateUserListBasedOnCriteriaUsergroupID, includeUsersInOtherUsergroups, out user, out createUserResult)) {
              // A default (null) user is skipped even when the factory reports success.
              if (!EqualityComparer<TUserType>.Default.Equals(user, default(TUserType))) {
                if (createUserResult != CreateUserResultEnum.DeletedUser) {
                  this.AddUserToCacheInternal(user, user.UniqueID);
                  if (createUserResult == CreateUserResultEnum.NewUser || createUserResult == CreateUserResultEnum.UpdatedUser) {
                    createOrUpdateUsers.Add(user);
                  }
                }
                else {
                  // Deleted users are not cached; their ID and every address go on the ignore
                  // sets, so later lookups return default without querying the directory again.
                  _ignoreUserIDSet.Add(user.UniqueID);
                  _ignoreEmailAddressSet.Add(user.PrimarySMTPAddress);
                  foreach (string smtpAddr in user.SecondarySMTPAddresses) {
                    _ignoreEmailAddressSet.Add(smtpAddr);
                  }
                }
              }
            }
          }
          else {
            return;
          }
        }

        // The results are released as soon as the loop is done; nulling the variable stops the
        // finally block from disposing them a second time.
        if (searchResultList != null) {
          searchResultList.Dispose();
          searchResultList = null;
        }
        {
          // Post process
          ClusterAwareDataList<Guid> deleteUsers = new ClusterAwareDataList<Guid>(USERLIST_CLUSTEROBJECTKEY);
          // Compare old users with retrieved users - remaining old users needs to be deleted in Enterprise data, as they do not exist anymore
          foreach (Guid oldUserID in knownUserIDs) {
            // Any stored ID not rebuilt in this pass is marked for deletion, including objects
            // that were excluded or reported as DeletedUser.
            if (!_users.ContainsKey(oldUserID)) {
              deleteUsers.Add(oldUserID);
            }
          }
          if (deleteUsers.Count > 0) {
            // Safetybelt against deleting all if AD communication failed
            if ((_userList.Count == 0) && (deleteUsers.Count == knownUserIDs.Count)) {
              throw new Exception("Communication with Active Directory appears to have failed - no users returned - aborting retrieval");
            }
            deletedUsers = deleteUsers.Count;
            // The store is updated before the deletion event is fired, so listeners see the users
            // already gone from the data store.
            EnterpriseDataManager.Current.DeleteUsers(deleteUsers, false);
            SolutionEventPool.Current.FireEvent("USERDIRECTORYDELETEUSERS", new ObjectEventArgs(deleteUsers.ToArray()));
            userDeleted = true;
          }

          // Update cluster aware data
          if (createOrUpdateUsers.Count > 0) {
            updatedUsers = createOrUpdateUsers.Count;
            EnterpriseDataManager.Current.SetUserInformation(createOrUpdateUsers, true);
          }
          else if (userDeleted) {
            // reload u.d. because one or more users had been deleted and non others been updated. Otherwise the u.d. will be updated because of changes in the database
            EnterpriseDataManager.Current.ReloadUserCache();
          }

          // The cache is marked fresh only after a complete pass; a failure leaves it stale, so
          // the next lookup retries.
          this.UseCachedValues = true;
        }
      }
      catch (Exception exc) {
        if (ExceptionLog.Enabled) {
          ExceptionLog.Publish(exc, ExceptionLevelEnum.Error);
        }

        // Restore old active directory users
        if (oldUsers != null && oldUserList != null && oldUserEmails != null && oldIgnoreEmailAddresses != null && oldIgnoreUserIDs != null) {
          _users = oldUsers;
          _userList = oldUserList;
          _userEmails = oldUserEmails;
          _ignoreEmailAddressSet.Clear();
          foreach (string notFound in oldIgnoreEmailAddresses) {
            _ignoreEmailAddressSet.Add(notFound);
          }
          _ignoreUserIDSet.Clear();
          foreach (Guid notFound in oldIgnoreUserIDs) {
            _ignoreUserIDSet.Add(notFound);
          }
        }
      }
      finally {
        // release results
        if (searchResultList != null) {
          searchResultList.Dispose();
          searchResultList = null;
        }

        // Schedule next retrieval after the configured cache timeout
        if (!Configuration.ShutdownFlag) {
          _taskItem = new TaskItem<Guid, bool>(DateTime.UtcNow.AddMinutes((ObjectContainer.ResolveSingleton<IEnterpriseUserDirectorySettingsProvider>(true).Current as EnterpriseActiveDirectoryUserDirectorySettings).CacheTimeoutMinutes), new Action<Guid, bool>(RetrieveAllUsers), Guid.Empty, false);
          TaskTimer.Current.AddTaskItem(_taskItem);
        }

        // Logging summary
        allUsersCount = _users.Count;
        this.GetEnabledUsers(out enabledEFUsers, out enabledAVUsers);
        if (ActivityLog.Enabled) {
          ActivityLog.LogActivityEvent(ActivityTypeEnum.Shutdown, ActivityStatusEnum.LDAPLookup, String.Format("Active Directory user lookup ended ; users found={0}, new users={1}, users deleted={2}, filter enabled={3}, antivirus enabled={4}", Conversion.ToStringLookup(allUsersCount), Conversion.ToStringLookup(updatedUsers), Conversion.ToStringLookup(deletedUsers), Conversion.ToStringLookup(enabledEFUsers), Conversion.ToStringLookup(enabledAVUsers)));
        }
      }
    }

    public override UserDirectoryTypeEnum UserDirectoryType {
      get { return UserDirectoryTypeEnum.ActiveDirectory; }
    }

    /// <summary>
    /// Retrieves all known users again.
    /// </summary>
    public override void UpdateUserListBasedOnCriteria(Guid usergroupID, bool includeUsersInOtherUsergroups) {
      // Always runs a full retrieval, whether or not the cache is fresh.
      this.RetrieveAllUsers(usergroupID, includeUsersInOtherUsergroups);
    }

    /// <summary>
    /// List of users.
    /// </summary>
    public override PluginUserList AllUsers {
      get {
        PluginUserList result = null;
        // Checked once without a lock and again under the writer lock, so concurrent callers that
        // all see a stale cache trigger only one retrieval.
        if (!this.UseCachedValues) {
          using (ReaderWriterLockManager writeLockManager = new ReaderWriterLockManager(_syncObject, ReaderWriterLockTypeEnum.Writer)) {
            if (!this.UseCachedValues) {
              // ClearCache reconnects and rebuilds the unit and group lists before the user
              // retrieval starts.
              ClearCache();
              RetrieveAllUsers(Guid.Empty, false);
            }
          }
        }
        try {
          _syncObject.AcquireReaderLock();
          // The live list instance is returned rather than a copy, so later retrievals can change
          // its contents after the read lock is released.
          result = _userList;
        }
        finally {
          _syncObject.ReleaseReaderLock();
        }
        return result;
      }
    }

    /// <summary>
    /// Get a list of users.
    /// </summary>
    /// <returns>List of users.</returns>
    public override PluginUserList GetUserList() {
      // Same double-checked refresh as AllUsers, but without ClearCache, so the cached context is
      // reused when it is still set.
      if (!this.UseCachedValues) {
        using (ReaderWriterLockManager lockManager = new ReaderWriterLockManager(_syncObject, ReaderWriterLockTypeEnum.Writer)) {
          if (!this.UseCachedValues) {
            RetrieveAllUsers(Guid.Empty, false);
          }
        }
      }

      return base.GetUserList();
    }

    /// <summary>
    /// Find a user from email address.
    /// </summary>
    /// <param name="emailAddr">Email address.</param>
    /// <returns>User.</returns>
    public override TUserType GetUserFromSMTPAddress(string emailAddr) {
      // Answers from the cache and ignore sets only, without a directory query.
      return this.GetUserFromSMTPAddress(emailAddr, false);
    }

    /// <summary>
    /// Find a user from email address, also optionally searching Active Directory if user was not found.
    /// </summary>
    /// <param name="emailAddr">Email address.</param>
    /// <param name="searchIfNotKnown">Search active directory for unknown users?</param>
    /// <returns>User.</returns>
    public override TUserType GetUserFromSMTPAddress(string emailAddr, bool searchIfNotKnown) {
      // A stale cache is refreshed before the lookup, so the answer reflects a full retrieval;
      // GetUserFromUniqueID does this only after a cache miss.
      if (!this.UseCachedValues) {
        try {
          _syncObject.AcquireWriterLock();
          if (!this.UseCachedValues) {
            RetrieveAllUsers(Guid.Empty, false);
          }
        }
        finally {
          _syncObject.ReleaseWriterLock();
        }
      }

      Guid uniqueID;
      try {
        _syncObject.AcquireReaderLock();
        // A known address resolves through its GUID to the cached user; an address on the ignore
        // set returns default without a directory query.
        if (_userEmails.TryGetValue(emailAddr, out uniqueID)) {
          return _users[uniqueID];
        }
        if (_ignoreEmailAddressSet.Contains(emailAddr)) {
          return default(TUserType);
        }
      }
      finally {
        _syncObject.ReleaseReaderLock();
      }

      // The directory is queried only after the read lock is released, and the writer lock is
      // taken only when a result came back.
      if (searchIfNotKnown) {
        SearchResult searchResult = this.GetSingleUserFromActiveDirectory(emailAddr);
        if (searchResult != null) {
          using (ReaderWriterLockManager lockManager = new ReaderWriterLockManager(_syncObject, ReaderWriterLockTypeEnum.Writer)) {
            // The current cache keys stand in for known IDs, so a user missing from the cache is
            // reported as new even if the store already holds it.
            List<Guid> knownUserIDs = new List<Guid>(_users.Keys);
            TUserType user;
            CreateUserResultEnum createUserResult;
            if (this.CreateUserFromActiveDirectoryUser(searchResult, knownUserIDs, Guid.Empty, false, out user, out createUserResult)) {
              if (createUserResult != CreateUserResultEnum.DeletedUser) {
                // Found users are cached, and new or updated ones are also saved to the store.
                this.AddUserToCache(user);
                if (createUserResult == CreateUserResultEnum.NewUser || createUserResult == CreateUserResultEnum.UpdatedUser) {
                  user.SaveToStore(true);
                }
                return user;
              }
              else {
                // A user the subclass reports as deleted is removed from store and cache, and its
                // ID and addresses are put on the ignore sets, so the same address is not searched
                // again.
                this.DeleteUser(user.UniqueID, true);
                _ignoreUserIDSet.Add(user.UniqueID);
                _ignoreEmailAddressSet.Add(user.PrimarySMTPAddress);
                foreach (string smtpAddr in user.SecondarySMTPAddresses) {
                  _ignoreEmailAddressSet.Add(smtpAddr);
                }
              }
            }
          }
        }
      }

      return default(TUserType);
    }

    /// <summary>
    /// Find a user from user ID.
    /// </summary>
    /// <param name="uniqueUserId">User ID.</param>
    /// <returns>User.</returns>
    public override TUserType GetUserFromUniqueID(Guid uniqueUserId) {
      // The default searches the directory on a miss and caches what it finds.
      return this.GetUserFromUniqueID(uniqueUserId, true, true);
    }

    /// <summary>
    /// Find a user from user ID, also optionally searching Active Directory if user was not found.
    /// </summary>
    /// <param name="uniqueUserId">User ID.</param>
    /// <param name="searchIfNotknown">Search active directory for unknown users?</param>
    /// <returns>User.</returns>
    public override TUserType GetUserFromUniqueID(Guid uniqueUserId, bool searchIfNotknown) {
      return this.GetUserFromUniqueID(uniqueUserId, searchIfNotknown, true);
    }

    /// <summary>
    /// Find a user from user ID, also optionally searching Active Directory if user was not found.
    /// </summary>
    /// <param name="uniqueUserId">User ID.</param>
    /// <param name="searchIfNotknown">Search active directory for unknown users?</param>
    /// <param name="addToCache">Add a found user to the cache?</param>
    /// <returns>User.</returns>
    public override TUserType GetUserFromUniqueID(Guid uniqueUserId, bool searchIfNotknown, bool addToCache) {
      TUserType user;
      using (ReaderWriterLockManager lockManager = new ReaderWriterLockManager(_syncObject, ReaderWriterLockTypeEnum.Reader)) {
        // The cache is read even when stale, so a cached user is returned without any refresh.
        if (_users.TryGetValue(uniqueUserId, out user)) {
          return user;
        }
        else if (_ignoreUserIDSet.Contains(uniqueUserId)) {
          return default(TUserType);
        }
      }

      // A miss on a stale cache first triggers a full retrieval; the retry passes false for both
      // flags, so it only reads the refreshed cache and never queries the directory or caches
      // anything.
      if (searchIfNotknown) {
        if (!UseCachedValues) {
          // Proceed retrieving users before search (kind of opposite behaviour compared to GetUserFromSMTPAddress()
          using (ReaderWriterLockManager writeLockManager = new ReaderWriterLockManager(_syncObject, ReaderWriterLockTypeEnum.Writer)) {
            if (!UseCachedValues) {
              RetrieveAllUsers(Guid.Empty, false);
              return GetUserFromUniqueID(uniqueUserId, false, false);
            }
          }
        }

        // The filter matches a person or user object, or a public folder, whose objectGUID equals
        // the given ID in the form the helper produces for searching.
        SearchResult searchResult = ActiveDirectoryHelper.SearchSingleObject(this.ContextInformation, String.Format("(&(|(&(|(objectCategory=person)(objectClass=user)))(objectCategory=publicFolder))(objectGUID={0}))", ActiveDirectoryHelper.ConvertGuidToSearchableGuid(uniqueUserId)), _ldapSearchMailboxesProperties);

        if (searchResult != null) {
          using (ReaderWriterLockManager lockManager = new ReaderWriterLockManager(_syncObject, ReaderWriterLockTypeEnum.Writer)) {
            List<Guid> knownUserIDs = new List<Guid>(_users.Keys);
            CreateUserResultEnum createUserResult;
            if (this.CreateUserFromActiveDirectoryUser(searchResult, knownUserIDs, Guid.Empty, false, out user, out createUserResult)) {
              if (createUserResult != CreateUserResultEnum.DeletedUser) {
                // With addToCache false the user is returned but neither cached nor saved to the
                // store.
                if (addToCache) {
                  this.AddUserToCache(user);
                  if (createUserResult == CreateUserResultEnum.NewUser || createUserResult == CreateUserResultEnum.UpdatedUser) {
                    user.SaveToStore(true);
                  }
                }
                return user;
              }
              else {
                // As in the address lookup, a deleted user is removed and its ID and addresses are
                // added to the ignore sets.
                this.DeleteUser(user.UniqueID, true);
                _ignoreUserIDSet.Add(user.UniqueID);
                _ignoreEmailAddressSet.Add(user.PrimarySMTPAddress);
                foreach (string smtpAddr in user.SecondarySMTPAddresses) {
                  _ignoreEmailAddressSet.Add(smtpAddr);
                }
              }
            }
          }
        }
      }

      return default(TUserType);
    }

    /// <summary>
    /// The store deletion comes first, then the event, then removal from the local cache under the
    /// writer lock.
    /// </summary>
    protected void DeleteUser(Guid uniqueUserID, bool reloadUserCache) {
      EnterpriseDataManager.Current.DeleteUser(new ClusterAwareData<Guid>(uniqueUserID, USERLIST_CLUSTEROBJECTKEY), reloadUserCache);
      SolutionEventPool.Current.FireEvent("USERDIRECTORYDELETEUSERS", new ObjectEventArgs(uniqueUserID));

      this.RemoveFromCache(uniqueUserID);
    }

    public override Guid ModuleGUID {
      get { return new Guid("{2D09CB2F-F4FB-40e4-BFA1-69326F66869F}"); }
    }

    protected override void Dispose(bool disposing) {
      // Remove schedule due to the lost of reference to the callback
      if (_taskItem != null && TaskTimer.Current != null) {
        // The timer holds a callback into this instance, so the scheduled retrieval is removed
        // before disposal.
        TaskTimer.Current.RemoveTaskItem(ref _taskItem, true);
      }

      base.Dispose(disposing);
    }

    public override void ClearCache() {
      // Marks the cache stale and then reads ContextInformation at once, so the server is
      // contacted and the unit and group lists rebuilt now rather than on next use.
      this.UseCachedValues = false;
      ActiveDirectoryContextInformation contextInformation = this.ContextInformation; // Just to trigger that the information is reloaded into cache
    }

    private void OnSettingsUpdated(object sender, EventArgs e) {
      // Only marks the cache stale; reconnecting waits for the next access.
      this.UseCachedValues = false; // Just to trigger that the information is reloaded into cache at next try to use it
    }

    private void OnSettingsGet(object sender, EventArgs e) {
      ObjectEventArgs args = e as ObjectEventArgs;
      // Fills the settings object with copies of the unit and group lists, or empty lists when
      // they have not been built, so the caller cannot change the cached ones.
      if (args != null && args.Result is EnterpriseActiveDirectoryUserDirectorySettings) {
        (args.Result as EnterpriseActiveDirectoryUserDirectorySettings).OrganizationalUnits = (_organizationalUnitList != null ? new List<ActiveDirectoryUnitInformation>(_organizationalUnitList) : new List<ActiveDirectoryUnitInformation>(0));
        (args.Result as EnterpriseActiveDirectoryUserDirectorySettings).ActiveDirectoryGroups = (_securityGroupList != null ? new List<EnterpriseActiveDirectoryGroup>(_securityGroupList) : new List<EnterpriseActiveDirectoryGroup>(0));
      }
    }

    /// <summary>
    /// Try to login with username and password.
    /// </summary>
    /// <param name="loginInfo">Login information.</param>
    public override LogonUserInformationUserInfo Login(LogonUserInformationLogonInfo loginInfo) {
      // A null loginInfo returns null without contacting the directory.
      if (loginInfo != null) {
        string domain = String.Empty;
        string username = loginInfo.Username;
        string password = loginInfo.Password;
        // Each encrypted value is decrypted only when non-empty.
        if (loginInfo.Encrypted) {
          if (!String.IsNullOrEmpty(username)) {
            username = Cryptography.PublicKeyDecryptString(username);
          }
          if (!String.IsNullOrEmpty(password)) {
            password = Cryptography.PublicKeyDecryptString(password);
          }
        }
        // A backslash is looked for first and a slash only when there is none; "DOM\ann" or
        // "DOM/ann" gives domain "DOM" and username "ann".
        int separatorIdx = username.IndexOf("\\", StringComparison.Ordinal);
        if (separatorIdx == -1) {
          separatorIdx = username.IndexOf("/", StringComparison.Ordinal);
        }
        if (separatorIdx != -1) {
          domain = username.Substring(0, separatorIdx);
          username = username.Substring(separatorIdx + 1 /*1 = length of the separator*/);
        }
        // All three values are trimmed, including the password, so leading or trailing spaces in a
        // password are not sent.
        domain = domain.Trim();
        username = username.Trim();
        password = password.Trim();
        ActiveDirectoryHelper.UserValidationTypeEnum[] validationOptions;
        if (username.IndexOf("@", StringComparison.Ordinal) == -1) {
          validationOptions = new ActiveDirectoryHelper.UserValidationTypeEnum[4] { ActiveDirectoryHelper.UserValidationTypeEnum.Direct, ActiveDirectoryHelper.UserValidationTypeEnum.NTLM, ActiveDirectoryHelper.UserValidationTypeEnum.Kerberos, ActiveDirectoryHelper.UserValidationTypeEnum.UserPrincipalName };
        }
        else {
          validationOptions = new ActiveDirectoryHelper.UserValidationTypeEnum[4] { ActiveDirectoryHelper.UserValidationTypeEnum.Kerberos, ActiveDirectoryHelper.UserValidationTypeEnum.UserPrincipalName, ActiveDirectoryHelper.UserValidationTypeEnum.Direct, ActiveDirectoryHelper.UserValidationTypeEnum.NTLM };
        }
        // Options are tried in order. The first that validates and yields a GUID resolving to a
        // user wins; a validation that yields no user moves on to the next option.
        foreach (ActiveDirectoryHelper.UserValidationTypeEnum loginOption in validationOptions) {
          Guid activeDirectoryUserID;
          if (ActiveDirectoryHelper.ValidateUserCredentials(username, domain, password, loginOption, this.ContextInformation, out activeDirectoryUserID)) {
            if (activeDirectoryUserID != Guid.Empty) {
              // Searching and caching are both on, so a valid account that is not cached yet is
              // loaded from the directory here.
              TUserType user = this.GetUserFromUniqueID(activeDirectoryUserID, true, true);
              if (!Functions.IsNull(user)) {
                return new LogonUserInformationUserInfo(user.UniqueID, null, user.Username, user.SecurityType, user.UsergroupID, user.LanguageID);
              }
            }
          }
        }
      }
      // Null covers both a null loginInfo and every validation option failing or resolving to no
      // user.
      return null;
    }

    private void BuildOrganizationalUnits(ActiveDirectoryContextInformation contextInformation) {
      List<ActiveDirectoryUnitInformation> orgUnitList = new List<ActiveDirectoryUnitInformation>();
      try {
        // "(ou=*)" selects every object that has an ou attribute.
        foreach (SearchResult searchResult in ActiveDirectoryHelper.SearchObjects(contextInformation, "(ou=*)", _ldapSearchOrganizationalUnitProperties)) {
          ResultPropertyCollection properties = searchResult.Properties;
          string orgUnitName = ResultPropertyHelper.GetString(properties, "name");
          string orgUnitADsPath = ResultPropertyHelper.GetString(properties, "ADsPath");
          string[] orgUnitObjectClasses = ResultPropertyHelper.GetStringArray(properties, "objectClass");
          // Units missing a name, a path or any object class are skipped.
          if (!String.IsNullOrEmpty(orgUnitName) && !String.IsNullOrEmpty(orgUnitADsPath) && (orgUnitObjectClasses != null) && (orgUnitObjectClasses.Length > 0)) {
            orgUnitList.Add(new ActiveDirectoryUnitInformation(orgUnitADsPath.ToLower().Replace("ldap://", String.Empty), orgUnitName, orgUnitObjectClasses));
          }
        }
        // Trusted domains are appended after the organizational units in the same list.
        orgUnitList.AddRange(contextInformation.TrustedDomains);
        // The list is replaced only after the whole search succeeds; on an exception the previous
        // list is kept.
        _organizationalUnitList = orgUnitList;
      }
      catch (Exception exc) {
        if (ExceptionLog.Enabled) {
          ExceptionLog.Publish(exc, ExceptionLevelEnum.Error);
        }
      }
    }

    private void BuildActiveDirectorySecurityGroupList(ActiveDirectoryContextInformation contextInformation) {
      try {
        List<EnterpriseActiveDirectoryGroup> securityGroups = new List<EnterpriseActiveDirectoryGroup>();
        Dictionary<Guid, byte[]> groupObjectGuid2ObjectSidMap = new Dictionary<Guid, byte[]>();
        foreach (SearchResult searchResult in ActiveDirectoryHelper.SearchObjects(contextInformation, ActiveDirectoryHelper.LDAPQUERY_SEARCH_ALL_SECURITY_GROUPS, _ldapSearchSecurityGroupProperties)) {
          ResultPropertyCollection properties = searchResult.Properties;
          string name = ResultPropertyHelper.GetString(properties, "name");
          Guid objectGuid = ResultPropertyHelper.GetObjectGuid(properties, "objectGuid");
          byte[] objectSid = ResultPropertyHelper.GetBytes(properties, "objectSid");
          // Groups missing a name, GUID or SID are skipped.
          if (!String.IsNullOrEmpty(name) && objectGuid != Guid.Empty && objectSid != null && objectSid.Length > 0) {
            securityGroups.Add(new EnterpriseActiveDirectoryGroup(name, objectGuid));
            // Dictionary.Add throws on a repeated GUID, which ends the rebuild in the catch block
            // and keeps the previous list and map.
            groupObjectGuid2ObjectSidMap.Add(objectGuid, objectSid);
          }
        }
        // The ordinal sort orders by character code, so "Zeta" comes before "alpha".
        securityGroups.Sort(delegate(EnterpriseActiveDirectoryGroup g1, EnterpriseActiveDirectoryGroup g2) { return String.Compare(g1.Name, g2.Name, StringComparison.Ordinal); });
        // The list and map are published only after the whole search succeeds, so both always come
        // from the same pass.
        _securityGroupList = securityGroups;
        _groupObjectGuid2ObjectSidMap = groupObjectGuid2ObjectSidMap;
      }
      catch (Exception exc) {
        if (ExceptionLog.Enabled) {
          ExceptionLog.Publish(exc, ExceptionLevelEnum.Error);
        }
      }
    }

    /// <summary>
    /// Get the SID of an Active Directory security group from its object GUID.
    /// </summary>
    /// <param name="groupObjectGuid">Object GUID of the group.</param>
    /// <param name="objectSid">SID of the group.</param>
    /// <returns>True if groupObjectGuid was found in the collection of active directory groups</returns>
    protected bool GetGroupSIDFromObjectGuid(Guid groupObjectGuid, out byte[] objectSid) {
      // Returns false with a null SID when the GUID is unknown or the group map has not been built
      // yet.
      return _groupObjectGuid2ObjectSidMap.TryGetValue(groupObjectGuid, out objectSid);
    }

  }
}
