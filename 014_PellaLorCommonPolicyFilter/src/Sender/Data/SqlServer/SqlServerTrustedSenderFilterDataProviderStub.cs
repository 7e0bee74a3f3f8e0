/*
 * Stores and queries per-user trusted-sender rows in a SQL Server table whose name is built from a
 * configurable prefix plus "TrustedSenderData". Each method opens its own command on a connection
 * the caller supplies and, except IsSenderTrusted, enlists it in the caller's transaction, so
 * committing or rolling back belongs to the caller. Rows carry a policy GUID, a user GUID, a
 * lower-cased address and a UTC file-time timestamp. AddTrustedSender refreshes or creates rows,
 * CleanUp ages them out per policy, and IsSenderTrusted tests whether a row exists.
 */
using System;
using System.Data;

using PellaLor.Common.Data.SqlServer;
using PellaLor.Common.Threading;

namespace PellaLor.Common.Policy.Filter.Sender.Data.SqlServer
{
	internal sealed class SqlServerTrustedSenderFilterDataProviderStub : ISqlServerTrustedSenderFilterDataProviderStub
	{
		private readonly SqlServerTypeEnum _sqlServerType;
		private readonly IReaderWriterLock _syncObject;
		/// <summary>
		/// Concatenated inside square brackets into every statement, so it selects which table set
		/// all methods touch.
		/// </summary>
		private readonly string _tablePrefix;

		public SqlServerTrustedSenderFilterDataProviderStub(SqlServerTypeEnum sqlServerType,
															IReaderWriterLock syncObject,
															string tablePrefix)
		{
			_sqlServerType = sqlServerType;
			_syncObject = syncObject;
			_tablePrefix = tablePrefix;
		}

		/// <summary>
		/// Upserts in two steps: an UPDATE that refreshes the timestamp of an existing row for this
		/// user and address, then an INSERT only if no row matched.
		/// </summary>
		public void AddTrustedSender(Guid policyGuid, Guid uniqueUserId, string recipientEmailAddress,
			SqlServerConnection connection, IDbTransaction transaction)
		{
			using (SqlServerCommand command = new SqlServerCommand(connection))
			{
				// The cast gives null for a transaction that is not a DbTransaction, and the
				// command then runs without one.
				command.Transaction = transaction as System.Data.Common.DbTransaction;

				// File time counts 100-nanosecond ticks since 1601 UTC, so later times compare
				// greater and CleanUp can use a plain less-than on the BigInt column.
				long timestamp = DateTime.UtcNow.ToFileTimeUtc();
				command.Parameters.Clear();
				command.CommandText = "UPDATE [" + _tablePrefix +
					"TrustedSenderData] SET timestamp=@timestamp WHERE uniqueUserID=@uniqueUserID AND recipientEmailAddress=@recipientEmailAddress;";
				SqlServerParameter parameter = new SqlServerParameter("@timestamp", SqlDbType.BigInt, connection);
				parameter.Value = timestamp;
				command.Parameters.Add(parameter);
				parameter = new SqlServerParameter("@uniqueUserID", SqlDbType.UniqueIdentifier, connection);
				parameter.Value = uniqueUserId;
				command.Parameters.Add(parameter);
				parameter = new SqlServerParameter("@recipientEmailAddress", SqlDbType.NVarChar, 256, connection);
				// Addresses are stored lower-cased, and IsSenderTrusted lowers its input the same
				// way, so lookups match regardless of case.
				parameter.Value = recipientEmailAddress.ToLowerInvariant();
				command.Parameters.Add(parameter);
				// Zero affected rows means this user has no entry for the address yet, so a new
				// row is inserted.
				if (command.ExecuteNonQuery() == 0)
				{
					command.CommandText = "INSERT INTO [" + _tablePrefix +
						"TrustedSenderData] (policyGUID, uniqueUserID, recipientEmailAddress, timestamp) VALUES (" +
						"@policyGuid, @uniqueUserID, @recipientEmailAddress, @timestamp);";
					// The INSERT reuses the three parameters already on the command and only adds
					// the policy GUID.
					parameter = new SqlServerParameter("@policyGuid", SqlDbType.UniqueIdentifier, connection);
					parameter.Value = policyGuid;
					command.Parameters.Add(parameter);
					command.ExecuteNonQuery();
				}
			}
		}

