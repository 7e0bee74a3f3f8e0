using System;
using System.DirectoryServices;

namespace PellaLor.Enterprise.UserDirectory
{
    /// <summary>
    /// Provides the parameters for URL Server and Url thet I am exposing
    /// </summary>
    public class ExchangeServerInfo : IExchangeServerInfo
    {
        /// <summary>
        /// Not implemented
        /// </summary>
        private ExchangeServerInfo() { }

        /// <summary>
        /// The only way to build an instance, and only from this assembly. None of the properties
        /// has a setter, so values are fixed from here on.
        /// </summary>
        internal ExchangeServerInfo(string path, string server, ExchangeServerType type)
        {
            this._path = path;
            this._server = server;
            this._type = type;
        }

        private string _path;

        /// <summary>
        /// Path that is attached to the server url
        /// </summary>
        public string Path
        {
            get { return _path; }
        }

        private string _server;

        /// <summary>
        /// Server url
        /// </summary>
        public string Server
        {
            get { return _server; }
        }

        private ExchangeServerType _type;

        /// <summary>
        /// Type of the Exchange Server
        /// </summary>
        public ExchangeServerType ServerType
        {
            get { return _type; }
        }
    }
}
