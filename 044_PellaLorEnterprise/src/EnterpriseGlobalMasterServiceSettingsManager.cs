/*
 * Keeps a settings XML file in the configuration folder in step with the copy published by the
 * product update service, and passes each new copy to the enterprise engine. Start can first push
 * the saved copy to the engine, then schedules a one-shot timer task two hours ahead. When the
 * task fires, it cancels itself, downloads the update listing and fetches the entry named
 * EnterpriseGlobalMasterServiceSettings.xml. It checks the file's MD5 and, only if the contents
 * differ from the saved file, saves it, loads it and hands it to the engine. It then schedules the
 * next run. _taskItem is the shared state, guarded by SyncObject, and Dispose cancels any pending
 * run through Stop.
 */
namespace PellaLor.Enterprise
{
    using System;
    using System.Xml;
    using System.IO;

    using PellaLor.Common;
    using PellaLor.Common.Net.Http;
    using PellaLor.Common.Threading;
    using PellaLor.Common.Update.Communication;
    using PellaLor.Common.Datatypes;
    using PellaLor.Common.Diagnostics;
    using PellaLor.Common.IO;
    using PellaLor.Common.Plugin.v1;

    public sealed class EnterpriseGlobalMasterServiceSettingsManager : IGlobalMasterServiceSettingsManager, ISingleton, IDisposable
    {
        /// <summary>
        /// The single pending scheduled run, or null once Stop has removed and disposed it; each
        /// Start replaces it with a new item.
        /// </summary>
        private TaskItem _taskItem;
        /// <summary>
        /// A Monitor lock, which the same thread can take again, so the timer callback can call
        /// Stop and Start while already holding it.
        /// </summary>
        private readonly object SyncObject = new object();

        internal EnterpriseGlobalMasterServiceSettingsManager()
        { }

        /// <summary>
        /// Returns null when the file is missing or any read or parse error occurs, because every
        /// exception is swallowed; callers must handle null.
        /// </summary>
        public XmlDocument GetGlobalMasterServiceSettingsDocument()
        {
            try
            {
                string globalMasterServiceSettingsFilePath = Path.Combine(Configuration.ConfigurationPath, "EnterpriseGlobalMasterServiceSettings.xml");
                if (FileHelper.FileExists(globalMasterServiceSettingsFilePath))
                {
                    XmlDocument doc = new XmlDocument();
                    // With no resolver, DTDs and external entities named in the file are not
                    // fetched while loading.
                    doc.XmlResolver = null;
                    doc.Load(globalMasterServiceSettingsFilePath);
                    return doc;
                }
            }
            catch (Exception) { }
            return null;
        }

        internal void Start()
        {
            Start(true);
        }

        /// <summary>
        /// firstCall is true only when called from Start(); the timer callback passes false, so the
        /// saved file is pushed to the engine once per start and not after every scheduled run.
        /// </summary>
        private void Start(bool firstCall)
        {
            if (firstCall && EnterpriseConfiguration.SynchronizeEnterpriseGlobalMasterServiceSettings)
            {
                XmlDocument globalMasterServiceSettingsDocument = GetGlobalMasterServiceSettingsDocument();
                if (globalMasterServiceSettingsDocument != null)
                {
                    try
                    {
                        // If the engine does not implement the participant interface, the cast
                        // throws; that exception is logged as a warning and scheduling still goes
                        // ahead.
                        IEnterpriseEngine engine = ObjectContainer.ResolveSingleton<IEnterpriseEngine>(true);
                        ((IPluginGlobalMasterServiceSettingsParticipant) engine).OnGlobalMasterServiceSettingsSynchronizeCallback(globalMasterServiceSettingsDocument);
                    }
                    catch (Exception ex)
                    {
                        if (ExceptionLog.Enabled)
                        {
                            ExceptionLog.Publish(ex, ExceptionLevelEnum.Warning);
                        }
                    }
                }
            }
            lock (SyncObject)
            {
                // The time is local clock time plus two hours, so a start at 10:00 schedules the
                // next run for 12:00.
                DateTime dateTime = DateTime.Now.AddHours(2);
                _taskItem = new TaskItem(dateTime, OnEnterpriseGlobalMasterServiceSettingsSynchronize);
                TaskTimer.Current.AddTaskItem(_taskItem);
            }
        }

