/*
 * Managed binding to a COM+ catalog collection: an enumerable list of ICatalogObject items.
 * Populate fills it, Add, Remove or item values change it, and SaveChanges writes it back. Its
 * members map to vtable slots in declaration order.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.COM.ComAdmin
{    
    [ComImport, Guid("6eb22872-8a19-11d0-81b6-00a0c9231c29"), TypeLibType(TypeLibTypeFlags.FDual|TypeLibTypeFlags.FDispatchable), ComVisible(false)]
    public interface ICatalogCollection : System.Collections.IEnumerable
    {
        /// <summary>
        /// DispId -4 is the standard enumerator ID. The custom marshaler turns the returned
        /// IEnumVARIANT into an IEnumerator so foreach works, and new hides IEnumerable's method
        /// with this one.
        /// </summary>
        [DispId(-4), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), TypeLibFunc((short)(1))][return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler")]
        new System.Collections.IEnumerator GetEnumerator();
        /// <summary>
        /// the item at an index and the number of items, next in the interface's order, which the Exchange
        /// edition's ComPlusHelper reads.
        /// </summary>
        [DispId(1)]
        object this[int lIndex] { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)][return: MarshalAs(UnmanagedType.IDispatch)] get; }
        /// <summary>
        /// Count and the indexer see only the items loaded by a Populate call.
        /// </summary>
        [DispId(0x60030001)]
        int Count { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; }
        [DispId(0x60030003), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Remove([In] int lIndex);
        /// <summary>
        /// Add returns the new item as IDispatch for casting to ICatalogObject; set its values,
        /// then call SaveChanges.
        /// </summary>
        [DispId(0x60030004), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)][return: MarshalAs(UnmanagedType.IDispatch)]
        object Add();
        [DispId(2), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Populate();
        /// <summary>
        /// SaveChanges writes pending changes to the catalog and returns the number of objects
        /// changed.
        /// </summary>
        [DispId(3), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        int SaveChanges();
        /// <summary>
        /// GetCollection returns the related child collection of the item identified by
        /// varObjectKey, such as an item's Key.
        /// </summary>
        [DispId(4), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)][return: MarshalAs(UnmanagedType.IDispatch)]
        object GetCollection([MarshalAs(UnmanagedType.BStr), In] string bstrCollName, [MarshalAs(UnmanagedType.Struct), In] object varObjectKey);
        [DispId(9), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)][return: MarshalAs(UnmanagedType.IDispatch)]
        object GetUtilInterface();
        /// <summary>
        /// PopulateByKey loads only the items whose keys are in aKeys.
        /// </summary>
        [DispId(12), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void PopulateByKey([MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_VARIANT), In] object[] aKeys);
        [DispId(13), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void PopulateByQuery([MarshalAs(UnmanagedType.BStr), In] string bstrQueryString, [In] int lQueryType);
    }

}
