namespace PellaLor.Common.Net.Mail.Mime
{
    /// <summary>
    /// What a MIME entity is, as MailStrategy.LocateMimePart looks for it.
    /// </summary>
    public enum EntityTypeEnum
    {
        /// <summary>A text/plain body part.</summary>
        PlainText = 0,
        /// <summary>A text/html body part.</summary>
        HtmlText = 1,
        MultipartMixed = 2,
        MultipartAlternative = 3,
        MultipartRelated = 4,
        /// <summary>Any other multipart (signed, report …).</summary>
        Multipart = 5,
        /// <summary>A part carrying a file or another message.</summary>
        Attachment = 6,
        /// <summary>An application/ms-tnef part (winmail.dat).</summary>
        TNEFEntity = 7
    }
}
