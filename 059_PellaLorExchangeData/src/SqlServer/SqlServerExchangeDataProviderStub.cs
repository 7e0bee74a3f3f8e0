/*
 * Implements the Exchange-specific SQL Server reads and writes declared by
 * ISqlServerExchangeDataProviderStub on top of the enterprise stub base, whose TablePrefix is put
 * before every table name (Configuration, Users, EmailAddresses, UserStatistics). Each public
 * method works on the SqlServerConnection it is given, sends values as typed parameters, and
 * catches exceptions from its database work, publishing them to ExceptionLog with the failing SQL
 * or key and returning an empty or default result instead of throwing. Writes run in one
 * transaction that is committed only after every statement succeeds. GetSEMv3Configuration and
 * DeleteUsers close the connection before returning; the other methods do not close it.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Data.Common;
using System.Text;
using PellaLor.Common.Data.SqlServer;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Threading;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Enterprise;
using PellaLor.Enterprise.Data.SqlServer;
using PellaLor.Enterprise.UserDirectory;
using UserStateEnum = PellaLor.Common.UserDirectory.UserStateEnum;

namespace PellaLor.Exchange.Data.SqlServer
{
    /// <summary>
    /// Defines high-level API (stub functionality) of SQL version of data provider for Exchange.
    /// </summary>
    internal sealed class SqlServerExchangeDataProviderStub : SqlServerEnterpriseDataProviderStub, ISqlServerExchangeDataProviderStub
    {
        #region constructors

        /// <summary>
        /// Initializes a new instance of the current class with defined parameters.
        /// </summary>
        /// <param name="sqlServerType">The type of remote DBMS.</param>
        /// <param name="syncObject">The reference to the lock object.</param>
        /// <param name="tablePrefix">The string with prefix that should be applied to all table names.</param>
        public SqlServerExchangeDataProviderStub(SqlServerTypeEnum sqlServerType, IReaderWriterLock syncObject,
                                                 string tablePrefix)
            : base(sqlServerType, syncObject, tablePrefix)
        {
        }

        #endregion

        #region public methods

        /// <summary>
        /// Reads configuration from the database.
        /// </summary>
        /// <param name="key">String which is used to find the configuration items.</param>
        /// <param name="connection">The connection.</param>
        /// <returns>Returns found configuration from database (represented as keyValue pairs).</returns>
        public List<Pair<string, string>> GetSEMv3Configuration(string key, SqlServerConnection connection)
        {
            // Pairs are added as rows are read, so if an exception stops the reading, the rows
            // already added are still returned after the error is logged.
            List<Pair<string,string>> resultList = new List<Pair<string, string>>();
            try
            {
                using (SqlServerCommand cmd = new SqlServerCommand(connection))
                {
                    // Only the table prefix is joined into the text; the lookup key goes in as a
                    // parameter and selects the rows whose regkey equals it.
                    cmd.CommandText = "SELECT name, value FROM [" + this.TablePrefix + "Configuration] WHERE regkey=@key;";

                    SqlServerParameter parameter = new SqlServerParameter("@key", SqlDbType.NVarChar, 256, connection);
                    parameter.Value = key;

                    cmd.Parameters.Add(parameter);

                    // The reader is cast with as; when ExecuteReader does not return a
                    // SqlServerDataReader, r is null and the method returns an empty list.
                    using (SqlServerDataReader r = cmd.ExecuteReader() as SqlServerDataReader)
                    {
                        if (r != null)
                        {
                            while (r.Read())
                            {
                                resultList.Add(new Pair<string, string>(r.GetString(0), r.GetString(1)));
                            }
                        }
                    }
                }
            } 
            catch (Exception e)
            {
                // The published context carries the lookup key under "key", not the SQL text.
                NameValueCollection nvc = new NameValueCollection();
                nvc.Add("key", key);
                
                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(e, ExceptionLevelEnum.Critical, nvc);
                }
            } 
            finally
            {
                // Closes the connection in every case, including success, so a caller that uses it
                // again afterwards cannot rely on it still being open.
                connection.Close();
            }
            return resultList;
        }

        /// <summary>
        /// Deletes users
        /// </summary>
        /// <param name="uniqueIdList">List of unique IDs</param>
        /// <param name="reloadUserCache">Whether to reload user cache</param>
        /// <param name="connection">SqlServer Database connection.</param>
        public void DeleteUsers(List<Guid> uniqueIdList, bool reloadUserCache, SqlServerConnection connection)
        {
            // Holds the last SQL text given to the command, so the catch block can log which
            // statement failed.
            string sql = string.Empty;

            try
            {
                int uniqueIdListCount = uniqueIdList.Count;
                // An empty list skips the transaction entirely: no statement runs, though the
                // finally block still closes the connection.
                if (uniqueIdListCount > 0)
                {
                    // All deletes and statistics updates share this transaction; if any statement
                    // throws, control jumps past Commit, so none of the changes are committed.
                    using (IDbTransaction transaction = connection.BeginTransaction())
                    {
                        using (SqlServerCommand cmd = new SqlServerCommand(connection))
                        {
                            cmd.Transaction = transaction as DbTransaction;

                            cmd.CommandText = sql = "DELETE FROM [" + this.TablePrefix + "Users] WHERE uniqueID=@uniqueID";

                            SqlServerParameter parameter = null;
                            int index;
                            // One DELETE per ID with the same command text; the parameter
                            // collection is cleared and the parameter created again on each pass.
                            for (index = 0; index != uniqueIdListCount; ++index)
                            {
                                cmd.Parameters.Clear();

                                parameter = new SqlServerParameter("@uniqueID", SqlDbType.UniqueIdentifier, connection);
                                parameter.Value = uniqueIdList[index];
                                cmd.Parameters.Add(parameter);

                                cmd.ExecuteNonQuery();
                            }

                            /* the code executes below reduces query string length so "Enterprise architecture" can
                             * use Exchange database provider on SQL Server CE */

                            StringBuilder strBuilder = new StringBuilder(1024);

                            do
                            {
                                strBuilder.Length = 0;  //reset string builder position
                                cmd.Parameters.Clear(); //clear parameters

                                // Statistics rows of deleted users are kept but repointed to the
                                // value GetGuidMapId returns for Guid.Empty, looked up within the
                                // same transaction.
                                strBuilder.Append("UPDATE [" + this.TablePrefix + "UserStatistics] SET uniqueID=@emptyID WHERE uniqueID IN (");

                                parameter = new SqlServerParameter("@emptyID", SqlDbType.UniqueIdentifier, connection);
                                // UserStatistics is matched on values from GetGuidMapId rather
                                // than on the raw Guids, so both the placeholder and each list
                                // entry pass through it.
                                parameter.Value = GetGuidMapId(Guid.Empty, connection, transaction);
                                cmd.Parameters.Add(parameter);

                                bool firstElemet = true;

                                // Each outer pass takes up to 100 IDs from the end of the list: i
                                // starts at the remaining count and j is the lower bound. Example
                                // with 250 IDs: the first pass covers indexes 249 down to 150, the
                                // second 149 down to 50, the third 49 down to 0, and the outer
                                // loop stops when the remaining count reaches 0.
                                int i = uniqueIdListCount;
                                int j = Math.Max(0, uniqueIdListCount - 100);
                                // A do-while fits because the remaining count is positive on
                                // entry, so i is above j; i is decremented before use, so the
                                // first index is the count minus one.
                                do
                                {
                                    i--;

                                    // Parameter names embed the list index (@guid249, @guid248,
                                    // ...), so they are unique within a batch and match the
                                    // placeholders appended below.
                                    parameter = new SqlServerParameter("@guid" + i, SqlDbType.UniqueIdentifier, connection);
                                    parameter.Value = GetGuidMapId(uniqueIdList[i], connection, transaction);

                                    cmd.Parameters.Add(parameter);

                                    // Only the first placeholder goes without a leading comma,
                                    // giving for example "IN (@guid249,@guid248,...)".
                                    if (!firstElemet)
                                    {
                                        strBuilder.Append(",@guid" + i);
                                    }
                                    else
                                    {
                                        strBuilder.Append("@guid" + i);
                                        firstElemet = false;
                                    }

                                } while (i != j);

                                strBuilder.Append(");");

                                // sql is updated so that a failure in this batch is logged with
                                // that batch's exact text.
                                cmd.CommandText = sql = strBuilder.ToString();
                                cmd.ExecuteNonQuery();

                                // The next pass handles the indexes below j.
                                uniqueIdListCount = j;

                            } while (uniqueIdListCount != 0);
                        }

                        // Reached only after every delete and every batch has succeeded.
                        transaction.Commit();
                    }
                }
            }
            catch (Exception exception)
            {
                // The exception is published with the last SQL text under "sql" and not rethrown,
                // so the caller receives no sign of the failure.
                NameValueCollection nvc = new NameValueCollection(1);
                nvc.Add("sql", sql);

                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(exception, ExceptionLevelEnum.Critical, nvc);
                }
            }
            finally
            {
                // Errors from Close are swallowed, so closing never makes the method throw.
                try
                {
                    connection.Close();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Updates user(s) information in the database: each user's row and addresses are deleted and inserted
        /// again in one transaction (the primary address as typeID 1, the others as typeID 2), so an unknown ID
        /// is simply added. A failure is logged and the transaction is not committed.
        /// </summary>
        /// <param name="userList">User list.</param>
        /// <param name="reloadUserCache">Whether to reload user cache</param>
        /// <param name="connection">SqlServer Database connection.</param>
        public void SetUserInformation<TUserType>(List<TUserType> userList, bool reloadUserCache, SqlServerConnection connection) where TUserType : IEnterpriseUser
        {
            string sql = string.Empty;

            try
            {
                // An empty userList still opens and commits a transaction, with no statements run.
                using (IDbTransaction transaction = connection.BeginTransaction())
                {
                    using (SqlServerCommand cmd = new SqlServerCommand(connection))
                    {
                        cmd.Transaction = transaction as DbTransaction;

                        foreach (TUserType user in userList)
                        {
                            // Parameters are cleared only once per user; the @uniqueID added next
                            // stays in the collection and is also used by both INSERT statements
                            // that follow.
                            cmd.Parameters.Clear();
                            cmd.CommandText = sql = "DELETE FROM [" + this.TablePrefix + "Users] WHERE uniqueID=@uniqueID;" +
                                                    "DELETE FROM [" + this.TablePrefix + "EmailAddresses] WHERE uniqueID=@uniqueID;";
                            AddParameter(cmd, "@uniqueID", SqlDbType.UniqueIdentifier, user.UniqueID, connection);
                            cmd.ExecuteNonQuery();

                            // The password column is written as an empty string literal, not taken
                            // from the user object.
                            cmd.CommandText = sql = "INSERT INTO [" + this.TablePrefix + "Users] (uniqueID, username, name, password, userState, userType, usergroupID, policyGUID, userConfigurationPolicyGUID, languageID, securityType) " +
                                                    "VALUES (@uniqueID, @username, @name, '', @userState, @userType, @usergroupID, @policyGUID, @userConfigurationPolicyGUID, @languageID, @securityType);";
                            // Null names become empty strings; the enum properties are cast to
                            // byte for the TinyInt parameters.
                            AddParameter(cmd, "@username", SqlDbType.NVarChar, user.Username ?? string.Empty, connection);
                            AddParameter(cmd, "@name", SqlDbType.NVarChar, user.Name ?? string.Empty, connection);
                            AddParameter(cmd, "@userState", SqlDbType.TinyInt, (byte)user.UserState, connection);
                            AddParameter(cmd, "@userType", SqlDbType.TinyInt, (byte)user.UserType, connection);
                            AddParameter(cmd, "@usergroupID", SqlDbType.UniqueIdentifier, user.UsergroupID, connection);
                            AddParameter(cmd, "@policyGUID", SqlDbType.UniqueIdentifier, user.PolicyGUID, connection);
                            AddParameter(cmd, "@userConfigurationPolicyGUID", SqlDbType.UniqueIdentifier, user.UserConfigurationPolicyGUID, connection);
                            AddParameter(cmd, "@languageID", SqlDbType.Int, user.LanguageID, connection);
                            AddParameter(cmd, "@securityType", SqlDbType.TinyInt, (byte)user.SecurityType, connection);
                            cmd.ExecuteNonQuery();

                            // The command still holds the parameters added for the Users insert;
                            // this statement uses @uniqueID from them plus @email and @typeID
                            // added next.
                            cmd.CommandText = sql = "INSERT INTO [" + this.TablePrefix + "EmailAddresses] (uniqueID, email, typeID) VALUES (@uniqueID, @email, @typeID);";
                            // The returned parameter objects are kept so the loop below can change
                            // their values and run the command again without rebuilding it; a null
                            // primary address is written as an empty string.
                            SqlServerParameter email = AddParameter(cmd, "@email", SqlDbType.NVarChar, user.PrimarySMTPAddress ?? string.Empty, connection);
                            SqlServerParameter typeID = AddParameter(cmd, "@typeID", SqlDbType.TinyInt, (byte)1, connection);
                            cmd.ExecuteNonQuery();
                            // A null SecondarySMTPAddresses is treated as empty; each address gets
                            // its own row with typeID 2. Example: one primary and two secondary
                            // addresses give three EmailAddresses rows for the user.
                            foreach (string address in user.SecondarySMTPAddresses ?? new string[0])
                            {
                                email.Value = address;
                                typeID.Value = (byte)2;
                                cmd.ExecuteNonQuery();
                            }
                        }
                    }

                    // Commit runs once after all users, so a failure on any user leaves the whole
                    // list uncommitted.
                    transaction.Commit();
                }
            }
            catch (Exception exception)
            {
                NameValueCollection nvc = new NameValueCollection(1);
                nvc.Add("sql", sql);

                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(exception, ExceptionLevelEnum.Critical, nvc);
                }
            }
        }

        /// <summary>
        /// Creates a typed parameter, sets its value, adds it to the command and returns it, so the
        /// caller can reassign Value before executing again.
        /// </summary>
        private static SqlServerParameter AddParameter(SqlServerCommand cmd, string name, SqlDbType type, object value, SqlServerConnection connection)
        {
            SqlServerParameter parameter = new SqlServerParameter(name, type, connection);
            parameter.Value = value;
            cmd.Parameters.Add(parameter);
            return parameter;
        }

        /// <summary>
        /// Gets all user's unique ids
        /// </summary>
        /// <param name="connection">SqlServer Database connection.</param>
        /// <returns>List of unique IDs</returns>
        public List<Guid> GetAllUserUniqueIDs(SqlServerConnection connection)
        {
            // Rows read before an exception stay in the list, which is returned after logging.
            List<Guid> list = new List<Guid>();
            string sql = string.Empty;
            try
            {
                // The transaction is attached to the read only and never committed; it is disposed
                // when the block ends.
                using (IDbTransaction transaction = connection.BeginTransaction())
                using (SqlServerCommand cmd = new SqlServerCommand(connection))
                {
                    cmd.Transaction = transaction as DbTransaction;

                    sql = "SELECT uniqueID FROM [" + this.TablePrefix + "Users];";
                    cmd.CommandText = sql;

                    using (SqlServerDataReader r = cmd.ExecuteReader() as SqlServerDataReader)
                    {
                        // IDs come from the uniqueID column via GetGuid in the order the database
                        // returns them, since the query has no ORDER BY.
                        while (r.Read())
                        {
                            list.Add(r.GetGuid(0));
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                NameValueCollection nvc = new NameValueCollection(1);
                nvc.Add("sql", sql);

                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(exception, ExceptionLevelEnum.Critical, nvc);
                }
            }

            return list;
        }

        /// <summary>
        /// Gets the user state by its unique ID.
        /// </summary>
        /// <param name="uniqueId">The unique id of user.</param>
        /// <param name="connection">SqlServer Database connection.</param>
        /// <param name="userDbState">On return, contains user database state.</param>
        /// <returns>The reference to the ExchangeUserDatabaseState object.</returns>
        public bool GetUserDBStateByUniqueID(Guid uniqueId, SqlServerConnection connection,
                                             out ExchangeUserDatabaseState userDbState)
        {
            // Set before the try so the out parameter is assigned on every path.
            userDbState = null;
            string sql = string.Empty;

            try
            {
                using (IDbTransaction transaction = connection.BeginTransaction())
                using (SqlServerCommand cmd = new SqlServerCommand(connection))
                {
                    cmd.Transaction = transaction as DbTransaction;

                    sql = "SELECT userstate, usergroupID, policyGUID, userConfigurationPolicyGUID, languageID, securityType FROM [" +
                                      this.TablePrefix + "Users] WHERE uniqueID=@uniqueID;";
                    cmd.CommandText = sql;

                    SqlServerParameter parameter = new SqlServerParameter("@uniqueID", SqlDbType.UniqueIdentifier,
                                                                          connection);
                    parameter.Value = uniqueId;

                    cmd.Parameters.Add(parameter);

                    // SingleRow requests at most one row; only the first matching row is read.
                    using (SqlServerDataReader r = cmd.ExecuteReader(CommandBehavior.SingleRow) as SqlServerDataReader)
                    {
                        if (r.Read())
                        {
                            // The reader calls follow the SELECT column order: userstate and
                            // securityType are read as bytes and cast to their enums, the next
                            // three columns as Guids, and languageID as Int32.
                            userDbState = new ExchangeUserDatabaseState(uniqueId, (UserStateEnum) r.GetByte(0),
                                                                        r.GetGuid(1), r.GetGuid(2), r.GetGuid(3),
                                                                        r.GetInt32(4),
                                                                        (SecurityTypeEnum) r.GetByte(5));
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                NameValueCollection nvc = new NameValueCollection(1);
                nvc.Add("sql", sql);

                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(exception, ExceptionLevelEnum.Critical, nvc);
                }

                // Cleared again so that an exception raised after the object was built still makes
                // the method return false.
                userDbState = null;
            }

            // True only when a row was found and no exception occurred.
            return userDbState != null;
        }

        /// <summary>
        /// Gets the state of the user by its unique ID.
        /// </summary>
        /// <param name="uniqueId">The unique id of user.</param>
        /// <param name="connection">SqlServer Database connection.</param>
        /// <returns>State of the user (if the user SEM service is disabled by default AND the user is not explicitly
        /// enabled the return UserStateEnum.Disabled value).</returns>
        public UserStateEnum GetUserStateByUniqueID(Guid uniqueId, SqlServerConnection connection)
        {
            // Disabled is the starting value for a missing row or a failed query; the configured
            // default flags are ORed onto it below.
            UserStateEnum result = UserStateEnum.Disabled;
            string sql = string.Empty;

            try
            {
                using (IDbTransaction transaction = connection.BeginTransaction())
                using (SqlServerCommand cmd = new SqlServerCommand(connection))
                {
                    cmd.Transaction = transaction as DbTransaction;

                    sql = "SELECT userstate FROM [" + this.TablePrefix + "Users] WHERE uniqueID=@uniqueID;";
                    cmd.CommandText = sql;

                    SqlServerParameter parameter = new SqlServerParameter("@uniqueID", SqlDbType.UniqueIdentifier,
                                                                          connection);
                    parameter.Value = uniqueId;

                    cmd.Parameters.Add(parameter);

                    object value = cmd.ExecuteScalar();
                    // A stored value is converted with Convert.ToByte and returned at once,
                    // without the default flags below.
                    if (!Common.Functions.IsDbNull(value))
                    {
                        return (UserStateEnum) Convert.ToByte(value);
                    }
                }
            }
            catch (Exception exception)
            {
                NameValueCollection nvc = new NameValueCollection(1);
                nvc.Add("sql", sql);

                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(exception, ExceptionLevelEnum.Critical, nvc);
                }
            }

            // Reached only when no stored value was returned: a missing user or an error gives
            // Disabled combined with whichever defaults EnterpriseConfiguration enables, for
            // example Disabled | FilteringEnabled | AVFilteringEnabled when both are on.
            if (EnterpriseConfiguration.DefaultFilteringEnabled)
            {
                result |= UserStateEnum.FilteringEnabled;
            }

            if (EnterpriseConfiguration.DefaultAntivirusFilteringEnabled)
            {
                result |= UserStateEnum.AVFilteringEnabled;
            }

            return result;
        }

        #endregion
    }
}
