/*
 * Finds the mailbox and public-folder stores of one Exchange server and adds or removes event sink
 * registration items in each store's event folders; it also installs or removes a transport agent
 * and deletes SMTP event bindings. Store discovery runs lazily the first time MailboxStores,
 * PublicStores or IntegrationStatus is read while both store arrays are empty. It takes either a
 * COM-wrapper path or a CDO and LDAP path, chosen by the configured Exchange version, and each
 * store becomes a StorageInfo whose owners and domains yield candidate item paths. The per-store
 * Register and UnRegister methods try those paths in order and stop at the first that works,
 * writing through ExOLEDB with the private Register and UnRegister helpers. The collection methods
 * record per-store integration states, which IntegrationStatus reports together with the domains
 * and any list built by ListRegistrations, whose entries RemoveRegistration deletes one at a time.
 */
using System;
using System.DirectoryServices;
using System.Web;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using System.Collections.Specialized;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Xml.XPath;
using ADODB;
using CDO;
using Microsoft.VisualBasic;
using PellaLor.Enterprise;
using PellaLor.Enterprise.Diagnostics;
using PellaLor.Enterprise.Tools;

using SEO;

namespace PellaLor.Enterprise.MailServer
{
    /// <summary>
    /// Each instance works on the server named at construction. The store arrays and the ghost list
    /// are cached in fields: stores are enumerated only while both arrays are empty, and the ghost
    /// list is rebuilt only when ListRegistrations runs.
    /// </summary>
    public sealed class SinkRegistration
    {
        #region LDAP Constants
        //-----------------------------------------------------------------------
        // LDAP lookup strings
        //-----------------------------------------------------------------------
        const string LDAPQUERY_SEARCH_SYSTEMMAILBOXES = "(&(objectClass=user)(cn=SystemMailbox{*)(homeMDB={0}))";
        /// <summary>
        /// Same scheme for public stores: it matches the StoreEvents public folder objects homed on
        /// the given store path, again filled in with Replace.
        /// </summary>
        const string LDAPQUERY_SEARCH_STOREEVENTS = "(&(objectCategory=publicFolder)(cn=StoreEvents{*)(homeMDB={0}))";
        #endregion

        #region SMTPOnArrivalRegistrationData
        //-----------------------------------------------------------------------
        // SMTP event registration data struct
        //-----------------------------------------------------------------------
        public struct SMTPOnArrivalRegistrationData
        {
            /// <summary>
            /// Name is compared, exactly and case-sensitively, with SEO binding display names in
            /// UnRegisterSMTPHandler.
            /// </summary>
            public readonly string Name;
            public readonly string COMProgID;
            public SMTPOnArrivalRegistrationData(string name, string progId)
            {
                this.Name = name;
                this.COMProgID = progId;
            }
        }
        #endregion

        #region SyncSaveRegistrationData
        //-----------------------------------------------------------------------
        // SyncSaveRegistrationData struct
        //-----------------------------------------------------------------------
        public struct SyncSaveRegistrationData
        {
            /// <summary>
            /// Serves both mailbox and public store OnSyncSave registrations. Name becomes the item
            /// name under the event folder and COMProgID the SinkClass value, so removal must pass
            /// the same Name that registration used.
            /// </summary>
            public readonly string Name;
            public readonly string COMProgID;
            public SyncSaveRegistrationData(string name, string progId)
            {
                this.Name = name;
                this.COMProgID = progId;
            }
        }
        #endregion

        #region ASyncSaveRegistrationData
        //-----------------------------------------------------------------------
        // ASyncSaveRegistrationData struct
        //-----------------------------------------------------------------------
        public struct ASyncSaveRegistrationData
        {
            /// <summary>
            /// Drives the OnSave registrations. As with the sync variant, Name identifies the
            /// registration item, so unregistering needs the Name used at registration.
            /// </summary>
            public readonly string Name;
            public readonly string COMProgID;
            public ASyncSaveRegistrationData(string name, string progId)
            {
                this.Name = name;
                this.COMProgID = progId;
            }
        }
        #endregion

        #region TimerRegistrationData
        //-----------------------------------------------------------------------
        // TimerRegistrationData struct
        //-----------------------------------------------------------------------
        public struct TimerRegistrationData
        {
            /// <summary>
            /// Name and COMProgID have the same roles as in the save structs. Interval and
            /// StartTime are written unchanged into the timer properties of the registration item.
            /// </summary>
            public string Name;
            public string COMProgID;
            public Int32 Interval; // Miliseconds
            public DateTime StartTime; // Ex. 2003-06-16T10:39:46.360Z
            public TimerRegistrationData(string name, string progId, DateTime start, Int32 interval)
            {
                this.Name = name;
                this.COMProgID = progId;
                this.Interval = interval;
                this.StartTime = start;
            }
        }
        #endregion

        #region StorageOwnerInfo
        //-----------------------------------------------------------------------
        // Store Owner Info struct
        //-----------------------------------------------------------------------
        public struct StorageOwnerInfo
        {
            /// <summary>
            /// Name is the lowercased owner account and Domains its lowercased SMTP domains. Each
            /// Name and domain pair is one candidate path, tried in order by the register,
            /// unregister and listing methods.
            /// </summary>
            public readonly string Name;
            public readonly string[] Domains;

            public StorageOwnerInfo(string name, string[] domains)
            {
                this.Name = name;
                this.Domains = domains;
            }
        }
        #endregion

        #region StorageInfo
        //-----------------------------------------------------------------------
        // Store Info
        //-----------------------------------------------------------------------
        #region Enums
        public enum StorageTypeEnum : ushort
        {
            MailboxStore = 0, // Containing Mailboxes
            PublicStore = 1 // Containing Public Folders
        }
        /// <summary>
        /// This enum is not fully implementing the OLE_SAVE_MODE enumeratation at <a href="http://msdn2.microsoft.com/en-us/library/aa972764.aspx">MSDN</a><br/>.
        /// </summary>
        public enum StorageStateEnum : ushort
        {
            /// <summary>
            /// The enum values do not equal the raw status codes. The constructors map raw 0 to
            /// Online (1), 1 to Offline (2), 2 to Mounting (4) and 3 to Unmounting (3); any other
            /// value becomes Undefined (0).
            /// </summary>
            Undefined = 0,
            Online = 1,
            Offline = 2,
            Unmounting = 3,
            Mounting = 4
        }

        public enum StorageIntegrationStateEnum : ushort
        {
            /// <summary>
            /// IntegrationStatus converts these to int, so readers see 0 for Unknown, 1 for
            /// Integrated and 2 for NotIntegrated; -1 in that table means the column does not apply
            /// to the row.
            /// </summary>
            Unknown = 0,
            Integrated = 1,
            NotIntegrated = 2
        }
        #endregion

        /// <summary>
        /// Can be built only through the two GenerateStorageInfo factories, because both
        /// constructors are private. The readonly fields are fixed at construction; the three
        /// integration states and StoragePaths are updated later by SinkRegistration.
        /// </summary>
        public class StorageInfo
        {
            public readonly StorageTypeEnum StorageType;
            public readonly string Name;
            public readonly string Path;
            public readonly StorageStateEnum State;
            public readonly StorageOwnerInfo[] Owners;
            // Utility states
            public StorageIntegrationStateEnum MailBoxIntegrationState;
            public StorageIntegrationStateEnum TimerIntegrationState;
            public StorageIntegrationStateEnum PublicFolderIntegrationState;
            /// <summary>
            /// Receives the full item path (event folder path plus registration Name) after each
            /// successful registration. No code here removes entries, so registering the same store
            /// again appends a duplicate.
            /// </summary>
            public readonly StringCollection StoragePaths;


            /// <summary>
            /// Factory for stores whose single owner is built from a supplied GUID and domain list,
            /// with no directory lookup. It returns null only when a StorageInfoException escapes
            /// the constructor; any other exception reaches the caller.
            /// </summary>
            public static StorageInfo GenerateStorageInfo(StorageTypeEnum type, string name, int state, string path, string guid, string[] domainNames)
            {
                try
                {
                    StorageInfo si = new StorageInfo(type, name, state, path, guid, domainNames);
                    return si;
                }
                catch (StorageInfo.StorageInfoException)
                {
                    return null;
                }
                catch (Exception)
                {
                    throw;
                }
            }

            /// <summary>
            /// Factory for stores whose owners are looked up in Active Directory by store path. The
            /// same rule applies, so exceptions from the directory search reach the caller.
            /// </summary>
            public static StorageInfo GenerateStorageInfo(StorageTypeEnum type, string name, int state, string path)
            {
                try
                {
                    StorageInfo si = new StorageInfo(type, name, state, path);
                    return si;
                }
                catch (StorageInfo.StorageInfoException)
                {
                    return null;
                }
                catch (Exception)
                {
                    throw;
                }
            }

