/*
 * Points the gateway's distributed-server data at the full edition of SQL Server, using
 * DISTRIBUTED_ as the table prefix. Conversion and record writing go straight to the base, with no
 * column-type map of the kind the SQLite provider sets.
 */
using System.Collections.Generic;
using PellaLor.Common.Data;
using PellaLor.Common.Data.SqlServer;
using PellaLor.Enterprise.Net.Distributed.Messaging.Data.SqlServer.FullEdition;

namespace PellaLor.MailGateway.Net.Distributed.Messaging.Data.SqlServer.FullEdition
{
	internal class SqlServerMailGatewayDistributedServerDataProviderFullEdition : SqlServerEnterpriseDistributedServerDataProviderFullEdition
	{
		private const string TABLE_PREFIX = "DISTRIBUTED_";

		/// <summary>
		/// Passes SqlServerTypeEnum.Full so the base works with the full edition.
		/// </summary>
		public SqlServerMailGatewayDistributedServerDataProviderFullEdition() : base(SqlServerTypeEnum.Full) { }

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
    		get { return DatabaseTypeEnum.MSSqlServer; }
    	}

		/// <summary>
		/// Defines the Logical Name of this database, independent of implementation type.
		/// </summary>
		public override string DatabaseLogicalName
    	{
    		// Same logical name as the SQLite provider, so both describe one logical database.
    		get { return "SMGDistributed"; }
    	}

		public override bool ConvertTo(IDatabaseObject destinationDb)
		{
			return base.ConvertTo(destinationDb);
		}

		public override bool SetRecords(DatabaseTypeEnum sourceDbType, string tableName, List<string> columnNames, List<object[]> rows, DatabaseConversionIterationEnum iterationStatus)
		{
			return base.SetRecords(sourceDbType, tableName, columnNames, rows, iterationStatus);
		}

	}
}
