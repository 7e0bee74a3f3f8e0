using System;

namespace PellaLor.Exchange.Platform.Exchange.Server
{
    /// <summary>
    /// An Exchange Web Services site of an Exchange server: the address of its endpoint, the version of the server that
    /// registered it (which decides the proxies it is called with) and that server.
    /// </summary>
    internal sealed class ExchangeServerEWSInstance : IComparable<ExchangeServerEWSInstance>
    {
        internal readonly ExchangeServerVersionEnum Version;
        internal readonly string Url;
        internal readonly ExchangeServerInstance ServerInstance;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="version">The version of the server of the site</param>
        /// <param name="url">The address of the endpoint (…/EWS/Exchange.asmx)</param>
        /// <param name="serverInstance">The server of the site</param>
        internal ExchangeServerEWSInstance(ExchangeServerVersionEnum version, string url, ExchangeServerInstance serverInstance)
        {
            Version = version;
            Url = url;
            ServerInstance = serverInstance;
        }

        /// <summary>
        /// Whether the site's server is this machine.
        /// </summary>
        internal bool IsLocal
        {
            get { return ServerInstance != null && ServerInstance.IsLocalMachine; }
        }

        /// <summary>
        /// A local site comes before a remote one, and of two, the newer version first.
        /// </summary>
        public int CompareTo(ExchangeServerEWSInstance other)
        {
            int result = other.IsLocal.CompareTo(IsLocal);
            return result != 0 ? result : other.Version.CompareTo(Version);
        }

        public override string ToString()
        {
            return Url;
        }
    }
}
