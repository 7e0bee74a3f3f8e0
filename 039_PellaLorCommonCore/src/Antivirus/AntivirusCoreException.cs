using System;
using System.Runtime.InteropServices;

namespace PellaLor.Common.Core.Antivirus
{
    /// <summary>
    /// Exception thrown by classes in Namespace <see cref="PellaLor.Common.Core.Antivirus"/>
    /// </summary>
    [
        System.Runtime.InteropServices.ComVisible(false)
    ]
    internal class AntivirusCoreException : Exception
    {
        /// <summary>
        /// Create an <see cref="AntivirusCoreException"/>
        /// </summary>
        /// <param name="message">Exception message</param>
        public AntivirusCoreException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Create an antivirusCoreException
        /// </summary>
        /// <param name="message">Exception message</param>
        /// <param name="ex">Inner Exception</param>
        public AntivirusCoreException(string message, Exception ex)
            :
            base(message, ex)
        {
        }
    }
}
