/*
 * Console tool that switches webserver logging on or off in the configuration and restarts the
 * webserver service. ExecuteConsoleApplication points configuration at the executable's own
 * .config file, then accepts exactly one case-insensitive argument, optionally prefixed with '-'
 * or '/'. Both commands load the section through the facade, set activity and error logging, keep
 * automatic log deletion on, save, and restart the service by name and process id with a
 * one-minute timeout.
 */
using System;
using System.Reflection;
using System.ServiceProcess;

using PellaLor.Common.Platform.Service;
using PellaLor.Common.Windows;

namespace PellaLor.Common.Webserver.Windows.Applications.LogSettingsManipulator
{
	/// <summary>
	/// Used for enabling full logging in the VALRITO webserver.
	/// </summary>
	public sealed class LogSettingsManipulator : ConsoleApplicationEntryPoint
	{
		public LogSettingsManipulator() : base(APPLICATION_NAME) { }

		protected override string GetApplicationName() { return APPLICATION_NAME; }

		protected override void InitializeLanguageResources() { }

		/// <summary>
		/// Console application entry point.
		/// </summary>
		protected override int ExecuteConsoleApplication(string[] args)
		{
			// Done first so that later configuration access uses the file named after this
			// assembly plus ".config".
			PellaLor.Common.Configuration.SetAppSettingsFile(Assembly.GetExecutingAssembly().Location + ".config");
			if (args.Length == 1)
			{
				string command = args[0].ToLowerInvariant();
				// Only one leading prefix character is stripped, so "--enable" becomes "-enable"
				// and falls through to the usage text.
				if (command.StartsWith("-") || command.StartsWith("/"))
				{
					command = command.Substring(1);
				}
				switch (command)
				{
					case "enable":
						EnableFullLogging();
						return 0;
					case "disable":
						DisableFullLogging();
						return 0;
				}
			}
			// A wrong argument count or an unknown command prints usage but still returns 0, the
			// same code as success.
			Console.WriteLine("Invalid command");
			Console.WriteLine(" -enable :: enables full logging");
			Console.WriteLine(" -disable :: disables full logging");
			return 0;
		}

		private static void EnableFullLogging()
		{
			WebserverConfigurationFileSectionFacade facade =
				new WebserverConfigurationFileSectionFacade();
			facade.LoadConfigurationSection();
			facade.ActivityLoggingEnabled = true;
			facade.ErrorLoggingEnabled = true;
			// Automatic log deletion is turned on here and also when disabling.
			facade.AutoDeleteLogFiles = true;
			facade.SaveConfigurationSection();

			Console.WriteLine("Full logging enabled in webserver.");
			Console.WriteLine("Restarting webserver service ... Please wait");

			// The process id is read before saving takes effect and is handed to RestartService
			// together with the service name.
			int pid =
				ServiceHelper.GetServicePid(WhitelabelConfiguration.WebserverServiceName);

			ServiceHelper.RestartService(
				WhitelabelConfiguration.WebserverServiceName, pid, new TimeSpan(0, 1, 0));

			Console.WriteLine("Webserver service restarted");
		}

		private static void DisableFullLogging()
		{
			WebserverConfigurationFileSectionFacade facade =
				new WebserverConfigurationFileSectionFacade();
			facade.LoadConfigurationSection();
			facade.ActivityLoggingEnabled = false;
			facade.ErrorLoggingEnabled = false;
			// Logging is switched off, yet automatic deletion of log files stays enabled.
			facade.AutoDeleteLogFiles = true;
			facade.SaveConfigurationSection();

			Console.WriteLine("Logging disabled in webserver.");
			Console.WriteLine("Restarting webserver service ... Please wait");

			int pid =
				ServiceHelper.GetServicePid(WhitelabelConfiguration.WebserverServiceName);

			ServiceHelper.RestartService(
				WhitelabelConfiguration.WebserverServiceName, pid, new TimeSpan(0, 1, 0));

			Console.WriteLine("Webserver service restarted");
		}

		#region Constants

		private const string APPLICATION_NAME = "LogSettingsManipulator";

		#endregion
	}
}
