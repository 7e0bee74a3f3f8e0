using System;
using System.Runtime.Serialization;

namespace PellaLor.Common.Plugin.v1
{
    /// <summary>
    /// A mail property was read before the host set it (e.g. IPluginMail.MailDirection).
    /// </summary>
    [Serializable]
    public class IllegalMailStateException : InvalidOperationException
    {
        public IllegalMailStateException(string message)
            : base(message)
        {
        }

        protected IllegalMailStateException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
