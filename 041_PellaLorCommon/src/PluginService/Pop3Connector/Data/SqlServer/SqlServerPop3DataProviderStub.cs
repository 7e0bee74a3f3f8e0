/*
 * Stores and loads per-mailbox POP3 retrieval settings, the list of message UIDLs already seen for
 * each mailbox, and hourly download and delete counters. These live in SQL Server tables named by
 * the configured prefix followed by Users, Messages or Statistics. Read methods append rows to a
 * typed dataset the caller supplies and run without a transaction. Write methods attach the
 * caller's transaction and rewrite data wholesale, so several writes inside one transaction commit
 * together. Users and Messages are linked by uniqueID, which is why replacing the user list also
 * purges UIDL rows for mailboxes that are no longer listed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using PellaLor.Common.Data.SqlServer;
using PellaLor.Common.Threading;
using PellaLor.Common.PluginService.Pop3Connector.Data.Schemas;

namespace PellaLor.Common.PluginService.Pop3Connector.Data.SqlServer
{
	/// <summary>
	/// Each method builds a fresh command on the given connection and disposes it before returning.
	/// Opening and closing the connection, and committing the transaction, are left to the caller.
	/// </summary>
	internal class SqlServerPop3DataProviderStub : ISqlServerPop3DataProviderStub
	{
		private readonly SqlServerTypeEnum _sqlServerType;
		private readonly IReaderWriterLock _syncObject;
		/// <summary>
		/// Placed inside the square brackets of every table name. With the prefix "p_", for
		/// example, the queries address [p_Users], [p_Messages] and [p_Statistics].
		/// </summary>
		private readonly string _tablePrefix;

		public SqlServerPop3DataProviderStub(SqlServerTypeEnum sqlServerType, IReaderWriterLock syncObject,
		                                     string tablePrefix)
		{
			_sqlServerType = sqlServerType;
			_syncObject = syncObject;
			_tablePrefix = tablePrefix;
		}

        /// <summary>
        /// Appends one UserRow per Users row to list.User without clearing the list first, so
        /// calling it on a filled list adds to the rows already there. The ordinals passed to the
        /// getters follow the column order of the SELECT. Smallint columns are narrowed with
        /// Convert to the row's port and day types, and lastRetrieval is turned back into a
        /// DateTime from its stored Int64.
        /// </summary>
        public void GetUserList(ref UserList list, SqlServerConnection connection)
		{
			using (var mycmd = new SqlServerCommand(connection))
			{
				mycmd.CommandText =
					"SELECT uniqueID, server, port, username, password, useTLS, enabled, interval, lastRetrieval, deleteMessagesEnabled, deleteMessagesDays, recipientID, usergroupID FROM [" +
					_tablePrefix + "Users];";
				// The cast yields null if the command returns some other reader type, and the list
				// is then left unchanged.
				using (var reader = mycmd.ExecuteReader() as SqlServerDataReader)
				{
					if (reader != null)
					{
						while (reader.Read())
						{
						    list.User.AddUserRow(reader.GetGuid(0), reader.GetString(1), Convert.ToUInt16(reader.GetInt16(2)), reader.GetString(3),
							                     reader.GetString(4),reader.GetBoolean(5), reader.GetBoolean(6),
							                     reader.GetUInt64(7), Conversion.FromFileTimeUtc(reader.GetInt64(8)),
							                     reader.GetBoolean(9), Convert.ToSByte(reader.GetInt16(10)),
							                     reader.GetGuid(11), reader.GetGuid(12));
						}
					}
				}
			}
		}

		/// <summary>
		/// Replaces the whole Users table: every existing row is deleted, then each UserRow in the
		/// list is inserted, so a user missing from the list is gone once the transaction commits.
		/// An empty list leaves the table empty, and the orphan step below then removes every
		/// Messages row as well.
		/// </summary>
		public void SetUserList(UserList list, SqlServerConnection connection, IDbTransaction transaction)
		{
			using (var mycmd = new SqlServerCommand(connection))
			{
				// The `as` cast gives null when the transaction is not a DbTransaction, and the
				// command then runs outside it.
				mycmd.Transaction = transaction as DbTransaction;
				mycmd.CommandText = "DELETE FROM [" + _tablePrefix + "Users];";
				mycmd.ExecuteNonQuery();
				for (int i = 0, iend = list.User.Rows.Count; i != iend; ++i)
				{
					// The same command is reused for every insert, so the previous row's
					// parameters must be dropped before the next set with the same names is added.
					mycmd.Parameters.Clear();
					var row = list.User.Rows[i] as UserList.UserRow;
					// Rows that are not UserRow instances are skipped without an error.
					if (row != null)
					{
						mycmd.CommandText =
							"INSERT INTO [" + _tablePrefix +
							"Users] (uniqueID, server, port, username, password, useTLS, enabled, interval, lastRetrieval, deleteMessagesEnabled, deleteMessagesDays, recipientID, usergroupID) VALUES (@uniqueID, @server, @port, @username, @password, @useTLS, @enabled, @interval, @lastRetrieval, @deleteMessagesEnabled, @deleteMessagesDays, @recipientID, @usergroupID);";
						var param = new SqlServerParameter("@uniqueID", SqlDbType.UniqueIdentifier, connection);
						param.Value = row.uniqueID;
						mycmd.Parameters.Add(param);
						param = new SqlServerParameter("@server", SqlDbType.NVarChar, 256, connection);
						param.Value = row.server;
						mycmd.Parameters.Add(param);
						param = new SqlServerParameter("@port", SqlDbType.SmallInt, connection);
						param.Value = Convert.ToInt16(row.port);
						mycmd.Parameters.Add(param);
						param = new SqlServerParameter("@username", SqlDbType.NVarChar, 256, connection);
						param.Value = row.username;
						mycmd.Parameters.Add(param);
						param = new SqlServerParameter("@password", SqlDbType.NVarChar, 256, connection);
						param.Value = row.password;
						mycmd.Parameters.Add(param);
						param = new SqlServerParameter("@useTLS", SqlDbType.Bit, connection);
						param.Value = row.useTLS;
					    mycmd.Parameters.Add(param);
                        param = new SqlServerParameter("@enabled", SqlDbType.Bit, connection);
						param.Value = row.enabled;
						mycmd.Parameters.Add(param);
						param = new SqlServerParameter("@interval", SqlDbType.BigInt, connection);
						param.Value = Convert.ToInt64(row.interval);
						mycmd.Parameters.Add(param);
						param = new SqlServerParameter("@lastRetrieval", SqlDbType.BigInt, connection);
						// Stored as the Int64 from Conversion.ToFileTimeUtc, the same form that
						// GetUserList reads back with FromFileTimeUtc.
						param.Value = Conversion.ToFileTimeUtc(row.lastRetrieval);
						mycmd.Parameters.Add(param);
						param = new SqlServerParameter("@deleteMessagesEnabled", SqlDbType.Bit, connection);
						param.Value = row.deleteMessagesEnabled;
						mycmd.Parameters.Add(param);
						param = new SqlServerParameter("@deleteMessagesDays", SqlDbType.SmallInt, connection);
						param.Value = Convert.ToInt16(row.deleteMessagesDays);
						mycmd.Parameters.Add(param);
						param = new SqlServerParameter("@recipientID", SqlDbType.UniqueIdentifier, connection);
						param.Value = row.recipientID;
						mycmd.Parameters.Add(param);
                        param = new SqlServerParameter("@usergroupID", SqlDbType.UniqueIdentifier, connection);
                        param.Value = row.usergroupID;
                        mycmd.Parameters.Add(param);
						mycmd.ExecuteNonQuery();
					}
				}
				// After the users are reinserted, this finds Messages rows whose uniqueID no
				// longer matches any user, that is, the UIDL history of mailboxes this call
				// removed.
				mycmd.Parameters.Clear();
				mycmd.CommandText =
					"SELECT DISTINCT m.uniqueID FROM [" + _tablePrefix + "Messages] m WHERE m.uniqueID NOT IN (SELECT u.uniqueID FROM [" + _tablePrefix + "Users] u);";
				// The ids are collected first so the reader is disposed before the same command is
				// reused for the deletes.
				var toDelete = new List<Guid>();
				using (var reader = mycmd.ExecuteReader() as SqlServerDataReader)
				{
					if (reader != null)
					{
						while (reader.Read())
						{
							toDelete.Add(reader.GetGuid(0));
						}
					}
				}
				// Runs one DELETE per orphaned id. With ids A and B left over, two statements run,
				// and each removes every Messages row carrying that id.
				foreach (var delId in toDelete)
				{
					mycmd.Parameters.Clear();
					mycmd.CommandText =
						"DELETE FROM [" + _tablePrefix + "Messages] WHERE uniqueID=@uniqueID;";
					var param = new SqlServerParameter("@uniqueID", SqlDbType.UniqueIdentifier, connection);
					param.Value = delId;
					mycmd.Parameters.Add(param);
					mycmd.ExecuteNonQuery();
				}

			}
		}

		/// <summary>
		/// Replaces one mailbox's stored UIDLs: every Messages row with uniqueUserId is deleted,
		/// then each UIDLRow is inserted. Inserted rows take their uniqueID from the row itself,
		/// not from uniqueUserId. A row carrying a different id is therefore stored under that id
		/// and is not removed by the next call for uniqueUserId.
		/// </summary>
		public void SetUIDLList(Guid uniqueUserId, UIDLList list, SqlServerConnection connection, IDbTransaction transaction)
		{
			using (var mycmd = new SqlServerCommand(connection))
			{
				mycmd.Transaction = transaction as DbTransaction;
				mycmd.CommandText = "DELETE FROM [" + _tablePrefix + "Messages] WHERE uniqueID=@uniqueID;";
				var param = new SqlServerParameter("@uniqueID", SqlDbType.UniqueIdentifier, connection);
				param.Value = uniqueUserId;
				mycmd.Parameters.Add(param);
				mycmd.ExecuteNonQuery();
				for (int i = 0, iend = list.UIDL.Rows.Count; i != iend; ++i)
				{
					// Cleared on every pass, the first one included. On the first pass this drops
					// the @uniqueID parameter of the initial DELETE before the insert parameters
					// are added.
					mycmd.Parameters.Clear();
					var row = list.UIDL.Rows[i] as UIDLList.UIDLRow;
					if (row != null)
					{
						mycmd.CommandText = "INSERT INTO [" + _tablePrefix + "Messages] (uniqueID, uidl, createTime) VALUES (@uniqueID, @uidl, @createTime);";
						param = new SqlServerParameter("@uniqueID", SqlDbType.UniqueIdentifier , connection);
						param.Value = row.uniqueID;
						mycmd.Parameters.Add(param);
						param = new SqlServerParameter("@uidl", SqlDbType.NVarChar, 256, connection);
						param.Value = row.uidl;
						mycmd.Parameters.Add(param);
						param = new SqlServerParameter("@createTime", SqlDbType.BigInt, connection);
						// createTime is saved in the Int64 form that GetUIDLList converts back
						// with FromFileTimeUtc.
						param.Value = Conversion.ToFileTimeUtc(row.createTime);
						mycmd.Parameters.Add(param);
						mycmd.ExecuteNonQuery();
					}
				}
			}
		}

        /// <summary>
        /// Appends the UIDL rows of one mailbox to list.UIDL. Rows already in the list stay, and a
        /// mailbox with no stored UIDLs adds nothing.
        /// </summary>
        public void GetUIDLList(Guid uniqueUserId, ref UIDLList list, SqlServerConnection connection)
		{
			using (var mycmd = new SqlServerCommand(connection))
			{
				mycmd.CommandText = "SELECT uniqueID, uidl, createTime FROM [" + _tablePrefix + "Messages] WHERE uniqueID=@uniqueID;";
				var param = new SqlServerParameter("@uniqueID", SqlDbType.UniqueIdentifier, connection);
				param.Value = uniqueUserId;
				mycmd.Parameters.Add(param);
				using (var reader = mycmd.ExecuteReader() as SqlServerDataReader)
				{
					if (reader != null)
					{
						while (reader.Read())
						{
							list.UIDL.AddUIDLRow(reader.GetGuid(0), reader.GetString(1), Conversion.FromFileTimeUtc(reader.GetInt64(2)));
						}
					}
				}
			}
		}

		/// <summary>
		/// Changes only lastRetrieval of the matching Users row. If no row has that uniqueID, the
		/// update affects nothing and no row is created.
		/// </summary>
		public void SetLastRetrieval(Guid uniqueUserId, DateTime lastRetrieval, SqlServerConnection connection, IDbTransaction transaction)
		{
			using (var mycmd = new SqlServerCommand(connection))
			{
				mycmd.Transaction = transaction as DbTransaction;
				mycmd.CommandText = "UPDATE [" + _tablePrefix +
				                    "Users] SET lastRetrieval=@lastRetrieval WHERE uniqueID=@uniqueID;";
				var param = new SqlServerParameter("@lastRetrieval", SqlDbType.BigInt, connection);
				param.Value = Conversion.ToFileTimeUtc(lastRetrieval);
				mycmd.Parameters.Add(param);
				param = new SqlServerParameter("@uniqueID", SqlDbType.UniqueIdentifier, connection);
				param.Value = uniqueUserId;
				mycmd.Parameters.Add(param);
				mycmd.ExecuteNonQuery();
			}
		}

        /// <summary>
        /// Produces one row per stored day, because SUM with GROUP BY timeStamp folds all hours and
        /// all mailboxes of a day together. Two mailboxes downloading 3 and 4 mails on the same day
        /// give one row with 7. The second and third values are filled with 0 and an empty string,
        /// since the grouped query keeps no hour or mailbox.
        /// </summary>
        public void GetStatistics(ref StatisticsData data, SqlServerConnection connection)
		{
			using (var mycmd = new SqlServerCommand(connection))
			{
				mycmd.CommandText = "SELECT timeStamp, SUM(downloaded) as downloaded, SUM(deleted) as deleted FROM [" +
				                    _tablePrefix + "Statistics] GROUP BY timeStamp;";
				using (var reader = mycmd.ExecuteReader() as SqlServerDataReader)
				{
					if (reader != null)
					{
						while (reader.Read())
						{
							data.Statistics.AddStatisticsRow(Conversion.FromFileTimeUtc(reader.GetInt64(0)),
							                                 0,
							                                 string.Empty,
							                                 reader.GetInt32(1),
							                                 reader.GetInt32(2));
						}
					}
				}
			}
		}

		/// <summary>
		/// Adds to the counter row for the current local day, the current hour and this mailbox,
		/// creating the row when it is missing, and then purges old days. For example, a call at
		/// 14:20 with downloaded 5, on a row already holding 2, leaves 7 in the slot for hour 14.
		/// </summary>
		public void UpdateStatistics(Guid uniqueUserId, int downloaded, int deleted, SqlServerConnection connection, IDbTransaction transaction)
		{
			using (var mycmd = new SqlServerCommand(connection))
			{
				// DateTime.Today is local midnight, so every call on the same day shares one
				// timeStamp. The hour column separates the slots within that day.
				long timeStamp = Conversion.ToFileTimeUtc(DateTime.Today);
                byte hour = Convert.ToByte(DateTime.Now.Hour);
				mycmd.Transaction = transaction as DbTransaction;
				mycmd.CommandText =
					"UPDATE [" + _tablePrefix +
					"Statistics] SET deleted=deleted+@deleted,downloaded=downloaded+@downloaded WHERE timeStamp=@timeStamp AND hour=@hour and uniqueID=@uniqueID;";
				var param = new SqlServerParameter("@deleted", SqlDbType.Int, connection);
				param.Value = deleted;
				mycmd.Parameters.Add(param);
				param = new SqlServerParameter("@downloaded", SqlDbType.Int, connection);
				param.Value = downloaded;
				mycmd.Parameters.Add(param);
				param = new SqlServerParameter("@timeStamp", SqlDbType.BigInt, connection);
				param.Value = timeStamp;
				mycmd.Parameters.Add(param);
                param = new SqlServerParameter("@hour", SqlDbType.TinyInt, connection);
                param.Value = hour;
                mycmd.Parameters.Add(param);
				param = new SqlServerParameter("@uniqueID", SqlDbType.UniqueIdentifier, connection);
				param.Value = uniqueUserId;
				mycmd.Parameters.Add(param);
				// Zero affected rows means no counter exists yet for this day, hour and mailbox.
				// The insert reuses the parameters already attached, which cover all five inserted
				// columns.
				if (mycmd.ExecuteNonQuery() == 0)
				{
					mycmd.CommandText = "INSERT INTO [" + _tablePrefix +
					                    "Statistics] (timeStamp, hour, uniqueID, downloaded, deleted) VALUES (@timeStamp, @hour, @uniqueID, @downloaded, @deleted);";
					mycmd.ExecuteNonQuery();
				}
				// The purge runs on every call. With today as day D, rows stamped D-32 or earlier
				// are deleted, and D-31 is the oldest day kept.
				mycmd.Parameters.Clear();
				mycmd.CommandText = "DELETE FROM [" + _tablePrefix + "Statistics] WHERE timeStamp<=@timeStamp;";
				param = new SqlServerParameter("@timeStamp", SqlDbType.BigInt, connection);
				param.Value = Conversion.ToFileTimeUtc(DateTime.Today.AddDays(-32));
				mycmd.Parameters.Add(param);
				mycmd.ExecuteNonQuery();
			}
		}
	}
}
