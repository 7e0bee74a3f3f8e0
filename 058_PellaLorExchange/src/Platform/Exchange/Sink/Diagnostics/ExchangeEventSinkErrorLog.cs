using System.IO;

using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.IO;
using PellaLor.Common.Plugin.v1;

namespace PellaLor.Exchange.Platform.Exchange.Sink.Diagnostics {
   /// <summary>
   /// Error log for Exchange Event Sink
   /// </summary>
   internal sealed class ExchangeEventSinkErrorLog : ExceptionLog {
      #region Constructor
      /// <summary>
      /// Private constructor, singleton.
      /// </summary>
      private ExchangeEventSinkErrorLog() {
         // Registered with the singleton disposer before the settings are loaded.
         SingletonDisposer.Current.Register(this, true);

         LoadSettings();
      }
      #endregion Constructor

      #region protected methods
      /// <summary>
      /// Initializes the data logger.
      /// </summary>
      /// <returns>The initialized logger.</returns>
      protected override ILogger InitializeDataLogger() {
         // With logging disabled, errors go to a NullLogger instead of a file.
         if (EventSink.LoggingEnabled) {
            string fileDir = Path.Combine(ExchangeConfiguration.EventSinkLogPath, "ErrorLogs");
            // Files are written to the ErrorLogs subfolder of the event sink log path, with names
            // starting "Error_".
            return new FileLogger(fileDir) { FilePrefix = "Error_" };
         } else {
            return new NullLogger();
         }
      }
      #endregion protected methods

      #region Public methods
      /// <summary>
      /// Get the current settings
      /// </summary>
      /// <returns>The settings</returns>
      public override ISettings GetSettings() {
         // If the base returns another settings type, the "as" cast gives null and the next line
         // throws NullReferenceException.
         ExceptionLogSettings settings = base.GetSettings() as ExceptionLogSettings;

         // Enabled follows EventSink.LoggingEnabled, whatever the stored settings say. Auto
         // delete, log level and log type are always forced to these values.
         settings.Enabled = EventSink.LoggingEnabled;
         settings.AutoDelete = true;
         settings.LogLevel = ExceptionLevelEnum.Debug;
         settings.LogType = DiagnosticsLogTypeEnum.adUnspecified | DiagnosticsLogTypeEnum.adAutoDelete | DiagnosticsLogTypeEnum.adFile;

         return settings;
      }

      /// <summary>
      /// Set new settings to be used.
      /// /Note : Settings are ignored in base class.
      /// </summary>
      /// <param name="settings">The new settings.</param>
      public override void SetSettings(ISettings settings) {
         // Null settings are ignored and the current settings are kept.
         if (settings != null) {
            base.SetSettings(settings);
         }
      }
      #endregion Public methods

      #region Internal methods
      /// <summary>
      /// Create the exception logger logger
      /// </summary>
      /// <returns>The new created logger</returns>
      internal static IDiagnosticLog CreateLogger() {
         // Created on first call, then the same instance is returned.
         if (_instance == null) {
            _instance = new ExchangeEventSinkErrorLog();
         }

         return _instance;
      }
      #endregion Internal methods
   }
}
