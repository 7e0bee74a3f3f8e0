/*
 * Collects the string names used as message property or header keys. All but two follow the X-SEM-
 * pattern: one starts with SEM- without the X-, and one is a separate X- header name.
 */
namespace PellaLor.Exchange.Platform.Exchange.Transport.Agents
{
    internal static class AgentConstants
    {
        internal const string SEM_PROCESSED_PROPERTY = "X-SEM-PROCESSED";
        internal const string SEM_RECIPIENT_EML_PROPERTY = "X-SEM-RECIPIENT-EML";
        internal const string SEM_RECIPIENT_EML_RECIPIENT = "X-SEM-RECIPIENT-ADDRESS";
        internal const string SEM_RECIPIENT_EML_RECIPIENT_EML_INDEX = "X-SEM-RECIPIENT-ADDRESS-EML-INDEX";
        internal const string SEM_RECIPIENT_EML_MAILHEADERS_PROPERTY = "X-SEM-RECIPIENT-EML-MAILHEADERS";
        internal const string SEM_RECIPIENT_EML_RECIPIENT_COUNT = "X-SEM-RECIPIENT-ADDRESS-COUNT";
        internal const string SEM_EXTERNAL_MAILFILTERSENDERDATA = "X-SEM-EXTERNAL-MAILFILTERSENDERDATA";
        internal const string SEM_RECIPIENT_EML_ADD_IS_INTERNAL_FLAG = "X-SEM-RECIPIENT-ADD-IS-INTERNAL-FLAG";
        internal const string SEM_EXTENDED_SMTP_FILTERING_STATE = "X-SEM-EXTENDED-SMTP-FILTERING-STATE";
        /// <summary>
        /// Ends with a hyphen, unlike every other name here, so keep the trailing hyphen when
        /// editing.
        /// </summary>
        internal const string SEM_CATCH_ALL_REDIRECT_SMTP_ADDRESS = "X-SEM-CATCHALLREDIRECT-SMTPADDRESS-";
        
        /// <summary>
        /// Uses an underscore between CATCHALL and ORIGINAL where the other names use hyphens.
        /// </summary>
        internal const string SEM_CATCH_ALL_ORIGINAL_RECIPIENTS = "X-SEM-CATCHALL_ORIGINAL_RECIPIENTS";

        /// <summary>
        /// The only name without the X- prefix.
        /// </summary>
        internal const string SEM_EXTENDED_SMTP_FILTERING_REPORT_EMAIL_DATA = "SEM-EXTENDED-SMTP-FILTERING-REPORT-EMAIL-DATA";

        internal const string SEM_CATCH_ALL_HEADER_NAME = "X-PellaLor-Original-Recipients";
    }
}
