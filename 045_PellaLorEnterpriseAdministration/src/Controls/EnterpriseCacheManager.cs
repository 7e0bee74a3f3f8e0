/*
 * Keeps the administration web frontend's copies of backend data (user groups, users, licenses,
 * policies, news, notifications, update and cluster settings, statistics) in the ASP.NET cache so
 * pages do not query the backend on every request. Most getters follow one pattern: when shallow
 * is true, return the cached value if present; otherwise fetch through
 * ClientAdministrationFactory, remove the old key, and add the new value with a sliding timeout.
 * Setters write to the backend first and then drop the key, so the next getter reloads it.
 * Statistics entries use short absolute timeouts and per-key locks so concurrent requests share a
 * single backend fetch. Loading the policy list also rebuilds the per-group license-type
 * dictionary.
 */
using System;
using System.Web;
using System.Web.Caching;
using System.Collections;
using System.Collections.Generic;

using PellaLor.Common;
using PellaLor.Common.License;
using PellaLor.Common.Net.Rss;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.Policy.Settings;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Web.Administration.Client;
using PellaLor.Common.Net.Distributed.Messaging;

using PellaLor.Enterprise.Data;
using PellaLor.Enterprise.UserDirectory;
using PellaLor.Enterprise.Data.Statistics;
using PellaLor.Enterprise.Platform.MicrosoftUpdate;
using PellaLor.Enterprise.Plugin.v1.Client.Service.NotificationManager;

namespace PellaLor.Enterprise.Administration.Controls {
    /// <summary>
    /// Web frontend cache manager. Time limited entries are stored through the plugin cache manager helpers (AddToCache and GetFromCache),
    /// the other entries are stored directly in the web cache with a sliding timeout.
    /// 
    /// Cache keys:
    /// - CACHEKEY_USERGROUPLIST : IUsergroupList (list of all user groups). 1h timeout. Use ClearUsergroups() to clear.
    /// - CACHEKEY_MAILBOXES_USERLIST : versioned PluginUserList (list of users / mailboxes). 1h timeout. Use ClearUserList() to clear.
    /// - CACHEKEY_LICENSEDATA : LicenseDataList (license key details, globally or per user group). 1h timeout. Use ClearLicenseData() to clear.
    /// - CACHEKEY_INSTALLATIONDETAILSLIST : InstallationDetails (installation details). 1h timeout. Use ClearInstallationDetails() to clear.
    /// - CACHEKEY_LICENSEKEYTYPESREQUIRED : Dictionary&lt;Guid,MailFilterLicenseTypeRequiredEnum&gt; (license types required by the mail filters of each user group), rebuilt whenever the policy list is loaded.
    /// - CACHEKEY_POLICYLIST : PolicySettingsListEx (list of all policies, both per user group and global). 1h timeout. Use ClearPolicyList() to clear.
    /// - CACHEKEY_LATESTNEWS : latest news per language. 6h timeout. Use ClearLatestNews() to clear.
    /// - CACHEKEY_NOTIFICATONLIST : NotificationList (notification settings). 1h timeout. Use ClearNotificationList() to clear.
    /// - CACHEKEY_UPDATESETTINGS : UpdateSettings (automatic software and license update settings). 1h timeout. Use ClearUpdateManagerSettings() to clear.
    /// - CACHEKEY_GRIDSETTINGS : DistributedServerConfigurationSetting (cluster configuration). 1h timeout. Use ClearClusterConfiguration() to clear.
    /// - CACHEKEY_USERDIR_SETTINGS : user directory settings. Use ClearUserDirectorySettings() to clear.
    /// - CACHEKEY_WINDOWS_UPDATE_ENTRIES : WindowsUpdateEntryList (pending Windows Updates detected on server). 24h timeout. Use ClearWindowsUpdateEntryList() to clear.
    /// - CACHEKEY_GLOBALCOMMUNITYSTATISTICS : GlobalCommunityStatisticsContainer (global community statistics). 30 minutes timeout.
    /// </summary>
    internal static class EnterpriseCacheManager {
        #region Syncronization objectsObject
        /// <summary>
        /// Process-wide lock. GetPeriodStatistics uses it only to create per-key lock objects, and
        /// GetGlobalCommunityStatistics uses it around the whole fetch.
        /// </summary>
        public static readonly object SyncObject = new object ();
        #endregion

        #region Implementation
        /// <summary>
        /// Wraps a cached value with a sequence number, so callers can tell whether a cached user
        /// list was reloaded since they last read it. The counter is static in a generic class, so
        /// each closed type such as VersionNumberedCacheEntry&lt;PluginUserList&gt; has its own
        /// sequence.
        /// </summary>
        public sealed class VersionNumberedCacheEntry<T> {
            static int _versionNumberCounter = 0;

            internal readonly int VersionNumber;
            internal readonly T Data;
            internal VersionNumberedCacheEntry (T data) {
                Data=data;
                // Interlocked.Increment keeps numbers unique across request threads; the first
                // entry created for a given T gets 1.
                VersionNumber=System.Threading.Interlocked.Increment (ref _versionNumberCounter);
            }
        }
        #endregion

