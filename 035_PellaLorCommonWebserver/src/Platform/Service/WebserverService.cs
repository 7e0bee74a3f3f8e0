/*
 * Windows service host for the webserver. It starts a WebserverEngine on a separate thread so the
 * start request returns at once. If the engine fails to start, the service stops itself; on stop,
 * it shuts down and disposes the engine.
 */
namespace PellaLor.Common.Webserver.Platform.Service
{
  using PellaLor.Common.Platform.Service;
  using System.Reflection;
  using System.ServiceProcess;
  using System.Threading;

  /// <summary>
  /// Windows Service implementation of the webserver
  /// </summary>
  public class WebserverService : ServiceBaseEx
  {
    private WebserverEngine _webserverEngine;

    /// <summary>
    /// Initializes a new instance of the WebserverService class.
    /// </summary>
    public WebserverService()
      : base(Assembly.GetExecutingAssembly().Location.ToString() + ".config")
    {
      // The base receives the assembly location plus ".config" as its configuration path; pausing
      // is disabled.
      this.ServiceName = WhitelabelConfiguration.WebserverServiceName;
      this.CanPauseAndContinue = false;
    }

    private void EngineStartUp()
    {
      try
      {
        _webserverEngine = new WebserverEngine();

        _webserverEngine.Start();
      }
      catch
      {
        // Any exception from construction or Start lands here; after a half-second pause the
        // service stops itself by name.
        Thread.Sleep(500);

        ServiceHelper.StopService(WhitelabelConfiguration.WebserverServiceName);
      }
    }

    #region Public OnStart/OnStop

    /// <summary>
    /// Start handler
    /// </summary>
    public override void StartApplication()
    {
      // Startup runs on its own thread so the start call is not held up while the engine starts,
      // which can take several attempts.
      Thread startup = new Thread(this.EngineStartUp);

      startup.Start();

      startup = null;
    }

    /// <summary>
    /// Stop handler
    /// </summary>
    public override void StopApplication()
    {
      // Shutdown Webserver
      if (_webserverEngine != null)
      {
        // Stop comes before Dispose, and the field is cleared so a second stop does nothing.
        _webserverEngine.Stop();
        _webserverEngine.Dispose();
        _webserverEngine = null;
      }
    }

    #endregion Public OnStart/OnStop
  }
}
