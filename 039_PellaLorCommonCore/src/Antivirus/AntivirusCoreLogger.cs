/*
 * Provides the two IAntivirusCoreLogger implementations used by AntivirusCoreInternal.
 * AntivirusCoreLogger forwards exceptions and messages to ExceptionLog only while logging is
 * enabled, and drops activity reports; AntivirusCoreNoLogger drops everything.
 */
using System;
using PellaLor.Common.Diagnostics;

namespace PellaLor.Common.Core.Antivirus
{
    /// <summary>
    /// Forwards exceptions to Pellalors normal exception log
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    internal sealed class AntivirusCoreLogger : IAntivirusCoreLogger
    {
        #region IExceptionLog Members

        public void LogException(Exception ex, ExceptionLevelEnum exceptionLevel)
        {
            if (ExceptionLog.Enabled)
            {
                ExceptionLog.Publish(ex, exceptionLevel);
            }
        }

        public void LogException(string message, ExceptionLevelEnum exceptionLevel)
        {
            if (ExceptionLog.Enabled)
            {
                ExceptionLog.Publish(message, exceptionLevel);
            }
        }

        /// <summary>
        /// Activity messages, such as the engine handle and new definitions notices, are discarded.
        /// </summary>
        public void LogActivity(Diagnostics.ActivityTypeEnum activityType, Diagnostics.ActivityStatusEnum activityStatus, string message)
        {
        }

        #endregion
    }

    /// <summary>
    /// Silent implementation: passing it to the internal AntivirusCoreInternal constructor
    /// suppresses all of that class's logging.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    internal sealed class AntivirusCoreNoLogger : IAntivirusCoreLogger
    {
        #region IExceptionLog Members

        public void LogException(Exception ex, ExceptionLevelEnum exceptionLevel)
        {
        }

        public void LogException(string message, ExceptionLevelEnum exceptionLevel)
        {
        }

        public void LogActivity(Diagnostics.ActivityTypeEnum activityType, Diagnostics.ActivityStatusEnum activityStatus, string message)
        {
        }

        #endregion
    }
}
