/*
 * Console tool that turns the Windows Update monitor's user-disabled state on or off. One
 * argument, disable or enable in any case with an optional leading '-' or '/', sets or clears the
 * UserDisabled flag in EnterpriseConfiguration.MicrosoftUpdateMonitorEnabled and returns 0.
 * Anything else prints an error and returns 1. The solution service is restarted only when the
 * flag actually changed and the service is running.
 */
using System;
using PellaLor.Common;
using PellaLor.Common.Platform.Service;
using PellaLor.Common.Windows;

namespace PellaLor.Enterprise.Windows.Applications.WindowsUpdateEnableStateModifier
{
	public sealed class WindowsUpdateEnableStateModifierApplication : ConsoleApplicationEntryPoint
	{
		#region Constants
		private const string APPLICATION_NAME = "WindowsUpdateEnableStateModifier";
		#endregion
		#region ctor
		public WindowsUpdateEnableStateModifierApplication() : base(APPLICATION_NAME)
		{
		}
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
			if (args.Length == 1)
			{
				string arg = args[0];
				if (arg.StartsWith("-", StringComparison.InvariantCulture) ||
					 arg.StartsWith("/", StringComparison.InvariantCulture))
				{
					// Only one prefix character is removed, so "--disable" is left as "-disable"
					// and rejected.
					arg = arg.Substring(1);
				}

				if (Functions.StringCompareIgnoreCase(arg, "disable"))
				{
					ManageWindowsUpdateEnableState(EnterpriseConfiguration.MicrosoftUpdateMonitorEnabledEnum.UserDisabled);
					return 0;
				}
				else if(Functions.StringCompareIgnoreCase(arg, "enable"))
				{
					ManageWindowsUpdateEnableState(EnterpriseConfiguration.MicrosoftUpdateMonitorEnabledEnum.Default);
					return 0;
				}
			}

			ConsoleManager.WriteErrorLine("Parameter missing or unknown (disable / enable is valid parameters)");
			return 1;
		}
		#endregion

		#region Private methods
		private static void ManageWindowsUpdateEnableState(EnterpriseConfiguration.MicrosoftUpdateMonitorEnabledEnum state)
		{
			// A flag that is already present skips everything, but Default: it is the Enabled bit,
			// which stays set beside UserDisabled, so enabling goes on to take UserDisabled away.
			if (!EnumHelper<Enum>.CheckFlag(EnterpriseConfiguration.MicrosoftUpdateMonitorEnabled, state) ||
				state == EnterpriseConfiguration.MicrosoftUpdateMonitorEnabledEnum.Default)
			{
				bool restartService = false;
				if (state == EnterpriseConfiguration.MicrosoftUpdateMonitorEnabledEnum.UserDisabled)
				{
					// Reached only when UserDisabled was absent, so the OR always changes the
					// value and a restart is due.
					EnterpriseConfiguration.MicrosoftUpdateMonitorEnabled |= EnterpriseConfiguration.MicrosoftUpdateMonitorEnabledEnum.UserDisabled;

					restartService = true;
				}
				else if (state == EnterpriseConfiguration.MicrosoftUpdateMonitorEnabledEnum.Default &&
					EnumHelper<Enum>.CheckFlag(EnterpriseConfiguration.MicrosoftUpdateMonitorEnabled, EnterpriseConfiguration.MicrosoftUpdateMonitorEnabledEnum.UserDisabled))
				{
					// Enum subtraction is arithmetic; the CheckFlag test above makes sure the bit
					// is present, so only UserDisabled is removed.
					EnterpriseConfiguration.MicrosoftUpdateMonitorEnabled -= EnterpriseConfiguration.MicrosoftUpdateMonitorEnabledEnum.UserDisabled;

					restartService = true;
				}

				// A stopped service is left stopped.
				if(restartService && SolutionServiceHelper.IsPellaLorServiceRunning())
				{
					SolutionServiceHelper.RestartPellaLorService();
				}
			}
		}
		#endregion
	}
}
