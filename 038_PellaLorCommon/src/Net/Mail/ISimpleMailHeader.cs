using PellaLor.Common.Net.Mail.Mime;

namespace PellaLor.Common.Net.Mail
{
    /// <summary>
    /// A mail header reduced to what passes between the event sink and the service: its name,
    /// its value and its type.
    /// </summary>
    public interface ISimpleMailHeader
    {
        /// <summary>
        /// The header name, e.g. "X-Spam-Status".
        /// </summary>
        string Name { get; }

        /// <summary>
        /// The header value.
        /// </summary>
        string Value { get; }

        /// <summary>
        /// The kind of header (plain header, recipient …).
        /// </summary>
        MailHeaderTypeEnum MailHeaderType { get; }
    }
}
