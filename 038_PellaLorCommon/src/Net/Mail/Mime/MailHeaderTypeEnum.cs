namespace PellaLor.Common.Net.Mail.Mime
{
    /// <summary>
    /// The mail headers the mail model knows by name (RFC 5322 and MIME). A header name maps to
    /// the member whose name it equals with '-' read as '_', ignoring case ("Content-Type" is
    /// CONTENT_TYPE); any other name is UNKNOWN.
    /// </summary>
    public enum MailHeaderTypeEnum : byte
    {
        FROM = 0,
        SENDER = 1,
        REPLY_TO = 2,
        DATE = 3,
        TO = 4,
        /// <summary>The name the enterprise engine's notification manager gives <see cref="TO"/>.</summary>
        To = TO,
        CC = 5,
        BCC = 6,
        MESSAGE_ID = 7,
        IN_REPLY_TO = 8,
        REFERENCES = 9,
        SUBJECT = 10,
        /// <summary>
        /// The name the prefix-subject action uses for SUBJECT.
        /// </summary>
        Subject = SUBJECT,
        COMMENTS = 11,
        KEYWORDS = 12,
        RESENT_DATE = 13,
        RESENT_FROM = 14,
        RESENT_SENDER = 15,
        RESENT_TO = 16,
        RESENT_CC = 17,
        RESENT_BCC = 18,
        RESENT_MESSAGE_ID = 19,
        RETURN_PATH = 20,
        RECEIVED = 21,
        Received = RECEIVED,
        /// <summary>The name the SMTP edition's inbound queue gives the Received header of each hop, which it counts to find a mail loop.</summary>
        XReceivedFrom = RECEIVED,
        MIME_VERSION = 22,
        CONTENT_TYPE = 23,
        CONTENT_TRANSFER_ENCODING = 24,
        CONTENT_DISPOSITION = 25,
        CONTENT_ID = 26,
        ERRORS_TO = 27,
        /// <summary>
        /// A recipient the event sink adds to the mail (name: the address), beside the plain headers it sets.
        /// </summary>
        Recipient = 29,
        /// <summary>
        /// The subject the Exchange edition writes into a stored mail of the Exchange 2000/2003 store (its own property there).
        /// </summary>
        MdbSubject = SUBJECT,
        /// <summary>
        /// The Delivered-To header, which the SMTP edition's notification manager takes off the mails it sends.
        /// </summary>
        DELIVERED_TO = 28,
        Delivered = DELIVERED_TO,

        /// <summary>
        /// Every header whose name is not one of the above.
        /// </summary>
        // the names the Exchange transport agents give the headers they set, and the headers they name beside
        From = FROM,
        Sender = SENDER,
        Reply_To = REPLY_TO,
        Message_ID = MESSAGE_ID,
        Comments = COMMENTS,
        Keywords = KEYWORDS,
        ResentFrom = RESENT_FROM,
        ResentTo = RESENT_TO,
        ResentCC = RESENT_CC,
        Return_Path = RETURN_PATH,
        Content_type = CONTENT_TYPE,
        Content_Transfer_Encoding = CONTENT_TRANSFER_ENCODING,
        Content_Disposition = CONTENT_DISPOSITION,
        Content_ID = CONTENT_ID,
        Thread_Topic = 30,
        Thread_Index = 31,
        Content_class = 32,
        Content_Location = 33,
        Newsgroups = 34,
        Followup_To = 35,
        Organization = 36,
        Approved = 37,
        Importance = 38,
        Priority = 39,
        X_Priority = 40,
        X_MSMail_Priority = 41,
        Empty = 42,
        Others = UNKNOWN,

        UNKNOWN = 255
    }
}
