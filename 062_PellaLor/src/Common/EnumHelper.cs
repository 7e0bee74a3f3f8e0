using System;
using System.Runtime.InteropServices;

namespace PellaLor.Common
{
    /// <summary>
    /// Tests on the values of flag enums.
    /// </summary>
    [ComVisible(false)]
    public static class EnumHelper<T>
        where T : Enum
    {
        /// <summary>
        /// Whether all bits of the flag are set in the value (both of one enum type).
        /// </summary>
        public static bool CheckFlag(T value, T flag)
        {
            return value.HasFlag(flag);
        }
    }
}
