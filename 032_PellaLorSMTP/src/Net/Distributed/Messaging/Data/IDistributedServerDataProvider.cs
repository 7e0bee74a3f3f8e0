using System;

namespace PellaLor.SMTP.Net.Distributed.Messaging.Data
{
    /// <summary>
    /// The data provider of the grid's server data (historical statistics, deleted users), found by the SMTP data
    /// manager among the database providers of the configured database type.
    /// </summary>
    public interface IDistributedServerDataProvider : IDistributedServerDataManager, IDisposable
    {
    }
}