            // All storage groups are treated as belonging to this instance
            private static bool IsLocalStorageGroup(StorageInfo si)
            {
                return true;
            }

            // constructor for local condition
            private StorageInfo(StorageTypeEnum type, string name, int state, string path, string guid, string[] domainNames)
            {
                // All three integration states stay Unknown until one of the collection
                // registration methods sets them.
                MailBoxIntegrationState = StorageIntegrationStateEnum.Unknown;
                TimerIntegrationState = StorageIntegrationStateEnum.Unknown;
                PublicFolderIntegrationState = StorageIntegrationStateEnum.Unknown;
                this.StorageType = type;

                this.Name = name;
                this.Path = path;
                this.StoragePaths = new StringCollection();

                // For example, raw state 2 becomes Mounting, whose enum value is 4.
                switch (state)
                {
                    case 0:
                        this.State = StorageStateEnum.Online;
                        break;
                    case 1:
                        this.State = StorageStateEnum.Offline;
                        break;
                    case 2:
                        this.State = StorageStateEnum.Mounting;
                        break;
                    case 3:
                        this.State = StorageStateEnum.Unmounting;
                        break;
                    default:
                        this.State = StorageStateEnum.Undefined;
                        break;
                }

                // Domain names are lowercased but not de-duplicated; only the fixed domain is
                // checked before it is appended. For example, input {"A.com", "a.com"} keeps
                // "a.com" twice, so that path would be tried twice.
                ArrayList al = new ArrayList();
                foreach (string domainName in domainNames)
                    al.Add(domainName.ToLower());

                string fixdomain = null;
                // A non-empty configured FixedMailboxDomain takes precedence; otherwise the local
                // AD domain is used. Either way the owner ends up with at least that one domain.
                if (ServerConfiguration.FixedMailboxDomain != "")
                    fixdomain = ServerConfiguration.FixedMailboxDomain.ToLower();
                else
                    fixdomain = ActiveDirectoryUtil.LocalDomainName.ToLower();

                if (fixdomain != null && !al.Contains(fixdomain))
                    al.Add(fixdomain);

                // Builds exactly one owner, "systemmailbox{guid}" for mailbox stores or
                // "storeevents{guid}" for public stores, with the GUID inserted as given. For
                // example, guid "abc" on a mailbox store gives "systemmailbox{abc}".
                this.Owners = new StorageOwnerInfo[] { new SinkRegistration.StorageOwnerInfo(
                                                           (type == StorageTypeEnum.MailboxStore ? "systemmailbox{" + guid + "}" : "storeevents{" + guid + "}"),
                                                           al.ToArray(typeof(string)) as string[]) };
            }

            // Constructor for non-local condition
            private StorageInfo(StorageTypeEnum type, string name, int state, string path)
            {
                MailBoxIntegrationState = StorageIntegrationStateEnum.Unknown;
                TimerIntegrationState = StorageIntegrationStateEnum.Unknown;
                PublicFolderIntegrationState = StorageIntegrationStateEnum.Unknown;
                this.StorageType = type;

                this.Name = name;
                this.Path = path;
                this.StoragePaths = new StringCollection();

                switch (state)
                {
                    case 0:
                        this.State = StorageStateEnum.Online;
                        break;
                    case 1:
                        this.State = StorageStateEnum.Offline;
                        break;
                    case 2:
                        this.State = StorageStateEnum.Mounting;
                        break;
                    case 3:
                        this.State = StorageStateEnum.Unmounting;
                        break;
                    default:
                        this.State = StorageStateEnum.Undefined;
                        break;
                }

                // Searches from the domain's default naming context. The filter is chosen by
                // StorageType and receives the store's Path as the homeMDB value.
                string ldapAddress = String.Format("LDAP://{0}", ActiveDirectoryUtil.DefaultNamingContext);
                string ldapQuery = ((ushort)this.StorageType == (ushort)StorageTypeEnum.MailboxStore ? LDAPQUERY_SEARCH_SYSTEMMAILBOXES.Replace("{0}", this.Path) : LDAPQUERY_SEARCH_STOREEVENTS.Replace("{0}", this.Path));
                // Only two attributes are fetched: name supplies the owner name and proxyAddresses
                // supplies its domains.
                string[] ldapRetrieve = new string[] { "name", "proxyAddresses" };

                // The using block disposes the search results even if processing one result
                // throws.
                using (SearchResultCollection src = ActiveDirectoryUtil.SelectADObjects(ldapAddress, ldapQuery, ldapRetrieve))
                {
                    if (src.Count > 0)
                    {
                        ArrayList al = new ArrayList();
                        foreach (SearchResult result in src)
                        {
                            ArrayList domains = new ArrayList();

                            // A result with no proxyAddresses has a count of zero, so that owner
                            // gets only the fixed domain.
                            ResultPropertyValueCollection rvc = result.Properties["proxyAddresses"];
                            int proxyCount = rvc.Count;
                            for (int idx = 0; idx != proxyCount; idx++)
                            {
                                string proxy = rvc[idx].ToString().Trim().ToLower();
                                int atPos = proxy.IndexOf("@");
                                if (proxy.StartsWith("smtp:") && atPos != -1)
                                    domains.Add(proxy.Substring(atPos + 1));
                            }

                            string fixdomain = null;
                            if (ServerConfiguration.FixedMailboxDomain != "")
                                fixdomain = ServerConfiguration.FixedMailboxDomain.ToLower();
                            else
                                fixdomain = ActiveDirectoryUtil.LocalDomainName.ToLower();

                            if (fixdomain != null && !domains.Contains(fixdomain))
                                domains.Add(fixdomain);


                            // The owner name is the lowercased name attribute with every "cn="
                            // removed; for example, "SystemMailbox{abc}" becomes
                            // "systemmailbox{abc}".
                            al.Add(new StorageOwnerInfo(result.Properties["name"][0].ToString().ToLower().Replace("cn=", ""), domains.ToArray(typeof(string)) as string[]));
                        }
                        this.Owners = al.ToArray(typeof(StorageOwnerInfo)) as StorageOwnerInfo[];
                    }
                    else
                    {
                        // Finding no owners is published but does not throw. Owners becomes empty,
                        // so every register and unregister call for this store returns false
                        // without trying any path.
                        ExceptionManager.Publish(new Exception("No owners could be found for storagegroup: " + this.Name), EXCEPTION_LOG_LEVEL.Important);
                        this.Owners = new StorageOwnerInfo[0];
                    }
                }
            }
            private class StorageInfoException : Exception
            {
                public StorageInfoException()
                    : base()
                {
                }
            }
        }
        #endregion

        #region SMTPInfo
        //-----------------------------------------------------------------------
        // SMTP Info
        //-----------------------------------------------------------------------
        public class SMTPInfo
        {
            #region Fields
            /// <summary>
            /// RegisterExchangeV8Agent sets this to Integrated. IntegrationStatus reports
            /// SMTPInstance in its Name column; Priority is stored but not reported.
            /// </summary>
            public StorageIntegrationStateEnum SMTPIntegrationState;
            public readonly int SMTPInstance;
            public readonly int Priority;
            #endregion

            public SMTPInfo(int instance, int priority)
            {
                SMTPIntegrationState = StorageIntegrationStateEnum.Unknown;
                SMTPInstance = instance;
                Priority = priority;
            }
        }
        #endregion

        #region Fields
        /// <summary>
        /// On the V80 path this is compared exactly with the server reported for each store; on the
        /// V60 path it is opened as the CDO data source.
        /// </summary>
        private string mServername;
        /// <summary>
        /// Both store arrays start empty, and the lazy getters enumerate whenever both are empty. A
        /// server with no stores, or an enumeration that failed early, therefore repeats EnumStores
        /// on every access.
        /// </summary>
        private StorageInfo[] mMailboxStores = new StorageInfo[0];
        private StorageInfo[] mPublicStores = new StorageInfo[0];
        /// <summary>
        /// Null until ListRegistrations first runs; after that the same collection object is
        /// cleared and refilled on each call.
        /// </summary>
        private StringCollection _ghostRegistrations = null;
        /// <summary>
        /// Stays empty unless RegisterExchangeV8Agent succeeds.
        /// </summary>
        private SMTPInfo[] mSMTPStores = new SMTPInfo[0];
        /// <summary>
        /// When false, the V60 path opens store objects through the rootDSE's dnsHostName instead
        /// of the directory server that the Exchange server reports.
        /// </summary>
        private bool _useExchangeDirectoryServer = true;

        #endregion

        #region Constructor
        public SinkRegistration(string serverName,bool useExchangeDirectoryServer)
        {
            this.mServername = serverName;
            this._useExchangeDirectoryServer = useExchangeDirectoryServer;
        }
        #endregion

