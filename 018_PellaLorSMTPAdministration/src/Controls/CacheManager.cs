using System;
using System.Web;
using System.Web.Caching;

using PellaLor.Common.Datatypes;
using PellaLor.Common.License;
using PellaLor.Common.Net.Distributed.Messaging;
using PellaLor.Common.Net.Rss;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Policy.Settings;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.Web.Controls.WebServices;
using PellaLor.SMTP.Data.Schemas;
using PellaLor.SMTP.Net;
using PellaLor.SMTP.UserDirectory;

namespace PellaLor.SMTP.Administration
{
	/// <summary>
	/// The site's cache of what it asks the SMTP service for (SMTPAdministrationFactory): each list is kept in the web
	/// cache for an hour after its last use. A "shallow" read takes the cached list where there is one; otherwise the
	/// list is asked for anew. Every change is handed to the service and drops the cached list.
	/// </summary>
	internal static class CacheManager
	{
		private const string CACHEKEY_USERGROUPLIST = "USERGROUPLIST";
		private const string CACHEKEY_USERLIST = "USERLIST";
		private const string CACHEKEY_LICENSEDATA = "LICENSEDATA";
		private const string CACHEKEY_INSTALLATIONDETAILS = "INSTALLATIONDETAILS";
		private const string CACHEKEY_POLICYLIST = "POLICYLIST";
		private const string CACHEKEY_ROUTINGLIST = "ROUTINGLIST";
		private const string CACHEKEY_DOMAINLIST = "DOMAINLIST";
		private const string CACHEKEY_NOTIFICATIONLIST = "NOTIFICATIONLIST";
		private const string CACHEKEY_UPDATESETTINGS = "UPDATESETTINGS";
		private const string CACHEKEY_GRIDSETTINGS = "GRIDSETTINGS";
		private const string CACHEKEY_USERDIR_SETTINGS = "USERDIRSETTINGS";
		private const string CACHEKEY_WEBSERVICESECURITY = "WEBSERVICESECURITY";
		private const string CACHEKEY_WEBSERVICEMETHODS = "WEBSERVICEMETHODS";
		private const string CACHEKEY_LATESTNEWS = "LATESTNEWS:";

		private static readonly TimeSpan CACHE_TIME = new TimeSpan(1, 0, 0);

		private static bool _isUpdateInProgress;

		/// <summary>
		/// Set while an update the site started runs (the update dialog and the update's progress handler).
		/// </summary>
		public static bool IsUpdateInProgress
		{
			get { return _isUpdateInProgress; }
			set { _isUpdateInProgress = value; }
		}

		private static T Get<T>(bool shallow, string cacheKey, Func<T> retrieve) where T : class
		{
			if (shallow)
			{
				T cached = HttpContext.Current.Cache[cacheKey] as T;
				if (cached != null)
					return cached;
			}
			T data = retrieve();
			if (data != null)
			{
				AddToCache(cacheKey, data, CACHE_TIME);
			}
			return data;
		}

		private static void AddToCache(string cacheKey, object data, TimeSpan slidingExpiration)
		{
			ClearCacheKey(cacheKey);
			HttpContext.Current.Cache.Add(cacheKey, data, null, Cache.NoAbsoluteExpiration, slidingExpiration, CacheItemPriority.Normal, null);
		}

		/// <summary>
		/// Keeps the data under the key until the given time.
		/// </summary>
		public static void AddToCache(string cacheKey, object data, DateTime timeout)
		{
			ClearCacheKey(cacheKey);
			HttpContext.Current.Cache.Add(cacheKey, data, null, timeout, Cache.NoSlidingExpiration, CacheItemPriority.Normal, null);
		}

		private static void ClearCacheKey(string cacheKey)
		{
			HttpContext.Current.Cache.Remove(cacheKey);
		}

		/// <summary>
		/// Drops every cached list of the site and asks the service to drop its own.
		/// </summary>
		public static void ClearCache()
		{
			SMTPAdministrationFactory.Current.ClearCache();
			foreach (System.Collections.DictionaryEntry entry in HttpContext.Current.Cache)
			{
				HttpContext.Current.Cache.Remove((string)entry.Key);
			}
		}

