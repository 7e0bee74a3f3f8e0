using System;
using System.Runtime.InteropServices;

namespace PellaLor.Common.Interop.Win32.COMServer
{
    /// <summary>
    /// An object that an out-of-process COM server hands out to its clients; the derived object releases what it holds
    /// when it is disposed.
    /// </summary>
    [ComVisible(false)]
    public abstract class COMReferenceCountedObject<TClassFactory> : IDisposable
        where TClassFactory : class
    {
        ~COMReferenceCountedObject()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
