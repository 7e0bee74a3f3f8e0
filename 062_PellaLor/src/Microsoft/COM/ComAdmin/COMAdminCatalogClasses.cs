/*
 * Maps the COM+ administration catalog into .NET: three COM classes, each bound to a CLSID, plus
 * sets of integer constants that their calls take or report. Every member is an extern
 * InternalCall with no managed body. The runtime forwards each call to the COM object and throws a
 * failing HRESULT as an exception instead of returning it. The catalog class hands out collections
 * by name as IDispatch objects. A collection is filled from the catalog, yields catalog objects by
 * index or by enumeration, and writes edits back through SaveChanges, while each object exposes
 * its settings through a named Value property and a Key.
 */
namespace Microsoft.COM.ComAdmin {
    
    
    /// <summary>
    /// Because of ComImport and this Guid, new COMAdminCatalogClass() asks COM to create the object
    /// registered under that CLSID, and throws a COMException if no such class is registered on the
    /// machine. TypeLibType 2 is the FCanCreate flag. ClassInterfaceType.None means no extra class
    /// interface is generated, and ComVisible(false) keeps the type from being exported back to
    /// COM.
    /// </summary>
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.TypeLibType(((short)(2)))]
    [System.Runtime.InteropServices.ComVisible(false)]
    [System.Runtime.InteropServices.Guid("F618C514-DFB8-11D1-A2CF-00805FC79235")]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class COMAdminCatalogClass : COMAdminCatalog, ICOMAdminCatalog {
        
        /// <summary>
        /// Only the collection name crosses, as a BSTR. The result is typed object because it is
        /// marshalled as IDispatch, so the caller casts it before use. A collection obtained this
        /// way holds nothing until Populate, PopulateByKey or PopulateByQuery is called on it.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(1)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.IDispatch)]
        public virtual extern object GetCollection([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] [System.Runtime.InteropServices.In()] string bstrCollName) ;
        
        /// <summary>
        /// Takes one connect string as a BSTR and, like GetCollection, returns an IDispatch object
        /// that the caller must cast; what the string selects is decided by COM, not by this
        /// declaration.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(2)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.IDispatch)]
        public virtual extern object Connect([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] [System.Runtime.InteropServices.In()] string bstrConnectString) ;
        
        /// <summary>
        /// aQuery is marshalled as a SAFEARRAY of VARIANTs, one per managed element, and the In
        /// attribute on this ref parameter limits marshalling to the inbound direction. The DispId
        /// on each member is the number IDispatch callers use to reach it, so it must agree with
        /// the COM type's own numbering even where the ids skip, as from 2 to 5 here.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(5)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.IDispatch)]
        public virtual extern object GetCollectionByQuery([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] [System.Runtime.InteropServices.In()] string bstrCollName, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.SafeArray, SafeArraySubType=System.Runtime.InteropServices.VarEnum.VT_VARIANT)] [System.Runtime.InteropServices.In()] ref object[] aQuery) ;
        
        /// <summary>
        /// Both arguments are plain BSTRs. A null string crosses as a null BSTR pointer, not as an
        /// empty string, so passing null and passing "" are not the same call.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(6)]
        public virtual extern void ImportComponent([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] [System.Runtime.InteropServices.In()] string bstrApplIdOrName, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] [System.Runtime.InteropServices.In()] string bstrCLSIDOrProgId) ;
        
        /// <summary>
        /// The four strings travel in the declared order: application first, then the three file
        /// paths. Swapping two of them still compiles, since all four are strings, so call sites
        /// must keep this order.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(7)]
        public virtual extern void InstallComponent([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] [System.Runtime.InteropServices.In()] string bstrApplIdOrName, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] [System.Runtime.InteropServices.In()] string bstrDLL, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] [System.Runtime.InteropServices.In()] string bstrTLB, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] [System.Runtime.InteropServices.In()] string bstrPSDLL) ;
        
        /// <summary>
        /// Takes only the application id or name and returns nothing, so the call finishing without
        /// an exception is the only sign of success.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(8)]
        public virtual extern void ShutdownApplication([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] [System.Runtime.InteropServices.In()] string bstrApplIdOrName) ;
        
        /// <summary>
        /// lOptions is a raw int. None of the enums in this file is declared for it, so its bits
        /// come from the caller's own constants.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(9)]
        public virtual extern void ExportApplication([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] [System.Runtime.InteropServices.In()] string bstrApplIdOrName, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] [System.Runtime.InteropServices.In()] string bstrApplicationFile, [System.Runtime.InteropServices.In()] int lOptions) ;
        
        /// <summary>
        /// The five Optional parameters may be left out of a C# call; an omitted string then
        /// arrives as null and the omitted int as 0. Because bstrUserId and bstrPassword are
        /// adjacent strings, named arguments keep the two from being swapped unnoticed.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(10)]
        public virtual extern void InstallApplication([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] [System.Runtime.InteropServices.In()] string bstrApplicationFile, [System.Runtime.InteropServices.Optional()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] [System.Runtime.InteropServices.In()] string bstrDestinationDirectory, [System.Runtime.InteropServices.Optional()] [System.Runtime.InteropServices.In()] int lOptions, [System.Runtime.InteropServices.Optional()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] [System.Runtime.InteropServices.In()] string bstrUserId, [System.Runtime.InteropServices.Optional()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] [System.Runtime.InteropServices.In()] string bstrPassword, [System.Runtime.InteropServices.Optional()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] [System.Runtime.InteropServices.In()] string bstrRSN) ;
        
        /// <summary>
        /// The three router calls take no arguments and return nothing, so success is silent and a
        /// failure shows only as the exception raised from the HRESULT.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(11)]
        public virtual extern void StopRouter() ;
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(12)]
        public virtual extern void RefreshRouter() ;
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(13)]
        public virtual extern void StartRouter() ;
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(14)]
        public virtual extern void Reserved1() ;
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(15)]
        public virtual extern void Reserved2() ;
        
        /// <summary>
        /// varFileNames and varCLSIDS are two separate in-only SAFEARRAYs of VARIANTs. The
        /// declaration does not tie their lengths together, so how their entries pair up is left to
        /// COM.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(16)]
        public virtual extern void InstallMultipleComponents([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] [System.Runtime.InteropServices.In()] string bstrApplIdOrName, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.SafeArray, SafeArraySubType=System.Runtime.InteropServices.VarEnum.VT_VARIANT)] [System.Runtime.InteropServices.In()] ref object[] varFileNames, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.SafeArray, SafeArraySubType=System.Runtime.InteropServices.VarEnum.VT_VARIANT)] [System.Runtime.InteropServices.In()] ref object[] varCLSIDS) ;
        
        /// <summary>
        /// One array goes in and four come out. Each out array is built by COM and handed back as a
        /// new managed object[], so the caller passes unassigned variables with out. The
        /// varFileFlags and varComponentFlags names match COMAdminFileFlags and
        /// COMAdminComponentFlags below, whose single-bit values are tested with a bitwise AND
        /// after casting an element to int.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(17)]
        public virtual extern void GetMultipleComponentsInfo([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] [System.Runtime.InteropServices.In()] string bstrApplIdOrName, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.SafeArray, SafeArraySubType=System.Runtime.InteropServices.VarEnum.VT_VARIANT)] [System.Runtime.InteropServices.In()] ref object[] varFileNames, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.SafeArray, SafeArraySubType=System.Runtime.InteropServices.VarEnum.VT_VARIANT)] out object[] varCLSIDS, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.SafeArray, SafeArraySubType=System.Runtime.InteropServices.VarEnum.VT_VARIANT)] out object[] varClassNames, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.SafeArray, SafeArraySubType=System.Runtime.InteropServices.VarEnum.VT_VARIANT)] out object[] varFileFlags, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.SafeArray, SafeArraySubType=System.Runtime.InteropServices.VarEnum.VT_VARIANT)] out object[] varComponentFlags) ;
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(18)]
        public virtual extern void RefreshComponents() ;
        
        /// <summary>
        /// BackupREGDB and RestoreREGDB each take a single file path as a BSTR and return nothing.
        /// A relative path is passed on unchanged, so how it is resolved is up to COM.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(19)]
        public virtual extern void BackupREGDB([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] [System.Runtime.InteropServices.In()] string bstrBackupFilePath) ;
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(20)]
        public virtual extern void RestoreREGDB([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] [System.Runtime.InteropServices.In()] string bstrBackupFilePath) ;
        
        /// <summary>
        /// Every result comes back through out parameters: two BSTR strings, two bools and a
        /// SAFEARRAY. In COM interop a bool defaults to a two-byte VARIANT_BOOL, which the
        /// marshaller converts, so callers see ordinary true or false.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(21)]
        public virtual extern void QueryApplicationFile([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] [System.Runtime.InteropServices.In()] string bstrApplicationFile, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] out string bstrApplicationName, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] out string bstrApplicationDescription, out bool bHasUsers, out bool bIsProxy, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.SafeArray, SafeArraySubType=System.Runtime.InteropServices.VarEnum.VT_VARIANT)] out object[] varFileNames) ;
        
        /// <summary>
        /// Like ShutdownApplication it takes only the application id or name and returns nothing,
        /// so returning without an exception is the only signal of success.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(22)]
        public virtual extern void StartApplication([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] [System.Runtime.InteropServices.In()] string bstrApplIdOrName) ;
        
        /// <summary>
        /// The int result is the COM method's retval, moved into the return value because the
        /// HRESULT is hidden. lService and the result are plain ints, and COMAdminServiceOptions
        /// and COMAdminServiceStatusOptions are not named in this signature, so using those enums
        /// needs an explicit cast in each direction.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(23)]
        public virtual extern int ServiceCheck([System.Runtime.InteropServices.In()] int lService) ;
        
        /// <summary>
        /// Same argument shape as InstallMultipleComponents: an application id or name, then two
        /// in-only SAFEARRAYs of VARIANTs.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(24)]
        public virtual extern void InstallMultipleEventClasses([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] [System.Runtime.InteropServices.In()] string bstrApplIdOrName, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.SafeArray, SafeArraySubType=System.Runtime.InteropServices.VarEnum.VT_VARIANT)] [System.Runtime.InteropServices.In()] ref object[] varFileNames, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.SafeArray, SafeArraySubType=System.Runtime.InteropServices.VarEnum.VT_VARIANT)] [System.Runtime.InteropServices.In()] ref object[] varCLSIDS) ;
        
        /// <summary>
        /// Same four-string order as InstallComponent, with the same catch that swapped string
        /// arguments still compile.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(25)]
        public virtual extern void InstallEventClass([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] [System.Runtime.InteropServices.In()] string bstrApplIdOrName, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] [System.Runtime.InteropServices.In()] string bstrDLL, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] [System.Runtime.InteropServices.In()] string bstrTLB, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] [System.Runtime.InteropServices.In()] string bstrPSDLL) ;
        
        /// <summary>
        /// bstrIID is a string, so a Guid value has to be formatted as text before the call. The
        /// three out arrays are created by COM and returned as new object[] values.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(26)]
        public virtual extern void GetEventClassesForIID([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] [System.Runtime.InteropServices.In()] string bstrIID, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.SafeArray, SafeArraySubType=System.Runtime.InteropServices.VarEnum.VT_VARIANT)] out object[] varCLSIDS, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.SafeArray, SafeArraySubType=System.Runtime.InteropServices.VarEnum.VT_VARIANT)] out object[] varProgIDs, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.SafeArray, SafeArraySubType=System.Runtime.InteropServices.VarEnum.VT_VARIANT)] out object[] varDescriptions) ;
    }

    /// <summary>
    /// Same interop pattern as the catalog class, under its own CLSID. Besides its COM interfaces
    /// it implements System.Collections.IEnumerable, so a C# foreach over an instance goes through
    /// GetEnumerator below and walks whatever the collection currently holds.
    /// </summary>
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.Guid("F618C516-DFB8-11D1-A2CF-00805FC79235")]
    [System.Runtime.InteropServices.ComVisible(false)]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.TypeLibType(((short)(2)))]
    public class COMAdminCatalogCollectionClass : COMAdminCatalogCollection, ICatalogCollection, System.Collections.IEnumerable {

        /// <summary>
        /// DispId -4 is DISPID_NEWENUM, the id COM reserves for a collection's enumerator; the
        /// runtime wraps that COM enumerator as an IEnumerator. TypeLibFunc 1 is FRestricted, which
        /// marks the member as not meant for macro languages and does not affect managed calls.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(-4)]
        [System.Runtime.InteropServices.TypeLibFunc(((short)(0x0001)))]
        public virtual extern System.Collections.IEnumerator GetEnumerator() ;

        // the item at an index and the number of items (ICatalogCollection)
        [System.Runtime.InteropServices.DispId(1)]
        public virtual extern object this[int lIndex] {
            // Each item comes back as an IDispatch object that the caller casts. The usable
            // indexes are bounded by Count, and both reflect what the last populate call loaded.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.IDispatch)]
            get; }

        /// <summary>
        /// Count has only a getter, so the size of the collection changes only through Add and
        /// Remove.
        /// </summary>
        [System.Runtime.InteropServices.DispId(0x60020001)]
        public virtual extern int Count {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get; }
        
        /// <summary>
        /// Remove takes a position, not a key. Nothing is written to the catalog until SaveChanges
        /// runs on this collection.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(0x60020003)]
        public virtual extern void Remove([System.Runtime.InteropServices.In()] int lIndex) ;
        
        /// <summary>
        /// Returns the new item as an IDispatch object. Its properties are set through set_Value on
        /// that item and are written by a later SaveChanges on this collection.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(0x60020004)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.IDispatch)]
        public virtual extern object Add() ;
        
        /// <summary>
        /// Loads the collection's items from the catalog. Until this or one of the PopulateBy
        /// methods runs, Count is 0 and enumeration yields nothing.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(2)]
        public virtual extern void Populate() ;
        
        /// <summary>
        /// Writes the pending Add, Remove and set_Value edits made through this collection back to
        /// the catalog and returns the number of changes saved. When nothing changed, the result is
        /// 0.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(3)]
        public virtual extern int SaveChanges() ;
        
        /// <summary>
        /// Returns a collection related to one item of this collection. varObjectKey is marshalled
        /// as UnmanagedType.Struct, which for an object parameter means a VARIANT, and it carries
        /// the Key read from one of this collection's items.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(4)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.IDispatch)]
        public virtual extern object GetCollection([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] [System.Runtime.InteropServices.In()] string bstrCollName, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] [System.Runtime.InteropServices.In()] object varObjectKey) ;
        
        /// <summary>
        /// Returns an IDispatch object typed as object. The declaration names no interface for it,
        /// so the caller must already know what to cast it to.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(9)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.IDispatch)]
        public virtual extern object GetUtilInterface() ;
        
        /// <summary>
        /// Unlike the SAFEARRAY parameters on the catalog class, aKeys is passed by value, so an
        /// array built inline can be handed over directly. Its entries are keys such as those read
        /// from the Key property.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(12)]
        public virtual extern void PopulateByKey([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.SafeArray, SafeArraySubType=System.Runtime.InteropServices.VarEnum.VT_VARIANT)] [System.Runtime.InteropServices.In()] object[] aKeys) ;
        
        /// <summary>
        /// The query string goes as a BSTR, and lQueryType is a plain int with no enum declared for
        /// it in this file.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(13)]
        public virtual extern void PopulateByQuery([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] [System.Runtime.InteropServices.In()] string bstrQueryString, [System.Runtime.InteropServices.In()] int lQueryType) ;
    }

    /// <summary>
    /// Same interop pattern again, under a third CLSID. Its members act on one catalog item, such
    /// as those returned by a collection's indexer or Add.
    /// </summary>
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.Guid("F618C515-DFB8-11D1-A2CF-00805FC79235")]
    [System.Runtime.InteropServices.ComVisible(false)]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.TypeLibType(((short)(2)))]
    public class COMAdminCatalogObjectClass : COMAdminCatalogObject, ICatalogObject {

        // a property's value by its name, the object's key and name (ICatalogObject)
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(0)]
        public virtual extern object get_Value([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] [System.Runtime.InteropServices.In()] string bstrPropName) ;

        /// <summary>
        /// set_Value shares DispId 0 with get_Value, so the two form the getter and setter of one
        /// default property keyed by property name, and pVal crosses as a VARIANT. A value set here
        /// changes only this item until the owning collection's SaveChanges writes it.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(0)]
        public virtual extern void set_Value([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] [System.Runtime.InteropServices.In()] string bstrPropName, [System.Runtime.InteropServices.In()] object pVal) ;

        /// <summary>
        /// Key is read-only and typed object because it crosses as a VARIANT. It is the kind of
        /// value that the collection's GetCollection and PopulateByKey take.
        /// </summary>
        [System.Runtime.InteropServices.DispId(1)]
        public virtual extern object Key {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get; }

        /// <summary>
        /// Name is read-only and typed object, so reading it as text needs a cast or a ToString
        /// call.
        /// </summary>
        [System.Runtime.InteropServices.DispId(2)]
        public virtual extern object Name {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get; }
        
        /// <summary>
        /// Both checks take a property name and return a VARIANT_BOOL converted to bool. Calling
        /// IsPropertyReadOnly before set_Value, or IsPropertyWriteOnly before get_Value, lets a
        /// caller avoid an access the property does not allow.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(4)]
        public virtual extern bool IsPropertyReadOnly([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] [System.Runtime.InteropServices.In()] string bstrPropName) ;
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(6)]
        public virtual extern bool IsPropertyWriteOnly([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] [System.Runtime.InteropServices.In()] string bstrPropName) ;
    }

    /// <summary>
    /// Each member is a single bit, so several can share one int: a value of 9 is 1 | 8,
    /// TypeInfoFound plus InterfacesFound. Test a bit with (value &amp; flag) != 0. The enum has no
    /// [Flags] attribute, so ToString on a combined value such as 9 prints the number rather than
    /// member names.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public enum COMAdminComponentFlags {

        COMAdminCompFlagTypeInfoFound = 1,

        COMAdminCompFlagCOMPlusPropertiesFound = 2,

        COMAdminCompFlagProxyFound = 4,

        COMAdminCompFlagInterfacesFound = 8,

        COMAdminCompFlagAlreadyInstalled = 16,

        /// <summary>
        /// The highest bit used is 32, so every value from 0 to 63 is some combination of these six
        /// flags.
        /// </summary>
        COMAdminCompFlagNotInApplication = 32
    }

    /// <summary>
    /// Each value is a failure HRESULT. Its top bit is set, so as a signed int it is negative; for
    /// example, -2146368511 is 0x80110401. Compare these values with the HResult of the exception
    /// that a failed catalog call throws. The values are neither contiguous nor sorted, so they
    /// cannot be treated as one range.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public enum COMAdminErrorCodes {

        COMAdminErrObjectErrors = -2146368511,

        COMAdminErrObjectInvalid = -2146368510,

        COMAdminErrKeyMissing = -2146368509,

        COMAdminErrAlreadyInstalled = -2146368508,

        COMAdminErrAppFileWriteFail = -2146368505,

        COMAdminErrAppFileReadFail = -2146368504,

        COMAdminErrAppFileVersion = -2146368503,

        COMAdminErrBadPath = -2146368502,

        COMAdminErrApplicationExists = -2146368501,

        COMAdminErrRoleExists = -2146368500,

        COMAdminErrCantCopyFile = -2146368499,

        COMAdminErrNoUser = -2146368497,

        COMAdminErrInvalidUserids = -2146368496,

        COMAdminErrNoRegistryCLSID = -2146368495,

        COMAdminErrBadRegistryProgID = -2146368494,

        COMAdminErrAuthenticationLevel = -2146368493,

        COMAdminErrUserPasswdNotValid = -2146368492,

        COMAdminErrCLSIDOrIIDMismatch = -2146368488,

        COMAdminErrRemoteInterface = -2146368487,

        COMAdminErrDllRegisterServer = -2146368486,

        COMAdminErrNoServerShare = -2146368485,

        COMAdminErrDllLoadFailed = -2146368483,

        COMAdminErrBadRegistryLibID = -2146368482,

        COMAdminErrAppDirNotFound = -2146368481,

        COMAdminErrRegistrarFailed = -2146368477,

        COMAdminErrCompFileDoesNotExist = -2146368476,

        COMAdminErrCompFileLoadDLLFail = -2146368475,

        COMAdminErrCompFileGetClassObj = -2146368474,

        COMAdminErrCompFileClassNotAvail = -2146368473,

        COMAdminErrCompFileBadTLB = -2146368472,

        COMAdminErrCompFileNotInstallable = -2146368471,

        COMAdminErrNotChangeable = -2146368470,

        COMAdminErrNotDeletable = -2146368469,

        COMAdminErrSession = -2146368468,

        COMAdminErrCompMoveLocked = -2146368467,

        COMAdminErrCompMoveBadDest = -2146368466,

        COMAdminErrRegisterTLB = -2146368464,

        COMAdminErrSystemApp = -2146368461,

        COMAdminErrCompFileNoRegistrar = -2146368460,

        COMAdminErrCoReqCompInstalled = -2146368459,

        COMAdminErrServiceNotInstalled = -2146368458,

        COMAdminErrPropertySaveFailed = -2146368457,

        COMAdminErrObjectExists = -2146368456,

        COMAdminErrRegFileCorrupt = -2146368453,

        COMAdminErrPropertyOverflow = -2146368452,

        COMAdminErrNotInRegistry = -2146368450,

        COMAdminErrObjectNotPoolable = -2146368449,

        COMAdminErrApplidMatchesClsid = -2146368442,

        COMAdminErrRoleDoesNotExist = -2146368441,

        COMAdminErrStartAppNeedsComponents = -2146368440,

        COMAdminErrRequiresDifferentPlatform = -2146368439,

        /// <summary>
        /// This value, -2146367998 or 0x80110602, lies outside the 0x801104xx block used by the
        /// members above. The next two values, 0x80110808 and 0x80110809, also lie outside it.
        /// </summary>
        COMAdminErrQueuingServiceNotAvailable = -2146367998,

        COMAdminErrObjectParentMissing = -2146367480,

        COMAdminErrObjectDoesNotExist = -2146367479,

        /// <summary>
        /// Numbering returns here to the 0x801104xx block and continues on from -2146368439, so
        /// sorting the members by value would change their order.
        /// </summary>
        COMAdminErrCanNotExportAppProxy = -2146368438,

        COMAdminErrCanNotStartApp = -2146368437,

        COMAdminErrCanNotExportSystemApp = -2146368436,

        COMAdminErrCanNotSubscribeToComponent = -2146368435
    }

    /// <summary>
    /// Single-bit values from 1 up to 262144 (bit 18), nineteen in all, which can be combined in
    /// one int like COMAdminComponentFlags. For example, 1 | 2 | 8 = 11 sets Loadable, COM and
    /// ContainsComp.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public enum COMAdminFileFlags {

        COMAdminFileFlagLoadable = 1,

        COMAdminFileFlagCOM = 2,

        COMAdminFileFlagContainsPS = 4,

        COMAdminFileFlagContainsComp = 8,

        COMAdminFileFlagContainsTLB = 16,

        COMAdminFileFlagSelfReg = 32,

        COMAdminFileFlagSelfUnReg = 64,

        COMAdminFileFlagUnloadableDLL = 128,

        COMAdminFileFlagDoesNotExist = 256,

        COMAdminFileFlagAlreadyInstalled = 512,

        COMAdminFileFlagBadTLB = 1024,

        COMAdminFileFlagGetClassObjFailed = 2048,

        COMAdminFileFlagClassNotAvailable = 4096,

        COMAdminFileFlagRegistrar = 8192,

        COMAdminFileFlagNoRegistrar = 16384,

        COMAdminFileFlagDLLRegsvrFailed = 32768,

        COMAdminFileFlagRegTLBFailed = 65536,

        COMAdminFileFlagRegistrarFailed = 131072,

        COMAdminFileFlagError = 262144
    }

    /// <summary>
    /// Sequential values from 1 to 4, not bits, so one level applies at a time. 0 is not a member,
    /// so default(COMAdminImpersonationLevelOptions) holds a value with no name.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public enum COMAdminImpersonationLevelOptions {

        COMAdminImpersonationAnonymous = 1,

        COMAdminImpersonationIdentify = 2,

        COMAdminImpersonationImpersonate = 3,

        COMAdminImpersonationDelegate = 4
    }

    /// <summary>
    /// Values start at 1, so a field of this type that is never assigned holds 0, which matches no
    /// member.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public enum COMAdminOS {

        COMAdminOSWindows3_1 = 1,

        COMAdminOSWindows9x = 2,

        COMAdminOSWindowsNT = 3,

        COMAdminOSWindowsNTEnterprise = 4
    }

    /// <summary>
    /// A single member with value 1. Any other int cast to this type still compiles but matches no
    /// name.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public enum COMAdminServiceOptions {

        COMAdminServiceLoadBalanceRouter = 1
    }

    /// <summary>
    /// Sequential values from 0 to 7, each naming one state. Because 0 is COMAdminServiceStopped,
    /// an unassigned field of this type reads as stopped rather than unknown.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public enum COMAdminServiceStatusOptions {

        COMAdminServiceStopped = 0,

        COMAdminServiceStartPending = 1,

        COMAdminServiceStopPending = 2,

        COMAdminServiceRunning = 3,

        COMAdminServiceContinuePending = 4,

        COMAdminServicePausePending = 5,

        COMAdminServicePaused = 6,

        COMAdminServiceUnknownState = 7
    }

    /// <summary>
    /// Values 0 to 4, in the same order as COMAdminTransactionOptions.
    /// default(COMAdminSynchronizationOptions) is Ignored, since that member is 0.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public enum COMAdminSynchronizationOptions {

        COMAdminSynchronizationIgnored = 0,

        COMAdminSynchronizationNone = 1,

        COMAdminSynchronizationSupported = 2,

        COMAdminSynchronizationRequired = 3,

        COMAdminSynchronizationRequiresNew = 4
    }

    /// <summary>
    /// Values 0 to 5, one model each. Apartment is 0, so it is what an unassigned field of this
    /// type holds, while NotSpecified is a separate value, 5.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public enum COMAdminThreadingModels {

        COMAdminThreadingModelApartment = 0,

        COMAdminThreadingModelFree = 1,

        COMAdminThreadingModelMain = 2,

        COMAdminThreadingModelBoth = 3,

        COMAdminThreadingModelNeutral = 4,

        COMAdminThreadingModelNotSpecified = 5
    }

    /// <summary>
    /// Same 0 to 4 layout as COMAdminSynchronizationOptions, so the two line up by number, but they
    /// are distinct types and need a cast to convert between them.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public enum COMAdminTransactionOptions {

        COMAdminTransactionIgnored = 0,

        COMAdminTransactionNone = 1,

        COMAdminTransactionSupported = 2,

        COMAdminTransactionRequired = 3,

        COMAdminTransactionRequiresNew = 4
    }
}
