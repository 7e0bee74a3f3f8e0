using System.Collections.ObjectModel;

namespace PellaLor.Common.Net.Mail.Mime
{
    /// <summary>
    /// One header of a mail or MIME part.
    /// </summary>
    public interface IMailHeaderItem
    {
        /// <summary>
        /// The header name as written, e.g. "Content-Type".
        /// </summary>
        string Name { get; }

        /// <summary>
        /// The value unfolded (line breaks of folded lines removed), still MIME encoded.
        /// </summary>
        string Value { get; }

        MailHeaderTypeEnum MailHeaderType { get; }

        /// <summary>
        /// The value split at ';' outside quotes, each piece trimmed: for "text/plain;
        /// charset=utf-8" that is "text/plain" and "charset=utf-8".
        /// </summary>
        ReadOnlyCollection<string> AttributeList { get; }

        /// <summary>
        /// True for a header that was created or changed after parsing.
        /// </summary>
        bool Modified { get; }
    }
}
