using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Data.SQLite;
using System.Data.SqlTypes;
using System.Reflection;
using System.Text;
using PellaLor.Common;
using PellaLor.Common.Data;
using PellaLor.Common.Data.SQLite;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.UserDirectory;
using PellaLor.Enterprise.Data.SQLite;

namespace PellaLor.Exchange.Data.SQLite
	{
	///<summary>
	/// The main class for the SQLite database for PellaLor Exchange.
	///</summary>
	internal sealed class DataProvider : Enterprise.Data.SQLite.DataProvider, IExchangeDataProvider, ISEMv3DatabaseConversionProvider
		{
		/// <summary>
		/// Identifies the name of the database file
		/// </summary>
		private string databaseFileName = "sem.dat";


		/// <summary>
		/// Initializes a new instance of the <see cref="DataProvider" /> class.
		/// </summary>
		public DataProvider()
			{
			// Table structure and seed data come from resources embedded in this assembly. The
			// names must match the manifest resource names exactly.
			AddDatabaseResource(
				"PellaLor.Exchange.Data.SQLite.Resources.DBStructure.xml",
				"PellaLor.Exchange.Data.SQLite.Resources.DBData.xml", Assembly.GetExecutingAssembly());
			}

		/// <summary>
		/// Gets or sets the name of the database file.
		/// </summary>
		public override string DatabaseFileName
			{
			set
				{
				databaseFileName = value;
				}
			get
				{
				return databaseFileName;
				}
			}

		/// <summary>
		/// Replaces the current database user list with the informations contained in the given list.
		/// </summary>
		/// <typeparam name="TUserType">The type of the user type.</typeparam>
		/// <param name="userList">The user list.</param>
		/// <param name="reloadUserCache"><b>true</b> if the data providers user cache should be reloaded; otherwise <b>false</b>.</param>
		public override void UpdateDatabaseUserList<TUserType>(ClusterAwareDataList<TUserType> userList, bool reloadUserCache)
			{
			// This provider always rejects database user directory operations with
			// NotImplementedException.
			throw new NotImplementedException("As SEM doesn't support database user directory - this method has not been implemented");
			}

		/// <summary>
		/// Deletes the user with the giving unique id.
		/// </summary>
		///
		/// <param name="uniqueID">
		/// The unique ID.
		/// </param>
		/// <param name="reloadUserCache"><b>true</b> if the data providers user cache should be reloaded; otherwise <b>false</b>.</param>
		/// <seealso cref="DataProvider.DeleteUsers" />
		public override void DeleteUser(
			ClusterAwareData<Guid> uniqueID, bool reloadUserCache)
			{
			List<Guid> ids = new List<Guid>(1);
			ids.Add(uniqueID);
			DeleteUsers(new ClusterAwareDataList<Guid>(ids, uniqueID.ClusterObjectKey), reloadUserCache);
			}

		/// <summary>
		/// Deletes multiple users given by their unique ids.
		/// </summary>
		/// <param name="uniqueIDList">The unique ids of the users to delete.</param>
		///	<param name="reloadUserCache">
		/// If <b>true</b> the cache of the data providers user directory will be reloaded.
		/// </param>
		/// <seealso cref="DataProvider.DeleteUser"/>
		public override void DeleteUsers(
			ClusterAwareDataList<Guid> uniqueIDList, bool reloadUserCache)
			{
			if (!IsValidated)
				{
				ValidateDatabase();
				}

			SQLiteConnectionEx connection = null;
			// Holds the text of the statement being run so the catch block can log which statement
			// failed.
			string sql = string.Empty;

			try
				{
				// The writer lock covers the whole transaction and the cache reload. It is
				// released in finally on every path.
				AcquireWriterLock();
				connection = CreateConnection();

				using (IDbTransaction transaction = connection.BeginTransaction())
					{
					using (IDbCommand command = connection.CreateCommand())
						{
						//---------------------------------------------------------------
						// First, remove the user data
						command.CommandText =
							sql = "DELETE FROM Users WHERE uniqueID=@uniqueID";

						SQLiteParameter uniqueIDParam = null;
						int guidCount = uniqueIDList.Count;

						for(int i = 0; i != guidCount; i++)
							{
							// Cleared on each pass so the command carries only the current
							// @uniqueID parameter.
							command.Parameters.Clear();
							uniqueIDParam = new SQLiteParameter("@uniqueID", DbType.String);
							uniqueIDParam.Value = Functions.GuidToString(uniqueIDList[i]);
							command.Parameters.Add(uniqueIDParam);
							command.ExecuteNonQuery();
							}
						//---------------------------------------------------------------
						// Secondly, 'clear' statistics 
						//		- i.e. point the users' statistics records at the guid map id of the empty GUID.
						var cmdText = new StringBuilder(1024);
						bool first;
						int i2, count;
						while (guidCount > 0)
							{
							// The builder and the command are reused across batches, so both are
							// reset before each statement is built.
							cmdText.Length = 0;
							command.Parameters.Clear();
							// UserStatistics keys users by the Int64 guid map id, while Users keys
							// them by the GUID string, so the two steps bind different parameter
							// types.
							cmdText.Append("UPDATE UserStatistics SET uniqueID=@emptyID WHERE uniqueID IN (");

							uniqueIDParam = new SQLiteParameter("@emptyID", DbType.Int64);
							// Statistics rows are not deleted but moved to the map id of
							// Guid.Empty, so totals survive the user's removal. The id is looked
							// up again for each batch inside the same transaction.
							uniqueIDParam.Value = GetGuidMapId(Guid.Empty, connection);
							command.Parameters.Add(uniqueIDParam);

							first = true;
							i2 = guidCount;
							// Deletes in batches of at most 100 ids, walking the list from its
							// end. For 250 ids the batches are 249 to 150, 149 to 50, then 49 to
							// 0, so 100, 100 and 50 parameters. An empty list skips both loops and
							// only the guid map step runs.
							count = Math.Max(0, guidCount - 100);
							do
								{
								i2--;
								// Parameter names carry the list index, so they stay unique within
								// a batch.
								uniqueIDParam = new SQLiteParameter("@guid" + i2, DbType.Int64);
								uniqueIDParam.Value = GetGuidMapId(uniqueIDList[i2], connection);
								command.Parameters.Add(uniqueIDParam);
								if (first)
									{
									cmdText.Append("@guid" + i2);
									first = false;
									}
								else
									cmdText.Append(",@guid" + i2);
								} while (i2 > count);

							cmdText.Append(");");
							command.CommandText =
								sql = cmdText.ToString();
							command.ExecuteNonQuery();
							guidCount = count;
							}
						}
					//---------------------------------------------------------------
					// Finally, remove the users' guid map entries
					DeleteGuidMapID(uniqueIDList, connection);
					transaction.Commit();
					}

				// The cache is reloaded only after a successful commit, while the writer lock is
				// still held.
				if (reloadUserCache)
					{
					ReloadUserCache();
					}
				}
			catch (Exception err)
				{
				// The error is only published together with the last SQL text and is not rethrown,
				// so the caller cannot tell a failed delete from a successful one. The transaction
				// is disposed without Commit, which rolls back every step.
				NameValueCollection extraProperties = new NameValueCollection(3);
				extraProperties.Add("sql", sql);				
				if (ExceptionLog.Enabled)
					ExceptionLog.Publish(err, extraProperties);
				}
			finally
				{
				ReleaseWriterLock();
				}
			}

		/// <summary>
		/// Retrieves the user database state data for the user with the given unique id.
		/// </summary>
		/// <param name="uniqueID">
		/// The unique id of the user of interest.
		/// </param>
		/// <param name="userDBState">
		/// The object containing the user's database status.
		/// </param>
		/// <returns>
		/// <b>true</b> if the user is found in the database, otherwise <b>false</b> is returned.
		/// </returns>
		public bool GetUserDBStateByUniqueID(Guid uniqueID, out ExchangeUserDatabaseState userDBState)
			{
			userDBState = null;

			if (!IsValidated)
				{
				ValidateDatabase();
				}

			try
				{
				AcquireWriterLock();
				SQLiteConnectionEx connection = CreateConnection();

				using (SQLiteCommand command = connection.CreateCommand())
					{
					command.CommandText =
						"SELECT userstate, usergroupID, policyGUID, userConfigurationPolicyGUID, languageID, securityType FROM Users " +
						"WHERE uniqueID=@uniqueID LIMIT 1;";
					SQLiteParameter uniqueIDParam = new SQLiteParameter("@uniqueID", DbType.String);
					uniqueIDParam.Value = Functions.GuidToString(uniqueID);
					command.Parameters.Add(uniqueIDParam);

					using (SQLiteDataReader reader = command.ExecuteReader(CommandBehavior.SingleResult))
						{
						if (reader.Read())
							{
							// Column ordinals must match the SELECT list. userstate and
							// securityType are stored as bytes and cast to their enums.
							userDBState = new ExchangeUserDatabaseState(
								uniqueID,
								(UserStateEnum)reader.GetByte(0),
								reader.GetGuid(1),
								reader.GetGuid(2),
								reader.GetGuid(3),
								reader.GetInt32(4),
								(PellaLor.Common.Plugin.v1.UserDirectory.SecurityTypeEnum)reader.GetByte(5));
							}
						}
					}
				}
			catch (Exception err)
				{
				if (ExceptionLog.Enabled)
					ExceptionLog.Publish(err);
				// Any failure also yields null, so a false result means either no such user or a
				// read error.
				userDBState = null;
				}
			finally
				{
				ReleaseWriterLock();
				}
			return (userDBState != null);
			}

		/// <summary>
		/// Retrieves the database user with the specified unique ID.
		/// </summary>
		///
		/// <param name="uniqueID">
		/// The unique id .
		/// </param>
		/// <param name="user">
		/// The user.
		/// </param>
		/// <seealso cref="DataProvider.DeleteUsers" />
		public override bool GetDatabaseUserByUniqueID<TUserType>(Guid uniqueID, out TUserType user)
			{
			throw new NotImplementedException("As SEM doesn't support database user directory - this method has not been implemented");
			}

		/// <summary>
		/// Gets the SEMv3 configuration (version 3.0, 3.8 and 3.9).
		/// </summary>
		/// <param name="key">The key.</param>
		/// <returns>
		/// a list of name value pairs
		/// </returns>
		public List<Pair<string, string>> GetSEMv3Configuration(string key)
			{
			List<Pair<string, string>> config = new List<Pair<string, string>>();

			if (!IsValidated)
				{
				ValidateDatabase();
				}
			try
				{
				AcquireWriterLock();
				SQLiteConnectionEx connection = CreateConnection();

				using (IDbTransaction tr = connection.BeginTransaction())
					{
					using (IDbCommand cmd = connection.CreateCommand())
						{
						cmd.CommandText =
							"SELECT name, value FROM Configuration WHERE key=@key;";
						SQLiteParameter keyParam = new SQLiteParameter("@key", DbType.String);
						keyParam.Value = key;
						cmd.Parameters.Add(keyParam);
						using (SQLiteDataReaderEx reader = new SQLiteDataReaderEx(cmd.ExecuteReader()))
							{
							while (reader.Read())
								{
								// Each row becomes a name/value pair. Any exception is swallowed,
								// so a failure returns the rows read so far, or an empty list.
								config.Add(new Pair<string, string>(reader.GetString(0), reader.GetString(1), null));
								}
							}
						}
					}
				}
			catch (Exception)
				{
				// do nothing
				}
			finally
				{
				ReleaseWriterLock();
				}
			return config;
			}

		/// <summary>
		///  Is database version is supported by this version of the PellaLor product.
		/// </summary>
		/// <value><b>true</b> if database version is supported by this version of the PellaLor product; otherwise <b>false</b>.</value>
		public override bool IsSupportedBySolution
			{
			get { return true;}
			}

		/// <summary>
		/// Identifies the logical name of the database used in installation and diagnostic scripts
		/// </summary>
		/// <value>The logical name of the database used in installation and diagnostic scripts</value>
		public override string DatabaseLogicalName { get { return "SEM"; } }

		/// <summary>
		/// Converts the current database version to another database version
		/// </summary>
		/// <param name="destinationDb">destination data provider</param>
		/// <returns><b>true</b> if the database was converted; otherwise <b>false</b>.</returns>
		public override bool ConvertTo(IDatabaseObject destinationDb)
			{
			return base.ConvertTo(destinationDb);
			}

		/// <summary>
		/// Sets multiple records from a source database to the current database version
		/// </summary>
		/// <param name="sourceDbType">Type of the source database</param>
		/// <param name="tableName">Name of the table.</param>
		/// <param name="columnNames">columns/fields in the table.</param>
		/// <param name="rows">records in the table.</param>
		/// <param name="iterationStatus">iteration status for which the conversion is being processed.</param>
		/// <returns><b>true</b> if the conversion of the table completed successfully; otherwise <b>false</b>.</returns>
		public override bool SetRecords(DatabaseTypeEnum sourceDbType, string tableName,
		                               List<string> columnNames,
		                               List<object[]> rows, DatabaseConversionIterationEnum iterationStatus)
			{
			#region SEMv3 - UserGroups
			if (Functions.StringCompareIgnoreCase(tableName, "UserGroups"))
				{
				// Maps each destination column to the type the base conversion uses for it. The
				// capacity equals the number of columns added. Table names are compared ignoring
				// case, and at most one branch matches.
				_destinationColumnDefinition =
					new Dictionary<string, DbType>(10);
				_destinationColumnDefinition.Add("usergroupID", DbType.String);
				_destinationColumnDefinition.Add("name", DbType.String);
				_destinationColumnDefinition.Add("deleted", DbType.Boolean);
				_destinationColumnDefinition.Add("defaultLanguage", DbType.Int32);
				_destinationColumnDefinition.Add("moneySavedRatio", DbType.Decimal);
				_destinationColumnDefinition.Add("moneySavedCurrencySymbol", DbType.String);
				_destinationColumnDefinition.Add("domains", DbType.String);
				_destinationColumnDefinition.Add("administrationModuleAddress", DbType.String);
				_destinationColumnDefinition.Add("administrationModulePort", DbType.Int16);
				_destinationColumnDefinition.Add("systemMailAddress", DbType.String);
				}
			#endregion
			#region SEMv3 - Statistics
			if (Functions.StringCompareIgnoreCase(tableName, "Statistics"))
				{
				_destinationColumnDefinition = new Dictionary<string, DbType>(11);
				_destinationColumnDefinition.Add("createtime", DbType.Int64);
				_destinationColumnDefinition.Add("hour", DbType.Byte);
				_destinationColumnDefinition.Add("filterGUID", DbType.UInt64);
				_destinationColumnDefinition.Add("processed", DbType.UInt64);
				_destinationColumnDefinition.Add("blocked", DbType.UInt64);
				_destinationColumnDefinition.Add("ignored", DbType.UInt64);
				_destinationColumnDefinition.Add("userBlocked", DbType.UInt64);
				_destinationColumnDefinition.Add("userUnBlocked", DbType.UInt64);
				_destinationColumnDefinition.Add("usergroupID", DbType.UInt64);
				_destinationColumnDefinition.Add("policyGUID", DbType.UInt64);
				_destinationColumnDefinition.Add("processingServerID", DbType.UInt64);
				}
			#endregion
			#region SEMv3 - UserStatistics
			if (Functions.StringCompareIgnoreCase(tableName, "UserStatistics"))
				{
				_destinationColumnDefinition = new Dictionary<string, DbType>(12);
				_destinationColumnDefinition.Add("createtime", DbType.Int64);
				_destinationColumnDefinition.Add("hour", DbType.Byte);
				_destinationColumnDefinition.Add("uniqueID", DbType.UInt64);
				_destinationColumnDefinition.Add("filterGUID", DbType.UInt64);
				_destinationColumnDefinition.Add("processed", DbType.UInt64);
				_destinationColumnDefinition.Add("blocked", DbType.UInt64);
				_destinationColumnDefinition.Add("ignored", DbType.UInt64);
				_destinationColumnDefinition.Add("userBlocked", DbType.UInt64);
				_destinationColumnDefinition.Add("userUnBlocked", DbType.UInt64);
				_destinationColumnDefinition.Add("usergroupID", DbType.UInt64);
				_destinationColumnDefinition.Add("policyGUID", DbType.UInt64);
				_destinationColumnDefinition.Add("processingServerID", DbType.UInt64);
				}
			#endregion
			#region SEMv3 - Notifications
			if (Functions.StringCompareIgnoreCase(tableName, "Notifications"))
				{
				_destinationColumnDefinition = new Dictionary<string, DbType>(4);
				_destinationColumnDefinition.Add("uniqueID", DbType.String);
				_destinationColumnDefinition.Add("emailAddress", DbType.String);
				_destinationColumnDefinition.Add("notificationType", DbType.UInt16);
				_destinationColumnDefinition.Add("usergroupID", DbType.String);
				}
			#endregion
			#region SEMv3 - DatabaseLog
			if (Functions.StringCompareIgnoreCase(tableName, "DatabaseLog"))
				{
				_destinationColumnDefinition = new Dictionary<string, DbType>(5);
				_destinationColumnDefinition.Add("createtime", DbType.Int64);
				_destinationColumnDefinition.Add("type", DbType.Int16);
				_destinationColumnDefinition.Add("level", DbType.Int16);
				_destinationColumnDefinition.Add("message", DbType.String);
				_destinationColumnDefinition.Add("userID", DbType.String);
				}
			#endregion
			#region SEMv3 - GuidMap
			if (Functions.StringCompareIgnoreCase(tableName, "GuidMap"))
				{
				_destinationColumnDefinition = new Dictionary<string, DbType>(2);
				_destinationColumnDefinition.Add("guid", DbType.String);
				_destinationColumnDefinition.Add("id", DbType.UInt64);
				}
			#endregion
			#region SEMv3 - Users (special because the uniqueID is now a GUID string - used as PK)
			// Users keeps uniqueID as a GUID string primary key, whereas the statistics tables
			// hold UInt64 guid map ids for their GUID columns.
			if (Functions.StringCompareIgnoreCase(tableName, "Users"))
				{
				_destinationColumnDefinition = new Dictionary<string, DbType>(8);
				_destinationColumnDefinition.Add("uniqueID", DbType.String);
				_destinationColumnDefinition.Add("username", DbType.String);
				_destinationColumnDefinition.Add("userstate", DbType.Byte);
				_destinationColumnDefinition.Add("usergroupID", DbType.String);
				_destinationColumnDefinition.Add("policyGUID", DbType.String);
				_destinationColumnDefinition.Add("userConfigurationPolicyGUID", DbType.String);
				_destinationColumnDefinition.Add("languageID", DbType.Int32);
				_destinationColumnDefinition.Add("securityType", DbType.Byte);
				}
			#endregion
			return base.SetRecords(sourceDbType, tableName,
				columnNames,
				rows, iterationStatus);
			}
		}
	}
