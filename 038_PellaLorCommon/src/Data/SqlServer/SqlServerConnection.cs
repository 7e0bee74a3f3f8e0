using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;

namespace PellaLor.Common.Data.SqlServer
{
    /// <summary>
    /// A connection to a SQL Server database of the given kind, handing the work on to
    /// System.Data.SqlClient.
    /// </summary>
    public sealed class SqlServerConnection : DbConnection
    {
        private readonly SqlServerTypeEnum _sqlServerType;
        private readonly SqlConnection _sqlConnection;

        public SqlServerConnection(string connectionString, SqlServerTypeEnum sqlServerType)
        {
            _sqlServerType = sqlServerType;
            switch (sqlServerType)
            {
                case SqlServerTypeEnum.SqlServer:
                    _sqlConnection = new SqlConnection(connectionString);
                    break;
                default:
                    throw new NotSupportedException();
            }
        }

        public SqlServerTypeEnum SqlServerType
        {
            get { return _sqlServerType; }
        }

        internal SqlConnection WrappedConnection
        {
            get { return _sqlConnection; }
        }

        public override string ConnectionString
        {
            get { return _sqlConnection.ConnectionString; }
            set { _sqlConnection.ConnectionString = value; }
        }

        public override string Database
        {
            get { return _sqlConnection.Database; }
        }

        public override string DataSource
        {
            get { return _sqlConnection.DataSource; }
        }

        public override string ServerVersion
        {
            get { return _sqlConnection.ServerVersion; }
        }

        public override ConnectionState State
        {
            get { return _sqlConnection.State; }
        }

        public override void ChangeDatabase(string databaseName)
        {
            _sqlConnection.ChangeDatabase(databaseName);
        }

        public override void Open()
        {
            _sqlConnection.Open();
        }

        public override void Close()
        {
            _sqlConnection.Close();
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            return new SqlServerTransaction(this, _sqlConnection.BeginTransaction(isolationLevel));
        }

        protected override DbCommand CreateDbCommand()
        {
            return new SqlServerCommand(this);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _sqlConnection.Dispose();
            base.Dispose(disposing);
        }
    }
}
