/*
 * Provides the mail gateway's SQL Server filtering data stub. It forwards its server type, lock
 * and table prefix to the generic enterprise stub and adds the usergroup-deletion member required
 * by the mail-gateway stub interface.
 */
using System.Data.SqlClient;
using PellaLor.Common.Data.SqlServer;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Threading;
using PellaLor.Common.UserDirectory;
using PellaLor.Enterprise.Data.SqlServer;
using PellaLor.Enterprise.Algorithms.ExtendedSMTPFiltering.Data.SqlServer;
using PellaLor.Enterprise.Algorithms.ExtendedSMTPFiltering.Data.SqlServer.FullEdition;
using PellaLor.MailGateway.UserDirectory;
using System.Data;

namespace PellaLor.MailGateway.Algorithms.ExtendedSMTPFiltering.Data.SqlServer
{
	/// <summary>
	/// Summary description for SqlServerMailGatewayExtendedSMTPFilteringDataProviderStub.
	/// </summary>
	internal sealed class SqlServerMailGatewayExtendedSMTPFilteringDataProviderStub :
	SqlServerExtendedSMTPFilteringDataProviderStub<IMailGatewayUser, global::PellaLor.Common.Core.Mail.ICoreMail, MailGatewayReportEmailData, MailGatewayHoneypotDataManager, IMailGatewayHoneypotDataProvider>, ISqlServerMailGatewayExtendedSMTPFilteringDataProviderStub
	{
		internal SqlServerMailGatewayExtendedSMTPFilteringDataProviderStub(SqlServerTypeEnum sqlServerType, IReaderWriterLock syncObject, string tablePrefix)
			: base(sqlServerType, syncObject, tablePrefix)
		{
		}
		
		#region ISqlServerMailGatewayDataProviderStub Member

		/// <summary>
		/// Has an empty body: the usergroup, connection and transaction are all ignored, so the
		/// caller's transaction commits without any changes made here.
		/// </summary>
		public void OnDeleteUsergroup(IUsergroup usergroup, SqlServerConnection connection, IDbTransaction transaction)
		{
		}
		#endregion
	}
}
