namespace PellaLor.Common.Net.Mail
{
    /// <summary>
    /// The step of the SMTP client's transaction: the command whose reply it awaits
    /// </summary>
    public enum SMTPTransactionStateEnum : byte
    {
        Unspecified = 0,
        /// <summary>the server's greeting</summary>
        Connected = 1,
        EhloCompleted = 2,
        HeloCompleted = 3,
        StartTlsCompleted = 4,
        MailFromCompleted = 5,
        RcptToCompleted = 6,
        DataCompleted = 7,
        /// <summary>the end of the mail's data</summary>
        MessageCompleted = 8,
        QuitCompleted = 9,
        Closed = 10,
        // the client logged on to the server (AUTH) after its greeting
        AuthCompleted = 11,
        // The names of the SMTP edition's connection test: connected and greeted, the message sent
        Established = Connected,
        MailSent = MessageCompleted,
        // and of its recipient test: the reply to the command has come
        tsExtendedHelloResponseReceived = EhloCompleted,
        tsHelloResponseReceived = HeloCompleted,
        tsMailFromResponseReceived = MailFromCompleted,
        tsRecipientResponseReceived = RcptToCompleted
    }
}
