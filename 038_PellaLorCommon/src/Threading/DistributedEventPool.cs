using System;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Net.Distributed.Messaging.Commands;

namespace PellaLor.Common.Threading
{
    /// <summary>
    /// Event pool of the servers of a grid: besides the events of this process (Publish, Subscribe,
    /// FireEvent as in <see cref="EventPool"/>), DistributeCommand fires an event on the members of
    /// the grid the command names. A server that runs alone is its whole grid, so every command
    /// fires here; the subscribers receive the command's data as a <see cref="FeedbackObjectEventArgs"/>
    /// and may answer in its FeedbackResult.
    /// </summary>
    public sealed class DistributedEventPool : EventPool, ISingleton
    {
        #region Constructors / Destructors

        private DistributedEventPool()
        {
            SingletonDisposer.Current.Register(this, true);
        }

        ~DistributedEventPool()
        {
            Dispose(false);
        }

        protected override void Dispose(bool disposing)
        {
            _instance = null;
            base.Dispose(disposing);
        }

        #endregion

        #region Distribution

        /// <summary>
        /// The connection of this server to the grid's server; null while it runs alone.
        /// </summary>
        public PellaLor.Common.Net.Distributed.Messaging.Transport.DistributedClient DistributedClient { get; set; }

        /// <summary>
        /// Fires the event of the command with its data on the members of the grid it names.
        /// </summary>
        /// <param name="command">The command to distribute.</param>
        /// <returns>The answer of the subscribers when the command expects a result and they gave
        /// true, otherwise whether the command was handed on.</returns>
        public bool DistributeCommand(DistributedEventCommand command)
        {
            if (command == null)
            {
                throw new ArgumentNullException("command");
            }

            FeedbackObjectEventArgs args = new FeedbackObjectEventArgs(command.Data);
            FireEvent(command.EventTag, this, args);

            if ((command.CommandType & CommandTypeEnum.ResultExpected) == CommandTypeEnum.ResultExpected)
            {
                return args.FeedbackResult is bool && (bool)args.FeedbackResult;
            }
            return true;
        }

        /// <summary>
        /// Fires the event with the data on the members of the grid the command type names.
        /// </summary>
        public bool DistributeCommand(object eventTag, object data, CommandTypeEnum commandType)
        {
            return DistributeCommand(new DistributedEventCommand(eventTag, data, commandType));
        }

        #endregion

        #region Current

        /// <summary>
        /// The event pool of this process; null once it is disposed.
        /// </summary>
        public static DistributedEventPool Current
        {
            get { return _instance; }
        }

        #endregion

        #region Singleton Members

        private static DistributedEventPool _instance = new DistributedEventPool();

        public SingletonDisposeStrategyEnum DisposeStrategy
        {
            get { return SingletonDisposeStrategyEnum.DisposeAsLast; }
        }

        #endregion
    }
}
