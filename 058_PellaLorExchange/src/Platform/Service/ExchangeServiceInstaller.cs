using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.Reflection;
using System.ServiceProcess;
using System.ServiceProcess.Design;
using PellaLor.Common.Platform.Service;
using PellaLor.Exchange.Platform.Exchange.Server;

namespace PellaLor.Exchange.Platform.Service
{
    /// <summary>
    /// Installer for Windows Service.
    /// </summary>
    [RunInstaller(true)]
    public class ExchangeServiceInstaller : Installer
    {
        /// <summary>
        /// Get or sets the service installer.
        /// </summary>
        private ServiceInstallerEx _serviceInstaller;
        /// <summary>
        /// Get or sets the service process installer.
        /// </summary>
        private ServiceProcessInstaller _serviceProcessInstaller;

        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Ctor.
        /// </summary>
        public ExchangeServiceInstaller()
        {
            InitializeComponent();

            //
            // Initialize Service Manager
            //
            InitializeSEMService();
        }

        /// <summary>
        /// Runs as LocalSystem with automatic start. Delayed start follows configuration.
        /// </summary>
        private void InitializeSEMService()
        {
            //
            // Create instance of service installer
            //
            _serviceProcessInstaller = new ServiceProcessInstaller();
            _serviceInstaller = new ServiceInstallerEx();
            //
            // Setup service process installer
            //
            _serviceProcessInstaller.Account = ServiceAccount.LocalSystem;
            // LocalSystem needs no credentials, so none are set.
            _serviceProcessInstaller.Password = null;
            _serviceProcessInstaller.Username = null;
            //
            // Setup service installer
            //

            _serviceInstaller.DisplayName = PellaLor.Common.WhitelabelConfiguration.SolutionServiceDisplayName;
            // Must equal the name ExchangeService assigns itself, since both read the same
            // configuration value.
            _serviceInstaller.ServiceName = PellaLor.Common.WhitelabelConfiguration.SolutionServiceName;            
            _serviceInstaller.Description = PellaLor.Common.WhitelabelConfiguration.SolutionServiceDescription;
            // The service image is SFSEM.exe, not this assembly. This assembly's file name,
            // quoted, is passed after "Launch" as the argument.
            _serviceInstaller.Arguments = "Launch \""+Path.GetFileName(Assembly.GetExecutingAssembly().Location)+"\""; //launch my module
            // Quoted because the install path may contain spaces, which the service control
            // manager would otherwise split on.
            _serviceInstaller.ServiceImagePath = "\""+Path.Combine(PellaLor.Common.Configuration.AssemblyPath, "SFSEM.exe")+"\""; //always load sfsem.exe
            _serviceInstaller.DelayedStart = PellaLor.Common.Configuration.SupportsServiceDelayedStart;

            //Resolve service dependencies
            var exchangeServerInstance =
                new SimpleServerDirectoryEx().GetExchangeServerUsingSimpleCheck();

            // Dependencies come from the Exchange server detected when the installer is
            // constructed. If none is found, the service installs with no dependencies.
            _serviceInstaller.ServicesDependedOn = exchangeServerInstance != null
                                                       ? exchangeServerInstance.ServiceDependencies
                                                       : new string[0];
            _serviceInstaller.StartType = ServiceStartMode.Automatic;

            //Add to collectiom
            Installers.AddRange(
                new Installer[] { _serviceProcessInstaller, _serviceInstaller });
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
        #endregion

        #region Implementation of disposable

        /// <summary>
        /// Releases the designer container before the base installer's resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }
        #endregion
    }
}
