using System;

namespace PellaLor.Common.Net.Mail
{
    /// <summary>
    /// A POP3 server refused a command (answered "-ERR"); the message holds the command and the
    /// server's answer. A refused login, or a mailbox locked by another session, ends this way.
    /// </summary>
    [Serializable]
    public sealed class Pop3Exception : Exception
    {
        public Pop3Exception(string message) : base(message)
        {
        }
    }
}
