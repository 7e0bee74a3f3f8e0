using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using PellaLor.Common.Data.Schemas;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Net.Distributed.Messaging.Commands;
using PellaLor.Common.Threading;

namespace PellaLor.Common.Net.Distributed.Messaging.Transport
{
    /// <summary>
    /// The server of a grid: it listens on the address and port of the configuration's Server row. A member connects
    /// (<see cref="DistributedClient"/>), names its client ID and sends its commands: a command for the server fires its
    /// event here (with a <see cref="FeedbackObjectEventArgs"/>, also one from this machine's own member, which hands
    /// its commands on without firing them) and, when a result is expected, the subscribers' answer goes back to the
    /// sender; a command for the clients goes on to the other members.
    /// </summary>
    public sealed class DistributedServer : IDisposable
    {
        private readonly DistributedServerConfiguration _configuration;
        private readonly Guid _serverID;
        private readonly object _syncObject = new object();
        private readonly Dictionary<Guid, Stream> _clients = new Dictionary<Guid, Stream>();
        private readonly List<TcpClient> _connections = new List<TcpClient>();
        private TcpListener _listener;

        public DistributedServer(DistributedServerConfiguration configuration, Guid serverID)
        {
            _configuration = configuration;
            _serverID = serverID;
        }

        public void Start()
        {
            DistributedServerConfiguration.ServerRow server = (DistributedServerConfiguration.ServerRow)_configuration.Server.Rows[0];
            IPAddress address;
            if (!IPAddress.TryParse(server.address, out address))
            {
                address = Dns.GetHostAddresses(server.address)[0];
            }
            _listener = new TcpListener(address, server.port);
            _listener.Start();

            Thread acceptThread = new Thread(AcceptClients);
            acceptThread.IsBackground = true;
            acceptThread.Name = "DistributedServer";
            acceptThread.Start(_listener);
        }

        private void AcceptClients(object listener)
        {
            while (true)
            {
                TcpClient connection;
                try
                {
                    connection = ((TcpListener)listener).AcceptTcpClient();
                }
                catch (Exception)
                {
                    // the listener was stopped
                    return;
                }
                lock (_syncObject)
                {
                    _connections.Add(connection);
                }
                Thread clientThread = new Thread(ServeClient);
                clientThread.IsBackground = true;
                clientThread.Name = "DistributedServer client";
                clientThread.Start(connection);
            }
        }

        private void ServeClient(object state)
        {
            TcpClient connection = (TcpClient)state;
            Stream stream = null;
            Guid clientID = Guid.Empty;
            try
            {
                stream = connection.GetStream();
                clientID = (Guid)BinaryCommandTransportHandler.ReadMessage(stream);
                lock (_syncObject)
                {
                    _clients[clientID] = stream;
                }

                object[] message;
                while ((message = BinaryCommandTransportHandler.ReadMessage(stream) as object[]) != null)
                {
                    Execute(clientID, (DistributedEventCommand)message[1]);
                }
            }
            catch (Exception ex)
            {
                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(ex, ExceptionLevelEnum.Debug);
                }
            }
            finally
            {
                lock (_syncObject)
                {
                    Stream current;
                    if (_clients.TryGetValue(clientID, out current) && current == stream)
                    {
                        _clients.Remove(clientID);
                    }
                    _connections.Remove(connection);
                }
                connection.Close();
            }
        }

        private void Execute(Guid senderID, DistributedEventCommand command)
        {
            bool resultExpected = (command.CommandType & CommandTypeEnum.ResultExpected) == CommandTypeEnum.ResultExpected;
            if ((command.CommandType & CommandTypeEnum.ServerOnly) == CommandTypeEnum.ServerOnly)
            {
                FeedbackObjectEventArgs args = new FeedbackObjectEventArgs(command.Data);
                DistributedEventPool.Current.FireEvent(command.EventTag, this, args);
                if (resultExpected)
                {
                    // the answer is the command the subscribers gave back, or their result under the command's event
                    DistributedEventCommand answer = args.FeedbackResult as DistributedEventCommand ?? new DistributedEventCommand(command.EventTag, args.FeedbackResult, command.CommandType);
                    Send(senderID, new object[] { _serverID, answer, true });
                }
            }
            if ((command.CommandType & CommandTypeEnum.ClientOnly) == CommandTypeEnum.ClientOnly)
            {
                List<Guid> receivers;
                lock (_syncObject)
                {
                    receivers = new List<Guid>(_clients.Keys);
                }
                foreach (Guid receiver in receivers)
                {
                    if (receiver != senderID)
                    {
                        Send(receiver, new object[] { senderID, command, false });
                    }
                }
            }
        }

        private void Send(Guid clientID, object[] message)
        {
            lock (_syncObject)
            {
                Stream stream;
                if (_clients.TryGetValue(clientID, out stream))
                {
                    try
                    {
                        BinaryCommandTransportHandler.WriteMessage(stream, message);
                    }
                    catch (Exception ex)
                    {
                        if (ExceptionLog.Enabled)
                        {
                            ExceptionLog.Publish(ex, ExceptionLevelEnum.Error);
                        }
                    }
                }
            }
        }

        public void Dispose()
        {
            lock (_syncObject)
            {
                if (_listener != null)
                {
                    _listener.Stop();
                    _listener = null;
                }
                foreach (TcpClient connection in _connections)
                {
                    connection.Close();
                }
                _connections.Clear();
                _clients.Clear();
            }
        }
    }
}