		public static InstallationDetailsEx GetInstallationDetails()
		{
			return GetInstallationDetails(true);
		}

		public static InstallationDetailsEx GetInstallationDetails(bool shallow)
		{
			return Get(shallow, CACHEKEY_INSTALLATIONDETAILS, SMTPAdministrationFactory.Current.GetInstallationDetails);
		}

		public static void ClearInstallationDetails()
		{
			ClearCacheKey(CACHEKEY_INSTALLATIONDETAILS);
		}

		public static IUsergroupList GetUsergroups()
		{
			return GetUsergroups(true);
		}

		public static IUsergroupList GetUsergroups(bool shallow)
		{
			return Get(shallow, CACHEKEY_USERGROUPLIST, SMTPAdministrationFactory.Current.GetUsergroups);
		}

		public static void ClearUsergroups()
		{
			ClearCacheKey(CACHEKEY_USERGROUPLIST);
		}

		public static PluginUserList GetUserList()
		{
			return GetUserList(true);
		}

		public static PluginUserList GetUserList(bool shallow)
		{
			return Get(shallow, CACHEKEY_USERLIST, SMTPAdministrationFactory.Current.GetUserList);
		}

		public static void SetUserList(PluginUserList list)
		{
			SetUserList(list, true);
		}

		/// <summary>
		/// Saves the users in the service; the cached list is dropped unless the caller keeps it.
		/// </summary>
		public static void SetUserList(PluginUserList list, bool clearCache)
		{
			SMTPAdministrationFactory.Current.SetUserList(list);
			if (clearCache)
			{
				ClearUserList();
			}
		}

		public static void ClearUserList()
		{
			ClearCacheKey(CACHEKEY_USERLIST);
		}

		/// <summary>
		/// The licence data of the whole solution.
		/// </summary>
		public static LicenseDataList GetLicenseData(bool shallow)
		{
			return Get(shallow, CACHEKEY_LICENSEDATA, SMTPAdministrationFactory.Current.GetLicenseData);
		}

		/// <summary>
		/// The licence data of a usergroup.
		/// </summary>
		public static LicenseDataList GetLicenseData(bool shallow, Guid usergroupID)
		{
			return Get(shallow, CACHEKEY_LICENSEDATA + ":" + usergroupID, delegate { return SMTPAdministrationFactory.Current.GetLicenseData(usergroupID); });
		}

		public static void ClearLicenseData()
		{
			ClearCacheKey(CACHEKEY_LICENSEDATA);
		}

		public static void ClearLicenseData(Guid usergroupID)
		{
			ClearCacheKey(CACHEKEY_LICENSEDATA + ":" + usergroupID);
		}

		/// <summary>
		/// Drops the licence data of the solution and of every usergroup.
		/// </summary>
		public static void ClearAllLicenseData()
		{
			foreach (System.Collections.DictionaryEntry entry in HttpContext.Current.Cache)
			{
				if (((string)entry.Key).StartsWith(CACHEKEY_LICENSEDATA, StringComparison.Ordinal))
				{
					HttpContext.Current.Cache.Remove((string)entry.Key);
				}
			}
		}

		public static PolicySettingsListEx GetPolicyList()
		{
			return GetPolicyList(true);
		}

		public static PolicySettingsListEx GetPolicyList(bool shallow)
		{
			return Get(shallow, CACHEKEY_POLICYLIST, SMTPAdministrationFactory.Current.GetPolicyList);
		}

		public static void ClearPolicyList()
		{
			ClearCacheKey(CACHEKEY_POLICYLIST);
		}

		public static void SetPolicyFilterOrder(Guid policyGuid, Guid[] mailFilterOrder)
		{
			SMTPAdministrationFactory.Current.SetMailFilterOrder(policyGuid, mailFilterOrder);
			ClearPolicyList();
		}

		public static RoutingList GetRoutingList(bool shallow)
		{
			return Get(shallow, CACHEKEY_ROUTINGLIST, delegate { return SMTPAdministrationFactory.Current.GetRoutingList() as RoutingList; });
		}

