using System;
using System.IO;

namespace PellaLor.Common.Net.Mail
{
    /// <summary>
    /// An attachment of a mail as the filters see it. Each instance handed out holds a reference
    /// on its part and is disposed by its holder.
    /// </summary>
    public interface IMailAttachment : IDisposable
    {
        /// <summary>
        /// The file name (Content-Disposition filename, else Content-Type name), decoded; empty
        /// when the part names none.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// The media type, e.g. "application/pdf".
        /// </summary>
        string ContentType { get; }

        /// <summary>
        /// The Content-ID without its angle brackets, or null.
        /// </summary>
        string ContentID { get; }

        /// <summary>
        /// True for a part shown within the message (Content-Disposition inline).
        /// </summary>
        bool IsInline { get; }

        /// <summary>
        /// A new stream over the decoded content.
        /// </summary>
        Stream GetStream();
    }
}
