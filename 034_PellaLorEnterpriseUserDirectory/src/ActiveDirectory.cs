using System;
using System.Collections;
using System.Data;
using System.DirectoryServices;
using PellaLor.Enterprise.Data;
using PellaLor.Enterprise.MailServer;
using PellaLor.Enterprise.Web;

namespace PellaLor.Enterprise.UserDirectory
{
	/// <summary>
	/// The engine's directory of users, groups, mail domains and Exchange servers, read from Active Directory over LDAP:
	/// the mail-enabled users and the groups under the domain's naming context, the Exchange servers under its
	/// configuration naming context. The directory server is the module's setting "DirectoryServer" (host[:port]),
	/// the domain's own when empty. Users are read once and kept until the cache is cleared; their filter, toolbar and
	/// antivirus states and user groups are the data manager's.
	/// </summary>
	public class ActiveDirectory : MarshalByRefObject, IUserDirectory, IGroupDirectory, IDomainDirectory, IExchangeDirectory
	{
		// userAccountControl's bit of a disabled account
		private const int ACCOUNTDISABLE = 0x2;

		private readonly object _syncObject = new object();
		private ActiveDirectoryUser[] _users;
		private IGroup[] _groups;
		private bool _disableSearchForPublicFolders;
		private bool _disableSearchForDistributionGroups;
		private string _defaultDomain;

		public ActiveDirectory()
		{
		}

		#region IModule

		public string ModuleShortName
		{
			get { return "ActiveDirectory"; }
		}

		public string ModuleDescription
		{
			get { return "Users, groups, domains and Exchange servers of Active Directory"; }
		}

		public string ModuleFullName
		{
			get { return "PellaLor Enterprise Active Directory"; }
		}

		public Guid ModuleGUID
		{
			get { return new Guid("{5B0C7E52-61A4-4C8E-9E55-2D3A4F6B8C17}"); }
		}

		#endregion

		#region IConfigurable

		public DataSet GetSettings()
		{
			using (Configuration.ConfigurationSection section = Configuration.GetSection(ModuleGUID, true))
			{
				return section.BuildDataSet(false);
			}
		}

		public void SetSettings(DataSet pSettings)
		{
			using (Configuration.ConfigurationSection section = Configuration.GetSection(ModuleGUID, false))
			{
				section.UpdateFromDataSet(ref pSettings, false);
			}
			ClearCache();
		}

		/// <summary>The LDAP path of an object of the directory server: "LDAP://server/dn", or the domain's own server.</summary>
		private string LdapPath(string distinguishedName)
		{
			string server;
			using (Configuration.ConfigurationSection section = Configuration.GetSection(ModuleGUID, true))
			{
				server = section.GetString("DirectoryServer", "");
			}
			return "LDAP://" + (server.Length > 0 ? server + "/" : "") + distinguishedName;
		}

		private string NamingContext(string name)
		{
			// Mono's directory client reads the root DSE at the empty name (it takes "rootDSE" for a malformed name)
			using (DirectoryEntry rootDSE = new DirectoryEntry(LdapPath(System.Environment.OSVersion.Platform == PlatformID.Unix ? "" : "rootDSE")))
			{
				return Convert.ToString(rootDSE.Properties[name].Value);
			}
		}

		#endregion

		#region ICaching

		public void ClearCache()
		{
			lock (_syncObject)
			{
				_users = null;
				_groups = null;
			}
		}

		#endregion

		#region IUserDirectory

		public bool DisableSearchForPublicFolders
		{
			get { return _disableSearchForPublicFolders; }
			set { _disableSearchForPublicFolders = value; }
		}

		public bool DisableSearchForDistributionGroups
		{
			get { return _disableSearchForDistributionGroups; }
			set { _disableSearchForDistributionGroups = value; }
		}

		public bool IncludeUser(IUser user)
		{
			return user != null && user.IncludeUser && !user.AccountDisabled;
		}

		/// <summary>The store's WebDAV access goes through the service account; the directory keeps no credentials of its own.</summary>
		public void SetWebDAVCredentials(string domain, string username, string password)
		{
			IDataManager.Current.SetUserAccountCredentials(EngineBase.Current.Security.AsymmetricEncryptString(username),
				EngineBase.Current.Security.AsymmetricEncryptString(password), EngineBase.Current.Security.AsymmetricEncryptString(domain));
		}

