namespace PellaLor.MailGateway.Hosted
{
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Represents to user the information about hosted solution.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1501:AvoidExcessiveInheritance")]
    public sealed class HostedDomainData
    {
        /// <summary>
        /// Whether the data is valid.
        /// </summary>
        public bool Valid;

        /// <summary>
        /// The domain name.
        /// </summary>
        public string DomainName = string.Empty;

        /// <summary>
        /// The IP address associated with the domain.
        /// </summary>
        public string IP = string.Empty;
    }
}
