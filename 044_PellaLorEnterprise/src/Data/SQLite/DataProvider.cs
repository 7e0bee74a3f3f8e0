using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Reflection;
using PellaLor.Common;
using PellaLor.Common.Data;
using PellaLor.Common.Data.SQLite;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.License;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.UserDirectory;
using PellaLor.Enterprise.Data.Statistics;
using PellaLor.Enterprise.Diagnostics;
using PellaLor.Enterprise.UserDirectory;
using PellaLor.Enterprise.UserDirectory.DatabaseDirectory;

namespace PellaLor.Enterprise.Data.SQLite
{
    /// <summary>
    /// A parent class of the SQLite data providers of the products: the key/value configuration
    /// store, the solution settings, the licence core logins, the cluster state, the users and the
    /// statistics of the processed mails, kept in a SQLite file in the default database folder.
    /// The SQLite counterpart of PellaLor.Common.Data.SqlServer.SqlServerDataProvider.
    /// </summary>
    public abstract class DataProvider : BasicDataProvider, IClusterAwareDatabaseObject
    {
        /// <summary>
        /// Compared with the stored ClusterMaster serverName and used as the machine name in
        /// ClusterUpdateKeys rows.
        /// </summary>
        private readonly string _clusterName;

        #region Constructor

        /// <summary>
        /// Prepares a provider whose cluster machine is the local computer.
        /// </summary>
        protected DataProvider()
            : this(Environment.MachineName)
        {
        }

