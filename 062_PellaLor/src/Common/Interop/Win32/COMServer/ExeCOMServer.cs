namespace PellaLor.Common.Interop.Win32.COMServer
{
  using System;
  using System.Runtime.InteropServices;
  using System.Threading;

  /// <summary>
  /// An out-of-process COM server (the LocalServer32 program that COM starts with -Embedding): it registers its class
  /// factory with COM and serves until no object it created and no lock of its clients is left, checked at an interval,
  /// or until it is shut down.
  /// </summary>
  /// <typeparam name="TCLASSFACTORY">The class factory of the server's objects</typeparam>
  public abstract class ExeCOMServer<TCLASSFACTORY>
    where TCLASSFACTORY : class
  {
    private const uint CLSCTX_LOCAL_SERVER = 0x4;
    private const uint REGCLS_MULTIPLEUSE = 0x1;
    private const uint REGCLS_SUSPENDED = 0x4;

    private static ExeCOMServer<TCLASSFACTORY> _instance;

    private readonly Guid _classID;
    private readonly TCLASSFACTORY _classFactory;
    private readonly int _shutdownCheckMillisecondsInterval;
    private readonly ManualResetEvent _shutdown = new ManualResetEvent(false);
    private int _lockCount;

    /// <summary>
    /// Initializes the server of the class; it becomes the <see cref="Instance"/> of its kind.
    /// </summary>
    protected ExeCOMServer(Guid classID, TCLASSFACTORY classFactory, int shutdownCheckMillisecondsInterval)
    {
      _classID = classID;
      _classFactory = classFactory;
      _shutdownCheckMillisecondsInterval = shutdownCheckMillisecondsInterval;
      _instance = this;
    }

    /// <summary>
    /// Gets the server of this process.
    /// </summary>
    public static ExeCOMServer<TCLASSFACTORY> Instance
    {
      get { return _instance; }
    }

    /// <summary>
    /// Registers the class factory with COM, serves until the server is no longer used or is shut down, and revokes it.
    /// </summary>
    public void Run()
    {
      Guid classID = _classID;
      uint cookie;
      Marshal.ThrowExceptionForHR(Win32Kernel.CoRegisterClassObject(ref classID, _classFactory, CLSCTX_LOCAL_SERVER, REGCLS_MULTIPLEUSE | REGCLS_SUSPENDED, out cookie));
      try
      {
        Marshal.ThrowExceptionForHR(Win32Kernel.CoResumeClassObjects());
        while (!_shutdown.WaitOne(_shutdownCheckMillisecondsInterval) && Thread.VolatileRead(ref _lockCount) != 0)
        {
        }
      }
      finally
      {
        Win32Kernel.CoRevokeClassObject(cookie);
      }
    }

    /// <summary>
    /// Ends <see cref="Run"/> whatever objects are still in use.
    /// </summary>
    public void ForceShutdown()
    {
      _shutdown.Set();
    }

    /// <summary>
    /// Counts an object or a client's lock that keeps the server running.
    /// </summary>
    internal void Lock()
    {
      Interlocked.Increment(ref _lockCount);
    }

    /// <summary>
    /// Releases what <see cref="Lock"/> counted.
    /// </summary>
    internal void Unlock()
    {
      Interlocked.Decrement(ref _lockCount);
    }
  }
}
