/*
 * Owns the running webserver. A static constructor bootstraps text resources, then the webserver
 * loggers. Start builds and starts an AspNetWebserver from the webserver configuration, with up to
 * three attempts. Configuration.ShutdownFlag decides how far teardown goes: Stop sets it, so the
 * later StopInternal and Dispose leave FakeOutTheUserToThinkWeDontUseAnyMemory, TaskTimer and
 * SingletonDisposer alone. Disposal without Stop also stops
 * FakeOutTheUserToThinkWeDontUseAnyMemory and disposes TaskTimer.Current and
 * SingletonDisposer.Current.
 */
namespace PellaLor.Common.Webserver
{
  using PellaLor.Common.Datatypes;
  using PellaLor.Common.Diagnostics;
  using PellaLor.Common.Net.Http.AspNet;
  using PellaLor.Common.Net.Sockets;
  using PellaLor.Common.Platform;
  using PellaLor.Common.Platform.Process;
  using PellaLor.Common.Platform.Webserver;
  using PellaLor.Common.Resources.Text;
  using PellaLor.Common.Threading;
  using PellaLor.Common.Webserver.Net.Http.AspNet;
  using System;
  using System.Net;

  internal sealed class WebserverEngine : ExDisposable
  {
    static WebserverEngine()
    {
      // need to inject this singleton first since it is used
      // in later static constructors
      new TextResourceBootstrapper().RunBootstrapper();

      // and then
      new WebserverBootstrapper().RunBootstrapper();
    }

    internal WebserverEngine()
    {
    }

    ~WebserverEngine()
    {
      // The finalizer runs the same teardown as Dispose(true), since Dispose ignores its flag.
      this.Dispose(false);
    }

    private static AspNetHttpApplicationConfiguration[] GetHttpApplicationConfigurations()
    {

      // Only the default configuration is returned, so AspNetWebserver adds no extra handlers in
      // BeginListening.
      AspNetHttpApplicationConfiguration[] httpApplicationConfigurations = new AspNetHttpApplicationConfiguration[1];
      httpApplicationConfigurations[0] = AspNetHttpServer.DefaultHttpApplicationConfiguration;

      return httpApplicationConfigurations;
    }

    internal void Start()
    {
      // Start Webserver
      int attempt = 3;

      // Runs at most three times: the predecrement takes attempt from 3 to 2, 1 and 0, and a
      // successful pass leaves through break.
      do
      {
        // Disposes any server left by a failed earlier attempt before building a new one.
        this.StopInternal();

        try
        {
          if (ActivityLog.Enabled)
          {
            ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup, ActivityStatusEnum.Information, "Webserver starting :: Process ID " + EnvironmentEx.ProcessID);
          }

          // With a custom configuration no server is created and the process stays idle; this
          // still counts as success and ends the loop.
          if (!Configuration.CustomWebServerConfig)
          {
            IWebserverConfiguration webserverConfiguration = WebserverConfigurationFactory.Current.GetWebserverConfiguration(WebserverTypeEnum.PellaLor);

            string networkInterface = webserverConfiguration.GetSolutionWebsiteNetworkInterface();

            AspNetHttpApplicationConfiguration[] httpApplicationConfigurations = GetHttpApplicationConfigurations();

            _aspNetWebServer = new AspNetWebserver(httpApplicationConfigurations, (networkInterface == "0.0.0.0" ? IPAddress.Any : IPAddress.Parse(networkInterface)), webserverConfiguration.GetSolutionWebsitePort());

            _aspNetWebServer.BeginListening();
          }
          else
          {
            if (ActivityLog.Enabled)
            {
              ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup, ActivityStatusEnum.Information, "Custom Web Server Configuration enabled - process will be idle");
            }
          }

          break;
        }
        catch (Exception ex)
        {
          if (ExceptionLog.Enabled)
          {
            // Errors are only logged; after the third failure the loop ends without rethrowing.
            ExceptionLog.Publish(ex, ExceptionLevelEnum.Error);
          }
        }
      } while (--attempt != 0);

      // Started whether or not any attempt succeeded.
      FakeOutTheUserToThinkWeDontUseAnyMemory.Current.Start();
    }

    #region ::Stop

    internal void Stop()
    {
      // Set before StopInternal so that call skips stopping
      // FakeOutTheUserToThinkWeDontUseAnyMemory.
      Configuration.ShutdownFlag = true;

      this.StopInternal();
    }

    private void StopInternal()
    {
      if (_aspNetWebServer != null)
      {
        _aspNetWebServer.Dispose();
        _aspNetWebServer = null;
      }

      // Runs only while no shutdown has been requested, so after Stop this component is not
      // stopped here.
      if (!Configuration.ShutdownFlag && (FakeOutTheUserToThinkWeDontUseAnyMemory.Current != null))
      {
        FakeOutTheUserToThinkWeDontUseAnyMemory.Current.Stop();
      }
    }

    #endregion ::Stop

    #region ::Dispose

    protected override void Dispose(bool disposing)
    {
      this.StopInternal();

      // TaskTimer.Current and SingletonDisposer.Current are disposed only when Stop has not set
      // the shutdown flag.
      if (!Configuration.ShutdownFlag)
      {
        if (TaskTimer.Current != null)
        {
          TaskTimer.Current.Dispose();
        }

        if (SingletonDisposer.Current != null)
        {
          SingletonDisposer.Current.Dispose();
        }
      }
    }

    #endregion ::Dispose

    private AspNetWebserver _aspNetWebServer;
  }
}