        /* Shared cache key */
        private const string CACHEKEY_USERGROUPLIST = "USERGROUPLIST";
        private const string CACHEKEY_MAILBOXES_USERLIST = "MAILBOXES_USERLIST";
        private const string CACHEKEY_LICENSEDATA = "LICENSEDATA";
        private const string CACHEKEY_INSTALLATIONDETAILSLIST = "INSTALLATIONDETAILSLIST";
        /// <summary>
        /// This key is never cleared directly; UpdateMailFilterLicenseTypeRequired replaces it
        /// whenever the policy list is loaded from the backend.
        /// </summary>
        private const string CACHEKEY_LICENSEKEYTYPESREQUIRED = "LICENSEKEYTYPESREQUIRED";
        private const string CACHEKEY_POLICYLIST = "POLICYLIST";
        private const string CACHEKEY_LATESTNEWS = "LATESTNEWS";
        private const string CACHEKEY_NOTIFICATONLIST = "NOTIFICATIONLIST";
        private const string CACHEKEY_UPDATESETTINGS = "UPDATESETTINGS";
        private const string CACHEKEY_GRIDSETTINGS = "GRIDSETTINGS";
        private const string CACHEKEY_USERDIR_SETTINGS = "USERDIRSETTINGS";
        private const string CACHEKEY_WINDOWS_UPDATE_ENTRIES = "WINUPDATEENTRIES";
        private const string CACHEKEY_GLOBALCOMMUNITYSTATISTICS = "GLOBALCOMMUNITYSTATISTICS";

        /// <summary>
        /// Returns null for an absent key, and every caller here treats that as a cache miss.
        /// </summary>
        public static object GetFromCache (string cacheKey) {
            return PellaLor.Common.Plugin.v1.Client.Web.Controls.PluginCacheManager.GetFromCache (cacheKey);
        }

        /// <summary>
        /// Every removal in this class goes through this call, including removal of entries added
        /// directly to HttpContext.Current.Cache.
        /// </summary>
        public static void ClearCacheKey (string cacheKey) {
            PellaLor.Common.Plugin.v1.Client.Web.Controls.PluginCacheManager.ClearCacheKey (cacheKey);
        }

        /// <summary>
        /// Unlike the sliding TimeSpan used with HttpContext.Current.Cache.Add, the timeout here is
        /// an absolute point in time.
        /// </summary>
        public static void AddToCache (string cacheKey, object data, DateTime timeout) {
            PellaLor.Common.Plugin.v1.Client.Web.Controls.PluginCacheManager.AddToCache (cacheKey, data, timeout);
        }

        /// <summary>
        /// Returns null when the key is missing or holds another type; it never falls back to the
        /// backend.
        /// </summary>
        public static PeriodStatisticsList GetPeriodStatistics (string cacheID) {
            return GetFromCache(cacheID) as PeriodStatisticsList;
        }

        public static PeriodStatisticsList GetPeriodStatistics (DateTime startTime, DateTime endTime, Guid usergroupID, Guid policyGuid, Guid uniqueUserID, MailDirectionEnum mailDirection, TimeZoneEx timeZone) {
            // A null cacheID makes the full overload build the key from the query parameters.
            return GetPeriodStatistics (null, startTime, endTime, usergroupID, policyGuid, uniqueUserID, mailDirection, timeZone);
        }

