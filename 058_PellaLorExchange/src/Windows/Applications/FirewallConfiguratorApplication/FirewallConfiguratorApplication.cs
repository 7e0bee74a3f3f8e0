/*
 * Exchange version of the shared firewall configurator. It loads settings from the executable's
 * .config file before the base console routine runs, and gives the base class the TCP ports to
 * handle as port and name pairs, a list that depends on the detected operating system.
 */
using System.Collections.Generic;
using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Platform;
using PellaLor.Common.Platform.Webserver;
using System.Reflection;

namespace PellaLor.Exchange.Windows.Applications.FirewallConfiguratorApplication
{
    public sealed class FirewallConfiguratorApplication : PellaLor.Common.Windows.Applications.FirewallConfigurator.FirewallConfiguratorApplication
    {
        public FirewallConfiguratorApplication()
            : base()
        {
        }

        protected override int ExecuteConsoleApplication(string[] args)
        {
            Configuration.SetAppSettingsFile(Assembly.GetExecutingAssembly().Location + ".config");
            return base.ExecuteConsoleApplication(args);
        }

        protected override List<Pair<int, string>> TCPPorts
        {
            get
            {
                // On Windows 7, 8 and 8.1 the list holds one entry: the solution website port from
                // the current webserver configuration, labelled with the webserver service display
                // name.
                switch (OSInfoEx.GetOperatingSystemType())
                {
                    case OperatingSystemVersionEnum.Win7:
                    case OperatingSystemVersionEnum.Win8:
                    case OperatingSystemVersionEnum.Win81:
                        return new List<Pair<int, string>>
                               {
                                   new Pair<int, string>(WebserverConfigurationFactory.Current.GetWebserverConfiguration().GetSolutionWebsitePort(), WhitelabelConfiguration.WebserverServiceDisplayName)
                               };
                    // Any other operating system type gets an empty list, so no TCP ports are
                    // supplied.
                    default:
                        return new List<Pair<int, string>>(0);
                }
            }
        }
    }
}
