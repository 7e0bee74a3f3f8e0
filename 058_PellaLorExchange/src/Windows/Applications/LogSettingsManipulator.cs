/*
 * Exchange-specific version of the enterprise tool that turns full logging on or off. Each method
 * edits the activity, exception and core log sections by loading the saved section, changing its
 * flags and saving it back. It then sets the event sink log flag and stops the named COM+
 * component. Finally it prints a message and calls the inherited RestartService. The settings file
 * is located next to the executing assembly.
 */
using System;
using System.Reflection;
using PellaLor.Common;
using PellaLor.Common.Diagnostics;
using PellaLor.Enterprise.Windows.Applications;
using PellaLor.Exchange.Diagnostics;
using PellaLor.Exchange.Platform.ComPlus;
using PellaLor.Enterprise;

namespace PellaLor.Exchange.Windows.Applications
{
    public sealed class LogSettingsManipulator : PellaLor.Enterprise.Windows.Applications.LogSettingsManipulator
    {
        public LogSettingsManipulator() : base()
        {
        }

        /// <summary>
        /// Appends ".config" to the full assembly path, so "C:\App\Tool.exe" yields
        /// "C:\App\Tool.exe.config".
        /// </summary>
        protected override string GetAppSettingsFileName()
        {
            return Assembly.GetExecutingAssembly().Location + ".config";
        }

        protected override void EnableFullLogging()
        {
            // Each section is loaded before it is edited, so any values not set here keep their
            // saved contents when the section is saved again.
            ActivityLogSettings activityLog = new ActivityLogSettings();
            activityLog.LoadConfigurationSection();
            activityLog.Enabled = true;
            activityLog.AutoDelete = true;
            activityLog.Activities = ExchangeActivityTypeEnum.FullLog;
            activityLog.SaveConfigurationSection();

            ExceptionLogSettings exceptionLog = new ExceptionLogSettings();
            exceptionLog.LoadConfigurationSection();
            exceptionLog.Enabled = true;
            exceptionLog.AutoDelete = true;
            exceptionLog.LogLevel = ExceptionLevelEnum.DEBUG;
            exceptionLog.LogType = DiagnosticsLogTypeEnum.adUnspecified | DiagnosticsLogTypeEnum.adAutoDelete | DiagnosticsLogTypeEnum.adFile;
            exceptionLog.SaveConfigurationSection();

            CoreLogSettings coreLog = new CoreLogSettings();
            coreLog.LoadConfigurationSection();
            coreLog.Enabled = true;
            coreLog.AutoDelete = true;
            coreLog.SaveConfigurationSection();

            // This flag is a static setting and does not go through the load and save cycle used
            // for the three sections.
            ExchangeConfiguration.EventSinkLogEnabled = true;

            // The COM+ component is stopped before RestartService, after all settings have been
            // written.
            ComPlusHelper.StopComPlusComponent("PellaLor for Microsoft Exchange");
            Console.WriteLine("Full logging enabled in " + WhitelabelConfiguration.ProductName + ".");
            RestartService();
        }

        protected override void DisableFullLogging()
        {
            // Disabling only clears Enabled, so the AutoDelete, Activities and level values from a
            // previous enable stay saved.
            ActivityLogSettings activityLog = new ActivityLogSettings();
            activityLog.LoadConfigurationSection();
            activityLog.Enabled = false;
            activityLog.SaveConfigurationSection();

            ExceptionLogSettings exceptionLog = new ExceptionLogSettings();
            exceptionLog.LoadConfigurationSection();
            exceptionLog.Enabled = false;
            exceptionLog.SaveConfigurationSection();

            CoreLogSettings coreLog = new CoreLogSettings();
            coreLog.LoadConfigurationSection();
            coreLog.Enabled = false;
            coreLog.SaveConfigurationSection();

            ExchangeConfiguration.EventSinkLogEnabled = false;

            ComPlusHelper.StopComPlusComponent("PellaLor for Microsoft Exchange");
            Console.WriteLine("Logging disabled.");
            RestartService();
        }
    }
}
