using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;
using System.Reflection;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Threading;

namespace PellaLor.Common.Data.SQLite
{
    /// <summary>
    /// A parent class of all SQLite data providers: it keeps the connection string of the
    /// database file, creates the database from the structure and data resources of the
    /// provider on first use, serializes the writers and copies the tables to another database
    /// when the database type is converted.
    /// </summary>
    public abstract class BasicDataProvider : IDatabaseObject
    {
        /// <summary>
        /// The connection parameters every SQLite database of the product opens with, appended to
        /// "Data Source=file;".
        /// </summary>
        public const string DEFAULT_CONNECTION_PARAMETERS = "Version=3;Default Timeout=30;";

        private readonly IReaderWriterLock _syncObject = new MonitorReaderWriterLock();
        private readonly List<DatabaseResource> _databaseResources = new List<DatabaseResource>();
        private string _defaultConnectionString;
        private volatile bool _isValidated;

        /// <summary>
        /// The column types of the table that SetRecords fills next. A provider sets it for its
        /// tables before it hands them on to BasicDataProvider.SetRecords; columns it does not
        /// name are bound by the type of their values.
        /// </summary>
        protected Dictionary<string, DbType> _destinationColumnDefinition;

        /// <summary>
        /// Tables that ConvertTo does not copy, because the provider copied them itself.
        /// </summary>
        protected readonly List<string> _databaseConversionDisregardConvertingTheseTables = new List<string>();

        #region Construction

        protected BasicDataProvider()
        {
        }

        ~BasicDataProvider()
        {
            Dispose(false);
        }

        #endregion

        #region Properties

        /// <summary>
        /// The connection string of the database, "Data Source=file;" + DEFAULT_CONNECTION_PARAMETERS.
        /// </summary>
        public virtual string DefaultConnectionString
        {
            get { return _defaultConnectionString; }
            set { _defaultConnectionString = value; }
        }

        /// <summary>
        /// The lock that serializes the work on the database.
        /// </summary>
        public IReaderWriterLock SyncObject
        {
            get { return _syncObject; }
        }

        /// <summary>
        /// Determines whether the database was created or checked against the structure resources.
        /// </summary>
        public bool IsValidated
        {
            get { return _isValidated; }
        }

        public abstract bool IsSupportedBySolution { get; }

        public abstract string DatabaseLogicalName { get; }

        public virtual DatabaseTypeEnum DatabaseType
        {
            get { return DatabaseTypeEnum.SQLite; }
        }

        /// <summary>
        /// A SQLite database file belongs to one server, so it is not distributed.
        /// </summary>
        public virtual bool IsDistributed
        {
            get { return false; }
        }

        #endregion

        #region Database structure

        /// <summary>
        /// Adds the embedded structure (DBStructure.xml) and data (DBData.xml) resources that
        /// ValidateDatabase creates the database from.
        /// </summary>
        /// <param name="structureResource">The name of the structure resource.</param>
        /// <param name="dataResource">The name of the data resource.</param>
        /// <param name="assembly">The assembly that embeds them.</param>
        protected void AddDatabaseResource(string structureResource, string dataResource, Assembly assembly)
        {
            _databaseResources.Add(new DatabaseResource(structureResource, dataResource, assembly));
            // A new resource may name tables the database does not have yet.
            _isValidated = false;
        }

