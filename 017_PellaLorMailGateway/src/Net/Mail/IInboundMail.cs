namespace PellaLor.MailGateway.Net.Mail
{
    using PellaLor.Common.Core.Mail;
    using PellaLor.Common.Net.Mail;

    public interface IInboundMail :
        ICoreMail
    {
        /// <summary>Add sender to existing IMail.</summary>
        /// <param name="emailAddr">Sender email address.</param>
        void AddSender(string emailAddr);

        /// <summary>Add sender to existing IMail.</summary>
        /// <param name="index">Index point to put new email.</param>
        /// <param name="emailAddr">Sender email address.</param>
        void AddSender(int index, string emailAddr);

        /// <summary>
        /// Envelope sender from the SMTP MAIL FROM command, which can differ from the senders added
        /// through AddSender.
        /// </summary>
        string SMTPMailFrom { get; }
    }
}
