/*
 * Declares the native shapes used to read assembly-cache data over COM interop: a sequentially
 * laid-out info struct and two IUnknown-based interfaces whose methods return raw HRESULT codes.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace PellaLor.Common.Reflection.GAC
{
  /// <summary>
  /// Sequential layout with the Unicode charset keeps field order and string encoding matching the
  /// native structure, so fields must not be reordered.
  /// </summary>
  [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
  internal struct AssemblyInfo
  {
    public int cbAssemblyInfo;
    public int assemblyFlags;
    public long assemblySizeInKB;

    /// <summary>
    /// Marshaled as a pointer to a null-terminated UTF-16 string, not as a fixed inline buffer.
    /// </summary>
    [MarshalAs(UnmanagedType.LPWStr)]
    public string currentAssemblyPath;

    public int cchBuf;
  }
  #region Native interfaces

  /// <summary>
  /// IInstallReferenceEnum interface
  /// </summary>
  [ComImport]
  [Guid("56b1a988-7c0c-4aa2-8639-c3eb5a90226f")]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  internal interface IInstallReferenceEnum
  {
    /// <summary>
    /// PreserveSig hands back the HRESULT as an int instead of throwing, so callers must check it.
    /// </summary>
    [PreserveSig]
    int GetNextInstallReferenceItem(
        out IInstallReferenceItem ppRefItem,
        int flags,
        IntPtr pvReserced);
  }

  /// <summary>
  /// IInstallReferenceItem interface
  /// </summary>
  [ComImport]
  [Guid("582dac66-e678-449f-aba6-6faaec8a9394")]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  internal interface IInstallReferenceItem
  {
    [PreserveSig]
    int GetReference(
        out IntPtr pRefData,
        int flags,
        IntPtr pvReserced);
  }

  #endregion Native interfaces
}
