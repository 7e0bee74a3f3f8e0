/*
 * Builds and refreshes an in-memory cache of mail-enabled Active Directory entries and also checks
 * logon credentials against the directory. RetrieveAllUsers backs up the cache collections and
 * clears them, then runs an LDAP search for objects with a mailnickname. It turns each result into
 * a user through CreateUserFromActiveDirectoryUser, deletes known users that did not come back,
 * and sends new or regrouped users to SMTPDataManager; if an exception occurs, it restores the
 * backups. Connection settings live in the nested serializable settings class and are persisted
 * through the data manager, with the string fields encrypted on write. UseCachedValues is a
 * timestamp window that controls reuse of the detected directory context and the organizational
 * unit list. Login splits a domain-qualified name, binds to rootDSE with the given credentials and
 * maps the account's objectGuid to a cached user.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Runtime.Serialization;
using System.Text;
using PellaLor.Common;
using static PellaLor.Common.Configuration;
using PellaLor.Common.Data;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Policy;
using PellaLor.Common.Security;
using PellaLor.Common.Threading;
using PellaLor.Common.Interop.Win32;
using static PellaLor.Common.Threading.TaskTimer;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.UserDirectory.LDAP;
using PellaLor.SMTP.Data;
using PellaLor.SMTP.Data.Schemas;
using PellaLor.SMTP.UserDirectory.Resources;
using PellaLor.SMTP.UserDirectory.Resources.Text;

#endregion

namespace PellaLor.SMTP.UserDirectory
{
	internal sealed class SMTPActiveDirectoryUserDirectory :
		UserDirectory,
		ISMTPActiveDirectoryUserDirectory
	{
		#region Serializable Settings Class

		/// <summary>
		/// Holds the directory connection settings (server, credentials, domain, trusted-domain
		/// lookup, organizational units, cache timeout) and reads and writes them through the
		/// versioned serialization callbacks below.
		/// </summary>
		[Serializable()]
		internal sealed class ActiveDirectorySettings : UserDirectorySettings
		{
			#region Declarations

			/// <summary>
			/// Returned by Version for new writes; DeserializeObjectDataCallback can still read
			/// payloads tagged 1, 2 or 3.
			/// </summary>
			private const uint VERSION = 3;

			internal const bool DEFAULT_LOOKUP_TRUSTED_DOMAINS = false;

			/// <summary>
			/// Used both as the length of the UseCachedValues freshness window and as the delay
			/// before the next scheduled directory pass.
			/// </summary>
			private const int DEFAULT_CACHE_TIMEOUT_MINUTES = 30;

			private bool _lookupTrustedDomains;
			private List<ActiveDirectoryUnitInformation> _organizationalUnits;
			private int _cacheTimeoutMinutes;

			private string _server;
			private string _username;
			private string _password;
			private string _domain;
			/// <summary>
			/// Decides whether the four connection strings go through public-key encryption when
			/// serialized; SaveToDatastore turns it on only for the duration of its write.
			/// </summary>
			private bool _encrypted;

			#endregion

			#region Constructors & Destructor

			/// <summary>
			/// Starts with empty strings and an empty unit list, so the IsNullOrEmpty checks in the
			/// serialization callbacks and in ContextInformation never meet null from a fresh
			/// object.
			/// </summary>
			internal ActiveDirectorySettings()
			{
				this._organizationalUnits = new List<ActiveDirectoryUnitInformation>(0);
				this._cacheTimeoutMinutes = DEFAULT_CACHE_TIMEOUT_MINUTES;

				this._server = string.Empty;
				this._username = string.Empty;
				this._password = string.Empty;
				this._domain = string.Empty;
			}

			/// <summary>
			/// Gives every field the same starting values as the parameterless constructor.
			/// </summary>
			internal ActiveDirectorySettings(
				SerializationInfo info,
				StreamingContext context) :
				base(info, context)
			{
				this._organizationalUnits = new List<ActiveDirectoryUnitInformation>(0);
				this._cacheTimeoutMinutes = DEFAULT_CACHE_TIMEOUT_MINUTES;
				
				this._server = string.Empty;
				this._username = string.Empty;
				this._password = string.Empty;
				this._domain = string.Empty;
			}

			#endregion

			#region ISerializable Members

			/// <summary>
			/// Deserializes the objects data.
			/// </summary>
			/// <param name="reader">The reader.</param>
			/// <param name="version">The version.</param>
			public override void DeserializeObjectDataCallback(SerializationReaderProxy reader, uint version)
			{
				// Version 3 layout: trusted-domain flag, unit count, that many unit objects,
				// timeout, encrypted flag, then server, username, password and domain.
				if (version == 3)
				{
					this._lookupTrustedDomains = reader.ReadBoolean(false);
					int _count = reader.ReadInt32(0);
					this._organizationalUnits = new List<ActiveDirectoryUnitInformation>(_count);
					for (int index = 0; index != _count; ++index)
					{
						// An object that does not read back as ActiveDirectoryUnitInformation is
						// dropped, so the list can end up shorter than the stored count.
						ActiveDirectoryUnitInformation unit = reader.ReadObject(null) as ActiveDirectoryUnitInformation;
						if (unit != null)
							this._organizationalUnits.Add(unit);
					}
					this._cacheTimeoutMinutes = reader.ReadInt32(DEFAULT_CACHE_TIMEOUT_MINUTES);
					this._encrypted = reader.ReadBoolean(false);
					this._server = reader.ReadString(string.Empty);
					this._username = reader.ReadString(string.Empty);
					this._password = reader.ReadString(string.Empty);
					this._domain = reader.ReadString(string.Empty);

					// Decrypts only when the stored flag is set and the string is non-empty. This
					// mirrors SerializeObjectDataCallback, which writes empty strings as they are
					// even when encryption is on.
					if (!string.IsNullOrEmpty(this._server) && this._encrypted)
						this._server = Cryptography.PublicKeyDecryptString(this._server);

					if (!string.IsNullOrEmpty(this._username) && this._encrypted)
						this._username = Cryptography.PublicKeyDecryptString(this._username);

					if (!string.IsNullOrEmpty(this._password) && this._encrypted)
						this._password = Cryptography.PublicKeyDecryptString(this._password);

					if (!string.IsNullOrEmpty(this._domain) && this._encrypted)
						this._domain = Cryptography.PublicKeyDecryptString(this._domain);
				}
				else if (version == 2)
				{
					// Version 2 has the same layout as version 3, except that each unit was stored
					// as two strings; those strings are read only to move past them, so the unit
					// list comes back empty.
					this._lookupTrustedDomains = reader.ReadBoolean(false);
					int _count = reader.ReadInt32(0);
					this._organizationalUnits = new List<ActiveDirectoryUnitInformation>();
					for (int index = 0; index != _count; index++)
					{
						reader.ReadString(null);
						reader.ReadString(null);
					}

					this._cacheTimeoutMinutes = reader.ReadInt32(DEFAULT_CACHE_TIMEOUT_MINUTES);
					this._encrypted = reader.ReadBoolean(false);
					this._server = reader.ReadString(string.Empty);
					this._username = reader.ReadString(string.Empty);
					this._password = reader.ReadString(string.Empty);
					this._domain = reader.ReadString(string.Empty);

					if (!string.IsNullOrEmpty(this._server) && this._encrypted)
						this._server = Cryptography.PublicKeyDecryptString(this._server);

					if (!string.IsNullOrEmpty(this._username) && this._encrypted)
						this._username = Cryptography.PublicKeyDecryptString(this._username);

					if (!string.IsNullOrEmpty(this._password) && this._encrypted)
						this._password = Cryptography.PublicKeyDecryptString(this._password);

					if (!string.IsNullOrEmpty(this._domain) && this._encrypted)
						this._domain = Cryptography.PublicKeyDecryptString(this._domain);
				}
				else if (version == 1)
				{
					// Version 1 ends after the timeout, so it reads no encrypted flag and no
					// connection strings.
					this._lookupTrustedDomains = reader.ReadBoolean(false);
					int _count = reader.ReadInt32(0);
					this._organizationalUnits = new List<ActiveDirectoryUnitInformation>();
					for (int index = 0; index != _count; index++)
					{
						reader.ReadString(null);
						reader.ReadString(null);
					}

					this._cacheTimeoutMinutes = reader.ReadInt32(DEFAULT_CACHE_TIMEOUT_MINUTES);
				}
			}

			/// <summary>
			/// Serializes the object data.
			/// </summary>
			/// <param name="writer">The writer.</param>
			public override void SerializeObjectDataCallback(SerializationWriter writer)
			{
				// The write order must match the version 3 branch of DeserializeObjectDataCallback
				// exactly; any change to the layout needs a new VERSION and a matching read
				// branch.
				writer.Write(this._lookupTrustedDomains);

				int _count = this._organizationalUnits.Count;
				writer.Write(_count);
				foreach (ActiveDirectoryUnitInformation unit in this._organizationalUnits)
				{
					writer.WriteObject(unit);
				}

				writer.Write(this._cacheTimeoutMinutes);
				writer.Write(this._encrypted);
				// Each string is encrypted only when _encrypted is true and the string is
				// non-empty. For example, an empty password with encryption on is written as
				// empty, and the reader's IsNullOrEmpty check then skips decryption.
				writer.Write(string.IsNullOrEmpty(this._server) || !this._encrypted ? this._server : Cryptography.PublicKeyEncryptString(this._server));
				writer.Write(string.IsNullOrEmpty(this._username) || !this._encrypted ? this._username : Cryptography.PublicKeyEncryptString(this._username));
				writer.Write(string.IsNullOrEmpty(this._password) || !this._encrypted ? this._password : Cryptography.PublicKeyEncryptString(this._password));
				writer.Write(string.IsNullOrEmpty(this._domain) || !this._encrypted ? this._domain : Cryptography.PublicKeyEncryptString(this._domain));
			}

			public override uint Version
			{
				get
				{
					return VERSION;
				}
			}

			#endregion

			#region Property Accessors

			/// <summary>
			/// Copies the stored settings over this object's fields. If nothing is stored, or the
			/// stored value is not this type, the current values stay. The unit list is shared by
			/// reference, and _encrypted is not copied.
			/// </summary>
			internal override void LoadFromDatastore()
			{
				ActiveDirectorySettings _settings = SMTPDataManager.Current.GetConfigurationValue("UserDirectory\\ActivityDirectory", "Settings")
					as ActiveDirectorySettings;

				if (_settings != null)
				{
					this._lookupTrustedDomains = _settings._lookupTrustedDomains;
					this._organizationalUnits = _settings._organizationalUnits;
					this._cacheTimeoutMinutes = _settings._cacheTimeoutMinutes;
					this._server = _settings._server;
					this._username = _settings._username;
					this._password = _settings._password;
					this._domain = _settings._domain;
				}
			}

			internal override void SaveToDatastore()
			{
				// The flag is true while SetConfigurationValue runs and false afterwards, so only
				// serialization during this call encrypts the connection strings.
				this._encrypted = true;
				SMTPDataManager.Current.SetConfigurationValue("UserDirectory\\ActivityDirectory", "Settings", this);
				this._encrypted = false;
			}

			public int CacheTimeoutMinutes
			{
				get
				{
					return this._cacheTimeoutMinutes;
				}
				set
				{
					this._cacheTimeoutMinutes = value;
				}
			}

			/// <summary>
			/// Passed to DetectActiveDirectoryServer; SetSettings expires the cache when this value
			/// changes, so the context is detected again.
			/// </summary>
			public bool LookupTrustedDomains
			{
				get
				{
					return this._lookupTrustedDomains;
				}
				set
				{
					this._lookupTrustedDomains = value;
				}
			}

			/// <summary>
			/// GetSettings overwrites this list with the units read from the directory, or from the
			/// cache, before handing the settings out.
			/// </summary>
			public List<ActiveDirectoryUnitInformation> OrganizationalUnits
			{
				get
				{
					return this._organizationalUnits;
				}
				set
				{
					this._organizationalUnits = value;
				}
			}

			public string Server
			{
				get
				{
					return this._server;
				}
				set
				{
					this._server = value;
				}
			}

			public string Username
			{
				get
				{
					return this._username;
				}
				set
				{
					this._username = value;
				}
			}

			public string Password
			{
				get
				{
					return this._password;
				}
				set
				{
					this._password = value;
				}
			}

			public string Domain
			{
				get
				{
					return this._domain;
				}
				set
				{
					this._domain = value;
				}
			}

			#endregion
		}

		#endregion

		#region Declarations

		/// <summary>
		/// Outcome of mapping one directory entry. RetrieveAllUsers caches NoChange, NewUser and
		/// UpdatedUser users, sends only NewUser and UpdatedUser users to the data manager, and
		/// puts DeletedUser entries into the ignore sets.
		/// </summary>
		protected enum CreateUserResultEnum
		{
			NoChange,
			NewUser,
			UpdatedUser,
			DeletedUser
		}

		/// <summary>
		/// Returned by ModuleGUID to identify this plugin.
		/// </summary>
		private static readonly Guid MODULE_GUID = new Guid("{86A8E17F-B15A-492a-8336-99770A230F2B}");

		/// <summary>
		/// Attributes requested for every mailbox search; CreateUserFromActiveDirectoryUser and
		/// GetUserTypeFromObjectClass read only these, so any newly read attribute must also be
		/// listed here.
		/// </summary>
		private static readonly string[] LDAP_SEARCH_MAILBOXES_PROPERTIES =
			new string[]{
				"objectGuid", "mail", "proxyAddresses", "sAMAccountName", "userPrincipalName",
				"name", "givenName", "sn", "objectClass", "groupType", "ADsPath"};

		/// <summary>
		/// Attributes requested for the organizational unit search in OrganizationalUnits.
		/// </summary>
		private static readonly string[] LDAP_SEARCH_ORGANIZATIONAL_UNIT_PROPERTIES =
			new string[]{
				"name", "ADsPath", "objectClass"};

		/// <summary>
		/// Assigned by LoadSettings. ContextInformation, the UseCachedValues setter and
		/// RetrieveAllUsers all read it, so it has to be set before any of them run.
		/// </summary>
		private ActiveDirectorySettings _settings;
		/// <summary>
		/// Result of the last successful server detection, reused by ContextInformation while
		/// UseCachedValues is true.
		/// </summary>
		private ActiveDirectoryContextInformation _contextInformation;
		/// <summary>
		/// The moment until which cached values count as fresh; DateTime.MinValue makes them stale
		/// at once.
		/// </summary>
		private DateTime _useCachedValuesTimeStamp;
		/// <summary>
		/// Organizational units from the last successful search, handed out as copies while the
		/// cache is fresh.
		/// </summary>
		private List<ActiveDirectoryUnitInformation> _organizationalUnitList;

		/// <summary>
		/// Pending timer entry that reruns the directory pass. Each pass removes the old entry
		/// first and schedules a new one in its finally block.
		/// </summary>
		private TaskTimer.TaskItem _taskItem;
		/// <summary>
		/// Addresses and IDs of entries judged DeletedUser in the last pass; RetrieveAllUsers
		/// clears and refills them, and restores them on failure.
		/// </summary>
		private Common.Datatypes.Collections.C5.HashSet<string> _ignoreEmailAddressSet;
		private Common.Datatypes.Collections.C5.HashSet<Guid> _ignoreUserIDSet;

		#endregion

		#region Destructors & Disposing

		/// <summary>
		/// Runs the same cleanup as Dispose so that the timer entry is removed even when Dispose
		/// was never called.
		/// </summary>
		~SMTPActiveDirectoryUserDirectory()
		{
			this.Dispose(false);
		}

		/// <summary>
		/// Removes the scheduled refresh before the base class tears down, so the timer no longer
		/// holds a callback into this instance.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (this._taskItem != null && TaskTimer.Current != null)
				TaskTimer.Current.RemoveTaskItem(ref this._taskItem, true);

			base.Dispose(disposing);
		}

		#endregion

		#region IPlugin Members

		/// <summary>
		/// Accepts only ActiveDirectorySettings; null or any other type leaves the previous
		/// _settings in place.
		/// </summary>
		protected override void LoadSettings(ISettings settings)
		{
			if (settings != null &&
				settings is ActiveDirectorySettings)
			{
				this._settings = (settings as ActiveDirectorySettings);
			}
		}

		/// <summary>
		/// Gets the settings.
		/// </summary>
		/// <returns></returns>
		public override ISettings GetSettings()
		{
			// Builds a fresh object from the datastore rather than returning _settings, then
			// replaces its stored unit list with the live or cached one from OrganizationalUnits.
			ActiveDirectorySettings _settings = new ActiveDirectorySettings();
			_settings.LoadFromDatastore();
			_settings.OrganizationalUnits = this.OrganizationalUnits;
			return _settings;
		}

		/// <summary>
		/// Sets the settings.
		/// </summary>
		/// <param name="settings">The settings.</param>
		public override void SetSettings(ISettings settings)
		{
			// Persists the incoming settings first, then compares the trusted-domain flag with the
			// settings in use. A change expires the cache, so the next ContextInformation or
			// OrganizationalUnits call queries the directory again.
			if (settings != null &&
				settings is ActiveDirectorySettings)
			{
				(settings as ActiveDirectorySettings).SaveToDatastore();

				if (this._settings.LookupTrustedDomains != (settings as ActiveDirectorySettings).LookupTrustedDomains)
					this.UseCachedValues = false;
			}

			base.SetSettings (settings);

			// Runs a directory pass right away so the new connection settings take effect without
			// waiting for the timer.
			this.RetrieveAllUsers();
		}

		/// <summary>
		/// Gets the module GUID.
		/// </summary>
		public override Guid ModuleGUID
		{
			get
			{
				return MODULE_GUID;
			}
		}

		#endregion

		#region Resource Text

		/// <summary>
		/// Gets the module description.
		/// </summary>
		/// <param name="languageID">The language ID.</param>
		/// <returns></returns>
		public override string GetModuleDescription(int languageID)
		{
			// Localized description text, looked up by language ID.
			return UserDirectoryTextResource.GetText(languageID, UserDirectoryTextResource.TextIDActiveDirectoryModuleDescription);
		}

		/// <summary>
		/// Gets the full name of the module
		/// </summary>
		/// <param name="languageID">The language ID.</param>
		/// <returns></returns>
		public override string GetModuleFullName(int languageID)
		{
			return UserDirectoryTextResource.GetText(languageID, UserDirectoryTextResource.TextIDActiveDirectoryModuleFullName);
		}

		#endregion

		#region Helper Functions

		/// <summary>
		/// Gets the context-information that is used by Active Directory lookups.
		/// </summary>
		private ActiveDirectoryContextInformation ContextInformation
		{
			get
			{
				// Detects the server again when the cache is stale or nothing has been detected
				// yet. If detection fails, the failure is logged and the previous context is
				// returned, which is null if no detection has ever succeeded.
				if (!this.UseCachedValues ||
					this._contextInformation == null)
				{
					ActiveDirectoryContextInformation _info;
					if (ActiveDirectoryHelper.DetectActiveDirectoryServer(
						this._settings.Server, this._settings.Username, this._settings.Password, this._settings.Domain, this._settings.LookupTrustedDomains, out _info))
					{
						this._contextInformation = _info;
					}
					else if (ExceptionLog.Enabled)
					{
						ExceptionLog.Publish(
							"Failed to retrieve Active Directory Context Information", ExceptionLevelEnum.SoftFailure);
					}
				}

				return this._contextInformation;
			}
		}

		#region Active Directory

		private SearchResultList GetUsersFromActiveDirectory()
		{
			// The filter (mailnickname=*) matches every object that has a mailnickname value,
			// whatever its object class.
			return ActiveDirectoryHelper.SearchObjectsEx(this.ContextInformation, "(mailnickname=*)", LDAP_SEARCH_MAILBOXES_PROPERTIES);
		}

		/// <summary>
		/// Walks the objectClass values in order and stops at the first value containing a known
		/// lowercase substring. For values top, person, organizationalPerson, user, the first three
		/// match nothing and "user" gives User. Within one value, "group" is tested before
		/// "publicfolder", "user" and "contact". Returns Unknown if nothing matches or the
		/// attribute is absent.
		/// </summary>
		private UserTypeEnum GetUserTypeFromObjectClass(ResultPropertyCollection properties)
		{
			UserTypeEnum userType = UserTypeEnum.Unknown;

			if (properties["objectClass"] != null)
			{
				for (int index = 0, _count = ResultPropertyHelper.GetCount(properties, "objectClass"); index != _count; ++index)
				{
					string _objectClass = ResultPropertyHelper.GetString(properties, "objectClass", index).ToLower();

					if (_objectClass.IndexOf("group") != -1)
					{
						// Only the 0x80000000 bit of groupType decides: 0x80000002 maps to
						// SecurityGroup, while 0x2 maps to Group.
						long _groupType = ResultPropertyHelper.GetInt64(properties, "groupType");
						if ((_groupType & 0x80000000) == 0x80000000)
						{
							userType = UserTypeEnum.SecurityGroup;
							break;
						}
						else
						{
							userType = UserTypeEnum.Group;
							break;
						}
					}
					else if (_objectClass.IndexOf("publicfolder") != -1)
					{
						userType = UserTypeEnum.Publicfolder;
						break;
					}
					else if (_objectClass.IndexOf("user") != -1)
					{
						userType = UserTypeEnum.User;
						break;
					}
					else if (_objectClass.IndexOf("contact") != -1)
					{
						userType = UserTypeEnum.Contact;
						break;
					}
					else if (_objectClass.IndexOf("msexchdynamicdistributionlist") != -1)
					{
						userType = UserTypeEnum.Group;
						break;
					}
				}
			}

			return userType;
		}

		/// <summary>
		/// Returns the ID of the first usergroup, in the provider's order, whose criteria are
		/// ActiveDirectoryUsergroupCriteriaEx and accept the path. Groups with any other kind of
		/// criteria are skipped, and Guid.Empty means no group matched.
		/// </summary>
		private Guid DetermineUsergroupFromActiveDirectoryPath(string adsPath)
		{
			PellaLor.Common.UserDirectory.IUsergroupList _usergroupsCollection = ObjectContainer.ResolveSingleton<IUsergroupDirectoryProvider>().Current.Usergroups;
			foreach (IUsergroup _group in _usergroupsCollection)
			{
				ActiveDirectoryUsergroupCriteriaEx _criteria = _group.Criteria as ActiveDirectoryUsergroupCriteriaEx;
				if (_criteria != null)
				{
					if (_criteria.Evaluate(adsPath))
					{
						return _group.UsergroupID;
					}
				}
			}

			return Guid.Empty;
		}

		/// <summary>
		/// Maps one search result to a user and returns true only when a user object was built;
		/// createState tells the caller how to treat it. methodStage records how far the method got
		/// and is added to the logged exception message to locate the failing step.
		/// </summary>
		private bool CreateUserFromActiveDirectoryUser(SearchResult searchResult, List<Guid> knownUserIDList, Guid updateUserListBasedOnCriteriaUsergroupID, out ISMTPUser user, out CreateUserResultEnum createState)
		{
			int methodStage = 0;
			try
			{
				// Both outputs are set before anything can fail, so early returns and the catch
				// block always leave defined values.
				user = null;
				createState = CreateUserResultEnum.NoChange;

				//get all the properties
				ResultPropertyCollection searchResultCollection = searchResult.Properties;

				//get the adspath
				string adsPath = ResultPropertyHelper.GetString(searchResultCollection, "ADsPath");
				// The path is lowercased before it reaches
				// DetermineUsergroupFromActiveDirectoryPath and is stored on the user in that
				// form.
				if (!string.IsNullOrEmpty(adsPath))
					adsPath = adsPath.ToLower();
				methodStage = 1;

				//get the properties to set from
				string username = ResultPropertyHelper.GetString(searchResultCollection, "sAMAccountName");
				methodStage = 2;
				if (username == null)
				{
					username = ResultPropertyHelper.GetString(searchResultCollection, "userPrincipalName");
					methodStage = 3;
				}
				if (username == null)
				{
					username = ResultPropertyHelper.GetString(searchResultCollection, "name");
					methodStage = 4;
				}
				if (username == null)
				{
					username = string.Empty;
				}
				// Joins givenName and sn with one space; for example, "Ann" and "Lee" give "Ann
				// Lee", and sn alone gives "Lee". If both are missing it uses name, then the
				// username. The variable middlename is only reused as a temporary.
				string displayname = string.Empty;
				string middlename = ResultPropertyHelper.GetString(searchResultCollection, "givenName");
				if (middlename != null)
				{
					displayname += middlename;
				}
				methodStage = 5;
				middlename = ResultPropertyHelper.GetString(searchResultCollection, "sn");
				if (middlename != null)
				{
					displayname += (displayname.Length == 0 ? "" : " ") + middlename;
				}
				methodStage = 6;
				if (displayname.Length == 0)
				{
					displayname = ResultPropertyHelper.GetString(searchResultCollection, "name");
					methodStage = 7;
				}
				if (string.IsNullOrEmpty(displayname))
				{
					displayname = username;
				}

				UserTypeEnum userType = this.GetUserTypeFromObjectClass(searchResultCollection);
				methodStage = 8;
				methodStage = 81;
				string _lowerUsername = username.ToLower();
				methodStage = 82;
				string _lowerDisplayname = displayname.ToLower();
				methodStage = 9;
				// Because && binds tighter than ||, there are two tests: a User or Unknown named
				// with the systemmailbox{ prefix, or a Publicfolder or Unknown matching any of the
				// listed names or prefixes. For example, a User whose display name is "Default
				// Room" is not skipped. Skipped entries return false with NoChange, so they are
				// neither cached nor ignored.
				if (
					(userType == UserTypeEnum.User || userType == UserTypeEnum.Unknown) &&
					(_lowerUsername.StartsWith("systemmailbox{") || _lowerDisplayname.StartsWith("systemmailbox{"))
					||
					(userType == UserTypeEnum.Publicfolder || userType == UserTypeEnum.Unknown) &&
					(_lowerDisplayname.StartsWith("storeevents{") || _lowerUsername.StartsWith("storeevents{") ||
					_lowerDisplayname.StartsWith("owascratchpad{") || _lowerUsername.StartsWith("owascratchpad{") ||
					_lowerDisplayname.StartsWith("offline address book - ") || _lowerUsername.StartsWith("offline address book - ") ||
					_lowerDisplayname.StartsWith("schedule+ free busy information - ") || _lowerUsername.StartsWith("schedule+ free busy information - ") ||
					_lowerDisplayname == "schema-root" || _lowerUsername == "schema-root" ||
					_lowerDisplayname.StartsWith("exchangev1") || _lowerUsername.StartsWith("exchangev1") ||
					_lowerDisplayname.StartsWith("globalevents") || _lowerUsername.StartsWith("globalevents") ||
					_lowerDisplayname.StartsWith("oab version ") || _lowerUsername.StartsWith("oab version ") ||
					_lowerDisplayname.StartsWith("pellalor") || _lowerUsername.StartsWith("pellalor") ||
					_lowerDisplayname.StartsWith("internal") || _lowerUsername.StartsWith("internal") ||
					_lowerDisplayname.StartsWith("default") || _lowerUsername.StartsWith("default"))
					)
					return false;

				methodStage = 10;

				//get the object guid
				Guid _objectGuid = ResultPropertyHelper.GetObjectGuid(searchResultCollection, "objectGuid");
				methodStage = 11;

				//look for the smtp in the mail attribute first
				string _emailAddress = ResultPropertyHelper.GetString(searchResultCollection, "mail");
                if (_emailAddress != null)
                {
                	_emailAddress = _emailAddress.ToLower();
                }
				methodStage = 12;
				List<string> _secondaryAddresses = new List<string>();
				// Only proxy addresses starting with "smtp:" (in any case) are used, with the
				// prefix removed. The first one fills an empty primary address, and any others
				// that differ from the primary become secondary addresses. For example, mail a@x
				// with proxies SMTP:a@x, smtp:b@x and x500:… gives primary a@x and secondary b@x.
				string[] _proxyAddresses = ResultPropertyHelper.GetStringArray(searchResultCollection, "proxyAddresses");
				methodStage = 13;

				if (_proxyAddresses != null)
				{
					methodStage = 14;
					foreach (string __proxyAddress in _proxyAddresses)
					{
						middlename = __proxyAddress.ToLower();
						if (middlename.StartsWith("smtp:"))
						{
							middlename = middlename.Substring(5);
							if (string.IsNullOrEmpty(_emailAddress))
							{
								_emailAddress = middlename;
							}
							else if (!_emailAddress.Equals(middlename))
							{
								_secondaryAddresses.Add(middlename);
							}
						}
					}
				}
				methodStage = 15;
			
				//see if what the usergroup is
				Guid _determinedUsergroupID = Guid.Empty;

				//get the rest of the user information
				if (_objectGuid != Guid.Empty &&
					!string.IsNullOrEmpty(username) &&
					!string.IsNullOrEmpty(displayname) &&
					!string.IsNullOrEmpty(_emailAddress))
				{
					methodStage = 16;
					// Defaults for a user that has no stored record and no matching group; if no
					// group is found, these values are never used.
					PellaLor.Common.Plugin.v1.UserDirectory.SecurityTypeEnum _securityType = PellaLor.Common.Plugin.v1.UserDirectory.SecurityTypeEnum.ActiveDirectoryAccount;
					UserStateEnum userState = UserStateEnum.FilteringOnlyNotified;
					Guid _policyGUID = Guid.Empty;
					int _languageID = 2057;
					Guid _userConfigurationPolicyGUID = Guid.Empty;

					// Placeholder that GetUserByUniqueId fills through its ref parameter.
					ISMTPUser _existingUser = new ActiveDirectoryUser();
					methodStage = 17;
					// The known-ID list is checked first, so the data manager is queried only for
					// IDs it already holds.
					if (knownUserIDList.Contains(_objectGuid) &&
						SMTPDataManager.Current.GetUserByUniqueId(_objectGuid, ref _existingUser))
					{
						methodStage = 18;
						userState = _existingUser.UserState;

						methodStage = 19;
						_policyGUID = _existingUser.PolicyGUID;

						methodStage = 20;
						_languageID = _existingUser.LanguageID;

						methodStage = 21;
						_userConfigurationPolicyGUID = _existingUser.UserConfigurationPolicyGUID;

						methodStage = 22;
						_determinedUsergroupID = _existingUser.UsergroupID;

						methodStage = 23;
						_securityType = _existingUser.SecurityType;

						methodStage = 24;
						// The group is evaluated again only when the user has none, or when a
						// criteria update for a specific group is running. For example, with no
						// update running, a user without a group whose path matches group K moves
						// to K, gets K's default policy and is marked UpdatedUser; if no group
						// matches, the user is marked DeletedUser.
						if (_determinedUsergroupID == Guid.Empty || updateUserListBasedOnCriteriaUsergroupID != Guid.Empty)
						{
							methodStage = 25;
							Guid _usergroupID = this.DetermineUsergroupFromActiveDirectoryPath(adsPath);

							if (_usergroupID == Guid.Empty &&
								(_determinedUsergroupID == Guid.Empty || _determinedUsergroupID == updateUserListBasedOnCriteriaUsergroupID))
							{
								// This case covers a path that matches no group while the user
								// either has no group or sits in the group being updated; for
								// example, updating G for a user in G whose path matches nothing.
								createState = CreateUserResultEnum.DeletedUser;
							}
							else if (_usergroupID != _determinedUsergroupID &&
								(_determinedUsergroupID == updateUserListBasedOnCriteriaUsergroupID ||
								_usergroupID == updateUserListBasedOnCriteriaUsergroupID))
							{
								// A move into or out of the group under update resets the policy
								// to the new group's default; for example, a user in H whose path
								// now matches the updated group G.
								_policyGUID = PolicyManager.Current.GetDefaultPolicy(_usergroupID).PolicyGUID;
								createState = CreateUserResultEnum.UpdatedUser;
								_determinedUsergroupID = _usergroupID;
							}
							else
							{
								// Any other outcome takes the evaluated group silently. If it
								// evaluates to empty here, the user keeps the current group.
								if (_usergroupID != Guid.Empty)
									_determinedUsergroupID = _usergroupID;
							}

							methodStage = 26;
						}
					}
					else
					{
						// For a user not yet stored, the group comes only from the path criteria;
						// if no group matches, the user is not built.
						methodStage = 27;
						_determinedUsergroupID = this.DetermineUsergroupFromActiveDirectoryPath(adsPath);
						methodStage = 28;
						if (_determinedUsergroupID != Guid.Empty)
						{
							methodStage = 29;
							// Looks up the group object to take its default state, language and
							// policy. If the lookup returns null, the state stays NoChange.
							IUsergroup _group = ObjectContainer.ResolveSingleton<IUsergroupDirectoryProvider>().Current.Usergroups.GetUsergroup(_determinedUsergroupID);
							methodStage = 30;
							if (_group != null)
							{
								createState = CreateUserResultEnum.NewUser;
								
								methodStage = 31;
								_determinedUsergroupID = _group.UsergroupID;

								methodStage = 32;
								userState = _group.DefaultUserState;

								methodStage = 33;
								_policyGUID = PolicyManager.Current.GetDefaultPolicy(_group.UsergroupID).PolicyGUID;

								methodStage = 34;
								_languageID = _group.DefaultLanguageID;

								methodStage = 35;
								_userConfigurationPolicyGUID = Guid.Empty;

								methodStage = 36;
							}
						}
					}

					methodStage = 37;
					// A user is built only when a group was resolved. A DeletedUser result with an
					// empty group therefore returns false and stays out of the ignore sets, while
					// one still in the updated group returns true and is ignored.
					if (_determinedUsergroupID != Guid.Empty)
					{
						methodStage = 38;
						user = new ActiveDirectoryUser(
							_objectGuid,
							username,
							displayname,
							_emailAddress,
							_secondaryAddresses.ToArray(),
							_determinedUsergroupID,
							userState,
							userType,
							_policyGUID,
							_userConfigurationPolicyGUID,
							_languageID,
							_securityType,
							adsPath);

						methodStage = 39;
					}
					else
						user = null;
				}
			}
			catch (Exception exception)
			{
				// Any exception is logged together with the stage number, and the method returns
				// false with NoChange.
				if (ExceptionLog.Enabled)
					ExceptionLog.Publish(
						new Exception("CreateUserFromActiveDirectoryUser :: " + methodStage, exception),
						ExceptionLevelEnum.UnrecoverableFailure);

				user = null;
				createState = CreateUserResultEnum.NoChange;
			}

			return user != null;
		}

		#endregion

		#region Active Directory Specific Functions

		private List<ActiveDirectoryUnitInformation> OrganizationalUnits
		{
			get
			{
				if (this.UseCachedValues &&
					this._organizationalUnitList != null)
				{
					return new List<ActiveDirectoryUnitInformation>(this._organizationalUnitList);
				}

				List<ActiveDirectoryUnitInformation> units = new List<ActiveDirectoryUnitInformation>();
				try
				{
					foreach (SearchResult searchResult in ActiveDirectoryHelper.SearchObjects(this.ContextInformation, "(ou=*)", LDAP_SEARCH_ORGANIZATIONAL_UNIT_PROPERTIES))
					{
						ResultPropertyCollection prop = searchResult.Properties;

						string _name = ResultPropertyHelper.GetString(prop, "name");
						string _adsPath = ResultPropertyHelper.GetString(prop, "ADsPath");
						string[] _objectClasses = ResultPropertyHelper.GetStringArray(prop, "objectClass");

						if (!string.IsNullOrEmpty(_name) &&
							!string.IsNullOrEmpty(_adsPath) &&
							_objectClasses != null && _objectClasses.Length != 0)
						{
							units.Add(new ActiveDirectoryUnitInformation(_adsPath.ToLower().Replace("ldap://", ""), _name, _objectClasses));
						}
					}

					// Trusted domains from the context are appended after the organizational
					// units, and the list is cached only when the whole search succeeds; after an
					// exception, the entries collected so far are returned without being cached.
					units.AddRange(this.ContextInformation.TrustedDomains);
					this._organizationalUnitList = units;
				}
				catch (Exception exception)
				{
					if (ExceptionLog.Enabled)
						ExceptionLog.Publish(exception, ExceptionLevelEnum.Warning);
				}

				return units;
			}
		}

		#endregion

		#endregion

		#region IGeneralUserDirectory

		/// <summary>
		/// Gets the type of the user directory.
		/// </summary>
		/// <value>The type of the user directory.</value>
		public override UserDirectoryTypeEnum UserDirectoryType
		{
			get
			{
				return UserDirectoryTypeEnum.ActiveDirectory;
			}
		}

		/// <summary>
		/// Gets the user directory administration dialog.
		/// </summary>
		/// <value>The user directory administration dialog.</value>
		public override Type UserDirectoryAdministrationDialog
		{
			get
			{
				return typeof(SMTPActiveDirectoryUserDirectoryAdministrationDialog);
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether [use cached values].
		/// </summary>
		/// <value><c>true</c> if [use cached values]; otherwise, <c>false</c>.</value>
		protected override bool UseCachedValues
		{
			// Values are fresh while the timestamp lies after the local DateTime.Now. Setting true
			// with a 30-minute timeout keeps them fresh for the next 30 minutes; setting false
			// makes them stale at once.
			get
			{
				return this._useCachedValuesTimeStamp > DateTime.Now;
			}
			set
			{
				if (value)
					this._useCachedValuesTimeStamp = DateTime.Now.AddMinutes(this._settings.CacheTimeoutMinutes);
				else
					this._useCachedValuesTimeStamp = DateTime.MinValue;
			}
		}

		/// <summary>
		/// Gets the user from unique ID callback.
		/// </summary>
		/// <param name="uniqueID">The unique ID.</param>
		/// <param name="searchIfNotknown">if set to <c>true</c> [search if notknown].</param>
		/// <param name="addToCache">if set to <c>true</c> [add to cache].</param>
		/// <returns></returns>
		protected override ISMTPUser GetUserFromUniqueIDCallback(Guid uniqueID, bool searchIfNotknown, bool addToCache)
		{
			// Answers only from the in-memory _users dictionary; an ID not cached by the last
			// directory pass gives null.
			ISMTPUser user = null;
			if (this._users.ContainsKey(uniqueID))
			{
				user = this._users[uniqueID];
			}

			return user;
		}

		#endregion

		#region UserDirectory Overrides

		/// <summary>
		/// Retrieves all users from the User directory and saves them in the internal data stores
		/// </summary>
		protected override void RetrieveAllUsersCallback()
		{
			// Guid.Empty means no criteria update is running, so stored users keep their group
			// unless they have none.
			this.RetrieveAllUsers(Guid.Empty);
		}

		private void RetrieveAllUsers(Guid updateUserListBasedOnCriteriaUsergroupID)
		{
			Dictionary<Guid, ISMTPUser> _users = null;
			PellaLor.Common.Plugin.v1.UserDirectory.PluginUserList _userList = null;
			Dictionary<string, Guid> _userEmails = null;
			Common.Datatypes.Collections.C5.HashSet<string> _ignoreEmailAddressList = null;
			Common.Datatypes.Collections.C5.HashSet<Guid> _ignoreUserIDList = null;

			try
			{
				//flush any outstanding task timer
				if (this._taskItem != null && TaskTimer.Current != null)
					TaskTimer.Current.RemoveTaskItem(ref this._taskItem, true);

				ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup, ActivityStatusEnum.Information, "Active Directory lookup running");

				//keep track if we need to update our cache after we're done
				bool _forceReloadUserCache = false;

				//make backup copies
				_users = new Dictionary<Guid, ISMTPUser>(this._users);
				_userList = new PellaLor.Common.Plugin.v1.UserDirectory.PluginUserList(this._userList);
				_userEmails = new Dictionary<string, Guid>(this._userEmails);
				_ignoreEmailAddressList = this._ignoreEmailAddressSet.Clone() as Common.Datatypes.Collections.C5.HashSet<string>;
				_ignoreUserIDList = this._ignoreUserIDSet.Clone() as Common.Datatypes.Collections.C5.HashSet<Guid>;

				//clear existing data stores up to this point
				this._users.Clear();
				this._userList.Clear();
				this._userEmails.Clear();
				this._ignoreEmailAddressSet.Clear();
				this._ignoreUserIDSet.Clear();

				//prepare a list for all users to be updated
				List<ISMTPUser> _updatedUsers = new List<ISMTPUser>();
				// A snapshot of the IDs the data manager holds, used both to recognise existing
				// users and to find users to delete after the search.
				List<Guid> _knownUserIDs = SMTPDataManager.Current.GetAllUserUniqueIDs();

				//connect to Active Directory
				using (SearchResultList _allUsers = this.GetUsersFromActiveDirectory())
				{
					foreach (SearchResult searchResult in _allUsers)
					{
						ISMTPUser user;
						CreateUserResultEnum createResult;
						// Once ShutdownFlag is set, the remaining results are still enumerated but
						// none is mapped or cached.
						if (!Configuration.ShutdownFlag &&
							this.CreateUserFromActiveDirectoryUser(searchResult, _knownUserIDs, updateUserListBasedOnCriteriaUsergroupID, out user, out createResult))
						{
							if (user != null)
							{
								if (createResult != CreateUserResultEnum.DeletedUser)
								{
									// NoChange users are cached again but not written back; only
									// NewUser and UpdatedUser users go to the data manager.
									this.AddUserToCache(user);

									//just add it
									if (createResult == CreateUserResultEnum.NewUser || createResult == CreateUserResultEnum.UpdatedUser)
									{
										_updatedUsers.Add(user);
									}
								}
								else
								{
									// DeletedUser entries stay out of _users, so the deletion pass
									// below removes them from the data manager.
									this._ignoreUserIDSet.Add(user.UniqueID);
									this._ignoreEmailAddressSet.Add(user.PrimarySMTPAddress);
									this._ignoreEmailAddressSet.AddAll(user.SecondarySMTPAddresses);
								}
							}
						}
					}
				}
				
				// Any user the data manager knows of that this pass did not put back into the
				// cache is deleted. Users marked DeletedUser are never cached, so they end up here
				// too. Nothing is deleted once shutdown has begun, as users may have been skipped.
				List<Guid> _usersToDelete = new List<Guid>();
				foreach (Guid _knownUserId in _knownUserIDs)
				{
					if (!this._users.ContainsKey(_knownUserId))
					{
						_usersToDelete.Add(_knownUserId);
					}
				}

				// Deletions need both a non-empty list and no shutdown. A successful deletion asks
				// for a cache reload, which runs only if no user updates are pending.
				if (_usersToDelete.Count != 0 && !Configuration.ShutdownFlag)
				{
					SMTPDataManager.Current.DeleteUsers(_usersToDelete, false);
					SolutionEventPool.Current.FireEvent("USERDIRECTORYDELETEUSERS",
						new ObjectEventArgs(_usersToDelete.ToArray()));
					
					_forceReloadUserCache = true;
				}

				if (_updatedUsers.Count != 0)
				{
					//update the user list
                    SMTPDataManager.Current.UpdateUserList(_updatedUsers, true);
				}
				else if (_forceReloadUserCache)
				{
					SMTPDataManager.Current.ReloadUserCache();
				}

				//finally mark the local cache as active
				this.UseCachedValues = true;
			}
			catch (Exception exception)
			{
				if (ExceptionLog.Enabled)
					ExceptionLog.Publish(exception, ExceptionLevelEnum.UnrecoverableFailure);

				// Restores only when all five backups were made; if the failure came before that,
				// the stores are left as they are.
				if (_users != null && _userList != null && _userEmails != null && _ignoreEmailAddressList != null &&
					_ignoreUserIDList != null)
				{
					this._users = _users;
					this._userList = _userList;
					this._userEmails = _userEmails;
					this._ignoreEmailAddressSet.Clear();
					this._ignoreEmailAddressSet.AddAll(_ignoreEmailAddressList);
					this._ignoreUserIDSet.Clear();
					this._ignoreUserIDSet.AddAll(_ignoreUserIDList);
				}
			}
			finally
			{
				// The next pass is always scheduled, even after a failure, CacheTimeoutMinutes
				// from now; with a 30-minute timeout, it runs about 30 minutes later.
				this._taskItem = new TaskTimer.TaskItem(DateTime.Now.AddMinutes(this._settings.CacheTimeoutMinutes), new TaskTimerItemNoParamCallback(this.RetrieveAllUsers));
				TaskTimer.Current.AddTaskItem(this._taskItem);

				ActivityLog.LogActivityEvent(ActivityTypeEnum.Shutdown, ActivityStatusEnum.Information, "Active Directory lookup ended");
			}
		}

		/// <summary>
		/// Gets the user from email address callback.
		/// </summary>
		/// <param name="emailAddr">The email addr.</param>
		/// <returns></returns>
		protected override ISMTPUser GetUserFromEmailAddressCallback(string emailAddr)
		{
			ISMTPUser user = null;
			// Looks the address up in _userEmails with that dictionary's key comparison; addresses
			// built by CreateUserFromActiveDirectoryUser are lowercase.
			if (this._userEmails.ContainsKey(emailAddr))
			{
				user = this._users[this._userEmails[emailAddr]];
			}

			return user;
		}

		/// <summary>
		/// Clears the cache.
		/// </summary>
		public override void ClearCache()
		{
			// Delegates entirely to the base cache clearing.
			base.ClearCache();
		}

		#endregion

		#region ISMTPActiveDirectoryUserDirectory Members

		/// <summary>
		/// Updates the user list based on criteria.
		/// </summary>
		/// <param name="usergroupID">The usergroup ID.</param>
		public override void UpdateUserListBasedOnCriteria(Guid usergroupID)
		{
			// Holds the write lock on SyncObject for the whole pass and passes the group, so users
			// belonging to it, or whose path now leads to it, are evaluated again.
			using (ReaderWriterLockManager _lockManager = new ReaderWriterLockManager(this.SyncObject, ReaderWriterLockTypeEnum.Write))
			{
				this.RetrieveAllUsers(usergroupID);
			}
		}

		#endregion


		/// <summary>
		/// Logins the specified login info.
		/// </summary>
		/// <param name="loginInfo">The login info.</param>
		/// <returns></returns>
		public override LogonUserInformationEx Login(LogonUserInformationEx loginInfo)
		{
			// Reads only the first logon row; missing input, failed validation or an uncached
			// account all end in a null result.
			if ((loginInfo != null) && (loginInfo.LogonInfo != null) && (loginInfo.LogonInfo.Rows.Count > 0))
			{
				LogonUserInformation.LogonInfoRow _info = loginInfo.LogonInfo.Rows[0] as LogonUserInformation.LogonInfoRow;

				string _domain = string.Empty;
				string _username = _info.username;
				string _password = _info.password;

				// Username and password are decrypted only when the row is flagged as encrypted.
				if (_info.encrypted)
				{
					if (!string.IsNullOrEmpty(_username))
						_username = Cryptography.PublicKeyDecryptString(_username);

					if (!string.IsNullOrEmpty(_password))
						_password = Cryptography.PublicKeyDecryptString(_password);
				}

				// "CORP\ann" and "CORP/ann" both give domain CORP and username ann. A backslash
				// takes priority over a slash, and "ann@corp" stays whole with an empty domain.
				int _indexOfBackslash = _username.IndexOf("\\");
				if (_indexOfBackslash == -1)
					_indexOfBackslash = _username.IndexOf("/");

				if (_indexOfBackslash != -1)
				{
					_domain = _username.Substring(0, _indexOfBackslash);
					_username = _username.Substring(_indexOfBackslash + 1);
				}

				_domain = _domain.Trim();
			

				_username = _username.Trim();
				// Leading and trailing spaces are removed from the password as well before the
				// bind.
				_password = _password.Trim();
			

				//check for the supported types
				byte[] _supportedTypes = new byte[] { 1, 2 };
				foreach (byte _type in _supportedTypes)
				{
					Guid _uniqueUserID;
					if (this.ValidateAgainstLDAP(_username, _domain, _password, _type, out _uniqueUserID))
					{
						if (_uniqueUserID != Guid.Empty)
						{
							//get the username
							ISMTPUser _user = this.GetUserFromUniqueID(_uniqueUserID);
							if (_user != null)
							{
								LogonUserInformationEx _result = new LogonUserInformationEx();
								// The row carries the user's ID, a null value, the username, the
								// security type as an integer, the usergroup and the language.
								_result.UserInfo.AddUserInfoRow(_user.UniqueID, null, _user.Username, (int) Convert.ToByte(_user.SecurityType), _user.UsergroupID, _user.LanguageID);
								return _result;
							}
						}
					}
				}
			}
		
			return null;
		}

		private bool ValidateAgainstLDAP(string username, string domain, string password, byte type, out Guid uniqueUserID)
		{
			uniqueUserID = Guid.Empty;

			string _adsPath = "LDAP://rootDSE";

			//try to logon using .NET DirectoryServices
			DirectoryEntry _directoryEntry = null;
			SearchResult _searchResult = null;
			try
			{
				if (string.IsNullOrEmpty(domain))
					_directoryEntry = new DirectoryEntry(_adsPath, username, password);
				else
					_directoryEntry = new DirectoryEntry(_adsPath, domain + "\\" + username, password);

				if (_directoryEntry.Properties["defaultNamingContext"] != null)
				{
					// The bind entry is released before the variable is reused for the search
					// root; the finally block releases that second entry.
					_directoryEntry.Close();
					_directoryEntry.Dispose();
					_directoryEntry = null;

					// The account is looked up again in the domain the user name gave, else
					// through the plugin's own context, and only its objectGuid is fetched to map
					// to a cached user.
					if (string.IsNullOrEmpty(domain))
						_directoryEntry = ActiveDirectoryHelper.GetDefaultSearchRoot(this.ContextInformation);
					else
						_directoryEntry = new DirectoryEntry("LDAP://" + domain);

					// The username is escaped so characters such as * or ( are matched literally
					// rather than read as filter syntax.
					string _filter = "(SAMAccountName=" + EscapeLdapFilterValue(username) + ")";
					_searchResult = ActiveDirectoryHelper.SearchSingleObject(_directoryEntry, _filter, new string[]{"objectGuid"});
					if (_searchResult != null)
					{
						uniqueUserID = ResultPropertyHelper.GetObjectGuid(_searchResult.Properties, "objectGuid");
						return true;
					}
				}
			}
			catch {}
			finally
			{
				if (_searchResult != null)
				{
					_searchResult = null;
				}
				if (_directoryEntry != null)
				{
					_directoryEntry.Close();
					_directoryEntry.Dispose();
					_directoryEntry = null;
				}
			}

			return false;
		}

		/// <summary>
		/// Replaces the five LDAP filter special characters with a backslash and two hex digits, so
		/// "a*b" becomes "a\2ab" and "x(y)" becomes "x\28y\29". Null or empty input is returned
		/// unchanged.
		/// </summary>
		private static string EscapeLdapFilterValue(string value)
		{
			if (string.IsNullOrEmpty(value))
				return value;

			StringBuilder _builder = new StringBuilder(value.Length);
			foreach (char _character in value)
			{
				switch (_character)
				{
					case '\\':
						_builder.Append("\\5c");
						break;
					case '*':
						_builder.Append("\\2a");
						break;
					case '(':
						_builder.Append("\\28");
						break;
					case ')':
						_builder.Append("\\29");
						break;
					case '\0':
						_builder.Append("\\00");
						break;
					default:
						_builder.Append(_character);
						break;
				}
			}

			return _builder.ToString();
		}

		private bool ValidateAgainstWinAPI(string username, string domain, string password)
		{
			try
			{
				IntPtr _tokenHandle = new IntPtr(0);
				_tokenHandle = IntPtr.Zero;
				bool _authenticated = Win32Kernel.LogonUserW(
					username, domain, password, Win32Kernel.LOGON32_LOGON_NETWORK,
					Win32Kernel.LOGON32_PROVIDER_DEFAULT, ref _tokenHandle) == 1;

				if (_authenticated)
				{
					Win32Kernel.CloseHandle(_tokenHandle);
				}

				return _authenticated;
			}
			catch (Exception)
			{
			}

			return false;
		}
	}
}
