/*
 * Fixed values for extended SMTP filtering: a spam-score bound for reporting, greylisting and
 * honeypot timings in minutes, two feature switches, a default compression level and
 * intelligent-routing limits.
 */
using PellaLor.Common.IO.Compression;

namespace PellaLor.Enterprise.Algorithms.ExtendedSMTPFiltering
{
    public static class ExtendedSMTPFilteringConstants
    {
        public const uint ONLY_REPORT_IF_BELOW_SPAM_SCORE = 70;

        public const int DEFAULT_GREY_LISTING_ACCEPT_SENDER_MINUTES = 5;
        public const int GREY_LISTING_RETENTION_MINUTES = 120;

        public const int HONEYPOT_MANAGER_REPORT_CHECK_MINUTES_INTERVAL = 5;
        /// <summary>
        /// 900 minutes is 15 hours, against a 5-minute check interval.
        /// </summary>
        public const int HONEYPOT_MANAGER_REPORT_TIMEOUT_MINUTES = 900;

        public const bool HONEYPOT_SUPPRESS_NDR_AVAILABLE = true;
        public const bool HONEYPOT_AVAILABLE = true;

        internal const CompressionTypeEnum DEFAULT_COMPRESSION_TYPE = CompressionTypeEnum.Medium;

        public const int INTELLIGENT_ROUTING_MAX_ALLOWED_DISTANCE = 2;
        public const int INTELLIGENT_ROUTING_MINIMUM_MAILBOX_LENGTH = 4;
    }
}