		/// <summary>The directory lists no public folders (they live in the Exchange store, which is not read here).</summary>
		public void RebuildPublicFolderPaths(string storePath)
		{
		}

		public IUser[] AllUsers
		{
			get { return Users; }
		}

		public int FilterEnabledUsers
		{
			get
			{
				int count = 0;
				foreach (IUser user in Users)
					if (IncludeUser(user) && user.FilterEnabled)
						count++;
				return count;
			}
		}

		public int AntivirusEnabledUsers
		{
			get
			{
				int count = 0;
				foreach (IUser user in Users)
					if (IncludeUser(user) && user.AntivirusEnabled)
						count++;
				return count;
			}
		}

		/// <summary>The user of this mailbox address (alias and domain) whose type is one of those asked for.</summary>
		public IUser this[string mailboxUsername, string mailboxDomainName, USER_TYPE userType]
		{
			get
			{
				string address = (mailboxUsername + "@" + mailboxDomainName).ToLower();
				foreach (IUser user in Users)
				{
					if ((user.UserType & userType) != user.UserType)
						continue;
					foreach (string smtp in user.SMTPAdddresses)
						if (smtp.ToLower() == address)
							return user;
				}
				return null;
			}
		}

		public IUser GetUserFromUniqueID(string uniqueID)
		{
			return GetUserFromUniqueID(uniqueID, false, false);
		}

		public IUser GetUserFromUniqueID(string pUniqueUserId, bool searchIfNotknown)
		{
			return GetUserFromUniqueID(pUniqueUserId, searchIfNotknown, false);
		}

		/// <summary>The user of this ID; one not known yet is looked for in the directory again when asked.</summary>
		public IUser GetUserFromUniqueID(string pUniqueUserId, bool searchIfNotknown, bool addToCache)
		{
			IUser user = FindUser(pUniqueUserId);
			if (user == null && searchIfNotknown)
			{
				ClearCache();
				user = FindUser(pUniqueUserId);
			}
			return user;
		}

		private IUser FindUser(string uniqueID)
		{
			foreach (IUser user in Users)
				if (String.Equals(user.UniqueID, uniqueID, StringComparison.OrdinalIgnoreCase))
					return user;
			return null;
		}

		public IUser GetUserFromUsername(string username)
		{
			foreach (IUser user in Users)
				if (String.Equals(user.Username, username, StringComparison.OrdinalIgnoreCase))
					return user;
			return null;
		}

		/// <summary>Whether the directory server accepts a bind with these credentials.</summary>
		public bool ValidateCredentials(string username, string password, string domain)
		{
			IUser user = GetUserFromUsername(username);
			if (user == null || String.IsNullOrEmpty(password))
				return false;
			try
			{
				using (DirectoryEntry entry = new DirectoryEntry(user.ADSPath, DistinguishedName(user), password, AuthenticationTypes.None))
				{
					// binds with the credentials (Mono's directory client has no NativeObject)
					entry.RefreshCache();
					return true;
				}
			}
			catch (Exception)
			{
				return false;
			}
		}

		public IUser GetUserFromPublicFolderPath(string path)
		{
			return null;
		}

		public bool SMTPAddressExists(string emailAddress)
		{
			string address = emailAddress.ToLower();
			foreach (IUser user in Users)
				foreach (string smtp in user.SMTPAdddresses)
					if (smtp.ToLower() == address)
						return true;
			return false;
		}

		/// <summary>A user may administer when a group of the directory that holds him has administration access, or no group has.</summary>
		public ADMINISTRATION_STATUS GetAdministrationStatus(string username)
		{
			IUser user = GetUserFromUsername(username);
			if (user == null)
				return ADMINISTRATION_STATUS.UNKNOWN;
			try
			{
				bool administrationGroups = false;
				foreach (IGroup group in AllGroups)
				{
					administrationGroups |= group.AdministrationAccess;
					if (group.AdministrationAccess && IsMember(group, user))
						return ADMINISTRATION_STATUS.ALLOWED;
				}
				// with no group set to administer, every user may (as the site's SecurePage decides for the Windows login)
				return administrationGroups ? ADMINISTRATION_STATUS.DISALLOWED : ADMINISTRATION_STATUS.ALLOWED;
			}
			catch (Exception)
			{
				return ADMINISTRATION_STATUS.ERROR;
			}
		}

