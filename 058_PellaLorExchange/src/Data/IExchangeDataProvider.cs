using System;

using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client;
using PellaLor.Common.Plugin.v1.Data;
using PellaLor.Common.Policy.Filter.ResolverControl;
using PellaLor.Common.Ref.Filter.Resolver;

using PellaLor.Exchange.Table;
using PellaLor.Common.Ref.Platform.Filter;
using System.Collections.Generic;
using PellaLor.Common.Datatypes;
using PellaLor.Exchange.Platform.Exchange.Server;
using PellaLor.Exchange.Platform.Exchange.JunkFilter;

namespace PellaLor.Exchange.Data
{
    internal interface ISEMv3DatabaseConversionProvider
    {
        List < Pair < string, string > > GetSEMv3Configuration( string key );
    }

    internal interface IExchangeDataProvider : Enterprise.Data.IEnterpriseDataProvider, ISEMv3DatabaseConversionProvider
    {
        bool GetUserDBStateByUniqueID(Guid uniqueID, out ExchangeUserDatabaseState userDBState); 
	}
}
