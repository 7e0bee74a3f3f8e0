/*
 * The exception that SynchroniousStateObjectBase.WaitForCompletion throws when a call running on
 * another thread does not finish within the allowed wait.
 */
using System;

namespace PellaLor.Common.Reflection
{
    [Serializable]
    [System.Runtime.InteropServices.ComVisible(false)]
    public sealed class PellaLorUnresponsiveException : ApplicationException
    {
        public PellaLorUnresponsiveException()
            : this("Call did not respond in a timely fashion")
        {
        }

        public PellaLorUnresponsiveException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// This serialization constructor lets the [Serializable] exception be rebuilt from
        /// serialized data.
        /// </summary>
        PellaLorUnresponsiveException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }
}