		private bool IsMember(IGroup group, IUser user)
		{
			using (DirectorySearcher searcher = new DirectorySearcher(new DirectoryEntry(LdapPath(NamingContext("defaultNamingContext")))))
			{
				searcher.Filter = "(&(objectClass=group)(cn=" + Escape(group.Name) + ")(member=" + Escape(DistinguishedName(user)) + "))";
				return searcher.FindOne() != null;
			}
		}

		/// <summary>The logged-on user's ID, domain, name, administration state and user group, when the credentials hold.</summary>
		public LogonUserInformation LogonUser(string username, string password, string domain)
		{
			LogonUserInformation information = new LogonUserInformation();
			if (ValidateCredentials(username, password, domain))
			{
				IUser user = GetUserFromUsername(username);
				information.LogonInfo.AddLogonInfoRow(user.UniqueID, domain, username, (long)GetAdministrationStatus(username), user.UserGroupID);
			}
			return information;
		}

		/// <summary>The mail-enabled users of the directory, read on first use.</summary>
		private ActiveDirectoryUser[] Users
		{
			get
			{
				lock (_syncObject)
				{
					if (_users == null)
						_users = ReadUsers();
					return _users;
				}
			}
		}

		private ActiveDirectoryUser[] ReadUsers()
		{
			ArrayList users = new ArrayList();
			using (DirectorySearcher searcher = new DirectorySearcher(new DirectoryEntry(LdapPath(NamingContext("defaultNamingContext")))))
			{
				searcher.Filter = "(&(objectClass=user)(mail=*))";
				foreach (string property in new string[] { "objectGUID", "sAMAccountName", "cn", "displayName", "mail", "proxyAddresses", "mailNickname", "userAccountControl", "distinguishedName" })
					searcher.PropertiesToLoad.Add(property);
				foreach (SearchResult result in searcher.FindAll())
				{
					users.Add(CreateUser(result));
				}
			}
			return (ActiveDirectoryUser[])users.ToArray(typeof(ActiveDirectoryUser));
		}

		private ActiveDirectoryUser CreateUser(SearchResult result)
		{
			string uniqueID = ObjectID(result);
			string primary = Value(result, "mail");
			ArrayList addresses = new ArrayList();
			addresses.Add(primary);
			foreach (object proxy in (System.Collections.IEnumerable)result.Properties["proxyAddresses"] ?? new object[0])
			{
				string address = Convert.ToString(proxy);
				if (address.StartsWith("smtp:", StringComparison.OrdinalIgnoreCase) && !addresses.Contains(address.Substring(5)))
					addresses.Add(address.Substring(5));
			}
			bool disabled = (Convert.ToInt32(Value(result, "userAccountControl") == "" ? "0" : Value(result, "userAccountControl")) & ACCOUNTDISABLE) != 0;
			int userGroupID = IDataManager.Current.GetUserGroupIDById(uniqueID);
			if (userGroupID == -1 && EngineBase.Current != null && EngineBase.Current.UserGroupDirectory != null)
				userGroupID = EngineBase.Current.UserGroupDirectory.GetUserGroupFromPrimaryEmail(primary);
			string alias = Value(result, "mailNickname");
			return new ActiveDirectoryUser(uniqueID, Value(result, "sAMAccountName"), Value(result, "cn"), Value(result, "displayName"),
				primary, (string[])addresses.ToArray(typeof(string)), alias.Length > 0 ? alias : primary.Split('@')[0],
				USER_TYPE.adUser, false, IDataManager.Current.GetUserStateById(uniqueID), MAILBOX_TYPE.adExchange, userGroupID, disabled, "",
				result.Path, true);
		}

		/// <summary>A value as it stands in an LDAP filter (RFC 4515).</summary>
		private static string Escape(string value)
		{
			return value.Replace("\\", "\\5c").Replace("*", "\\2a").Replace("(", "\\28").Replace(")", "\\29").Replace("\0", "\\00");
		}

		/// <summary>The user's distinguished name: his directory path without the server.</summary>
		private static string DistinguishedName(IUser user)
		{
			string path = user.ADSPath.Substring(user.ADSPath.IndexOf("//") + 2);
			int slash = path.IndexOf('/');
			return slash < 0 ? path : path.Substring(slash + 1);
		}

