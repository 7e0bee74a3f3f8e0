using System;
using System.Collections.Generic;

using PellaLor.Common;
using PellaLor.Common.Core;
using PellaLor.Common.Data;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.License;
using PellaLor.Common.Net.Distributed.Messaging.Commands;
using PellaLor.Common.Platform;
using PellaLor.Common.Platform.Process;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Reflection;
using PellaLor.Common.Threading;
using PellaLor.SMTP.Administration;
using PellaLor.SMTP.Datatypes;
using PellaLor.SMTP.Diagnostics;
using PellaLor.SMTP.Net;
using PellaLor.SMTP.Net.Distributed.Messaging;
using PellaLor.SMTP.Plugin.v1.Server;
using PellaLor.SMTP.Processing;
using PellaLor.SMTP.Resources.Text;
using PellaLor.SMTP.Data;
using PellaLor.SMTP.License;

namespace PellaLor.SMTP
{
	/// <summary>
	/// This class is NOT thread-safe and must be synchronized externally.
	/// </summary>
	public sealed partial class Engine
		: ISingleton
		, IEngine
		, IPluginConfigurable
		, IConfigurable
		, IDisposable
		, ICachingObject
	{

		#region Engine instantiation

		/// <summary>
		/// Static class constructor. Runs the bootstrappers.
		/// Remarks: this method will be called automatically before 
		///  the first static member is accessed
		/// or a static member variable is initialized.
		/// </summary>
		static Engine()
		{
            // The resolver is attached and the unmanaged-code check runs before any bootstrapper
            // is created, so the bootstrappers load with both already in place.
            PellaLor.Common.IO.AssemblyLoader.Attach();
			PellaLor.Common.Interop.Win32.Win32Kernel.EnsureUnmanagedCodePermission();
			using (Bootstrapper boostrapper = new Bootstrapper())
			{
				boostrapper.AddBoostrapper(new SolutionBootstrapper());
				boostrapper.AddBoostrapper(new SerializationBoostrapper(
					Configuration.AssemblyPath));
				boostrapper.AddBoostrapper(new SMTPTextResourceBootstrapper());
				boostrapper.AddBoostrapper(new SMTPBoostrapper());
			}
		}

		#endregion

		#region Constants

		/// <summary>
		/// 'ENGINERESTART'
		/// </summary>
		private const string EVENTTAG_ENGINE_RESTART = "ENGINERESTART";

		#endregion

		#region Sync lock

		/// <summary>
		/// ReaderWriterLock that is shared across threads.
		/// </summary>
		private readonly IReaderWriterLock SyncLock = new ReaderWriterLock();

		#endregion

		#region Constructors

		/// <summary>
		/// Destructor.
		/// </summary>
		~Engine()
		{
			// Explicitly frees unmanaged resources when the object is garbage collected.
			Dispose(false);
		}

		#endregion

		#region Internal

		/// <summary>
		/// Gets the singleton instance of the Engine.
		/// </summary>
		internal static IEngine Current
		{
			get
			{
				return _instance;
			}
		}

		#endregion

		#region Engine settings

        /// <summary>
        /// Loads the engine settings
        /// </summary>
        /// <param name="settings">The settings to load</param>
        private static void LoadSettings(ISettings settings)
        {
            // The cast yields null for any other ISettings type, and the overload below treats
            // null as nothing to apply.
            LoadSettings(settings as EngineSettings);
        }

        /// <summary>
        /// Loads the engine settings
        /// </summary>
        /// <param name="settings">The settings to load</param>
        private static void LoadSettings(EngineSettings settings)
        {

            // Only these two values take effect right away. Refresh then updates KeepAlive with
            // the new keep-alive setting.
            if (null != settings)
            {
                SMTPConfiguration.AdministrationModuleKeepAlive = settings.AdminKeepAlive;

                SMTPPerformanceMonitor.Current.PerformanceCounters.Enabled = settings.EnablePerformanceCounters;
            }
        }

        #endregion

        #region Service state

        /// <summary>
        /// Gets the engine's client identifier use for distributed communications.
        /// </summary>
        public Guid DistributedClientID
        {
            get
            {
                return SMTPDistributedManager.Current.DistributedClientID;
            }
        }

        #endregion

		#region Component management

		/// <summary>
		/// Gets the SMTP plugin host object.
		/// </summary>
		public ISMTPPluginHost PluginHost
		{
			get
			{
				return _pluginHost;
			}
		}

		/// <summary>
		/// Gets the SMTP inbound queue.
		/// </summary>
		public ISMTPInboundQueue SMTPInboundQueue
		{
			get
			{
				return _smtpInboundQueue;
			}
		}

		/// <summary>
		/// Gets the SMTP outbound queue.
		/// </summary>
		public ISMTPOutboundQueue SMTPOutboundQueue
		{
			get
			{
				return _smtpOutboundQueue;
			}
		}

		/// <summary>
		/// Gets the mail processor.
		/// </summary>
		public IMailProcessor MailProcessor
		{
			get
			{
				return _mailProcessor;
			}
		}

		#endregion

		#region Remoting specific

		/// <summary>
		/// Gets the machine's IP address.
		/// </summary>
		public string EngineAddress
		{
			get
			{
				return EnvironmentEx.IPAddress;
			}
		}

		/// <summary>
		/// Gets the machine name.
		/// </summary>
		public string EngineMachineName
		{
			get
			{
				return EnvironmentEx.NetworkName;
			}
		}

		/// <summary>
		/// Gets the machine's remoting port.
		/// </summary>
		public int EngineRemotingPort
		{
			get
			{
				using (Configuration.ConfigurationSection config = 
						new Configuration.ConfigurationSection("Software\\PellaLor Enterprise\\SMTP\\Settings", true, false))
				{
					// The setting is read from configuration on every access. 5001 is used when no
					// EnginePort value is stored.
					return config.GetInt32("EnginePort", 
						5001);
				}
			}
		}

		/// <summary>
		/// Gets the object's remoting name.
		/// </summary>
		public string EngineRemotingName
		{
			get
			{
				return "PellaLorSMTPEngine";
			}
		}

		#endregion

		#region License specific

		/// <summary>
		/// Gets a flag indicating whether the engine has a valid license.
		/// </summary>
		public bool HasValidLicense
		{
			get {
                List<LicenseData> licenseData = SMTPLicenseManagementFactory.Current.GetLicenseData();
                if (licenseData != null)
                {
                    // Only the first entry decides: disabled gives false, otherwise true. A null
                    // or empty list gives false.
                    foreach (LicenseData data in licenseData)
                    {
                        if (data.IsDisabled)
                            return false;
                        else
                            return true;
                    }
                }
                return false; 
            }
		}

		#endregion

		#region Service operations

		/// <summary>
		/// Decentralizes a restart request.
		/// </summary>
		public void RestartGrid()
		{
			// This does not restart the local engine directly. The command goes out over
			// distributed messaging to servers and clients.
			DistributedEventPool.Current.DistributeCommand(
				EVENTTAG_ENGINE_RESTART,
				null,
				CommandTypeEnum.adServerAndClients);
		}

		/// <summary>
		/// Restarts the entire PellaLor SMTP service 
		/// (including this object instantiation).
		/// </summary>
		public void RestartService()
		{
			// Make it ASYNC
			AsynchroniousInvoke.FireAndForget(new Action(RestartServiceInternal));
		}

		/// <summary>
		/// Internal restart of the engine.
		/// </summary>
		private static void RestartServiceInternal()
		{
			// Stop sets this flag before tearing components down, so a restart requested during or
			// after Stop is dropped here.
			if (Configuration.ShutdownFlag)
				return;

			if (ActivityLog.Enabled)
				ActivityLog.LogActivityEvent(ActivityTypeEnum.Shutdown,
					ActivityStatusEnum.Information, "Restarting service");

			string oopFile;

			// The helper executable is extracted to the temporary directory and restarts the
			// service from outside, so the restart does not depend on this process staying alive.
			if (SMTP.Resources.ResourceInfo.Extract_OutOfProcessEngine(
					EnvironmentEx.GetPlatformTemporaryDirectory(), out oopFile))
			{
				try
				{
					// Create restarting process.
					System.Diagnostics.Process restartProcess
						= new System.Diagnostics.Process();

					// Don't monitor it.
					restartProcess.EnableRaisingEvents = false;

					// Create startinfo.
					restartProcess.StartInfo.FileName = oopFile;
					// The log path is quoted so a path with spaces stays one argument. With
					// LogPath "C:\Logs" this gives: RestartPellaLorService /log:"C:\Logs\OOP".
					restartProcess.StartInfo.Arguments = 
						"RestartPellaLorService /log:\"" + 
						System.IO.Path.Combine(Configuration.LogPath, 
						"OOP") + "\"";

					// Start it up
					restartProcess.Start();
				}
				catch (Exception ex)
				{
					// Failures are only logged; RestartService is fire-and-forget, so its caller
					// never sees them.
					if (ActivityLog.Enabled)
						ActivityLog.LogActivityEvent(ActivityTypeEnum.Shutdown,
							ActivityStatusEnum.Error, "Could not start OOPE resource");

					if (ExceptionLog.Enabled)
						ExceptionLog.Publish(ex);
				}
			}
			else
			{
				if (ActivityLog.Enabled)
					ActivityLog.LogActivityEvent(ActivityTypeEnum.Shutdown,
						ActivityStatusEnum.Error, "Could not extract OOPE resource");
			}
		}

		/// <summary>
		/// Fires when a request for a restart is posted.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void RestartServiceFired(object sender, EventArgs e)
		{
			// Goes through RestartService so the event handler returns at once.
			RestartService();
		}

		/// <summary>
		/// Starts the anti-spam engine.
		/// </summary>
		public void Start()
		{
			// Make it ASYNC
			AsynchroniousInvoke.FireAndForget(new Action(StartInternal));
		}

		/// <summary>
		/// The internal start method.
		/// </summary>
		private void StartInternal()
		{
            // Without a successful logon nothing is started and the writer lock is never taken.
            if (!Logon(LogonOptions.Normal))
                return;

			try
			{
#pragma warning disable 420
				SyncLock.AcquireWriterLock();
#pragma warning restore 420
				// Start is fire-and-forget and can be called repeatedly. The check under the
				// writer lock makes a second call a no-op while the engine is running.
				if (false == _isRunning)
				{				
					_isRunning = true;
					// Start core elements
					SMTPDistributedManager.Current.Start();
                    SMTPLicenseManagementFactory.Current.Start();
					SMTPServerAdministrationInterface.Current.Start();

					// Load persistent queues from disk and make persistent
					_smtpOutboundQueue.InitializeQueue();
					_smtpInboundQueue.InitializeQueue();

					// Start listening
					if (RoutingManager.Current.BeginListening())
					{
						// Send first ping to GUI
						KeepAlive.Current.DoPing();
						// This step, the ping before it and the starts after it run only when
						// BeginListening returns true. When it returns false the engine still
						// counts as running, with queues loaded but plugins not started.
						KeepAlive.Current.Refresh();
						// Start plugins
						PluginHost.PluginServiceManager.Start();

						// Fool process monitor
						FakeOutTheUserToThinkWeDontUseAnyMemory.Current.Start();
					}
				}
			}
			catch (Exception startException)
			{
				if (ActivityLog.Enabled)
					ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup,
						ActivityStatusEnum.Error, "Failed to start engine properly :: " + 
						startException.Message);
				if (ExceptionLog.Enabled)
					ExceptionLog.Publish(startException, 
						ExceptionLevelEnum.Fatal);
			}
			finally
			{
				SyncLock.ReleaseWriterLock();
			}
		}

