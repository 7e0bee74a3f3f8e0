/*
 * Supplies the Exchange-specific settings for the distributed messaging data store on a SQL Server
 * full edition database, on top of the enterprise provider. The constructor passes the Sql2005
 * server type to the base. The overrides fix the table prefix, the logical database name and the
 * database type, and mark the provider as supported. ConvertTo and SetRecords hand their arguments
 * to the base unchanged.
 */
using System.Collections.Generic;

using PellaLor.Common.Data.SqlServer;
using PellaLor.Common.Data;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Resources;
using PellaLor.Enterprise.Net.Distributed.Messaging.Data.SqlServer.FullEdition;
using PellaLor.Enterprise.Net.Distributed.Messaging.Data;
using PellaLor.Common.Datatypes;

namespace PellaLor.Exchange.Net.Distributed.Messaging.Data.SqlServer.FullEdition
{
    internal class SqlServerExchangeDistributedServerDataProviderFullEdition :
        SqlServerEnterpriseDistributedServerDataProviderFullEdition        
    {
        /// <summary>
        /// Returned by TablePrefix.
        /// </summary>
        private const string TABLE_PREFIX = "DISTRIBUTED_";

        public SqlServerExchangeDistributedServerDataProviderFullEdition() : base(SqlServerTypeEnum.Sql2005) { }

        #region DataProvider Members

        public override string TablePrefix
        {
            get
            {
                return TABLE_PREFIX;
            }
        }        
        
        public override bool IsSupportedBySolution
        {
            get
            {
                return true;
            }
        }

        public override DatabaseTypeEnum DatabaseType
        {
            get
            {
                return DatabaseTypeEnum.FullEdition;
            }
        }

        public override string DatabaseLogicalName
        {
            // Logical name that this provider reports for its database.
            get { return "SEMDistributed"; }
        }

        /// <summary>
        /// Adds nothing; the base class does the conversion.
        /// </summary>
        public override bool ConvertTo(IDatabaseObject destinationDb)
        {            
            return base.ConvertTo(destinationDb);
        }

        public override bool SetRecords(DatabaseTypeEnum sourceDbType, string tableName, List<string> columnNames, List<object[]> rows, DatabaseConversionIterationEnum iterationStatus)
        {
            return base.SetRecords(sourceDbType, tableName, columnNames, rows, iterationStatus);
        }

        #endregion DataProvider Members
    }
}
