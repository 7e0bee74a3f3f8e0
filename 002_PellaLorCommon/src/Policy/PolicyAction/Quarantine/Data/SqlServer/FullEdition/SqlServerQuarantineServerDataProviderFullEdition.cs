namespace PellaLor.Common.Policy.PolicyAction.Quarantine.Data.SqlServer.FullEdition
{
	using System;
	using System.Collections.Generic;
	using System.Collections.Specialized;
	using System.Data;
	using System.Data.Common;
	using System.Globalization;
	using System.Reflection;

	using PellaLor.Common.Data;
	using PellaLor.Common.Data.SqlServer;
	using PellaLor.Common.Diagnostics;
	using PellaLor.Common.IO.Compression;
	using PellaLor.Common.Security;

	internal class SqlServerQuarantineServerDataProviderFullEdition : BasicDataProvider, IQuarantineServerDataProvider
	{
		#region Public 'member' definitions

		public override string TablePrefix
		{
			// Every table name in this class, including the temporary ones, starts with this
			// prefix.
			get { return TABLE_PREFIX; }
		}

		public override bool IsSupportedBySolution
		{
			get { return true; }
		}

		public override DatabaseTypeEnum DatabaseType
		{
			get { return DatabaseTypeEnum.Quarantine; }
		}

		public override string DatabaseLogicalName
		{
			get { return "Quarantine"; }
		}

		#endregion

		#region Object function declarations

		/// <summary>
		/// Creates new instance of the
		/// <see cref="SqlServerQuarantineServerDataProviderFullEdition"/> class.
		/// </summary>
		public SqlServerQuarantineServerDataProviderFullEdition()
			: base(SQL_SERVER_TYPE)
		{
			// The structure and data resources are registered first, so validation can create or
			// update the schema from them.
			AddDatabaseResource(
				"PellaLor.Common.Policy.PolicyAction.Quarantine.Data.SqlServer.Resources.DBStructure.xml",
				"PellaLor.Common.Policy.PolicyAction.Quarantine.Data.SqlServer.Resources.DBData.xml",
				Assembly.GetExecutingAssembly()
			);
			// The connection string is built once per provider from the secured settings for the
			// Quarantine database type.
			using (SqlSecureConnectionString connectionStringBuilder =
				new SqlSecureConnectionString(this.DatabaseType))
			{
				/* Build and set the database connection string. */
				this.DefaultConnectionString = connectionStringBuilder.BuildConnectionString();
			}
			// The stub gets the same sync object and prefix, so its statements address the same
			// tables under the same lock.
			_dataProviderStub = new SqlServerQuarantineServerDataProviderStub(
				SQL_SERVER_TYPE,
				this.SyncObject,
				this.TablePrefix
			);
		}

		#endregion
		
		#region BasicDataProvider members

		/// <seealso cref="PellaLor.Common.Data.SqlServer.BasicDataProvider.ConvertTo"/>
		public override bool ConvertTo(IDatabaseObject destinationDb)
		{
			return base.ConvertTo(destinationDb);
		}

		/// <seealso cref="PellaLor.Common.Data.SqlServer.BasicDataProvider.SetRecords"/>
		public override bool SetRecords(DatabaseTypeEnum sourceDbType, string tableName,
			List<string> columnNames, List<Object[]> rows,
			DatabaseConversionIterationEnum iterationStatus)
		{
			return base.SetRecords(sourceDbType, tableName, columnNames, rows, iterationStatus);
		}

		#endregion

		#region IDatabaseObject members

		/// <seealso cref="PellaLor.Common.Data.IDatabaseObject.GetModuleFullName"/>
		public string GetModuleFullName(int languageId)
		{
			return "SQL Server Full Edition DataProvider";
		}

		/// <seealso cref="PellaLor.Common.Data.IDatabaseObject.GetModuleDescription"/>
		public string GetModuleDescription(int languageId)
		{
			return "SQL Server Full Edition DataProvider";
		}

		#endregion

		#region IQuarantineServerDataProvider members

		/// <summary>
		/// Explicit implementation so Compact is reachable through the interface while calling the
		/// base class version.
		/// </summary>
		void IQuarantineServerDataProvider.Compact()
		{
			base.Compact();
		}

		/// <seealso cref="IQuarantineServerDataProvider.GetQuarantineDatabaseConnection"/>
		public IQuarantineDatabaseConnection GetQuarantineDatabaseConnection()
		{
			if (!this.IsValidated)
			{
				/* If the database has not been validated yet then tries to validate it now. */
				this.ValidateDatabase();
			}

			// The caller owns the returned connection and must hand it back to
			// ReleaseQuarantineDatabaseConnection; it is kept open across the prepare, get, set
			// and finish calls.
			return new QuarantineDatabaseConnection<SqlServerConnection>(this.CreateConnection());
		}

		/// <seealso cref="IQuarantineServerDataProvider.ReleaseQuarantineDatabaseConnection"/>
		public void ReleaseQuarantineDatabaseConnection(IQuarantineDatabaseConnection dbConnection)
		{
			if (dbConnection != null)
			/* Prevents the possible error (null-pointer access) from occuring. */
			{
				// Only connections made by GetQuarantineDatabaseConnection are accepted; any other
				// implementation yields null from "as" and throws here.
				ReleaseQuarantineDatabaseConnection(
					(DbConnection)(dbConnection as QuarantineDatabaseConnection<SqlServerConnection>).InnerConnection
				);
			}
		}

		private void ReleaseQuarantineDatabaseConnection(DbConnection dbConnection)
		{
			if (dbConnection != null)
			/* Prevents the possible error (null-pointer access) from occuring. */
			{
				/* Closes and releases the database connection. */
				dbConnection.Close();
				dbConnection.Dispose();
				// Clears only the local parameter; the caller's reference still points to the
				// disposed connection.
				dbConnection = null;
			}
		}

		/// <seealso cref="IQuarantineServerDataProvider.GetQuarantineEmailCount"/>
		public uint GetQuarantineEmailCount(Guid uniqueUserID)
		{
			if (!this.IsValidated)
			{
				/* If the database has not been validated yet then tries to validate it now. */
				this.ValidateDatabase();
			}

			using (SqlServerConnection dbConnection = this.CreateConnection())
			/* Creates a new connection object and automatically releases it after use. */
			{
				try
				{
					using (IDbTransaction dbTransaction = dbConnection.BeginTransaction())
					{
						uint quarantineEmailCount = _dataProviderStub.GetQuarantineEmailCount(
							uniqueUserID, dbConnection, dbTransaction
						);

						/* Transaction is initiated in this function so it must be committed
						 * before the connection is destroyed. */
						dbTransaction.Commit();

						return quarantineEmailCount;
					}
				}
				catch (Exception ex)
				{
					if (ExceptionLog.Enabled)
					/* Checks if exception handling is enabled to prevent redundant messages. */
					{
						ExceptionLog.Publish(ex, ExceptionLevelEnum.Error);
					}
				}
				finally
				{
					dbConnection.Close();
				}
			}

			return 0;
		}

		/// <seealso cref="IQuarantineServerDataProvider.DeleteQuarantineEmailList(System.Guid[])"/>
		public void DeleteQuarantineEmailList(Guid[] mailIDs)
		{
			if (!this.IsValidated)
			{
				/* If the database has not been validated yet then tries to validate it now. */
				this.ValidateDatabase();
			}

			// Validation runs before this check, so even an empty call may validate the database.
			if ((mailIDs == null) || (mailIDs.Length == 0))
			{
				/* Nothing to do. */
				return;
			}

			using (SqlServerConnection dbConnection = this.CreateConnection())
			/* Creates a new connection object and automatically releases it after use. */
			{
				try
				{
					using (IDbTransaction dbTransaction = dbConnection.BeginTransaction())
					{
						_dataProviderStub.DeleteQuarantineEmailList(mailIDs, dbConnection,
							dbTransaction);

						/* Transaction is initiated in this function so it must be committed
						 * before the connection is destroyed. */
						dbTransaction.Commit();
					}
				}
				catch (Exception ex)
				{
					if (ExceptionLog.Enabled)
					/* Checks if exception handling is enabled to prevent redundant messages. */
					{
						ExceptionLog.Publish(ex, ExceptionLevelEnum.Error);
					}
				}
				finally
				{
					dbConnection.Close();
				}
			}
		}

		/// <seealso cref="IQuarantineServerDataProvider.DeleteQuarantineEmailList(System.Guid, int)"/>
		public void DeleteQuarantineEmailList(Guid uniqueUserId, int retentionDays)
		{
			if (!this.IsValidated)
			{
				/* If the database has not been validated yet then tries to validate it now. */
				this.ValidateDatabase();
			}

			using (SqlServerConnection dbConnection = this.CreateConnection())
			/* Creates a new connection object and automatically releases it after use. */
			{
				try
				{
					using (IDbTransaction dbTransaction = dbConnection.BeginTransaction())
					{
						using (SqlServerCommand cmd = new SqlServerCommand(dbConnection))
						{
							cmd.Transaction = dbTransaction as DbTransaction;
							// The "#" prefix makes this a session-local temporary table, so
							// concurrent deletions on other connections each get their own copy
							// despite the fixed name.
							string tempTable = "#" + this.TablePrefix +
								TEMPORARY_DELETE_QUARANTINED_EMAILS_TABLE;
							/* Making sure to drop existing table (if any). */
							DropTable(tempTable, cmd);

							/* Create temporary table (automatically dropped when database
							 * connection closes later). */
							cmd.CommandText = "CREATE TABLE " + tempTable +
								" (mailID [UNIQUEIDENTIFIER]);";
							cmd.ExecuteNonQuery();

							/* Filling temporary table with retention time-expired email IDs. */
							cmd.CommandText = "INSERT INTO " + tempTable +
								" SELECT mailID FROM [" + this.TablePrefix + "QuarantinedEmailsEx]" +
								" WHERE uniqueUserID=@userID AND createTimeUtc<@retetionTime;";

							// 'uniqueUserID' parameter
							SqlServerParameter param = new SqlServerParameter("@userID",
								SqlDbType.UniqueIdentifier, dbConnection);
							param.Value = uniqueUserId;
							cmd.Parameters.Add(param);

							// Calculating retention time (in UTC)
							DateTime currentTime = DateTime.UtcNow;
							// Example: with retentionDays 30 and now 2:00 UTC on some day, mails
							// created before 2:00 UTC thirty days earlier are deleted; zero
							// deletes everything created before now, a negative value also reaches
							// into the future.
							DateTime retentionTime = currentTime.AddDays(retentionDays * -1);
							// The cutoff is compared as a Windows file time (100 ns ticks since
							// 1601 UTC), so createTimeUtc must be stored in the same unit.
							long retetionTime = retentionTime.ToFileTimeUtc();

							// 'retetionTime' parameter
							param = new SqlServerParameter("@retetionTime", SqlDbType.BigInt, dbConnection);
							param.Value = retetionTime;
							cmd.Parameters.Add(param);

							cmd.ExecuteNonQuery();
							// The next statements take no parameters; clearing them keeps the
							// command reusable.
							cmd.Parameters.Clear();

							/* Delete email headers. */
							cmd.CommandText = "DELETE FROM [" + this.TablePrefix + "QuarantinedEmailsEx]" +
								" WHERE mailID IN (SELECT mailID FROM " + tempTable + ");";
							// Headers and messages are deleted inside one transaction, so a
							// failure in either rolls back both.
							cmd.ExecuteNonQuery();

							/* Delete email messages. */
							cmd.CommandText = "DELETE FROM [" + this.TablePrefix + "QuarantinedEmailData]" +
								" WHERE mailID IN (SELECT mailID FROM " + tempTable + ");";
							cmd.ExecuteNonQuery();

							/* Explicitly drop temporary table. */
							DropTable(tempTable, cmd);
						}

						/* Transaction is initiated in this function so it must be committed
						 * before the connection is destroyed. */
						dbTransaction.Commit();
					}
				}
				catch (Exception ex)
				{
					if (ExceptionLog.Enabled)
					/* Checks if exception handling is enabled to prevent redundant messages. */
					{
						NameValueCollection customFields = new NameValueCollection();
						customFields.Add("UniqueUserId", Functions.GuidToString(uniqueUserId));
						customFields.Add("RetentionDays",
							retentionDays.ToString(CultureInfo.InvariantCulture));

						ExceptionLog.Publish(ex, ExceptionLevelEnum.Error, customFields);
					}
				}
				finally
				{
					dbConnection.Close();
				}
			}
		}

		/// <seealso cref="IQuarantineServerDataProvider.EmptyQuarantineEmailList(System.Guid)"/>
		public void EmptyQuarantineEmailList(Guid uniqueUserId)
		{
			// Delegates to the list overload so one user is handled by the same per-user loop.
			List<Guid> userIdList = new List<Guid>(1);
			userIdList.Add(uniqueUserId);

			EmptyQuarantineEmailList(userIdList);
		}

		/// <seealso cref="IQuarantineServerDataProvider.EmptyQuarantineEmailList(System.Collections.Generic.List{System.Guid})"/>
		public void EmptyQuarantineEmailList(List<Guid> uniqueUserIdList)
		{
			if (!this.IsValidated)
			{
				/* If the database has not been validated yet then tries to validate it now. */
				this.ValidateDatabase();
			}

			using (SqlServerConnection dbConnection = this.CreateConnection())
			/* Creates a new connection object and automatically releases it after use. */
			{
				try
				{
					using (IDbTransaction dbTransaction = dbConnection.BeginTransaction())
					{
						using (SqlServerCommand cmd = new SqlServerCommand(dbConnection))
						{
							cmd.Transaction = dbTransaction as DbTransaction;
							string tempTable = "#" + this.TablePrefix +
								TEMPORARY_EMPTY_QUARANTINED_EMAILS_TABLE;

							/* Making sure to drop existing table (if any). */
							DropTable(tempTable, cmd);

							/* Create temporary table (automatically dropped when database
							 * connection closes later). */
							cmd.CommandText = "CREATE TABLE " + tempTable +
								" (mailID [UNIQUEIDENTIFIER]);";
							cmd.ExecuteNonQuery();

							// Deletes the headers user by user.
							for (int i = 0, recordsCount = uniqueUserIdList.Count;
								i != recordsCount; ++i)
							{
								// Parameters are cleared on every pass because @userID is added
								// again for each user; adding it twice would fail.
								cmd.Parameters.Clear();

								/* Filling temporary table with email IDs to delete. */
								cmd.CommandText = "INSERT INTO " + tempTable +
									" SELECT mailID FROM [" + this.TablePrefix + "QuarantinedEmailsEx]" +
									" WHERE uniqueUserID=@userID;";

								// 'uniqueUserID' parameter
								SqlServerParameter param = new SqlServerParameter("@userID",
									SqlDbType.UniqueIdentifier, dbConnection);
								param.Value = uniqueUserIdList[i];
								cmd.Parameters.Add(param);

								// The ids are copied before the headers are deleted, since
								// afterwards the user id can no longer select them; the messages
								// are then deleted once for all users.
								cmd.ExecuteNonQuery();

								/* Delete email headers. */
								cmd.CommandText = "DELETE FROM [" + this.TablePrefix + "QuarantinedEmailsEx]" +
									" WHERE uniqueUserID=@userID;";

								cmd.ExecuteNonQuery();
							}

							// Deletes the messages.
							cmd.CommandText = "DELETE FROM [" + this.TablePrefix + "QuarantinedEmailData]" +
								" WHERE mailID IN (SELECT mailID FROM " + tempTable + ");";
							cmd.ExecuteNonQuery();

							/* Explicitly drop temporary table. */
							DropTable(tempTable, cmd);
						}

						/* Transaction is initiated in this function so it must be committed
						 * before the connection is destroyed. */
						dbTransaction.Commit();
					}
				}
				catch (Exception ex)
				{
					if (ExceptionLog.Enabled)
					/* Checks if exception handling is enabled to prevent redundant messages. */
					{
						ExceptionLog.Publish(ex, ExceptionLevelEnum.Error);
					}
				}
				finally
				{
					dbConnection.Close();
				}
			}
		}

		/// <seealso cref="IQuarantineServerDataProvider.FinishGetQuarantinedEmailList(Guid,IQuarantineDatabaseConnection)"/>
		public bool FinishGetQuarantinedEmailList(Guid uniqueUserId, IQuarantineDatabaseConnection dbConnection)
		{
			return FinishGetQuarantinedEmailList(uniqueUserId,
				(dbConnection as QuarantineDatabaseConnection<SqlServerConnection>).InnerConnection);
		}

		private bool FinishGetQuarantinedEmailList(Guid uniqueUserId, IDbConnection dbConnection)
		{
			bool success = false;

			try
			{
				using (IDbTransaction dbTransaction = dbConnection.BeginTransaction())
				{
					// The user id without dashes makes the temporary table name unique per user,
					// e.g. prefix + list name + 32 hex digits, so lists prepared for different
					// users on one connection do not collide.
					string tempTable = "#" + this.TablePrefix +
						TEMPORARY_GET_QUARANTINED_EMAIL_LIST_TABLE +
						uniqueUserId.ToString().Replace("-", string.Empty);

					_dataProviderStub.FinishGetQuarantinedEmailList(uniqueUserId, tempTable,
						dbConnection as SqlServerConnection, dbTransaction);

					/* Transaction is initiated in this function so it must be committed
					 * before the connection is destroyed. */
					dbTransaction.Commit();

					success = true;
				}
			}
			catch (Exception ex)
			{
				if (ExceptionLog.Enabled)
				/* Checks if exception handling is enabled to prevent redundant messages. */
				{
					NameValueCollection customFields = new NameValueCollection();
					customFields.Add("UniqueUserId", Functions.GuidToString(uniqueUserId));

					ExceptionLog.Publish(ex, ExceptionLevelEnum.Error, customFields);
				}
			}

			return success;
		}

		/// <seealso cref="IQuarantineServerDataProvider.GetQuarantinedEmailList(Guid,long,int,IQuarantineDatabaseConnection)"/>
		public QuarantinedEmailList GetQuarantinedEmailList(Guid uniqueUserId,
			long lastSeenEntryId, int numberOfEntries, IQuarantineDatabaseConnection dbConnection)
		{
			return GetQuarantinedEmailList(uniqueUserId, lastSeenEntryId, numberOfEntries,
				(dbConnection as QuarantineDatabaseConnection<SqlServerConnection>).InnerConnection);
		}

		private QuarantinedEmailList GetQuarantinedEmailList(Guid uniqueUserId,
			long lastSeenEntryId, int numberOfEntries, IDbConnection dbConnection)
		{
			QuarantinedEmailList emailList = new QuarantinedEmailList();

			// Only long.MinValue is accepted here, meaning "start from the first entry"; any other
			// value returns an empty list without touching the database, so paging by last seen id
			// is not supported in this edition.
			if (lastSeenEntryId != long.MinValue)
			{
				/* The 'lastSeenEntryId' parameter must be set to 'Int64.MinValue' in this SQL Server
				 * full edition implementation. Anything else returns an empty list. */
				return emailList;
			}

			try
			{
				// The name must match the one built in PrepareGetQuarantinedEmailList and
				// FinishGetQuarantinedEmailList, and the same connection must be passed to all
				// three, because a "#" temporary table exists only on the connection that created
				// it.
				string tempTable = "#" + this.TablePrefix +
					TEMPORARY_GET_QUARANTINED_EMAIL_LIST_TABLE +
					uniqueUserId.ToString().Replace("-", string.Empty);

				emailList = _dataProviderStub.GetQuarantinedEmailList(uniqueUserId,
					lastSeenEntryId, numberOfEntries, tempTable, dbConnection as SqlServerConnection);
			}
			catch (Exception ex)
			{
				if (ExceptionLog.Enabled)
				/* Checks if exception handling is enabled to prevent redundant messages. */
				{
					NameValueCollection customFields = new NameValueCollection();
					customFields.Add("UniqueUserId", Functions.GuidToString(uniqueUserId));
					customFields.Add("LastSeenEntryId",
						lastSeenEntryId.ToString(CultureInfo.InvariantCulture));
					customFields.Add("NumberOfEntries",
						numberOfEntries.ToString(CultureInfo.InvariantCulture));

					ExceptionLog.Publish(ex, ExceptionLevelEnum.Error, customFields);
				}
			}

			return emailList;
		}

		/// <seealso cref="IQuarantineServerDataProvider.GetQuarantinedEmail"/>
		public void GetQuarantinedEmail(Guid uniqueMailID, out Guid uniqueUserID, out byte[] mailData,
			out CompressionTypeEnum compressionType, out int originalLength)
		{
			if (!this.IsValidated)
			{
				/* If the database has not been validated yet then tries to validate it now. */
				this.ValidateDatabase();
			}

			uniqueUserID = Guid.Empty;
			mailData = null;
			compressionType = CompressionTypeEnum.None;
			originalLength = 0;

			using (SqlServerConnection dbConnection = this.CreateConnection())
			{
				try
				{
					_dataProviderStub.GetQuarantinedEmail(uniqueMailID, out uniqueUserID, out mailData,
						out compressionType, out originalLength, dbConnection);
				}
				catch (Exception ex)
				{
					mailData = null;
					if (ExceptionLog.Enabled)
					{
						NameValueCollection customFields = new NameValueCollection();
						customFields.Add("UniqueMailId", Functions.GuidToString(uniqueMailID));

						ExceptionLog.Publish(ex, ExceptionLevelEnum.Error, customFields);
					}
				}
				finally
				{
					dbConnection.Close();
				}
			}
		}

		/// <seealso cref="IQuarantineServerDataProvider.GetQuarantinedEmailIdList"/>
		public List<Guid> GetQuarantinedEmailIdList(Guid uniqueUserId)
		{
			if (!this.IsValidated)
			{
				/* If the database has not been validated yet then tries to validate it now. */
				this.ValidateDatabase();
			}

			List<Guid> emailIdList = new List<Guid>();

			using (SqlServerConnection dbConnection = this.CreateConnection())
			/* Creates a new connection object and automatically releases it after use. */
			{
				try
				{
					emailIdList = _dataProviderStub.GetQuarantinedEmailIdList(uniqueUserId, dbConnection);
				}
				catch (Exception ex)
				{
					if (ExceptionLog.Enabled)
					/* Checks if exception handling is enabled to prevent redundant messages. */
					{
						NameValueCollection customFields = new NameValueCollection();
						customFields.Add("UniqueUserId", Functions.GuidToString(uniqueUserId));

						ExceptionLog.Publish(ex, ExceptionLevelEnum.Error, customFields);
					}
				}
				finally
				{
					dbConnection.Close();
				}
			}

			return emailIdList;
		}

		/// <seealso cref="IQuarantineServerDataProvider.MergeQuarantineEmailList"/>
		public void MergeQuarantineEmailList(List<Guid> uniqueIdList)
		{
			if (!this.IsValidated)
			{
				/* If the database has not been validated yet then tries to validate it now. */
				this.ValidateDatabase();
			}

			if ((uniqueIdList == null) || (uniqueIdList.Count == 0))
			{
				/* Nothing to do. */
				return;
			}

			using (SqlServerConnection dbConnection = this.CreateConnection())
			/* Creates a new connection object and automatically releases it after use. */
			{
				try
				{
					using (IDbTransaction dbTransaction = dbConnection.BeginTransaction())
					{
						_dataProviderStub.MergeQuarantineEmailList(uniqueIdList, dbConnection,
							dbTransaction);

						/* Transaction is initiated in this function so it must be committed
						 * before the connection is destroyed. */
						dbTransaction.Commit();
					}
				}
				catch (Exception ex)
				{
					if (ExceptionLog.Enabled)
					/* Checks if exception handling is enabled to prevent redundant messages. */
					{
						ExceptionLog.Publish(ex, ExceptionLevelEnum.Error);
					}
				}
				finally
				{
					dbConnection.Close();
				}
			}
		}

		/// <seealso cref="IQuarantineServerDataProvider.PrepareGetQuarantinedEmailList(Guid,bool,IQuarantineDatabaseConnection)"/>
		public bool PrepareGetQuarantinedEmailList(Guid uniqueUserId, bool forNotificationMail,
			IQuarantineDatabaseConnection dbConnection)
		{
			return PrepareGetQuarantinedEmailList(uniqueUserId, forNotificationMail,
				(dbConnection as QuarantineDatabaseConnection<SqlServerConnection>).InnerConnection);
		}

		private bool PrepareGetQuarantinedEmailList(Guid uniqueUserId, bool forNotificationMail,
			IDbConnection dbConnection)
		{
			bool success = false;

			try
			{
				using (IDbTransaction dbTransaction = dbConnection.BeginTransaction())
				{
					// This call creates the per-user temporary table that GetQuarantinedEmailList
					// reads and FinishGetQuarantinedEmailList removes; it must run first on the
					// same connection.
					string tempTable = "#" + this.TablePrefix +
						TEMPORARY_GET_QUARANTINED_EMAIL_LIST_TABLE +
						uniqueUserId.ToString().Replace("-", string.Empty);

					_dataProviderStub.PrepareGetQuarantinedEmailList(uniqueUserId, forNotificationMail,
						tempTable, dbConnection as SqlServerConnection, dbTransaction);

					/* Transaction is initiated in this function so it must be committed
					 * before the connection is destroyed. */
					dbTransaction.Commit();

					success = true;
				}
			}
			catch (Exception ex)
			{
				if (ExceptionLog.Enabled)
				/* Checks if exception handling is enabled to prevent redundant messages. */
				{
					NameValueCollection customFields = new NameValueCollection();
					customFields.Add("UniqueUserId", Functions.GuidToString(uniqueUserId));
					customFields.Add("ForNotificationMail", (forNotificationMail == true ? "True" : "False"));

					ExceptionLog.Publish(ex, ExceptionLevelEnum.Error, customFields);
				}
			}

			return success;
		}

		/// <seealso cref="IQuarantineServerDataProvider.QuarantineEmail(QuarantinedEmail)"/>
		public void QuarantineEmail(QuarantinedEmail emailData)
		{
			// Wraps the single mail so both overloads share one transaction path.
			QuarantineEmail(new QuarantinedEmail[] { emailData });
		}

		/// <seealso cref="IQuarantineServerDataProvider.QuarantineEmail(QuarantinedEmail[])"/>
		public void QuarantineEmail(QuarantinedEmail[] emailData)
		{
			if (!this.IsValidated)
			{
				/* If the database has not been validated yet then tries to validate it now. */
				this.ValidateDatabase();
			}

			using (SqlServerConnection dbConnection = this.CreateConnection())
			/* Creates a new connection object and automatically releases it after use. */
			{
				try
				{
					using (IDbTransaction dbTransaction = dbConnection.BeginTransaction())
					{
						_dataProviderStub.QuarantineEmail(emailData, dbConnection, dbTransaction);

						/* Transaction is initiated in this function so it must be committed
						 * before the connection is destroyed. */
						dbTransaction.Commit();
					}
				}
				catch (Exception ex)
				{
					if (ExceptionLog.Enabled)
					/* Checks if exception handling is enabled to prevent redundant messages. */
					{
						ExceptionLog.Publish(ex, ExceptionLevelEnum.Error);
					}
					throw;
				}
				finally
				{
					dbConnection.Close();
				}
			}
		}

		/// <seealso cref="IQuarantineServerDataProvider.SetQuarantinedEmailNotificationState"/>
		public void SetQuarantinedEmailNotificationState(Guid uniqueUserId,
			QuarantinedEmailNotificationStateEnum notificationState,
			IQuarantineDatabaseConnection dbConnection)
		{
			SetQuarantinedEmailNotificationState(uniqueUserId, notificationState,
				(dbConnection as QuarantineDatabaseConnection<SqlServerConnection>).InnerConnection);
		}

		private void SetQuarantinedEmailNotificationState(Guid uniqueUserId,
			QuarantinedEmailNotificationStateEnum notificationState, IDbConnection dbConnection)
		{
			try
			{
				using (IDbTransaction dbTransaction = dbConnection.BeginTransaction())
				{
					// Uses the same per-user temporary table as the list calls, so it only finds
					// the prepared list when given the connection that
					// PrepareGetQuarantinedEmailList used.
					string tempTable = "#" + this.TablePrefix +
						TEMPORARY_GET_QUARANTINED_EMAIL_LIST_TABLE +
						uniqueUserId.ToString().Replace("-", string.Empty);

					_dataProviderStub.SetQuarantinedEmailNotificationState(uniqueUserId,
						notificationState, tempTable, dbConnection as SqlServerConnection, dbTransaction);

					/* Transaction is initiated in this function so it must be committed
					 * before the connection is destroyed. */
					dbTransaction.Commit();
				}
			}
			catch (Exception ex)
			{
				if (ExceptionLog.Enabled)
				/* Checks if exception handling is enabled to prevent redundant messages. */
				{
					NameValueCollection customFields = new NameValueCollection();
					customFields.Add("UniqueUserId", Functions.GuidToString(uniqueUserId));
					customFields.Add("NotificationState",
						((byte)notificationState).ToString(CultureInfo.InvariantCulture));

					ExceptionLog.Publish(ex, ExceptionLevelEnum.Error, customFields);
				}
			}
		}

		#endregion

		#region Private member declarations

		/// <summary>
		/// SQL Server type of this data provider class; full edition of SQL Server
		/// is used in this provider.
		/// </summary>
		private const SqlServerTypeEnum SQL_SERVER_TYPE = SqlServerTypeEnum.FullEdition;

		private const string TABLE_PREFIX = "QUARANTINE_";

		private const string TEMPORARY_GET_QUARANTINED_EMAIL_LIST_TABLE = "TEMP_GET_QUARANTINED_EMAIL_LIST";

		private const string TEMPORARY_DELETE_QUARANTINED_EMAILS_TABLE = "TEMP_DELETE_QUARANTINED_EMAILS";

		private const string TEMPORARY_EMPTY_QUARANTINED_EMAILS_TABLE = "TEMP_EMPTY_QUARANTINED_EMAILS";

		/// <summary>
		/// Data provider stub to help with complex tasks.
		/// </summary>
		private readonly ISqlServerQuarantineServerDataProviderStub _dataProviderStub;

		/// <summary>
		/// Drops the specified temporary table and does not raise exception in case
		/// of error.
		/// </summary>
		/// <param name="tableName">Name of the temporary table to remove.</param>
		/// <param name="cmd">Sql Server command object.</param>
		private static void DropTable(string tableName, SqlServerCommand cmd)
		{
			/* Not opening a new transaction here is intended. */
			try
			{
				/* Dropping temporary table. */
				cmd.CommandText = "DROP TABLE " + tableName + ";";
				// Overwrites cmd.CommandText, so callers must set their next statement after
				// calling this.
				cmd.ExecuteNonQuery();
			}
			catch (Exception)
			{
				/* No exception should be raised in this case - there is a chance that
				 * the table does not exist.
				 * Exceptions should be dropped silently because they don't affect
				 * the workflow. */
			}
		}

		#endregion
	}
}
