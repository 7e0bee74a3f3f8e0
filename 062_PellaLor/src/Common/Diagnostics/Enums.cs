using System;

namespace PellaLor.Common.Diagnostics
{
    using System.Runtime.InteropServices;
    [ComVisible(false)]
    public enum ExceptionLevelEnum : uint
    {
        /// <summary>
        /// Severity rises with the value, so Any at zero sits below every other level.
        /// </summary>
        Any = 0x00,
        Verbose = 0x01,
        Medium = 0x02,
        Important = 0x03,
        Fatal = 0x04
    }

    [ComVisible(false)]
    [Flags]
    public enum ActivityStatusEnum : uint
    {
        /// <summary>
        /// Ok is zero and cannot be tested as a flag, because HasFlag(Ok) is always true; compare
        /// for equality instead.
        /// </summary>
        Ok = 0x00,
        Warning = 0x02,
        Error = 0x04,
        Information = 0x08,
        Unspecified = 0x0400
    }
}
