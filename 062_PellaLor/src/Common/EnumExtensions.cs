using System;
using System.Runtime.InteropServices;

namespace PellaLor.Common
{
    /// <summary>
    /// The tests of <see cref="EnumHelper{T}"/> as methods of the value (the system diagnostics asks a send status so).
    /// </summary>
    [ComVisible(false)]
    public static class EnumExtensions
    {
        /// <summary>
        /// Whether all bits of the flag are set in the value.
        /// </summary>
        public static bool CheckFlag<T>(this T value, T flag)
            where T : Enum
        {
            return EnumHelper<T>.CheckFlag(value, flag);
        }
    }
}
