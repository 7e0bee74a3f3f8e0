using System;

namespace PellaLor.Common.Net.Distributed.Messaging.Commands
{
    /// <summary>
    /// A command sent to the other servers of a grid: the event it fires there, the data handed
    /// to the event's subscribers and where and how it runs.
    /// </summary>
    [Serializable]
    public class DistributedEventCommand
    {
        private readonly object _eventTag;
        private readonly object _data;
        private readonly CommandTypeEnum _commandType;

        /// <summary>
        /// Creates a command that fires the event without data.
        /// </summary>
        /// <param name="eventTag">The tag of the event the command fires.</param>
        /// <param name="commandType">Where and how the command runs.</param>
        public DistributedEventCommand(object eventTag, CommandTypeEnum commandType)
            : this(eventTag, null, commandType)
        {
        }

        /// <summary>
        /// Creates a command that fires the event with the given data.
        /// </summary>
        /// <param name="eventTag">The tag of the event the command fires.</param>
        /// <param name="data">The data handed to the subscribers of the event.</param>
        /// <param name="commandType">Where and how the command runs.</param>
        public DistributedEventCommand(object eventTag, object data, CommandTypeEnum commandType)
        {
            _eventTag = eventTag;
            _data = data;
            _commandType = commandType;
        }

        /// <summary>
        /// The tag of the event the command fires.
        /// </summary>
        public object EventTag
        {
            get { return _eventTag; }
        }

        /// <summary>
        /// The data handed to the subscribers of the event.
        /// </summary>
        public object Data
        {
            get { return _data; }
        }

        /// <summary>
        /// Where and how the command runs.
        /// </summary>
        public CommandTypeEnum CommandType
        {
            get { return _commandType; }
        }
    }
}