		/// <summary>
		/// Removes every trusted-sender row of one policy, whichever user it belongs to.
		/// </summary>
		public void ClearTrustedSenderList(Guid policyGuid, SqlServerConnection connection, IDbTransaction transaction)
		{
			using (SqlServerCommand command = new SqlServerCommand(connection))
			{
				command.Transaction = transaction as System.Data.Common.DbTransaction;

				command.CommandText = "DELETE FROM [" + _tablePrefix + "TrustedSenderData] WHERE policyGUID=@policyGUID;";
				SqlServerParameter parameter = new SqlServerParameter("@policyGUID", SqlDbType.UniqueIdentifier, connection);
				parameter.Value = policyGuid;
				command.Parameters.Add(parameter);
				command.ExecuteNonQuery();
			}
		}

		public void CleanUp(Guid policyGuid, int retentionDays, SqlServerConnection connection, IDbTransaction transaction)
		{
			using (SqlServerCommand command = new SqlServerCommand(connection))
			{
				command.Transaction = transaction as System.Data.Common.DbTransaction;

				// Cutoff is now minus retentionDays; with 30, rows stamped more than 30 days ago
				// are deleted, and with 0 every row of the policy stamped before now goes.
				long timestamp = DateTime.UtcNow.AddDays(retentionDays * -1).ToFileTimeUtc();
				command.CommandText = "DELETE FROM [" + _tablePrefix +
					"TrustedSenderData] WHERE policyGUID=@policyGUID AND timestamp<@timestamp;";
				SqlServerParameter parameter = new SqlServerParameter("@policyGUID", SqlDbType.UniqueIdentifier, connection);
				parameter.Value = policyGuid;
				command.Parameters.Add(parameter);
				parameter = new SqlServerParameter("@timestamp", SqlDbType.BigInt, connection);
				parameter.Value = timestamp;
				command.Parameters.Add(parameter);
				command.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Runs one DELETE per user GUID on the same command and transaction; an empty array runs
		/// nothing.
		/// </summary>
		public void DeleteUsers(Guid[] uniqueUserIdList, SqlServerConnection connection, IDbTransaction transaction)
		{
			using (SqlServerCommand command = new SqlServerCommand(connection))
			{
				command.Transaction = transaction as System.Data.Common.DbTransaction;

				foreach (Guid uniqueUserId in uniqueUserIdList)
				{
					command.CommandText = "DELETE FROM [" + _tablePrefix + "TrustedSenderData] WHERE uniqueUserID=@uniqueUserID;";
					SqlServerParameter parameter = new SqlServerParameter("@uniqueUserID", SqlDbType.UniqueIdentifier, connection);
					parameter.Value = uniqueUserId;
					command.Parameters.Add(parameter);
					command.ExecuteNonQuery();
					// Clearing after each run keeps exactly one @uniqueUserID parameter on the
					// command for the next iteration.
					command.Parameters.Clear();
				}
			}
		}

		/// <summary>
		/// Looks up the receiving user's row for the given address; it does not enlist in any
		/// transaction and does not update the timestamp.
		/// </summary>
		public bool IsSenderTrusted(Guid receivingUniqueUserId, string senderEmailAddress, SqlServerConnection connection)
		{
			bool trustedSender = false;

			using (SqlServerCommand command = new SqlServerCommand(connection))
			{
				command.CommandText = "SELECT timestamp FROM [" + _tablePrefix +
					"TrustedSenderData] WHERE uniqueUserID=@uniqueUserID AND recipientEmailAddress=@recipientEmailAddress;";
				SqlServerParameter parameter = new SqlServerParameter("@uniqueUserID", SqlDbType.UniqueIdentifier, connection);
				parameter.Value = receivingUniqueUserId;
				command.Parameters.Add(parameter);
				parameter = new SqlServerParameter("@recipientEmailAddress", SqlDbType.NVarChar, 256, connection);
				parameter.Value = senderEmailAddress.ToLowerInvariant();
				command.Parameters.Add(parameter);
				object result = command.ExecuteScalar();
				// Trusted only if a row came back with a non-null timestamp; no row yields null
				// and a NULL column yields DBNull.
				trustedSender = result != null && result != DBNull.Value;
			}

			return trustedSender;
		}
	}
}
