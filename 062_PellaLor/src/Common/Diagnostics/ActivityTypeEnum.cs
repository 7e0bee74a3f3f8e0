/*
 * Models activity kinds as class instances that carry a uint bit flag and a description, so they
 * can be combined and tested like a flags enum. The bitwise operators and the conversion from uint
 * all go through ResolveType. It returns the named instance for zero or a single known flag, and a
 * fresh instance for any other value.
 */
using System;
using System.Runtime.InteropServices;
using PellaLor.Common.Datatypes;

namespace PellaLor.Common.Diagnostics
{
    [ComVisible(false)]
    public class ActivityTypeEnum : UIntEnum
    {
        protected ActivityTypeEnum(uint value, string description)
            : base(value, description)
        {

        }
        
        public static readonly ActivityTypeEnum Unspecified = new ActivityTypeEnum(0, "Unspecified");
        /// <summary>
        /// Bit 0 is unused: the first named flag is 2, and the largest is 128.
        /// </summary>
        public static readonly ActivityTypeEnum Startup = new ActivityTypeEnum((uint)(1 << 1), "Startup");
        public static readonly ActivityTypeEnum Shutdown = new ActivityTypeEnum((uint)(1 << 2), "Shutdown");
        public static readonly ActivityTypeEnum MessageProcessed = new ActivityTypeEnum((uint)(1 << 3), "MessageProcessed");
        public static readonly ActivityTypeEnum MessageBlocked = new ActivityTypeEnum((uint)(1 << 4), "MessageBlocked");
        public static readonly ActivityTypeEnum MessageIgnored = new ActivityTypeEnum((uint)(1 << 5), "MessageIgnored");
        public static readonly ActivityTypeEnum MessageDeleted = new ActivityTypeEnum((uint)(1 << 6), "MessageDeleted");
        public static readonly ActivityTypeEnum Plugin = new ActivityTypeEnum((uint)(1 << 7), "Plugin");

        #region Operators
        // For some reason, cannot be implemented on base class...
        public static ActivityTypeEnum operator |(ActivityTypeEnum a, ActivityTypeEnum b)
        {
            // Unless the result is a single named flag, combining yields a new instance. For
            // example, MessageProcessed | MessageBlocked is 8 | 16 = 24, which gets the
            // description "Resolved:24".
            return ResolveType(a.Value | b.Value);
        }
        public static ActivityTypeEnum operator &(ActivityTypeEnum a, ActivityTypeEnum b)
        {
            return ResolveType(a.Value & b.Value);
        }
        public static implicit operator uint(ActivityTypeEnum a)
        {
            return a.Value;
        }
        public static implicit operator ActivityTypeEnum(uint a)
        {
            return ResolveType(a);
        }
        #endregion Operators

        protected static ActivityTypeEnum ResolveType(uint a)
        {
            switch (a)
            {
                case 0:
                    return Unspecified;
                case 1 << 1:
                    return Startup;
                case 1 << 2:
                    return Shutdown;
                case 1 << 3:
                    return MessageProcessed;
                case 1 << 4:
                    return MessageBlocked;
                case 1 << 5:
                    return MessageIgnored;
                case 1 << 6:
                    return MessageDeleted;
                case 1 << 7:
                    return Plugin;
                default:
                    // Each call creates a separate object, so two equal combinations are never the
                    // same reference.
                    return new ActivityTypeEnum(a, Convert.ToString("Resolved:" + a));
            }
        }
    }
}
