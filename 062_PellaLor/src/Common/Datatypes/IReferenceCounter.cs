using System;
using System.Runtime.InteropServices;

namespace PellaLor.Common.Datatypes
{
    /// <summary>
    /// An object shared by several holders: each holder that calls AddReference must call Dispose
    /// (or ReleaseReference) once, and the object is torn down when the count reaches zero.
    /// </summary>
    [ComVisible(false)]
    public interface IReferenceCounter : IDisposable
    {
        long ReferenceCount { get; }

        /// <returns>The count after the increment.</returns>
        long AddReference();

        /// <returns>The count after the decrement; 0 once the last reference is gone.</returns>
        long ReleaseReference();
    }
}
