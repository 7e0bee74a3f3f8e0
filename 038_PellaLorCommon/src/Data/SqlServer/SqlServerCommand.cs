using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;

namespace PellaLor.Common.Data.SqlServer
{
    /// <summary>
    /// A statement run on a SqlServerConnection; its readers are SqlServerDataReader and its
    /// parameters SqlServerParameter.
    /// </summary>
    public sealed class SqlServerCommand : DbCommand
    {
        private readonly SqlServerTypeEnum _sqlServerType;
        private readonly SqlCommand _sqlCommand;
        private readonly SqlServerParameterCollection _parameters;
        private SqlServerConnection _connection;
        private SqlServerTransaction _transaction;

        public SqlServerCommand(SqlServerConnection connection)
        {
            _sqlServerType = connection.SqlServerType;
            _sqlCommand = new SqlCommand();
            _parameters = new SqlServerParameterCollection(_sqlCommand.Parameters);
            Connection = connection;
        }

        public SqlServerTypeEnum SqlServerType
        {
            get { return _sqlServerType; }
        }

        public new SqlServerConnection Connection
        {
            get { return _connection; }
            set
            {
                _connection = value;
                _sqlCommand.Connection = value == null ? null : value.WrappedConnection;
            }
        }

        public new SqlServerParameterCollection Parameters
        {
            get { return _parameters; }
        }

        public override string CommandText
        {
            get { return _sqlCommand.CommandText; }
            set { _sqlCommand.CommandText = value; }
        }

        public override int CommandTimeout
        {
            get { return _sqlCommand.CommandTimeout; }
            set { _sqlCommand.CommandTimeout = value; }
        }

        public override CommandType CommandType
        {
            get { return _sqlCommand.CommandType; }
            set { _sqlCommand.CommandType = value; }
        }

        public override bool DesignTimeVisible
        {
            get { return _sqlCommand.DesignTimeVisible; }
            set { _sqlCommand.DesignTimeVisible = value; }
        }

        public override UpdateRowSource UpdatedRowSource
        {
            get { return _sqlCommand.UpdatedRowSource; }
            set { _sqlCommand.UpdatedRowSource = value; }
        }

        protected override DbConnection DbConnection
        {
            get { return _connection; }
            set { Connection = (SqlServerConnection)value; }
        }

        protected override DbParameterCollection DbParameterCollection
        {
            get { return _parameters; }
        }

        /// <summary>
        /// The transaction, as SqlServerConnection.BeginTransaction returned it (a SqlServerTransaction).
        /// </summary>
        protected override DbTransaction DbTransaction
        {
            get { return _transaction; }
            set
            {
                _transaction = (SqlServerTransaction)value;
                _sqlCommand.Transaction = _transaction == null ? null : _transaction.WrappedTransaction;
            }
        }

        public override void Cancel()
        {
            _sqlCommand.Cancel();
        }

        public override int ExecuteNonQuery()
        {
            return _sqlCommand.ExecuteNonQuery();
        }

        public override object ExecuteScalar()
        {
            return _sqlCommand.ExecuteScalar();
        }

        public override void Prepare()
        {
            _sqlCommand.Prepare();
        }

        protected override DbParameter CreateDbParameter()
        {
            return new SqlServerParameter(_sqlServerType);
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            return new SqlServerDataReader(_sqlCommand.ExecuteReader(behavior));
        }

        /// <summary>
        /// Runs the statement and reads its rows with the reader of this layer.
        /// </summary>
        public new SqlServerDataReader ExecuteReader(CommandBehavior behavior)
        {
            return (SqlServerDataReader)ExecuteDbDataReader(behavior);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _sqlCommand.Dispose();
            base.Dispose(disposing);
        }
    }
}