		/// <summary>
		/// Stops the anti-spam engine.
		/// </summary>
		public void Stop()
		{
			// Lock service
			using (ReaderWriterLockManager syncLock = 
				   new ReaderWriterLockManager(SyncLock,
				   ReaderWriterLockTypeEnum.WriterLock))
			{
				// Takes the same writer lock as StartInternal, so Stop waits for a start that is
				// in progress. A second call does nothing once the flag is cleared.
				if (_isRunning)
				{				
					// Indicate shutdown
					if (ActivityLog.Enabled)
						ActivityLog.LogActivityEvent(ActivityTypeEnum.Shutdown,
							ActivityStatusEnum.Information, "Service stopping...");
					// Set before any component stops so RestartServiceInternal ignores restart
					// requests from here on.
					Configuration.ShutdownFlag = true;

					// Allow fool
					FakeOutTheUserToThinkWeDontUseAnyMemory.Current.Stop();

					// Stop listening
					RoutingManager.Current.EndListening();

					// Stop the remoting interface
					SMTPServerAdministrationInterface.Current.Stop();

					// Stop queues
					_smtpInboundQueue.StopQueue();
					// Queues stop in the reverse order of StartInternal, inbound first.
					_smtpOutboundQueue.StopQueue();

					// Stop plugins
					PluginHost.PluginServiceManager.Stop();

					// Stop license management
                    SMTPLicenseManagementFactory.Current.Stop();

					// Stop leaves the distributed manager running; only Dispose stops it.
					_isRunning = false;
				}
			}
		}

