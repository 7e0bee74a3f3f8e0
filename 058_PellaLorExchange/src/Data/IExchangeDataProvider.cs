using System;

using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client;

using System.Collections.Generic;
using PellaLor.Common.Datatypes;
using PellaLor.Exchange.Platform.Exchange.Server;

namespace PellaLor.Exchange.Data
{
    /// <summary>
    /// Reads stored configuration as string pairs for a given key.
    /// </summary>
    internal interface ISEMv3DatabaseConversionProvider
    {
        List < Pair < string, string > > GetSEMv3Configuration( string key );
    }

    /// <summary>
    /// Adds to the enterprise data provider the configuration lookup plus a per-user database state
    /// query.
    /// </summary>
    internal interface IExchangeDataProvider : Enterprise.Data.IEnterpriseDataProvider, ISEMv3DatabaseConversionProvider
    {
        /// <summary>
        /// Returns a bool and hands the state back through an out parameter.
        /// </summary>
        bool GetUserDBStateByUniqueID(Guid uniqueID, out ExchangeUserDatabaseState userDBState); 
	}
}