        public static PeriodStatisticsList GetPeriodStatistics (string cacheID, DateTime startTime, DateTime endTime, Guid usergroupID, Guid policyGuid, Guid uniqueUserID, MailDirectionEnum mailDirection, TimeZoneEx timeZone) {
            long startFileTime;
            long endFileTime;

            if (string.IsNullOrEmpty (cacheID)) {
                // An unset DateTime.MinValue bound becomes long.MinValue or long.MaxValue, so an
                // open range still gives a stable key. With both bounds unset the key starts
                // "-9223372036854775808&9223372036854775807&-2147483648&".
                startFileTime = (startTime != DateTime.MinValue) ? Conversion.ToFileTimeUtc (startTime) : long.MinValue;
                endFileTime = (endTime != DateTime.MinValue) ? Conversion.ToFileTimeUtc (endTime) : long.MaxValue;

                // The time zone type is part of the key because cached results are already
                // shifted, and lists for different zones must not be shared.
                cacheID = startFileTime + "&" + endFileTime + "&" + Int32.MinValue + "&"
                    + usergroupID + "&" + uniqueUserID + "&" + policyGuid + "&" + (int)mailDirection + "&" + (int)timeZone.TimeZoneType;
            }

            PeriodStatisticsList sl = GetFromCache (cacheID) as PeriodStatisticsList;

            if (sl == null) {
                // Each statistics key gets its own lock object, stored in the cache under the key
                // plus "SyncObject", so fetches for different queries do not block one another.
                string syncObjectCacheID = cacheID + "SyncObject"; 
                object syncCache = GetFromCache (syncObjectCacheID);

                if (syncCache == null) {
                    // The global lock only guards creating the per-key lock object. The re-read
                    // inside it stops two threads from storing different lock objects for the same
                    // key.
                    lock ( SyncObject ) {
                        syncCache = GetFromCache (syncObjectCacheID);

                        if (syncCache == null) {
                            syncCache = new object ();

                            // The lock object lives 20 seconds, longer than the 10-second data
                            // entry, so waiting threads still find the same lock when the data
                            // expires.
                            AddToCache (syncObjectCacheID, syncCache, DateTime.Now.AddSeconds (20));
                        }
                    }
                }

                // Only one thread per key reaches the backend. The others wait here, then the
                // re-check below finds the list that thread cached.
                lock ( syncCache ) {
                    sl = GetFromCache (cacheID) as PeriodStatisticsList;

                    if (sl == null) {
                        // The backend receives no time zone. The shift is applied afterwards, so
                        // the cached list is already in the requested zone.
                        sl = ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.GetPeriodPeriodStatistics (startTime, endTime, usergroupID, policyGuid, uniqueUserID, mailDirection);

                        // Execute time shift
                        sl.TimeShiftPeriodStatistics (timeZone);

                        // The short absolute lifetime keeps statistics close to live while
                        // collapsing bursts of identical requests.
                        AddToCache (cacheID, sl, DateTime.Now.AddSeconds (10));
                    }
                }
            }

            return sl;
        }

        public static GlobalCommunityStatisticsContainer GetGlobalCommunityStatistics () {
            GlobalCommunityStatisticsContainer result = GetFromCache (CACHEKEY_GLOBALCOMMUNITYSTATISTICS) as GlobalCommunityStatisticsContainer;

            if (result == null) {
                // Double-checked lock on the shared SyncObject, so concurrent requests trigger at
                // most one backend fetch every 30 minutes.
                lock ( SyncObject ) {
                    result = GetFromCache (CACHEKEY_GLOBALCOMMUNITYSTATISTICS) as GlobalCommunityStatisticsContainer;

                    if (result == null) {
                        result = ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.GetGlobalCommunityStatistics ();

                        AddToCache (CACHEKEY_GLOBALCOMMUNITYSTATISTICS, result, DateTime.Now.AddMinutes (30));
                    }
                }
            }
            return result;
        }


        public static void ClearCache () {
            // Local entries are dropped first, then the backend is asked to clear its own cache.
            ClearWebCache ();
            ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.ClearCache ();
        }

        public static void ClearWebCache () {
            List<string> cacheKeys = new List<string> ();

            // Keys are collected first and removed afterwards, so the cache is not changed while
            // it is being enumerated. Keys starting with "_menuPanel" in any letter case are kept.
            IDictionaryEnumerator CacheEnum = HttpContext.Current.Cache.GetEnumerator ();
            while (CacheEnum.MoveNext ()) 
                if( ! CacheEnum.Key.ToString().StartsWith("_menuPanel", StringComparison.InvariantCultureIgnoreCase) )
                    cacheKeys.Add (CacheEnum.Key.ToString ());

            foreach (string s in cacheKeys)
                ClearCacheKey(s);
        }

        #region Generics

        /// <summary>
        /// Supplies the fresh value on a cache miss or forced reload.
        /// </summary>
        public delegate T RetrieveElementDelegate<T> ();

        /// <summary>
        /// Generic form of the getter pattern. With shallow false it skips the cache read and
        /// always calls retrieveFunc. A value equal to default(T), such as null or 0, counts as
        /// absent: it is neither returned from the cache nor stored.
        /// </summary>
        public static T GetGenericData<T> (bool shallow, string cacheKey, TimeSpan cacheTime, RetrieveElementDelegate<T> retrieveFunc, Action clearCacheElementFunc) {
            T elementCache = default (T);

            if (shallow) {
                elementCache = (T)HttpContext.Current.Cache[cacheKey];

                if (!EqualityComparer<T>.Default.Equals (elementCache, default (T))) {
                    return elementCache;
                }
            }

            elementCache = retrieveFunc ();

            if (!EqualityComparer<T>.Default.Equals (elementCache, default (T))) {
                // HttpContext.Current.Cache.Add keeps an existing item under the same key rather
                // than replacing it, so clearCacheElementFunc must remove the old entry first.
                clearCacheElementFunc ();
                HttpContext.Current.Cache.Add (cacheKey, elementCache, null, Cache.NoAbsoluteExpiration, cacheTime, CacheItemPriority.Normal, null);
            }

            return elementCache;
        }

        public static void SetGenericData<T> (T value, Action<T> setFunc, Action clearCacheElementFunc) {
            // With an empty key and zero time nothing is cached; this overload only persists the
            // value and clears the old entry.
            SetGenericData<T> (value, setFunc, clearCacheElementFunc, string.Empty, TimeSpan.Zero);
        }