		#endregion

		#region Engine utilities

		/// <summary>
		/// Generates a universally unique message ID.
		/// </summary>
		/// <returns></returns>
		public string GenerateMessageID()
		{
			// The result has the form "<id@machine>". For example, machine MAILGW1 gives "<" + the
			// GenerateGUID text + "@MAILGW1>". The GUID supplies the uniqueness; the machine name
			// only qualifies it.
			return "<" + Functions.GenerateGUID(false) + "@" + this.EngineMachineName + ">";
		}

		#endregion

		#region IPluginConfigurable implementation

		/// <summary>
		/// Gets the settings for this object.
		/// </summary>
		/// <returns></returns>
		public ISettings GetSettings()
		{
            // The "as" cast turns a missing value or a value of another type into null. Fresh
            // defaults replace it, so callers never receive null.
            EngineSettings settings = SMTPDataManager.Current.GetConfigurationValue("Global\\Settings", "Engine") as EngineSettings;
            if (settings == null)
                settings = new EngineSettings();
            return settings;
		}

		/// <summary>
		/// Sets the settings for the object to a list of settings.
		/// </summary>
		/// <param name="settings">The settings for this object</param>
		public void SetSettings(ISettings settings)
		{
            // A null argument is ignored entirely: nothing is stored or applied.
            if (settings != null)
            {
                SMTPDataManager.Current.SetConfigurationValue("Global\\Settings", "Engine", settings);

                // The settings are stored before they are applied. Settings that are not
                // EngineSettings are stored, but LoadSettings applies nothing from them.
                LoadSettings(settings);
                Refresh();
            }
		}

