/*
 * Sets up the SQLite store for the gateway's distributed server: a fixed file name, the logical
 * name SMGDistributed and, during database conversion, the destination column types for three
 * tables. SetRecords picks a column-type map by table name and then always hands the same rows to
 * the base. For any other table, _destinationColumnDefinition keeps whatever map it held before.
 */
using System.Data;
using PellaLor.Common;
using PellaLor.Common.Data;
using PellaLor.Enterprise.Net.Distributed.Messaging.Data.SQLite;

namespace PellaLor.MailGateway.Net.Distributed.Messaging.Data.SQLite
{
	/// <summary>
	/// The data provider to handle db queries for Distributed server.
	/// </summary>
	internal sealed class MailGatewayDistributedServerDataProvider : DistributedServerDataProvider
	{
		/// <summary>
		/// Returned by DatabaseFilename; the logical name is a separate value and matches the SQL
		/// Server provider's.
		/// </summary>
		private const string DATABASE_FILENAME = "distributedServer.dat";

		public MailGatewayDistributedServerDataProvider() : base() { }

		public override string DatabaseFilename
    	{
			get { return DATABASE_FILENAME; }
    	}

		public override bool IsSupportedBySolution
		{
			get { return true; }
		}

		/// <summary>
		/// Name of the database to connect.
		/// </summary>
		public override string DatabaseLogicalName
    	{
    		get { return "SMGDistributed"; }
    	}

		public override bool ConvertTo(IDatabaseObject destinationDb)
		{
			// Adds nothing to the base conversion; the per-table column types come in through
			// SetRecords.
			return base.ConvertTo(destinationDb);
		}

		public override bool SetRecords(DatabaseTypeEnum sourceDbType, string tableName, System.Collections.Generic.List<string> columnNames, System.Collections.Generic.List<object[]> rows, DatabaseConversionIterationEnum iterationStatus)
		{
			// The name is compared ignoring case, so "corelog" selects this map too.
			if (Functions.StringCompareIgnoreCase(tableName, "CoreLog"))
			{
				// A new dictionary replaces the field on each match instead of adding to the old
				// one, because Dictionary.Add throws on a key that is already present, such as
				// createtime from an earlier table.
				_destinationColumnDefinition = new System.Collections.Generic.Dictionary<string, DbType>(5);

				_destinationColumnDefinition.Add("uniqueID", DbType.UInt64);
				_destinationColumnDefinition.Add("messageID", DbType.String);
				_destinationColumnDefinition.Add("createtime", DbType.Int64);
				_destinationColumnDefinition.Add("header", DbType.String);
				_destinationColumnDefinition.Add("log", DbType.String);
			}

			// The three tests are separate ifs, but one name can match only one of them, so a call
			// sets at most one map.
			if (Functions.StringCompareIgnoreCase(tableName, "GuidMap"))
			{
				_destinationColumnDefinition = new System.Collections.Generic.Dictionary<string, DbType>(2);

				_destinationColumnDefinition.Add("guid", DbType.String);
				_destinationColumnDefinition.Add("id", DbType.UInt64);
			}

			if (Functions.StringCompareIgnoreCase(tableName, "HistoricalStatistics"))
			{
				_destinationColumnDefinition = new System.Collections.Generic.Dictionary<string, DbType>(12);

				_destinationColumnDefinition.Add("createtime", DbType.Int64);
				_destinationColumnDefinition.Add("hour", DbType.Byte);
				_destinationColumnDefinition.Add("uniqueGuidID", DbType.UInt64);
				_destinationColumnDefinition.Add("filterGuidID", DbType.UInt64);
				_destinationColumnDefinition.Add("processed", DbType.UInt64);
				_destinationColumnDefinition.Add("blocked", DbType.UInt64);
				_destinationColumnDefinition.Add("ignored", DbType.UInt64);
				_destinationColumnDefinition.Add("userBlocked", DbType.UInt64);
				_destinationColumnDefinition.Add("userUnBlocked", DbType.UInt64);
				_destinationColumnDefinition.Add("usergroupID", DbType.UInt64);
				_destinationColumnDefinition.Add("policyGuidID", DbType.UInt64);
				// Stored as text, while the other GuidID columns are UInt64.
				_destinationColumnDefinition.Add("processingServerGuidID", DbType.String);
				_destinationColumnDefinition.Add("mailDirection", DbType.Byte);
			}


			// Runs for every table, matched or not, with the column names and rows exactly as they
			// were given.
			return base.SetRecords(sourceDbType, tableName, columnNames, rows, iterationStatus);
		}
	}
}
