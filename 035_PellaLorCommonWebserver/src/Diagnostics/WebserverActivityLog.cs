/*
 * Webserver version of the activity log. A single instance is created lazily, registers itself
 * with SingletonDisposer.Current and loads its settings when constructed. By default it logs
 * startup, shutdown and HTTP code activity, and it reads and writes its settings through a
 * configuration section.
 */
namespace PellaLor.Common.Webserver.Diagnostics
{
  using PellaLor.Common.Datatypes;
  using PellaLor.Common.Diagnostics;
  using PellaLor.Common.Plugin.v1;

  internal sealed class WebserverActivityLog : ActivityLog
  {
    internal WebserverActivityLog()
    {
      SingletonDisposer.Current.Register(this, true);
      this.LoadSettings();
    }

    #region ::CreateLogger

    internal static IDiagnosticLog CreateLogger()
    {
      // The instance is built only on the first call; later calls return the instance stored in
      // the base class field and construct nothing.
      if (ActivityLog._instance == null)
      {
        ActivityLog._instance = new WebserverActivityLog();
      }

      return ActivityLog._instance;
    }

    #endregion ::CreateLogger

    protected override void InitializeDefaultSettings()
    {
      base.InitializeDefaultSettings();

      _activityTypes = ActivityTypeEnum.Startup | ActivityTypeEnum.Shutdown | HttpActivityTypeEnum.adHttpCode;
    }

    #region ::GetSettings / ::SetSettings

    public override ISettings GetSettings()
    {
      ActivityLogSettings settings = base.GetSettings() as ActivityLogSettings;

      // Refreshes the settings object from its configuration section before returning it.
      settings.LoadConfigurationSection();

      return settings;
    }

    public override void SetSettings(ISettings settings)
    {
      if (settings != null)
      {
        (settings as ActivityLogSettings).SaveConfigurationSection();

        // The configuration section is written before the base class applies the settings; a null
        // argument changes nothing.
        base.SetSettings(settings);
      }
    }

    #endregion ::GetSettings / ::SetSettings
  }
}
