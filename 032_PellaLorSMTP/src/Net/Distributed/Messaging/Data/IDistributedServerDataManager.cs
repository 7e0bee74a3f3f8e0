/*
 * Declares a distributed object that combines the historical statistics methods with user deletion
 * by unique id, singly or as a list, with an optional user-cache reload flag.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

using PellaLor.Common;
using PellaLor.Common.Policy;
using PellaLor.Common.Net.Distributed.Messaging;

using PellaLor.SMTP.UserDirectory;

namespace PellaLor.SMTP.Net.Distributed.Messaging.Data
{
    public interface IDistributedServerDataManager : PellaLor.SMTP.Data.IHistoricalStatisticsProvider, IDistributedObject
    {
        #region Methods

        //---METHODS---
        void DeleteUser(Guid uniqueID);
        void DeleteUser(Guid uniqueID, Boolean reloadUserCache);
        void DeleteUsers(List<Guid> uniqueIDList, Boolean reloadUserCache);

        #endregion Methods
    }
}
