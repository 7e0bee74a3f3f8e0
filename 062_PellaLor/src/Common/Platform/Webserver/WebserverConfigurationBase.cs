namespace PellaLor.Common.Platform.Webserver
{
  using System.IO;
  using System.Runtime.InteropServices;

  using PellaLor.Common.Data;
  using PellaLor.Common.IO;

  /// <summary>
  /// Generic webserver management methods
  /// </summary>
  [ComVisible(false)]
  public abstract class WebserverConfigurationBase : IWebserverConfiguration
  {
    #region Constructors
    /// <summary>
    /// Base object constructor.
    /// </summary>
    protected WebserverConfigurationBase()
      : base()
    {
    }
    #endregion Constructors

    /// <summary>
    /// Removes the solution website.
    /// </summary>
    public abstract bool RemoveSolutionWebsite();

    /// <summary>
    /// Ensures the solution website running.
    /// </summary>
    public abstract bool EnsureSolutionWebsiteRunning();

    /// <summary>
    /// Stops the website.
    /// </summary>
    /// <param name="websiteName">Name of the website.</param>
    public abstract bool StopWebsite(string websiteName);

    /// <summary>
    /// Starts the website.
    /// </summary>
    /// <param name="websiteName">Name of the website.</param>
    public abstract bool StartWebsite(string websiteName);

    #region Common methods
    /// <summary>
    /// Gets the solution website location.
    /// </summary>
    public string GetSolutionWebsiteLocation()
    {
      // Used when the shared configuration file is missing. The same applies to the other getters
      // below.
      string result = "localhost";

      string configurationFileName = Path.Combine(Configuration.ConfigurationPath, Configuration.AppSettings["SharedConfigurationFile"]);
      if (FileHelper.FileExists(configurationFileName))
      {
        using (ConfigurationFileManager configurationFileManager = new ConfigurationFileManager(configurationFileName))
        {
          // Only the first "Webserver" section is read or written, here and in the methods below.
          ConfigurationFileManager.ConfigurationFileSection configurationSection = configurationFileManager.GetSection("Webserver")[0];
          result = configurationSection.GetString("AdministrationLocation", result);
        }
      }

      return result;
    }

    /// <summary>
    /// Gets the solution website port.
    /// </summary>
    public int GetSolutionWebsitePort()
    {
      int result = WhitelabelConfiguration.AdministrationPort;

      string configurationFileName = Path.Combine(Configuration.ConfigurationPath, Configuration.AppSettings["SharedConfigurationFile"]);
      if (FileHelper.FileExists(configurationFileName))
      {
        using (ConfigurationFileManager configurationFileManager = new ConfigurationFileManager(configurationFileName))
        {
          ConfigurationFileManager.ConfigurationFileSection configurationSection = configurationFileManager.GetSection("Webserver")[0];
          result = configurationSection.GetInt32("Port", result);
        }
      }

      return result;
    }

    /// <summary>
    /// Sets the solution website port.
    /// </summary>
    /// <param name="port">The port.</param>
    public void SetSolutionWebsitePort(int port)
    {
      // Unlike the getters, this does not check that the file exists before opening it.
      string configurationFileName = Path.Combine(Configuration.ConfigurationPath, Configuration.AppSettings["SharedConfigurationFile"]);
      using (ConfigurationFileManager configurationFileManager = new ConfigurationFileManager(configurationFileName))
      {
        ConfigurationFileManager.ConfigurationFileSection configurationSection = configurationFileManager.GetSection("Webserver")[0];
        configurationSection.SetValue("Port", port);
      }
    }

    /// <summary>
    /// Gets the solution website network interface.
    /// </summary>
    public string GetSolutionWebsiteNetworkInterface()
    {
      string result = "0.0.0.0";

      string configurationFileName = Path.Combine(Configuration.ConfigurationPath, Configuration.AppSettings["SharedConfigurationFile"]);
      if (FileHelper.FileExists(configurationFileName))
      {
        using (ConfigurationFileManager configurationFileManager = new ConfigurationFileManager(configurationFileName))
        {
          ConfigurationFileManager.ConfigurationFileSection configurationSection = configurationFileManager.GetSection("Webserver")[0];
          result = configurationSection.GetString("NetworkInterface", result);
        }
      }

      return result;
    }
    #endregion Common methods
  }
}