        /// <summary>
        /// Removes the pending item from the timer (the timer may already be gone during shutdown),
        /// disposes it and clears the field; when nothing is pending it does nothing, so calling it
        /// twice has no further effect.
        /// </summary>
        internal void Stop()
        {
            lock (SyncObject)
            {
                if (_taskItem != null)
                {
                    if (TaskTimer.Current != null)
                    {
                        TaskTimer.Current.RemoveTaskItem(_taskItem);
                    }
                    _taskItem.Dispose();
                    _taskItem = null;
                }
            }
        }

        private void OnEnterpriseGlobalMasterServiceSettingsSynchronize()
        {
            lock (SyncObject)
            {
                // Stopping first removes and disposes the item that just fired, before
                // Start(false) at the end creates its replacement.
                Stop();

                // When synchronisation is switched off, no download takes place, but the run is
                // still rescheduled below.
                if (EnterpriseConfiguration.SynchronizeEnterpriseGlobalMasterServiceSettings)
                {
                    Stream inputStream = null;
                    ProductUpdateResponseParser responseParser = null;
                    HttpClient httpClient = null;
                    try
                    {
                        if (ActivityLog.Enabled)
                        {
                            ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup, ActivityStatusEnum.Information, "Enterprise Global Master Service Settings synchronization started");
                        }
                        ProductUpdateRequestBuilderV4 requestBuilder = ((ProductUpdateRequestBuilderV4) ProductUpdateRequestBuilderProvider.Create(4));
                        requestBuilder.ProductName = "SMGGLOBALMASTERSERVICESETTINGS";
                        requestBuilder.IsAutoUpdate = true;
                        requestBuilder.UpdateKey = String.Empty;
                        requestBuilder.LastSeenNumber = Conversion.ConvertVersionNumberToLong("5.0.7.6");
                        String requestUrl = requestBuilder.BuildUpdateRequestUrl();
                        httpClient = new HttpClient();
                        String content;
                        // DownloadString reports success as a bool instead of throwing; a failed
                        // listing download is logged in the else branch.
                        if (httpClient.DownloadString(requestUrl, out content))
                        {
                            responseParser = ProductUpdateResponseParserProvider.Create(4, 3, content);

                            foreach (ProductUpdateResponseFileEntry response in responseParser.FileList)
                            {
                                // Deleted entries are skipped, and the file name is matched
                                // without regard to case.
                                if (!response.HasBeenDeleted && Functions.StringCompareIgnoreCase(response.Filename, "EnterpriseGlobalMasterServiceSettings.xml"))
                                {
                                    requestUrl = responseParser.BuildFileDownloadUri(response);

                                    // If this download fails, the failure is logged and the loop
                                    // goes on to any later entry with the same name; only a
                                    // completed download ends the loop.
                                    if (httpClient.DownloadFile(requestUrl, out inputStream))
                                    {
                                        // Replaces the stream with a seekable one, because the
                                        // steps below rewind it after the MD5 check, after the
                                        // comparison and after saving.
                                        HttpClient.CreateSeekableStream(ref inputStream);
                                        // Only TriState.True counts as valid; any other result
                                        // goes to the error branch, and nothing is saved.
                                        if (response.ValidateMD5(inputStream) == TriState.True)
                                        {
                                            inputStream.Position = 0;
                                            // check prev file if different and load if was not same
                                            string licenseFilePath = Path.Combine(Configuration.ConfigurationPath, "EnterpriseGlobalMasterServiceSettings.xml");
                                            // Despite its name, this becomes true only when a
                                            // saved file exists and its bytes equal the download,
                                            // so true means unchanged, and in that case the engine
                                            // is not called.
                                            bool isPrevFileExist = false;
                                            if (FileHelper.FileExists(licenseFilePath))
                                            {
                                                using (Stream existingFileStream = File.OpenRead(licenseFilePath))
                                                {
                                                    isPrevFileExist = Functions.StreamCompare(existingFileStream, inputStream);
                                                }
                                            }
                                            inputStream.Position = 0;
                                            if (!isPrevFileExist)
                                            {
                                                // The file is saved before the engine callback. If
                                                // the engine then throws, the next run finds
                                                // identical contents and skips the callback; the new
                                                // settings reach the engine again only through
                                                // Start(true).
                                                FileHelper.FileSave(licenseFilePath, inputStream, false);
                                                inputStream.Position = 0;
                                                XmlDocument globalMasterServiceSettingsDocument = new XmlDocument();
                                                globalMasterServiceSettingsDocument.XmlResolver = null;
                                                globalMasterServiceSettingsDocument.Load(inputStream);

                                                IEnterpriseEngine engine = ObjectContainer.ResolveSingleton<IEnterpriseEngine>(true);
                                                ((IPluginGlobalMasterServiceSettingsParticipant) engine).OnGlobalMasterServiceSettingsSynchronizeCallback(globalMasterServiceSettingsDocument);

                                                if (ActivityLog.Enabled)
                                                {
                                                    ActivityLog.LogActivityEvent(ActivityTypeEnum.Unspecified, ActivityStatusEnum.Information, "Enterprise Global Master Service Settings updated");
                                                }
                                            }
                                        }
                                        else
                                        {
                                            if (ActivityLog.Enabled)
                                            {
                                                ActivityLog.LogActivityEvent(ActivityTypeEnum.Unspecified, ActivityStatusEnum.Error, "Failed to validate downloaded file " + requestUrl);
                                            }
                                            if (ExceptionLog.Enabled)
                                            {
                                                ExceptionLog.Publish("Failed to validate downloaded file " + requestUrl, ExceptionLevelEnum.Error);
                                            }
                                        }
                                        // Ends the loop after the first matching entry that
                                        // downloaded, whether or not it passed validation.
                                        break;
                                    }
                                    else
                                    {
                                        if (ActivityLog.Enabled)
                                        {
                                            ActivityLog.LogActivityEvent(ActivityTypeEnum.Unspecified, ActivityStatusEnum.Error, "Failed to download " + requestUrl);
                                        }
                                        if (ExceptionLog.Enabled)
                                        {
                                            ExceptionLog.Publish("Failed to download " + requestUrl, ExceptionLevelEnum.Error);
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (ActivityLog.Enabled)
                            {
                                ActivityLog.LogActivityEvent(ActivityTypeEnum.Unspecified, ActivityStatusEnum.Error, "Failed to download " + requestUrl);
                            }
                            if (ExceptionLog.Enabled)
                            {
                                ExceptionLog.Publish("Failed to download " + requestUrl, ExceptionLevelEnum.Error);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        if (ActivityLog.Enabled)
                        {
                            ActivityLog.LogActivityEvent(ActivityTypeEnum.Unspecified, ActivityStatusEnum.Error, "An error occurred during Enterprise Global Master Service Settings synchronization");
                        }
                        if (ExceptionLog.Enabled)
                        {
                            ExceptionLog.Publish(ex, ExceptionLevelEnum.Error);
                        }
                    }
                    finally
                    {
                        // Runs on success, failure and exception alike, so the download stream and
                        // the client are released before rescheduling.
                        if (inputStream != null)
                        {
                            inputStream.Close();
                            inputStream.Dispose();
                            inputStream = null;
                        }
                        if (httpClient != null)
                        {
                            httpClient.Dispose();
                            httpClient = null;
                        }
                    }
                    if (ActivityLog.Enabled)
                    {
                        ActivityLog.LogActivityEvent(ActivityTypeEnum.Shutdown, ActivityStatusEnum.Information, "Enterprise Global Master Service Settings synchronization ended");
                    }
                }

                // Always reschedules, even after errors or while synchronisation is off; it runs
                // inside the lock, which Start takes again on the same thread.
                Start(false);
            }
        }

        public SingletonDisposeStrategyEnum DisposeStrategy
        {
            get { return SingletonDisposeStrategyEnum.SmartSingletonDisposer; }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Only cancels the pending run; there are no other resources to release.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                Stop();
            }
        }
    }
}
