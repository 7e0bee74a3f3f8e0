/*
 * Webserver version of the exception log, built the same way as the activity log: one lazily
 * created instance, registered with SingletonDisposer.Current, with settings loaded at
 * construction. Its default level is Debug, and its settings are read from and written to a
 * configuration section.
 */
namespace PellaLor.Common.Webserver.Diagnostics
{
  using PellaLor.Common.Datatypes;
  using PellaLor.Common.Diagnostics;
  using PellaLor.Common.Plugin.v1;

  internal sealed class WebserverExceptionLog : ExceptionLog
  {
    internal WebserverExceptionLog()
    {
      SingletonDisposer.Current.Register(this, true);
      this.LoadSettings();
    }

    #region ::CreateLogger

    internal static IDiagnosticLog CreateLogger()
    {
      // Constructs only while the base class instance field is null; otherwise the existing logger
      // is returned.
      if (ExceptionLog._instance == null)
      {
        ExceptionLog._instance = new WebserverExceptionLog();
      }

      return ExceptionLog._instance;
    }

    #endregion ::CreateLogger

    protected override void InitializeDefaultSettings()
    {
      base.InitializeDefaultSettings();

      // Set after the base defaults, so Debug replaces whatever level they chose.
      _logLevel = ExceptionLevelEnum.Debug;
    }

    #region ::GetSettings / ::SetSettings

    public override ISettings GetSettings()
    {
      ExceptionLogSettings settings = base.GetSettings() as ExceptionLogSettings;

      settings.LoadConfigurationSection();

      return settings;
    }

    public override void SetSettings(ISettings settings)
    {
      if (settings != null)
      {
        (settings as ExceptionLogSettings).SaveConfigurationSection();

        // Saves to the configuration section first, then applies; a null argument is ignored.
        base.SetSettings(settings);
      }
    }

    #endregion ::GetSettings / ::SetSettings
  }
}
