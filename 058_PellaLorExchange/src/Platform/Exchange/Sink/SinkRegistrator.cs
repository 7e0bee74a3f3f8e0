/*
 * Registers and removes an Exchange store event sink that runs OnSyncSave on the mailbox and
 * public stores of one server, and lists and deletes matching registrations. Stores are found
 * lazily: the first read of MailboxStores or PublicStores walks the server's storage groups
 * through CDO objects and builds StorageInfo entries, whose constructors look up owner accounts
 * and their SMTP domains in the directory. The register and unregister methods try each owner and
 * domain of a store in turn, build an ExOLEDB item path for each and stop at the first that works,
 * recording the outcome in the store's integration state and StoragePaths. Store access uses
 * pooled ADO connection, record and recordset objects closed in finally blocks. Most errors are
 * logged rather than thrown, so callers read success from the bool results.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.DirectoryServices;
using System.Runtime.InteropServices;
using ADODB;
using CDO;
using Commons_Diagnostics = PellaLor.Common.Diagnostics;
using Platform_Exchange_Server = PellaLor.Exchange.Platform.Exchange.Server;
using Platform_Exchange_Server_Operations_ExOleDB = PellaLor.Exchange.Platform.Exchange.Server.Operations.ExOleDB;


namespace PellaLor.Exchange.Platform.Exchange.Sink
{
    /// <summary>
    /// One instance serves one server: it keeps the name and version given at construction and
    /// caches the store lists that every register, unregister and listing method iterates.
    /// </summary>
    internal sealed class SinkRegistrator
    {
        /// <summary>
        /// Directory filter for the system mailbox accounts of a mailbox store. {0} is filled with
        /// string Replace, not String.Format, because the literal brace in 'SystemMailbox{*' would
        /// make String.Format throw a FormatException.
        /// </summary>
        private const string LDAPQUERY_SEARCH_SYSTEMMAILBOXES =
            "(&(objectClass=user)(cn=SystemMailbox{*)(homeMDB={0}))";

        /// <summary>
        /// Filter for the StoreEvents public folder object of a public store, with {0} filled by
        /// Replace in the same way as the mailbox filter.
        /// </summary>
        private const string LDAPQUERY_SEARCH_STOREEVENTS =
            "(&(objectCategory=publicFolder)(cn=StoreEvents{*)(homeMDB={0}))";

        /// <summary>
        /// Selects the enumeration routine in EnumStores and is passed to the mailbox item path
        /// helper, so it shapes every mailbox path built here.
        /// </summary>
        private readonly Platform_Exchange_Server.ExchangeServerVersionEnum _exchangeVersion;
        /// <summary>
        /// Server name opened by the CDO server object when stores are enumerated.
        /// </summary>
        private readonly string _servername;
        /// <summary>
        /// When false, the host in the LDAP URLs comes from rootDSE instead of the directory server
        /// that the CDO server object reports.
        /// </summary>
        private readonly bool _useExchangeDirectoryServer = true;
        /// <summary>
        /// Set only by EnumStoresV60. An empty array means either not yet enumerated or nothing
        /// found; the properties below cannot tell these apart.
        /// </summary>
        private StorageInfo[] _mailboxStores = new StorageInfo[0];
        private StorageInfo[] _publicStores = new StorageInfo[0];

        internal SinkRegistrator(Platform_Exchange_Server.ExchangeServerVersionEnum
                                     exchangeVersion,
                                 string serverName,
                                 bool useExchangeDirectoryServer)
        {
            _exchangeVersion = exchangeVersion;
            _servername = serverName;
            _useExchangeDirectoryServer = useExchangeDirectoryServer;
        }

        /// <summary>
        /// Each read runs the full search in ListRegistrations again; the result is not cached.
        /// </summary>
        internal List<string> GhostRegistrations { get { return ListRegistrations(); } }

        private StorageInfo[] MailboxStores
        {
            get
            {
                // Enumeration runs only when both arrays are empty, so a server with public stores
                // but no mailbox stores counts as enumerated. If no stores of either kind were
                // found, every later read enumerates again.
                if (_mailboxStores.Length == 0 && _publicStores.Length == 0)
                {
                    EnumStores();
                }
                return _mailboxStores;
            }
        }

        private StorageInfo[] PublicStores
        {
            get
            {
                // Same check as MailboxStores, so whichever property is read first fills both
                // arrays.
                if (_mailboxStores.Length == 0 && _publicStores.Length == 0)
                {
                    EnumStores();
                }
                return _publicStores;
            }
        }

        /// <summary>
        /// Tries to register the sink on each mailbox store and sets each store's
        /// MailBoxIntegrationState to Integrated or NotIntegrated. Returns true only when every
        /// store succeeded and there was at least one store.
        /// </summary>
        internal bool RegisterMailboxStorageHandlers(
            SyncSaveRegistrationData registrationData)
        {
            bool result = true;
            int registrationCounter = 0;
            // Reading MailboxStores here can trigger store enumeration, which queries the server
            // and the directory.
            foreach (StorageInfo mailboxStoreInfo in MailboxStores)
            {
                if (RegisterMailboxStorageHandler(mailboxStoreInfo, registrationData))
                {
                    registrationCounter++;
                    mailboxStoreInfo.MailBoxIntegrationState =
                        StorageIntegrationStateEnum.Integrated;
                }
                else
                {
                    mailboxStoreInfo.MailBoxIntegrationState =
                        StorageIntegrationStateEnum.NotIntegrated;
                }
            }

            // With no stores the counter stays 0, so the result is false. Example: 3 stores with 2
            // registered gives 2 < 3, so the result is false and the log reads 'Only 2 of 3'.
            if (registrationCounter == 0 || registrationCounter < MailboxStores.Length)
            {
                result = false;

                if (Commons_Diagnostics.ActivityLog.Enabled)
                {
                    Commons_Diagnostics.ActivityLog.LogActivityEvent(
                        Commons_Diagnostics.ActivityTypeEnum.Startup,
                        Commons_Diagnostics.ActivityStatusEnum.Unsuccessful,
                        String.Format(
                            "Only {0} of {1} Stores was registered successfully",
                            registrationCounter,
                            MailboxStores.Length));
                }
            }
            return result;
        }

        /// <summary>
        /// Builds the registration properties once, then tries the GlobalEvents folder of each
        /// owner under each of its domains in turn. The first Register call that does not throw
        /// records the full item path in StoragePaths and returns true. A throw is logged with the
        /// owner name and the next domain is tried. An owner whose domains all fail gets a failure
        /// entry in the activity log. With no owners, or none that work, the result is false.
        /// </summary>
        private bool RegisterMailboxStorageHandler(
            StorageInfo mailboxStoreInfo,
            SyncSaveRegistrationData registrationData)
        {
            Hashtable properties = new Hashtable();
            // Each key is written by Register as a field name on the registration item. Together
            // they set the content class, the event method, the COM ProgID of the sink, the match
            // scope, the priority and the enabled flag.
            properties.Add("dav:contentclass", "urn:content-class:storeeventreg");
            properties.Add("http://schemas.microsoft.com/exchange/events/EventMethod",
                           "OnSyncSave");
            properties.Add("http://schemas.microsoft.com/exchange/events/SinkClass",
                           registrationData.COMProgID);
            properties.Add("http://schemas.microsoft.com/exchange/events/MatchScope",
                           "ANY");
            properties.Add("http://schemas.microsoft.com/exchange/events/Priority",
                           "1");
            properties.Add("http://schemas.microsoft.com/exchange/events/Enabled", true);

            foreach (StorageOwnerInfo owner in mailboxStoreInfo.Owners)
            {
                foreach (string domain in owner.Domains)
                {
                    try
                    {
                        // The folder path ends with a slash, so Register can append the
                        // registration name directly to form the item URL.
                        Register(
                            Platform_Exchange_Server_Operations_ExOleDB.
                                ExOleDbPathHelper.FormatItemPath(_exchangeVersion,
                                owner.Name,
                                domain,
                                "StoreEvents/GlobalEvents/"),
                            registrationData.Name,
                            properties);

                        // Reached only when Register returned without throwing. The folder path is
                        // rebuilt here in the same way and joined with the registration name.
                        mailboxStoreInfo.StoragePaths.Add(
                            Platform_Exchange_Server_Operations_ExOleDB.
                                ExOleDbPathHelper.FormatItemPath(_exchangeVersion,
                                owner.Name,
                                domain,
                                "StoreEvents/GlobalEvents/") +
                            registrationData.Name);

                        if (Commons_Diagnostics.ActivityLog.Enabled)
                        {
                            Commons_Diagnostics.ActivityLog.LogActivityEvent(
                                Commons_Diagnostics.ActivityTypeEnum.Startup,
                                Commons_Diagnostics.ActivityStatusEnum.Successful,
                                "Store integration Success on " + owner.Name);
                        }
                        // Returning inside the loops means no further owner or domain is tried
                        // once one succeeds.
                        return true;
                    }
                    catch (Exception ex)
                    {
                        // Each failed domain is logged at Medium level with the owner name
                        // attached, and the loop continues with the next domain.
                        if (Commons_Diagnostics.ExceptionLog.Enabled)
                            Commons_Diagnostics.ExceptionLog.Publish(ex,
                                                     Commons_Diagnostics.
                                                         ExceptionLevelEnum.Medium,
                                                     Commons_Diagnostics.ExceptionLog
                                                         .GenerateCollection(
                                                      new[] { "Owner" },
                                                      new string[] { owner.Name }));
                    }
                }

                // Reached only after every domain of this owner threw. The next owner is then
                // tried.
                if (Commons_Diagnostics.ActivityLog.Enabled)
                {
                    Commons_Diagnostics.ActivityLog.LogActivityEvent(
                        Commons_Diagnostics.ActivityTypeEnum.Startup,
                        Commons_Diagnostics.ActivityStatusEnum.Unsuccessful,
                        "Store integration Failure on " + owner.Name);
                }
            }

            return false;
        }

        /// <summary>
        /// Same counting and logging rule as RegisterMailboxStorageHandlers, applied to public
        /// stores and their PublicFolderIntegrationState.
        /// </summary>
        internal bool RegisterPublicStorageHandlers(SyncSaveRegistrationData registrationData)
        {
            bool result = true;
            int registrationCounter = 0;
            // Reading PublicStores can trigger enumeration, which fills both store arrays.
            foreach (StorageInfo publicStoreInfo in PublicStores)
            {
                if (RegisterPublicStorageHandler(publicStoreInfo, registrationData))
                {
                    registrationCounter++;
                    publicStoreInfo.PublicFolderIntegrationState =
                        StorageIntegrationStateEnum.Integrated;
                }
                else
                {
                    publicStoreInfo.PublicFolderIntegrationState =
                        StorageIntegrationStateEnum.NotIntegrated;
                }
            }

            // Example: 2 public stores with 1 registered gives 1 < 2, so the result is false and
            // the log reads 'Only 1 of 2'.
            if (registrationCounter == 0 || registrationCounter < PublicStores.Length)
            {
                result = false;
                if (Commons_Diagnostics.ActivityLog.Enabled)
                {
                    Commons_Diagnostics.ActivityLog.LogActivityEvent(
                        Commons_Diagnostics.ActivityTypeEnum.Startup,
                        Commons_Diagnostics.ActivityStatusEnum.Unsuccessful,
                        String.Format(
                            "Only {0} of {1} Public Stores was registered successfully",
                            registrationCounter,
                            PublicStores.Length));
                }
            }

            return result;
        }

        /// <summary>
        /// Public folder counterpart of RegisterMailboxStorageHandler with the same property set
        /// and the same first-success rule. The path comes from the public folder helper with an
        /// empty folder name, and it is static because no instance field is read.
        /// </summary>
        private static bool RegisterPublicStorageHandler(
            StorageInfo publicStoreInfo,
            SyncSaveRegistrationData registrationData)
        {
            Hashtable properties = new Hashtable();
            properties.Add("dav:contentclass", "urn:content-class:storeeventreg");
            properties.Add("http://schemas.microsoft.com/exchange/events/EventMethod",
                           "OnSyncSave");
            properties.Add("http://schemas.microsoft.com/exchange/events/SinkClass",
                           registrationData.COMProgID);
            properties.Add("http://schemas.microsoft.com/exchange/events/MatchScope",
                           "ANY");
            properties.Add("http://schemas.microsoft.com/exchange/events/Priority",
                           "1");
            properties.Add("http://schemas.microsoft.com/exchange/events/Enabled", true);

            foreach (StorageOwnerInfo owner in publicStoreInfo.Owners)
            {
                foreach (string domain in owner.Domains)
                {
                    try
                    {
                        Register(
                            Platform_Exchange_Server_Operations_ExOleDB.
                                ExOleDbPathHelper.
                                FormatPublicFolderItemPath(
                                owner.Name, domain, String.Empty, true),
                            registrationData.Name, properties);

                        // Recorded only after Register returned without throwing, as in the
                        // mailbox case.
                        publicStoreInfo.StoragePaths.Add(
                            Platform_Exchange_Server_Operations_ExOleDB.
                                ExOleDbPathHelper.
                                FormatPublicFolderItemPath(
                                owner.Name, domain, String.Empty, true) +
                            registrationData.Name);

                        if (Commons_Diagnostics.ActivityLog.Enabled)
                        {
                            Commons_Diagnostics.ActivityLog.LogActivityEvent(
                                Commons_Diagnostics.ActivityTypeEnum.Startup,
                                Commons_Diagnostics.ActivityStatusEnum.Successful,
                                "Store integration Success on " + owner.Name);
                        }
                        // The first working owner and domain ends the search for this store.
                        return true;
                    }
                    catch (Exception ex)
                    {
                        if (Commons_Diagnostics.ExceptionLog.Enabled)
                            Commons_Diagnostics.ExceptionLog.Publish(ex,
                                                     Commons_Diagnostics.
                                                         ExceptionLevelEnum.
                                                         Medium,
                                                     Commons_Diagnostics.
                                                         ExceptionLog.
                                                         GenerateCollection(
                                                             new[] { "Owner" },
                                                             new string[] { owner.Name }));
                    }
                }

                if (Commons_Diagnostics.ActivityLog.Enabled)
                {
                    Commons_Diagnostics.ActivityLog.LogActivityEvent(
                        Commons_Diagnostics.ActivityTypeEnum.Startup,
                        Commons_Diagnostics.ActivityStatusEnum.Unsuccessful,
                        "Store integration Failure on " + owner.Name);
                }
            }

            return false;
        }

        /// <summary>
        /// Attempts removal on every mailbox store. Per-store results are discarded, so failures
        /// show only in the logs.
        /// </summary>
        internal void UnRegisterMailboxStorageHandlers(
            SyncSaveRegistrationData registrationData)
        {
            foreach (StorageInfo mailboxStoreInfo in MailboxStores)
            {
                UnRegisterMailboxStorageHandler(mailboxStoreInfo, registrationData);
            }
        }

        /// <summary>
        /// Returns true at the first owner and domain whose UnRegister call does not throw.
        /// UnRegister accepts a missing item, so a store that never had the registration also
        /// returns true on its first reachable path.
        /// </summary>
        private bool UnRegisterMailboxStorageHandler(
            StorageInfo mailboxStoreInfo,
            SyncSaveRegistrationData registrationData)
        {
            foreach (StorageOwnerInfo owner in mailboxStoreInfo.Owners)
            {
                foreach (string domain in owner.Domains)
                {
                    try
                    {
                        // Uses the same GlobalEvents path and name that
                        // RegisterMailboxStorageHandler used, so the item created there is the one
                        // removed.
                        UnRegister(
                            Platform_Exchange_Server_Operations_ExOleDB.
                                ExOleDbPathHelper.
                                FormatItemPath(_exchangeVersion, owner.Name, domain,
                                "StoreEvents/GlobalEvents/"),
                            registrationData.Name);
                        return true;
                    }
                    catch (Exception ex)
                    {
                        if (Commons_Diagnostics.ExceptionLog.Enabled)
                            Commons_Diagnostics.ExceptionLog.Publish(ex,
                                                     Commons_Diagnostics.ExceptionLevelEnum.
                                                         Medium,
                                                     Commons_Diagnostics.
                                                         ExceptionLog.
                                                         GenerateCollection(
                                                             new[] { "Owner" },
                                                             new string[] { owner.Name }));
                    }
                }
                // Logged only after every domain of this owner failed.
                if (Commons_Diagnostics.ActivityLog.Enabled)
                {
                    Commons_Diagnostics.ActivityLog.LogActivityEvent(
                        Commons_Diagnostics.ActivityTypeEnum.Unspecified,
                        Commons_Diagnostics.ActivityStatusEnum.Unsuccessful,
                        "Mailbox Store integration removal failure on " + owner.Name);
                }
            }

            return false;
        }

        /// <summary>
        /// Attempts removal on every public store and discards the per-store results.
        /// </summary>
        internal void UnRegisterPublicStorageHandlers(SyncSaveRegistrationData registrationData)
        {
            foreach (StorageInfo publicStoreInfo in PublicStores)
            {
                UnRegisterPublicStorageHandler(publicStoreInfo, registrationData);
            }
        }

        /// <summary>
        /// Public folder counterpart of UnRegisterMailboxStorageHandler, using the same path that
        /// RegisterPublicStorageHandler builds.
        /// </summary>
        private static bool UnRegisterPublicStorageHandler(
            StorageInfo publicStoreInfo,
            SyncSaveRegistrationData registrationData)
        {
            foreach (StorageOwnerInfo owner in publicStoreInfo.Owners)
            {
                foreach (string domain in owner.Domains)
                {
                    try
                    {
                        // Same path and item name as the matching registration call.
                        UnRegister(
                            Platform_Exchange_Server_Operations_ExOleDB.
                                ExOleDbPathHelper.
                                FormatPublicFolderItemPath(
                                owner.Name, domain, String.Empty, true),
                            registrationData.Name);
                        return true;
                    }
                    catch (Exception ex)
                    {
                        if (Commons_Diagnostics.ExceptionLog.Enabled)
                            Commons_Diagnostics.ExceptionLog.Publish(ex,
                                                     Commons_Diagnostics.
                                                         ExceptionLevelEnum.Medium,
                                                     Commons_Diagnostics.ExceptionLog.
                                                         GenerateCollection(
                                                             new[] { "Owner" },
                                                             new string[] { owner.Name }));
                    }
                }
                if (Commons_Diagnostics.ActivityLog.Enabled)
                {
                    Commons_Diagnostics.ActivityLog.LogActivityEvent(
                        Commons_Diagnostics.ActivityTypeEnum.Unspecified,
                        Commons_Diagnostics.ActivityStatusEnum.Unsuccessful,
                        "Public Store integration removal failure on " + owner.Name);
                }
            }

            return false;
        }

        /// <summary>
        /// Opens an ExOLEDB connection on the folder path, opens or creates the item path +
        /// itemName inside a transaction, writes every property as a field and commits. A COM
        /// failure during the record work is wrapped with 'Failed to update'. That wrapper is an
        /// ExternalException, not a COMException, so it passes the outer catch unchanged; the outer
        /// catch wraps only COM failures from getting, opening or starting the connection. The
        /// record and connection are closed in finally blocks on every path.
        /// </summary>
        private static void Register(string path, string itemName, Hashtable properties)
        {
            Connection conn = null;
            Record rec = null;
            try
            {
                conn = Platform_Exchange_Server.Operations.ExOleDB.ADOObjectPool.Current.GetConnectionObject();

                conn.Provider = "ExOLEDB.DataSource";
                conn.Open(path, String.Empty, String.Empty, -1);
                // The record work below runs inside this transaction. CommitTrans is reached only
                // when every field write and the update succeed.
                conn.BeginTrans();

                rec = Platform_Exchange_Server.Operations.ExOleDB.ADOObjectPool.Current.GetRecordObject();

                try
                {
                    // adOpenIfExists opens an existing item or creates it, so calling Register
                    // again overwrites the fields of the same registration item.
                    rec.Open(path + itemName,
                             conn,
                             ConnectModeEnum.adModeReadWrite,
                             RecordCreateOptionsEnum.adOpenIfExists,
                             RecordOpenOptionsEnum.adOpenRecordUnspecified,
                             String.Empty,
                             String.Empty);

                    foreach (DictionaryEntry item in properties)
                    {
                        // Fields are addressed by the hashtable keys. Hashtable order is not
                        // defined, which does not matter because Fields.Update saves them
                        // together.
                        rec.Fields[item.Key.ToString()].Value = item.Value;
                    }

                    rec.Fields.Update();

                    conn.CommitTrans();
                }
                catch (COMException ex)
                {
                    // Covers failures from opening the record, setting fields, Update and
                    // CommitTrans.
                    throw new ExternalException("Failed to update record data on path: " + path, ex);
                }
                finally
                {
                    // Runs before the outer finally, so the record is closed before its
                    // connection.
                    Platform_Exchange_Server.Operations.ExOleDB.ADOHelper.CloseRecord(ref rec, true);
                }
            }
            catch (COMException ex)
            {
                // Reached only for COM failures from getting the pooled connection, setting its
                // provider, opening it or beginning the transaction.
                throw new ExternalException("Failed to open connection to: " + path, ex);
            }
            finally
            {
                Platform_Exchange_Server.Operations.ExOleDB.ADOHelper.CloseConnection(ref conn, true);
            }
        }

        /// <summary>
        /// Opens the item with adFailIfNotExists and deletes it. A COM error whose code equals
        /// NO_SUCH_OBJECT_HRESULT is swallowed, so removing an item that is not there returns
        /// normally. Any other COM error while opening or deleting is wrapped and thrown. No
        /// transaction is used here.
        /// </summary>
        private static void UnRegister(string path, string itemName)
        {
            Connection conn = null;
            Record rec = null;

            try
            {
                conn = Platform_Exchange_Server.Operations.ExOleDB.ADOObjectPool.Current.GetConnectionObject();
                
                conn.Provider = "ExOLEDB.DataSource";
                conn.Open(path, String.Empty, String.Empty, -1);

                rec = Platform_Exchange_Server.Operations.ExOleDB.ADOObjectPool.Current.GetRecordObject();

                try
                {
                    rec.Open(path + itemName,
                             conn,
                             ConnectModeEnum.adModeReadWrite,
                             RecordCreateOptionsEnum.adFailIfNotExists,
                             RecordOpenOptionsEnum.adOpenRecordUnspecified,
                             String.Empty,
                             String.Empty);
                    
                    // Deletes by the full item URL through the already open record.
                    rec.DeleteRecord(path + itemName, false);
                }
                catch (COMException ex)
                {
                    // The COM error code is compared against this named constant. Only a match is
                    // ignored; every other code is rethrown below.
                    const int NO_SUCH_OBJECT_HRESULT = unchecked((int)0x80550040);
                    if (ex.ErrorCode != NO_SUCH_OBJECT_HRESULT)
                    {
                        throw new ExternalException("Failed to delete record data on path: " + path, ex);
                    }
                }
                finally
                {
                    // Closes the record whether the delete succeeded, was ignored or threw.
                    Platform_Exchange_Server.Operations.ExOleDB.ADOHelper.CloseRecord(ref rec, true);
                }
            }
            catch (COMException ex)
            {
                throw new ExternalException("Failed to open connection to: " + path, ex);
            }
            finally
            {
                Platform_Exchange_Server.Operations.ExOleDB.ADOHelper.CloseConnection(ref conn, true);
            }
        }

        /// <summary>
        /// Only the two listed versions enumerate anything. For any other value both arrays stay
        /// empty, and every read of MailboxStores or PublicStores calls this again.
        /// </summary>
        private void EnumStores()
        {
            switch (_exchangeVersion)
            {
                case Platform_Exchange_Server.ExchangeServerVersionEnum.Exchange2000:
                    EnumStoresV60();
                    break;
                case Platform_Exchange_Server.ExchangeServerVersionEnum.Exchange2003:
                    EnumStoresV65();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Uses the same enumeration as the older version.
        /// </summary>
        private void EnumStoresV65()
        {
            EnumStoresV60();
        }

        /// <summary>
        /// Opens the server through CDO, walks each storage group and within it each mailbox and
        /// public store database, and turns each into a StorageInfo. Results go into local lists
        /// that are copied to the fields after the try block, so stores found before a failure are
        /// kept. Failures are handled at three levels, per store, per storage group and for the
        /// whole server, and each level logs instead of rethrowing to the caller.
        /// </summary>
        private void EnumStoresV60()
        {
            List<StorageInfo> mailboxStores = new List<StorageInfo>();
            List<StorageInfo> publicStores = new List<StorageInfo>();

            ExchangeServerClass exchangeSrv = null;
            try
            {
                exchangeSrv = new ExchangeServerClass();
                exchangeSrv.DataSource.Open(_servername, null,
                                            ADODB.ConnectModeEnum.adModeRead,
                                            ADODB.RecordCreateOptionsEnum.adFailIfNotExists,
                                            ADODB.RecordOpenOptionsEnum.adOpenRecordUnspecified,
                                            string.Empty, string.Empty);

                // Host part of every LDAP URL built below for storage groups and store databases.
                string serverDN = exchangeSrv.DirectoryServer;
                if (!_useExchangeDirectoryServer)
                {
                    using (DirectoryEntry rootDSEEntry = new DirectoryEntry("LDAP://rootDSE"))
                    {
                        // rootDSE is bound without a server name, so dnsHostName comes from
                        // whichever directory server the binding reaches.
                        serverDN = rootDSEEntry.Properties["dnsHostName"].Value.ToString().Trim();
                        rootDSEEntry.Close();
                    }
                }

                ArrayList storageGroups = new ArrayList(exchangeSrv.StorageGroups as Array);
                foreach (Object storageGroupPath in storageGroups)
                {
                    // Released in the finally below after each group, whether or not the group was
                    // read.
                    StorageGroup storageGroup = new StorageGroupClass();
                    try
                    {
                        storageGroup.DataSource.Open(
                            string.Format("LDAP://{0}/{1}", serverDN,
                                          storageGroupPath.ToString()),
                            null,
                            ADODB.ConnectModeEnum.adModeRead,
                            ADODB.RecordCreateOptionsEnum.adFailIfNotExists,
                            ADODB.RecordOpenOptionsEnum.adOpenRecordUnspecified,
                            string.Empty,
                            string.Empty);

                        // Mailbox databases of this group are handled first; their failures never
                        // stop the loop.
                        ArrayList mailboxStoreDBs =
                            new ArrayList(storageGroup.MailboxStoreDBs as Array);
                        foreach (Object mailboxStorePath in mailboxStoreDBs)
                        {
                            MailboxStoreDB mailboxStoreDB = new MailboxStoreDBClass();
                            try
                            {
                                mailboxStoreDB.DataSource.Open(
                                    string.Format("LDAP://{0}/{1}", serverDN,
                                                  mailboxStorePath.ToString()),
                                    null,
                                    ADODB.ConnectModeEnum.adModeRead,
                                    ADODB.RecordCreateOptionsEnum.adFailIfNotExists,
                                    ADODB.RecordOpenOptionsEnum.adOpenRecordUnspecified,
                                    string.Empty,
                                    string.Empty);

                                try
                                {
                                    // For a mailbox store the database's directory path is stored
                                    // as the StorageInfo path, which the constructor matches
                                    // against homeMDB of the system mailbox accounts.
                                    StorageInfo mailboxStoreInfo = StorageInfo.
                                        GenerateStorageInfo(StorageTypeEnum.MailboxStore,
                                                        mailboxStoreDB.Name,
                                                        (int)mailboxStoreDB.Status,
                                                        mailboxStorePath.ToString());
                                    if (mailboxStoreInfo != null)
                                    {
                                        mailboxStores.Add(mailboxStoreInfo);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Errors from building StorageInfo, including the directory
                                    // search in its constructor, skip only this store.
                                    if (Commons_Diagnostics.ExceptionLog.Enabled)
                                        Commons_Diagnostics.ExceptionLog.Publish(ex,
                                                                                 Commons_Diagnostics.
                                                                                     ExceptionLevelEnum.
                                                                                     Normal);
                                }
                            }
                            catch (COMException ex)
                            {
                                // A COM failure opening this mailbox database is logged at High,
                                // and the loop moves on to the next database.
                                ExternalException de = new ExternalException("External failure while accessing MailboxStorage Data for " +
                                                                      mailboxStorePath.ToString(), ex);
                                if (Commons_Diagnostics.ExceptionLog.Enabled)
                                    Commons_Diagnostics.ExceptionLog.Publish(de,
                                                                             Commons_Diagnostics.
                                                                                 ExceptionLevelEnum.
                                                                                 High);
                            }
                            finally
                            {
                                // Released on every path so each iteration frees its own COM
                                // object.
                                Marshal.ReleaseComObject(mailboxStoreDB);
                                mailboxStoreDB = null;
                            }
                        }

                        // Public databases are read only after all mailbox databases of the group.
                        ArrayList publicStoreDBs =
                            new ArrayList(storageGroup.PublicStoreDBs as Array);
                        foreach (Object publicStorePath in publicStoreDBs)
                        {
                            PublicStoreDB publicStoreDB = new PublicStoreDBClass();
                            try
                            {
                                publicStoreDB.DataSource.Open(
                                    string.Format("LDAP://{0}/{1}", serverDN,
                                                  publicStorePath.ToString()),
                                    null,
                                    ADODB.ConnectModeEnum.adModeRead,
                                    ADODB.RecordCreateOptionsEnum.adFailIfNotExists,
                                    ADODB.RecordOpenOptionsEnum.adOpenRecordUnspecified,
                                    string.Empty,
                                    string.Empty);

                                try
                                {
                                    // For a public store the folder tree value, not the database
                                    // path, becomes the StorageInfo path and so fills the
                                    // StoreEvents directory filter.
                                    StorageInfo publicStoreInfo = StorageInfo.
                                        GenerateStorageInfo(StorageTypeEnum.PublicStore,
                                                        publicStoreDB.Name,
                                                        (int)publicStoreDB.Status,
                                                        publicStoreDB.FolderTree);
                                    if (publicStoreInfo != null)
                                    {
                                        publicStores.Add(publicStoreInfo);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    if (Commons_Diagnostics.ExceptionLog.Enabled)
                                        Commons_Diagnostics.ExceptionLog.Publish(ex,
                                                                                 Commons_Diagnostics.
                                                                                     ExceptionLevelEnum.
                                                                                     Normal);
                                }
                            }
                            catch (COMException ex)
                            {
                                // Unlike the mailbox loop, this failure is thrown. The storage
                                // group catch below receives it, so the remaining public stores of
                                // this group are skipped.
                                throw new ExternalException("External failure while accessing PublicStorage Data for " +
                                                            publicStorePath.ToString(), ex);
                            }
                            finally
                            {
                                // Runs before the exception above leaves the loop.
                                Marshal.ReleaseComObject(publicStoreDB);
                            }
                        }
                    }
                    catch (ExternalException ex)
                    {
                        // COMException derives from ExternalException, so this catch also receives
                        // COM failures from opening the storage group or reading its store lists.
                        // It logs them, and the loop moves on to the next group.
                        ExternalException deEx = new ExternalException("External failure while accessing Storage Data for " +
                                                                      storageGroupPath.ToString(), ex);
                        if (Commons_Diagnostics.ExceptionLog.Enabled)
                            Commons_Diagnostics.ExceptionLog.Publish(deEx,
                                                                     Commons_Diagnostics.
                                                                         ExceptionLevelEnum.
                                                                         High);
                    }
                    finally
                    {
                        Marshal.ReleaseComObject(storageGroup);
                        storageGroup = null;
                    }
                }
            }
            catch (COMException ex)
            {
                // Reached for COM failures outside any storage group, such as opening the server
                // or reading its storage groups. The stores found so far are still assigned below.
                if (Commons_Diagnostics.ExceptionLog.Enabled)
                    Commons_Diagnostics.ExceptionLog.Publish(new Exception("External error while accessing Exchange Server ", ex),
                                                             Commons_Diagnostics.ExceptionLevelEnum
                                                                 .High);
            }
            catch (Exception ex)
            {
                // Catches any other error, for example a null dnsHostName value, and logs it in
                // the same way.
                if (Commons_Diagnostics.ExceptionLog.Enabled)
                    Commons_Diagnostics.ExceptionLog.Publish(new Exception("Logical error while enumerating Exchange stores", ex),
                                                             Commons_Diagnostics.ExceptionLevelEnum
                                                                 .High);
            }
            finally
            {
                if (exchangeSrv != null)
                {
                    // The server object is released on every path; the null check covers a failure
                    // in the CDO server constructor.
                    Marshal.ReleaseComObject(exchangeSrv);
                    exchangeSrv = null;
                }
            }

            // Assigned after the try block, so partial results survive any logged failure above.
            _mailboxStores = mailboxStores.ToArray();
            _publicStores = publicStores.ToArray();
        }

        /// <summary>
        /// Returns the full item paths of registrations whose display name or sink class contains
        /// "PellaLor". The match is case-sensitive. Each string is path plus display name, which is
        /// the form RemoveRegistration expects. Errors in one folder are logged and the rest are
        /// still searched.
        /// </summary>
        internal List<string> ListRegistrations()
        {
            List<string> registrations = new List<string>();

            // Both the global and the internal event folders of each owner and domain are
            // searched, each through its own connection.
            string[] registrationFolders = new string[]
                                               {"StoreEvents/GlobalEvents/", "StoreEvents/internal/"};

            foreach (StorageInfo mailboxStoreInfo in MailboxStores)
            {
                foreach (StorageOwnerInfo owner in mailboxStoreInfo.Owners)
                {
                    foreach (string domain in owner.Domains)
                    {
                        foreach (string folder in registrationFolders)
                        {
                            ADODB.Connection conn = null;
                            ADODB.Recordset rs = null;
                            try
                            {
                                conn = Platform_Exchange_Server.Operations.ExOleDB.ADOObjectPool.Current.GetConnectionObject();

                                conn.Provider = "ExOLEDB.DataSource";
                                // Same path form as the mailbox registration, with this loop's
                                // folder appended.
                                string path = Platform_Exchange_Server.Operations.ExOleDB.ExOleDbPathHelper.FormatItemPath(_exchangeVersion,
                                    owner.Name, domain, folder);
                                conn.Open(path, String.Empty, String.Empty, 0);

                                // Deep traversal also returns items in subfolders, and the
                                // isfolder condition leaves out the folders themselves.
                                string sqlClause = String.Format("SELECT \"DAV:displayname\", " +
                                    "\"http://schemas.microsoft.com/exchange/permanenturl\", " +
                                    "\"DAV:contentclass\", " +
                                    "\"http://schemas.microsoft.com/exchange/events/SinkClass\" " +
                                    "FROM SCOPE('DEEP TRAVERSAL OF " +
                                    "\"{0}\"') WHERE \"DAV:isfolder\"=False", path);
                                rs = Platform_Exchange_Server.Operations.ExOleDB.ADOObjectPool.Current.GetRecordSetObject();
                                // A forward-only, read-only cursor is enough because rows are read
                                // once in order.
                                rs.Open(sqlClause, conn, ADODB.CursorTypeEnum.adOpenForwardOnly, ADODB.LockTypeEnum.adLockReadOnly, -1);
                                while (!rs.EOF)
                                {
                                    ADODB.Fields fields = rs.Fields;
                                    // ADOHelper reads the values; the IndexOf calls below expect
                                    // them to be non-null strings.
                                    string displayname = Platform_Exchange_Server.Operations.ExOleDB.ADOHelper.GetString(fields, "DAV:displayname");
                                    string sinkclass =
                                        Platform_Exchange_Server.Operations.ExOleDB.ADOHelper.GetString(fields,
                                                                  "http://schemas." +
                                                                  "microsoft.com/exch" +
                                                                  "ange/events/SinkCl" +
                                                                  "ass");

                                    // A match in either the display name or the sink class is
                                    // enough to list the item.
                                    if (displayname.IndexOf("PellaLor", StringComparison.InvariantCulture) != -1 ||
                                        sinkclass.IndexOf("PellaLor", StringComparison.InvariantCulture) != -1)
                                    {
                                        // path ends with the folder's slash, so this is the item
                                        // URL that RemoveRegistration later splits at its last
                                        // slash.
                                        registrations.Add(path + displayname);
                                    }

                                    rs.MoveNext();
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failure in one owner, domain or folder is logged at High, and
                                // the loops continue.
                                if (Commons_Diagnostics.ExceptionLog.Enabled)
                                    Commons_Diagnostics.ExceptionLog.Publish(ex,
                                        Commons_Diagnostics.ExceptionLevelEnum.High);
                            }
                            finally
                            {
                                // The recordset is closed before the connection it was opened on.
                                Platform_Exchange_Server.Operations.ExOleDB.ADOHelper.CloseRecordSet(ref rs, true);
                                Platform_Exchange_Server.Operations.ExOleDB.ADOHelper.CloseConnection(ref conn, true);
                            }
                        }
                    }
                }
            }

            // Public store registrations are looked up under the NON_IPM_SUBTREE folder. The
            // helper's path is rewritten to point there, and only the direct children of each
            // folder are searched.
            registrationFolders = new string[] { "GlobalEvents/", "internal/" };

            foreach (StorageInfo publicStoreInfo in PublicStores)
            {
                foreach (StorageOwnerInfo owner in publicStoreInfo.Owners)
                {
                    foreach (string domain in owner.Domains)
                    {
                        foreach (string folder in registrationFolders)
                        {
                            ADODB.Connection conn = null;
                            ADODB.Recordset rs = null;
                            try
                            {
                                // Replace inserts NON_IPM_SUBTREE after the first and any later
                                // '/Public Folders/' segment of the helper's path.
                                string path =
                                    Platform_Exchange_Server.Operations.ExOleDB.ExOleDbPathHelper.FormatPublicFolderItemPath(
                                        owner.Name, domain, folder, false).Replace(
                                            "/Public Folders/", "/Public Folders/NON_IPM_SUBTREE/");

                                conn = Platform_Exchange_Server.Operations.ExOleDB.ADOObjectPool.Current.GetConnectionObject();

                                conn.Provider = "ExOleDB.DataSource";
                                conn.Open(path, String.Empty, String.Empty, 0);

                                string sqlClause = String.Format("SELECT \"DAV:displayname\", " +
                                    "\"http://schemas.microsoft.com/exchange/permanenturl\", " +
                                    "\"DAV:contentclass\", " +
                                    "\"http://schemas.microsoft.com/exchange/events/SinkClass\" " +
                                    "FROM SCOPE('SHALLOW TRAVERSAL OF " +
                                    "\"{0}\"') WHERE \"DAV:isfolder\"=False", path);
                                rs = Platform_Exchange_Server.Operations.ExOleDB.ADOObjectPool.Current.GetRecordSetObject();
                                // Same read pattern as the mailbox search. The resulting item URL
                                // here contains NON_IPM_SUBTREE.
                                rs.Open(sqlClause, conn, ADODB.CursorTypeEnum.adOpenForwardOnly, ADODB.LockTypeEnum.adLockReadOnly, -1);
                                while (!rs.EOF)
                                {
                                    ADODB.Fields fields = rs.Fields;
                                    string displayname = Platform_Exchange_Server.Operations.ExOleDB.ADOHelper.GetString(fields, "DAV:displayname");
                                    string sinkclass =
                                        Platform_Exchange_Server.Operations.ExOleDB.ADOHelper.GetString(fields,
                                                                  "http://schemas." +
                                                                  "microsoft.com/exch" +
                                                                  "ange/events/SinkCl" +
                                                                  "ass");

                                    if (displayname.IndexOf("PellaLor", StringComparison.InvariantCulture) != -1 ||
                                        sinkclass.IndexOf("PellaLor", StringComparison.InvariantCulture) != -1)
                                    {
                                        registrations.Add(path + displayname);
                                    }
                                    rs.MoveNext();
                                }
                            }
                            catch (Exception ex)
                            {
                                // Errors whose message contains this code are not logged; any
                                // other error is logged at High. In both cases the search moves on
                                // to the next folder.
                                if (ex.Message.IndexOf("0x80150804", StringComparison.InvariantCulture) == -1)
                                {
                                    if (Commons_Diagnostics.ExceptionLog.Enabled)
                                        Commons_Diagnostics.ExceptionLog.Publish(ex,
                                            Commons_Diagnostics.ExceptionLevelEnum.High);
                                }
                            }
                            finally
                            {
                                // The recordset and connection are closed even when the error was
                                // not logged.
                                Platform_Exchange_Server.Operations.ExOleDB.ADOHelper.CloseRecordSet(ref rs, true);
                                Platform_Exchange_Server.Operations.ExOleDB.ADOHelper.CloseConnection(ref conn, true);
                            }
                        }
                    }
                }
            }

            return registrations;
        }

        /// <summary>
        /// Deletes one registration item named by a full URL in the form ListRegistrations returns.
        /// The connection is opened on the full URL. The URL is then split into folder and item
        /// name, and the folder is queried for items with that display name. The row the recordset
        /// is positioned on is deleted. Any failure, including no matching row, is logged at Normal
        /// level and not rethrown.
        /// </summary>
        internal static void RemoveRegistration(string path)
        {
            Connection conn = null;
            Recordset rs = null;

            try
            {
                conn = Platform_Exchange_Server.Operations.ExOleDB.ADOObjectPool.Current.GetConnectionObject();

                conn.Provider = "ExOLEDB.DataSource";
                conn.Open(path, String.Empty, String.Empty, 0);

                // Example: for 'a/b/Sink', LastIndexOf gives 3, so lastSlash is 4, itemName is
                // 'Sink' and path becomes 'a/b' without the trailing slash. With no slash,
                // lastSlash is 0, and Substring(0, -1) throws an exception that the catch logs.
                int lastSlash = path.LastIndexOf('/') + 1;
                string itemName = path.Substring(lastSlash);
                path = path.Substring(0, lastSlash - 1);

                string sqlClause =
                    String.Format(
                        "SELECT \"DAV:displayname\" " +
                        "FROM SCOPE('SHALLOW TRAVERSAL OF \"{0}\"') WHERE " +
                        "\"DAV:displayname\"='{1}'",
                         path, itemName.Replace("'", "''"));
                rs = Platform_Exchange_Server.Operations.ExOleDB.ADOObjectPool.Current.GetRecordSetObject();
                rs.Open(sqlClause, conn, CursorTypeEnum.adOpenUnspecified,
                              LockTypeEnum.adLockUnspecified, -1);
                // Deletes only the current row, the first one returned, even if several items
                // share the display name.
                rs.Delete(AffectEnum.adAffectCurrent);
            }
            catch (Exception ex)
            {
                if (Commons_Diagnostics.ExceptionLog.Enabled)
                    Commons_Diagnostics.ExceptionLog.Publish(ex, Commons_Diagnostics.ExceptionLevelEnum.
                                                                     Normal, false);
            }
            finally
            {
                Platform_Exchange_Server.Operations.ExOleDB.ADOHelper.CloseRecordSet(ref rs, true);
                Platform_Exchange_Server.Operations.ExOleDB.ADOHelper.CloseConnection(ref conn, true);
            }
        }

        /// <summary>
        /// Unknown is set when a StorageInfo is created. The register methods then set Integrated
        /// or NotIntegrated.
        /// </summary>
        private enum StorageIntegrationStateEnum : ushort
        {
            Unknown,
            Integrated,
            NotIntegrated
        }

        /// <summary>
        /// The declared order does not follow the status codes: the constructor maps 2 to Mounting
        /// and 3 to Unmounting. Status codes must therefore go through that switch and must not be
        /// cast to this enum.
        /// </summary>
        private enum StorageStateEnum : ushort
        {
            Undefined,
            Online,
            Offline,
            Unmounting,
            Mounting
        }

        private enum StorageTypeEnum : ushort
        {
            MailboxStore,
            PublicStore
        }

        /// <summary>
        /// One directory account tied to a store: its lowercased name and the domains under which
        /// its item paths are tried, in order.
        /// </summary>
        private struct StorageOwnerInfo
        {
            internal readonly string[] Domains;
            internal readonly string Name;

            internal StorageOwnerInfo(string name, string[] domains)
            {
                Name = name;
                Domains = domains;
            }
        }

        /// <summary>
        /// Describes one mailbox or public store. Its owners are found in the directory when it is
        /// created, and the register methods update its integration states and registered item
        /// paths.
        /// </summary>
        private sealed class StorageInfo
        {
            private readonly StorageTypeEnum StorageType;
            private readonly string Name;
            private readonly string Path;
            private readonly StorageStateEnum State;
            /// <summary>
            /// Never null: the constructor assigns an empty array when no owners are found.
            /// </summary>
            internal readonly StorageOwnerInfo[] Owners;
            internal StorageIntegrationStateEnum MailBoxIntegrationState;
            private StorageIntegrationStateEnum TimerIntegrationState;
            internal StorageIntegrationStateEnum PublicFolderIntegrationState;
            /// <summary>
            /// Registered item paths, appended by the register methods after each success.
            /// Unregistering does not remove them.
            /// </summary>
            internal readonly StringCollection StoragePaths;

            /// <summary>
            /// Always creates a new instance. Exceptions from the directory search in the
            /// constructor go to the caller, which for EnumStoresV60 logs and skips the store.
            /// </summary>
            internal static StorageInfo GenerateStorageInfo(StorageTypeEnum type,
                                                                   string name,
                                                                   int state,
                                                                   string path)
            {
                return new StorageInfo(type, name, state, path);
            }

            /// <summary>
            /// Sets every integration state to Unknown, maps the numeric status, then searches the
            /// default naming context for this store's owner objects and collects their SMTP
            /// domains. The directory search runs inside the constructor, so creating a StorageInfo
            /// needs directory access.
            /// </summary>
            private StorageInfo(StorageTypeEnum type,
                                string name,
                                int state,
                                string path)
            {
                MailBoxIntegrationState = StorageIntegrationStateEnum.Unknown;
                TimerIntegrationState = StorageIntegrationStateEnum.Unknown;
                PublicFolderIntegrationState = StorageIntegrationStateEnum.Unknown;

                StorageType = type;
                Name = name;
                Path = path;
                StoragePaths = new StringCollection();

                // Example: status 0 gives Online, 2 gives Mounting, 3 gives Unmounting, and any
                // value outside 0 to 3 gives Undefined.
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

                // Only the name and proxyAddresses attributes are requested. The store type picks
                // the filter, and Path replaces its {0}.
                using (SearchResultCollection adObjects = EventSinkActiveDirectoryUtil.SelectADObjects(
                            String.Format("LDAP://{0}", EventSinkActiveDirectoryUtil.DefaultNamingContext),
                            type == StorageTypeEnum.MailboxStore ? LDAPQUERY_SEARCH_SYSTEMMAILBOXES.Replace("{0}", Path) :
                                LDAPQUERY_SEARCH_STOREEVENTS.Replace("{0}", Path),
                            new[] { "name", "proxyAddresses" }))
                {
                    if (adObjects.Count > 0)
                    {
                        ArrayList domainNamesResult = new ArrayList();
                        foreach (SearchResult adObject in adObjects)
                        {
                            ArrayList domainNamesForEntryResult = new ArrayList();
                            ResultPropertyValueCollection proxyAddresses = adObject.Properties["proxyAddresses"];
                            for (int j = 0; j != proxyAddresses.Count; j++)
                            {
                                string entry = proxyAddresses[j].ToString().Trim().ToLowerInvariant();
                                int atPos = entry.IndexOf("@", StringComparison.InvariantCulture);
                                // Only smtp entries that contain '@' contribute, and the domain is
                                // everything after the first '@'. Duplicates are kept, so two
                                // addresses in the same domain add it twice.
                                if (entry.StartsWith("smtp:", StringComparison.InvariantCulture) && atPos != -1)
                                {
                                    domainNamesForEntryResult.Add(entry.Substring(atPos + 1));
                                }
                            }

                            string myDomain = null;
                            // The local domain is added when it is not already listed, so each
                            // owner has it to try even without SMTP addresses.
                            myDomain = EventSinkActiveDirectoryUtil.LocalDomainName.ToLowerInvariant();
                            if (myDomain != null && !domainNamesForEntryResult.Contains(myDomain))
                            {
                                domainNamesForEntryResult.Add(myDomain);
                            }

                            // The owner name is the first value of the name attribute, lowercased,
                            // with any 'cn=' text removed.
                            domainNamesResult.Add(new StorageOwnerInfo(
                                                      adObject.Properties["name"][0].
                                                          ToString().ToLowerInvariant().
                                                          Replace("cn=", String.Empty),
                                                      domainNamesForEntryResult.ToArray(
                                                          typeof(string)) as string[]));
                        }

                        // Owners keep the order of the search results, which is the order the
                        // register methods try them.
                        Owners = domainNamesResult.ToArray(typeof(StorageOwnerInfo)) as StorageOwnerInfo[];
                    }
                    else
                    {
                        // With no matching directory objects the store gets an empty owner list.
                        // Every register and unregister attempt on it then returns false without
                        // touching the store.
                        if (Commons_Diagnostics.ExceptionLog.Enabled)
                            Commons_Diagnostics.ExceptionLog.Publish(
                                new Exception("No owners could be found for storagegroup: " + Name),
                                Commons_Diagnostics.ExceptionLevelEnum.High);

                        Owners = new StorageOwnerInfo[0];
                    }
                }
            }
        }
    }
}
