/*
 * Polls the solution website over HTTP until it answers "1" or a deadline passes, and returns 0 on
 * success or -1 on timeout. Subclasses supply the webserver configuration, which gives the host
 * and port, and the method name that becomes the URL path. Execute takes an optional delay in
 * seconds from a single argument.
 */
using System;
using System.Threading;
using PellaLor.Common.Net.Http;
using PellaLor.Common.Platform.Webserver;
using PellaLor.Common.Windows;

namespace PellaLor.Common.Web.Windows.Applications.SolutionWebsiteAvailabilityTest
{
	public abstract class SolutionWebsiteAvailabilityTestApplication : IApplicationEntryPoint
	{
		#region Application Static Variables

		private const string APPLICATION_NAME = "SolutionWebsiteAvailabilityTest";
		private const int DEFAULT_RETRY_TIME_SECONDS = 240;
		private const int DEFAULT_SLEEP_TIME = 5;

		#endregion

		#region Application Properties

		private bool _started;
		private bool _showSplashScreen;
		#endregion

		protected SolutionWebsiteAvailabilityTestApplication()
		{
		}

		#region IApplicationEntryPoint Members

		public bool Started
		{
			get { return _started; }
			set { _started = value; }
		}

		public bool ShowSplashScreen
		{
			get { return _showSplashScreen; }
			set { _showSplashScreen = value; }
		}

		public ApplicationTypeEnum ApplicationType
		{
			get { return ApplicationTypeEnum.Interactive; }
		}

		public int LanguageID
		{
			// Always 2057; the setter discards any value given to it.
			get { return 2057; }
			set { }
		}

		public string ApplicationName
		{
			get { return APPLICATION_NAME; }
		}

		public int Execute(string[] args)
		{
			int delayTime;
			// Anything other than exactly one integer argument falls back to the default: no
			// arguments gives 240 seconds, while a single "30" gives 30.
			if (args.Length != 1 || !int.TryParse(args[0], out delayTime))
			{
				delayTime = DEFAULT_RETRY_TIME_SECONDS;
			}

			DateTime timeout = DateTime.UtcNow.AddSeconds(delayTime);

			IWebserverConfiguration webserverConfiguration = GetWebserverConfiguration();
			int httpPort = webserverConfiguration.GetSolutionWebsitePort();
			string webserverLocation = webserverConfiguration.GetSolutionWebsiteLocation();

			QueryString webserverConnection = new QueryString(string.Format("http://{0}:{1}/{2}", webserverLocation, httpPort, AjaxMethodName));
			string url = webserverConnection.All;

			do
			{
				HttpClient httpClient = null;
				string localIPAddress;
				// Any exception is swallowed, so a failed attempt simply leads to the next one.
				try
				{
					httpClient = new HttpClient();

					if (httpClient.DownloadString(url, out localIPAddress))
					{
						// Only an out value of exactly "1" counts as available; any other value,
						// or a false result, means another try.
						if (localIPAddress == "1")
						{
							return 0;
						}
					}
				}
				catch (Exception)
				{
				}
				finally
				{
					if (httpClient != null)
					{
						((IDisposable)httpClient).Dispose();
						httpClient = null;
					}
				}
				// Thread.Sleep takes milliseconds, so attempts are 5 ms apart, and because the
				// deadline is checked after the pause, at least one attempt always runs.
				Thread.Sleep(DEFAULT_SLEEP_TIME);

			} while (DateTime.UtcNow < timeout);

			return -1;
		}

		#endregion

		#region WebserverConfiguration

		protected abstract IWebserverConfiguration GetWebserverConfiguration();

		protected abstract string AjaxMethodName { get; }

		#endregion
	}
}
