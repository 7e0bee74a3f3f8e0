using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;
using System.IO;
using System.Reflection;

using Microsoft.Win32;

using PellaLor.Common;
using PellaLor.Common.Platform;
using PellaLor.Common.Platform.Service;

namespace PellaLor.MailGateway.Platform.Service
{
  /// <summary>
  /// Installer Class for the SFSMTP Service
  /// </summary>
  [RunInstaller(true)]
  public class SMTPServiceInstaller : Installer
  {
    private ServiceInstallerEx _serviceInstaller;
    private ServiceProcessInstaller _serviceProcessInstaller;
    private System.ComponentModel.IContainer components;

    /// <summary>
    /// Initializes a new instance of the <see cref="SMTPServiceInstaller"/> class.
    /// </summary>
    public SMTPServiceInstaller()
    {
      InitializeComponent();

      InitializeSMTPService();
    }

    private void InitializeSMTPService()
    {
      _serviceProcessInstaller = new ServiceProcessInstaller();
      _serviceInstaller = new ServiceInstallerEx();

      // Runs as LocalSystem; null user name and password are the values for that built-in account.
      _serviceProcessInstaller.Account = ServiceAccount.LocalSystem;
      _serviceProcessInstaller.Password = null;
      _serviceProcessInstaller.Username = null;

      _serviceInstaller.DisplayName = WhitelabelConfiguration.SolutionServiceDisplayName;
      _serviceInstaller.ServiceName = WhitelabelConfiguration.SolutionServiceName;
      _serviceInstaller.Description = WhitelabelConfiguration.SolutionServiceDescription;
      // Passes Launch and the quoted file name of this assembly to the service as arguments.
      _serviceInstaller.Arguments = "Launch \"" + Path.GetFileName(Assembly.GetExecutingAssembly().Location) + "\"";
      // Quoted so that a path containing spaces stays a single image path.
      _serviceInstaller.ServiceImagePath = "\"" + Path.Combine(Configuration.AssemblyPath, "SFSMTP.exe") + "\"";

      // No service dependencies, and the service starts automatically with Windows.
      _serviceInstaller.ServicesDependedOn = new string[] {};
      _serviceInstaller.StartType = ServiceStartMode.Automatic;

      // The process installer must be in the same collection as the service installer, which takes
      // its account settings from it.
      this.Installers.AddRange(new Installer[] { _serviceProcessInstaller, _serviceInstaller });
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose( bool disposing )
    {
      if(disposing && components != null)
      {
        components.Dispose();
      }
      base.Dispose(disposing);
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
  }
}