        public static void SetGenericData<T> (T value, Action<T> setFunc, Action clearCacheElementFunc, string cacheKey, TimeSpan cacheTime) {
            // Order matters: persist through setFunc, invalidate, then optionally cache the new
            // value with a sliding timeout. If setFunc throws, the old cache entry stays in place.
            setFunc (value);
            clearCacheElementFunc ();

            // Both a non-zero time and a non-empty key are needed to cache the value.
            if (cacheTime != TimeSpan.Zero && ! String.IsNullOrEmpty(cacheKey)) {
                HttpContext.Current.Cache.Add (cacheKey, value, null, Cache.NoAbsoluteExpiration, cacheTime, CacheItemPriority.Normal, null);
            }
        }

        #endregion

        /*/
        *** Retrieving
        /*/
        public static string GetToolkitUserID () {
            // Any exception while loading installation details is swallowed and an empty string is
            // returned, so callers never see a failure from this lookup.
            try {
                InstallationDetails id = GetInstallationDetails (true);
                if (id != null)
                    return id.ToolkitUserID;
            } catch (Exception ) {
            }
            return string.Empty;
        }

        public static void ClearUserDirectorySettings () {
            ClearCacheKey (CACHEKEY_USERDIR_SETTINGS);
        }

        /// <summary>
        /// shallow defaults to true (use the cache). Passing false forces a backend read that also
        /// refreshes the cache for one hour of inactivity.
        /// </summary>
        public static IEnterpriseUserDirectorySettings GetUserDirectorySettings (bool shallow = true) {
            IEnterpriseUserDirectorySettings settings = null;

            if (shallow) {
                settings = HttpContext.Current.Cache [CACHEKEY_USERDIR_SETTINGS] as IEnterpriseUserDirectorySettings;

                if (settings != null)
                    return settings;
            }

            settings = ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.GetUserDirectorySettings ();

            // A null result from the backend is not cached, so the next call tries the backend
            // again.
            if (settings != null) {
                ClearUserDirectorySettings ();
                HttpContext.Current.Cache.Add (CACHEKEY_USERDIR_SETTINGS, settings, null, Cache.NoAbsoluteExpiration, new TimeSpan (1, 0, 0), CacheItemPriority.Normal, null);
            }

            return settings;
        }

        /// <summary>
        /// Same cache-or-fetch pattern as the user directory settings, keyed by
        /// CACHEKEY_USERGROUPLIST.
        /// </summary>
        public static IUsergroupList GetUsergroups (bool shallow = true) {
            IUsergroupList usergroups = null;

            if (shallow) {
                usergroups = HttpContext.Current.Cache [CACHEKEY_USERGROUPLIST] as IUsergroupList;

                if (usergroups != null)
                    return usergroups;
            }

            usergroups = ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.GetUsergroups ();

            if (usergroups != null) {
                // Removal before Add is required because Cache.Add does not overwrite an existing
                // key.
                ClearUsergroups ();
                HttpContext.Current.Cache.Add (CACHEKEY_USERGROUPLIST, usergroups, null, Cache.NoAbsoluteExpiration, new TimeSpan (1, 0, 0), CacheItemPriority.Normal, null);
            }

            return usergroups;
        }

        public static void ClearUsergroups () {
            ClearCacheKey (CACHEKEY_USERGROUPLIST);
        }

        /// <summary>
        /// Deleting a group invalidates everything that refers to groups: users, groups, policies
        /// and notifications.
        /// </summary>
        internal static void OnUsergroupDeleteFired (object sender, EventArgs e) {
            ClearUserList ();
            ClearUsergroups ();
            ClearPolicyList ();
            ClearNotificationList ();
        }

        /// <summary>
        /// An update leaves users and notifications cached and drops only groups and the policies
        /// tied to them.
        /// </summary>
        internal static void OnUsergroupUpdateFired (object sender, EventArgs e) {
            ClearPolicyList ();
            ClearUsergroups ();
        }
        /*/
         * UserList
        /*/
        public static PluginUserList GetUserList (bool shallow = true) {
            // Unwraps the versioned entry; returns null when the backend returns no list.
            VersionNumberedCacheEntry<PluginUserList> cacheEntry = GetVersionedUserList (shallow);
            if (cacheEntry == null)
                return null;
            else
                return cacheEntry.Data;
        }

