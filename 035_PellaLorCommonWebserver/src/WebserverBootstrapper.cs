/*
 * Process-wide setup, run from the engine's static constructor. It turns off Expect: 100-continue
 * for requests made through ServicePointManager, points the log path at Logs\HTTP under the
 * installation path, and registers both webserver loggers as singletons.
 */
namespace PellaLor.Common.Webserver
{
  using PellaLor.Common.Datatypes;
  using PellaLor.Common.Resources.Text;
  using PellaLor.Common.Webserver.Diagnostics;
  using System.IO;
  using System.Net;

  internal sealed class WebserverBootstrapper : IBootstrapper
  {
    internal WebserverBootstrapper()
    {
    }

    public void RunBootstrapper()
    {
      // Fix for slow Posting problem
      ServicePointManager.Expect100Continue = false;

      // Fix for logpath...
      Configuration.LogPath = Path.Combine(Configuration.InstallationPath, @"Logs\HTTP");

      ObjectContainer.RegisterSingleton<WebserverActivityLog>(WebserverActivityLog.CreateLogger());
      ObjectContainer.RegisterSingleton<WebserverExceptionLog>(WebserverExceptionLog.CreateLogger());
    }
  }
}
