using System;

namespace PellaLor.Common.Web.Controls
{
    /// <summary>
    /// Event data that carries one string (the base of the dialogs' result event data).
    /// </summary>
    public class StringEventArgs : EventArgs
    {
        private readonly string _result;

        public StringEventArgs(string result)
        {
            _result = result;
        }

        /// <summary>
        /// The string the event carries.
        /// </summary>
        public string Result
        {
            get { return _result; }
        }
    }
}