        /// <summary>
        /// The cache holds the wrapper, not the raw list, so a cached hit returns the same version
        /// number until the entry is replaced.
        /// </summary>
        public static VersionNumberedCacheEntry<PluginUserList> GetVersionedUserList (bool shallow) {
            VersionNumberedCacheEntry<PluginUserList> userlist;

            if (shallow) {
                userlist = HttpContext.Current.Cache [CACHEKEY_MAILBOXES_USERLIST] as VersionNumberedCacheEntry<PluginUserList>;

                if (userlist != null)
                    return userlist;
            }

            PluginUserList rawUserList = ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.GetUserList ();

            if (rawUserList != null) {
                ClearUserList ();
                // Each backend load creates a new wrapper and so a higher version number than any
                // earlier list.
                VersionNumberedCacheEntry<PluginUserList> cacheEntry = new VersionNumberedCacheEntry<PluginUserList> (rawUserList);
                HttpContext.Current.Cache.Add (CACHEKEY_MAILBOXES_USERLIST, cacheEntry, null, Cache.NoAbsoluteExpiration, new TimeSpan (1, 0, 0), CacheItemPriority.Normal, null);

                return cacheEntry;
            }

            return null;
        }

        /// <summary>
        /// The backend is written first. With clearCache false the caller keeps the now-outdated
        /// cached list until it expires or is cleared.
        /// </summary>
        public static void SetUserList (PluginUserList list, bool clearCache = true) {
            ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.SetUserList (list);

            if (clearCache)
                ClearUserList ();
        }

        public static void ClearUserList () {
            ClearCacheKey (CACHEKEY_MAILBOXES_USERLIST);
        }
        /*/
         * LicenseDataList LicenseData
        /*/
        public static LicenseDataList GetLicenseData (bool shallow) {
            // The global entry uses the bare CACHEKEY_LICENSEDATA key; per-group entries append
            // the group id.
            return GetLicenseData (shallow, CACHEKEY_LICENSEDATA, Guid.Empty);
        }

        public static void ClearLicenseData () {
            ClearCacheKey (CACHEKEY_LICENSEDATA);
        }

        private static LicenseDataList GetLicenseData (bool shallow, string cacheKey, Guid usergroupID) {
            object licenseDataCache;

            if (shallow) {
                licenseDataCache = HttpContext.Current.Cache [cacheKey];
                // A cached value of another type makes this return null instead of reloading.
                if (licenseDataCache != null)
                    return licenseDataCache as LicenseDataList;
            }

            LicenseDataList ldl = null;

            // Guid.Empty selects the global license data; any other id loads that group's data.
            if (usergroupID == Guid.Empty) {
                ldl = ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.GetLicenseData ();
            } else {
                // ForceLogin is called before the per-group request, which makes the group context
                // current for the following GetLicenseData call.
                ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.ForceLogin (usergroupID);
                ldl = ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.GetLicenseData (usergroupID);
            }

            if (ldl != null) {
                // Clearing first lets the new list replace an existing entry, since Cache.Add does
                // not overwrite.
                ClearCacheKey (cacheKey);
                HttpContext.Current.Cache.Add (cacheKey, ldl, null, Cache.NoAbsoluteExpiration, new TimeSpan (1, 0, 0), CacheItemPriority.Normal, null);
            }

            return ldl;
        }

        public static LicenseDataList GetLicenseData (bool shallow, Guid usergroupID) {
            string licenseDataCacheKey = CreateLicenseDataCacheKey (usergroupID);
            return GetLicenseData (shallow, licenseDataCacheKey, usergroupID);
        }

        public static void ClearLicenseData (Guid usergroupID) {
            string licenseDataCacheKey = CreateLicenseDataCacheKey (usergroupID);
            ClearCacheKey (licenseDataCacheKey);
        }

        /// <summary>
        /// Removes only per-group license entries. A key must be longer than CACHEKEY_LICENSEDATA,
        /// so the bare global key is left in place.
        /// </summary>
        public static void ClearAllLicenseData () {
            IDictionaryEnumerator enumerator = HttpContext.Current.Cache.GetEnumerator ();
            while (enumerator.MoveNext ()) {
                string key = enumerator.Key.ToString ();
                if (key.StartsWith (CACHEKEY_LICENSEDATA) && key.Length > CACHEKEY_LICENSEDATA.Length) {
                    ClearCacheKey (key);
                }
            }
        }

        private static string CreateLicenseDataCacheKey (Guid usergroupID) {
            // Guid.ToString gives the 36-character hyphenated form, so each per-group key is 47
            // characters long.
            return CACHEKEY_LICENSEDATA + usergroupID.ToString ();
        }

        /*/
         * InstallationDetails
        /*/
        public static InstallationDetails GetInstallationDetails (bool shallow = true) {
            // Same cache-or-fetch pattern; GetToolkitUserID relies on this with shallow true.
            object installationDetailsCache;

            if (shallow) {
                installationDetailsCache = HttpContext.Current.Cache [CACHEKEY_INSTALLATIONDETAILSLIST];
                if (installationDetailsCache != null)
                    return installationDetailsCache as InstallationDetails;
            }

            InstallationDetails id = ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.GetInstallationDetails ();
            if (id != null) {
                ClearInstallationDetails ();
                HttpContext.Current.Cache.Add (CACHEKEY_INSTALLATIONDETAILSLIST, id, null, Cache.NoAbsoluteExpiration, new TimeSpan (1, 0, 0), CacheItemPriority.Normal, null);
            }

            return id;
        }

