using System;
using System.Runtime.InteropServices;

namespace PellaLor.Common.Diagnostics
{
    /// <summary>
    /// Activity type of the product's HTTP server: one entry per answered request with its HTTP
    /// code. The bit 1 &lt;&lt; 16 lies above the ones the products' activity types use.
    /// </summary>
    [ComVisible(false)]
    public sealed class HttpActivityTypeEnum : ActivityTypeEnum
    {
        public static readonly ActivityTypeEnum adHttpCode = new HttpActivityTypeEnum((uint)(1 << 16), "HttpCode");

        /// <summary>
        /// Private, so the only instance is the static field above.
        /// </summary>
        private HttpActivityTypeEnum(UInt32 value, string description)
            : base(value, description)
        {
        }
    }
}
