namespace PellaLor.MailGateway.Windows.Applications.IpcTcpPortConfiguration
{
    using PellaLor.Common;
    using PellaLor.Common.Windows;
    using CommonIpcTcpPortConfiguration = PellaLor.Common.Windows.Applications.IpcTcpPortConfiguration.IpcTcpPortConfiguration;

    /// <summary>
    /// Modifies the IPC-port configuration for all transports used by the MailGateway solution.
    /// </summary>
    public sealed class IpcTcpPortConfiguration : CommonIpcTcpPortConfiguration
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IpcTcpPortConfiguration"/> class.
        /// </summary>
        public IpcTcpPortConfiguration()
        {
        }

        /// <summary>
        /// The override is empty, so changing the IPC ports restarts no dependent services of this
        /// solution.
        /// </summary>
        protected override void RestartSolutionServiceDependencyServices()
        {
        }
    }
}
