/*
 * Internal exception carrying a message and, optionally, the exception that caused it; visible
 * only within its own assembly.
 */
using System;

namespace PellaLor.Common.Policy.Filter.SPF
{
    internal sealed class SenderPolicyFrameworkFilterException : Exception
    {
        #region Constructors

        internal SenderPolicyFrameworkFilterException(string message)
            : base(message)
        { }

        internal SenderPolicyFrameworkFilterException(string message, Exception innerException)
            : base(message, innerException)
        { }

        #endregion
    }
}
