using System.IO;

using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.IO;
using PellaLor.Common.Plugin.v1;

namespace PellaLor.Exchange.Platform.Exchange.Sink.Diagnostics {
   /// <summary>
   /// Activity log for Exchange Event Sink, beside its error log (ExchangeEventSinkErrorLog): into the ActivityLogs folder
   /// of the event sink's log path while the sink's logging is on.
   /// </summary>
   internal sealed class ExchangeEventSinkActivityLog : ActivityLog {
      private ExchangeEventSinkActivityLog() {
         SingletonDisposer.Current.Register(this, true);

         LoadSettings();
      }

      protected override ILogger InitializeDataLogger() {
         if (EventSink.LoggingEnabled) {
            return new FileLogger(Path.Combine(ExchangeConfiguration.EventSinkLogPath, "ActivityLogs")) { FilePrefix = "Activity_" };
         } else {
            return new NullLogger();
         }
      }

      public override ISettings GetSettings() {
         ActivityLogSettings settings = base.GetSettings() as ActivityLogSettings;
         settings.Enabled = EventSink.LoggingEnabled;
         return settings;
      }

      public override void SetSettings(ISettings settings) {
         if (settings != null) {
            base.SetSettings(settings);
         }
      }

      internal static IDiagnosticLog CreateLogger() {
         if (_instance == null) {
            _instance = new ExchangeEventSinkActivityLog();
         }

         return _instance;
      }
   }
}
