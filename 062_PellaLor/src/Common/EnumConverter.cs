using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace PellaLor.Common
{
    /// <summary>
    /// Text of enum values for logs and protocol lines. Enum.ToString reflects over the type on
    /// every call, so each value's text is built once and kept.
    /// </summary>
    [ComVisible(false)]
    public static class EnumConverter<T>
        where T : struct
    {
        private static readonly Dictionary<T, string> _names = new Dictionary<T, string>();
        private static readonly object _syncObject = new object();

        /// <summary>
        /// The value's name, the names of its flags joined by ", ", or its number when no name
        /// matches, as Enum.ToString gives them.
        /// </summary>
        public static string ToString(T value)
        {
            string name;
            lock (_syncObject)
            {
                if (!_names.TryGetValue(value, out name))
                {
                    name = value.ToString();
                    _names.Add(value, name);
                }
            }
            return name;
        }
    }
}