        public static void ClearInstallationDetails () {
            ClearCacheKey (CACHEKEY_INSTALLATIONDETAILSLIST);
        }

        /*/
         * PolicyList
        /*/
        public static List<PolicySettings> GetPolicyList (Guid usergroupID, bool shallow) {
            // Loads the full list, from the cache or the backend, and then filters it by group.
            return GetPolicyList(usergroupID, GetPolicyList (shallow));
        }

        public static List<PolicySettings> GetPolicyList (Guid usergroupID, PolicySettingsListEx list) {
            return list.Policies.FindAll(delegate (PolicySettings ps) {
                // Passing the global group id returns every group's policies except the global
                // ones; any other id returns only that group's policies.
                return (usergroupID == PluginUsergroupConstants.GLOBAL_USERGROUPID) ? ps.UsergroupID != PluginUsergroupConstants.GLOBAL_USERGROUPID : ps.UsergroupID == usergroupID;   
            }); 
        }

        /// <summary>
        /// A backend load also rebuilds the license-type dictionary; a cache hit leaves it as it
        /// is.
        /// </summary>
        public static PolicySettingsListEx GetPolicyList (bool shallow = true) {
            object policyListCache;

            if (shallow) {
                policyListCache = HttpContext.Current.Cache [CACHEKEY_POLICYLIST];
                if (policyListCache != null)
                    return policyListCache as PolicySettingsListEx;
            }

            PolicySettingsListEx psl = ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.GetPolicyList ();
            if (psl != null) {
                ClearPolicyList ();
                HttpContext.Current.Cache.Add (CACHEKEY_POLICYLIST, psl, null, Cache.NoAbsoluteExpiration, new TimeSpan (1, 0, 0), CacheItemPriority.Normal, null);

                // Runs only after a successful backend fetch, keeping the dictionary in step with
                // the list just cached.
                UpdateMailFilterLicenseTypeRequired (psl);
            }

            return psl;
        }

        public static void SetPolicyList (PolicySettingsListEx list) {
            ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.SetPolicyList (list);
            // The backend is written before the cached list is dropped; the license-type
            // dictionary is rebuilt on the next GetPolicyList.
            ClearPolicyList ();
        }

        /// <summary>
        /// Builds a map from group id to the combined license flags its policies' mail filters
        /// need. Every entry starts at LicenseTypeEnum_GlobalLicense and is combined with bitwise
        /// OR. The global entry gathers the flags of all groups, while global policies themselves
        /// are skipped. Example: group A needs X and group B needs Y, so A maps to GlobalLicense|X,
        /// B to GlobalLicense|Y, and the global id to GlobalLicense|X|Y.
        /// </summary>
        private static void UpdateMailFilterLicenseTypeRequired (PolicySettingsListEx list) {
            Dictionary<Guid, MailFilterLicenseTypeRequiredEnum> cache = new Dictionary<Guid, MailFilterLicenseTypeRequiredEnum> ();
            MailFilterLicenseTypeRequiredEnum licenseKey = MailFilterLicenseTypeRequiredEnum.LicenseTypeEnum_GlobalLicense;

            cache.Add (PluginUsergroupConstants.GLOBAL_USERGROUPID, licenseKey);
            MailFilterLicenseTypeRequiredEnum licenseFlagUsergroup;

            foreach (PolicySettings ps in list.Policies) {
                if (ps.UsergroupID != PluginUsergroupConstants.GLOBAL_USERGROUPID) {
                    // Several policies can belong to one group, so the group entry is created once
                    // and then accumulated across them.
                    if (!cache.ContainsKey (ps.UsergroupID))
                        cache.Add (ps.UsergroupID, MailFilterLicenseTypeRequiredEnum.LicenseTypeEnum_GlobalLicense);

                    licenseFlagUsergroup = cache[ps.UsergroupID];

                    // Filters for every mail direction count toward the group's requirement.
                    foreach (MailDirectionEnum md in MailDirectionEnumIndexMapper.GetMailDirectionEnumerator()) {
                        foreach (PolicyMailFilterSettings pms in ps.GetMailFilterSettings(md)) {
                            licenseKey |= pms.LicenseTypeRequired;
                            licenseFlagUsergroup |= pms.LicenseTypeRequired;
                        }
                    }

                    cache[ps.UsergroupID] = licenseFlagUsergroup;
                }
            }

            // The global total is written once, after all groups have been merged.
            cache[PluginUsergroupConstants.GLOBAL_USERGROUPID] = licenseKey;
            
            ClearCacheKey (CACHEKEY_LICENSEKEYTYPESREQUIRED);
            // Stored with a sliding timeout one second longer than the policy list's one hour.
            HttpContext.Current.Cache.Add (CACHEKEY_LICENSEKEYTYPESREQUIRED, cache, null, Cache.NoAbsoluteExpiration, new TimeSpan (1, 0, 1), CacheItemPriority.Normal, null);
        }

