using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Data.Common;
using System.Reflection;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Threading;

namespace PellaLor.Common.Data.SqlServer
{
    /// <summary>
    /// A parent class of all SQL Server data providers: it keeps the connection string and the
    /// kind of the server, creates the provider's tables (named with TablePrefix) from its
    /// structure and data resources on first use, and copies the tables to another database when
    /// the database type is converted.
    /// </summary>
    public abstract class BasicDataProvider : IDatabaseObject
    {
        private readonly SqlServerTypeEnum _sqlServerType;
        private readonly IReaderWriterLock _syncObject = new MonitorReaderWriterLock();
        private readonly List<DatabaseResource> _databaseResources = new List<DatabaseResource>();
        private string _defaultConnectionString;
        private volatile bool _isValidated;

        /// <summary>
        /// Tables that ConvertTo does not copy, because the provider copied them itself.
        /// </summary>
        protected readonly List<string> _databaseConversionDisregardConvertingTheseTables = new List<string>();

        #region Construction

        /// <param name="sqlServerType">The kind of SQL Server the provider works with.</param>
        protected BasicDataProvider(SqlServerTypeEnum sqlServerType)
        {
            _sqlServerType = sqlServerType;
        }

        ~BasicDataProvider()
        {
            Dispose(false);
        }

        #endregion

        #region Properties

        public SqlServerTypeEnum SqlServerType
        {
            get { return _sqlServerType; }
        }

        /// <summary>
        /// Formats the providers' statements culture-invariantly (the numbers they write into SQL).
        /// </summary>
        protected static StringFormatter StringFormatter
        {
            get { return StringFormatter.SharedInstance; }
        }

        /// <summary>
        /// The connection string of the database.
        /// </summary>
        public string DefaultConnectionString
        {
            get { return _defaultConnectionString; }
            set { _defaultConnectionString = value; }
        }

        /// <summary>
        /// The prefix of the provider's table names, so several providers can share one database.
        /// </summary>
        public virtual string TablePrefix
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// The lock that serializes the work on the database.
        /// </summary>
        public IReaderWriterLock SyncObject
        {
            get { return _syncObject; }
        }

        public bool IsValidated
        {
            get { return _isValidated; }
        }

        public abstract bool IsSupportedBySolution { get; }

        public abstract string DatabaseLogicalName { get; }

        public virtual DatabaseTypeEnum DatabaseType
        {
            get { return DatabaseTypeEnum.SQLServer; }
        }

        /// <summary>
        /// A SQL Server database can be shared by the servers of a cluster.
        /// </summary>
        public virtual bool IsDistributed
        {
            get { return true; }
        }

        #endregion

        #region Database structure

        /// <summary>
        /// Adds the embedded structure (DBStructure.xml) and data (DBData.xml) resources that
        /// ValidateDatabase creates the tables from.
        /// </summary>
        protected void AddDatabaseResource(string structureResource, string dataResource, Assembly assembly)
        {
            _databaseResources.Add(new DatabaseResource(structureResource, dataResource, assembly));
            _isValidated = false;
        }

