/*
 * Declares one constant, the logical database name for the distributed messaging data layer. The
 * class has no methods and no state.
 */
using System.Data.OleDb;

using PellaLor.Common.Diagnostics;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Net.Distributed;
using PellaLor.Common.Net.Distributed.Messaging;
using PellaLor.Exchange.Net.Distributed.Messaging.Data;

namespace PellaLor.Exchange.Net.Distributed.Messaging.Data
{
	internal static class ExchangeDistributedManagerInformationProvider
    {
        internal const string DATABASE_LOGICAL_NAME = "SEMDistributed";
    }
}
