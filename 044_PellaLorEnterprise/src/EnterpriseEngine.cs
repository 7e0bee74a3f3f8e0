/*
 * Defines the generic base for the enterprise service engine and the small settings object it
 * stores. Construction only logs startup details. Initialize registers the engine as the
 * IEnterpriseEngine singleton, wires distributed and solution events (restart, license login
 * results, cache clear) to private handlers, and applies the stored settings. Start and Stop drive
 * the cluster-aware object manager, the derived class's service callbacks, keep-alive and the
 * global master service settings manager in mirrored order, gated by the shared IsRunning flag.
 * Global master service XML can change TLS and antivirus flags in Configuration and can schedule a
 * restart that launches an extracted out-of-process helper.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Xml;
using PellaLor.Common;
using PellaLor.Common.Core;
using PellaLor.Common.Data;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.License;
using PellaLor.Common.Net.Distributed;
using PellaLor.Common.Net.Distributed.Messaging.Commands;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Platform;
using PellaLor.Common.Platform.Process;
using PellaLor.Common.Policy;
using PellaLor.Common.Reflection;
using PellaLor.Common.Security;
using PellaLor.Common.Threading;
using PellaLor.Common.IO.Serialization;
using PellaLor.Enterprise.Administration;
using PellaLor.Enterprise.Data;
using PellaLor.Enterprise.Data.Help;
using PellaLor.Enterprise.Diagnostics;
using PellaLor.Enterprise.License;
using PellaLor.Enterprise.Net.Distributed;
using PellaLor.Enterprise.Net.Distributed.Messaging;
using PellaLor.Enterprise.Plugin.v1.Server;
using PellaLor.Enterprise.Processing;
using PellaLor.Enterprise.Resources;
using PellaLor.Enterprise.UserDirectory;

namespace PellaLor.Enterprise
{
    /// <summary>
    /// The type parameters tie one user directory, plugin host and mail processor together, and the
    /// derived class supplies PluginHost, MailProcessor and the service callbacks. The constructor
    /// does not call Initialize, so a derived class has to call it before the event handlers and
    /// stored settings take effect.
    /// </summary>
    internal abstract class EnterpriseEngine<TUserDirectoryType, TUserType, TPluginHostType, TMailProcessorType, THoneypotMailDataType> : ExDisposable, IEnterpriseEngine, IPluginGlobalMasterServiceSettingsParticipant
        where TUserDirectoryType : IEnterpriseUserDirectory<TUserType>
        where TUserType : IEnterpriseUser
        where TPluginHostType : EnterprisePluginHost<TUserDirectoryType, TUserType>
        where TMailProcessorType : EnterpriseMailProcessor<TUserDirectoryType, TUserType, THoneypotMailDataType>
    {
		/// <summary>
		/// The same tag is both published and subscribed in Initialize, and a received event leads
		/// to RestartService.
		/// </summary>
		protected const string EVENTTAG_ENGINE_RESTART = "ENGINERESTART";

		/// <summary>
		/// Only the IsRunning property reads or writes this flag. StartInternal expects
		/// StartServiceCallback to set it to true.
		/// </summary>
		private bool _isRunning = false;
		/// <summary>
		/// Captured at construction and released once in Dispose, then set to null so a second
		/// Dispose skips it.
		/// </summary>
		private SessionHandler _sessionHandler = SessionHandler.Current;

		protected abstract void InitializeCallback();
		protected abstract void OnLoginSuccessfullCallback();
		protected abstract void OnLoginPermanentFailureCallback();
		protected abstract void OnLoginLicenseValidationErrorCallback();

		internal abstract TPluginHostType PluginHost { get; }
		internal abstract TMailProcessorType MailProcessor { get; }

		/// <summary>
		/// GetSettings falls back to this when no usable stored settings exist.
		/// </summary>
		protected abstract EnterpriseEngineSettings CreateDefaultSettings();
		protected abstract void StartServiceCallback();
		protected abstract void StopServiceCallback();
		protected abstract void DisposeCallback(bool disposing);

		protected EnterpriseEngine()
		{
			if (ActivityLog.Enabled)
			{
				ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup, ActivityStatusEnum.Successfull, "-------------------------- Startup --------------------------");
				// When no user has logged in yet, the log line shows a machine ID instead, so it
				// never prints an empty UserID.
				string userid = Configuration.LastLoginUserID;
				if (String.IsNullOrEmpty(userid))
					userid = MachineID.CreateMachineID();
				ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup, ActivityStatusEnum.Successfull, "Startup of UserID :: [" + userid + "]");
				ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup, ActivityStatusEnum.Successfull, "PartnerID :: [" + Configuration.PartnerID.ToString(CultureInfo.InvariantCulture) + "]");
				ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup, ActivityStatusEnum.Successfull, "InstallationID :: [" + Configuration.InstallationID + "]");
				ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup, ActivityStatusEnum.Successfull, "Product :: " + EnvironmentEx.ProductName + ", " + EnvironmentEx.ProductVersion + " (" + EnvironmentEx.SolutionFrameworkVersion + ")");
				ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup, ActivityStatusEnum.Successfull, "Product code :: " + WhitelabelConfiguration.ProductShortName);
				ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup, ActivityStatusEnum.Successfull, "OS :: " + EnvironmentEx.PlatformName + ", " + (EnvironmentEx.Is64BitMode ? "64bit, " : "32bit, ") + EnvironmentEx.ProductFrameworkVersion);
				ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup, ActivityStatusEnum.Successfull, "Scanning Engine :: " + EnterpriseConfiguration.CoreVersion);
				ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup, ActivityStatusEnum.Successfull, "Registration info :: name=\"" + Configuration.CompanyContact + "\" ; email=\"" + Configuration.CompanyEmail + "\" ; company=\"" + Configuration.CompanyName + "\"");
				ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup, ActivityStatusEnum.Successfull, "Engine startup :: Process ID " + EnvironmentEx.ProcessID.ToString(CultureInfo.InvariantCulture));
			}
		}

		/// <summary>
		/// Initialize abstract object.
		/// InitializeCallback is called before the settings are loaded
		/// </summary>
		protected virtual void Initialize()
		{
			// Registration comes first, so code that resolves IEnterpriseEngine while the steps
			// below run gets this instance.
			ObjectContainer.RegisterSingleton<IEnterpriseEngine>(this);
			ObjectContainer.ResolveSingleton<EnterprisePerformanceMonitor>(true).Initialize();
			// The restart event is published before this engine subscribes to it.
			DistributedEventPool.Current.Publish(EVENTTAG_ENGINE_RESTART);
			DistributedEventPool.Current.Subscribe(EVENTTAG_ENGINE_RESTART, RestartServiceFired);

			SolutionEventPool.Current.Subscribe("LICENSELOGINSUCCESSFULL", OnLoginSuccessfull);
			SolutionEventPool.Current.Subscribe("LICENSELOGINPERMANENTFAILURE", OnLoginPermanentFailure);
			SolutionEventPool.Current.Subscribe("LICENSELOGINVALIDATIONERROR", OnLoginLicenseValidationError);

			SolutionEventPool.Current.Subscribe("CLEARCACHE", ClearCacheFired);
			// The derived class runs after all subscriptions are in place but before the stored
			// settings are applied, as the summary above states.
			InitializeCallback();

			LoadSettings(GetSettings());
		}

		/// <summary>
		/// Tells the singleton container when this engine may be disposed relative to its reference
		/// counting.
		/// </summary>
		public SingletonDisposeStrategyEnum DisposeStrategy { get { return SingletonDisposeStrategyEnum.LastReferenceBeforeReferenceCounterDispose; } }

		public bool HasValidLicense
		{
			get
			{
				// A null list from the license provider means no license, and the property returns
				// false.
				List<LicenseData> brandLicense = ObjectContainer.ResolveSingleton<EnterpriseLicenseManagementProvider>(true).Current.GetLicenseData();
				if (brandLicense != null)
				{
					foreach (LicenseData current in brandLicense)
					{
						// The loop returns on its first pass, so only the first entry decides the
						// result. A non-empty list whose first entry is disabled gives false, and
						// an empty list also gives false.
						return !current.IsDisabled;
					}
				}

				return false;
			}
		}

		/// <summary>
		/// The three login handlers follow one pattern: do nothing during shutdown, let the derived
		/// class react, then ask keep-alive to ping at once.
		/// </summary>
		private void OnLoginSuccessfull(object sender, EventArgs args)
		{
			// During shutdown, license events are ignored so no callbacks or pings start while the
			// engine is being torn down.
			if (Configuration.ShutdownFlag)
				return;

			OnLoginSuccessfullCallback();

			// Only a successful login notifies the login ID provider. Both failure handlers use
			// the license-error ping instead.
			ObjectContainer.ResolveSingleton<CommunityLoginIDProvider>(true).LoginSuccessfull();

			//request the engine immediately ping the server
			ObjectContainer.ResolveSingleton<EnterpriseKeepAlive>(true).DoPing();
		}

		private void OnLoginPermanentFailure(object sender, EventArgs args)
		{
			if (Configuration.ShutdownFlag)
				return;

			OnLoginPermanentFailureCallback();

			//request the engine immediately ping the server
			ObjectContainer.ResolveSingleton<EnterpriseKeepAlive>(true).DoPingWithLicenseError();
		}

		private void OnLoginLicenseValidationError(object sender, EventArgs args)
		{
			if (Configuration.ShutdownFlag)
				return;
			
			OnLoginLicenseValidationErrorCallback();

			//request the engine immediately ping the server
			ObjectContainer.ResolveSingleton<EnterpriseKeepAlive>(true).DoPingWithLicenseError();
		}

		/// <summary>
		/// Resolved on each read, so it reflects the distributed manager's current ID.
		/// </summary>
		public Guid DistributedClientID { get { return ObjectContainer.ResolveSingleton<IEnterpriseDistributedManager>(true).DistributedClientID; } }
		public string EngineMachineName { get { return EnvironmentEx.NetworkName; } }
		public string EngineAddress { get { return EnvironmentEx.IPAddress; } }
		
		protected void LoadSettings(ISettings settings)
		{
			// A settings object of any other type becomes null here, and the private overload then
			// does nothing.
			LoadSettings(settings as EnterpriseEngineSettings);
		}

		/// <summary>
		/// Applies the two engine flags to global state, then hands the full settings to the
		/// derived class. Null input leaves everything unchanged and skips the callback.
		/// </summary>
		private void LoadSettings(EnterpriseEngineSettings settings)
		{
			if (settings != null)
			{
				EnterpriseConfiguration.AdministrationModuleKeepAlive = settings.AdminKeepAlive;
				ObjectContainer.ResolveSingleton<EnterprisePerformanceMonitor>(true).PerformanceCounters.Enabled = settings.EnablePerformanceCounters;

				LoadSettingsCallback(settings);
			}
		}

		/// <summary>
		/// Empty by default. An override sees only settings that are already non-null.
		/// </summary>
		protected virtual void LoadSettingsCallback(EnterpriseEngineSettings settings)
		{
		}

		#region IPluginConfigurable Members

		public ISettings GetSettings()
		{
			// The `as` cast means a missing entry, or one stored under another type, falls back to
			// CreateDefaultSettings instead of returning null.
			EnterpriseEngineSettings settings = EnterpriseDataManager.Current.GetConfigurationValue("Global\\Settings", "Engine") as EnterpriseEngineSettings;
			if (settings == null)
				settings = CreateDefaultSettings();

			return GetSettingsCallback(settings);
		}

		/// <summary>
		/// Lets a derived class wrap or replace the result. Whatever it returns is what SetSettings
		/// callers and LoadSettings receive.
		/// </summary>
		protected virtual ISettings GetSettingsCallback(EnterpriseEngineSettings settings)
		{
			return settings;
		}

		/// <summary>
		/// A null argument is ignored. Otherwise the value is stored first, so that Refresh, which
		/// reads it back through GetSettings, sees the new value.
		/// </summary>
		public void SetSettings(ISettings settings)
		{
			if (settings != null)
			{
				EnterpriseDataManager.Current.SetConfigurationValue("Global\\Settings", "Engine", settings);
				LoadSettings(settings);
				Refresh();
			}
		}

		/// <summary>
		/// Sets AdministrationModuleKeepAlive a second time from the stored copy, then has
		/// keep-alive pick up the change.
		/// </summary>
		private void Refresh()
		{
			EnterpriseEngineSettings settings = GetSettings() as EnterpriseEngineSettings;
			if (settings != null)
			{
				EnterpriseConfiguration.AdministrationModuleKeepAlive = settings.AdminKeepAlive;
				ObjectContainer.ResolveSingleton<EnterpriseKeepAlive>(true).Refresh();
			}
		}
		#endregion

		public bool IsRunning
		{
			get { return _isRunning; }
			set { _isRunning = value; }
		}

		/// <summary>
		/// Returns at once. The restart work runs on a fire-and-forget call, so callers, including
		/// timer tasks and event handlers, are not blocked.
		/// </summary>
		public void RestartService()
		{
			AsynchroniousInvoke.FireAndForget(RestartServiceCallback);
		}

		private void RestartServiceFired(object sender, EventArgs e)
		{
			RestartService();
		}

		/// <summary>
		/// Runs off the caller's thread, so failures are logged here rather than thrown. If
		/// extraction fails, nothing is started.
		/// </summary>
		protected virtual void RestartServiceCallback()
		{
			if (ActivityLog.Enabled)
				ActivityLog.LogActivityEvent(ActivityTypeEnum.Shutdown, ActivityStatusEnum.Requested, "Restarting service");

			string fileName;
			if(ResourceInfo.Extract_OutOfProcessEngine(EnvironmentEx.GetPlatformTemporaryDirectory(), out fileName))
			{
				try
				{
					Process Start_OOPE = new Process();
					Start_OOPE.EnableRaisingEvents = false;
					// For example, with a LogPath of C:\Logs the helper is started with
					// RestartPellaLorService /log:"C:\Logs\OOP".
					Start_OOPE.StartInfo = new ProcessStartInfo(fileName, "RestartPellaLorService /log:\"" + Path.Combine(Configuration.LogPath, "OOP") + "\"");
					Start_OOPE.Start();
				}
				catch (Exception execpt)
				{
					// Failures to start the helper are logged and published, then swallowed.
					if (ActivityLog.Enabled)
						ActivityLog.LogActivityEvent(ActivityTypeEnum.Shutdown, ActivityStatusEnum.Error, "Could not start OOPE resource");
					if (ExceptionLog.Enabled)
						ExceptionLog.Publish(execpt);
				}
			} else if (ActivityLog.Enabled)
				ActivityLog.LogActivityEvent(ActivityTypeEnum.Shutdown, ActivityStatusEnum.Error, "Could not extract OOPE resource");
		}

		public void Start()
		{
			StartInternal();
		}

		private void StartInternal()
		{
			// A second Start while running does nothing.
			if (!IsRunning)
			{
				(ObjectContainer.ResolveSingleton<IClusterAwareObjectManager>(true) as EnterpriseClusterAwareObjectManager).Start();

				StartServiceCallback();

				// IsRunning is read again because StartServiceCallback is expected to set it. If
				// it stays false, the cluster manager has still been started, but the remaining
				// steps are skipped.
				if (IsRunning)
				{
					FakeOutTheUserToThinkWeDontUseAnyMemory.Current.Start();

					ObjectContainer.ResolveSingleton<EnterpriseKeepAlive>(true).Refresh();

					(ObjectContainer.ResolveSingleton<IGlobalMasterServiceSettingsManager>(true) as EnterpriseGlobalMasterServiceSettingsManager).Start();
				}
			}
		}

		/// <summary>
		/// Runs the start steps in reverse order. IsRunning is not cleared here, so after Stop the
		/// flag holds whatever StopServiceCallback left.
		/// </summary>
		public void Stop()
		{
			if (IsRunning)
			{
				if (ActivityLog.Enabled)
					ActivityLog.LogActivityEvent(ActivityTypeEnum.Shutdown, ActivityStatusEnum.Requested, "Service stopping...");

				(ObjectContainer.ResolveSingleton<IGlobalMasterServiceSettingsManager>(true) as EnterpriseGlobalMasterServiceSettingsManager).Stop();

				StopServiceCallback();

				(ObjectContainer.ResolveSingleton<IClusterAwareObjectManager>(true) as EnterpriseClusterAwareObjectManager).Stop();

				FakeOutTheUserToThinkWeDontUseAnyMemory.Current.Stop();
			}
		}

        #region IGlobalMasterServiceParticipant

        /// <summary>
        /// First forwards the document to the plugin services, the policy manager and, when
        /// resolved, the video guide manager. It then applies the OS-specific Socket and Antivirus
        /// nodes to Configuration. TLS changes take effect without a restart, but some antivirus
        /// changes set the restart flag. When there is no OS XPath prefix, only the forwarding
        /// happens.
        /// </summary>
        public virtual void OnGlobalMasterServiceSettingsSynchronizeCallback(XmlDocument doc)
        {
            TPluginHostType pluginhost = PluginHost;
            pluginhost.PluginServiceManager.OnGlobalMasterServiceSettingsSynchronizeCallback(doc);

            PolicyManager.Current.OnGlobalMasterServiceSettingsSynchronizeCallback(doc);
            
            EnterpriseVideoGuideInfoManager videoGuideInfoManager = ObjectContainer.ResolveSingleton<EnterpriseVideoGuideInfoManager>(true);
            if (videoGuideInfoManager != null)
                videoGuideInfoManager.OnGlobalMasterServiceSettingsSynchronizeCallback(doc);
            
            // Any of the three antivirus blocks may set this, and one restart at most is scheduled
            // at the end.
            bool restart = false;

            string XPathOperatingSystem = EnterpriseGlobalMasterServiceSettingsOperatingPathProvider.GetOperatingSystemXmlPath();
            if (XPathOperatingSystem != null)
            {                
                XmlNode node = doc.SelectSingleNode(XPathOperatingSystem + "Socket/ExplicitTLSEnabled");
                if (node != null)
                {
                    // The match is case-insensitive against "true" only. Any other text, such as
                    // "1" or "yes", counts as false and disables the setting.
                    bool newValue = Functions.StringCompareIgnoreCase(node.InnerText, "true");
                    if (newValue)
                    {
                        // The CheckFlag guard means the subtraction runs only when the flag is
                        // present. Without it, subtracting an absent flag would change other bits
                        // of the value.
                        if (EnumHelper<Enum>.CheckFlag(Configuration.UseExplicitTLS, Configuration.UseExplicitTLSEnum.DisableServerSideExternal))
                            Configuration.UseExplicitTLS -= Configuration.UseExplicitTLSEnum.DisableServerSideExternal;
                    }
                    else
                        Configuration.UseExplicitTLS |= Configuration.UseExplicitTLSEnum.DisableServerSideExternal;
                }

                // Implicit TLS follows the same rule as explicit TLS: true clears
                // DisableServerSideExternal and false sets it.
                node = doc.SelectSingleNode(XPathOperatingSystem + "Socket/ImplicitTLSEnabled");
                if (node != null)
                {
                    bool newValue = Functions.StringCompareIgnoreCase(node.InnerText, "true");
                    if (newValue)
                    {
                        if (EnumHelper<Enum>.CheckFlag(Configuration.UseImplicitTLS, Configuration.UseImplicitTLSEnum.DisableServerSideExternal))
                            Configuration.UseImplicitTLS -= Configuration.UseImplicitTLSEnum.DisableServerSideExternal;
                    }
                    else
                        Configuration.UseImplicitTLS |= Configuration.UseImplicitTLSEnum.DisableServerSideExternal;
                }
            }

            if (XPathOperatingSystem != null)
            {
                XmlNode node = null;
                
                // Antivirus settings
                node = doc.SelectSingleNode(XPathOperatingSystem + "Antivirus/ForceOutOfProcess");
                if (node != null)
                {
                    bool newValue = Functions.StringCompareIgnoreCase(node.InnerText, "true");
                    // Restart decisions below compare against the value from before this node
                    // changed it.
                    Configuration.AntivirusEngineOutOfProcessEnum oldConfig = Configuration.AntivirusEngineForceOutOfProcess;
                    if (newValue)
                    {
                        Configuration.AntivirusEngineForceOutOfProcess |= Configuration.AntivirusEngineOutOfProcessEnum.External;
                        // With ForceOutOfProcess true, External is always set. A restart is
                        // requested only when the old value had neither External nor Default.
                        // Example: old = Default only gives none, and old = External only gives
                        // none.
                        if ((!EnumHelper<Enum>.CheckFlag(oldConfig, Configuration.AntivirusEngineOutOfProcessEnum.External)) && !EnumHelper<Enum>.CheckFlag(oldConfig, Configuration.AntivirusEngineOutOfProcessEnum.Default))
                            restart = true;
                    }
                    else
                    {
                        // When the value is false, External is removed if present. A restart is
                        // requested only when External was set and Default was not. For example,
                        // old = External gives a restart, and old = External plus Default does
                        // not.
                        if (EnumHelper<Enum>.CheckFlag(oldConfig, Configuration.AntivirusEngineOutOfProcessEnum.External))
                            Configuration.AntivirusEngineForceOutOfProcess -= Configuration.AntivirusEngineOutOfProcessEnum.External;
                        if (EnumHelper<Enum>.CheckFlag(oldConfig, Configuration.AntivirusEngineOutOfProcessEnum.External) && !EnumHelper<Enum>.CheckFlag(oldConfig, Configuration.AntivirusEngineOutOfProcessEnum.Default))
                            restart = true;
                    }
                }

                node = doc.SelectSingleNode(XPathOperatingSystem + "Antivirus/EngineEnabled");
                if (node != null)
                {
                    // Here the sense is inverted: a false value sets the DeactivateExternal flag.
                    bool newValue = Functions.StringCompareIgnoreCase(node.InnerText, "true");
                    Configuration.AntivirusEngineEnabledEnum oldConfig = Configuration.AntivirusEngineEnabled;
                    if (!newValue)
                    {
                        Configuration.AntivirusEngineEnabled |= Configuration.AntivirusEngineEnabledEnum.DeactivateExternal;
                        // For example, if the old value had neither DeactivateExternal nor
                        // Default, turning the engine off requests a restart. If
                        // DeactivateExternal was already set, it does not.
                        if ((!EnumHelper<Enum>.CheckFlag(oldConfig, Configuration.AntivirusEngineEnabledEnum.DeactivateExternal)) && !EnumHelper<Enum>.CheckFlag(oldConfig, Configuration.AntivirusEngineEnabledEnum.Default))
                            restart = true;
                    }
                    else
                    {
                        if (EnumHelper<Enum>.CheckFlag(oldConfig, Configuration.AntivirusEngineEnabledEnum.DeactivateExternal))
                            Configuration.AntivirusEngineEnabled -= Configuration.AntivirusEngineEnabledEnum.DeactivateExternal;
                        // For example, turning the engine on when the old value was
                        // DeactivateExternal without Default clears the flag and requests a
                        // restart.
                        if (EnumHelper<Enum>.CheckFlag(oldConfig, Configuration.AntivirusEngineEnabledEnum.DeactivateExternal) && !EnumHelper<Enum>.CheckFlag(oldConfig, Configuration.AntivirusEngineEnabledEnum.Default))
                            restart = true;
                    }
                }

                node = doc.SelectSingleNode(XPathOperatingSystem + "Antivirus/ClamAVEngineEnabled");
                if (node != null)
                {
                    bool newValue = Functions.StringCompareIgnoreCase(node.InnerText, "true");
                    // ClamAV uses Never as its off flag and Always where the two blocks above use
                    // Default.
                    Configuration.UseClamAVEnum oldConfig = Configuration.ClamAVEngineEnabled;
                    if (!newValue)
                    {
                        Configuration.ClamAVEngineEnabled |= Configuration.UseClamAVEnum.Never;
                        // A restart is requested only when the old value had neither Never nor
                        // Always.
                        if (!EnumHelper<Enum>.CheckFlag(oldConfig, Configuration.UseClamAVEnum.Never) && !EnumHelper<Enum>.CheckFlag(oldConfig, Configuration.UseClamAVEnum.Always))
                            restart = true;
                    }
                    else
                    {
                        if (EnumHelper<Enum>.CheckFlag(oldConfig, Configuration.UseClamAVEnum.Never))
                            Configuration.ClamAVEngineEnabled -= Configuration.UseClamAVEnum.Never;
                        // Re-enabling requests a restart only when Never was set and Always was
                        // not.
                        if (EnumHelper<Enum>.CheckFlag(oldConfig, Configuration.UseClamAVEnum.Never) && !EnumHelper<Enum>.CheckFlag(oldConfig, Configuration.UseClamAVEnum.Always))
                            restart = true;
                    }
                }
            }

            if (restart)
            {
                if (ActivityLog.Enabled)
                    ActivityLog.LogActivityEvent(ActivityTypeEnum.Shutdown, ActivityStatusEnum.Requested, "Due to global master service changes, the service is being restarted in 5 seconds");

                // RestartService runs five seconds later from the task timer. The restart itself
                // then runs asynchronously.
                TaskTimer.Current.AddTaskItem(new TaskItem(DateTime.UtcNow.AddSeconds(5.0), RestartService));
            }
		}
        #endregion

        /// <summary>
        /// Empty by default. It is reached through the CLEARCACHE solution event subscribed in
        /// Initialize.
        /// </summary>
        public virtual void ClearCache()
        {
        }

        private void ClearCacheFired(object sender, EventArgs e)
        {
            ClearCache();
        }

        /// <summary>
        /// Only managed disposal does work. The engine is stopped before the derived class disposes
        /// its own parts, and the distributed manager is stopped after that.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if(disposing)
            {
                Stop();
                DisposeCallback(disposing);
                
                ObjectContainer.ResolveSingleton<IEnterpriseDistributedManager>(true).Stop();

                // The task timer is disposed here, so restarts scheduled by the settings
                // synchronization that have not run yet are dropped along with it.
                TaskTimer.Current.Dispose();

                if (_sessionHandler != null)
                {
                    _sessionHandler.Dispose();
                    _sessionHandler = null;
                }
                if(ActivityLog.Enabled)
                    ActivityLog.LogActivityEvent(ActivityTypeEnum.Shutdown, ActivityStatusEnum.Successfull, "Engine stopped");
                if(ActivityLog.Enabled)
                    ActivityLog.LogActivityEvent(ActivityTypeEnum.Shutdown, ActivityStatusEnum.Successfull, "-------------------------- Shutdown --------------------------");
                
                // The singleton container and the data manager are disposed last, after every step
                // above that still resolves singletons or could read stored configuration.
                SingletonDisposer.Current.Dispose();

                EnterpriseDataManager.Current.Dispose();
            }
        }
    }

	/// <summary>
	/// Stored by GetSettings and SetSettings under "Global\Settings"/"Engine". The two public
	/// fields start at the defaults below.
	/// </summary>
	[Serializable]
	public class EnterpriseEngineSettings : Settings
	{
		/// <summary>
		/// Written out through the Version property. DeserializeObjectDataCallback reads its fields
		/// only when the stored version equals this value.
		/// </summary>
		private const uint VERSION = 1;
		private const bool DEFAULT_ADMIN_KEEPALIVE = true;
		private const bool DEFAULT_ENABLE_PERFORMANCE_COUNTERS = false;

		public bool AdminKeepAlive = DEFAULT_ADMIN_KEEPALIVE;
		public bool EnablePerformanceCounters = DEFAULT_ENABLE_PERFORMANCE_COUNTERS;

		public EnterpriseEngineSettings() : base()
		{
		}

		/// <summary>
		/// Serialization constructor. All state handling is left to the base class and the
		/// callbacks below.
		/// </summary>
		protected EnterpriseEngineSettings(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
			: base(info, context)
		{
		}

		/// <summary>
		/// The reads must stay in the same order as the writes in SerializeObjectDataCallback:
		/// AdminKeepAlive, then EnablePerformanceCounters.
		/// </summary>
		public override void DeserializeObjectDataCallback(SerializationReaderProxy reader, uint version)
		{
			// Data from any other version is not read, so both fields keep their initializer
			// defaults, true and false.
			if (version == VERSION)
			{
				AdminKeepAlive = reader.ReadBoolean(DEFAULT_ADMIN_KEEPALIVE);
				EnablePerformanceCounters = reader.ReadBoolean(DEFAULT_ENABLE_PERFORMANCE_COUNTERS);
			}
		}

		public override void SerializeObjectDataCallback(SerializationWriter writer)
		{
			writer.Write(AdminKeepAlive);
			writer.Write(EnablePerformanceCounters);
		}

		public override uint Version
		{
			get
			{
				return VERSION;
			}
		}
	}
}
