namespace PellaLor.Common.Interop.Win32.COMServer
{
  using System;
  using System.Runtime.InteropServices;

  /// <summary>
  /// The class factory of a COM server's objects: it creates an object for each client that asks COM for the class and
  /// counts the clients' locks on the server.
  /// </summary>
  /// <typeparam name="TOBJECT">The COM object it creates</typeparam>
  /// <typeparam name="TCLASSFACTORY">The factory itself, the kind of its <see cref="ExeCOMServer{TCLASSFACTORY}"/></typeparam>
  public abstract class COMServerClassFactory<TOBJECT, TCLASSFACTORY> : IClassFactory
    where TOBJECT : new()
    where TCLASSFACTORY : class
  {
    private const int CLASS_E_NOAGGREGATION = unchecked((int)0x80040110);

    private readonly Guid _classID;

    /// <summary>
    /// Initializes the factory of the class with the given CLSID.
    /// </summary>
    protected COMServerClassFactory(string classID)
    {
      _classID = new Guid(classID);
    }

    /// <summary>
    /// Creates an object and hands out the asked interface of it; objects are not aggregated.
    /// </summary>
    public int CreateInstance(IntPtr outer, ref Guid interfaceID, out IntPtr instance)
    {
      instance = IntPtr.Zero;
      if (outer != IntPtr.Zero)
      {
        return CLASS_E_NOAGGREGATION;
      }

      IntPtr unknown = Marshal.GetIUnknownForObject(new TOBJECT());
      try
      {
        return Marshal.QueryInterface(unknown, ref interfaceID, out instance);
      }
      finally
      {
        Marshal.Release(unknown);
      }
    }

    /// <summary>
    /// A client's lock keeps the server running without an object.
    /// </summary>
    public int LockServer(bool lockServer)
    {
      if (lockServer)
      {
        ExeCOMServer<TCLASSFACTORY>.Instance.Lock();
      }
      else
      {
        ExeCOMServer<TCLASSFACTORY>.Instance.Unlock();
      }
      return 0;
    }
  }
}
