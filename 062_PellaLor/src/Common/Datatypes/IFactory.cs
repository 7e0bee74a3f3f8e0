using System;
using System.Runtime.InteropServices;

namespace PellaLor.Common.Datatypes
{
    /// <summary>
    /// A singleton that creates the instances of the types it knows
    /// </summary>
    [ComVisible(false)]
    public interface IFactory : ISingleton
    {
        /// <summary>
        /// Creates an instance of the given type
        /// </summary>
        object CreateInstance(Type type);
    }
}
