using System;

namespace PellaLor.Exchange.Platform.Exchange.Server
{
    /// <summary>
    /// A PowerShell site of an Exchange server (http://host/powershell), through which the product runs the Exchange
    /// Management Shell's commands.
    /// </summary>
    internal sealed class ExchangeServerPowerShellInstance : IComparable<ExchangeServerPowerShellInstance>
    {
        internal readonly Uri Uri;
        internal readonly bool IsLocal;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="uri">The address of the site</param>
        /// <param name="isLocal">Whether it runs on this machine</param>
        internal ExchangeServerPowerShellInstance(Uri uri, bool isLocal)
        {
            Uri = uri;
            IsLocal = isLocal;
        }

        /// <summary>
        /// A local site comes before a remote one.
        /// </summary>
        public int CompareTo(ExchangeServerPowerShellInstance other)
        {
            return other.IsLocal.CompareTo(IsLocal);
        }

        public override string ToString()
        {
            return Uri.ToString();
        }
    }
}
