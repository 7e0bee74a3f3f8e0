using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.COM.ComAdmin
{
    /// <summary>
    /// Dual COM interface; the GUID and DispIds must match the catalog object.
    /// </summary>
    [ComImport, Guid("6eb22871-8a19-11d0-81b6-00a0c9231c29"), TypeLibType(TypeLibTypeFlags.FDual|TypeLibTypeFlags.FDispatchable), ComVisible(false)]
    public interface ICatalogObject
    {
        // Methods
        [DispId(4), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        bool IsPropertyReadOnly([MarshalAs(UnmanagedType.BStr), In] string bstrPropName);
        /// <summary>
        /// Takes the same property name as IsPropertyReadOnly, for write-only properties.
        /// </summary>
        [DispId(6), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        bool IsPropertyWriteOnly([MarshalAs(UnmanagedType.BStr), In] string bstrPropName);
    }

}
