/*
 * Keeps the solution website warm by sending HTTP GET requests to its PellaLor.axd handler,
 * scheduled on the shared TaskTimer by a lazily created singleton. Refresh reads the configuration
 * flag and either schedules a task item thirty minutes ahead or removes the pending one. When the
 * callback runs with a state that converts to true, it schedules the next item itself, so pings
 * repeat. DoPing and the CLEARWEBADMINCACHE event run the same callback inline with false, which
 * pings once without rescheduling. Dispose, called directly, through the singleton disposer or
 * from the finalizer, removes any pending item.
 */
namespace PellaLor.SMTP.Administration
{
    using System;
    using System.IO;
    using System.Threading;
    using PellaLor.Common.Datatypes;
    using PellaLor.Common.Net.Http;
    using PellaLor.Common.Platform.Webserver;
    using PellaLor.Common.Threading;
    using PellaLor.Common.Diagnostics;

    internal sealed class KeepAlive : IDisposable
    {
        /// <summary>
        /// Used both for the first schedule in StartInternal and for each reschedule in the
        /// callback.
        /// </summary>
        const int DEFAULT_KEEPALIVE_INTERVAL_MINUTES = 30;
        /// <summary>
        /// Taken as an upgradable read for the whole keepalive callback. DoPingWithLicenseError
        /// does not take it.
        /// </summary>
        static readonly IReaderWriterLock SyncObject;
        /// <summary>
        /// Created on first access to Current.
        /// </summary>
        static KeepAlive _instance;
        /// <summary>
        /// The timer item that is currently scheduled, or null when none is pending.
        /// </summary>
        TaskTimer.TaskItem _taskItem;
        bool _disposed;
        /// <summary>
        /// Sent as firstCall=1 on the first keepalive request and as 0 afterwards. Either ping loop
        /// clears it, whether or not the request succeeded.
        /// </summary>
        bool _firstCall;

        static KeepAlive()
        {
            _instance = null;
            SyncObject = new MonitorReaderWriterLock();
        }

        KeepAlive()
        {
            _firstCall = true;
            // Registering with the disposer lets it dispose this instance. The subscription makes
            // a web-admin cache clear trigger an immediate ping.
            SingletonDisposer.Current.Register(this);
            SolutionEventPool.Current.Subscribe("CLEARWEBADMINCACHE", this.OnClearWebAdminCacheFired);
        }

        ~KeepAlive()
        {
            this.Dispose();
        }

        void StartStop()
        {
            if (SMTPConfiguration.AdministrationModuleKeepAlive)
                StartInternal(false);
            else
                StopInternal();
        }

        /// <summary>
        /// Any existing item is removed and disposed before a new one is added, so repeated Refresh
        /// calls leave at most one scheduled item.
        /// </summary>
        void StartInternal(bool forceNewStart)
        {
            if(_taskItem != null)
            {
                if(TaskTimer.Current!=null){
                    TaskTimer.Current.RemoveTaskItem(_taskItem);
                }
                
                _taskItem.Dispose();
                _taskItem=null;
            }

            // For example, a Refresh at 10:00 schedules the first ping for 10:30.
            _taskItem = new TaskTimer.TaskItem(DateTime.Now.AddMinutes(DEFAULT_KEEPALIVE_INTERVAL_MINUTES), true, new TimerCallback(KeepAliveCallback));
            TaskTimer.Current.AddTaskItem(_taskItem);
        }

        void StopInternal()
        {
            if(_taskItem != null)
            {
                if(TaskTimer.Current!=null){
                    TaskTimer.Current.RemoveTaskItem(_taskItem);
                }
                
                _taskItem.Dispose();
                _taskItem=null;
            }
        }

        void KeepAliveCallback(object state)
        {
            using (var readerWriterLock = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.UpgradableRead))
            {
                if (ActivityLog.Enabled)
                {
                    ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup, ActivityStatusEnum.Progress, "KeepAlive processor running");
                }

                // A successful Get ends the loop at once. Otherwise the count goes 3, 2, 1, 0, so
                // there are at most three attempts. The shutdown flag can end the loop sooner.
                int triesLeft = 3;

