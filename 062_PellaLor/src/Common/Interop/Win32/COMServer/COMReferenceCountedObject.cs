namespace PellaLor.Common.Interop.Win32.COMServer
{
  using System;
  using System.Runtime.InteropServices;

  /// <summary>
  /// Base of a COM server's objects: each one keeps its server (<see cref="ExeCOMServer{TCLASSFACTORY}"/>) running until
  /// it is disposed or collected.
  /// </summary>
  /// <typeparam name="TCLASSFACTORY">The class factory of the server that created the object</typeparam>
  public abstract class COMReferenceCountedObject<TCLASSFACTORY> : IDisposable
    where TCLASSFACTORY : class
  {
    private readonly ExeCOMServer<TCLASSFACTORY> _server;
    private bool _disposed;

    protected COMReferenceCountedObject()
    {
      // Null where the object is made outside a server (e.g. registered); nothing is counted then.
      _server = ExeCOMServer<TCLASSFACTORY>.Instance;
      if (_server != null)
      {
        _server.Lock();
      }
    }

    ~COMReferenceCountedObject()
    {
      Dispose(false);
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Releases the object's count on its server, once.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      if (!_disposed)
      {
        _disposed = true;
        if (_server != null)
        {
          _server.Unlock();
        }
      }
    }
  }
}
