/*
 * Switches the gateway's diagnostic logging between a full setting and an off setting, then
 * restarts the service. EnableFullLogging and DisableFullLogging are overrides that the base class
 * calls. Each one updates the activity, exception and core sections by loading, changing and
 * saving them. It then passes new log settings to the inbound and outbound SMTP protocol loggers.
 */
namespace PellaLor.MailGateway.Windows.Applications.LogSettingsManipulator
{
    using System;
    using System.Reflection;

    using PellaLor.Common;
    using PellaLor.Common.Datatypes;
    using PellaLor.Common.Diagnostics;
    using PellaLor.Enterprise.Windows.Applications;
    using PellaLor.MailGateway.Diagnostics;

    /// <summary>
    /// This application is used to dependant on the arguments to enable and disable full logging.
    /// </summary>
    public sealed class LogSettingsManipulator : PellaLor.Enterprise.Windows.Applications.LogSettingsManipulator
    {        
        /// <summary>
        /// Initializes a new instance of the LogSettingsManipulator class.
        /// </summary>
        public LogSettingsManipulator()
        {
        }

        /// <summary>
        /// Get the settings file.
        /// </summary>
        /// <returns>The file name.</returns>
        protected override string GetAppSettingsFileName()
        {
            // The path is the running assembly's full file path with ".config" appended, so
            // C:\App\Tool.exe gives C:\App\Tool.exe.config, the file next to the executable.
            return Assembly.GetExecutingAssembly().Location + ".config";
        }

        /// <summary>
        /// Enables full logging for exceptions, activites, inbound and outbound.
        /// </summary>
        protected override void EnableFullLogging()
        {
            // Setup activity logging
            var activityLogSettings = new ActivityLogSettings();
            // Each section is read, changed and written back in that order. Saving a freshly
            // constructed object without this load would write its constructor values for every
            // property not assigned here.
            activityLogSettings.LoadConfigurationSection();
            activityLogSettings.Enabled = true;
            activityLogSettings.AutoDelete = true;
            // Enabling also forces automatic deletion and the FullLog activity set, so every
            // enable run leaves these at the same values whatever they held before.
            activityLogSettings.Activities = MailGatewayActivityTypeEnum.FullLog;
            activityLogSettings.SaveConfigurationSection();

            // Setup exception logging
            var exceptionLogSettings = new ExceptionLogSettings();
            exceptionLogSettings.LoadConfigurationSection();
            exceptionLogSettings.Enabled = true;
            exceptionLogSettings.AutoDelete = true;
            exceptionLogSettings.LogLevel = Common.Diagnostics.ExceptionLevelEnum.Diagnostics;
            // The three flags are combined with bitwise OR, so the exception log gets all three
            // types in one value.
            exceptionLogSettings.LogType = DiagnosticsLogTypeEnum.adAutoDelete | DiagnosticsLogTypeEnum.adFile | DiagnosticsLogTypeEnum.adUnspecified;
            exceptionLogSettings.SaveConfigurationSection();

            // Setup core logging
            var coreLogSettings = new CoreLogSettings();
            coreLogSettings.LoadConfigurationSection();
            coreLogSettings.Enabled = true;
            coreLogSettings.AutoDelete = true;
            coreLogSettings.SaveConfigurationSection();

            // The SMTP protocol settings are built fresh rather than loaded, so LogTypes is the
            // only property chosen here.
            var logSettingsInbound = new MailGatewaySMTPLogSettings();
            logSettingsInbound.LogTypes = DiagnosticsLogTypeEnum.adFile;
            using (MailGatewaySMTPProtocolInboundLog inboundLog = MailGatewaySMTPProtocolInboundLog.CreateLogger())
            {
                inboundLog.SetSettings(logSettingsInbound);

                var logSettingsOutbound = new MailGatewaySMTPLogSettings();
                logSettingsOutbound.LogTypes = DiagnosticsLogTypeEnum.adFile;
                using (MailGatewaySMTPProtocolOutboundLog outboundLog = MailGatewaySMTPProtocolOutboundLog.CreateLogger())
                {
                    outboundLog.SetSettings(logSettingsOutbound);
                    
                    Console.WriteLine("Full logging enabled in " + WhitelabelConfiguration.ProductName + ".");
                    // The restart runs inside both using blocks, so the inbound and outbound
                    // loggers are disposed only after the restart call returns.
                    LogSettingsManipulator.RestartService();
                }
            }
        }

        /// <summary>
        /// Disables logging for inbound, outbound, exceptions and activities.
        /// </summary>
        protected override void DisableFullLogging()
        {
            var activityLogSettings = new ActivityLogSettings();
            activityLogSettings.LoadConfigurationSection();
            // Disabling clears Enabled only. AutoDelete, the activity set and the exception level
            // and type keep whatever was last saved.
            activityLogSettings.Enabled = false;
            activityLogSettings.SaveConfigurationSection();

            var exceptionLogSettings = new ExceptionLogSettings();
            exceptionLogSettings.LoadConfigurationSection();
            exceptionLogSettings.Enabled = false;
            exceptionLogSettings.SaveConfigurationSection();

            var coreLogSettings = new CoreLogSettings();
            coreLogSettings.LoadConfigurationSection();
            coreLogSettings.Enabled = false;
            coreLogSettings.SaveConfigurationSection();

            var logSettingsInbound = new MailGatewaySMTPLogSettings();
            // The only change from the enable path for the two protocol loggers is adUnspecified
            // in place of adFile. The using blocks, the message and the restart follow the same
            // order.
            logSettingsInbound.LogTypes = DiagnosticsLogTypeEnum.adUnspecified;
            using (MailGatewaySMTPProtocolInboundLog inboundLog = MailGatewaySMTPProtocolInboundLog.CreateLogger())
            {
                inboundLog.SetSettings(logSettingsInbound);

                var logSettingsOutbound = new MailGatewaySMTPLogSettings();
                logSettingsOutbound.LogTypes = DiagnosticsLogTypeEnum.adUnspecified;
                using (MailGatewaySMTPProtocolOutboundLog outboundLog = MailGatewaySMTPProtocolOutboundLog.CreateLogger())
                {
                    outboundLog.SetSettings(logSettingsOutbound);
                    
                    Console.WriteLine("Logging disabled.");
                    LogSettingsManipulator.RestartService();
                }
            }
        }
    }
}
