namespace PellaLor.Common.Webserver.Platform.Service
{
  using PellaLor.Common.Platform.Service;
  using System.Configuration.Install;
  using System.IO;
  using System.Reflection;
  using System.ServiceProcess;

  /// <summary>
  /// Windows Service Installer
  /// </summary>
  [System.ComponentModel.RunInstaller(true)]
  public class WebserverServiceInstaller : Installer
  {
    private ServiceInstallerEx _serviceInstaller;
    private ServiceProcessInstaller _serviceProcessInstaller;

    private System.ComponentModel.IContainer components;

    /// <summary>
    /// Initializes a new instance of the WebserverServiceInstaller class.
    /// </summary>
    public WebserverServiceInstaller()
    {
      this.InitializeComponent();

      this.InitializeWebserverService();
    }

    private void InitializeWebserverService()
    {
      _serviceProcessInstaller = new ServiceProcessInstaller();

      _serviceInstaller = new ServiceInstallerEx();

      // LocalSystem needs no credentials, hence the null user name and password.
      _serviceProcessInstaller.Account = ServiceAccount.LocalSystem;
      _serviceProcessInstaller.Password = null;
      _serviceProcessInstaller.Username = null;

      // Display name, service name and description all come from WhitelabelConfiguration. The name
      // must match the one WebserverService uses to stop itself.
      _serviceInstaller.DisplayName = WhitelabelConfiguration.WebserverServiceDisplayName;
      _serviceInstaller.ServiceName = WhitelabelConfiguration.WebserverServiceName;
      _serviceInstaller.Description = WhitelabelConfiguration.WebserverServiceDescription;

      // Arguments
      _serviceInstaller.Arguments = "Launch \"" + Path.GetFileName(Assembly.GetExecutingAssembly().Location) + "\"";

      // Path to executable for service
      _serviceInstaller.ServiceImagePath = "\"" + Path.Combine(Configuration.AssemblyPath, "GALTAVIA.exe") + "\"";

      // Dependencies
      _serviceInstaller.ServicesDependedOn = new string[] { };

      // Start normally and start at boot
      _serviceInstaller.StartType = ServiceStartMode.Automatic;

      // The process installer is added before the service installer it applies to.
      Installers.AddRange(new Installer[] { _serviceProcessInstaller, _serviceInstaller });
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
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
      components = new System.ComponentModel.Container();
    }

    #endregion Component Designer generated code
  }
}
