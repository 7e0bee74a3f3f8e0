using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;

namespace PellaLor.Common.Data.SqlServer
{
    /// <summary>
    /// A transaction of a SqlServerConnection (what its BeginTransaction returns), handing the work on to
    /// System.Data.SqlClient; a SqlServerCommand given it runs in the wrapped transaction.
    /// </summary>
    public sealed class SqlServerTransaction : DbTransaction
    {
        private readonly SqlServerConnection _connection;
        private readonly SqlTransaction _sqlTransaction;

        internal SqlServerTransaction(SqlServerConnection connection, SqlTransaction sqlTransaction)
        {
            _connection = connection;
            _sqlTransaction = sqlTransaction;
        }

        internal SqlTransaction WrappedTransaction
        {
            get { return _sqlTransaction; }
        }

        protected override DbConnection DbConnection
        {
            get { return _connection; }
        }

        public override IsolationLevel IsolationLevel
        {
            get { return _sqlTransaction.IsolationLevel; }
        }

        public override void Commit()
        {
            _sqlTransaction.Commit();
        }

        public override void Rollback()
        {
            _sqlTransaction.Rollback();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _sqlTransaction.Dispose();
            base.Dispose(disposing);
        }
    }
}