        /// <summary>
        /// Refresh all values
        /// </summary>
        private static void Refresh()
        {
            KeepAlive.Current.Refresh();
        }

		#endregion

		#region ICachingObject Implementation

		/// <summary>
		/// Clears all cache.
		/// </summary>
		public void ClearCache()
		{
		}

		#endregion

		#region Event Handling

		/// <summary>
		/// Called when logon to SAAS is successfull
		/// </summary>
		/// <param name="sender">Sender of event</param>
		/// <param name="args">Event arguments</param>
		private void OnLoginSuccessfull(object sender, EventArgs args)
		{
			// We are enabled.....
            MailProcessor.ProcessingAllowed = true;
			_loggedOn = true;
			PluginHost.PluginServiceManager.Start();
		}

		/// <summary>
		/// Called when logon to SAAS fails with permanent error
		/// </summary>
		/// <param name="sender">Sender of event</param>
		/// <param name="args">Event arguments</param>
		private void OnLoginPermanentFailure(object sender, EventArgs args)
		{
			// Disable all engine modules
            MailProcessor.ProcessingAllowed = false;
			_loggedOn = false;
			// A permanent logon failure stops mail processing and plugins. A successful logon
			// later turns both back on.
			PluginHost.PluginServiceManager.Stop();
			KeepAlive.Current.DoPingWithLicenseError();
		}

