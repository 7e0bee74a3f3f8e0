namespace PellaLor.Common.Platform.Webserver
{
  using System.Runtime.InteropServices;

  using PellaLor.Common.Platform.Service;

  /// <summary>
  /// Webserver configuration methods for PellaLor
  /// </summary>
  [ComVisible(false)]
  public sealed class PellaLorWebserverConfiguration : WebserverConfigurationBase
  {
    internal PellaLorWebserverConfiguration()
      : base()
    {
    }

    #region Desupported methods
    /// <summary>
    /// Removes the solution website.
    /// </summary>
    public override bool RemoveSolutionWebsite()
    {
      // PellaLor does not support removing the webserver
      return true;
    }
    #endregion Desupported methods

    #region Supported methods
    /// <summary>
    /// Ensures the solution website running.
    /// </summary>
    public override bool EnsureSolutionWebsiteRunning()
    {
      // A missing service reads as Stopped, so a start is attempted and fails, and the method
      // returns false.
      bool result = ServiceHelper.IsServiceRunning(WhitelabelConfiguration.WebserverServiceName);
      if (!result)
      {
        result = ServiceHelper.StartService(WhitelabelConfiguration.WebserverServiceName);
      }

      return result;
    }

    /// <summary>
    /// Stops the website.
    /// </summary>
    /// <param name="websiteName">Name of the website.</param>
    public override bool StopWebsite(string websiteName)
    {
      // websiteName is ignored here and in StartWebsite. Both act on the single administration
      // webserver service.
      return ServiceHelper.StopService(WhitelabelConfiguration.WebserverServiceName);
    }

    /// <summary>
    /// Starts the website.
    /// </summary>
    /// <param name="websiteName">Name of the website.</param>
    public override bool StartWebsite(string websiteName)
    {
      return ServiceHelper.StartService(WhitelabelConfiguration.WebserverServiceName);
    }
    #endregion Supported methods
  }
}
