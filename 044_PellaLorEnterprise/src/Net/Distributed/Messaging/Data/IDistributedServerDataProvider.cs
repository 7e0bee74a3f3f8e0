using System;
using PellaLor.Common.Net.Distributed;
using PellaLor.Common.Plugin.v1;

namespace PellaLor.Enterprise.Net.Distributed.Messaging.Data
{
    /// <summary>
    /// The data provider of the data that the servers of a cluster share (the historical
    /// statistics, the users deleted on one of them), found by the data manager for the configured
    /// database type.
    /// </summary>
    public interface IDistributedServerDataProvider : IDistributedServerDataManager, IPluginModule, IClusterAwareObject, IDisposable
    {
    }
}
