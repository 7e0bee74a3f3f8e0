namespace PellaLor.Common.UserDirectory.LDAP
{
    using System.Collections.Generic;

    /// <summary>
    /// What ActiveDirectoryHelper.DetectActiveDirectoryServer learns from the rootDSE of the Active
    /// Directory server: the naming contexts, the local DNS domain and the trusted domains to search in
    /// </summary>
    public sealed class ActiveDirectoryContextInformation
    {
        private readonly List<ActiveDirectoryUnitInformation> _trustedDomains = new List<ActiveDirectoryUnitInformation>();

        /// <summary>
        /// The server the settings name (host or host:port), or empty for the domain's own; the searches bind to it
        /// </summary>
        public string Server { get; set; }

        /// <summary>
        /// The distinguished name of the domain of the server, e.g. DC=example,DC=com
        /// </summary>
        public string DefaultNamingContext { get; set; }

        /// <summary>
        /// The distinguished name of the configuration container of the forest
        /// </summary>
        public string DefaultConfigurationContext { get; set; }

        /// <summary>
        /// The distinguished name of the root domain of the forest
        /// </summary>
        public string RootNamingContext { get; set; }

        /// <summary>
        /// The DNS name of the domain of the server, e.g. example.com
        /// </summary>
        public string LocalDomain { get; set; }

        /// <summary>
        /// The domains that searches run through; never empty after a successful detection
        /// </summary>
        public List<ActiveDirectoryUnitInformation> TrustedDomains
        {
            get { return _trustedDomains; }
        }
    }
}