		/// <summary>
		/// The object's GUID (which the LDAP client may hand as bytes, or as their UTF-8 text), or its distinguished name
		/// where it has none.
		/// </summary>
		private static string ObjectID(SearchResult result)
		{
			if (result.Properties["objectGUID"] == null || result.Properties["objectGUID"].Count == 0)
				return Value(result, "distinguishedName");
			object value = result.Properties["objectGUID"][0];
			byte[] bytes = value as byte[] ?? System.Text.Encoding.UTF8.GetBytes(Convert.ToString(value));
			return bytes.Length == 16 ? new Guid(bytes).ToString("D") : Convert.ToString(value);
		}

		/// <summary>The first value of the property; "" when the entry has none (Mono's client then has no collection).</summary>
		private static string Value(SearchResult result, string name)
		{
			ResultPropertyValueCollection values = result.Properties[name];
			return values != null && values.Count > 0 ? Convert.ToString(values[0]) : "";
		}

		#endregion

		#region IGroupDirectory

		/// <summary>The groups of the directory with their administration access; setting them stores that access.</summary>
		public IGroup[] AllGroups
		{
			get
			{
				lock (_syncObject)
				{
					if (_groups == null)
						_groups = ReadGroups();
					return _groups;
				}
			}
			set
			{
				foreach (IGroup group in value)
					IDataManager.Current.SetADGroupState(group.UniqueID, group.Name, group.AdministrationAccess ? GROUP_STATE.adAdministrationEnabled : GROUP_STATE.adAdministrationDisabled, group.Group, group.Domain);
				lock (_syncObject)
				{
					_groups = null;
				}
			}
		}

		private IGroup[] ReadGroups()
		{
			ArrayList groups = new ArrayList();
			string domain = DefaultDomain;
			using (DirectorySearcher searcher = new DirectorySearcher(new DirectoryEntry(LdapPath(NamingContext("defaultNamingContext")))))
			{
				searcher.Filter = "(objectClass=group)";
				foreach (SearchResult result in searcher.FindAll())
				{
					groups.Add(new ActiveDirectoryGroup(ObjectID(result), Value(result, "cn"), Value(result, "sAMAccountName"), domain));
				}
			}
			return (IGroup[])groups.ToArray(typeof(IGroup));
		}

		public IGroup GetGroupFromUniqueID(string uniqueID)
		{
			foreach (IGroup group in AllGroups)
				if (String.Equals(group.UniqueID, uniqueID, StringComparison.OrdinalIgnoreCase))
					return group;
			return null;
		}

		#endregion

		#region IDomainDirectory

		/// <summary>The mail domains of the directory's users.</summary>
		public string[] Domains
		{
			get
			{
				ArrayList domains = new ArrayList();
				foreach (IUser user in Users)
					foreach (string smtp in user.SMTPAdddresses)
					{
						int at = smtp.IndexOf('@');
						string domain = at < 0 ? "" : smtp.Substring(at + 1).ToLower();
						if (domain.Length > 0 && !domains.Contains(domain))
							domains.Add(domain);
					}
				return (string[])domains.ToArray(typeof(string));
			}
		}

		/// <summary>The domain set for the installation, else the first of the users' mail domains.</summary>
		public string DefaultDomain
		{
			get
			{
				if (_defaultDomain == null)
				{
					using (Configuration.ConfigurationSection section = Configuration.GetSection(ModuleGUID, true))
					{
						_defaultDomain = section.GetString("DefaultDomain", "");
					}
					if (_defaultDomain.Length == 0 && Domains.Length > 0)
						_defaultDomain = Domains[0];
				}
				return _defaultDomain;
			}
			set
			{
				using (Configuration.ConfigurationSection section = Configuration.GetSection(ModuleGUID, false))
				{
					section.SetString("DefaultDomain", value);
					section.AcceptChanges();
				}
				_defaultDomain = value;
			}
		}

		#endregion

		#region IExchangeDirectory

		/// <summary>The Exchange servers that the configuration naming context lists.</summary>
		public IExchangeServerInfo[] ExchangeServers
		{
			get
			{
				ArrayList servers = new ArrayList();
				using (DirectorySearcher searcher = new DirectorySearcher(new DirectoryEntry(LdapPath(NamingContext("configurationNamingContext")))))
				{
					searcher.Filter = "(objectClass=msExchExchangeServer)";
					foreach (SearchResult result in searcher.FindAll())
						servers.Add(new ExchangeServerInfo(result.Path, Value(result, "cn"), ExchangeServerType.BackEnd));
				}
				return (IExchangeServerInfo[])servers.ToArray(typeof(IExchangeServerInfo));
			}
		}

		#endregion

		public void Dispose()
		{
			ClearCache();
		}
	}
}
