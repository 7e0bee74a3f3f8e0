using System;

namespace PellaLor.Enterprise.Diagnostics
{
    /// <summary>
    /// Type of activity event
    /// </summary>
    [FlagsAttribute]
    public enum ACTIVITY_TYPE : uint
    {
        /// <summary>
        /// The value 1 is never used, so the smallest set bit is 2; a zero value carries no flag
        /// and cannot be tested with a bitwise AND.
        /// </summary>
        adUnspecified			= 0,	// Unspecified
        adStartup				= 2,	// Startup
        adShutdown				= 4,	// Shutdown
        adMessageProcessed		= 8,	// Message is processed
        adMessageBlocked		= 16,	// Message is blocked
        adMessageIgnored		= 32,	// Message is ignored
        adMessageUserUnBlocked	= 64,	// Message is unblocked
        adMessageUserBlocked	= 128,	// Message is userblocked
        adRescanStart			= 256,	// Rescan is started
        adRescanStop			= 512,	// Rescan is stopped
        adAutoDelete			= 1024,	// Auto delete of messages
        adDisabled				= 2048,	// License disabled
        adNotificationEmail     = 4096,	// Notification Email Sent
        adMessageDeleted		= 8192,	// Message is deleted
        /// <summary>
        /// Each member is a distinct power of two, so several activity types can be combined in one
        /// value and tested with a bitwise AND.
        /// </summary>
        adMessageUserConfiguration = 16384 // Message Group isn't detected.
    }

    /// <summary>
    /// The level of an exception type.
    /// The higher level the more exceptional the exception is.
    /// </summary>
    public enum EXCEPTION_LOG_LEVEL
    {
        /// <summary>
        /// These levels are ordered; a higher number means a more serious exception, so a threshold
        /// can be compared with greater-than.
        /// </summary>
        Any =0,
        Verbose = 1,
        Medium = 2,
        Important = 3,
        Fatal = 4
    }
    /// <summary>
    /// the logtypes specifies the targets for the exception to write.
    /// these are written in the order displayed, which means that a web call
    /// is done first and then the event log last.
    /// </summary>
    [Flags]
    public enum EXCEPTION_LOG_TYPE : uint
    {
        /// <summary>
        /// The targets are flags, so one value can name several of them; the bit for 1 is never
        /// used.
        /// </summary>
        adUnspecified       =0,
        adDisabled          =2,
        adWebSend           =4,
        adFile              =8,
        adEventLog          =16,
        adAutoDelete        =1024
    }
    /// <summary>
    /// Status of activity event
    /// </summary>
    [FlagsAttribute]
    public enum STATUS_TYPE : uint
    {
        /// <summary>
        /// adOK is zero, so it cannot be tested as a flag; compare it for equality instead.
        /// </summary>
        adOK					= 0,	// OK
        adWarning				= 2,	// Warning
        adError					= 4,	// Error
        adInformation			= 8,	// Information
        /// <summary>
        /// adUnspecified is the highest bit here, not zero as in the other enums.
        /// </summary>
        adUnspecified			= 1024,	// Unspecified
    }
}
