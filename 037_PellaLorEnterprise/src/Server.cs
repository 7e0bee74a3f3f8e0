/*
 * Runs PellaLor as a Windows service that builds an Engine on a background thread and plugs into
 * it directory, mail server and user group components named in the application settings. OnStart
 * can first kill other processes with the same name, then starts the thread that loads each
 * component by reflection from DLLs beside the executable, hands them to the engine and starts it.
 * Any startup failure is logged and stops the service. OnStop and OnShutdown both tear the engine
 * down through the same method, and a static handler logs unhandled exceptions for the whole
 * AppDomain.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.ServiceProcess;
using System.Configuration.Install;
using System.Configuration;
using System.Reflection;
using System.IO;
using System.Threading;
using System.Security.Principal;

using PellaLor.Enterprise;
using PellaLor.Enterprise.Diagnostics;
using PellaLor.Enterprise.Tools.Service;
using PellaLor.Enterprise.UserDirectory;
using PellaLor.Enterprise.MailServer;

namespace PellaLor.Enterprise
{
	/// <summary>
	/// Service host that owns the engine for the whole service lifetime.
	/// </summary>
	public class Server : ServiceBase
	{
        /// <summary>
        /// ServiceBase.Run blocks until the service stops, so the process lives as long as the
        /// service does.
        /// </summary>
        private static void Main()
		{
            ServiceBase[] ServicesToRun = new ServiceBase[] { new Server() };
			ServiceBase.Run(ServicesToRun);
		}
		#region Class Members

		// Required designer variable.
		private System.ComponentModel.Container components = null;

        /// <summary>
        /// Set only by EngineStartUp and cleared by EngineShutdown, so null means no engine is
        /// running or startup has not got that far.
        /// </summary>
        private Engine _engine = null;

        /// <summary>
        /// True unless the first start argument is "nopcheck"; it controls the duplicate process
        /// check in OnStart.
        /// </summary>
        private bool _check = true;

        #endregion

		#region Constructors



		public Server()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
            // Registered once per instance; the handler is static, so it logs exceptions from
            // every thread in the AppDomain, including the startup thread.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(Server.CurrentDomain_UnhandledException);
		}

		#endregion

		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			// 
			// Server
			// 
			this.ServiceName = "PellaLor";
			this.CanPauseAndContinue = false;

		}
        #endregion
        #region Disposal

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// components is only created by designer code, so here it is normally null and only
			// the base disposal runs.
			if( disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}
		#endregion
        #region Private methods

        /// <summary>
        /// Runs on its own thread; any exception reaching the outer catch is logged and the service
        /// is stopped.
        /// </summary>
        private void EngineStartUp()
        {
            try
            {

                _engine = new Engine();

                // When the engine reports InLimbo, no components are loaded and the engine is
                // neither initialized nor started, yet the service keeps running.
                if (!_engine.InLimbo)
                {
                    #region Get Objects
                    IMailServerFactory _mailServerFactory = null;
                    IMailServer _mailServer = null;
                    IUserDirectory _userDirectory = null;
                    IGroupDirectory _groupDirectory = null;
                    IDomainDirectory _domainDirectory = null;
                    IExchangeDirectory _exchangeDirectory = null;
                    IUserGroup _userGroup = null;


                    // Each setting holds "TypeName,AssemblyName"; a missing setting gives null and
                    // Split then throws, which is handled like any other load failure.
                    string _sDomain = ConfigurationSettings.AppSettings.Get("DomainDirectory");
                    string _sGroup = ConfigurationSettings.AppSettings.Get("GroupDirectory");
                    string _sUser = ConfigurationSettings.AppSettings.Get("UserDirectory");
                    string _sExchange = ConfigurationSettings.AppSettings.Get("ExchangeDirectory");
                    string _sFactory = ConfigurationSettings.AppSettings.Get("MailServerFactory");
                    string _sUserGroup = ConfigurationSettings.AppSettings.Get("UserGroup");

                    // Plug-in DLLs are resolved against the folder of the running executable, not
                    // the working directory.
                    string _path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

                    string[] _parts;
                    Assembly _DLL;
                    object _instance;

                    try
                    {
                        // For example "A.UserDir,Dirs" loads Dirs.dll from that folder and creates
                        // A.UserDir, matching the type name without regard to case; a value
                        // without a comma makes _parts[1] throw.
                        _parts = _sUser.Split(',');
                        _DLL = Assembly.LoadFrom(Path.Combine(_path, _parts[1] + ".dll"));
                        _instance = _DLL.CreateInstance(_parts[0], true);
                        _userDirectory = (IUserDirectory)_instance;
                        // One object must implement all four directory interfaces; any cast that
                        // fails throws InvalidCastException and aborts startup.
                        _groupDirectory = (IGroupDirectory)_instance;
                        _domainDirectory = (IDomainDirectory)_instance;
                        _exchangeDirectory = (IExchangeDirectory)_instance;
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.Publish(new Exception("PellaLor failed to start", ex), EXCEPTION_LOG_LEVEL.LOCALFILE);
                        // Each inner catch logs the failure and rethrows it, so the outer catch
                        // logs it again and stops the service.
                        throw ex;
                    }

                    try
                    {
                        _parts = _sFactory.Split(',');
                        _DLL = Assembly.LoadFrom(Path.Combine(_path, _parts[1] + ".dll"));
                        // The factory is only used to obtain the mail server instance; if the type
                        // is not found CreateInstance returns null and reading MailServerInstance
                        // throws.
                        _mailServerFactory = (IMailServerFactory)_DLL.CreateInstance(_parts[0], true);
                        _mailServer = _mailServerFactory.MailServerInstance;
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.Publish(new Exception("PellaLor failed to start", ex), EXCEPTION_LOG_LEVEL.LOCALFILE);
                        throw ex;
                    }

                    try
                    {
                        _parts = _sUserGroup.Split(',');
                        _DLL = Assembly.LoadFrom(Path.Combine(_path, _parts[1] + ".dll"));
                        // Unlike the cast to the factory, a null instance here is not used at
                        // once, so a missing type passes through as a null user group.
                        _userGroup = (IUserGroup)_DLL.CreateInstance(_parts[0], true);
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.Publish(new Exception("PellaLor failed to start", ex), EXCEPTION_LOG_LEVEL.LOCALFILE);
                        throw ex;
                    }
                    #endregion

                    // All components are passed by reference and must be loaded before Start,
                    // which runs only after initialization.
                    _engine.Intitialize(ref _mailServer, ref _userDirectory, ref _groupDirectory, ref _domainDirectory, ref _exchangeDirectory, ref _userGroup);

                    try
                    {
                        _engine.Start();
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.Publish(new Exception("PellaLor failed to start", ex), EXCEPTION_LOG_LEVEL.LOCALFILE);
                        throw ex;
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached for any startup failure, including the rethrown ones, and ends with a
                // request to stop this service.
                ExceptionManager.Publish(ex, EXCEPTION_LOG_LEVEL.LOCALFILE);
                ActivityLog.LogActivityEvent(ACTIVITY_TYPE.adUnspecified,
                    STATUS_TYPE.adError,
                    "Critical error detected in RunOnce module - stopping PellaLor service");

                ServiceHelper.StopPellaLorService();
            }
        }

        private void EngineShutdown()
        {
            // The null check lets OnStop and OnShutdown both call this without stopping or
            // disposing the engine twice.
            if (_engine != null)
            {
                _engine.Stop();
                _engine.Dispose();
                _engine = null;
            }
        }

        #endregion

        #region Private events

        /// <summary>
        /// Does the optional duplicate process check, then returns without waiting for the engine
        /// to load.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            bool _bWasStarted = true;
            bool _isStarted = _bWasStarted;
            if (_isStarted)
            {

                _check = true;
                if (args != null)
                {
                    if (args.Length > 0)
                    {   
                        // Only the first argument is inspected, after trimming, and the match is
                        // case sensitive.
                        if (args[0].Trim() == "nopcheck")
                        {
                            _check = false;
                        }
                    }
                }

               if (_check)
                {
                    try
                    {
                        Process _currentProcess = Process.GetCurrentProcess();
                        Process[] _processesByName = Process.GetProcessesByName(_currentProcess.ProcessName);

                        // two instances
                        if (_processesByName.Length > 1)
                        {
                            // Every other process with this process name is killed, with failures
                            // to kill or wait ignored.
                            foreach (Process p in _processesByName)
                            {
                                if (p.Id != _currentProcess.Id)
                                {
                                    try
                                    {
                                        p.Kill();
                                        // Waits at most five seconds per process, so a slow exit
                                        // can still leave it listed in the recount.
                                        p.WaitForExit(5000);
                                    }
                                    catch {}
                                }
                            }

                            // Processes are listed again because the earlier array does not
                            // reflect the kills.
                            _processesByName = Process.GetProcessesByName(_currentProcess.ProcessName);

                            if (_processesByName.Length > 1)
                                throw new ApplicationException("Application is already running, or trying to shut down. Try again later");
                        }
                    }
                    catch (Exception)
                    {
                        // Any exception in the check, including the one thrown just above, ends as
                        // this published message and startup continues.
                        ExceptionManager.PublishMessage("PellaLor failed to aquire process information. Add \"nopcheck\" to the service statup parameters.");
                    }
                }
                


                // EngineStartUp runs on a named thread so the service controller gets control back
                // while plug-ins load.
                Thread thInit = new Thread(new ThreadStart(EngineStartUp));

                thInit.Name = "Server :: EngineStartUp";
                thInit.Start();
                base.OnStart(args);
            }
        }

        protected override void OnStop()
		{
            EngineShutdown();
            base.OnStop();
            // Collects and runs pending finalizers so objects released by the engine are finalized
            // before the service stops.
            GC.Collect();
            GC.WaitForPendingFinalizers();
		}

        protected override void OnShutdown()
        {
            // A system shutdown takes the same teardown path as a normal stop.
            EngineShutdown();
            base.OnShutdown();
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        private void CurrentDomain_ProcessExit(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// ThreadAbortException is skipped; everything else is logged with whether the runtime is
        /// terminating and the sender.
        /// </summary>
        public static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            //if ThreadAbortException no logging
            if (e != null && e.ExceptionObject != null && e.ExceptionObject is System.Threading.ThreadAbortException)
            {
                return;
            }

            ExceptionManager.Publish(new SystemException("Unhandled exception occured. Terminate: " + e.IsTerminating.ToString()
                                + ", Sender: " + (sender == null ? "" : sender.ToString())
                                , e.ExceptionObject is Exception ? e.ExceptionObject as Exception : new Exception(e.ExceptionObject == null ? "EMPTY" : e.ExceptionObject.ToString()
                                )), EXCEPTION_LOG_LEVEL.LOCALFILE);
        }

        #endregion


    }
}
