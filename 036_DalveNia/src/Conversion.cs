using System;

namespace DalveNia
{
    /// <summary>
    /// The conversions between the v3 and the v4 forms of times and GUIDs.
    /// </summary>
    internal static class Conversion
    {
        /// <summary>
        /// The file time of a time the v3 reader gives, which is UTC (the v3 databases keep UTC
        /// file times, read back as their UTC date and time).
        /// </summary>
        internal static long ToFileTimeUtc(DateTime time)
        {
            return DateTime.SpecifyKind(time, DateTimeKind.Utc).ToFileTimeUtc();
        }

        /// <summary>
        /// The GUID whose text is the bytes of the stored GUID in array order: v3 kept the unique
        /// IDs as octet strings, so the first three groups come back byte-reversed.
        /// </summary>
        internal static Guid ConvertFromOctetGuid(Guid octetGuid)
        {
            return new Guid(BitConverter.ToString(octetGuid.ToByteArray()).Replace("-", string.Empty));
        }
    }
}
