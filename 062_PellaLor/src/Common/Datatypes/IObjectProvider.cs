using System.Runtime.InteropServices;

namespace PellaLor.Common.Datatypes
{
    /// <summary>
    /// A singleton that holds the current instance of a replaceable object (a user directory, a
    /// licence management …), so callers always reach the instance in force.
    /// </summary>
    [ComVisible(false)]
    public interface IObjectProvider<T>
    {
        /// <summary>
        /// The instance in force.
        /// </summary>
        T Current { get; }
    }
}
