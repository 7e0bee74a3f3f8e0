/*
 * Supplies the mail gateway's full-edition SQL Server honeypot data provider. The generic base
 * class is handed a mail-gateway stub through CreateDataProviderStub. OnDeleteUsergroup opens a
 * connection and a transaction, passes both to that stub, and commits.
 */
using System;
using PellaLor.Common.Data.SqlServer;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Threading;
using PellaLor.Enterprise.Algorithms.ExtendedSMTPFiltering.Data.SqlServer;
using PellaLor.Enterprise.Algorithms.ExtendedSMTPFiltering.Data.SqlServer.FullEdition;
using PellaLor.MailGateway.Algorithms.ExtendedSMTPFiltering.Data.SqlServer;
using PellaLor.MailGateway.UserDirectory;

namespace PellaLor.MailGateway.Algorithms.ExtendedSMTPFiltering.Data.SqlServer.FullEdition
{
	/// <summary>
	/// Summary description for SqlServerMailGatewayHoneypotManagerDataProviderFullEdition.
	/// </summary>
	internal class SqlServerMailGatewayHoneypotManagerDataProviderFullEdition :
		SqlServerExtendedSMTPFilteringDataProviderFullEdition<IMailGatewayUser, global::PellaLor.Common.Core.Mail.ICoreMail, MailGatewayReportEmailData, MailGatewayHoneypotDataManager, IMailGatewayHoneypotDataProvider>,
		IMailGatewayHoneypotDataProvider
	{
		public SqlServerMailGatewayHoneypotManagerDataProviderFullEdition()
			: base()
		{
		}

		protected override ISqlServerExtendedSMTPFilteringDataProviderStub<IMailGatewayUser, global::PellaLor.Common.Core.Mail.ICoreMail, MailGatewayReportEmailData, MailGatewayHoneypotDataManager, IMailGatewayHoneypotDataProvider> CreateDataProviderStub(
			SqlServerTypeEnum sqlServerType, IReaderWriterLock syncObject, string tablePrefix)
		{
			// The server type, lock and table prefix go to the stub unchanged. OnDeleteUsergroup
			// later reaches this stub through the mail-gateway stub interface, which this concrete
			// type implements.
			return new SqlServerMailGatewayExtendedSMTPFilteringDataProviderStub(sqlServerType, syncObject, tablePrefix);
		}

		#region IMailGatewayHoneypotDataProvider Members

		public void OnDeleteUsergroup(global::PellaLor.Common.UserDirectory.IUsergroup usergroup)
		{
			// Execute stored procedure
			using (var connection = CreateConnection())
			{
				try
				{
					// If the stub call throws, the transaction is disposed without Commit, so none
					// of its work is kept.
					using (var transaction = connection.BeginTransaction())
					{
						(_dataProviderStub as ISqlServerMailGatewayExtendedSMTPFilteringDataProviderStub).OnDeleteUsergroup(usergroup, connection, transaction);
						
						// Commit the transaction
						transaction.Commit();
					}
				}
				catch (Exception ex)
				{
					// Any failure, including one from Commit, is logged at Bug level only when the
					// exception log is enabled. It is never rethrown, so the caller sees no error.
					if (ExceptionLog.Enabled)
						ExceptionLog.Publish(ex, ExceptionLevelEnum.Bug);
				}
				finally
				{
					// The close runs on both the success and the failure path, before the using
					// block disposes the connection.
					connection.Close();
				}
			}
		}

		#endregion

	}
}
