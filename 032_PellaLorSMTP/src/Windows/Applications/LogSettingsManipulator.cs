/*
 * Console tool that switches the mail gateway's logging on or off, or opens the log viewer. It
 * accepts exactly one argument, enable, disable or view, in any case and with an optional leading
 * "-" or "/". Enabling and disabling load three logging configuration sections (activity,
 * exception and core), change them, save them and then restart the service named SYNENOR. Viewing
 * starts a separate hosted viewer process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using PellaLor.Common;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Platform.Process;
using PellaLor.Common.Platform.Service;
using PellaLor.Common.Windows;
using PellaLor.SMTP.Diagnostics;

namespace PellaLor.SMTP.Windows.Applications
{
	/// <summary>
	/// A console application for enabling or disabling full logging and opening the log viewer.
	/// </summary>
	public sealed class LogSettingsManipulator : ConsoleApplicationEntryPoint
	{
        /// <summary>
        /// Passed to the base class and returned by GetApplicationName, so both report the same
        /// name.
        /// </summary>
        const string APPLICATION_NAME = "LogSettingsManipulator";

		/// <summary>
		/// The accepted constructor, sets the application's name.
		/// </summary>
		public LogSettingsManipulator() : base(APPLICATION_NAME)
		{

		}

		protected override string GetApplicationName()
		{
			return APPLICATION_NAME;
		}

		/// <summary>
		/// This tool prints fixed English text and loads no language resources.
		/// </summary>
		protected override void InitializeLanguageResources()
		{

		}

		protected override int ExecuteConsoleApplication(string[] args)
		{
            // Points configuration at the assembly path plus ".config", the standard .NET app
            // config name, before any settings section is loaded or saved.
            PellaLor.Common.Configuration.SetAppSettingsFile( Assembly.GetExecutingAssembly().Location + ".config" );

            if (args.Length == 1)
            {
                // Only one leading "-" or "/" is stripped: "/Enable" becomes "enable", but
                // "--enable" becomes "-enable" and falls through to the usage text.
                String tmp = args[0].ToLower();
                if (tmp.StartsWith("-") || tmp.StartsWith("/"))
                {
                    tmp = tmp.Substring(1);
                }

                switch (tmp)
                {
                    case "enable":
                        EnableFullLogging();
                        return 0;
                    case "disable":
                        DisableFullLogging();
                        return 0;
                    case "view":
                        LogView();
                        return 0;
                }
            }

            // On Invalid Command
            System.Console.WriteLine("Invalid command");
            System.Console.WriteLine(" -enable :: enables full logging");
            System.Console.WriteLine(" -disable :: disables full logging");
            System.Console.WriteLine(" -view :: open log browser");
			return 0;
		}

        static void EnableFullLogging()
        {
            // Each section is loaded first so that settings not assigned below keep their saved
            // values.
            ActivityLogSettings cfgActivties = new ActivityLogSettings();
            cfgActivties.LoadConfigurationSection();
            cfgActivties.Enabled = true;
            cfgActivties.AutoDelete = true;
            // Turns on every general and every SMTP-specific activity kind listed here, combined
            // as flags.
            cfgActivties.Activities = ActivityTypeEnum.Unspecified
                                            | ActivityTypeEnum.MessageBlocked
                                            | ActivityTypeEnum.MessageDeleted
                                            | ActivityTypeEnum.MessageIgnored
                                            | ActivityTypeEnum.MessageProcessed
                                            | ActivityTypeEnum.Plugin
                                            | ActivityTypeEnum.Shutdown
                                            | ActivityTypeEnum.Startup
                                            | SMTPActivityTypeEnum.MessageBypassed
                                            | SMTPActivityTypeEnum.MessageDequeued
                                            | SMTPActivityTypeEnum.MessageEnqueued
                                            | SMTPActivityTypeEnum.NotificationEmail
                                            | SMTPActivityTypeEnum.MessageRetry;
            cfgActivties.SaveConfigurationSection();

            ExceptionLogSettings cfgExceptions = new ExceptionLogSettings();
            cfgExceptions.LoadConfigurationSection();
            cfgExceptions.Enabled = true;
            cfgExceptions.AutoDelete = true;
            // Debug is the most detailed exception level this tool sets.
            cfgExceptions.LogLevel = ExceptionLevelEnum.levelDebug;
            cfgExceptions.LogType = DiagnosticsLogTypeEnum.adUnspecified
                                            | DiagnosticsLogTypeEnum.adAutoDelete
                                            | DiagnosticsLogTypeEnum.adFile;
            cfgExceptions.SaveConfigurationSection();

            CoreLogSettings cfgCore = new CoreLogSettings();
            cfgCore.LoadConfigurationSection();
            cfgCore.Enabled = true;
            cfgCore.AutoDelete = true;
            cfgCore.SaveConfigurationSection();
            
            System.Console.WriteLine("Full logging enabled in PellaLor Mail Gateway.");
            System.Console.WriteLine("Restarting PellaLor Mail Gateway service ... Please wait");

            int pid = ServiceHelper.GetServicePid("SYNENOR");
            if (pid <= 0) pid = int.MinValue; // force pid to be invalid so restart is forced.

            // Restarts the service and waits up to one minute (TimeSpan of 0 h, 1 min, 0 s).
            ServiceHelper.RestartService("SYNENOR", pid, new System.TimeSpan(0, 1, 0));
            System.Console.WriteLine("PellaLor Mail Gateway service restarted");
        }

        /// <summary>
        /// Clears only the Enabled flags; activity kinds, levels and auto-delete stay as saved, and
        /// the next enable sets them again.
        /// </summary>
        static void DisableFullLogging()
        {
            ActivityLogSettings cfgActivties = new ActivityLogSettings();
            cfgActivties.LoadConfigurationSection();
            cfgActivties.Enabled = false;
            cfgActivties.SaveConfigurationSection();

            ExceptionLogSettings cfgExceptions = new ExceptionLogSettings();
            cfgExceptions.LoadConfigurationSection();
            cfgExceptions.Enabled = false;
            cfgExceptions.SaveConfigurationSection();

            CoreLogSettings cfgCore = new CoreLogSettings();
            cfgCore.LoadConfigurationSection();
            cfgCore.Enabled = false;
            cfgCore.SaveConfigurationSection();

            System.Console.WriteLine("Logging disabled.");
            System.Console.WriteLine("Restarting service ... Please wait");
            
            int pid = ServiceHelper.GetServicePid( "SYNENOR" );
            if( pid <= 0 ) pid = int.MinValue; // force pid to be invalid so restart is forced.
            
            // Uses the same pid handling and one-minute timeout as EnableFullLogging.
            ServiceHelper.RestartService( "SYNENOR", pid, new System.TimeSpan( 0, 1, 0 ) );
            System.Console.WriteLine("Service restarted");
        }
        
        static void LogView()
		{
            // The viewer is started through TelbeRix.exe in the assembly folder. The arguments are
            // "startapplication" followed by the app name, its library and /isWindowApp, and the
            // host process window is hidden.
            String srvExe = Path.Combine(PellaLor.Common.Configuration.AssemblyPath, "TelbeRix.exe");
            String app = "LogViewer PellaLor.Common.Windows.dll /isWindowApp";
            String Args = "startapplication " + app;

            ProcessHelper.LaunchProcess(srvExe, Args, false, ProcessWindowStyle.Hidden);
		}
	}
}
