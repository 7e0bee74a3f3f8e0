namespace PellaLor.MailGateway.Hosted
{
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Represents to user the information about hosted solution
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1501:AvoidExcessiveInheritance")]
    public sealed class HostedTrialSolutionDomainData
    {
        /// <summary>
        /// Whether the data is valid.
        /// </summary>
        public bool Valid;

        /// <summary>
        /// Represents the domain name to be associated with an IP.
        /// </summary>
        public string DomainName = string.Empty;

        /// <summary>
        /// Represents the IP address associated with the domain.
        /// </summary>
        public string IP = string.Empty;
    }
}
