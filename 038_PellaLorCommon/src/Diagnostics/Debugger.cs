using System.Diagnostics;

namespace PellaLor.Common.Diagnostics
{
    public static class Debugger
    {
        public const bool IsInDesignMode = false;

        /// <summary>
        /// Calls and their argument evaluation are dropped when DEBUG is undefined; the bodies do
        /// nothing.
        /// </summary>
        [Conditional("DEBUG")]
        public static void Launch()
        {
        }

        [Conditional("DEBUG")]
        public static void Break()
        {
        }

        [Conditional("DEBUG")]
        public static void DebugConsoleWrite(string str)
        {
        }

        /// <summary>
        /// Whether the value is the default of its type (null for a reference).
        /// </summary>
        public static bool IsObjectDefault<T>(T value)
        {
            return System.Collections.Generic.EqualityComparer<T>.Default.Equals(value, default(T));
        }
    }
}
