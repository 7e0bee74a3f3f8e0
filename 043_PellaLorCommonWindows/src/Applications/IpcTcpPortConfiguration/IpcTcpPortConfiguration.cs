namespace PellaLor.Common.Windows.Applications.IpcTcpPortConfiguration
{
    using System;
    using System.Globalization;
    using System.IO;
    using PellaLor.Common.IO;
    using PellaLor.Common.Platform.Service;

    /// <summary>
    /// The tool that sets the TCP port of the IPC between an edition's service and its administration
    /// (`SFService.exe StartApplication IpcTcpPortConfiguration &lt;edition's assembly&gt; /parameters:&lt;port&gt;`): the
    /// installation's IpcTcpPort, which the service listens on, and the IpcTcpPort setting of the administration site's
    /// web.config (&lt;installation&gt;\App), which the site connects to. The solution's service is restarted to listen on
    /// the new port, and then the services that depend on it, as each edition knows them.
    /// </summary>
    public abstract class IpcTcpPortConfiguration : ConsoleApplicationEntryPoint
    {
        private const string APPLICATION_NAME = "IpcTcpPortConfiguration";

        protected IpcTcpPortConfiguration()
            : base(APPLICATION_NAME)
        {
        }

        /// <summary>
        /// Restarts the services that talk to the solution's service over IPC.
        /// </summary>
        protected abstract void RestartSolutionServiceDependencyServices();

        protected override string GetApplicationName()
        {
            return APPLICATION_NAME;
        }

        protected override void InitializeLanguageResources()
        {
        }

        protected override int ExecuteConsoleApplication(string[] args)
        {
            int port;
            if (args.Length != 1 || !int.TryParse(args[0].TrimStart('-', '/'), NumberStyles.None, CultureInfo.InvariantCulture, out port) || port < 1 || port > 65535)
            {
                Console.WriteLine("Usage: " + APPLICATION_NAME + " <port> :: sets the TCP port of the IPC of " + WhitelabelConfiguration.ProductName + " (now " + Configuration.IpcTcpPortNumber + ")");
                return 1;
            }

            Configuration.IpcTcpPortNumber = port;
            string webConfigPath = Path.Combine(Configuration.InstallationPath, "App\\web.config");
            if (FileHelper.FileExists(webConfigPath))
            {
                Configuration.WriteWebConfigAppSettingsValue(webConfigPath, "IpcTcpPort", port.ToString(CultureInfo.InvariantCulture));
            }
            Console.WriteLine("The IPC port of " + WhitelabelConfiguration.ProductName + " is " + port + ".");

            Console.WriteLine("Restarting " + WhitelabelConfiguration.ProductName + " service ... Please wait");
            int pid = ServiceHelper.GetServicePid(WhitelabelConfiguration.SolutionServiceName);
            ServiceHelper.RestartService(WhitelabelConfiguration.SolutionServiceName, pid <= 0 ? int.MinValue : pid, new TimeSpan(0, 1, 0));
            RestartSolutionServiceDependencyServices();
            return 0;
        }
    }
}
