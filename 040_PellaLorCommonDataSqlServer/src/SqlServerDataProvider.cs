using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Data.Common;
using PellaLor.Common;
using PellaLor.Common.Data;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.License;
using PellaLor.Common.Net.Distributed;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Threading;

namespace PellaLor.Common.Data.SqlServer
{
    /// <summary>
    /// A parent class of all SqlServer data providers that are capable of
    /// reading and writing data to and from a SqlServer database.
    /// </summary>
    public abstract class SqlServerDataProvider : BasicDataProvider, IClusterAwareDatabaseObject
    {
        /// <summary>
        /// Compared with the stored ClusterMaster serverName and used as the machine name in
        /// ClusterUpdateKeys rows.
        /// </summary>
        private readonly String _clusterName;

        /// <summary>
        /// The administrator of the provider.
        /// </summary>
        public abstract String ProviderAdmin
        {
            get;
        }

        #region Constructor

        /// <summary>
        /// Prepares the basic structures for a data provider capable of
        /// reading and writing data to and from a database.
        /// </summary>
        /// <param name="sqlServerType">This parameter tells the type of the SqlServer
        /// database the provider is dealing with.  It is used to
        /// determine the function names, parameter definitions and other data type
        /// details the details that are not shared between SqlServer and MSDE
        /// databases.</param>
        /// <param name="clusterName">The name of the local cluster machine.</param>
        protected SqlServerDataProvider(SqlServerTypeEnum sqlServerType, String clusterName)
            : base(sqlServerType)
        {
            // Registers the embedded structure and data resources from this assembly before the
            // cluster name is stored.
            AddDatabaseResource("PellaLor.Common.Data.SqlServer.Resources.DBStructure.xml", "PellaLor.Common.Data.SqlServer.Resources.DBData.xml",
                                System.Reflection.Assembly.GetExecutingAssembly());
            this._clusterName = clusterName;
        }

        #endregion

        #region IClusterAwareObject Members

        /// <summary>
        /// Determines whether the local computer is the current distributed cluster master.
        /// May change during runtime.
        /// </summary>
        public Boolean IsClusterMaster
        {
            // Always false here. Mastership is decided through GetIsClusterMaster instead.
            get { return false; }
        }

        /// <summary>
        /// An enumerable list of all keys that can be raised in a distributed message containing cluster
        /// messaging data for clustering aware objects.
        /// </summary>
        public String[] ClusterObjectKeys
        {
            // Always null here.
            get { return null; }
        }

        /// <summary>
        /// Distributed object callback for notification of cluster update through a
        /// clustering aware object.
        /// </summary>
        /// <param name="clusterObjectKey">The key representing the object that was notified to have been updated by the cluster master.</param>
        public void OnClusterObjectUpdateCallback(String clusterObjectKey)
        {
        }

        #endregion

        #region Processing

