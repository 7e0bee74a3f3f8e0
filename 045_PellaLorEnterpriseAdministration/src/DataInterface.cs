/*
 * Serves the administration web pages' settings and state. Values come from the registry or from
 * AdminInterfaceFactory.Current, and are cached in the ASP.NET application cache under fixed or
 * composed keys, mostly with sliding expiry. Getters usually return the cached object and fetch
 * and re-cache it on a miss or a forced refresh. Setters write through to the admin interface
 * first and then replace the cached copy, or only evict it. Security helpers layer on top of this.
 * They provide a lazily created RSA key pair kept in a static field and mirrored as a hex string
 * in the cache, identity lookups for the current request, and hosted-mode user group mapping built
 * from the cached user list.
 */
using System;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Web.Caching;
using System.Web.Security;
using System.Security.Principal;
using System.Security.Cryptography;
using Microsoft.Win32;
using PellaLor.Enterprise.Data;
using PellaLor.Enterprise.Tools;
using PellaLor.Enterprise.Web;
using PellaLor.Enterprise.Web.Controls;

namespace PellaLor.Enterprise.Administration
{
	public class DataInterface
	{
		#region Public constants

		/// <summary>
		/// The shallow installation details, read straight from the registry, and the full details
		/// from the admin interface are cached under separate keys, so one never overwrites the
		/// other.
		/// </summary>
		public static readonly string CACHEKEY_INSTALLATION_DETAILS_SHALLOW = "INSTALLATION_DETAILS_1";
		public static readonly string CACHEKEY_INSTALLATION_DETAILS = "INSTALLATION_DETAILS_0";
		public static readonly string CACHEKEY_MAILBOXES_USERLIST = "MAILBOXES_USERLIST";
		public static readonly string CACHEKEY_MAILBOXES_GROUPLIST = "MAILBOXES_GROUPLIST";
		public static readonly string CACHEKEY_MAILBOXES_ADVANCED = "MAILBOXES_ADVANCED";
		public static readonly string CACHEKEY_FILTERS_LIST = "FILTERS_LIST";
		public static readonly string CACHEKEY_FILTERS_ADVANCED = "FILTERS_ADVANCED";
		public static readonly string CACHEKEY_PRODUCTKEYS = "PRODUCTKEYS";
		public static readonly string CACHEKEY_LOGGING = "LOGGING";
		public static readonly string CACHEKEY_UPDATE = "UPDATE";
		public static readonly string CACHEKEY_SECURITY = "SECURITY";
		public static readonly string CACHEKEY_SECURITY_CHECK_STATUS = "SECURITY_CHECK_STATUS";
		public static readonly string CACHEKEY_SECURITY_RSAPARAMETERS = "SECURITY_RSAPARAMETERS";
		public static readonly string CACHEKEY_RSSFEED   = "RSSFEED";

		public static readonly string CACHEKEY_VIRUSFIGHTERINSTALLED = "VIRUSFIGHTER_INSTALLED";

		private static readonly string CACHE_SEMTOOLBAR_IMAGE_KEY = "SEMTOOLBAR_IMAGE";

		private static readonly string CACHE_HOSTED_ISHOSTEDEXCHANGE = "SEMHOSTED_ISHOSTEDEXCHANGE";
		private static readonly string CACHE_HOSTED_USERGROUPS = "SEMHOSTED_USERGROUPS";
		private static readonly string CACHE_HOSTED_USER_USERGROUPIDS = "SEMHOSTED_USER_USERGROUPIDS";
		private static readonly string CACHE_SECURITY_DEFAULTDOMAIN = "SECURITY_DEFAULTDOMAIN";

		#endregion

		/// <summary>
		/// Several members are aliases with the same value, so Security, Advanced,
		/// AdministrationLogging and ServerAdministration all equal Administration and cannot be
		/// told apart at run time; FilterToolbar is 2 | 4 = 6.
		/// </summary>
		[Flags()]
		public enum PageAccessList
		{
			Normal = 1,
			Administration = 2,
			HostedAdministration = 4,
			// the names the pages give who may open them (BasePage.CheckPageAccessList): the server's
			// administrators, the hosted solutions' (group) administrators, and the pages of the server's administrators
			ServerAdministration = Administration,
			GroupAdministration = HostedAdministration,
			Security = Administration,
			Advanced = Administration,
			AdministrationLogging = Administration,
			FilterToolbar = Administration | HostedAdministration,
		}	

		public enum WebsiteHostType
		{
			IIS = 1,
			Cassini = 2,
			Apache = 3,
		}

		/// <summary>
		/// Always reports IIS; no other host type is detected.
		/// </summary>
		public WebsiteHostType WebsiteHost
		{
			get
			{
				return WebsiteHostType.IIS;
			}
		}
		#region Installation details
		public static InstallationDetailsEx GetInstallationDetails(bool shallow)
		{
			return GetInstallationDetails(shallow, false);
		}

