/*
 * Hosts the mail gateway's Engine inside a Windows service named "SYNENOR". StartApplication
 * returns at once and leaves the engine start to a background thread. If Start throws, that thread
 * logs the error and stops the service by name. StopApplication asks for extra shutdown time, then
 * stops and disposes the engine. A static AppDomain handler logs unhandled exceptions other than
 * ThreadAbortException, and in every case ends the process with exit code 1.
 */
#region

using System;
using System.ServiceProcess;
using System.Threading;

using PellaLor.Common.Diagnostics;
using PellaLor.Common.Platform.Service;
using PellaLor.Common.UserDirectory;
using PellaLor.SMTP.Diagnostics;

#endregion

namespace PellaLor.SMTP.Platform.Service
{
	/// <summary>
	/// Service class which is used to run the PellaLor mail gateway as a Windows Service.
	/// </summary>
	public sealed class SMTPService : ServiceBaseEx, ISolutionService
	{
		static SMTPService()
		{
			// Subscribing in the static constructor attaches the handler once, before any instance
			// starts the engine thread, so exceptions on that thread reach it too.
			AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
		}

		/// <summary>
		/// The service runs under the name its tools stop and restart it by.
		/// </summary>
		public SMTPService()
		{
			// Must match the name passed to StopService in EngineStartUp and the one returned by
			// ISolutionService.ServiceName.
			ServiceName = "SYNENOR";
		}

		#region Methods

		private void EngineStartUp()
		{
			// start the engine
			try
			{
				_engine = new Engine();
				_engine.Start();
			}
			catch (Exception e)
			{
				// Exceptions cannot be easily handled since most
				// plugins and other modules are not started
				SMTPExceptionLog.CreateLogger();
				// Publishing only when Enabled avoids writing to a logger that did not come up.
				if (ExceptionLog.Enabled)
				{
					ExceptionLog.Publish(e, ExceptionLevelEnum.Error);
				}
				// give the exception a little time to end its way
				Thread.Sleep(500);
				// cannot start the engine, stop the service
				ServiceHelper.StopService("SYNENOR");
			}
		}

		/// <summary>
		/// Starts the application.
		/// </summary>
		public override void StartApplication()
		{
			// Running the start on its own thread lets the service host get control back without
			// waiting for Engine.Start.
			Thread thread = new Thread(EngineStartUp);
			thread.Start();
			// Dropping the local reference has no effect on the running thread.
			thread = null;
		}

		/// <summary>
		/// Stops the application.
		/// </summary>
		public override void StopApplication()
		{
			if (_engine != null)
			{
				if (!IsInConsoleMode)
				{
					// Asks the service controller for 300000 ms, that is five minutes, of extra
					// stop time; a console run has no controller to ask.
					RequestAdditionalTime(300000);
				}

				// Stop comes before Dispose, and the field is then cleared so a second
				// StopApplication call skips this block.
				_engine.Stop();

				_engine.Dispose();
				_engine = null;
			}
		}

		private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			// Whatever happens in the try, including the early return for ThreadAbortException and
			// any failure while logging, the finally block still exits the process with code 1.
			try
			{
				// if this application exit command is sent by the framework
				// then do not log this
				if (e != null)
				{
					// if the exception is an object of type thread abort exception and this application has programmatically abort this thread
					// then do not log this exception
					if (e.ExceptionObject != null && e.ExceptionObject is System.Threading.ThreadAbortException)
					{
						// Do Nothing...
						return;
					}
				}

				SMTPExceptionLog.CreateLogger();
				// The original exception becomes the inner exception of a SystemException that
				// records IsTerminating and the sender; an object that is not an Exception is
				// replaced by a placeholder exception.
				ExceptionLog.Publish(
			new System.SystemException("Unhandled exception occured in PellaLor Mail Gateway. Terminate: " + e.IsTerminating.ToString() + ", Sender: " + (sender == null ? String.Empty : sender.ToString()),
							e.ExceptionObject == null ? new Exception("EMPTY") : e.ExceptionObject is Exception ? e.ExceptionObject as Exception : new Exception("EMPTY")), ExceptionLevelEnum.Fatal);
			}
			catch { }
			finally
			{
				// once a exception gets up the service has to be restarted. Most probable that the logging is not working...
				// or something else else unexpected happened and thus the service has to be restarted...
				Environment.Exit(1);
			}
		}

		#endregion

		#region Properties

		string ISolutionService.ServiceName
		{
			// The same name the constructor assigns, returned through the explicit interface
			// member.
			get { return "SYNENOR"; }
		}

		#endregion

		#region Fields

		/// <summary>
		/// Written by the start thread and cleared by StopApplication; null means there is no
		/// engine to stop.
		/// </summary>
		private IEngine _engine = null;

		#endregion
	}
}