        /// <summary>
        /// Copies the content of this database to the destination database.
        /// </summary>
        /// <param name="destinationDb">The database to convert the content of this database to.</param>
        /// <returns>True if the conversion was successful, ie. it completed without errors, and thus the destination is valid.</returns>
        public override Boolean ConvertTo(IDatabaseObject destinationDb)
        {
            // Validate database
            if (IsValidated == false)
                ValidateDatabase();

            Boolean success = true;

            using (ReaderWriterLockManager syncManager = new ReaderWriterLockManager(this.SyncObject,
                                                                                     ReaderWriterLockTypeEnum.ReaderLock))
            {
                //Open the source connection
                using (SqlServerConnection sourceCon = CreateConnection())
                {
                    String lastSql = String.Empty;
                    try
                    {
                        //Start the transaction
                        using (IDbTransaction trans = sourceCon.BeginTransaction())
                        {
                            try
                            {
                                using (SqlServerCommand cmd = new SqlServerCommand(sourceCon))
                                {
                                    cmd.Transaction = trans as System.Data.Common.DbTransaction;
                                    if (ActivityLog.Enabled)
                                    {
                                        ActivityLog.LogActivityEvent(ActivityTypeEnum.Unspecified, ActivityStatusEnum.Information, "Database: " + DatabaseLogicalName);
                                        ActivityLog.LogActivityEvent(ActivityTypeEnum.Unspecified, ActivityStatusEnum.Information, "Now: " + DateTime.Now);
                                    }

                                    // Copy Configuration table
                                    StopWatch tableWatch = new StopWatch();
                                    tableWatch.Start();
                                    lastSql = "SELECT COUNT(*) FROM " + TablePrefix + "Configuration;";
                                    cmd.CommandText = lastSql;
                                    Object objCount = cmd.ExecuteScalar();
                                    // A NULL count is taken as zero. The count is used only to
                                    // size the list and in the log line, because the copy iterates
                                    // the distinct key/name pairs.
                                    Int32 countConfig = objCount == DBNull.Value ? 0 : Convert.ToInt32(objCount);

                                    // Pairs are read with the same command inside the
                                    // reader-locked transaction. Each value is then read back
                                    // through GetConfigurationValue, which joins multiple rows per
                                    // pair.
                                    List<Pair<String, String>> configList = GetListOfDistinctConfigurationKeys(cmd);
                                    List<Object[]> paramList = new List<Object[]>(countConfig);

                                    foreach (Pair<String, String> p in configList)
                                    {
                                        String key = p.First;
                                        String name = p.Second;

                                        // Read from source
                                        Object value = GetConfigurationValue(key, name, sourceCon, cmd);

                                        paramList.Add(new Object[3] { key, name, value });
                                    }

                                    // Write to destination
                                    List<String> columnNames = new List<String>()
                                        {
                                            "key", "name", "value"
                                        };
                                    // The Configuration rows go to the destination's SetRecords
                                    // with the Second iteration status. The destination's override
                                    // handles the table by its name.
                                    if (!destinationDb.SetRecords(this.DatabaseType, "Configuration", columnNames, paramList,
                                                                  DatabaseConversionIterationEnum.Second))
                                        success = false;

                                    tableWatch.Stop();
                                    if (ActivityLog.Enabled)
                                        ActivityLog.LogActivityEvent(ActivityTypeEnum.Unspecified, ActivityStatusEnum.Information,
                                                                     "Converted table: Configuration,\t with: " + countConfig +
                                                                     " row(s),\t time elapsed: " + Math.Round(tableWatch.Duration() / 1e9, 3) +
                                                                     " sec.");
                                }

                                trans.Commit();
                            }
                            catch (Exception)
                            {
                                trans.Rollback();
                                // The exception is rethrown after rollback so the outer handler
                                // can log the last SQL and mark the conversion as failed.
                                throw;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        if (ExceptionLog.Enabled)
                        {
                            NameValueCollection extraInfo = new NameValueCollection();
                            extraInfo.Add("Method", "SqlServer :: SqlServerDataProvider :: ConvertTo");
                            extraInfo.Add("SQL", lastSql);
                            ExceptionLog.Publish(ex, ExceptionLevelEnum.Error, extraInfo);
                        }
                        success = false;
                    }
                    finally
                    {
                        sourceCon.Close();
                    }
                }
            }

            // Once Configuration has been copied by this class, it is added to the skip list so
            // the base conversion does not copy the table a second time.
            if (success)
                _databaseConversionDisregardConvertingTheseTables.Add("Configuration");

            // The base conversion runs even when the Configuration copy failed. Its result is what
            // this method returns.
            return base.ConvertTo(destinationDb);
        }

        /// <summary>
        /// Fills a table with new records from a source database.
        /// This method handles application specific tables in the PellaLor database
        /// the source (i.e. the table \b Configuration is process here and all other tables
        /// are sent to BasicDataProvider::SetRecords).
        /// When overloading, the consecutive base class should be called before returning or
        /// try to synchronize direcly with handling of the table \b Configuration.
        /// </summary>
        /// <param name="sourceDbType">The database type of the source database.</param>
        /// <param name="tableName">The logical name of the table to fill with new records.</param>
        /// <param name="columnNames">The column name of the fields to imports from the source database.</param>
        /// <param name="rows">All the rows to set in the destination table.</param>
        /// <param name="iterationStatus">This parameter indicates how many times the fill has been called consecutively.</param>
        /// <returns>True if the excecution was successful, otherwise False.</returns>
        public override Boolean SetRecords(DatabaseTypeEnum sourceDbType, String tableName, List<String> columnNames, List<Object[]> rows, DatabaseConversionIterationEnum iterationStatus)
        {
            // Validate database
            if (IsValidated == false)
                ValidateDatabase();

            if (tableName.StringCompareIgnoreCase("Configuration"))
            {
                Boolean success = true;

                using (SqlServerConnection dstCon = CreateConnection())
                {
                    String lastSql = String.Empty;
                    try
                    {
                        //Start the transaction
                        using (IDbTransaction trans = dstCon.BeginTransaction())
                        {
                            try
                            {
                                using (SqlServerCommand cmd = new SqlServerCommand(dstCon))
                                {
                                    cmd.Transaction = trans as System.Data.Common.DbTransaction;

                                    // Reset configuration table
                                    String qTableName = TablePrefix + "Configuration";
                                    // MSDE gets a DELETE and other server types a TRUNCATE. Either
                                    // way the destination table is emptied inside the transaction
                                    // before the rows are written.
                                    if (base.SqlServerType == SqlServerTypeEnum.MSDE)
                                        lastSql = "DELETE FROM [" + qTableName + "];";
                                    else
                                        lastSql = "TRUNCATE TABLE [" + qTableName + "];";
                                    PrepareCommandForExecute(lastSql, String.Empty, dstCon, cmd);
                                    cmd.ExecuteNonQuery();

                                    // Copy Configuration table
                                    foreach (Object[] param in rows)
                                    {
                                        // Read from source
                                        String key = param[0].ToString();
                                        // Each row is expected as { key, name, value } in that
                                        // order, matching the column list sent by ConvertTo.
                                        String name = param[1].ToString();
                                        Object value = param[2];

                                        // Write to destination
                                        SetConfigurationValue(key, name, value, dstCon, cmd);
                                    }
                                }

                                trans.Commit();
                            }
                            catch (Exception)
                            {
                                trans.Rollback();
                                throw;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        if (ExceptionLog.Enabled)
                        {
                            NameValueCollection extraInfo = new NameValueCollection();
                            extraInfo.Add("SQL", lastSql);
                            ExceptionLog.Publish(ex, ExceptionLevelEnum.Error, extraInfo);
                        }
                        success = false;
                    }
                    finally
                    {
                        dstCon.Close();
                    }
                }
                // On failure, control falls through and the table is passed to the base SetRecords
                // as well.
                if (success)
                    return true;
            }
            // All other tables
            return base.SetRecords(sourceDbType, tableName, columnNames, rows, iterationStatus);
        }

        #endregion

        #region Cluster

        /// <summary>
        /// Determines whether the local cluster machine has become the current distributed cluster master.
        /// </summary>
        /// <returns>True if the local machine has become the master or master has not been defined previously, false if the remote master is still valid.</returns>
        public Boolean GetIsClusterMaster()
        {
            // Master election is kept in the Configuration table under the key "ClusterMaster".
            // Each time this returns true, the serverName and timestamp are rewritten, so the
            // current master refreshes its own claim on every call.
            String serverName = GetConfigurationValue("ClusterMaster", "serverName") as String;
            // A missing name, or a name equal to this machine's cluster name, both count as
            // mastership. The comparison is an exact, case-sensitive string match.
            if (serverName == null || serverName == _clusterName)
            {
                // If no master has been defined, or if the local machine has
                // been defined as the master, return true.
                SetIsClusterMaster();
                return true;
            }
            // The timestamp is read separately from the name. If the timestamp is missing while a
            // name is present, that is treated the same as having no master.
            Object timestamp = GetConfigurationValue("ClusterMaster", "timestamp");
            if (timestamp == null)
            {
                // If no master has been defined, return true.
                SetIsClusterMaster();
                return true;
            }
            DateTime now = DateTime.UtcNow;
            // File times count 100-nanosecond ticks in UTC, so ten minutes is 6,000,000,000 ticks.
            // A stored timestamp older than that means no master has refreshed it recently, and
            // the local machine takes over.
            if (now.AddMinutes(-10).ToFileTimeUtc() > Convert.ToInt64(timestamp))
            {
                // If no master has checked in within the past 10 minutes,
                // define local machine as the master and return true.
                SetIsClusterMaster();
                return true;
            }

            // Only reached when another machine is named and its timestamp is at most ten minutes
            // old.
            return false;
        }

        /// <summary>
        /// Set current cluster machine as master master.
        /// </summary>
        public virtual void SetIsClusterMaster()
        {
            // The name is written before the timestamp, and each write uses its own connection and
            // transaction. A reader between the two calls can therefore see the new name paired
            // with the previous timestamp.
            SetConfigurationValue("ClusterMaster", "serverName", _clusterName);
            SetConfigurationValue("ClusterMaster", "timestamp", DateTime.UtcNow.ToFileTimeUtc());
        }

        /// <summary>
        /// Gets the keys for auto update of cluster aware data.
        /// </summary>
        /// <param name="clusterAwareObjectKeyList">Cluster aware object key list to check for updates.</param>
        /// <param name="isMaster">[out] True if the local host is master <see cref="IClusterAwareObject.IsClusterMaster"/>.</param>
        /// <returns>Cluster aware object keys in need of update.</returns>
        public virtual List<String> GetClusterAwareObjectUpdateKeys(IEnumerable<String> clusterAwareObjectKeyList, out Boolean isMaster)
        {
            // This guard tests IsDistributed rather than IsValidated.
            if (IsDistributed == false)
                ValidateDatabase();

            List<String> updateKeys = null;
            // Mastership is determined, and possibly claimed, before the update keys are read, on
            // its own connections.
            isMaster = GetIsClusterMaster();

            try
            {
                using (SqlServerConnection con = CreateConnection())
                using (DbTransaction trans = con.BeginTransaction())
                using (SqlServerCommand cmd = new SqlServerCommand(con))
                {
                    cmd.Transaction = trans;

                    Dictionary<String, Int64> remoteUpdateKeys = new Dictionary<String, Int64>();
                    // One row is returned per updateKey whose highest counter from other machines
                    // exceeds this machine's counter, so only changes announced by other machines
                    // are reported.
                    SqlServerParameter nameParam = new SqlServerParameter("@clusterMachineName", System.Data.SqlDbType.NVarChar, 128, cmd.SqlServerType);
                    nameParam.Value = _clusterName;
                    cmd.Parameters.Add(nameParam);
                    cmd.CommandText = String.Format("SELECT MAX(k.updateNumber), MAX(k.clusterMachineName), k.updateKey FROM {0}ClusterUpdateKeys k WHERE k.clusterMachineName<>@clusterMachineName GROUP BY k.updateKey HAVING MAX(k.updateNumber) > COALESCE((SELECT MAX(l.updateNumber) FROM {0}ClusterUpdateKeys l WHERE l.updateKey=k.updateKey AND l.clusterMachineName=@clusterMachineName), -1);", TablePrefix);
                    using (SqlServerDataReader reader = cmd.ExecuteReader() as SqlServerDataReader)
                    {
                        while (reader.Read())
                        {
                            String remoteClusterMachineName = reader.GetString(1);
                            if (remoteClusterMachineName != _clusterName)
                            {
                                Int64 updateNumber = reader.GetInt64(0);
                                String updateKey = reader.GetString(2);

                                // The grouping gives at most one row per updateKey, so Add does
                                // not meet the same key twice within one read.
                                remoteUpdateKeys.Add(updateKey, updateNumber);
                            }
                        }
                    }

                    cmd.Parameters.Clear();

                    if (remoteUpdateKeys.Count > 0)
                    {
                        updateKeys = new List<String>(remoteUpdateKeys.Count);

                        SqlServerParameter param;
                        param = new SqlServerParameter("@clusterMachineName", System.Data.SqlDbType.NVarChar, 128, cmd.SqlServerType);
                        param.Value = _clusterName;
                        cmd.Parameters.Add(param);
                        SqlServerParameter keyParam = new SqlServerParameter("@updateKey", System.Data.SqlDbType.NVarChar, 512, cmd.SqlServerType);
                        cmd.Parameters.Add(keyParam);
                        SqlServerParameter numberParam = new SqlServerParameter("@updateNumber", System.Data.SqlDbType.BigInt, cmd.SqlServerType);
                        cmd.Parameters.Add(numberParam);

                        foreach (KeyValuePair<String, Int64> keyNumberPair in remoteUpdateKeys)
                        {
                            // The remote counter is copied into this machine's row, updating it or
                            // inserting it if none exists. This records locally that the change
                            // has been seen.
                            cmd.CommandText = String.Format("UPDATE {0}ClusterUpdateKeys SET updateNumber=@updateNumber WHERE updateKey=@updateKey AND clusterMachineName=@clusterMachineName;", TablePrefix);
                            keyParam.Value = keyNumberPair.Key;
                            numberParam.Value = keyNumberPair.Value;
                            if (cmd.ExecuteNonQuery() == 0)
                            {
                                cmd.CommandText = String.Format("INSERT INTO {0}ClusterUpdateKeys (updateKey, clusterMachineName, updateNumber) VALUES (@updateKey, @clusterMachineName, @updateNumber);", TablePrefix);
                                cmd.ExecuteNonQuery();
                            }

                            // Every key found with a remote counter is returned, whether its local
                            // row was updated or inserted.
                            updateKeys.Add(keyNumberPair.Key);
                        }
                    }

                    trans.Commit();
                }
            }
            catch (Exception ex)
            {
                if (ExceptionLog.Enabled)
                    ExceptionLog.Publish(ex, ExceptionLevelEnum.RecoverableError);
            }

            // Null is returned both when no remote counters exist and when the database work
            // failed. Exceptions are logged, not thrown.
            return updateKeys;
        }

        /// <summary>
        /// Sets update key in cluster database for cluster update of cluster aware data.
        /// </summary>
        /// <typeparam name="T">Data type of cluster aware data.</typeparam>
        /// <param name="clusterAwareData">The cluster aware data in need of update.</param>
        public void SetClusterAwareUpdateKey<T>(ClusterAwareData<T> clusterAwareData)
        {
            SetClusterAwareUpdateKey(clusterAwareData.ClusterObjectKey);
        }

        /// <summary>
        /// Sets update key in cluster database for cluster update of cluster aware objects.
        /// </summary>
        /// <param name="clusterObjectKey">Key for cluster aware object in need of update.</param>
        public virtual void SetClusterAwareUpdateKey(String clusterObjectKey)
        {
            if (IsValidated == false)
                ValidateDatabase();

            try
            {
                using (SqlServerConnection conn = CreateConnection())
                using (DbTransaction trans = conn.BeginTransaction())
                {
                    SetClusterAwareUpdateKey(clusterObjectKey, conn, trans);

                    trans.Commit();
                }
            }
            catch(Exception ex)
            {
                if (ExceptionLog.Enabled)
                    ExceptionLog.Publish(ex, ExceptionLevelEnum.RecoverableError);
            }
        }

        /// <summary>
        /// Sets update key in cluster database for cluster update of cluster aware data.
        /// </summary>
        /// <typeparam name="T">Data type of cluster aware data.</typeparam>
        /// <param name="clusterAwareData">The cluster aware data in need of update.</param>
        /// <param name="connection">Connection to use.</param>
        /// <param name="transaction">Transaction to use.</param>
        protected void SetClusterAwareUpdateKey<T>(ClusterAwareData<T> clusterAwareData, SqlServerConnection connection, DbTransaction transaction)
        {
            SetClusterAwareUpdateKey(clusterAwareData.ClusterObjectKey, connection, transaction);
        }

        /// <summary>
        /// Sets update key in cluster database for cluster update of cluster aware objects.
        /// </summary>
        /// <param name="clusterObjectKey">Key for cluster aware object in need of update.</param>
        /// <param name="connection">Connection to use.</param>
        /// <param name="transaction">Transaction to use.</param>
        protected void SetClusterAwareUpdateKey(String clusterObjectKey, SqlServerConnection connection, DbTransaction transaction)
        {
            using (SqlServerCommand cmd = new SqlServerCommand(connection))
            {
                if (transaction != null)
                    cmd.Transaction = transaction;

                SetClusterAwareUpdateKey(clusterObjectKey, cmd);
            }
        }

        /// <summary>
        /// Sets update key in cluster database for cluster update of cluster aware data.
        /// </summary>
        /// <typeparam name="T">Data type of cluster aware data.</typeparam>
        /// <param name="clusterAwareData">The cluster aware data in need of update.</param>
        /// <param name="cmd">The database command to use.</param>
        protected void SetClusterAwareUpdateKey<T>(ClusterAwareData<T> clusterAwareData, SqlServerCommand cmd)
        {
            SetClusterAwareUpdateKey(clusterAwareData.ClusterObjectKey, cmd);
        }

        /// <summary>
        /// Sets update key in cluster database for cluster update of cluster aware objects.
        /// </summary>
        /// <param name="clusterObjectKey">Key for cluster aware object in need of update.</param>
        /// <param name="cmd">The database command to use.</param>
        protected void SetClusterAwareUpdateKey(String clusterObjectKey, SqlServerCommand cmd)
        {
            // Parameters are added without clearing the command. Callers that reuse a command,
            // such as SetConfigurationValueInternal, still carry the earlier @key, @name, @length
            // and @value, which this statement does not reference.
            SqlServerParameter param;
            param = new SqlServerParameter("@updateKey", System.Data.SqlDbType.NVarChar, 512, cmd.SqlServerType);
            param.Value = clusterObjectKey;
            cmd.Parameters.Add(param);

            // MAX(updateNumber) + 1 looks across all machines for this key. For example, existing
            // rows of 4 and 7 give 8. When no row exists for the key, MAX is NULL and the first
            // row is inserted with 0.
            cmd.CommandText = String.Format("SELECT MAX(updateNumber) + 1 FROM {0}ClusterUpdateKeys WHERE updateKey=@updateKey;", TablePrefix);
            Object number = cmd.ExecuteScalar();

            if (IsDbNull(number))
            {
                param = new SqlServerParameter("@updateNumber", System.Data.SqlDbType.BigInt, cmd.SqlServerType);
                param.Value = 0;
                cmd.Parameters.Add(param);

                param = new SqlServerParameter("@clusterMachineName", System.Data.SqlDbType.NVarChar, 128, cmd.SqlServerType);
                param.Value = _clusterName;
                cmd.Parameters.Add(param);

                cmd.CommandText = String.Format("INSERT INTO {0}ClusterUpdateKeys (updateKey, clusterMachineName, updateNumber) VALUES (@updateKey, @clusterMachineName, @updateNumber);", TablePrefix);
                cmd.ExecuteNonQuery();
            }
            else
            {
                param = new SqlServerParameter("@updateNumber", System.Data.SqlDbType.BigInt, cmd.SqlServerType);
                param.Value = number;
                cmd.Parameters.Add(param);

                param = new SqlServerParameter("@clusterMachineName", System.Data.SqlDbType.NVarChar, 128, cmd.SqlServerType);
                param.Value = _clusterName;
                cmd.Parameters.Add(param);

                // The new number is written only to this machine's row for the key. Other
                // machines' rows keep their counters.
                cmd.CommandText = String.Format("UPDATE {0}ClusterUpdateKeys SET updateNumber=@updateNumber WHERE updateKey=@updateKey AND clusterMachineName=@clusterMachineName;", TablePrefix);
                if (cmd.ExecuteNonQuery() == 0)
                {
                    cmd.CommandText = String.Format("INSERT INTO {0}ClusterUpdateKeys (updateKey, clusterMachineName, updateNumber) VALUES (@updateKey, @clusterMachineName, @updateNumber);", TablePrefix);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        #endregion

        #region ISolution Members

        /// <summary>
        /// Returns the current solution setting with name from the database.
        /// </summary>
        /// <param name="name">Setting name.</param>
        /// <returns>Setting value.</returns>
        public String GetSolutionSetting(String name)
        {
            Object value = GetConfigurationValue("GeneralSetting", name);
            if (value == null)
                return null;
            // Stored values of any type are returned in their string form. Null stays null.
            return Convert.ToString(value);
        }

        /// <summary>
        /// Sets the current solution setting with name to value in the database.
        /// </summary>
        /// <param name="name">Setting name.</param>
        /// <param name="value">Setting value.</param>
        public void SetSolutionSetting(String name, String value)
        {
            SetConfigurationValue("GeneralSetting", name, value);
        }

        /// <summary>
        /// Returns named configuration settings of any ASCII representable type,
        /// stored in the configuration table in the database, under the key provided.
        /// </summary>
        /// <typeparam name="T">Type of objects to fetch, has to be an ASCII representable type.</typeparam>
        /// <param name="key">The key used to determine which values are relevant. When several keys are agreed upon by the LIB and the application designer, the name is interpreted in the context of the key. similar to the concept of a "group" in other configuration managers.</param>
        /// <param name="names">Ordered list of names of configuration settings that should be returned.</param>
        /// <param name="defaultValue">Value that should be returned for each of the requested settings that is not found.</param>
        /// <returns>Values of the requested named settings.</returns>
        public virtual T[] GetMultipleConfigurationValues<T>(String key, String[] names, T defaultValue)
            where T: class
        {
            // Validate database
            if (IsValidated == false)
                ValidateDatabase();

            // An empty names array gives an empty result without any query in the loop.
            Int32 count = names.Length;
            T[] values = new T[count];

            using (SqlServerConnection con = CreateConnection())
            {
                IDbTransaction trans = null;
                SqlServerCommand cmd = null;
                try
                {
                    //Start the transaction
                    trans = con.BeginTransaction();
                    cmd = new SqlServerCommand(con);
                    cmd.Transaction = trans as System.Data.Common.DbTransaction;

                    for (Int32 i = 0; i != count; i++)
                    {
                        T v = GetConfigurationValue(key, names[i], con, cmd) as T;
                        // A missing setting, or one stored as a type that does not cast to T, both
                        // yield defaultValue.
                        values[i] = v ?? defaultValue;
                    }

                    trans.Commit();
                }
                catch (Exception ex)
                {
                    if (trans != null)
                        trans.Rollback();

                    if (ExceptionLog.Enabled)
                        ExceptionLog.Publish(ex, ExceptionLevelEnum.Info);

                    for (Int32 i = 0; i != count; i++)
                    {
                        // After an error, values already read are kept and only the unfilled slots
                        // receive defaultValue.
                        if (values[i].IsNull())
                            values[i] = defaultValue;
                    }
                }
                finally
                {
                    if (cmd != null)
                    {
                        cmd.Dispose();
                        cmd = null;
                    }
                    if (trans != null)
                    {
                        trans.Dispose();
                        trans = null;
                    }

                    con.Close();
                }
            }

            return values;
        }

        /// <summary>
        /// Gets a configuration setting
        /// </summary>
        /// <param name="key">
        /// The key for accessing the correct section in the registry
        /// Each setting is then identified by a name
        /// </param>
        /// <param name="name">
        /// A unique key within the section addressed by the 'key'.
        /// </param>
        /// <returns>
        /// The value of the setting. If the setting has not been set before,
        /// a null value is returned.
        /// </returns>
        public virtual Object GetConfigurationValue(String key, String name)
        {
            // Validate database
            if (IsValidated == false)
                ValidateDatabase();

            Object result;
            using (SqlServerConnection conn = CreateConnection())
            {
                IDbTransaction trans = null;
                SqlServerCommand cmd = null;
                try
                {
                    //Start the transaction
                    trans = conn.BeginTransaction();
                    cmd = new SqlServerCommand(conn);
                    cmd.Transaction = trans as System.Data.Common.DbTransaction;

                    result = GetConfigurationValue(key, name, conn, cmd);
                    trans.Commit();
                }
                catch (Exception ex)
                {
                    //Rollback the transaction
                    if (trans != null)
                        trans.Rollback();

                    NameValueCollection extraInfo = new NameValueCollection();
                    extraInfo.Add("Key", key);
                    extraInfo.Add("Name", name);
                    if (ExceptionLog.Enabled)
                        ExceptionLog.Publish(ex, ExceptionLevelEnum.Info, extraInfo);
                    // Errors are logged and reported as null, the same as an unset setting.
                    result = null;
                }
                finally
                {
                    if (cmd != null)
                    {
                        cmd.Dispose();
                        cmd = null;
                    }
                    if (trans != null)
                    {
                        trans.Dispose();
                        trans = null;
                    }

                    conn.Close();
                }
            }
            return result;
        }

        /// <summary>
        /// Sets a configuration setting
        /// </summary>
        /// <param name="key">The key for accessing the correct section in the registry
        /// Each setting is then identified by a name</param>
        /// <param name="name">A unique key within the section addressed by the 'key'.</param>
        /// <param name="value">The value to set as the new value of the setting</param>
        public void SetConfigurationValue(String key, String name, Object value)
        {
            SetConfigurationValueInternal(key, name, value, null);
        }

        /// <summary>
        /// Sets a cluster aware configuration setting
        /// </summary>
        /// <typeparam name="T">Type of cluster aware data.</typeparam>
        /// <param name="key">The key for accessing the correct section in the registry
        /// Each setting is then identified by a name</param>
        /// <param name="name">A unique key within the section addressed by the 'key'.</param>
        /// <param name="value">The value to set as the new value of the setting</param>
        public void SetConfigurationValue<T>(String key, String name, ClusterAwareData<T> value)
        {
            SetConfigurationValueInternal(key, name, value.Data, value.ClusterObjectKey);
        }

        /// <summary>
        /// Sets a configuration setting
        /// </summary>
        /// <param name="key">The key for accessing the correct section in the registry
        /// Each setting is then identified by a name</param>
        /// <param name="name">A unique key within the section addressed by the 'key'.</param>
        /// <param name="value">The value to set as the new value of the setting</param>
        /// <param name="clusterObjectKey">Key string of shared resource to update for cluster aware shared data.</param>
        protected virtual void SetConfigurationValueInternal(String key, String name, Object value, String clusterObjectKey)
        {
            // Validate database
            if (IsValidated == false)
                ValidateDatabase();

            using (SqlServerConnection conn = CreateConnection())
            {
                try
                {
                    //Start the transaction
                    using (IDbTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {
                            using (SqlServerCommand cmd = new SqlServerCommand(conn))
                            {
                                cmd.Transaction = trans as System.Data.Common.DbTransaction;

                                SetConfigurationValue(key, name, value, conn, cmd);

                                // Here the update key is written on the same command and
                                // transaction as the value, so both commit or roll back together.
                                if (clusterObjectKey != null)
                                    SetClusterAwareUpdateKey(clusterObjectKey, cmd);
                            }

                            trans.Commit();
                        }
                        catch (Exception)
                        {
                            //Rollback the transaction
                            trans.Rollback();
                            throw;
                        }
                    }
                }
                catch (Exception ex)
                {
                    NameValueCollection extraInfo = new NameValueCollection();
                    extraInfo.Add("Key", key);
                    extraInfo.Add("Name", name);
                    // The value is logged as text, so a failed write records its string form
                    // alongside the key and name.
                    extraInfo.Add("Value", Convert.ToString(value));
                    if (ExceptionLog.Enabled)
                        ExceptionLog.Publish(ex, ExceptionLevelEnum.Info, extraInfo);
                }
                finally
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Deletes a configuration setting from the registry.
        /// </summary>
        /// <param name="key">
        /// The key for accessing the correct section in the registry
        /// Each setting is then identified by a name
        /// </param>
        /// <param name="name">
        /// A unique key within the section addressed by the 'key'.
        /// </param>
        public void DeleteConfigurationValue(String key, String name)
        {
            DeleteConfigurationValueInternal(key, name, null);
        }

        /// <summary>
        /// Deletes a configuration setting from the registry.
        /// </summary>
        /// <param name="key">
        /// The key for accessing the correct section in the registry
        /// Each setting is then identified by a name
        /// </param>
        /// <param name="name">
        /// A unique key within the section addressed by the 'key'.
        /// </param>
        /// <param name="clusterObjectKey">Key string of shared resource to update for cluster aware shared data.</param>
        public void DeleteConfigurationValue(String key, String name, String clusterObjectKey)
        {
            DeleteConfigurationValueInternal(key, name, clusterObjectKey);
        }

        /// <summary>
        /// Deletes a configuration setting from the registry.
        /// </summary>
        /// <param name="key">
        /// The key for accessing the correct section in the registry
        /// Each setting is then identified by a name
        /// </param>
        /// <param name="name">
        /// A unique key within the section addressed by the 'key'.
        /// </param>
        /// <param name="clusterObjectKey">Key string of shared resource to update for cluster aware shared data.</param>
        protected virtual void DeleteConfigurationValueInternal(String key, String name, String clusterObjectKey)
        {
            // Validate database
            if (IsValidated == false)
                ValidateDatabase();

            using (SqlServerConnection conn = CreateConnection())
            {
                try
                {
                    //Start the transaction
                    using (IDbTransaction trans = conn.BeginTransaction())
                    {
                        using (SqlServerCommand cmd = new SqlServerCommand(conn))
                        {
                            cmd.Transaction = trans as System.Data.Common.DbTransaction;

                            DeleteConfigurationValue(key, name, conn, cmd);

                            // This overload opens its own connection and transaction, so the
                            // update key is committed separately from the delete in this method.
                            if (clusterObjectKey != null)
                                SetClusterAwareUpdateKey(clusterObjectKey);
                        }
                        trans.Commit();
                    }
                }
                catch (Exception ex)
                {
                    NameValueCollection extraInfo = new NameValueCollection();
                    extraInfo.Add("Key", key);
                    extraInfo.Add("Name", name);
                    if (ExceptionLog.Enabled)
                        ExceptionLog.Publish(ex, ExceptionLevelEnum.Info, extraInfo);
                }
                finally
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Deletes a configuration key
        /// </summary>
        /// <param name="key">The configuration key name to delete from the configuration storage.</param>
        public virtual void DeleteConfigurationKey(String key)
        {
            DeleteConfigurationKeyInternal(key, null);
        }

        /// <summary>
        /// Deletes a configuration key
        /// </summary>
        /// <param name="key">The configuration key name to delete from the configuration storage.</param>
        /// <param name="clusterObjectKey">Key string of shared resource to update for cluster aware shared data.</param>
        public virtual void DeleteConfigurationKey(String key, String clusterObjectKey)
        {
            DeleteConfigurationKeyInternal(key, clusterObjectKey);
        }

        /// <summary>
        /// Deletes a configuration key
        /// </summary>
        /// <param name="key">The configuration key name to delete from the configuration storage.</param>
        /// <param name="clusterObjectKey">Key string of shared resource to update for cluster aware shared data.</param>
        protected virtual void DeleteConfigurationKeyInternal(String key, String clusterObjectKey)
        {
            // Validate database
            if (IsValidated == false)
                ValidateDatabase();

            using (SqlServerConnection conn = CreateConnection())
            {
                try
                {
                    //Start the transaction
                    using (IDbTransaction trans = conn.BeginTransaction())
                    {
                        using (SqlServerCommand cmd = new SqlServerCommand(conn))
                        {
                            cmd.Transaction = trans as System.Data.Common.DbTransaction;
                            // Every name under the key is removed in one statement.
                            cmd.CommandText = String.Format("DELETE FROM {0}Configuration WHERE regkey=@key;", TablePrefix);

                            SqlServerParameter paramKey = new SqlServerParameter("@key", System.Data.SqlDbType.NVarChar, 256, conn);
                            paramKey.Value = key;
                            cmd.Parameters.Add(paramKey);

                            cmd.ExecuteNonQuery();

                            // This overload opens its own connection and transaction, so the
                            // update key is committed separately from the key deletion here.
                            if (clusterObjectKey != null)
                                SetClusterAwareUpdateKey(clusterObjectKey);
                        }
                        trans.Commit();
                    }
                }
                catch (Exception ex)
                {
                    NameValueCollection extraInfo = new NameValueCollection();
                    extraInfo.Add("Key", key);
                    if (ExceptionLog.Enabled)
                        ExceptionLog.Publish(ex, ExceptionLevelEnum.Info, extraInfo);
                }
                finally
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Fetches the core login data registered for an application.
        /// </summary>
        /// <param name="uniqueId">Unique installation ID of the application.</param>
        /// <param name="type">Type of access the application.</param>
        /// <param name="accountId">The account id of the application.</param>
        /// <param name="lastUsed">When the app was last used.</param>
        /// <returns>True if core login data was found, otherwise false.</returns>
        public virtual Boolean GetCoreLoginID(Guid uniqueId, CoreLoginTypeEnum type, out UInt64 accountId, out DateTime lastUsed)
        {
            Boolean result = false;
            accountId = 0;
            lastUsed = DateTime.MinValue;

            // Validate database
            if (IsValidated == false)
                ValidateDatabase();

            using (SqlServerConnection conn = CreateConnection())
            {
                try
                {
                    using (SqlServerCommand cmd = new SqlServerCommand(conn))
                    {
                        cmd.CommandText = String.Format("SELECT accountID, uninstalled, lastUsed FROM {0}CoreLoginData WHERE uniqueID=@uniqueID AND coreLoginType=@coreLoginType;", TablePrefix);

                        SqlServerParameter param = new SqlServerParameter("@uniqueID", System.Data.SqlDbType.UniqueIdentifier, conn);
                        param.Value = uniqueId;
                        cmd.Parameters.Add(param);
                        param = new SqlServerParameter("@coreLoginType", System.Data.SqlDbType.TinyInt, conn);
                        // The login type is stored as a tinyint, so its enum values must fit in a
                        // byte.
                        param.Value = (Byte)type;
                        cmd.Parameters.Add(param);

                        Boolean update = false;
                        using (SqlServerDataReader reader = cmd.ExecuteReader() as SqlServerDataReader)
                        {
                            if (reader != null && reader.Read())
                            {
                                accountId = reader.GetUInt64(0);
                                // lastUsed is stored as a UTC file time in a bigint column.
                                lastUsed = reader.GetInt64(2).FromFileTimeUtc();

                                // Update if the system is uninstalled, or if the license has not beed registered today.
                                update = reader.GetBoolean(1) || lastUsed.Date != DateTime.Now.Date;
                                result = true;
                            }
                        }
                        if (result)
                        {
                            if (update)
                            {
                                // The refresh stores the current time and clears the uninstalled
                                // flag, reusing the @uniqueID and @coreLoginType parameters
                                // already bound.
                                lastUsed = DateTime.Now;
                                cmd.CommandText = String.Format("UPDATE {0}CoreLoginData SET uninstalled=@uninstalled, lastUsed=@lastUsed WHERE uniqueID=@uniqueID AND coreLoginType=@coreLoginType;", TablePrefix);

                                param = new SqlServerParameter("@uninstalled", System.Data.SqlDbType.Bit, conn);
                                param.Value = false;
                                cmd.Parameters.Add(param);
                                param = new SqlServerParameter("@lastUsed", System.Data.SqlDbType.BigInt, conn);
                                param.Value = Conversion.ToFileTimeUtc(lastUsed);
                                cmd.Parameters.Add(param);

                                cmd.ExecuteNonQuery();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    NameValueCollection extraInfo = new NameValueCollection();
                    extraInfo.Add("uniqueID", uniqueId.ToString("D"));
                    extraInfo.Add("type", ((Byte)type).ToString());
                    extraInfo.Add("accountID", accountId.ToString());
                    extraInfo.Add("lastUsed", lastUsed.ToString());
                    if (ExceptionLog.Enabled)
                        ExceptionLog.Publish(ex, ExceptionLevelEnum.Info, extraInfo);
                }
                finally
                {
                    conn.Close();
                }
            }

            // True only when a row was found. The out values keep 0 and DateTime.MinValue
            // otherwise.
            return result;
        }

        /// <summary>
        /// Puts an application as used in the core login tracking database.
        /// </summary>
        /// <param name="uniqueId">Unique installation ID of the application.</param>
        /// <param name="type">Type of access the application.</param>
        /// <param name="accountId">The account id of the application.</param>
        public virtual void SetCoreLoginID(Guid uniqueId, CoreLoginTypeEnum type, UInt64 accountId)
        {
            // Validate database
            if (IsValidated == false)
                ValidateDatabase();

            using (SqlServerConnection conn = CreateConnection())
            {
                try
                {
                    using (IDbTransaction trans = conn.BeginTransaction())
                    {
                        using (SqlServerCommand cmd = new SqlServerCommand(conn))
                        {
                            cmd.Transaction = trans as DbTransaction;
                            cmd.CommandText = String.Format("INSERT INTO {0}CoreLoginData (accountID, uniqueID, uninstalled, coreLoginType, lastUsed) VALUES (@accountID, @uniqueID, @uninstalled, @coreLoginType, @lastUsed);", TablePrefix);

                            SqlServerParameter param = new SqlServerParameter("@accountID", System.Data.SqlDbType.BigInt, conn);
                            // Convert.ToInt64 throws OverflowException for account ids above
                            // Int64.MaxValue. The exception is caught and logged, and nothing is
                            // inserted.
                            param.Value = Convert.ToInt64(accountId);
                            cmd.Parameters.Add(param);
                            param = new SqlServerParameter("@uniqueID", System.Data.SqlDbType.UniqueIdentifier, conn);
                            param.Value = uniqueId;
                            cmd.Parameters.Add(param);
                            param = new SqlServerParameter("@uninstalled", System.Data.SqlDbType.BigInt, conn);
                            param.Value = false;
                            cmd.Parameters.Add(param);
                            param = new SqlServerParameter("@coreLoginType", System.Data.SqlDbType.TinyInt, conn);
                            param.Value = (Byte)type;
                            cmd.Parameters.Add(param);
                            param = new SqlServerParameter("@lastUsed", System.Data.SqlDbType.BigInt, conn);
                            // New rows start as not uninstalled, with the current time as a file
                            // time.
                            param.Value = Conversion.ToFileTimeUtc(DateTime.Now);
                            cmd.Parameters.Add(param);

                            cmd.ExecuteNonQuery();
                        }
                        trans.Commit();
                    }
                }
                catch (Exception ex)
                {
                    NameValueCollection extraInfo = new NameValueCollection();
                    extraInfo.Add("uniqueID", uniqueId.ToString("D"));
                    extraInfo.Add("type", ((Byte)type).ToString());
                    extraInfo.Add("accountID", accountId.ToString());
                    if (ExceptionLog.Enabled)
                        ExceptionLog.Publish(ex, ExceptionLevelEnum.Info, extraInfo);
                }
                finally
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Deletes all core login ids registered in the data source.
        /// </summary>
        public virtual void DeleteAllCoreLoginID()
        {
            // Validate database
            if (IsValidated == false)
                ValidateDatabase();

            using (SqlServerConnection conn = CreateConnection())
            {
                try
                {
                    using (IDbTransaction trans = conn.BeginTransaction())
                    {
                        using (SqlServerCommand cmd = new SqlServerCommand(conn))
                        {
                            cmd.Transaction = trans as DbTransaction;
                            // Every core login row is removed in one statement. Errors are logged,
                            // not thrown.
                            cmd.CommandText = String.Format("DELETE FROM {0}CoreLoginData;", TablePrefix);
                            cmd.ExecuteNonQuery();
                        }
                        trans.Commit();
                    }
                }
                catch (Exception ex)
                {
                    if (ExceptionLog.Enabled)
                        ExceptionLog.Publish(ex);
                }
                finally
                {
                    conn.Close();
                }
            }
        }
            
        #endregion

        #region IConfigurable Members

        /// <summary>
        /// Compacts the data structures to ensure maximum diskspace utilization efficiency.
        /// </summary>
        public virtual void Compact()
        {
        }

        #endregion

        #region IPluginPellalor common Members

        /// <summary>
        /// Retrieves the settings for the plugin.
        /// </summary>
        /// <returns>An object containing all the settings for the plugin.
        /// </returns>
        public ISettings GetSettings()
        {
            // Always null here.
            return null;
        }

        /// <summary>
        /// Sets the settings for the plugin.
        /// </summary>
        /// <param name="settings">An object containing all the settings for the plugin.
        /// </param>
        public void SetSettings(ISettings settings)
        {
        }

        /// <summary>
        /// Gets the description of the module.
        /// </summary>
        /// <param name="languageId">Id of the language in which the module description should be returned.</param>
        /// <returns>A LIB in ASCII format of the description of the module.</returns>
        public String GetModuleDescription(int languageId)
        {
            return "SQL Server Data Provider";
        }

        /// <summary>
        /// Gets the name of the module.
        /// </summary>
        /// <param name="languageId">Id of the language in which the module name should be returned.</param>
        /// <returns>A LIB in ASCII format of the name of the module.</returns>
        public String GetModuleFullName(int languageId)
        {
            return "SQL Server Data Provider";
        }

        #endregion

        #region Inner workings

        private List<Pair<String, String>> GetListOfDistinctConfigurationKeys(IDbCommand cmd)
        {
            List<Pair<String, String>> result = new List<Pair<String, String>>();

            // DISTINCT collapses multiple rows of one pair into a single entry.
            cmd.CommandText = "SELECT DISTINCT regkey, name FROM [" + TablePrefix + "Configuration];";
            using (SqlServerDataReader reader = cmd.ExecuteReader() as SqlServerDataReader)
            {
                if (reader != null)
                {
                    while (reader.Read())
                        result.Add(new Pair<String, String>(reader.GetString(0), reader.GetString(1)));
                }
            }

            return result;
        }

        /// <summary>
        /// The existing pair is deleted first on the same command and transaction. The insert then
        /// replaces the value instead of adding a second row that the reader would concatenate.
        /// </summary>
        private void SetConfigurationValue(String key, String name, Object value, SqlServerConnection connection, SqlServerCommand cmd)
        {
            // Making sure the key/value pair not already exists
            DeleteConfigurationValue(key, name, connection, cmd);

            cmd.CommandText = String.Format("INSERT INTO {0}Configuration (regkey, name, length, value) VALUES (@key, @name, @length, @value);", TablePrefix);
            cmd.CommandType = System.Data.CommandType.Text;
            using (IASCIIStringBuffer buffer = ObjectSerializer.SerializeObject(value))
            {
                Int32 length = buffer.Length;
                // The delete left its own parameters on the command, so they are cleared before
                // this insert adds @key, @name, @length and @value.
                cmd.Parameters.Clear();

                SqlServerParameter param;
                param = new SqlServerParameter("@key", System.Data.SqlDbType.NVarChar, 256, connection);
                param.Value = key;
                cmd.Parameters.Add(param);
                param = new SqlServerParameter("@name", System.Data.SqlDbType.NVarChar, 64, connection);
                param.Value = name;
                cmd.Parameters.Add(param);
                param = new SqlServerParameter("@length", System.Data.SqlDbType.Int, connection);
                param.Value = length;
                cmd.Parameters.Add(param);

                // Only the first length bytes of the serializer's internal buffer are copied, so
                // bytes past the serialized length are never stored.
                Byte[] buf = new byte[length];
                Buffer.BlockCopy(buffer.InternalBuffer, 0, buf, 0, length);
                // MSDE gets an image parameter; other server types get varbinary for the same
                // bytes.
                if (connection.SqlServerType == SqlServerTypeEnum.MSDE)
                    param = new SqlServerParameter("@value", System.Data.SqlDbType.Image, connection);
                else
                    param = new SqlServerParameter("@value", System.Data.SqlDbType.VarBinary, connection);
                param.Value = buf;
                cmd.Parameters.Add(param);

                cmd.ExecuteNonQuery();
            }
        }

        private Object GetConfigurationValue(String key, String name, SqlServerConnection connection, SqlServerCommand cmd)
        {
            Object value = null;
            cmd.CommandText = String.Format("SELECT length, value FROM {0}Configuration WHERE regkey=@key AND name=@name;", TablePrefix);
            // The command is shared with other helpers in the same transaction, so earlier
            // parameters are removed before this query binds @key and @name.
            cmd.Parameters.Clear();

            SqlServerParameter param;
            param = new SqlServerParameter("@key", System.Data.SqlDbType.NVarChar, 256, connection);
            param.Value = key;
            cmd.Parameters.Add(param);
            param = new SqlServerParameter("@name", System.Data.SqlDbType.NVarChar, 64, connection);
            param.Value = name;
            cmd.Parameters.Add(param);

            using (IASCIIStringBuffer stringBuffer = new ASCIIStringBuffer())
            {
                using (SqlServerDataReader reader = cmd.ExecuteReader() as SqlServerDataReader)
                {
                    if (reader != null)
                    {
                        while (reader.Read())
                        {
                            // A key/name pair may match several rows. Their byte chunks are
                            // appended in reader order and deserialized as one buffer.
                            // SetConfigurationValue always deletes before inserting, so it leaves
                            // a single row per pair.
                            Int32 length = reader.GetSqlInt32(0).Value;
                            Byte[] buf = new Byte[length];
                            // Exactly length bytes are read from the value column, so the stored
                            // length column must match the stored bytes.
                            reader.GetBytes(1, 0, buf, 0, length);
                            stringBuffer.Append(buf);
                        }
                    }
                }
                // With no matching rows the buffer stays empty and null is returned. Callers treat
                // null as "not set".
                if (stringBuffer.Length != 0)
                    value = ObjectDeserializer.DeserializeObject(stringBuffer.InternalBuffer, stringBuffer.Length);
            }
            return value;
        }

        private void DeleteConfigurationValue(String key, String name, SqlServerConnection connection, SqlServerCommand cmd)
        {
            // Delete existing values with the given key
            cmd.CommandText = String.Format("DELETE FROM {0}Configuration WHERE regkey=@key AND name=@name;", TablePrefix);
            cmd.CommandType = System.Data.CommandType.Text;
            cmd.Parameters.Clear();

            SqlServerParameter param;
            param = new SqlServerParameter("@key", System.Data.SqlDbType.NVarChar, 256, connection);
            param.Value = key;
            cmd.Parameters.Add(param);
            param = new SqlServerParameter("@name", System.Data.SqlDbType.NVarChar, 64, connection);
            param.Value = name;
            cmd.Parameters.Add(param);

            cmd.ExecuteNonQuery();
        }

        #endregion
    }
}
