using System;

namespace PellaLor.Common
{
    /// <summary>
    /// Arguments of an event that asks the subscribers something: they read <see cref="ObjectEventArgs.Result"/>
    /// and answer in <see cref="FeedbackResult"/>, which the firing code reads once the event returns
    /// (null when no subscriber answered).
    /// </summary>
    [Serializable]
    public class FeedbackObjectEventArgs : ObjectEventArgs
    {
        public FeedbackObjectEventArgs(object result)
            : base(result)
        {
        }

        /// <summary>
        /// The subscriber's answer.
        /// </summary>
        public object FeedbackResult { get; set; }
    }
}
