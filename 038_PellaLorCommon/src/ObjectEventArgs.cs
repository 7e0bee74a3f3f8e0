using System;

namespace PellaLor.Common
{
    /// <summary>
    /// Arguments of an event of the event pools that carry one object (a user, a list of IDs, a
    /// flag …) to the subscribers.
    /// </summary>
    [Serializable]
    public class ObjectEventArgs : GenericEventArgs<object>
    {
        public ObjectEventArgs(object result)
            : base(result)
        {
        }
    }
}