		/// <summary>
		/// Returns the cached dataset unless forceRefresh is set or the cache misses. On a rebuild
		/// the result is cached for one sliding day under the key chosen by shallow.
		/// </summary>
		public static InstallationDetailsEx GetInstallationDetails(bool shallow, bool forceRefresh)
		{
			string key = shallow ? CACHEKEY_INSTALLATION_DETAILS_SHALLOW : CACHEKEY_INSTALLATION_DETAILS;

			InstallationDetailsEx ds = (!forceRefresh) ? HttpContext.Current.Cache.Get(key) as InstallationDetailsEx : null;
			if (ds == null || forceRefresh)
			{
				ds = new InstallationDetailsEx();
				// The registry path is taken only for a shallow read without forceRefresh. A
				// forced shallow read asks the admin interface but still stores the result under
				// the shallow key. If the registry key is missing, an empty dataset is cached and
				// returned.
				if (shallow && !forceRefresh)
				{
					RegistryKey regKey = Registry.LocalMachine.OpenSubKey("Software\\PellaLor\\Installation");
					if (regKey!=null)
					{
                        string coreVersion = regKey.GetValue("CoreVersion", "").ToString();
                        string directory = regKey.GetValue("Directory", "").ToString();
                        if ((directory.Length != 0) && (File.Exists(Path.Combine(regKey.GetValue("Directory", "").ToString(), @"bin\sfse.dll"))))
                        {
                            coreVersion = FileVersionInfo.GetVersionInfo(Path.Combine(regKey.GetValue("Directory", "").ToString(), @"bin\sfse.dll")).FileVersion.Replace(", ", ".");
                        }
                        if (coreVersion.Length == 0)
                        {
                            coreVersion = "Unknown";
                        }
						// The informational version is read from the first
						// AssemblyInformationalVersionAttribute of the executing assembly;
						// indexing [0] throws if the assembly has none.
						ds.Installation.AddInstallationRow(
							regKey.GetValue("Identity", "00000000-0000-0000-0000-000000000000").ToString(), 
							regKey.GetValue("MachineKey", "").ToString(),
							regKey.GetValue("EngineVersion","Registry error").ToString(),
							regKey.GetValue("Directory","Registry error").ToString(), 
							"", "", "", "",  coreVersion,
							((AssemblyInformationalVersionAttribute)Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), false)[0]).InformationalVersion,
							"",  "", "", false, false, 0);
						ds.Registration.AddRegistrationRow(
							regKey.GetValue("Company","Registry error").ToString(),
							regKey.GetValue("Contact","Registry error").ToString(),
							regKey.GetValue("Email","Registry error").ToString(), "");
						// A consultant row is added only when the Partner subkey exists and its
						// ConsultantID is non-empty.
						RegistryKey consultant = regKey.OpenSubKey("Partner");
						if (consultant != null && consultant.GetValue("ConsultantID", "").ToString() != "")
						{
							ds.Consultant.AddConsultantRow(
								consultant.GetValue("Consultant", "").ToString(),
								consultant.GetValue("ConsultantContact", "").ToString(),
								consultant.GetValue("ConsultantEmail", "").ToString(),
								consultant.GetValue("ConsultantID", "").ToString());
							((DataSet)ds).AcceptChanges();
							consultant.Close();
						}

						regKey.Close();
					}
				}
				else
				{
					ds = AdminInterfaceFactory.Current.GetInstallationDetails();
				}
				// Cache.Add leaves an existing entry in place instead of replacing it, so the old
				// entry is removed first; this Remove-then-Add pattern recurs throughout the
				// class.
				HttpContext.Current.Cache.Remove(key);
				HttpContext.Current.Cache.Add(key, ds, null, Cache.NoAbsoluteExpiration, new TimeSpan(1, 0, 0, 0), CacheItemPriority.Default, null);
			}
			return ds;
		}
        
		/// <summary>
		/// Always refreshes the full-details key, because shallow is fixed to false. The admin
		/// interface is written first, so an exception there leaves the cached copy unchanged.
		/// </summary>
		public static void SetInstallationDetails(InstallationDetailsEx dsValue)
		{
			bool shallow = false;
			string key = shallow ? CACHEKEY_INSTALLATION_DETAILS_SHALLOW : CACHEKEY_INSTALLATION_DETAILS;

			AdminInterfaceFactory.Current.SetInstallationDetails(dsValue);

			HttpContext.Current.Cache.Remove(key);
			HttpContext.Current.Cache.Add(key, dsValue, null, Cache.NoAbsoluteExpiration, new TimeSpan(1, 0, 0, 0), CacheItemPriority.Default, null);
		}

		/// <summary>
		/// Derives the flag from the full installation details: true when row 0 of the Installation
		/// table has a non-empty VIRUSfighterVersion. The bool is cached for one sliding day, and a
		/// null dataset yields false without caching. Row 0 must exist, or the lookup throws.
		/// </summary>
		public static bool VIRUSfighterInstalled()
		{
			string key = CACHEKEY_VIRUSFIGHTERINSTALLED;
			bool virusfighterInstalled = false;
			object data = HttpContext.Current.Cache[key];
			if (data == null)
			{
				DataSet details = GetInstallationDetails(false);
				if (details != null)
				{
					virusfighterInstalled = (details.Tables["Installation"].Rows[0]["VIRUSfighterVersion"].ToString().Length != 0);
					HttpContext.Current.Cache.Remove(key);
					HttpContext.Current.Cache.Add(key, virusfighterInstalled, null, Cache.NoAbsoluteExpiration, new TimeSpan(1, 0, 0, 0), CacheItemPriority.Default, null);
				}
			}
			else
			{
				virusfighterInstalled = Convert.ToBoolean(data);
			}
			return virusfighterInstalled;
		}
		#endregion

		#region UserList
        public static UserListEx GetUserList(bool shallow)
		{
			return GetUserList(shallow, false);
		}

        /// <summary>
        /// The shallow argument is not used here; only forceRefresh bypasses the cache. A fetched
        /// list is cached with a 30-minute sliding expiry.
        /// </summary>
        public static UserListEx GetUserList(bool shallow, bool forceRefresh)
		{
            string key = CACHEKEY_MAILBOXES_USERLIST;

            UserListEx ul = (!forceRefresh) ? HttpContext.Current.Cache.Get(key) as UserListEx : null;
			if (forceRefresh || ul == null)
			{
				ul = AdminInterfaceFactory.Current.GetUserList();

				HttpContext.Current.Cache.Remove(CACHEKEY_MAILBOXES_USERLIST);
				HttpContext.Current.Cache.Add(CACHEKEY_MAILBOXES_USERLIST, ul, null, Cache.NoAbsoluteExpiration, new TimeSpan(0, 30, 0), CacheItemPriority.Default, null);
			}
			return ul;
		}

		public static void SetUserList(UserListEx ul)
		{
			SetUserList(ul, true, true, false);
		}

		public static void SetUserList(UserListEx ul, bool sendToService)
		{
			SetUserList(ul, sendToService, true, false);
		}

		/// <summary>
		/// sendToService writes the list through to the admin interface. refreshCache stores ul as
		/// the new cached copy, while clearCache only evicts it, and only when refreshCache is
		/// false. The shorter overloads both refresh the cache.
		/// </summary>
		public static void SetUserList(UserListEx ul, bool sendToService, bool refreshCache, bool clearCache)
		{
			if (sendToService)
			{
				AdminInterfaceFactory.Current.SetUserList(ul);
			}
			if (clearCache && !refreshCache)
			{
				HttpContext.Current.Cache.Remove(CACHEKEY_MAILBOXES_USERLIST);
			}
			if (refreshCache)
			{
				HttpContext.Current.Cache.Remove(CACHEKEY_MAILBOXES_USERLIST);
				HttpContext.Current.Cache.Add(CACHEKEY_MAILBOXES_USERLIST, ul, null, Cache.NoAbsoluteExpiration, new TimeSpan(0, 30, 0), CacheItemPriority.Default, null);
			}
		}
		#endregion

		#region GroupList
		/// <summary>
		/// Only a cache lookup: it returns null on a miss, and nothing in this class stores under
		/// this key.
		/// </summary>
		public static DataSet GetGroupList()
		{
			string key = CACHEKEY_MAILBOXES_GROUPLIST;

			return HttpContext.Current.Cache.Get(key) as DataSet;
		}
        
		public static void SetGroupList(DataSet dsValue)
		{
		}
		#endregion

		#region Search UserList
		public static DataSet QueryUserList(string field, int fieldSearchType, string searchProperty)
		{
			// The key joins the three arguments, so ("Name", 2, "x") reads
			// "MAILBOXES_SEARCH_Name_2_x"; the method returns null on a miss.
			string key = "MAILBOXES_SEARCH_" + field + "_" + fieldSearchType + "_" + searchProperty;

			return HttpContext.Current.Cache.Get(key) as DataSet;
		}
		#endregion

		#region Mailboxes advanced
		public static DataSet GetMailboxesAdvanced()
		{
			string key = CACHEKEY_MAILBOXES_ADVANCED;

			return HttpContext.Current.Cache.Get(key) as DataSet;
		}

		/// <summary>
		/// Only evicts the cached entry, so the next GetMailboxesAdvanced returns null.
		/// </summary>
		public static void SetMailboxesAdvanced()
		{
			HttpContext.Current.Cache.Remove("MAILBOXES_ADVANCED");
		}
		#endregion

		#region FilterList
		public static DataSet GetFilterList()
		{
			string key = CACHEKEY_FILTERS_LIST;

			return HttpContext.Current.Cache.Get(key) as DataSet;
		}
		#endregion

		#region Filters advanced
		public static DataSet GetFiltersAdvanced()
		{
			string key = CACHEKEY_FILTERS_ADVANCED;

			return HttpContext.Current.Cache.Get(key) as DataSet;
		}

		/// <summary>
		/// Only evicts the cached entry; dsValue is not stored.
		/// </summary>
		public static void SetFiltersAdvanced(DataSet dsValue)
		{
			HttpContext.Current.Cache.Remove("FILTERS_ADVANCED");
		}
		#endregion
		
		#region StatisticPeriod
        public static DataSet GetPeriodGlobalStatistics(DateTime startDate, DateTime endDate)
		{
			// Dates are converted to UTC and concatenated with their default string form, so an
			// entry is found only when the same range formats to the same text under the current
			// culture.
			string key = "STATISTICS_P" + startDate.ToUniversalTime() + "_" + endDate.ToUniversalTime();

			return HttpContext.Current.Cache.Get(key) as DataSet;
		}

        public static DataSet GetPeriodUserStatistics(string userId, DateTime startDate, DateTime endDate)
		{
			string key = "STATISTCS_PU"+userId+"_"+startDate.ToUniversalTime()+"_"+endDate.ToUniversalTime();

			return HttpContext.Current.Cache.Get(key) as DataSet;
		}

        public static DataSet GetPeriodGroupStatistics(string groupId, DateTime startDate, DateTime endDate)
		{
			string key = "STATISTICS_PG" + groupId + "_" + startDate.ToUniversalTime() + "_" + endDate.ToUniversalTime();

			return HttpContext.Current.Cache.Get(key) as DataSet;
		}

		public static DataSet GetTop10Statistics()
		{
			string key = "STATUSTICS_TOP10";

			return HttpContext.Current.Cache.Get(key) as DataSet;
		}
		#endregion

		#region Product keys
		/// <summary>
		/// Cached for one sliding hour. Remove is not needed before Add here, because Add runs only
		/// after a miss.
		/// </summary>
		public static ProductKeys GetProductKeys()
		{
			string key = CACHEKEY_PRODUCTKEYS;
			ProductKeys ds = HttpContext.Current.Cache.Get(key) as ProductKeys;
			if (ds == null)
			{
				ds = AdminInterfaceFactory.Current.GetProductKeys();
				HttpContext.Current.Cache.Add(key, ds, null, Cache.NoAbsoluteExpiration, new TimeSpan(0, 1, 0, 0), CacheItemPriority.Default, null);
			}
			return ds;
		}

		public static void AddProductKey(string productKey)
		{
		}

		#endregion

		#region Logging
		public static DataSet GetLoggingData()
		{
			string key = CACHEKEY_LOGGING;

			return HttpContext.Current.Cache.Get(key) as DataSet;
		}
        
		public static void SetLoggingData(DataSet loggingData)
		{
		}
		#endregion

		#region Update
		public static DataSet GetUpdateSettings()
		{
			string key = CACHEKEY_UPDATE;

			return HttpContext.Current.Cache.Get(key) as DataSet;
		}
		#endregion

		#region Security
		/// <summary>
		/// Returns one shared RSA key pair. When the cached hex string is missing or empty, a new
		/// 1024-bit pair is generated in the machine key store and its private parameters are
		/// cached for one sliding day. Once that entry expires, the next call replaces _rsa with a
		/// new pair, and data encrypted with the earlier public key no longer decrypts.
		/// </summary>
		public static RSACryptoServiceProvider GetRSAParameters()
		{
			RSAParameters rsaParams = new RSAParameters();
			string key = CACHEKEY_SECURITY_RSAPARAMETERS;

			string rsaKeys = HttpContext.Current.Cache.Get(key) as string;
			if (rsaKeys == null || rsaKeys.Length == 0)
			{
				RSACryptoServiceProvider.UseMachineKeyStore = true;
				_rsa = new RSACryptoServiceProvider(1024);
				rsaParams = _rsa.ExportParameters(true);

				// The eight parameters are joined with '~' in a fixed order: D, DP, DQ, Exponent,
				// InverseQ, Modulus, P, Q. The split indices below rely on exactly this order.
				StringBuilder hexKeyString = new StringBuilder(2048);
				hexKeyString.Append(CommonFunc.ConvertBytesToHexString(rsaParams.D));
				hexKeyString.Append('~');
				hexKeyString.Append(CommonFunc.ConvertBytesToHexString(rsaParams.DP));
				hexKeyString.Append('~');
				hexKeyString.Append(CommonFunc.ConvertBytesToHexString(rsaParams.DQ));
				hexKeyString.Append('~');
				hexKeyString.Append(CommonFunc.ConvertBytesToHexString(rsaParams.Exponent));
				hexKeyString.Append('~');
				hexKeyString.Append(CommonFunc.ConvertBytesToHexString(rsaParams.InverseQ));
				hexKeyString.Append('~');
				hexKeyString.Append(CommonFunc.ConvertBytesToHexString(rsaParams.Modulus));
				hexKeyString.Append('~');
				hexKeyString.Append(CommonFunc.ConvertBytesToHexString(rsaParams.P));
				hexKeyString.Append('~');
				hexKeyString.Append(CommonFunc.ConvertBytesToHexString(rsaParams.Q));

				HttpContext.Current.Cache.Remove(key);
				HttpContext.Current.Cache.Add(key, hexKeyString.ToString(), null, Cache.NoAbsoluteExpiration, new TimeSpan(1, 0, 0, 0), CacheItemPriority.Default, null);
			}
			else if (_rsa == null)
			{
				// Rebuilds _rsa from the cached string only when the static field is still null;
				// an existing _rsa is reused as is.
				_rsa = new RSACryptoServiceProvider(1024);
				string[] keys = rsaKeys.Split('~');
				rsaParams.D =						CommonFunc.ConvertHexStringToBytes(keys[0]);
				rsaParams.DP =						CommonFunc.ConvertHexStringToBytes(keys[1]);
				rsaParams.DQ =						CommonFunc.ConvertHexStringToBytes(keys[2]);
				rsaParams.Exponent =				CommonFunc.ConvertHexStringToBytes(keys[3]);
				rsaParams.InverseQ =				CommonFunc.ConvertHexStringToBytes(keys[4]);
				rsaParams.Modulus =					CommonFunc.ConvertHexStringToBytes(keys[5]);
				rsaParams.P =						CommonFunc.ConvertHexStringToBytes(keys[6]);
				rsaParams.Q =						CommonFunc.ConvertHexStringToBytes(keys[7]);
				_rsa.ImportParameters(rsaParams);
			}

			return _rsa;
		}

		/// <summary>
		/// Exports only the public half of the shared pair and returns it as hex strings: exponent
		/// at index 0 and modulus at index 1.
		/// </summary>
		public static string[] GetPublicKey()
		{
            RSAParameters rsaParams = GetRSAParameters().ExportParameters(false);
			string[] publicKey = new string[2];
			publicKey[0] = CommonFunc.ConvertBytesToHexString(rsaParams.Exponent);
			publicKey[1] = CommonFunc.ConvertBytesToHexString(rsaParams.Modulus);

			return publicKey;
		}

		/// <summary>
		/// Encodes data as ASCII, so non-ASCII characters become '?', and encrypts with PKCS#1 v1.5
		/// padding (fOAEP false). With a 1024-bit key this allows at most 117 bytes of input. An
		/// empty string returns "" without encrypting.
		/// </summary>
		public static string AsymmetricEncryptString(string data, RSACryptoServiceProvider rsa)
		{
			if (data.Length == 0)
			{
				return "";
			}

			return CommonFunc.ConvertBytesToHexString(rsa.Encrypt(Encoding.ASCII.GetBytes(data), false));
		}

		public static string AsymmetricEncryptString(string data)
		{
			return AsymmetricEncryptString(data, GetRSAParameters());
		}

		/// <summary>
		/// Builds a public-only key from the given raw exponent and modulus bytes; if either is
		/// null it returns "" instead of encrypting.
		/// </summary>
		public static string AsymmetricEncryptString(string data, byte[] exponent, byte[] modulus)
		{
			if (exponent == null || modulus == null)
			{
				return "";
			}

			RSACryptoServiceProvider.UseMachineKeyStore = true;
			RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(1024);
			RSAParameters rsaParams = new RSAParameters();
			rsaParams.Exponent = exponent;
			rsaParams.Modulus = modulus;
			rsa.ImportParameters(rsaParams);

			return AsymmetricEncryptString(data, rsa);
		}

		/// <summary>
		/// Reverses AsymmetricEncryptString with the shared pair: hex to bytes, PKCS#1 v1.5
		/// decrypt, then ASCII. Input encrypted under an earlier key pair makes Decrypt throw.
		/// </summary>
		public static string AsymmetricDecryptString(string data)
		{
			if (data.Length == 0)
			{
				return "";
			}

			return Encoding.ASCII.GetString(GetRSAParameters().Decrypt(CommonFunc.ConvertHexStringToBytes(data), false));
		}

		/// <summary>
		/// Reads the authenticated principal's name, cast to GenericPrincipal for forms login and
		/// to WindowsPrincipal otherwise. Any exception, such as a failed cast, is swallowed and
		/// yields false with empty strings.
		/// </summary>
		public static bool GetCurrentUsername(out string domain, out string username)
		{
			bool foundUser = false;
			domain = "";
			username = "";

			#region Use forms based identity, fallback to windows NT identity
			try
			{
				string identityName = null;
				if (HttpContext.Current.Request.IsAuthenticated)
				{
					if (SecurePage.IsFormsLogin)
					{
						GenericPrincipal currentPrincipal = (GenericPrincipal)Thread.CurrentPrincipal;
						identityName = currentPrincipal.Identity.Name;
					}
					else
					{
						WindowsPrincipal currentPrincipal = (WindowsPrincipal)Thread.CurrentPrincipal;
						identityName = currentPrincipal.Identity.Name;
					}

					if (identityName != null)
					{
						// The name is split at the first backslash, so "DOM\alice" gives domain
						// "DOM" and username "alice". A name without a backslash returns false.
						int slashIndex = identityName.IndexOf('\\');
						if (slashIndex != -1)
						{
							domain = identityName.Substring(0, slashIndex);
							username = identityName.Substring(slashIndex + 1);
							foundUser = true;
						}
					}
				}
			}
			catch (Exception)
			{
			}

            #endregion
			return foundUser;
		}

		/// <summary>
		/// userUniqueID is not consulted: outside hosted mode every caller gets Administration, and
		/// in hosted mode Normal.
		/// </summary>
		public static PageAccessList GetAccessList(string userUniqueID)
		{
			if (!IsHostedExchange())
			{
				return PageAccessList.Administration;
			}
			else
			{
				return PageAccessList.Normal;
			}
		}

        
		/// <summary>
		/// bShallow false always reloads from the admin interface. Otherwise the cached list is
		/// used until its 10-minute sliding expiry.
		/// </summary>
		public static ADGroupList GetActiveDirectoryGroups(bool bShallow)
		{		
			string key = CACHEKEY_SECURITY;

			ADGroupList groups = HttpContext.Current.Cache.Get(key) as ADGroupList;
			if (groups == null || !bShallow)
			{
                
				groups = AdminInterfaceFactory.Current.GetActiveDirectoryGroups();
				HttpContext.Current.Cache.Remove(key);
				HttpContext.Current.Cache.Add(key, groups, null, Cache.NoAbsoluteExpiration, new TimeSpan(0, 0, 10, 0), CacheItemPriority.Default, null);
			}
			return groups;
		}
        
		/// <summary>
		/// Writes through first and then caches the same instance for 10 minutes; the ref parameter
		/// is not reassigned.
		/// </summary>
		public static void SetActiveDirectoryGroups(ref ADGroupList groups)
		{
			string key = CACHEKEY_SECURITY;

			AdminInterfaceFactory.Current.SetActiveDirectoryGroups(groups);

			HttpContext.Current.Cache.Remove(key);
            
			HttpContext.Current.Cache.Add(key, groups, null, Cache.NoAbsoluteExpiration, new TimeSpan(0, 0, 10, 0), CacheItemPriority.Default, null);
		}

		/// <summary>
		/// A null domain from the admin interface is not cached, so every call asks again until a
		/// value arrives; a value is kept for one sliding day.
		/// </summary>
		public static string DefaultDomain()
		{
			string key = CACHE_SECURITY_DEFAULTDOMAIN;
            
			string defaultDomain = HttpContext.Current.Cache.Get(key) as string;
			if (defaultDomain == null)
			{
				defaultDomain = AdminInterfaceFactory.Current.GetDefaultDomain();

				HttpContext.Current.Cache.Remove(key);
				if (defaultDomain != null)
				{
					HttpContext.Current.Cache.Add(key, defaultDomain, null, Cache.NoAbsoluteExpiration, new TimeSpan(1, 0, 0, 0), CacheItemPriority.Default, null);
				}
			}
			return defaultDomain;
		}
		#endregion

		#region Toolbar
		/// <summary>
		/// The key is per user group, so group 5 reads "SEMTOOLBAR_IMAGE_5". On a miss the image is
		/// fetched from the admin interface but not stored; only SetToolbarImage caches it.
		/// </summary>
		public static byte[] GetSEMToolbarImage(int userGroupID)
		{
			string key = CACHE_SEMTOOLBAR_IMAGE_KEY + "_" + userGroupID;

			byte[] toolbarImage = HttpContext.Current.Cache.Get(key) as byte[];
			if (toolbarImage == null)
			{
				toolbarImage = AdminInterfaceFactory.Current.GetSEMToolbarImage(userGroupID);
			}

			return toolbarImage;
		}

		/// <summary>
		/// After writing through, a null image only evicts the cached entry, while non-null data is
		/// cached for one sliding hour.
		/// </summary>
		public static void SetToolbarImage(byte[] data, int userGroupID)
		{
			string key = CACHE_SEMTOOLBAR_IMAGE_KEY + "_" + userGroupID;

			AdminInterfaceFactory.Current.SetSEMToolbarImage(data, userGroupID);

			HttpContext.Current.Cache.Remove(key);
			if (data != null)
			{
				HttpContext.Current.Cache.Add(key, data, null, Cache.NoAbsoluteExpiration, new TimeSpan(0, 1, 0, 0), CacheItemPriority.Default, null);
			}
		}
		#endregion

		#region Cache
		/// <summary>
		/// Clears the local web cache first and then asks the admin interface to clear its own
		/// cache.
		/// </summary>
		public static void ClearCache()
		{
			// Clear this cache
			ClearWebCache();

			// Clear remote cache
			AdminInterfaceFactory.Current.ClearCache();
		}
        
		public static void ClearCache(string cacheKey)
		{
			// Clear this cache
			HttpContext.Current.Cache.Remove(cacheKey);
		}

		/// <summary>
		/// Keys are collected first and removed afterwards, so the cache is not changed while it is
		/// being enumerated. Keys starting with "_menuPanel" are kept.
		/// </summary>
		public static void ClearWebCache()
		{
			StringCollection cachedKeys = new StringCollection();
			// put all cachekeys in collection
			IDictionaryEnumerator numerator = HttpContext.Current.Cache.GetEnumerator();
			while (numerator.MoveNext())
			{
				// we should not remove the menu panel. it doesnt change
				if (!numerator.Key.ToString().StartsWith("_menuPanel"))
				{
					cachedKeys.Add(numerator.Key.ToString());
				}
			}

			foreach (string key in cachedKeys)
			{
				HttpContext.Current.Cache.Remove(key);
			}
		}
		#endregion

		#region Hosted Exchange
		/// <summary>
		/// The answer from the admin interface is cached for one sliding day. If the call throws,
		/// false is returned and nothing is cached, so the next call tries again.
		/// </summary>
		public static bool IsHostedExchange()
		{
			bool isHostedExchange = false;
			string key = CACHE_HOSTED_ISHOSTEDEXCHANGE;

			object data = HttpContext.Current.Cache.Get(key);
			if (data == null)
			{
				try
				{
					isHostedExchange = AdminInterfaceFactory.Current.IsHostedExchange();
					HttpContext.Current.Cache.Remove(key);
					HttpContext.Current.Cache.Add(key, isHostedExchange, null, Cache.NoAbsoluteExpiration, new TimeSpan(1, 0, 0, 0), CacheItemPriority.Default, null);
				}
				catch (Exception)
				{
					HttpContext.Current.Cache.Remove(key);
					isHostedExchange = false;
				}
			}
			else
			{
				isHostedExchange = Convert.ToBoolean(data);
			}
			return isHostedExchange;
		}

		public static string GetUserUniqueID()
		{
			string uniqueID = null;
			try
			{
				if (HttpContext.Current.Request.IsAuthenticated)
				{
					if (SecurePage.IsFormsLogin)
					{
						HttpCookie cookie = HttpContext.Current.Request.Cookies[FormsAuthentication.FormsCookieName];
						if (cookie != null)
						{
							FormsAuthenticationTicket ticket = null;
							if ((ticket = FormsAuthentication.Decrypt(cookie.Value)) != null)
							{
								string userData = ticket.UserData;
								if (userData != null && userData.Length != 0)
								{
									// The user data is parsed as a query string, so
									// "UniqueID=abc&x=1" yields "abc"; the loop stops at the first
									// UniqueID key.
									NameValueCollection queryStringCol = CommonFunc.QueryStringToNameValueCollection(userData);
									foreach (string queryStringKey in queryStringCol.AllKeys)
									{
										if (queryStringKey == "UniqueID")
										{
											uniqueID = queryStringCol[queryStringKey];
											break;
										}
									}
								}
							}
						}
					}
					else
					{
						string domain, username;
						if (GetCurrentUsername(out domain, out username))
						{
							Microsoft.COM.ActiveDS.NameTranslate iadstran = new Microsoft.COM.ActiveDS.NameTranslateClass();
							iadstran.Init(3, "");
							iadstran.Set(3, domain+"\\"+username);
							// The translated name is parsed as a Guid, and its byte array is
							// turned into an octet string, the same form used as the user map's
							// key.
							uniqueID = CommonFunc.ConvertToOctetString(new Guid(iadstran.Get(7)).ToByteArray());
							iadstran=null;
						}
					}
				}
			}
			catch (Exception)
			{
				uniqueID = null;
			}
			return uniqueID;
		}

		/// <summary>
		/// Returns -1 when no unique ID can be found for the current request.
		/// </summary>
		public static int GetUserGroupID()
		{
			string uniqueID = GetUserUniqueID();
			if (uniqueID != null)
			{
				return GetUserGroupID(uniqueID);
			}
			return -1;
		}

		/// <summary>
		/// Only hosted mode maps users to groups; otherwise the result is -1. The cached map is
		/// tried first, and on a miss it is rebuilt from a force-refreshed user list, which handles
		/// newly added users. Exceptions, including a null map, are swallowed and give -1.
		/// </summary>
		public static int GetUserGroupID(string uniqueID)
		{
			int userGroupID = -1;
	
			if (IsHostedExchange())
			{
				try
				{
					Hashtable hash = GetUserUserGroupIDs(true);
					if (hash.ContainsKey(uniqueID))
					{
						return Convert.ToInt32(hash[uniqueID]);
					}
					else
					{
						hash = GetUserUserGroupIDs(false);
						if (hash.ContainsKey(uniqueID))
						{
							return Convert.ToInt32(hash[uniqueID]);
						}
					}
				}
				catch (Exception)
				{
				}
			}
			return userGroupID;
		}

		/// <summary>
		/// shallow false always reloads from the admin interface. The result is cached for one
		/// sliding day.
		/// </summary>
		public static UserGroupListEx GetUserGroups(bool shallow)
		{
			string key = CACHE_HOSTED_USERGROUPS;

			UserGroupListEx userGroups = HttpContext.Current.Cache.Get(key) as UserGroupListEx;
			if (!shallow || userGroups == null)
			{
				userGroups = AdminInterfaceFactory.Current.GetUserGroups();

				HttpContext.Current.Cache.Remove(key);
				HttpContext.Current.Cache.Add(key, userGroups, null, Cache.NoAbsoluteExpiration, new TimeSpan(1, 0, 0, 0), CacheItemPriority.Default, null);	
			}
			return userGroups;
		}

		public static void SetUserGroups(UserGroupListEx userGroups)
		{
			string key = CACHE_HOSTED_USERGROUPS;

			AdminInterfaceFactory.Current.SetUserGroups(userGroups);

			HttpContext.Current.Cache.Remove(key);
			HttpContext.Current.Cache.Add(key, userGroups, null, Cache.NoAbsoluteExpiration, new TimeSpan(1, 0, 0, 0), CacheItemPriority.Default, null);

			// Remove Userlist cache as the userGroups data might be used in mailbox configuration
			HttpContext.Current.Cache.Remove(CACHEKEY_MAILBOXES_USERLIST);	
		}

		/// <summary>
		/// Maps each user's UID string to its UserGroupID from the "User" table and caches the map
		/// for one sliding day. A non-shallow call force-refreshes the user list before rebuilding.
		/// The result is null when nothing was cached and no list came back, or when an exception
		/// occurs.
		/// </summary>
		private static Hashtable GetUserUserGroupIDs(bool shallow)
		{
			Hashtable hash = null;
			try
			{
				string key = CACHE_HOSTED_USER_USERGROUPIDS;
				hash = HttpContext.Current.Cache.Get(key) as Hashtable;
				if (hash == null || !shallow)
				{
					DataSet userList = GetUserList(shallow, !shallow);
					if (userList != null)
					{
						hash = new Hashtable();
						DataTable userTable = userList.Tables["User"];
						foreach (DataRow row in userTable.Rows)
						{
							// Indexer assignment means a duplicate UID keeps the group of its last
							// row.
							hash[Convert.ToString(row["UID"])] = Convert.ToInt32(row["UserGroupID"]);
						}

						HttpContext.Current.Cache.Remove(key);
						HttpContext.Current.Cache.Add(key, hash, null, Cache.NoAbsoluteExpiration, new TimeSpan(1, 0, 0, 0), CacheItemPriority.Default, null);
					}
				}
			}
			catch (Exception)
			{
			}
			return hash;
		}
		#endregion


		#region RSS

		/// <summary>
		/// The registry "url" value, when present, replaces the built-in feed address.
		/// </summary>
		public static string GetRSSUrl()
		{
			string url = "http://download.vendor.example/download/enterprise/semrss.xml";
			RegistryKey regKey = Registry.LocalMachine.OpenSubKey("Software\\PellaLor\\Enterprise\\Settings\\News");
			if (regKey != null)
			{
				url = regKey.GetValue("url", url).ToString();
				regKey.Close();
				regKey = null;
			}
			return url;
		}

		public static string GetRSSContents()
		{
			return GetRSSContents(GetRSSUrl());
		}

		/// <summary>
		/// The HTML is cached per URL for six sliding hours.
		/// </summary>
		public static string GetRSSContents(string url)
		{
			string cacheKey = CACHEKEY_RSSFEED + "_" + url;
			string rssFeedHtml = HttpContext.Current.Cache.Get(cacheKey) as string;
			if (rssFeedHtml == null)
			{
				try
				{
					RssReader reader = new RssReader();
					RssFeed feed = reader.Retrieve(url);
					// The feed is rendered through the item template. An anchor whose href is
					// empty or "#" is then stripped down to its text, so <a href="#">Read</a>
					// becomes "Read", and the bracketed category tags are replaced with images.
					rssFeedHtml = RssReader.CreateHtml(feed, "%Items%", "<p><div id=\"%category%\"><div id=\"rssitem\"><div id=\"rssitemTitle\">[%category%]&nbsp;&nbsp;<a href=\"%Link%\">%Title%</a>&nbsp;&nbsp;&nbsp;%Pubdate%</div><div id=\"rssitemDescription\">%Description%</div></div></div></p>",
						"",
						50);

					// Make sure links with an empty or anchor-only target are removed
					rssFeedHtml = Regex.Replace(rssFeedHtml, @"(?:<a\s*href\s*=\s*\""\#?\"".*?>)(.*?)(?:</a>)", "$1", RegexOptions.Compiled);

					// Make sure images are the show
					rssFeedHtml = rssFeedHtml.Replace("[Release]", "<img src=\"images/release.gif\" border=\"0\" alt=\"Release\">");
					rssFeedHtml = rssFeedHtml.Replace("[Beta]", "<img src=\"images/beta.gif\" border=\"0\" alt=\"Beta\">");
					rssFeedHtml = rssFeedHtml.Replace("[Development]", "<img src=\"images/development.gif\" border=\"0\" alt=\"Development\">");
					rssFeedHtml = rssFeedHtml.Replace("[Toolbar]", "<img src=\"images/toolbar.gif\" border=\"0\" alt=\"Toolbar\">");
					rssFeedHtml = rssFeedHtml.Replace("[Bugs]", "<img src=\"images/bug.gif\" border=\"0\" alt=\"Bugs\">");

					// Only a successful render is cached; any failure returns "" and the next call
					// retries.
					HttpContext.Current.Cache.Add(cacheKey, rssFeedHtml, null, Cache.NoAbsoluteExpiration, new TimeSpan(0, 6, 0, 0), CacheItemPriority.Default, null);
				}
				catch
				{
					rssFeedHtml = "";					
				}
			}

			return rssFeedHtml;
		}

		/// <summary>
		/// The registry "url" value, when present, replaces the built-in help address.
		/// </summary>
		public static string GetHelpUrl()
		{
			string helpUrl = "http://www.vendor.example/enterprise/permlink.aspx";
			RegistryKey regKey = Registry.LocalMachine.OpenSubKey("Software\\PellaLor\\Enterprise\\Settings\\Help");
			if (regKey != null)
			{
				helpUrl = regKey.GetValue("url", helpUrl).ToString();
				regKey.Close();
				regKey = null;
			}
			return helpUrl;
		}

		#endregion
		
		#region 3.3 feature: Integration with SEM

		/// <summary>
		/// The registry flag is read once and kept in _is64Bit as 1 or 0. While the settings key is
		/// missing, the field stays -1, so the property returns false and reads the registry again
		/// on each call.
		/// </summary>
		public static bool Is64Bit
		{
			get
			{
				if (_is64Bit == -1)
				{
					RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\PellaLor\Enterprise\Settings");
					if (key != null)
					{
						_is64Bit = Convert.ToBoolean(key.GetValue("Is64Bit", false)) ? 1 : 0;
						key.Close();
						key = null;
					}
				}
				return _is64Bit == 1;
			}
		}
		#endregion

		#region 3.4 feature: .Net framework 2
		/// <summary>
		/// -1 means not read yet; 1 and 0 hold the cached answer.
		/// </summary>
		private static int _isNET20 = -1;

		/// <summary>
		/// True only when GetFrameworkVersion returns exactly "2.0"; the answer is computed once
		/// and then kept for the application domain.
		/// </summary>
		public static bool IsNET20
		{
			get
			{
				if (_isNET20 == -1)
				{
					_isNET20 = GetFrameworkVersion() == "2.0" ? 1 : 0;
				}
				return _isNET20 == 1;
			}
		}

		/// <summary>
		/// Reads FrameworkVersion from the installation registry key, falling back to "1.1" when
		/// the key or value is missing.
		/// </summary>
		public static string GetFrameworkVersion()
		{
			string frameworkVersion = "1.1";
			RegistryKey regKey = Registry.LocalMachine.OpenSubKey("Software\\PellaLor\\Installation");
			if (regKey != null)
			{
				frameworkVersion = Convert.ToString(regKey.GetValue("FrameworkVersion", frameworkVersion));
				regKey.Close();
				regKey = null;
			}
			return frameworkVersion;
		}
		#endregion
        /// <summary>
        /// Tri-state cache for Is64Bit: -1 not read, 1 true, 0 false.
        /// </summary>
        private static int _is64Bit = -1;

        /// <summary>
        /// Shared RSA pair created or rebuilt by GetRSAParameters and used by every request in the
        /// application domain.
        /// </summary>
        private static RSACryptoServiceProvider _rsa = null;
	}
}