        #region PublicPropertys
        /// <summary>
        /// The first read runs a full ListRegistrations pass, which can also trigger store
        /// enumeration. Later reads return the cached list without querying again.
        /// </summary>
        public StringCollection GhostRegistrations
        {
            get
            {
                if (_ghostRegistrations == null)
                    this.ListRegistrations();
                return _ghostRegistrations;
            }
        }
        public SMTPInfo[] SMTPStores
        {
            get
            {
                return this.mSMTPStores;
            }
        }

        /// <summary>
        /// The register, unregister and listing loops read this property rather than the field, so
        /// they trigger enumeration themselves when needed.
        /// </summary>
        public StorageInfo[] MailboxStores
        {
            get
            {
                if (mMailboxStores.Length == 0 && mPublicStores.Length == 0)
                    this.EnumStores();
                return this.mMailboxStores;
            }
        }

        public StorageInfo[] PublicStores
        {
            get
            {
                if (mMailboxStores.Length == 0 && mPublicStores.Length == 0)
                    this.EnumStores();
                return this.mPublicStores;
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Enumerates stores if needed, then builds a new DataSet of three tables on each read.
        /// Ghost registrations appear only if they were listed earlier, because this getter does
        /// not call ListRegistrations.
        /// </summary>
        public DataSet IntegrationStatus
        {
            get
            {
                if (mMailboxStores.Length == 0 && mPublicStores.Length == 0)
                    this.EnumStores();

                DataSet dstemp = new DataSet();
                DataTable dt = dstemp.Tables.Add("SinkIntegrations");
                dt.BeginInit();
                dt.Columns.Add("Name", Type.GetType("System.String"));
                dt.Columns.Add("MailBoxStatus", Type.GetType("System.Int32"));
                dt.Columns.Add("TimerStatus", Type.GetType("System.Int32"));
                dt.Columns.Add("PublicFolderStatus", Type.GetType("System.Int32"));
                dt.Columns.Add("SMTPStatus", Type.GetType("System.Int32"));
                dt.EndInit();
                dt = dstemp.Tables.Add("Domains");
                dt.BeginInit();
                dt.Columns.Add("Domain", Type.GetType("System.String"));
                dt.EndInit();
                // The table key is spelled "GhostRegistraions", and the lookup below and any
                // reader of the DataSet must use that exact spelling.
                dt = dstemp.Tables.Add("GhostRegistraions");
                dt.BeginInit();
                dt.Columns.Add("Path", Type.GetType("System.String"));
                dt.EndInit();

                dt = dstemp.Tables["SinkIntegrations"];
                dt.BeginLoadData();

                DataRow newRow;
                // Mailbox rows fill MailBoxStatus and TimerStatus, and columns that do not apply
                // get -1. A row of 1, 2, -1, -1 means the sync handler is integrated and the timer
                // is not.
                foreach (StorageInfo si in mMailboxStores)
                {
                    newRow = dt.NewRow();
                    newRow[0] = si.Name;
                    newRow[1] = Convert.ToInt32(si.MailBoxIntegrationState);
                    newRow[2] = Convert.ToInt32(si.TimerIntegrationState);
                    newRow[3] = -1;
                    newRow[4] = -1;
                    dt.Rows.Add(newRow);
                }

                foreach (StorageInfo si in mPublicStores)
                {
                    newRow = dt.NewRow();
                    newRow[0] = si.Name;
                    newRow[1] = -1;
                    newRow[2] = -1;
                    newRow[3] = Convert.ToInt32(si.PublicFolderIntegrationState);
                    newRow[4] = -1;
                    dt.Rows.Add(newRow);
                }

                // SMTP rows carry the instance number in the Name column, because SMTPInfo has no
                // name.
                foreach (SMTPInfo si in mSMTPStores)
                {
                    newRow = dt.NewRow();
                    newRow[0] = si.SMTPInstance;
                    newRow[1] = -1;
                    newRow[2] = -1;
                    newRow[3] = -1;
                    newRow[4] = Convert.ToInt32(si.SMTPIntegrationState);
                    dt.Rows.Add(newRow);
                }
                dt.EndLoadData();
                dt.AcceptChanges();


                dt = dstemp.Tables["Domains"];
                dt.BeginLoadData();
                // Collects distinct domains across all mailbox store owners; public store owner
                // domains are not included. The key lookup is exact, and owner domains are already
                // lowercased.
                Hashtable dtdomains = new Hashtable();
                foreach (StorageInfo si in mMailboxStores)
                {
                    foreach (StorageOwnerInfo soi in si.Owners)
                    {
                        foreach (string domain in soi.Domains)
                        {
                            if (!dtdomains.ContainsKey(domain))
                            {
                                dtdomains.Add(domain, bool.TrueString);
                                newRow = dt.NewRow();
                                newRow[0] = domain;
                                dt.Rows.Add(newRow);
                            }
                        }
                    }
                }
                dt.EndLoadData();
                dt.AcceptChanges();

                if (_ghostRegistrations != null)
                {
                    dt = dstemp.Tables["GhostRegistraions"];
                    dt.BeginLoadData();
                    foreach (string domain in _ghostRegistrations)
                    {
                        newRow = dt.NewRow();
                        newRow[0] = domain;
                        dt.Rows.Add(newRow);
                    }
                    dt.EndLoadData();
                    dt.AcceptChanges();

                }

                return dstemp;
            }
        }

        /// <summary>
        /// Tries every mailbox store. Unlike the sync and timer loops, it leaves the integration
        /// states untouched and returns nothing, so results show only in the activity log and in
        /// StoragePaths.
        /// </summary>
        public void RegisterAsyncMailboxStorageHandlers(ASyncSaveRegistrationData registrationData)
        {
            int c = 0;
            foreach (StorageInfo si in this.MailboxStores)
            {
                if (RegisterAsyncMailboxStorageHandler(si, registrationData))
                    c++;
            }
            // c == 0 also covers an empty store list, so with zero stores the warning "Only 0 of
            // 0" is logged.
            if (c == 0 || c < this.MailboxStores.Length)
                ActivityLog.LogActivityEvent(ACTIVITY_TYPE.adStartup, STATUS_TYPE.adWarning,
                    String.Format("Only {0} of {1} Stores was registered successfully", c, this.MailboxStores.Length));
        }

        public bool RegisterAsyncMailboxStorageHandler(StorageInfo mailboxStoreInfo, ASyncSaveRegistrationData registrationData)
        {
            // Property set for an OnSave registration covering the whole subtree under the event
            // folder (DEEP scope), with a criteria clause that excludes hidden items.
            Hashtable registrationSet = new Hashtable();
            registrationSet.Add("dav:contentclass", "urn:content-class:storeeventreg");
            registrationSet.Add("http://schemas.microsoft.com/exchange/events/EventMethod", "OnSave");
            registrationSet.Add("http://schemas.microsoft.com/exchange/events/SinkClass", registrationData.COMProgID);
            registrationSet.Add("http://schemas.microsoft.com/exchange/events/MatchScope", "DEEP");
            registrationSet.Add("http://schemas.microsoft.com/exchange/events/criteria", "WHERE \"DAV:ishidden\"=FALSE");
            registrationSet.Add("http://schemas.microsoft.com/exchange/events/Priority", "1");
            registrationSet.Add("http://schemas.microsoft.com/exchange/events/Enabled", true);

            // Owners and domains are tried in order, and the first successful write ends the
            // method, so each store gets one registration item even when several paths exist. A
            // failing path is published and the next domain is tried; an owner whose domains all
            // fail is logged before the next owner is tried.
            foreach (StorageOwnerInfo owner in mailboxStoreInfo.Owners)
            {
                foreach (string domain in owner.Domains)
                {
                    try
                    {
                        // Register opens the item with adOpenIfExists, so registering the same
                        // Name again rewrites the existing item's properties instead of failing.
                        this.Register(ExchangePathHelper.FormatItemPath(owner.Name, domain, "StoreEvents/GlobalEvents/"), registrationData.Name, registrationSet);
                        // Store the path of the integration for mailbox owner (used for unregister)
                        mailboxStoreInfo.StoragePaths.Add(ExchangePathHelper.FormatItemPath(owner.Name, domain, "StoreEvents/GlobalEvents/") + registrationData.Name);
                        ActivityLog.LogActivityEvent(ACTIVITY_TYPE.adStartup, STATUS_TYPE.adOK, "Store integration Success on " + owner.Name);
                        return true;
                    }
                    catch (Exception exr)
                    {
                        ExceptionManager.Publish(exr, EXCEPTION_LOG_LEVEL.Medium, ExceptionManager.GenerateCollection(new string[] { "Owner" }, new string[] { owner.Name }));
                    }
                }
                ActivityLog.LogActivityEvent(ACTIVITY_TYPE.adStartup, STATUS_TYPE.adWarning, "Store integration Failure on " + owner.Name);
            }
            // Reached when Owners is empty or every owner and domain path threw.
            return false;
        }

        /// <summary>
        /// Sets each store's MailBoxIntegrationState from its own result and returns false unless
        /// every mailbox store succeeded. For example, if 2 of 3 succeed, "Only 2 of 3" is logged
        /// and false is returned.
        /// </summary>
        public bool RegisterMailboxStorageHandlers(SyncSaveRegistrationData registrationData)
        {
            bool rval = true;
            int c = 0;
            foreach (StorageInfo si in this.MailboxStores)
            {
                if (RegisterMailboxStorageHandler(si, registrationData))
                {
                    c++;
                    si.MailBoxIntegrationState = StorageIntegrationStateEnum.Integrated;
                }
                else
                    si.MailBoxIntegrationState = StorageIntegrationStateEnum.NotIntegrated;
            }
            if (c == 0 || c < this.MailboxStores.Length)
            {
                rval = false;
                ActivityLog.LogActivityEvent(ACTIVITY_TYPE.adStartup, STATUS_TYPE.adWarning,
                    String.Format("Only {0} of {1} Stores was registered successfully", c, this.MailboxStores.Length));
            }
            return rval;
        }

        public bool RegisterMailboxStorageHandler(StorageInfo mailboxStoreInfo, SyncSaveRegistrationData registrationData)
        {
            // OnSyncSave with scope ANY and no criteria property, so unlike the OnSave set, no
            // hidden-item filter is written.
            Hashtable RegistrationSet = new Hashtable();
            RegistrationSet.Add("dav:contentclass", "urn:content-class:storeeventreg");
            RegistrationSet.Add("http://schemas.microsoft.com/exchange/events/EventMethod", "OnSyncSave");
            RegistrationSet.Add("http://schemas.microsoft.com/exchange/events/SinkClass", registrationData.COMProgID);
            RegistrationSet.Add("http://schemas.microsoft.com/exchange/events/MatchScope", "ANY");
            RegistrationSet.Add("http://schemas.microsoft.com/exchange/events/Priority", "1");
            RegistrationSet.Add("http://schemas.microsoft.com/exchange/events/Enabled", true);

            // Same first-success loop over owners and domains as the OnSave registration.
            foreach (StorageOwnerInfo owner in mailboxStoreInfo.Owners)
            {
                foreach (string domain in owner.Domains)
                {
                    try
                    {
                        this.Register(ExchangePathHelper.FormatItemPath(owner.Name, domain, "StoreEvents/GlobalEvents/"), registrationData.Name, RegistrationSet);
                        // Store the path of the integration for mailbox owner (used for unregister)
                        mailboxStoreInfo.StoragePaths.Add(ExchangePathHelper.FormatItemPath(owner.Name, domain, "StoreEvents/GlobalEvents/") + registrationData.Name);
                        ActivityLog.LogActivityEvent(ACTIVITY_TYPE.adStartup, STATUS_TYPE.adOK, "Store integration Success on " + owner.Name);
                        return true;
                    }
                    catch (Exception exr)
                    {
                        ExceptionManager.Publish(exr, EXCEPTION_LOG_LEVEL.Medium, ExceptionManager.GenerateCollection(new string[] { "Owner" }, new string[] { owner.Name }));
                    }
                }
                ActivityLog.LogActivityEvent(ACTIVITY_TYPE.adStartup, STATUS_TYPE.adWarning, "Store integration Failure on " + owner.Name);
            }
            return false;
        }

        /// <summary>
        /// Mirrors the sync loop but updates TimerIntegrationState, and returns nothing.
        /// </summary>
        public void RegisterMailboxTimerHandlers(TimerRegistrationData registrationData)
        {
            int c = 0;
            foreach (StorageInfo si in this.MailboxStores)
            {
                if (RegisterMailboxTimerHandler(si, registrationData))
                {
                    c++;
                    si.TimerIntegrationState = StorageIntegrationStateEnum.Integrated;
                }
                else
                    si.TimerIntegrationState = StorageIntegrationStateEnum.NotIntegrated;
            }
            if (c == 0 || c < this.MailboxStores.Length)
                ActivityLog.LogActivityEvent(ACTIVITY_TYPE.adStartup, STATUS_TYPE.adWarning,
                    String.Format("Only {0} of {1} Timers was registered successfully", c, this.MailboxStores.Length));
        }

        public bool RegisterMailboxTimerHandler(StorageInfo mailboxStoreInfo, TimerRegistrationData registrationData)
        {
            // The OnTimer set adds the start time and the interval from the registration data;
            // both are written as field values without conversion.
            Hashtable RegistrationSet = new Hashtable();
            RegistrationSet.Add("dav:contentclass", "urn:content-class:storeeventreg");
            RegistrationSet.Add("http://schemas.microsoft.com/exchange/events/EventMethod", "OnTimer");
            RegistrationSet.Add("http://schemas.microsoft.com/exchange/events/SinkClass", registrationData.COMProgID);
            RegistrationSet.Add("http://schemas.microsoft.com/exchange/events/MatchScope", "ANY");
            RegistrationSet.Add("http://schemas.microsoft.com/exchange/events/Priority", "1");
            RegistrationSet.Add("http://schemas.microsoft.com/exchange/events/Enabled", true);
            RegistrationSet.Add("http://schemas.microsoft.com/exchange/events/TimerStartTime", registrationData.StartTime);
            RegistrationSet.Add("http://schemas.microsoft.com/exchange/events/TimerInterval", registrationData.Interval);

            foreach (StorageOwnerInfo owner in mailboxStoreInfo.Owners)
            {
                foreach (string domain in owner.Domains)
                {
                    try
                    {
                        // Timer items go into the same GlobalEvents folder as the save
                        // registrations. Their Names must differ, or one Register call rewrites
                        // the other's item.
                        this.Register(ExchangePathHelper.FormatItemPath(owner.Name, domain, "StoreEvents/GlobalEvents/"), registrationData.Name, RegistrationSet);
                        // Store the path of the integration for mailbox owner (used for unregister)
                        mailboxStoreInfo.StoragePaths.Add(ExchangePathHelper.FormatItemPath(owner.Name, domain, "StoreEvents/GlobalEvents/") + registrationData.Name);
                        ActivityLog.LogActivityEvent(ACTIVITY_TYPE.adStartup, STATUS_TYPE.adOK, "Timer integration Success on " + owner.Name);
                        return true;
                    }
                    catch (Exception exr)
                    {
                        ExceptionManager.Publish(exr, EXCEPTION_LOG_LEVEL.Medium, ExceptionManager.GenerateCollection(new string[] { "Owner" }, new string[] { owner.Name }));
                    }
                }
                ActivityLog.LogActivityEvent(ACTIVITY_TYPE.adStartup, STATUS_TYPE.adWarning, "Timer integration Failure on " + owner.Name);
            }
            return false;
        }

        /// <summary>
        /// Same counting pattern over PublicStores, updating PublicFolderIntegrationState; false
        /// means at least one public store failed, or there were none.
        /// </summary>
        public bool RegisterPublicStorageHandlers(SyncSaveRegistrationData registrationData)
        {
            bool rval = true;
            int c = 0;
            foreach (StorageInfo si in this.PublicStores)
            {
                if (RegisterPublicStorageHandler(si, registrationData))
                {
                    c++;
                    si.PublicFolderIntegrationState = StorageIntegrationStateEnum.Integrated;
                }
                else
                    si.PublicFolderIntegrationState = StorageIntegrationStateEnum.NotIntegrated;
            }
            if (c == 0 || c < this.PublicStores.Length)
            {
                ActivityLog.LogActivityEvent(ACTIVITY_TYPE.adStartup, STATUS_TYPE.adWarning,
                    String.Format("Only {0} of {1} Public Stores was registered successfully", c, this.PublicStores.Length));
                rval = false;
            }

            return rval;
        }

        public bool RegisterPublicStorageHandler(StorageInfo publicStoreInfo, SyncSaveRegistrationData registrationData)
        {
            Hashtable RegistrationSet = new Hashtable();
            RegistrationSet.Add("dav:contentclass", "urn:content-class:storeeventreg");
            RegistrationSet.Add("http://schemas.microsoft.com/exchange/events/EventMethod", "OnSyncSave");
            RegistrationSet.Add("http://schemas.microsoft.com/exchange/events/SinkClass", registrationData.COMProgID);
            RegistrationSet.Add("http://schemas.microsoft.com/exchange/events/MatchScope", "ANY");
            RegistrationSet.Add("http://schemas.microsoft.com/exchange/events/Priority", "1");
            RegistrationSet.Add("http://schemas.microsoft.com/exchange/events/Enabled", true);

            foreach (StorageOwnerInfo owner in publicStoreInfo.Owners)
            {
                foreach (string domain in owner.Domains)
                {
                    try
                    {
                        // Public store items go under the folder built by
                        // FormatPublicFolderItemPath with an empty item part and the flag true.
                        // ListRegistrations uses the flag false plus a NON_IPM_SUBTREE rewrite
                        // instead.
                        this.Register(ExchangePathHelper.FormatPublicFolderItemPath(owner.Name, domain, "", true), registrationData.Name, RegistrationSet);
                        // Store the path of the integration for mailbox owner (used for unregister)
                        publicStoreInfo.StoragePaths.Add(ExchangePathHelper.FormatPublicFolderItemPath(owner.Name, domain, "", true) + registrationData.Name);
                        ActivityLog.LogActivityEvent(ACTIVITY_TYPE.adStartup, STATUS_TYPE.adOK, "Store integration Success on " + owner.Name);
                        return true;
                    }
                    catch (Exception exr)
                    {
                        ExceptionManager.Publish(exr, EXCEPTION_LOG_LEVEL.Medium, ExceptionManager.GenerateCollection(new string[] { "Owner" }, new string[] { owner.Name }));
                    }
                }
                ActivityLog.LogActivityEvent(ACTIVITY_TYPE.adStartup, STATUS_TYPE.adWarning, "Store integration Failure on " + owner.Name);
            }
            return false;
        }

        /// <summary>
        /// The per-store results are discarded, so failures appear only in the published exceptions
        /// and the activity log.
        /// </summary>
        public void UnRegisterAsyncMailboxStorageHandlers(ASyncSaveRegistrationData registrationData)
        {
            foreach (SinkRegistration.StorageInfo si in this.MailboxStores)
                this.UnRegisterAsyncMailboxStorageHandler(si, registrationData);
        }

        /// <summary>
        /// Deletes the item named by registrationData.Name from the first owner and domain event
        /// folder where UnRegister does not throw. UnRegister swallows one specific COM error code,
        /// so a path that raises that code also counts as success and stops the loop.
        /// </summary>
        public bool UnRegisterAsyncMailboxStorageHandler(StorageInfo mailboxStoreInfo, ASyncSaveRegistrationData registrationData)
        {
            foreach (StorageOwnerInfo owner in mailboxStoreInfo.Owners)
            {
                foreach (string domain in owner.Domains)
                {
                    try
                    {
                        this.UnRegister(ExchangePathHelper.FormatItemPath(owner.Name, domain, "StoreEvents/GlobalEvents/"), registrationData.Name);
                        return true;
                    }
                    catch (Exception exr)
                    {
                        ExceptionManager.Publish(exr, EXCEPTION_LOG_LEVEL.Medium, ExceptionManager.GenerateCollection(new string[] { "Owner" }, new string[] { owner.Name }));
                    }
                }
                ActivityLog.LogActivityEvent(ACTIVITY_TYPE.adUnspecified, STATUS_TYPE.adWarning, "Public Store integration removal failure on " + owner.Name);
            }
            return false;

        }

        /// <summary>
        /// Calls the per-store removal for every mailbox store and ignores each result.
        /// </summary>
        public void UnRegisterMailboxStorageHandlers(SyncSaveRegistrationData registrationData)
        {
            foreach (SinkRegistration.StorageInfo si in this.MailboxStores)
                this.UnRegisterMailboxStorageHandler(si, registrationData);
        }

        /// <summary>
        /// Same first-success loop as the async removal, for the item named by the sync
        /// registration data.
        /// </summary>
        public bool UnRegisterMailboxStorageHandler(StorageInfo mailboxStoreInfo, SyncSaveRegistrationData registrationData)
        {
            foreach (StorageOwnerInfo owner in mailboxStoreInfo.Owners)
            {
                foreach (string domain in owner.Domains)
                {
                    try
                    {
                        this.UnRegister(ExchangePathHelper.FormatItemPath(owner.Name, domain, "StoreEvents/GlobalEvents/"), registrationData.Name);
                        return true;
                    }
                    catch (Exception exr)
                    {
                        ExceptionManager.Publish(exr, EXCEPTION_LOG_LEVEL.Medium, ExceptionManager.GenerateCollection(new string[] { "Owner" }, new string[] { owner.Name }));
                    }
                }
                ActivityLog.LogActivityEvent(ACTIVITY_TYPE.adUnspecified, STATUS_TYPE.adWarning, "Mailbox Store integration removal failure on " + owner.Name);
            }
            return false;
        }

        /// <summary>
        /// Removes the timer item from every mailbox store; per-store results are discarded.
        /// </summary>
        public void UnRegisterMailboxTimerHandlers(TimerRegistrationData registrationData)
        {
            foreach (SinkRegistration.StorageInfo si in this.MailboxStores)
                this.UnRegisterMailboxTimerHandler(si, registrationData);
        }

        /// <summary>
        /// The timer item lives in the same event folder as the save items, so it is deleted by its
        /// own Name.
        /// </summary>
        public bool UnRegisterMailboxTimerHandler(StorageInfo mailboxStoreInfo, TimerRegistrationData registrationData)
        {
            foreach (StorageOwnerInfo owner in mailboxStoreInfo.Owners)
            {
                foreach (string domain in owner.Domains)
                {
                    try
                    {
                        this.UnRegister(ExchangePathHelper.FormatItemPath(owner.Name, domain, "StoreEvents/GlobalEvents/"), registrationData.Name);
                        return true;
                    }
                    catch (Exception exr)
                    {
                        ExceptionManager.Publish(exr, EXCEPTION_LOG_LEVEL.Medium, ExceptionManager.GenerateCollection(new string[] { "Owner" }, new string[] { owner.Name }));
                        // As in the other removals, a failure here goes on to the next domain of
                        // this owner.
                        continue;
                    }
                }
                ActivityLog.LogActivityEvent(ACTIVITY_TYPE.adUnspecified, STATUS_TYPE.adWarning, "Timer integration removal failure on " + owner.Name);
            }
            return false;
        }

        /// <summary>
        /// Removes the sync item from every public store; per-store results are discarded.
        /// </summary>
        public void UnRegisterPublicStorageHandlers(SyncSaveRegistrationData registrationData)
        {
            foreach (SinkRegistration.StorageInfo si in this.PublicStores)
                this.UnRegisterPublicStorageHandler(si, registrationData);
        }

        public bool UnRegisterPublicStorageHandler(StorageInfo publicStoreInfo, SyncSaveRegistrationData registrationData)
        {
            foreach (StorageOwnerInfo owner in publicStoreInfo.Owners)
            {
                foreach (string domain in owner.Domains)
                {
                    try
                    {
                        // Uses the same folder path as RegisterPublicStorageHandler, so the item
                        // is found only if it was registered with the same Name.
                        this.UnRegister(ExchangePathHelper.FormatPublicFolderItemPath(owner.Name, domain, "", true), registrationData.Name);
                        return true;
                    }
                    catch (Exception exr)
                    {
                        ExceptionManager.Publish(exr, EXCEPTION_LOG_LEVEL.Medium, ExceptionManager.GenerateCollection(new string[] { "Owner" }, new string[] { owner.Name }));
                    }
                }
                ActivityLog.LogActivityEvent(ACTIVITY_TYPE.adUnspecified, STATUS_TYPE.adWarning, "Public Store integration removal failure on " + owner.Name);
            }
            return false;
        }

        /// <summary>
        /// Returns the wrapper's InstallTransportAgent result. A false result becomes an exception
        /// carrying GetLastErrorMessage, so it takes the same publish-and-log path as COM failures.
        /// </summary>
        public bool RegisterExchangeV8Agent(string name, string path, string factory)
        {
            bool rval = true;
            try
            {
                // Installs the transport agent through the "PellaLor.ExchangeServer2007" COM
                // wrapper. On success, SMTPStores is replaced by a single entry (instance 1,
                // priority 1) marked Integrated, which is the only SMTP row IntegrationStatus can
                // show.
                using (COMWrapper w = new COMWrapper("PellaLor.ExchangeServer2007"))
                {
                    object[] args = new object[] { name, path, factory };
                    // isByRef marks which args the wrapper writes back; all three are inputs here.
                    bool[] isByRef = new bool[] { false, false, false };
                    rval = Convert.ToBoolean(w.callMethod("InstallTransportAgent", ref args, isByRef));
                    if (!rval)
                        throw new Exception(Convert.ToString(w.callMethod("GetLastErrorMessage")));

                    // The SMTP sink always gets integrated, if exchange 8.0 is available
                    ArrayList al = new ArrayList();
                    al.Add(new SMTPInfo(1, 1));
                    ((SMTPInfo)al[0]).SMTPIntegrationState = StorageIntegrationStateEnum.Integrated;
                    this.mSMTPStores = al.ToArray(typeof(SMTPInfo)) as SMTPInfo[];
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(ex, EXCEPTION_LOG_LEVEL.Important);
                ActivityLog.LogActivityEvent(ACTIVITY_TYPE.adStartup, STATUS_TYPE.adWarning, "Could not integrate SMTP Handler");
                rval = false;
            }
            return rval;
        }


        /// <summary>
        /// Returns true unless the wrapper reports failure or throws. Failures are published but,
        /// unlike the install path, not written to the activity log.
        /// </summary>
        public bool UnregisterExchangeV8Agent(string name)
        {
            bool rval = true;
            try
            {
                using (COMWrapper w = new COMWrapper("PellaLor.ExchangeServer2007"))
                {
                    object[] args = new object[] { "SFExAgent" };
                    bool[] isByRef = new bool[] { false };
                    if (!Convert.ToBoolean(w.callMethod("UninstallTransportAgent", ref args, isByRef)))
                        throw new Exception(Convert.ToString(w.callMethod("GetLastErrorMessage")));
                }
            }
            catch (Exception ex)
            {
                rval = false;
                ExceptionManager.Publish(ex, EXCEPTION_LOG_LEVEL.Important);
            }
            return rval;
        }

        /// <summary>
        /// Walks every SEO source type and keeps the one whose ID equals smtpSourceTypeId. In each
        /// of its sources whose display name contains "smtpsvc", it removes every binding under
        /// smtpSinkId whose display name equals registrationData.Name.
        /// </summary>
        public bool UnRegisterSMTPHandler(SMTPOnArrivalRegistrationData registrationData)
        {
            bool rval = true;

            string name = "smtpsvc";
            int instance = 1;
            string smtpSinkId = "{ff3caa23-00b9-11d2-9dfb-00C04FA322BA}";
            string smtpSourceTypeId = "{FB65C4DC-E468-11D1-AA67-00C04FA345F6}";

            SEO.IEventManager em = null;
            SEO.IEventSourceTypes srcTypes = null;
            SEO.IEventSources srcs = null;

            try
            {
                string src;

                src = string.Format("{0} {1}", name, instance).ToLower();
                em = new SEO.CEventManagerClass();
                srcTypes = em.SourceTypes;
                foreach (SEO.IEventSourceType srcType in srcTypes)
                {

                    // The ID check is an ordinal, case-sensitive string comparison that includes
                    // the braces.
                    if (srcType.ID == smtpSourceTypeId)
                    {
                        srcs = srcType.Sources;
                        foreach (SEO.IEventSource s in srcs)
                        {
                            src = s.DisplayName;
                            // The display name is lowercased before the check, so any source whose
                            // name contains "smtpsvc" in any letter case is processed.
                            if (src.ToLower().IndexOf(name) != -1)
                            {
                                SEO.IEventBindings bindings = ((SEO.IEventBindingManager)s.GetBindingManager()).get_Bindings(smtpSinkId);
                                foreach (SEO.IEventBinding b in bindings)
                                {
                                    // Display names are compared exactly, so a binding whose name
                                    // differs only in letter case is left in place.
                                    if (b.DisplayName == registrationData.Name)
                                    {
                                        object id = b.ID;
                                        bindings.Remove(ref id);
                                    }
                                }
                                // Bindings are released for each source inside the loop; srcTypes
                                // and em are released in finally, even after an exception.
                                Marshal.ReleaseComObject(bindings);
                                bindings = null;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one partway through removal, returns false; bindings
                // already removed stay removed.
                rval = false;
                ExceptionManager.Publish(ex, EXCEPTION_LOG_LEVEL.Important);
            }
            finally
            {
                if (srcTypes != null)
                {
                    Marshal.ReleaseComObject(srcTypes);
                    srcTypes = null;
                }
                if (em != null)
                {
                    Marshal.ReleaseComObject(em);
                    em = null;
                }
            }

            return rval;
        }

        #endregion

        /// <summary>
        /// Writes one item at path + itemName through ExOLEDB. It opens the connection on the
        /// folder path, opens or creates the record, sets every property by name, then updates and
        /// commits. itemName is appended without a separator, so path must end in "/", as the
        /// "StoreEvents/GlobalEvents/" paths do.
        /// </summary>
        private void Register(string path, string itemName, Hashtable properties)
        {
            ADODB.Connection conn = Tools.COM.ADO.ADOObjectPool.Current.GetConnectionObject();
            try
            {
                conn.Provider = "ExOleDB.DataSource";
                conn.Open(path, "", "", -1);
                conn.BeginTrans();
                ADODB.Record rec = Tools.COM.ADO.ADOObjectPool.Current.GetRecordObject();
                try
                {
                    rec.Open(path + itemName, conn, ADODB.ConnectModeEnum.adModeReadWrite,
                        ADODB.RecordCreateOptionsEnum.adOpenIfExists, ADODB.RecordOpenOptionsEnum.adOpenRecordUnspecified, "", "");
                    // Each Hashtable key's ToString is used as the field name, and its value is
                    // written as given.
                    foreach (DictionaryEntry key in properties)
                        rec.Fields[key.Key.ToString()].Value = key.Value;
                    rec.Fields.Update();
                    conn.CommitTrans();
                    rec.Close();
                }
                catch (COMException COMex)
                {
                    // ExternalException is the base of COMException, not a subclass, so the outer
                    // catch does not wrap it again, and this message about the record update
                    // reaches the caller.
                    throw new ExternalException("Failed to update record data on path: " + path, COMex);
                }
                catch (Exception)
                {
                    throw;
                }
                finally
                {
                    // The record is handed back to the ADO helper here, before the connection is
                    // closed in the outer finally, on both success and failure.
                    Tools.COM.ADO.ADOHelper.CloseRecord(ref rec, true);
                }
            }
            catch (COMException COMex)
            {
                throw new ExternalException("Failed to open connection to: " + path, COMex);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                Tools.COM.ADO.ADOHelper.CloseConnection(ref conn, true);
            }
        }

        /// <summary>
        /// Opens the connection on the folder path and deletes path + itemName; unlike Register, it
        /// starts no transaction. adFailIfNotExists makes opening an absent record raise a COM
        /// error instead of creating it.
        /// </summary>
        private void UnRegister(string path, string itemName)
        {
            ADODB.Connection conn = Tools.COM.ADO.ADOObjectPool.Current.GetConnectionObject();
            try
            {
                conn.Provider = "ExOleDB.DataSource";
                conn.Open(path, "", "", -1);
                ADODB.Record rec = Tools.COM.ADO.ADOObjectPool.Current.GetRecordObject();
                try
                {
                    rec.Open(path + itemName, conn, ADODB.ConnectModeEnum.adModeReadWrite,
                        ADODB.RecordCreateOptionsEnum.adFailIfNotExists, ADODB.RecordOpenOptionsEnum.adOpenRecordUnspecified, "", "");
                    rec.DeleteRecord(path + itemName, false);
                }
                catch (COMException COMex)
                {
                    // COM errors with this one HRESULT are swallowed, so the removal is treated as
                    // done; any other code is wrapped in an ExternalException.
                    if (COMex.ErrorCode != -2141913024)
                        throw new ExternalException("Failed to delete record data on path: " + path, COMex);
                }
                catch (Exception)
                {
                    throw;
                }
                finally
                {
                    Tools.COM.ADO.ADOHelper.CloseRecord(ref rec, true);
                }
            }
            catch (COMException COMex)
            {
                throw new ExternalException("Failed to open connection to: " + path, COMex);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                Tools.COM.ADO.ADOHelper.CloseConnection(ref conn, true);
            }
        }

        #region Out of date
        /// <summary>
        /// Chooses the enumeration path from Configuration.ExchangeVersion: only Exchange_2007 uses
        /// the COM wrapper, and every other value goes through CDO.
        /// </summary>
        private void EnumStores()
        {
            if (Configuration.ExchangeVersion == ExchangeServerVersion.Exchange_2007)
                EnumStoresV80();
            else
                EnumStoresV60();
        }
        /// <summary>
        /// Store data here comes from the "PellaLor.ExchangeServer2007" COM wrapper, and only
        /// stores whose server name (args[4]) exactly equals mServername are kept. The state is
        /// always passed as 0, so these stores always show as Online.
        /// </summary>
        private void EnumStoresV80()
        {

            ArrayList storageList = new ArrayList();
            ArrayList publicStorageList = new ArrayList();
            try
            {

                using (COMWrapper w = new COMWrapper("PellaLor.ExchangeServer2007"))
                {
                    ArrayList domains = new ArrayList();
                    // A count of -1 means failure. The exception thrown is published by the catch
                    // below, and both store arrays end up empty because no stores were added yet.
                    int c = Convert.ToInt32(w.callMethod("DomainNameCount"));
                    if (c == -1)
                        throw new Exception(Convert.ToString(w.callMethod("GetLastErrorMessage")));
                    for (int idx = 0; idx != c; idx++)
                    {
                        object[] args = new object[] { idx, null };
                        bool[] isByRef = new bool[] { false, true };
                        // Domains whose lookup returns false are skipped; args[1] is the by-ref
                        // slot the wrapper fills.
                        if (Convert.ToBoolean(w.callMethod("GetDomainName", ref args, isByRef)))
                            domains.Add(args[1]);
                    }

                    // For each store the wrapper fills args[1] with the name, args[2] with the
                    // GUID, args[3] with the path and args[4] with the server. GenerateStorageInfo
                    // takes the path before the GUID, hence the swapped order in the call below.
                    int storeCount = Convert.ToInt32(w.callMethod("MailboxStoreCount"));
                    for (int idx = 0; idx != storeCount; idx++)
                    {
                        object[] args = new object[] { idx, null, null, null, null };
                        bool[] isByRef = new bool[] { false, true, true, true, true };
                        if (Convert.ToBoolean(w.callMethod("GetMailboxStore", ref args, isByRef)))
                        {
                            if (args[4] != null)
                            {
                                if (Convert.ToString(args[4]) == this.mServername)
                                {
                                    // Every store receives the same domain list gathered above,
                                    // and the state argument 0 maps to Online.
                                    StorageInfo si = StorageInfo.GenerateStorageInfo(StorageTypeEnum.MailboxStore,
                                        Convert.ToString(args[1]), 0, Convert.ToString(args[3]), Convert.ToString(args[2]), domains.ToArray(typeof(string)) as string[]);
                                    if (si != null)
                                        storageList.Add(si);
                                }
                            }
                        }
                    }

                    // Public stores use the same argument layout and the same exact server-name
                    // check.
                    storeCount = Convert.ToInt32(w.callMethod("PublicFolderStoreCount"));
                    for (int idx = 0; idx != storeCount; idx++)
                    {
                        object[] args = new object[] { idx, null, null, null, null };
                        bool[] isByRef = new bool[] { false, true, true, true, true };
                        if (Convert.ToBoolean(w.callMethod("GetPublicFolderStore", ref args, isByRef)))
                        {
                            if (args[4] != null)
                            {
                                if (Convert.ToString(args[4]) == this.mServername)
                                {
                                    StorageInfo si = StorageInfo.GenerateStorageInfo(StorageTypeEnum.PublicStore,
                                        Convert.ToString(args[1]), 0, Convert.ToString(args[3]), Convert.ToString(args[2]), domains.ToArray(typeof(string)) as string[]);
                                    if (si != null)
                                        publicStorageList.Add(si);
                                }
                            }
                        }
                    }
                }
            }
            catch (COMException COMex)
            {
                // Errors are published, not rethrown. Stores added before the failure are still
                // assigned below, so enumeration can yield a partial list.
                ExceptionManager.Publish(new Exception("External error while accessing Exchange Server ", COMex), EXCEPTION_LOG_LEVEL.Important);
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(new Exception("Logical error while enumerating Exchange stores", ex), EXCEPTION_LOG_LEVEL.Important);
            }

            this.mMailboxStores = storageList.ToArray(typeof(StorageInfo)) as StorageInfo[];
            this.mPublicStores = publicStorageList.ToArray(typeof(StorageInfo)) as StorageInfo[];

            return;
        }

        private void EnumStoresV65()
        {
            EnumStoresV60();
        }

        private void EnumStoresV60()
        {
            ArrayList storageList = new ArrayList();
            ArrayList publicStorageList = new ArrayList();
            // The CDO server object is released in the outer finally, whatever happens inside.
            CDO.ExchangeServer ERSrv = new CDO.ExchangeServerClass();
            try
            {
                // Open the Exchange server
                ERSrv.DataSource.Open(mServername, null, ADODB.ConnectModeEnum.adModeRead, ADODB.RecordCreateOptionsEnum.adFailIfNotExists, ADODB.RecordOpenOptionsEnum.adOpenRecordUnspecified, "", "");

                // Get the name of the directory server on the Exchange server
                string DirectoryServerName = ERSrv.DirectoryServer;
                if (!_useExchangeDirectoryServer) 
                {
                    using (DirectoryEntry ld = new DirectoryEntry("LDAP://rootDSE"))
                    {
                        // The rootDSE's dnsHostName is the host name of the directory server this
                        // process binds to by default.
                        DirectoryServerName = ld.Properties["dnsHostName"].Value.ToString().Trim();
                        ld.Close();
                    }
                }

                // Go through each storage group on the Exchange server
                foreach (object oGroup in new ArrayList((Array)ERSrv.StorageGroups))
                {
                    // Open each storage group
                    CDO.StorageGroup SGroup = new CDO.StorageGroupClass();
                    try
                    {
                        // Storage groups, mailbox stores and public stores are each opened by
                        // combining the directory server name with the distinguished name returned
                        // by the parent object.
                        SGroup.DataSource.Open(string.Format("LDAP://{0}/{1}", DirectoryServerName, oGroup.ToString()), null, ADODB.ConnectModeEnum.adModeRead, ADODB.RecordCreateOptionsEnum.adFailIfNotExists, ADODB.RecordOpenOptionsEnum.adOpenRecordUnspecified, "", "");
                        // Go through each mailbox store in the storage group
                        foreach (object oStore in new ArrayList((Array)SGroup.MailboxStoreDBs))
                        {
                            // Open each mailbox store
                            CDO.MailboxStoreDB MStoreDB = new CDO.MailboxStoreDBClass();
                            try
                            {
                                MStoreDB.DataSource.Open(string.Format("LDAP://{0}/{1}", DirectoryServerName, oStore.ToString()), null, ADODB.ConnectModeEnum.adModeRead, ADODB.RecordCreateOptionsEnum.adFailIfNotExists, ADODB.RecordOpenOptionsEnum.adOpenRecordUnspecified, "", "");
                                try
                                {
                                    // The mailbox store's distinguished name becomes Path, which
                                    // the directory-lookup constructor uses as homeMDB in its
                                    // owner search. Failures there, including the search itself,
                                    // are published at Medium level and the store is skipped.
                                    StorageInfo si = StorageInfo.GenerateStorageInfo(StorageTypeEnum.MailboxStore, MStoreDB.Name, (int)MStoreDB.Status, oStore.ToString());
                                    if (si != null)
                                        storageList.Add(si);
                                }
                                catch (Exception ex)
                                {
                                    ExceptionManager.Publish(ex, EXCEPTION_LOG_LEVEL.Medium);
                                }
                            }
                            catch (COMException COMex)
                            {
                                // A COM failure while opening one mailbox store is published, and
                                // the loop goes on to the next store.
                                ExternalException ex = new ExternalException("External failure while accessing MailboxStorage Data for " + oStore.ToString(), COMex);
                                ExceptionManager.Publish(ex, EXCEPTION_LOG_LEVEL.Important);
                            }
                            catch (Exception)
                            {
                                throw;
                            }
                            finally
                            {
                                Marshal.ReleaseComObject(MStoreDB);
                            }
                        }

                        // Go through each public store in the storage group
                        foreach (object oStore in new ArrayList((Array)SGroup.PublicStoreDBs))
                        {
                            // Open each public store
                            CDO.PublicStoreDB PStoreDB = new CDO.PublicStoreDBClass();
                            try
                            {
                                PStoreDB.DataSource.Open(string.Format("LDAP://{0}/{1}", DirectoryServerName, oStore.ToString()), null, ADODB.ConnectModeEnum.adModeRead, ADODB.RecordCreateOptionsEnum.adFailIfNotExists, ADODB.RecordOpenOptionsEnum.adOpenRecordUnspecified, "", "");
                                try
                                {
                                    // Public stores pass FolderTree as the path, so the
                                    // StoreEvents search matches homeMDB against that value.
                                    StorageInfo si = StorageInfo.GenerateStorageInfo(StorageTypeEnum.PublicStore, PStoreDB.Name, (int)PStoreDB.Status, PStoreDB.FolderTree);
                                    if (si != null)
                                        publicStorageList.Add(si);
                                }
                                catch (Exception ex)
                                {
                                    ExceptionManager.Publish(ex, EXCEPTION_LOG_LEVEL.Medium);
                                }
                            }
                            catch (COMException COMex)
                            {
                                // Unlike mailbox stores, a COM failure on a public store is
                                // rethrown as an ExternalException. The storage-group catch
                                // publishes it, and the remaining public stores of that group are
                                // skipped.
                                throw new ExternalException("External failure while accessing PublicStorage Data for " + oStore.ToString(), COMex);
                            }
                            catch (Exception)
                            {
                                throw;
                            }
                            finally
                            {
                                Marshal.ReleaseComObject(PStoreDB);
                            }
                        }
                    }
                    catch (ExternalException COMex)
                    {
                        // Because COMException derives from ExternalException, raw COM errors from
                        // opening the group also land here, and enumeration goes on with the next
                        // group.
                        ExternalException ex = new ExternalException("External failure while accessing Storage Data for " + oGroup.ToString(), COMex);
                        ExceptionManager.Publish(ex, EXCEPTION_LOG_LEVEL.Important);
                    }
                    catch (Exception)
                    {
                        // Other exceptions leave the group loop for the outer catch, which ends
                        // enumeration with the stores collected so far.
                        throw;
                    }
                    finally
                    {
                        Marshal.ReleaseComObject(SGroup);
                    }
                }
            }
            catch (COMException COMex)
            {
                ExceptionManager.Publish(new Exception("External error while accessing Exchange Server ", COMex), EXCEPTION_LOG_LEVEL.Important);
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(new Exception("Logical error while enumerating Exchange stores", ex), EXCEPTION_LOG_LEVEL.Important);
            }
            finally
            {
                Marshal.ReleaseComObject(ERSrv);
            }

            this.mMailboxStores = storageList.ToArray(typeof(StorageInfo)) as StorageInfo[];
            this.mPublicStores = publicStorageList.ToArray(typeof(StorageInfo)) as StorageInfo[];
            return;
        }
        #endregion

        #region Managing dead-registrations

        /// <summary>
        /// Rebuilds the list in place. For every mailbox store owner and domain it searches two
        /// event folders deeply; for public stores it searches two folders under NON_IPM_SUBTREE
        /// shallowly. Each matching item is added as folder path plus display name, and an error on
        /// one folder is published while the next folder is still tried.
        /// </summary>
        public StringCollection ListRegistrations()
        {
            if (_ghostRegistrations == null)
            {
                // The collection object is reused, so a caller holding the result of an earlier
                // call sees it cleared and refilled.
                _ghostRegistrations = new StringCollection();
            }
            _ghostRegistrations.Clear();

            string[] paths = new string[] { "StoreEvents/GlobalEvents/", "StoreEvents/internal/" };

            // Mailbox sinkregistration listing
            foreach (StorageInfo info in this.MailboxStores)
            {
                foreach (StorageOwnerInfo soi in info.Owners)
                {
                    foreach (string domain in soi.Domains)
                    {
                        foreach (string path in paths)
                        {
                            // Each folder gets its own pooled connection, which is returned in the
                            // finally even when opening fails.
                            ADODB.Connection conn = Tools.COM.ADO.ADOObjectPool.Current.GetConnectionObject();
                            conn.Provider = "ExOleDB.DataSource";
                            ADODB.Recordset recopen = null;
                            try
                            {

                                string formattedpath = ExchangePathHelper.FormatItemPath(soi.Name, domain, path);
                                conn.Open(formattedpath, "", "", 0);

                                // Deep traversal also returns items in subfolders; folders
                                // themselves are excluded by the DAV:isfolder condition.
                                string sql = string.Format("SELECT \"DAV:displayname\", \"http://schemas.microsoft.com/exchange/permanenturl\", \"DAV:contentclass\", \"http://schemas.microsoft.com/exchange/events/SinkClass\" FROM SCOPE('DEEP TRAVERSAL OF \"{0}\"') WHERE \"DAV:isfolder\"=False", formattedpath);

                                recopen = Tools.COM.ADO.ADOObjectPool.Current.GetRecordSetObject();
                                recopen.Open(sql, conn, ADODB.CursorTypeEnum.adOpenForwardOnly, ADODB.LockTypeEnum.adLockReadOnly, -1);
                                while (!recopen.EOF)
                                {

                                    string displayname = recopen.Fields["DAV:displayname"].Value.ToString();
                                    string sinkClass = recopen.Fields["http://schemas.microsoft.com/exchange/events/SinkClass"].Value.ToString();
                                    // A registration counts as ours when "PellaLor" appears,
                                    // case-sensitively, in either its display name or its sink
                                    // ProgID. Entries from earlier installs that match are listed,
                                    // but so is the current install's own registration.
                                    if (displayname.IndexOf("PellaLor") != -1 || sinkClass.IndexOf("PellaLor") != -1)
                                        _ghostRegistrations.Add(formattedpath + recopen.Fields["DAV:displayname"].Value.ToString());

                                    recopen.MoveNext();
                                }
                            }
                            catch (Exception exr)
                            {
                                ExceptionManager.Publish(exr, EXCEPTION_LOG_LEVEL.Important);
                            }
                            finally
                            {
                                Tools.COM.ADO.ADOHelper.CloseRecordSet(ref recopen, true);
                                Tools.COM.ADO.ADOHelper.CloseConnection(ref conn, true);
                            }
                        }
                    }
                }
            }

            // Public sinkregistration listing
            paths = new string[] { "GlobalEvents/", "internal/" };
            foreach (StorageInfo info in this.PublicStores)
            {
                foreach (StorageOwnerInfo soi in info.Owners)
                {
                    foreach (string domain in soi.Domains)
                    {
                        foreach (string path in paths)
                        {
                            ADODB.Connection conn = Tools.COM.ADO.ADOObjectPool.Current.GetConnectionObject();
                            conn.Provider = "ExOleDB.DataSource";
                            ADODB.Recordset recopen = null;
                            try
                            {

                                // Moves the folder under NON_IPM_SUBTREE: if the formatted path
                                // contains "/Public Folders/", then ".../Public Folders/internal/"
                                // becomes ".../Public Folders/NON_IPM_SUBTREE/internal/". The
                                // replacement is case-sensitive.
                                string formattedpath = ExchangePathHelper.FormatPublicFolderItemPath(soi.Name, domain, path, false).Replace(@"/Public Folders/", @"/Public Folders/NON_IPM_SUBTREE/");
                                conn.Open(formattedpath, "", "", 0);

                                // Shallow traversal: only items directly inside the folder are
                                // listed.
                                string sql = string.Format("SELECT \"DAV:displayname\", \"http://schemas.microsoft.com/exchange/permanenturl\", \"DAV:contentclass\", \"http://schemas.microsoft.com/exchange/events/SinkClass\" FROM SCOPE('SHALLOW TRAVERSAL OF \"{0}\"') WHERE \"DAV:isfolder\"=False", formattedpath);

                                recopen = Tools.COM.ADO.ADOObjectPool.Current.GetRecordSetObject();
                                recopen.Open(sql, conn, ADODB.CursorTypeEnum.adOpenForwardOnly, ADODB.LockTypeEnum.adLockReadOnly, -1);
                                while (!recopen.EOF)
                                {
                                    string displayname = recopen.Fields["DAV:displayname"].Value.ToString();
                                    string sinkClass = recopen.Fields["http://schemas.microsoft.com/exchange/events/SinkClass"].Value.ToString();
                                    if (displayname.IndexOf("PellaLor") != -1 || sinkClass.IndexOf("PellaLor") != -1)
                                        _ghostRegistrations.Add(formattedpath + recopen.Fields["DAV:displayname"].Value.ToString());
                                    recopen.MoveNext();
                                }
                            }
                            catch (Exception exr)
                            {
                                // Ignore HTTP layer ("http://" in folder) and folders that just have been deleted
                                if(exr.Message.IndexOf("0x80150804") == -1)
                                    ExceptionManager.Publish(exr, EXCEPTION_LOG_LEVEL.Important);
                            }
                            finally
                            {
                                Tools.COM.ADO.ADOHelper.CloseRecordSet(ref recopen, true);
                                Tools.COM.ADO.ADOHelper.CloseConnection(ref conn, true);
                            }
                        }
                    }
                }
            }
            return _ghostRegistrations;
        }

        /// <summary>
        /// Expects an entry from ListRegistrations: the text after the last "/" is the display
        /// name, and the text before it is the folder. For example, ".../GlobalEvents/SinkA" gives
        /// the item "SinkA" and the folder ".../GlobalEvents" without the trailing slash.
        /// </summary>
        public void RemoveRegistration(string path)
        {
            ADODB.Connection conn = Tools.COM.ADO.ADOObjectPool.Current.GetConnectionObject();
            conn.Provider = "ExOleDB.DataSource";
            ADODB.Recordset recopen = null;
            try
            {
                // The connection is opened on the full item path, before the path is split.
                conn.Open(path, "", "", 0);

                int lastPath = path.LastIndexOf('/') + 1;
                string item = path.Substring(lastPath);
                path = path.Substring(0, lastPath - 1);

                // Single quotes in the name are doubled so they stay inside the SQL string
                // literal.
                string sql = string.Format("SELECT \"DAV:displayname\" FROM SCOPE('SHALLOW TRAVERSAL OF \"{0}\"') WHERE \"DAV:displayname\"='{1}'", path, item.Replace("'", "''"));

                recopen = Tools.COM.ADO.ADOObjectPool.Current.GetRecordSetObject();
                recopen.Open(sql, conn, ADODB.CursorTypeEnum.adOpenUnspecified, ADODB.LockTypeEnum.adLockOptimistic, -1);
                // Deletes the current row, which is the first match. If nothing matched, Delete at
                // EOF throws and, like every other failure here, is swallowed, so callers get no
                // sign that nothing was removed.
                recopen.Delete(ADODB.AffectEnum.adAffectCurrent);
            }
            catch (Exception) { }
            finally
            {
                Tools.COM.ADO.ADOHelper.CloseRecordSet(ref recopen, true);
                Tools.COM.ADO.ADOHelper.CloseConnection(ref conn, true);
            }
        }
        #endregion
    }
}
