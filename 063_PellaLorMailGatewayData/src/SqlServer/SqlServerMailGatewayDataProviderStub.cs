/*
 * Reads and writes the mail gateway's SQL Server tables: domains, users with their email
 * addresses, the security log, user statistics and legacy notifications. Each data method takes a
 * SqlServerConnection from the caller, builds a SqlServerCommand, binds values as typed parameters
 * and names each table as TablePrefix plus a fixed name. Writers that take a transaction enlist
 * their commands in it and leave commit or rollback to the caller. GetAllUserUniqueIDs,
 * GetUserDBStateByUniqueID and GetUserStateByUniqueID open a transaction of their own for their
 * read. Domain and user writers replace data by deleting rows and inserting them again, and
 * readers map stored numbers back: bytes to enums and booleans, file-time integers to DateTime,
 * with 0 standing for DateTime.MinValue.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Text;
using PellaLor.Common;
using PellaLor.Common.Data;
using PellaLor.Common.Data.SqlServer;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Threading;
using PellaLor.Common.UserDirectory;
using PellaLor.Enterprise;
using PellaLor.Enterprise.Data.SqlServer;
using PellaLor.Enterprise.Plugin.v1.Client.Service.NotificationManager;
using PellaLor.Enterprise.UserDirectory;
using PellaLor.Enterprise.UserDirectory.DatabaseDirectory;
using PellaLor.MailGateway.Diagnostics;
using PellaLor.MailGateway.UserDirectory;
using PellaLor.MailGateway.UserDirectory.DatabaseDirectory;

namespace PellaLor.MailGateway.Data.SqlServer
{
    /// <summary>
    /// Sealed SQL Server provider for the mail gateway tables; TablePrefix and GetGuidMapId, used
    /// below but not declared here, are inherited from SqlServerEnterpriseDataProviderStub.
    /// </summary>
    internal sealed class SqlServerMailGatewayDataProviderStub : SqlServerEnterpriseDataProviderStub, ISqlServerMailGatewayDataProviderStub
    {
        #region Constructors

        /// <summary>
        /// Passes the server type, lock object and table prefix unchanged to the base constructor;
        /// this class declares no fields of its own.
        /// </summary>
        public SqlServerMailGatewayDataProviderStub(SqlServerTypeEnum sqlServerType, IReaderWriterLock syncObject, string tablePrefix)
            : base(sqlServerType, syncObject, tablePrefix)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Appends one SecurityLog row; unlike the domain and user writers, no transaction is
        /// assigned to this command.
        /// </summary>
        public void AddSecurityLogEntry(DateTime createTime, Guid uniqueUserId, Guid userGroupId, SecurityActionTypeEnum actionType, string actionText, SqlServerConnection connection)
        {
            using (SqlServerCommand cmd = new SqlServerCommand(connection))
            {
                cmd.CommandText =
                    "INSERT INTO [" + TablePrefix + "SecurityLog] (createTime, uniqueUserID, userGroupID, actionTypeID, action) " +
                    "VALUES (@createTime, @uniqueUserID, @userGroupID, @actionTypeID, @action)";

                SqlServerParameter param = new SqlServerParameter("@createTime", SqlDbType.BigInt, connection);
                // The time is stored as the BigInt that Conversion.ToFileTimeUtc returns, the same
                // form the domain expiration date uses.
                param.Value = Conversion.ToFileTimeUtc(createTime);
                cmd.Parameters.Add(param);

                param = new SqlServerParameter("@uniqueUserID", SqlDbType.UniqueIdentifier, connection);
                param.Value = uniqueUserId;
                cmd.Parameters.Add(param);

                param = new SqlServerParameter("@userGroupID", SqlDbType.UniqueIdentifier, connection);
                param.Value = userGroupId;
                cmd.Parameters.Add(param);

                param = new SqlServerParameter("@actionTypeID", SqlDbType.TinyInt, connection);
                // The enum is narrowed to a byte to fit the TinyInt column, which holds 0 to 255.
                param.Value = (byte)actionType;
                cmd.Parameters.Add(param);

                param = new SqlServerParameter("@action", SqlDbType.NVarChar, 256, connection);
                param.Value = actionText;
                cmd.Parameters.Add(param);

                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Removes the Domains row whose uniqueID matches domain.Data; an ID with no row deletes
        /// zero rows without error.
        /// </summary>
        public void DeleteDomain(
            ClusterAwareData<IDomain> domain,
            SqlServerConnection connection,
            IDbTransaction transaction)
        {
            using (SqlServerCommand cmd = new SqlServerCommand(connection))
            {
                // The as cast gives null for a transaction that is not a DbTransaction, which
                // leaves the command with no transaction.
                cmd.Transaction = transaction as System.Data.Common.DbTransaction;
                cmd.CommandText =
                    "DELETE FROM [" + TablePrefix + "Domains] " +
                    "WHERE uniqueID=@uniqueID;";

                SqlServerParameter param = new SqlServerParameter("@uniqueID", SqlDbType.UniqueIdentifier, connection);
                param.Value = domain.Data.UniqueID;
                cmd.Parameters.Add(param);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Loads every Domains row into a new list; an empty table gives an empty list, never null.
        /// </summary>
        public List<IDomain> GetDomainList(
            SqlServerConnection connection)
        {
            List<IDomain> list = new List<IDomain>();

            using (SqlServerCommand cmd = new SqlServerCommand(connection))
            {
                cmd.CommandText =
                    "SELECT uniqueID, domainName, domainType, catchAllMailboxID, userGroupID, " +
                    "autoDetectMailboxesExpirationDateTime, honeypotEnabled, guardAgainstDictionaryAttacks, " +
                    "greylistingEnabled " +
                    "FROM [" + TablePrefix + "Domains];";
                // The as cast gives null if ExecuteReader returns another reader type; the loop
                // condition then stops at once and the list stays empty.
                using (SqlServerDataReader reader = cmd.ExecuteReader() as SqlServerDataReader)
                {
                    while (reader != null && reader.Read())
                    {
                        Guid uniqueID = reader.GetGuid(0);
                        string domainName = reader.GetString(1);
                        // Columns are read by position, so the SELECT column order and these
                        // indexes must change together.
                        DomainTypeEnum domainType = (DomainTypeEnum)reader.GetByte(2);
                        Guid catchAllMailboxID = reader.GetGuid(3);
                        Guid userGroupID = reader.GetGuid(4);
                        // Only a stored 1 counts as true; 0 and any other byte read as false,
                        // matching the 1 or 0 that SetDomainInternal writes.
                        bool honeypotEnabled = reader.GetByte(6) == 1;
                        bool guardAgainstDictionaryAttacks = reader.GetByte(7) == 1;
                        bool greylistingEnabled = reader.GetByte(8) == 1;
                        long expirationDateTime = reader.GetInt64(5);
                        // A stored 0 means no expiration and becomes DateTime.MinValue;
                        // SetDomainInternal turns MinValue back into 0, so the value round-trips.
                        DateTime autoDetectMailboxesExpirationDateTime = expirationDateTime != 0 ? Conversion.FromFileTimeUtc(expirationDateTime) : DateTime.MinValue;
                        list.Add(new Domain(
                            uniqueID,
                            domainName,
                            domainType,
                            catchAllMailboxID,
                            autoDetectMailboxesExpirationDateTime,
                            honeypotEnabled,
                            guardAgainstDictionaryAttacks,
                            greylistingEnabled,
                            userGroupID));
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Replaces one domain by deleting its row and inserting the current data with the same
        /// command and transaction; for an ID not yet stored this only inserts.
        /// </summary>
        public void SetDomainInformation(
            ClusterAwareData<IDomain> domain,
            SqlServerConnection connection,
            IDbTransaction transaction)
        {
            using (SqlServerCommand cmd = new SqlServerCommand(connection))
            {
                cmd.Transaction = transaction as System.Data.Common.DbTransaction;
                cmd.CommandText =
                    "DELETE FROM [" + TablePrefix + "Domains] " +
                    "WHERE uniqueID=@uniqueID;";

                SqlServerParameter param = new SqlServerParameter("@uniqueID", SqlDbType.UniqueIdentifier, connection);
                param.Value = domain.Data.UniqueID;
                cmd.Parameters.Add(param);
                cmd.ExecuteNonQuery();
                // Removes the delete's @uniqueID so that SetDomainInternal, which adds all nine
                // parameters including its own @uniqueID, starts from an empty collection.
                cmd.Parameters.Clear();

                SetDomainInternal(domain.Data, cmd, connection);
            }
        }

        /// <summary>
        /// Replaces the whole Domains table with the given list inside the caller's transaction; an
        /// empty list leaves the table empty.
        /// </summary>
        public void SetDomainList(
            ClusterAwareDataList<IDomain> domainList,
            SqlServerConnection connection,
            IDbTransaction transaction)
        {
            using (SqlServerCommand cmd = new SqlServerCommand(connection))
            {
                cmd.Transaction = transaction as System.Data.Common.DbTransaction;
                cmd.CommandText =
                    "DELETE FROM [" + TablePrefix + "Domains];";
                // The delete runs before any insert, so rows whose IDs are not in domainList are
                // gone afterwards.
                cmd.ExecuteNonQuery();

                int count = domainList.Count;
                // The loop runs count times from index 0; with count 0 the test i != count fails
                // at once and nothing is inserted.
                for (int i = 0; i != count; i++)
                {
                    SetDomainInternal(domainList[i], cmd, connection);
                    // Each SetDomainInternal call adds nine parameters, so they are cleared before
                    // the next domain; otherwise the next insert would add a second set with the
                    // same names.
                    cmd.Parameters.Clear();
                }
            }
        }

        /// <summary>
        /// Writes one domain as an INSERT through the caller's command, reusing its connection and
        /// transaction; the caller must clear cmd.Parameters first and run any delete itself.
        /// </summary>
        private void SetDomainInternal(IDomain domain, SqlServerCommand cmd, SqlServerConnection connection)
        {
            cmd.CommandText =
                "INSERT INTO [" + TablePrefix + "Domains] " +
                "(uniqueID, domainName, domainType, catchAllMailboxID, userGroupID, autoDetectMailboxesExpirationDateTime, " +
                "honeypotEnabled, guardAgainstDictionaryAttacks, greylistingEnabled) " +
                "VALUES (@uniqueID, @domainName, @domainType, @catchAllMailboxID, @userGroupID, @autoDetectMailboxesExpirationDateTime, " +
                "@honeypotEnabled, @guardAgainstDictionaryAttacks, @greylistingEnabled);";

            SqlServerParameter prm = new SqlServerParameter("@uniqueID", SqlDbType.UniqueIdentifier, connection);
            prm.Value = domain.UniqueID;
            cmd.Parameters.Add(prm);

            prm = new SqlServerParameter("@domainName", SqlDbType.NVarChar, 256, connection);
            prm.Value = domain.DomainName;
            cmd.Parameters.Add(prm);

            prm = new SqlServerParameter("@domainType", SqlDbType.TinyInt, connection);
            prm.Value = (byte)domain.DomainType;
            cmd.Parameters.Add(prm);

            prm = new SqlServerParameter("@catchAllMailboxID", SqlDbType.UniqueIdentifier, connection);
            prm.Value = domain.CatchAllMailboxID;
            cmd.Parameters.Add(prm);

            prm = new SqlServerParameter("@userGroupID", SqlDbType.UniqueIdentifier, connection);
            prm.Value = domain.UsergroupID;
            cmd.Parameters.Add(prm);

            prm = new SqlServerParameter("@autoDetectMailboxesExpirationDateTime", SqlDbType.BigInt, connection);
            // DateTime.MinValue is stored as 0 instead of being converted; GetDomainList reads
            // that 0 back as no expiration.
            prm.Value = domain.AutoDetectMailboxesExpirationDateTime == DateTime.MinValue ? 0L : Conversion.ToFileTimeUtc(domain.AutoDetectMailboxesExpirationDateTime);
            cmd.Parameters.Add(prm);

            prm = new SqlServerParameter("@honeypotEnabled", SqlDbType.TinyInt, connection);
            // Booleans become 1 or 0 for the TinyInt flag columns.
            prm.Value = domain.HoneypotEnabled ? 1 : 0;
            cmd.Parameters.Add(prm);

            prm = new SqlServerParameter("@guardAgainstDictionaryAttacks", SqlDbType.TinyInt, connection);
            prm.Value = domain.GuardAgainstDictionaryAttacks ? 1 : 0;
            cmd.Parameters.Add(prm);

            prm = new SqlServerParameter("@greylistingEnabled", SqlDbType.TinyInt, connection);
            prm.Value = domain.GreylistingEnabled ? 1 : 0;
            cmd.Parameters.Add(prm);

            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Loads one database user in two queries, the Users row and then its addresses; returns
        /// true only when the row has a non-empty username and a Mail class address.
        /// </summary>
        public bool GetDatabaseUserByUniqueID<TDatabaseUserType>(
            Guid uniqueID,
            out TDatabaseUserType user,
            SqlServerConnection connection)
        {
            using (SqlServerCommand cmd = new SqlServerCommand(connection))
            {
                cmd.CommandText =
                    "SELECT username, name, password, userState, userType, usergroupID, policyGUID, userConfigurationPolicyGUID, languageID, securityType " +
                    "FROM [" + TablePrefix + "Users] " +
                    "WHERE uniqueID=@uniqueID;";

                SqlServerParameter param = new SqlServerParameter("@uniqueID", SqlDbType.UniqueIdentifier, connection);
                param.Value = uniqueID;
                cmd.Parameters.Add(param);

                // These defaults stand when no row is read; username then stays null and ends the
                // lookup before the address query.
                string username = null, name = null, password = null;
                UserStateEnum state = 0;
                UserTypeEnum type = 0;
                Guid usergroupID = Guid.Empty, policyID = Guid.Empty, userConfigurationPolicyID = Guid.Empty;
                int languageID = int.MinValue;
                SecurityTypeEnum securityType = SecurityTypeEnum.Normal;

                using (SqlServerDataReader reader = cmd.ExecuteReader() as SqlServerDataReader)
                {
                    // Only the first returned row is used.
                    if (reader != null && reader.Read())
                    {
                        username = reader.GetString(0);
                        name = reader.GetString(1);
                        password = reader.GetString(2);
                        state = (UserStateEnum)reader.GetByte(3);
                        type = (UserTypeEnum)reader.GetByte(4);
                        usergroupID = reader.GetGuid(5);
                        policyID = reader.GetGuid(6);
                        userConfigurationPolicyID = reader.GetGuid(7);
                        languageID = reader.GetInt32(8);
                        securityType = (SecurityTypeEnum)reader.GetByte(9);
                    }
                }

                // A missing row and an empty stored username both count as not found.
                if (!String.IsNullOrEmpty(username))
                {
                    string email = null;
                    List<string> aliases = new List<string>();

                    // The address query reuses the @uniqueID parameter already bound, so no
                    // parameter is added here.
                    cmd.CommandText =
                        "SELECT email, typeID " +
                        "FROM [" + TablePrefix + "EmailAddresses] " +
                        "WHERE uniqueID=@uniqueID;";
                    using (SqlServerDataReader reader = cmd.ExecuteReader() as SqlServerDataReader)
                    {
                        while (reader.Read())
                        {
                            // The type byte sorts each address: Mail sets the primary address, a
                            // later Mail row replacing an earlier one; Alias adds to aliases; any
                            // other byte is ignored.
                            switch (reader.GetByte(1))
                            {
                                case (byte)UserData.EmailClass.Mail:
                                    email = reader.GetString(0);
                                    break;
                                case (byte)UserData.EmailClass.Alias:
                                    aliases.Add(reader.GetString(0));
                                    break;
                            }
                        }
                    }

                    // A user with no non-empty Mail address is reported as not found;
                    // UpdateUserInformation stores an empty string for a null PrimarySMTPAddress,
                    // and such a user reads back as missing here.
                    if (!String.IsNullOrEmpty(email))
                    {
                        // Activator.CreateInstance picks the MailGatewayDatabaseUser constructor
                        // matching these argument types in this order; the cast throws
                        // InvalidCastException if TDatabaseUserType cannot hold that class.
                        user = (TDatabaseUserType)Activator.CreateInstance(typeof(MailGatewayDatabaseUser), uniqueID, username, name, password, email, aliases.ToArray(), usergroupID, state, type, policyID, userConfigurationPolicyID, languageID, securityType);
                        return true;
                    }
                }
            }
            // Reached for a missing user or one without a primary address; user gets the default
            // of TDatabaseUserType, null for reference types.
            user = default(TDatabaseUserType);
            return false;
        }

        /// <summary>
        /// Writes the users in the caller's transaction: each user's row and addresses are deleted
        /// and inserted again (the primary address of the Mail class, the others of the Alias
        /// class), so an unknown ID is simply added. The password is stored for database users.
        /// </summary>
        public void UpdateUserInformation<TUserType>(
            ClusterAwareDataList<TUserType> userList,
            bool reloadUserCache,
            SqlServerConnection connection,
            IDbTransaction transaction) where TUserType : IEnterpriseUser
        {
            using (SqlServerCommand cmd = new SqlServerCommand(connection))
            {
                cmd.Transaction = transaction as System.Data.Common.DbTransaction;
                // The count is read once and users are handled in list order; there is no try
                // block, so the first failing statement ends the loop and its exception reaches
                // the caller.
                for (int i = 0, count = userList.Count; i != count; i++)
                {
                    TUserType user = userList[i];
                    // Null for users that are not database users; their password column then gets
                    // an empty string.
                    IEnterpriseDatabaseUser databaseUser = user as IEnterpriseDatabaseUser;

                    // Clears the previous user's parameters; within one user the collection is not
                    // cleared, so the @uniqueID added for the delete is reused by both inserts.
                    cmd.Parameters.Clear();
                    cmd.CommandText =
                        "DELETE FROM [" + TablePrefix + "Users] WHERE uniqueID=@uniqueID;" +
                        "DELETE FROM [" + TablePrefix + "EmailAddresses] WHERE uniqueID=@uniqueID;";
                    SqlServerParameter param = new SqlServerParameter("@uniqueID", SqlDbType.UniqueIdentifier, connection);
                    param.Value = user.UniqueID;
                    cmd.Parameters.Add(param);
                    // Both deletes run as one batch sharing the single @uniqueID parameter.
                    cmd.ExecuteNonQuery();

                    cmd.CommandText =
                        "INSERT INTO [" + TablePrefix + "Users] (uniqueID, username, name, password, userState, userType, usergroupID, policyGUID, userConfigurationPolicyGUID, languageID, securityType) " +
                        "VALUES (@uniqueID, @username, @name, @password, @userState, @userType, @usergroupID, @policyGUID, @userConfigurationPolicyGUID, @languageID, @securityType);";
                    param = new SqlServerParameter("@username", SqlDbType.NVarChar, 256, connection);
                    // Null text values are stored as empty strings, so these columns never receive
                    // NULL from this method.
                    param.Value = user.Username ?? String.Empty;
                    cmd.Parameters.Add(param);
                    param = new SqlServerParameter("@name", SqlDbType.NVarChar, 256, connection);
                    param.Value = user.Name ?? String.Empty;
                    cmd.Parameters.Add(param);
                    param = new SqlServerParameter("@password", SqlDbType.NVarChar, 256, connection);
                    param.Value = (databaseUser != null ? databaseUser.Password : null) ?? String.Empty;
                    cmd.Parameters.Add(param);
                    param = new SqlServerParameter("@userState", SqlDbType.TinyInt, connection);
                    param.Value = (byte)user.UserState;
                    cmd.Parameters.Add(param);
                    param = new SqlServerParameter("@userType", SqlDbType.TinyInt, connection);
                    param.Value = (byte)user.UserType;
                    cmd.Parameters.Add(param);
                    param = new SqlServerParameter("@usergroupID", SqlDbType.UniqueIdentifier, connection);
                    param.Value = user.UsergroupID;
                    cmd.Parameters.Add(param);
                    param = new SqlServerParameter("@policyGUID", SqlDbType.UniqueIdentifier, connection);
                    param.Value = user.PolicyGUID;
                    cmd.Parameters.Add(param);
                    param = new SqlServerParameter("@userConfigurationPolicyGUID", SqlDbType.UniqueIdentifier, connection);
                    param.Value = user.UserConfigurationPolicyGUID;
                    cmd.Parameters.Add(param);
                    param = new SqlServerParameter("@languageID", SqlDbType.Int, connection);
                    param.Value = user.LanguageID;
                    cmd.Parameters.Add(param);
                    param = new SqlServerParameter("@securityType", SqlDbType.TinyInt, connection);
                    param.Value = (byte)user.SecurityType;
                    cmd.Parameters.Add(param);
                    cmd.ExecuteNonQuery();

                    // The collection still holds the user row's parameters; this statement names
                    // only @uniqueID, @email and @typeID.
                    cmd.CommandText =
                        "INSERT INTO [" + TablePrefix + "EmailAddresses] (uniqueID, email, typeID) VALUES (@uniqueID, @email, @typeID);";
                    SqlServerParameter email = new SqlServerParameter("@email", SqlDbType.NVarChar, 256, connection);
                    SqlServerParameter typeID = new SqlServerParameter("@typeID", SqlDbType.TinyInt, connection);
                    cmd.Parameters.Add(email);
                    cmd.Parameters.Add(typeID);
                    // The Mail class row is inserted even when the address is empty, giving each
                    // user exactly one primary address row.
                    email.Value = user.PrimarySMTPAddress ?? String.Empty;
                    typeID.Value = (byte)UserData.EmailClass.Mail;
                    cmd.ExecuteNonQuery();
                    // A null SecondarySMTPAddresses counts as none; every alias reuses the two
                    // parameter objects, changing only their values between executions.
                    foreach (string address in user.SecondarySMTPAddresses ?? new string[0])
                    {
                        email.Value = address;
                        typeID.Value = (byte)UserData.EmailClass.Alias;
                        cmd.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// Deletes the listed users and moves their UserStatistics rows to the mapped empty ID, all
        /// in the caller's transaction; returns false after logging if any statement throws, and
        /// rolls nothing back itself.
        /// </summary>
        public bool DeleteUsers(
            ClusterAwareDataList<Guid> uniqueIdList,
            bool reloadUserCache,
            SqlServerConnection connection,
            System.Data.Common.DbTransaction transaction)
        {
            // Holds the last SQL text assigned, attached to the logged exception under the key
            // sql.
            string lastSqlCommandText = String.Empty;
            try
            {
                int count = uniqueIdList.Count;
                // An empty list runs no statement and returns true.
                if (count > 0)
                {
                    using (SqlServerCommand cmd = new SqlServerCommand(connection))
                    {
						cmd.Transaction = transaction;
                        lastSqlCommandText = cmd.CommandText =
                            "DELETE FROM [" + TablePrefix + "Users] " +
                            "WHERE uniqueID=@uniqueID";

                        SqlServerParameter param = null;

                        // Users rows are deleted one statement per ID, rebuilding the single
                        // parameter each time.
                        for (int i = 0; i != count; i++)
                        {
                            cmd.Parameters.Clear();
                            param = new SqlServerParameter("@uniqueID", SqlDbType.UniqueIdentifier, connection);
                            param.Value = uniqueIdList[i];
                            cmd.Parameters.Add(param);
                            cmd.ExecuteNonQuery();
                        }

                        // UserStatistics is then updated in batches of at most 100 IDs, walking
                        // the list from its end; count was not changed by the delete loop and
                        // still equals the list size here.
                        StringBuilder sb = new StringBuilder(1024);
                        do
                        {
                            sb.Length = 0;
                            cmd.Parameters.Clear();

                            sb.Append("UPDATE [" + TablePrefix + "UserStatistics] " +
                                "SET uniqueID=@emptyID " +
                                "WHERE uniqueID IN (");
                            param = new SqlServerParameter("@emptyID", SqlDbType.UniqueIdentifier, connection);
                            // The new value is what GetGuidMapId returns for Guid.Empty, fetched
                            // again for every batch; each listed ID also passes through
                            // GetGuidMapId, so the IN list holds mapped values rather than the raw
                            // IDs.
                            param.Value = GetGuidMapId(Guid.Empty, connection, transaction);
                            cmd.Parameters.Add(param);

                            bool first = true;
                            // Worked example with 250 IDs: batches cover indexes 249 to 150, then
                            // 149 to 50, then 49 to 0, and the outer loop ends when count reaches
                            // 0.
                            int nextTarget = Math.Max(0, count - 100);
                            do
                            {
                                count--;
                                // Names come from the index, such as @guid249, so they are unique
                                // within a batch, and the collection is cleared before each batch.
                                param = new SqlServerParameter("@guid" + count, SqlDbType.UniqueIdentifier, connection);
                                param.Value = GetGuidMapId(uniqueIdList[count], connection, transaction);
                                cmd.Parameters.Add(param);
                                // The first ID gets no leading comma, giving for example IN
                                // (@guid249,@guid248,...).
                                if (!first)
                                {
                                    sb.Append(",@guid" + count);
                                }
                                else
                                {
                                    sb.Append("@guid" + count);
                                    first = false;
                                }
                            }
                            while (count != nextTarget);

                            sb.Append(");");
                            lastSqlCommandText = cmd.CommandText = sb.ToString();
                            cmd.ExecuteNonQuery();

                            count = nextTarget;
                        }
                        while (count != 0);
                    }
                }

                return true;
            }
            catch (Exception x)
            {
                // Any exception is logged with the last SQL text when ExceptionLog is enabled, and
                // the caller only sees false; statements already run remain in the caller's
                // transaction.
                NameValueCollection collection = new NameValueCollection(1);
                collection.Add("sql", lastSqlCommandText);

                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(x, ExceptionLevelEnum.Error, collection);
                }

                return false;
            }
        }

        /// <summary>
        /// Returns the uniqueID of every Users row in reading order; on error the list holds the
        /// IDs read before the failure, possibly none, and the error is only logged.
        /// </summary>
        public List<Guid> GetAllUserUniqueIDs(SqlServerConnection connection)
        {
            List<Guid> list = new List<Guid>();

            string lastSqlCommandText = String.Empty;
            try
            {
                // Only a SELECT runs in this transaction, which is disposed without Commit; if
                // BeginTransaction itself throws, the catch logs it and the list returns empty.
                using (IDbTransaction trans = connection.BeginTransaction())
                {
                    using (SqlServerCommand cmd = new SqlServerCommand(connection))
                    {
                        cmd.Transaction = trans as System.Data.Common.DbTransaction;
                        lastSqlCommandText = "SELECT uniqueID FROM [" + TablePrefix + "Users];";
                        cmd.CommandText = lastSqlCommandText;
                        using (SqlServerDataReader reader = cmd.ExecuteReader() as SqlServerDataReader)
                        {
                            while (reader.Read())
                            {
                                list.Add(reader.GetGuid(0));
                            }
                        }
                    }
                }
            }
            catch (Exception x)
            {
                NameValueCollection collection = new NameValueCollection(1);
                collection.Add("sql", lastSqlCommandText);

                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(x, ExceptionLevelEnum.Error, collection);
                }
            }

            return list;
        }

        /// <summary>
        /// Reads one user's state, group, policies, language and security type; true only when a
        /// row was read and no exception occurred, otherwise userDbState is null.
        /// </summary>
        public bool GetUserDBStateByUniqueID(
            Guid uniqueId,
            SqlServerConnection connection,
            out MailGatewayUserDatabaseState userDbState)
        {
            userDbState = null;

            string lastSqlCommandText = String.Empty;
            try
            {
                using (IDbTransaction trans = connection.BeginTransaction())
                {
                    using (SqlServerCommand cmd = new SqlServerCommand(connection))
                    {
                        cmd.Transaction = trans as System.Data.Common.DbTransaction;
                        lastSqlCommandText =
                            "SELECT userstate, usergroupID, policyGUID, userConfigurationPolicyGUID, languageID, securityType " +
                            "FROM [" + TablePrefix + "Users] " +
                            "WHERE uniqueID=@uniqueID;";
                        cmd.CommandText = lastSqlCommandText;

                        SqlServerParameter param = new SqlServerParameter("@uniqueID", SqlDbType.UniqueIdentifier, connection);
                        param.Value = uniqueId;
                        cmd.Parameters.Add(param);

                        // CommandBehavior.SingleRow asks for one row, and only that row is read
                        // into the result.
                        using (SqlServerDataReader reader = cmd.ExecuteReader(CommandBehavior.SingleRow))
                        {
                            if (reader.Read())
                            {
                                userDbState = new MailGatewayUserDatabaseState(
                                    uniqueId,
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
            }
            catch (Exception x)
            {
                NameValueCollection collection = new NameValueCollection(1);
                collection.Add("sql", lastSqlCommandText);

                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(x, ExceptionLevelEnum.Error, collection);
                }

                // Discards a result built before a later failure, such as one while the reader or
                // transaction is disposed, so false always comes with null.
                userDbState = null;
            }

            return userDbState != null;
        }

        /// <summary>
        /// Returns the stored state when a value is found; when no value is found or an error
        /// occurs, it returns a state built only from the configured defaults.
        /// </summary>
        public UserStateEnum GetUserStateByUniqueID(Guid uniqueId, SqlServerConnection connection)
        {
            // Starts at 0 so that the fallback path carries only the default flags set below.
            UserStateEnum state = 0;

            string lastSqlCommandText = String.Empty;
            try
            {
                using (IDbTransaction trans = connection.BeginTransaction())
                {
                    using (SqlServerCommand cmd = new SqlServerCommand(connection))
                    {
                        cmd.Transaction = trans as System.Data.Common.DbTransaction;
                        lastSqlCommandText =
                            "SELECT userstate " +
                            "FROM [" + TablePrefix + "Users] " +
                            "WHERE uniqueID=@uniqueID;";
                        cmd.CommandText = lastSqlCommandText;

                        SqlServerParameter param = new SqlServerParameter("@uniqueID", SqlDbType.UniqueIdentifier, connection);
                        param.Value = uniqueId;
                        cmd.Parameters.Add(param);

                        object scalar = cmd.ExecuteScalar();
                        // A value that Functions.IsDbNull accepts is converted; otherwise
                        // execution falls through to the default flags.
                        if (!Functions.IsDbNull(scalar))
                        {
                            // Returning inside the using blocks still disposes the command and
                            // transaction; the stored byte is returned as is, without the default
                            // flags.
                            return (UserStateEnum)Convert.ToByte(scalar);
                        }
                    }
                }
            }
            catch (Exception x)
            {
                NameValueCollection collection = new NameValueCollection(1);
                collection.Add("sql", lastSqlCommandText);

                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(x, ExceptionLevelEnum.Error, collection);
                }
            }

            // Example: with both defaults enabled, a user without a stored value gets
            // EnableSpamFilter | EnableVirusFilter; with both disabled the result is 0.
            if (EnterpriseConfiguration.DefaultFilteringEnabled)
            {
                state |= UserStateEnum.EnableSpamFilter;
            }

            if (EnterpriseConfiguration.DefaultAntivirusFilteringEnabled)
            {
                state |= UserStateEnum.EnableVirusFilter;
            }

            return state;
        }

        /// <summary>
        /// Loads every Notifications row into a new NotificationList; an empty table gives an empty
        /// list.
        /// </summary>
        public NotificationList GetLegacyNotificationList(SqlServerConnection connection)
        {
            NotificationList list = new NotificationList();

            using (SqlServerCommand cmd = new SqlServerCommand(connection))
            {
                cmd.CommandText =
                    "SELECT uniqueID, emailAddress, notificationType, userGroupID " +
                    "FROM [" + TablePrefix + "Notifications];";
                using (SqlServerDataReader reader = cmd.ExecuteReader() as SqlServerDataReader)
                {
                    while (reader != null && reader.Read())
                    {
                        // notificationType is read as Int32 and passed through Convert.ToUInt16,
                        // which throws OverflowException below 0 or above 65535, then narrowed to
                        // byte; in the default unchecked context 258 becomes 2.
                        list.Add(new NotificationEntry(
                            reader.GetGuid(0),
                            reader.GetString(1),
                            (NotificationTypeEnum)(byte)Convert.ToUInt16(reader.GetInt32(2)),
                            reader.GetGuid(3)));
                    }
                }
            }

            return list;
        }

        #endregion Methods
    }
}
