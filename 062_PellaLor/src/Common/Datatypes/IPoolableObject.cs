using System.Runtime.InteropServices;

namespace PellaLor.Common.Datatypes
{
    /// <summary>
    /// A reference counted object that an object pool hands out again after use. The pool calls
    /// ReleasedToPool when the object comes back, so it drops what it held for its last user.
    /// </summary>
    [ComVisible(false)]
    public interface IPoolableObject : IReferenceCounter
    {
        void ReleasedToPool();
    }
}
