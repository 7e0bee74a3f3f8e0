/*
 * Base console tool for logging settings. The subclass names the settings file and switches full
 * logging on and off; this class parses the command, opens the log viewer and toggles crash
 * diagnostics. The first argument picks the command, and only crashdiag reads a second one. Crash
 * diagnostics are kept as flags in EnterpriseConfiguration.CrashDiagnosticsReportManagerEnabled,
 * and each change restarts the solution service. Every path returns 0, including invalid commands.
 */
using System;
using System.Diagnostics;
using System.IO;
using PellaLor.Common;
using PellaLor.Common.Platform.Process;
using PellaLor.Common.Platform.Service;
using PellaLor.Common.Windows;

namespace PellaLor.Enterprise.Windows.Applications
{
	public abstract class LogSettingsManipulator : ConsoleApplicationEntryPoint
	{
		#region Constants
		private const string APPLICATION_NAME = "LogSettingsManipulator";
		#endregion

		#region Constructor
		protected LogSettingsManipulator()
			: base(APPLICATION_NAME)
		{
		}
		#endregion

		#region Abstract functions
		protected abstract string GetAppSettingsFileName();

		protected abstract void EnableFullLogging();

		protected abstract void DisableFullLogging();
		#endregion

		#region Overrides
		protected override string GetApplicationName()
		{
			return APPLICATION_NAME;
		}

		protected override void InitializeLanguageResources()
		{
		}

		protected override int ExecuteConsoleApplication(string[] args)
		{
			// Done before dispatch, so every command, including the usage output, runs after the
			// subclass's settings file is chosen.
			Configuration.SetAppSettingsFile(GetAppSettingsFileName());

			if (args.Length != 0)
			{
				// Arguments after the first are ignored, except by crashdiag.
				string param = ParseArgument(args[0]);
				switch (param)
				{
					case "enable":
						EnableFullLogging();
						break;
					case "disable":
						DisableFullLogging();
						break;
					case "view":
						LogView();
						break;
					case "crashdiag":
						ProcessCrashDiagnostics(args);
						break;
					default:
						Console.WriteLine("Invalid command");
						Console.WriteLine(" -enable :: enables full logging");
						Console.WriteLine(" -disable :: disables full logging");
						Console.WriteLine(" -view :: open log browser");
						Console.WriteLine(" -crashdiag enable:: enables crash diagnostics");
						Console.WriteLine(" -crashdiag disable:: disable crash diagnostics");
						break;
				}
			}
			else
			{
				Console.WriteLine("Invalid command");
				Console.WriteLine(" -enable :: enables full logging");
				Console.WriteLine(" -disable :: disables full logging");
				Console.WriteLine(" -view :: open log browser");
				Console.WriteLine(" -crashdiag enable:: enables crash diagnostics");
				Console.WriteLine(" -crashdiag disable:: disable crash diagnostics");
			}

			return 0;
		}

		/// <summary>
		/// Processes the crash diagnostics arguments and enables or disables crash diagnostics.
		/// </summary>
		/// <param name="args">The application arguments.</param>
		private void ProcessCrashDiagnostics(string[] args)
		{
			// A second argument "disable" forces disabling and "enable" forces enabling. Otherwise
			// the command toggles: it enables when Default is set or Enabled is missing, and
			// disables when the value is exactly Enabled.
			if (args.Length >= 2 && ParseArgument(args[1]) == "disable")
			{
				DisableCrashDiagnostics();
			}
			else if (args.Length >= 2 && ParseArgument(args[1]) == "enable")
			{
				EnableCrashDiagnostics();
			}
			else if (EnumHelper<Enum>.CheckFlag(EnterpriseConfiguration.CrashDiagnosticsReportManagerEnabled, EnterpriseConfiguration.CrashDiagnosticsReportManagerEnabledEnum.Default) ||
				!EnumHelper<Enum>.CheckFlag(EnterpriseConfiguration.CrashDiagnosticsReportManagerEnabled, EnterpriseConfiguration.CrashDiagnosticsReportManagerEnabledEnum.Enabled))
			{
				EnableCrashDiagnostics();
			}
			else if (EnterpriseConfiguration.CrashDiagnosticsReportManagerEnabled == EnterpriseConfiguration.CrashDiagnosticsReportManagerEnabledEnum.Enabled)
			{
				DisableCrashDiagnostics();
			}
		}

		/// <summary>
		/// Enum subtraction is arithmetic, so Default is removed only after checking that it is
		/// set; subtracting an absent flag would alter other bits instead. Enabled is then added
		/// with OR, which does nothing if it is already present.
		/// </summary>
		private static void EnableCrashDiagnostics()
		{
			if (EnumHelper<Enum>.CheckFlag(
				EnterpriseConfiguration.CrashDiagnosticsReportManagerEnabled,
				EnterpriseConfiguration.CrashDiagnosticsReportManagerEnabledEnum.Default))
				EnterpriseConfiguration.CrashDiagnosticsReportManagerEnabled -= EnterpriseConfiguration.CrashDiagnosticsReportManagerEnabledEnum.Default;

			EnterpriseConfiguration.CrashDiagnosticsReportManagerEnabled |= EnterpriseConfiguration.CrashDiagnosticsReportManagerEnabledEnum.Enabled;

			Console.WriteLine("Crash diagnostics enabled in " + WhitelabelConfiguration.ProductName + ".");

			RestartService();
		}

		private static void DisableCrashDiagnostics()
		{
			// Disabling adds Default and leaves Enabled set. A disabled value is therefore Enabled
			// plus Default, the state that the toggle in ProcessCrashDiagnostics treats as off.
			EnterpriseConfiguration.CrashDiagnosticsReportManagerEnabled |= EnterpriseConfiguration.CrashDiagnosticsReportManagerEnabledEnum.Default;

			Console.WriteLine("Crash diagnostics disabled in " + WhitelabelConfiguration.ProductName + ".");

			RestartService();
		}

		/// <summary>
		/// Lowercases with the invariant culture and strips one leading '-' or '/'. "/CrashDiag"
		/// gives "crashdiag", but "--view" gives "-view", which no case matches.
		/// </summary>
		private static string ParseArgument(string arg)
		{
			string param = arg.ToLowerInvariant();
			if (param.StartsWith("-", StringComparison.CurrentCulture) ||
				param.StartsWith("/", StringComparison.CurrentCulture))
			{
				param = param.Substring(1);
			}
			return param;
		}

		protected static void RestartService()
		{
			Console.WriteLine("Restarting " + WhitelabelConfiguration.ProductName + " service ... Please wait");
			int pid = ServiceHelper.GetServicePid(WhitelabelConfiguration.SolutionServiceName);
			if (pid <= 0)
			{
				// If service is not running, we still need to ensure we log off the service
				// the specified pid is not locked by the service
				pid = int.MinValue;
			}
			// Passes a one-minute TimeSpan as the restart timeout.
			ServiceHelper.RestartService(WhitelabelConfiguration.SolutionServiceName, pid, new TimeSpan(0, 1, 0));
			Console.WriteLine(WhitelabelConfiguration.ProductName + " service restarted");
		}

		private static void LogView()
		{
			// The viewer is SFService.exe from this assembly's folder, started with a hidden
			// window and the LogViewer arguments.
			string logViewProgram = Path.Combine(Configuration.AssemblyPath, "SFService.exe");
			ProcessHelper.LaunchProcess(logViewProgram, "startapplication LogViewer PellaLor.Common.Windows.dll /isWindowApp", false, ProcessWindowStyle.Hidden);
		}
		#endregion
	}
}
