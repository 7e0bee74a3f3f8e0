using System;
using System.Runtime.InteropServices;
using System.Reflection;
using PellaLor.Common.Reflection;


namespace PellaLor.Common.Platform.IIS.W3C.Microsoft_Web_Administration
{
    /// <summary>
    /// Microsoft_Web_Administration.ApplicationPool Wrapper
    /// </summary>
    [ComVisible(false)]
    internal sealed class ApplicationPoolWrapper : WrappedObject
    {
        static ApplicationPoolWrapper()
        {
            // Loads the administration assembly before any reflection on the wrapped pool type.
            AdministrationLoader.EnsureLoad();
        }

        internal ApplicationPoolWrapper(object wrappedObject)
            : base(wrappedObject)
        {
        }

        /// <summary>
        /// ApplicationPool::Enable32BitAppOnWin64 Property Wrapper.
        /// Indicates whether IIS should run 32-bit worker processes
        /// when running in 64-bit mode.
        /// </summary>
        internal bool Enable32BitAppOnWin64
        {
            get
            {
                PropertyInfo pi = GetPropertyInfo("Enable32BitAppOnWin64");
                // The value comes back as object through reflection; Convert turns it into a bool,
                // and a null value reads as false.
                return Convert.ToBoolean(GetPropertyValue(pi));
            }
        }

        /// <summary>
        /// ApplicationPool::ManagedPipelineMode Property Wrapper.
        /// </summary>
        internal ManagedPipelineMode ManagedPipelineMode
        {
            get
            {
                PropertyInfo pi = GetPropertyInfo("ManagedPipelineMode");
                // Converted through its integer value, so the local enum must keep the same
                // numbering as the library's pipeline mode enum.
                return (ManagedPipelineMode)(Convert.ToInt32(GetPropertyValue(pi)));
            }
        }
    }
}