                using (var streamResponse = new System.IO.MemoryStream(1024))
                {
                    do
                    {
                        PellaLor.Common.Net.Http.HttpClient httpClient = null;

                        try
                        {
                            WebserverConfigurationFactory.Current.GetWebserverConfiguration().EnsureSolutionWebsiteRunning();

                            int port = WebserverConfigurationFactory.Current.GetWebserverConfiguration().GetSolutionWebsitePort();
                            string url = WebserverConfigurationFactory.Current.GetWebserverConfiguration().GetSolutionWebsiteLocation();
                            string querystring = string.Format("http://{0}:{1}/{2}", url, port, "PellaLor.axd");
                            // Adds "?" unless the built URL already contains a question mark, in
                            // which case it adds "&".
                            querystring += (querystring.IndexOf('?') == -1 ? "?" : "&") + "sfh=Ajax&func=keepalive&firstCall=" + (this._firstCall?"1":"0");
                            
                            httpClient = new HttpClient();
                            // Each attempt writes its response from the start of the same buffer.
                            // Nothing here reads the response afterwards.
                            streamResponse.Position = 0;

                            if (httpClient.Get(querystring, streamResponse))
                                break;
                        }
                        catch (Exception ex)
                        {
                            // The exception is logged and swallowed so the loop can retry. A
                            // failed attempt counts against the three tries like a false result.
                            if (ExceptionLog.Enabled)
                                ExceptionLog.Publish(ex, ExceptionLevelEnum.Critical);
                        }
                        finally
                        {
                            if(httpClient!=null){
                                httpClient.Dispose();httpClient=null;
                            }
                                
                            // A finally block also runs on break, so every attempt waits 500 ms,
                            // including the successful one.
                            System.Threading.Thread.Sleep(500);
                        }
                    }
                    while (--triesLeft!=0 && !PellaLor.Common.Configuration.ShutdownFlag);

                    this._firstCall = false;
                }

                if (ActivityLog.Enabled)
                {
                    ActivityLog.LogActivityEvent(ActivityTypeEnum.Shutdown, ActivityStatusEnum.Progress, "KeepAlive processor ended");
                }

                // DoPing passes false, so a manual or event-driven ping never adds a timer item.
                // Shutdown also stops the chain.
                if (Convert.ToBoolean(state) && !Common.Configuration.ShutdownFlag)
                {
                    _taskItem = new TaskTimer.TaskItem(DateTime.Now.AddMinutes(DEFAULT_KEEPALIVE_INTERVAL_MINUTES), true, new TimerCallback(KeepAliveCallback));
                    TaskTimer.Current.AddTaskItem(_taskItem);
                }
            }
        }

        void OnClearWebAdminCacheFired(object sender, EventArgs args)
        {
            this.DoPing();
        }

        /// <summary>
        /// Returns the single shared instance, creating it on first use. Creating it subscribes to
        /// the cache event but schedules nothing until Refresh.
        /// </summary>
        internal static KeepAlive Current
        {
            get
            {
                if (_instance == null)
                    _instance = new KeepAlive();

                return _instance;
            }
        }

        internal void Refresh()
        {
            StartStop();
        }

        internal void DoPing()
        {
            // Runs synchronously on the caller's thread, including the retry sleeps.
            this.KeepAliveCallback(false);
        }

        /// <summary>
        /// Uses the same three-try request loop as the keepalive callback, but sends
        /// func=licenseerror. It takes no lock and never schedules a timer item.
        /// </summary>
        internal void DoPingWithLicenseError()
        {
            if (ActivityLog.Enabled)
            {
                ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup, ActivityStatusEnum.Progress, "KeepAlive LicenseUpdate running");
            }

            int triesLeft = 3;

            using (var streamResponse = new System.IO.MemoryStream(1024))
            {
                do
                {
                    PellaLor.Common.Net.Http.HttpClient httpClient = null;

                    try
                    {
                        WebserverConfigurationFactory.Current.GetWebserverConfiguration().EnsureSolutionWebsiteRunning();

                        int port = WebserverConfigurationFactory.Current.GetWebserverConfiguration().GetSolutionWebsitePort();
                        string url = WebserverConfigurationFactory.Current.GetWebserverConfiguration().GetSolutionWebsiteLocation();
                        string querystring = string.Format("http://{0}:{1}/{2}", url, port, "PellaLor.axd");
                        querystring += (querystring.IndexOf('?') == -1 ? "?" : "&") + "sfh=Ajax&func=licenseerror";
                        
                        httpClient = new HttpClient();
                        streamResponse.Position = 0;

                        if (httpClient.Get(querystring, streamResponse))
                            break;
                    }
                    catch (Exception ex)
                    {
                        if (ExceptionLog.Enabled)
                            ExceptionLog.Publish(ex, ExceptionLevelEnum.Critical);
                    }
                    finally
                    {
                        if(httpClient!=null){
                            httpClient.Dispose();httpClient=null;
                        }
                            
                        System.Threading.Thread.Sleep(500);
                    }
                }
                while (--triesLeft!=0 && !PellaLor.Common.Configuration.ShutdownFlag);

                // Also resets the first-call flag, so the next keepalive request sends
                // firstCall=0.
                this._firstCall = false;
            }

            if (ActivityLog.Enabled)
            {
                ActivityLog.LogActivityEvent(ActivityTypeEnum.Shutdown, ActivityStatusEnum.Progress, "KeepAlive LicenseUpdate processor ended");
            }
        }

        #region IDisposable Members

        /// <summary>
        /// The _disposed flag makes a second call do nothing. A call from the finalizer therefore
        /// repeats no work after an explicit Dispose.
        /// </summary>
        public void Dispose()
        {
            if (!_disposed)
            {
                _disposed = true;

                StopInternal();

                // After an explicit dispose the finalizer is skipped, because the task item is
                // already removed.
                GC.SuppressFinalize(this);
            }
        }

        #endregion

    }
}
