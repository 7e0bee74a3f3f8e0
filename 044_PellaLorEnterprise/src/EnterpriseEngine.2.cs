/*
 * Base service engine that subclasses finish through abstract callbacks; it handles startup
 * logging, event wiring, settings storage, start and stop, a periodic settings download, and
 * disposal. Initialize subscribes to restart, license-login and cache events, runs
 * InitializeCallback, and then applies the stored settings. Start runs StartServiceCallback and,
 * only if that leaves IsRunning true, starts the extra services and a two-hour timer that
 * downloads a settings XML file, saves it and applies it. Applying the XML can set configuration
 * flags and schedule a restart five seconds later. Dispose stops everything and tears down the
 * shared singletons last.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using PellaLor.Common;
using PellaLor.Common.Core;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.IO;
using PellaLor.Common.License;
using PellaLor.Common.Net.Distributed.Messaging.Commands;
using PellaLor.Common.Net.Http;
using PellaLor.Common.Platform;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Reflection;
using PellaLor.Common.Security;
using PellaLor.Common.Threading;
using PellaLor.Common.Update.Communication;
using PellaLor.Enterprise.Administration;
using PellaLor.Enterprise.Data;
using PellaLor.Enterprise.Diagnostics;
using PellaLor.Enterprise.License;
using PellaLor.Enterprise.Net.Distributed.Messaging;
using PellaLor.Enterprise.Plugin.v1.Server;
using PellaLor.Enterprise.Processing;
using PellaLor.Enterprise.Resources;
using PellaLor.Enterprise.UserDirectory;


namespace PellaLor.Enterprise
{
    /// <summary>
    /// Base class for the Enterprise Engine core emulation
    /// </summary>
    internal abstract class EnterpriseEngine<TUserDirectoryType, TUserType, TPluginHostType, TMailProcessorType> : ExDisposable, IEnterpriseEngine
        where TPluginHostType : EnterprisePluginHost<TUserDirectoryType, TUserType>
        where TUserDirectoryType : IEnterpriseUserDirectory<TUserType>
        where TMailProcessorType : MailProcessor<TUserDirectoryType, TUserType>
        where TUserType : IEnterpriseUser
    {
        #region Static vars

        /// <summary>
        /// Event tag used on the distributed event pool: publishing it asks engines to restart, and
        /// RestartServiceFired handles it.
        /// </summary>
        protected const string EVENTTAG_ENGINE_RESTART = "ENGINERESTART";

        /// <summary>
        /// File name used for the local copy of the synchronized settings and to pick the matching
        /// entry from the update response.
        /// </summary>
        private const string ENTERPRISE_GLOBAL_MASTER_SERVICE_SETTINGS_XML_FILENAME = "EnterpriseGlobalMasterServiceSettings.xml";

        #endregion


        #region Protected methods

        /// <summary>
        /// Start intialization sequence of the component
        /// </summary>
        protected virtual void Initialize()
        {
            // The performance monitor is initialized first, so LoadSettings at the end can set its
            // PerformanceCounters.Enabled flag.
            ObjectContainer.ResolveSingleton<EnterprisePerformanceMonitor>().Initialize();

            // The tag is published before this instance subscribes its own RestartServiceFired
            // handler on the next line.
            DistributedEventPool.Current.Publish(EVENTTAG_ENGINE_RESTART);
            DistributedEventPool.Current.Subscribe(EVENTTAG_ENGINE_RESTART, RestartServiceFired);

            // The license-login handlers do nothing once Configuration.ShutdownFlag is set; the
            // subclass hooks they call are declared below.
            SolutionEventPool.Current.Subscribe("LICENSELOGINSUCCESSFULL", OnLoginSuccessfull);
            SolutionEventPool.Current.Subscribe("LICENSELOGINPERMANENTFAILURE", OnLoginPermanentFailure);
            SolutionEventPool.Current.Subscribe("LICENSELOGINVALIDATIONERROR", OnLoginLicenseValidationError);
            SolutionEventPool.Current.Subscribe("CLEARCACHE", ClearCacheFired);

            // The subclass hook runs after all subscriptions and before settings are loaded, so
            // LoadSettingsCallback may rely on anything it sets up.
            InitializeCallback();

            // GetSettings never returns null from this class: it falls back to
            // CreateDefaultSettings.
            LoadSettings(GetSettings());
        }

        /// <summary>
        /// Called once from Initialize, after event subscriptions are in place.
        /// </summary>
        protected abstract void InitializeCallback();

        /// <summary>
        /// Hooks run by the matching license-login handlers, each before the keep-alive ping is
        /// sent.
        /// </summary>
        protected abstract void OnLoginSuccessfullCallback();
        protected abstract void OnLoginPermanentFailureCallback();
        protected abstract void OnLoginLicenseValidationErrorCallback();

        /// <summary>
        /// Its PluginServiceManager is cast to IPluginGlobalMasterServiceSettingsParticipant when
        /// synchronized settings are applied, so the cast must succeed there.
        /// </summary>
        internal abstract TPluginHostType PluginHost { get; }

        internal abstract TMailProcessorType MailProcessor { get; }

        /// <summary>
        /// Captured from SessionHandler.Current at construction; Dispose disposes it and clears the
        /// field.
        /// </summary>
        private SessionHandler _sessionHandler;

        /// <summary>
        /// Used by GetSettings when no engine settings are stored under Global\Settings.
        /// </summary>
        protected abstract EnterpriseEngineSettings CreateDefaultSettings();


        /// <summary>
        /// Called by Start only while IsRunning is false; the override must set IsRunning to true,
        /// or Start skips the timers and keep-alive refresh.
        /// </summary>
        protected abstract void StartServiceCallback();

        /// <summary>
        /// Called by Stop after the sync timer is removed; Stop itself never clears IsRunning.
        /// </summary>
        protected abstract void StopServiceCallback();

        /// <summary>
        /// Called from Dispose after Stop, and before the distributed manager and the task timer
        /// are shut down.
        /// </summary>
        protected abstract void DisposeCallback(bool disposing);

        #endregion


        #region Constructor | destructor

        /// <summary>
        /// Does no setup beyond capturing the session handler; the rest only writes startup details
        /// to the activity log when it is enabled.
        /// </summary>
        protected EnterpriseEngine()
        {
            _sessionHandler = SessionHandler.Current;

            if (ActivityLog.Enabled)
            {
                ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup, ActivityStatusEnum.Unknown, "-------------------------- Startup --------------------------");

                // With no stored last-login user, the machine ID is logged in its place.
                string userID = Configuration.LastLoginUserID;
                if (string.IsNullOrEmpty(userID))
                    userID = MachineID.CreateMachineID();

                ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup, ActivityStatusEnum.Unknown, "Startup of UserID :: [" + userID + "]");
                ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup, ActivityStatusEnum.Unknown, "PartnerID :: [" + Configuration.PartnerID.ToString(CultureInfo.InvariantCulture) + "]");

                ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup, ActivityStatusEnum.Unknown, "InstallationID :: [" + Configuration.InstallationID + "]");
                ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup, ActivityStatusEnum.Unknown, "Product :: " + EnvironmentEx.ProductName + ", " + EnvironmentEx.ProductVersion + " (" + EnvironmentEx.SolutionFrameworkVersion + ")");
                ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup, ActivityStatusEnum.Unknown, "Product code :: " + WhitelabelConfiguration.ProductShortName);
                ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup, ActivityStatusEnum.Unknown, "OS :: " + EnvironmentEx.PlatformName + ", " + (EnvironmentEx.Is64BitMode ? "64bit, " : "32bit, ") + EnvironmentEx.ProductFrameworkVersion);
                ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup, ActivityStatusEnum.Unknown, "Scanning Engine :: " + EnterpriseConfiguration.CoreVersion);
                ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup, ActivityStatusEnum.Unknown, "Registration info :: name=\"" + Configuration.CompanyContact + "\" ; email=\"" + Configuration.CompanyEmail + "\" ; company=\"" + Configuration.CompanyName + "\"");
                ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup, ActivityStatusEnum.Unknown, "Engine startup :: Process ID " + EnvironmentEx.ProcessID.ToString(CultureInfo.InvariantCulture));
            }
        }

        #endregion


        #region ISingleton implementation

        /// <summary>
        /// Tells the singleton machinery to hard-dispose this engine.
        /// </summary>
        public SingletonDisposeStrategyEnum DisposeStrategy { get { return SingletonDisposeStrategyEnum.HardDispose; } }

        #endregion


        #region IEnterpriseEngine

        /// <summary>
        /// Only the first license entry counts: the loop returns on its first pass, so the result
        /// is the negation of that entry's IsDisabled. A null or empty list gives false.
        /// </summary>
        public bool HasValidLicense
        {
            get
            {
                List<LicenseData> licenseData = ObjectContainer.ResolveSingleton<EnterpriseLicenseManagementProvider>().Current.GetLicenseData();
                if (licenseData != null)
                {
                    foreach (LicenseData data in licenseData)
                        return !data.IsDisabled;
                }

                return false;
            }
        }

        /// <summary>
        /// Handler for the successful-login event: runs the subclass hook, informs the community
        /// login ID provider and sends a keep-alive ping.
        /// </summary>
        private void OnLoginSuccessfull(object sender, EventArgs args)
        {
            if (!Configuration.ShutdownFlag)
            {
                OnLoginSuccessfullCallback();

                ObjectContainer.ResolveSingleton<CommunityLoginIDProvider>().LoginSuccessfull();

                ObjectContainer.ResolveSingleton<EnterpriseKeepAlive>().DoPing();
            }
        }

        /// <summary>
        /// On a permanent login failure the keep-alive ping carries a license error instead of a
        /// normal ping.
        /// </summary>
        private void OnLoginPermanentFailure(object sender, EventArgs args)
        {
            if (!Configuration.ShutdownFlag)
            {
                OnLoginPermanentFailureCallback();

                ObjectContainer.ResolveSingleton<EnterpriseKeepAlive>().DoPingWithLicenseError();
            }
        }

        /// <summary>
        /// Handled the same way as a permanent failure, only with its own subclass hook.
        /// </summary>
        private void OnLoginLicenseValidationError(object sender, EventArgs args)
        {
            if (!Configuration.ShutdownFlag)
            {
                OnLoginLicenseValidationErrorCallback();

                ObjectContainer.ResolveSingleton<EnterpriseKeepAlive>().DoPingWithLicenseError();
            }
        }

        /// <summary>
        /// Read from the resolved distributed manager on every access, not cached.
        /// </summary>
        public Guid DistributedClientID { get { return ObjectContainer.ResolveSingleton<IEnterpriseDistributedManager>().DistributedClientID; } }

        public string EngineMachineName { get { return EnvironmentEx.NetworkName; } }

        public string EngineAddress { get { return EnvironmentEx.IPAddress; } }

        #endregion


        #region Protected methods

        /// <summary>
        /// Settings that are not EnterpriseEngineSettings become null through the as-cast, and the
        /// private overload ignores them.
        /// </summary>
        protected void LoadSettings(ISettings settings)
        {
            LoadSettings(settings as EnterpriseEngineSettings);
        }

        /// <summary>
        /// Applies the admin keep-alive value and the performance-counter switch, then lets
        /// subclasses read their own fields through LoadSettingsCallback.
        /// </summary>
        private void LoadSettings(EnterpriseEngineSettings settings)
        {
            if (settings != null)
            {
                EnterpriseConfiguration.AdministrationModuleKeepAlive = settings.AdminKeepAlive;

                ObjectContainer.ResolveSingleton<EnterprisePerformanceMonitor>().PerformanceCounters.Enabled = settings.EnablePerformanceCounters;

                LoadSettingsCallback(settings);
            }
        }

        /// <summary>
        /// Empty by default; runs only for non-null settings.
        /// </summary>
        protected virtual void LoadSettingsCallback(EnterpriseEngineSettings settings)
        {
        }


        /// <summary>
        /// Reads the Engine value under Global\Settings; a missing value or one of another type is
        /// replaced by CreateDefaultSettings, and the result goes through GetSettingsCallback.
        /// </summary>
        public ISettings GetSettings()
        {
            EnterpriseEngineSettings settings = EnterpriseDataManager.Current.GetConfigurationValue("Global\\Settings", "Engine") as EnterpriseEngineSettings;
            if (settings == null)
                settings = CreateDefaultSettings();

            return GetSettingsCallback(settings);
        }

        /// <summary>
        /// Returns the settings unchanged by default; an override may return a different ISettings.
        /// </summary>
        protected virtual ISettings GetSettingsCallback(EnterpriseEngineSettings settings)
        {
            return settings;
        }

        /// <summary>
        /// Null is ignored. Otherwise the settings are stored first, then applied, then Refresh
        /// reads them back through GetSettings.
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
        /// Re-reads the stored settings, applies AdminKeepAlive again and refreshes the keep-alive;
        /// if GetSettingsCallback returns something that is not EnterpriseEngineSettings, nothing
        /// happens.
        /// </summary>
        private void Refresh()
        {
            EnterpriseEngineSettings settings = GetSettings() as EnterpriseEngineSettings;
            if (settings != null)
            {
                EnterpriseConfiguration.AdministrationModuleKeepAlive = settings.AdminKeepAlive;

                ObjectContainer.ResolveSingleton<EnterpriseKeepAlive>().Refresh();
            }
        }

        #endregion


        #region State vars

        /// <summary>
        /// Set by subclasses: StartInternal reads it before and after StartServiceCallback, and
        /// Stop reads it before stopping.
        /// </summary>
        public bool IsRunning
        {
            get { return _isRunning; }
            set { _isRunning = value; }
        }

        private bool _isRunning;

        #endregion


        #region Restart service procedures

        /// <summary>
        /// Returns at once; the restart work runs through AsyncInvoke.FireAndForget, so callers
        /// such as the event handler and the five-second task never wait on it.
        /// </summary>
        public void RestartService()
        {
            AsyncInvoke.FireAndForget(new NoParamDelegate(RestartServiceCallback));
        }

        /// <summary>
        /// Reached through the distributed restart event subscribed in Initialize.
        /// </summary>
        private void RestartServiceFired(object sender, EventArgs e)
        {
            RestartService();
        }

        /// <summary>
        /// Extracts the out-of-process engine executable into the platform temp directory and
        /// launches it with a restart command and a log path of LogPath\OOP; this method does not
        /// stop the engine itself.
        /// </summary>
        protected virtual void RestartServiceCallback()
        {
            if (ActivityLog.Enabled)
                ActivityLog.LogActivityEvent(ActivityTypeEnum.Shutdown, ActivityStatusEnum.Report, "Restarting service");

            string path;
            // Extract_OutOfProcessEngine reports success through its return value and the path
            // through the out parameter.
            if (ResourceInfo.Extract_OutOfProcessEngine(EnvironmentEx.GetPlatformTemporaryDirectory(), out path))
            {
                try
                {
                    // EnableRaisingEvents is false, so no exit event is watched; the process is
                    // only started.
                    new System.Diagnostics.Process() { EnableRaisingEvents = false, StartInfo = { FileName = path, Arguments = "RestartPellaLorService /log:\"" + Path.Combine(Configuration.LogPath, "OOP") + "\"" } }.Start();
                }
                catch (Exception ex)
                {
                    // Failures to start are logged and not rethrown, because this runs on a
                    // fire-and-forget call.
                    if (ActivityLog.Enabled)
                        ActivityLog.LogActivityEvent(ActivityTypeEnum.Shutdown, ActivityStatusEnum.Error, "Could not start OOPE resource");

                    if (ExceptionLog.Enabled)
                        ExceptionLog.Publish(ex);
                }
            }
            else
            {
                if (ActivityLog.Enabled)
                    ActivityLog.LogActivityEvent(ActivityTypeEnum.Shutdown, ActivityStatusEnum.Error, "Could not extract OOPE resource");
            }
        }

        #endregion


        #region Start/Stop procedures

        /// <summary>
        /// Starts the component.
        /// </summary>
        public void Start()
        {
            // Public entry point; all the work is in StartInternal.
            StartInternal();
        }

        /// <summary>
        /// A second Start while running does nothing. Start-up work after the callback runs only
        /// when the callback has set IsRunning.
        /// </summary>
        private void StartInternal()
        {
            if (!IsRunning)
            {
                StartServiceCallback();
                if (IsRunning)
                {
                    // Started here and stopped again in Stop, so its lifetime follows the engine's
                    // running state.
                    PellaLor.Common.Platform.Process.FakeOutTheUserToThinkWeDontUseAnyMemory.Current.Start();
                    ObjectContainer.ResolveSingleton<EnterpriseKeepAlive>().Refresh();

                    // The true argument makes the timer first apply any local copy of the settings
                    // XML before scheduling the first download.
                    StartEnterpriseGlobalMasterServiceSettingsSynchronizationTimer(true);
                }
            }
        }

        /// <summary>
        /// Stops the component.
        /// </summary>
        public void Stop()
        {
            // Does nothing when not running; the timer is removed before StopServiceCallback so a
            // sync cannot start while the subclass shuts down.
            if (IsRunning)
            {
                if (ActivityLog.Enabled)
                    ActivityLog.LogActivityEvent(ActivityTypeEnum.Shutdown, ActivityStatusEnum.Report, "Service stopping...");

                StopEnterpriseGlobalMasterServiceSettingsSynchronizationTimer();
                StopServiceCallback();
                PellaLor.Common.Platform.Process.FakeOutTheUserToThinkWeDontUseAnyMemory.Current.Stop();
            }
        }

        #endregion


        #region Enterprise Global Master Service Settings Synchronization Timer

        /// <summary>
        /// Removes and disposes the pending sync task, if any, and clears the field, so a second
        /// call does nothing.
        /// </summary>
        private void StopEnterpriseGlobalMasterServiceSettingsSynchronizationTimer()
        {
            lock (EnterpriseGlobalMasterServiceSettingsSyncObject)
            {
                if (_enterpriseGlobalMasterServiceSettingsTaskItem != null)
                {
                    // TaskTimer.Current is checked for null, but the item is disposed and cleared
                    // either way.
                    if (TaskTimer.Current != null)
                        TaskTimer.Current.RemoveTaskItem(_enterpriseGlobalMasterServiceSettingsTaskItem);

                    _enterpriseGlobalMasterServiceSettingsTaskItem.Dispose();
                    _enterpriseGlobalMasterServiceSettingsTaskItem = null;
                }
            }
        }


        /// <summary>
        /// With firstCall true and synchronization enabled, a local copy of the settings file is
        /// applied first; in all cases a new sync task is then scheduled two hours from now.
        /// </summary>
        private void StartEnterpriseGlobalMasterServiceSettingsSynchronizationTimer(bool firstCall)
        {
            if (firstCall && EnterpriseConfiguration.SynchronizeEnterpriseGlobalMasterServiceSettings)
            {
                try
                {
                    // Any failure while reading or applying the local file is swallowed, so a
                    // damaged local copy never blocks scheduling.
                    string filename = Path.Combine(Configuration.ConfigurationPath, ENTERPRISE_GLOBAL_MASTER_SERVICE_SETTINGS_XML_FILENAME);
                    if (FileHelper.FileExists(filename))
                    {
                        XmlDocument doc = new XmlDocument();
                        // A null XmlResolver stops the loader from fetching external resources
                        // such as DTDs named in the file.
                        doc.XmlResolver = null;
                        doc.Load(filename);

                        OnEnterpriseGlobalMasterServiceSettingsSynchronizeCallback(doc);
                    }
                }
                catch (Exception)
                {
                }
            }

            lock (EnterpriseGlobalMasterServiceSettingsSyncObject)
            {
                // Example: a start at 10:00 schedules the first download at 12:00; each run
                // reschedules two hours after it finishes.
                DateTime runAt = DateTime.Now.AddHours(2.0);

                // The field holds the only pending item, which Stop and each sync run remove
                // before a new one is added.
                _enterpriseGlobalMasterServiceSettingsTaskItem = new TaskTimer.TaskItem(runAt, new NoParamDelegate(OnEnterpriseGlobalMasterServiceSettingsSynchronize));
                TaskTimer.Current.AddTaskItem(_enterpriseGlobalMasterServiceSettingsTaskItem);
            }
        }

        /// <summary>
        /// Runs on the task timer. It clears its own task item, downloads and applies the settings
        /// if enabled, and always reschedules itself at the end. The lock is taken again by the
        /// nested calls, which C# monitors allow on the same thread.
        /// </summary>
        private void OnEnterpriseGlobalMasterServiceSettingsSynchronize()
        {
            lock (EnterpriseGlobalMasterServiceSettingsSyncObject)
            {
                StopEnterpriseGlobalMasterServiceSettingsSynchronizationTimer();

                // When synchronization is disabled, nothing is downloaded, but the timer is still
                // rescheduled below.
                if (EnterpriseConfiguration.SynchronizeEnterpriseGlobalMasterServiceSettings)
                {
                    Stream stream = null;
                    ProductUpdateResponseParser updateResponse = null;
                    HttpClient httpClient = null;

                    try
                    {
                        if (ActivityLog.Enabled)
                            ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup, ActivityStatusEnum.Report, "Enterprise Global Master Service Settings synchronization started");

                        // The cast assumes the provider returns a V4 builder for protocol version
                        // 4; otherwise it throws, and the catch below logs it.
                        ProductUpdateRequestBuilderV4 builder = (ProductUpdateRequestBuilderV4)ProductUpdateRequestBuilderProvider.Create(4/*protocolVersion*/);

                        builder.ProductName = "EXCHANGEGLOBALMASTERSERVICESETTINGS";
                        builder.IsAutoUpdate = true;
                        builder.UpdateKey = string.Empty;
                        builder.LastSeenNumber = Conversion.ConvertVersionNumberToLong("5.2.1.6");

                        // The request URL is built from the product name, auto-update flag, empty
                        // key and last-seen number set above.
                        string url = builder.BuildUpdateRequestUrl();

                        httpClient = new HttpClient();

                        string response;
                        // DownloadString reports success by its return value; on failure the error
                        // is logged below and no entries are examined.
                        if (httpClient.DownloadString(url, out response))
                        {
                            updateResponse = ProductUpdateResponseParserProvider.Create(
                                /*protocolVersion*/ 4,
                                /*operatingSystemBitNumber*/ 3,
                                response);

                            // Looks for the first non-deleted entry whose file name matches the
                            // settings file name, ignoring case.
                            foreach (ProductUpdateResponseFileEntry fileEntry in updateResponse.FileList)
                            {
                                if (!fileEntry.HasBeenDeleted && Functions.StringCompareIgnoreCase(fileEntry.Filename, ENTERPRISE_GLOBAL_MASTER_SERVICE_SETTINGS_XML_FILENAME))
                                {
                                    url = updateResponse.BuildFileDownloadUri(fileEntry);
                                    // If a download fails the loop goes on to any later matching
                                    // entry; a successful download ends the loop through the break
                                    // below, whether or not validation passes.
                                    if (httpClient.DownloadFile(url, out stream))
                                    {
                                        // Made seekable because the stream is read several times:
                                        // MD5 check, comparison, save and XML load.
                                        HttpClient.CreateSeekableStream(ref stream);

                                        // Only TriState.True counts as valid; any other result is
                                        // logged as a validation failure and nothing is saved.
                                        if (fileEntry.ValidateMD5(stream) == TriState.True)
                                        {
                                            // The MD5 check has read the stream, so it is rewound
                                            // before the comparison.
                                            stream.Position = 0;

                                            // Check if we have to update
                                            string filename = Path.Combine(Configuration.ConfigurationPath, ENTERPRISE_GLOBAL_MASTER_SERVICE_SETTINGS_XML_FILENAME);

                                            // Stays false when no local file exists, so a first
                                            // download is always saved and applied.
                                            Boolean fileChanged = false;

                                            if (FileHelper.FileExists(filename))
                                            {
                                                using (FileStream localStream = File.OpenRead(filename))
                                                    fileChanged = Functions.StreamCompare(localStream, stream);
                                            }

                                            // Rewound again after the comparison read.
                                            stream.Position = 0;

                                            // The file is saved and applied only when fileChanged
                                            // is false after the StreamCompare result.
                                            if (!fileChanged)
                                            {
                                                FileHelper.FileSave(filename, stream, false);

                                                // FileSave has read the stream to its end, so it is
                                                // rewound before the XML load.
                                                stream.Position = 0;

                                                XmlDocument doc = new XmlDocument();
                                                doc.XmlResolver = null;
                                                doc.Load(stream);

                                                // The downloaded document is applied right after
                                                // saving, so the local copy matches what was
                                                // applied.
                                                OnEnterpriseGlobalMasterServiceSettingsSynchronizeCallback(doc);

                                                if (ActivityLog.Enabled)
                                                    ActivityLog.LogActivityEvent(ActivityTypeEnum.Unspecified, ActivityStatusEnum.Report, "Enterprise Global Master Service Settings updated");
                                            }
                                        }
                                        else
                                        {
                                            if (ActivityLog.Enabled)
                                                ActivityLog.LogActivityEvent(ActivityTypeEnum.Unspecified, ActivityStatusEnum.Error, "Failed to validate downloaded file " + url);

                                            if (ExceptionLog.Enabled)
                                                ExceptionLog.Publish("Failed to validate downloaded file " + url, ExceptionLevelEnum.Error);
                                        }
                                        break;
                                    }
                                    else
                                    {
                                        if (ActivityLog.Enabled)
                                            ActivityLog.LogActivityEvent(ActivityTypeEnum.Unspecified, ActivityStatusEnum.Error, "Failed to download " + url);

                                        if (ExceptionLog.Enabled)
                                            ExceptionLog.Publish("Failed to download " + url, ExceptionLevelEnum.Error);
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (ActivityLog.Enabled)
                                ActivityLog.LogActivityEvent(ActivityTypeEnum.Unspecified, ActivityStatusEnum.Error, "Failed to download " + url);

                            if (ExceptionLog.Enabled)
                                ExceptionLog.Publish("Failed to download " + url, ExceptionLevelEnum.Error);
                        }
                    }
                    catch (Exception ex)
                    {
                        if (ActivityLog.Enabled)
                            ActivityLog.LogActivityEvent(ActivityTypeEnum.Unspecified, ActivityStatusEnum.Error, "An error occurred during Enterprise Global Master Service Settings synchronization");

                        if (ExceptionLog.Enabled)
                            ExceptionLog.Publish(ex, ExceptionLevelEnum.Error);
                    }
                    finally
                    {
                        // Cleanup runs on every path; the stream is the one returned by the last
                        // successful file download, if any.
                        if (stream != null)
                        {
                            stream.Close();
                            stream.Dispose();
                            stream = null;
                        }

                        if (httpClient != null)
                        {
                            httpClient.Dispose();
                            httpClient = null;
                        }
                    }

                    if (ActivityLog.Enabled)
                        ActivityLog.LogActivityEvent(ActivityTypeEnum.Shutdown, ActivityStatusEnum.Report, "Enterprise Global Master Service Settings synchronization ended");
                }

                // The false argument skips the local-file load and only schedules the next run.
                StartEnterpriseGlobalMasterServiceSettingsSynchronizationTimer(false);
            }
        }

        /// <summary>
        /// Guards the pending task item field across the timer thread and Start/Stop callers.
        /// </summary>
        private readonly object EnterpriseGlobalMasterServiceSettingsSyncObject = new object();

        private TaskTimer.TaskItem _enterpriseGlobalMasterServiceSettingsTaskItem;

        /// <summary>
        /// Forwards the document to the plugin service manager first, then reads socket and
        /// antivirus values from the section for the current OS. A missing node leaves that setting
        /// unchanged.
        /// </summary>
        protected virtual void OnEnterpriseGlobalMasterServiceSettingsSynchronizeCallback(XmlDocument doc)
        {
            ((IPluginGlobalMasterServiceSettingsParticipant)PluginHost.PluginServiceManager).OnGlobalMasterServiceSettingsSynchronizeCallback(doc);


            bool restartService = false;

            string sectionRoot = null;
            // The default case picks the WindowsUnknown section, so sectionRoot is always assigned
            // and both blocks below always run.
            switch (OSInfoEx.GetOperatingSystemType())
            {
                case OperatingSystemVersionEnum.Windows2000:
                    sectionRoot = "/GlobalMasterServiceSettings/Enterprise/Windows2000/";
                    break;
                case OperatingSystemVersionEnum.Windows2003:
                    sectionRoot = "/GlobalMasterServiceSettings/Enterprise/Windows2003/";
                    break;
                case OperatingSystemVersionEnum.Windows2008:
                    sectionRoot = "/GlobalMasterServiceSettings/Enterprise/Windows2008/";
                    break;
                case OperatingSystemVersionEnum.Windows2008R2:
                    sectionRoot = "/GlobalMasterServiceSettings/Enterprise/Windows2008R2/";
                    break;
                case OperatingSystemVersionEnum.Windows2012:
                    sectionRoot = "/GlobalMasterServiceSettings/Enterprise/Windows2012/";
                    break;
                case OperatingSystemVersionEnum.WindowsXP:
                    sectionRoot = "/GlobalMasterServiceSettings/Enterprise/WindowsXP/";
                    break;
                case OperatingSystemVersionEnum.WindowsVista:
                    sectionRoot = "/GlobalMasterServiceSettings/Enterprise/WindowsVista/";
                    break;
                case OperatingSystemVersionEnum.Windows7:
                    sectionRoot = "/GlobalMasterServiceSettings/Enterprise/Windows7/";
                    break;
                case OperatingSystemVersionEnum.Windows8:
                    sectionRoot = "/GlobalMasterServiceSettings/Enterprise/Windows8/";
                    break;
                default:
                    sectionRoot = "/GlobalMasterServiceSettings/Enterprise/WindowsUnknown/";
                    break;
            }

            if (sectionRoot != null)
            {
                //<!-- Explicit TLS (SMTP STARTTLS, IMAP STARTTLS, POP3 STARTTLS, NNTP STARTTLS) enable status -->
                XmlNode node = doc.SelectSingleNode(sectionRoot + "Socket/ExplicitTLSEnabled");
                if (node != null)
                {
                    // Any text other than true, ignoring case, counts as false.
                    bool enabled = Functions.StringCompareIgnoreCase(node.InnerText, "true");

                    // True clears EnabledByMasterService from UseExplicitTLS if present; false
                    // sets it. The flag is only removed when present, so the subtraction never
                    // takes away an unset bit.
                    if (enabled)
                    {
                        if (EnumHelper<Enum>.CheckFlag(Configuration.UseExplicitTLS, Configuration.UseExplicitTLSEnum.EnabledByMasterService))
                            Configuration.UseExplicitTLS -= Configuration.UseExplicitTLSEnum.EnabledByMasterService;
                    }
                    else
                    {
                        Configuration.UseExplicitTLS = Configuration.UseExplicitTLS | Configuration.UseExplicitTLSEnum.EnabledByMasterService;
                    }

                }

                //<!-- Implicit TLS (SMTP normal TLS, IMAP normal TLS, POP3 normal TLS, NNTP normal TLS, ICAP normal TLS) enable status -->
                node = doc.SelectSingleNode(sectionRoot + "Socket/ImplicitTLSEnabled");
                if (node != null)
                {
                    // Same rule as the explicit TLS node: true clears EnabledByMasterService on
                    // UseImplicitTLS, anything else sets it.
                    bool enabled = Functions.StringCompareIgnoreCase(node.InnerText, "true");

                    if (enabled)
                    {
                        if (EnumHelper<Enum>.CheckFlag(Configuration.UseImplicitTLS, Configuration.UseImplicitTLSEnum.EnabledByMasterService))
                            Configuration.UseImplicitTLS -= Configuration.UseImplicitTLSEnum.EnabledByMasterService;
                    }
                    else
                    {
                        Configuration.UseImplicitTLS = Configuration.UseImplicitTLS | Configuration.UseImplicitTLSEnum.EnabledByMasterService;
                    }
                }
            }

            if (sectionRoot != null)
            {
                //<!-- Determines whether the antivirus is forced to run out of process or inprocess -->
                XmlNode node = doc.SelectSingleNode(sectionRoot + "Antivirus/ForceOutOfProcess");
                if (node != null)
                {
                    bool forceOutOfProcess = Functions.StringCompareIgnoreCase(node.InnerText, "true");

                    // The value before the change is kept to decide whether a restart is needed.
                    Configuration.AntivirusEngineOutOfProcessEnum currentOutOfProcessValue = Configuration.AntivirusEngineForceOutOfProcess;
                    if (forceOutOfProcess)
                    {
                        // Example: with neither EnabledByMasterService nor EnabledByUser set
                        // before, true sets the master flag and asks for a restart; if either was
                        // already set, no restart is needed.
                        Configuration.AntivirusEngineForceOutOfProcess = Configuration.AntivirusEngineForceOutOfProcess | Configuration.AntivirusEngineOutOfProcessEnum.EnabledByMasterService;

                        if (!EnumHelper<Enum>.CheckFlag(currentOutOfProcessValue, Configuration.AntivirusEngineOutOfProcessEnum.EnabledByMasterService) &&
                            !EnumHelper<Enum>.CheckFlag(currentOutOfProcessValue, Configuration.AntivirusEngineOutOfProcessEnum.EnabledByUser))
                            restartService = true;
                    }
                    else
                    {
                        // For false the master flag is cleared, and a restart is asked for only if
                        // that flag was set and EnabledByUser was not.
                        if (EnumHelper<Enum>.CheckFlag(currentOutOfProcessValue, Configuration.AntivirusEngineOutOfProcessEnum.EnabledByMasterService))
                            Configuration.AntivirusEngineForceOutOfProcess -= Configuration.AntivirusEngineOutOfProcessEnum.EnabledByMasterService;

                        if (EnumHelper<Enum>.CheckFlag(currentOutOfProcessValue, Configuration.AntivirusEngineOutOfProcessEnum.EnabledByMasterService) &&
                            !EnumHelper<Enum>.CheckFlag(currentOutOfProcessValue, Configuration.AntivirusEngineOutOfProcessEnum.EnabledByUser))
                            restartService = true;
                    }
                }


                //<!-- Determines whether the antivirus is disabled or enabled  -->
                node = doc.SelectSingleNode(sectionRoot + "Antivirus/EngineEnabled");
                if (node != null)
                {
                    // The flag is reversed here: EnabledByMasterService is set when the node is
                    // not true, and cleared when it is true.
                    bool engineEnabled = Functions.StringCompareIgnoreCase(node.InnerText, "true");

                    Configuration.AntivirusEngineEnabledEnum currentEnabledValue = Configuration.AntivirusEngineEnabled;
                    if (!engineEnabled)
                    {
                        // As for ForceOutOfProcess, a restart is needed only when neither flag was
                        // set before this change.
                        Configuration.AntivirusEngineEnabled = Configuration.AntivirusEngineEnabled | Configuration.AntivirusEngineEnabledEnum.EnabledByMasterService;

                        if (!EnumHelper<Enum>.CheckFlag(currentEnabledValue, Configuration.AntivirusEngineEnabledEnum.EnabledByMasterService) &&
                            !EnumHelper<Enum>.CheckFlag(currentEnabledValue, Configuration.AntivirusEngineEnabledEnum.EnabledByUser))
                            restartService = true;
                    }
                    else
                    {
                        if (EnumHelper<Enum>.CheckFlag(currentEnabledValue, Configuration.AntivirusEngineEnabledEnum.EnabledByMasterService))
                            Configuration.AntivirusEngineEnabled -= Configuration.AntivirusEngineEnabledEnum.EnabledByMasterService;

                        // Clearing the master flag needs a restart only when it was set and the
                        // user flag was not.
                        if (EnumHelper<Enum>.CheckFlag(currentEnabledValue, Configuration.AntivirusEngineEnabledEnum.EnabledByMasterService) &&
                            !EnumHelper<Enum>.CheckFlag(currentEnabledValue, Configuration.AntivirusEngineEnabledEnum.EnabledByUser))
                            restartService = true;
                    }
                }


                //<!-- In order for the above changes to take effect, the service must be restarted -->
                if (restartService)
                {
                    if (ActivityLog.Enabled)
                        ActivityLog.LogActivityEvent(ActivityTypeEnum.Shutdown, ActivityStatusEnum.Report, "Due to global master service changes, the service is being restarted in 5 seconds");

                    // The restart is scheduled five seconds later on the task timer and runs
                    // through RestartService.
                    TaskTimer.Current.AddTaskItem(new TaskTimer.TaskItem(DateTime.Now.AddSeconds(5.0), new NoParamDelegate(RestartService)));
                }
            }
        }

        #endregion


        #region Clear cache

        /// <summary>
        /// Does nothing by default; subclasses override it to clear their caches when the
        /// CLEARCACHE event fires.
        /// </summary>
        public virtual void ClearCache()
        {
        }

        private void ClearCacheFired(object sender, EventArgs e)
        {
            ClearCache();
        }

        #endregion


        #region Dispose

        /// <summary>
        /// Order matters: Stop removes the sync task before the task timer is disposed, subclasses
        /// clean up before the distributed manager stops, and the singleton disposer is disposed
        /// last after the final log lines.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Stop();

                DisposeCallback(disposing);

                ObjectContainer.ResolveSingleton<IEnterpriseDistributedManager>().Stop();

                ((ExDisposable)(TaskTimer.Current)).Dispose();

                if (_sessionHandler != null)
                {
                    _sessionHandler.Dispose();
                    _sessionHandler = null;
                }

                if (ActivityLog.Enabled)
                    ActivityLog.LogActivityEvent(ActivityTypeEnum.Shutdown, ActivityStatusEnum.Unknown, "Engine stopped");

                if (ActivityLog.Enabled)
                    ActivityLog.LogActivityEvent(ActivityTypeEnum.Shutdown, ActivityStatusEnum.Unknown, "-------------------------- Shutdown --------------------------");

                ((ExDisposable)(SingletonDisposer.Current)).Dispose();
            }
        }

        #endregion
    }
}
