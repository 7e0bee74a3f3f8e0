using System;
using System.Collections.Generic;
using System.Reflection;
using PellaLor.Common.Data;
using PellaLor.Common.Data.SqlServer;
using PellaLor.Common.Datatypes;
using PellaLor.Common.UserDirectory;
using PellaLor.Enterprise.Data.SqlServer.FullEdition;
using PellaLor.Common.Diagnostics;
using PellaLor.Common;
using PellaLor.Enterprise.Data.SqlServer;

namespace PellaLor.Exchange.Data.SqlServer.FullEdition
	{
	///<summary>
	/// SQL Server (full edition) data provider for SEM.
	///</summary>
	internal class SqlServerExchangeDataProviderFullEdition : SqlServerEnterpriseDataProviderFullEdition<ISqlServerExchangeDataProviderStub>, IExchangeDataProvider, ISEMv3DatabaseConversionProvider
		{
		/// <summary>
		/// Placed in front of every table name, so SEM tables can share a SQL Server database with
		/// tables of other products.
		/// </summary>
		private const string TABLE_PREFIX = "SEM_";

		/// <summary>
		/// Identifies the name of the database file
		/// </summary>
		private string databaseFileName = "sem.dat";

		/// <summary>
		/// Initializes a new instance of the <see cref="SqlServerExchangeDataProviderFullEdition" /> class.
		/// </summary>
		public SqlServerExchangeDataProviderFullEdition()
			: base(SqlServerTypeEnum.MsSql)
			{
			AddDatabaseResource(
				"PellaLor.Exchange.Data.SqlServer.Resources.DBStructure.xml",
				"PellaLor.Exchange.Data.SqlServer.Resources.DBData.xml", Assembly.GetExecutingAssembly());
			}

		/// <summary>
		/// Initializes the DataProviderStup by creating a instance of the stup with correct TablePrefix
		/// </summary>
		/// <returns>The initialized stub</returns>
		protected override ISqlServerExchangeDataProviderStub InitializeDataProviderStup()
			{
			// The stub gets the shared SyncObject and the SEM_ prefix, so its SQL runs against the
			// prefixed tables under the same lock as this provider.
			return new SqlServerExchangeDataProviderStub(SqlServerTypeEnum.MsSql, SyncObject, TablePrefix);
			}

		/// <summary>
		/// Gets the table prefix, used to distinguish tables from other databases not being updated yet
		/// </summary>
		/// <value>The table prefix.</value>
		public override string TablePrefix
			{
			get { return TABLE_PREFIX; }
			}


		/// <summary>
		/// Is database version is supported by this version of the PellaLor product.
		/// </summary>
		/// <value><b>true</b> if database version is supported by this version of the PellaLor product; otherwise <b>false</b>.</value>
		public override bool IsSupportedBySolution
			{
			get
				{
				return true;
				}
			}

		/// <summary>
		/// Database type
		/// </summary>
		public override DatabaseTypeEnum DatabaseType
			{
			get { return DatabaseTypeEnum.MsSql; }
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
			return base.SetRecords(sourceDbType, tableName,
				columnNames,
				rows, iterationStatus);
			}

		/// <summary>
		/// Identifies the name of the database file
		/// </summary>
		/// <value>The name of the database file.</value>
		public override string DatabaseFileName
			{
			get
				{
				return databaseFileName;
				}
			set
				{
				databaseFileName = value;
				}
			}

		/// <summary>
		/// Deletes the user with the specified unique ID.
		/// </summary>
		/// <param name="uniqueId">The unique ID.</param>
		/// <param name="reloadUserCache">Specifies whether the database user cache should be reloaded.</param>
		/// <seealso cref="SqlServerExchangeDataProviderFullEdition.DeleteUsers" />
		public override void DeleteUser(ClusterAwareData<Guid> uniqueId, bool reloadUserCache)
			{
			// The one-item list takes the cluster key of the single id, so the batch path treats
			// it like any other caller.
			ClusterAwareDataList<Guid> idList = new ClusterAwareDataList<Guid>(1, uniqueId.ClusterObjectKey);
			idList.Add(uniqueId);
			DeleteUsers(idList, reloadUserCache);
			}

		/// <summary>
		/// Deletes multiple users given by their unique ids.
		/// </summary>
		/// <param name="uniqueIdList">The unique ids of the users to delete.</param>
		///	<param name="reloadUserCache">
		///		If <b>true</b> the cache of the data providers user directory will be reloaded.
		///	</param>
		/// <seealso cref="SqlServerExchangeDataProviderFullEdition.DeleteUser"/>
		public override void DeleteUsers(ClusterAwareDataList<Guid> uniqueIdList, bool reloadUserCache)
			{
			if (!IsValidated)
				{
				ValidateDatabase();
				}

			using (SqlServerConnection connection = CreateConnection())
				{
				// The stub does the delete on a connection owned here. The using block closes that
				// connection before the cache reload, and this method adds no error handling of
				// its own.
				DataProviderStub.DeleteUsers(uniqueIdList, reloadUserCache, connection);
				}

			// Runs after the connection is closed. If the stub throws, the cache is not reloaded.
			if (reloadUserCache)
				{
				ReloadUserCache();
				}
			}

		/// <summary>
		/// Adds or updates user settings in the database.
		/// </summary>
		/// <typeparam name="TUserType">Type of the user type.</typeparam>
		/// <param name="clusterAwareUserList">The cluster aware user list.</param>
		/// <param name="reloadUserCache"><b>true</b> if the data providers user cache should be reloaded; otherwise <b>false</b></param>
		public override void SetUserInformation<TUserType>(ClusterAwareDataList<TUserType> clusterAwareUserList, bool reloadUserCache)
			{
			if (!IsValidated)
				{
				ValidateDatabase();
				}

			using (SqlServerConnection connection = CreateConnection())
				{
				DataProviderStub.SetUserInformation(clusterAwareUserList.Data, reloadUserCache, connection);
				}

			// The cluster update key is recorded only after the stub call returns without throwing
			// and before the cache is reloaded.
			SetClusterAwareUpdateKey(clusterAwareUserList);

			if (reloadUserCache)
				{
				ReloadUserCache();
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
			throw new NotImplementedException("As SEM doesn't support database user directory - this method has not been implemented");
			}

		/// <summary>
		/// Gets the SEMv3 configuration (version 3.0, 3.8 and 3.9).
		/// </summary>
		/// <param name="key">The key.</param>
		/// <returns>a list of name value pairs</returns>
		public List<Pair<string, string>> GetSEMv3Configuration(string key)
			{
			if (!IsValidated)
				{
				ValidateDatabase();
				}

			List<Pair<string, string>> configRecords;

			using (SqlServerConnection connection = CreateConnection())
				{
				configRecords = DataProviderStub.GetSEMv3Configuration(key, connection);
				}
			return configRecords;
			}

		/// <summary>
		/// Retrieves the user database state data for the user with the given unique id.
		/// </summary>
		/// <param name="uniqueId">The unique id of the user of interest.</param>
		/// <param name="userDbState">
		/// The object containing the user's database status.
		/// </param>
		/// <returns><b>true</b> if the user is found in the database, otherwise <b>false</b> is returned.</returns>
		public bool GetUserDBStateByUniqueID(Guid uniqueId, out ExchangeUserDatabaseState userDbState)
			{
			// Assigned before validation so the out value is null if ValidateDatabase throws.
			userDbState = null;

			if (!IsValidated)
				{
				ValidateDatabase();
				}

			using (SqlServerConnection connection = CreateConnection())
				{
				// Returning inside the using block still disposes the connection.
				return DataProviderStub.GetUserDBStateByUniqueID(uniqueId, connection, out userDbState);
				}
			}

		/// <summary>
		/// Retrieves the database user with the specified unique ID.
		/// </summary>
		/// <param name="uniqueID">The unique id .</param>
		/// <param name="user">The user.</param>
		/// <seealso cref="SqlServerExchangeDataProviderFullEdition.DeleteUsers" />
		public override bool GetDatabaseUserByUniqueID<TUserType>(Guid uniqueID, out TUserType user)
			{
			// The database user directory is not supported here, so this always throws.
			throw new NotImplementedException("As SEM doesn't support database user directory - this method has not been implemented");
			}

		/// <summary>
		/// Retrieve all user unique ids in the database.
		/// </summary>
		/// <returns>An array containing all user's unique ids in the database.</returns>
		public override List<Guid> GetAllUserUniqueIDs()
			{
			if (!IsValidated)
				{
				ValidateDatabase();
				}

			using (SqlServerConnection connection = CreateConnection())
				{
				// Each read opens a fresh connection that is disposed when the call returns.
				return DataProviderStub.GetAllUserUniqueIDs(connection);
				}
			}

 		/// <summary>
		/// Retrieves the user state of the user with the given unique id.
		/// </summary>
		/// <param name="uniqueId">
		/// The unique id of the user of interest.
		/// </param>
		/// <returns>
		/// The user state.
		/// </returns>
		public override UserStateEnum GetUserStateByUniqueID(Guid uniqueId)
			{
			if (!IsValidated)
				{
				ValidateDatabase();
				}

			using (SqlServerConnection connection = CreateConnection())
				{
				return DataProviderStub.GetUserStateByUniqueID(uniqueId, connection);
				}
			}
		}
	}
