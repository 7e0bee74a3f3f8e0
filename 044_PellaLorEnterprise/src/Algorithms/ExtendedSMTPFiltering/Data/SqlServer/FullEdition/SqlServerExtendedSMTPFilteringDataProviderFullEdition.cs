using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using PellaLor.Common.Data;
using PellaLor.Common.Data.SqlServer;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Security;
using PellaLor.Common.Threading;
using PellaLor.Enterprise.Platform.IIS.SMTP;
using PellaLor.Enterprise.Platform.IIS.SMTP.Datatypes;
using PellaLor.Enterprise.Platform.IIS.SMTP.IPC;
using PellaLor.Enterprise.UserDirectory;

namespace PellaLor.Enterprise.Algorithms.ExtendedSMTPFiltering.Data.SqlServer.FullEdition
{
	/// <summary>
	/// Abstract base for the SQL Server data provider of extended SMTP filtering. Every public
	/// operation follows the same pattern: validate the database once, open a connection, run one
	/// stub call inside its own transaction, commit, then close. The stub does the actual SQL work.
	/// </summary>
	[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
	internal abstract class SqlServerExtendedSMTPFilteringDataProviderFullEdition<TUserType, TMailDataType, TEventSinkExtendedSMTPFilteringReportEmailData, TDataManager, TDataProvider> :
		BasicDataProvider, IExtendedSMTPFilteringDataProvider<TUserType, TMailDataType, TEventSinkExtendedSMTPFilteringReportEmailData>

		where TUserType : IEnterpriseUser
		where TEventSinkExtendedSMTPFilteringReportEmailData: class, IEventSinkExtendedSMTPFilteringReportEmailData<TMailDataType>, new () 
		where TDataManager : ExtendedSMTPFilteringDataManager<TUserType, TMailDataType, TEventSinkExtendedSMTPFilteringReportEmailData, TDataManager, TDataProvider>, new ()
		where TDataProvider : class, IExtendedSMTPFilteringDataProvider<TUserType, TMailDataType, TEventSinkExtendedSMTPFilteringReportEmailData>

	{
		private const SqlServerTypeEnum SQL_SERVER_TYPE = SqlServerTypeEnum.GeneralSQLServer;
		/// <summary>
		/// Every table this provider creates or queries is prefixed with this string. Changing it
		/// points the provider at different tables.
		/// </summary>
		private const String TABLE_PREFIX = "ESMTP_";

		/// <summary>
		/// Access to the SQL Server Stub Class
		/// </summary>
		protected readonly ISqlServerExtendedSMTPFilteringDataProviderStub<TUserType, TMailDataType, TEventSinkExtendedSMTPFilteringReportEmailData, TDataManager, TDataProvider> _dataProviderStub;

		#region Additional dataprovider specific functions and properties

		protected abstract ISqlServerExtendedSMTPFilteringDataProviderStub<TUserType, TMailDataType, TEventSinkExtendedSMTPFilteringReportEmailData, TDataManager, TDataProvider> CreateDataProviderStub(SqlServerTypeEnum sqlServerType, IReaderWriterLock syncObject, String tablePrefix);

		#endregion

		#region Construction

		/// <summary>
		/// Constructor.
		/// </summary>
		protected SqlServerExtendedSMTPFilteringDataProviderFullEdition() : base(SQL_SERVER_TYPE)
		{
			// The structure and data resources must be registered before the connection string is
			// built and before any validation, because ValidateDatabase creates or checks the
			// schema from them.
			AddDatabaseResource("PellaLor.Enterprise.Algorithms.ExtendedSMTPFiltering.Data.SqlServer.Resources.DBStructure.xml", "PellaLor.Enterprise.Algorithms.ExtendedSMTPFiltering.Data.SqlServer.Resources.DBData.xml", ResourcePathDefinitions.ResourceAssembly);

			// The secure connection string object is disposed right after use. Only the built
			// string is kept, in DefaultConnectionString.
			using (SqlSecureConnectionString connectionString = new SqlSecureConnectionString(DatabaseType))
			{
				DefaultConnectionString = connectionString.BuildConnectionString();
			}

			// Create the underlying dataprovider
			_dataProviderStub = this.CreateDataProviderStub(SQL_SERVER_TYPE, SyncObject, TABLE_PREFIX);
		}

		#endregion

		#region IExtendedSMTPFilteringDataProvider<TUserType, TMailDataType> Members

		/// <summary>
		/// Gets the prefix to be added to database table names.
		/// </summary>
		/// <value>The prefix to be added to database table names.</value>
		public override String TablePrefix	
		{
			get { return TABLE_PREFIX; }
		}

		/// <summary>
		/// Gets a boolean value indicating whether the dataprovider is supported by the product.
		/// </summary>
		/// <value>True if the dataprovider is supported by the product.</value>
		public override Boolean IsSupportedBySolution
		{
			get
			{
				return ExtendedSMTPFilteringDataManager<TUserType, TMailDataType, TEventSinkExtendedSMTPFilteringReportEmailData, TDataManager, TDataProvider>.IsSupportedBySolution;
			}
		}

		/// <summary>
		/// Gets the type of database, supported by the data provider.
		/// </summary>
		public override DatabaseTypeEnum DatabaseType
		{
			get { return DatabaseTypeEnum.ESMTPServer; }
		}

		/// <summary>
		/// Gets the logical name of the database, supported by the data provider.
		/// </summary>
		public override String DatabaseLogicalName
		{
			// Logical database name used by the base provider. It differs from DatabaseType, and
			// both have to match what the resource files define.
			get { return "Honeypot"; }
		}



		/// <summary>
		/// Logs a honeypot candidate email.
		/// </summary>
		/// <param name="reportEmailData"></param>
		/// <param name="dtCreateTimeUTC"></param>
		public void LogHoneypotCandidateEmail(TEventSinkExtendedSMTPFilteringReportEmailData reportEmailData, DateTime dtCreateTimeUTC)
		{
			// Validation happens lazily on first use, not in the constructor. ValidateDatabase
			// runs outside the try, so its exceptions reach the caller, unlike failures of the
			// operation itself.
			if (!this.IsValidated)
			{
				this.ValidateDatabase();
			}

			using (SqlServerConnection connection = CreateConnection())
			{
				try
				{
					using (IDbTransaction transaction = connection.BeginTransaction())
					{
						// The stub receives the open connection and the transaction so that all of
						// its statements commit or roll back together. If the stub throws, Commit
						// is never reached, and disposing the transaction without a commit rolls
						// it back.
						_dataProviderStub.LogHoneypotCandidateEmail(reportEmailData, dtCreateTimeUTC, connection, transaction);
						transaction.Commit();
					}
				}
				catch (Exception exception)
				{
					// Exceptions are swallowed here. The caller gets no signal that logging
					// failed, and nothing is written at all unless ExceptionLog is enabled.
					if (ExceptionLog.Enabled)
					{
						ExceptionLog.Publish(exception);
					}
				}
				finally
				{
					// Close runs whether or not the call succeeded. The using block also disposes
					// the connection, so a second close at that point is harmless.
					connection.Close();
				}
			}
		}

		/// <summary>
		/// Gets report candidates.
		/// </summary>
		/// <param name="dtTimeoutUTC">The timeout used to find candidates.</param>
		/// <returns>The report candidates.</returns>
		public TEventSinkExtendedSMTPFilteringReportEmailData GetReportCandidates(DateTime dtTimeoutUTC)
		{
			// Stays at default, which is null for this class-constrained type, whenever validation
			// passes but the query or commit throws. Callers must handle a null result.
			TEventSinkExtendedSMTPFilteringReportEmailData reportEmailData = default(TEventSinkExtendedSMTPFilteringReportEmailData);
			if (!this.IsValidated)
			{
				this.ValidateDatabase();
			}

			using (SqlServerConnection connection = CreateConnection())
			{
				try
				{
					using (IDbTransaction transaction = connection.BeginTransaction())
					{
						// Candidates are read inside a transaction and then committed. That lets
						// the stub change rows while it reads them, for example to mark them as
						// reported, without a partial read being kept after a failure.
						reportEmailData = _dataProviderStub.GetReportCandidates( dtTimeoutUTC, connection, transaction);
						transaction.Commit();
					}
				}
				catch (Exception exception)
				{
					if (ExceptionLog.Enabled)
					{
						ExceptionLog.Publish(exception);
					}
				}
				finally
				{
					connection.Close();
				}
			}

			return reportEmailData;
		}

		/// <summary>
		/// Revokes an email.
		/// </summary>
		/// <param name="eml">The email content.</param>
		public void RevokeEmail(byte[] eml)
		{
			if (!this.IsValidated)
			{
				this.ValidateDatabase();
			}

			using (SqlServerConnection connection = CreateConnection())
			{
				try
				{
					using (IDbTransaction transaction = connection.BeginTransaction())
					{
						_dataProviderStub.RevokeEmail(eml, connection, transaction);
						transaction.Commit();
					}
				}
				catch (Exception exception)
				{
					if (ExceptionLog.Enabled)
					{
						ExceptionLog.Publish(exception);
					}
				}
				finally
				{
					connection.Close();
				}
			}
		}

		/// <summary>
		/// This function adds the addresses to the database.
		/// </summary>
		/// <param name="knownEmailAddresses">The known e-mail addresses.</param>
		public void UpdateKnownEmailAddresses(List<Pair<Guid, String>> knownEmailAddresses)
		{
			if (!this.IsValidated)
			{
				this.ValidateDatabase();
			}

			using (SqlServerConnection connection = CreateConnection())
			{
				try
				{
					using (IDbTransaction transaction = connection.BeginTransaction())
					{
						// The list is handed to the stub in one transaction, so either all
						// addresses are written or none are. An empty list still opens and commits
						// a transaction.
						_dataProviderStub.UpdateKnownEmailAddresses(knownEmailAddresses, connection, transaction);
						transaction.Commit();
					}
				}
				catch (Exception exception)
				{
					if (ExceptionLog.Enabled)
					{
						ExceptionLog.Publish(exception);
					}
				}
				finally
				{
					connection.Close();
				}
			}
		}

		/// <summary>
		/// This function deprecates the addresses of the specified users.
		/// </summary>
		/// <param name="uniqueUserIDs">The unique user IDs.</param>
		public void DeprecateUserEmailAddresses(Guid[] uniqueUserIDs)
		{
			if (!this.IsValidated)
			{
				this.ValidateDatabase();
			}

			using (SqlServerConnection connection = CreateConnection())
			{
				try
				{
					using (IDbTransaction transaction = connection.BeginTransaction())
					{
						// Every user in the array is deprecated in a single transaction. A failure
						// for one user leaves all of them unchanged.
						_dataProviderStub.DeprecateUserEmailAddresses(uniqueUserIDs, connection, transaction);
						transaction.Commit();
					}
				}
				catch (Exception exception)
				{
					if (ExceptionLog.Enabled)
					{
						ExceptionLog.Publish(exception);
					}
				}
				finally
				{
					connection.Close();
				}
			}
		}

		/// <summary>
		/// This function checks if the address is deprecated.
		/// </summary>
		/// <param name="emailAddress">Email Address</param>
		/// <returns>True if the address is deprecated, else false.</returns>
		public Boolean IsDeprecatedEmailAddress(String emailAddress)
		{
			// False is also what comes back when the lookup fails. A database error is therefore
			// reported the same as "not deprecated".
			Boolean bStatus = false;

			if (!this.IsValidated)
			{
				this.ValidateDatabase();
			}

			using (SqlServerConnection connection = CreateConnection())
			{
				try
				{
					using (IDbTransaction transaction = connection.BeginTransaction())
					{
						bStatus = _dataProviderStub.IsDeprecatedEmailAddress(emailAddress, connection, transaction);
						transaction.Commit();
					}
				}
				catch (Exception exception)
				{
					if (ExceptionLog.Enabled)
					{
						ExceptionLog.Publish(exception);
					}
				}
				finally
				{
					connection.Close();
				}
			}

			return bStatus;
		}

		/// <summary>
		/// This function adds routed mail statistics.
		/// </summary>
		/// <param name="originalRecipientAddress">The original recipient address.</param>
		/// <param name="routedRecipientAddress">The routed recipient address.</param>
		/// <param name="routeType">The route type.</param>
		public void LogRoutedEmail(String originalRecipientAddress, String routedRecipientAddress, ExtendedSMTPFilteringStateEnum routeType)
		{
			if (!this.IsValidated)
			{
				this.ValidateDatabase();
			}

			using (SqlServerConnection connection = CreateConnection())
			{
				try
				{
					using (IDbTransaction transaction = connection.BeginTransaction())
					{
						// Records a single reroute. routeType is stored through the stub as the
						// state that classifies the route.
						_dataProviderStub.LogRoutedEmail(originalRecipientAddress, routedRecipientAddress, routeType, connection, transaction);
						transaction.Commit();
					}
				}
				catch (Exception exception)
				{
					if (ExceptionLog.Enabled)
					{
						ExceptionLog.Publish(exception);
					}
				}
				finally
				{
					connection.Close();
				}
			}
		}

		/// <summary>
		/// This function gets the routed email statistics.
		/// </summary>
		/// <param name="startTime">The start time.</param>
		/// <param name="endTime">The end time.</param>
		/// <returns>A list of routed statistics.</returns>
		public ExtendedSMTPFilteringStatisticList<TUserType> GetRoutedEmailStatistics(DateTime startTime, DateTime endTime)
		{
			// Null is returned when the query throws. It is distinct from an empty list, which
			// means the query succeeded and found no matches.
			ExtendedSMTPFilteringStatisticList<TUserType> statisticList = null;

			if (!this.IsValidated)
			{
				this.ValidateDatabase();
			}

			using (SqlServerConnection connection = CreateConnection())
			{
				try
				{
					using (IDbTransaction transaction = connection.BeginTransaction())
					{
						// The meaning of the time bounds, including whether they are inclusive and
						// whether they are UTC, is decided by the stub. The same values are passed
						// through as given.
						statisticList = _dataProviderStub.GetRoutedEmailStatistics(startTime, endTime, connection, transaction);
						transaction.Commit();
					}
				}
				catch (Exception exception)
				{
					if (ExceptionLog.Enabled)
					{
						ExceptionLog.Publish(exception);
					}
				}
				finally
				{
					connection.Close();
				}
			}

			return statisticList;
		}


		/// <summary>
		/// This function gets the routed email statistics for the specified recipient address.
		/// </summary>
		/// <param name="startTime">The start time.</param>
		/// <param name="endTime">The end time.</param>
		/// <param name="routedRecipientAddress">The routed recipient address.</param>
		/// <returns>A list of routed statistics.</returns>
		public ExtendedSMTPFilteringStatisticList<TUserType> GetRoutedEmailStatistics(DateTime startTime, DateTime endTime, String routedRecipientAddress)
		{
			ExtendedSMTPFilteringStatisticList<TUserType> statisticList = null;

			if (!this.IsValidated)
			{
				this.ValidateDatabase();
			}

			using (SqlServerConnection connection = CreateConnection())
			{
				try
				{
					using (IDbTransaction transaction = connection.BeginTransaction())
					{
						// Same as the overload above, but limited to one routed recipient address.
						statisticList = _dataProviderStub.GetRoutedEmailStatistics(startTime, endTime, routedRecipientAddress, connection, transaction);
						transaction.Commit();
					}
				}
				catch (Exception exception)
				{
					if (ExceptionLog.Enabled)
					{
						ExceptionLog.Publish(exception);
					}
				}
				finally
				{
					connection.Close();
				}
			}

			return statisticList;
		}

		#region IExtendedSMTPFilteringDataProvider<TUserType,TMailDataType> Members


		/// <summary>
		/// Decides whether the sender should be temporarily deferred for this recipient.
		/// greylistingAcceptSenderMinutes is passed through unchanged to the stub, which owns the
		/// timing rule.
		/// </summary>
		public Boolean ShouldGreylist(String originalRecipientEmailAddress, MailFilterSenderData senderData, Int32 greylistingAcceptSenderMinutes)
		{
			// On any database failure this stays false, so the sender is accepted rather than
			// deferred. Errors fail open for greylisting.
			Boolean bStatus = false;

			if (!this.IsValidated)
			{
				this.ValidateDatabase();
			}

			using (SqlServerConnection connection = CreateConnection())
			{
				try
				{
					using (IDbTransaction transaction = connection.BeginTransaction())
					{
						bStatus = _dataProviderStub.ShouldGreylist(originalRecipientEmailAddress, senderData, greylistingAcceptSenderMinutes, connection, transaction);
						transaction.Commit();
					}
				}
				catch (Exception exception)
				{
					if (ExceptionLog.Enabled)
					{
						ExceptionLog.Publish(exception);
					}
				}
				finally
				{
					connection.Close();
				}
			}

			return bStatus;
		}


		#endregion

		#endregion
	}
}
