using System;
using System.ServiceProcess;

namespace PellaLor.Common.Platform.Service
{
	/// <summary>
	/// Base of the product's services. A service has no Main of its own: the launcher finds its
	/// ServiceBaseEx in the assembly (SFService.exe Launch &lt;assembly&gt;) and hands it to
	/// ServiceBase.Run, which calls StartApplication and StopApplication through OnStart and OnStop.
	/// </summary>
	public abstract class ServiceBaseEx : ServiceBase
	{
		private bool _isInConsoleMode = true;

		/// <summary>
		/// Loads the service's own configuration file, since a service does not read the
		/// launcher's .config.
		/// </summary>
		/// <param name="appSettingsFile">Full path to the service assembly's .config file</param>
		protected ServiceBaseEx(string appSettingsFile)
		{
			Configuration.SetAppSettingsFile(appSettingsFile);
		}

		/// <summary>
		/// The older services (the SMTP edition's) name no file: their assembly's own .config is loaded.
		/// </summary>
		protected ServiceBaseEx()
		{
			Configuration.SetAppSettingsFile(GetType().Assembly.Location + ".config");
		}

		/// <summary>
		/// Asks the service manager for more time to stop; Mono's service host has none to ask (its ServiceBase throws
		/// NotImplementedException there) and waits for the stop as long as it takes.
		/// </summary>
		protected new void RequestAdditionalTime(int milliseconds)
		{
			try
			{
				base.RequestAdditionalTime(milliseconds);
			}
			catch (NotImplementedException)
			{
			}
		}

		/// <summary>
		/// True until the service host starts the service; the service manager cannot be asked for
		/// more time in console mode.
		/// </summary>
		public bool IsInConsoleMode
		{
			get { return _isInConsoleMode; }
		}

		/// <summary>
		/// Starts the application of the service; it must return at once.
		/// </summary>
		public abstract void StartApplication();

		/// <summary>
		/// Stops the application of the service.
		/// </summary>
		public abstract void StopApplication();

		protected override void OnStart(string[] args)
		{
			_isInConsoleMode = false;
			StartApplication();
		}

		protected override void OnStop()
		{
			StopApplication();
		}
	}
}
