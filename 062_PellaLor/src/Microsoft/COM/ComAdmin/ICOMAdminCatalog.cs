/*
 * Managed binding to the root interface of the COM+ administration catalog. It is used to read
 * collections, install, export and control applications and components, and back up or restore the
 * catalog. Because the interface is imported and dual, its members are called through the COM
 * vtable in declaration order. Reordering, removing or inserting a member therefore shifts every
 * later slot, while DispId matters only for late-bound calls. Because the methods do not preserve
 * signatures, a failing call surfaces as a COMException. Collections come back as IDispatch
 * objects that can be cast to ICatalogCollection.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.COM.ComAdmin
{
    /// <summary>
    /// The GUID is the interface identifier the runtime requests through QueryInterface, so it must
    /// match the COM interface exactly.
    /// </summary>
    [ComImport, Guid("DD662187-DFC2-11D1-A2CF-00805FC79235"), TypeLibType(TypeLibTypeFlags.FDual|TypeLibTypeFlags.FDispatchable), ComVisible(false)]
    public interface ICOMAdminCatalog
    {
        // Retrieval Methods
        [DispId(1), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)][return: MarshalAs(UnmanagedType.IDispatch)]
        object GetCollection([MarshalAs(UnmanagedType.BStr), In] string bstrCollName);
        /// <summary>
        /// Connect takes a machine name and returns the root collection of that machine's catalog.
        /// </summary>
        [DispId(2), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)][return: MarshalAs(UnmanagedType.IDispatch)]
        object Connect([MarshalAs(UnmanagedType.BStr), In] string bstrConnectString);
        /// <summary>
        /// GetCollectionByQuery narrows a named collection to the objects whose keys are listed in
        /// aQuery, which is passed by ref as a SAFEARRAY of VARIANTs.
        /// </summary>
        [DispId(5), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)][return: MarshalAs(UnmanagedType.IDispatch)]
        object GetCollectionByQuery([MarshalAs(UnmanagedType.BStr), In] string bstrCollName, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_VARIANT), In] ref object[] aQuery);

        // Methods to manipulate Application
        [DispId(6), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void ImportComponent([MarshalAs(UnmanagedType.BStr), In] string bstrApplIdOrName, [MarshalAs(UnmanagedType.BStr), In] string bstrCLSIDOrProgId);
        /// <summary>
        /// InstallComponent registers a component into the application from its DLL, type library
        /// and proxy-stub DLL. ImportComponent, by contrast, adds a component that is already
        /// registered, by CLSID or ProgID.
        /// </summary>
        [DispId(7), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void InstallComponent([MarshalAs(UnmanagedType.BStr), In] string bstrApplIdOrName, [MarshalAs(UnmanagedType.BStr), In] string bstrDLL, [MarshalAs(UnmanagedType.BStr), In] string bstrTLB, [MarshalAs(UnmanagedType.BStr), In] string bstrPSDLL);
        /// <summary>
        /// ShutdownApplication stops the named application's running process; bstrApplIdOrName
        /// accepts either an application ID or a name.
        /// </summary>
        [DispId(8), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void ShutdownApplication([MarshalAs(UnmanagedType.BStr), In] string bstrApplIdOrName);
        /// <summary>
        /// ExportApplication writes the named application to bstrApplicationFile, and lOptions
        /// carries export flags.
        /// </summary>
        [DispId(9), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void ExportApplication([MarshalAs(UnmanagedType.BStr), In] string bstrApplIdOrName, [MarshalAs(UnmanagedType.BStr), In] string bstrApplicationFile, [In] int lOptions);
        /// <summary>
        /// Every parameter after the file is optional and defaults to null or 0, so a caller can
        /// pass only the file to install with the default destination and identity.
        /// </summary>
        [DispId(10), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void InstallApplication([MarshalAs(UnmanagedType.BStr), In] string bstrApplicationFile, [MarshalAs(UnmanagedType.BStr), In, Optional, DefaultParameterValue(null)] string bstrDestinationDirectory, [In, Optional] int lOptions, [MarshalAs(UnmanagedType.BStr), In, Optional, DefaultParameterValue(null)] string bstrUserId, [MarshalAs(UnmanagedType.BStr), In, Optional, DefaultParameterValue(null)] string bstrPassword, [MarshalAs(UnmanagedType.BStr), In, Optional, DefaultParameterValue(null)] string bstrRSN);

        // Routing related methods
        [DispId(11), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void StopRouter();
        /// <summary>
        /// RefreshRouter sits between StopRouter and StartRouter here; keep this order, since it
        /// fixes their vtable slots.
        /// </summary>
        [DispId(12), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void RefreshRouter();
        [DispId(13), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void StartRouter();

        // Reserved for future use
        [DispId(14), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Reserved1();
        /// <summary>
        /// Reserved1 and Reserved2 must stay, because they hold two vtable slots that the later
        /// members depend on.
        /// </summary>
        [DispId(15), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Reserved2();

        // Enable Installation of multiple COM Components at one
        [DispId(16), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void InstallMultipleComponents([MarshalAs(UnmanagedType.BStr), In] string bstrApplIdOrName, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_VARIANT), In] ref object[] varFileNames, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_VARIANT), In] ref object[] varCLSIDS);
        /// <summary>
        /// GetMultipleComponentsInfo takes file names in and returns parallel arrays of CLSIDs,
        /// class names, and file and component flags through out parameters.
        /// </summary>
        [DispId(17), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void GetMultipleComponentsInfo([MarshalAs(UnmanagedType.BStr), In] string bstrApplIdOrName, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_VARIANT), In] ref object[] varFileNames, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_VARIANT)] out object[] varCLSIDS, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_VARIANT)] out object[] varClassNames, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_VARIANT)] out object[] varFileFlags, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_VARIANT)] out object[] varComponentFlags);

        // Add cache refresh method
        [DispId(18), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void RefreshComponents();

        // Methods for backing up and restoring of COM+ catalog contents
        [DispId(19), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void BackupREGDB([MarshalAs(UnmanagedType.BStr), In] string bstrBackupFilePath);
        /// <summary>
        /// RestoreREGDB replaces the catalog with the contents of a file that BackupREGDB produced.
        /// </summary>
        [DispId(20), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void RestoreREGDB([MarshalAs(UnmanagedType.BStr), In] string bstrBackupFilePath);

        // Utility Methods
        [DispId(21), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void QueryApplicationFile([MarshalAs(UnmanagedType.BStr), In] string bstrApplicationFile, [MarshalAs(UnmanagedType.BStr)] out string bstrApplicationName, [MarshalAs(UnmanagedType.BStr)] out string bstrApplicationDescription, out bool bHasUsers, out bool bIsProxy, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_VARIANT)] out object[] varFileNames);

        /// <summary>
        /// StartApplication is the counterpart of ShutdownApplication and takes the same kind of ID
        /// or name.
        /// </summary>
        [DispId(22), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void StartApplication([MarshalAs(UnmanagedType.BStr), In] string bstrApplIdOrName);

        // Check for the availibility of a service
        [DispId(23), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        int ServiceCheck([In] int lService);

        // Methods for Installing Multiple Events at one
        [DispId(24), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void InstallMultipleEventClasses([MarshalAs(UnmanagedType.BStr), In] string bstrApplIdOrName, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_VARIANT), In] ref object[] varFileNames, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_VARIANT), In] ref object[] varCLSIDS);
        /// <summary>
        /// InstallEventClass takes the same DLL, type library and proxy-stub parameters as
        /// InstallComponent, but installs an event class.
        /// </summary>
        [DispId(25), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void InstallEventClass([MarshalAs(UnmanagedType.BStr), In] string bstrApplIdOrName, [MarshalAs(UnmanagedType.BStr), In] string bstrDLL, [MarshalAs(UnmanagedType.BStr), In] string bstrTLB, [MarshalAs(UnmanagedType.BStr), In] string bstrPSDLL);
        /// <summary>
        /// For one interface ID, GetEventClassesForIID returns parallel arrays of the event
        /// classes' CLSIDs, ProgIDs and descriptions.
        /// </summary>
        [DispId(26), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void GetEventClassesForIID([MarshalAs(UnmanagedType.BStr), In] string bstrIID, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_VARIANT)] out object[] varCLSIDS, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_VARIANT)] out object[] varProgIDs, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_VARIANT)] out object[] varDescriptions);
    }
}
