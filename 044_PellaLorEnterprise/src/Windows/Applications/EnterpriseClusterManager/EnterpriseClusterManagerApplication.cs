/*
 * Console tool that moves this installation into or out of a cluster. It writes the IsCluster flag
 * to the installation data, accepts the change and restarts the solution service. Only a single
 * argument of enable or join, or disable or leave, does anything; any other input changes nothing
 * and still returns 0.
 */
using System;
using PellaLor.Common;
using PellaLor.Common.Platform.Service;
using PellaLor.Common.Windows;

namespace PellaLor.Enterprise.Windows.Applications.EnterpriseClusterManager
{
	public sealed class EnterpriseClusterManagerApplication : ConsoleApplicationEntryPoint
	{
		#region Constants
		private const string APPLICATION_NAME = "EnterpriseClusterManager";
		#endregion
		#region ctor
		public EnterpriseClusterManagerApplication()
			: base(APPLICATION_NAME)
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
				// The argument is trimmed, lowercased and stripped of one leading '-' or '/'. So "
				// /Join " selects join, while "--join" becomes "-join" and matches nothing.
				string action = args[0].Trim().ToLowerInvariant();
				if (action.Length > 0)
				{
					if (action[0] == '-' || action[0] == '/')
						action = action.Substring(1);

					if (action == "enable" || action == "join")
					{
						Configuration.InstallationData.SetBoolean("IsCluster", true);
						// The change is accepted before the restart is requested.
						Configuration.InstallationData.AcceptChanges();
						ConsoleManager.WriteLine("Joining cluster - restarting " + WhitelabelConfiguration.SolutionServiceName + " service");
						RestartSolutionService();
					}
					else if (action == "disable" || action == "leave")
					{
						Configuration.InstallationData.SetBoolean("IsCluster", false);
						Configuration.InstallationData.AcceptChanges();
						ConsoleManager.WriteLine("Leaving cluster - restarting " + WhitelabelConfiguration.SolutionServiceName + " service");
						RestartSolutionService();
					}
				}
			}
			return 0;
		}

		#endregion

		#region Private methods
		private static void RestartSolutionService()
		{
			SolutionServiceHelper.RestartPellaLorService();
		}
		#endregion
	}
}
