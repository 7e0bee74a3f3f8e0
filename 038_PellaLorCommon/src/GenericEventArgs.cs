using System;

namespace PellaLor.Common
{
    /// <summary>
    /// Arguments of an event of the event pools that carry one typed object to the subscribers;
    /// <see cref="ObjectEventArgs"/> is the form that carries any object.
    /// </summary>
    [Serializable]
    public class GenericEventArgs<T> : EventArgs
    {
        private readonly T _result;

        public GenericEventArgs(T result)
        {
            _result = result;
        }

        /// <summary>
        /// The object the event carries.
        /// </summary>
        public T Result
        {
            get { return _result; }
        }
    }
}
