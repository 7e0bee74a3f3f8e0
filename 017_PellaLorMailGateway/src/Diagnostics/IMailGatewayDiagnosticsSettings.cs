namespace PellaLor.MailGateway.Diagnostics
{
    using PellaLor.Common.Diagnostics;
    using PellaLor.Common.Plugin.v1;

    /// <summary>
    /// Adds protocol logging settings on top of the shared diagnostics settings.
    /// </summary>
    public interface IMailGatewayDiagnosticsSettings :
        IDiagnosticsSettings
    {
        /// <summary>
        /// Gets or sets the protocol log settings.
        /// </summary>
        /// <value>The protocol log settings.</value>
        ISettings ProtocolLogSettings { get; set; }
    }
}
