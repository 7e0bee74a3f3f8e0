using System;

namespace PellaLor.Exchange.Platform.Exchange.Server
{
    /// <summary>
    /// An SMTP service of an Exchange server: the address and port the product sends its mails to.
    /// </summary>
    internal sealed class ExchangeServerSMTPInstance : IComparable<ExchangeServerSMTPInstance>
    {
        internal readonly string Address;
        internal readonly int Port;
        internal readonly bool IsLocal;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="address">The host name or address of the SMTP service</param>
        /// <param name="port">Its port</param>
        /// <param name="isLocal">Whether it runs on this machine</param>
        internal ExchangeServerSMTPInstance(string address, int port, bool isLocal)
        {
            Address = address;
            Port = port;
            IsLocal = isLocal;
        }

        /// <summary>
        /// A local service comes before a remote one.
        /// </summary>
        public int CompareTo(ExchangeServerSMTPInstance other)
        {
            return other.IsLocal.CompareTo(IsLocal);
        }

        public override string ToString()
        {
            return Address + ":" + Port;
        }
    }
}