		public static void SetRoutingList(RoutingList list)
		{
			SMTPAdministrationFactory.Current.SetRoutingList(list);
			ClearRoutingList();
		}

		public static void ClearRoutingList()
		{
			ClearCacheKey(CACHEKEY_ROUTINGLIST);
		}

		public static IDomainDirectory GetDomainList()
		{
			return GetDomainList(true);
		}

		public static IDomainDirectory GetDomainList(bool shallow)
		{
			return Get(shallow, CACHEKEY_DOMAINLIST, SMTPAdministrationFactory.Current.GetDomainDirectory);
		}

		public static void ClearDomainList()
		{
			ClearCacheKey(CACHEKEY_DOMAINLIST);
		}

		public static NotificationListEx GetNotificationList(bool shallow)
		{
			return Get(shallow, CACHEKEY_NOTIFICATIONLIST, SMTPAdministrationFactory.Current.GetNotificationList);
		}

		public static void SetNotificationList(NotificationListEx list)
		{
			SMTPAdministrationFactory.Current.SetNotificationList(list);
			ClearNotificationList();
		}

		public static void ClearNotificationList()
		{
			ClearCacheKey(CACHEKEY_NOTIFICATIONLIST);
		}

		public static PellaLor.Common.Update.UpdateManagerService.UpdateSettings GetUpdateManagerSettings(bool shallow)
		{
			return Get(shallow, CACHEKEY_UPDATESETTINGS, delegate { return SMTPAdministrationFactory.Current.GetUpdateManagerSettings() as PellaLor.Common.Update.UpdateManagerService.UpdateSettings; });
		}

		public static void SetUpdateManagerSettings(PellaLor.Common.Update.UpdateManagerService.UpdateSettings settings)
		{
			SMTPAdministrationFactory.Current.SetUpdateManagerSettings(settings);
			ClearCacheKey(CACHEKEY_UPDATESETTINGS);
		}

		public static DistributedServerConfigurationSetting GetClusterConfiguration(bool shallow)
		{
			return Get(shallow, CACHEKEY_GRIDSETTINGS, delegate { return SMTPAdministrationFactory.Current.GetClusterConfiguration() as DistributedServerConfigurationSetting; });
		}

		public static ISettings GetUserDirectorySettings(bool shallow)
		{
			return Get(shallow, CACHEKEY_USERDIR_SETTINGS, SMTPAdministrationFactory.Current.GetUserDirectorySettings);
		}

		public static WebServiceSecuritySettingsList GetWebServiceSecuritySettingsList(bool shallow)
		{
			return Get(shallow, CACHEKEY_WEBSERVICESECURITY, SMTPAdministrationFactory.Current.GetWebServiceSecuritySettings);
		}

		/// <summary>
		/// The web services' methods and the text IDs of their descriptions; reload asks the service to read them anew.
		/// </summary>
		public static Triplet<string, string, int>[] GetWebserviceMethodDescription(bool shallow, bool reload)
		{
			return Get(shallow && !reload, CACHEKEY_WEBSERVICEMETHODS, delegate { return SMTPAdministrationFactory.Current.GetWebserviceMethodDescription(reload); });
		}

		/// <summary>
		/// The latest news of the language (their items and the feed's address), kept for six hours; null when the service
		/// has none.
		/// </summary>
		public static IPair<IRssItemList, string> GetLatestNews(bool shallow, int languageID)
		{
			string cacheKey = CACHEKEY_LATESTNEWS + languageID;
			if (shallow && HttpContext.Current.Cache[cacheKey] != null)
			{
				return HttpContext.Current.Cache[cacheKey] as IPair<IRssItemList, string>;
			}
			IRssItemList rssItemList;
			string rssUri;
			if (SMTPAdministrationFactory.Current.GetLatestNews(languageID, out rssItemList, out rssUri))
			{
				IPair<IRssItemList, string> latestNews = new Pair<IRssItemList, string>(rssItemList, rssUri);
				AddToCache(cacheKey, latestNews, new TimeSpan(6, 0, 0));
				return latestNews;
			}
			return null;
		}
	}
}
