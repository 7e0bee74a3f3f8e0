/*
 * Base GUI entry point that opens the administration site in the default browser. Execute first
 * asks the subclass to check rights. It then loads the settings file, reads the website location
 * and port, makes sure the site is running, bootstraps the administration module and launches the
 * browser at the URL the subclass builds. It returns -1 when rights are refused, 1 when no browser
 * could be started and 0 otherwise. The finally cleanup runs whenever the try block was entered,
 * exceptions included. OpenAdministrationModuleApplication builds a plain http URL and allows
 * every user.
 */
using System;
using System.Windows.Forms;
using PellaLor.Common;
using PellaLor.Common.Platform.Process;
using PellaLor.Common.Platform.Webserver;
using PellaLor.Common.Threading;
using PellaLor.Common.Windows;
using PellaLor.Common.Windows.Controls;
using PellaLor.Enterprise.Administration;

namespace PellaLor.Enterprise.Windows.Applications.OpenAdministrationModule
{
	public abstract class OpenAdministrationModuleBaseApplication : IApplicationEntryPoint
	{
		public abstract string ApplicationName
		{
			get;
		}
		protected abstract string GetAdministrationUrl(string location, int port, string[] args);
		protected abstract bool CheckUserRights();

		#region ctor
		protected OpenAdministrationModuleBaseApplication()
		{
		}
		#endregion

		#region Implementation of IApplicationEntryPoint
		/// <summary>
		/// Both setters ignore their value, so the splash screen always shows and the language ID
		/// stays 2057.
		/// </summary>
		public bool ShowSplashScreen { get { return true; } set { } }

		private bool _started;
		public bool Started { get { return _started; } set { _started = value; } }

		public ApplicationTypeEnum ApplicationType { get { return ApplicationTypeEnum.GUIApplication; } }

		public int LanguageID { get { return 2057; } set { } }

		private string GetAppSettingsFileName()
		{
			// GetType() returns the runtime subclass, so the file sits beside that subclass's
			// assembly: "C:\apps\Tool.exe" gives "C:\apps\Tool.exe.config".
			return GetType().Assembly.Location + ".config";
		}

		public int Execute(string[] args)
		{
			if (CheckUserRights())
			{
				try
				{
					if (ShowSplashScreen)
						SplashscreenForm.ShowSplashScreen();

					Configuration.SetAppSettingsFile(GetAppSettingsFileName());

					IWebserverConfiguration webServerConfiguration = WebserverConfigurationFactory.Current.GetWebserverConfiguration();
					int port = webServerConfiguration.GetSolutionWebsitePort();
					string location = webServerConfiguration.GetSolutionWebsiteLocation();

					webServerConfiguration.EnsureSolutionWebsiteRunning();
					EnterpriseKeepAlive.BootstrapAdministrationModule();

					string url = GetAdministrationUrl(location, port, args);

					if (!ProcessHelper.LaunchBrowser(url))
					{
						MessageBox.Show("Could not locate path of browser." + Environment.NewLine +
						                "Please open the Administration Module manually by typing the following url in a browser:" + Environment.NewLine + Environment.NewLine +
						                url, "Could not find default default browser", MessageBoxButtons.OK, MessageBoxIcon.Error);
						return 1;
					}
				}
				finally
				{
					// Runs after the browser launch or after a failure: it raises the shutdown
					// flag, closes the splash screen and disposes the shared TaskTimer if one
					// exists.
					Configuration.ShutdownFlag = true;
					if (ShowSplashScreen)
						SplashscreenForm.CloseForm();

					if (TaskTimer.Current != null)
					{
						TaskTimer.Current.Dispose();
					}
				}

				return 0;
			}
			return -1;
		}
		#endregion // Implementation of IApplicationEntryPoint
	}

	public abstract class OpenAdministrationModuleApplication : OpenAdministrationModuleBaseApplication
	{
		private const string APPLICATION_NAME = "OpenAdministrationModule";

		protected OpenAdministrationModuleApplication()
		{
		}

		protected override string GetAdministrationUrl(string location, int port, string[] args)
		{
			return String.Format("http://{0}:{1}", location, port);
		}

		protected override bool CheckUserRights()
		{
			return true;
		}

		public override string ApplicationName
		{
			get { return APPLICATION_NAME; }
		}
	}
}
