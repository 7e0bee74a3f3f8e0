/*
 * Keeps the web administration module alive by sending HTTP GET requests to the solution website's
 * /wm/ path, both on a recurring 30-minute timer and on demand. Refresh turns the timer on or off
 * from configuration. StartInternal schedules a TaskItem whose callback, KeepAliveCallback, pings
 * through BootstrapAdministrationModule; when its state is true the callback schedules the next
 * TaskItem, so the timer chain keeps itself going. On-demand pings (DoPing and the
 * CLEARWEBADMINCACHE event) pass state false and never extend the chain. The _taskItem field is
 * the only handle to the pending timer entry, and start, stop, the callback and Dispose all share
 * it.
 */
using System;

using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.IO;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Net.Http;
using PellaLor.Common.Platform;
using PellaLor.Common.Platform.Webserver;
using PellaLor.Common.Reflection;
using PellaLor.Common.Resources;
using PellaLor.Common.Security;
using PellaLor.Common.Threading;

using PellaLor.Common.Platform.IIS;

namespace PellaLor.Enterprise.Administration
{
    internal sealed class EnterpriseKeepAlive : ExDisposable, ISingleton
    {
        /// <summary>
        /// Writer lock taken in KeepAliveCallback; it makes timer-driven and on-demand pings wait
        /// for each other, so one keepalive run and its reschedule finish before the next begins.
        /// </summary>
        private readonly IReaderWriterLock SyncObject = new MonitorReaderWriterLock();
        private const int KEEP_ALIVE_INTERVAL_MINUTES = 30;
        /// <summary>
        /// Pending timer entry, null when nothing is scheduled; replaced by StartInternal and by
        /// each state-true callback, cleared by StopInternal.
        /// </summary>
        private TaskItem<bool> _taskItem;

        internal EnterpriseKeepAlive()
        {
            SingletonDisposer.Current.Register(this);

            // Subscribing in the constructor means a CLEARWEBADMINCACHE event triggers a
            // synchronous ping as soon as the object exists, whether or not Refresh ever started
            // the timer.
            SolutionEventPool.Current.Subscribe(
                "CLEARWEBADMINCACHE", new EventHandler(this.OnClearWebAdminCacheFired));
        }

        /// <summary>
        /// Re-reads the configuration flag on each Refresh, so a changed setting starts or stops
        /// the timer without recreating the singleton; enabling it while an entry is pending
        /// restarts the 30-minute countdown from now.
        /// </summary>
        private void StartStop()
        {
            if (EnterpriseConfiguration.AdministrationModuleKeepAlive)
            {
                StartInternal(false);
            }
            else
            {
                StopInternal();
            }
        }

        /// <summary>
        /// Does nothing once the shutdown flag is set. Any existing entry is taken off the timer
        /// and disposed before its replacement is added, so the old entry cannot fire alongside the
        /// new one. Example: called at 10:00, it schedules the callback for 10:30 with state true.
        /// </summary>
        private void StartInternal(bool forceNewStart)
        {
            if (Configuration.ShutdownFlag == false)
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
                _taskItem =
                    new TaskItem<bool>(System.DateTime.Now.AddMinutes(KEEP_ALIVE_INTERVAL_MINUTES), new Action<bool>(KeepAliveCallback), true);
                TaskTimer.Current.AddTaskItem(_taskItem);
            }
        }

        /// <summary>
        /// Acts only while the shutdown flag is clear; during shutdown the entry stays in place and
        /// _taskItem keeps its value. Otherwise the entry is removed from the timer (when one
        /// exists), disposed and cleared, which ends the self-rescheduling chain.
        /// </summary>
        private void StopInternal()
        {
            if (_taskItem != null)
            {
                if (Configuration.ShutdownFlag == false)
                {
                    if (Configuration.ShutdownFlag == false)
                    {
                        if (TaskTimer.Current != null)
                        {
                            TaskTimer.Current.RemoveTaskItem(_taskItem);
                        }
                    }
                    _taskItem.Dispose();
                    _taskItem = null;
                }
            }
        }