        public static void ClearPolicyList () {
            ClearCacheKey (CACHEKEY_POLICYLIST);
        }

        /// <summary>
        /// Guid.Empty is treated as the global group. A missing dictionary or an unknown group
        /// returns LicenseTypeEnum_GlobalLicense, so callers always get a value.
        /// </summary>
        public static MailFilterLicenseTypeRequiredEnum GetMailFilterLicenseTypeRequired (Guid usergroupID) {
            Dictionary<Guid, MailFilterLicenseTypeRequiredEnum> licenseKeyList = HttpContext.Current.Cache [CACHEKEY_LICENSEKEYTYPESREQUIRED] as Dictionary<Guid, MailFilterLicenseTypeRequiredEnum>;

            if (licenseKeyList != null) {
                if (usergroupID == Guid.Empty)
                    usergroupID = PluginUsergroupConstants.GLOBAL_USERGROUPID;

                MailFilterLicenseTypeRequiredEnum result;
                if (licenseKeyList.TryGetValue (usergroupID, out result))
                    return result;
            }

            return MailFilterLicenseTypeRequiredEnum.LicenseTypeEnum_GlobalLicense;
        }




        /// <summary>
        /// Changing the filter order changes the stored policies, so the cached list is dropped
        /// after the backend call.
        /// </summary>
        public static void SetPolicyFilterOrder (Guid policyGuid, Guid[] mailFilterOrder, MailDirectionEnum mailDirection) {
            ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.SetMailFilterOrder (policyGuid, mailFilterOrder, mailDirection);
            ClearPolicyList ();
        }

        /*/
        *** Update progress
        /*/
        private static bool _isUpdateInProgress = false;
        /// <summary>
        /// Plain static flag shared by every request in the application domain; reads and writes
        /// take no lock.
        /// </summary>
        public static bool IsUpdateInProgress {
            get {
                return _isUpdateInProgress;
            }
            set {
                _isUpdateInProgress = value;
            }
        }

        /*/
         * Latest news
        /*/
        public static IPair<IRssItemList, string> GetLatestNews (bool shallow, int languageID) {
            // Each language has its own entry; for example, languageID 5 uses key "LATESTNEWS:5".
            string CACHEKEY_LATESTNEWS_LANGUAGE = "LATESTNEWS:" + languageID;
            object latestNewsCache;

            if (shallow) {
                latestNewsCache = HttpContext.Current.Cache [CACHEKEY_LATESTNEWS_LANGUAGE];
                if (latestNewsCache != null)
                    return latestNewsCache as IPair<IRssItemList, string>;
            }

            IRssItemList rssItemList;
            string rssUri;
            // A false return caches nothing and returns null, so the next call asks the backend
            // again.
            if (ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.GetLatestNews (languageID, out rssItemList, out rssUri)) {
                SetLatestNews (rssItemList, rssUri, languageID);
                // The caller gets a new Pair instance; the cached pair holds the same list and
                // URI.
                return new Pair<IRssItemList, string> (rssItemList, rssUri);
            }

            return null;
        }

        public static void SetLatestNews (IRssItemList rssItemList, string rssUri, int languageID) {
            string CACHEKEY_LATESTNEWS_LANGUAGE = "LATESTNEWS:" + languageID;
            // The existing entry is removed first so the new pair replaces it. It stays for six
            // hours of inactivity.
            ClearLatestNews (languageID);

            HttpContext.Current.Cache.Add (CACHEKEY_LATESTNEWS_LANGUAGE, new Pair<IRssItemList, string> (rssItemList, rssUri), null, Cache.NoAbsoluteExpiration, new TimeSpan (6, 0, 0), CacheItemPriority.Normal, null);
        }

        public static void ClearLatestNews (int languageID) {
            string CACHEKEY_LATESTNEWS_LANGUAGE = "LATESTNEWS:" + languageID;
            ClearCacheKey (CACHEKEY_LATESTNEWS_LANGUAGE);
        }

        /*/
         * Notification settings
        /*/
        public static NotificationList GetNotificationList (bool shallow) {
            // Same cache-or-fetch pattern with a one-hour sliding timeout; shallow has no default
            // here.
            object notificationCache;

            if (shallow) {
                notificationCache = HttpContext.Current.Cache [CACHEKEY_NOTIFICATONLIST];
                if (notificationCache != null)
                    return notificationCache as NotificationList;
            }

            NotificationList nl = ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.GetNotificationList ();
            if (nl != null) {
                ClearNotificationList ();
                HttpContext.Current.Cache.Add (CACHEKEY_NOTIFICATONLIST, nl, null, Cache.NoAbsoluteExpiration, new TimeSpan (1, 0, 0), CacheItemPriority.Normal, null);
            }

            return nl;
        }

        public static void SetNotificationList (NotificationList list) {
            // Persist first, then drop the cached copy so the next read reflects the change.
            ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.SetNotificationList (list);
            ClearNotificationList ();
        }

        public static void ClearNotificationList () {
            ClearCacheKey (CACHEKEY_NOTIFICATONLIST);
        }

