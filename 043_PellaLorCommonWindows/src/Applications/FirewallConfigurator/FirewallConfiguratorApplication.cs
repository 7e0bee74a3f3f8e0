namespace PellaLor.Common.Windows.Applications.FirewallConfigurator
{
    using System;
    using System.Collections.Generic;
    using PellaLor.Common.Datatypes;
    using PellaLor.Common.Platform.Firewall;

    /// <summary>
    /// The tool the installer runs (`SFService.exe StartApplication FirewallConfigurator &lt;edition's assembly&gt;
    /// enable|disable`): it opens the edition's TCP ports in the firewall of this machine, or closes them again. The
    /// edition gives its ports, each with the name of its rule.
    /// </summary>
    public abstract class FirewallConfiguratorApplication : ConsoleApplicationEntryPoint
    {
        private const string APPLICATION_NAME = "FirewallConfigurator";

        protected FirewallConfiguratorApplication()
            : base(APPLICATION_NAME)
        {
        }

        /// <summary>
        /// The edition's TCP ports, each with the name of the firewall rule that opens it.
        /// </summary>
        protected abstract List<Pair<int, string>> TCPPorts { get; }

        protected override string GetApplicationName()
        {
            return APPLICATION_NAME;
        }

        protected override void InitializeLanguageResources()
        {
        }

        /// <returns>0 once the ports are opened (enable) or closed (disable), 1 for another argument.</returns>
        protected override int ExecuteConsoleApplication(string[] args)
        {
            bool enable = args.Length == 1 && Functions.StringCompareIgnoreCase(args[0], "enable");
            if (!enable && !(args.Length == 1 && Functions.StringCompareIgnoreCase(args[0], "disable")))
            {
                Console.WriteLine("Usage: " + APPLICATION_NAME + " enable|disable");
                return 1;
            }

            List<Pair<int, string>> ports = TCPPorts;
            if (ports.Count != 0)
            {
                IFirewall firewall = FirewallFactory.Current.GetFirewallConfigurator();
                foreach (Pair<int, string> port in ports)
                {
                    if (enable)
                    {
                        firewall.AddTCPPort(port.First, port.Second);
                    }
                    else
                    {
                        firewall.RemoveTCPPort(port.First);
                    }
                }
            }
            Console.WriteLine((enable ? "Opened" : "Closed") + " " + ports.Count + " TCP port(s) in the firewall.");
            return 0;
        }
    }
}