        /// <summary>
        /// Shared by the timer (state true) and on-demand pings (state false); the ping result is
        /// ignored and the activity log records start and end either way.
        /// </summary>
        private void KeepAliveCallback(bool state)
        {
            using (ReaderWriterLockManager lockManager = new ReaderWriterLockManager(this.SyncObject, ReaderWriterLockTypeEnum.WriterLock))
            {
                if (ActivityLog.Enabled)
                {
                    ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup, ActivityStatusEnum.GeneralInformation, "KeepAlive processor running");
                }

                EnterpriseKeepAlive.BootstrapAdministrationModule();

                if (ActivityLog.Enabled)
                {
                    ActivityLog.LogActivityEvent(ActivityTypeEnum.Shutdown, ActivityStatusEnum.GeneralInformation, "KeepAlive processor ended");
                }

                // Only timer-driven runs reschedule. The next run is set 30 minutes after this one
                // finishes rather than after it was due, so retries and sleeps in the ping push
                // later runs back.
                if (state)
                {
                    _taskItem =
                        new TaskItem<bool>(System.DateTime.Now.AddMinutes(KEEP_ALIVE_INTERVAL_MINUTES), new Action<bool>(KeepAliveCallback), true);
                    TaskTimer.Current.AddTaskItem(_taskItem);
                }
            }
        }

        public static bool BootstrapAdministrationModule()
        {
            return EnterpriseKeepAlive.BootstrapAdministrationModule("keepalive");
        }

        /// <summary>
        /// Makes up to three attempts. Each one ensures the solution website is running, reads its
        /// host and port, and issues a GET; the first successful GET returns true. A failed GET or
        /// an exception (published when the exception log is enabled) moves on to the next attempt,
        /// and after the third failure false is returned.
        /// </summary>
        private static bool BootstrapAdministrationModule(string functionName)
        {
            int retryValue = 3;
            do
            {
                HttpClient httpClient = null;
                System.IO.Stream stream = null;
                try
                {
                    // Ensure, webserver is running
                    WebserverConfigurationFactory.Current.GetWebserverConfiguration().EnsureSolutionWebsiteRunning();

                    // Get port
                    int port = WebserverConfigurationFactory.Current.GetWebserverConfiguration().GetSolutionWebsitePort();
                    string location = WebserverConfigurationFactory.Current.GetWebserverConfiguration().GetSolutionWebsiteLocation();

                    // Make HttpClient request to the web administration module
                    string URL = String.Format("http://{0}:{1}/wm/{2}", location, port, functionName);

                    httpClient = new HttpClient();
                    if (httpClient.Get(URL, out stream))
                    {
                        return true;
                    }
                }
                catch (Exception exc)
                {
                    if (ExceptionLog.Enabled)
                    {
                        ExceptionLog.Publish(exc, ExceptionLevelEnum.SevereError);
                    }
                }
                finally
                {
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
                    // The finally block runs on every attempt, including the one that returns
                    // true, so even a successful ping waits 500 ms; three failed attempts spend at
                    // least 1.5 s sleeping.
                    System.Threading.Thread.Sleep(500);
                }
            } while (--retryValue != 0);

            return false;
        }

        private void OnClearWebAdminCacheFired(object sender, EventArgs args)
        {
            DoPing();
        }

        internal void Refresh()
        {
            StartStop();
        }

        internal void DoPing()
        {
            KeepAliveCallback(false);
        }

        internal void DoPing(bool async)
        {
            if (async)
            {
                // Runs the callback off the caller's thread with state false; it still waits on
                // the writer lock if another ping is in progress.
                AsynchroniousInvoke.FireAndForget<bool>(new Action<bool>(this.KeepAliveCallback), false);
            }
            else
            {
                KeepAliveCallback(false);
            }
        }

        /// <summary>
        /// Calls the licenseerror function directly without taking SyncObject, so it can overlap a
        /// keepalive ping.
        /// </summary>
        internal void DoPingWithLicenseError()
        {
            if (ActivityLog.Enabled)
            {
                ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup, ActivityStatusEnum.GeneralInformation, "KeepAlive LicenseUpdate running");
            }

            DoPingWithFunction("licenseerror");

            if (ActivityLog.Enabled)
            {
                ActivityLog.LogActivityEvent(ActivityTypeEnum.Shutdown, ActivityStatusEnum.GeneralInformation, "KeepAlive LicenseUpdate processor ended");
            }
        }

        /// <summary>
        /// The success value from BootstrapAdministrationModule is discarded here.
        /// </summary>
        public void DoPingWithFunction(string functionName)
        {
            BootstrapAdministrationModule(functionName);
        }

        /// <summary>
        /// Guarded by IsDisposed. StopInternal removes the pending entry from the timer, except
        /// during shutdown, when it leaves the entry untouched.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (IsDisposed == false)
            {
                StopInternal();

                GC.SuppressFinalize(this); // Important for Singleton implementation
            }
        }

        public SingletonDisposeStrategyEnum DisposeStrategy
        {
            get { return SingletonDisposeStrategyEnum.NormalDispose; }
        }
    }
}
