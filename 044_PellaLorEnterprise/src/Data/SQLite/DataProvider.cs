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
using PellaLor.Common.UserDirectory;
using PellaLor.Enterprise.Diagnostics;
using PellaLor.Enterprise.UserDirectory;
using PellaLor.Enterprise.UserDirectory.DatabaseDirectory;

namespace PellaLor.Enterprise.Data.SQLite
{
    /// <summary>
    /// A parent class of the SQLite data providers of the products: the key/value configuration
    /// store, the solution settings, the licence core logins and the cluster state, kept in a
    /// SQLite file in the default database folder. The SQLite counterpart of
    /// PellaLor.Common.Data.SqlServer.SqlServerDataProvider.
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
        /// Not written yet for SQLite: the statistics tables' counting, archiving and queries
        /// (the SQL Server provider's ArchiveStatistics and stub).
        /// </summary>
        public void IncrementStatistics(IStatisticsContainer statContainer)
        {
            IncrementStatistics(new IStatisticsContainer[] { statContainer });
        }

        public void IncrementStatistics(IStatisticsContainer[] statContainer)
        {
            throw new NotSupportedException("The SQLite statistics are not written yet.");
        }

        public Statistics.PeriodStatisticsList GetPeriodStatistics(DateTime startDate, DateTime endDate, Guid usergroupID, Guid policyGUID, Guid uniqueID, MailDirectionEnum mailDirection)
        {
            throw new NotSupportedException("The SQLite statistics are not written yet.");
        }

        public Statistics.TopMailboxesStatisticsList GetTopMailboxStatistics(DateTime startDate, DateTime endDate, Guid policyGuid, Guid usergroupID, MailDirectionEnum mailDirection, ulong numberOfEntries)
        {
            throw new NotSupportedException("The SQLite statistics are not written yet.");
        }

        public void GetToolbarUserStatistics<TUserType>(TUserType user, ToolbarUserStatisticsContainer statisticsContainer, MailDirectionEnum mailDirection) where TUserType : IEnterpriseUser
        {
            throw new NotSupportedException("The SQLite statistics are not written yet.");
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
