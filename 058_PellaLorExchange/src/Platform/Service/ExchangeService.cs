/*
 * Hosts the Exchange engine as a Windows service. StartApplication creates and starts an
 * ExchangeEngine, and StopApplication stops it, disposes it and clears the field. If startup
 * fails, the error is logged as fatal and the service asks to be stopped by its configured name.
 * StartApplication then throws, because the engine is missing or not running. A process-wide
 * handler, attached once in the static constructor, logs unhandled exceptions and always ends the
 * process with exit code 1.
 */
using System;
using System.Reflection;
using System.Threading;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Platform;
using PellaLor.Common.Platform.Service;
using PellaLor.Exchange.Diagnostics;

namespace PellaLor.Exchange.Platform.Service
{
    /// <summary>
    /// Exchange service.
    /// </summary>
    public sealed class ExchangeService : ServiceBaseEx, ISolutionService
    {
        #region Private fields

        /// <summary>
        /// Exchange class instance.
        /// </summary>
        private ExchangeEngine _engine;

        #endregion

        #region Ctor

        /// <summary>
        /// Static ctor.
        /// </summary>
        static ExchangeService()
        {
            // Attaching the handler in the static constructor hooks it once per AppDomain, however
            // many service instances are created.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
        }

        /// <summary>
        /// Ctor.
        /// </summary>
        public ExchangeService()
            : base(Assembly.GetExecutingAssembly().Location + ".config")
        {
            //
            // Set service name to the solution service name
            //
            ServiceName = PellaLor.Common.WhitelabelConfiguration.SolutionServiceName;

            CanPauseAndContinue = false;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Startup Engine.
        /// </summary>
        private void EngineStartUp()
        {
            try
            {
                // If the constructor throws, _engine stays null. If Start throws, _engine keeps
                // the unstarted engine, and StartApplication detects this through IsRunning.
                _engine = new ExchangeEngine();
                _engine.Start();
            }
            catch (Exception e)
            {
                // The Exchange exception logger is created before the Enabled check so that the
                // fatal startup error can be published.
                ExchangeExceptionLog.CreateLogger();
                if (ExceptionLog.Enabled) ExceptionLog.Publish(e, ExceptionLevelEnum.Fatal);
                Thread.Sleep(500);
                // Stopping here does not end StartApplication's check: it still throws afterwards,
                // because the engine is null or not running.
                ServiceHelper.StopService(PellaLor.Common.WhitelabelConfiguration.SolutionServiceName);
            }
        }

        #endregion

        #region Implementation of ServiceBase

        /// <summary>
        /// Starts the engine.
        /// </summary>
        public override void StartApplication()
        {
            if (!IsInConsoleMode)
            {
                // Outside console mode, this asks the service controller for 600000 ms (ten
                // minutes) of extra start time, so a slow engine start is not treated as hung.
                RequestAdditionalTime(600000);
            }
            EngineStartUp();
            if (_engine == null || !_engine.IsRunning)
            {
                // Covers both cases: an engine constructor or Start call that threw, and an engine
                // that returned without running.
                throw new Exception("Failed to start");
            }
        }

        /// <summary>
        /// Stops the engine.
        /// </summary>
        public override void StopApplication()
        {
            if (_engine != null)
            {
                if (!IsInConsoleMode)
                {
                    // Asks for 90000 ms (90 seconds) of extra stop time, but only when running as
                    // a real service.
                    RequestAdditionalTime(90000);
                }
                _engine.Stop();
                _engine.Dispose();
                // Clearing the field makes a repeated StopApplication call skip the stop and
                // dispose.
                _engine = null;
            }
        }

        /// <summary>
        /// Triggered when an unhandeled exception occures.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                // A ThreadAbortException is not logged, but returning here still runs the finally
                // block, so the process exits anyway.
                if (e != null && e.ExceptionObject != null && e.ExceptionObject is System.Threading.ThreadAbortException) return;
                ExchangeExceptionLog.CreateLogger();
                // The original exception becomes the inner exception, with the terminating flag
                // and sender text in the message. A non-Exception object is replaced by a
                // placeholder exception.
                ExceptionLog.Publish(
                    new System.SystemException(
                        "Unhandled exception occured in PellaLor Exchange Module. Terminate: " + e.IsTerminating.ToString() +
                        ", Sender: " + (sender == null ? String.Empty : sender.ToString()),
                        (e != null && e.ExceptionObject != null && e.ExceptionObject is System.Exception)
                            ? e.ExceptionObject as System.Exception
                            : new System.Exception("EMPTY")), ExceptionLevelEnum.IntegrationError);
            }
            catch { }
            finally
            {
                // Runs on every path, including the thread-abort return and a failure inside
                // logging.
                System.Environment.Exit(1);
            }
        }

        /// <summary>
        /// Gets The name of the service.
        /// </summary>
        string ISolutionService.ServiceName
        {
            // Reads the configured solution name directly, which is the same value assigned to
            // ServiceName in the constructor.
            get { return PellaLor.Common.WhitelabelConfiguration.SolutionServiceName; }
        }
        #endregion
    }
}