        /*/
         * Update settings
        /*/
        public static Common.Update.UpdateManagerService.UpdateSettings GetUpdateManagerSettings (bool shallow) {
            object updateCache;

            if (shallow) {
                updateCache = HttpContext.Current.Cache [CACHEKEY_UPDATESETTINGS];
                if (updateCache != null)
                    return updateCache as Common.Update.UpdateManagerService.UpdateSettings;
            }

            // The backend result is cast with as; a result of any other type becomes null and is
            // not cached.
            Common.Update.UpdateManagerService.UpdateSettings updt = ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.GetUpdateManagerSettings () as Common.Update.UpdateManagerService.UpdateSettings;
            if (updt != null) {
                ClearUpdateManagerSettings ();
                HttpContext.Current.Cache.Add (CACHEKEY_UPDATESETTINGS, updt, null, Cache.NoAbsoluteExpiration, new TimeSpan (1, 0, 0), CacheItemPriority.Normal, null);
            }

            return updt;
        }

        public static void SetUpdateManagerSettings (Common.Update.UpdateManagerService.UpdateSettings settings) {
            // Persist first, then invalidate, matching the other setters.
            ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.SetUpdateManagerSettings (settings);
            ClearUpdateManagerSettings ();
        }

        public static void ClearUpdateManagerSettings () {
            ClearCacheKey (CACHEKEY_UPDATESETTINGS);
        }

        /*/
         * Grid settings
        /*/
        public static DistributedServerConfigurationSetting GetClusterConfiguration (bool shallow) {
            object gridCache;

            if (shallow) {
                gridCache = HttpContext.Current.Cache [CACHEKEY_GRIDSETTINGS];
                if (gridCache != null)
                    return gridCache as DistributedServerConfigurationSetting;
            }

            // Same cast-and-cache pattern as the update settings, keyed by CACHEKEY_GRIDSETTINGS.
            DistributedServerConfigurationSetting dscs = ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.GetClusterConfiguration () as DistributedServerConfigurationSetting;
            if (dscs != null) {
                ClearClusterConfiguration ();
                HttpContext.Current.Cache.Add (CACHEKEY_GRIDSETTINGS, dscs, null, Cache.NoAbsoluteExpiration, new TimeSpan (1, 0, 0), CacheItemPriority.Normal, null);
            }

            return dscs;
        }

        public static void SetClusterConfiguration (DistributedServerConfigurationSetting settings) {
            ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.SetClusterConfiguration (settings);
            // The cached cluster configuration is dropped only after the backend accepts the new
            // settings.
            ClearClusterConfiguration ();
        }

        public static void ClearClusterConfiguration () {
            ClearCacheKey (CACHEKEY_GRIDSETTINGS);
        }

        /*/
        *** Windows Updates
        /*/
        public static WindowsUpdateEntryList GetWindowsUpdateEntryList (bool shallow, int languageID) {
            // The argument is overwritten with a fixed value, so every language shares one cache
            // entry and the backend always receives that value.
            languageID = 0x0809;
            
            string CACHEKEY_WINDOWS_UPDATE_ENTRIES_LANGUAGE = "WINUPDATEENTRIES:" + languageID;
            object windowsUpdates;

            if (shallow) {
                windowsUpdates = HttpContext.Current.Cache [CACHEKEY_WINDOWS_UPDATE_ENTRIES_LANGUAGE];
                if (windowsUpdates != null)
                    return windowsUpdates as WindowsUpdateEntryList;
            }

            // The result is stored through SetWindowsUpdateEntryList, which clears the old entry
            // and caches this one for 24 hours of inactivity.
            WindowsUpdateEntryList wul = ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.GetWindowsUpdates (languageID);
            
            SetWindowsUpdateEntryList (wul, languageID);
            return wul;
        }

        public static void SetWindowsUpdateEntryList (WindowsUpdateEntryList list, int languageID) {
            // The same fixed value as in the getter, so the key written here matches the one read
            // there.
            languageID = 0x0809;

            string CACHEKEY_WINDOWS_UPDATE_ENTRIES_LANGUAGE = "WINUPDATEENTRIES:" + languageID;
            ClearWindowsUpdateEntryList (languageID);
            HttpContext.Current.Cache.Add (CACHEKEY_WINDOWS_UPDATE_ENTRIES_LANGUAGE, list, null, Cache.NoAbsoluteExpiration, new TimeSpan (24, 0, 0), CacheItemPriority.Normal, null);
        }

        public static void ClearWindowsUpdateEntryList (int languageID) {
            // Overwritten in the same way, so this clears the one shared entry whatever language
            // is passed.
            languageID = 0x0809;

            string CACHEKEY_WINDOWS_UPDATE_ENTRIES_LANGUAGE = "WINUPDATEENTRIES:" + languageID;
            ClearCacheKey (CACHEKEY_WINDOWS_UPDATE_ENTRIES_LANGUAGE);
        }
    }
}