        /// <summary>
        /// Creates the missing tables (named TablePrefix + name, with their indexes) and columns of
        /// the structure resources, and runs the data queries of a resource whose tables were
        /// created.
        /// </summary>
        /// <returns>True if the database matches the structure.</returns>
        public virtual bool ValidateDatabase()
        {
            if (_isValidated)
                return true;

            using (new ReaderWriterLockManager(_syncObject, ReaderWriterLockTypeEnum.WriterLock))
            {
                if (_isValidated)
                    return true;
                try
                {
                    using (SqlServerConnection connection = CreateConnection())
                    using (DbTransaction transaction = connection.BeginTransaction())
                    using (SqlServerCommand command = new SqlServerCommand(connection))
                    {
                        command.Transaction = transaction;
                        foreach (DatabaseResource resource in _databaseResources)
                        {
                            bool created = false;
                            foreach (DatabaseTableSchema table in resource.Tables)
                            {
                                string tableName = TablePrefix + table.Name;
                                List<string> existingColumns = GetColumnNames(command, tableName);
                                if (existingColumns.Count == 0)
                                {
                                    DatabaseTableSchema prefixedTable = new DatabaseTableSchema(tableName, table.InitSql);
                                    prefixedTable.Columns.AddRange(table.Columns);
                                    foreach (KeyValuePair<string, string[]> index in table.Indexes)
                                        prefixedTable.Indexes.Add(new KeyValuePair<string, string[]>(TablePrefix + index.Key, index.Value));
                                    PrepareCommandForExecute(prefixedTable.GetCreateSql(), string.Empty, connection, command);
                                    command.ExecuteNonQuery();
                                    if (!string.IsNullOrEmpty(table.InitSql))
                                    {
                                        PrepareCommandForExecute(table.InitSql, string.Empty, connection, command);
                                        command.ExecuteNonQuery();
                                    }
                                    created = true;
                                    continue;
                                }
                                foreach (KeyValuePair<string, string> column in table.Columns)
                                {
                                    if (!existingColumns.Exists(name => Functions.StringCompareIgnoreCase(name, column.Key)))
                                    {
                                        PrepareCommandForExecute("ALTER TABLE [" + tableName + "] ADD " + column.Key + " " + column.Value + ";", string.Empty, connection, command);
                                        command.ExecuteNonQuery();
                                    }
                                }
                            }
                            if (created)
                            {
                                foreach (string query in resource.Queries)
                                {
                                    PrepareCommandForExecute(query, string.Empty, connection, command);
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
            }
            return _isValidated;
        }

        private static List<string> GetColumnNames(SqlServerCommand command, string tableName)
        {
            List<string> columns = new List<string>();
            command.Parameters.Clear();
            command.CommandText = "SELECT COLUMN_NAME FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME=@tableName;";
            SqlServerParameter param = new SqlServerParameter("@tableName", SqlDbType.NVarChar, 128, command.SqlServerType);
            param.Value = tableName;
            command.Parameters.Add(param);
            using (DbDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                    columns.Add(reader.GetString(0));
            }
            return columns;
        }

        #endregion

        #region Connection

        /// <summary>
        /// Opens a new connection to the database.
        /// </summary>
        protected SqlServerConnection CreateConnection()
        {
            SqlServerConnection connection = new SqlServerConnection(DefaultConnectionString, _sqlServerType);
            connection.Open();
            return connection;
        }

        /// <summary>
        /// Prepares the command to run a statement on the connection: the statement replaces the
        /// previous one and its parameters. For MSDE, msdeSql is run instead when it is given.
        /// </summary>
        /// <param name="sql">The statement.</param>
        /// <param name="msdeSql">The statement for MSDE, where it differs; empty otherwise.</param>
        /// <param name="connection">The connection to run it on.</param>
        /// <param name="command">The command to prepare.</param>
        protected void PrepareCommandForExecute(string sql, string msdeSql, SqlServerConnection connection, SqlServerCommand command)
        {
            if (command.Connection != connection)
                command.Connection = connection;
            command.CommandType = CommandType.Text;
            command.Parameters.Clear();
            command.CommandText = _sqlServerType == SqlServerTypeEnum.MSDE && !string.IsNullOrEmpty(msdeSql) ? msdeSql : sql;
        }

        /// <summary>
        /// Determines whether a value read from the database is missing (null or DBNull).
        /// </summary>
        protected static bool IsDbNull(object value)
        {
            return value == null || value == DBNull.Value;
        }

        #endregion

        #region IDatabaseObject

        /// <summary>
        /// Copies every table of the structure resources, except those the provider copied
        /// itself, to the destination database.
        /// </summary>
        public virtual bool ConvertTo(IDatabaseObject destinationDb)
        {
            if (!IsValidated)
                ValidateDatabase();

            bool success = true;
            using (new ReaderWriterLockManager(_syncObject, ReaderWriterLockTypeEnum.ReaderLock))
            {
                try
                {
                    using (SqlServerConnection connection = CreateConnection())
                    using (SqlServerCommand command = new SqlServerCommand(connection))
                    {
                        foreach (DatabaseResource resource in _databaseResources)
                        {
                            foreach (DatabaseTableSchema table in resource.Tables)
                            {
                                if (_databaseConversionDisregardConvertingTheseTables.Exists(name => Functions.StringCompareIgnoreCase(name, table.Name)))
                                    continue;

                                List<string> columnNames = new List<string>();
                                List<object[]> rows = new List<object[]>();
                                PrepareCommandForExecute("SELECT * FROM [" + TablePrefix + table.Name + "];", string.Empty, connection, command);
                                using (DbDataReader reader = command.ExecuteReader())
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
            }
            return success;
        }

        /// <summary>
        /// Writes the rows into the table (TablePrefix + tableName), in one transaction. On the
        /// first iteration the table is emptied first.
        /// </summary>
        public virtual bool SetRecords(DatabaseTypeEnum sourceDbType, string tableName, List<string> columnNames, List<object[]> rows, DatabaseConversionIterationEnum iterationStatus)
        {
            if (!IsValidated)
                ValidateDatabase();

            bool success = true;
            using (new ReaderWriterLockManager(_syncObject, ReaderWriterLockTypeEnum.WriterLock))
            {
                try
                {
                    using (SqlServerConnection connection = CreateConnection())
                    using (DbTransaction transaction = connection.BeginTransaction())
                    using (SqlServerCommand command = new SqlServerCommand(connection))
                    {
                        command.Transaction = transaction;
                        string qTableName = "[" + TablePrefix + tableName + "]";
                        if (iterationStatus == DatabaseConversionIterationEnum.First)
                        {
                            PrepareCommandForExecute("DELETE FROM " + qTableName + ";", string.Empty, connection, command);
                            command.ExecuteNonQuery();
                        }

                        string[] parameterNames = new string[columnNames.Count];
                        for (int i = 0; i != columnNames.Count; i++)
                            parameterNames[i] = "@p" + i;
                        string sql = "INSERT INTO " + qTableName + " (" + string.Join(", ", columnNames.ToArray()) + ") VALUES (" + string.Join(", ", parameterNames) + ");";

                        foreach (object[] row in rows)
                        {
                            PrepareCommandForExecute(sql, string.Empty, connection, command);
                            for (int i = 0; i != parameterNames.Length; i++)
                                command.Parameters.Add(new SqlServerParameter(parameterNames[i], row[i] ?? DBNull.Value, connection));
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