		private void OnLoginLicenseValidationError(object sender, EventArgs args)
		{
			// A validation error only reports the license error to the admin interface; processing
			// and plugins keep their current state.
			KeepAlive.Current.DoPingWithLicenseError();
		}

		#endregion

		#region IDisposable Members

		/// <summary>
		/// Disposes resources maintained by this instance of the Singleton class.
		/// </summary>
		public void Dispose()
		{
			// Dispose of all resources.
			Dispose(true);

			// Take the object out of a finalization queue to prevent finalization code 
			// for it from executing a second time.
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Should only be called from PellaLor.Common.Bootstrapper.
		/// Disposes resources maintained by this instance of the Singleton class.
		/// </summary>
		/// <param name="disposing">Determines whether managed resource disposal should occur.</param>
		private void Dispose(bool disposing)
		{
			// Don't allow multiple disposals
			if (_disposed)
				return;
			// Set before the teardown so a nested or repeated call to Dispose returns at once.
			_disposed = true;

			// Stop core components
			this.Stop();
			// Runs after Stop because Stop does not stop the distributed manager that
			// StartInternal started.
			SMTPDistributedManager.Current.Stop();

			// Dispose of queue manager
			if (null != _smtpInboundQueue)
			{
				// Fields are set to null after disposal, so PluginHost, MailProcessor and the
				// queue properties return null from then on.
				_smtpInboundQueue.Dispose();
				_smtpInboundQueue = null;
			}
			if (null != _smtpOutboundQueue)
			{
				_smtpOutboundQueue.Dispose();
				_smtpOutboundQueue = null;
			}

			// Dispose of mail processor
			if (null != _mailProcessor)
			{
				((IDisposable)_mailProcessor).Dispose();
				_mailProcessor = null;
			}

			// Dispose of plugin host
			if (null != _pluginHost)
			{
				_pluginHost.Dispose();
				_pluginHost = null;
			}

			// Release session
			if (null != _sessionHandler)
			{
				_sessionHandler.Dispose();
				_sessionHandler = null;
			}

			// Disposes of the task timer used by engine.
			TaskTimer.Current.Dispose();

			if (ActivityLog.Enabled)
				ActivityLog.LogActivityEvent(ActivityTypeEnum.Shutdown,
					ActivityStatusEnum.Success, "Engine stopped");
			if (ActivityLog.Enabled)
				ActivityLog.LogActivityEvent(ActivityTypeEnum.Shutdown,
					ActivityStatusEnum.Success, "-------------------------- Shutdown --------------------------");

			// Shutdown singleton manager
			SingletonDisposer.Current.Dispose();
		}

		#endregion

        #region ISingleton implementation

        /// <summary>
        /// Refer to documentation in the 'ISingleton' interface.
        /// </summary>
        public SingletonDisposeStrategyEnum DisposeStrategy
        {
            get
            {
                // With this strategy the singleton manager decides when the engine is disposed,
                // not the caller.
                return SingletonDisposeStrategyEnum.NonDeterministicDispose;
            }
        }

        #endregion

        #region Fields

        /// <summary>
        /// Whether dispose has been called.
        /// </summary>
        private bool _disposed = false;

        /// <summary>
        /// Whether the engine is running.
        /// </summary>
        private bool _isRunning = false;

        /// <summary>
        /// The SMTP inbound queue.
        /// </summary>
        private SMTPInboundQueue _smtpInboundQueue;
        
        /// <summary>
        /// The SMTP outbound queue.
        /// </summary>
        private SMTPOutboundQueue _smtpOutboundQueue;
        
        /// <summary>
        /// The mail processor.
        /// </summary>
        private IMailProcessor _mailProcessor;

        /// <summary>
        /// The plugin host.
        /// </summary>
        private SMTPPluginHost _pluginHost;

        /// <summary>
        /// The single instance of Engine.
        /// </summary>
        private static IEngine _instance = null;

        /// <summary>
        /// Session handling object for cursors and databases
        /// </summary>
        private SessionHandler _sessionHandler;
        #endregion
    }
}
