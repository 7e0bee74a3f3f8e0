using System;
using PellaLor.Common.Data.Schemas;
using PellaLor.Common.Net.Distributed.Messaging.Commands;

namespace PellaLor.Common.Net.Distributed.Messaging.Transport
{
    /// <summary>
    /// A member of a grid: it connects to the grid's server (the Server row of the configuration) and sends it the
    /// commands of this server. The transport is written with the grid's messages.
    /// </summary>
    public sealed class DistributedClient : IDisposable
    {
        private readonly DistributedServerConfiguration _configuration;
        private readonly Guid _clientID;

        public DistributedClient(DistributedServerConfiguration configuration, Guid clientID)
        {
            _configuration = configuration;
            _clientID = clientID;
        }

        public Guid ClientID
        {
            get { return _clientID; }
        }

        public void Start()
        {
            throw new NotImplementedException();
        }

        public bool SendCommand(DistributedEventCommand command)
        {
            throw new NotImplementedException();
        }

        public void ClearQueuedCommands()
        {
            throw new NotImplementedException();
        }

        public void Dispose()
        {
        }
    }
}
