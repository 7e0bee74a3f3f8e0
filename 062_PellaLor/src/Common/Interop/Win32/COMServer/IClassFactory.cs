namespace PellaLor.Common.Interop.Win32.COMServer
{
  using System;
  using System.Runtime.InteropServices;

  /// <summary>
  /// The COM class factory interface (IClassFactory of ole32) through which COM has a local server create its objects.
  /// </summary>
  [ComImport]
  [Guid("00000001-0000-0000-C000-000000000046")]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  public interface IClassFactory
  {
    [PreserveSig]
    int CreateInstance(IntPtr outer, ref Guid interfaceID, out IntPtr instance);

    [PreserveSig]
    int LockServer([MarshalAs(UnmanagedType.Bool)] bool lockServer);
  }
}
