/*
 * Managed binding to one COM+ catalog item. It exposes named property values read and written by
 * name, a key and a name, and checks whether a property is read-only or write-only.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.COM.ComAdmin
{
    [ComImport, Guid("6eb22871-8a19-11d0-81b6-00a0c9231c29"), TypeLibType(TypeLibTypeFlags.FDual|TypeLibTypeFlags.FDispatchable), ComVisible(false)]
    public interface ICatalogObject
    {
        // the members before IsPropertyReadOnly in the interface's order, which the Exchange edition's ComPlusHelper calls: a
        // property's value by its name, the object's key and name
        [DispId(0), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        object get_Value([MarshalAs(UnmanagedType.BStr), In] string bstrPropName);
        /// <summary>
        /// get_Value and set_Value share DispId 0, the default member, as the two halves of one
        /// parameterized property split into methods.
        /// </summary>
        [DispId(0), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void set_Value([MarshalAs(UnmanagedType.BStr), In] string bstrPropName, [In] object pVal);
        [DispId(1)]
        object Key { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; }
        [DispId(2)]
        object Name { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; }

        // Methods
        [DispId(4), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        bool IsPropertyReadOnly([MarshalAs(UnmanagedType.BStr), In] string bstrPropName);
        /// <summary>
        /// IsPropertyWriteOnly marks properties whose values set_Value can write but get_Value
        /// cannot read back.
        /// </summary>
        [DispId(6), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        bool IsPropertyWriteOnly([MarshalAs(UnmanagedType.BStr), In] string bstrPropName);
    }

}
