/*
 * Two status scales for diagnostics, each with many alias names mapped onto a few real values.
 * ExceptionLevelEnum grades exceptions from Any (0) to Fatal (4), and ActivityStatusEnum is a
 * flags set describing an activity's outcome. Because aliases share values, parsing any alias name
 * yields the canonical value, but ToString on a shared value may return any of its names.
 */
using System;

namespace PellaLor.Common.Diagnostics
{
    using System.Runtime.InteropServices;
    [ComVisible(false)]
    public enum ExceptionLevelEnum : uint
    {
        /// <summary>
        /// Values rise with severity, so a test such as level &gt;= Important passes Error (3) and
        /// Critical (4) but not Warning (2).
        /// </summary>
        Any = 0x00,
        Verbose = 0x01,
        Medium = 0x02,
        Important = 0x03,
        Fatal = 0x04,

        // Other names that callers give the same levels.
        Debug = Verbose, DEBUG = Verbose, Debugging = Verbose, levelDebug = Verbose, Detailed = Verbose,
        Diagnostics = Verbose, Trace = Verbose, Info = Verbose, Information = Verbose, Low = Verbose,
        Normal = Medium, Warning = Medium, Caught = Medium, Friendly = Medium, Degenerate = Medium,
        SoftFailure = Medium, RecoverableError = Medium, RecoverableErrors = Medium, ErrorCaseRecoverable = Medium,
        Error = Important, ERROR = Important, ErrorLevel = Important, Exception = Important, ExceptionLevelE = Important,
        High = Important, HighLevel = Important, Severe = Important, Security = Important, Private = Important,
        Bug = Important, IntegrationError = Important, RuleError = Important, LogServerError = Important,
        UnexpectedError = Important, SourceFlowInterupt = Important, ExceptionLogCentralOnly = Important,
        Critical = Fatal, Highest = Fatal, SevereError = Fatal, FatalApplicationError = Fatal, Productfatal = Fatal,
        UnrecoverableFailure = Fatal, UnhandledTrustedApplicationFault = Fatal
    }

    [ComVisible(false)]
    [Flags]
    public enum ActivityStatusEnum : uint
    {
        /// <summary>
        /// Ok is 0, so HasFlag(Ok) is true for every value; test for success with equality instead.
        /// </summary>
        Ok = 0x00,
        /// <summary>
        /// Each state is its own bit, so states combine by addition: Warning | Information is 0x0A.
        /// </summary>
        Warning = 0x02,
        Error = 0x04,
        Information = 0x08,
        /// <summary>
        /// Unspecified (0x0400) shares no bit with the other states, so Unspecified | Error is
        /// 0x0404 and HasFlag is true for both.
        /// </summary>
        Unspecified = 0x0400,

        // Other names that callers give the same states.
        OK = Ok, Success = Ok, Successful = Ok, Successfull = Ok, Completed = Ok, COMPLETED_OK = Ok, Done = Ok, Good = Ok,
        Alert = Warning, Unsuccessful = Warning, StatusFalse = Warning, Invalid = Warning, UpdateNeeded = Warning,
        Failed = Error, Failure = Error, Fatal = Error, CriticalError = Error,
        Info = Information, InfoOnly = Information, Informational = Information, Informative = Information,
        InformationStatus = Information, GeneralInformation = Information, Report = Information, Statistic = Information,
        Started = Information, ProcessStarted = Information, Running = Information, Progress = Information,
        Requested = Information, Open = Information, Normal = Information, Filtering = Information, Greylist = Information,
        LDAPLookup = Information, CatchMessageInfo = Information, Indifferent = Information, Trace = Information,
        Debug = Information, DebuggingInformation = Information, StatusDebug = Information, Verbose = Information,
        None = Unspecified, Undefined = Unspecified, Unknown = Unspecified, ActivityType = Unspecified
    }
}