        /// <summary>
        /// Creates the missing tables (with their indexes) and columns of the structure resources
        /// in the database, and runs the data queries of a resource whose tables were created.
        /// </summary>
        /// <returns>True if the database matches the structure.</returns>
        public virtual bool ValidateDatabase()
        {
            if (_isValidated)
                return true;

            AcquireWriterLock();
            try
            {
                if (_isValidated)
                    return true;

                EnsureDatabaseDirectoryExists();
                using (SQLiteConnectionEx connection = CreateConnection())
                using (SQLiteTransaction transaction = connection.BeginTransaction())
                using (SQLiteCommand command = connection.CreateCommand())
                {
                    foreach (DatabaseResource resource in _databaseResources)
                    {
                        bool created = false;
                        foreach (DatabaseTableSchema table in resource.Tables)
                        {
                            List<string> existingColumns = GetColumnNames(command, table.Name);
                            if (existingColumns.Count == 0)
                            {
                                command.CommandText = table.GetCreateSql();
                                command.ExecuteNonQuery();
                                if (!string.IsNullOrEmpty(table.InitSql))
                                {
                                    command.CommandText = table.InitSql;
                                    command.ExecuteNonQuery();
                                }
                                created = true;
                                continue;
                            }
                            foreach (KeyValuePair<string, string> column in table.Columns)
                            {
                                if (!existingColumns.Exists(name => Functions.StringCompareIgnoreCase(name, column.Key)))
                                {
                                    command.CommandText = "ALTER TABLE " + table.Name + " ADD COLUMN " + column.Key + " " + column.Value + ";";
                                    command.ExecuteNonQuery();
                                }
                            }
                        }
                        if (created)
                        {
                            foreach (string query in resource.Queries)
                            {
                                command.CommandText = query;
                                command.ExecuteNonQuery();
                            }
                        }
                    }
                    transaction.Commit();
                }
                _isValidated = true;
            }
            catch (Exception ex)
            {
                if (ExceptionLog.Enabled)
                {
                    NameValueCollection extraInfo = new NameValueCollection();
                    extraInfo.Add("Database", DatabaseLogicalName);
                    ExceptionLog.Publish(ex, ExceptionLevelEnum.Error, extraInfo);
                }
            }
            finally
            {
                ReleaseWriterLock();
            }
            return _isValidated;
        }

        private static List<string> GetColumnNames(SQLiteCommand command, string tableName)
        {
            List<string> columns = new List<string>();
            command.CommandText = "PRAGMA table_info(" + tableName + ");";
            using (SQLiteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                    columns.Add(Convert.ToString(reader["name"]));
            }
            return columns;
        }

        private void EnsureDatabaseDirectoryExists()
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
            builder.ConnectionString = DefaultConnectionString;
            object dataSource;
            if (builder.TryGetValue("Data Source", out dataSource))
            {
                string directory = Path.GetDirectoryName(Convert.ToString(dataSource));
                if (!string.IsNullOrEmpty(directory))
                    Directory.CreateDirectory(directory);
            }
        }

        #endregion

        #region Connection and locks

        /// <summary>
        /// Opens a new connection to the database.
        /// </summary>
        protected SQLiteConnectionEx CreateConnection()
        {
            return new SQLiteConnectionEx(DefaultConnectionString);
        }

        protected void AcquireWriterLock()
        {
            _syncObject.AcquireWriterLock();
        }

        protected void ReleaseWriterLock()
        {
            _syncObject.ReleaseWriterLock();
        }

        protected void AcquireReaderLock()
        {
            _syncObject.AcquireReaderLock();
        }

        protected void ReleaseReaderLock()
        {
            _syncObject.ReleaseReaderLock();
        }

        /// <summary>
        /// Determines whether a value read from the database is missing (null or DBNull).
        /// </summary>
        protected static bool IsDbNull(object value)
        {
            return value == null || value == DBNull.Value;
        }

        #endregion

        #region Compacting

