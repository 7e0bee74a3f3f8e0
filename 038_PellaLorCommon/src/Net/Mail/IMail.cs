using System;
using System.Collections.Generic;
using System.IO;

using PellaLor.Common.Datatypes;
using PellaLor.Common.Net.Mail.Mime;

namespace PellaLor.Common.Net.Mail
{
    /// <summary>
    /// A mail of the mail model (see Mail): the raw message, its parsed MIME tree, headers,
    /// bodies and attachments. Shared by reference count: each AddReference is paired with one
    /// Dispose.
    /// </summary>
    public interface IMail : IReferenceCounter, IComparable<IMail>, IEquatable<IMail>
    {
        bool Modified { get; set; }
        bool HasBodyBeenModified { get; }

        string Subject { get; set; }
        MailStrategy.MailboxData From { get; set; }
        List<MailStrategy.MailboxData> To { get; set; }
        List<MailStrategy.MailboxData> Cc { get; set; }
        string MessageID { get; set; }
        DateTime Date { get; set; }

        /// <summary>
        /// The size of the mail as written, in bytes.
        /// </summary>
        long Length { get; }

        /// <summary>
        /// The raw message the mail was read from.
        /// </summary>
        IASCIIStringBuffer Eml { get; }

        bool IsSMIME { get; }

        /// <summary>
        /// The headers of the top-level entity.
        /// </summary>
        MailHeaderCollection AllHeaders { get; }

        bool HasTextBody { get; }
        bool TryGetTextBody(out string textBody);
        string TextBody { get; set; }
        bool HasHtmlBody { get; }
        bool TryGetHtmlBody(out string htmlBody);
        string HtmlBody { get; set; }

        int AttachmentCount { get; }
        IMailAttachment GetAttachment(int idx);
        IMailAttachment GetAttachment(string contentID);
        void AddAttachment(Stream stream, string name, string contentMediaType);
        string AddRelatedBodyPart(byte[] data, string name, string contentMediaType);
        string AddRelatedBodyPart(Stream stream, string name, string contentMediaType);
        string AddRelatedBodyPart(IASCIIStringBuffer data, string name, string contentMediaType);

        void WriteToStream(Stream stream);
        IASCIIStringBuffer GetMailBuffer();
        byte[] GetMailBytes();

        IMail Clone();

        byte[] CreateMailSignature();
        byte[] CreateMailSignature(MailStrategy.CreateMailSignatureAlgorithmTypeEnum signatureType);
    }
}
