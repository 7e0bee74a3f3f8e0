using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace PellaLor.Common.Datatypes
{
    /// <summary>
    /// Formats composite format strings ("{0}", "{1}" ...) culture-invariantly, so that numbers
    /// written into SQL statements, headers and log lines read the same on every machine. One
    /// shared instance serves every caller.
    /// </summary>
    [ComVisible(false)]
    public sealed class StringFormatter
    {
        /// <summary>
        /// The instance shared by all callers; the formatter holds no state.
        /// </summary>
        private static readonly StringFormatter _sharedInstance = new StringFormatter();

        private StringFormatter()
        {
        }

        /// <summary>
        /// Gets the instance shared by all callers.
        /// </summary>
        public static StringFormatter SharedInstance
        {
            get { return _sharedInstance; }
        }

        /// <summary>
        /// Replaces each format item of format with the invariant text of the argument it numbers.
        /// </summary>
        /// <param name="format">The composite format string.</param>
        /// <param name="args">The arguments.</param>
        /// <returns>The formatted text.</returns>
        public string Format(string format, params object[] args)
        {
            return String.Format(CultureInfo.InvariantCulture, format, args);
        }
    }
}
