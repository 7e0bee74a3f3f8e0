/*
 * Declares the SQL Server operations behind enterprise data: Guid-to-id mapping and its removal,
 * period and toolbar statistics reads, and statistics increments. Each member takes a connection
 * supplied by the caller, and the Guid-map and period-statistics members also take a transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;

using PellaLor.Common.Data.SqlServer;
using PellaLor.Enterprise.Data.Statistics;
using PellaLor.Enterprise.UserDirectory;
using PellaLor.Common.Plugin.v1;

namespace PellaLor.Enterprise.Data.SqlServer
{
	/// <summary>
	/// No access modifier is given, so the interface is internal to its assembly.
	/// </summary>
	interface ISqlServerEnterpriseDataProviderStub
	{
		long GetGuidMapId(Guid guid, SqlServerConnection connection, IDbTransaction transaction);

		void DeleteGuidMapId(Guid guid, SqlServerConnection connection, IDbTransaction transaction);

		void DeleteGuidMapId(List<Guid> guidList, SqlServerConnection connection, IDbTransaction transaction);

		PeriodStatisticsList GetPeriodStatistics(
			DateTime startDate,
			DateTime endDate,
			bool isGlobal,
			bool useCachedValues,
			Guid usergroupId,
			Guid policyGUID,
			Guid uniqueId,
			MailDirectionEnum mailDirection,
			GlobalStatisticsCache globalStatCache,
			SqlServerConnection connection,
			IDbTransaction transaction
			);


		/// <summary>
		/// Returns nothing; results go into the supplied container.
		/// </summary>
		void GetToolbarUserStatistics<TUserType>(
			TUserType user,
			ToolbarUserStatisticsContainer statisticsContainer,
			MailDirectionEnum mailDirection,
			SqlServerConnection connection
			)
			where TUserType : IEnterpriseUser;

		/// <summary>
		/// Unlike the Guid-map and period-statistics members, this takes no transaction.
		/// </summary>
		void IncrementStatistics(IStatisticsContainer[] statContainer, SqlServerConnection connection);
	}
}
