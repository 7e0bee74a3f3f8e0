/*
 * Gives the mail gateway SQLite storage for users and their mail addresses, domains, user
 * statistics and a legacy notification table, on top of the shared enterprise SQLite provider.
 * Each public data method validates the database on first use and takes the base class's writer
 * lock, even for reads. It then works on a connection from CreateConnection and releases the lock
 * in a finally block. Failures are published to ExceptionLog when it is enabled and are not
 * rethrown, so callers see false, null, an empty list or a partial list instead of an exception.
 * Domain writes also record a cluster-aware update key inside the same transaction as the data
 * change.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Data.SQLite;
using System.Reflection;
using System.Text;
using PellaLor.Common;
using PellaLor.Common.Data;
using PellaLor.Common.Data.SQLite;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.UserDirectory;
using PellaLor.Enterprise.Data;
using PellaLor.Enterprise.Data.SQLite;
using PellaLor.Enterprise.Plugin.v1.Client.Service.NotificationManager;
using PellaLor.MailGateway.UserDirectory;
using PellaLor.MailGateway.UserDirectory.DatabaseDirectory;
using PellaLor.MailGateway.Data;
using Functions=PellaLor.Common.Functions;

namespace PellaLor.MailGateway.Data.SQLite {
    /// <summary>
    /// This class provides access routines built for SQLite data storage.
    /// </summary>
    internal sealed class DataProvider : PellaLor.Enterprise.Data.SQLite.DataProvider, IMailGatewayDataProvider
    {
        /// <summary>
        /// Default database file name, used until the DatabaseFileName setter replaces it.
        /// </summary>
        string _databaseFileName = "SMTP.dat";

        /// <summary>
        /// Registers the two embedded XML resources, one for structure and one for data, from this
        /// assembly with the base provider through AddDatabaseResource.
        /// </summary>
        public DataProvider()
            : base()
        {
            // Create resources.
            this.AddDatabaseResource(
                "PellaLor.MailGateway.Data.SQLite.Resources.DBStructure.xml",
                "PellaLor.MailGateway.Data.SQLite.Resources.DBData.xml",
                Assembly.GetExecutingAssembly());
        }

        /// <summary>
        /// Filename of the database.
        /// </summary>
        public override string DatabaseFileName
        {
            get
            {
                return _databaseFileName;
            }
            set
            {
                _databaseFileName = value;
            }
        }

        #region User Directory implementation

        /// <summary>
        /// Gets a database user by unique ID.
        /// </summary>
        /// <typeparam name="TDatabaseUserType"></typeparam>
        /// <param name="uniqueID">The user's unique ID.</param>
        /// <param name="user">The user if found, otherwise null.</param>
        /// <returns>True if the user could be found, otherwise false.</returns>
        public override bool GetDatabaseUserByUniqueID<TDatabaseUserType>(Guid uniqueID, out TDatabaseUserType user)
        {
            // Validation runs lazily on the first call, before the lock is taken; the other data
            // methods here start the same way.
            if( !IsValidated )
            {
                ValidateDatabase();
            }

            try
            {
                // The writer lock is taken even though this method only reads. The finally block
                // releases it on every path, including the early return inside the try.
                AcquireWriterLock();

                SQLiteConnectionEx cnn = CreateConnection();

                using( IDbTransaction transaction = cnn.BeginTransaction() )
                {
                    using( IDbCommand cmd = cnn.CreateCommand() )
                    {
                        cmd.CommandText = "SELECT " +
                                            "username, " +
                                            "name, " +
                                            "password, " +
                                            "userState, " +
                                            "userType, " +
                                            "usergroupID, " +
                                            "policyGUID, " +
                                            "userConfigurationPolicyGUID, " +
                                            "languageID, " +
                                            "securityType " +
                                            "FROM Users WHERE " +
                                            "uniqueID=@uniqueID;";

                        // GUIDs are stored as text, so the key is formatted with
                        // Functions.GuidToString; the writers in this class format GUIDs the same
                        // way.
                        SQLiteParameter param = new SQLiteParameter("@uniqueID", DbType.String);
                        param.Value = Functions.GuidToString(uniqueID);
                        cmd.Parameters.Add(param);

                        // Variables which will temporary hold values.
                        string                      tempUsername = null;
                        // These defaults never reach a user object: if no row is read, the
                        // username stays null and no user is built.
                        string                      tempOrganisation = null;
                        string                      tempPassword = null;
                        UserStateEnum               tempUserState = UserStateEnum.Disabled; 
                        UserTypeEnum                tempUserType = UserTypeEnum.Administrator;
                        Guid                        tempUsergroupID = Guid.Empty;
                        Guid                        tempPolicyGuid = Guid.Empty;
                        Guid                        tempUserConfigurationPolicyGuid = Guid.Empty;
                        int                         tempLanguageID = int.MinValue;
                        SecurityTypeEnum            tempSecurityType = SecurityTypeEnum.RemoteAuthentication;
                        string                      tempUserPrimaryMailboxAddress = null;

                        // Only the first matching row is read; uniqueID is treated as identifying
                        // at most one user.
                        using( SQLiteDataReaderEx sr = new SQLiteDataReaderEx(cmd.ExecuteReader()) )
                        {
                            if( sr.Read() )
                            {
                                // Get user info.
                                tempUsername = sr.GetString(0);                 // username
                                tempOrganisation = sr.GetString(1);             // name
                                tempPassword = sr.GetString(2);                 // password
                                // userState, userType and securityType are stored as single bytes
                                // and cast straight to their enums, so an unknown stored value
                                // still produces an enum value without an error.
                                tempUserState = (UserStateEnum)sr.GetByte(3);   // userState
                                tempUserType = (UserTypeEnum)sr.GetByte(4);     // userType
                                tempUsergroupID = new Guid(sr.GetString(5));    // usergroupID
                                tempPolicyGuid = new Guid(sr.GetString(6));     // policyGUID
                                tempUserConfigurationPolicyGuid = new Guid(sr.GetString(7));     // userConfigurationPolicyGuid
                                tempLanguageID = sr.GetInt32(8);                // languageID
                                tempSecurityType = (SecurityTypeEnum)sr.GetByte(9);
                            }
                        }

                        // A missing row or an empty username skips the address lookup and falls
                        // through to the false result.
                        if( !string.IsNullOrEmpty(tempUsername) )
                        {
                            // The same command is reused, and the @uniqueID parameter added above
                            // is still attached, so the address query is filtered by the same
                            // user.
                            cmd.CommandText = "SELECT " +
                                                "email, " +
                                                "typeID " +
                                                "FROM EmailAddresses WHERE " +
                                                "uniqueID=@uniqueID;";

                            List<string> mailboxList = new List<string>();

                            using( SQLiteDataReaderEx sr = new SQLiteDataReaderEx(cmd.ExecuteReader()) )
                            {
                                while( sr.Read() )
                                {
                                    // typeID selects the role of each address. For a Mail row the
                                    // address becomes the primary, and if several rows have that
                                    // type the last one read wins. Alias rows are collected in
                                    // read order, and other type values are skipped.
                                    switch( sr.GetByte(1) )
                                    {
                                        case (byte)UserData.EmailClass.Mail:
                                            // Primary mail address.
                                            tempUserPrimaryMailboxAddress = sr.GetString(0);
                                            break;
                                        case (byte)UserData.EmailClass.Alias:
                                            // Other mail addresses.
                                            mailboxList.Add(sr.GetString(0));
                                            break;
                                        default:
                                            // Unknown.
                                            break;
                                    }
                                }
                            }

                            // A user row with no primary address is reported as not found; the
                            // user is built only when a primary address exists.
                            if( !string.IsNullOrEmpty(tempUserPrimaryMailboxAddress) )
                            {
                                // A MailGatewayDatabaseUser is always created, whatever
                                // TDatabaseUserType is, and then cast. If the type argument is not
                                // compatible, the cast throws inside the try, the error is logged,
                                // and the method returns false.
                                user = (TDatabaseUserType)Activator.CreateInstance(
                                                            typeof(MailGatewayDatabaseUser),
                                                            uniqueID,
                                                            tempUsername,
                                                            tempOrganisation,
                                                            tempPassword,
                                                            tempUserPrimaryMailboxAddress,
                                                            mailboxList.ToArray(),
                                                            tempUsergroupID,
                                                            tempUserState,
                                                            tempUserType,
                                                            tempPolicyGuid,
                                                            tempUserConfigurationPolicyGuid,
                                                            tempLanguageID,
                                                            tempSecurityType);

                                return true;
                            }
                        }
                    }

                    transaction.Commit();
                }
            }
            catch( Exception Ex )
            {
                // Publish exception
                if( ExceptionLog.Enabled )
                {
                    ExceptionLog.Publish(Ex);
                }
            }
            finally
            {
                ReleaseWriterLock();
            }

            // Every failure path, whether no row, no primary address or an exception, ends here
            // with the out value set to the type's default.
            user = default(TDatabaseUserType);
            return false;
        }

        /// <summary>
        /// Updates the list of database users in the data store.
        /// </summary>
        /// <param name="userList">The database users to be updated.</param>
        /// <param name="reloadUserCache">True to reload the user cache afterwards.</param>
        public override void UpdateDatabaseUserList<TUserType>(ClusterAwareDataList<TUserType> userList, bool reloadUserCache)
        {
            // Forwards both arguments unchanged to SetUserInformation.
            SetUserInformation(userList, reloadUserCache);
        }

        /// <summary>
        /// Deletes a user from the underlying data store.
        /// </summary>
        /// <param name="uniqueID">User's Unique ID as key.</param>
        public override void DeleteUser(ClusterAwareData<Guid> uniqueID, bool reloadUserCache)
        {
            // Wraps the single ID in a one-element list that carries the same cluster object key,
            // so single and bulk deletes share one code path.
            ClusterAwareDataList<Guid> idList = new ClusterAwareDataList<Guid>(1, uniqueID.ClusterObjectKey);
            idList.Add(uniqueID);
            DeleteUsers(idList, reloadUserCache);
        }

        /// <summary>
        /// Deletes users from the underlying data store.
        /// </summary>
        /// <param name="uniqueIDList">User's Unique ID as key.</param>
        public override void DeleteUsers(ClusterAwareDataList<Guid> uniqueIDList, bool reloadUserCache)
        {
            if( !IsValidated )
            {
                ValidateDatabase();
            }

            // Declared outside the try so the catch can attach the last SQL text that was run to
            // the published exception.
            string sql = string.Empty;
            try
            {
                AcquireWriterLock();

                int count = uniqueIDList.Count;

                // With an empty list no connection or transaction is opened, but the user cache is
                // still reloaded if requested.
                if( count != 0 )
                {
                    SQLiteConnectionEx cnn = CreateConnection();

                    using( IDbTransaction transaction = cnn.BeginTransaction() )
                    {
                        using( IDbCommand cmd = cnn.CreateCommand() )
                        {
                            // Remove user and mailbox information.
                            cmd.CommandText = sql = "DELETE FROM Users WHERE uniqueID=@uniqueID;" +
                                                    "DELETE FROM EmailAddresses WHERE uniqueID=@uniqueID;";

                            SQLiteParameter param = null;

                            int index;
                            for( index = 0; index != count; ++index )
                            {
                                // The parameter is re-created on each pass, so the previous one
                                // must be cleared first to avoid a duplicate @uniqueID.
                                cmd.Parameters.Clear();

                                param = new SQLiteParameter("@uniqueID", DbType.String);
                                param.Value = Functions.GuidToString(uniqueIDList[index]);
                                cmd.Parameters.Add(param);

                                cmd.ExecuteNonQuery();
                            }

                            // Delete/update that account's statistics.
                            StringBuilder sbSql = new StringBuilder(1024);
                            // Statistics rows are not deleted. They are moved to the map ID of
                            // Guid.Empty, in batches of at most 100 IDs taken from the end of the
                            // list backwards. For example, with 250 IDs the batches cover indexes
                            // 249 to 150, then 149 to 50, then 49 to 0, because length becomes
                            // max(0, -51) = 0 on the last pass.
                            while( count != 0 )
                            {
                                // Resets the builder so each batch starts with an empty statement.
                                sbSql.Length = 0;

                                cmd.Parameters.Clear();

                                sbSql.Append("UPDATE UserStatistics SET uniqueID=@emptyID WHERE uniqueID IN (");

                                param = new SQLiteParameter("@emptyID", DbType.Int64);
                                // UserStatistics refers to users by the integer map ID from
                                // GetGuidMapId, not by the GUID text, so both the empty GUID and
                                // each user ID are translated first.
                                param.Value = DataProvider.GetGuidMapId(Guid.Empty, cnn);
                                cmd.Parameters.Add(param);

                                bool firstParam = true;
                                int id = count;
                                int length = Math.Max(0, count - 100);
                                // A do-while is safe here because count is non-zero on entry, so
                                // id is always greater than length before the first decrement.
                                do
                                {
                                    --id;

                                    // Parameter names include the list index, so every name within
                                    // one batch is distinct, for example @guid249 to @guid150.
                                    param = new SQLiteParameter("@guid" + id, DbType.Int64);
                                    param.Value = DataProvider.GetGuidMapId(uniqueIDList[id], cnn);
                                    cmd.Parameters.Add(param);

                                    if( !firstParam )
                                    {
                                        sbSql.Append(',');
                                    }
                                    else
                                    {
                                        firstParam = false;
                                    }

                                    sbSql.Append("@guid" + id);
                                }
                                while(id != length);

                                sbSql.Append(");");

                                cmd.CommandText = sql = sbSql.ToString();

                                cmd.ExecuteNonQuery();

                                // The next batch starts just below the lowest index handled in
                                // this one; the loop ends when length reaches zero.
                                count = length;
                            }
                        }

                        // Runs after the statistics update, which still looks up each ID's map
                        // entry, and inside the same transaction so the removals commit together.
                        DataProvider.DeleteGuidMapID(uniqueIDList, cnn);

                        transaction.Commit();
                    }
                }

                // The reload runs after the commit and while the writer lock is still held.
                if ( reloadUserCache)
                {
                    ReloadUserCache();
                }
            }
            catch (Exception ex)
            {
                // The sql value holds either the paired DELETE statement or the last UPDATE batch
                // that was built, which shows which stage failed.
                NameValueCollection additionalData = new NameValueCollection(3);
                additionalData.Add("sql", sql);

                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(ex, additionalData);
                }
            }
            finally
            {
                ReleaseWriterLock();
            }
        }

        /// <summary>
        /// True if module is supported by this database provider.
        /// </summary>
        public override bool IsSupportedBySolution
        {
            get
            {
                // Always reports this module as supported by the SQLite provider.
                return true;
            }
        }

        /// <summary>
        /// Gets the logical name the underlying database provider.
        /// </summary>
        public override string DatabaseLogicalName
        {
            get
            {
                // Fixed logical name; it matches the base of the default file name.
                return "SMTP";
            }
        }
        #endregion User Directory implementation.

        #region Domain directory implementation
        public List<IDomain> GetDomainList()
        {
            if (!IsValidated)
            {
                ValidateDatabase();
            }

            // Created before the try, so a read error returns the domains read up to that point
            // rather than null.
            List<IDomain> domainList = new List<IDomain>();

            try
            {
                AcquireWriterLock();

                SQLiteConnectionEx cnn = CreateConnection();

                // Reads run without a transaction here, unlike the write methods.
                using (IDbCommand cmd = cnn.CreateCommand())
                {
                    cmd.CommandText = "SELECT " +
                                        "uniqueID, " +
                                        "domainName, " +
                                        "domainType, " +
                                        "catchAllMailboxID, " +
                                        "usergroupID, " +
                                        "autoDetectMailboxesExpirationDateTime, " +
                                        "honeypotEnabled, " +
                                        "guardAgainstDictionaryAttacks, " +
                                        "greylistingEnabled " +
                                        "FROM Domains;";

                    using (SQLiteDataReaderEx sr = new SQLiteDataReaderEx(cmd.ExecuteReader()))
                    {
                        while (sr.Read())
                        {
                            // Column positions follow the SELECT list. The expiration value at
                            // position 5 is read after the three flags at positions 6 to 8.
                            Guid uniqueID = new Guid(sr.GetString(0));
                            string domainName = sr.GetString(1);
                            DomainTypeEnum domainType = (DomainTypeEnum)sr.GetByte(2);
                            Guid catchAllMailboxID = new Guid(sr.GetString(3));
                            Guid usergroupID = new Guid(sr.GetString(4));
                            bool honeypotEnabled = sr.GetBoolean(6);
                            bool guardAgainstDictionaryAttacks = sr.GetBoolean(7);
                            bool gerylistingEnabled = sr.GetBoolean(8);
                            long ticks = sr.GetInt64(5);
                            DateTime autoDetectMailboxesExpirationDateTime;
                            // A stored value of 0 means no expiration and becomes
                            // DateTime.MinValue; SetDomainInformationInternal writes MinValue back
                            // as 0, so the round trip keeps it.
                            if (ticks != 0L)
                            {
                                autoDetectMailboxesExpirationDateTime = Conversion.FromFileTimeUtc(ticks);
                            }
                            else
                            {
                                autoDetectMailboxesExpirationDateTime = DateTime.MinValue;
                            }

                            domainList.Add(new Domain(uniqueID, domainName, domainType, catchAllMailboxID, autoDetectMailboxesExpirationDateTime, honeypotEnabled, guardAgainstDictionaryAttacks, gerylistingEnabled, usergroupID));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(ex);
                }
            }
            finally
            {
                ReleaseWriterLock();
            }

            return domainList;
        }

        public void SetDomainInformation(ClusterAwareData<IDomain> domain)
        {
            if (!IsValidated)
            {
                ValidateDatabase();
            }

            try
            {
                AcquireWriterLock();

                SQLiteConnectionEx cnn = CreateConnection();

                using (IDbTransaction transaction = cnn.BeginTransaction())
                {
                    using (IDbCommand cmd = cnn.CreateCommand())
                    {
                        // Deleting and then inserting by uniqueID acts as an upsert, so an
                        // existing domain is replaced and a new one is added.
                        cmd.CommandText = "DELETE FROM Domains WHERE uniqueID=@uniqueID;";

                        SQLiteParameter param = new SQLiteParameter("@uniqueID", DbType.String);
                        param.Value = Functions.GuidToString(domain.Data.UniqueID);
                        cmd.Parameters.Add(param);

                        cmd.ExecuteNonQuery();

                        // SetDomainInformationInternal adds its own @uniqueID, so the parameter
                        // from the delete must be removed first.
                        cmd.Parameters.Clear();

                        SetDomainInformationInternal(domain.Data, cmd);

                        // Uses the same command and transaction, so the domain change and its
                        // cluster update key are committed together or not at all.
                        this.SetClusterAwareUpdateKey<IDomain>(domain, cmd);
                    }

                    // If anything above throws, the transaction is disposed without this commit,
                    // so the delete is not kept on its own.
                    transaction.Commit();
                }
            }
            catch (Exception ex)
            {
                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(ex);
                }
            }
            finally
            {
                ReleaseWriterLock();
            }
        }

        public void SetDomainList(ClusterAwareDataList<IDomain> domainList)
        {
            if (!IsValidated)
            {
                ValidateDatabase();
            }

            try
            {
                AcquireWriterLock();

                SQLiteConnectionEx cnn = CreateConnection();

                using (IDbTransaction transaction = cnn.BeginTransaction())
                {
                    using (IDbCommand cmd = cnn.CreateCommand())
                    {
                        // Replaces the whole table: all domains are removed and then each item in
                        // the list is inserted, so an empty list leaves the table empty.
                        cmd.CommandText = "DELETE FROM Domains;";
                        cmd.ExecuteNonQuery();

                        for (int index = 0, len = domainList.Count; index != len; ++index)
                        {
                            SetDomainInformationInternal(domainList[index], cmd);
                            // Each insert adds a fresh set of parameters, so they are cleared
                            // before the next domain is written.
                            cmd.Parameters.Clear();
                        }
                    }

                    transaction.Commit();
                }
            }
            catch (Exception ex)
            {
                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(ex);
                }
            }
            finally
            {
                ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Sets the INSERT text, binds every parameter and executes. The caller supplies a command
        /// with no parameters attached and owns the transaction.
        /// </summary>
        private static void SetDomainInformationInternal(IDomain domain, IDbCommand cmd)
        {
            cmd.CommandText = "INSERT INTO Domains " +
                                    "(uniqueID, domainName, domainType, catchAllMailboxID, usergroupID, autoDetectMailboxesExpirationDateTime, " +
                                    "honeypotEnabled, guardAgainstDictionaryAttacks, greylistingEnabled) VALUES " +
                                    "(@uniqueID, @domainName, @domainType, @catchAllMailboxID, @usergroupID, @autoDetectMailboxesExpirationDateTime, " +
                                    "@honeypotEnabled, @guardAgainstDictionaryAttacks, @greylistingEnabled);";

            SQLiteParameter param = new SQLiteParameter("@uniqueID", DbType.String);
            param.Value = Functions.GuidToString(domain.UniqueID);
            cmd.Parameters.Add(param);

            param = new SQLiteParameter("@domainName", DbType.String);
            param.Value = domain.DomainName;
            cmd.Parameters.Add(param);

            param = new SQLiteParameter("@domainType", DbType.Byte);
            param.Value = (byte)domain.DomainType;
            cmd.Parameters.Add(param);

            param = new SQLiteParameter("@catchAllMailboxID", DbType.String);
            param.Value = Functions.GuidToString(domain.CatchAllMailboxID);
            cmd.Parameters.Add(param);

            param = new SQLiteParameter("@usergroupID", DbType.String);
            param.Value = Functions.GuidToString(domain.UsergroupID);
            cmd.Parameters.Add(param);

            param = new SQLiteParameter("@autoDetectMailboxesExpirationDateTime", DbType.Int64);
            // DateTime.MinValue is stored as 0, the sentinel that GetDomainList turns back into
            // MinValue; any other value is stored as a UTC file time.
            param.Value = (domain.AutoDetectMailboxesExpirationDateTime == DateTime.MinValue) ? 0L :
                            Conversion.ToFileTimeUtc(domain.AutoDetectMailboxesExpirationDateTime);
            cmd.Parameters.Add(param);

            param = new SQLiteParameter("@honeypotEnabled", DbType.Byte);
            // Flags are stored as 1 or 0 and read back with GetBoolean.
            param.Value = domain.HoneypotEnabled ? 1 : 0;
            cmd.Parameters.Add(param);

            param = new SQLiteParameter("@guardAgainstDictionaryAttacks", DbType.Byte);
            param.Value = domain.GuardAgainstDictionaryAttacks ? 1 : 0;
            cmd.Parameters.Add(param);

            param = new SQLiteParameter("@greylistingEnabled", DbType.Byte);
            param.Value = domain.GreylistingEnabled ? 1 : 0;
            cmd.Parameters.Add(param);

            cmd.ExecuteNonQuery();
        }

        public void DeleteDomain(ClusterAwareData<IDomain> domain)
        {
            if (!IsValidated)
            {
                ValidateDatabase();
            }

            try
            {
                AcquireWriterLock();

                SQLiteConnectionEx cnn = CreateConnection();

                using (IDbTransaction transaction = cnn.BeginTransaction())
                {
                    using (IDbCommand cmd = cnn.CreateCommand())
                    {
                        // Deleting a domain that is not present affects no rows and raises no
                        // error, but the cluster update key is still written.
                        cmd.CommandText = "DELETE FROM Domains WHERE uniqueID=@uniqueID;";

                        SQLiteParameter param = new SQLiteParameter("@uniqueID", DbType.String);
                        param.Value = Functions.GuidToString(domain.Data.UniqueID);
                        cmd.Parameters.Add(param);

                        cmd.ExecuteNonQuery();

                        this.SetClusterAwareUpdateKey<IDomain>(domain, cmd);
                    }

                    transaction.Commit();
                }
            }
            catch (Exception ex)
            {
                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(ex);
                }
            }
            finally
            {
                ReleaseWriterLock();
            }
        }

        #endregion Domain directory implementation

        #region Atomic Message Processing

        public bool GetUserDBStateByUniqueID(Guid uniqueID, out MailGatewayUserDatabaseState userDBState)
        {
            // Assigned first so the out value is null on every early or failed path.
            userDBState = null;

            if (!IsValidated)
            {
                ValidateDatabase();
            }

            try
            {
                AcquireWriterLock();

                SQLiteConnectionEx cnn = CreateConnection();

                using (SQLiteCommand cmd = cnn.CreateCommand())
                {
                    // LIMIT 1 together with CommandBehavior.SingleResult restricts the read to a
                    // single row and result set.
                    cmd.CommandText = "SELECT userstate, usergroupID, policyGUID, userConfigurationPolicyGUID, languageID, securityType FROM Users WHERE uniqueID=@uniqueID LIMIT 1;";

                    SQLiteParameter param = new SQLiteParameter("@uniqueID", DbType.String);
                    param.Value = Functions.GuidToString(uniqueID);
                    cmd.Parameters.Add(param);

                    using (SQLiteDataReader reader = cmd.ExecuteReader(CommandBehavior.SingleResult))
                    {
                        if (reader.Read())
                        {
                            // Unlike the other readers in this class, GUID columns are read with
                            // GetGuid rather than by parsing the stored text.
                            userDBState = new MailGatewayUserDatabaseState(
                                        uniqueID,
                                        (UserStateEnum)reader.GetByte(0),
                                        reader.GetGuid(1),
                                        reader.GetGuid(2),
                                        reader.GetGuid(3),
                                        reader.GetInt32(4),
                                        (SecurityTypeEnum)reader.GetByte(5));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(ex);
                }

                // Resets any partly built state so a failure always returns false.
                userDBState = null;
            }
            finally
            {
                ReleaseWriterLock();
            }

            // Success is decided only by whether a state object was built: no matching row gives
            // false.
            return userDBState != null;
        }

        #endregion

        #region Legacy

        /// <summary>
        /// Gets the notification recipients stored in the legacy notification table.
        /// </summary>
        /// <returns>The list of notifications; empty if none could be read.</returns>
        [Obsolete]
        public NotificationList GetLegacyNotificationList()
        {
            if (!IsValidated)
            {
                ValidateDatabase();
            }

            // Created before the try, so the caller always gets a list, possibly empty or only
            // partly filled.
            NotificationList notificationList = new NotificationList();

            try
            {
                AcquireWriterLock();

                SQLiteConnectionEx cnn = CreateConnection();

                // The transaction is only opened for the read and is disposed without a commit.
                using (cnn.BeginTransaction())
                {
                    using (IDbCommand cmd = cnn.CreateCommand())
                    {
                        cmd.CommandText = "SELECT uniqueID, emailAddress, notificationType, usergroupID FROM Notifications;";

                        using (SQLiteDataReaderEx sr = new SQLiteDataReaderEx(cmd.ExecuteReader()))
                        {
                            while (sr.Read())
                            {
                                notificationList.Add(new NotificationEntry(
                                                        new Guid(sr.GetString(0)),
                                                        sr.GetString(1),
                                                        (NotificationTypeEnum)(byte)sr.GetUInt16(2),
                                                        new Guid(sr.GetString(3))));
                            }
                        }
                    }
                }
            }
            catch
            {
                // Errors are ignored; whatever was read is returned.
            }
            finally
            {
                ReleaseWriterLock();
            }

            return notificationList;
        }

        #endregion Legacy
    }
}
