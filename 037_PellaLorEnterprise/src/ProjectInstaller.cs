using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace PellaLor.Enterprise
{
    /// <summary>
    /// Registers the service "PellaLor" (Server) with the service manager when InstallUtil runs on PellaLor.exe, as the
    /// installation's service helper does: started automatically, under the local system account.
    /// </summary>
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        public ProjectInstaller()
        {
            ServiceProcessInstaller processInstaller = new ServiceProcessInstaller();
            processInstaller.Account = ServiceAccount.LocalSystem;
            ServiceInstaller serviceInstaller = new ServiceInstaller();
            serviceInstaller.ServiceName = "PellaLor";
            serviceInstaller.DisplayName = "PellaLor";
            serviceInstaller.StartType = ServiceStartMode.Automatic;
            Installers.Add(processInstaller);
            Installers.Add(serviceInstaller);
        }
    }
}
