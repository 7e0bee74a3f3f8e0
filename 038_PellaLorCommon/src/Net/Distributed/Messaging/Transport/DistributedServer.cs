using System;
using PellaLor.Common.Data.Schemas;

namespace PellaLor.Common.Net.Distributed.Messaging.Transport
{
    /// <summary>
    /// The server of a grid: it listens on the address and port of the configuration's Server row and hands the
    /// commands of a member on to the others. The transport is written with the grid's messages.
    /// </summary>
    public sealed class DistributedServer : IDisposable
    {
        private readonly DistributedServerConfiguration _configuration;
        private readonly Guid _serverID;

        public DistributedServer(DistributedServerConfiguration configuration, Guid serverID)
        {
            _configuration = configuration;
            _serverID = serverID;
        }

        public void Start()
        {
            throw new NotImplementedException();
        }

        public void Dispose()
        {
        }
    }
}
