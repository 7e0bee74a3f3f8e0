/*
 * Registers and removes Exchange store event sinks, an SMTP OnArrival binding and an Exchange
 * transport agent, and reports which of them are in place. The store lists are filled lazily. The
 * MailboxStores, PublicStores and IntegrationStatus getters call EnumStores while both cached
 * arrays are empty. EnumStores takes a COM-wrapper path or a CDO/LDAP path, chosen by the
 * configured Exchange version, and builds StorageInfo objects holding owner mailbox names and
 * their SMTP domains. The Register*Handlers methods walk those stores and try each owner and
 * domain until one ExOLEDB write succeeds, recording per-store integration state that
 * IntegrationStatus turns into a DataSet. ListRegistrations scans the event folders for marked
 * items and caches their paths, which RemoveRegistration can delete.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Data;
using System.DirectoryServices;
using System.Runtime.InteropServices;
using ADODB;
using CDO;
using SEO;
using PellaLor.Enterprise.Diagnostics;
using PellaLor.Enterprise.Tools;
using PellaLor.Enterprise.Tools.COM.ADO;

namespace PellaLor.Enterprise.MailServer
{
    /// <summary>
    /// Summary description for SinkRegistration V6.0.
    /// </summary>
    public sealed class SinkRegistration
    {
        /// <summary>StorageTypeEnum list Exchange storage types towards parameter storagetype
        /// <para>Mailboxstore</para> is used on List, Add, Update and Delete methods for identifying mailboxstores
        /// <para>Publicstore</para> is used on List, Add, Update and Delete methods for identifying public stores
        /// </summary>
        public enum StorageTypeEnum : ushort
        {
            /// <summary>
            /// The second StorageInfo constructor compares StorageType with 0 to choose the
            /// system-mailbox LDAP filter over the store-events one, so this member has to keep the
            /// value 0.
            /// </summary>
            MailboxStore = 0,
            PublicStore = 1
        }

        /// <summary>StorageStateEnum list Exchange StorageState types
        /// <para>Undefined</para> is used on EnumStore method
        /// <para>Online</para> is used on EnumStore method
        /// <para>Offline</para> is used on EnumStore method
        /// <para>Unmounting</para> is used on EnumStore method
        /// <para>Mounting</para> is used on EnumStore method
        /// </summary>
        public enum StorageStateEnum : ushort
        {
            /// <summary>
            /// The StorageInfo constructors choose members by name, not by number: a raw status of
            /// 0 becomes Online (1), 1 becomes Offline (2), 2 becomes Mounting (4), 3 becomes
            /// Unmounting (3), and anything else becomes Undefined (0).
            /// </summary>
            Undefined = 0,
            Online = 1,
            Offline = 2,
            Unmounting = 3,
            Mounting = 4
        }

        /// <summary>IntegrationStateEnum list Exchange integration states
        /// <para>Unknown</para> is used as default value when constructing the StorageInfo instance.
        /// <para>Integrated</para> represents a successfull Store integration
        /// <para>NotIntegrated</para> represents a non successfull Store integration
        /// </summary>
        public enum StorageIntegrationStateEnum : ushort
        {
            /// <summary>
            /// IntegrationStatus writes these members as Int32, so its tables show 0, 1 or 2. It
            /// puts -1 in the columns that do not apply to a row.
            /// </summary>
            Unknown = 0,
            Integrated = 1,
            NotIntegrated = 2
        }

        /// <summary>
        /// Name becomes the DisplayName of the OnArrival binding, and UnRegisterSMTPHandler matches
        /// on it to remove bindings. COMProgID becomes the binding's SinkClass.
        /// </summary>
        public struct SMTPOnArrivalRegistrationData
        {
            public SMTPOnArrivalRegistrationData(string name, string progId)
            {
                this.Name = name;
                this.COMProgID = progId;
            }

            public readonly string Name;
            public readonly string COMProgID;
        }

        /// <summary>
        /// Name is appended to each owner's event folder path to form the path of the registration
        /// item, and COMProgID is written as its SinkClass property. Removal deletes the item found
        /// at that same path.
        /// </summary>
        public struct SyncSaveRegistrationData
        {
            public SyncSaveRegistrationData(string name, string progId)
            {
                this.Name = name;
                this.COMProgID = progId;
            }

            public readonly string Name;
            public readonly string COMProgID;
        }

        /// <summary>
        /// Used the same way as SyncSaveRegistrationData, but the item is registered for the OnSave
        /// event with a DEEP match scope and a criteria clause.
        /// </summary>
        public struct ASyncSaveRegistrationData
        {
            public ASyncSaveRegistrationData(string name, string progId)
            {
                this.Name = name;
                this.COMProgID = progId;
            }

            public readonly string Name;
            public readonly string COMProgID;
        }

        /// <summary>
        /// Unlike the other registration structs, its fields can be changed after construction.
        /// StartTime and Interval are written unchanged as the TimerStartTime and TimerInterval
        /// properties of the registration item.
        /// </summary>
        public struct TimerRegistrationData
        {
            public TimerRegistrationData(string name, string progId, DateTime start, int interval)
            {
                this.Name = name;
                this.COMProgID = progId;
                this.Interval = interval;
                this.StartTime = start;
            }

            public string Name;
            public string COMProgID;
            public int Interval;
            public DateTime StartTime;
        }

        /// <summary>
        /// One mailbox that owns a store, with the domains it can be addressed under. Each
        /// registration method combines Name with one domain at a time to build the path it writes
        /// to.
        /// </summary>
        public struct StorageOwnerInfo
        {
            public StorageOwnerInfo(string name, string[] domains)
            {
                this.Name = name;
                this.Domains = domains;
            }

            public readonly string Name;
            public readonly string[] Domains;
        }

        /// <summary>
        /// Describes one mailbox or public store: its name, path, state and owner mailboxes. It
        /// also carries writable integration states that the Register*Handlers methods set and
        /// IntegrationStatus reports. StoragePaths collects the item paths written by successful
        /// registrations.
        /// </summary>
        public class StorageInfo
        {
            /// <summary>
            /// Generate Storage Information
            /// </summary>
            /// <param name="type">Type of storage MailboxStore or PublicStore</param>
            /// <param name="name">Name of storage</param>
            /// <param name="state">Storage state</param>
            /// <param name="path">Storage path</param>
            /// <param name="guid">Guid of owner</param>
            /// <param name="domainNames">Mailbox domains</param>
            /// <returns>Instance of StorageInfo representing a Storage instance.</returns>
            public static StorageInfo GenerateStorageInfo(StorageTypeEnum type, string name, int state,
                string path, string guid, string[] domainNames)
            {
                // Only StorageInfoException is turned into a null result. Every other exception
                // from the constructor is rethrown to the caller, such as the
                // NullReferenceException that foreach raises when domainNames is null.
                try
                {
                    return new StorageInfo(type, name, state, path, guid, domainNames);
                }
                catch (StorageInfoException)
                {
                }
                catch (Exception)
                {
                    throw;
                }

                // Callers test for null and skip the store, so a store that fails this way is left
                // out of the enumerated arrays.
                return null;
            }

            /// <summary>
            /// Generate Storage Information
            /// </summary>
            /// <param name="type">Type of storage MailboxStore or PublicStore</param>
            /// <param name="name">Name of storage</param>
            /// <param name="state">Storage state</param>
            /// <param name="path">Storage path</param>
            /// <returns>Instance of StorageInfo representing a Storage instance.</returns>
            public static StorageInfo GenerateStorageInfo(StorageTypeEnum type, string name, int state, string path)
            {
                // Same contract as the overload above. This constructor also queries Active
                // Directory, so directory errors come out here as ordinary exceptions and are
                // rethrown.
                try
                {
                    return new StorageInfo(type, name, state, path);
                }
                catch (StorageInfoException)
                {
                }
                catch (Exception)
                {
                    throw;
                }

                return null;
            }

            /// <summary>
            /// Always returns true.
            /// EnumStores uses a query using the requested Exchange Server name.
            /// </summary>
            /// <param name="si"></param>
            /// <returns>True</returns>
            private static bool IsLocalStorageGroup(StorageInfo si)
            {
                return true;
            }

            /// <summary>
            /// Escapes the characters that have a special meaning inside an LDAP filter value.
            /// </summary>
            private static string EscapeLdapFilterValue(string value)
            {
                // A null value passes through unchanged. The backslash is replaced first so that
                // the backslashes added for the other characters are not escaped a second time;
                // for example a(b)* becomes a\28b\29\2a.
                if (value == null)
                    return value;
                return value.Replace("\\", "\\5c").Replace("*", "\\2a").Replace("(", "\\28")
                    .Replace(")", "\\29").Replace("\0", "\\00");
            }

            /// <summary>
            /// For throwing exception from constructor if storage information cannot be created.
            /// </summary>
            private class StorageInfoException : Exception
            {
                /// <summary>
                /// Both GenerateStorageInfo overloads catch this type and turn it into a null
                /// result instead of an error.
                /// </summary>
                public StorageInfoException()
                    : base()
                {
                }
            }

            /// <summary>
            /// Builds a store with exactly one owner from a known owner GUID and a domain list
            /// supplied by the caller, without any directory lookup. EnumStoresV80 reaches it
            /// through the six-argument GenerateStorageInfo.
            /// </summary>
            private StorageInfo(StorageTypeEnum type, string name, int state, string path, string guid, 
                string[] domainNames)
            {
                // The integration states start as Unknown and change only when a Register*Handlers
                // method sets them.
                MailBoxIntegrationState = StorageIntegrationStateEnum.Unknown;
                TimerIntegrationState = StorageIntegrationStateEnum.Unknown;
                PublicFolderIntegrationState = StorageIntegrationStateEnum.Unknown;

                StorageType = type;
                Name = name;
                Path = path;
                // Starts empty. The Register*Handler methods append one path for each registration
                // that succeeds.
                StoragePaths = new StringCollection();

                // The raw value is mapped by this switch rather than cast to the enum, because the
                // numbering differs; for example, a raw state of 2 yields Mounting.
                switch (state)
                {
                    case 0:
                        State = StorageStateEnum.Online;
                        break;
                    case 1:
                        State = StorageStateEnum.Offline;
                        break;
                    case 2:
                        State = StorageStateEnum.Mounting;
                        break;
                    case 3:
                        State = StorageStateEnum.Unmounting;
                        break;
                    default:
                        State = StorageStateEnum.Undefined;
                        break;
                }

                // Domains are lowercased so that the Contains check below, and the Hashtable
                // deduplication in IntegrationStatus, in effect ignore case.
                ArrayList aldomains = new ArrayList();
                foreach(string domain in domainNames)
                {
                    aldomains.Add(domain.ToLower());
                }

                // The mailbox domain is the configured fixed domain when that setting is
                // non-empty, otherwise the local Active Directory domain. It is added only if the
                // list lacks it, so every owner can be reached under that domain. For example, the
                // domains {Example.com} with local domain example.com give the single entry
                // example.com.
                string mdomain = null;
                if (ServerConfiguration.FixedMailboxDomain != "")
                {
                    mdomain = ServerConfiguration.FixedMailboxDomain.ToLower();
                }
                else
                {
                    mdomain = (ActiveDirectoryUtil.LocalDomainName).ToLower();
                }

                if (mdomain != null)
                {
                    if (!aldomains.Contains(mdomain))
                    {
                        aldomains.Add(mdomain);
                    }
                }

                // The GUID is inserted as given, without reformatting; for example, a GUID g on a
                // mailbox store gives the owner name systemmailbox{g}.
                Owners = new StorageOwnerInfo[1] { 
                    // Generate instance of owner, using the user's mailbox name which will be 
                    // systemmailbox{guid} for systemmailbox owners or storeevents{guid} for Public Store owner
                    new StorageOwnerInfo(type == StorageTypeEnum.MailboxStore ? "systemmailbox" + "{" + guid + "}" : "storeevents" + "{" + guid + "}", 
                    aldomains.ToArray(typeof(string)) as string[])
                };
            }

            /// <summary>
            /// Finds the owners in Active Directory instead. Every object that matches this store
            /// type's filter and has homeMDB equal to Path becomes an owner, with domains taken
            /// from its SMTP proxy addresses. EnumStoresV60 calls it with a database's
            /// distinguished name or a public store's folder tree as Path.
            /// </summary>
            private StorageInfo(StorageTypeEnum type, string name, int state, string path)
            {
                MailBoxIntegrationState = StorageIntegrationStateEnum.Unknown;
                TimerIntegrationState = StorageIntegrationStateEnum.Unknown;
                PublicFolderIntegrationState = StorageIntegrationStateEnum.Unknown;

                StorageType = type;
                Name = name;
                Path = path;
                StoragePaths = new StringCollection();

                switch (state)
                {
                    case 0:
                        State = StorageStateEnum.Online;
                        break;
                    case 1:
                        State = StorageStateEnum.Offline;
                        break;
                    case 2:
                        State = StorageStateEnum.Mounting;
                        break;
                    case 3:
                        State = StorageStateEnum.Unmounting;
                        break;
                    default:
                        State = StorageStateEnum.Undefined;
                        break;
                }

                string defaultnamingcontext = String.Format("LDAP://{0}",
                                                            ActiveDirectoryUtil.DefaultNamingContext);
                // The placeholder is filled with Replace, not String.Format, because the filters
                // contain literal braces such as SystemMailbox{*, which String.Format would
                // reject. Path is escaped first so that parentheses or asterisks in a
                // distinguished name cannot change the structure of the filter.
                string searchstring = StorageType == 0
                                          ? LDAPQUERY_SEARCH_SYSTEMMAILBOXES.Replace("{0}", EscapeLdapFilterValue(Path))
                                          : LDAPQUERY_SEARCH_STOREEVENTS.Replace("{0}", EscapeLdapFilterValue(Path));
                using (
                    SearchResultCollection resultSet = ActiveDirectoryUtil.SelectADObjects(defaultnamingcontext,
                                                                                           searchstring,
                                                                                           new string[]
                                                                                               {"name", "proxyAddresses",}
                        )
                    )
                {
                    // When nothing matches, the store is still built, with an empty Owners array,
                    // after a fatal-level report. Every registration method then loops over no
                    // owners and returns false for that store.
                    if (resultSet.Count != 0)
                    {
                        ArrayList alOwners = new ArrayList();
                        foreach (SearchResult searchResult in resultSet)
                        {
                            ArrayList aldomains = new ArrayList();
                            ResultPropertyValueCollection propVal = searchResult.Properties["proxyAddresses"];
                            for (int i = 0, ic = propVal.Count; i != ic; i++)
                            {
                                string address = propVal[i].ToString().Trim().ToLower();
                                int pos = address.IndexOf("@");
                                if (address.StartsWith("smtp:") && pos != -1)
                                {
                                    aldomains.Add(address.Substring(pos + 1));
                                }
                            }

                            // Same fallback-domain rule as the other constructor, applied to each
                            // owner separately.
                            string mdomain2 = null;
                            if (ServerConfiguration.FixedMailboxDomain != "")
                            {
                                mdomain2 = ServerConfiguration.FixedMailboxDomain.ToLower();
                            }
                            else
                            {
                                mdomain2 = (ActiveDirectoryUtil.LocalDomainName).ToLower();
                            }

                            if (mdomain2 != null)
                            {
                                if (!aldomains.Contains(mdomain2))
                                {
                                    aldomains.Add(mdomain2);
                                }
                            }

                            // The owner name is the object's name attribute, lowercased, with any
                            // cn= text removed; for example, SystemMailbox{X} becomes
                            // systemmailbox{x}.
                            alOwners.Add(
                                new StorageOwnerInfo(searchResult.Properties["name"][0].ToString().ToLower().Replace("cn=", ""), 
                                aldomains.ToArray(typeof(string)) as string[]));
                        }
                        Owners =
                            alOwners.ToArray(typeof (StorageOwnerInfo)) as
                            StorageOwnerInfo[];
                    }
                    else
                    {
                        ExceptionManager.Publish(new Exception("No owners could be found for storagegroup: " + Name),
                                                 EXCEPTION_LOG_LEVEL.Fatal);
                        Owners = new StorageOwnerInfo[0];
                    }
                }
            }

            /// <summary>
            /// These three states are public and writable so that the registration methods can
            /// record their results on the shared StorageInfo objects cached by SinkRegistration.
            /// </summary>
            public StorageIntegrationStateEnum MailBoxIntegrationState;
            public StorageIntegrationStateEnum TimerIntegrationState;
            public StorageIntegrationStateEnum PublicFolderIntegrationState;

            public readonly StorageTypeEnum StorageType;
            public readonly string Name;
            public readonly string Path;
            public readonly StorageStateEnum State;
            public readonly StorageOwnerInfo[] Owners;
            public readonly StringCollection StoragePaths;
        }

        /// <summary>
        /// Integration record for an SMTP instance. Only RegisterExchangeV8Agent creates one, and
        /// IntegrationStatus uses its SMTPInstance as the row name.
        /// </summary>
        public class SMTPInfo
        {
            public SMTPInfo(int instance, int priority)
            {
                SMTPIntegrationState = StorageIntegrationStateEnum.Unknown;
                SMTPInstance = instance;
                Priority = priority;
            }

            public StorageIntegrationStateEnum SMTPIntegrationState;
            public readonly int SMTPInstance;
            public readonly int Priority;
        }

        /// <summary>
        /// Only stores the arguments; nothing is contacted until a store property or method first
        /// needs the store lists. EnumStoresV80 compares serverName with each store's server name,
        /// and EnumStoresV60 opens it as the Exchange server. Passing false for
        /// useExchangeDirectoryServer makes EnumStoresV60 query the local domain controller
        /// instead.
        /// </summary>
        public SinkRegistration(string serverName, bool useExchangeDirectoryServer)
        {
            mServername = serverName;
            _useExchangeDirectoryServer = useExchangeDirectoryServer;
        }

        /// <summary>
        /// Null means no scan has run yet, so the first read runs ListRegistrations, which may in
        /// turn enumerate the stores. Later reads return the cached collection without rescanning.
        /// </summary>
        public StringCollection GhostRegistrations
        {
            get
            {
                if (_ghostRegistrations == null)
                {
                    ListRegistrations();
                }
                return _ghostRegistrations;
            }
        }

        /// <summary>
        /// Empty until RegisterExchangeV8Agent succeeds; nothing else in this class fills it.
        /// </summary>
        public SMTPInfo[] SMTPStores
        {
            get { return mSMTPStores; }
        }

        /// <summary>
        /// Enumeration runs whenever both cached arrays are empty. A server with no stores, or one
        /// whose enumeration found nothing, is therefore enumerated again on every read.
        /// </summary>
        public StorageInfo[] MailboxStores
        {
            get
            {
                if (mMailboxStores.Length == 0 && mPublicStores.Length == 0)
                {
                    EnumStores();
                }
                return mMailboxStores;
            }
        }

        public StorageInfo[] PublicStores
        {
            get
            {
                if (mMailboxStores.Length == 0 && mPublicStores.Length == 0)
                {
                    EnumStores();
                }
                return mPublicStores;
            }
        }

        /// <summary>
        /// Builds a fresh DataSet on each read from the cached state. It enumerates stores if
        /// needed but never runs ListRegistrations, so the ghost table stays empty until that has
        /// been called.
        /// </summary>
        public DataSet IntegrationStatus
        {
            get
            {
                if (mMailboxStores.Length == 0 && mPublicStores.Length == 0)
                {
                    EnumStores();
                }
                DataSet result = new DataSet();

                // SinkIntegrations gets one row per mailbox store, public store and SMTP instance.
                // Each row fills only the status column for its kind and puts -1 in the others.
                DataTable styTable = result.Tables.Add("SinkIntegrations");
                styTable.BeginInit();
                styTable.Columns.Add("Name", Type.GetType("System.String"));
                styTable.Columns.Add("MailBoxStatus", Type.GetType("System.Int32"));
                styTable.Columns.Add("TimerStatus", Type.GetType("System.Int32"));
                styTable.Columns.Add("PublicFolderStatus", Type.GetType("System.Int32"));
                styTable.Columns.Add("SMTPStatus", Type.GetType("System.Int32"));
                styTable.EndInit();

                styTable = result.Tables.Add("Domains");
                styTable.BeginInit();
                styTable.Columns.Add("Domain", Type.GetType("System.String"));
                styTable.EndInit();
                // Consumers must use this table name exactly as spelled, because the lookups
                // below, and any reader of the result, find the table by name.
                styTable = result.Tables.Add("GhostRegistraions");
                styTable.BeginInit();
                styTable.Columns.Add("Path", Type.GetType("System.String"));
                styTable.EndInit();

                styTable = result.Tables["SinkIntegrations"];
                styTable.BeginLoadData();

                foreach (StorageInfo si in mMailboxStores)
                {
                    DataRow row = styTable.NewRow();
                    row[0] = si.Name;
                    row[1] = Convert.ToInt32(si.MailBoxIntegrationState);
                    row[2] = Convert.ToInt32(si.TimerIntegrationState);
                    row[3] = -1;
                    row[4] = -1;
                    styTable.Rows.Add(row);
                }
                foreach (StorageInfo si in mPublicStores)
                {
                    DataRow row = styTable.NewRow();
                    row[0] = si.Name;
                    row[1] = -1;
                    row[2] = -1;
                    row[3] = Convert.ToInt32(si.PublicFolderIntegrationState);
                    row[4] = -1;
                    styTable.Rows.Add(row);
                }
                foreach (SMTPInfo si in mSMTPStores)
                {
                    DataRow row = styTable.NewRow();
                    // The SMTP row is named by its instance number, which the string Name column
                    // stores as text: instance 1 becomes "1".
                    row[0] = si.SMTPInstance;
                    row[1] = -1;
                    row[2] = -1;
                    row[3] = -1;
                    row[4] = Convert.ToInt32(si.SMTPIntegrationState);
                    styTable.Rows.Add(row);
                }

                styTable.EndLoadData();
                // AcceptChanges marks the loaded rows as unchanged, so the returned DataSet
                // reports no pending changes.
                styTable.AcceptChanges();

                styTable = result.Tables["Domains"];
                styTable.BeginLoadData();
                // Only mailbox store owners contribute domains. The Hashtable keeps the first
                // occurrence of each domain, so a domain shared by several owners appears once;
                // for example, owners with {a.com, b.com} and {a.com} yield the rows a.com and
                // b.com.
                Hashtable listUsedDomains = new Hashtable();
                foreach (StorageInfo si in mMailboxStores)
                {
                    foreach (StorageOwnerInfo soi in si.Owners)
                    {
                        foreach (string domain in soi.Domains)
                        {
                            if (!listUsedDomains.ContainsKey(domain))
                            {
                                listUsedDomains.Add(domain, bool.TrueString);
                                DataRow domNew = styTable.NewRow();
                                domNew[0] = domain;
                                styTable.Rows.Add(domNew);
                            }
                        }
                    }
                }
                styTable.EndLoadData();
                styTable.AcceptChanges();


                // _ghostRegistrations stays null until ListRegistrations runs; in that case the
                // ghost table is returned with no rows.
                if (_ghostRegistrations != null)
                {
                    styTable = result.Tables["GhostRegistraions"];
                    styTable.BeginLoadData();
                    
                    foreach (string ghostpath in _ghostRegistrations)
                    {
                        DataRow gRow = styTable.NewRow();
                        gRow[0] = ghostpath;
                        styTable.Rows.Add(gRow);
                    }
                    
                    styTable.EndLoadData();
                    styTable.AcceptChanges();
                }

                return result;
            }
        }
        /// <summary>
        /// Registers the stores for Asynchronous event handling
        /// </summary>
        /// <param name="registrationData">sink consumer data</param>
        public void RegisterAsyncMailboxStorageHandlers(
            ASyncSaveRegistrationData registrationData)
        {
            // Each store is attempted separately, and a failure on one does not stop the others.
            // This method sets no integration state and returns nothing; the outcome is only
            // logged.
            int successCounter = 0;
            foreach (SinkRegistration.StorageInfo si in this.MailboxStores)
            {
                    if (this.RegisterAsyncMailboxStorageHandler(si, registrationData))
                        successCounter++;
            }

            // With no stores, the first test still holds, so the message is logged as Only 0 of 0.
            // Otherwise it is logged whenever at least one store failed.
            if (successCounter == 0 || successCounter < this.MailboxStores.Length)
                ActivityLog.LogActivityEvent(
                    ACTIVITY_TYPE.adMessageProcessed,
                    STATUS_TYPE.adError,
                    string.Format("Only {0} of {1} Stores was registered successfully",
                                  successCounter,
                                  this.MailboxStores.Length));
        }

        /// <summary>
        /// The entries below become fields of one registration item. The content class marks it as
        /// a store event registration. Unlike the synchronous variant, it names OnSave, a DEEP
        /// match scope and a criteria clause limiting it to items whose DAV:ishidden is false.
        /// </summary>
        public bool RegisterAsyncMailboxStorageHandler(SinkRegistration.StorageInfo mailboxStoreInfo,
            SinkRegistration.ASyncSaveRegistrationData registrationData)
        {
            Hashtable properties = new Hashtable();
            properties.Add("dav:contentclass", "urn:content-class:storeeventreg");
            properties.Add("http://schemas.microsoft.com/exchange/events/EventMethod", "OnSave");
            properties.Add("http://schemas.microsoft.com/exchange/events/SinkClass", registrationData.COMProgID);
            properties.Add("http://schemas.microsoft.com/exchange/events/MatchScope", "DEEP");
            properties.Add("http://schemas.microsoft.com/exchange/events/criteria", "WHERE \"DAV:ishidden\"=FALSE");
            properties.Add("http://schemas.microsoft.com/exchange/events/Priority", "1");
            properties.Add("http://schemas.microsoft.com/exchange/events/Enabled", true);

            // Owners and their domains are tried in order, and the first successful write returns
            // true, so at most one item is written per store. A failed attempt is published as a
            // warning with the owner name, and the next domain is tried. When all of an owner's
            // domains fail, a failure is logged and the next owner is tried.
            foreach (StorageOwnerInfo soi in mailboxStoreInfo.Owners)
            {
                foreach (string domain in soi.Domains)
                {
                    try
                    {
                        Register(ExchangePathHelper.FormatItemPath(soi.Name,
                           domain, "StoreEvents/GlobalEvents/"), registrationData.Name, properties);
                        // The path is recorded only after Register returns without throwing, so
                        // StoragePaths holds only items that were written.
                        mailboxStoreInfo.StoragePaths.Add(ExchangePathHelper.FormatItemPath(soi.Name,
                           domain, "StoreEvents/GlobalEvents/") + registrationData.Name);
                        ActivityLog.LogActivityEvent(
                            ACTIVITY_TYPE.adMessageProcessed,
                            STATUS_TYPE.adOK,
                            "Store integration Success on " + soi.Name);
                        return true;
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.Publish(ex,
                                                 EXCEPTION_LOG_LEVEL.Warning,
                                                 ExceptionManager.GenerateCollection(new[] {"Owner"},
                                                                                     new[] {soi.Name}));
                    }
                }// foreach (string domain in soi.Domains)
                ActivityLog.LogActivityEvent(
                    ACTIVITY_TYPE.adMessageProcessed,
                    STATUS_TYPE.adError,
                    "Store integration Failure on " + soi.Name);
            }
            return false;
        }



        /// <summary>
        /// Returns true only when every mailbox store registered; with no stores it returns false,
        /// because successCounter stays 0. Each store's MailBoxIntegrationState is set to
        /// Integrated or NotIntegrated, and IntegrationStatus reports it.
        /// </summary>
        public bool RegisterMailboxStorageHandlers(
            SyncSaveRegistrationData registrationData)
        {
            bool result = true;
            int successCounter = 0;

            foreach (SinkRegistration.StorageInfo si in this.MailboxStores)
            {
                if (this.RegisterMailboxStorageHandler(si, registrationData))
                {
                    successCounter++;
                    si.MailBoxIntegrationState = SinkRegistration.StorageIntegrationStateEnum.Integrated;
                }
                else
                {
                    si.MailBoxIntegrationState = SinkRegistration.StorageIntegrationStateEnum.NotIntegrated;
                }
            }
            if (successCounter == 0 || successCounter < this.MailboxStores.Length)
            {
                result = false;
                ActivityLog.LogActivityEvent(
                    ACTIVITY_TYPE.adMessageProcessed,
                    STATUS_TYPE.adError, 
                    string.Format("Only {0} of {1} Stores was registered successfully",
                               successCounter,
                               this.MailboxStores.Length));
            }

            return result;
        }

        /// <summary>
        /// Registers OnSyncSave with scope ANY and no criteria. Apart from that, it tries owners
        /// and domains in the same order as RegisterAsyncMailboxStorageHandler and stops at the
        /// first success.
        /// </summary>
        public bool RegisterMailboxStorageHandler
            (SinkRegistration.StorageInfo mailboxStoreInfo,
             SinkRegistration.SyncSaveRegistrationData registrationData)
        {
            Hashtable properties = new Hashtable();
            properties.Add("dav:contentclass", "urn:content-class:storeeventreg");
            properties.Add("http://schemas.microsoft.com/exchange/events/EventMethod", "OnSyncSave");
            properties.Add("http://schemas.microsoft.com/exchange/events/SinkClass", registrationData.COMProgID);
            properties.Add("http://schemas.microsoft.com/exchange/events/MatchScope", "ANY");
            properties.Add("http://schemas.microsoft.com/exchange/events/Priority", "1");
            properties.Add("http://schemas.microsoft.com/exchange/events/Enabled", true);

            foreach (StorageOwnerInfo soi in mailboxStoreInfo.Owners)
            {
                foreach (string domain in soi.Domains)
                {
                    try
                    {
                        this.Register(
                            ExchangePathHelper.FormatItemPath(soi.Name, domain, "StoreEvents/GlobalEvents/"),
                            registrationData.Name, properties);
                        mailboxStoreInfo.StoragePaths.Add(
                            ExchangePathHelper.FormatItemPath(soi.Name, domain, "StoreEvents/GlobalEvents/") +
                            registrationData.Name);
                        ActivityLog.LogActivityEvent(
                            ACTIVITY_TYPE.adMessageProcessed,
                            STATUS_TYPE.adOK,
                            "Store integration Success on " + soi.Name);
                        return true;
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.Publish(ex,
                                                 EXCEPTION_LOG_LEVEL.Warning,
                                                 ExceptionManager.GenerateCollection(new[] {"Owner"},
                                                                                     new[] {soi.Name}));
                    }
                }// foreach (string domain in soi.Domains)
                ActivityLog.LogActivityEvent(
                    ACTIVITY_TYPE.adMessageProcessed,
                    STATUS_TYPE.adError,
                    "Store integration Failure on " + soi.Name);
            }
            return false;
        }

        /// <summary>
        /// Sets each store's TimerIntegrationState. Unlike RegisterMailboxStorageHandlers, it
        /// returns nothing; a shortfall is only logged.
        /// </summary>
        public void RegisterMailboxTimerHandlers(
            TimerRegistrationData registrationData)
        {
            int successCounter = 0;
            foreach (SinkRegistration.StorageInfo si in this.MailboxStores)
            {
                if (this.RegisterMailboxTimerHandler(si, registrationData))
                {
                    successCounter++;
                    si.TimerIntegrationState = SinkRegistration.StorageIntegrationStateEnum.Integrated;
                }
                else
                {
                    si.TimerIntegrationState = SinkRegistration.StorageIntegrationStateEnum.NotIntegrated;
                }
            }
            if (successCounter == 0 || successCounter < this.MailboxStores.Length)
                ActivityLog.LogActivityEvent(
                    ACTIVITY_TYPE.adMessageProcessed,
                    STATUS_TYPE.adError,
                    string.Format("Only {0} of {1} Timers was registered successfully",
                               successCounter,
                               this.MailboxStores.Length));
        }

        /// <summary>
        /// Writes an OnTimer registration, with the caller's start time and interval, into the same
        /// global events folder as the store-event registrations. Owners and domains are tried in
        /// the same first-success order.
        /// </summary>
        public bool RegisterMailboxTimerHandler(SinkRegistration.StorageInfo mailboxStoreInfo,
            SinkRegistration.TimerRegistrationData registrationData)
        {
            Hashtable properties = new Hashtable();
            properties.Add("dav:contentclass", "urn:content-class:storeeventreg");
            properties.Add("http://schemas.microsoft.com/exchange/events/EventMethod", "OnTimer");
            properties.Add("http://schemas.microsoft.com/exchange/events/SinkClass", registrationData.COMProgID);
            properties.Add("http://schemas.microsoft.com/exchange/events/MatchScope", "ANY");
            properties.Add("http://schemas.microsoft.com/exchange/events/Priority", "1");
            properties.Add("http://schemas.microsoft.com/exchange/events/Enabled", true);
            properties.Add("http://schemas.microsoft.com/exchange/events/TimerStartTime", registrationData.StartTime);
            properties.Add("http://schemas.microsoft.com/exchange/events/TimerInterval", registrationData.Interval);

            foreach (StorageOwnerInfo soi in mailboxStoreInfo.Owners)
            {
                foreach (string domain in soi.Domains)
                {
                    try
                    {
                        Register(ExchangePathHelper.FormatItemPath(soi.Name,
                           domain, "StoreEvents/GlobalEvents/"), registrationData.Name, properties);
                        mailboxStoreInfo.StoragePaths.Add(ExchangePathHelper.FormatItemPath(soi.Name,
                           domain, "StoreEvents/GlobalEvents/") + registrationData.Name);
                        ActivityLog.LogActivityEvent(
                            ACTIVITY_TYPE.adMessageProcessed,
                            STATUS_TYPE.adOK,
                            "Timer integration Success on " + soi.Name);
                        return true;
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.Publish(ex,
                                                 EXCEPTION_LOG_LEVEL.Warning,
                                                 ExceptionManager.GenerateCollection(new[] {"Owner"},
                                                                                     new[] {soi.Name}));
                    }
                }// foreach (string domain in soi.Domains)
                ActivityLog.LogActivityEvent(
                    ACTIVITY_TYPE.adMessageProcessed,
                    STATUS_TYPE.adError,
                    "Timer integration Failure on " + soi.Name);
            }
            return false;
        }

        /// <summary>
        /// Same pattern as RegisterMailboxStorageHandlers, over PublicStores and setting
        /// PublicFolderIntegrationState. Returns false when any public store fails, and also when
        /// there are none.
        /// </summary>
        public bool RegisterPublicStorageHandlers(
            SyncSaveRegistrationData registrationData)
        {
            bool result = true;
            int successCounter = 0;

            foreach (SinkRegistration.StorageInfo si in this.PublicStores)
            {
                if (this.RegisterPublicStorageHandler(si, registrationData))
                {
                    successCounter++;
                    si.PublicFolderIntegrationState = SinkRegistration.StorageIntegrationStateEnum.Integrated;
                }
                else
                {
                    si.PublicFolderIntegrationState = SinkRegistration.StorageIntegrationStateEnum.NotIntegrated;
                }
            }
            if (successCounter == 0 || successCounter < this.PublicStores.Length)
            {
                result = false;
                ActivityLog.LogActivityEvent(
                    ACTIVITY_TYPE.adMessageProcessed,
                    STATUS_TYPE.adError,
                    string.Format("Only {0} of {1} Public Stores was registered successfully",
                               successCounter,
                               this.PublicStores.Length));
            }

            return result;
        }

        /// <summary>
        /// Addresses public store owners through FormatPublicFolderItemPath, with an empty folder
        /// and true as the last argument, in place of the mailbox global events folder. The rest
        /// matches the mailbox variant.
        /// </summary>
        public bool RegisterPublicStorageHandler(
            SinkRegistration.StorageInfo publicStoreInfo,
             SinkRegistration.SyncSaveRegistrationData registrationData)
        {
            Hashtable properties = new Hashtable();
            properties.Add("dav:contentclass", "urn:content-class:storeeventreg");
            properties.Add("http://schemas.microsoft.com/exchange/events/EventMethod", "OnSyncSave");
            properties.Add("http://schemas.microsoft.com/exchange/events/SinkClass", registrationData.COMProgID);
            properties.Add("http://schemas.microsoft.com/exchange/events/MatchScope", "ANY");
            properties.Add("http://schemas.microsoft.com/exchange/events/Priority", "1");
            properties.Add("http://schemas.microsoft.com/exchange/events/Enabled", true);

            foreach (StorageOwnerInfo soi in publicStoreInfo.Owners)
            {
                foreach (string domain in soi.Domains)
                {
                    try
                    {
                        Register(ExchangePathHelper.FormatPublicFolderItemPath(soi.Name,
                           domain, "", true), registrationData.Name, properties);
                        publicStoreInfo.StoragePaths.Add(ExchangePathHelper.FormatPublicFolderItemPath(soi.Name,
                           domain, "", true) + registrationData.Name);
                        ActivityLog.LogActivityEvent(
                            ACTIVITY_TYPE.adMessageProcessed,
                            STATUS_TYPE.adOK,
                            "Store integration Success on " + soi.Name);
                        return true;
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.Publish(ex,
                                                 EXCEPTION_LOG_LEVEL.Warning,
                                                 ExceptionManager.GenerateCollection(new[] {"Owner"},
                                                                                     new[] {soi.Name}));
                    }
                }// foreach (string domain in soi.Domains)
                ActivityLog.LogActivityEvent(
                    ACTIVITY_TYPE.adMessageProcessed,
                    STATUS_TYPE.adError,
                    "Store integration Failure on " + soi.Name);
            }
            return false;
        }

        /// <summary>
        /// The per-store results are discarded, so callers learn of failures only through the
        /// published warnings and logged errors.
        /// </summary>
        public void UnRegisterAsyncMailboxStorageHandlers(
            ASyncSaveRegistrationData registrationData)
        {
            foreach (SinkRegistration.StorageInfo si in this.MailboxStores)
            {
                UnRegisterAsyncMailboxStorageHandler(si, registrationData);
            }
        }

        /// <summary>
        /// Deletes the item named registrationData.Name under the first owner and domain where
        /// UnRegister completes without throwing, including the case where UnRegister ignores its
        /// one tolerated error code. StoragePaths and the integration states are left unchanged.
        /// </summary>
        public bool UnRegisterAsyncMailboxStorageHandler(SinkRegistration.StorageInfo mailboxStoreInfo,
            ASyncSaveRegistrationData registrationData)
        {
            foreach (StorageOwnerInfo soi in mailboxStoreInfo.Owners)
            {
                foreach (string domain in soi.Domains)
                {
                    try
                    {
                        UnRegister(ExchangePathHelper.FormatItemPath(
                            soi.Name, domain, "StoreEvents/GlobalEvents/"), registrationData.Name);
                        return true;
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.Publish(ex,
                                                 EXCEPTION_LOG_LEVEL.Warning,
                                                 ExceptionManager.GenerateCollection(new[] {"Owner"},
                                                                                     new[] {soi.Name}));
                    }
                } // foreach (string domain in soi.Domains)
                ActivityLog.LogActivityEvent(
                    ACTIVITY_TYPE.adUnspecified,
                    STATUS_TYPE.adError,
                    "Public Store integration removal failure on " + soi.Name);
            }
            return false;
        }

        /// <summary>
        /// Removes the OnSyncSave registration from every mailbox store, discarding the per-store
        /// results.
        /// </summary>
        public void UnRegisterMailboxStorageHandlers(
            SyncSaveRegistrationData registrationData)
        {
            foreach (SinkRegistration.StorageInfo si in this.MailboxStores)
            {
                UnRegisterMailboxStorageHandler(si, registrationData);
            }
        }

        /// <summary>
        /// Tries owners and domains in the same first-success order as the registration methods, so
        /// it targets the path that RegisterMailboxStorageHandler would have written for the same
        /// name.
        /// </summary>
        public bool UnRegisterMailboxStorageHandler(SinkRegistration.StorageInfo mailboxStoreInfo,
            SinkRegistration.SyncSaveRegistrationData registrationData)
        {
            foreach (StorageOwnerInfo soi in mailboxStoreInfo.Owners)
            {
                foreach (string domain in soi.Domains)
                {
                    try
                    {
                        UnRegister(ExchangePathHelper.FormatItemPath(
                            soi.Name, domain, "StoreEvents/GlobalEvents/"), registrationData.Name);
                        return true;
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.Publish(ex,
                                                 EXCEPTION_LOG_LEVEL.Warning,
                                                 ExceptionManager.GenerateCollection(new[] {"Owner"},
                                                                                     new[] {soi.Name}));
                    }
                } // foreach (string domain in soi.Domains)
                ActivityLog.LogActivityEvent(
                    ACTIVITY_TYPE.adUnspecified,
                    STATUS_TYPE.adError,
                    "Mailbox Store integration removal failure on " + soi.Name);
            }
            return false;
        }

        /// <summary>
        /// Removes the timer registration from every mailbox store, discarding the per-store
        /// results.
        /// </summary>
        public void UnRegisterMailboxTimerHandlers(
            TimerRegistrationData registrationData)
        {
            foreach (SinkRegistration.StorageInfo si in this.MailboxStores)
            {
                UnRegisterMailboxTimerHandler(si, registrationData);
            }
        }

        /// <summary>
        /// The timer item lives in the same folder as the store-event items, so only
        /// registrationData.Name tells them apart.
        /// </summary>
        public bool UnRegisterMailboxTimerHandler(SinkRegistration.StorageInfo mailboxStoreInfo,
            SinkRegistration.TimerRegistrationData registrationData)
        {
            foreach (StorageOwnerInfo soi in mailboxStoreInfo.Owners)
            {
                foreach (string domain in soi.Domains)
                {
                    try
                    {
                        UnRegister(ExchangePathHelper.FormatItemPath(
                           soi.Name, domain, "StoreEvents/GlobalEvents/"), registrationData.Name);
                        return true;
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.Publish(ex,
                                                 EXCEPTION_LOG_LEVEL.Warning,
                                                 ExceptionManager.GenerateCollection(new[] {"Owner"},
                                                                                     new[] {soi.Name}));
                        // As in the other removal methods, a failure here goes on to the next
                        // domain of this owner, so every domain of each owner is tried.
                        continue;
                    }
                } // foreach (string domain in soi.Domains)
                ActivityLog.LogActivityEvent(
                    ACTIVITY_TYPE.adUnspecified,
                    STATUS_TYPE.adError,
                    "Timer integration removal failure on " + soi.Name);
            }
            return false;
        }

        /// <summary>
        /// Removes the public store registration from every public store, discarding the per-store
        /// results.
        /// </summary>
        public void UnRegisterPublicStorageHandlers(
            SyncSaveRegistrationData registrationData)
        {
            foreach (SinkRegistration.StorageInfo si in this.PublicStores)
            {
                UnRegisterPublicStorageHandler(si, registrationData);
            }
        }

        /// <summary>
        /// Builds the public folder path the same way as RegisterPublicStorageHandler, so it
        /// targets the item that method wrote.
        /// </summary>
        public bool UnRegisterPublicStorageHandler(SinkRegistration.StorageInfo publicStoreInfo,
            SinkRegistration.SyncSaveRegistrationData registrationData)
        {
            foreach (StorageOwnerInfo soi in publicStoreInfo.Owners)
            {
                foreach (string domain in soi.Domains)
                {
                    try
                    {
                        UnRegister(ExchangePathHelper.FormatPublicFolderItemPath(
                            soi.Name, domain, "", true), registrationData.Name);
                        return true;
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.Publish(ex,
                                                 EXCEPTION_LOG_LEVEL.Warning,
                                                 ExceptionManager.GenerateCollection(new[] {"Owner"},
                                                                                     new[] {soi.Name}));
                    }
                } // foreach (string domain in soi.Domains)
                ActivityLog.LogActivityEvent(
                    ACTIVITY_TYPE.adUnspecified,
                    STATUS_TYPE.adError,
                    "Public Store integration removal failure on " + soi.Name);
            }
            return false;
        }

        /// <summary>
        /// Installs a transport agent through a COM object created by ProgID, passing name, path
        /// and factory by value in that order. A false result becomes an exception carrying the
        /// wrapper's last error message. Every failure, including failure to create the COM object,
        /// therefore ends in the catch below and returns false.
        /// </summary>
        public bool RegisterExchangeV8Agent(
            string name,
            string path,
            string factory)
        {
            bool bSuccess = true;
            try
            {
                // The wrapper is disposed on leaving the using block, also when the exception
                // inside it is thrown.
                using (COMWrapper cw = new COMWrapper("PellaLor.ExchangeServer2007"))
                {
                    object[] arguments = new object[3] { name, path, factory };
                    bool[] passedByRef = new bool[3] { false, false, false };
                    //install transport agent
                    bSuccess = Convert.ToBoolean(cw.callMethod("InstallTransportAgent", ref arguments, passedByRef));
                    if (!bSuccess)
                        throw new Exception(Convert.ToString(cw.callMethod("GetLastErrorMessage")));

                    // On success, mSMTPStores is replaced with a single entry (instance 1,
                    // priority 1) marked Integrated; it is the only SMTP row that
                    // IntegrationStatus shows. A failure returns before this point and leaves the
                    // previous array in place.
                    ArrayList list = new ArrayList();
                    SMTPInfo smtpInfo = new SMTPInfo(1, 1);
                    smtpInfo.SMTPIntegrationState = SinkRegistration.StorageIntegrationStateEnum.Integrated;
                    list.Add(smtpInfo);
                    mSMTPStores = list.ToArray(typeof(SMTPInfo)) as SMTPInfo[];
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(ex,EXCEPTION_LOG_LEVEL.Fatal);
                ActivityLog.LogActivityEvent(
                        ACTIVITY_TYPE.adMessageProcessed,
                        STATUS_TYPE.adError,
                        "Could not integrate SMTP Handler");
                
                bSuccess = false;
            }
            return bSuccess;
        }

        /// <summary>
        /// Uninstalls through the same COM object. A false result becomes an exception with the
        /// wrapper's last error message, which is published and makes the return value false.
        /// mSMTPStores is not changed.
        /// </summary>
        public bool UnregisterExchangeV8Agent(
            string name)
        {
            bool bSuccess = true;
            try
            {
                using (COMWrapper cw = new COMWrapper("PellaLor.ExchangeServer2007"))
                {
                    object[] arguments = new object[1] { "BelviVio" };
                    bool[] passedByRef = new bool[1] { false };
                    //uninstall transport agent
                    if (!Convert.ToBoolean(cw.callMethod("UninstallTransportAgent", ref arguments, passedByRef)))
                        throw new Exception(Convert.ToString(cw.callMethod("GetLastErrorMessage")));
                }
            }
            catch (Exception ex)
            {
                bSuccess = false;
                ExceptionManager.Publish(ex, EXCEPTION_LOG_LEVEL.Fatal);
            }

            return bSuccess;
        }
        /// <summary>
        /// Binds the sink of the registration data (its COM ProgID, under its name) to the OnArrival event of the SMTP
        /// service's first instance, as UnRegisterSMTPHandler finds and removes that binding. Fails when the SMTP
        /// service has no such event source.
        /// </summary>
        public bool RegisterSMTPHandler(
            SinkRegistration.SMTPOnArrivalRegistrationData registrationData)
        {
            // success stays false unless a matching source gets a binding. The check after the
            // loops turns that case into a published exception, so true is returned only after
            // binding.Save has completed.
            bool success = false;
            const string instanceName = "smtpsvc";
            const string onArrivalEventId = "{ff3caa23-00b9-11d2-9dfb-00C04FA322BA}";
            const string storeTypeId = "{FB65C4DC-E468-11D1-AA67-00C04FA345F6}";
            IEventManager eventManager = null;
            try
            {
                eventManager = new CEventManagerClass();
                // The source type is picked by its fixed ID. Within it, the first source whose
                // display name contains smtpsvc in any case receives the binding, in the binding
                // list selected by the event ID.
                foreach (IEventSourceType sourceType in eventManager.SourceTypes)
                {
                    if (sourceType.ID != storeTypeId)
                        continue;
                    foreach (IEventSource source in sourceType.Sources)
                    {
                        if (source.DisplayName.ToLower().IndexOf(instanceName) == -1)
                            continue;
                        IEventBindings bindings = ((IEventBindingManager)source.GetBindingManager()).get_Bindings(onArrivalEventId);
                        // Nothing here looks for an existing binding with the same name, so
                        // calling this twice adds a second binding. UnRegisterSMTPHandler removes
                        // every binding with that name.
                        IEventBinding binding = bindings.Add("");
                        binding.DisplayName = registrationData.Name;
                        binding.SinkClass = registrationData.COMProgID;
                        binding.Save();
                        success = true;
                        // break leaves only the loop over sources; the outer loop goes on to
                        // examine the remaining source types.
                        break;
                    }
                }
                if (!success)
                    throw new Exception("The SMTP service has no event source to bind " + registrationData.Name + " to");
            }
            catch (Exception ex)
            {
                success = false;
                ExceptionManager.Publish(ex, EXCEPTION_LOG_LEVEL.Fatal);
            }
            finally
            {
                // Only the event manager is released here. It is released whether or not a binding
                // was saved.
                if (eventManager != null)
                {
                    Marshal.ReleaseComObject(eventManager);
                    eventManager = null;
                }
            }
            return success;
        }

        /// <summary>
        /// Walks the same source type and every source whose display name contains smtpsvc. It
        /// removes each binding in the event's list whose DisplayName equals registrationData.Name
        /// exactly. Finding nothing is not an error: success stays true unless an exception is
        /// thrown.
        /// </summary>
        public bool UnRegisterSMTPHandler(
            SinkRegistration.SMTPOnArrivalRegistrationData registrationData)
        {
            bool success = true;
            const string instanceName = "smtpsvc";
            const int instanceNumber = 1;
            const string invalidFilterId = "{ff3caa23-00b9-11d2-9dfb-00C04FA322BA}";
            const string storeTypeId = "{FB65C4DC-E468-11D1-AA67-00C04FA345F6}";
            IEventManager eventManager = null;
            IEventSourceTypes sourceTypes = null;
            IEventSources sources = null;
            try
            {
                string siname = string.Format("{0} {1}", instanceName, instanceNumber);
                siname = siname.ToLower();
                eventManager = new CEventManagerClass();
                sourceTypes = eventManager.SourceTypes;
                foreach (IEventSourceType sourceType in sourceTypes)
                {
                    if (sourceType.ID == storeTypeId)
                    {
                        sources = sourceType.Sources;
                        foreach (IEventSource source in sources)
                        {
                            string name = source.DisplayName;
                            if (name.ToLower().IndexOf(instanceName) != -1)
                            {
                                // Each binding list is released as soon as its source has been
                                // processed; the source type collection and the event manager are
                                // released in finally.
                                IEventBindings bindings = ((IEventBindingManager)source.GetBindingManager()).get_Bindings(invalidFilterId);
                                foreach (IEventBinding binding in bindings)
                                {
                                    if (binding.DisplayName == registrationData.Name)
                                    {
                                        // Remove takes the ID by reference, so it is first copied
                                        // into a local.
                                        object id = binding.ID;
                                        bindings.Remove(ref id);
                                    }
                                }
                                Marshal.ReleaseComObject(bindings);
                                bindings = null;
                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                success = false;
                ExceptionManager.Publish(ex, EXCEPTION_LOG_LEVEL.Fatal);
            }
            finally
            {
                if (sourceTypes != null)
                {
                    Marshal.ReleaseComObject(sourceTypes);
                    sourceTypes = null;
                }
                if (eventManager != null)
                {
                    Marshal.ReleaseComObject(eventManager);
                    eventManager = null;
                }
            }

            return success;
        }

        /// <summary>
        /// Writes one item: opens an ExOLEDB connection on path, opens or creates path + itemName,
        /// sets each Hashtable entry as a field keyed by its string form, and commits. COM failures
        /// on the record are wrapped with an update message; COM failures before that, such as
        /// opening the connection, get an open-connection message. The record and connection are
        /// closed through ADOHelper in finally blocks.
        /// </summary>
        private void Register(string path, string itemName, Hashtable properties)
        {
            Connection conn = ADOObjectPool.Current.GetConnectionObject();
            try
            {
                conn.Provider = "ExOleDB.DataSource";
                conn.Open(path, "", "", -1);

                // The commit happens only after Fields.Update succeeds; if an exception comes
                // first, the transaction is never committed.
                conn.BeginTrans();

                Record rec = ADOObjectPool.Current.GetRecordObject();
                try
                {
                    // adOpenIfExists opens an item that already exists. Reusing the name of
                    // another registration in the same folder therefore overwrites that item's
                    // fields instead of adding a second item.
                    rec.Open(path + itemName,
                             conn,
                             ConnectModeEnum.adModeReadWrite,
                             RecordCreateOptionsEnum.adOpenIfExists,
                             RecordOpenOptionsEnum.adOpenRecordUnspecified);

                    foreach (DictionaryEntry de in properties)
                    {
                        rec.Fields[de.Key.ToString()].Value = de.Value;
                    }
                    rec.Fields.Update();
                    conn.CommitTrans();

                    rec.Close();
                }
                catch (COMException ex)
                {
                    throw new ExternalException("Failed to update record data on path: " + path, ex);
                }
                catch (Exception)
                {
                    throw;
                }
                finally
                {
                    ADOHelper.CloseRecord(ref rec);
                }
            }
            catch (COMException ex)
            {
                // The inner handler throws ExternalException, the base type of COMException, so
                // this handler does not wrap it a second time. The update message passes through
                // catch (Exception) unchanged.
                throw new ExternalException("Failed to open connection to: " + path, ex);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                ADOHelper.CloseConnection(ref conn);
            }
        }

        /// <summary>
        /// Deletes path + itemName through ExOLEDB without a transaction. adFailIfNotExists makes
        /// the open fail with a COM error when the item is absent. COM errors during open or delete
        /// are wrapped and thrown, except for one tolerated error code, in which case the method
        /// returns normally.
        /// </summary>
        private void UnRegister(string path, string itemName)
        {
            Connection conn = ADOObjectPool.Current.GetConnectionObject();
            try
            {
                conn.Provider = "ExOleDB.DataSource";
                conn.Open(path, "", "", -1);

                Record rec = ADOObjectPool.Current.GetRecordObject();
                try
                {
                    rec.Open(path + itemName,
                             conn,
                             ConnectModeEnum.adModeReadWrite,
                             RecordCreateOptionsEnum.adFailIfNotExists,
                             RecordOpenOptionsEnum.adOpenRecordUnspecified);
                    rec.DeleteRecord(path + itemName);
                }
                catch (COMException ex)
                {
                    if (ex.ErrorCode != -2141913024)
                        throw new ExternalException("Failed to delete record data on path: " + path, ex);
                }
                catch (Exception)
                {
                    throw;
                }
                finally
                {
                    ADOHelper.CloseRecord(ref rec);
                }
            }
            catch (COMException ex)
            {
                throw new ExternalException("Failed to open connection to: " + path, ex);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                ADOHelper.CloseConnection(ref conn);
            }
        }

        /// <summary>
        /// Called from the store properties while both arrays are empty. Either branch replaces
        /// both arrays and keeps whatever stores were collected before an error.
        /// </summary>
        private void EnumStores()
        {
            if (PellaLor.Enterprise.Configuration.ExchangeVersion == ExchangeServerVersion.EXV80)
            {
                EnumStoresV80();
                return;
            }

            EnumStoresV60();
        }

        /// <summary>
        /// Reads domains and stores from a COM wrapper. Every store receives the full domain list.
        /// The indexed getters return name (slot 1), owner GUID (slot 2), path (slot 3) and server
        /// name (slot 4) through by-ref slots. Only stores whose server name equals mServername
        /// exactly, case-sensitively, are kept, and their raw state is passed as 0, which maps to
        /// Online.
        /// </summary>
        private void EnumStoresV80()
        {
            ArrayList mbsl = new ArrayList();
            ArrayList psl = new ArrayList();
            try
            {
                using (COMWrapper cw = new COMWrapper("PellaLor.ExchangeServer2007"))
                {
                    ArrayList alDomainsNames = new ArrayList();
                    int count = Convert.ToInt32(cw.callMethod("DomainNameCount"));
                    // -1 signals a wrapper error, and its last error message becomes the exception
                    // message.
                    if (count == -1)
                        throw new Exception(Convert.ToString(cw.callMethod("GetLastErrorMessage")));
                    for (int i = 0; i != count; i++)
                    {
                        // Slot 1 is passed by reference, so on success the wrapper writes the
                        // domain name back into arguments[1]. Lookups that return false are
                        // skipped.
                        object[] arguments = new object[2] { i, "" };
                        bool[] passedByRef = new bool[2] { false, true };
                        if (Convert.ToBoolean(cw.callMethod("GetDomainName", ref arguments, passedByRef)))
                            alDomainsNames.Add(arguments[1]);
                    }
                    // The mailbox and public folder loops share the same slot layout, so a change
                    // to the wrapper's getter signatures must be made in both.
                    int mbc = Convert.ToInt32(cw.callMethod("MailboxStoreCount"));
                    for (int ctr = 0; ctr != mbc; ctr++)
                    {
                        object[] arguments = new object[5] { ctr, "", "", "", "" };
                        bool[] passedByRef = new bool[5] { false, true, true, true, true };
                        if (Convert.ToBoolean(cw.callMethod("GetMailboxStore", ref arguments, passedByRef)))
                        {
                            // If storage information is required for 'this' server only
                            if (arguments[4] != null && Convert.ToString(arguments[4]) == mServername)
                            {
                                // The six-argument overload builds a single owner from the GUID
                                // and skips the directory search; a null result leaves the store
                                // out.
                                StorageInfo si = StorageInfo.GenerateStorageInfo(
                                     SinkRegistration.StorageTypeEnum.MailboxStore,
                                     Convert.ToString(arguments[1]), 0, Convert.ToString(arguments[3]),
                                     Convert.ToString(arguments[2]), alDomainsNames.ToArray(typeof(string)) as string[]);
                                if (si != null)
                                    mbsl.Add(si);
                            }
                        }
                    }
                    int pfc = Convert.ToInt32(cw.callMethod("PublicFolderStoreCount"));
                    for (int ctr = 0; ctr != pfc; ctr++)
                    {
                        object[] arguments = new object[5] { ctr, "", "", "", "" };
                        bool[] passedByRef = new bool[5] { false, true, true, true, true };
                        if (Convert.ToBoolean(cw.callMethod("GetPublicFolderStore", ref arguments, passedByRef)))
                        {
                            // If storage information is required for 'this' server only
                            if (arguments[4] != null && Convert.ToString(arguments[4]) == mServername)
                            {
                                StorageInfo si = StorageInfo.GenerateStorageInfo(
                                    StorageTypeEnum.PublicStore, Convert.ToString(arguments[1]), 0,
                                    Convert.ToString(arguments[3]), Convert.ToString(arguments[2]),
                                    alDomainsNames.ToArray(typeof(string)) as string[]);
                                if (si != null)
                                    psl.Add(si);
                            }
                        }

                    }

                }

            }
            catch (COMException ex)
            {
                // Any exception ends enumeration early, but the arrays below are still assigned
                // from what was collected. A partial, non-empty list is then cached and not
                // retried.
                ExceptionManager.Publish(new Exception("External error while accessing Exchange Server ", ex), EXCEPTION_LOG_LEVEL.Fatal);
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(new Exception("Logical error while enumerating Exchange stores", ex), EXCEPTION_LOG_LEVEL.Fatal);
            }

            mMailboxStores = mbsl.ToArray(typeof(StorageInfo)) as StorageInfo[];
            mPublicStores = psl.ToArray(typeof(StorageInfo)) as StorageInfo[];
        }

        private void EnumStoresV65()
        {
            EnumStoresV60();
        }

        /// <summary>
        /// Opens the Exchange server through CDO, decides which directory server to address, then
        /// opens each storage group and each of its mailbox and public store databases over LDAP.
        /// Mailbox stores pass their distinguished name as the path, public stores pass their
        /// folder tree, and both go through the constructor that looks up owners in Active
        /// Directory. Each CDO object is released with Marshal.ReleaseComObject in a finally block.
        /// </summary>
        private void EnumStoresV60()
        {
            ArrayList mbsl = new ArrayList();
            ArrayList psl = new ArrayList();

            CDO.ExchangeServer eSvr = new CDO.ExchangeServer();
            try
            {
                // Connect to exchange server on default directory server
                eSvr.DataSource.Open(mServername, null, ConnectModeEnum.adModeRead, RecordCreateOptionsEnum.adFailIfNotExists, RecordOpenOptionsEnum.adOpenRecordUnspecified, "", "");

                // Store the directory server name.
                string ds = eSvr.DirectoryServer;

                // If the flag to use Exchange directory server is not set.
                if (!_useExchangeDirectoryServer)
                {
                    // use the domain controller which is local.
                    using (DirectoryEntry rootDSE = new DirectoryEntry("LDAP://rootDSE"))
                    {
                        // With the flag off, the rootDSE of the default domain controller supplies
                        // its DNS host name, which replaces the Exchange directory server in every
                        // LDAP path below.
                        ds = rootDSE.Properties["dnsHostName"].Value.ToString().Trim();
                        rootDSE.Close();
                    }
                }
                // Enumerate available storage groups
                ArrayList sgroups = new ArrayList((System.Collections.ICollection)(eSvr.StorageGroups as Array));
                foreach (object sgroup in sgroups)
                {
                    StorageGroup sg = new StorageGroup();
                    try
                    {
                        // Connect to a specific storage group
                        sg.DataSource.Open(string.Format("LDAP://{0}/{1}", ds, sgroup.ToString()), null, ConnectModeEnum.adModeRead, RecordCreateOptionsEnum.adFailIfNotExists, RecordOpenOptionsEnum.adOpenRecordUnspecified, "", "");

                        // Enumerate mailbox stores on the storage group
                        ArrayList mailboxStoreDbs = new ArrayList((System.Collections.ICollection)(sg.MailboxStoreDBs as Array));
                        foreach (object mbsdb in mailboxStoreDbs)
                        {
                            IMailboxStoreDB mdb = new MailboxStoreDB();
                            try
                            {
                                // Connect to a specific mailbox store db
                                mdb.DataSource.Open(string.Format("LDAP://{0}/{1}", ds, mbsdb.ToString()), null, ConnectModeEnum.adModeRead, RecordCreateOptionsEnum.adFailIfNotExists, RecordOpenOptionsEnum.adOpenRecordUnspecified, "", "");
                                try
                                {
                                    // Status is cast to int and mapped by the constructor's
                                    // switch. A failure to build this store is published as an
                                    // error, and the loop goes on to the next database.
                                    StorageInfo si = StorageInfo.GenerateStorageInfo(StorageTypeEnum.MailboxStore, mdb.Name, (int)mdb.Status, mbsdb.ToString());
                                    if (si != null)
                                        mbsl.Add(si);
                                }
                                catch (Exception ex)
                                {
                                    ExceptionManager.Publish(ex, EXCEPTION_LOG_LEVEL.Error);
                                }
                            }
                            catch (COMException ex)
                            {
                                // A COM failure while opening this mailbox database is published,
                                // and only that database is skipped.
                                ExternalException tmpex = new ExternalException("External failure while accessing MailboxStorage Data for " + mbsdb.ToString(), ex);
                                ExceptionManager.Publish(tmpex, EXCEPTION_LOG_LEVEL.Fatal);
                            }
                            catch (Exception)
                            {
                                throw;
                            }
                            finally
                            {
                                Marshal.ReleaseComObject(mdb);
                            }
                        }

                        // Enumerate public folder stores on the storage group
                        ArrayList publicStoreDbs = new ArrayList((System.Collections.ICollection)(sg.PublicStoreDBs as Array));
                        foreach (object pfdb in publicStoreDbs)
                        {
                            IPublicStoreDB pfdb2 = new PublicStoreDB();
                            try
                            {
                                // Connect to a specific public store db
                                pfdb2.DataSource.Open(string.Format("LDAP://{0}/{1}", ds, pfdb.ToString()), null, ConnectModeEnum.adModeRead, RecordCreateOptionsEnum.adFailIfNotExists, RecordOpenOptionsEnum.adOpenRecordUnspecified, "", "");
                                try
                                {
                                    StorageInfo si = StorageInfo.GenerateStorageInfo(StorageTypeEnum.PublicStore, pfdb2.Name, (int)pfdb2.Status, pfdb2.FolderTree);
                                    if (si != null)
                                        psl.Add(si);
                                }
                                catch (Exception ex)
                                {
                                    ExceptionManager.Publish(ex, EXCEPTION_LOG_LEVEL.Error);
                                }
                            }
                            catch (COMException ex)
                            {
                                // Public database COM failures are rethrown as COMException. The
                                // storage group handler then publishes them and skips the rest of
                                // this group's public databases, whereas the mailbox loop
                                // continues past a failure.
                                throw new COMException("External failure while accessing PublicStorage Data for " + pfdb.ToString(), ex);
                            }
                            catch (Exception)
                            {
                                throw;
                            }
                            finally
                            {
                                Marshal.ReleaseComObject(pfdb2);
                            }
                        }
                    }
                    catch (COMException ex)
                    {
                        // A COM failure on a storage group, or one rethrown from its public
                        // databases, is published and the next group is processed. Non-COM
                        // exceptions reach the outer handler and end the enumeration.
                        ExternalException tmpex = new ExternalException("External failure while accessing Storage Data for " + sgroup.ToString(), ex);
                        ExceptionManager.Publish(tmpex, EXCEPTION_LOG_LEVEL.Fatal);
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                    finally
                    {
                        Marshal.ReleaseComObject(sg);
                    }
                }
            }
            catch (COMException ex)
            {
                ExceptionManager.Publish(new Exception("External error while accessing Exchange Server ", ex), EXCEPTION_LOG_LEVEL.Fatal);
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(new Exception("Logical error while enumerating Exchange stores", ex), EXCEPTION_LOG_LEVEL.Fatal);
            }
            finally
            {
                Marshal.ReleaseComObject(eSvr);
            }

            // Assigned after the finally block, so stores gathered before an error are kept.
            mMailboxStores = mbsl.ToArray(typeof(StorageInfo)) as StorageInfo[];
            mPublicStores = psl.ToArray(typeof(StorageInfo)) as StorageInfo[];
        }

        /// <summary>
        /// {0} is a placeholder that the second StorageInfo constructor fills with Replace. The
        /// braces after SystemMailbox and StoreEvents are literal parts of the cn pattern.
        /// </summary>
        private const string LDAPQUERY_SEARCH_SYSTEMMAILBOXES =
            "(&(objectClass=user)(cn=SystemMailbox{*)(homeMDB={0}))";

        private const string LDAPQUERY_SEARCH_STOREEVENTS =
            "(&(objectCategory=publicFolder)(cn=StoreEvents{*)(homeMDB={0}))";

        private string mServername;
        private bool _useExchangeDirectoryServer = true;
        /// <summary>
        /// The arrays start empty rather than null so the store properties can test Length; that
        /// emptiness is also what triggers enumeration.
        /// </summary>
        private StorageInfo[] mMailboxStores = new StorageInfo[0];
        private StorageInfo[] mPublicStores = new StorageInfo[0];
        private SMTPInfo[] mSMTPStores = new SMTPInfo[0];
        /// <summary>
        /// Null until ListRegistrations first runs. GhostRegistrations and IntegrationStatus use
        /// null to tell that no scan has happened.
        /// </summary>
        StringCollection _ghostRegistrations = null;

        /// <summary>
        /// Rebuilds the collection in place, so references handed out earlier see the new contents.
        /// Each non-folder item whose display name or SinkClass contains the marker text is
        /// recorded as folder path plus display name. Each folder has its own connection and error
        /// handler, so a failing folder is published and skipped.
        /// </summary>
        public StringCollection ListRegistrations()
        {
            if (_ghostRegistrations == null)
                _ghostRegistrations = new StringCollection();
            _ghostRegistrations.Clear();

            // Mailbox owners are searched in their global and internal event folders with DEEP
            // TRAVERSAL, which includes items in subfolders.
            string[] ghostChecks = new string[] { "StoreEvents/GlobalEvents/", "StoreEvents/internal/" };
            foreach (SinkRegistration.StorageInfo si in this.MailboxStores)
            {
                foreach (StorageOwnerInfo soi in si.Owners)
                {
                    foreach (string domain in soi.Domains)
                    {
                        foreach (string gCheck in ghostChecks)
                        {
                            Connection conn = ADOObjectPool.Current.GetConnectionObject();
                            conn.Provider = "ExOleDB.DataSource";
                            Recordset rs = null;
                            try
                            {
                                // Connect to a specific folder on a domain
                                string spath = ExchangePathHelper.FormatItemPath(
                                        soi.Name, domain, gCheck);
                                // The connection is opened on the folder itself, and the SQL scope
                                // names the same path, so the query sees only items under it.
                                conn.Open(spath, "", "", 0);

                                // Generate query string for location
                                string sstr = string.Format(
                                    "SELECT \"DAV:displayname\", \"http://schemas.microsoft.com/exchange/permanenturl\", \"DAV:contentclass\", \"http://schemas.microsoft.com/exchange/events/SinkClass\" FROM SCOPE('DEEP TRAVERSAL OF \"{0}\"') WHERE \"DAV:isfolder\"=False",
                                    spath);
                                // Get recordset pointing to matching rows in conn
                                rs = ADOObjectPool.Current.GetRecordSetObject();
                                rs.Open(sstr, conn, CursorTypeEnum.adOpenForwardOnly,
                                    LockTypeEnum.adLockReadOnly, -1);
                                // Iterate through every row returned
                                while (!rs.EOF)
                                {
                                    // Extract sink properties
                                    string siname = rs.Fields["DAV:displayname"].Value.ToString();
                                    string siprogid = rs.Fields["http://schemas.microsoft.com/exchange/events/SinkClass"].Value.ToString();
                                    
                                    // If the name or progid of the item has PellaLor in it
                                    if (siname.IndexOf("PellaLor") != -1 || siprogid.IndexOf("PellaLor") != -1)
                                    {
                                        // The recorded value is the folder path plus the display
                                        // name, the form that RemoveRegistration splits at its
                                        // last slash.
                                        _ghostRegistrations.Add(spath + rs.Fields["DAV:displayname"].Value.ToString());
                                    }
                                    rs.MoveNext();
                                }

                            }
                            catch (Exception ex)
                            {
                                ExceptionManager.Publish(ex, EXCEPTION_LOG_LEVEL.Fatal);
                            }
                            finally
                            {
                                // Cleanup resources
                                ADOHelper.CloseRecordSet(ref rs);
                                ADOHelper.CloseConnection(ref conn);
                            }
                        }
                    }
                }
            }
            // For public stores, these folder names are relative to the folder tree and are
            // searched with SHALLOW TRAVERSAL, which covers only items directly in the folder.
            string[] sgs = new string[] { "GlobalEvents/", "internal/" };
            foreach (SinkRegistration.StorageInfo si in this.PublicStores)
            {
                foreach (StorageOwnerInfo soi in si.Owners)
                {
                    foreach (string domain in soi.Domains)
                    {
                        foreach (string gFolder in sgs)
                        {
                            Connection conn = ADOObjectPool.Current.GetConnectionObject();
                            conn.Provider = "ExOleDB.DataSource";
                            Recordset rs = null;
                            try
                            {
                                // Connect to a specific folder on a domain
                                string spath =
                                    ExchangePathHelper.FormatPublicFolderItemPath(
                                        soi.Name, domain, gFolder, false).Replace("/Public Folders/", "/Public Folders/NON_IPM_SUBTREE/");
                                conn.Open(spath, "", "", 0);

                                string sstr = string.Format(
                                    "SELECT \"DAV:displayname\", \"http://schemas.microsoft.com/exchange/permanenturl\", \"DAV:contentclass\", \"http://schemas.microsoft.com/exchange/events/SinkClass\" FROM SCOPE('SHALLOW TRAVERSAL OF \"{0}\"') WHERE \"DAV:isfolder\"=False",
                                     spath);
                                rs = ADOObjectPool.Current.GetRecordSetObject();
                                rs.Open(sstr, conn,
                                    CursorTypeEnum.adOpenForwardOnly,
                                    LockTypeEnum.adLockReadOnly,
                                    -1);
                                while (!rs.EOF)
                                {
                                    // Extract sink properties
                                    string siname = rs.Fields["DAV:displayname"].Value.ToString();
                                    string siprogid = rs.Fields["http://schemas.microsoft.com/exchange/events/SinkClass"].Value.ToString();

                                    // If the name or progid of the item has PellaLor in it
                                    if (siname.IndexOf("PellaLor") != -1 || siprogid.IndexOf("PellaLor") != -1)
                                    {
                                        _ghostRegistrations.Add(spath + rs.Fields["DAV:displayname"].Value.ToString());
                                    }
                                    rs.MoveNext();
                                }
                            }
                            catch (Exception ex)
                            {
                                // Exceptions whose message contains this error code text are
                                // dropped without publishing; every other error is published at
                                // fatal level.
                                if (ex.Message.IndexOf("0x80150804") == -1)
                                {
                                    ExceptionManager.Publish(ex, EXCEPTION_LOG_LEVEL.Fatal);
                                }
                            }
                            finally
                            {
                                ADOHelper.CloseRecordSet(ref rs);
                                ADOHelper.CloseConnection(ref conn);
                            }
                        }
                    }
                }
            }
            return _ghostRegistrations;
        }

        /// <summary>
        /// Expects a full item path, as produced by ListRegistrations. The connection is opened on
        /// the full path. The text after the last slash is then the display name, and everything
        /// before it is the folder searched; for example, f/GlobalEvents/sink gives folder
        /// f/GlobalEvents and name sink.
        /// </summary>
        public void RemoveRegistration(string path)
        {
            Connection conn = ADOObjectPool.Current.GetConnectionObject();
            conn.Provider = "ExOleDB.DataSource";
            Recordset rs = null;
            try
            {
                conn.Open(path, "", "", 0);
                int pos = path.LastIndexOf('/') + 1;
                string sstr2 = path.Substring(pos);
                path = path.Substring(0, pos - 1);
                string sstr = string.Format(
                    "SELECT \"DAV:displayname\" FROM SCOPE('SHALLOW TRAVERSAL OF \"{0}\"') WHERE \"DAV:displayname\"='{1}'",
                     path, sstr2.Replace("'", "''"));
                rs = ADOObjectPool.Current.GetRecordSetObject();
                rs.Open(sstr, conn, CursorTypeEnum.adOpenUnspecified, LockTypeEnum.adLockOptimistic, -1);
                // Only the current row, the first match, is deleted; other items with the same
                // display name remain.
                rs.Delete(AffectEnum.adAffectCurrent);
            }
            catch
            {
            }
            finally
            {
                ADOHelper.CloseRecordSet(ref rs);
                ADOHelper.CloseConnection(ref conn);
            }
        }
    }
}
