using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using PellaLor.Common.Data.Schemas;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Net.Distributed.Messaging.Commands;
using PellaLor.Common.Threading;

namespace PellaLor.Common.Net.Distributed.Messaging.Transport
{
    /// <summary>
    /// A member of a grid: it connects to the grid's server (the Server row of the configuration), names its client ID
    /// and sends it the commands of this server. What the server sends back fires here: a command of another member
    /// with a <see cref="FeedbackObjectEventArgs"/>, the answer to a command of this member with an
    /// <see cref="ObjectEventArgs"/> holding the server's result.
    /// </summary>
    public sealed class DistributedClient : IDisposable
    {
        private readonly DistributedServerConfiguration _configuration;
        private readonly Guid _clientID;
        private readonly object _syncObject = new object();
        private TcpClient _connection;
        private Stream _stream;

        public DistributedClient(DistributedServerConfiguration configuration, Guid clientID)
        {
            _configuration = configuration;
            _clientID = clientID;
        }

        public Guid ClientID
        {
            get { return _clientID; }
        }

        /// <summary>
        /// Connects to the grid's server; throws when it cannot be reached.
        /// </summary>
        public void Start()
        {
            DistributedServerConfiguration.ServerRow server = (DistributedServerConfiguration.ServerRow)_configuration.Server.Rows[0];
            TcpClient connection = new TcpClient();
            connection.Connect(server.address, server.port);
            Stream stream = connection.GetStream();
            BinaryCommandTransportHandler.WriteMessage(stream, _clientID);
            lock (_syncObject)
            {
                _connection = connection;
                _stream = stream;
            }

            Thread readThread = new Thread(ReadCommands);
            readThread.IsBackground = true;
            readThread.Name = "DistributedClient";
            readThread.Start(stream);
        }

        private void ReadCommands(object stream)
        {
            try
            {
                object[] message;
                while ((message = BinaryCommandTransportHandler.ReadMessage((Stream)stream) as object[]) != null)
                {
                    DistributedEventCommand command = (DistributedEventCommand)message[1];
                    EventArgs args = (bool)message[2] ? new ObjectEventArgs(command.Data) : new FeedbackObjectEventArgs(command.Data);
                    DistributedEventPool.Current.FireEvent(command.EventTag, this, args);
                }
            }
            catch (Exception ex)
            {
                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(ex, ExceptionLevelEnum.Debug);
                }
            }
        }

        /// <summary>
        /// Sends the command to the grid's server.
        /// </summary>
        /// <returns>True when it was sent.</returns>
        public bool SendCommand(DistributedEventCommand command)
        {
            lock (_syncObject)
            {
                if (_stream == null)
                {
                    return false;
                }
                try
                {
                    BinaryCommandTransportHandler.WriteMessage(_stream, new object[] { _clientID, command, false });
                    return true;
                }
                catch (Exception ex)
                {
                    if (ExceptionLog.Enabled)
                    {
                        ExceptionLog.Publish(ex, ExceptionLevelEnum.Error);
                    }
                    return false;
                }
            }
        }

        /// <summary>
        /// The commands are sent at once, so none waits in a queue.
        /// </summary>
        public void ClearQueuedCommands()
        {
        }

        public void Dispose()
        {
            lock (_syncObject)
            {
                if (_connection != null)
                {
                    _connection.Close();
                    _connection = null;
                    _stream = null;
                }
            }
        }
    }
}