        /// <summary>
        /// Prepares a provider for the given cluster machine, and registers the structure of the
        /// configuration, cluster and core login tables.
        /// </summary>
        /// <param name="clusterName">The name of the local cluster machine.</param>
        protected DataProvider(string clusterName)
        {
            AddDatabaseResource("PellaLor.Enterprise.Data.SQLite.Resources.DBStructure.xml", "PellaLor.Enterprise.Data.SQLite.Resources.DBData.xml",
                                Assembly.GetExecutingAssembly());
            _clusterName = clusterName;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The file name of the database in Configuration.DefaultDatabasePath.
        /// </summary>
        public abstract string DatabaseFileName { get; set; }

        /// <summary>
        /// The connection string of the database file, built from DatabaseFileName unless one was
        /// set.
        /// </summary>
        public override string DefaultConnectionString
        {
            get
            {
                return base.DefaultConnectionString ??
                       string.Format("Data Source={0};" + DEFAULT_CONNECTION_PARAMETERS, Path.Combine(Configuration.DefaultDatabasePath, DatabaseFileName));
            }
            set { base.DefaultConnectionString = value; }
        }

        /// <summary>
        /// The administrator of the provider; a SQLite file has none.
        /// </summary>
        public virtual string ProviderAdmin
        {
            get { return string.Empty; }
        }

        #endregion

        #region IClusterAwareObject Members

        /// <summary>
        /// Always false here. Mastership is decided through GetIsClusterMaster instead.
        /// </summary>
        public bool IsClusterMaster
        {
            get { return false; }
        }

        public string[] ClusterObjectKeys
        {
            get { return null; }
        }

        public void OnClusterObjectUpdateCallback(string clusterObjectKey)
        {
        }

        #endregion

        #region Processing

        /// <summary>
        /// Copies the content of this database to the destination database. The Configuration
        /// table goes as key, name and value object, so the destination stores the values in its
        /// own way; the other tables are copied by the base class.
        /// </summary>
        public override bool ConvertTo(IDatabaseObject destinationDb)
        {
            if (IsValidated == false)
                ValidateDatabase();

            bool success = true;
            List<object[]> rows = new List<object[]>();
            try
            {
                AcquireReaderLock();
                using (SQLiteConnectionEx connection = CreateConnection())
                using (SQLiteCommand cmd = connection.CreateCommand())
                {
                    cmd.CommandText = "SELECT regkey, name, value FROM Configuration;";
                    using (SQLiteDataReaderEx reader = new SQLiteDataReaderEx(cmd.ExecuteReader()))
                    {
                        while (reader.Read())
                        {
                            byte[] buffer = ReadValue(reader, 2);
                            rows.Add(new object[3] { reader.GetString(0), reader.GetString(1), buffer == null ? null : ObjectDeserializer.DeserializeObject(buffer) });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (ExceptionLog.Enabled)
                    ExceptionLog.Publish(ex, ExceptionLevelEnum.Error);
                success = false;
            }
            finally
            {
                ReleaseReaderLock();
            }

            if (success)
            {
                List<string> columnNames = new List<string>() { "key", "name", "value" };
                success = destinationDb.SetRecords(DatabaseType, "Configuration", columnNames, rows, DatabaseConversionIterationEnum.Second);
            }

            // Once Configuration has been copied here, the base conversion skips it.
            if (success && !_databaseConversionDisregardConvertingTheseTables.Contains("Configuration"))
                _databaseConversionDisregardConvertingTheseTables.Add("Configuration");

            return base.ConvertTo(destinationDb) && success;
        }

        /// <summary>
        /// Fills a table with records from a source database. Rows of the Configuration table come
        /// as { key, name, value } and replace the whole table; all other tables go to
        /// BasicDataProvider.SetRecords.
        /// </summary>
        public override bool SetRecords(DatabaseTypeEnum sourceDbType, string tableName, List<string> columnNames, List<object[]> rows, DatabaseConversionIterationEnum iterationStatus)
        {
            if (IsValidated == false)
                ValidateDatabase();

            if (!Functions.StringCompareIgnoreCase(tableName, "Configuration"))
                return base.SetRecords(sourceDbType, tableName, columnNames, rows, iterationStatus);

            bool success = true;
            try
            {
                AcquireWriterLock();
                using (SQLiteConnectionEx connection = CreateConnection())
                using (SQLiteTransaction transaction = connection.BeginTransaction())
                using (SQLiteCommand cmd = connection.CreateCommand())
                {
                    cmd.CommandText = "DELETE FROM Configuration;";
                    cmd.ExecuteNonQuery();

                    foreach (object[] row in rows)
                        SetConfigurationValue(row[0].ToString(), row[1].ToString(), row[2], cmd);

                    transaction.Commit();
                }
            }
            catch (Exception ex)
            {
                if (ExceptionLog.Enabled)
                    ExceptionLog.Publish(ex, ExceptionLevelEnum.Error);
                success = false;
            }
            finally
            {
                ReleaseWriterLock();
            }
            return success;
        }

        #endregion

        #region Cluster

        /// <summary>
        /// Determines whether the local cluster machine has become the current distributed cluster
        /// master: it is when no master is stored, when it is the stored master, or when the stored
        /// master has not checked in for ten minutes. Each time it is, its claim is refreshed.
        /// </summary>
        public bool GetIsClusterMaster()
        {
            string serverName = GetConfigurationValue("ClusterMaster", "serverName") as string;
            if (serverName == null || serverName == _clusterName)
            {
                SetIsClusterMaster();
                return true;
            }
            object timestamp = GetConfigurationValue("ClusterMaster", "timestamp");
            if (timestamp == null)
            {
                SetIsClusterMaster();
                return true;
            }
            if (DateTime.UtcNow.AddMinutes(-10).ToFileTimeUtc() > Convert.ToInt64(timestamp))
            {
                SetIsClusterMaster();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sets the local cluster machine as the master.
        /// </summary>
        public virtual void SetIsClusterMaster()
        {
            SetConfigurationValue("ClusterMaster", "serverName", _clusterName);
            SetConfigurationValue("ClusterMaster", "timestamp", DateTime.UtcNow.ToFileTimeUtc());
        }

        /// <summary>
        /// Gets the keys of the cluster aware objects that other cluster machines changed since the
        /// local machine last asked: every key whose highest update number is above the local
        /// machine's own. The number is copied into the local machine's row, so a change is
        /// reported once.
        /// </summary>
        /// <param name="clusterAwareObjectKeyList">Cluster aware object key list to check for updates.</param>
        /// <param name="isMaster">[out] True if the local host is master.</param>
        /// <returns>Cluster aware object keys in need of update, or null when there are none.</returns>
        public virtual List<string> GetClusterAwareObjectUpdateKeys(IEnumerable<string> clusterAwareObjectKeyList, out bool isMaster)
        {
            if (IsValidated == false)
                ValidateDatabase();

            List<string> updateKeys = null;
            isMaster = GetIsClusterMaster();

            try
            {
                AcquireWriterLock();
                using (SQLiteConnectionEx connection = CreateConnection())
                using (SQLiteTransaction transaction = connection.BeginTransaction())
                using (SQLiteCommand cmd = connection.CreateCommand())
                {
                    Dictionary<string, long> remoteUpdateKeys = new Dictionary<string, long>();
                    // The highest number of each key that is above the local machine's own number
                    // for it (or that the local machine has no row for): a change made by another
                    // machine and not yet seen here.
                    cmd.CommandText = "SELECT updateKey, MAX(updateNumber) FROM ClusterUpdateKeys AS K GROUP BY updateKey " +
                                      "HAVING MAX(updateNumber) > IFNULL((SELECT L.updateNumber FROM ClusterUpdateKeys AS L WHERE L.updateKey=K.updateKey AND L.clusterMachineName=@clusterMachineName), -1);";
                    cmd.Parameters.Add(new SQLiteParameter("@clusterMachineName", DbType.String)).Value = _clusterName;
                    using (SQLiteDataReaderEx reader = new SQLiteDataReaderEx(cmd.ExecuteReader()))
                    {
                        while (reader.Read())
                            remoteUpdateKeys.Add(reader.GetString(0), reader.GetInt64(1));
                    }

                    if (remoteUpdateKeys.Count > 0)
                    {
                        updateKeys = new List<string>(remoteUpdateKeys.Count);

                        SQLiteParameter keyParam = cmd.Parameters.Add(new SQLiteParameter("@updateKey", DbType.String));
                        SQLiteParameter numberParam = cmd.Parameters.Add(new SQLiteParameter("@updateNumber", DbType.Int64));

                        foreach (KeyValuePair<string, long> keyNumberPair in remoteUpdateKeys)
                        {
                            keyParam.Value = keyNumberPair.Key;
                            numberParam.Value = keyNumberPair.Value;
                            cmd.CommandText = "UPDATE ClusterUpdateKeys SET updateNumber=@updateNumber WHERE updateKey=@updateKey AND clusterMachineName=@clusterMachineName;";
                            if (cmd.ExecuteNonQuery() == 0)
                            {
                                cmd.CommandText = "INSERT INTO ClusterUpdateKeys (updateKey, clusterMachineName, updateNumber) VALUES (@updateKey, @clusterMachineName, @updateNumber);";
                                cmd.ExecuteNonQuery();
                            }
                            updateKeys.Add(keyNumberPair.Key);
                        }
                    }

                    transaction.Commit();
                }
            }
            catch (Exception ex)
            {
                if (ExceptionLog.Enabled)
                    ExceptionLog.Publish(ex, ExceptionLevelEnum.RecoverableError);
            }
            finally
            {
                ReleaseWriterLock();
            }

            return updateKeys;
        }

        /// <summary>
        /// Sets update key in cluster database for cluster update of cluster aware data.
        /// </summary>
        public void SetClusterAwareUpdateKey<T>(ClusterAwareData<T> clusterAwareData)
        {
            SetClusterAwareUpdateKey(clusterAwareData.ClusterObjectKey);
        }

        /// <summary>
        /// Sets update key in cluster database for cluster update of cluster aware objects.
        /// </summary>
        public virtual void SetClusterAwareUpdateKey(string clusterObjectKey)
        {
            if (IsValidated == false)
                ValidateDatabase();

            try
            {
                AcquireWriterLock();
                using (SQLiteConnectionEx connection = CreateConnection())
                using (SQLiteTransaction transaction = connection.BeginTransaction())
                using (SQLiteCommand cmd = connection.CreateCommand())
                {
                    SetClusterAwareUpdateKey(clusterObjectKey, cmd);
                    transaction.Commit();
                }
            }
            catch (Exception ex)
            {
                if (ExceptionLog.Enabled)
                    ExceptionLog.Publish(ex, ExceptionLevelEnum.RecoverableError);
            }
            finally
            {
                ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Writes the next update number of the key (one above the highest of all machines, 0 for
        /// a new key) into the local machine's row.
        /// </summary>
        protected void SetClusterAwareUpdateKey(string clusterObjectKey, SQLiteCommand cmd)
        {
            cmd.Parameters.Clear();
            cmd.Parameters.Add(new SQLiteParameter("@updateKey", DbType.String)).Value = clusterObjectKey;
            cmd.CommandText = "SELECT MAX(updateNumber) + 1 FROM ClusterUpdateKeys WHERE updateKey=@updateKey;";
            object number = cmd.ExecuteScalar();

            cmd.Parameters.Add(new SQLiteParameter("@updateNumber", DbType.Int64)).Value = IsDbNull(number) ? 0L : Convert.ToInt64(number);
            cmd.Parameters.Add(new SQLiteParameter("@clusterMachineName", DbType.String)).Value = _clusterName;
            cmd.CommandText = "UPDATE ClusterUpdateKeys SET updateNumber=@updateNumber WHERE updateKey=@updateKey AND clusterMachineName=@clusterMachineName;";
            if (cmd.ExecuteNonQuery() == 0)
            {
                cmd.CommandText = "INSERT INTO ClusterUpdateKeys (updateKey, clusterMachineName, updateNumber) VALUES (@updateKey, @clusterMachineName, @updateNumber);";
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Sets the update key of cluster aware data inside the caller's transaction (the
        /// command's parameters are replaced).
        /// </summary>
        protected void SetClusterAwareUpdateKey<T>(ClusterAwareData<T> clusterAwareData, IDbCommand cmd)
        {
            SetClusterAwareUpdateKey(clusterAwareData.ClusterObjectKey, (SQLiteCommand)cmd);
        }

        #endregion

        #region ISolution Members

        /// <summary>
        /// Returns the current solution setting with name from the database, in its string form.
        /// </summary>
        public string GetSolutionSetting(string name)
        {
            object value = GetConfigurationValue("GeneralSetting", name);
            if (value == null)
                return null;
            return Convert.ToString(value);
        }

        /// <summary>
        /// Sets the current solution setting with name to value in the database.
        /// </summary>
        public void SetSolutionSetting(string name, string value)
        {
            SetConfigurationValue("GeneralSetting", name, value);
        }

        /// <summary>
        /// Returns named configuration settings stored under the key; a setting that is missing,
        /// or of a type that does not cast to T, gives defaultValue.
        /// </summary>
        public virtual T[] GetMultipleConfigurationValues<T>(string key, string[] names, T defaultValue)
            where T : class
        {
            if (IsValidated == false)
                ValidateDatabase();

            T[] values = new T[names.Length];
            try
            {
                AcquireReaderLock();
                using (SQLiteConnectionEx connection = CreateConnection())
                using (SQLiteCommand cmd = connection.CreateCommand())
                {
                    for (int i = 0; i != names.Length; i++)
                        values[i] = GetConfigurationValue(key, names[i], cmd) as T;
                }
            }
            catch (Exception ex)
            {
                if (ExceptionLog.Enabled)
                    ExceptionLog.Publish(ex, ExceptionLevelEnum.Info);
            }
            finally
            {
                ReleaseReaderLock();
            }

            for (int i = 0; i != values.Length; i++)
                values[i] = values[i] ?? defaultValue;
            return values;
        }

        /// <summary>
        /// Gets a configuration setting, or null if it has not been set (or cannot be read).
        /// </summary>
        public virtual object GetConfigurationValue(string key, string name)
        {
            if (IsValidated == false)
                ValidateDatabase();

            object result = null;
            try
            {
                AcquireReaderLock();
                using (SQLiteConnectionEx connection = CreateConnection())
                using (SQLiteCommand cmd = connection.CreateCommand())
                {
                    result = GetConfigurationValue(key, name, cmd);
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
                ReleaseReaderLock();
            }
            return result;
        }

        /// <summary>
        /// Sets a configuration setting.
        /// </summary>
        public void SetConfigurationValue(string key, string name, object value)
        {
            SetConfigurationValueInternal(key, name, value, null);
        }

        /// <summary>
        /// Sets a cluster aware configuration setting, and records the change of its cluster object
        /// key in the same transaction.
        /// </summary>
        public void SetConfigurationValue<T>(string key, string name, ClusterAwareData<T> value)
        {
            SetConfigurationValueInternal(key, name, value.Data, value.ClusterObjectKey);
        }

        /// <summary>
        /// Sets a configuration setting, and the update key of the cluster object when one is given.
        /// </summary>
        protected virtual void SetConfigurationValueInternal(string key, string name, object value, string clusterObjectKey)
        {
            if (IsValidated == false)
                ValidateDatabase();

            try
            {
                AcquireWriterLock();
                using (SQLiteConnectionEx connection = CreateConnection())
                using (SQLiteTransaction transaction = connection.BeginTransaction())
                using (SQLiteCommand cmd = connection.CreateCommand())
                {
                    SetConfigurationValue(key, name, value, cmd);
                    if (clusterObjectKey != null)
                        SetClusterAwareUpdateKey(clusterObjectKey, cmd);
                    transaction.Commit();
                }
            }
            catch (Exception ex)
            {
                NameValueCollection extraInfo = new NameValueCollection();
                extraInfo.Add("Key", key);
                extraInfo.Add("Name", name);
                extraInfo.Add("Value", Convert.ToString(value));
                if (ExceptionLog.Enabled)
                    ExceptionLog.Publish(ex, ExceptionLevelEnum.Info, extraInfo);
            }
            finally
            {
                ReleaseWriterLock();
            }
        }

        public void DeleteConfigurationValue(string key, string name)
        {
            DeleteConfigurationInternal(key, name, null);
        }

        public void DeleteConfigurationValue(string key, string name, string clusterObjectKey)
        {
            DeleteConfigurationInternal(key, name, clusterObjectKey);
        }

        public virtual void DeleteConfigurationKey(string key)
        {
            DeleteConfigurationInternal(key, null, null);
        }

        public virtual void DeleteConfigurationKey(string key, string clusterObjectKey)
        {
            DeleteConfigurationInternal(key, null, clusterObjectKey);
        }

        /// <summary>
        /// Deletes one setting, or every setting under the key when name is null, and records the
        /// change of the cluster object when a key is given.
        /// </summary>
        private void DeleteConfigurationInternal(string key, string name, string clusterObjectKey)
        {
            if (IsValidated == false)
                ValidateDatabase();

            try
            {
                AcquireWriterLock();
                using (SQLiteConnectionEx connection = CreateConnection())
                using (SQLiteTransaction transaction = connection.BeginTransaction())
                using (SQLiteCommand cmd = connection.CreateCommand())
                {
                    cmd.Parameters.Add(new SQLiteParameter("@key", DbType.String)).Value = key;
                    if (name == null)
                    {
                        cmd.CommandText = "DELETE FROM Configuration WHERE regkey=@key;";
                    }
                    else
                    {
                        cmd.CommandText = "DELETE FROM Configuration WHERE regkey=@key AND name=@name;";
                        cmd.Parameters.Add(new SQLiteParameter("@name", DbType.String)).Value = name;
                    }
                    cmd.ExecuteNonQuery();

                    if (clusterObjectKey != null)
                        SetClusterAwareUpdateKey(clusterObjectKey, cmd);
                    transaction.Commit();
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
                ReleaseWriterLock();
            }
        }

        #endregion

        #region License CoreLoginIDs

        /// <summary>
        /// Fetches the core login data registered for an application. When the application was
        /// uninstalled, or the licence has not been registered today, the row is marked as in use
        /// now.
        /// </summary>
        /// <returns>True if core login data was found, otherwise false.</returns>
        public virtual bool GetCoreLoginID(Guid uniqueId, CoreLoginTypeEnum type, out ulong accountId, out DateTime lastUsed)
        {
            bool result = false;
            accountId = 0;
            lastUsed = DateTime.MinValue;

            if (IsValidated == false)
                ValidateDatabase();

            try
            {
                AcquireWriterLock();
                using (SQLiteConnectionEx connection = CreateConnection())
                using (SQLiteCommand cmd = connection.CreateCommand())
                {
                    cmd.CommandText = "SELECT accountID, uninstalled, lastUsed FROM CoreLoginData WHERE uniqueID=@uniqueID AND coreLoginType=@coreLoginType;";
                    cmd.Parameters.Add(new SQLiteParameter("@uniqueID", DbType.String)).Value = uniqueId.ToString("D");
                    cmd.Parameters.Add(new SQLiteParameter("@coreLoginType", DbType.Byte)).Value = (byte)type;

                    bool update = false;
                    using (SQLiteDataReaderEx reader = new SQLiteDataReaderEx(cmd.ExecuteReader()))
                    {
                        if (reader.Read())
                        {
                            accountId = reader.GetUInt64(0);
                            lastUsed = DateTime.FromFileTimeUtc(reader.GetInt64(2));
                            update = reader.GetBoolean(1) || lastUsed.Date != DateTime.Now.Date;
                            result = true;
                        }
                    }
                    if (result && update)
                    {
                        lastUsed = DateTime.Now;
                        cmd.CommandText = "UPDATE CoreLoginData SET uninstalled=@uninstalled, lastUsed=@lastUsed WHERE uniqueID=@uniqueID AND coreLoginType=@coreLoginType;";
                        cmd.Parameters.Add(new SQLiteParameter("@uninstalled", DbType.Boolean)).Value = false;
                        cmd.Parameters.Add(new SQLiteParameter("@lastUsed", DbType.Int64)).Value = lastUsed.ToFileTimeUtc();
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                NameValueCollection extraInfo = new NameValueCollection();
                extraInfo.Add("uniqueID", uniqueId.ToString("D"));
                extraInfo.Add("type", ((byte)type).ToString());
                if (ExceptionLog.Enabled)
                    ExceptionLog.Publish(ex, ExceptionLevelEnum.Info, extraInfo);
            }
            finally
            {
                ReleaseWriterLock();
            }
            return result;
        }

        /// <summary>
        /// Puts an application as used in the core login tracking database.
        /// </summary>
        public virtual void SetCoreLoginID(Guid uniqueId, CoreLoginTypeEnum type, ulong accountId)
        {
            if (IsValidated == false)
                ValidateDatabase();

            try
            {
                AcquireWriterLock();
                using (SQLiteConnectionEx connection = CreateConnection())
                using (SQLiteTransaction transaction = connection.BeginTransaction())
                using (SQLiteCommand cmd = connection.CreateCommand())
                {
                    cmd.CommandText = "INSERT INTO CoreLoginData (accountID, uniqueID, uninstalled, coreLoginType, lastUsed) VALUES (@accountID, @uniqueID, @uninstalled, @coreLoginType, @lastUsed);";
                    // Account ids above Int64.MaxValue throw OverflowException; it is logged and
                    // nothing is inserted.
                    cmd.Parameters.Add(new SQLiteParameter("@accountID", DbType.Int64)).Value = Convert.ToInt64(accountId);
                    cmd.Parameters.Add(new SQLiteParameter("@uniqueID", DbType.String)).Value = uniqueId.ToString("D");
                    cmd.Parameters.Add(new SQLiteParameter("@uninstalled", DbType.Boolean)).Value = false;
                    cmd.Parameters.Add(new SQLiteParameter("@coreLoginType", DbType.Byte)).Value = (byte)type;
                    cmd.Parameters.Add(new SQLiteParameter("@lastUsed", DbType.Int64)).Value = DateTime.Now.ToFileTimeUtc();
                    cmd.ExecuteNonQuery();
                    transaction.Commit();
                }
            }
            catch (Exception ex)
            {
                NameValueCollection extraInfo = new NameValueCollection();
                extraInfo.Add("uniqueID", uniqueId.ToString("D"));
                extraInfo.Add("type", ((byte)type).ToString());
                extraInfo.Add("accountID", accountId.ToString());
                if (ExceptionLog.Enabled)
                    ExceptionLog.Publish(ex, ExceptionLevelEnum.Info, extraInfo);
            }
            finally
            {
                ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Deletes all core login ids registered in the data source.
        /// </summary>
        public virtual void DeleteAllCoreLoginID()
        {
            if (IsValidated == false)
                ValidateDatabase();

            try
            {
                AcquireWriterLock();
                using (SQLiteConnectionEx connection = CreateConnection())
                using (SQLiteCommand cmd = connection.CreateCommand())
                {
                    cmd.CommandText = "DELETE FROM CoreLoginData;";
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                if (ExceptionLog.Enabled)
                    ExceptionLog.Publish(ex);
            }
            finally
            {
                ReleaseWriterLock();
            }
        }

        #endregion

        #region Users, statistics and log

        /// <summary>
        /// Gets the unique IDs of all users of the Users table.
        /// </summary>
        public virtual List<Guid> GetAllUserUniqueIDs()
        {
            if (IsValidated == false)
                ValidateDatabase();

            List<Guid> uniqueIDs = new List<Guid>();
            try
            {
                AcquireReaderLock();
                using (SQLiteConnectionEx connection = CreateConnection())
                using (SQLiteCommand cmd = connection.CreateCommand())
                {
                    cmd.CommandText = "SELECT uniqueID FROM Users;";
                    using (SQLiteDataReaderEx reader = new SQLiteDataReaderEx(cmd.ExecuteReader()))
                    {
                        while (reader.Read())
                            uniqueIDs.Add(new Guid(reader.GetString(0)));
                    }
                }
            }
            catch (Exception ex)
            {
                if (ExceptionLog.Enabled)
                    ExceptionLog.Publish(ex);
            }
            finally
            {
                ReleaseReaderLock();
            }
            return uniqueIDs;
        }

        /// <summary>
        /// Gets the state of a user; Disabled when the user is not stored.
        /// </summary>
        public virtual UserStateEnum GetUserStateByUniqueID(Guid uniqueID)
        {
            if (IsValidated == false)
                ValidateDatabase();

            UserStateEnum userState = UserStateEnum.Disabled;
            try
            {
                AcquireReaderLock();
                using (SQLiteConnectionEx connection = CreateConnection())
                using (SQLiteCommand cmd = connection.CreateCommand())
                {
                    cmd.CommandText = "SELECT userState FROM Users WHERE uniqueID=@uniqueID;";
                    cmd.Parameters.Add(new SQLiteParameter("@uniqueID", DbType.String)).Value = Functions.GuidToString(uniqueID);
                    object value = cmd.ExecuteScalar();
                    if (!IsDbNull(value))
                        userState = (UserStateEnum)Convert.ToByte(value);
                }
            }
            catch (Exception ex)
            {
                if (ExceptionLog.Enabled)
                    ExceptionLog.Publish(ex);
            }
            finally
            {
                ReleaseReaderLock();
            }
            return userState;
        }

        /// <summary>
        /// Gets a database user; each edition's provider builds its own user type from the Users
        /// and EmailAddresses rows.
        /// </summary>
        public virtual bool GetDatabaseUserByUniqueID<TDatabaseUserType>(Guid uniqueID, out TDatabaseUserType user)
            where TDatabaseUserType : IEnterpriseDatabaseUser
        {
            throw new NotSupportedException("The edition's data provider builds its database users.");
        }

        public void SetUserInformation<TUserType>(ClusterAwareData<TUserType> user) where TUserType : IEnterpriseUser
        {
            SetUserInformation(user, true);
        }

        public void SetUserInformation<TUserType>(ClusterAwareData<TUserType> user, bool reloadUserCache) where TUserType : IEnterpriseUser
        {
            ClusterAwareDataList<TUserType> userList = new ClusterAwareDataList<TUserType>(1, user.ClusterObjectKey);
            userList.Add(user);
            SetUserInformation(userList, reloadUserCache);
        }

        /// <summary>
        /// Inserts or replaces the users (a row of Users, the primary address as typeID 1 and the
        /// other addresses as typeID 2 of EmailAddresses; the password of a database user), and
        /// sets the list's cluster update key in the same transaction.
        /// </summary>
        public virtual void SetUserInformation<TUserType>(ClusterAwareDataList<TUserType> clusterAwareUserList, bool reloadUserCache) where TUserType : IEnterpriseUser
        {
            if (IsValidated == false)
                ValidateDatabase();

            try
            {
                AcquireWriterLock();
                using (SQLiteConnectionEx connection = CreateConnection())
                using (SQLiteTransaction transaction = connection.BeginTransaction())
                using (SQLiteCommand cmd = connection.CreateCommand())
                {
                    for (int index = 0; index != clusterAwareUserList.Count; index++)
                    {
                        TUserType user = clusterAwareUserList[index];
                        IEnterpriseDatabaseUser databaseUser = user as IEnterpriseDatabaseUser;

                        cmd.Parameters.Clear();
                        cmd.Parameters.Add(new SQLiteParameter("@uniqueID", DbType.String)).Value = Functions.GuidToString(user.UniqueID);
                        cmd.CommandText = "DELETE FROM Users WHERE uniqueID=@uniqueID; DELETE FROM EmailAddresses WHERE uniqueID=@uniqueID;";
                        cmd.ExecuteNonQuery();

                        cmd.Parameters.Add(new SQLiteParameter("@username", DbType.String)).Value = user.Username ?? string.Empty;
                        cmd.Parameters.Add(new SQLiteParameter("@name", DbType.String)).Value = user.Name ?? string.Empty;
                        cmd.Parameters.Add(new SQLiteParameter("@password", DbType.String)).Value = (databaseUser != null ? databaseUser.Password : null) ?? string.Empty;
                        cmd.Parameters.Add(new SQLiteParameter("@userState", DbType.Byte)).Value = (byte)user.UserState;
                        cmd.Parameters.Add(new SQLiteParameter("@userType", DbType.Byte)).Value = (byte)user.UserType;
                        cmd.Parameters.Add(new SQLiteParameter("@usergroupID", DbType.String)).Value = Functions.GuidToString(user.UsergroupID);
                        cmd.Parameters.Add(new SQLiteParameter("@policyGUID", DbType.String)).Value = Functions.GuidToString(user.PolicyGUID);
                        cmd.Parameters.Add(new SQLiteParameter("@userConfigurationPolicyGUID", DbType.String)).Value = Functions.GuidToString(user.UserConfigurationPolicyGUID);
                        cmd.Parameters.Add(new SQLiteParameter("@languageID", DbType.Int32)).Value = user.LanguageID;
                        cmd.Parameters.Add(new SQLiteParameter("@securityType", DbType.Byte)).Value = (byte)user.SecurityType;
                        cmd.CommandText = "INSERT INTO Users (uniqueID, username, name, password, userState, userType, usergroupID, policyGUID, userConfigurationPolicyGUID, languageID, securityType) " +
                                          "VALUES (@uniqueID, @username, @name, @password, @userState, @userType, @usergroupID, @policyGUID, @userConfigurationPolicyGUID, @languageID, @securityType);";
                        cmd.ExecuteNonQuery();

                        cmd.CommandText = "INSERT INTO EmailAddresses (uniqueID, email, typeID) VALUES (@uniqueID, @email, @typeID);";
                        SQLiteParameter email = cmd.Parameters.Add(new SQLiteParameter("@email", DbType.String));
                        SQLiteParameter typeID = cmd.Parameters.Add(new SQLiteParameter("@typeID", DbType.Byte));
                        email.Value = user.PrimarySMTPAddress;
                        typeID.Value = (byte)1;
                        cmd.ExecuteNonQuery();
                        foreach (string address in user.SecondarySMTPAddresses ?? new string[0])
                        {
                            email.Value = address;
                            typeID.Value = (byte)2;
                            cmd.ExecuteNonQuery();
                        }
                    }

                    SetClusterAwareUpdateKey(clusterAwareUserList.ClusterObjectKey, cmd);
                    transaction.Commit();
                }

                if (reloadUserCache)
                    ReloadUserCache();
            }
            catch (Exception ex)
            {
                if (ExceptionLog.Enabled)
                    ExceptionLog.Publish(ex);
            }
            finally
            {
                ReleaseWriterLock();
            }
        }

        public virtual void UpdateDatabaseUserList<TUserType>(ClusterAwareDataList<TUserType> userList, bool reloadUserCache) where TUserType : IEnterpriseUser
        {
            SetUserInformation(userList, reloadUserCache);
        }

        public void DeleteUser(ClusterAwareData<Guid> uniqueID)
        {
            DeleteUser(uniqueID, true);
        }

        public virtual void DeleteUser(ClusterAwareData<Guid> uniqueID, bool reloadUserCache)
        {
            ClusterAwareDataList<Guid> uniqueIDList = new ClusterAwareDataList<Guid>(1, uniqueID.ClusterObjectKey);
            uniqueIDList.Add(uniqueID);
            DeleteUsers(uniqueIDList, reloadUserCache);
        }

        /// <summary>
        /// Deletes the users with their addresses and GUID map entries.
        /// </summary>
        public virtual void DeleteUsers(ClusterAwareDataList<Guid> uniqueIDList, bool reloadUserCache)
        {
            if (IsValidated == false)
                ValidateDatabase();

            try
            {
                AcquireWriterLock();
                using (SQLiteConnectionEx connection = CreateConnection())
                using (SQLiteTransaction transaction = connection.BeginTransaction())
                using (SQLiteCommand cmd = connection.CreateCommand())
                {
                    cmd.CommandText = "DELETE FROM Users WHERE uniqueID=@uniqueID; DELETE FROM EmailAddresses WHERE uniqueID=@uniqueID;";
                    SQLiteParameter param = cmd.Parameters.Add(new SQLiteParameter("@uniqueID", DbType.String));
                    for (int index = 0; index != uniqueIDList.Count; index++)
                    {
                        param.Value = Functions.GuidToString(uniqueIDList[index]);
                        cmd.ExecuteNonQuery();
                    }
                    DeleteGuidMapID(uniqueIDList, connection);
                    transaction.Commit();
                }

                if (reloadUserCache)
                    ReloadUserCache();
            }
            catch (Exception ex)
            {
                if (ExceptionLog.Enabled)
                    ExceptionLog.Publish(ex);
            }
            finally
            {
                ReleaseWriterLock();
            }
        }

        /// <summary>
        /// The users are read from the database on each request; no cache is kept (as in the SQL
        /// Server provider).
        /// </summary>
        public virtual void ReloadUserCache()
        {
        }

        /// <summary>
        /// Gets the number that stands for a GUID in the statistics tables, and maps it on its
        /// first use.
        /// </summary>
        protected static long GetGuidMapId(Guid guid, SQLiteConnection connection)
        {
            using (SQLiteCommand cmd = connection.CreateCommand())
            {
                cmd.Parameters.Add(new SQLiteParameter("@guid", DbType.String)).Value = Functions.GuidToString(guid);
                cmd.CommandText = "SELECT id FROM GuidMap WHERE guid=@guid;";
                object id = cmd.ExecuteScalar();
                if (IsDbNull(id))
                {
                    cmd.CommandText = "INSERT INTO GuidMap (guid) VALUES (@guid); SELECT last_insert_rowid();";
                    id = cmd.ExecuteScalar();
                }
                return Convert.ToInt64(id);
            }
        }

        /// <summary>
        /// Removes the GUID map entries of the GUIDs.
        /// </summary>
        protected static void DeleteGuidMapID(ClusterAwareDataList<Guid> guidList, SQLiteConnection connection)
        {
            using (SQLiteCommand cmd = connection.CreateCommand())
            {
                cmd.CommandText = "DELETE FROM GuidMap WHERE guid=@guid;";
                SQLiteParameter param = cmd.Parameters.Add(new SQLiteParameter("@guid", DbType.String));
                for (int index = 0; index != guidList.Count; index++)
                {
                    param.Value = Functions.GuidToString(guidList[index]);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Adds the counts of a processed mail to the hourly rows of Statistics and UserStatistics.
        /// </summary>
        public void IncrementStatistics(IStatisticsContainer statContainer)
        {
            IncrementStatistics(new IStatisticsContainer[] { statContainer });
        }

        /// <summary>
        /// Adds the counts of the processed mails to the hourly rows of Statistics and
        /// UserStatistics in one transaction, as the SQL Server provider does: a row per day, hour,
        /// filter, user group, policy, processing server and direction (and user). Each filter
        /// that looked at a mail counts it as processed (its IsFalsePositive response); the filter
        /// that decided counts it as blocked (IsSpam, IgnoreContinueMailProcessing) or ignored
        /// (IsWhitelist), as the mail processor's performance counters do. Neighbouring containers
        /// with the same keys (StatisticsManager sorts them) are added up and written once.
        /// </summary>
        public void IncrementStatistics(IStatisticsContainer[] statContainer)
        {
            if (statContainer == null || statContainer.Length == 0)
                return;
            if (IsValidated == false)
                ValidateDatabase();

            try
            {
                AcquireWriterLock();
                using (SQLiteConnectionEx connection = CreateConnection())
                using (SQLiteTransaction transaction = connection.BeginTransaction())
                using (SQLiteCommand cmd = connection.CreateCommand())
                {
                    Dictionary<Guid, long> guidMapIDs = new Dictionary<Guid, long>();
                    // processed, blocked and ignored of each filter
                    Dictionary<Guid, long[]> counters = new Dictionary<Guid, long[]>();
                    for (int index = 0; index != statContainer.Length; index++)
                    {
                        IStatisticsContainer current = statContainer[index];
                        foreach (IPair<Guid, MailFilterResponseEnum> response in current.FilterResponses)
                        {
                            long[] filterCounters;
                            if (!counters.TryGetValue(response.First, out filterCounters))
                                counters.Add(response.First, filterCounters = new long[3]);
                            switch (response.Second)
                            {
                                case MailFilterResponseEnum.IsFalsePositive:
                                    filterCounters[0]++;
                                    break;
                                case MailFilterResponseEnum.IsSpam:
                                case MailFilterResponseEnum.IgnoreContinueMailProcessing:
                                    filterCounters[1]++;
                                    break;
                                case MailFilterResponseEnum.IsWhitelist:
                                    filterCounters[2]++;
                                    break;
                            }
                        }
                        if (index + 1 != statContainer.Length && current.CompareTo(statContainer[index + 1]) == 0)
                            continue;

                        cmd.Parameters.Clear();
                        cmd.Parameters.Add(new SQLiteParameter("@createTime", DbType.Int64)).Value = Conversion.ToFileTimeUtc(current.CreateTimestamp.Date);
                        cmd.Parameters.Add(new SQLiteParameter("@hour", DbType.Int32)).Value = current.CreateTimestamp.Hour;
                        cmd.Parameters.Add(new SQLiteParameter("@uniqueID", DbType.Int64)).Value = GetGuidMapId(current.UniqueUserID, connection, guidMapIDs);
                        cmd.Parameters.Add(new SQLiteParameter("@usergroupID", DbType.Int64)).Value = GetGuidMapId(current.UsergroupID, connection, guidMapIDs);
                        cmd.Parameters.Add(new SQLiteParameter("@policyGUID", DbType.Int64)).Value = GetGuidMapId(current.PolicyGUID, connection, guidMapIDs);
                        cmd.Parameters.Add(new SQLiteParameter("@processingServerID", DbType.Int64)).Value = GetGuidMapId(current.ProcessingServerID, connection, guidMapIDs);
                        cmd.Parameters.Add(new SQLiteParameter("@mailDirection", DbType.Int32)).Value = MailDirectionEnumIndexMapper.GetIndex(current.MailDirection);
                        SQLiteParameter filterGUID = cmd.Parameters.Add(new SQLiteParameter("@filterGUID", DbType.Int64));
                        SQLiteParameter processed = cmd.Parameters.Add(new SQLiteParameter("@processed", DbType.Int64));
                        SQLiteParameter blocked = cmd.Parameters.Add(new SQLiteParameter("@blocked", DbType.Int64));
                        SQLiteParameter ignored = cmd.Parameters.Add(new SQLiteParameter("@ignored", DbType.Int64));
                        foreach (KeyValuePair<Guid, long[]> filter in counters)
                        {
                            filterGUID.Value = GetGuidMapId(filter.Key, connection, guidMapIDs);
                            processed.Value = filter.Value[0];
                            blocked.Value = filter.Value[1];
                            ignored.Value = filter.Value[2];
                            foreach (string table in new string[] { "Statistics", "UserStatistics" })
                            {
                                string userColumn = table == "UserStatistics" ? "uniqueID" : null;
                                cmd.CommandText = "UPDATE " + table + " SET processed=processed+@processed, blocked=blocked+@blocked, ignored=ignored+@ignored " +
                                                  "WHERE createTime=@createTime AND hour=@hour AND filterGUID=@filterGUID AND usergroupID=@usergroupID AND policyGUID=@policyGUID " +
                                                  "AND processingServerID=@processingServerID AND mailDirection=@mailDirection" + (userColumn == null ? ";" : " AND uniqueID=@uniqueID;");
                                if (cmd.ExecuteNonQuery() == 0)
                                {
                                    cmd.CommandText = "INSERT INTO " + table + " (createTime, hour, filterGUID, usergroupID, policyGUID, processingServerID, mailDirection, processed, blocked, ignored" + (userColumn == null ? ") " : ", uniqueID) ") +
                                                      "VALUES (@createTime, @hour, @filterGUID, @usergroupID, @policyGUID, @processingServerID, @mailDirection, @processed, @blocked, @ignored" + (userColumn == null ? ");" : ", @uniqueID);");
                                    cmd.ExecuteNonQuery();
                                }
                            }
                        }
                        counters.Clear();
                    }
                    transaction.Commit();
                }
            }
            catch (Exception ex)
            {
                if (ExceptionLog.Enabled)
                    ExceptionLog.Publish(ex);
            }
            finally
            {
                ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Gets the counts of the period, from the hour of startDate to the hour of endDate
        /// (DateTime.MinValue and MaxValue leave that side open), of the user group, policy and
        /// user (Guid.Empty: all; a user's counts come from UserStatistics) in the direction
        /// (InboundOrOutboundOrInternalMail: all), as the SQL Server provider gives them: a row
        /// per filter and policy for each day, or each hour when the period is one day
        /// (endDate 23 hours after startDate). All the time of all users gives two total rows of
        /// no filter (Guid.Empty) instead: the days before today and today. The first query of
        /// each day archives the statistics first.
        /// </summary>
        public Statistics.PeriodStatisticsList GetPeriodStatistics(DateTime startDate, DateTime endDate, Guid usergroupID, Guid policyGUID, Guid uniqueID, MailDirectionEnum mailDirection)
        {
            if (IsValidated == false)
                ValidateDatabase();

            if (DataStatisticsContainer.ArchivedTimeStamp != DateTime.Today)
            {
                ArchiveStatistics();
                DataStatisticsContainer.ArchivedTimeStamp = DateTime.Today;
            }

            PeriodStatisticsList statistics = new PeriodStatisticsList();
            try
            {
                AcquireReaderLock();
                using (SQLiteConnectionEx connection = CreateConnection())
                using (SQLiteCommand cmd = connection.CreateCommand())
                {
                    if (startDate == DateTime.MinValue && endDate == DateTime.MaxValue && uniqueID == Guid.Empty)
                    {
                        statistics.Add(GetTotalStatistics(cmd, DateTime.MinValue, DateTime.Today.AddSeconds(-1), usergroupID, policyGUID, uniqueID, mailDirection,
                                                          DateTime.Today.AddSeconds(-1).ToUniversalTime()));
                        statistics.Add(GetTotalStatistics(cmd, DateTime.Today, endDate, usergroupID, policyGUID, uniqueID, mailDirection,
                                                          new DateTime(endDate.Year, endDate.Month, endDate.Day).ToUniversalTime()));
                    }
                    else
                    {
                        bool isFullPeriod = endDate == startDate.AddHours(23);
                        cmd.CommandText = "SELECT s.licenseType, s.createTime, " + (isFullPeriod ? "s.hour" : "0") + ", gmFilter.guid, gmPolicy.guid, " +
                                          "SUM(s.processed), SUM(s.blocked), SUM(s.ignored), SUM(s.whitelisted), SUM(s.blacklisted), SUM(s.userBlocked), SUM(s.userUnBlocked), SUM(s.userWhitelisted), SUM(s.userBlacklisted) " +
                                          "FROM " + (uniqueID == Guid.Empty ? "Statistics" : "UserStatistics") + " AS s " +
                                          "JOIN GuidMap AS gmFilter ON s.filterGUID=gmFilter.id JOIN GuidMap AS gmPolicy ON s.policyGUID=gmPolicy.id" +
                                          GetStatisticsCondition(cmd, startDate, endDate, usergroupID, policyGUID, uniqueID, mailDirection) +
                                          " GROUP BY s.licenseType, s.createTime, gmFilter.guid, gmPolicy.guid" + (isFullPeriod ? ", s.hour ORDER BY s.createTime, s.hour;" : " ORDER BY s.createTime;");
                        using (SQLiteDataReaderEx reader = new SQLiteDataReaderEx(cmd.ExecuteReader()))
                        {
                            while (reader.Read())
                            {
                                statistics.Add(new PeriodStatistics(reader.GetInt64(1).FromFileTimeUtc().AddHours(reader.GetInt32(2)),
                                                                    reader.GetInt64(5), reader.GetInt64(6), reader.GetInt64(7), reader.GetInt64(8), reader.GetInt64(9),
                                                                    reader.GetInt64(10), reader.GetInt64(11), reader.GetInt64(12), reader.GetInt64(13),
                                                                    new Guid(reader.GetString(3)), new Guid(reader.GetString(4)), usergroupID, mailDirection,
                                                                    (MailFilterLicenseTypeRequiredEnum)reader.GetInt32(0)));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (ExceptionLog.Enabled)
                    ExceptionLog.Publish(ex, ExceptionLevelEnum.Error);
            }
            finally
            {
                ReleaseReaderLock();
            }
            return statistics;
        }

        /// <summary>
        /// Gets the users with the most processed, blocked and ignored mails of the days from
        /// startDate to endDate in the direction, of the user group unless it is Guid.Empty (and of
        /// every policy), as the SQL Server provider does: a user's figure is that of the filter
        /// that counted the most, users unknown to Users are named [UNKNOWNDBUSER], and entry n
        /// holds the n-th of each of the three lists. ulong.MaxValue entries means all.
        /// </summary>
        public Statistics.TopMailboxesStatisticsList GetTopMailboxStatistics(DateTime startDate, DateTime endDate, Guid policyGuid, Guid usergroupID, MailDirectionEnum mailDirection, ulong numberOfEntries)
        {
            if (IsValidated == false)
                ValidateDatabase();

            TopMailboxesStatisticsList mailboxes = new TopMailboxesStatisticsList();
            try
            {
                AcquireReaderLock();
                using (SQLiteConnectionEx connection = CreateConnection())
                using (SQLiteCommand cmd = connection.CreateCommand())
                {
                    cmd.Parameters.Add(new SQLiteParameter("@mailDirection", DbType.Int32)).Value = MailDirectionEnumIndexMapper.GetIndex(mailDirection);
                    cmd.Parameters.Add(new SQLiteParameter("@startTime", DbType.Int64)).Value = Conversion.ToFileTimeUtc(startDate);
                    cmd.Parameters.Add(new SQLiteParameter("@endTime", DbType.Int64)).Value = Conversion.ToFileTimeUtc(endDate);
                    cmd.Parameters.Add(new SQLiteParameter("@usergroupID", DbType.String)).Value = Functions.GuidToString(usergroupID);
                    cmd.Parameters.Add(new SQLiteParameter("@policyGUID", DbType.String)).Value = Functions.GuidToString(policyGuid);
                    // LIMIT -1 is no limit
                    cmd.Parameters.Add(new SQLiteParameter("@limit", DbType.Int64)).Value = numberOfEntries == ulong.MaxValue ? -1L : (long)Math.Min(numberOfEntries, long.MaxValue);

                    string[] columns = new string[] { "processed", "blocked", "ignored" };
                    for (int column = 0; column != columns.Length; column++)
                    {
                        cmd.CommandText = "SELECT uniqueID, username, MAX(total) AS total FROM " +
                                          "(SELECT gmUniqueID.guid AS uniqueID, IFNULL(u.username, '[UNKNOWNDBUSER]') AS username, SUM(s." + columns[column] + ") AS total " +
                                          "FROM UserStatistics AS s JOIN GuidMap AS gmUniqueID ON s.uniqueID=gmUniqueID.id LEFT JOIN Users AS u ON gmUniqueID.guid=u.uniqueID " +
                                          "WHERE s.mailDirection=@mailDirection AND s.createTime>=@startTime AND s.createTime<=@endTime" +
                                          (usergroupID != Guid.Empty ? " AND s.usergroupID=(SELECT id FROM GuidMap WHERE guid=@usergroupID)" : string.Empty) +
                                          (policyGuid != Guid.Empty ? " AND s.policyGUID=(SELECT id FROM GuidMap WHERE guid=@policyGUID)" : string.Empty) +
                                          " GROUP BY gmUniqueID.guid, u.username, s.filterGUID) " +
                                          "GROUP BY uniqueID, username ORDER BY total DESC LIMIT @limit;";
                        using (SQLiteDataReaderEx reader = new SQLiteDataReaderEx(cmd.ExecuteReader()))
                        {
                            for (int index = 0; reader.Read(); index++)
                            {
                                if (index == mailboxes.Count)
                                    mailboxes.Add(new TopMailboxesStatistics(Guid.Empty, string.Empty, 0, Guid.Empty, string.Empty, 0, Guid.Empty, string.Empty, 0));
                                TopMailboxesStatistics mailbox = mailboxes[index];
                                Guid mailboxID = new Guid(reader.GetString(0));
                                string username = reader.GetString(1);
                                ulong total = reader.GetUInt64(2);
                                switch (column)
                                {
                                    case 0:
                                        mailbox.ProcessingUniqueID = mailboxID;
                                        mailbox.ProcessingUsername = username;
                                        mailbox.ProcessingTotal = total;
                                        break;
                                    case 1:
                                        mailbox.BlockingUniqueID = mailboxID;
                                        mailbox.BlockingUsername = username;
                                        mailbox.BlockingTotal = total;
                                        break;
                                    default:
                                        mailbox.IgnoringUniqueID = mailboxID;
                                        mailbox.IgnoringUsername = username;
                                        mailbox.IgnoringTotal = total;
                                        break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (ExceptionLog.Enabled)
                    ExceptionLog.Publish(ex, ExceptionLevelEnum.Error);
            }
            finally
            {
                ReleaseReaderLock();
            }
            return mailboxes;
        }

        /// <summary>
        /// Fills the toolbar's counts of all the time in the direction: the totals of all users
        /// and those of the user.
        /// </summary>
        public void GetToolbarUserStatistics<TUserType>(TUserType user, ToolbarUserStatisticsContainer statisticsContainer, MailDirectionEnum mailDirection) where TUserType : IEnterpriseUser
        {
            if (IsValidated == false)
                ValidateDatabase();

            try
            {
                AcquireReaderLock();
                using (SQLiteConnectionEx connection = CreateConnection())
                using (SQLiteCommand cmd = connection.CreateCommand())
                {
                    PeriodStatistics global = GetTotalStatistics(cmd, DateTime.MinValue, DateTime.MaxValue, Guid.Empty, Guid.Empty, Guid.Empty, mailDirection, DateTime.MinValue);
                    PeriodStatistics own = GetTotalStatistics(cmd, DateTime.MinValue, DateTime.MaxValue, Guid.Empty, Guid.Empty, user.UniqueID, mailDirection, DateTime.MinValue);
                    statisticsContainer.GlobalProcessed = (ulong)global.Processed;
                    statisticsContainer.GlobalBlocked = (ulong)global.Blocked;
                    statisticsContainer.GlobalIgnored = (ulong)global.Ignored;
                    statisticsContainer.UserProcessed = (ulong)own.Processed;
                    statisticsContainer.UserBlocked = (ulong)own.Blocked;
                    statisticsContainer.UserIgnored = (ulong)own.Ignored;
                }
            }
            catch (Exception ex)
            {
                if (ExceptionLog.Enabled)
                    ExceptionLog.Publish(ex);
            }
            finally
            {
                ReleaseReaderLock();
            }
        }

        /// <summary>
        /// The database keeps no log messages (as the SQL Server provider).
        /// </summary>
        public void AddLogMessage(DatabaseLogTypeEnum type, DatabaseLogLevelEnum level, string message, Guid userID)
        {
        }

        public void ClearLogMessages(DatabaseLogTypeEnum type, DatabaseLogLevelEnum level)
        {
        }

        /// <summary>
        /// The run-once steps 26 and 27 have nothing to do in the database (as in the SQL Server
        /// provider); the others are not known here.
        /// </summary>
        public virtual bool PerformRunOnceAction(int runOnceNumber, object data)
        {
            return runOnceNumber == 26 || runOnceNumber == 27;
        }

        #endregion

        #region IPluginPellalor common Members

        /// <summary>
        /// Retrieves the settings for the plugin. Always null here.
        /// </summary>
        public ISettings GetSettings()
        {
            return null;
        }

        public void SetSettings(ISettings settings)
        {
        }

        #endregion

        #region Inner workings

        /// <summary>
        /// Gets the GuidMap number of a GUID, looked up once per call of IncrementStatistics.
        /// </summary>
        private static long GetGuidMapId(Guid guid, SQLiteConnection connection, Dictionary<Guid, long> guidMapIDs)
        {
            long id;
            if (!guidMapIDs.TryGetValue(guid, out id))
                guidMapIDs.Add(guid, id = GetGuidMapId(guid, connection));
            return id;
        }

        /// <summary>
        /// Sets the command's parameters and gives the WHERE clause of the statistics rows s of the
        /// hours from startDate to endDate (DateTime.MinValue and MaxValue leave that side open),
        /// of the user group, policy and user unless they are Guid.Empty, and of the direction
        /// unless it is InboundOrOutboundOrInternalMail.
        /// </summary>
        private static string GetStatisticsCondition(SQLiteCommand cmd, DateTime startDate, DateTime endDate, Guid usergroupID, Guid policyGUID, Guid uniqueID, MailDirectionEnum mailDirection)
        {
            cmd.Parameters.Clear();
            List<string> conditions = new List<string>();
            if (startDate != DateTime.MinValue)
            {
                conditions.Add("((s.createTime=@startDay AND s.hour>=@startHour) OR s.createTime>@startDay)");
                cmd.Parameters.Add(new SQLiteParameter("@startDay", DbType.Int64)).Value = Conversion.ToFileTimeUtc(new DateTime(startDate.Year, startDate.Month, startDate.Day));
                cmd.Parameters.Add(new SQLiteParameter("@startHour", DbType.Int32)).Value = startDate.Hour;
            }
            if (endDate != DateTime.MaxValue)
            {
                conditions.Add("((s.createTime=@endDay AND s.hour<=@endHour) OR s.createTime<@endDay)");
                cmd.Parameters.Add(new SQLiteParameter("@endDay", DbType.Int64)).Value = Conversion.ToFileTimeUtc(new DateTime(endDate.Year, endDate.Month, endDate.Day));
                cmd.Parameters.Add(new SQLiteParameter("@endHour", DbType.Int32)).Value = endDate.Hour;
            }
            if (usergroupID != Guid.Empty)
            {
                conditions.Add("s.usergroupID=(SELECT id FROM GuidMap WHERE guid=@usergroupID)");
                cmd.Parameters.Add(new SQLiteParameter("@usergroupID", DbType.String)).Value = Functions.GuidToString(usergroupID);
            }
            if (policyGUID != Guid.Empty)
            {
                conditions.Add("s.policyGUID=(SELECT id FROM GuidMap WHERE guid=@policyGUID)");
                cmd.Parameters.Add(new SQLiteParameter("@policyGUID", DbType.String)).Value = Functions.GuidToString(policyGUID);
            }
            if (uniqueID != Guid.Empty)
            {
                conditions.Add("s.uniqueID=(SELECT id FROM GuidMap WHERE guid=@uniqueID)");
                cmd.Parameters.Add(new SQLiteParameter("@uniqueID", DbType.String)).Value = Functions.GuidToString(uniqueID);
            }
            if (mailDirection != MailDirectionEnum.InboundOrOutboundOrInternalMail)
            {
                conditions.Add("s.mailDirection=@mailDirection");
                cmd.Parameters.Add(new SQLiteParameter("@mailDirection", DbType.Int32)).Value = MailDirectionEnumIndexMapper.GetIndex(mailDirection);
            }
            return conditions.Count == 0 ? string.Empty : " WHERE " + string.Join(" AND ", conditions.ToArray());
        }

        /// <summary>
        /// Gets the totals of the rows that GetStatisticsCondition selects (of UserStatistics when
        /// a user is given) as a row of no filter and no policy: processed is the highest count of
        /// a filter and policy, for each mail passes the first filter; the other counts are the
        /// sums of all filters.
        /// </summary>
        private static PeriodStatistics GetTotalStatistics(SQLiteCommand cmd, DateTime startDate, DateTime endDate, Guid usergroupID, Guid policyGUID, Guid uniqueID, MailDirectionEnum mailDirection, DateTime timeStamp)
        {
            cmd.CommandText = "SELECT IFNULL(MAX(processed), 0), IFNULL(SUM(blocked), 0), IFNULL(SUM(ignored), 0), IFNULL(SUM(whitelisted), 0), IFNULL(SUM(blacklisted), 0), " +
                              "IFNULL(SUM(userBlocked), 0), IFNULL(SUM(userUnBlocked), 0), IFNULL(SUM(userWhitelisted), 0), IFNULL(SUM(userBlacklisted), 0) FROM " +
                              "(SELECT SUM(s.processed) AS processed, SUM(s.blocked) AS blocked, SUM(s.ignored) AS ignored, SUM(s.whitelisted) AS whitelisted, SUM(s.blacklisted) AS blacklisted, " +
                              "SUM(s.userBlocked) AS userBlocked, SUM(s.userUnBlocked) AS userUnBlocked, SUM(s.userWhitelisted) AS userWhitelisted, SUM(s.userBlacklisted) AS userBlacklisted " +
                              "FROM " + (uniqueID == Guid.Empty ? "Statistics" : "UserStatistics") + " AS s" +
                              GetStatisticsCondition(cmd, startDate, endDate, usergroupID, policyGUID, uniqueID, mailDirection) +
                              " GROUP BY s.filterGUID, s.policyGUID);";
            using (SQLiteDataReaderEx reader = new SQLiteDataReaderEx(cmd.ExecuteReader()))
            {
                reader.Read();
                return new PeriodStatistics(timeStamp, reader.GetInt64(0), reader.GetInt64(1), reader.GetInt64(2), reader.GetInt64(3), reader.GetInt64(4),
                                            reader.GetInt64(5), reader.GetInt64(6), reader.GetInt64(7), reader.GetInt64(8),
                                            Guid.Empty, Guid.Empty, usergroupID, mailDirection, MailFilterLicenseTypeRequiredEnum.Normal);
            }
        }

        /// <summary>
        /// Folds the statistics rows of the days more than 32 days ago into one row per filter,
        /// user group, policy, processing server, direction and licence type (and user), of day 0
        /// and hour 0, as the SQL Server provider does: the totals keep counting them, the periods
        /// no longer show them.
        /// </summary>
        private void ArchiveStatistics()
        {
            try
            {
                AcquireWriterLock();
                using (SQLiteConnectionEx connection = CreateConnection())
                using (SQLiteTransaction transaction = connection.BeginTransaction())
                using (SQLiteCommand cmd = connection.CreateCommand())
                {
                    cmd.Parameters.Add(new SQLiteParameter("@archiveTime", DbType.Int64)).Value = Conversion.ToFileTimeUtc(DateTime.Today.AddDays(-32));
                    const string counters = "processed, blocked, ignored, userBlocked, userUnBlocked, whitelisted, blacklisted, userWhitelisted, userBlacklisted";
                    const string sums = "SUM(processed), SUM(blocked), SUM(ignored), SUM(userBlocked), SUM(userUnBlocked), SUM(whitelisted), SUM(blacklisted), SUM(userWhitelisted), SUM(userBlacklisted)";
                    foreach (string table in new string[] { "Statistics", "UserStatistics" })
                    {
                        string keys = (table == "UserStatistics" ? "uniqueID, " : string.Empty) + "filterGUID, usergroupID, policyGUID, processingServerID, mailDirection, licenseType";
                        foreach (string statement in new string[]
                                                     {
                                                         "CREATE TEMP TABLE ArchivedStatistics AS SELECT " + keys + ", " + sums + " FROM " + table + " WHERE createTime<@archiveTime GROUP BY " + keys + ";",
                                                         "DELETE FROM " + table + " WHERE createTime<@archiveTime;",
                                                         "INSERT INTO " + table + " (createTime, hour, " + keys + ", " + counters + ") SELECT 0, 0, * FROM ArchivedStatistics;",
                                                         "DROP TABLE ArchivedStatistics;"
                                                     })
                        {
                            cmd.CommandText = statement;
                            cmd.ExecuteNonQuery();
                        }
                    }
                    transaction.Commit();
                }
            }
            catch (Exception ex)
            {
                if (ExceptionLog.Enabled)
                    ExceptionLog.Publish(ex);
            }
            finally
            {
                ReleaseWriterLock();
            }
        }

        /// <summary>
        /// The existing pair is deleted first, so the insert replaces the value.
        /// </summary>
        private static void SetConfigurationValue(string key, string name, object value, SQLiteCommand cmd)
        {
            byte[] buffer = ObjectSerializer.SerializeObjectToBytes(value);

            cmd.Parameters.Clear();
            cmd.Parameters.Add(new SQLiteParameter("@key", DbType.String)).Value = key;
            cmd.Parameters.Add(new SQLiteParameter("@name", DbType.String)).Value = name;
            cmd.CommandText = "DELETE FROM Configuration WHERE regkey=@key AND name=@name;";
            cmd.ExecuteNonQuery();

            cmd.Parameters.Add(new SQLiteParameter("@length", DbType.Int32)).Value = buffer.Length;
            cmd.Parameters.Add(new SQLiteParameter("@value", DbType.Binary)).Value = buffer;
            cmd.CommandText = "INSERT INTO Configuration (regkey, name, length, value) VALUES (@key, @name, @length, @value);";
            cmd.ExecuteNonQuery();
        }

        private static object GetConfigurationValue(string key, string name, SQLiteCommand cmd)
        {
            cmd.Parameters.Clear();
            cmd.Parameters.Add(new SQLiteParameter("@key", DbType.String)).Value = key;
            cmd.Parameters.Add(new SQLiteParameter("@name", DbType.String)).Value = name;
            cmd.CommandText = "SELECT value FROM Configuration WHERE regkey=@key AND name=@name;";
            using (SQLiteDataReaderEx reader = new SQLiteDataReaderEx(cmd.ExecuteReader()))
            {
                // With no matching row null is returned; callers treat null as "not set".
                byte[] buffer = reader.Read() ? ReadValue(reader, 0) : null;
                return buffer == null ? null : ObjectDeserializer.DeserializeObject(buffer);
            }
        }

        private static byte[] ReadValue(SQLiteDataReaderEx reader, int ordinal)
        {
            if (reader.IsDBNull(ordinal))
                return null;
            long length = reader.GetBytes(ordinal, 0, null, 0, 0);
            byte[] buffer = new byte[length];
            reader.GetBytes(ordinal, 0, buffer, 0, (int)length);
            return buffer;
        }

        #endregion
    }
}
