using System;

namespace PellaLor.Common.Reflection
{
    /// <summary>
    /// Base class for all objects that wraps a late binding
    /// object instance.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class DisposableWrappedObject : WrappedObject, IDisposable
    {
        /// <summary>
        /// Leaves _wrappedObject null, so a subclass must set it before Dispose runs.
        /// </summary>
        protected DisposableWrappedObject()
        {
        }

        protected DisposableWrappedObject(object wrappedObject) : base(wrappedObject)
        {
        }

        /// <summary>
        /// Disposes this object instance
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes this object instance
        /// </summary>
        /// <param name="disposing">True if client called Dispose method</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The wrapped object's Dispose is found by name and called through reflection. The
                // lookup asks for a public parameterless method.
                if (_wrappedObject is IDisposable)
                {
                    System.Reflection.MethodInfo methodInfo = GetMethodInfo("Dispose");
                    if (methodInfo != null)
                    {
                        Invoke(methodInfo);
                    }
                }
                // The reference is cleared even when nothing was disposed, so a second Dispose
                // call does nothing.
                _wrappedObject = null;
            }
        }
    }
}
