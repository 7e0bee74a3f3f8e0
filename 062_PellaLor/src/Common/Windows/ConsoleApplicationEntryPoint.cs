using System;
using System.Runtime.InteropServices;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Resources;
using PellaLor.Common.Threading;
using PellaLor.Common.Windows.Controls;

namespace PellaLor.Common.Windows
{
  /// <summary>
  /// Other classes extends this class when implementing sub-process work.
  /// Extending e.g. is used in Utilities console application and Crash reporter.
  /// </summary>
  [ComVisible(false)]
  public abstract class ConsoleApplicationEntryPoint : IDisposable, IApplicationEntryPoint
  {
    /// <summary>
    /// This may start as null, in which case ApplicationName fills it in from GetApplicationName on
    /// first use.
    /// </summary>
    private string _applicationName;

    /// <summary>
    /// Returns the name of the application.
    /// </summary>
    /// <returns>Name of the application.</returns>
    protected abstract string GetApplicationName();
    /// <summary>
    /// Initializes the language resources of the application (loads the resource assemblies from third party language packs). 
    /// </summary>
    protected abstract void InitializeLanguageResources();

    /// <summary>
    /// Executes the console method.
    /// Reporting and other general purpose work not specific to domain should be done here.
    /// </summary>
    /// <param name="args">Command line arguments.</param>
    /// <returns>Returncode from process (0 for success, else for failure).</returns>
    protected abstract int ExecuteConsoleApplication(string[] args);

    /// <summary>
    /// Initializes a new instance of the ConsoleApplicationEntryPoint class.
    /// </summary>
    /// <param name="applicationName">Name of the application.</param>
    protected ConsoleApplicationEntryPoint(string applicationName)
    {
      _applicationName = applicationName;
      // This virtual call runs before the subclass constructor body, so an override must not rely
      // on the subclass's own fields.
      InitializeLanguageResources();
    }

    /// <summary>
    /// Gets or sets a value indicating whether the splash screen should be shown.
    /// </summary>
    /// <value><c>true</c> if the splash screen should be shown; otherwise, <c>false</c>.</value>
    public bool ShowSplashScreen
    {
      get
      {
        return _showSplashScreen;
      }
      set
      {
        _showSplashScreen = value;
      }
    } private bool _showSplashScreen;

    /// <summary>
    /// Gets ApplicationTypeEnum.ConsoleApplication
    /// </summary>
    public ApplicationTypeEnum ApplicationType
    {
      get { return ApplicationTypeEnum.ConsoleApplication; }
    }

    /// <summary>
    /// Gets or sets the language LCID to use for the application.
    /// </summary>
    /// <value>The language LCID.</value>
    public int LanguageID
    {
      get
      {
        return _languageID;
      }
      set
      {
        _languageID = value;
      }
    } private int _languageID = 2057;

    /// <summary>
    /// The name of the application.
    /// </summary>
    public string ApplicationName
    {
      get
      {
        if (_applicationName == null)
          _applicationName = GetApplicationName();
        return _applicationName;
      }
    }

    /// <summary>
    /// The main application entry point
    /// </summary>
    /// <param name="args">Command line arguments.</param>
    /// <returns>Returncode from process (0 for success, else for failure).</returns>
    public int Execute(string[] args)
    {
      try
      {
        if (ShowSplashScreen)
          SplashscreenForm.ShowSplashScreen();

        // An exception is written to the console and Execute then returns a non-zero code to
        // signal failure.
        return ExecuteConsoleApplication(args);
      }
      catch (Exception ex)
      {
        System.Console.WriteLine("An unhandled exception occurred");
        System.Console.WriteLine(ex.Message);
        System.Console.WriteLine(ex.StackTrace);
      }
      finally
      {
        if (ShowSplashScreen)
          SplashscreenForm.CloseForm();

        // Dispose runs on every exit path, and it only shuts down shared services when Started is
        // true.
        Dispose();
      }

      return 1;
    }

    /// <summary>
    /// Gets or sets a value indicating whether this <see cref="ConsoleApplicationEntryPoint"/> is started.
    /// </summary>
    /// <value><c>true</c> if started; otherwise, <c>false</c>.</value>
    public bool Started
    {
      get
      {
        return _started;
      }
      set
      {
        _started = value;
      }
    } private bool _started;

    #region IDisposable Members

    /// <summary>
    /// Dispose this object.
    /// </summary>
    public void Dispose()
    {
      //Only do somthing IF this WAS the startup-thread. Otherwise we don't do anything...
      if (Started)
      {
        // Setting the shutdown flag first makes the TaskTimer worker loop exit at its next check.
        Configuration.ShutdownFlag = true;

        Dispose(true);

        // The subclass cleanup runs first, then the shared singletons are disposed, then the
        // timer. Current returns null once the timer has been disposed.
        SingletonDisposer.Current.Dispose();

        if (TaskTimer.Current != null)
          TaskTimer.Current.Dispose();
      }

      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// override and dispose managed resources in this method
    /// </summary>
    /// <param name="disposing"></param>
    protected virtual void Dispose(bool disposing)
    {
    }
    #endregion
  }
}
