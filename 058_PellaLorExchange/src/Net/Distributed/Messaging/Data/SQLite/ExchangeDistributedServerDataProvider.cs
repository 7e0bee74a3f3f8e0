/*
 * Describes the SQLite database used by distributed-server messaging in the Exchange product: its
 * file name, its logical name, and that the solution supports it. During a database conversion,
 * SetRecords receives each table's rows. For three known tables it first fills
 * _destinationColumnDefinition with each destination column's DbType, and only then passes the
 * rows to the base provider. ConvertTo adds nothing of its own.
 */
using System;
using System.Collections.Generic;
using System.Data;

using PellaLor.Common;
using PellaLor.Common.Data;
using PellaLor.Common.Diagnostics;
using PellaLor.Enterprise.Net.Distributed.Messaging.Data.SQLite;
using PellaLor.Exchange;

namespace PellaLor.Exchange.Net.Distributed.Messaging.Data.SQLite
{
    internal sealed class ExchangeDistributedServerDataProvider : DistributedServerDataProvider
    {
        private const string DATABASE_FILENAME = "distributedServer.dat";

        public ExchangeDistributedServerDataProvider()
            : base()
        {
        }

        #region Database Properties

        public override string DatabaseFilename
        {
            get { return DATABASE_FILENAME; }
        }

        public override bool IsSupportedBySolution
        {
            get { return true; }
        }

        public override string DatabaseLogicalName
        {
            get { return "SEMDistributed"; }
        }

        #endregion Database Properties

        #region Destination Methods

        /// <summary>
        /// Passes straight to the base conversion with no changes.
        /// </summary>
        public override bool ConvertTo(IDatabaseObject destinationDb)
        {
            return base.ConvertTo(destinationDb);
        }

        /// <summary>
        /// Table names are matched ignoring case, so "corelog" selects the CoreLog map. For any
        /// other table this method leaves _destinationColumnDefinition untouched, so it keeps
        /// whatever it held before the call.
        /// </summary>
        public override bool SetRecords(DatabaseTypeEnum sourceDbType, string tableName, List<string> columnNames, List<object[]> rows, DatabaseConversionIterationEnum iterationStatus)
        {
            if (Functions.StringCompareIgnoreCase(tableName, "CoreLog"))
            {
                this._destinationColumnDefinition = new Dictionary<string, DbType>(5);
                // uniqueID is unsigned 64-bit, while createtime is a signed Int64.
                this._destinationColumnDefinition.Add("uniqueID", DbType.UInt64);
                this._destinationColumnDefinition.Add("messageID", DbType.String);
                this._destinationColumnDefinition.Add("createtime", DbType.Int64);
                this._destinationColumnDefinition.Add("header", DbType.String);
                this._destinationColumnDefinition.Add("log", DbType.String);
            }

            if (Functions.StringCompareIgnoreCase(tableName, "GuidMap"))
            {
                this._destinationColumnDefinition = new Dictionary<string, DbType>(2);
                this._destinationColumnDefinition.Add("guid", DbType.String);
                this._destinationColumnDefinition.Add("id", DbType.UInt64);
            }

            if (Functions.StringCompareIgnoreCase(tableName, "HistoricalStatistics"))
            {
                this._destinationColumnDefinition = new Dictionary<string, DbType>(12);
                this._destinationColumnDefinition.Add("createtime", DbType.Int64);
                // hour and mailDirection are single bytes, so they hold values from 0 to 255.
                this._destinationColumnDefinition.Add("hour", DbType.Byte);
                this._destinationColumnDefinition.Add("uniqueGuidID", DbType.UInt64);
                this._destinationColumnDefinition.Add("filterGuidID", DbType.UInt64);
                this._destinationColumnDefinition.Add("processed", DbType.UInt64);
                this._destinationColumnDefinition.Add("blocked", DbType.UInt64);
                this._destinationColumnDefinition.Add("ignored", DbType.UInt64);
                this._destinationColumnDefinition.Add("userBlocked", DbType.UInt64);
                this._destinationColumnDefinition.Add("userUnBlocked", DbType.UInt64);
                this._destinationColumnDefinition.Add("usergroupID", DbType.UInt64);
                this._destinationColumnDefinition.Add("policyGuidID", DbType.UInt64);
                // Unlike the other ...GuidID columns, which are UInt64, processingServerGuidID is
                // typed as a string.
                this._destinationColumnDefinition.Add("processingServerGuidID", DbType.String);
                this._destinationColumnDefinition.Add("mailDirection", DbType.Byte);
            }

            // This call has to come after the map is built, so the base provider sees this table's
            // column types when it writes the rows.
            return base.SetRecords(sourceDbType, tableName, columnNames, rows, iterationStatus);
        }

        #endregion Destination Methods
    }
}
