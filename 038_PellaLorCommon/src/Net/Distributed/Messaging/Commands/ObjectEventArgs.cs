using System;

namespace PellaLor.Common.Net.Distributed.Messaging.Commands
{
    /// <summary>
    /// Arguments of an event of the event pools that carry one object (a user, a list of IDs, a
    /// flag …) to the subscribers.
    /// </summary>
    [Serializable]
    public class ObjectEventArgs : EventArgs
    {
        private readonly object _result;

        public ObjectEventArgs(object result)
        {
            _result = result;
        }

        /// <summary>
        /// The object the event carries.
        /// </summary>
        public object Result
        {
            get { return _result; }
        }
    }
}
