/*
 * Provides the mail gateway's SQL Server data access for users, domains and legacy notifications
 * by handing each request to the stub created in InitializeDataProviderStup, along with a
 * connection (and, for writes, a transaction) opened here. Each public operation first calls
 * ValidateDatabase when IsValidated is false, then opens a new connection for that call alone.
 * Writes run the stub call and SetClusterAwareUpdateKey in one transaction, so the data change and
 * its cluster marker commit together. Most operations log exceptions and return a default, but
 * DeleteUsers, GetUserDBStateByUniqueID, GetAllUserUniqueIDs and GetUserStateByUniqueID let stub
 * exceptions reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using PellaLor.Enterprise.Data;
using PellaLor.Enterprise.Data.SqlServer.FullEdition;
using PellaLor.Enterprise.Plugin.v1.Client.Service.NotificationManager;
using PellaLor.MailGateway.UserDirectory;
using PellaLor.Common.Data;
using PellaLor.Common.Data.SqlServer;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.UserDirectory;

namespace PellaLor.MailGateway.Data.SqlServer.FullEdition
{
	internal class SqlServerMailGatewayDataProviderFullEdition :
		SqlServerEnterpriseDataProviderFullEdition<ISqlServerMailGatewayDataProviderStub>,
		IMailGatewayDataProvider
	{
		/// <summary>
		/// Returned by TablePrefix and passed to the stub's constructor, so the stub's table names
		/// carry the same prefix.
		/// </summary>
		private const string TABLE_PREFIX = "SMG_";

		/// <summary>
		/// Default file name, which the DatabaseFileName setter can replace.
		/// </summary>
		private string _databaseFileName = "smg.dat";

		public SqlServerMailGatewayDataProviderFullEdition()
			: base(SqlServerTypeEnum.LocalServer)
		{
			// The two names must match embedded resources in this assembly, since they are looked
			// up through GetExecutingAssembly.
			AddDatabaseResource(
				"PellaLor.MailGateway.Data.SqlServer.Resources.DBStructure.xml",
				"PellaLor.MailGateway.Data.SqlServer.Resources.DBData.xml",
				Assembly.GetExecutingAssembly());
		}

		protected override ISqlServerMailGatewayDataProviderStub InitializeDataProviderStup()
		{
			// The stub gets the base's SyncObject and TablePrefix, so it shares that object and
			// table naming with this provider.
			return new SqlServerMailGatewayDataProviderStub(
				SqlServerTypeEnum.LocalServer, SyncObject, TablePrefix);
		}

		public override string TablePrefix
		{
			get { return TABLE_PREFIX; }
		}

		public override bool IsSupportedBySolution
		{
			get { return true; }
		}

		public override DatabaseTypeEnum DatabaseType
		{
			get { return DatabaseTypeEnum.Mail; }
		}

		public override string DatabaseLogicalName
		{
			get { return "SMTP"; }
		}

		public override string DatabaseFileName
		{
			get { return _databaseFileName; }
			set { _databaseFileName = value; }
		}

		public override bool GetDatabaseUserByUniqueID<TDatabaseUserType>(Guid uniqueID, out TDatabaseUserType user)
		{
			if (!IsValidated)
			{
				ValidateDatabase();
			}

			SqlServerConnection connection = null;
			try
			{
				connection = CreateConnection();
				return DataProviderStub.GetDatabaseUserByUniqueID(uniqueID, out user, connection);
			}
			catch (Exception ex)
			{
				if (ExceptionLog.Enabled)
				{
					ExceptionLog.Publish(ex, ExceptionLevelEnum.Error);
				}
				// An out parameter must be assigned on every path. On failure the caller gets
				// false and the type's default value, which is null for reference types.
				user = default(TDatabaseUserType);
				return false;
			}
			finally
			{
				// connection is still null here if CreateConnection threw, so Close and Dispose
				// are skipped.
				if (connection != null)
				{
					connection.Close();
					connection.Dispose();
				}
			}
		}

		public override void DeleteUser(ClusterAwareData<Guid> uniqueId, bool reloadUserCache)
		{
			// Wraps the single id in a one-item list with the same ClusterObjectKey. Single and
			// bulk deletes then share one path, including the cluster key and the cache reload.
			ClusterAwareDataList<Guid> uniqueIDList = new ClusterAwareDataList<Guid>(1, uniqueId.ClusterObjectKey);
			uniqueIDList.Add((Guid)uniqueId);
			DeleteUsers(uniqueIDList, reloadUserCache);
		}

		public override void DeleteUsers(ClusterAwareDataList<Guid> uniqueIdList, bool reloadUserCache)
		{
			if (!IsValidated)
			{
				ValidateDatabase();
			}

			using (SqlServerConnection connection = CreateConnection())
			{
				using (var transaction = connection.BeginTransaction())
				{
					// When the stub reports false, the transaction is rolled back and no cluster
					// update key is written. Exceptions are not caught here and reach the caller.
					if (DataProviderStub.DeleteUsers(uniqueIdList, reloadUserCache, connection, transaction))
					{
						SetClusterAwareUpdateKey(uniqueIdList, connection, transaction);
						transaction.Commit();
					}
					else
					{
						transaction.Rollback();
					}
				}
			}

			// Runs after the connection is disposed, and whether the delete committed or rolled
			// back.
			if (reloadUserCache)
			{
				ReloadUserCache();
			}
		}

		public override void SetUserInformation<TUserType>(ClusterAwareDataList<TUserType> clusterAwareUserList, bool reloadUserCache)
		{
			// Forwards unchanged, so user writes from either entry point behave the same way.
			UpdateDatabaseUserList(clusterAwareUserList, reloadUserCache);
		}

		public override void UpdateDatabaseUserList<TUserType>(
			ClusterAwareDataList<TUserType> userList, bool reloadUserCache)
		{
			if (!IsValidated)
			{
				ValidateDatabase();
			}

			using (SqlServerConnection connection = CreateConnection())
			{
				try
				{
					using (var transaction = connection.BeginTransaction())
					{
						// reloadUserCache is only passed to the stub. Unlike DeleteUsers, this
						// method does not call ReloadUserCache itself.
						this.DataProviderStub.UpdateUserInformation(userList, reloadUserCache, connection, transaction);
						this.SetClusterAwareUpdateKey(userList, connection, transaction);
						// If either call above throws, Commit is skipped. The exception is then
						// logged and not rethrown, so the caller gets no failure signal.
						transaction.Commit();
					}
				}
				catch (Exception ex)
				{
					if (ExceptionLog.Enabled)
					{
						ExceptionLog.Publish(ex, ExceptionLevelEnum.Error);
					}
				}
				finally
				{
					connection.Close();
				}
			}
		}

		public List<IDomain> GetDomainList()
		{
			if (!IsValidated)
			{
				ValidateDatabase();
			}

			// Stays empty and is returned as-is if the stub throws.
			List<IDomain> domainList = new List<IDomain>();

			using (SqlServerConnection connection = CreateConnection())
			{
				try
				{
					domainList = DataProviderStub.GetDomainList(connection);
				}
				catch (Exception ex)
				{
					if (ExceptionLog.Enabled)
					{
						ExceptionLog.Publish(ex, ExceptionLevelEnum.Error);
					}
				}
				finally
				{
					connection.Close();
				}
			}

			return domainList;
		}

		public void SetDomainInformation(ClusterAwareData<IDomain> domain)
		{
			if (!IsValidated)
			{
				ValidateDatabase();
			}

			using (SqlServerConnection connection = CreateConnection())
			{
				try
				{
					using (var transaction = connection.BeginTransaction())
					{
						DataProviderStub.SetDomainInformation(domain, connection, transaction);
						// The update key is written in the same transaction as the domain data, so
						// neither is committed without the other.
						SetClusterAwareUpdateKey(domain, connection, transaction);
						transaction.Commit();
					}
				}
				catch (Exception ex)
				{
					if (ExceptionLog.Enabled)
					{
						ExceptionLog.Publish(ex, ExceptionLevelEnum.Error);
					}
				}
				finally
				{
					connection.Close();
				}
			}
		}

		public void SetDomainList(ClusterAwareDataList<IDomain> domainList)
		{
			if (!IsValidated)
			{
				ValidateDatabase();
			}

			using (SqlServerConnection connection = CreateConnection())
			{
				try
				{
					using (var transaction = connection.BeginTransaction())
					{
						// The whole list and its update key commit or fail together in one
						// transaction.
						DataProviderStub.SetDomainList(domainList, connection, transaction);
						SetClusterAwareUpdateKey(domainList, connection, transaction);
						transaction.Commit();
					}
				}
				catch (Exception ex)
				{
					if (ExceptionLog.Enabled)
					{
						ExceptionLog.Publish(ex, ExceptionLevelEnum.Error);
					}
				}
				finally
				{
					connection.Close();
				}
			}
		}

		public void DeleteDomain(ClusterAwareData<IDomain> domain)
		{
			if (!IsValidated)
			{
				ValidateDatabase();
			}

			using (SqlServerConnection connection = CreateConnection())
			{
				try
				{
					using (var transaction = connection.BeginTransaction())
					{
						// As with the other domain writes, the cluster update key is set in the
						// same transaction, so other nodes are marked for this delete.
						DataProviderStub.DeleteDomain(domain, connection, transaction);
						SetClusterAwareUpdateKey(domain, connection, transaction);
						transaction.Commit();
					}
				}
				catch (Exception ex)
				{
					if (ExceptionLog.Enabled)
					{
						ExceptionLog.Publish(ex, ExceptionLevelEnum.Error);
					}
				}
				finally
				{
					connection.Close();
				}
			}
		}

		public bool GetUserDBStateByUniqueID(Guid uniqueID, out MailGatewayUserDatabaseState userDBState)
		{
			if (!IsValidated)
			{
				ValidateDatabase();
			}

			using (SqlServerConnection connection = CreateConnection())
			{
				// The stub assigns userDBState. Any exception propagates after the using block
				// disposes the connection.
				return DataProviderStub.GetUserDBStateByUniqueID(uniqueID, connection, out userDBState);
			}
		}

		/// <summary>
		/// The Obsolete attribute makes the compiler warn at each call site.
		/// </summary>
		[Obsolete]
		public NotificationList GetLegacyNotificationList()
		{
			if (!IsValidated)
			{
				ValidateDatabase();
			}

			using (SqlServerConnection connection = CreateConnection())
			{
				try
				{
					return DataProviderStub.GetLegacyNotificationList(connection);
				}
				catch (Exception ex)
				{
					if (ExceptionLog.Enabled)
					{
						ExceptionLog.Publish(ex, ExceptionLevelEnum.Error);
					}
				}
				finally
				{
					connection.Close();
				}

				// Reached only when the stub threw, giving callers a NotificationList built with 0
				// instead of an exception.
				return new NotificationList(0);
			}
		}

		public override List<Guid> GetAllUserUniqueIDs()
		{
			if (!IsValidated)
			{
				ValidateDatabase();
			}

			using (SqlServerConnection connection = CreateConnection())
			{
				// Unlike GetDomainList, there is no catch here, so a failed query reaches the
				// caller.
				return DataProviderStub.GetAllUserUniqueIDs(connection);
			}
		}

		public override UserStateEnum GetUserStateByUniqueID(Guid uniqueId)
		{
			if (!IsValidated)
			{
				ValidateDatabase();
			}

			using (SqlServerConnection connection = CreateConnection())
			{
				// The user state comes straight from the stub. Errors propagate after the
				// connection is disposed.
				return DataProviderStub.GetUserStateByUniqueID(uniqueId, connection);
			}
		}
	}
}
