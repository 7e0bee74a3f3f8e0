using PellaLor.Enterprise.UserDirectory;


namespace PellaLor.Enterprise.MailServer
{
    /// <summary>
    /// An abstract factory for mail servers.
    /// </summary>
    internal class MailServerFactory : IMailServerFactory
    {
        private static IMailServer _instance = null;
        private static object _syncObject = new object();

#region Constructor
        public MailServerFactory()
        {
        }
#endregion

        /// <summary>
        /// Gets a singleton instance of a mail server regardless of active profile.
        /// </summary>
        /// <returns>Instance of server, null if none available.</returns>

        public IMailServer MailServerInstance
        {
            get
            {
                // The lock ensures only one instance is created even when several threads ask at
                // once; the choice is made once and kept for the process lifetime.
                lock(_syncObject)
                {
                    if (_instance == null) 
                    {
                        // Proxy client mode gets the proxy client; proxy server and standalone
                        // modes both get a direct ExchangeServer.
                        if (Configuration.IsProxyClient)					
                        {
                            _instance = new ProxyExchangeClient();
                        }
                        else if (Configuration.IsProxyServer)
                        {
                            _instance = new ExchangeServer();
                        }
                        else	
                        {
                            _instance = new ExchangeServer();
                        }
                    }
                }
                return _instance;
            }
        }

    }
}
