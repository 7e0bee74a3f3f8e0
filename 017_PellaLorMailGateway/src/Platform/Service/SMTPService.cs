using System;
using System.Reflection;
using System.Threading;
using System.Configuration.Install;
using System.ServiceProcess;

using PellaLor.Common;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Platform;
using PellaLor.Common.Platform.Service;

using PellaLor.MailGateway.Diagnostics;

namespace PellaLor.MailGateway.Platform.Service
{
  /// <summary>
  /// Summary description for SPAMFaceService
  /// </summary>
  public sealed class SMTPService : ServiceBaseEx, ISolutionService
  {
    private MailGatewayEngine _engine = null;

    /// <summary>
    /// Initializes the <see cref="SMTPService"/> class.
    /// </summary>
    static SMTPService()
    {
      // Hooked once per AppDomain in the static constructor, before any service instance exists.
      AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SMTPService"/> class.
    /// </summary>
    public SMTPService()
      : base(Assembly.GetExecutingAssembly().Location + ".config")
    {
      // The name comes from the whitelabel configuration and must match the ServiceName the
      // installer registers.
      this.ServiceName = WhitelabelConfiguration.SolutionServiceName;
      this.CanPauseAndContinue = false;
    }

    /// <summary>
    /// Startups the engine.
    /// </summary>
    private void EngineStartUp()
    {
      try
      {
        // Startup SMTP Engine
        _engine = new MailGatewayEngine();
        _engine.Start();
      }
      catch (Exception e)
      {
        // On startup failure the exception is logged as critical, then the service stops itself
        // after a 500 ms pause.
        MailGatewayExceptionLog.CreateLogger();

        if (ExceptionLog.Enabled)
        {
          ExceptionLog.Publish(e, ExceptionLevelEnum.Critical);
        }

        Thread.Sleep(500);
        ServiceHelper.StopService(WhitelabelConfiguration.SolutionServiceName);
      }
    }

    /// <summary>
    /// Override to start the application
    /// </summary>
    public override void StartApplication()
    {
      // The engine starts on its own thread, so the start request returns without waiting for it.
      Thread thread = new Thread(new ThreadStart(EngineStartUp));
      thread.Start();
      thread = null;
    }

    /// <summary>
    /// Override to stop the application
    /// </summary>
    public override void StopApplication()
    {
      if (_engine != null)
      {
        if (!this.IsInConsoleMode)
        {
          // Asks the service control manager for 120 s more to stop the engine. This is not
          // possible in console mode.
          this.RequestAdditionalTime(120000); // 120 Seconds
        }

        _engine.Stop();
        _engine.Dispose();
        _engine = null;
      }
    }

    /// <summary>
    /// Handles the UnhandledException event of the CurrentDomain control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="System.UnhandledExceptionEventArgs"/> instance containing the event data.</param>
    private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
      try
      {
        try
        {
          // A ThreadAbortException is only left unlogged. The finally block still exits the
          // process with code 1, as it does after any other unhandled exception or a failure while
          // logging.
          if (e != null && e.ExceptionObject != null &&
             e.ExceptionObject is System.Threading.ThreadAbortException)
          {
            return;
          }

          MailGatewayExceptionLog.CreateLogger();
          ExceptionLog.Publish(
            new SystemException(
            "Unhandled exception occured in PellaLor Mail Gateway. " +
            "Terminate: " + e.IsTerminating.ToString() +
            ", Sender: " + (sender == null ? String.Empty : sender.ToString()),
            e != null && e.ExceptionObject != null && e.ExceptionObject is Exception ?
            e.ExceptionObject as Exception : new Exception("EMPTY")),
            ExceptionLevelEnum.Fatal);
        }
          // ReSharper disable EmptyGeneralCatchClause
        catch
        { }
        // ReSharper restore EmptyGeneralCatchClause
      }
      finally
      {
        System.Environment.Exit(1);
      }
    }

    /// <summary>
    /// Same name as ServiceName, read from the whitelabel configuration.
    /// </summary>
    string ISolutionService.ServiceName
    {
      get { return WhitelabelConfiguration.SolutionServiceName; }
    }
  }
}