        /// <summary>
        /// Rebuilds the database file, so the space of deleted rows is given back.
        /// </summary>
        public virtual void Compact()
        {
            if (!IsValidated)
                ValidateDatabase();

            AcquireWriterLock();
            try
            {
                using (SQLiteConnectionEx connection = CreateConnection())
                using (SQLiteCommand command = connection.CreateCommand())
                {
                    command.CommandText = "VACUUM;";
                    command.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                if (ExceptionLog.Enabled)
                    ExceptionLog.Publish(ex, ExceptionLevelEnum.Warning);
            }
            finally
            {
                ReleaseWriterLock();
            }
        }

        #endregion

        #region IDatabaseObject

        /// <summary>
        /// Copies every table of the structure resources, except those the provider copied
        /// itself, to the destination database.
        /// </summary>
        /// <param name="destinationDb">The database to copy the content to.</param>
        /// <returns>True if every table was copied.</returns>
        public virtual bool ConvertTo(IDatabaseObject destinationDb)
        {
            if (!IsValidated)
                ValidateDatabase();

            bool success = true;
            AcquireReaderLock();
            try
            {
                using (SQLiteConnectionEx connection = CreateConnection())
                using (SQLiteCommand command = connection.CreateCommand())
                {
                    foreach (DatabaseResource resource in _databaseResources)
                    {
                        foreach (DatabaseTableSchema table in resource.Tables)
                        {
                            if (_databaseConversionDisregardConvertingTheseTables.Exists(name => Functions.StringCompareIgnoreCase(name, table.Name)))
                                continue;

                            List<string> columnNames = new List<string>();
                            List<object[]> rows = new List<object[]>();
                            command.CommandText = "SELECT * FROM " + table.Name + ";";
                            using (SQLiteDataReader reader = command.ExecuteReader())
                            {
                                for (int i = 0; i != reader.FieldCount; i++)
                                    columnNames.Add(reader.GetName(i));
                                while (reader.Read())
                                {
                                    object[] row = new object[reader.FieldCount];
                                    reader.GetValues(row);
                                    rows.Add(row);
                                }
                            }
                            if (!destinationDb.SetRecords(DatabaseType, table.Name, columnNames, rows, DatabaseConversionIterationEnum.First))
                                success = false;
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
            return success;
        }

        /// <summary>
        /// Writes the rows into the table, in one transaction. On the first iteration the table
        /// is emptied first. The columns are bound with the types of _destinationColumnDefinition,
        /// which is cleared afterwards.
        /// </summary>
        public virtual bool SetRecords(DatabaseTypeEnum sourceDbType, string tableName, List<string> columnNames, List<object[]> rows, DatabaseConversionIterationEnum iterationStatus)
        {
            if (!IsValidated)
                ValidateDatabase();

            bool success = true;
            AcquireWriterLock();
            try
            {
                using (SQLiteConnectionEx connection = CreateConnection())
                using (SQLiteTransaction transaction = connection.BeginTransaction())
                using (SQLiteCommand command = connection.CreateCommand())
                {
                    if (iterationStatus == DatabaseConversionIterationEnum.First)
                    {
                        command.CommandText = "DELETE FROM " + tableName + ";";
                        command.ExecuteNonQuery();
                    }

                    string[] parameterNames = new string[columnNames.Count];
                    for (int i = 0; i != columnNames.Count; i++)
                    {
                        parameterNames[i] = "@p" + i;
                        DbType type;
                        if (_destinationColumnDefinition == null || !_destinationColumnDefinition.TryGetValue(columnNames[i], out type))
                            type = DbType.Object;
                        command.Parameters.Add(new SQLiteParameter(parameterNames[i], type));
                    }
                    command.CommandText = "INSERT INTO " + tableName + " (" + string.Join(", ", columnNames.ToArray()) + ") VALUES (" + string.Join(", ", parameterNames) + ");";

                    foreach (object[] row in rows)
                    {
                        for (int i = 0; i != parameterNames.Length; i++)
                            command.Parameters[i].Value = row[i];
                        command.ExecuteNonQuery();
                    }
                    transaction.Commit();
                }
            }
            catch (Exception ex)
            {
                if (ExceptionLog.Enabled)
                {
                    NameValueCollection extraInfo = new NameValueCollection();
                    extraInfo.Add("Table", tableName);
                    ExceptionLog.Publish(ex, ExceptionLevelEnum.Error, extraInfo);
                }
                success = false;
            }
            finally
            {
                _destinationColumnDefinition = null;
                ReleaseWriterLock();
            }
            return success;
        }

        #endregion

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
                _syncObject.Dispose();
        }

        #endregion
    }
}
