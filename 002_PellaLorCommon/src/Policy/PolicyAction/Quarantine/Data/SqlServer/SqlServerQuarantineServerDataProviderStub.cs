/*
 * Stores, lists, reads, reassigns and deletes quarantined mails in two SQL Server tables whose
 * names begin with the configured prefix: one holds per-mail metadata keyed by mailID and owner,
 * the other the raw mail bytes. Listing works in three steps on a caller-named work table.
 * PrepareGetQuarantinedEmailList fills it with a user's mail IDs, each numbered by an identity
 * column. GetQuarantinedEmailList pages through it by that number, and
 * SetQuarantinedEmailNotificationState can update every mail it holds.
 * FinishGetQuarantinedEmailList drops it. Every method runs its SQL on a fresh command over the
 * caller's connection, and the writing methods join the caller's transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using PellaLor.Common;
using PellaLor.Common.Data.SqlServer;
using PellaLor.Common.IO.Compression;
using PellaLor.Common.Threading;

namespace PellaLor.Common.Policy.PolicyAction.Quarantine.Data.SqlServer
{
	internal class SqlServerQuarantineServerDataProviderStub : ISqlServerQuarantineServerDataProviderStub
	{
		private readonly SqlServerTypeEnum _sqlServerType;
		private readonly IReaderWriterLock _syncObject;
		/// <summary>
		/// Prepended to both quarantine table names inside square brackets; caller-supplied work
		/// table names are inserted into the SQL as given.
		/// </summary>
		private readonly string _tablePrefix;

		public SqlServerQuarantineServerDataProviderStub(SqlServerTypeEnum sqlServerType, IReaderWriterLock syncObject,
		                                                 string tablePrefix)
		{
			_sqlServerType = sqlServerType;
			_syncObject = syncObject;
			_tablePrefix = tablePrefix;
		}

		public uint GetQuarantineEmailCount(Guid uniqueUserID, SqlServerConnection connection, IDbTransaction transaction)
		{
			using (SqlServerCommand cmd = new SqlServerCommand(connection))
			{
				cmd.Transaction = transaction as SqlServerTransaction;
				cmd.CommandText = "SELECT COUNT(mailID) FROM [" + _tablePrefix +
				                  "QuarantinedEmailsEx] WHERE uniqueUserID=@uniqueUserID;";
				cmd.Parameters.Add(new SqlServerParameter("@uniqueUserID", SqlDbType.UniqueIdentifier,
				                                          connection) {Value = uniqueUserID});

				// COUNT yields a single scalar; a DBNull result is reported as 0.
				object res = cmd.ExecuteScalar();
				return (uint) (Functions.IsDbNull(res) ? 0 : Convert.ToUInt32(res));
			}
		}

		public void DeleteQuarantineEmailList(Guid[] mailIDs, SqlServerConnection connection, IDbTransaction transaction)
		{
			using (SqlServerCommand cmd = new SqlServerCommand(connection))
			{
				cmd.Transaction = transaction as SqlServerTransaction;

				// Each ID is removed from both tables with the same @mailID parameter, the
				// metadata row first. An empty array issues no statements.
				for (int i = 0, n = mailIDs.Length; i != n; ++i)
				{
					cmd.Parameters.Clear();
					cmd.Parameters.Add(new SqlServerParameter("@mailID", SqlDbType.UniqueIdentifier, connection) {Value = mailIDs[i]});
					cmd.CommandText = "DELETE FROM [" + _tablePrefix + "QuarantinedEmailsEx] WHERE mailID=@mailID;";
					cmd.ExecuteNonQuery();

					cmd.CommandText = "DELETE FROM [" + _tablePrefix + "QuarantinedEmailData] WHERE mailID=@mailID;";
					cmd.ExecuteNonQuery();
				}
			}
		}

		public void FinishGetQuarantinedEmailList(Guid uniqueUserId, string tableName, SqlServerConnection connection,
		                                          IDbTransaction transaction)
		{
			using (SqlServerCommand cmd = new SqlServerCommand(connection))
			{
				cmd.Transaction = transaction as SqlServerTransaction;
				// Removes the work table built by PrepareGetQuarantinedEmailList; failures are
				// ignored inside DropTable.
				DropTable(tableName, cmd);
			}
		}

		public QuarantinedEmailList GetQuarantinedEmailList(Guid uniqueUserId, long lastSeenEntryId, Int32 numberOfEntries,
		                                                    string tableName, SqlServerConnection connection)
		{
			QuarantinedEmailList emailList = new QuarantinedEmailList();

			using (SqlServerCommand cmd = new SqlServerCommand(connection))
			{
				// Joins the work table to the metadata on mailID and keeps only entries after
				// lastSeenEntryId. For example, 0 and numberOfEntries 20 return entries 1 to 20,
				// and passing 20 next returns 21 to 40.
				cmd.CommandText = "SELECT t.entryID,q.mailID,q.createTimeUtc,q.mailSubject,q.mailExtract,q.mailFrom,q.mailTo,q.notificationState FROM " +
				                  tableName + " t, [" + _tablePrefix +
				                  "QuarantinedEmailsEx] q WHERE t.mailID=q.mailID AND t.entryID>@lastSeenEntryId ORDER BY t.entryID;";
				cmd.Parameters.Add(new SqlServerParameter("@lastSeenEntryId", SqlDbType.BigInt, connection) {Value = lastSeenEntryId});

				using (SqlServerDataReader reader = cmd.ExecuteReader() as SqlServerDataReader)
				{
					if (reader != null)
					{
						int entryCount = 0;
						// The count is checked before Read, so no row beyond the requested page is
						// consumed. Zero or a negative numberOfEntries returns an empty list.
						while (entryCount < numberOfEntries && reader.Read())
						{
							++entryCount;
							// Creation time is stored as a file-time BIGINT and converted back as
							// UTC. A notificationState byte of exactly 1 becomes true; any other
							// value becomes false.
							emailList.Add(new QuarantinedEmailListEntry(reader.GetInt64(0),
							                                            uniqueUserId, reader.GetGuid(1), DateTime.FromFileTimeUtc(reader.GetInt64(2)),
							                                            reader.GetString(3), reader.GetString(4), reader.GetString(5), reader.GetString(6),
							                                            reader.GetByte(7) == 1));
						}
					}
				}
			}

			return emailList;
		}

		/// <summary>
		/// Reads the content of one quarantined mail with its owner; an unknown mail leaves
		/// mailData null.
		/// </summary>
		public void GetQuarantinedEmail(Guid uniqueMailId, out Guid uniqueUserId, out byte[] mailData,
		                                out CompressionTypeEnum compressionType, out int originalLength, SqlServerConnection connection)
		{
			uniqueUserId = Guid.Empty;
			mailData = null;
			compressionType = CompressionTypeEnum.None;
			originalLength = 0;

			using (SqlServerCommand cmd = new SqlServerCommand(connection))
			{
				// The inner join on both tables means a mail missing from either table produces no
				// row.
				cmd.CommandText = "SELECT q.uniqueUserID,d.mailDataLength,d.mailData,q.compressionType,q.originalLength FROM [" +
				                  _tablePrefix + "QuarantinedEmailsEx] q, [" + _tablePrefix +
				                  "QuarantinedEmailData] d WHERE q.mailID=@mailID AND d.mailID=q.mailID;";
				cmd.Parameters.Add(new SqlServerParameter("@mailID", SqlDbType.UniqueIdentifier, connection) {Value = uniqueMailId});

				using (SqlServerDataReader reader = cmd.ExecuteReader() as SqlServerDataReader)
				{
					if (reader != null && reader.Read())
					{
						uniqueUserId = reader.GetGuid(0);
						// The stored mailDataLength sizes the buffer exactly, so GetBytes reads
						// the whole blob in one call.
						mailData = new byte[reader.GetInt32(1)];
						reader.GetBytes(2, 0, mailData, 0, mailData.Length);
						compressionType = (CompressionTypeEnum) reader.GetByte(3);
						originalLength = reader.GetInt32(4);
					}
				}
			}
		}

		public List<Guid> GetQuarantinedEmailIdList(Guid uniqueUserId, SqlServerConnection connection)
		{
			List<Guid> res = new List<Guid>();

			using (SqlServerCommand cmd = new SqlServerCommand(connection))
			{
				// Not run inside a transaction; rows come back in whatever order the server
				// returns them.
				cmd.CommandText = "SELECT mailID FROM [" + _tablePrefix + "QuarantinedEmailsEx] WHERE uniqueUserID=@userID;";
				cmd.Parameters.Add(new SqlServerParameter("@userID", SqlDbType.UniqueIdentifier, connection) {Value = uniqueUserId});

				using (SqlServerDataReader reader = cmd.ExecuteReader() as SqlServerDataReader)
				{
					if (reader != null)
					{
						while (reader.Read())
						{
							res.Add(reader.GetGuid(0));
						}
					}
				}
			}

			return res;
		}

		public void MergeQuarantineEmailList(List<Guid> uniqueIdList, SqlServerConnection connection, IDbTransaction transaction)
		{
			using (SqlServerCommand cmd = new SqlServerCommand(connection))
			{
				cmd.Transaction = transaction as SqlServerTransaction;
				cmd.CommandText = "UPDATE [" + _tablePrefix +
				                  "QuarantinedEmailsEx] SET uniqueUserID=@newUserID WHERE uniqueUserID=@oldUserID;";

				// Index 0 is the surviving user and the loop starts at 1. For [A, B, C], mails of
				// B and then C are reassigned to A. A list of zero or one IDs changes nothing.
				for (int i = 1, n = uniqueIdList.Count; i < n; ++i)
				{
					cmd.Parameters.Clear();
					cmd.Parameters.Add(new SqlServerParameter("@newUserID", SqlDbType.UniqueIdentifier, connection)
						{Value = uniqueIdList[0]});
					cmd.Parameters.Add(new SqlServerParameter("@oldUserID", SqlDbType.UniqueIdentifier, connection)
						{Value = uniqueIdList[i]});
					cmd.ExecuteNonQuery();
				}
			}
		}

		public void PrepareGetQuarantinedEmailList(Guid uniqueUserId, bool forNotificationMail, string tableName,
		                                           SqlServerConnection connection, IDbTransaction transaction)
		{
			using (SqlServerCommand cmd = new SqlServerCommand(connection))
			{
				cmd.Transaction = transaction as SqlServerTransaction;
				// A leftover table of the same name from an earlier run is removed first so CREATE
				// TABLE can succeed.
				DropTable(tableName, cmd);

				// IDENTITY(1,1) numbers the entries from 1; GetQuarantinedEmailList pages on these
				// numbers.
				cmd.CommandText = "CREATE TABLE " + tableName + " (entryID [BIGINT] IDENTITY(1,1) PRIMARY KEY,mailID [UNIQUEIDENTIFIER]);";
				cmd.ExecuteNonQuery();

				// SQL Server assigns identity values in the ORDER BY order of an INSERT ...
				// SELECT, so entry 1 is the newest mail. When forNotificationMail is set, the
				// NotInQueue state's numeric value is written into the SQL as a literal filter.
				cmd.CommandText = String.Format(
					"INSERT INTO " + tableName + " (mailID) SELECT mailID FROM [" + _tablePrefix +
					"QuarantinedEmailsEx] WHERE uniqueUserID=@uniqueUserID{0} ORDER BY createTimeUtc DESC;",
					forNotificationMail ? " AND notificationState=" + (byte) QuarantinedEmailNotificationStateEnum.NotInQueue : String.Empty);
				cmd.Parameters.Add(new SqlServerParameter("@uniqueUserID", SqlDbType.UniqueIdentifier, connection) {Value = uniqueUserId});
				cmd.ExecuteNonQuery();
			}
		}

		public void QuarantineEmail(QuarantinedEmail[] emailData, SqlServerConnection connection, IDbTransaction transaction)
		{
			using (SqlServerCommand cmd = new SqlServerCommand(connection))
			{
				cmd.Transaction = transaction as SqlServerTransaction;

				// Each mail takes two inserts, metadata then data, both on the same command with
				// the parameters cleared in between.
				foreach (QuarantinedEmail email in emailData)
				{
					cmd.Parameters.Clear();

					cmd.CommandText = "INSERT INTO [" + _tablePrefix +
					                  "QuarantinedEmailsEx] (uniqueUserID,mailID,mailDataLength,createTimeUtc,notificationState,notificationTimeStamp,mailSubject,mailExtract,mailFrom,mailTo,compressionType,originalLength) VALUES (@uniqueUserID,@mailID,@mailDataLength,@date,0,0,@subject,@extract,@mailFrom,@mailTo,@compressionType,@originalLength);";
					cmd.Parameters.Add(new SqlServerParameter("@uniqueUserID", SqlDbType.UniqueIdentifier, connection)
						{
							Value = email.UniqueUserID
						});
					cmd.Parameters.Add(new SqlServerParameter("@mailID", SqlDbType.UniqueIdentifier, connection)
						{Value = email.UniqueMailID});
					cmd.Parameters.Add(new SqlServerParameter("@mailDataLength", SqlDbType.Int, connection)
						{Value = email.Buffer.Length});
					cmd.Parameters.Add(new SqlServerParameter("@date", SqlDbType.BigInt, connection)
						{Value = email.CreatetimeUTC.ToFileTime()});
					cmd.Parameters.Add(new SqlServerParameter("@subject", SqlDbType.NVarChar, 256, connection) {Value = email.Subject});
					cmd.Parameters.Add(new SqlServerParameter("@extract", SqlDbType.NVarChar, 1024, connection) {Value = email.Extract});
					cmd.Parameters.Add(new SqlServerParameter("@mailFrom", SqlDbType.NVarChar, 256, connection) {Value = email.From});
					cmd.Parameters.Add(new SqlServerParameter("@mailTo", SqlDbType.NVarChar, 256, connection) {Value = email.To});
					cmd.Parameters.Add(new SqlServerParameter("@compressionType", SqlDbType.TinyInt, connection)
						{Value = (byte) email.CompressionType});
					cmd.Parameters.Add(new SqlServerParameter("@originalLength", SqlDbType.Int, connection)
						{Value = email.OriginalLength});
					cmd.ExecuteNonQuery();

					cmd.Parameters.Clear();

					cmd.CommandText = "INSERT INTO [" + _tablePrefix +
					                  "QuarantinedEmailData] (mailID,mailDataLength,mailData) VALUES (@mailID,@mailDataLength,@mailData);";
					cmd.Parameters.Add(new SqlServerParameter("@mailID", SqlDbType.UniqueIdentifier, connection)
						{Value = email.UniqueMailID});

					Int32 mailDataLength = email.Buffer.Length;
					cmd.Parameters.Add(new SqlServerParameter("@mailDataLength", SqlDbType.Int, connection)
						{Value = mailDataLength});

					byte[] mailData = new byte[mailDataLength];
					// Only the first Buffer.Length bytes of the internal buffer are copied, so any
					// spare capacity past that length is not stored.
					Buffer.BlockCopy(email.Buffer.InternalBuffer, 0, mailData, 0, mailDataLength);

					// The blob type is chosen from the connection's server type, not from the type
					// given to the constructor: Image for SqlServer and VarBinary otherwise.
					cmd.Parameters.Add(connection.SqlServerType == SqlServerTypeEnum.SqlServer
					                   	? new SqlServerParameter("@mailData", SqlDbType.Image, connection) {Value = mailData}
					                   	: new SqlServerParameter("@mailData", SqlDbType.VarBinary, connection) {Value = mailData});

					cmd.ExecuteNonQuery();
				}
			}
		}

		public void SetQuarantinedEmailNotificationState(Guid uniqueUserId, QuarantinedEmailNotificationStateEnum notificationState,
		                                                 string tableName, SqlServerConnection connection, IDbTransaction transaction)
		{
			using (SqlServerCommand cmd = new SqlServerCommand(connection))
			{
				cmd.Transaction = transaction as SqlServerTransaction;

				// Every mail listed in the work table is updated, whatever its owner; uniqueUserId
				// is not used in the statement.
				cmd.CommandText =
					"UPDATE [" + _tablePrefix + "QuarantinedEmailsEx] SET notificationState=@notificationState WHERE mailID IN (SELECT mailID FROM " +
					tableName + ");";
				cmd.Parameters.Add(new SqlServerParameter("@notificationState", SqlDbType.TinyInt, connection)
					{Value = (byte) notificationState});
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Any exception from the DROP, such as the table not existing, is swallowed, so callers go
		/// on as if the drop succeeded.
		/// </summary>
		private static void DropTable(string tableName, SqlServerCommand cmd)
		{
			try
			{
				cmd.CommandText = "DROP TABLE " + tableName + ";";
				cmd.ExecuteNonQuery();
			}
			catch (Exception)
			{
			}
		}
	} // class SqlServerQuarantineServerDataProviderStub
} // namespace PellaLor.Common.Policy.PolicyAction.Quarantine.Data.SqlServer
